using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using BelbeVia.Data.SQLite.Properties;
using BelbeVia.Data.Serialization;
using BelbeVia.Data.Serialization.Client;
using BelbeVia.Data.Serialization.Agent;
using System.Xml.Serialization;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseInterface: IDatabaseInterface, INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        /// <summary>
        /// Static, so every instance shares one factory; it is created on the first read of
        /// DatabaseFactory and reused after that.
        /// </summary>
        private static IDatabaseInterfaceFactory databaseFactory;

        public static IDatabaseInterfaceFactory DatabaseFactory
        {
            get
            {
                if(databaseFactory == null)
                {
                    databaseFactory = new SQLiteDatabaseFactory();
                }

                return databaseFactory;
            }
        }

        #region Open/Close
        private bool isOpen;
        /// <summary>
        /// Set to true only as the last step of a successful Open. The backup and restore helpers
        /// set it to false while they close the connection, and back to true when they reopen it.
        /// </summary>
        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if(value != isOpen)
                {
                    OnPropertyChanging("IsOpen");
                    this.isOpen = value;
                    OnPropertyChanged("IsOpen");
                }
            }
        }

        private SQLiteConnection connection;
        /// <summary>
        /// The setter compares by reference, so assigning a new connection object always raises the
        /// notifications, even when it uses the same connection string.
        /// </summary>
        public SQLiteConnection Connection
        {
            get { return connection; }
            set
            {
                if(value != connection)
                {
                    OnPropertyChanging("Connection");
                    this.connection = value;
                    OnPropertyChanged("Connection");
                }
            }
        }

        /// <summary>
        /// Sets every cached command field below to null, because each SQLiteCommand is bound to
        /// the connection it was created on. After this, the fields no longer hold commands tied to
        /// the old connection.
        /// </summary>
        protected virtual void OnConnectionChanged()
        {
            this.addAuditLocationCommand = null;
            this.addSessionVersionCommand = null;
            this.checkProcessDuplicateCommand = null;
            this.insertArpEntryItemCommand = null;
            this.insertAuditResultCommand = null;
            this.insertCookieHistoryItemCommand = null;
            this.insertDeviceItemCommand = null;
            this.insertDiskItemCommand = null;
            this.insertDnsEntryItemCommand = null;
            this.insertDriverItemCommand = null;
            this.insertEPSignatureCommand = null;
            this.insertEventLogitemCommand = null;
            this.insertFileDownloadHistoryItemCommand = null;
            this.insertFileItemCommand = null;
            this.insertFileStreamCommand = null;
            this.insertFormHistoryItemCommand = null;
            this.insertHandleCommand = null;
            this.insertHookItemCommand = null;
            this.insertHostCommand = null;
            this.insertIpInfoCommand = null;
            this.insertIssueCommand = null;
            this.insertMemorySectionCommand = null;
            this.insertModuleCommand = null;
            this.insertModuleItemCommand = null;
            this.insertModuleParamsCommand = null;
            this.insertModuleResultCommand = null;
            this.insertMRIConfigUidCommand = null;
            this.insertNetworkInfoCommand = null;
            this.insertPartitionInfoCommand = null;
            this.insertPEInfoCommand = null;
            this.insertPersistenceItemCommand = null;
            this.insertPortCommand = null;
            this.insertPrefetchItemCommand = null;
            this.insertProcessCommand = null;
            this.insertRecordDataCommand = null;
            this.insertRegistryHiveItemCommand = null;
            this.insertRegistryItemCommand = null;
            this.insertResourceInfoCommand = null;
            this.insertRouteEntryItemCommand = null;
            this.insertSectionCommand = null;
            this.insertServiceItemCommand = null;
            this.insertStringCommand = null;
            this.insertSystemInfoItemCommand = null;
            this.insertSystemRestoreItemCommand = null;
            this.insertSystemStringsCommand = null;
            this.insertTaskActionCommand = null;
            this.insertTaskActionDigitalSignatureInfoCommand = null;
            this.insertTaskItemCommand = null;
            this.insertTriggerCommand = null;
            this.insertUrlHistoryItemCommand = null;
            this.insertUserItemCommand = null;
            this.insertVersionCommand = null;
            this.insertVersionInfoCommand = null;
            this.insertVolumeItemCommand = null;
            this.updateAcquisitionLocationCommand = null;
            this.updateAuditLocationCommand = null;
            this.updateBatchResultPathCommand = null;
            this.updateDigSigsAvailableCommand = null;
            this.updateMemoryImageLocationCommand = null;
            this.updateMRIConfigUidCommand = null;
            this.updateSessionVersionCommand = null;
            this.updateVersionCommand = null;
        }

        private string connectionString;
        /// <summary>
        /// Assigned near the end of Open, after the connection is open and the session data has
        /// been read, so it stays at its old value if any earlier step throws.
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if(value != connectionString)
                {
                    OnPropertyChanging("ConnectionString");
                    this.connectionString = value;
                    OnPropertyChanged("ConnectionString");
                }
            }
        }

        /// <summary>
        /// Opens an existing file only: createNew is false, so a missing file throws
        /// FileNotFoundException.
        /// </summary>
        public void Open(string location)
        {
            this.Open(location, false);
        }

        /// <summary>
        /// Passes an empty audit location, so a newly created file gets no audit location written.
        /// </summary>
        public void Open(string location, bool createNew)
        {
            this.Open(location, createNew, string.Empty);
        }

        /// <summary>
        /// Opens location, or creates it when the file is missing and createNew is true. An
        /// existing file is never recreated, whatever createNew says. A null or empty location
        /// throws ArgumentException before any file access, but a whitespace-only path gets past
        /// this check.
        /// </summary>
        public void Open(string location, bool createNew, string auditlocation)
        {
            if(string.IsNullOrEmpty(location))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not a valid file location", location), "location");
            }

            // The configured format gets location as its {0} argument, so the same connection
            // string serves both the create branch and the plain open below.
            string localConnectionString = string.Format(Settings.Default.ConnectionStringFormat, location);
            // The create branch runs only when the file is missing. If it is missing and createNew
            // is false, it throws instead.
            if(!File.Exists(location))
            {
                if(createNew)
                {
                    // The script is looked up first beside the executing assembly and then in the
                    // current working directory. If neither has it, FileNotFoundException is
                    // thrown before any database file is created.
                    Assembly impliedAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                    string directory = Path.GetDirectoryName(impliedAssembly.Location);
                    string script = Path.Combine(directory, Settings.Default.AnalysisDataDatabaseInitializationScript);

                    // if the file is not located beside us, try the filesystem
                    if(!File.Exists(script))
                    {
                        string localDirectory = Directory.GetCurrentDirectory();
                        script = Path.Combine(localDirectory, Settings.Default.AnalysisDataDatabaseInitializationScript);
                        if(!File.Exists(script))
                        {
                            throw new FileNotFoundException("Analysis Data Database Initialization Script not found.", script);
                        }
                    }

                    // Creates an empty database file and opens a connection to it, so the script's
                    // statements run against the new file.
                    SQLiteConnection.CreateFile(location);                    
                    this.Connection = new SQLiteConnection(localConnectionString);
                    this.Connection.Open();
                    // The whole script is read into one string and run as a single command text
                    // against the fresh connection.
                    using(StreamReader reader = new StreamReader(File.Open(script, FileMode.Open, FileAccess.Read)))
                    {
                        string initializationCommand = reader.ReadToEnd();
                        SQLiteCommand command = new SQLiteCommand(this.Connection);
                        command.CommandText = initializationCommand;
                        command.ExecuteNonQuery();
                    }

                    // Only newly created files get the expected version, the optional audit
                    // location and the current assembly version written here. Existing files are
                    // handled by CheckAndUpgradeAnalysisInfo below.
                    SetDatabaseVersionToExpectedVersion();
                    if(!string.IsNullOrEmpty(auditlocation))
                    {
                        SetAuditLocation(auditlocation);
                    }
                    SetSessionVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                }
                else
                {
                    // Reached when the file is missing and createNew is false. Nothing is created,
                    // and no connection is opened.
                    throw new FileNotFoundException(string.Format("A Quarizo Analysis Session Database file was not found at \"{0}\".", location), location);
                }
            }

            // This connection is made only when the create branch did not already open one. If a
            // connection is still open from earlier, it is reused as it is; a closed one is replaced.
            if(this.Connection == null || this.Connection.State == ConnectionState.Closed)
            {
                this.Connection = new SQLiteConnection(localConnectionString);
                this.Connection.Open();
            }

            SQLiteCommand command3 = this.Connection.CreateCommand();
            command3.CommandText = "PRAGMA cache_size = 500000";
            command3.ExecuteNonQuery();

            // Runs before the property reads below, so that older files gain the SessionVersion
            // and AuditLocation columns before anything else reads the session row.
            CheckAndUpgradeAnalysisInfo(auditlocation, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);

            this.InitializeUpgradeProperties();
            this.InitializeMRIConfigProperties();
            this.InitializeIDs();
            // These three are set last. If an earlier step throws, the connection may already be
            // open while IsOpen, Location and ConnectionString keep their previous values.
            this.ConnectionString = localConnectionString;
            this.Location = location;
            this.IsOpen = true;
        }

        private string location;
        public string Location
        {
            get { return location; }
            set
            {
                if(value != location)
                {
                    OnPropertyChanging("Location");
                    this.location = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        private string mriConfigUid;
        public string MRIConfigUid
        {
            get { return mriConfigUid; }
            set
            {
                if(value != mriConfigUid)
                {
                    OnPropertyChanging("MRIConfigUid");
                    this.mriConfigUid = value;
                    OnPropertyChanged("MRIConfigUid");
                }
            }
        }

        /// <summary>
        /// Resets the three upgrade properties first, so values from an earlier database or an
        /// earlier upgrade step never survive a failed read. It then takes the first row whose
        /// Version column holds non-empty text.
        /// </summary>
        private void InitializeUpgradeProperties()
        {
            this.IsExpectedVersion = false;
            this.CanBeUpgraded = false;
            this.Version = null;

            if(this.Connection == null)
            {
                return;
            }

            SQLiteCommand command = this.Connection.CreateCommand();
            command.CommandText = "SELECT Version FROM AnalysisSessionInfo";

            SQLiteDataAdapter adapter = new SQLiteDataAdapter();
            adapter.SelectCommand = command;

            DataSet set = new DataSet();
            adapter.Fill(set);

            // If the query yields no usable table, it returns with Version null and both flags
            // false.
            if(set == null || set.Tables == null || set.Tables.Count <= 0 || set.Tables[0] == null || set.Tables[0].Rows == null)
            {
                return;
            }

            foreach(System.Data.DataRow row in set.Tables[0].Rows)
            {
                // The "as string" cast turns non-text values into null, so such rows are skipped
                // in the same way as empty ones.
                string version = row["Version"] as string;
                if(!String.IsNullOrEmpty(version))
                {
                    // Version.Parse throws on malformed text, and the exception reaches the
                    // caller: Open, or the upgrade loop, which then restores the backup.
                    this.Version = System.Version.Parse(version);
                    break;
                }
            }

            if(this.Version != null)
            {
                // Equality compares every component, including unset ones. For example, a stored
                // "2.1" parses with Build = -1 and does not equal an expected "2.1.0", whose Build
                // is 0.
                this.IsExpectedVersion = (this.Version == this.GetExpectedVersion());
                // Computed even when the version already matches, so both flags can be true at
                // once.
                this.CanBeUpgraded = this.GetIsRecognizedUpgradeableVersion();
            }
        }

        /// <summary>
        /// Reads the whole session row only to inspect the table's column list. Files created
        /// before the SessionVersion or AuditLocation columns existed get each missing column added
        /// and filled in.
        /// </summary>
        private void CheckAndUpgradeAnalysisInfo(string auditlocation, System.Version version)
        {
            SQLiteCommand command = this.Connection.CreateCommand();
            command.CommandText = "SELECT * FROM AnalysisSessionInfo";

            SQLiteDataAdapter adapter = new SQLiteDataAdapter();
            adapter.SelectCommand = command;

            DataSet set = new DataSet();
            adapter.Fill(set);

            if(set == null || set.Tables == null || set.Tables.Count <= 0 || set.Tables[0] == null || set.Tables[0].Rows == null)
            {
                return;
            }

            System.Data.DataRow row = set.Tables[0].Rows[0];
            if(row == null)
            {
                return;
            }


            // The check uses the column schema of the filled table, not any row value, so it finds
            // a column that is absent, not one that is merely empty.
            if(!row.Table.Columns.Contains("SessionVersion"))
            {
                this.AddSessionVersion();
                // The version passed in is the executing assembly's version, supplied by Open.
                this.SetSessionVersion(version);
            }

            if(!row.Table.Columns.Contains("AuditLocation"))
            {
                this.AddAuditLocation();
                // The audit location may be the empty string passed by the shorter Open overloads.
                this.SetAuditLocation(auditlocation);
            }
        }
        /// <summary>
        /// The attribute makes the debugger step over this method, so the exception it expects on
        /// older files does not stop a step-through session.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeMRIConfigProperties()
        {
            // MRIConfigUid is cleared first, so if the read fails it stays null. On a file without
            // an MRIConfigUid column, the indexer row["MRIConfigUid"] throws ArgumentException,
            // which the catch below logs and swallows.
            try
            {
                this.MRIConfigUid = null;

                if (this.Connection == null)
                {
                    return;
                }

                SQLiteCommand command = this.Connection.CreateCommand();
                command.CommandText = "SELECT * FROM AnalysisSessionInfo";

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = command;

                DataSet set = new DataSet();
                adapter.Fill(set);

                if (set == null || set.Tables == null || set.Tables.Count <= 0 || set.Tables[0] == null || set.Tables[0].Rows == null)
                {
                    return;
                }

                foreach (System.Data.DataRow row in set.Tables[0].Rows)
                {
                    // Like the Version read, this takes the first non-empty text value and ignores
                    // non-text values.
                    string configUid = row["MRIConfigUid"] as string;
                    if (!String.IsNullOrEmpty(configUid))
                    {
                        this.MRIConfigUid = configUid;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                log.Info("Unable to initialize MRI Config Uid since the database being loaded predates that field.");
            }
        }

        /// <summary>
        /// Determine whether the database is recognized version that can be upgraded
        /// </summary>
        private bool GetIsRecognizedUpgradeableVersion()
        {
            // Returns false when no upgrade mapping exists. Otherwise it returns true only if the
            // current Version is a key of the mapping. It is called only after Version has been
            // set to a non-null value.
            SQLiteDatabaseUpgradeHelper helper = new SQLiteDatabaseUpgradeHelper();
            if(helper == null || helper.VersionToUpgradeDelegateMapping == null || helper.VersionToUpgradeDelegateMapping.Count <= 0)
            {
                return false;
            }

            return helper.VersionToUpgradeDelegateMapping.ContainsKey(this.Version);
        }

        /// <summary>
        /// Gets the database version this assembly expects
        /// </summary>
        private System.Version GetExpectedVersion()
        {
            // Parses the version string from settings on every call. Text that is not a valid
            // version throws FormatException or ArgumentException.
            return System.Version.Parse(Settings.Default.ExpectedDatabaseVersion);
        }

        private System.Version version;
        public System.Version Version
        {
            get { return this.version; }
            set
            {
                if(value != version)
                {
                    OnPropertyChanging("Version");
                    this.version = value;
                    OnPropertyChanged("Version");
                }
            }
        }

        private bool canBeUpgraded;
        public bool CanBeUpgraded
        {
            get { return canBeUpgraded; }
            set
            {
                if(value != canBeUpgraded)
                {
                    OnPropertyChanging("CanBeUpgraded");
                    this.canBeUpgraded = value;
                    OnPropertyChanged("CanBeUpgraded");
                }
            }
        }

        private bool isExpectedVersion;
        public bool IsExpectedVersion
        {
            get { return isExpectedVersion; }
            set
            {
                if(value != isExpectedVersion)
                {
                    OnPropertyChanging("IsExpectedVersion");
                    this.isExpectedVersion = value;
                    OnPropertyChanged("IsExpectedVersion");
                }
            }
        }

        /// <summary>
        /// Records the delegates already run during the current Upgrade call. Running the same
        /// delegate again would mean the stored version did not advance, so the loop treats that as
        /// an error.
        /// </summary>
        private List<UpgradeDatabaseDelegate> UpgradesPerformed;
        /// <summary>
        /// Returns true only when the stored version reaches the expected version. Example: stored
        /// 1.0, mapping 1.0→A and 1.1→B, expected 1.2. A runs and the re-read gives 1.1; B runs and
        /// the re-read gives 1.2; the loop ends and the backup is deleted. If the database already
        /// has the expected version, the backup is still made and removed, and the result is true.
        /// </summary>
        public bool Upgrade()
        {
            bool result = false;

            try
            {
                SQLiteDatabaseUpgradeHelper helper = new SQLiteDatabaseUpgradeHelper();
                if(helper == null || helper.VersionToUpgradeDelegateMapping == null || helper.VersionToUpgradeDelegateMapping.Count <= 0)
                {
                    throw new ApplicationException("No available upgrade paths were found.");
                }

                // The backup is taken before any delegate changes the file. Any exception from
                // here on goes to the catch block, which restores from that backup.
                this.StoreBackupDatabase();

                this.UpgradesPerformed = new List<UpgradeDatabaseDelegate>();
                while(!this.IsExpectedVersion)
                {
                    if(!helper.VersionToUpgradeDelegateMapping.ContainsKey(this.Version))
                    {
                        throw new ApplicationException(string.Format("No upgrade path found for {0}", this.Version));
                    }

                    UpgradeDatabaseDelegate currentUpgrade = helper.VersionToUpgradeDelegateMapping[this.Version];
                    // Guards against a delegate that leaves the version unchanged. Without this
                    // check, the loop would find the same mapping entry and run it forever.
                    if(this.UpgradesPerformed.Contains(currentUpgrade))
                    {
                        throw new ApplicationException(string.Format("Upgrade failed: attempted to perform upgrade for {0} more than once.", this.Version));
                    }

                    currentUpgrade(this);
                    this.UpgradesPerformed.Add(currentUpgrade);

                    // Re-reads the stored version after each step. The result must be either the
                    // expected version or another mapped version, or the loop stops with an
                    // exception.
                    this.InitializeUpgradeProperties();
                    if(!this.CanBeUpgraded && !this.IsExpectedVersion)
                    {
                        throw new ApplicationException(string.Format("Unable to upgrade from {0}", this.Version));
                    }
                }

                this.RemoveBackupDatabase();
                result = true;
            }
            catch(Exception)
            {
                result = false;
                // Restores the copy taken before the upgrade, without reopening. After a false
                // result the connection is closed and IsOpen is false, so the caller must open the
                // database again.
                this.RestoreBackupDatabase(false);
            }

            return result;
        }

        /// <summary>
        /// Deletes the backup after a successful upgrade and clears BackupLocation. It throws if
        /// there is no connection or if the backup file is gone.
        /// </summary>
        private void RemoveBackupDatabase()
        {
            if(this.Connection == null)
            {
                throw new ApplicationException("No connection availble to close");
            }

            if(string.IsNullOrEmpty(this.BackupLocation) || !File.Exists(this.BackupLocation))
            {
                throw new ApplicationException("No database location found");
            }

            File.Delete(this.BackupLocation);
            BackupLocation = null;
        }

        /// <summary>
        /// Closes the connection first because the database file is deleted and replaced while it
        /// would otherwise be in use. The file is replaced only when a backup file exists. The
        /// backup is then deleted, and the same connection object is reopened only when reopen is
        /// true.
        /// </summary>
        private void RestoreBackupDatabase(bool reopen)
        {
            if(this.Connection != null)
            {
                IsOpen = false;
                this.Connection.Close();
            }

            if(!string.IsNullOrEmpty(this.BackupLocation) && !string.IsNullOrEmpty(this.Location) && File.Exists(this.BackupLocation))
            {
                File.Delete(this.Location);
                File.Copy(this.BackupLocation, this.Location);
                File.Delete(this.BackupLocation);
                BackupLocation = null;
            }

            if(this.Connection != null)
            {
                if(reopen)
                {
                    this.Connection.Open();
                    IsOpen = true;
                }
            }
        }


        /// <summary>
        /// Closes the connection while copying, so the copy is taken from a file that no connection
        /// here is using. The backup path is the location with ".bak" appended; for example,
        /// "session.db" becomes "session.db.bak".
        /// </summary>
        private void StoreBackupDatabase()
        {
            if(this.Connection == null)
            {
                throw new ApplicationException("No connection availble to close");
            }

            if(string.IsNullOrEmpty(this.Location) || !File.Exists(this.Location))
            {
                throw new ApplicationException("No database location found");
            }

            IsOpen = false;
            this.Connection.Close();
            string backupLocation = string.Format("{0}{1}", this.Location, ".bak");
            // An existing backup file aborts the upgrade instead of being overwritten. The
            // connection closed above is left closed in that case.
            if(File.Exists(backupLocation))
            {
                throw new ApplicationException("Backup file already exists");
            }

            File.Copy(this.Location, backupLocation);
            this.Connection.Open();
            IsOpen = true;

            // Recorded only after the copy succeeded and the connection reopened, so the restore
            // step never copies back a partial backup.
            this.BackupLocation = backupLocation;
        }

        // current backup location
        private string backupLocation;
        public string BackupLocation
        {
            get { return this.backupLocation; }
            set
            {
                if(value != this.backupLocation)
                {
                    OnPropertyChanging("BackupLocation");
                    this.backupLocation = value;
                    OnPropertyChanged("BackupLocation");
                }
            }
        }
        #endregion

        #region IDs
        /// <summary>
        /// Seeds each id counter with the table's current MAX(ID). For example, if Hosts holds ids
        /// up to 42, CurrentHostID becomes 42. On an empty table MAX returns NULL, the "as long?"
        /// cast yields null, and that counter keeps its current value (0 on a fresh instance).
        /// Counters for tables not queried here are not touched.
        /// </summary>
        private void InitializeIDs()
        {
            if(this.Connection == null)
            {
                return;
            }

            SQLiteCommand command = this.Connection.CreateCommand();

            command.CommandText = "SELECT MAX(ID) FROM Hosts";
            long? id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentHostID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM AuditResults";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentAuditResultID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM Processes";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentProcessID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM Handles";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentHandleID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM MemorySections";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentMemorySectionID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM PEInfos";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentPEInfoID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM EPSignatures";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentEPSignatureID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM Sections";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentSectionID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM VersionInfos";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentVersionInfoID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM ResourceInfos";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentResourceInfoID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM Modules";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentModuleID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM FileStreams";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentFileStreamID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM FileItems";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentFileItemID = id.Value;
            }

            command.CommandText = "SELECT MAX(ID) FROM Ports";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentPortID = id.Value;
            }


            command.CommandText = "SELECT MAX(ID) FROM StringListItems";
            id = command.ExecuteScalar() as long?;
            if(id.HasValue)
            {
                this.CurrentStringListItemID = id.Value;
            }

            // ModuleResults may be absent from older files. The count from sqlite_master is
            // checked first, so MAX(ID) is queried only when that table exists.
            command.CommandText = "SELECT Count(*) FROM sqlite_master WHERE type='table' and name='ModuleResults';";
            // The scalar comes back as a boxed integer, so it is turned into text and parsed
            // rather than cast directly to int.
            int moduleResultsTableExists = int.Parse(command.ExecuteScalar().ToString());
            if (moduleResultsTableExists > 0)
            {
                command.CommandText = "SELECT MAX(ID) FROM ModuleResults";
                id = command.ExecuteScalar() as long?;
                if (id.HasValue)
                {
                    this.CurrentModuleResultID = id.Value;
                }

            }

        }
        #endregion

        #region Transaction
        private SQLiteTransaction transaction;
        public SQLiteTransaction Transaction
        {
            get { return transaction; }
            set
            {
                if(value != transaction)
                {
                    OnPropertyChanging("Transaction");
                    this.transaction = value;
                    OnPropertyChanged("Transaction");
                }
            }
        }

        /// <summary>
        /// Rolls back only when a transaction exists and still reports a connection. Otherwise it
        /// does nothing.
        /// </summary>
        public void RollBackTransaction()
        {
            if(this.Transaction != null && this.Transaction.Connection != null)
            {
                this.Transaction.Rollback();
            }
        }

        public void BeginTransaction()
        {
            if(this.Connection == null)
            {
                return;
            }

            SQLiteCommand pragmaCommand = this.Connection.CreateCommand();
            pragmaCommand.CommandText = "PRAGMA journal_mode = off";
            pragmaCommand.ExecuteNonQuery();

            pragmaCommand.CommandText = "PRAGMA synchronous = off";
            pragmaCommand.ExecuteNonQuery();

            this.Transaction = this.Connection.BeginTransaction();
        }

        /// <summary>
        /// Does nothing if no transaction was started. After the commit, it restores the delete
        /// journal mode and full sync, then clears Transaction so that BeginTransaction can start a
        /// new one.
        /// </summary>
        public void CommitTransaction()
        {
            if(this.Transaction == null)
            {
                return;
            }

            this.Transaction.Commit();

            SQLiteCommand pragmaCommand = this.Connection.CreateCommand();
            pragmaCommand.CommandText = "PRAGMA journal_mode = delete";
            pragmaCommand.ExecuteNonQuery();

            pragmaCommand.CommandText = "PRAGMA synchronous = full";
            pragmaCommand.ExecuteNonQuery();

            this.Transaction = null;
        }
        #endregion

        #region Pre-Processing
        /// <summary>
        /// These counters start at 0 and are not seeded by InitializeIDs.
        /// </summary>
        private long CurrentDeviceTreeID = 0;
        private long CurrentHierarchicalProcessID = 0;

        /// <summary>
        /// The pre-processing tables are created by the script first, because the three build steps
        /// that follow run against them.
        /// </summary>
        public void PreProcess()
        {
            InitializePreProcessTables();
            CreateHierarchicalProcesses();
            CreateHookTrustStatus();
            CreateDeviceTree();
        }

        /// <summary>
        /// The script is looked up the same way as the initialization script in Open: first beside
        /// the assembly, then in the current directory. A missing script throws before the open
        /// state is checked, and a closed database throws ApplicationException.
        /// </summary>
        public void InitializePreProcessTables()
        {
            Assembly impliedAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string directory = Path.GetDirectoryName(impliedAssembly.Location);
            string script = Path.Combine(directory, Settings.Default.PreProcessingScript);

            // if the file is not located beside us, try the filesystem
            if(!File.Exists(script))
            {
                string localDirectory = Directory.GetCurrentDirectory();
                script = Path.Combine(localDirectory, Settings.Default.PreProcessingScript);
                if(!File.Exists(script))
                {
                    throw new FileNotFoundException("Pre Processing Script not found.", script);
                }
            }

            if(!this.IsOpen || this.Connection == null)
            {
                throw new ApplicationException("Please open the database before attempting to PreProcess");
            }

            using(StreamReader reader = new StreamReader(File.Open(script, FileMode.Open, FileAccess.Read)))
            {
                string initializationCommand = reader.ReadToEnd();
                SQLiteCommand command = new SQLiteCommand(this.Connection);
                command.CommandText = initializationCommand;
                command.ExecuteNonQuery();
            }
        }
        #endregion

        #region Insert Statements
        /// <summary>
        /// Holds the cached commands and id counters used by insert and update code. Only some
        /// counters are seeded from MAX(ID) by InitializeIDs; the others start at 0 for each new
        /// instance.
        /// </summary>
        private SQLiteCommand insertVersionCommand;
        private SQLiteCommand updateVersionCommand;
        private SQLiteCommand updateSessionVersionCommand;
        private SQLiteCommand addSessionVersionCommand;
        private SQLiteCommand updateAuditLocationCommand;
        private SQLiteCommand addAuditLocationCommand;
        private SQLiteCommand updateDigSigsAvailableCommand;
        private SQLiteCommand updateBatchResultPathCommand;
        private SQLiteCommand updateMemoryImageLocationCommand;
        private SQLiteCommand updateAuditHashCommand;
        private SQLiteCommand updateAcquisitionLocationCommand;
        private SQLiteCommand insertMRIConfigUidCommand;
        private SQLiteCommand updateMRIConfigUidCommand;
        private SQLiteCommand insertHostCommand;
        private long CurrentHostID = 0;
        private SQLiteCommand insertAuditResultCommand;
        private long CurrentAuditResultID = 0;
        private SQLiteCommand insertProcessCommand;
        private long CurrentProcessID = 0;
        private SQLiteCommand checkProcessDuplicateCommand;
        private SQLiteCommand insertHandleCommand;
        private long CurrentHandleID = 0;
        private SQLiteCommand insertMemorySectionCommand;
        private long CurrentMemorySectionID = 0;
        private SQLiteCommand insertPEInfoCommand;
        private long CurrentPEInfoID = 0;
        private SQLiteCommand insertEPSignatureCommand;
        private long CurrentEPSignatureID = 0;
        private SQLiteCommand insertSectionCommand;
        private long CurrentSectionID = 0;
        private SQLiteCommand insertVersionInfoCommand;
        private long CurrentVersionInfoID = 0;
        private SQLiteCommand insertResourceInfoCommand;
        private long CurrentResourceInfoID = 0;
        private SQLiteCommand insertModuleCommand;
        private long CurrentModuleID = 0;
        private SQLiteCommand insertFileStreamCommand;
        private long CurrentFileStreamID = 0;
        private SQLiteCommand insertFileItemCommand;
        private long CurrentFileItemID = 0;
        private SQLiteCommand insertStringCommand;
        private long CurrentStringListItemID = 0;
        private SQLiteCommand insertPortCommand;
        private long CurrentPortID = 0;
        /// <summary>
        /// From here on, the counters are not queried in InitializeIDs, apart from
        /// CurrentModuleResultID, which is seeded only when the ModuleResults table exists.
        /// </summary>
        private long CurrentDiskItemID = 0;
        private SQLiteCommand insertDiskItemCommand;
        private long CurrentPartitionInfoID = 0;
        private SQLiteCommand insertPartitionInfoCommand;
        private long CurrentTaskItemID = 0;
        private SQLiteCommand insertTaskItemCommand;
        private long CurrentTriggerID = 0;
        private SQLiteCommand insertTriggerCommand;
        private long CurrentTaskActionID = 0;
        private SQLiteCommand insertTaskActionCommand;
        private long CurrentTaskActionDigitalSignatureInfoID = 0;
        private SQLiteCommand insertTaskActionDigitalSignatureInfoCommand;
        private long CurrentServiceItemID = 0;
        private SQLiteCommand insertServiceItemCommand;
        private long CurrentHookID = 0;
        private SQLiteCommand insertHookItemCommand;
        private long CurrentRegistryItemID = 0;
        private SQLiteCommand insertRegistryItemCommand;
        private long CurrentEventLogitemID = 0;
        private SQLiteCommand insertEventLogitemCommand;
        private long CurrentDriverItemID = 0;
        private SQLiteCommand insertDriverItemCommand;
        private long CurrentDeviceItemID = 0;
        private SQLiteCommand insertDeviceItemCommand;
        private long CurrentRouteEntryID = 0;
        private SQLiteCommand insertRouteEntryItemCommand;
        private long CurrentDnsEntryID = 0;
        private SQLiteCommand insertDnsEntryItemCommand;
        private long CurrentRecordDataID = 0;
        private SQLiteCommand insertRecordDataCommand;
        private long CurrentArpEntryID = 0;
        private SQLiteCommand insertArpEntryItemCommand;
        private long CurrentRegistryHiveID = 0;
        private SQLiteCommand insertRegistryHiveItemCommand;
        private long CurrentUrlHistoryID = 0;
        private SQLiteCommand insertUrlHistoryItemCommand;
        private long CurrentCookieHistoryID = 0;
        private SQLiteCommand insertCookieHistoryItemCommand;
        private long CurrentFormHistoryID = 0;
        private SQLiteCommand insertFormHistoryItemCommand;
        private long CurrentFileDownloadHistoryID = 0;
        private SQLiteCommand insertFileDownloadHistoryItemCommand;
        private long CurrentSystemRestoreID = 0;
        private SQLiteCommand insertSystemRestoreItemCommand;
        private long CurrentPersistenceID = 0;
        private SQLiteCommand insertPersistenceItemCommand;
        private long CurrentSystemInfoID = 0;
        private SQLiteCommand insertSystemInfoItemCommand;
        private long CurrentNetworkInfoID = 0;
        private SQLiteCommand insertNetworkInfoCommand;
        private long CurrentIpInfoID = 0;
        private SQLiteCommand insertIpInfoCommand;
        private SQLiteCommand insertSystemStringsCommand;
        private long CurrentSystemStringsID = 0;
        private long CurrentUserItemID = 0;
        private SQLiteCommand insertUserItemCommand;
        private long CurrentPrefetchItemID = 0;
        private SQLiteCommand insertPrefetchItemCommand;
        private long CurrentModuleItemID = 0;
        private SQLiteCommand insertModuleItemCommand;
        private long CurrentVolumeItemID = 0;
        private SQLiteCommand insertVolumeItemCommand;
        private long CurrentModuleResultID = 0;
        private SQLiteCommand insertModuleResultCommand;
        private long CurrentModuleParamID = 0;
        private SQLiteCommand insertModuleParamsCommand;
        private long CurrentIssueID = 0;
        private SQLiteCommand insertIssueCommand;
        #endregion - Insert Statements

        #region Property Changes
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised by each setter before the field changes, so handlers still read the old value
        /// through the property.
        /// </summary>
        protected void OnPropertyChanging(string value)
        {
            if(PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(value));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after the field has been assigned, so handlers read the new value. Neither
        /// notification fires when the assigned value equals the current one.
        /// </summary>
        protected void OnPropertyChanged(string value)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(value));
            }
        }
        #endregion
    }
}
