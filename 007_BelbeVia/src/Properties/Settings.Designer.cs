namespace BelbeVia.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// The settings of the BelbeVia library.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Set until the settings of an earlier version have been upgraded on first run.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        /// <summary>
        /// Folder the collector writes audits into; empty uses AgentAudits under the temp folder.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AgentAuditsLocation {
            get {
                return ((string)(this["AgentAuditsLocation"]));
            }
            set {
                this["AgentAuditsLocation"] = value;
            }
        }
        
        /// <summary>
        /// Folder acquisitions are kept in; empty uses the built-in fallback.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultAcquisitionLocation {
            get {
                return ((string)(this["DefaultAcquisitionLocation"]));
            }
            set {
                this["DefaultAcquisitionLocation"] = value;
            }
        }
        
        /// <summary>
        /// Staging folder acquisitions are written to before they are zipped; empty uses the built-in fallback.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultAcquisitionUnsafeLocation {
            get {
                return ((string)(this["DefaultAcquisitionUnsafeLocation"]));
            }
            set {
                this["DefaultAcquisitionUnsafeLocation"] = value;
            }
        }
        
        /// <summary>
        /// Whether acquired files are moved into a password-protected zip.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseAcquisitionProtection {
            get {
                return ((bool)(this["UseAcquisitionProtection"]));
            }
            set {
                this["UseAcquisitionProtection"] = value;
            }
        }
        
        /// <summary>
        /// Password of the protected acquisition zip, also written into its readme.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("infected")]
        public string DefaultAcquisitionSafetyPassword {
            get {
                return ((string)(this["DefaultAcquisitionSafetyPassword"]));
            }
        }
        
        /// <summary>
        /// Default collector script, relative to the library's folder.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/MemoryzeAudit.xml")]
        public string DefaultMemoryzeAudit {
            get {
                return ((string)(this["DefaultMemoryzeAudit"]));
            }
        }
        
        /// <summary>
        /// Log the 64-bit collector agent writes, relative to the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Agent/x64/mAgent.log")]
        public string MIRAgentLogLocationx64 {
            get {
                return ((string)(this["MIRAgentLogLocationx64"]));
            }
        }
        
        /// <summary>
        /// Log the 32-bit collector agent writes, relative to the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Agent/x86/mAgent.log")]
        public string MIRAgentLogLocationx86 {
            get {
                return ((string)(this["MIRAgentLogLocationx86"]));
            }
        }
        
        /// <summary>
        /// The elevation proxy that starts outside programs, relative to the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./ElleRia/ElleRia.Utils.Uac.exe")]
        public string ProxyExecutableUtilLocation {
            get {
                return ((string)(this["ProxyExecutableUtilLocation"]));
            }
        }
        
        /// <summary>
        /// Milliseconds to wait between polls of a running outside program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        public int ProcessWaitTicks {
            get {
                return ((int)(this["ProcessWaitTicks"]));
            }
        }
        
        /// <summary>
        /// The 64-bit IOC finder program, relative to the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./IOCFinder/x64/IOCFinder.exe")]
        public string IOCFinderx64 {
            get {
                return ((string)(this["IOCFinderx64"]));
            }
        }
        
        /// <summary>
        /// The 32-bit IOC finder program, relative to the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./IOCFinder/x86/IOCFinder.exe")]
        public string IOCFinderx86 {
            get {
                return ((string)(this["IOCFinderx86"]));
            }
        }
        
        /// <summary>
        /// Folder IOC reports are written to; empty uses the built-in fallback.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultIOCReportDirectory {
            get {
                return ((string)(this["DefaultIOCReportDirectory"]));
            }
            set {
                this["DefaultIOCReportDirectory"] = value;
            }
        }
        
        /// <summary>
        /// Default span before and after a time wrinkle's timestamp.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:01:00")]
        public global::System.TimeSpan DefaultWrinkleTimeSpan {
            get {
                return ((global::System.TimeSpan)(this["DefaultWrinkleTimeSpan"]));
            }
            set {
                this["DefaultWrinkleTimeSpan"] = value;
            }
        }
        
        /// <summary>
        /// Saved default timeline fields; none uses the built-in list.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::BelbeVia.TimelineFields DefaultFieldSettings {
            get {
                return ((global::BelbeVia.TimelineFields)(this["DefaultFieldSettings"]));
            }
            set {
                this["DefaultFieldSettings"] = value;
            }
        }
        
        /// <summary>
        /// Installed investigative tips, relative to the library's folder.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/InvestigativeSupport.xml")]
        public string DefaultInvestigativeSupportLocation {
            get {
                return ((string)(this["DefaultInvestigativeSupportLocation"]));
            }
        }
        
        /// <summary>
        /// File name of the per-user copy of the investigative tips.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("InvestigativeSupport.xml")]
        public string InvestigativeSupportFilename {
            get {
                return ((string)(this["InvestigativeSupportFilename"]));
            }
        }
        
        /// <summary>
        /// Version of the installed investigative tips; a per-user copy of another version is replaced.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0")]
        public string InvestigativeSupportVersion {
            get {
                return ((string)(this["InvestigativeSupportVersion"]));
            }
        }
        
        /// <summary>
        /// DNS record type descriptions, relative to the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/DnsRecordTypes.xml")]
        public string DnsRecordTypeDescriptionsLocation {
            get {
                return ((string)(this["DnsRecordTypeDescriptionsLocation"]));
            }
        }
        
        /// <summary>
        /// The XSLT that turns a malware rating index report into the Word document body, relative to the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/MRISingleProcessReport.xslt")]
        public string WordMRISingleProcessReportXsltLocation {
            get {
                return ((string)(this["WordMRISingleProcessReportXsltLocation"]));
            }
        }
        
        /// <summary>
        /// The Word template the report is written into, relative to the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/MRISingleProcessReport.docx")]
        public string WordMRISingleProcessReportTemplate {
            get {
                return ((string)(this["WordMRISingleProcessReportTemplate"]));
            }
        }
    }
}
