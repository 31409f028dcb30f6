namespace BelbeVia.Data.FentaLio.Properties {
    
    
    /// <summary>
    /// Paths of the collector configuration files, relative to the application folder.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The agent's module definitions (a batch result whose processor lists the modules).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/FentaLio/ClientModules.xml")]
        public string ClientModulePath {
            get {
                return ((string)(this["ClientModulePath"]));
            }
        }
        
        /// <summary>
        /// The data formats file read into the known data formats.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/DataFormats.xml")]
        public string DataFormatsFile {
            get {
                return ((string)(this["DataFormatsFile"]));
            }
        }
        
        /// <summary>
        /// The map of OpenIOC search terms to the collector modules and parameters.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/FentaLio/OpenIOCMap.xml")]
        public string IocMapPath {
            get {
                return ((string)(this["IocMapPath"]));
            }
        }
        
        /// <summary>
        /// The script template of a driver acquisition.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/FentaLio/DriverAcquisitionScript.xml")]
        public string DefaultDriverAcquisitionAudit {
            get {
                return ((string)(this["DefaultDriverAcquisitionAudit"]));
            }
        }
        
        /// <summary>
        /// The script template of a process memory acquisition.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/FentaLio/ProcessAcquisitionScript.xml")]
        public string DefaultProcessAcquisitionAudit {
            get {
                return ((string)(this["DefaultProcessAcquisitionAudit"]));
            }
        }
        
        /// <summary>
        /// The script template of an audit, holding every audit module.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/FentaLio/AuditScript.xml")]
        public string DefaultMemoryzeAudit {
            get {
                return ((string)(this["DefaultMemoryzeAudit"]));
            }
        }
    }
}
