namespace BelbeVia.Redline.Properties {
    
    
    /// <summary>
    /// Settings of the desktop program: the main window placement, the upgrade flag, the help
    /// address and how much of an unexpected error is shown.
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
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Maximized")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.WindowState WindowState {
            get {
                return ((global::System.Windows.WindowState)(this["WindowState"]));
            }
            set {
                this["WindowState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("768")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double WindowHeight {
            get {
                return ((double)(this["WindowHeight"]));
            }
            set {
                this["WindowHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double WindowWidth {
            get {
                return ((double)(this["WindowWidth"]));
            }
            set {
                this["WindowWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double WindowTop {
            get {
                return ((double)(this["WindowTop"]));
            }
            set {
                this["WindowTop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double WindowLeft {
            get {
                return ((double)(this["WindowLeft"]));
            }
            set {
                this["WindowLeft"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string HelpURL {
            get {
                return ((string)(this["HelpURL"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::BelbeVia.Redline.ShowErrorDetails ShowErrorDetails {
            get {
                return ((global::BelbeVia.Redline.ShowErrorDetails)(this["ShowErrorDetails"]));
            }
            set {
                this["ShowErrorDetails"] = value;
            }
        }
    }
}
