namespace BelbeVia.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class BloomFilterSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static BloomFilterSettings defaultInstance = ((BloomFilterSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new BloomFilterSettings())));
        
        /// <summary>
        /// Provides access to the BloomFilterSettings settings
        /// </summary>
        /// <value>
        /// An instance of BloomFilterSettings.
        /// </value>
        public static BloomFilterSettings Default {
            get {
                return defaultInstance;
            }
        }
        /// <summary>
        /// Provides access to the DefaultArraySize setting
        /// </summary>
        /// <value>
        /// The DefaultArraySize setting.
        /// </value>
        [global::System.Configuration.DefaultSettingValueAttribute("38932437")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public int DefaultArraySize {
            get {
                return ((int)(this["DefaultArraySize"]));
            }
        }

        /// <summary>
        /// Provides access to the DefaultBitsPerEntry setting
        /// </summary>
        /// <value>
        /// The DefaultBitsPerEntry setting.
        /// </value>
        [global::System.Configuration.DefaultSettingValueAttribute("40")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public int DefaultBitsPerEntry {
            get {
                return ((int)(this["DefaultBitsPerEntry"]));
            }
        }

        /// <summary>
        /// Provides access to the DefaultTotalCount setting
        /// </summary>
        /// <value>
        /// The DefaultTotalCount setting.
        /// </value>
        [global::System.Configuration.DefaultSettingValueAttribute("676964")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public int DefaultTotalCount {
            get {
                return ((int)(this["DefaultTotalCount"]));
            }
        }

        /// <summary>
        /// Provides access to the DefaultFalsePositiveRate setting
        /// </summary>
        /// <value>
        /// The DefaultFalsePositiveRate setting.
        /// </value>
        [global::System.Configuration.DefaultSettingValueAttribute("1E-12")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public float DefaultFalsePositiveRate {
            get {
                return ((float)(this["DefaultFalsePositiveRate"]));
            }
        }

        /// <summary>
        /// Provides access to the DefaultLocation setting
        /// </summary>
        /// <value>
        /// The DefaultLocation setting.
        /// </value>
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/DefaultWhitelist.bloom")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string DefaultLocation {
            get {
                return ((string)(this["DefaultLocation"]));
            }
        }
        
        /// <summary>
        /// Provides access to the DefaultRawLocation setting
        /// </summary>
        /// <value>
        /// The DefaultRawLocation setting.
        /// </value>
        [global::System.Configuration.DefaultSettingValueAttribute("./Configuration/DefaultWhitelist.txt")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string DefaultRawLocation {
            get {
                return ((string)(this["DefaultRawLocation"]));
            }
        }
        /// <summary>
        /// Provides access to the DefaultUid setting
        /// </summary>
        /// <value>
        /// The DefaultUid setting.
        /// </value>
        [global::System.Configuration.DefaultSettingValueAttribute("0AE25079-2775-4DB3-82EF-3F98BF772622")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string DefaultUid {
            get {
                return ((string)(this["DefaultUid"]));
            }
        }

        /// <summary>
        /// Provides access to the ArraySize setting
        /// </summary>
        /// <value>
        /// The ArraySize setting.
        /// </value>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ArraySize {
            get {
                return ((int)(this["ArraySize"]));
            }
            set {
                this["ArraySize"] = value;
            }
        }

        /// <summary>
        /// Provides access to the BitsPerEntry setting
        /// </summary>
        /// <value>
        /// The BitsPerEntry setting.
        /// </value>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BitsPerEntry {
            get {
                return ((int)(this["BitsPerEntry"]));
            }
            set {
                this["BitsPerEntry"] = value;
            }
        }

        /// <summary>
        /// Provides access to the TotalCount setting
        /// </summary>
        /// <value>
        /// The TotalCount setting.
        /// </value>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TotalCount {
            get {
                return ((int)(this["TotalCount"]));
            }
            set {
                this["TotalCount"] = value;
            }
        }

        /// <summary>
        /// Provides access to the FalsePositiveRate setting
        /// </summary>
        /// <value>
        /// The FalsePositiveRate setting.
        /// </value>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public float FalsePositiveRate {
            get {
                return ((float)(this["FalsePositiveRate"]));
            }
            set {
                this["FalsePositiveRate"] = value;
            }
        }

        /// <summary>
        /// Provides access to the Location setting
        /// </summary>
        /// <value>
        /// The Location setting.
        /// </value>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Location {
            get {
                return ((string)(this["Location"]));
            }
            set {
                this["Location"] = value;
            }
        }

        /// <summary>
        /// Provides access to the RawLocation setting
        /// </summary>
        /// <value>
        /// The RawLocation setting.
        /// </value>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RawLocation {
            get {
                return ((string)(this["RawLocation"]));
            }
            set {
                this["RawLocation"] = value;
            }
        }


        /// <summary>
        /// Provides access to the Uid setting
        /// </summary>
        /// <value>
        /// The Uid setting.
        /// </value>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Uid {
            get {
                return ((string)(this["Uid"]));
            }
            set {
                this["Uid"] = value;
            }
        }

        /// <summary>
        /// Provides access to the LastUpdated setting
        /// </summary>
        /// <value>
        /// The LastUpdated setting.
        /// </value>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2012-05-24")]
        public global::System.DateTime LastUpdated {
            get {
                return ((global::System.DateTime)(this["LastUpdated"]));
            }
            set {
                this["LastUpdated"] = value;
            }
        }

        /// <summary>
        /// Provides access to the HideByDefault setting
        /// </summary>
        /// <value>
        /// The HideByDefault setting.
        /// </value>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideByDefault {
            get {
                return ((bool)(this["HideByDefault"]));
            }
            set {
                this["HideByDefault"] = value;
            }
        }

        /// <summary>
        /// Provides access to the DefaultLastUpdated setting
        /// </summary>
        /// <value>
        /// The DefaultLastUpdated setting.
        /// </value>
        [global::System.Configuration.DefaultSettingValueAttribute("2012-05-24")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public global::System.DateTime DefaultLastUpdated {
            get {
                return ((global::System.DateTime)(this["DefaultLastUpdated"]));
            }
        }
    }
}
