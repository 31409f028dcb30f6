using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;
using BelbeVia;
using System.Data;
using log4net;

namespace BelbeVia.Data.SQLite
{
    /// <summary>
    /// Combines the analysis engine, property-change notification, disposal and progress reporting
    /// around one SQLiteDatabase. State lives in instance fields, except the tree ID counter in
    /// TreeItem, which is static and so shared by every engine instance.
    /// </summary>
    public class SQLiteAnalysisEngine : IAnalysisEngine, INotifyPropertyChanged, INotifyPropertyChanging, IDisposable, IProgressProvider
    {
        private string getFilteredAgentEventsItemQuery = "SELECT * FROM AgentEvents WHERE EventType = @type ORDER BY EventTimestamp {0} LIMIT 1;";
        /// <summary>
        /// Counts the events of one type first, so the two timestamp lookups run only when at least
        /// one such event exists.
        /// </summary>
        private string getFilteredAgentEventsCountQuery = "SELECT COUNT(*) FROM AgentEvents WHERE EventType = @type;";

        /// <summary>
        /// Builds the MRI engine from the loaded rules configuration and a whitelisting engine
        /// backed by a bloom filter, and initializes that whitelist inside a named benchmark. No
        /// database is passed to either engine here; OnDatabaseInterfaceChanged supplies it later.
        /// </summary>
        public SQLiteAnalysisEngine()
        {
            MRIConfiguration = MalwareRatingIndexRulesConfiguration.OpenMalwareRatingIndexConfiguration();
            MRIEngine = new MalwareRatingIndexEngine(MRIConfiguration);

            var whitelist = new BloomFilterWhitelistingEngine();
            WhitelistingEngine = new WhitelistingAnalysisEngine() { Whitelist = whitelist };
            PerformanceBenchmarkUtil.StartBenchmark("InitializeWhitelist");
            whitelist.Initialize();
            PerformanceBenchmarkUtil.StopBenchmark("InitializeWhitelist");
        }

        private IDatabaseInterface databaseInterface;
        /// <summary>
        /// Assigning a different instance raises PropertyChanging, stores the value and then raises
        /// PropertyChanged, which OnPropertyChanged turns into a call to
        /// OnDatabaseInterfaceChanged. Assigning the same reference again does nothing.
        /// </summary>
        public IDatabaseInterface DatabaseInterface
        {
            get
            {
                return databaseInterface;
            }
            set
            {
                if (value != databaseInterface)
                {
                    OnPropertyChanging("DatabaseInterface");
                    databaseInterface = value;
                    OnPropertyChanged("DatabaseInterface");
                }
            }
        }

        /// <summary>
        /// Keeps the other consumers in step with DatabaseInterface. Database receives it only when
        /// it is an SQLiteDatabase; otherwise Database becomes null and every analysis here refuses
        /// to run. The MRI and whitelisting engines receive the interface as is, whenever they
        /// exist.
        /// </summary>
        protected virtual void OnDatabaseInterfaceChanged()
        {
            Database = DatabaseInterface as SQLiteDatabase;

            if (MRIEngine != null)
            {
                MRIEngine.Database = DatabaseInterface;
            }

            if (WhitelistingEngine != null)
            {
                WhitelistingEngine.Database = DatabaseInterface;
            }
        }

        private SQLiteDatabase database;
        /// <summary>
        /// This is the typed database used by every analysis here. Its setter raises the change
        /// events, but OnPropertyChanged has no case for "Database", so assigning it directly does
        /// not update the MRI or whitelisting engine's database.
        /// </summary>
        public SQLiteDatabase Database
        {
            get
            {
                return database;
            }
            set
            {
                if (value != database)
                {
                    OnPropertyChanging("Database");
                    database = value;
                    OnPropertyChanged("Database");
                }
            }
        }

        /// <summary>
        /// Does nothing for a null database. Otherwise it reruns every completion check, each of
        /// which throws if the database is not open.
        /// </summary>
        protected virtual void OnDatabaseChanged()
        {
            if (Database == null)
            {
                return;
            }

            CheckAnalyses();
        }

        private MalwareRatingIndexRulesConfiguration mriConfiguration;
        public MalwareRatingIndexRulesConfiguration MRIConfiguration
        {
            get
            {
                return mriConfiguration;
            }
            set
            {
                if (value != mriConfiguration)
                {
                    OnPropertyChanging("MRIConfiguration");
                    mriConfiguration = value;
                    OnPropertyChanged("MRIConfiguration");
                }
            }
        }

        private MalwareRatingIndexEngine mriEngine;
        /// <summary>
        /// Only OnDatabaseInterfaceChanged copies DatabaseInterface into the engine. An engine
        /// assigned here after that point is not given the interface by this class until
        /// DatabaseInterface changes again.
        /// </summary>
        public MalwareRatingIndexEngine MRIEngine
        {
            get
            {
                return mriEngine;
            }
            set
            {
                if (value != mriEngine)
                {
                    OnPropertyChanging("MRIEngine");
                    mriEngine = value;
                    OnPropertyChanged("MRIEngine");
                }
            }
        }

        private IWhitelistingAnalysisEngine whitelistingEngine;
        public IWhitelistingAnalysisEngine WhitelistingEngine
        {
            get
            {
                return whitelistingEngine;
            }
            set
            {
                if (value != whitelistingEngine)
                {
                    OnPropertyChanging("WhitelistingEngine");
                    whitelistingEngine = value;
                    OnPropertyChanged("WhitelistingEngine");
                }
            }
        }

        private List<AnalysisType> completedAnalyses;
        /// <summary>
        /// Lists the analyses seen as done in this session. The setter compares references, so
        /// changing the list in place, as OnAnalysisCompleted does, raises no property events.
        /// </summary>
        public List<AnalysisType> CompletedAnalyses
        {
            get
            {
                return completedAnalyses;
            }
            set
            {
                if (value != completedAnalyses)
                {
                    OnPropertyChanging("CompletedAnalyses");
                    completedAnalyses = value;
                    OnPropertyChanged("CompletedAnalyses");
                }
            }
        }

        /// <summary>
        /// Creates the list on first use, which raises the CompletedAnalyses change events once,
        /// and then tests membership.
        /// </summary>
        public bool IsAnalysisCompleted(AnalysisType analysis)
        {
            if (CompletedAnalyses == null)
            {
                CompletedAnalyses = new List<AnalysisType>();
            }

            return CompletedAnalyses.Contains(analysis);
        }

        public event AnalysisCompletedEventHandler AnalysisCompleted;
        /// <summary>
        /// Records each analysis once, because duplicates are skipped, but raises AnalysisCompleted
        /// on every call, so a Check that runs after a Create reports the same analysis again. The
        /// handler is copied to a local first, so an unsubscribe between the null test and the call
        /// cannot leave a null delegate.
        /// </summary>
        protected virtual void OnAnalysisCompleted(AnalysisType analysis)
        {
            if (CompletedAnalyses == null)
            {
                CompletedAnalyses = new List<AnalysisType>();
            }
            if (!CompletedAnalyses.Contains(analysis))
            {
                CompletedAnalyses.Add(analysis);
            }

            AnalysisCompletedEventHandler handle = AnalysisCompleted;
            if (handle != null)
            {
                handle(this, new AnalysisCompletedEventArgs() { Analysis = analysis });
            }
        }

        #region Check Analyses for Completion

        /// <summary>
        /// Runs all completion checks in a fixed order. Any of them throws ApplicationException
        /// when the database is missing or closed, and that stops the checks after it. The checks
        /// only mark analyses complete; none of them recomputes anything.
        /// </summary>
        public virtual void CheckAnalyses()
        {
            CheckUniqueFieldFilters();
            CheckAgentEventBoundaries();
            CheckRegistryTree();
            CheckDirectoryTree();
            CheckHookTrustStatus();
            CheckDeviceTree();
            CheckProcessTree();
            CheckMalwareRatingIndex();
            CheckHandleTrustStatus();
            CheckMD5Whitelisting();
        }

        #endregion

        #region Determine Unique Filter Fields

        /// <summary>
        /// Rebuilds the UniqueProcesses and UniqueUsers tables from every audit table that has
        /// process or user columns, then marks UniqueFilterFields complete. Each step clears its
        /// table first, so a second run replaces the rows rather than appending to them.
        /// </summary>
        public virtual void DetermineUniqueFilterFields()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Determine Unique Filter Fields");
            }

            UpdateProgress("Determining Unique Filter Fields", true);

            DetermineUniqueProcesses();
            DetermineUniqueUsers();

