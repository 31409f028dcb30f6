/*
 * Wraps one SQLite session database file behind a single shared connection. It opens the file or
 * creates it from a schema script, reads and writes its stored schema version, and upgrades it
 * step by step through registered delegates. It also runs a transaction that can roll back an
 * in-memory bloom filter, and keeps a second SQLite file attached as a query-result cache. Open
 * must run first: it sets the connection, IsOpen, Location and CacheLocation that the cache,
 * backup and transaction code relies on, then attaches the cache and loads the version. Upgrade,
 * CreateBackup and ResetConnection close and reopen the same connection object, detaching and
 * reattaching the cache around the reopen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using log4net;

using ElleRia.Utils;

namespace BelbeVia.Data.SQLite
{
    /// <summary>
    /// Implements the basic fuctionality that is expexted from a database abstraction
    /// </summary>
    public partial class SQLiteDatabase : IDatabaseInterface, INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Creates one SQLiteFactory on first read and returns that same object afterwards; the
        /// backing field is static, so every SQLiteDatabase instance shares it.
        /// </summary>
        public static IDatabaseInterfaceFactory DatabaseFactory
        {
            get
            {
                if (databaseFactory == null)
                {
                    databaseFactory = new SQLiteFactory();
                }
                return databaseFactory;
            }
        }

        //-----------------------
        // Public Methods
        //-----------------------

        /// <summary>
        /// Determines is this is a database file by attempting to open
        /// a connection and setting a database pragma
        /// </summary>
        /// <param name="location">The database file location</param>
        /// <returns>True if this is a database false otherwise</returns>
        [DebuggerStepThrough]
        public bool IsDatabaseFile(string location)
        {
            bool result = false;

            // A null or empty path is an argument error, while a path to a file that does not
            // exist just returns false below without any open attempt.
            if (string.IsNullOrEmpty(location))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not a valid file location",
                    location), "location");
            }

            // ConnectionStringFormat is a settings format string with the file path put in for
            // {0}; Open and LoadCache build their connection strings the same way.
            string connstr = string.Format(Data.SQLite.Properties.Settings.Default.ConnectionStringFormat, location);
            if (File.Exists(location))
            {
                try
                {
                    // The shared Connection property is used here, not a local, and the finally
                    // block leaves it null, so a connection opened earlier by Open does not
                    // survive this call.
                    Connection = new SQLiteConnection(connstr);
                    Connection.Open();

                    // Optimize the Database for our requirements
                    using (var cmd = Connection.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA cache_size = 500000";
                        cmd.ExecuteNonQuery();
                    }

                    result = true;
                }
                catch // Failure means this is not a database file
                {
                    result = false;
                }
                finally
                {
                    if (Connection != null)
                    {
                        Connection.Close();
                        Connection.Dispose();
                        Connection = null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determins if an upgrade is required
        /// </summary>
        /// <param name="location">The database file location</param>
        /// <returns>True if an upgrade is required, false otherwise</returns>
        [DebuggerStepThrough]
        public bool IsUpgradeRequired(string location)
        {
            // Unlike IsDatabaseFile, a missing file throws here instead of returning false.
            if (!File.Exists(location))
            {
                throw new ApplicationException("This session path does not exist");
            }

            // Attempt to open the database
            try
            {
                // Open runs the full open path, including attaching the cache file and reading the
                // stored version; Close in the finally runs on the return-true path and also when
                // an exception passes through, which still propagates.
                Open(location);

                // Test if upgrade needed
                if (!IsExpectedVersion)
                {
                    return true;
                }
            }
            finally // Make sure to close the database
            {
                Close();
            }

            return false;
        }

        /// <summary>
        /// Open a database file
        /// </summary>
        /// <param name="location">The database file location (file path)</param>
        public void Open(string location)
        {
            Open(location, false);
        }

        /// <summary>
        /// Open a database file
        /// </summary>
        /// <param name="location">The database file location (file path)</param>
        /// <param name="createNew">Creates a new database file if it is not found</param>
        public void Open(string location, bool createNew)
        {
            if (string.IsNullOrEmpty(location))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not a valid file location",
                    location), "location");
            }

            string connstr = string.Format(Data.SQLite.Properties.Settings.Default.ConnectionStringFormat, location);
            // A missing file is created only when createNew is true, otherwise it is a
            // FileNotFoundException; an existing file skips straight to the shared connection
            // setup below.
            if (!File.Exists(location))
            { 
                if (createNew)
                {
                    // Verify init script exists
                    var initPath = PathUtils.MakeApplicationRelative("./Configuration/AuditDataSchema.sql");
                    // The script is checked before CreateFile, so a missing script leaves no empty
                    // database file behind.
                    if (!File.Exists(initPath))
                    {
                        throw new FileNotFoundException("Analysis Data Database Initialization Script not found.", initPath);
                    }

                    // Create the database file and a connection
                    SQLiteConnection.CreateFile(location);
                    // The connection is opened here so the script and the version write run on it;
                    // the Connection == null check further down then keeps it instead of opening a
                    // second one.
                    Connection = new SQLiteConnection(connstr);
                    Connection.Open();

                    // Execute the database file script
                    // Shared read: two sessions may be created at the same time from the one shipped script.
                    using (var fs = new StreamReader(File.Open(initPath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        // The whole script is read into memory and sent as one command text;
                        // System.Data.SQLite runs each statement in it in turn.
                        var contents = fs.ReadToEnd();
                        using (var cmd = new SQLiteCommand(Connection))
                        {
                            cmd.CommandText = contents;
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Update the database table to reflect the latest version in config
                    SetDatabaseVersionToExpectedVersion();
                }
                else
                {
                    throw new FileNotFoundException(string.Format(
                    "A Malware Analysis Session Database file was not found at \"{0}\".", location), location);
                }
            }

            // On an existing file and a fresh instance Connection is null here and gets opened; if
            // it is already set, as after the create path above, it is reused as it is.
            if (Connection == null)
            {
                Connection = new SQLiteConnection(connstr);
                Connection.Open();
            }

            // Optimize the Database for our requirements
            using (var cmd = Connection.CreateCommand())
            {
                // cache_size counts pages, so this lets the connection keep up to 500000 database
                // pages in memory.
                cmd.CommandText = "PRAGMA cache_size = 500000";
                cmd.ExecuteNonQuery();
            }

            IsOpen = true;
            // The version is read from the file only when not already known; after the create path
            // SetDatabaseVersion has already set it, so the read is skipped.
            if (Version == null)
            {
                RefreshVersion();
            }
            // Location and CacheLocation must be set before LoadCache, which throws when either is
            // empty. For a session at session.db the cache file is session.db.cache.
            Location = location;
            CacheLocation = string.Format("{0}.cache", location);
            LoadCache();

            // Insert IDs are initialized only for a file already at the expected version; an older
            // file must go through Upgrade, which calls InitializeInsertIDs once its steps
            // succeed.
            if (IsExpectedVersion)
            {
                InitializeInsertIDs();
            }
        }

        //-----------------------
        // Public Properties
        //-----------------------

        public bool IsOpen
        {
            get { return isOpen; }
            // Every property setter here follows one pattern: compare with the backing field and,
            // only on a difference, raise PropertyChanging, store, then raise PropertyChanged, so
            // assigning the current value raises no events.
            set { if (value != isOpen) { OnPropertyChanging("IsOpen"); isOpen = value; OnPropertyChanged("IsOpen"); } }
        }

        public string Location
        {
            get { return location; }
            set { if (value != location) { OnPropertyChanging("Location"); location = value; OnPropertyChanged("Location"); } }
        }

        public string CacheLocation
        {
            get { return cacheLocation; }
            set { if (value != cacheLocation) { OnPropertyChanging("CacheLocation"); cacheLocation = value; OnPropertyChanged("CacheLocation"); } }
        }

        public SQLiteConnection Connection
        {
            get { return connection; }
            // Comparison is by reference, so a different SQLiteConnection object raises both
            // events even when it points at the same file.
            set { if (value != connection) { OnPropertyChanging("Connection"); connection = value; OnPropertyChanged("Connection"); } }
        }

        /// <summary>
        /// Logs the call's stack trace each time; when a connection is present it replaces
        /// MasterList with a new, empty bloom filter, so entries gathered under a previous
        /// connection are not carried over.
        /// </summary>
        protected virtual void OnConnectionChanged()
        {
            if (Connection == null)
            {
                log.DebugFormat("Connection Cleared for {0}: {1}", Location, Environment.StackTrace);
                return;
            }
            else
            {
                log.DebugFormat("Connection Set for {0}: {1}", Location, Environment.StackTrace);
            }

            // Create a fresh bloom filter for the new connection
            float setProbability = .00000001f;
            int setCapacity = 10000000;
            // Both sizing helpers take the same capacity of 10,000,000 and probability of 1e-8;
            // their results become the BloomFilter constructor arguments in the order array size,
            // then bits per entry.
            int bitsPerEntry = BloomFilter.CalculateOptimalBitsPerEntry(setCapacity, setProbability);

            int numberOfSetHashes = BloomFilter.CalculateOptimalArraySize(setCapacity, setProbability);
            MasterList = new BloomFilter(numberOfSetHashes, bitsPerEntry);
        }

        public Dictionary<string, SQLiteCommand> CommandLookup
        {
            get { return commandLookup; }
            set { if (value != commandLookup) { OnPropertyChanging("CommandLookup"); commandLookup = value; OnPropertyChanged("CommandLookup"); } }
        }

        public BloomFilter MasterList
        {
            get { return masterList; }
            set { if (value != masterList) { OnPropertyChanging("MasterList"); masterList = value; OnPropertyChanged("MasterList"); } }
        }

        public void ClearStratHashMaps()
        {
            // Tears down per-strategy state in order: each StrategyLookup value empties its own
            // lookup list before the dictionary is cleared, then the bloom filter is dropped, the
            // connection is closed and reopened, and the stored commands are cleared.
            foreach (var item in StrategyLookup.Values) {
                item.clearLookupList();
            }
            StrategyLookup.Clear();
            //make sure bloom filter is cleared
            if (MasterList != null)
            {
                // Setting BitArray to null changes the BloomFilter object itself, so any other
                // reference to that same object sees the emptied filter too.
                MasterList.BitArray = null;
                MasterList = null;
            }
            //reset connection
            ResetConnection();
            // ClearCommandStore clears StrategyLookup again, which is already empty by now, and
            // empties CommandLookup.
            ClearCommandStore();
        }
        public SQLiteTransaction Transaction
        {
            get { return transaction; }
            set { if (value != transaction) { OnPropertyChanging("Transaction"); transaction = value; OnPropertyChanged("Transaction"); } }
        }

        public void RollBackTransaction()
        {
            log.DebugFormat("SQLiteDatabase.RollBackTransaction [Connection Available? {1}]: {0}", Environment.StackTrace, Transaction != null && Transaction.Connection != null);
            // Without a transaction this only logs. A transaction whose connection is already gone
            // is not rolled back but is still disposed and cleared.
            if (Transaction != null)
            {
                if (Transaction.Connection != null)
                {
                    Transaction.Rollback();
                }
                Transaction.Dispose();
                Transaction = null;
                // The snapshot taken by BeginTransaction(true) replaces MasterList, so bloom
                // entries added during the rolled-back work go away with it; without a snapshot
                // MasterList keeps them.
                if (bloomFilterCopy != null) //put BloomFilter back the way it was in case it was modified
                {
                    MasterList = bloomFilterCopy;
                    bloomFilterCopy = null;
                }
            }
        }

        public void BeginTransaction(bool preserveBloomFilter = false)
        {
            if (Connection == null)
            {
                return;
            }

            using (var cmd = Connection.CreateCommand())
            {
                //semi dangerous optimizations for lack of logging and not waiting for events to hit the disk
                cmd.CommandText = "PRAGMA journal_mode = off";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "PRAGMA synchronous = off";
                cmd.ExecuteNonQuery();
            }
            Transaction = Connection.BeginTransaction();

            if (preserveBloomFilter)
            {
                // The clone is held in bloomFilterCopy until CommitTransaction drops it or
                // RollBackTransaction puts it back as MasterList.
                bloomFilterCopy = MasterList.Clone() as BloomFilter;
            }
        }

        public void CommitTransaction()
        {
            if (Transaction == null)
            {
                return;
            }

            log.DebugFormat("SQLiteDatabase.CommitTransaction: {0}", Environment.StackTrace);
            Transaction.Commit();

            using (var cmd = Connection.CreateCommand())
            {
                //restore journaling and synchronous writes to disk
                cmd.CommandText = "PRAGMA journal_mode = delete";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "PRAGMA synchronous = full";
                cmd.ExecuteNonQuery();
            }

            Transaction.Dispose();
            Transaction = null;

            if (bloomFilterCopy != null) //dispose of backup bloomfilter in memory cache
            {
                bloomFilterCopy = null;
            }
        }



        //-----------------------
        // Private Members
        //-----------------------

        private BloomFilter bloomFilterCopy;
        /// <summary>
        /// Static, so one factory is shared by all instances; filled on first use by
        /// DatabaseFactory.
        /// </summary>
        private static IDatabaseInterfaceFactory databaseFactory;
        private bool isOpen;
        private string location;
        private string cacheLocation;
        private SQLiteConnection connection;
        private BloomFilter masterList;
        private SQLiteTransaction transaction;
        /// <summary>
        /// True while the cache file is attached as schema Cache on Connection; LoadCache sets it
        /// and RemoveCache, RestoreBackup and ResetConnection clear it.
        /// </summary>
        private bool cacheLoaded;
        /// <summary>
        /// Null until RefreshVersion reads it from the file or SetDatabaseVersion sets it; Open and
        /// SetDatabaseVersion treat null as no version known yet.
        /// </summary>
        private Version version;
        private SQLiteDatabaseUpgradeHelper upgradeHelper;

        //-----------------------
        // Data Base Version Properties and Methods
        //-----------------------

        public void SetDatabaseVersionToExpectedVersion()
        {
            // A null argument makes SetDatabaseVersion write the value from GetExpectedVersion.
            SetDatabaseVersion(null);
        }

        public void SetDatabaseVersion(Version ver)
        {
            var verToUse = GetExpectedVersion();

            // Any non-null ver overrides the configured one. With an expected version of 3.0,
            // SetDatabaseVersion(null) writes 3.0 and SetDatabaseVersion(new Version(2, 1)) writes
            // 2.1.
            if (ver != null)
            {
                verToUse = ver;
            }

            // No Existing Config Table
            if (Version == null)
            {
                // Create Version Table
                using (var cmd = GetInsertVersionCommand())
                {
                    // A null Version is taken to mean no version row exists, so a row is inserted
                    // into SessionInformation, which must already exist, as it does after the
                    // schema script. With no connection the command is null and nothing is
                    // written, yet Version is still set at the end.
                    if (cmd != null)
                    {
                        cmd.Parameters["@version"].Value = verToUse.ToString();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            else
            {
                // Update the session info table
                var sessioninfocount = ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'SessionInformation'") as long?;
                // When Version is known, row ID 1 is updated in whichever table the file has.
                // COUNT(*) comes back as a long; the as long? cast gives null for anything else,
                // which is treated like zero and selects the legacy AnalysisSessionInfo table.
                if (sessioninfocount != null && sessioninfocount.Value > 0)
                {
                    using (var cmd = GetUpdateVersionCommand())
                    {
                        if (cmd != null)
                        {
                            cmd.Parameters["@version"].Value = verToUse.ToString();
                            cmd.Parameters["@id"].Value = 1;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    using (var cmd = GetUpdateLegacyVersionCommand())
                    {
                        if (cmd != null)
                        {
                            cmd.Parameters["@version"].Value = verToUse.ToString();
                            cmd.Parameters["@id"].Value = 1;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }

            // Refresh the actual version
            Version = verToUse;
        }

        /// <summary>
        /// Each of the three command builders returns null without a connection, and otherwise a
        /// new command the caller must dispose, as SetDatabaseVersion does with using; parameters
        /// are added without values for the caller to fill.
        /// </summary>
        private SQLiteCommand GetInsertVersionCommand()
        {
            if (Connection == null)
            {
                return null;
            }

            var cmdInsertVersion = Connection.CreateCommand();
            cmdInsertVersion.CommandText = @"INSERT INTO SessionInformation( DatabaseVersion ) VALUES ( @version );";
            cmdInsertVersion.Parameters.Add(new SQLiteParameter("@version"));


            return cmdInsertVersion;
        }

        private SQLiteCommand GetUpdateVersionCommand()
        {
            if (Connection == null)
            {
                return null;
            }

            var cmdUpdateVersion = Connection.CreateCommand();
            cmdUpdateVersion.CommandText = @"Update SessionInformation SET DatabaseVersion = @version WHERE ID = @id;";
            cmdUpdateVersion.Parameters.Add(new SQLiteParameter("@id"));
            cmdUpdateVersion.Parameters.Add(new SQLiteParameter("@version"));

            return cmdUpdateVersion;
        }

        private SQLiteCommand GetUpdateLegacyVersionCommand()
        {
            if (Connection == null)
            {
                return null;
            }

            var cmdUpdateVersion = Connection.CreateCommand();
            cmdUpdateVersion.CommandText = @"Update AnalysisSessionInfo SET Version = @version WHERE ID = @id;";
            cmdUpdateVersion.Parameters.Add(new SQLiteParameter("@id"));
            cmdUpdateVersion.Parameters.Add(new SQLiteParameter("@version"));

            return cmdUpdateVersion;
        }

        private void RefreshVersion()
        {
            // Uses the same table test as SetDatabaseVersion and reads only the first row. A
            // missing row or empty text leaves Version unchanged, and text that is not a version
            // makes Version.Parse throw.
            var sessioninfo = ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'SessionInformation'") as long?;

            if (sessioninfo != null && sessioninfo.Value > 0)
            {
                var row = ExecuteQueryFirstRowOnly("SELECT DatabaseVersion FROM SessionInformation");
                if (row != null)
                {
                    var version = row["DatabaseVersion"] as string;
                    if (!string.IsNullOrEmpty(version))
                    {
                        Version = Version.Parse(version);
                    }
                }
            }
            else // Legacy
            {
                var row = ExecuteQueryFirstRowOnly("SELECT Version FROM AnalysisSessionInfo");
                if (row != null)
                {
                    var version = row["Version"] as string;
                    if (!string.IsNullOrEmpty(version))
                    {
                        Version = Version.Parse(version);
                    }
                }
            }
        }

        public Version Version
        {
            get { return version; }
            // System.Version overloads !=, so this compares by value: storing an equal Version
            // parsed again from the file raises no events.
            set { if (value != version) { OnPropertyChanging("Version"); version = value; OnPropertyChanged("Version"); } }
        }

        protected virtual void OnVersionChanged()
        {
            if (UpgradeHelper == null)
            {
                UpgradeHelper = new SQLiteDatabaseUpgradeHelper();
            }

            // IsExpectedVersion compares by value with the configured version, and SupportsUpgrade
            // is true only when the helper has a delegate registered for exactly the current
            // version.
            IsExpectedVersion = Version == GetExpectedVersion();
            SupportsUpgrade = UpgradeHelper.VersionToUpgradeDelegateMapping.ContainsKey(Version);
        }

        protected virtual Version GetExpectedVersion()
        {
            // Parsed from settings on every call rather than stored.
            return Version.Parse(Data.SQLite.Properties.Settings.Default.ExpectedDatabaseVersion);
        }

        //-----------------------
        // Upgrade
        //-----------------------

        public SQLiteDatabaseUpgradeHelper UpgradeHelper
        {
            get { return upgradeHelper; }
            set { if (value != upgradeHelper) { OnPropertyChanging("UpgradeHelper"); upgradeHelper = value; OnPropertyChanged("UpgradeHelper"); } }
        }

        public bool IsExpectedVersion
        {
            get { return isExpectedVersion; }
            // Written by OnVersionChanged; Upgrade's loop condition and its failure check read it,
            // together with SupportsUpgrade.
            set { if (value != isExpectedVersion) { OnPropertyChanging("IsExpectedVersion"); isExpectedVersion = value; OnPropertyChanged("IsExpectedVersion"); } }
        }

        public bool SupportsUpgrade
        {
            get { return supportsUpgrade; }
            set { if (value != supportsUpgrade) { OnPropertyChanging("SupportsUpgrade"); supportsUpgrade = value; OnPropertyChanged("SupportsUpgrade"); } }
        }

        public virtual bool Upgrade()
        {
            bool result = false;

            string backupLocation = null;
            try
            {
                // A missing or empty delegate map fails before any backup is made; the catch below
                // then calls RestoreBackup with a null location, which only closes the connection.
                if (UpgradeHelper == null || 
                    UpgradeHelper.VersionToUpgradeDelegateMapping == null ||
                    UpgradeHelper.VersionToUpgradeDelegateMapping.Count <= 0)
                {
                    throw new ApplicationException("No available upgrade paths were found.");
                }

                // Create Backup
                backupLocation = CreateBackup();

                // Simple check for circular path
                var upgradeLookup = new List<UpgradeDatabaseDelegate>();

                // Perform all available upgrades
                while (!IsExpectedVersion)
                {
                    // Try to find an upgrade path for this version
                    if (!UpgradeHelper.VersionToUpgradeDelegateMapping.ContainsKey(Version)) {
                        // A version with no registered delegate ends the loop with an exception,
                        // which the catch turns into restoring the backup.
                        throw new ApplicationException(string.Format("No upgrade path found for {0}", Version));
                    }

                    var upgradeDelegate = UpgradeHelper.VersionToUpgradeDelegateMapping[Version];
                    // Each delegate may run once per Upgrade call. Trace: 1.0 maps to A, which
                    // moves the file to 1.1; 1.1 maps to B, which reaches the expected version and
                    // ends the loop. If A had left the file at 1.0, the next pass would find A
                    // already in upgradeLookup and throw instead of looping forever.
                    if (upgradeLookup.Contains(upgradeDelegate))
                    {
                        throw new ApplicationException(string.Format("Upgrade failed: attempted to perform upgrade for {0} more than once.", Version));
                    }
                    // The step receives this instance; Version is not re-read until the
                    // RefreshVersion call below.
                    upgradeDelegate(this);

                    // Successful manage lookup
                    upgradeLookup.Add(upgradeDelegate);

                    // Attempt to refresh the current version
                    // This guarantess a break in the loop if we
                    // do not have proper upgrade paths
                    RefreshVersion();

                    // Break away if we DO NOT SUPPORT upgrades
                    // and are now not an expected version
                    if (!SupportsUpgrade && !IsExpectedVersion)
                    {
                        // A refreshed version that is neither the expected one nor in the delegate
                        // map cannot go further, so it fails here rather than at the lookup on the
                        // next pass.
                        throw new ApplicationException(string.Format("Unable to upgrade from {0}", Version));
                    }
                }

                // Finishing up
                InitializeInsertIDs();

                // Cleanup
                RemoveBackup(backupLocation);
                // The backup is deleted only after every step and InitializeInsertIDs succeeded;
                // ClearCache then deletes the cache file and attaches a fresh empty one, dropping
                // all cached result tables.
                ClearCache();

                // Everything worked in the end
                result = true;
            }
            catch (Exception)
            {
                // Failure
                result = false;

                // Restore Backup
                RestoreBackup(backupLocation);
            }

            // Exceptions do not reach the caller, which only sees false; when a backup was made,
            // the file at Location has been replaced by it and the connection is left closed with
            // IsOpen false.
            return result;
        }

        //-------------------
        // Caching
        //-------------------

        public bool CacheLoaded
        {
            get { return cacheLoaded; }
            set { if (value != cacheLoaded) { OnPropertyChanging("CacheLoaded"); cacheLoaded = value; OnPropertyChanged("CacheLoaded"); } }
        }

        /// <summary>
        /// Detaches schema Cache if it was attached, ignoring any error from DETACH, and then
        /// deletes the cache file, so cached tables are gone for good; CacheLoaded is reset even
        /// when the detach failed.
        /// </summary>
        protected virtual void RemoveCache()
        {
            // Check for database file
            if (string.IsNullOrEmpty(Location) || string.IsNullOrEmpty(CacheLocation))
            {
                throw new ApplicationException("Unable to find database file to create a cache file for");
            }

            // Detach from connection
            if (Connection != null || Connection.State == ConnectionState.Open)
            {
                if (CacheLoaded)
                {
                    try
                    {
                        using (var cmd = Connection.CreateCommand())
                        {
                            cmd.CommandText = "DETACH DATABASE Cache;";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception)
                    {

                    }

                    CacheLoaded = false;
                }
            }

            // Clear out old file
            if (File.Exists(CacheLocation))
            {
                File.Delete(CacheLocation);
            }
        }

        /// <summary>
        /// Leaves a newly created, empty cache file attached, provided the connection is open.
        /// </summary>
        protected virtual void ClearCache()
        {
            RemoveCache();
            LoadCache();
        }

        protected virtual void LoadCache()
        {
            // Connection required
            if (Connection == null || Connection.State != ConnectionState.Open)
            {
                // Without an open connection this returns quietly and CacheLoaded is left as it
                // was, so the connection must be opened first.
                return;
            }

            // Check for database file
            if (string.IsNullOrEmpty(Location) || string.IsNullOrEmpty(CacheLocation))
            {
                throw new ApplicationException("Unable to find database file to create a cache file for");
            }

            // Generate Connection String
            string connstr = string.Format(Data.SQLite.Properties.Settings.Default.ConnectionStringFormat, CacheLocation);

            // Create database if necessary
            if (!File.Exists(CacheLocation))
            {
                // A new cache file gets its CacheLookup table through a separate short-lived
                // connection, closed before the ATTACH below, so the file is attached only once
                // its table exists.
                SQLiteConnection.CreateFile(CacheLocation);
                using (var conn = new SQLiteConnection(connstr))
                {
                    conn.Open();

                    // Create Required Tables
                    using (var cmd = conn.CreateCommand())
                    {
                        // Each CacheLookup row maps a cache key to the name of a result table in
                        // the Cache schema, with the base query, row count and last access time.
                        cmd.CommandText = "CREATE TABLE CacheLookup ( ID INTEGER NOT NULL PRIMARY KEY, Key TEXT NULL, BaseQuery TEXT NULL, Name TEXT NULL, Count INTEGER NULL, LastAccessed TIMESTAMP NULL );";
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }

            // Attach
            if (Connection != null)
            {
                using (var cmd = Connection.CreateCommand())
                {
                    // The file path is bound as a parameter, so quotes or spaces in it need no
                    // escaping; later SQL reaches the attached file as Cache, as in Cache.<table>.
                    cmd.CommandText = @"ATTACH DATABASE @connection AS Cache;";
                    cmd.Parameters.Add(new SQLiteParameter("@connection", CacheLocation));
                    cmd.ExecuteNonQuery();
                }
            }

            CacheLoaded = true;
        }

        public string FindCachedQueryTable(string query, SortDescriptionCollection sort, params QueryParameter[] queryparams)
        {
            // Lookup only: returns the cached table name for this query, sort and parameters, or
            // null when there is none, and never creates a table. A hit also refreshes
            // LastAccessed.
            if (!IsOpen || Connection == null)
            {
                throw new ApplicationException("Can not cache query. Database is not yet opened");
            }

            if (string.IsNullOrEmpty(query))
            {
                throw new ApplicationException("Unable to cache a null or empty query");
            }

            // Gen query key
            string cacheKey = CreateCacheKey(query, sort, queryparams);

            // Check for existing query
            string cachequery = @"SELECT Name FROM CacheLookup WHERE Key = @query;";
            // CacheLookup is unqualified; SQLite searches main before attached schemas, so it
            // resolves to the Cache copy as long as the main database has no table of that name.
            string updatequery = @"UPDATE CacheLookup SET LastAccessed = @accessed WHERE Key = @key;";
            string result = null;

            var cachedResult = ExecuteQueryFirstRowOnly(cachequery,
                        new QueryParameter("@query", cacheKey));

            if (cachedResult != null)
            {
                result = cachedResult["Name"] as string;

                // In case of database injection insert attempts
                if (!IsCacheNameValid(result))
                {
                    // A stored name that does not match the shape IsCacheNameValid expects throws
                    // instead of being returned.
                    throw new ApplicationException(string.Format("Invalide Cache Table Name Detected: {0}", result));
                }

                ExecuteNonQuery(updatequery,
                    new QueryParameter("@accessed", DateTime.Now),
                    new QueryParameter("@key", cacheKey));
            }

            return result;
        }

        public string FindOrCreateCachedQueryTable(string query, string baseQuery, SortDescriptionCollection sort, params QueryParameter[] queryparams)
        {
            if (!IsOpen || Connection == null)
            {
                throw new ApplicationException("Can not cache query. Database is not yet opened");
            }

            if (string.IsNullOrEmpty(query))
            {
                throw new ApplicationException("Unable to cache a null or empty query");
            }

            QueryParameter[] pset = null;
            // An empty parameter array becomes null, so the CREATE TABLE below runs without
            // parameters; the cache key is the same either way, since CreateCacheKey also ignores
            // an empty array.
            if (queryparams != null && queryparams.Length > 0)
            {
                pset = queryparams;
            }

            // Gen query key
            var cacheKey = CreateCacheKey(query, sort, pset);

            // Check for existing query
            var cachequery = @"SELECT Name FROM CacheLookup WHERE Key = @query;";
            var makecacheentry = @"INSERT INTO CacheLookup (Key, BaseQuery, Name, Count, LastAccessed ) VALUES ( @key, @base, @name, @count, @accessed );";
            var updatequery = @"UPDATE CacheLookup SET LastAccessed = @accessed WHERE Key = @key;";
            // Table names cannot be bound as parameters, so the cache table name and the caller's
            // query are formatted into the SQL text; the query's own parameters still travel
            // separately in pset.
            var cachetablequery = "CREATE TABLE Cache.{0} AS {1}";
            // MAX(rowid) stands in for the row count: CREATE TABLE AS numbers a new table's rows
            // from 1, so 250 copied rows give 250.
            var cachetablemaxcountquery = "SELECT MAX(rowid) FROM Cache.{0}";
            string cacheTableName = null;

            // Check for existing cached query
            var cachedResult = ExecuteQueryFirstRowOnly(cachequery,
                        new QueryParameter("@query", cacheKey));

            if (cachedResult != null)
            {
                cacheTableName = cachedResult["Name"] as string;

                // In case of database injection insert attempts
                if (!IsCacheNameValid(cacheTableName))
                {
                    throw new ApplicationException(string.Format("Invalide Cache Table Name Detected: {0}", cacheTableName));
                }

                ExecuteNonQuery(updatequery,
                    new QueryParameter("@accessed", DateTime.Now),
                    new QueryParameter("@key", cacheKey));
            }
            else
            {
                // Create New Cache Query
                const string cacheTableTemplateName = "Cache_{0}";
                var cacheTableGuid = Guid.NewGuid();
                // Format "n" gives 32 hex digits without dashes, so names are Cache_ plus 32
                // characters, 38 word characters in all, exactly what IsCacheNameValid accepts.
                cacheTableName = string.Format(cacheTableTemplateName, cacheTableGuid.ToString("n"));

                ExecuteNonQuery(string.Format(cachetablequery, cacheTableName, query), pset);

                // Determine cache table size
                var sizeobj = ExecuteScalar(string.Format(cachetablemaxcountquery, cacheTableName));
                int size = 0;
                // Any result whose text does not parse as an int is recorded as a count of 0.
                if (!int.TryParse(sizeobj.ToString(), out size))
                {
                    size = 0;
                }

                // Create cache table entry
                ExecuteNonQuery(makecacheentry,
                    new QueryParameter("@accessed", DateTime.Now),
                    new QueryParameter("@base", baseQuery),
                    new QueryParameter("@name", cacheTableName),
                    new QueryParameter("@count", size),
                    new QueryParameter("@key", cacheKey));
            }

            return cacheTableName;
        }

        public string CreateCacheKey(string query, SortDescriptionCollection sort, QueryParameter[] queryparams)
        {
            // Process Query
            var hsh = new HMACMD5(Encoding.UTF8.GetBytes(query));
            // The key is an HMAC-MD5 keyed with the UTF-8 query text, computed over an empty
            // message when there are no parameters and over the serialized parameter array
            // otherwise; the same query and parameters always give the same key.
            var result = hsh.ComputeHash(new byte[] { });
            if (queryparams != null && queryparams.Count() > 0)
            {
                // Parameters change the key only through their serialized bytes; BinaryFormatter
                // requires QueryParameter and each value inside it to be serializable, or
                // Serialize throws.
                result = hsh.ComputeHash(CreateByteArayFromObject(queryparams));
            }
            hsh.ComputeHash(new byte[] { });

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                // Each of the 16 MD5 bytes becomes two lowercase hex digits, giving a 32-character
                // key.
                sb.Append(result[i].ToString("x2"));
            }

            // Append sort if exists
            if (sort != null && sort.Count() > 0)
            {
                // Only the first sort description is appended. Sorting by Name ascending gives the
                // 32 hex digits followed by _Name_Ascending, so the same query under another sort
                // gets its own cache table.
                sb.Append(string.Format("_{0}_{1}",
                    sort[0].PropertyName,
                    sort[0].Direction));
            }

            return sb.ToString();
        }

        private bool IsCacheNameValid(string name)
        {
            // Anchored at both ends, \w{38} allows exactly 38 letters, digits or underscores, so
            // quotes, spaces and semicolons cannot appear; a null name makes Match throw.
            var regex = new Regex(@"^\w{38}$");
            var match = regex.Match(name);

            return match.Success;
        }

        private byte[] CreateByteArayFromObject(object obj)
        {
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                // Serialize writes the whole object graph, so any object reachable from the array
                // affects the bytes and thus the key.
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        private void RestoreBackup(string backupLocation)
        {
            // Close Current Database
            if (Connection != null)
            {
                // The flags are cleared and the connection closed, and nothing here reopens it, so
                // after a restore the database stays closed until Open is called again.
                IsOpen = false;
                CacheLoaded = false;
                Connection.Close();
            }

            // Delete Location and replace with Backup
            if (!string.IsNullOrEmpty(backupLocation) && !string.IsNullOrEmpty(Location))
            {
                // The backup is copied over Location and then deleted; with no backup file on disk
                // nothing is restored.
                if (File.Exists(backupLocation))
                {
                    // Restore
                    File.Delete(Location);
                    File.Copy(backupLocation, Location);
                    File.Delete(backupLocation);
                }
            }
        }

        public void ResetConnection()
        {
            bool wascacheloaded;
            // The assignment inside the condition records whether the cache was attached so it can
            // be reattached after the reopen. RemoveCache also deletes the cache file, so
            // LoadCache starts from an empty one and earlier cached tables are lost.
            if (wascacheloaded = CacheLoaded)
            {
                RemoveCache();
            }
            IsOpen = false;
            // The same connection object is closed and reopened, so the Connection property is not
            // reassigned and raises no change events.
            Connection.Close();
            Connection.Open();
            IsOpen = true;
            if (wascacheloaded)
            {
                LoadCache();
            }
        }

        public void ClearCommandStore()
        {
            CommandLookup.Clear();
            StrategyLookup.Clear();
        }

        private string CreateBackup()
        {
            // Clear the cache
            if (Connection == null)
            {
                // Order matters here: the cache is detached and the connection closed so the file
                // is copied with no handle from this instance open, then the connection is
                // reopened and the cache reattached.
                throw new ApplicationException("No connection availble to close");
            }

            if (string.IsNullOrEmpty(Location) || !File.Exists(Location))
            {
                throw new ApplicationException("No database location found");
            }

            // Close/Detach the database to make sure
            // there are no locks on the file
            RemoveCache();

            // Detach from connection
            IsOpen = false;
            Connection.Close();

            // Create backup
            string backupLocation = string.Format("{0}{1}", Location, ".bak");
            // For session.db the backup is session.db.bak. An existing backup makes this throw
            // after the connection was already closed, so it stays closed.
            if (File.Exists(backupLocation))
            {
                throw new ApplicationException("Backup file already exists");
            }

            File.Copy(Location, backupLocation);

            // Reopen Database 
            Connection.Open();
            IsOpen = true;

            // Restore Cache
            LoadCache();

            return backupLocation;
        }

        //-----------------------
        // Private Properties
        //-----------------------
        private bool isExpectedVersion;
        private bool supportsUpgrade;
        /// <summary>
        /// One long field per table kind holding a current ID value; none of the methods above
        /// reads or writes them directly.
        /// </summary>
        private long CurrentAuditModuleID;
        private long CurrentAuditModuleConfigurationID;
        private long CurrentSystemInformationID, CurrentNetworkAdapterID, CurrentNetworkAdapterIPAddressID, CurrentNetworkAdapterDHCPServerID,
            CurrentNetworkAdapterIPGatewayID;
        private long CurrentProcessID, CurrentProcessHandleID, CurrentProcessSectionID, CurrentProcessStringID,
            CurrentPEInfoID, CurrentPEInfoSectionID, CurrentPEInfoSectionsDetectedSignatureKeysID,
                CurrentPEInfoExportID, CurrentPEInfoModuleID, CurrentPEInfoModuleImportID,
                CurrentPEInfoDetectedAnomalyID, CurrentPEInfoVersionInformationID, CurrentPEInfoDetectedEntryPointID,
                CurrentPEInfoResourceInformationID;
        private long CurrentFileID, CurrentFileStreamID, CurrentFileStringID;
        private long CurrentRegistryID, CurrentRegistryKeyTextValueID;
        private long CurrentServiceID, CurrentServiceDescriptionID;
        private long CurrentPersistenceItemsID, CurrentPersistenceRelationsID;
        private long CurrentAgentEventItemID, CurrentUnknownAgentEventItemID, CurrentFileWriteAgentEventItemID, CurrentRegKeyAgentEventItemID,
            CurrentDNSLookupAgentEventItemID, CurrentAddressNotificationAgentEventItemID, CurrentImageLoadAgentEventItemID,
            CurrentNetworkAgentEventItemID, CurrentProcessAgentEventItemID, CurrentUrlMonitorAgentEventItemID;
        private long CurrentUserID, CurrentEventLogID, CurrentEventLogMessageID, CurrentTasksID, CurrentTaskTriggersID, CurrentTaskActionsID;
        private long CurrentPortItemID;
        private long CurrentModulesID;
        private long CurrentDriversID, CurrentDriverDevicesID, CurrentDriverStringID;
        private long CurrentHooksID;
        private long CurrentDNSEntryItemID, CurrentDNSEntryRecordDataID, CurrentDNSEntryRecordDataStringID,
            CurrentDNSEntryRecordDataTypeID, CurrentDNSEntryRecordDataWinsServerIPID;
        private long CurrentArpEntryID, CurrentRouteEntryID;
        private long CurrentSystemRestoreID, CurrentSystemRestoreHiveID;
        private long CurrentPrefetchID, CurrentPrefetchAccessedFileID;
        private long CurrentDisksID, CurrentPartitionInformationID, CurrentVolumeID;
        private long CurrentHiveID;
        private long CurrentURLHistoryID, CurrentCookieHistoryID, CurrentFormHistoryID, CurrentFileDownloadHistoryID;
        private long CurrentTimelineItemID;
        private long CurrentAlertItemID, CurrentExdAnalysisItemID, CurrentConditionItemID, CurrentTestItemID, CurrentIocDataItemID,
            CurrentItemSummaryID, CurrentAuditModuleIssueID;
        private long CurrentHookTrustStatusID;
        private long CurrentDeviceTreeID;
        private long CurrentProcessTreeID;
        private bool insertIdsInitialized;
        private long CurrentMRIScoreID, CurrentMRIHitID, CurrentMRIHitRefinementID, CurrentMRISectionID, CurrentMRISectionRefinementID,
            CurrentMRIHandleID;

        #region "PropertyChanged and PropertyChanging"

        // Backing delegates of the PropertyChanging and PropertyChanged events declared in SQLiteDatabase.MriTreesAndLifetime.cs.
        private PropertyChangingEventHandler propertyChanging;
        private PropertyChangedEventHandler propertyChanged;

        #endregion
    }
}
