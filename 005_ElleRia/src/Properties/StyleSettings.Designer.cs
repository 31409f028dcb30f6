namespace ElleRia.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class StyleSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static StyleSettings defaultInstance = ((StyleSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new StyleSettings())));
        
        public static StyleSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("13")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public double ControlTextFontSize {
            get {
                return ((double)(this["ControlTextFontSize"]));
            }
            set {
                this["ControlTextFontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("22")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public double HeaderTextFontSize {
            get {
                return ((double)(this["HeaderTextFontSize"]));
            }
            set {
                this["HeaderTextFontSize"] = value;
            }
        }
    }
}
