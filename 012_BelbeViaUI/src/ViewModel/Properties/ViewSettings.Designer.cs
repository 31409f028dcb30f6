namespace BelbeVia.UI.ViewModel.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class ViewSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static ViewSettings defaultInstance = ((ViewSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ViewSettings())));
        
        public static ViewSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool IsInvestigativeStepSummaryExpanded {
            get {
                return ((bool)(this["IsInvestigativeStepSummaryExpanded"]));
            }
            set {
                this["IsInvestigativeStepSummaryExpanded"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("215")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.GridLength SplitterDistance {
            get {
                return ((global::System.Windows.GridLength)(this["SplitterDistance"]));
            }
            set {
                this["SplitterDistance"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.WindowState AcquisitionDialogState {
            get {
                return ((global::System.Windows.WindowState)(this["AcquisitionDialogState"]));
            }
            set {
                this["AcquisitionDialogState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double AcquisitionDialogHeight {
            get {
                return ((double)(this["AcquisitionDialogHeight"]));
            }
            set {
                this["AcquisitionDialogHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double AcquisitionDialogWidth {
            get {
                return ((double)(this["AcquisitionDialogWidth"]));
            }
            set {
                this["AcquisitionDialogWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double AcquisitionDialogTop {
            get {
                return ((double)(this["AcquisitionDialogTop"]));
            }
            set {
                this["AcquisitionDialogTop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double AcquisitionDialogLeft {
            get {
                return ((double)(this["AcquisitionDialogLeft"]));
            }
            set {
                this["AcquisitionDialogLeft"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.WindowState BackgroundDialogState {
            get {
                return ((global::System.Windows.WindowState)(this["BackgroundDialogState"]));
            }
            set {
                this["BackgroundDialogState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double BackgroundDialogHeight {
            get {
                return ((double)(this["BackgroundDialogHeight"]));
            }
            set {
                this["BackgroundDialogHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double BackgroundDialogWidth {
            get {
                return ((double)(this["BackgroundDialogWidth"]));
            }
            set {
                this["BackgroundDialogWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double BackgroundDialogTop {
            get {
                return ((double)(this["BackgroundDialogTop"]));
            }
            set {
                this["BackgroundDialogTop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double BackgroundDialogLeft {
            get {
                return ((double)(this["BackgroundDialogLeft"]));
            }
            set {
                this["BackgroundDialogLeft"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("240")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.GridLength DetailsDockWidth {
            get {
                return ((global::System.Windows.GridLength)(this["DetailsDockWidth"]));
            }
            set {
                this["DetailsDockWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double DetailsFloatWidth {
            get {
                return ((double)(this["DetailsFloatWidth"]));
            }
            set {
                this["DetailsFloatWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double DetailsFloatHeight {
            get {
                return ((double)(this["DetailsFloatHeight"]));
            }
            set {
                this["DetailsFloatHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double DetailsFloatTop {
            get {
                return ((double)(this["DetailsFloatTop"]));
            }
            set {
                this["DetailsFloatTop"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double DetailsFloatLeft {
            get {
                return ((double)(this["DetailsFloatLeft"]));
            }
            set {
                this["DetailsFloatLeft"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DetailsIsDocked {
            get {
                return ((bool)(this["DetailsIsDocked"]));
            }
            set {
                this["DetailsIsDocked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("269")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.GridLength TreeDockWidth {
            get {
                return ((global::System.Windows.GridLength)(this["TreeDockWidth"]));
            }
            set {
                this["TreeDockWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool TreeApplyRecursively {
            get {
                return ((bool)(this["TreeApplyRecursively"]));
            }
            set {
                this["TreeApplyRecursively"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool TreePinned {
            get {
                return ((bool)(this["TreePinned"]));
            }
            set {
                this["TreePinned"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool IsPinned {
            get {
                return ((bool)(this["IsPinned"]));
            }
            set {
                this["IsPinned"] = value;
            }
        }
    }
}
