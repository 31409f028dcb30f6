namespace BelbeVia.Data.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class ScriptOptionsConfigurationSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static ScriptOptionsConfigurationSettings defaultInstance = ((ScriptOptionsConfigurationSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ScriptOptionsConfigurationSettings())));
        
        public static ScriptOptionsConfigurationSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/ScriptBuilder/DefaultBaseAuditConfiguration.xml")]
        public string DefaultScriptOptionsConfigurationLocation {
            get {
                return ((string)(this["DefaultScriptOptionsConfigurationLocation"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PreventHibernation {
            get {
                return ((bool)(this["PreventHibernation"]));
            }
            set {
                this["PreventHibernation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PreserveTimes {
            get {
                return ((bool)(this["PreserveTimes"]));
            }
            set {
                this["PreserveTimes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RawMode {
            get {
                return ((bool)(this["RawMode"]));
            }
            set {
                this["RawMode"] = value;
            }
        }
    }
}
