namespace BelbeVia.UI.Properties {
    
    
    /// <summary>
    /// User settings of the views: the grid paging and filter mode, and the upgrade flag.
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
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int MaxRealizedItemCount {
            get {
                return ((int)(this["MaxRealizedItemCount"]));
            }
            set {
                this["MaxRealizedItemCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int PageSize {
            get {
                return ((int)(this["PageSize"]));
            }
            set {
                this["PageSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("And")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Xceed.Wpf.DataGrid.AutoFilterMode FilterMode {
            get {
                return ((global::Xceed.Wpf.DataGrid.AutoFilterMode)(this["FilterMode"]));
            }
            set {
                this["FilterMode"] = value;
            }
        }
    }
}
