using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace BelbeVia.Data
{
    /// <summary>
    /// The collector audit script: one parameter group per collector area, each enabled or not, and an
    /// optional XPath filter per collector module. The data utility turns it into the collector's script file.
    /// </summary>
    public class AuditScript : ScriptBase
    {
        #region Fields
        private DriverParameters driverParameters;
        private KernelHookDetectionParameters hookDetectionParameters;
        private ProcessParameters processParameters;
        private AuditScriptParameters systemParameters;
        private AuditScriptParameters diskParameters;
        private EventlogParameters eventlogParameters;
        private FileParameters fileParameters;
        private AuditScriptParameters networkArpParameters;
        private AuditScriptParameters networkDnsParameters;
        private AuditScriptParameters networkRouteParameters;
        private AuditScriptParameters portParameters;
        private FileParameters persistenceParameters;
        private AuditScriptParameters prefetchParameters;
        private AuditScriptParameters hiveListParameters;
        private RegistryParameters registryParameters;
        private ServiceParameters serviceParameters;
        private AuditScriptParameters systemRestoreParameters;
        private TaskParameters taskParameters;
        private AuditScriptParameters userAccountParameters;
        private AuditScriptParameters volumeParameters;
        private BrowserHistoryParameters browserHistoryParameters;
        private bool enableFullAcquire;
        private string cookieHistoryXpathFilter;
        private bool useCookieHistoryXpathFilter;
        private string diskXpathFilter;
        private bool useDiskXpathFilter;
        private string driverModuleListXpathFilter;
        private bool useDriverModuleListXpathFilter;
        private string driverSignatureXpathFilter;
        private bool useDriverSignatureXpathFilter;
        private string eventlogXpathFilter;
        private bool useEventlogXpathFilter;
        private string fileApiXpathFilter;
        private bool useFileApiXpathFilter;
        private string fileDownloadHistoryXpathFilter;
        private bool useFileDownloadHistoryXpathFilter;
        private string fileRawXpathFilter;
        private bool useFileRawXpathFilter;
        private string formHistoryXpathFilter;
        private bool useFormHistoryXpathFilter;
        private string hiveListXpathFilter;
        private bool useHiveListXpathFilter;
        private string hookDetectionXpathFilter;
        private bool useHookDetectionXpathFilter;
        private string networkArpXpathFilter;
        private bool useNetworkArpXpathFilter;
        private string networkDnsXpathFilter;
        private bool useNetworkDnsXpathFilter;
        private string networkRouteXpathFilter;
        private bool useNetworkRouteXpathFilter;
        private string persistenceXpathFilter;
        private bool usePersistenceXpathFilter;
        private string portXpathFilter;
        private bool usePortXpathFilter;
        private string prefetchXpathFilter;
        private bool usePrefetchXpathFilter;
        private string processApiXpathFilter;
        private bool useProcessApiXpathFilter;
        private string processHandleXpathFilter;
        private bool useProcessHandleXpathFilter;
        private string processMemoryXpathFilter;
        private bool useProcessMemoryXpathFilter;
        private string registryApiXpathFilter;
        private bool useRegistryApiXpathFilter;
        private string registryRawXpathFilter;
        private bool useRegistryRawXpathFilter;
        private string serviceXpathFilter;
        private bool useServiceXpathFilter;
        private string systemRestoreXpathFilter;
        private bool useSystemRestoreXpathFilter;
        private string taskXpathFilter;
        private bool useTaskXpathFilter;
        private string urlHistoryXpathFilter;
        private bool useUrlHistoryXpathFilter;
        private string userAccountXpathFilter;
        private bool useUserAccountXpathFilter;
        private string volumeXpathFilter;
        private bool useVolumeXpathFilter;
        #endregion

        #region Constructors
        /// <summary>
        /// A script with every parameter group enabled.
        /// </summary>
        public AuditScript()
            : this(true)
        {
        }

        /// <summary>
        /// A script whose parameter groups are all enabled or all disabled; each group starts with its own
        /// defaults.
        /// </summary>
        /// <param name="enabled">Whether the groups start enabled.</param>
        public AuditScript(bool enabled)
        {
            this.DriverParameters = new DriverParameters { Script = this, Enabled = enabled };
            this.HookDetectionParameters = new KernelHookDetectionParameters { Script = this, Enabled = enabled };
            this.ProcessParameters = new ProcessParameters { Script = this, Enabled = enabled };
            this.SystemParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.DiskParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.EventlogParameters = new EventlogParameters { Script = this, Enabled = enabled };
            this.FileParameters = new FileParameters { Script = this, Enabled = enabled };
            this.NetworkArpParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.NetworkDnsParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.NetworkRouteParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.PortParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.PersistenceParameters = new FileParameters { Script = this, Enabled = enabled };
            this.PrefetchParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.HiveListParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.RegistryParameters = new RegistryParameters { Script = this, Enabled = enabled };
            this.ServiceParameters = new ServiceParameters { Script = this, Enabled = enabled };
            this.SystemRestoreParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.TaskParameters = new TaskParameters { Script = this, Enabled = enabled };
            this.UserAccountParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.VolumeParameters = new AuditScriptParameters { Script = this, Enabled = enabled };
            this.BrowserHistoryParameters = new BrowserHistoryParameters { Script = this, Enabled = enabled };
        }
        #endregion

        #region Parameter Groups
        /// <summary>
        /// The Driver collection parameters.
        /// </summary>
        public DriverParameters DriverParameters
        {
            get { return this.driverParameters; }
            set { this.SetField(ref this.driverParameters, value, "DriverParameters"); }
        }

        /// <summary>
        /// The HookDetection collection parameters.
        /// </summary>
        public KernelHookDetectionParameters HookDetectionParameters
        {
            get { return this.hookDetectionParameters; }
            set { this.SetField(ref this.hookDetectionParameters, value, "HookDetectionParameters"); }
        }

        /// <summary>
        /// The Process collection parameters.
        /// </summary>
        public ProcessParameters ProcessParameters
        {
            get { return this.processParameters; }
            set { this.SetField(ref this.processParameters, value, "ProcessParameters"); }
        }

        /// <summary>
        /// The System collection parameters.
        /// </summary>
        public AuditScriptParameters SystemParameters
        {
            get { return this.systemParameters; }
            set { this.SetField(ref this.systemParameters, value, "SystemParameters"); }
        }

        /// <summary>
        /// The Disk collection parameters.
        /// </summary>
        public AuditScriptParameters DiskParameters
        {
            get { return this.diskParameters; }
            set { this.SetField(ref this.diskParameters, value, "DiskParameters"); }
        }

        /// <summary>
        /// The Eventlog collection parameters.
        /// </summary>
        public EventlogParameters EventlogParameters
        {
            get { return this.eventlogParameters; }
            set { this.SetField(ref this.eventlogParameters, value, "EventlogParameters"); }
        }

        /// <summary>
        /// The File collection parameters.
        /// </summary>
        public FileParameters FileParameters
        {
            get { return this.fileParameters; }
            set { this.SetField(ref this.fileParameters, value, "FileParameters"); }
        }

        /// <summary>
        /// The NetworkArp collection parameters.
        /// </summary>
        public AuditScriptParameters NetworkArpParameters
        {
            get { return this.networkArpParameters; }
            set { this.SetField(ref this.networkArpParameters, value, "NetworkArpParameters"); }
        }

        /// <summary>
        /// The NetworkDns collection parameters.
        /// </summary>
        public AuditScriptParameters NetworkDnsParameters
        {
            get { return this.networkDnsParameters; }
            set { this.SetField(ref this.networkDnsParameters, value, "NetworkDnsParameters"); }
        }

        /// <summary>
        /// The NetworkRoute collection parameters.
        /// </summary>
        public AuditScriptParameters NetworkRouteParameters
        {
            get { return this.networkRouteParameters; }
            set { this.SetField(ref this.networkRouteParameters, value, "NetworkRouteParameters"); }
        }

        /// <summary>
        /// The Port collection parameters.
        /// </summary>
        public AuditScriptParameters PortParameters
        {
            get { return this.portParameters; }
            set { this.SetField(ref this.portParameters, value, "PortParameters"); }
        }

        /// <summary>
        /// The Persistence collection parameters.
        /// </summary>
        public FileParameters PersistenceParameters
        {
            get { return this.persistenceParameters; }
            set { this.SetField(ref this.persistenceParameters, value, "PersistenceParameters"); }
        }

        /// <summary>
        /// The Prefetch collection parameters.
        /// </summary>
        public AuditScriptParameters PrefetchParameters
        {
            get { return this.prefetchParameters; }
            set { this.SetField(ref this.prefetchParameters, value, "PrefetchParameters"); }
        }

        /// <summary>
        /// The HiveList collection parameters.
        /// </summary>
        public AuditScriptParameters HiveListParameters
        {
            get { return this.hiveListParameters; }
            set { this.SetField(ref this.hiveListParameters, value, "HiveListParameters"); }
        }

        /// <summary>
        /// The Registry collection parameters.
        /// </summary>
        public RegistryParameters RegistryParameters
        {
            get { return this.registryParameters; }
            set { this.SetField(ref this.registryParameters, value, "RegistryParameters"); }
        }

        /// <summary>
        /// The Service collection parameters.
        /// </summary>
        public ServiceParameters ServiceParameters
        {
            get { return this.serviceParameters; }
            set { this.SetField(ref this.serviceParameters, value, "ServiceParameters"); }
        }

        /// <summary>
        /// The SystemRestore collection parameters.
        /// </summary>
        public AuditScriptParameters SystemRestoreParameters
        {
            get { return this.systemRestoreParameters; }
            set { this.SetField(ref this.systemRestoreParameters, value, "SystemRestoreParameters"); }
        }

        /// <summary>
        /// The Task collection parameters.
        /// </summary>
        public TaskParameters TaskParameters
        {
            get { return this.taskParameters; }
            set { this.SetField(ref this.taskParameters, value, "TaskParameters"); }
        }

        /// <summary>
        /// The UserAccount collection parameters.
        /// </summary>
        public AuditScriptParameters UserAccountParameters
        {
            get { return this.userAccountParameters; }
            set { this.SetField(ref this.userAccountParameters, value, "UserAccountParameters"); }
        }

        /// <summary>
        /// The Volume collection parameters.
        /// </summary>
        public AuditScriptParameters VolumeParameters
        {
            get { return this.volumeParameters; }
            set { this.SetField(ref this.volumeParameters, value, "VolumeParameters"); }
        }

        /// <summary>
        /// The BrowserHistory collection parameters.
        /// </summary>
        public BrowserHistoryParameters BrowserHistoryParameters
        {
            get { return this.browserHistoryParameters; }
            set { this.SetField(ref this.browserHistoryParameters, value, "BrowserHistoryParameters"); }
        }

        /// <summary>
        /// Whether a live collection also acquires a full memory image.
        /// </summary>
        public bool EnableFullAcquire
        {
            get { return this.enableFullAcquire; }
            set { this.SetField(ref this.enableFullAcquire, value, "EnableFullAcquire"); }
        }
        #endregion

        #region XPath Filters
        /// <summary>
        /// XPath filter applied to the CookieHistory module's results.
        /// </summary>
        public string CookieHistoryXpathFilter
        {
            get { return this.cookieHistoryXpathFilter; }
            set { this.SetField(ref this.cookieHistoryXpathFilter, value, "CookieHistoryXpathFilter"); }
        }

        /// <summary>
        /// Whether CookieHistoryXpathFilter is applied.
        /// </summary>
        public bool UseCookieHistoryXpathFilter
        {
            get { return this.useCookieHistoryXpathFilter; }
            set { this.SetField(ref this.useCookieHistoryXpathFilter, value, "UseCookieHistoryXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the Disk module's results.
        /// </summary>
        public string DiskXpathFilter
        {
            get { return this.diskXpathFilter; }
            set { this.SetField(ref this.diskXpathFilter, value, "DiskXpathFilter"); }
        }

        /// <summary>
        /// Whether DiskXpathFilter is applied.
        /// </summary>
        public bool UseDiskXpathFilter
        {
            get { return this.useDiskXpathFilter; }
            set { this.SetField(ref this.useDiskXpathFilter, value, "UseDiskXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the DriverModuleList module's results.
        /// </summary>
        public string DriverModuleListXpathFilter
        {
            get { return this.driverModuleListXpathFilter; }
            set { this.SetField(ref this.driverModuleListXpathFilter, value, "DriverModuleListXpathFilter"); }
        }

        /// <summary>
        /// Whether DriverModuleListXpathFilter is applied.
        /// </summary>
        public bool UseDriverModuleListXpathFilter
        {
            get { return this.useDriverModuleListXpathFilter; }
            set { this.SetField(ref this.useDriverModuleListXpathFilter, value, "UseDriverModuleListXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the DriverSignature module's results.
        /// </summary>
        public string DriverSignatureXpathFilter
        {
            get { return this.driverSignatureXpathFilter; }
            set { this.SetField(ref this.driverSignatureXpathFilter, value, "DriverSignatureXpathFilter"); }
        }

        /// <summary>
        /// Whether DriverSignatureXpathFilter is applied.
        /// </summary>
        public bool UseDriverSignatureXpathFilter
        {
            get { return this.useDriverSignatureXpathFilter; }
            set { this.SetField(ref this.useDriverSignatureXpathFilter, value, "UseDriverSignatureXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the Eventlog module's results.
        /// </summary>
        public string EventlogXpathFilter
        {
            get { return this.eventlogXpathFilter; }
            set { this.SetField(ref this.eventlogXpathFilter, value, "EventlogXpathFilter"); }
        }

        /// <summary>
        /// Whether EventlogXpathFilter is applied.
        /// </summary>
        public bool UseEventlogXpathFilter
        {
            get { return this.useEventlogXpathFilter; }
            set { this.SetField(ref this.useEventlogXpathFilter, value, "UseEventlogXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the FileApi module's results.
        /// </summary>
        public string FileApiXpathFilter
        {
            get { return this.fileApiXpathFilter; }
            set { this.SetField(ref this.fileApiXpathFilter, value, "FileApiXpathFilter"); }
        }

        /// <summary>
        /// Whether FileApiXpathFilter is applied.
        /// </summary>
        public bool UseFileApiXpathFilter
        {
            get { return this.useFileApiXpathFilter; }
            set { this.SetField(ref this.useFileApiXpathFilter, value, "UseFileApiXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the FileDownloadHistory module's results.
        /// </summary>
        public string FileDownloadHistoryXpathFilter
        {
            get { return this.fileDownloadHistoryXpathFilter; }
            set { this.SetField(ref this.fileDownloadHistoryXpathFilter, value, "FileDownloadHistoryXpathFilter"); }
        }

        /// <summary>
        /// Whether FileDownloadHistoryXpathFilter is applied.
        /// </summary>
        public bool UseFileDownloadHistoryXpathFilter
        {
            get { return this.useFileDownloadHistoryXpathFilter; }
            set { this.SetField(ref this.useFileDownloadHistoryXpathFilter, value, "UseFileDownloadHistoryXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the FileRaw module's results.
        /// </summary>
        public string FileRawXpathFilter
        {
            get { return this.fileRawXpathFilter; }
            set { this.SetField(ref this.fileRawXpathFilter, value, "FileRawXpathFilter"); }
        }

        /// <summary>
        /// Whether FileRawXpathFilter is applied.
        /// </summary>
        public bool UseFileRawXpathFilter
        {
            get { return this.useFileRawXpathFilter; }
            set { this.SetField(ref this.useFileRawXpathFilter, value, "UseFileRawXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the FormHistory module's results.
        /// </summary>
        public string FormHistoryXpathFilter
        {
            get { return this.formHistoryXpathFilter; }
            set { this.SetField(ref this.formHistoryXpathFilter, value, "FormHistoryXpathFilter"); }
        }

        /// <summary>
        /// Whether FormHistoryXpathFilter is applied.
        /// </summary>
        public bool UseFormHistoryXpathFilter
        {
            get { return this.useFormHistoryXpathFilter; }
            set { this.SetField(ref this.useFormHistoryXpathFilter, value, "UseFormHistoryXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the HiveList module's results.
        /// </summary>
        public string HiveListXpathFilter
        {
            get { return this.hiveListXpathFilter; }
            set { this.SetField(ref this.hiveListXpathFilter, value, "HiveListXpathFilter"); }
        }

        /// <summary>
        /// Whether HiveListXpathFilter is applied.
        /// </summary>
        public bool UseHiveListXpathFilter
        {
            get { return this.useHiveListXpathFilter; }
            set { this.SetField(ref this.useHiveListXpathFilter, value, "UseHiveListXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the HookDetection module's results.
        /// </summary>
        public string HookDetectionXpathFilter
        {
            get { return this.hookDetectionXpathFilter; }
            set { this.SetField(ref this.hookDetectionXpathFilter, value, "HookDetectionXpathFilter"); }
        }

        /// <summary>
        /// Whether HookDetectionXpathFilter is applied.
        /// </summary>
        public bool UseHookDetectionXpathFilter
        {
            get { return this.useHookDetectionXpathFilter; }
            set { this.SetField(ref this.useHookDetectionXpathFilter, value, "UseHookDetectionXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the NetworkArp module's results.
        /// </summary>
        public string NetworkArpXpathFilter
        {
            get { return this.networkArpXpathFilter; }
            set { this.SetField(ref this.networkArpXpathFilter, value, "NetworkArpXpathFilter"); }
        }

        /// <summary>
        /// Whether NetworkArpXpathFilter is applied.
        /// </summary>
        public bool UseNetworkArpXpathFilter
        {
            get { return this.useNetworkArpXpathFilter; }
            set { this.SetField(ref this.useNetworkArpXpathFilter, value, "UseNetworkArpXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the NetworkDns module's results.
        /// </summary>
        public string NetworkDnsXpathFilter
        {
            get { return this.networkDnsXpathFilter; }
            set { this.SetField(ref this.networkDnsXpathFilter, value, "NetworkDnsXpathFilter"); }
        }

        /// <summary>
        /// Whether NetworkDnsXpathFilter is applied.
        /// </summary>
        public bool UseNetworkDnsXpathFilter
        {
            get { return this.useNetworkDnsXpathFilter; }
            set { this.SetField(ref this.useNetworkDnsXpathFilter, value, "UseNetworkDnsXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the NetworkRoute module's results.
        /// </summary>
        public string NetworkRouteXpathFilter
        {
            get { return this.networkRouteXpathFilter; }
            set { this.SetField(ref this.networkRouteXpathFilter, value, "NetworkRouteXpathFilter"); }
        }

        /// <summary>
        /// Whether NetworkRouteXpathFilter is applied.
        /// </summary>
        public bool UseNetworkRouteXpathFilter
        {
            get { return this.useNetworkRouteXpathFilter; }
            set { this.SetField(ref this.useNetworkRouteXpathFilter, value, "UseNetworkRouteXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the Persistence module's results.
        /// </summary>
        public string PersistenceXpathFilter
        {
            get { return this.persistenceXpathFilter; }
            set { this.SetField(ref this.persistenceXpathFilter, value, "PersistenceXpathFilter"); }
        }

        /// <summary>
        /// Whether PersistenceXpathFilter is applied.
        /// </summary>
        public bool UsePersistenceXpathFilter
        {
            get { return this.usePersistenceXpathFilter; }
            set { this.SetField(ref this.usePersistenceXpathFilter, value, "UsePersistenceXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the Port module's results.
        /// </summary>
        public string PortXpathFilter
        {
            get { return this.portXpathFilter; }
            set { this.SetField(ref this.portXpathFilter, value, "PortXpathFilter"); }
        }

        /// <summary>
        /// Whether PortXpathFilter is applied.
        /// </summary>
        public bool UsePortXpathFilter
        {
            get { return this.usePortXpathFilter; }
            set { this.SetField(ref this.usePortXpathFilter, value, "UsePortXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the Prefetch module's results.
        /// </summary>
        public string PrefetchXpathFilter
        {
            get { return this.prefetchXpathFilter; }
            set { this.SetField(ref this.prefetchXpathFilter, value, "PrefetchXpathFilter"); }
        }

        /// <summary>
        /// Whether PrefetchXpathFilter is applied.
        /// </summary>
        public bool UsePrefetchXpathFilter
        {
            get { return this.usePrefetchXpathFilter; }
            set { this.SetField(ref this.usePrefetchXpathFilter, value, "UsePrefetchXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the ProcessApi module's results.
        /// </summary>
        public string ProcessApiXpathFilter
        {
            get { return this.processApiXpathFilter; }
            set { this.SetField(ref this.processApiXpathFilter, value, "ProcessApiXpathFilter"); }
        }

        /// <summary>
        /// Whether ProcessApiXpathFilter is applied.
        /// </summary>
        public bool UseProcessApiXpathFilter
        {
            get { return this.useProcessApiXpathFilter; }
            set { this.SetField(ref this.useProcessApiXpathFilter, value, "UseProcessApiXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the ProcessHandle module's results.
        /// </summary>
        public string ProcessHandleXpathFilter
        {
            get { return this.processHandleXpathFilter; }
            set { this.SetField(ref this.processHandleXpathFilter, value, "ProcessHandleXpathFilter"); }
        }

        /// <summary>
        /// Whether ProcessHandleXpathFilter is applied.
        /// </summary>
        public bool UseProcessHandleXpathFilter
        {
            get { return this.useProcessHandleXpathFilter; }
            set { this.SetField(ref this.useProcessHandleXpathFilter, value, "UseProcessHandleXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the ProcessMemory module's results.
        /// </summary>
        public string ProcessMemoryXpathFilter
        {
            get { return this.processMemoryXpathFilter; }
            set { this.SetField(ref this.processMemoryXpathFilter, value, "ProcessMemoryXpathFilter"); }
        }

        /// <summary>
        /// Whether ProcessMemoryXpathFilter is applied.
        /// </summary>
        public bool UseProcessMemoryXpathFilter
        {
            get { return this.useProcessMemoryXpathFilter; }
            set { this.SetField(ref this.useProcessMemoryXpathFilter, value, "UseProcessMemoryXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the RegistryApi module's results.
        /// </summary>
        public string RegistryApiXpathFilter
        {
            get { return this.registryApiXpathFilter; }
            set { this.SetField(ref this.registryApiXpathFilter, value, "RegistryApiXpathFilter"); }
        }

        /// <summary>
        /// Whether RegistryApiXpathFilter is applied.
        /// </summary>
        public bool UseRegistryApiXpathFilter
        {
            get { return this.useRegistryApiXpathFilter; }
            set { this.SetField(ref this.useRegistryApiXpathFilter, value, "UseRegistryApiXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the RegistryRaw module's results.
        /// </summary>
        public string RegistryRawXpathFilter
        {
            get { return this.registryRawXpathFilter; }
            set { this.SetField(ref this.registryRawXpathFilter, value, "RegistryRawXpathFilter"); }
        }

        /// <summary>
        /// Whether RegistryRawXpathFilter is applied.
        /// </summary>
        public bool UseRegistryRawXpathFilter
        {
            get { return this.useRegistryRawXpathFilter; }
            set { this.SetField(ref this.useRegistryRawXpathFilter, value, "UseRegistryRawXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the Service module's results.
        /// </summary>
        public string ServiceXpathFilter
        {
            get { return this.serviceXpathFilter; }
            set { this.SetField(ref this.serviceXpathFilter, value, "ServiceXpathFilter"); }
        }

        /// <summary>
        /// Whether ServiceXpathFilter is applied.
        /// </summary>
        public bool UseServiceXpathFilter
        {
            get { return this.useServiceXpathFilter; }
            set { this.SetField(ref this.useServiceXpathFilter, value, "UseServiceXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the SystemRestore module's results.
        /// </summary>
        public string SystemRestoreXpathFilter
        {
            get { return this.systemRestoreXpathFilter; }
            set { this.SetField(ref this.systemRestoreXpathFilter, value, "SystemRestoreXpathFilter"); }
        }

        /// <summary>
        /// Whether SystemRestoreXpathFilter is applied.
        /// </summary>
        public bool UseSystemRestoreXpathFilter
        {
            get { return this.useSystemRestoreXpathFilter; }
            set { this.SetField(ref this.useSystemRestoreXpathFilter, value, "UseSystemRestoreXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the Task module's results.
        /// </summary>
        public string TaskXpathFilter
        {
            get { return this.taskXpathFilter; }
            set { this.SetField(ref this.taskXpathFilter, value, "TaskXpathFilter"); }
        }

        /// <summary>
        /// Whether TaskXpathFilter is applied.
        /// </summary>
        public bool UseTaskXpathFilter
        {
            get { return this.useTaskXpathFilter; }
            set { this.SetField(ref this.useTaskXpathFilter, value, "UseTaskXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the UrlHistory module's results.
        /// </summary>
        public string UrlHistoryXpathFilter
        {
            get { return this.urlHistoryXpathFilter; }
            set { this.SetField(ref this.urlHistoryXpathFilter, value, "UrlHistoryXpathFilter"); }
        }

        /// <summary>
        /// Whether UrlHistoryXpathFilter is applied.
        /// </summary>
        public bool UseUrlHistoryXpathFilter
        {
            get { return this.useUrlHistoryXpathFilter; }
            set { this.SetField(ref this.useUrlHistoryXpathFilter, value, "UseUrlHistoryXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the UserAccount module's results.
        /// </summary>
        public string UserAccountXpathFilter
        {
            get { return this.userAccountXpathFilter; }
            set { this.SetField(ref this.userAccountXpathFilter, value, "UserAccountXpathFilter"); }
        }

        /// <summary>
        /// Whether UserAccountXpathFilter is applied.
        /// </summary>
        public bool UseUserAccountXpathFilter
        {
            get { return this.useUserAccountXpathFilter; }
            set { this.SetField(ref this.useUserAccountXpathFilter, value, "UseUserAccountXpathFilter"); }
        }

        /// <summary>
        /// XPath filter applied to the Volume module's results.
        /// </summary>
        public string VolumeXpathFilter
        {
            get { return this.volumeXpathFilter; }
            set { this.SetField(ref this.volumeXpathFilter, value, "VolumeXpathFilter"); }
        }

        /// <summary>
        /// Whether VolumeXpathFilter is applied.
        /// </summary>
        public bool UseVolumeXpathFilter
        {
            get { return this.useVolumeXpathFilter; }
            set { this.SetField(ref this.useVolumeXpathFilter, value, "UseVolumeXpathFilter"); }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// A new script of the given kind: Blank/EmptyScript collects nothing, Compromise starts empty for
        /// the groups a collection names, QuickScript collects the live system state only, Standard adds
        /// drivers, hooks, event logs, history and the other host artifacts, and Comprehensive/CompleteScript
        /// also lists files, the registry and persistence.
        /// </summary>
        /// <param name="type">The kind of script.</param>
        /// <param name="useScriptOptions">Whether the user's script options (preserve times, raw mode,
        /// prevent hibernation) are applied.</param>
        /// <returns>The script.</returns>
        public static IScriptAdapter GetPreconfiguredScriptByType(AuditScriptType type, bool useScriptOptions = true)
        {
            AuditScript script;
            switch (type)
            {
                case AuditScriptType.CompleteScript:
                    script = new AuditScript(true);
                    break;
                case AuditScriptType.StandardScript:
                    script = new AuditScript(true);
                    script.FileParameters.Enabled = false;
                    script.PersistenceParameters.Enabled = false;
                    script.RegistryParameters.Enabled = false;
                    break;
                case AuditScriptType.QuickScript:
                    script = new AuditScript(false);
                    script.ProcessParameters.Enabled = true;
                    script.SystemParameters.Enabled = true;
                    script.NetworkArpParameters.Enabled = true;
                    script.NetworkDnsParameters.Enabled = true;
                    script.NetworkRouteParameters.Enabled = true;
                    script.PortParameters.Enabled = true;
                    script.ServiceParameters.Enabled = true;
                    script.TaskParameters.Enabled = true;
                    script.UserAccountParameters.Enabled = true;
                    break;
                default:
                    script = new AuditScript(false);
                    break;
            }

            if (useScriptOptions)
            {
                script.ApplyScriptOptions(
                    Properties.ScriptOptionsConfigurationSettings.Default.PreserveTimes,
                    Properties.ScriptOptionsConfigurationSettings.Default.RawMode,
                    Properties.ScriptOptionsConfigurationSettings.Default.PreventHibernation);
            }
            return script;
        }

        /// <summary>
        /// Checks an XPath filter expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>Null when it compiles, otherwise the reason it does not.</returns>
        public static string ValidateXpathExpression(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return "XPath expression is empty";
            }
            try
            {
                XPathExpression.Compile(expression);
                return null;
            }
            catch (XPathException ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sets the preserve times and raw mode options on the groups that have them, and prevent
        /// hibernation on every group.
        /// </summary>
        public void ApplyScriptOptions(bool preserveTimes, bool rawMode, bool preventHibernation)
        {
            this.DriverParameters.PreserveTimes = preserveTimes;
            this.ProcessParameters.PreserveTimes = preserveTimes;
            this.FileParameters.PreserveTimes = preserveTimes;
            this.PersistenceParameters.PreserveTimes = preserveTimes;
            this.ServiceParameters.PreserveTimes = preserveTimes;
            this.TaskParameters.PreserveTimes = preserveTimes;
            this.DriverParameters.RawMode = rawMode;
            this.ProcessParameters.RawMode = rawMode;
            this.ServiceParameters.RawMode = rawMode;
            this.TaskParameters.RawMode = rawMode;
            foreach (var group in this.ParameterGroups)
            {
                group.Value.PreventHibernation = preventHibernation;
            }
        }

        /// <summary>
        /// Merges another audit script into this one: a group enabled there is enabled here and takes the
        /// options it has on, and a filter used there is used here.
        /// </summary>
        /// <param name="that">The other script.</param>
        public override void MergeScripts(IScriptAdapter that)
        {
            AuditScript other = that as AuditScript;
            if (other == null)
            {
                return;
            }
            Dictionary<string, AuditScriptParameters> otherGroups = other.ParameterGroups;
            foreach (var group in this.ParameterGroups)
            {
                AuditScriptParameters otherGroup = otherGroups[group.Key];
                if (otherGroup.Enabled)
                {
                    group.Value.FixScript(otherGroup);
                }
            }
            this.EnableFullAcquire |= other.EnableFullAcquire;
            this.RedlineOnly |= other.RedlineOnly;
            if (other.UseCookieHistoryXpathFilter)
            {
                this.CookieHistoryXpathFilter = other.CookieHistoryXpathFilter;
                this.UseCookieHistoryXpathFilter = true;
            }
            if (other.UseDiskXpathFilter)
            {
                this.DiskXpathFilter = other.DiskXpathFilter;
                this.UseDiskXpathFilter = true;
            }
            if (other.UseDriverModuleListXpathFilter)
            {
                this.DriverModuleListXpathFilter = other.DriverModuleListXpathFilter;
                this.UseDriverModuleListXpathFilter = true;
            }
            if (other.UseDriverSignatureXpathFilter)
            {
                this.DriverSignatureXpathFilter = other.DriverSignatureXpathFilter;
                this.UseDriverSignatureXpathFilter = true;
            }
            if (other.UseEventlogXpathFilter)
            {
                this.EventlogXpathFilter = other.EventlogXpathFilter;
                this.UseEventlogXpathFilter = true;
            }
            if (other.UseFileApiXpathFilter)
            {
                this.FileApiXpathFilter = other.FileApiXpathFilter;
                this.UseFileApiXpathFilter = true;
            }
            if (other.UseFileDownloadHistoryXpathFilter)
            {
                this.FileDownloadHistoryXpathFilter = other.FileDownloadHistoryXpathFilter;
                this.UseFileDownloadHistoryXpathFilter = true;
            }
            if (other.UseFileRawXpathFilter)
            {
                this.FileRawXpathFilter = other.FileRawXpathFilter;
                this.UseFileRawXpathFilter = true;
            }
            if (other.UseFormHistoryXpathFilter)
            {
                this.FormHistoryXpathFilter = other.FormHistoryXpathFilter;
                this.UseFormHistoryXpathFilter = true;
            }
            if (other.UseHiveListXpathFilter)
            {
                this.HiveListXpathFilter = other.HiveListXpathFilter;
                this.UseHiveListXpathFilter = true;
            }
            if (other.UseHookDetectionXpathFilter)
            {
                this.HookDetectionXpathFilter = other.HookDetectionXpathFilter;
                this.UseHookDetectionXpathFilter = true;
            }
            if (other.UseNetworkArpXpathFilter)
            {
                this.NetworkArpXpathFilter = other.NetworkArpXpathFilter;
                this.UseNetworkArpXpathFilter = true;
            }
            if (other.UseNetworkDnsXpathFilter)
            {
                this.NetworkDnsXpathFilter = other.NetworkDnsXpathFilter;
                this.UseNetworkDnsXpathFilter = true;
            }
            if (other.UseNetworkRouteXpathFilter)
            {
                this.NetworkRouteXpathFilter = other.NetworkRouteXpathFilter;
                this.UseNetworkRouteXpathFilter = true;
            }
            if (other.UsePersistenceXpathFilter)
            {
                this.PersistenceXpathFilter = other.PersistenceXpathFilter;
                this.UsePersistenceXpathFilter = true;
            }
            if (other.UsePortXpathFilter)
            {
                this.PortXpathFilter = other.PortXpathFilter;
                this.UsePortXpathFilter = true;
            }
            if (other.UsePrefetchXpathFilter)
            {
                this.PrefetchXpathFilter = other.PrefetchXpathFilter;
                this.UsePrefetchXpathFilter = true;
            }
            if (other.UseProcessApiXpathFilter)
            {
                this.ProcessApiXpathFilter = other.ProcessApiXpathFilter;
                this.UseProcessApiXpathFilter = true;
            }
            if (other.UseProcessHandleXpathFilter)
            {
                this.ProcessHandleXpathFilter = other.ProcessHandleXpathFilter;
                this.UseProcessHandleXpathFilter = true;
            }
            if (other.UseProcessMemoryXpathFilter)
            {
                this.ProcessMemoryXpathFilter = other.ProcessMemoryXpathFilter;
                this.UseProcessMemoryXpathFilter = true;
            }
            if (other.UseRegistryApiXpathFilter)
            {
                this.RegistryApiXpathFilter = other.RegistryApiXpathFilter;
                this.UseRegistryApiXpathFilter = true;
            }
            if (other.UseRegistryRawXpathFilter)
            {
                this.RegistryRawXpathFilter = other.RegistryRawXpathFilter;
                this.UseRegistryRawXpathFilter = true;
            }
            if (other.UseServiceXpathFilter)
            {
                this.ServiceXpathFilter = other.ServiceXpathFilter;
                this.UseServiceXpathFilter = true;
            }
            if (other.UseSystemRestoreXpathFilter)
            {
                this.SystemRestoreXpathFilter = other.SystemRestoreXpathFilter;
                this.UseSystemRestoreXpathFilter = true;
            }
            if (other.UseTaskXpathFilter)
            {
                this.TaskXpathFilter = other.TaskXpathFilter;
                this.UseTaskXpathFilter = true;
            }
            if (other.UseUrlHistoryXpathFilter)
            {
                this.UrlHistoryXpathFilter = other.UrlHistoryXpathFilter;
                this.UseUrlHistoryXpathFilter = true;
            }
            if (other.UseUserAccountXpathFilter)
            {
                this.UserAccountXpathFilter = other.UserAccountXpathFilter;
                this.UseUserAccountXpathFilter = true;
            }
            if (other.UseVolumeXpathFilter)
            {
                this.VolumeXpathFilter = other.VolumeXpathFilter;
                this.UseVolumeXpathFilter = true;
            }
        }

        /// <summary>
        /// Brings in the options another script has on, as for a script written against an older schema.
        /// </summary>
        /// <param name="that">The other script.</param>
        public override void FixScript(IScriptAdapter that)
        {
            AuditScript other = that as AuditScript;
            if (other == null)
            {
                return;
            }
            Dictionary<string, AuditScriptParameters> otherGroups = other.ParameterGroups;
            foreach (var group in this.ParameterGroups)
            {
                group.Value.FixScript(otherGroups[group.Key]);
            }
        }

        /// <summary>
        /// The groups whose options the other script has on and this one has not; this script gives the
        /// expected values and the other the actual ones.
        /// </summary>
        /// <param name="that">The other script.</param>
        /// <returns>One result per group with differences.</returns>
        public override ScriptConfigDiffResults GetDiff(IScriptAdapter that)
        {
            ScriptConfigDiffResults results = new ScriptConfigDiffResults();
            AuditScript other = that as AuditScript;
            if (other == null)
            {
                return results;
            }
            Dictionary<string, AuditScriptParameters> otherGroups = other.ParameterGroups;
            foreach (var group in this.ParameterGroups)
            {
                ScriptConfigDiffResult result = group.Value.GetDiff(otherGroups[group.Key]);
                if (result != null && result.ConfigParamters != null && result.ConfigParamters.Count > 0)
                {
                    result.ModuleName = group.Key;
                    results.Add(result);
                }
            }
            return results;
        }

        /// <summary>
        /// The filters the other script uses with another expression than this one.
        /// </summary>
        /// <param name="that">The other script.</param>
        /// <returns>One result per differing filter, holding the other script's filter.</returns>
        public override FilterDiffResults GetFilterDiff(IScriptAdapter that)
        {
            FilterDiffResults results = new FilterDiffResults();
            AuditScript other = that as AuditScript;
            if (other == null)
            {
                return results;
            }
            Dictionary<string, KeyValuePair<bool, string>> mine = this.Filters;
            foreach (var filter in other.Filters)
            {
                if (filter.Value.Key && (!mine[filter.Key].Key || mine[filter.Key].Value != filter.Value.Value))
                {
                    results.Add(new FilterDiffResult { ModuleName = filter.Key, IsModuleFilterEnabled = true, ModuleFilter = filter.Value.Value });
                }
            }
            return results;
        }

        /// <summary>
        /// The script is valid when no enabled group holds a field error and every filter in use compiles.
        /// </summary>
        public override void ValidateScript()
        {
            bool valid = true;
            foreach (var group in this.ParameterGroups)
            {
                if (group.Value.Enabled && group.Value.ParameterValidationError.Count > 0)
                {
                    valid = false;
                }
            }
            foreach (var filter in this.Filters)
            {
                if (filter.Value.Key && ValidateXpathExpression(filter.Value.Value) != null)
                {
                    valid = false;
                }
            }
            this.IsValid = valid;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The parameter groups by property name.
        /// </summary>
        private Dictionary<string, AuditScriptParameters> ParameterGroups
        {
            get
            {
                return new Dictionary<string, AuditScriptParameters>
                {
                    { "DriverParameters", this.DriverParameters },
                    { "HookDetectionParameters", this.HookDetectionParameters },
                    { "ProcessParameters", this.ProcessParameters },
                    { "SystemParameters", this.SystemParameters },
                    { "DiskParameters", this.DiskParameters },
                    { "EventlogParameters", this.EventlogParameters },
                    { "FileParameters", this.FileParameters },
                    { "NetworkArpParameters", this.NetworkArpParameters },
                    { "NetworkDnsParameters", this.NetworkDnsParameters },
                    { "NetworkRouteParameters", this.NetworkRouteParameters },
                    { "PortParameters", this.PortParameters },
                    { "PersistenceParameters", this.PersistenceParameters },
                    { "PrefetchParameters", this.PrefetchParameters },
                    { "HiveListParameters", this.HiveListParameters },
                    { "RegistryParameters", this.RegistryParameters },
                    { "ServiceParameters", this.ServiceParameters },
                    { "SystemRestoreParameters", this.SystemRestoreParameters },
                    { "TaskParameters", this.TaskParameters },
                    { "UserAccountParameters", this.UserAccountParameters },
                    { "VolumeParameters", this.VolumeParameters },
                    { "BrowserHistoryParameters", this.BrowserHistoryParameters },
                };
            }
        }

        /// <summary>
        /// The filters by module: whether each is used, and its expression.
        /// </summary>
        private Dictionary<string, KeyValuePair<bool, string>> Filters
        {
            get
            {
                return new Dictionary<string, KeyValuePair<bool, string>>
                {
                    { "CookieHistory", new KeyValuePair<bool, string>(this.UseCookieHistoryXpathFilter, this.CookieHistoryXpathFilter) },
                    { "Disk", new KeyValuePair<bool, string>(this.UseDiskXpathFilter, this.DiskXpathFilter) },
                    { "DriverModuleList", new KeyValuePair<bool, string>(this.UseDriverModuleListXpathFilter, this.DriverModuleListXpathFilter) },
                    { "DriverSignature", new KeyValuePair<bool, string>(this.UseDriverSignatureXpathFilter, this.DriverSignatureXpathFilter) },
                    { "Eventlog", new KeyValuePair<bool, string>(this.UseEventlogXpathFilter, this.EventlogXpathFilter) },
                    { "FileApi", new KeyValuePair<bool, string>(this.UseFileApiXpathFilter, this.FileApiXpathFilter) },
                    { "FileDownloadHistory", new KeyValuePair<bool, string>(this.UseFileDownloadHistoryXpathFilter, this.FileDownloadHistoryXpathFilter) },
                    { "FileRaw", new KeyValuePair<bool, string>(this.UseFileRawXpathFilter, this.FileRawXpathFilter) },
                    { "FormHistory", new KeyValuePair<bool, string>(this.UseFormHistoryXpathFilter, this.FormHistoryXpathFilter) },
                    { "HiveList", new KeyValuePair<bool, string>(this.UseHiveListXpathFilter, this.HiveListXpathFilter) },
                    { "HookDetection", new KeyValuePair<bool, string>(this.UseHookDetectionXpathFilter, this.HookDetectionXpathFilter) },
                    { "NetworkArp", new KeyValuePair<bool, string>(this.UseNetworkArpXpathFilter, this.NetworkArpXpathFilter) },
                    { "NetworkDns", new KeyValuePair<bool, string>(this.UseNetworkDnsXpathFilter, this.NetworkDnsXpathFilter) },
                    { "NetworkRoute", new KeyValuePair<bool, string>(this.UseNetworkRouteXpathFilter, this.NetworkRouteXpathFilter) },
                    { "Persistence", new KeyValuePair<bool, string>(this.UsePersistenceXpathFilter, this.PersistenceXpathFilter) },
                    { "Port", new KeyValuePair<bool, string>(this.UsePortXpathFilter, this.PortXpathFilter) },
                    { "Prefetch", new KeyValuePair<bool, string>(this.UsePrefetchXpathFilter, this.PrefetchXpathFilter) },
                    { "ProcessApi", new KeyValuePair<bool, string>(this.UseProcessApiXpathFilter, this.ProcessApiXpathFilter) },
                    { "ProcessHandle", new KeyValuePair<bool, string>(this.UseProcessHandleXpathFilter, this.ProcessHandleXpathFilter) },
                    { "ProcessMemory", new KeyValuePair<bool, string>(this.UseProcessMemoryXpathFilter, this.ProcessMemoryXpathFilter) },
                    { "RegistryApi", new KeyValuePair<bool, string>(this.UseRegistryApiXpathFilter, this.RegistryApiXpathFilter) },
                    { "RegistryRaw", new KeyValuePair<bool, string>(this.UseRegistryRawXpathFilter, this.RegistryRawXpathFilter) },
                    { "Service", new KeyValuePair<bool, string>(this.UseServiceXpathFilter, this.ServiceXpathFilter) },
                    { "SystemRestore", new KeyValuePair<bool, string>(this.UseSystemRestoreXpathFilter, this.SystemRestoreXpathFilter) },
                    { "Task", new KeyValuePair<bool, string>(this.UseTaskXpathFilter, this.TaskXpathFilter) },
                    { "UrlHistory", new KeyValuePair<bool, string>(this.UseUrlHistoryXpathFilter, this.UrlHistoryXpathFilter) },
                    { "UserAccount", new KeyValuePair<bool, string>(this.UseUserAccountXpathFilter, this.UserAccountXpathFilter) },
                    { "Volume", new KeyValuePair<bool, string>(this.UseVolumeXpathFilter, this.VolumeXpathFilter) },
                };
            }
        }

        /// <summary>
        /// Sets a field and raises the change notifications when the value differs.
        /// </summary>
        private void SetField<T>(ref T field, T value, string property)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                this.OnPropertyChanging(property);
                field = value;
                this.OnPropertyChanged(property);
            }
        }
        #endregion
    }
}
