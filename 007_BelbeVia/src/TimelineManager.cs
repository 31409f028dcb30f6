/*
 * Holds the timeline configuration: the wrinkles, the crunch data points and the per-field on/off
 * settings, plus defaults kept in application settings. Assigning Database drives persistence:
 * before the swap the configuration is saved to the old database, and after it the configuration
 * is reloaded from the new one. Loading reads one XML column, deserializes it into a temporary
 * TimelineManager and copies its parts into this instance. If the loaded field settings are empty,
 * the defaults are used. The defaults come from application settings or, when those hold none,
 * from a built-in list.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using ElleRia.Utils;

namespace BelbeVia 
{
    /// <summary>
    /// XmlRoot lets the whole manager be written to and read from the stored XML. Members marked
    /// XmlIgnore are not part of that XML.
    /// </summary>
    [XmlRoot()]
    public class TimelineManager : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// A null or closed database turns both SaveToDatabase and UpdateFromDatabase into no-ops.
        /// </summary>
        BelbeVia.Data.IDatabaseInterface database;
        /// <summary>
        /// Setting a different database first saves the current configuration to the old one, then
        /// loads from the new one. This happens through the Database cases in OnPropertyChanging
        /// and OnPropertyChanged.
        /// </summary>
        [XmlIgnore()]
        public BelbeVia.Data.IDatabaseInterface Database
        {
            get { return database; }
            set {
                if( object.ReferenceEquals( value, database) == false ) {
                    this.OnPropertyChanging( "Database" );
                    database = value;
                    this.OnPropertyChanged( "Database" );
                }
            }
        }


        /// <summary>
        /// The initializers run for every instance, including the temporary one built during
        /// deserialization, so both start non-null.
        /// </summary>
        private TimeWrinkles timeWrinkles = new TimeWrinkles();
        private TimeCrunch timeCrunch = new TimeCrunch();


        /// <summary>
        /// Stays null after construction until UpdateFieldSettings or the setter assigns it.
        /// </summary>
        private TimelineFields fieldSettings;
        private TimelineFields defaultFieldSettings;
        private TimeSpan defaultWrinkleTimeSpan;

        /// <summary>
        /// Runs before the field is reassigned, so SaveToDatabase still writes to the outgoing
        /// database.
        /// </summary>
        private void OnDatabaseChanging()
        {
            this.SaveToDatabase();
        }
        /// <summary>
        /// Runs after the field is reassigned, so UpdateFromDatabase reads from the incoming
        /// database.
        /// </summary>
        protected virtual void OnDatabaseChanged()
        {
            this.UpdateFromDatabase();
        }
        /// <summary>
        /// Not marked XmlIgnore, so it is written by SaveToDatabase and read back by
        /// UpdateFromDatabase.
        /// </summary>
        public TimelineFields FieldSettings
        {
            get
            {
                return fieldSettings;
            }
            set
            {
                if( object.ReferenceEquals( value, fieldSettings ) == false) {
                    this.OnPropertyChanging( "FieldSettings" );
                    fieldSettings = value;
                    this.OnPropertyChanged( "FieldSettings" );
                }
            }
        }
        /// <summary>
        /// Kept out of the stored XML. It is persisted through application settings by
        /// SaveConfiguration instead.
        /// </summary>
        [XmlIgnore()]
        public TimelineFields DefaultFieldSettings
        {
            get { return defaultFieldSettings; }
            set
            {
                if( object.ReferenceEquals( value, defaultFieldSettings ) == false ) {
                    this.OnPropertyChanging( "DefaultFieldSettings" );
                    defaultFieldSettings = value;
                    this.OnPropertyChanged( "DefaultFieldSettings" );
                }
            }
        }
        [XmlIgnore()]
        public TimeSpan DefaultWrinkleTimeSpan
        {
            get { return defaultWrinkleTimeSpan; }
            // TimeSpan compares by value, unlike the reference checks used for the collection
            // properties.
            set
            {
                if( value != defaultWrinkleTimeSpan ) {
                    this.OnPropertyChanging( "DefaultWrinkleTimeSpan" );
                    defaultWrinkleTimeSpan = value;
                    this.OnPropertyChanged( "DefaultWrinkleTimeSpan" );
                }
            }
        }

        /// <summary>
        /// Settings are read before InitializeTimelineFields on purpose. The built-in list is
        /// created only when the settings returned null for DefaultFieldSettings. FieldSettings is
        /// not filled here.
        /// </summary>
        public TimelineManager()
        {
            DefaultWrinkleTimeSpan = Properties.Settings.Default.DefaultWrinkleTimeSpan;
            DefaultFieldSettings = Properties.Settings.Default.DefaultFieldSettings;
            this.InitializeTimelineFields();
        }

        /// <summary>
        /// Holding SettingsMutex keeps this write and Save from interleaving with other code that
        /// locks the same object around the settings.
        /// </summary>
        public void SaveConfiguration()
        {
            lock (Core.SettingsUpgradeUtil.SettingsMutex)
            {
                Properties.Settings.Default.DefaultWrinkleTimeSpan = DefaultWrinkleTimeSpan;
                Properties.Settings.Default.DefaultFieldSettings = DefaultFieldSettings;
                Properties.Settings.Default.Save();
            }
        }
        /// <summary>
        /// Only the wrinkle time span is reloaded. DefaultFieldSettings keeps its in-memory value.
        /// </summary>
        public void RevertConfiguration()
        {
            DefaultWrinkleTimeSpan = Properties.Settings.Default.DefaultWrinkleTimeSpan;
        }
        /// <summary>
        /// Rebuilds TimeWrinkles, TimeCrunch and FieldSettings from the SessionInformation row. The
        /// three collections are cleared before the query, so if the row or its XML is missing, the
        /// earlier contents do not remain.
        /// </summary>
        private void UpdateFromDatabase()
        {
            if( this.Database == null || this.Database.IsOpen == false ) {
                return;
            }

            //
            // Clear the collections before inserting anything from the DB
            //
            if( this.TimeWrinkles != null && this.TimeWrinkles.Wrinkles != null ) {
                this.TimeWrinkles.Wrinkles.Clear();
            }
            if( this.TimeCrunch != null && this.TimeCrunch.CrunchDataPoints != null ) {
                this.TimeCrunch.CrunchDataPoints.Clear();
            }
            if( this.FieldSettings != null ) {
                this.FieldSettings.Clear();
            }

            // ExecuteQueryFirstRowOnly takes only the first row, so one configuration per database
            // is assumed.
            string query = "SELECT TimelineConfiguration FROM SessionInformation";
            System.Data.DataRow timelineConfigurationRow = this.database.ExecuteQueryFirstRowOnly( query );
            if( timelineConfigurationRow != null ) {
                // The "as string" cast turns a non-string cell, such as a database null, into
                // null. The IsNullOrEmpty check then skips deserialization.
                string timelineConfigurationXml = timelineConfigurationRow["TimelineConfiguration"] as string;
                if( string.IsNullOrEmpty( timelineConfigurationXml ) == false ) {
                    System.IO.StringReader sr = new System.IO.StringReader( timelineConfigurationXml );
                    XmlReader reader = XmlReader.Create( sr, new XmlReaderSettings() );
                    // The result is a separate, database-less TimelineManager used only as a
                    // source to copy from.
                    TimelineManager tm = XmlUtils.Deserialize<TimelineManager>( reader, new System.Type[] {} );
                    if (tm != null)
                    {
                        if (tm.TimeWrinkles != null && tm.TimeWrinkles.Wrinkles != null) {
                            foreach( TimeWrinkle wrinkle in tm.TimeWrinkles.Wrinkles ) {
                                // Each wrinkle is rebuilt with only Manual, Description and the
                                // data points. The data point objects themselves are added, not
                                // copied.
                                TimeWrinkle tw = new TimeWrinkle();
                                tw.Manual = wrinkle.Manual;
                                tw.Description = wrinkle.Description;
                                foreach( TimeWrinkleDataPoint tp in wrinkle.WrinkleDataPoints ) {
                                    tw.WrinkleDataPoints.Add( tp );
                                }

                                // Wrinkles are added into the existing collection, so handlers
                                // attached to TimeWrinkles or its Wrinkles collection stay
                                // attached.
                                this.TimeWrinkles.Wrinkles.Add( tw );
                            }
                        }
                        if( tm.TimeCrunch != null && tm.TimeCrunch.CrunchDataPoints != null ) {
                            // TimeCrunch is replaced by a new instance, unlike the wrinkles, so
                            // the TimeCrunch property raises its change events. Anyone holding the
                            // old TimeCrunch object keeps the cleared one.
                            this.TimeCrunch = new TimeCrunch();
                            foreach( TimeCrunchDataPoint tp in tm.TimeCrunch.CrunchDataPoints ) {
                                this.TimeCrunch.CrunchDataPoints.Add( tp );
                            }
                        }

                        if( tm.FieldSettings != null ) {
                            // UpdateFieldSettings ignores a null or empty list, so an empty stored
                            // FieldSettings leaves the cleared one in place. The fallback below
                            // then applies.
                            this.UpdateFieldSettings( tm.FieldSettings );
                        }
                    }
                }
                // This fallback runs only when a configuration row was returned. With no row,
                // FieldSettings stays as cleared above, or null.
                if( this.FieldSettings == null || this.FieldSettings.Count <=0) {
                    this.UpdateFieldSettings( this.DefaultFieldSettings );
                }
            }
        }
        /// <summary>
        /// A null or empty argument changes nothing. Otherwise FieldSettings ends up holding
        /// shallow copies, so toggling a copy's FieldValue leaves the source list, such as
        /// DefaultFieldSettings, unchanged. The argument must be a different object from
        /// FieldSettings, because that list is cleared before the loop reads fields.
        /// </summary>
        public void UpdateFieldSettings( TimelineFields fields )
        {
            if( fields == null || fields.Count <= 0 ) {
                return;
            }

            // Creating the list goes through the setter and raises FieldSettings change events.
            // Reusing an existing list only clears it, so handlers on the list itself stay
            // attached.
            if( this.FieldSettings == null ) {
                this.FieldSettings = new TimelineFields();
            }
            else {
                this.FieldSettings.Clear();
            }
            foreach( TimelineField tf in fields ) {
                FieldSettings.Add( tf.ShallowCopy() );
            }

        }

        /// <summary>
        /// The whole manager is serialized, so FieldSettings, TimeWrinkles and TimeCrunch are
        /// stored. Database, DefaultFieldSettings and DefaultWrinkleTimeSpan carry XmlIgnore. The
        /// XML string is handed to SetTimelineConfiguration, which is read back through the
        /// SessionInformation query in UpdateFromDatabase.
        /// </summary>
        public void SaveToDatabase()
        {
            if( this.Database == null || this.Database.IsOpen == false ) {
                return;
            }

            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create( sb, new XmlWriterSettings() );
            XmlUtils.Serialize( writer, this, typeof( TimelineManager ), new System.Type[] {} );
            this.Database.SetTimelineConfiguration( sb.ToString() );
        }

        #region XML Serialization

        /// <summary>
        /// The element names here must match what UpdateFromDatabase deserializes from earlier
        /// saves.
        /// </summary>
        [XmlElement( "TimeWrinkles" )]
        public TimeWrinkles TimeWrinkles
        {
            get
            {
                return timeWrinkles;
            }
            set
            {
                if( object.ReferenceEquals( value, timeWrinkles ) == false ) {
                    this.OnPropertyChanging( "TimeWrinkles" );
                    timeWrinkles = value;
                    this.OnPropertyChanged( "TimeWrinkles" );
                }
            }
        }

        [XmlElement( "TimeCrunch" )]
        public TimeCrunch TimeCrunch
        {
            get
            {
                return timeCrunch;
            }
            set
            {
                if( object.ReferenceEquals( value, timeCrunch ) == false ) {
                    this.OnPropertyChanging( "TimeCrunch" );
                    timeCrunch = value;
                    this.OnPropertyChanged( "TimeCrunch" );
                }
            }
        }
        #endregion

        /// <summary>
        /// Applies only when application settings supplied no default list. Each entry pairs a
        /// field path with its AuditType and whether it starts enabled. For example, "File/Created"
        /// starts on and "File/Accessed" starts off. A list read from settings is used as is, even
        /// if it is empty.
        /// </summary>
        private void InitializeTimelineFields()
        {
            if( this.DefaultFieldSettings == null ) {
                DefaultFieldSettings = new TimelineFields();
                DefaultFieldSettings.Add( new TimelineField( "File/Created", AuditType.Files, true ) );
                DefaultFieldSettings.Add( new TimelineField( "File/Accessed", AuditType.Files, false ) );
                DefaultFieldSettings.Add( new TimelineField( "File/Modified", AuditType.Files, true ) );
                DefaultFieldSettings.Add( new TimelineField( "File/Changed", AuditType.Files, true ) );
                DefaultFieldSettings.Add( new TimelineField( "File/FilenameCreated", AuditType.Files, true ) );
                DefaultFieldSettings.Add( new TimelineField( "File/FilenameAccessed", AuditType.Files, false ) );
                DefaultFieldSettings.Add( new TimelineField( "File/FilenameModified", AuditType.Files, true ) );
                DefaultFieldSettings.Add( new TimelineField( "File/FilenameChanged", AuditType.Files, true ) );
                DefaultFieldSettings.Add( new TimelineField( "File/PEInfo/Exports/ExportsTimestamp", AuditType.Files, true ) );
                DefaultFieldSettings.Add( new TimelineField( "File/PEInfo/PETimestamp", AuditType.Files, true ) );
                DefaultFieldSettings.Add( new TimelineField( "Process/StartTime", AuditType.Processes, true ) );
                DefaultFieldSettings.Add( new TimelineField( "Registry/Modified", AuditType.Registry, true ) );
                DefaultFieldSettings.Add( new TimelineField( "EventLog/GenTime", AuditType.EventLogs, true ) );
                DefaultFieldSettings.Add( new TimelineField( "EventLog/WriteTime", AuditType.EventLogs, false ) );
                DefaultFieldSettings.Add( new TimelineField( "Task/NextRunTime", AuditType.Tasks, true ) );
                DefaultFieldSettings.Add( new TimelineField( "Task/MostRecentRunTime", AuditType.Tasks, true ) );
                DefaultFieldSettings.Add( new TimelineField( "Task/CreationDate", AuditType.Tasks, true ) );
                DefaultFieldSettings.Add( new TimelineField( "Task/Trigger/Begin", AuditType.Tasks, false ) );
                DefaultFieldSettings.Add( new TimelineField( "Task/Trigger/End", AuditType.Tasks, false ) );
                DefaultFieldSettings.Add( new TimelineField( "User/LastLogin", AuditType.Users, true ) );
                DefaultFieldSettings.Add( new TimelineField( "System/SystemDate", AuditType.SystemInformation, true ) );
                DefaultFieldSettings.Add( new TimelineField( "System/InstallDate", AuditType.SystemInformation, true ) );
                DefaultFieldSettings.Add( new TimelineField( "System/NetworkInfo/DHCPLeaseExpires", AuditType.SystemInformation, false ) );
                DefaultFieldSettings.Add( new TimelineField( "System/NetworkInfo/DHCPLeaseObtained", AuditType.SystemInformation, false ) );
                DefaultFieldSettings.Add( new TimelineField( "Port/CreationTime", AuditType.Ports, true ) );
                DefaultFieldSettings.Add( new TimelineField( "Prefetch/LastRun", AuditType.Prefetch, true ) );
                DefaultFieldSettings.Add( new TimelineField( "Prefetch/Created", AuditType.Prefetch, true ) );
                DefaultFieldSettings.Add( new TimelineField( "Volume/CreationTime", AuditType.Volumes, true ) );
                DefaultFieldSettings.Add( new TimelineField( "SystemRestore/Created", AuditType.SystemRestore, true ) );
                DefaultFieldSettings.Add( new TimelineField( "SystemRestore/DebugInfoTimeStamp", AuditType.SystemRestore, false ) );
                DefaultFieldSettings.Add( new TimelineField( "URLHistory/FirstBookmarkDate", AuditType.URLHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "URLHistory/FirstVisitDate", AuditType.URLHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "URLHistory/LastVisitDate", AuditType.URLHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "URLHistory/LastVisitDateLocal", AuditType.URLHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "FileDownloadHistory/StartDate", AuditType.FileDownloadHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "FileDownloadHistory/EndDate", AuditType.FileDownloadHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "FileDownloadHistory/LastAccessedDate", AuditType.FileDownloadHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "FileDownloadHistory/LastCacheSynchDate", AuditType.FileDownloadHistory, false ) );
                DefaultFieldSettings.Add( new TimelineField( "FileDownloadHistory/LastCheckedDate", AuditType.FileDownloadHistory, false ) );
                DefaultFieldSettings.Add( new TimelineField( "FileDownloadHistory/LastModifiedDate", AuditType.FileDownloadHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "CookieHistory/LastAccessedDate", AuditType.CookieHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "CookieHistory/CreationDate", AuditType.CookieHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "CookieHistory/ExpirationDate", AuditType.CookieHistory, false ) );
                DefaultFieldSettings.Add( new TimelineField( "CookieHistory/LastModifiedDate", AuditType.CookieHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "FormHistory/CreationDate", AuditType.FormHistory, true ) );
                DefaultFieldSettings.Add( new TimelineField( "FormHistory/FirstUsedDate", AuditType.FormHistory, true ) ); 
                DefaultFieldSettings.Add( new TimelineField( "FormHistory/LastUsedDate", AuditType.FormHistory, true ) ); 
                DefaultFieldSettings.Add( new TimelineField( "DnsEntry/RecordData/CreationDate", AuditType.DNSEntries, true ) );
                DefaultFieldSettings.Add( new TimelineField( "DnsEntry/RecordData/DateSigned", AuditType.DNSEntries, true ) );
                DefaultFieldSettings.Add( new TimelineField( "DnsEntry/RecordData/ExpirationDate", AuditType.DNSEntries, true ) );
                DefaultFieldSettings.Add( new TimelineField( "FileWriteAgentEvent/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "DNSLookupAgentEvent/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "RegKeyAgentEvent/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "AddressNotificationAgentEvent/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "NetworkAgentEvent/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "ImageLoadAgentEvent/Process/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "ImageLoadAgentEvent/DLL/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "ImageLoadAgentEvent/Other/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "ProcessAgentEvent/Start/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "ProcessAgentEvent/End/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "ProcessAgentEvent/Running/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "UrlMonitorAgentEvent/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "OtherAgentEvent/Generated", AuditType.AgentEvents, true ) );
                DefaultFieldSettings.Add( new TimelineField( "ExploitAlert/Generated", AuditType.AgentEvents, true ) );
            }
        }
        #region INotifyPropertyChanging
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// The Database hook runs before subscribers are told, so the old database has already been
        /// saved when PropertyChanging handlers run.
        /// </summary>
        protected virtual void OnPropertyChanging( string property )
        {
            switch( property ) {
                case "Database":
                    this.OnDatabaseChanging();
                    break;
            }

            if( this.PropertyChanging != null ) {
                this.PropertyChanging( this, new PropertyChangingEventArgs( property ) );
            }
        }
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// UpdateFromDatabase finishes before PropertyChanged is raised for Database, so handlers
        /// see the data loaded from the new database.
        /// </summary>
        protected virtual void OnPropertyChanged( string property )
        {
            switch( property ) {
                case "Database":
                    this.OnDatabaseChanged();
                    break;
            }

            if( this.PropertyChanged != null ) {
                this.PropertyChanged( this, new PropertyChangedEventArgs( property ) );
            }
        }
        #endregion
    }
}
