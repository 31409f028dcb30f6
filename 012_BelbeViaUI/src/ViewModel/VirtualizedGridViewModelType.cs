/*
 * Lists the kinds of data a virtualized grid view model can show, covering processes, memory,
 * drivers, registry, network, browser history and other collected system artifacts. Members take
 * implicit values counting from zero in declaration order, so inserting or reordering members
 * changes the values of the ones that follow.
 */
namespace BelbeVia.UI.ViewModel
{
    public enum VirtualizedGridViewModelType
    {
        Ports,
        Handles,
        ProcessStrings,
        DetailedMemorySections,
        MemorySections,
        HierarchicalProcesses,
        Processes,
        ProcessesApi,
        ProcessesHandle,
        Hooks,
        Modules,
        Devices,
        SectionImports,
        SectionExports,
        DriverImports,
        DriverExports,
        DriverStrings,
        Disks,
        Registry,
        Volumes,
        Services,
        Events,
        Files,
        Tasks,
        RegistryHives,
        Users,
        SystemInfo,
        SystemInfoNetworkAdapters,
        UrlHistory,
        CookieHistory,
        FormHistoryItem,
        FileDownloadHistory,
        ArpEntries,
        DnsEntries,
        RouteEntries,
        Prefetch,
        Persistence,
        SystemRestore,
        Strings,
        RecordData,
        Networks,
        IPs,
        IOCReport
    }
}