            OnAnalysisCompleted(AnalysisType.UniqueFilterFields);
        }

        /// <summary>
        /// Only needs to know whether any audit table holds data, so the loop stops at the first
        /// non-zero count. Example: Processes holds 0 rows and Files holds 12, so totalRecords is
        /// 12 after two queries and the other nineteen never run. The analysis counts as done when
        /// either unique table already has rows or every listed table is empty.
        /// </summary>
        public void CheckUniqueFieldFilters()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Registry Tree");
            }

            var auditTablesCountQueries = new string[]
            {
                "SELECT COUNT(*) FROM Processes",
                "SELECT COUNT(*) FROM Files",
                "SELECT COUNT(*) FROM RegistryKeys",
                "SELECT COUNT(*) FROM Users",
                "SELECT COUNT(*) FROM SystemRestores",
                "SELECT COUNT(*) FROM EventLogs",
                "SELECT COUNT(*) FROM UrlHistory",
                "SELECT COUNT(*) FROM FormHistory",
                "SELECT COUNT(*) FROM CookieHistory",
                "SELECT COUNT(*) FROM FileDownloadHistory",
                "SELECT COUNT(*) FROM TaskTriggers",
                "SELECT COUNT(*) FROM ImageLoadAgentEvents",
                "SELECT COUNT(*) FROM SystemInformation",
                "SELECT COUNT(*) FROM Services",
                "SELECT COUNT(*) FROM FileWriteAgentEvents",
                "SELECT COUNT(*) FROM NetworkAgentEvents",
                "SELECT COUNT(*) FROM DnsLookupAgentEvents",
                "SELECT COUNT(*) FROM RegistryKeyAgentEvents",
                "SELECT COUNT(*) FROM ProcessAgentEvents",
                "SELECT COUNT(*) FROM EXDAlertAgentEvents",
                "SELECT COUNT(*) FROM UrlMonitorAgentEvents"
            };

            long totalRecords = 0;

            foreach (var query in auditTablesCountQueries)
            {
                totalRecords += Convert.ToInt64(Database.ExecuteScalar(query));
                if (totalRecords > 0)
                {
                    break;
                }
            }

            // Rows in either unique table mean the discovery has already run against this
            // database.
            var numUniqueProcesses = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM UniqueProcesses;"));
            var numUniqueUsers = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM UniqueUsers;"));

            if (numUniqueProcesses > 0 || numUniqueUsers > 0 || totalRecords <= 0)
            {
                OnAnalysisCompleted(AnalysisType.UniqueFilterFields);
            }
        }

        /// <summary>
        /// Holds the merged details for one PID across all sources. Any field may stay null when no
        /// source supplies it.
        /// </summary>
        private class Process
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public string Args { get; set; }
            public long? PID { get; set; }
        }

        /// <summary>
        /// Gathers PIDs from thirteen queries whose column sets differ, keyed by PID so each
        /// process appears once. For each PID, the first query that gives a non-empty name, path or
        /// arguments wins that field, so Processes, which is queried first, takes precedence.
        /// Example: PID 4 comes from Processes with a name and no path, and later from Services
        /// with a path; the name is kept and the path is filled in.
        /// </summary>
        private void DetermineUniqueProcesses()
        {
            var uniqueProcesses = new Dictionary<long, Process>();

            var queries = new string[]
            {
                "SELECT DISTINCT PID, ProcessName, Arguments, Path FROM Processes",
                "SELECT DISTINCT ParentPID as PID FROM Processes",
                "SELECT DISTINCT PID, Path, Arguments FROM Services",
                "SELECT DISTINCT ExecutionPID as PID FROM EventLogs",
                "SELECT DISTINCT DebugInfoPID as PID, DebugInfoProcessName as ProcessName FROM SystemRestores",
                "SELECT DISTINCT PID, ProcessName FROM FileWriteAgentEvents master INNER JOIN AgentEvents event ON event.ID = master.AgentEventID",
                "SELECT DISTINCT PID, ProcessName FROM NetworkAgentEvents master INNER JOIN AgentEvents event ON event.ID = master.AgentEventID",
                "SELECT DISTINCT PID, ProcessName FROM DnsLookupAgentEvents master INNER JOIN AgentEvents event ON event.ID = master.AgentEventID",
                "SELECT DISTINCT PID, ProcessName FROM ImageLoadAgentEvents master INNER JOIN AgentEvents event ON event.ID = master.AgentEventID",
                "SELECT DISTINCT PID, ProcessName FROM RegistryKeyAgentEvents master INNER JOIN AgentEvents event ON event.ID = master.AgentEventID",
                "SELECT DISTINCT PID, ProcessName FROM ProcessAgentEvents master INNER JOIN AgentEvents event ON event.ID = master.AgentEventID",
                "SELECT DISTINCT PID, ProcessName as ProcessName FROM EXDAlertAgentEvents master INNER JOIN AgentEvents event ON event.ID = master.AgentEventID",
                "SELECT DISTINCT PID, ProcessName FROM UrlMonitorAgentEvents master INNER JOIN AgentEvents event ON event.ID = master.AgentEventID"
            };
            
            // Clears the table before reading, so rows from an earlier run do not survive, even
            // when no PIDs are found and nothing is inserted.
            Database.ClearUniqueProcesses();
            foreach (var query in queries)
            {
                foreach (DataRow row in Database.ExecuteQueryEnumerable(query))
                {
                    if (row != null && row.Table != null && row.Table.Columns != null)
                    {
                        long? pid = null;
                        string path = null;
                        string name = null;
                        string args = null;

                        // Each query returns only some of the four columns, so every read is
                        // guarded by a column test. A value that is DBNull, or is not a boxed long
                        // for PID or a string for the other fields, comes out as null.
                        if (row.Table.Columns.Contains("PID"))
                        {
                            pid = row["PID"] as long?;
                        }
                        if (row.Table.Columns.Contains("Path"))
                        {
                            path = row["Path"] as string;
                        }
                        if (row.Table.Columns.Contains("ProcessName"))
                        {
                            name = row["ProcessName"] as string;
                        }
                        if (row.Table.Columns.Contains("Arguments"))
                        {
                            args = row["Arguments"] as string;
                        }

                        // Rows without a PID are dropped. The ParentPID and ExecutionPID queries
                        // therefore add only bare PIDs with no other details.
                        if (pid.HasValue)
                        {
                            if (!uniqueProcesses.ContainsKey(pid.Value))
                            {
                                uniqueProcesses.Add(pid.Value, new Process() { PID = pid, Name = name, Path = path, Args = args });
                            }
                            else
                            {
                                var process = uniqueProcesses[pid.Value];
                                if (String.IsNullOrEmpty(process.Name))
                                {
                                    process.Name = name;
                                }
                                if (String.IsNullOrEmpty(process.Args))
                                {
                                    process.Args = args;
                                }
                                if (String.IsNullOrEmpty(process.Path))
                                {
                                    process.Path = path;
                                }
                            }                            
                        }
                    }
                }
            }

            // All inserts share one transaction. On any failure the transaction is rolled back,
            // the message and stack trace are logged and the exception is thrown again, so
            // DetermineUniqueFilterFields stops before user discovery.
            if (uniqueProcesses.Count > 0)
            {
                try
                {
                    Database.BeginTransaction();
                    foreach (var processPair in uniqueProcesses)
                    {
                        var process = processPair.Value;
                        Database.InsertUniqueProcesses(process.PID, process.Path, process.Name, process.Args);
                    }
                    Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    Database.RollBackTransaction();
                    log.ErrorFormat("Error Encountered in Analysis Engine Progress: DetermineUniqueProcesses->Database.InsertUniqueProcesses: {0}", ex.Message);
                    log.Error(ex.StackTrace);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Holds the merged details for one username. SID and SIDType are filled from whichever
        /// source supplies them first.
        /// </summary>
        private class UserAccount
        {
            public string Username { get; set; }
            public string SID { get; set; }
            public string SIDType { get; set; }
        }

        /// <summary>
        /// Follows the same pattern as process discovery but is keyed by the exact username string,
        /// so names that differ only in case stay separate users. Rows with a null or empty
        /// username are dropped.
        /// </summary>
        private void DetermineUniqueUsers()
        {
            var uniqueUsers = new Dictionary<string, UserAccount>();

            var queries = new string[]
            {
                "SELECT DISTINCT Username, SID, SIDType FROM Processes",
                "SELECT DISTINCT Username, SID, SIDType FROM Files",
                "SELECT DISTINCT Username, SID FROM RegistryKeys",
                "SELECT DISTINCT FullName as Username, SID, SIDType FROM Users",
                "SELECT DISTINCT ACLChangeUsername as Username, ACLChangeSID as SID FROM SystemRestores",
                "SELECT DISTINCT Username FROM EventLogs",
                "SELECT DISTINCT Username FROM UrlHistory",
                "SELECT DISTINCT Username FROM FormHistory",
                "SELECT DISTINCT Username FROM CookieHistory",
                "SELECT DISTINCT Username FROM FileDownloadHistory",
                "SELECT DISTINCT Username FROM TaskTriggers",
                "SELECT DISTINCT Username FROM ImageLoadAgentEvents",
                "SELECT DISTINCT Username FROM ProcessAgentEvents",
                "SELECT DISTINCT Username FROM UrlMonitorAgentEvents",
                "SELECT DISTINCT LoggedInUser as Username FROM SystemInformation"
            };

            Database.ClearUniqueUsers();

            foreach (var query in queries)
            {
                foreach (DataRow row in Database.ExecuteQueryEnumerable(query))
                {
                    if (row != null && row.Table != null && row.Table.Columns != null)
                    {
                        string username = null;
                        string sid = null;
                        string sidtype = null;

                        // DataTable column lookup ignores case, so the "UserName" test matches the
                        // Username column or alias in every query.
                        if (row.Table.Columns.Contains("UserName"))
                        {
                            username = row["Username"] as string;
                        }
                        if (row.Table.Columns.Contains("SID"))
                        {
                            sid = row["SID"] as string;
                        }
                        if (row.Table.Columns.Contains("SIDType"))
                        {
                            sidtype = row["SIDType"] as string;
                        }

                        if (!String.IsNullOrEmpty(username))
                        {
                            var key = username;
                            if (!uniqueUsers.ContainsKey(key))
                            {
                                uniqueUsers.Add(key, new UserAccount() { Username = username, SID = sid, SIDType = sidtype });
                            }
                            else
                            {
                                var user = uniqueUsers[key];
                                // Unlike process merging, only null counts as missing here, so an
                                // empty SID from an earlier source is kept.
                                if (user.SID == null)
                                {
                                    user.SID = sid;
                                }
                                if (user.SIDType == null)
                                {
                                    user.SIDType = sidtype;
                                }
                            }
                        }
                    }
                }
            }

            if (uniqueUsers.Count > 0)
            {
                foreach (var u in uniqueUsers.Values)
                {
                    Database.InsertUniqueUsers(u.Username, u.SID, u.SIDType);
                }
            }
        }

        #endregion

        #region Calculate Agent Event Boundaries

        /// <summary>
        /// Rebuilds AgentEventsMetadata with one row for each entry in Constants.KnownEventTypes,
        /// including types with no events, which are stored with containsEvents false and null
        /// bounds. For a type that has events, the ASC and DESC single-row queries give the
        /// earliest and latest EventTimestamp. A timestamp that does not read back as a DateTime is
        /// stored as null.
        /// </summary>
        public void AnalyzeAgentEventBoundaries()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Calculate Agent Event Boundaries");
            }

            UpdateProgress("Calculating Agent Event Boundaries", true);

            Database.ClearAgentEventsMetadata();

            foreach (string eventType in Constants.KnownEventTypes)
            {
                // The description changes for each type without adding to the count, so the whole
                // boundary step counts as one completed unit.
                UpdateProgress(String.Format("Calculating Agent Event Boundaries for Event Type: {0}", eventType));
                bool? containsEvents = false;
                DateTime? minTimestamp = null;
                DateTime? maxTimestamp = null;

                long count = Convert.ToInt64(Database.ExecuteScalar(getFilteredAgentEventsCountQuery, new QueryParameter("@type", eventType)));
                if (count > 0)
                {
                    containsEvents = true;
                    string queryFormat = getFilteredAgentEventsItemQuery;
                    var firstRow = Database.ExecuteQueryFirstRowOnly(String.Format(queryFormat, "ASC"), new QueryParameter("@type", eventType));
                    minTimestamp = firstRow["EventTimestamp"] as DateTime?;

                    var lastRow = Database.ExecuteQueryFirstRowOnly(String.Format(queryFormat, "DESC"), new QueryParameter("@type", eventType));
                    maxTimestamp = lastRow["EventTimestamp"] as DateTime?;
                }
                Database.InsertAgentEventsMetadata(eventType, containsEvents, minTimestamp, maxTimestamp);
            }

            OnAnalysisCompleted(AnalysisType.AgentEventBoundaries);
        }

        /// <summary>
        /// Marks the analysis complete when metadata rows already exist or there are no agent
        /// events at all. It does not compare the metadata with the current list of event types.
        /// </summary>
        public void CheckAgentEventBoundaries()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Calculate Agent Event Boundaries");
            }

            long numEvents = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM AgentEvents;"));
            long numEventsMD = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM AgentEventsMetadata;"));

            if (numEventsMD > 0 || numEvents <= 0)
            {
                OnAnalysisCompleted(AnalysisType.AgentEventBoundaries);
            }
        }

        #endregion

        #region Generate Registry Tree
        /// <summary>
        /// Node used by both the registry tree and the directory tree. Each instance takes the next
        /// value of a static counter when it is constructed, so IDs restart with each build that
        /// calls ResetTreeID. ItemID links a node to its source row and stays null for nodes
        /// created only to fill a missing parent or a group.
        /// </summary>
        private class TreeItem
        {
            private static long CurrentTreeID = 0;
            public static void ResetTreeID()
            {
                CurrentTreeID = 0;
            }

            /// <summary>
            /// The field initializer runs at construction, so the first item created after a reset
            /// gets ID 1.
            /// </summary>
            private long id = ++CurrentTreeID;
            public long ID { get { return id; } }
            public string Name { get; set; }
            public string Path { get; set; }
            public bool HasChildren { get; set; }
            public long? ParentID { get; set; }
            public long? ItemID { get; set; }
        }

        /// <summary>
        /// Builds the RegistryTree table from the flat RegistryKeys listing. Above 1,000,000 keys
        /// it builds nothing, marks the analysis complete anyway and records a Fatal audit-module
        /// issue. Otherwise it reads the keys in pages. Leaf items are written as soon as they are
        /// parsed. Items that have, or may gain, children are held in registryTree until every page
        /// is read, so later rows can still update them, and are then written together in one
        /// transaction.
        /// </summary>
        public void CreateRegistryTree()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Registry Tree");
            }

            UpdateProgress("Reconstructing Registry Tree from Flat Registry Listing", true);

            Database.ClearRegistryTree();
            TreeItem.ResetTreeID();

            var registryTree = new Dictionary<string, TreeItem>();

            long numRegistryKeys = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM RegistryKeys"));
            if (numRegistryKeys > 1000000)
            {
                OnAnalysisCompleted(AnalysisType.RegistryTree);
                // The completion event is raised before this issue row is written, so
                // AnalysisCompleted handlers run before the issue exists in the database.
                Database.InsertAuditModuleIssue("w32registryapi", 0, "Fatal", "The registry audit contained too many items to display", null);
                return;
            }

            // lowerLimit is the 1-based first row of the next page. Example with PageOffsetLimit
            // 1000 and 2500 keys: pages start at rows 1, 1001 and 2001, and the loop ends when
            // lowerLimit reaches 3001. The count includes duplicate rows that the page query
            // skips, so the last pages may come back short or empty.
            long currentOffset = 1;
            long lowerLimit = 1;

            while (lowerLimit <= numRegistryKeys)
            {
                currentOffset = lowerLimit;
                lowerLimit = currentOffset + Properties.Settings.Default.PageOffsetLimit;
                ParseRegistryTreePage(registryTree, currentOffset, lowerLimit);
            }

            // Held parents and groups are written only after all pages, so each one already has
            // its final HasChildren and ParentID.
            Database.BeginTransaction();

            foreach (TreeItem item in registryTree.Values)
            {
                InsertRegistryTreeItem(item);
            }

            Database.CommitTransaction();

            OnAnalysisCompleted(AnalysisType.RegistryTree);
        }

        /// <summary>
        /// Applies the same 1,000,000-key cap as CreateRegistryTree, so an oversized audit is
        /// reported complete even though no tree exists. Otherwise the analysis is complete when
        /// the tree has rows or there are no keys. With more than a million keys and an existing
        /// tree, completion is raised twice.
        /// </summary>
        public void CheckRegistryTree()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Registry Tree");
            }

            long numRegistryKeys = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM RegistryKeys;"));
            if (numRegistryKeys > 1000000)
            {
                OnAnalysisCompleted(AnalysisType.RegistryTree);
            }

            long numRgTree = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM RegistryTree;"));
            if (numRgTree > 0 || numRegistryKeys <= 0)
            {
                OnAnalysisCompleted(AnalysisType.RegistryTree);
            }
        }

        /// <summary>
        /// Parses one page of non-duplicate keys, ordered by path, inside its own transaction.
        /// lowerLimit is 1-based and becomes OFFSET lowerLimit - 1; the page size comes from
        /// settings.
        /// </summary>
        private void ParseRegistryTreePage(Dictionary<string, TreeItem> registryTree, long lowerLimit, long upperLimit)
        {
            Database.BeginTransaction();

            var selectCommandText = string.Format(
                @"SELECT rk.ID, rk.Path, rk.RegistryType, rk.ValueName, rk.SubKeyCount, rk.ValuesCount 
				FROM RegistryKeys rk INNER JOIN ItemSummaries isum ON rk.ItemSummaryID = isum.ID WHERE NOT isum.IsDuplicate 
				ORDER BY rk.Path ASC LIMIT {0} OFFSET {1}",
                Properties.Settings.Default.PageOffsetLimit,
                lowerLimit - 1);

            foreach (DataRow dataRow in Database.ExecuteQueryEnumerable(selectCommandText))
            {
                var id = (long)dataRow["ID"];
                string path = dataRow["Path"] as string;
                string regtype = dataRow["RegistryType"] as string;
                string valuename = dataRow["ValueName"] as string;
                long? subKeyCount = dataRow["SubKeyCount"] as long?;
                long? valuesCount = dataRow["ValuesCount"] as long?;

                // A key counts as a parent when it reports any subkeys or any values. A missing
                // count is treated as zero.
                var hasChildren = false;
                if ((subKeyCount.HasValue && subKeyCount.Value > 0) || (valuesCount.HasValue && valuesCount.Value > 0))
                {
                    hasChildren = true;
                }
                long? parentid = null;

                // Rows with no path are skipped entirely. Any exception while naming or placing an
                // item sends it to the [Unable to Parse] group instead.
                if (!String.IsNullOrEmpty(path))
                {
                    try
                    {
                        string name = GetRegistryTreeItemName(path, valuename, hasChildren);
                        string parent = GetRegistryTreeItemParentName(path, valuename, hasChildren);
                        // A parent is always looked up as a REG_KEY node; if it is missing, its
                        // whole chain of ancestors is created. The parent is flagged as having
                        // children even if its own row said otherwise.
                        if (!String.IsNullOrEmpty(parent))
                        {
                            var regParentKey = GenerateRegistryTreeKey(parent, "REG_KEY");
                            if (!registryTree.ContainsKey(regParentKey))
                            {
                                PopulateVirtualParentsForRegistryTree(registryTree, parent);
                            }

                            var regParent = registryTree[regParentKey];
                            regParent.HasChildren = true;

                            parentid = regParent.ID;
                        }

                        // A node that is already present, usually one created as a virtual parent,
                        // is updated in place. HasChildren and ParentID take this row's values,
                        // and ItemID is set only if it is still empty, so the first real row for a
                        // path keeps the link.
                        var key = GenerateRegistryTreeKey(path, regtype);
                        if (registryTree.ContainsKey(key))
                        {
                            var regitem = registryTree[key];
                            regitem.HasChildren = hasChildren;
                            regitem.ParentID = parentid;
                            if (!regitem.ItemID.HasValue)
                            {
                                regitem.ItemID = id;
                            }
                        }
                        else
                        {
                            var regitem = new TreeItem { Name = name, Path = path, ParentID = parentid, HasChildren = hasChildren, ItemID = id };
                            // Items without children are written at once and are not kept for
                            // later lookup.
                            if (hasChildren)
                            {
                                registryTree.Add(key, regitem);
                            }
                            else
                            {
                                InsertRegistryTreeItem(regitem);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        InsertUnparseableRegistryItem(registryTree, path, id);
                    }
                }
            }

            Database.CommitTransaction();
        }

        /// <summary>
        /// Keys join the path and the registry type with '#' and are uppercased, so lookups ignore
        /// case, and a value and a key with the same path stay distinct. Example: HKLM\Software
        /// with REG_KEY gives HKLM\SOFTWARE#REG_KEY.
        /// </summary>
        private string GenerateRegistryTreeKey(string name, string regType)
        {
            return String.Format("{0}#{1}", name, regType).ToUpper();
        }

        /// <summary>
        /// A leaf value is named by its value name. A key, or a value with no name, is named by the
        /// last backslash-separated segment of its path. Example: path HKLM\Software\Run with value
        /// name Foo and no children gives Foo; the same item with children gives Run.
        /// </summary>
        private string GetRegistryTreeItemName(string path, string valueName, bool hasChildren)
        {
            string name = valueName;

            if (hasChildren || String.IsNullOrEmpty(valueName))
            {
                if (!path.Contains("\\"))
                {
                    name = path;
                }
                else
                {
                    List<string> parts = new List<string>(path.Split(new char[] { '\\' }));
                    name = parts[parts.Count - 1];
                }
            }
            return name;
        }

        /// <summary>
        /// First tries to cut the path just before the last "\valueName". Keys and unnamed values
        /// instead drop the last path segment. Example: HKLM\Software\Run\Foo with value name Foo
        /// gives HKLM\Software\Run. When a leaf value's path contains no "\valueName", the result
        /// is null and the item has no parent.
        /// </summary>
        private string GetRegistryTreeItemParentName(string path, string valueName, bool hasChildren)
        {
            string parent = null;
            int index = path.LastIndexOf(String.Format("\\{0}", valueName));
            if (index != -1)
            {
                parent = path.Substring(0, index);
            }

            if (hasChildren || String.IsNullOrEmpty(valueName))
            {
                if (path.Contains("\\"))
                {
                    List<string> parts = new List<string>(path.Split(new char[] { '\\' }));
                    parts.RemoveAt(parts.Count - 1);
                    parent = String.Join("\\", parts.ToArray());
                }
            }

            return parent;
        }

        /// <summary>
        /// Adds a REG_KEY node for every prefix of path that is not yet in the tree, working from
        /// the root down, so each new node finds its parent among the nodes just added. Example:
        /// HKLM\Software\Run yields HKLM, HKLM\Software and HKLM\Software\Run. These nodes have no
        /// ItemID and are always marked as having children.
        /// </summary>
        private void PopulateVirtualParentsForRegistryTree(Dictionary<string, TreeItem> registryTree, string path)
        {
            List<string> parentage = SplitRegistryPath(path);
            if (parentage.Count == 0)
            {
                return;
            }

            for (int i = 0; i < parentage.Count; i++)
            {
                var regParentKey = GenerateRegistryTreeKey(parentage[i], "REG_KEY");
                if (!registryTree.ContainsKey(regParentKey))
                {
                    long? parentid = null;
                    string parent = null;
                    // The first prefix has no parent. The empty-parent test is checked first, so
                    // the "#REG_KEY" key built from a null parent is never looked up.
                    if (i != 0)
                    {
                        parent = parentage[i - 1];
                    }
                    var parentKey = GenerateRegistryTreeKey(parent, "REG_KEY");
                    if (!String.IsNullOrEmpty(parent) && registryTree.ContainsKey(parentKey))
                    {
                        var item = registryTree[parentKey];
                        if (item != null)
                        {
                            parentid = item.ID;
                        }
                    }

                    string[] keyparts = parentage[i].Split(new char[] { '\\' });
                    var key = keyparts[keyparts.Length - 1];
                    registryTree.Add(regParentKey, new TreeItem() { Name = key, Path = parentage[i], ParentID = parentid, HasChildren = true });
                }
            }
        }

        /// <summary>
        /// Returns the cumulative prefixes of a backslash path, shortest first. A null or empty
        /// path gives an empty list.
        /// </summary>
        private List<string> SplitRegistryPath(string path)
        {
            List<string> parentage = new List<string>();
            if (!String.IsNullOrEmpty(path))
            {
                var pathpieces = path.Split(new char[] { '\\' });
                if (pathpieces != null && pathpieces.Length > 0)
                {
                    parentage.Add(pathpieces[0]);
                    for (int i = 1; i < pathpieces.Length; i++)
                    {
                        parentage.Add(String.Join("\\", new string[] { parentage[i - 1], pathpieces[i] }));
                    }
                }
            }
            return parentage;
        }

        /// <summary>
        /// Refuses to run on a closed database. Otherwise it stores the node's ID, name, path,
        /// child flag, parent ID and source row ID.
        /// </summary>
        private void InsertRegistryTreeItem(TreeItem item)
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to insert a Registry Tree Item ");
            }
            Database.InsertRegistryTree(item.ID, item.Name, item.Path, item.HasChildren, item.ParentID, item.ItemID);
        }

        /// <summary>
        /// Groups failing rows under a single "[Unable to Parse]" node. That key contains no '#',
        /// so it cannot collide with keys built by GenerateRegistryTreeKey. The group node stays in
        /// the dictionary and is written with the other held nodes at the end. Each failed row is
        /// written at once as a leaf named "[Unable to Parse]\" followed by its path.
        /// </summary>
        private void InsertUnparseableRegistryItem(Dictionary<string, TreeItem> registryTree, string path, long? id)
        {
            var node = "[Unable to Parse]";
            TreeItem item = null;
            if (!registryTree.ContainsKey(node))
            {
                item = new TreeItem { Name = node, Path = node, ParentID = null, HasChildren = true, ItemID = null };
                registryTree.Add(node, item);
            }
            else
            {
                item = registryTree[node];
            }
            var key = String.Format("{0}\\{1}", node, path);
            var regitem = new TreeItem { Name = key, Path = key, ParentID = item.ID, HasChildren = false, ItemID = id };
            InsertRegistryTreeItem(regitem);
        }
        #endregion

        #region Generate File Tree

        /// <summary>
        /// Builds DirectoryTree from the Files listing in the same way as the registry tree, but
        /// with no size cap, and with pages chosen by ID range rather than by row offset.
        /// Directories are held in directoryTree until all pages are read; files are written as
        /// they are parsed.
        /// </summary>
        public void CreateDirectoryTree()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Directory Tree");
            }

            UpdateProgress("Reconstructing Directory Tree from Flat File Listing", true);
            Database.ClearDirectoryTree();
            TreeItem.ResetTreeID();

            var directoryTree = new Dictionary<string, TreeItem>();

            long numFileRecords = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM Files"));

            // Each page covers IDs from currentOffset up to, but not including, currentOffset plus
            // PageOffsetLimit, and the number of pages comes from the row count. Example with
            // PageOffsetLimit 1000 and 2500 files: ID ranges 1-1000, 1001-2000 and 2001-3000 are
            // read.
            long currentOffset = 1;
            long lowerLimit = 1;

            while (lowerLimit <= numFileRecords)
            {
                currentOffset = lowerLimit;
                lowerLimit = currentOffset + Properties.Settings.Default.PageOffsetLimit;
                ParseDirectoryTreePage(directoryTree, currentOffset, lowerLimit);
            }

            Database.BeginTransaction();

            foreach (var item in directoryTree.Values)
            {
                InsertDirectoryTreeItem(item);
            }

            Database.CommitTransaction();

            OnAnalysisCompleted(AnalysisType.DirectoryTree);
        }

        /// <summary>
        /// Marks the analysis complete when the tree already has rows or there are no file records.
        /// </summary>
        public void CheckDirectoryTree()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Registry Tree");
            }
            long numFileRecords = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM Files;"));
            long numDirTree = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM DirectoryTree;"));
            if (numDirTree > 0 || numFileRecords <= 0)
            {
                OnAnalysisCompleted(AnalysisType.DirectoryTree);
            }
        }

        /// <summary>
        /// Parses the non-duplicate Files rows whose ID lies in [lowerLimit, upperLimit), inside
        /// its own transaction.
        /// </summary>
        private void ParseDirectoryTreePage(Dictionary<string, TreeItem> directoryTree, long lowerLimit, long upperLimit)
        {
            Database.BeginTransaction();

            string selectCommandText =
                @"SELECT f.ID, f.FullPath, f.FileAttributes
				FROM Files f INNER JOIN ItemSummaries isum ON f.ItemSummaryID = isum.ID
				WHERE NOT isum.IsDuplicate AND f.ID >= {0} AND f.ID < {1}";

            foreach (DataRow dataRow in Database.ExecuteQueryEnumerable(String.Format(selectCommandText, lowerLimit, upperLimit)))
            {
                long id = (long)dataRow["ID"];

                string fullPath = dataRow["FullPath"] as string;
                string fileAttributes = dataRow["FileAttributes"] as string;
                // Attributes are uppercased once, so the DIRECTORY and DELETED tests ignore case.
                // A row with no attributes is treated as a plain file.
                fileAttributes = !String.IsNullOrEmpty(fileAttributes) ? fileAttributes.ToUpper() : fileAttributes;

                bool hasChildren = !String.IsNullOrEmpty(fileAttributes) ? fileAttributes.Contains("DIRECTORY") : false;

                long? parentid = null;

                if (!String.IsNullOrEmpty(fullPath))
                {
                    string node = null;
                    // Deleted files go under one [Deleted Files] group, whatever their path.
                    // Otherwise a path that starts with % is grouped by its first segment, so
                    // %windir%\system32\a.dll lands under [%windir%]. A path that starts with .
                    // goes under [Unable to Parse], and every other path is placed by its
                    // directories.
                    if (!String.IsNullOrEmpty(fileAttributes) && fileAttributes.Contains("DELETED"))
                    {
                        node = "[Deleted Files]";
                    }
                    else
                    {
                        if ((fullPath.StartsWith("%")) && fullPath.Split(new char[] { '\\' }).Length > 0)
                        {
                            node = String.Format("[{0}]", fullPath.Split(new char[] { '\\' })[0]);
                        }
                        else if (fullPath.StartsWith("%") || fullPath.StartsWith("."))
                        {
                            node = "[Unable to Parse]";
                        }
                    }

                    if (!String.IsNullOrEmpty(node))
                    {
                        InsertMiscellaneousFileItem(node, directoryTree, fullPath, id);
                    }
                    else
                    {
                        try
                        {
                            // FileInfo is used to split the path into directory and name, and it
                            // resolves a relative path against the process's current directory.
                            // Any exception from it, or from the placement that follows, moves the
                            // row into [Unable to Parse].
                            FileInfo file = new FileInfo(fullPath);

                            // A path with no directory part is named by its full path.
                            string fileName = String.IsNullOrEmpty(file.DirectoryName) ? file.FullName : file.Name;

                            // Directory keys are the uppercased full directory path, which matches
                            // the uppercased keys of held nodes, so lookups ignore case.
                            string key = file.DirectoryName.ToUpper();
                            string parentName = file.DirectoryName;
                            if (!String.IsNullOrEmpty(parentName))
                            {
                                if (!directoryTree.ContainsKey(key))
                                {
                                    PopulateVirtualParentsForDirectoryTree(directoryTree, parentName);
                                }
                                var parent = directoryTree[key];
                                parent.HasChildren = true;

                                parentid = parent.ID;
                            }

                            // An existing node, typically a virtual directory created for an
                            // earlier child, takes this row's flags and ParentID and keeps any
                            // ItemID already set. A new node stores the uppercased path as Path,
                            // while Name keeps its original case.
                            var k = file.FullName.ToUpper();
                            if (directoryTree.ContainsKey(k))
                            {
                                var treeitem = directoryTree[k];
                                treeitem.HasChildren = hasChildren;
                                treeitem.ParentID = parentid;
                                if (!treeitem.ItemID.HasValue)
                                {
                                    treeitem.ItemID = id;
                                }
                            }
                            else
                            {
                                var treeitem = new TreeItem { Name = fileName, Path = k, ParentID = parentid, HasChildren = hasChildren, ItemID = id };
                                if (hasChildren)
                                {
                                    directoryTree.Add(k, treeitem);
                                }
                                else
                                {
                                    InsertDirectoryTreeItem(treeitem);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            InsertMiscellaneousFileItem("[Unable to Parse]", directoryTree, fullPath, id);
                        }
                    }
                }
            }
            Database.CommitTransaction();
        }

        /// <summary>
        /// Adds a node for every directory on parentpath that is not yet held, root first, and
        /// links each one to its parent when that parent is held. Example: C:\A\B adds C:\, C:\A
        /// and C:\A\B. When FileInfo gives an empty Name, the node is named by FullName instead.
        /// </summary>
        private void PopulateVirtualParentsForDirectoryTree(Dictionary<string, TreeItem> directoryTree, string parentpath)
        {
            var dirs = SplitFilePath(parentpath);

            foreach (FileInfo dir in dirs)
            {
                var fullpath = dir.FullName.ToUpper();
                var parentpathupper = dir.DirectoryName != null ? dir.DirectoryName.ToUpper() : null;
                if (!directoryTree.ContainsKey(fullpath))
                {
                    long? parentid = null;
                    string name = !String.IsNullOrEmpty(dir.Name) ? dir.Name : dir.FullName;
                    if (!String.IsNullOrEmpty(parentpathupper) && directoryTree.ContainsKey(parentpathupper))
                    {
                        var item = directoryTree[parentpathupper];
                        if (item != null)
                        {
                            parentid = item.ID;
                        }
                    }
                    directoryTree.Add(fullpath, new TreeItem() { Name = name, Path = fullpath, ParentID = parentid, HasChildren = true });
                }
            }
        }

        /// <summary>
        /// Recursively returns a FileInfo for each ancestor directory and then for the path itself,
        /// root first. The recursion stops where DirectoryName is null or empty, which happens at a
        /// root.
        /// </summary>
        private List<FileInfo> SplitFilePath(string path)
        {
            List<FileInfo> parentage = new List<FileInfo>();
            if (!String.IsNullOrEmpty(path))
            {
                FileInfo file = new FileInfo(path);

                if (!String.IsNullOrEmpty(file.DirectoryName))
                {
                    foreach (var f in SplitFilePath(file.DirectoryName))
                    {
                        parentage.Add(f);
                    }
                }

                parentage.Add(file);
            }
            return parentage;
        }

        /// <summary>
        /// Does the same write as the registry tree but into DirectoryTree, and it also refuses to
        /// run on a closed database.
        /// </summary>
        private void InsertDirectoryTreeItem(TreeItem item)
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to insert a Registry Tree Item ");
            }
            Database.InsertDirectoryTree(item.ID, item.Name, item.Path, item.HasChildren, item.ParentID, item.ItemID);
        }

        /// <summary>
        /// Places a row under a named group node such as [Deleted Files]. The group is created once
        /// and held with the other directory nodes for the final insert. Each row becomes a leaf
        /// named group\path and is written at once.
        /// </summary>
        private void InsertMiscellaneousFileItem(string node, Dictionary<string, TreeItem> directoryTree, string path, long? id)
        {
            TreeItem item = null;
            if (!directoryTree.ContainsKey(node))
            {
                item = new TreeItem { Name = node, Path = node, ParentID = null, HasChildren = true, ItemID = null };
                directoryTree.Add(node, item);
            }
            else
            {
                item = directoryTree[node];
            }
            var key = String.Format("{0}\\{1}", node, path);
            var fileitem = new TreeItem { Name = key, Path = key, ParentID = item.ID, HasChildren = false, ItemID = id };
            InsertDirectoryTreeItem(fileitem);
        }

        #endregion

        #region Generate Device Tree

        /// <summary>
        /// Row kinds in the device tree: DRV marks drivers at depth 0, DEV their devices at depth
        /// 1, and ATT devices reached through an attachment at depth 2 or more. The text of the
        /// enum name is what gets stored.
        /// </summary>
        enum DeviceType
        {
            UNK,
            DEV,
            DRV,
            ATT,
        };

        /// <summary>
        /// Builds DeviceTree from Drivers and DriverDevices inside one transaction, which is rolled
        /// back, logged and thrown again on failure. Each driver is written, then each of its
        /// devices. For any device with an attached device or driver, the attachment chain is
        /// followed through RecurseDevices, so rows are written depth first. Rows carry a depth but
        /// no parent ID here, so this write order is what places each device under its driver.
        /// </summary>
        public void CreateDeviceTree()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Device Tree");
            }

            UpdateProgress("Reconstructing Device Tree from Flat Drivers and Devices Listing", true);

            Database.ClearDeviceTree();
            Database.BeginTransaction();
            try
            {
                foreach (DataRow dataRow in Database.ExecuteQueryEnumerable("SELECT * FROM Drivers ORDER BY DriverName ASC;"))
                {
                    long driverid = (long)dataRow["ID"];
                    string drivername = dataRow["DriverName"] as string;
                    bool? signatureExists = dataRow["SignatureExists"] as bool?;
                    bool? signatureVerified = dataRow["SignatureVerified"] as bool?;
                    // Constituents is optional: when the column is absent the driver counts as
                    // one. A driver with zero is left out of the tree entirely.
                    long hooks = (dataRow.Table.Columns.Contains("Constituents") ? (long)dataRow["Constituents"] : 1);
                    if (hooks == 0)
                    {
                        continue;
                    }
                    // A driver counts as DigitallySignedAndVerified only when its signature both
                    // exists and is verified; null or false in either column means Untrusted. All
                    // of its devices get the same status.
                    var trust = TrustStatus.Untrusted;
                    if (signatureExists.HasValue && signatureExists.Value == true
                        && signatureVerified.HasValue && signatureVerified.Value == true)
                    {
                        trust = TrustStatus.DigitallySignedAndVerified;
                    }

                    // The count only decides the driver's child flag; the next query reads the
                    // devices themselves.
                    long devCount = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM DriverDevices WHERE DriverID = @id;", new QueryParameter("@id", driverid)));

                    bool hasChildren = devCount > 0;
                    InsertDeviceTree(0, hasChildren, DeviceType.DRV.ToString(), drivername, drivername, trust.ToString(), driverid, null, hooks);

                    foreach (DataRow devDataRow in Database.ExecuteQueryEnumerable("SELECT * FROM DriverDevices WHERE DriverID = @id;", new QueryParameter("@id", driverid)))
                    {
                        long devid = (long)devDataRow["ID"];
                        string devname = devDataRow["DeviceName"] as string;
                        // Unnamed devices are shown as "(unnamed)".
                        string devtrueName = (string.IsNullOrEmpty(devname) ? "(unnamed)" : devname);
                        var devicetype = devDataRow["DeviceObject"];
                        string attdevname = devDataRow["AttachedDeviceName"] as string;
                        long? attdevaddress = devDataRow["AttachedDeviceObject"] as long?;
                        string attdrivername = devDataRow["AttachedDriverName"] as string;
                        // The attachment is followed when either an attached device name or an
                        // attached driver name is present. RecurseDevices then matches by the
                        // attached driver's name and the attached device's object address.
                        bool attdevs = !String.IsNullOrEmpty(attdevname) || !String.IsNullOrEmpty(attdrivername);
                        InsertDeviceTree(1, attdevs, DeviceType.DEV.ToString(), devtrueName, drivername, trust.ToString(), driverid, devid, null);
                        if (attdevs)
                        {
                            RecurseDevices(attdrivername, attdevaddress, 2);
                        }
                    }
                }
                Database.CommitTransaction();
            }
            catch (Exception ex)
            {
                Database.RollBackTransaction();
                log.ErrorFormat("Error Encountered in Analysis Engine Progress: CreateDeviceTree: {0}", ex.Message);
                log.Error(ex.StackTrace);
                throw;
            }

            OnAnalysisCompleted(AnalysisType.DeviceTree);
        }

        /// <summary>
        /// Marks the analysis complete when the tree has rows or there are no drivers.
        /// </summary>
        public void CheckDeviceTree()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Device Tree");
            }

            long numDrivers = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM Drivers;"));
            long numDeviceTree = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM DeviceTree;"));

            if (numDeviceTree > 0 || numDrivers <= 0)
            {
                OnAnalysisCompleted(AnalysisType.DeviceTree);
            }
        }

        /// <summary>
        /// Finds every driver named attdrivername and, for each of its devices whose DeviceObject
        /// equals attdeviceAddress, writes that device at the given depth. It then follows that
        /// device's own attachment one level deeper. Example: a device attached to object 32 of
        /// driver B leads to RecurseDevices("B", 32, 2), which writes B's device at object 32 as an
        /// ATT row at depth 2. A null address matches no device, so the chain stops there.
        /// </summary>
        private void RecurseDevices(string attdrivername, long? attdeviceAddress, int depth)
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Device Tree");
            }

            foreach (DataRow devDataRow in Database.ExecuteQueryEnumerable("SELECT * FROM Drivers WHERE DriverName = @name;", new QueryParameter("@name", attdrivername)))
            {
                var driverid = (long)devDataRow["ID"];
                var drivername = devDataRow["DriverName"] as string;
                bool? signatureExists = devDataRow["SignatureExists"] as bool?;
                bool? signatureVerified = devDataRow["SignatureVerified"] as bool?;
                var trust = TrustStatus.Untrusted;
                if (signatureExists.HasValue && signatureExists.Value == true
                    && signatureVerified.HasValue && signatureVerified.Value == true)
                {
                    trust = TrustStatus.DigitallySignedAndVerified;
                }

                foreach (DataRow dataRow in Database.ExecuteQueryEnumerable("SELECT * FROM DriverDevices WHERE DriverID = @id;", new QueryParameter("@id", driverid)))
                {
                    long id = (long)dataRow["ID"];
                    string devname = dataRow["DeviceName"] as string;
                    // Unnamed attached devices are labelled with the driver name passed in, for
                    // example "(unnamed) - B".
                    var name = string.IsNullOrEmpty(devname) ? String.Format("(unnamed) - {0}", attdrivername) : devname;
                    long? devaddress = dataRow["DeviceObject"] as long?;
                    string attachedToDeviceName = dataRow["AttachedToDeviceName"] as string;
                    string attachedToDriverName = dataRow["AttachedToDriverName"] as string;
                    string attachedDeviceName = dataRow["AttachedDeviceName"] as string;
                    long? attachedDeviceAddress = dataRow["AttachedDeviceObject"] as long?;
                    string attachedDriverName = dataRow["AttachedDriverName"] as string;
                    bool attdevs = !String.IsNullOrEmpty(attachedDeviceName) || !String.IsNullOrEmpty(attachedDriverName);
                    if (devaddress.HasValue && attdeviceAddress.HasValue && devaddress.Value == attdeviceAddress.Value)
                    {
                        InsertDeviceTree(depth, attdevs, DeviceType.ATT.ToString(), name, drivername, trust.ToString(), driverid, id, null);
                        if (attdevs)
                        {
                            RecurseDevices(attachedDriverName, attachedDeviceAddress, depth + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the row in an ItemSummary with AuditType Drivers and with the type, name and
        /// driver name as its three summary fields, then passes both to the database. Every
        /// parameter is optional, but every call here supplies all nine.
        /// </summary>
        private void InsertDeviceTree(long? depth = null, bool? hasChildren = null, string devType = null, 
            string name = null, string drivername = null, string trust = null, long? id = null, long? devid = null, long? constituents = null)
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Device Tree");
            }

            var summary = new SQLiteDatabase.ItemSummary { AuditType = AuditType.Drivers, Summary1 = devType, Summary2 = name, Summary3 = drivername };
            Database.InsertDeviceTree(summary, depth, hasChildren, devType, name, trust, id, devid, constituents);
        }

        #endregion

        #region Generate Process Tree

        /// <summary>
        /// One process row: ID is the row in Processes, and PID with ParentPID links the process to
        /// its parent.
        /// </summary>
        private class ProcessTreeItem
        {
            public long ID { get; set; }
            public long? PID { get; set; }
            public long? ParentPID { get; set; }
        }

        /// <summary>
        /// Rebuilds ProcessTree from the non-duplicate process rows, with all inserts in one
        /// transaction. A root is a process whose ParentPID matches no PID in the list. Each root
        /// is written at depth 0, and its descendants follow depth first through RecurseProcesses,
        /// so write order and depth together give the tree's shape.
        /// </summary>
        public void CreateProcessTree()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Process Tree");
            }

            UpdateProgress("Reconstructing Directory Tree from Flat Process Listing", true);

            Database.ClearProcessTree();

            List<ProcessTreeItem> processes = new List<ProcessTreeItem>();

            Database.BeginTransaction();
            foreach (DataRow dataRow in Database.ExecuteQueryEnumerable(
                "SELECT p.ID, p.PID, p.ParentPID FROM Processes p " +
                "INNER JOIN ItemSummaries isum ON p.ItemSummaryID = isum.ID " +
                "WHERE NOT isum.IsDuplicate " +
                "ORDER BY p.PID ASC;"))
            {
                long id = (long)dataRow["ID"];
                long? pid = dataRow["PID"] as long?;
                long? parentpid = dataRow["ParentPID"] as long?;

                processes.Add(new ProcessTreeItem() { ID = id, PID = pid, ParentPID = parentpid });
            }

            var depth = 0l;
            foreach (ProcessTreeItem process in processes.ToList())
            {
                // Lifted equality treats two nulls as equal, so a process with a null ParentPID is
                // not a root if any listed process has a null PID. Each of these counts scans the
                // whole list for every process.
                bool hasParent = processes.Count(proc => proc.PID == process.ParentPID) > 0;
                if (!hasParent) //process is a root process
                {
                    bool hasChildren = processes.Count(proc => proc.ParentPID == process.PID) > 0;

                    Database.InsertProcessTree(depth, hasChildren, process.ID);

                    if (hasChildren)
                    {
                        RecurseProcesses(processes, process, depth + 1, new HashSet<long>());
                    }
                }
            }
            Database.CommitTransaction();
		    // After the commit, the connection is reset, cached commands are cleared and a garbage
		    // collection is forced, all before completion is reported.
		    Database.ResetConnection();
		    Database.ClearCommandStore();
		    GC.Collect();


            OnAnalysisCompleted(AnalysisType.ProcessTree);
        }

        /// <summary>
        /// Marks the analysis complete when the tree has rows or there are no processes.
        /// </summary>
        public void CheckProcessTree()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Process Tree");
            }

            long numProcesses = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM Processes;"));
            long numProcessTree = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM ProcessTree;"));
            if (numProcessTree > 0 || numProcesses <= 0)
            {
                OnAnalysisCompleted(AnalysisType.ProcessTree);
            }
        }

        /// <summary>
        /// Children are matched by PID alone, so when two rows share a PID, each of them also lists
        /// the other's children. A row already on the path above (a reused PID that makes a row its
        /// own descendant) is not written again, so such a loop ends.
        /// </summary>
        private void RecurseProcesses(List<ProcessTreeItem> processes, ProcessTreeItem parent, long depth, HashSet<long> ancestors)
        {
            if (processes == null || parent == null)
            {
                return;
            }

            foreach (ProcessTreeItem process in processes.Where(process => process.ParentPID == parent.PID))
            {
                // The set holds only the rows on the current path: each row is added before its
                // subtree and removed after it, so the same row may still appear under a different
                // branch.
                if (!ancestors.Add(process.ID))
                {
                    continue;
                }
                bool hasChildren = processes.Count(proc => proc.ParentPID == process.PID) > 0;
                Database.InsertProcessTree(depth, hasChildren, process.ID);

                if (hasChildren)
                {
                    RecurseProcesses(processes, process, depth + 1, ancestors);
                }
                ancestors.Remove(process.ID);
            }
        }
        #endregion

        #region Hook Trust Analysis
        /// <summary>
        /// Gives each hook whose description is Driver one trust status. A hook with no hooking
        /// module is Unknown. If the hooked module has fewer driver hooks than the configured
        /// threshold, the hook is Unknown unless the hooking module is signed and verified. A
        /// signed and verified hook is DigitallySignedAndVerified, and only an unsigned or
        /// unverified hook on a module at or above the threshold is Untrusted. Example with
        /// threshold 3: an unsigned hook on a module with 1 hook is Unknown, and on a module with 5
        /// hooks it is Untrusted.
        /// </summary>
        public void AnalyzeHookTrustStatus()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Hook Trust Status");
            }

            UpdateProgress("Calculating Trustworthiness of Process Handles", true);

            Database.BeginTransaction();
            foreach (DataRow dataRow in Database.ExecuteQueryEnumerable("SELECT * FROM Hooks WHERE HookDescription = 'Driver';"))
            {
                var id = (long)dataRow["ID"];
                string hookedModule = dataRow["HookedModule"] as string;
                string hookingModule = dataRow["HookingModule"] as string;
                bool? hookingSignatureExists = dataRow["HookingSignatureExists"] as bool?;
                bool? hookingSignatureVerified = dataRow["HookingSignatureVerified"] as bool?;
                string hookingCertificateIssuer = dataRow["HookingCertificateIssuer"] as string;

                if (String.IsNullOrEmpty(hookingModule))
                {
                    Database.InsertHookTrustStatus(TrustStatus.Unknown.ToString(), id);
                    continue;
                }

                // CountDriverHooks runs one count query for every hook row.
                if (CountDriverHooks(hookedModule) < Properties.Settings.Default.DriverHookCountTrustThreshold)
                {
                    if (!hookingSignatureExists.HasValue || hookingSignatureExists.Value != true
                        || !hookingSignatureVerified.HasValue || hookingSignatureVerified.Value != true)
                    {
                        Database.InsertHookTrustStatus(TrustStatus.Unknown.ToString(), id);
                        continue;
                    }
                }

                // Signed-and-verified is tested after the threshold branch, which only skips
                // unsigned or unverified hooks, so it wins regardless of the hook count.
                if (hookingSignatureExists.HasValue && hookingSignatureExists.Value == true
                    && hookingSignatureVerified.HasValue && hookingSignatureVerified.Value == true)
                {
                    Database.InsertHookTrustStatus(TrustStatus.DigitallySignedAndVerified.ToString(), id);
                    continue;
                }                

                Database.InsertHookTrustStatus(TrustStatus.Untrusted.ToString(), id);
            }
            Database.CommitTransaction();
            OnAnalysisCompleted(AnalysisType.HookTrustStatus);
        }

        /// <summary>
        /// Marks the analysis complete when any status rows exist or there are no hooks. The hook
        /// count includes every description, while statuses are written only for Driver hooks.
        /// </summary>
        public void CheckHookTrustStatus()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Registry Tree");
            }
            long numHooks = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM Hooks;"));
            long numHTS = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM HookTrustStatus;"));
            if (numHTS > 0 || numHooks <= 0)
            {
                OnAnalysisCompleted(AnalysisType.HookTrustStatus);
            }
        }

        /// <summary>
        /// Counts the Driver hooks placed on the same hooked module, with the module name bound as
        /// a parameter.
        /// </summary>
        private long CountDriverHooks(string hookedModule)
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Hook Trust Status");
            }

            var sqlCountCommand = "SELECT Count(*) FROM Hooks WHERE HookDescription = 'Driver' AND HookedModule = @module;";
            long count = Convert.ToInt64(Database.ExecuteScalar(sqlCountCommand, new QueryParameter("@module", hookedModule)));

            return count;
        }
        #endregion

        #region MD5 Whitelisting

        /// <summary>
        /// Requires the whitelist to report ready, then runs the engine's MD5 analysis inside a
        /// transaction opened on this class's database. The engine works through the database it
        /// was given via DatabaseInterface.
        /// </summary>
        public void PerformMD5Whitelisting()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Perform Whitelisting");
            }

            if (WhitelistingEngine == null || WhitelistingEngine.IsWhitelistReady == false)
            {
                throw new ApplicationException("Please Initialize Whitelisting Engine before attempting to Perform Whitelisting");
            }

            UpdateProgress("Performing MD5 Whitelisting", true);

            Database.BeginTransaction();

            WhitelistingEngine.PerformMD5WhitelistAnalysis();

            Database.CommitTransaction();

            OnAnalysisCompleted(AnalysisType.MD5Whitelisting);
        }

        /// <summary>
        /// Leaves completion entirely to the whitelisting engine's own up-to-date test. With no
        /// engine, nothing is marked.
        /// </summary>
        public void CheckMD5Whitelisting()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Calculate MRI Scores");
            }

            if (WhitelistingEngine != null)
            {
                if (WhitelistingEngine.IsMD5WhitelistingUpToDate())
                {
                    OnAnalysisCompleted(AnalysisType.MD5Whitelisting);
                }
            }
        }
        #endregion

        #region Calculate MRI Scores

        /// <summary>
        /// Runs the MRI engine's calculation inside a transaction and passes refresh through
        /// unchanged. Success marks both MRIScoring and HandleTrustStatus complete, so handle trust
        /// has no separate calculation step in this class.
        /// </summary>
        public void CalculateMalwareRatingIndex(bool refresh)
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Calculate MRI Scores");
            }

            if (MRIEngine == null || MRIEngine.IsMRIReadyToCalculate == false)
            {
                throw new ApplicationException("Please Initialize MRI Engine before attempting to Calculate MRI Scores");
            }

            UpdateProgress("Calculating MRI Scores", true);
            Database.BeginTransaction();
            try
            {
                MRIEngine.CalculateMalwareRatingIndex(refresh);
                Database.CommitTransaction();
            }
            catch
            {
                // a failed calculation is rolled back, so the earlier scores stay as they were
                Database.RollBackTransaction();
                throw;
            }

            OnAnalysisCompleted(AnalysisType.MRIScoring);
            OnAnalysisCompleted(AnalysisType.HandleTrustStatus);
        }

        /// <summary>
        /// Marks the analysis complete when scores exist or there are no processes.
        /// </summary>
        public void CheckMalwareRatingIndex()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Calculate MRI Scores");
            }
            
            long numProcesses = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM Processes;"));
            long numMRIScores = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM MRIScores;"));
            if (numMRIScores > 0 || numProcesses <= 0)
            {
                OnAnalysisCompleted(AnalysisType.MRIScoring);
            }
        }

        /// <summary>
        /// Marks the analysis complete when MRIHandles has rows or there are no process handles.
        /// </summary>
        public void CheckHandleTrustStatus()
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Please open the database before attempting to Generate Handle Trust Status");
            }

            long numHandles = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM ProcessHandles;"));
            long numMRIH = Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM MRIHandles;"));
            if (numMRIH > 0 || numHandles <= 0)
            {
                OnAnalysisCompleted(AnalysisType.HandleTrustStatus);
            }
        }

        #endregion

        #region INotifyProperty

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Every property setter raises this before storing the new value.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs the DatabaseInterface hook before notifying subscribers, so handlers of that change
        /// already see Database and both engines updated. The hook's own assignment to Database
        /// raises its Changing and Changed pair nested inside this call.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "DatabaseInterface":
                    OnDatabaseInterfaceChanged();
                    break;
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Clears Database only, which raises its change events; DatabaseInterface and the engines
        /// keep their references.
        /// </summary>
        public void Dispose()
        {
            Database = null;
        }

        #endregion

        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Progress

        #region IProgressProvider implementation

        private ProgressData progressData;
        /// <summary>
        /// Holds the current progress snapshot. Replacing it raises property events but not
        /// Progress, which only the OnProgress methods raise.
        /// </summary>
        public ProgressData ProgressData
        {
            get
            {
                return progressData;
            }

            set
            {
                if (progressData != value)
                {
                    OnPropertyChanging("ProgressData");
                    progressData = value;
                    OnPropertyChanged("ProgressData");
                }
            }
        }

        public event ProgressEventHandler Progress;
        /// <summary>
        /// Reports the current snapshot.
        /// </summary>
        protected virtual void OnProgress()
        {
            OnProgress(this.ProgressData);
        }

        /// <summary>
        /// Relays progress from another provider into this one by copying its description and
        /// counts into the existing ProgressData, which must not be null here. A failed or
        /// cancelled state ends this provider's progress too, carrying the other provider's
        /// exception; any other state is reported as this provider's progress.
        /// </summary>
        protected virtual void OnProgress(object sender, ProgressEventArgs args)
        {
            this.ProgressData.Description = args.Progress.Description;
            this.ProgressData.CompletedCount = args.Progress.CompletedCount;
            this.ProgressData.TotalCount = args.Progress.TotalCount;

            if (args.Progress.State == ProgressState.Failed || args.Progress.State == ProgressState.Cancelled)
            {
                FinishProgress((args.Progress.State == ProgressState.Cancelled), args.Progress.Exception);
            }
            else
            {
                OnProgress(this.ProgressData);
            }
        }

        /// <summary>
        /// Logs the snapshot at debug level and raises Progress with it. The same object is passed
        /// on, so handlers see any later changes to it.
        /// </summary>
        protected virtual void OnProgress(ProgressData progressData)
        {
            log.Debug(progressData);

            if (Progress != null)
            {
                Progress(this, new ProgressEventArgs(progressData));
            }
        }

        /// <summary>
        /// Creates a fresh snapshot in the Paused state with zero counts; TotalCount stays 0 unless
        /// a caller sets it.
        /// </summary>
        protected virtual void InitializeProgressData()
        {
            this.ProgressData = new ProgressData
                {
                    Title = "Analyzing Audit Data",
                    Description = "Preparing Analysis Session for Analysis",
                    Exception = null,
                    CompletedCount = 0,
                    StartTime = DateTime.Now,
                    State = ProgressState.Paused,
                    TotalCount = 0,
                    RequiresVerbosity = false,
                    CompletionTime = null
                };
        }

        /// <summary>
        /// Starts a run with a new snapshot in the Running state, and clears Cancelled so an
        /// earlier cancellation does not carry over.
        /// </summary>
        protected virtual void StartProgress()
        {
            InitializeProgressData();

            this.ProgressData.StartTime = DateTime.Now;
            this.ProgressData.CompletedCount = 0;
            this.ProgressData.State = ProgressState.Running;

            Cancelled = false;
            OnProgress();
        }

        /// <summary>
        /// Creates a snapshot if none exists, so analyses can report progress without calling
        /// StartProgress. Each analysis passes incrementCount true once, so CompletedCount is the
        /// number of analysis steps begun.
        /// </summary>
        protected virtual void UpdateProgress(string description, bool incrementCount = false)
        {
            if (this.ProgressData == null)
            {
                InitializeProgressData();
            }

            this.ProgressData.Description = description;

            if (incrementCount)
            {
                this.ProgressData.CompletedCount += 1;
            }

            OnProgress();
        }

        /// <summary>
        /// Ends the run and sets CompletedCount to TotalCount. The state is Cancelled when
        /// cancelled is true, even if an exception is also given. Otherwise it is Failed when an
        /// exception is given, with the exception message as the description and the error logged.
        /// In every other case it is Completed.
        /// </summary>
        protected virtual void FinishProgress(bool cancelled, Exception ex)
        {
            if (this.ProgressData == null)
            {
                InitializeProgressData();
            }

            this.ProgressData.CompletionTime = DateTime.Now;
            this.ProgressData.CompletedCount = this.ProgressData.TotalCount;
            this.ProgressData.Exception = ex;

            if (cancelled)
            {
                this.ProgressData.State = ProgressState.Cancelled;
            }
            else if (ex != null)
            {
                this.ProgressData.State = ProgressState.Failed;
                this.ProgressData.Description = ex.Message;
                log.ErrorFormat("Error Encountered in Analysis Engine Progress: {0}", ex.Message);
                log.Error(ex.StackTrace);
            }
            else
            {
                this.ProgressData.State = ProgressState.Completed;
            }

            OnProgress();
        }

        #endregion

        #region ICancelableProgressProvider implementation

        private bool cancelled = false;
        /// <summary>
        /// Cancel sets this, and StartProgress clears it.
        /// </summary>
        public bool Cancelled
        {
            get { return cancelled; }
            set
            {
                if (value != cancelled)
                {
                    OnPropertyChanging("Cancelled");
                    cancelled = value;
                    OnPropertyChanged("Cancelled");
                }
            }
        }

        private bool allowsCancel = false;
        /// <summary>
        /// Cancel does nothing unless this is true; it starts as false.
        /// </summary>
        public bool AllowsCancel
        {
            get { return allowsCancel; }
            set
            {
                if (value != allowsCancel)
                {
                    OnPropertyChanging("AllowsCancel");
                    allowsCancel = value;
                    OnPropertyChanged("AllowsCancel");
                }
            }
        }

        /// <summary>
        /// Moves the snapshot to Cancelling and sets Cancelled, creating a snapshot first if
        /// needed. It does not stop a running analysis itself; it only sets these two values.
        /// </summary>
        public virtual void Cancel()
        {
            if (!AllowsCancel)
            {
                return;
            }

            if (this.ProgressData == null)
            {
                InitializeProgressData();
            }

            this.ProgressData.State = ProgressState.Cancelling;
            Cancelled = true;
        }

        #endregion

        #endregion
    }
}
