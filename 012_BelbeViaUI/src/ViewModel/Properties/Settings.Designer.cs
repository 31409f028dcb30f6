namespace BelbeVia.UI.ViewModel.Properties {

    /// <summary>
    /// Settings of the view models (recent locations and sessions, paging, saved column layouts, MRI badge
    /// thresholds). The window and pane placements are in ViewSettings beside it.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// The shared instance.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// User setting AuditHandling.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Copy")]
        public global::BelbeVia.Data.AuditData.SourceAuditHandlingMethod AuditHandling {
            get {
                return ((global::BelbeVia.Data.AuditData.SourceAuditHandlingMethod)(this["AuditHandling"]));
            }
            set {
                this["AuditHandling"] = value;
            }
        }
        
        /// <summary>
        /// Application setting CanExecuteWaitInMilliseconds.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int CanExecuteWaitInMilliseconds {
            get {
                return ((int)(this["CanExecuteWaitInMilliseconds"]));
            }
        }
        
        /// <summary>
        /// Application setting DefaultFindFilterField.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Name")]
        public string DefaultFindFilterField {
            get {
                return ((string)(this["DefaultFindFilterField"]));
            }
        }
        
        /// <summary>
        /// Application setting DefaultIdFilterField.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ID")]
        public string DefaultIdFilterField {
            get {
                return ((string)(this["DefaultIdFilterField"]));
            }
        }
        
        /// <summary>
        /// User setting DefaultViewLayOutSettings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::BelbeVia.UI.ViewLayoutInfoMap DefaultViewLayOutSettings {
            get {
                return ((global::BelbeVia.UI.ViewLayoutInfoMap)(this["DefaultViewLayOutSettings"]));
            }
            set {
                this["DefaultViewLayOutSettings"] = value;
            }
        }
        
        /// <summary>
        /// Application setting DefaultViewLayoutSettingFile.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Configuration/DefaultViewLayoutSettings.xml")]
        public string DefaultViewLayoutSettingFile {
            get {
                return ((string)(this["DefaultViewLayoutSettingFile"]));
            }
        }
        
        /// <summary>
        /// User setting MRIBadgeFullScoreThreshold.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("75")]
        public int MRIBadgeFullScoreThreshold {
            get {
                return ((int)(this["MRIBadgeFullScoreThreshold"]));
            }
            set {
                this["MRIBadgeFullScoreThreshold"] = value;
            }
        }
        
        /// <summary>
        /// User setting MRIBadgeHalfScoreThreshold.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int MRIBadgeHalfScoreThreshold {
            get {
                return ((int)(this["MRIBadgeHalfScoreThreshold"]));
            }
            set {
                this["MRIBadgeHalfScoreThreshold"] = value;
            }
        }
        
        /// <summary>
        /// Application setting MaxRowsPerPage.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int MaxRowsPerPage {
            get {
                return ((int)(this["MaxRowsPerPage"]));
            }
        }
        
        /// <summary>
        /// Application setting NumberOfIssuesToShow.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int NumberOfIssuesToShow {
            get {
                return ((int)(this["NumberOfIssuesToShow"]));
            }
        }
        
        /// <summary>
        /// User setting NumberOfRecentlyOpenedSessions.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int NumberOfRecentlyOpenedSessions {
            get {
                return ((int)(this["NumberOfRecentlyOpenedSessions"]));
            }
            set {
                this["NumberOfRecentlyOpenedSessions"] = value;
            }
        }
        
        /// <summary>
        /// User setting RecentAnalysisSessionLocation.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecentAnalysisSessionLocation {
            get {
                return ((string)(this["RecentAnalysisSessionLocation"]));
            }
            set {
                this["RecentAnalysisSessionLocation"] = value;
            }
        }
        
        /// <summary>
        /// User setting RecentAuditLocation.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecentAuditLocation {
            get {
                return ((string)(this["RecentAuditLocation"]));
            }
            set {
                this["RecentAuditLocation"] = value;
            }
        }
        
        /// <summary>
        /// User setting RecentIocLocation.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecentIocLocation {
            get {
                return ((string)(this["RecentIocLocation"]));
            }
            set {
                this["RecentIocLocation"] = value;
            }
        }
        
        /// <summary>
        /// User setting RecentMd5WhitelistExportLocation.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecentMd5WhitelistExportLocation {
            get {
                return ((string)(this["RecentMd5WhitelistExportLocation"]));
            }
            set {
                this["RecentMd5WhitelistExportLocation"] = value;
            }
        }
        
        /// <summary>
        /// User setting RecentMd5WhitelistImportLocation.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecentMd5WhitelistImportLocation {
            get {
                return ((string)(this["RecentMd5WhitelistImportLocation"]));
            }
            set {
                this["RecentMd5WhitelistImportLocation"] = value;
            }
        }
        
        /// <summary>
        /// User setting RecentMemoryImageLocation.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecentMemoryImageLocation {
            get {
                return ((string)(this["RecentMemoryImageLocation"]));
            }
            set {
                this["RecentMemoryImageLocation"] = value;
            }
        }
        
        /// <summary>
        /// User setting RecentPortableLocation.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecentPortableLocation {
            get {
                return ((string)(this["RecentPortableLocation"]));
            }
            set {
                this["RecentPortableLocation"] = value;
            }
        }
        
        /// <summary>
        /// User setting RecentlyOpenedSessions.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentlyOpenedSessions {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentlyOpenedSessions"]));
            }
            set {
                this["RecentlyOpenedSessions"] = value;
            }
        }
        
        /// <summary>
        /// User setting SavedColumnProfiles.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::BelbeVia.UI.ViewModel.ColumnProfilesMap SavedColumnProfiles {
            get {
                return ((global::BelbeVia.UI.ViewModel.ColumnProfilesMap)(this["SavedColumnProfiles"]));
            }
            set {
                this["SavedColumnProfiles"] = value;
            }
        }
        
        /// <summary>
        /// User setting ShowOnStartUp.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowOnStartUp {
            get {
                return ((bool)(this["ShowOnStartUp"]));
            }
            set {
                this["ShowOnStartUp"] = value;
            }
        }
        
        /// <summary>
        /// Application setting WriteBuffer.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int WriteBuffer {
            get {
                return ((int)(this["WriteBuffer"]));
            }
        }
        /// <summary>
        /// User setting TagNames: the tag names by tag index (0 is no tag).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>No Tag</string>\r\n  <string>Investigate</string>\r\n  <string>Suspicious</string>\r\n  <string>Malicious</string>\r\n  <string>Reviewed</string>\r\n  <string>Follow Up</string>\r\n  <string>Benign</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection TagNames {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["TagNames"]));
            }
            set {
                this["TagNames"] = value;
            }
        }
    }
}
