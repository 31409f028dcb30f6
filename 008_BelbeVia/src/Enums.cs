using System;

namespace BelbeVia
{
    /// <summary>
    /// Kinds of audit data loaded from results; the later members name sub-tables of the earlier
    /// ones, e.g. ProcessHandles under Processes.
    /// </summary>
    public enum AuditType
    {
        Unknown,
        AgentEvents,
        Timeline,
        Tags,
        ProcessTree,
        Ports,
        Processes,
        Hooks,
        Modules,
        Drivers,
        Disks,
        Registry,
        Volumes,
        Services,
        EventLogs,
        Files,
        Tasks,
        Hives,
        Users,
        SystemInformation,
        URLHistory,
        CookieHistory,
        FormHistory,
        FileDownloadHistory,
        ARPEntries,
        DNSEntries,
        RouteEntries,
        Prefetch,
        Persistence,
        SystemRestore,
        UnknownAgentEvents,
        ImageLoadAgentEvents,
        DNSLookupAgentEvents,
        NetworkAgentEvents,
        FileWriteAgentEvents,
        RegistryKeyAgentEvents,
        AddressNotificationAgentEvents,
        ProcessAgentEvents,
        UrlMonitorAgentEvents,
        ExploitAlertsAgentEvents,
        DriverImports,
        DriverExports,
        DriverStrings,
        ProcessHandles,
        ProcessStrings,
        ProcessSections,
        ProcessSectionImports,
        ProcessSectionExports,
        ProcessSectionFoundIn,
        ProcessPorts,
        RegistryKeyTextValues,
        ServiceDescriptions,
        EventLogMessages,
        FileStrings,
        FileStreams,
        FileVersionInformations,
        FileResourceInformations,
        FileImports,
        FileExports,
        TaskTriggers,
        TaskActions,
        SystemNetworkAdapters,
        SystemNetworkAdapterIPAddresses,
        SystemNetworkAdapterDHCPServers,
        SystemNetworkAdapterIPGateways,
        SystemRestoreHives,
        PrefetchAccessedFiles,
        PrefetchVolumes,
        DiskPartitions
    }

    /// <summary>
    /// Ordered from most to least severe, so a lower underlying value means a more serious issue;
    /// keep that order when adding levels.
    /// </summary>
    public enum AuditIssueLevel
    {
        Fatal,
        Alert,
        Critical,
        Error,
        Warning,
        Notice,
        Info,
        Debug,
        DebugSystem,
        DebugApp,
        DebugComm
    }

    /// <summary>
    /// Picks which view of an audit type is shown; the DNS_ members name DNS record types.
    /// </summary>
    public enum AuditTypeContext
    {
        Default,
        Details,
        ProcessPivotDetails,
        FilePivotDetails,
        MergedItemDetails,
        DNS_A,
        DNS_AAAA,
        DNS_PTR,
        DNS_NS,
        DNS_CNAME,
        DNS_DNAME,
        DNS_MB,
        DNS_MD,
        DNS_MF,
        DNS_MG,
        DNS_MR,
        DNS_MX,
        DNS_AFSDB,
        DNS_WINSR,
        DNS_WINS,
        DNS_WKS,
        DNS_SOA,
        DNS_MINFO,
        DNS_RP,
        DNS_RT,
        DNS_HINFO,
        DNS_ISDN,
        DNS_TEXT,
        DNS_X25,
        DNS_NULL,
        DNS_DHCID,
        DNS_OPT,
        DNS_KEY,
        DNS_SIG,
        DNS_RRSIG,
        DNS_DS,
        DNS_DNSKEY,
        DNS_TSIG,
        DNS_TKEY,
        DNS_ATMA,
        DNS_NXT,
        DNS_NSEC,
        DNS_SRV,
        DNS_NAPTR
    }

    /// <summary>
    /// How a column's value is interpreted for display and filtering; hash and path types let the
    /// same text be treated more specifically than String.
    /// </summary>
    public enum LogicalType
    {
        String,
        Numeric,
        Double,
        DateTime,
        Duration,
        Hex,
        MD5,
        SHA1,
        SHA256,
        FilePath,
        RegistryPath,
        URL,
        ByteSize,
        Bool,
        AsciiEncoded,
        Tag,
        Comment,
        Hash,
        IP,
        MAC,
        Port,
        Username,
        Heterogeneous,
        PID,
        SID,
        TrustStatus,
        MRIScore,
        MRIBadge,
        Alert
    }

    /// <summary>
    /// Life cycle of a long-running job; Cancelling sits between a running state and Cancelled.
    /// </summary>
    public enum ProgressState
    {
        Unknown,
        Initialized,
        Running,
        Paused,
        Completed,
        Failed,
        Queued,
        Cancelling,
        Cancelled
    }

}

namespace BelbeVia.Data
{
    /// <summary>
    /// How audit data was gathered; MemoryImage goes with IAnalysisInformation.MemoryImageLocation.
    /// </summary>
    public enum CollectionType
    {
        Unknown,
        Default,
        Triage,
        MemoryImage
    }
}
