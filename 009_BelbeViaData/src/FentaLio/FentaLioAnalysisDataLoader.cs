/*
 * Imports forensic audit output into an open SQLite-backed database, with each input file loaded
 * inside its own transaction. LoadIntoDatabase is the entry point. It sets up the known data
 * formats once for all instances, then routes by file extension and by the first item type the
 * reader detects to one of four loaders: memory image, batch result, issue list or audit items.
 * The audit path walks every item and dispatches on its runtime type to a Load* method, which
 * inserts a parent row and then child rows keyed by the returned id. Batch-result loading also
 * builds a generator-to-module-row map that later issue inserts use to link each issue to its
 * module result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelbeVia;
using BelbeVia.Data;
using System.Xml;
using Quarizo.Apollo;
using log4net;
using Quarizo;
using System.Reflection;
using System.IO;
using System.Data;
using System.Diagnostics;
using BelbeVia.Data.SQLite;

namespace BelbeVia.Data.FentaLio
{
    /// <summary>
    /// Loads FentaLio analysis files into a SQLiteDatabaseInterface reached through the inherited
    /// Database property. The module map and the loaded-generator list live on the instance. Issue
    /// files are linked to module rows only when the same instance has already loaded a batch
    /// result.
    /// </summary>
    public class FentaLioAnalysisDataLoader : AnalysisDataLoaderBase
    {
        #region Static Members
        /// <summary>
        /// Logger named after the declaring type. It records user cancellations at debug level and
        /// skipped duplicate processes as warnings.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created on first read of DataFactory and then reused by every instance, for both the
        /// data utility and the batch-result information objects.
        /// </summary>
        private static IDataFactory dataFactory = null;
        /// <summary>
        /// Shared by all instances of this loader. Once it is true, no later LoadIntoDatabase call
        /// re-reads the data-formats file, even if the current directory has changed since.
        /// </summary>
        private static bool DataFormatsLoaded = false;
        /// <summary>
        /// Creates a FentaLioFactory on first access and then always hands back that same factory.
        /// </summary>
        public static IDataFactory DataFactory
        {
            get
            {
                if (dataFactory == null)
                {
                    dataFactory = new FentaLioFactory();
                }
                return dataFactory;
            }
        }
        #endregion //// end of static members

        #region Public Properties
        /// <summary>
        /// Backing field for DataUtility. The constructor fills it from the factory.
        /// </summary>
        private IDataUtility dataUtility;
        /// <summary>
        /// LoadIssues uses this to derive a generator name from an issue file's name. The setter
        /// raises the changing and changed notifications only when a different reference is
        /// assigned, so assigning the current instance again does nothing.
        /// </summary>
        public IDataUtility DataUtility
        {
            get
            {
                return dataUtility;
            }
            set
            {
                if (value != dataUtility)
                {
                    OnPropertyChanging("DataUtility");
                    dataUtility = value;
                    OnPropertyChanged("DataUtility");
                }
            }
        }

        #endregion Public Properties
        /// <summary>
        /// Maps each generator name to the ID of its ModuleResults row. It stays null until
        /// BuildModuleGeneratorMap runs, and both LoadIssue overloads treat null as "no module
        /// link".
        /// </summary>
        private Dictionary<string, long> ModuleGeneratorMap;
        /// <summary>
        /// Gets one generator name appended each time LoadModuleResult inserts a module row.
        /// Nothing removes entries or prevents repeats, so loading two batch files with the same
        /// module lists that generator twice.
        /// </summary>
        List<string> loadedModules = new List<string>();

        /// <summary>
        /// Fetches a data utility from the shared factory, so every loader starts with a
        /// DataUtility even when built directly instead of through Create.
        /// </summary>
        public FentaLioAnalysisDataLoader()
        {
            DataUtility = DataFactory.GetDataUtility() ;
        }

        /// <summary>
        /// Factory used instead of the constructor when a database is at hand. A null database
        /// throws ArgumentNullException immediately, before any loader is built.
        /// </summary>
        public static IAnalysisDataLoader Create(SQLiteDatabaseInterface database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            // The database is assigned through the object initializer, which runs after the
            // constructor. GetDatabase later casts this value back to SQLiteDatabaseInterface, so
            // any other implementation would fail there.
            IAnalysisDataLoader loader = new FentaLioAnalysisDataLoader() { Database = database as IDatabaseInterface };
            return loader;
        }

        /// <summary>
        /// Loads one analysis file and returns true on success or false when the user cancelled;
        /// every other failure is rethrown. DebuggerStepThrough makes the debugger step over this
        /// method's body. Cancellation is recognised through UserCancelledException, which
        /// LoadAuditFiles raises between items.
        /// </summary>
        [DebuggerStepThrough]
        public override bool LoadIntoDatabase(string analysisFile, ProgressData progress)
        {
            // A null, empty or missing path throws FileNotFoundException before the data formats
            // are touched, so a bad first call leaves the static flag false.
            if (string.IsNullOrEmpty(analysisFile) || !File.Exists(analysisFile))
            {
                throw new FileNotFoundException("File not found", analysisFile);
            }

            if(!DataFormatsLoaded)
            {
                // This should be done before deserializing any audit xml files
                Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // Looks for the configured data-formats file next to the executing assembly first,
                // then in the current directory. If neither copy exists, the parameterless
                // initializer is used instead. If either initializer throws, the flag stays false
                // and the exception leaves before the try below, so the next call tries again.
                string workingPath = Path.GetDirectoryName(assembly.Location);
                string dataformatfile = Path.Combine(workingPath, Properties.Settings.Default.DataFormatsFile);
                if (!File.Exists(dataformatfile))
                {
                    string currentDir = Directory.GetCurrentDirectory();
                    dataformatfile = Path.Combine(currentDir, Properties.Settings.Default.DataFormatsFile);
                }
                if (!string.IsNullOrEmpty(dataformatfile) && File.Exists(dataformatfile))
                {
                    Quarizo.DataFormat.InitializeKnownMimeTypesFromDataFormatsDatabase(dataformatfile);
                }
                else
                {
                    Quarizo.DataFormat.InitializeKnownMimeTypesFromDataFormatsDatabase();
                }
                DataFormatsLoaded = true;
            }
            // Stays null on success. It becomes non-null only in the cancellation case, because
            // every other exception is rethrown and never reaches the return below.
            Exception exceptionCaught = null;
            XmlReader xml = null;
            try
            {
                // The extension check is case-insensitive through ToUpper. For example, "disk.img"
                // gives ".IMG" and "copy.Dd" gives ".DD", so both are handed to LoadMemoryImage
                // without ever opening an XML reader. The finally still runs, with xml still null.
                if (Path.GetExtension(analysisFile).ToUpper().Equals(".IMG") || Path.GetExtension(analysisFile).ToUpper().Equals(".DD"))
                {
                    LoadMemoryImage(analysisFile, progress);
                    return true;
                }
                FentaLioReader adr = new FentaLioReader();
                // The reader is used only to detect the schema, except on the audit path, where
                // LoadAuditFiles keeps reading from this same reader at the position detection
                // left it. Batch and issue files are deserialized again from the path.
                xml = XmlReader.Create(new StreamReader(analysisFile));
                // Positions the reader on the root element, skipping any declaration, comments or
                // whitespace, so DetectSchema sees the root first.
                xml.MoveToContent();

                adr.DetectSchema(xml);
                // Only documents whose first detected type is outside this list reach the branches
                // below. A null or empty type array, or a first type such as FileItem or
                // RegistryItem, falls to the else and throws "Schema not recognized". A first type
                // of, say, ProcessItem or a batch result passes through.
                if (adr.DetectedItemTypes != null && adr.DetectedItemTypes.Length > 0 && adr.DetectedItemTypes[0] != typeof(FileItem) &&
                    adr.DetectedItemTypes[0] != typeof(DiskItem) && adr.DetectedItemTypes[0] != typeof(RegistryItem) &&
                    adr.DetectedItemTypes[0] != typeof(EventLogItem) && adr.DetectedItemTypes[0] != typeof(PortItem) &&
                    adr.DetectedItemTypes[0] != typeof(ServiceItem) && adr.DetectedItemTypes[0] != typeof(TaskItem) &&
                    adr.DetectedItemTypes[0] != typeof(VolumeItem) && adr.DetectedItemTypes[0] != typeof(RegistryHiveItem) &&
                    adr.DetectedItemTypes[0] != typeof(UserItem) && adr.DetectedItemTypes[0] != typeof(PersistenceItem) &&
                    adr.DetectedItemTypes[0] != typeof(PrefetchItem) && adr.DetectedItemTypes[0] != typeof(SystemRestoreItem) &&
                    adr.DetectedItemTypes[0] != typeof(ArpEntryItem) && adr.DetectedItemTypes[0] != typeof(DnsEntryItem) &&
                    adr.DetectedItemTypes[0] != typeof(RouteEntryItem) && adr.DetectedItemTypes[0] != typeof(UrlHistoryItem) &&
                    adr.DetectedItemTypes[0] != typeof(CookieHistoryItem) && adr.DetectedItemTypes[0] != typeof(FormHistoryItem) &&
                    adr.DetectedItemTypes[0] != typeof(FileDownloadHistoryItem))
                {
                    if (adr.DetectedItemTypes[0] == typeof(Quarizo.Model.BatchResult))
                    {
                        // The batch rows must be committed before the map is built, because
                        // BuildModuleGeneratorMap reads ModuleResults back from the database.
                        LoadBatchResults(analysisFile, progress);
                        // This function we need to build the import map for reloading the modules
                        // especially used during add items.
                        BuildModuleGeneratorMap();
                    }
                    else if (adr.DetectedItemTypes[0] == typeof(Quarizo.Model.IssueList) ||
                        adr.DetectedItemTypes[0] == typeof(Quarizo.Model.Issue))                    
                    {
                        // Taken both when the root is a list of issues and when it is a single
                        // issue. Either way, LoadIssues deserializes the file as an IssueList.
                        LoadIssues(analysisFile, progress);
                    }
                    else
                    {
                        // Every other accepted type goes to the generic item walk, which reuses
                        // the reader already positioned by DetectSchema.
                        LoadAuditFiles(adr, xml, progress);
                    }
                }
                else
                {
                    // Rejected schemas raise ApplicationException. The catch below rethrows it, so
                    // the caller sees the exception rather than a false return.
                    throw new ApplicationException("Schema not recognized as a supported audit type.");
                }
            }
            catch (Exception ex)
            {
                // Cancellation is the only exception swallowed: it is logged at debug level and
                // turns into a false return. Every other exception, including the schema rejection
                // and database errors already rolled back by the inner loaders, propagates after
                // the finally runs.
                exceptionCaught = ex;
                if (ex is UserCancelledException)
                {
                    log.Debug(ex);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Runs on every path, including the early return for memory images, where xml was
                // never created and so is still null.
                if (xml != null)
                {
                    xml.Close();
                }
            }

            // True when nothing was caught; false only after a user cancellation.
            if (exceptionCaught == null)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Inserts a single AnalysisIssue outside any transaction opened here. It returns false
        /// when the item is null or an insert fails. A non-null item of any other type returns true
        /// without writing anything. The count argument goes into LoadIssue as is.
        /// </summary>
        public override bool LoadItemIntoDatabase(object item, string generator, int count, ProgressData progress)
        {
            bool status = false;
            SQLiteDatabaseInterface db = GetDatabase();
            // This check sits outside the try, so a closed database throws to the caller instead
            // of producing a false return.
            if (!db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            try
            {
                if(item != null)
                {
                    if (item is AnalysisIssue)
                    {
                        // The generator passed in by the caller is used for the module lookup. The
                        // issue is linked only if BuildModuleGeneratorMap has already run on this
                        // instance and knows that generator.
                        LoadIssue(item as AnalysisIssue, generator, db, count);
                    }
                    status = true;
                }
            }
            catch (Exception ex)
            {
                // Every exception, cancellation or not, ends in a false return. Only cancellations
                // are logged; other failures are dropped without a log entry here.
                status = false;

                if (ex is UserCancelledException)
                {
                    log.Debug(ex);
                }
            }
            return status;
        }
        #region Analysis Load Methods
        /// <summary>
        /// Rebuilds the map from scratch on each call, so module rows from earlier batch loads that
        /// are still in the table are included too. An empty table or empty result set leaves an
        /// empty, non-null map.
        /// </summary>
        private void BuildModuleGeneratorMap()
        {
            ModuleGeneratorMap = new Dictionary<string, long>();
            string query = string.Format("SELECT * FROM ModuleResults");
            using (DataSet set = Database.ExecuteQuery(query))
            {
                if (set.Tables != null && set.Tables.Count > 0 && set.Tables[0].Rows != null && set.Tables[0].Rows.Count > 0)
                {
                    long? ModuleId;
                    string generatorName;
                    foreach (DataRow row in set.Tables[0].Rows)
                    {
                        // Unboxing to long needs the ID column to come back as a non-null 64-bit
                        // integer. A DBNull or any other boxed type throws InvalidCastException
                        // and aborts the rebuild.
                        ModuleId = (long)row["ID"];
                        generatorName = row["Generator"] as string;
                        // When several rows share a generator name, the first row returned keeps
                        // its ID and later ones are ignored. Rows with an empty or null generator
                        // are skipped.
                        if (!string.IsNullOrEmpty(generatorName) && ModuleId.HasValue && ModuleId.HasValue && !ModuleGeneratorMap.ContainsKey(generatorName))
                        {
                            ModuleGeneratorMap.Add(generatorName, (long)ModuleId.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records only the image path; the image itself is not read. A null or empty path, or a
        /// null progress object, makes it return silently, and LoadIntoDatabase still reports true.
        /// The transaction wraps the single location update.
        /// </summary>
        private void LoadMemoryImage(string memImagePath, ProgressData progress)
        {
            if (string.IsNullOrEmpty(memImagePath) || progress == null)
            {
                return;
            }
            SQLiteDatabaseInterface db = GetDatabase();
            if (!db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            db.BeginTransaction();
            db.SetMemoryImageLocation(memImagePath);
            db.CommitTransaction();
        }

        /// <summary>
        /// Loads a batch result's module entries in one transaction. The batch information object
        /// is read from the folder containing the batch file and filters which generators are
        /// accepted. With a null progress object the method returns silently, without opening a
        /// transaction.
        /// </summary>
        private void LoadBatchResults(string batchResultPath, ProgressData progress)
        {
            if (string.IsNullOrEmpty(batchResultPath) || progress == null)
            {
                return;
            }
            SQLiteDatabaseInterface db = GetDatabase();
            if (!db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            // The transaction starts before deserialization, so an empty result still ends in a
            // commit that changes nothing, and an unreadable one is rolled back.
            try
            {
                db.BeginTransaction();
                // Advances only when a module row is actually inserted. With modules A (inserted),
                // B (skipped) and C (inserted), the values passed are 1, 2 and 2.
                int count = 1;
                Quarizo.Model.BatchResult result = Quarizo.Xml.Deserialize<Quarizo.Model.BatchResult>(batchResultPath);
                if(result == null || result.ModuleResults == null || result.ModuleResults.Count <= 0)
                {
                    db.CommitTransaction();
                    return;
                }
                IBatchResultInformation batchResultInfo = DataFactory.GetUnitializedBatchResultInformation();
                // The information comes from the batch file's directory. Its AvailableGenerators
                // list and signature flag are what LoadModuleResult and the later
                // SetDigSigsAvailable call rely on.
                batchResultInfo.LoadBatchResultInformationFromAuditLocation(Path.GetDirectoryName(batchResultPath));

                foreach (Quarizo.Model.ModuleResult modResult in result.ModuleResults)
                {
                    if(LoadModuleResult(modResult, db, batchResultInfo, count))
                    {
                        count++;
                    }
                }
                // The signature flag and batch path are written inside the same transaction as the
                // module rows, so a failure in either also rolls back every module inserted above.
                db.SetDigSigsAvailable(batchResultInfo.IsDigitalSignatureAvailable);
                db.SetBatchResultPath(batchResultPath, true);
                db.CommitTransaction();
            }
            catch (Exception)
            {
                // Undoes everything since BeginTransaction, including any modules already
                // inserted, and then rethrows to LoadIntoDatabase.
                db.RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Returns true only after inserting a module row. It returns false, writing nothing, when
        /// the result is not an audit module result, has no audit data, has an empty first
        /// generator, uses a generator missing from the batch's available list, has no
        /// configuration, or has a configuration that is not a parameter-list config. Null inputs
        /// throw instead.
        /// </summary>
        private bool LoadModuleResult(Quarizo.Model.ModuleResult moduleResult, SQLiteDatabaseInterface db, IBatchResultInformation batchResultInfo, int count)
        {
            if(moduleResult == null)
            {
                throw new ApplicationException("Invalid ModuleResult");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }

            Quarizo.Model.AuditModuleResult auditModResult = moduleResult as Quarizo.Model.AuditModuleResult;
            if (auditModResult == null || auditModResult.AuditDataList == null || auditModResult.AuditDataList.Count <= 0)
            {
                return false;
            }
            // Only the first audit data entry supplies the generator. Any later entries in the
            // list are not checked for a different name.
            string generator = auditModResult.AuditDataList[0].Generator;
            if(string.IsNullOrEmpty(generator))
            {
                return false;
            }

            bool modResultWithIssues = false;
            if(moduleResult.Issues != null)
            {
                // True only when an Issues object exists and carries a non-empty Address. An
                // Issues object with an empty address counts as no issues.
                modResultWithIssues = string.IsNullOrEmpty(moduleResult.Issues.Address) ? false : true;
            }
            
            // Matching ignores case under the invariant culture, so "abc" in the file matches
            // "ABC" in the available list. When the batch information or its list is null, this
            // filter is skipped and every generator is accepted.
            if(batchResultInfo != null && batchResultInfo.AvailableGenerators != null && !batchResultInfo.AvailableGenerators.Contains(generator, StringComparer.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (auditModResult.Configuration == null)
            {
                return false;
            }
            Quarizo.Model.ParameterListModuleConfig paramConfig = auditModResult.Configuration as Quarizo.Model.ParameterListModuleConfig;
            if (paramConfig == null)
            {
                return false;
            }

            // The parameter-list configuration is stored as its serialized XML bytes, along with
            // the generator and the issues flag.
            byte[] config = Quarizo.Xml.SerializeToBytes(paramConfig);
            db.InsertModuleResult(generator, modResultWithIssues, config);
            loadedModules.Add(generator);
                
            return true;
        }

        /// <summary>
        /// Inserts the selected issues from one issue file inside a single transaction, linking
        /// each one to a module row when the map knows the generator. With a null progress object
        /// the method returns silently.
        /// </summary>
        private void LoadIssues(string issueDocPath, ProgressData progress)
        {
            if (string.IsNullOrEmpty(issueDocPath) || progress == null)
            {
                return;
            }
            SQLiteDatabaseInterface db = GetDatabase();
            if (!db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            try
            {
                db.BeginTransaction();
                int count = 1;
                // The generator comes from the file name, not from the issue content. It must
                // match a Generator value in ModuleResults for the inserted issues to get a module
                // link.
                string generator = DataUtility.GetGeneratorFromFileName(issueDocPath);

                Quarizo.Model.IssueList issues = Quarizo.Xml.Deserialize<Quarizo.Model.IssueList>(issueDocPath);
                // A null or empty list still reaches the commit, so the transaction is closed
                // cleanly with no rows added.
                if(issues != null && issues.Count > 0)
                {
                    foreach(Quarizo.Model.Issue issue in issues)
                    {
                        // We'll extract issues with log levels info or debug
                        if (issue.Level == Quarizo.Model.IssueLevel.Info || issue.Level == Quarizo.Model.IssueLevel.Debug)
                        {
                            // Issues at any other level are skipped, and they do not advance the
                            // count.
                            LoadIssue(issue, generator, db, count);
                            count++;
                        }

                    }
                }
                db.CommitTransaction();
            }
            catch (Exception)
            {
                db.RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Writes one issue row from a deserialized model issue. The level is stored as its enum
        /// name and a missing context as an empty string. The module link is null unless the map
        /// exists and contains the generator.
        /// </summary>
        private void LoadIssue(Quarizo.Model.Issue issue, string generator, SQLiteDatabaseInterface db, int count)
        {
            if(issue == null)
            {
                throw new ApplicationException("Invalid Issue");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long? resultId = null;
            if(!string.IsNullOrEmpty(generator))
            {
                // The map is null on instances that never loaded a batch result, and then resultId
                // stays null. An empty or null generator also leaves it null.
                if(ModuleGeneratorMap != null && ModuleGeneratorMap.ContainsKey(generator))
                {
                    resultId = ModuleGeneratorMap[generator];
                }
            }
            db.InsertIssue(generatorName:generator, number:issue.Number,level:issue.Level.ToString(),summary:issue.Summary,
                            code:issue.Code, reference:issue.Reference, context:(issue.Context == null) ? string.Empty : issue.Context.ToString(),
                            contextSummary:issue.ContextSummary, moduleResultInfoId:resultId);
        }

        /// <summary>
        /// Same mapping as the model-issue overload, but for an AnalysisIssue handed in through
        /// LoadItemIntoDatabase. It also looks up the module link through the same instance map.
        /// </summary>
        private void LoadIssue(AnalysisIssue issue, string generator, SQLiteDatabaseInterface db, int count)
        {
            if (issue == null)
            {
                throw new ApplicationException("Invalid Issue");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long? resultId = null;
            if (!string.IsNullOrEmpty(generator))
            {
                if (ModuleGeneratorMap != null && ModuleGeneratorMap.ContainsKey(generator))
                {
                    resultId = ModuleGeneratorMap[generator];
                }
            }
            db.InsertIssue(generatorName: generator, number: issue.Number, level: issue.Level.ToString(), summary: issue.Summary,
                            code: issue.Code, reference: issue.Reference, context: (issue.Context == null) ? string.Empty : issue.Context.ToString(),
                            contextSummary: issue.ContextSummary, moduleResultInfoId: resultId);
        }

        /// <summary>
        /// Streams every item from the reader into the database inside one transaction. It checks
        /// for cancellation before each item and commits only after the whole list is read. If
        /// PreProcess or any insert throws, everything written for this file is rolled back.
        /// </summary>
        private void LoadAuditFiles(FentaLioReader adr, XmlReader xml, ProgressData progress)
        {
            SQLiteDatabaseInterface db = GetDatabase();
            if (!db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }

            // need try catch here because transactions keep count so the commit 
            // and rollback we need to be in the same function
            try
            {
                db.BeginTransaction();
                {
                    // Numbers items from 1 in reading order. The value goes to each Load* call,
                    // but only LoadFileItems reports it through OnProgress.
                    int count = 1;
                    // Set when any process, driver, hook or module item is seen; that alone
                    // decides whether PreProcess runs before the commit.
                    bool processItemFound = false;
                    // make sure we stop processing items when the user cancels
                    foreach (IItem item in adr.ReadItemList(xml))
                    {
                        if (progress != null)
                        {
                            if (progress.State == ProgressState.Cancelling || progress.State == ProgressState.Cancelling)
                            {
                                throw new UserCancelledException("Loading into database is cancelled by the user.");
                            }
                        }
                        
                        // Every cast is evaluated for each item, and the if/else chain below picks
                        // the first non-null one. An item matching none of these types is read,
                        // counted and otherwise ignored.
                        ProcessItem process = item as ProcessItem;
                        FileItem file = item as FileItem;
                        DiskItem disk = item as DiskItem;
                        RegistryItem reg = item as RegistryItem;
                        DriverItem driver = item as DriverItem;
                        EventLogItem eventlog = item as EventLogItem;
                        HookItem hook = item as HookItem;
                        PortItem port = item as PortItem;
                        ServiceItem service = item as ServiceItem;
                        TaskItem task = item as TaskItem;
                        VolumeItem volume = item as VolumeItem;
                        ModuleItem module = item as ModuleItem;
                        RegistryHiveItem hive = item as RegistryHiveItem;
                        UserItem user = item as UserItem;
                        SystemInfoItem sys = item as SystemInfoItem;
                        PersistenceItem pers = item as PersistenceItem;
                        PrefetchItem pf = item as PrefetchItem;
                        SystemRestoreItem sr = item as SystemRestoreItem;
                        ArpEntryItem arp = item as ArpEntryItem;
                        DnsEntryItem dns = item as DnsEntryItem;
                        RouteEntryItem route = item as RouteEntryItem;
                        UrlHistoryItem urlHistory = item as UrlHistoryItem;
                        CookieHistoryItem cookieHistory = item as CookieHistoryItem;
                        FormHistoryItem formHistory = item as FormHistoryItem;
                        FileDownloadHistoryItem fileDownloadHistory = item as FileDownloadHistoryItem;
                        // These four branches come first and are the only ones that set
                        // processItemFound.
                        if (process != null)
                        {
                            LoadProcessItems(process, db, count);
                            processItemFound = true;
                        }
                        else if (driver != null)
                        {
                            LoadDriverItems(driver, db, count);
                            processItemFound = true;
                        }
                        else if (hook != null)
                        {
                            LoadHookItems(hook, db, count);
                            processItemFound = true;
                        }
                        else if (module != null)
                        {
                            LoadModuleItems(module, db, count);
                            processItemFound = true;
                        }
                        else if (file != null)
                        {
                            LoadFileItems(file, db, count);
                        }
                        else if (disk != null)
                        {
                            LoadDiskItems(disk, db, count);
                        }
                        else if (reg != null)
                        {
                            LoadRegistryItems(reg, db, count);
                        }
                        else if (eventlog != null)
                        {
                            LoadEventLogItems(eventlog, db, count);
                        }
                        else if (port != null)
                        {
                            LoadPortItems(port, db, count);
                        }
                        else if (service != null)
                        {
                            LoadServiceItems(service, db, count);
                        }
                        else if (task != null)
                        {
                            LoadTaskItems(task, db, count);
                        }
                        else if (volume != null)
                        {
                            LoadVolumeItems(volume, db, count);
                        }
                        else if (hive != null)
                        {
                            LoadRegistryHiveItem(hive, db, count);
                        }
                        else if (user != null)
                        {
                            LoadUserItem(user, db, count);
                        }
                        else if (sys != null)
                        {
                            LoadSystemInfoItem(sys, db, count);
                        }
                        else if (pers != null)
                        {
                            LoadPersistenceItem(pers, db, count);
                        }
                        else if (pf != null)
                        {
                            LoadPrefetchItem(pf, db, count);
                        }
                        else if (sr != null)
                        {
                            LoadSystemRestoreItem(sr, db, count);
                        }
                        else if (arp != null)
                        {
                            LoadArpEntryItem(arp, db, count);
                        }
                        else if (dns != null)
                        {
                            LoadDnsEntryItem(dns, db, count);
                        }
                        else if (route != null)
                        {
                            LoadRouteEntryItem(route, db, count);
                        }
                        else if (urlHistory != null)
                        {
                            LoadUrlHistoryItem(urlHistory, db, count);
                        }
                        else if (cookieHistory != null)
                        {
                            LoadCookieHistoryItem(cookieHistory, db, count);
                        }
                        else if (formHistory != null)
                        {
                            LoadFormHistoryItem(formHistory, db, count);
                        }
                        else if (fileDownloadHistory != null)
                        {
                            LoadFileDownloadHistoryItem(fileDownloadHistory, db, count);
                        }
                        // Advances for every item read, whether or not a branch handled it, so the
                        // third item always receives 3.
                        count++;
                    }
                    if (processItemFound)
                    {
                        // Runs inside the open transaction, so its work is committed or rolled
                        // back together with the inserted items.
                        db.PreProcess();
                    }
                    db.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                // Rolls back the whole file's inserts, including on cancellation, and rethrows so
                // LoadIntoDatabase can tell cancellation apart from failure.
                db.RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// The same shape is used by every Load* method below. A null item throws, the database
        /// must be open, one parent row is inserted, and its returned id is attached to each child
        /// row. The trailing null in the insert leaves the last parameter of
        /// InsertFileDownloadHistoryItem empty.
        /// </summary>
        private void LoadFileDownloadHistoryItem(FileDownloadHistoryItem fileDownloadHistoryItem, SQLiteDatabaseInterface db, int count)
        {
            if (fileDownloadHistoryItem == null)
            {
                throw new ApplicationException("Invalid FileDownloadHistoryItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertFileDownloadHistoryItem(fileDownloadHistoryItem.ItemId, fileDownloadHistoryItem.AutoResume, fileDownloadHistoryItem.BrowserName,fileDownloadHistoryItem.BrowserVersion,fileDownloadHistoryItem.BytesDownloaded,fileDownloadHistoryItem.CacheFlags,
			                                            fileDownloadHistoryItem.CacheHitCount, fileDownloadHistoryItem.DownloadType, fileDownloadHistoryItem.EndDate, fileDownloadHistoryItem.FileName, fileDownloadHistoryItem.FullHttpHeader, fileDownloadHistoryItem.LastAccessedDate,
			                                            fileDownloadHistoryItem.LastCacheSynchDate, fileDownloadHistoryItem.LastCheckedDate, fileDownloadHistoryItem.LastModifiedDate, fileDownloadHistoryItem.MaxBytes, fileDownloadHistoryItem.MimeType, fileDownloadHistoryItem.Profile,
			                                            fileDownloadHistoryItem.Referrer, fileDownloadHistoryItem.SourceURL, fileDownloadHistoryItem.StartDate, fileDownloadHistoryItem.State, fileDownloadHistoryItem.TargetDirectory, fileDownloadHistoryItem.TemporaryPath,
			                                            fileDownloadHistoryItem.Username, null);
            // The named argument decides which owner column the anomaly string row is tied to.
            // Here it is the download-history row just inserted.
            if (fileDownloadHistoryItem.DetectedAnomalies != null && fileDownloadHistoryItem.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in fileDownloadHistoryItem.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, filedownloadhistoryitemid:id);
                }
            }
        }

        /// <summary>
        /// Inserts one form-history row with all its fields as given, then one anomaly string row
        /// per detected anomaly, each tied to the new row's id.
        /// </summary>
        private void LoadFormHistoryItem(FormHistoryItem formHistoryItem, SQLiteDatabaseInterface db, int count)
        {
            if (formHistoryItem == null)
            {
                throw new ApplicationException("Invalid FormHistoryItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }

            long id = db.InsertFormHistoryItem(formHistoryItem.ItemId, formHistoryItem.BrowserName, formHistoryItem.BrowserVersion, formHistoryItem.CreationDate, formHistoryItem.EncryptedPassword, 
			                                    formHistoryItem.EncryptionType, formHistoryItem.FirstUsedDate, formHistoryItem.FormFieldName, formHistoryItem.FormFieldValue, formHistoryItem.FormSubmitURL,
			                                    formHistoryItem.FormType, formHistoryItem.Guid,formHistoryItem.HostName, formHistoryItem.HttpRealm, formHistoryItem.LastUsedDate, 
			                                    formHistoryItem.PasswordFieldName, formHistoryItem.Profile, formHistoryItem.TimesUsed, formHistoryItem.Username, formHistoryItem.UsernameFieldName,
			                                    formHistoryItem.UsernameFieldValue);
            if (formHistoryItem.DetectedAnomalies != null && formHistoryItem.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in formHistoryItem.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, formhistoryitemid:id);
                }
            }
        }

        /// <summary>
        /// Inserts one cookie-history row, then one string row per detected anomaly, tied through
        /// the cookie-history id column.
        /// </summary>
        private void LoadCookieHistoryItem(CookieHistoryItem cookieHistoryItem, SQLiteDatabaseInterface db, int count)
        {
            if (cookieHistoryItem == null)
            {
                throw new ApplicationException("Invalid CookieHistoryItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }

            long id = db.InsertCookieHistoryItem(cookieHistoryItem.ItemId, cookieHistoryItem.BrowserName, cookieHistoryItem.BrowserVersion, cookieHistoryItem.CookieFlags, cookieHistoryItem.CookieName, 
			                                        cookieHistoryItem.CookiePath, cookieHistoryItem.CookieValue, cookieHistoryItem.CreationDate, cookieHistoryItem.ExpirationDate, cookieHistoryItem.FileName,
			                                        cookieHistoryItem.FilePath, cookieHistoryItem.HostName, cookieHistoryItem.IsHttpOnly, cookieHistoryItem.IsSecure, cookieHistoryItem.LastAccessedDate, 
			                                        cookieHistoryItem.LastModifiedDate, cookieHistoryItem.Profile, cookieHistoryItem.Username);
            if (cookieHistoryItem.DetectedAnomalies != null && cookieHistoryItem.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in cookieHistoryItem.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, cookiehistoryitemid:id);
                }
            }
        }

        /// <summary>
        /// Inserts one URL-history row, then one string row per anomaly, tied through the
        /// URL-history id column.
        /// </summary>
        private void LoadUrlHistoryItem(UrlHistoryItem urlHistoryItem, SQLiteDatabaseInterface db, int count)
        {
            if (urlHistoryItem == null)
            {
                throw new ApplicationException("Invalid UrlHistoryItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertUrlHistoryItem(urlHistoryItem.ItemId, urlHistoryItem.BrowserName, urlHistoryItem.BrowserVersion, urlHistoryItem.FirstBookmarkDate,
			                                    urlHistoryItem.FirstVisitDate, urlHistoryItem.Hidden, urlHistoryItem.HostName, urlHistoryItem.IndexedContent, 
			                                    urlHistoryItem.LastVisitDate, urlHistoryItem.LastVisitDateLocal, urlHistoryItem.PageTitle, urlHistoryItem.Profile,
			                                    urlHistoryItem.Thumbnail, urlHistoryItem.Typed, urlHistoryItem.URL, urlHistoryItem.Username, urlHistoryItem.VisitCount, 
			                                    urlHistoryItem.VisitFrom, urlHistoryItem.VisitType);
            if (urlHistoryItem.DetectedAnomalies != null && urlHistoryItem.DetectedAnomalies.Count > 0)
            {
                foreach(string anomaly in urlHistoryItem.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, urlhistoryitemid:id);
                }
            }
        }

        /// <summary>
        /// Inserts one routing-table entry, then its anomaly strings. The nullable route type is
        /// stored as its enum name, or as null when absent.
        /// </summary>
        private void LoadRouteEntryItem(RouteEntryItem routeEntryItem, SQLiteDatabaseInterface db, int count)
        {
            if (routeEntryItem == null)
            {
                throw new ApplicationException("Invalid RouteEntryItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertRouteEntryItem(routeEntryItem.ItemId, routeEntryItem.Destination, routeEntryItem.Gateway, routeEntryItem.Interface, routeEntryItem.IsAutoconfigureAddress, routeEntryItem.IsImmortal,
			                                    routeEntryItem.IsIPv6, routeEntryItem.IsLoopback, routeEntryItem.IsPublish, routeEntryItem.Metric, routeEntryItem.Netmask, routeEntryItem.Origin, 
			                                    routeEntryItem.PreferredLifetime, routeEntryItem.Protocol, routeEntryItem.RouteAge, routeEntryItem.RouteType.HasValue ? routeEntryItem.RouteType.ToString() : null, routeEntryItem.ValidLifetime);
            if (routeEntryItem.DetectedAnomalies != null && routeEntryItem.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in routeEntryItem.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, routeentryitemid: id);
                }
            }
        }

        /// <summary>
        /// Inserts one DNS cache entry and its anomaly strings. It then loads the nested record
        /// data, if present, passing the new entry's id so the record row points back to this
        /// entry.
        /// </summary>
        private void LoadDnsEntryItem(DnsEntryItem dnsEntryItem, SQLiteDatabaseInterface db, int count)
        {
            if (dnsEntryItem == null)
            {
                throw new ApplicationException("Invalid DnsEntryItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertDnsEntryItem(dnsEntryItem.ItemId, dnsEntryItem.DataLength, dnsEntryItem.Flags, dnsEntryItem.Host, dnsEntryItem.RecordName, dnsEntryItem.RecordType, 
			                                dnsEntryItem.TimeToLive);
            if (dnsEntryItem.DetectedAnomalies != null && dnsEntryItem.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in dnsEntryItem.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, dnsentryitemid: id);
                }
            }
            if (dnsEntryItem.RecordData != null)
            {
                LoadRecordData(dnsEntryItem.RecordData, db, count, id);
            }
        }

        /// <summary>
        /// Inserts one DNS record-data row, optionally tied to a DNS entry, and then three lists of
        /// strings. The list a string came from is recorded only by the argument position the
        /// record id takes in InsertString.
        /// </summary>
        private void LoadRecordData(RecordData recordData, SQLiteDatabaseInterface db, int count, long? dnsEntryId = null)
        {
            if (recordData == null)
            {
                throw new ApplicationException("Invalid RecordData");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertRecordData(recordData.ItemId, recordData.AddressType, recordData.AdministratorName, recordData.Algorithm, recordData.ATMAddress,
                                            recordData.Bitmask, recordData.Blob, recordData.CacheTimeout, recordData.CreationDate, recordData.DateSigned, recordData.DefaultTimeToLive,
			                                        recordData.Digest, recordData.DigestLength, recordData.DigestType, recordData.Error, recordData.ExpirationDate, 
			                                        recordData.Expire, recordData.FudgeTime, recordData.Host, recordData.IPv4Address, recordData.IPv6Address,
			                                        recordData.Key, recordData.KeyFlags, recordData.KeyLength, recordData.KeyName, recordData.KeyTag,
			                                        recordData.LabelCount, recordData.LookupTimeout, recordData.MailboxErrorsName, recordData.MailboxName, recordData.MappingFlag,
			                                        recordData.Mode, recordData.MxHost, recordData.NextHost, recordData.Order, recordData.OriginalTimeToLive,
			                                        recordData.OriginalXid, recordData.Port, recordData.Preference, recordData.PrimaryServerName, recordData.Priority,
			                                        recordData.Protocol, recordData.PublicKey, recordData.Refresh, recordData.RegularExpression, recordData.Replacement,
			                                        recordData.Retry, recordData.SerialNumber, recordData.Services, recordData.Signature, recordData.SignatureLength,
			                                        recordData.Signer, recordData.TargetHost, recordData.TypeCovered, recordData.Weight, dnsEntryId);
            if (recordData.DetectedAnomalies != null && recordData.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in recordData.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, recorddataid: id);
                }
            }
            if (recordData.Strings != null && recordData.Strings.Count > 0)
            {
                foreach(string str in recordData.Strings)
                {
                    // InsertString has no named argument here, so the position of id selects the
                    // owner column. Strings put it 29th, types 30th and WINS addresses 31st, which
                    // keeps the three lists apart. Moving an argument by one attaches the strings
                    // to a different column.
                    db.InsertString(str, null, null, null, null, null, null, null, null,
                                    null, null, null, null, null, null, null, null,
                                    null, null, null, null, null, null, null, null,
                                    null, null, null, id);
                }
            }
            if (recordData.Types != null && recordData.Types.Count > 0)
            {
                foreach (string type in recordData.Types)
                {
                    db.InsertString(type, null, null, null, null, null, null, null, null,
                                    null, null, null, null, null, null, null, null,
                                    null, null, null, null, null, null, null, null,
                                    null, null, null, null, id);
                }
            }
            if (recordData.WinsServerIPv4Addresses != null && recordData.WinsServerIPv4Addresses.Count > 0)
            {
                foreach (string winsaddy in recordData.WinsServerIPv4Addresses)
                {
                    db.InsertString(winsaddy, null, null, null, null, null, null, null, null,
                                    null, null, null, null, null, null, null, null,
                                    null, null, null, null, null, null, null, null,
                                    null, null, null, null, null, id);
                }
            }
        }

        /// <summary>
        /// Inserts one ARP entry and its anomaly strings. Both the cache type and the state are
        /// nullable and are stored as their enum names, or as null.
        /// </summary>
        private void LoadArpEntryItem(ArpEntryItem arpEntryItem, SQLiteDatabaseInterface db, int count)
        {
            if (arpEntryItem == null)
            {
                throw new ApplicationException("Invalid ArpEntryItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertArpEntryItem(arpEntryItem.ItemId, arpEntryItem.CacheType.HasValue ? arpEntryItem.CacheType.ToString() : null, arpEntryItem.Interface, arpEntryItem.InterfaceType, arpEntryItem.IPv4Address, 
			                        arpEntryItem.IPv6Address, arpEntryItem.IsRouter, arpEntryItem.LastReachable, arpEntryItem.LastUnreachable, arpEntryItem.PhysicalAddress,
			                        arpEntryItem.State.HasValue ? arpEntryItem.State.ToString() : null);
            if (arpEntryItem.DetectedAnomalies != null && arpEntryItem.DetectedAnomalies.Count > 0)
            {
                foreach(string anomaly in arpEntryItem.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, arpentryitemid:id);
                }
            }
        }

        /// <summary>
        /// Inserts one system-restore entry, then its anomaly strings, then its registry hive
        /// names. The hive names are tied to the new id through the 20th InsertString argument.
        /// </summary>
        private void LoadSystemRestoreItem(SystemRestoreItem sysRestoreItem, SQLiteDatabaseInterface db, int count)
        {
            if (sysRestoreItem == null)
            {
                throw new ApplicationException("Invalid SystemRestoreItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertSystemRestoreItem(sysRestoreItem.ItemId, sysRestoreItem.AclChangeSecurityID, sysRestoreItem.AclChangeUsername, sysRestoreItem.BackupFileName,
				                                sysRestoreItem.ChangeEvent, sysRestoreItem.ChangeLogEntryFlags, sysRestoreItem.ChangeLogEntrySequenceNumber, sysRestoreItem.ChangeLogEntryType,
				                                sysRestoreItem.ChangeLogFileName, sysRestoreItem.Created, sysRestoreItem.DebugInfoProcessId, sysRestoreItem.DebugInfoProcessName,
				                                sysRestoreItem.DebugInfoThreadId, sysRestoreItem.DebugInfoTimeStamp, sysRestoreItem.FileAttributes, sysRestoreItem.NewFileName,
				                                sysRestoreItem.OriginalFileName, sysRestoreItem.OriginalShortFileName, sysRestoreItem.OriginalVolumePath, sysRestoreItem.ProcessName,
				                                sysRestoreItem.RestorePointDescription, sysRestoreItem.RestorePointFullPath, sysRestoreItem.RestorePointName, sysRestoreItem.RestorePointType);
            if (sysRestoreItem.DetectedAnomalies != null && sysRestoreItem.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in sysRestoreItem.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, systemrestoreitemid: id);
                }
            }
            if(sysRestoreItem.RegistryHives != null && sysRestoreItem.RegistryHives.Count > 0)
            {
                foreach(string hive in sysRestoreItem.RegistryHives)
                {
                    db.InsertString(hive, null, null, null, null, null, null, null, null,
                                    null, null, null, null, null, null, null, null,
                                    null, null, id);
                }
            }
        }

        /// <summary>
        /// Inserts one prefetch record with three kinds of children. Accessed file paths are tied
        /// through the 18th InsertString argument, anomalies through a named argument, and volumes
        /// through LoadVolumeItems' prefetch id parameter.
        /// </summary>
        private void LoadPrefetchItem(PrefetchItem prefetchItem, SQLiteDatabaseInterface db, int count)
        {
            if (prefetchItem == null)
            {
                throw new ApplicationException("Invalid PrefetchItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertPrefetchItem(prefetchItem.ItemId, prefetchItem.ApplicationFileName, prefetchItem.FullPath, prefetchItem.LastRun, prefetchItem.PrefetchHash,
			                                prefetchItem.ReportedSizeInBytes, prefetchItem.SizeInBytes, prefetchItem.TimesExecuted);
            if (prefetchItem.AccessedFileList != null && prefetchItem.AccessedFileList.Count > 0)
            {
                foreach (string s in prefetchItem.AccessedFileList)
                {
                    db.InsertString(s, null, null, null, null, null, null, null, null,
                                    null, null, null, null, null, null, null, null, id);
                }
            }
            if (prefetchItem.DetectedAnomalies != null && prefetchItem.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in prefetchItem.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, prefetchitemid: id);
                }
            }
            if (prefetchItem.VolumeList != null && prefetchItem.VolumeList.Count > 0)
            {
                foreach (VolumeItem vi in prefetchItem.VolumeList)
                {
                    // Volumes under a prefetch entry are inserted as ordinary volume rows, but
                    // their prefetchid column is filled with this entry's id.
                    LoadVolumeItems(vi, db, count, id);
                }
            }
        }

        /// <summary>
        /// Inserts one persistence entry with every hash flattened to its string value, or null. It
        /// then adds anomaly strings, and inserts the optional file, registry and service sub-items
        /// as normal rows whose persistence id points back here.
        /// </summary>
        private void LoadPersistenceItem(PersistenceItem persItem, SQLiteDatabaseInterface db, int count)
        {
            if (persItem == null)
            {
                throw new ApplicationException("Invalid PersistenceItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertPersistenceItem(persItem.ItemId, persItem.PersistenceType, persItem.LinkFilePath, persItem.Arguments, persItem.CertificateIssuer, persItem.CertificateSubject,
			                                    persItem.DescriptiveName, persItem.FileAccessed, persItem.FileChanged, persItem.FileCreated, persItem.FileModified, persItem.FileOwner, 
			                                    persItem.FilePath, (persItem.Md5Sum != null) ? persItem.Md5Sum.StringValue : null, persItem.Mode.HasValue ? persItem.Mode.ToString() : null, persItem.PathCertificateIssuer,
			                                    persItem.PathCertificateSubject, (persItem.PathMd5sum != null) ? persItem.PathMd5sum.StringValue : null, (persItem.PathSha1sum != null) ? persItem.PathSha1sum.StringValue : null, (persItem.PathSha256sum != null) ? persItem.PathSha256sum.StringValue : null,
             persItem.PathSignatureDescription, persItem.PathSignatureExists, persItem.PathSignatureVerified, persItem.RegContext, persItem.RegModified, persItem.RegOwner, persItem.RegPath,
			                                    persItem.RegText, persItem.RegValue, persItem.ServiceDLL, persItem.ServiceDLLCertificateIssuer, persItem.ServiceDLLCertificateSubject, 
			                                    (persItem.ServiceDLLMd5sum != null) ? persItem.ServiceDLLMd5sum.StringValue : null, (persItem.ServiceDLLSha1sum != null) ? persItem.ServiceDLLSha1sum.StringValue : null, (persItem.ServiceDLLSha256sum != null) ? persItem.ServiceDLLSha256sum.StringValue : null, persItem.ServiceDLLSignatureDescription,
			                                    persItem.ServiceDLLSignatureExists, persItem.ServiceDLLSignatureVerified, persItem.ServiceName, persItem.ServicePath, (persItem.Sha1Sum != null) ? persItem.Sha1Sum.StringValue : null, 
			                                    (persItem.Sha256Sum != null) ? persItem.Sha256Sum.StringValue : null ,persItem.SignatureDescription, persItem.SignatureExists, persItem.SignatureVerified, persItem.StartedAs, persItem.Status.HasValue ? persItem.Status.ToString() : null, null);
            if (persItem.DetectedAnomalies != null && persItem.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in persItem.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, persistenceitemid: id);
                }
            }
            if (persItem.File != null)
            {
                // Passing the persistence id sets the owner column on the nested row; the same
                // loaders used for top-level items leave that column null.
                LoadFileItems(persItem.File, db, count, id);
            }
            if(persItem.Registry != null)
            {
                LoadRegistryItems(persItem.Registry, db, count, id);
            }
            if(persItem.Service != null)
            {
                LoadServiceItems(persItem.Service, db, count, id);
            }
        }

        /// <summary>
        /// Inserts one system-information row and then its network adapters. Each adapter gets its
        /// IP entries, DHCP servers and gateways. Unlike the other loaders, anomalies and adapter
        /// strings go through InsertSystemStrings instead of InsertString.
        /// </summary>
        private void LoadSystemInfoItem(SystemInfoItem sysInfo, SQLiteDatabaseInterface db, int count)
        {
            if (sysInfo == null)
            {
                throw new ApplicationException("Invalid UserItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            string biosDate = null;
            string biosVersion = null;
            if(sysInfo.Bios != null)
            {
                // Both BIOS values stay null when the BIOS block is missing. A present block
                // passes its date string and version through unchanged.
                biosDate = (sysInfo.Bios.BiosDateString != null) ? sysInfo.Bios.BiosDateString : null;
                biosVersion = (sysInfo.Bios.BiosVersion != null) ? sysInfo.Bios.BiosVersion : null;
            }

            long id = db.InsertSystemInfoItem(sysInfo.ItemId, sysInfo.AvailablePhysicalMemory, biosDate, biosVersion, sysInfo.Domain, 
			                                    sysInfo.Hostname, sysInfo.InstallDate, sysInfo.LoggedInUser, sysInfo.MachineName, 
			                                    sysInfo.OsBitness, sysInfo.OsBuild, sysInfo.OsString, sysInfo.PatchLevel,
			                                    sysInfo.PrimaryNetworkAdapterMAC, sysInfo.ProcessorIdentity, sysInfo.ProcType, sysInfo.ProductId, sysInfo.ProductName, 
			                                    sysInfo.RegisteredOrganization, sysInfo.RegisteredOwner, sysInfo.SystemDate, sysInfo.SystemDirectory, 
			                                    sysInfo.TimeZoneDST, sysInfo.TimeZoneStandard, sysInfo.TotalPhysicalMemory, sysInfo.UpTime);

            if(sysInfo.NetworkInfoList != null && sysInfo.NetworkInfoList.Count > 0)
            {
                long netid;
                foreach(SystemInfoItem.NetworkInfo net in sysInfo.NetworkInfoList)
                {
                    // Each adapter's row id becomes the owner of its IP rows and of its DHCP
                    // server and gateway strings. These two string lists are told apart by the
                    // named argument.
                    netid = db.InsertNetworkInfo(net.Adapter, net.Description, net.DhcpLeaseExpires, net.DhcpLeaseObtained, net.MacAddress, id);
                    if(net.IpInfoList != null && net.IpInfoList.Count > 0)
                    {
                        foreach(SystemInfoItem.NetworkInfo.IpInfo ip in net.IpInfoList)
                        {
                            db.InsertIpInfo(ip.IpAddress, ip.SubnetMask, netid);
                        }
                    }
                    if(net.DhcpServerList != null && net.DhcpServerList.Count > 0)
                    {
                        foreach(string dhcp in net.DhcpServerList)
                        {
                            db.InsertSystemStrings(dhcp, dhcpServerListId:netid);
                        }
                    }
                    if (net.IpGatewayList != null && net.IpGatewayList.Count > 0)
                    {
                        foreach (string ipg in net.IpGatewayList)
                        {
                            db.InsertSystemStrings(ipg, ipGatewayListId: netid);
                        }
                    }
                }
            }
            if (sysInfo.DetectedAnomalies != null && sysInfo.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in sysInfo.DetectedAnomalies)
                {
                    db.InsertSystemStrings(anomaly, systemInfoItemId: id);
                }
            }
        }

        /// <summary>
        /// Inserts one user account and its anomaly strings. The nullable SID type is stored as its
        /// enum name, or as null when absent.
        /// </summary>
        private void LoadUserItem(UserItem userItem, SQLiteDatabaseInterface db, int count)
        {
            if (userItem == null)
            {
                throw new ApplicationException("Invalid UserItem");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            // The group name list is passed through Combine with a comma argument, and is null
            // when there are no group names.
            long id = db.InsertUserItem(userItem.ItemId, userItem.Description, userItem.Disabled, userItem.FullName, (userItem.GroupNames != null) ? userItem.GroupNames.Combine(",") : null, userItem.HomeDirectory, userItem.LastLogin, userItem.LockedOut, userItem.PasswordRequired,
			                                userItem.ScriptPath, userItem.SID, userItem.SIDType.HasValue ? userItem.SIDType.ToString() : null, userItem.UserName, userItem.UserPasswordAge);
            if (userItem.DetectedAnomalies != null && userItem.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in userItem.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, useriteminfoid: id);
                }
            }
        }

        /// <summary>
        /// Inserts one registry hive with its name and key, then its anomaly strings.
        /// </summary>
        private void LoadRegistryHiveItem(RegistryHiveItem regHive, SQLiteDatabaseInterface db, int count)
        {
            if (regHive == null)
            {
                throw new ApplicationException("Invalid RegistryHive");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertRegistryHiveItem(regHive.ItemId, regHive.HiveName, regHive.HiveKey);
            if (regHive.DetectedAnomalies != null && regHive.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in regHive.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, registryhiveitemid: id);
                }
            }
        }

        /// <summary>
        /// Inserts one loaded module with its address, base, init, size, name and path, then its
        /// anomaly strings tied to the new module row.
        /// </summary>
        private void LoadModuleItems(ModuleItem module, SQLiteDatabaseInterface db, int count)
        {
            if (module == null)
            {
                throw new ApplicationException("Invalid volume");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertModuleItem(module.ItemId, module.ModuleAddress, module.ModuleBase, module.ModuleInit, module.ModuleSize, module.ModuleName, module.ModulePath);
            if (module.DetectedAnomalies != null && module.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in module.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, moduleitemid:id);
                }
            }
        }

        /// <summary>
        /// Inserts one volume and its anomaly strings. The optional prefetchid fills the owner
        /// column when the volume belongs to a prefetch record and stays null for top-level
        /// volumes. Nullable file-system flags and volume type are stored as names, or as null.
        /// </summary>
        private void LoadVolumeItems(VolumeItem volume, SQLiteDatabaseInterface db, int count, long? prefetchid = null)
        {
            if (volume == null)
            {
                throw new ApplicationException("Invalid volume");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertVolumeItem(volume.ItemId, volume.ActualAvailableAllocationUnits, volume.TotalAllocationUnits, volume.VolumeSerialNumber, volume.BytesPerSector,
			                                volume.SectorsPerAllocationUnit, volume.CreationTime, volume.IsMounted, volume.DevicePath, volume.DriveLetter, volume.FileSystemFlags.HasValue ? volume.FileSystemFlags.ToString() : null,
			                                volume.FileSystemName, volume.Name, volume.VolumeName, volume.VolumeType.HasValue ? volume.VolumeType.ToString() : null, null, prefetchid);

            if (volume.DetectedAnomalies != null && volume.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in volume.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, volumeitemid:id);
                }
            }
        }

        /// <summary>
        /// Inserts one scheduled task, then its triggers, actions and anomaly strings, each tied to
        /// the task's row id. Hashes are stored as string values, or null.
        /// </summary>
        private void LoadTaskItems(TaskItem task, SQLiteDatabaseInterface db, int count)
        {
            if (task == null)
            {
                throw new ApplicationException("Invalid task");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }

            // Flags, priority and status are stored through ToString, so the database holds their
            // names rather than numeric values.
            long id = db.InsertTaskItem(task.ItemId, task.AccountLogonType, task.AccountName, task.AccountRunLevel, task.ApplicationName, task.CertificateIssuer, task.CertificateSubject, task.Comment,
			                                task.Creator, task.Flags.ToString(), (task.Md5Sum != null) ? task.Md5Sum.StringValue : null, task.Name, task.Parameters, task.Priority.ToString(), (task.Sha1Sum != null) ? task.Sha1Sum.StringValue : null,
			                                (task.Sha256Sum != null) ? task.Sha256Sum.StringValue : null, task.SignatureDescription, task.Status.ToString(), task.VirtualPath, task.WorkingDirectory, task.MostRecentRunTime, task.CreationDate,
			                                task.NextRunTime, task.MaxRunTime, task.SignatureExists, task.SignatureVerified, task.ExitCode, task.WorkItemData);
            if (task.TriggerList != null && task.TriggerList.Count > 0)
            {
                foreach (TaskItem.Trigger trigger in task.TriggerList)
                {
                    LoadTrigger(trigger, db, id);
                }
            }
            if (task.ActionList != null && task.ActionList.Count > 0)
            {
                foreach (TaskItem.TaskAction action in task.ActionList)
                {
                    LoadTaskAction(action, db, id);
                }
            }
            if (task.DetectedAnomalies != null && task.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in task.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, taskitemid: id);
                }
            }
        }

        /// <summary>
        /// Inserts one trigger row owned by the task id and returns the new trigger id. The
        /// frequency is stored as its string form.
        /// </summary>
        private long LoadTrigger(TaskItem.Trigger trigger, SQLiteDatabaseInterface db, long id)
        {
            if (trigger == null)
            {
                throw new ApplicationException("Invalid trigger");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long triggerid = db.InsertTrigger(trigger.Begin, trigger.TriggerEnd, trigger.TriggerEnabled, trigger.Frequency.ToString(), trigger.TriggerMaxRunTime, trigger.TriggerSessionChangeType, trigger.TriggerSubscription, trigger.TriggerUsername,
				trigger.TriggerValueQueries, trigger.TriggerDelay, id);
  
            return triggerid;
        }

        /// <summary>
        /// Inserts one task action owned by the task id and returns the action's new id. When the
        /// action has a digital signature, that row is written with the same id argument the action
        /// row received.
        /// </summary>
        private long LoadTaskAction(TaskItem.TaskAction action, SQLiteDatabaseInterface db, long id)
        {
            if (action == null)
            {
                throw new ApplicationException("Invalid action");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            
            long actionid = db.InsertTaskAction(action.ActionType, action.COMClassId, action.COMData, action.EmailAttachments, action.EmailBCC, action.EmailBody, action.EmailCC, action.EmailFrom,
                                                action.EmailReplyTo, action.EmailServer, action.EmailSubject, action.EmailTo, action.ExecArguments, action.ExecProgramMd5sum, 
                                                action.ExecProgramPath, action.ExecProgramSha1sum, action.ExecProgramSha256sum, action.ExecWorkingDirectory,
                                                action.ShowMessageBody, action.ShowMessageTitle, id);
            if (action.DigitalSignature != null)
            {
                LoadTaskActionDigitalSignatureInfo(action.DigitalSignature, db, id);
            }
            return actionid;
        }

        /// <summary>
        /// Inserts one service. The optional persistenceid links it to a persistence entry. Mode,
        /// status and type are stored as strings and hashes as string values, or null. Anomalies
        /// and description lines are then stored as separate string rows.
        /// </summary>
        private void LoadServiceItems(ServiceItem service, SQLiteDatabaseInterface db, int count, long? persistenceid = null)
        {
            if (service == null)
            {
                throw new ApplicationException("Invalid service");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertServiceItem(service.ItemId, service.PID, service.Arguments, service.descriptiveName, service.mode.ToString(),
			            service.name, service.path, service.PathCertificateIssuer, service.PathCertificateSubject,
			            service.PathSignatureDescription, service.serviceDLL, service.ServiceDllCertificateIssuer,
			            service.ServiceDllCertificateSubject, service.ServiceDllSignatureDescription, service.startedAs,
			            service.status.ToString(), service.type.ToString(), (service.PathMd5Sum != null) ? service.PathMd5Sum.StringValue : null, (service.PathSha1Sum != null) ? service.PathSha1Sum.StringValue : null,
			            (service.PathSha256Sum != null) ? service.PathSha256Sum.StringValue : null, (service.ServiceDllMd5Sum != null) ? service.ServiceDllMd5Sum.StringValue : null, (service.ServiceDllSha1Sum != null) ? service.ServiceDllSha1Sum.StringValue : null, 
                        (service.ServiceDllSha256Sum != null) ? service.ServiceDllSha256Sum.StringValue : null, service.PathSignatureExists, service.PathSignatureVerified, service.ServiceDllSignatureExists,
			            service.ServiceDllSignatureVerified, null, persistenceid);

            if (service.DetectedAnomalies != null && service.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in service.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, serviceitemid:id);
                }
            }
            if (service.description != null && service.description.Count > 0)
            {
                foreach (string desc in service.description)
                {
                    // Description lines use their own owner column, so they can be read back
                    // separately from the anomalies tied to the same service.
                    db.InsertString(value:desc, descriptionserviceitemid: id);
                }
            }
        }

        /// <summary>
        /// Inserts a port seen as a top-level item, so both trailing owner arguments are null.
        /// Ports listed under a process go through InsertPort in LoadProcessItems with the process
        /// id in the last position.
        /// </summary>
        private void LoadPortItems(PortItem port, SQLiteDatabaseInterface db, int count)
        {
            if (port == null)
            {
                throw new ApplicationException("Invalid port");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }

            long id = db.InsertPort(port.ItemId, port.Pid, port.Process, port.Path, port.State.ToString(), port.CreationTime, port.LocalIP, port.LocalPort,
			            port.RemoteIP, port.RemotePort, port.Protocol.ToString(), null, null);
            if (port.DetectedAnomalies != null && port.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in port.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, portitemid:id);
                }
            }

        }

        /// <summary>
        /// Inserts one hook with two optional signature blocks, one for the hooked module and one
        /// for the hooking module. Each of the five fields per block becomes null when its block is
        /// missing, and then anomaly strings are added.
        /// </summary>
        private void LoadHookItems(HookItem hook, SQLiteDatabaseInterface db, int count)
        {
            if (hook == null)
            {
                throw new ApplicationException("Invalid hook");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertHookItem(hook.ItemId, hook.HookDescription, hook.HookedFunction, hook.HookedModule, hook.HookingModule, 
			                            hook.HookingAddress, (hook.DigitalSignatureHooked != null) ? hook.DigitalSignatureHooked.SignatureExists : null, 
			                            (hook.DigitalSignatureHooked != null) ? hook.DigitalSignatureHooked.SignatureVerified : null, 
			                            (hook.DigitalSignatureHooked) != null ? hook.DigitalSignatureHooked.Description : null, (hook.DigitalSignatureHooked != null) ? hook.DigitalSignatureHooked.CertificateIssuer : null, 
			                            (hook.DigitalSignatureHooked != null) ? hook.DigitalSignatureHooked.CertificateSubject : null, (hook.DigitalSignatureHooking != null) ? hook.DigitalSignatureHooking.SignatureExists : null, 
			                            (hook.DigitalSignatureHooking != null) ? hook.DigitalSignatureHooking.SignatureVerified : null, 
			                            (hook.DigitalSignatureHooking != null) ? hook.DigitalSignatureHooking.Description : null,
			                            (hook.DigitalSignatureHooking != null) ? hook.DigitalSignatureHooking.CertificateIssuer : null, 
			                            (hook.DigitalSignatureHooking != null) ? hook.DigitalSignatureHooking.CertificateSubject : null);
            if (hook.DetectedAnomalies != null && hook.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in hook.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, hookitemid:id);
                }
            }
        }

        /// <summary>
        /// Inserts one signature row for a task action, using the id the caller passes as its
        /// owner, and returns the new row id.
        /// </summary>
        private long LoadTaskActionDigitalSignatureInfo(Quarizo.Apollo.PEInfo.DigitalSignatureInfo digInfo, SQLiteDatabaseInterface db, long id)
        {
            if (digInfo == null)
            {
                throw new ApplicationException("Invalid digInfo");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }

            long diginfoid = db.InsertTaskActionDigitalSignatureInfo(digInfo.SignatureExists, digInfo.SignatureVerified, digInfo.Description, digInfo.CertificateIssuer, digInfo.CertificateSubject, id);
            return diginfoid;
        }

        /// <summary>
        /// Inserts one event-log record, then its anomaly strings and unformatted message parts.
        /// Each kind goes to its own owner column through a named argument.
        /// </summary>
        private void LoadEventLogItems(EventLogItem eventlog, SQLiteDatabaseInterface db, int count)
        {
            if (eventlog == null)
            {
                throw new ApplicationException("Invalid eventlog");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertEventLogitem(eventlog.ItemId, eventlog.Blob, eventlog.Category, eventlog.CategoryNum, eventlog.CorrelationActivityID, eventlog.CorrelationRelatedActivityId,
			                                    eventlog.EID, eventlog.ExecutionProcessId, eventlog.ExecutionThreadId, eventlog.GenTime, eventlog.Index, eventlog.Log, eventlog.Machine,
			                                    eventlog.Message, eventlog.Reserved, eventlog.Source, eventlog.Type, eventlog.User, eventlog.WriteTime, null);
            if (eventlog.DetectedAnomalies != null && eventlog.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in eventlog.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, eventlogitemid: id);
                }
            }
            if (eventlog.UnformattedMessage != null && eventlog.UnformattedMessage.Count > 0)
            {
                foreach (string unformatted in eventlog.UnformattedMessage)
                {
                    db.InsertString(value:unformatted, unformattedmessageeventlogitemid: id);
                }
            }
        }

        /// <summary>
        /// Inserts one registry value, optionally owned by a persistence entry, then its anomaly
        /// strings and its text values. Each group is tied through a different named owner column.
        /// </summary>
        private void LoadRegistryItems(RegistryItem registry, SQLiteDatabaseInterface db, int count, long? persistenceid = null)
        {
            if (registry == null)
            {
                throw new ApplicationException("Invalid registry");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long id = db.InsertRegistryItem(registry.ItemId, registry.Hive, registry.KeyPath, registry.Modified, registry.NumSubKey, registry.NumValues, registry.Path,
			                                    registry.ReportedLength, registry.Type.ToString(), registry.Username, registry.ValueName, registry.Value, null, persistenceid);
            if (registry.DetectedAnomalies != null && registry.DetectedAnomalies.Count > 0)
            {
                foreach(string anomaly in registry.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, registryitemid:id);
                }
            }
            if (registry.TextValues != null && registry.TextValues.Count > 0)
            {
                foreach(string text in registry.TextValues)
                {
                    db.InsertString(value: text, textvaluesregistryitemid: id);
                }
            }
        }

        /// <summary>
        /// Inserts one driver with its signature, hashes and dispatch entries. It then adds its
        /// device items, its PE information tagged with the driver id, its anomaly strings, and its
        /// extracted strings.
        /// </summary>
        private void LoadDriverItems(DriverItem driver, SQLiteDatabaseInterface db, int count)
        {
            if (driver == null)
            {
                throw new ApplicationException("Invalid driver");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }

            long id = db.InsertDriverItem(driver.ItemId, driver.CertificateIssuer, driver.CertificateSubject, driver.DriverName, (driver.Md5Sum != null) ? driver.Md5Sum.StringValue : null, 
			                            (driver.Sha1Sum != null) ? driver.Sha1Sum.StringValue : null, (driver.Sha256Sum != null) ? driver.Sha256Sum.StringValue : null, driver.SignatureDescription, 
			                            driver.SignatureExists, driver.SignatureVerified, driver.DriverInit, driver.DriverObjectAddress, driver.DriverStartIo, 
			                            driver.DriverUnload, driver.ImageBase, driver.ImageSize, driver.IrpMJCleanup, driver.IrpMJClose, 
			                            driver.IrpMJCreate, driver.IrpMJCreateMailslot, driver.IrpMJCreateNamedPipe, driver.IrpMJDeviceChange, driver.IrpMJDeviceControl, 
			                            driver.IrpMJDirectoryControl, driver.IrpMJFileSystemControl, driver.IrpMjFlushBuffers, driver.IrpMJInternalDeviceControl, driver.IrpMJLockControl, 
			                            driver.IrpMJPnp, driver.IrpMJPower, driver.IrpMJQueryInformation, driver.IrpMJQueryQuota, driver.IrpMJQuerySecurity,
			                            driver.IrpMJQueryVolumeInformation, driver.IrpMJRead, driver.IrpMJSetEa, driver.IrpMJSetInformation, driver.IrpMJSetQuota,
			                            driver.IrpMJSetSecurity, driver.IrpMJSetVolumeInformation, driver.IrpMJShutdown, driver.IrpMJSystemControl, driver.IrpMJWrite, 
			                            driver.IrpMYQueryEa, null);
            // DeviceItems is an array, so the emptiness check uses Length rather than Count.
            if (driver.DeviceItems != null && driver.DeviceItems.Length > 0)
            {
                foreach (DeviceItem device in driver.DeviceItems)
                {
                    LoadDeviceItem(device, db, id);
                }
            }
            if (driver.PEInfo != null)
            {
                // The second positional argument is the driver id, so the PE row gets a driver
                // owner and no file or memory-section owner.
                LoadPEInfo(driver.PEInfo, null, id);
            }
            if (driver.DetectedAnomalies != null && driver.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in driver.DetectedAnomalies)
                {
                    db.InsertString(value: anomaly, driveritemid: id);
                }
            }
            if (driver.Strings != null && driver.Strings.Count > 0)
            {
                foreach (string s in driver.Strings)
                {
                    // Putting id sixth ties these extracted strings to the driver through a
                    // different column from the anomalies above.
                    db.InsertString(s, null, null, null, null, id);
                }
            }
        }

        /// <summary>
        /// Inserts one device row under the given driver id and returns its new id.
        /// </summary>
        private long LoadDeviceItem(DeviceItem device, SQLiteDatabaseInterface db, long id)
        {
            if (device == null)
            {
                throw new ApplicationException("Invalid device");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long diginfoid = db.InsertDeviceItem(device.AttachedDeviceName, device.DriverName, device.AttachedDriverName, device.DeviceName, device.AttachedToDeviceName,
			                                        device.AttachedToDriverName, device.AttachedToDriverObject, device.DeviceObject, device.AttachedDeviceObject, device.AttachedDriverObject,
			                                        device.AttachedToDeviceObject, id);
            return diginfoid;
        }

        /// <summary>
        /// Reports progress with the partition count, where a null list counts as 0, before
        /// inserting the disk. Each partition then becomes its own row owned by the disk.
        /// </summary>
        private void LoadDiskItems(DiskItem disk, SQLiteDatabaseInterface db, int count)
        {
            if (disk == null)
            {
                throw new ApplicationException("Invalid disk");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }

            OnProgress(string.Format("Adding File with {0} partition infos", (disk.PartitionList != null) ? disk.PartitionList.Count : 0));
            long id = db.InsertDiskItem(disk.ItemId, disk.DiskName, disk.DiskSize, null);
            if (disk.PartitionList != null && disk.PartitionList.Count > 0)
            {
                foreach (DiskItem.PartitionInfo part in disk.PartitionList)
                {
                    LoadPartitionInfo(part, db, id);
                }
            }

        }

        /// <summary>
        /// Inserts one partition under the disk id, with the partition type stored as its string
        /// form, and returns the new row id.
        /// </summary>
        private long LoadPartitionInfo(Quarizo.Apollo.DiskItem.PartitionInfo partionInfo, SQLiteDatabaseInterface db, long id)
        {
            if (partionInfo == null)
            {
                throw new ApplicationException("Invalid partionInfo");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            long diginfoid = db.InsertPartitionInfo(partionInfo.ItemId, partionInfo.PartitionLength, partionInfo.PartitionNumber, partionInfo.PartitionOffset, partionInfo.PartitionType.ToString(), id);
            return diginfoid;
        }

        /// <summary>
        /// Inserts one file, optionally owned by a persistence entry. It then adds one row per
        /// alternate stream, its PE information and its extracted strings. This is the only Load*
        /// method whose progress report carries the running item count.
        /// </summary>
        private void LoadFileItems(FileItem file, SQLiteDatabaseInterface db, int count, long? persistenceid = null)
        {
            if (file == null)
            {
                throw new ApplicationException("Invalid file");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            OnProgress(string.Format("Adding File with {0} strings", (file.Strings != null) ? file.Strings.Count : 0), count);
            long fileiteminfoid = db.InsertFileItem(file.ItemId, file.DevicePath, file.FullPath, file.Drive, file.FilePath, 
			                                        file.FileName, file.FileExtension, file.SizeInBytes, file.Created, 
			                                        file.Modified, file.Accessed, file.Changed, file.FilenameCreated, 
			                                        file.FilenameModified, file.FilenameAccessed, file.FilenameChanged, 
			                                        file.FileAttributes.HasValue ? file.FileAttributes.ToString() : null, file.Username, file.INode, file.PeakEntropy, 
			                                        file.PeakCodeEntropy, file.SID, file.SIDType.HasValue ? file.SIDType.ToString() : null, (file.Md5Sum != null) ? file.Md5Sum.StringValue : null, 
			                                        (file.Sha1Sum != null) ? file.Sha1Sum.StringValue : null, (file.Sha256Sum != null) ? file.Sha256Sum.StringValue : null, 
			                                        null, persistenceid);
            // Every stream row carries the file's id, its size and name, and its three hashes as
            // string values, or null.
            if (file.Streams != null && file.Streams.Count > 0)
            {
                foreach (StreamItem stream in file.Streams)
                {
                    db.InsertFileStream(stream.SizeInBytes, stream.Name, (stream.Md5Sum != null) ? stream.Md5Sum.StringValue : null, 
                                        (stream.Sha1Sum != null) ? stream.Sha1Sum.StringValue : null, (stream.Sha256Sum != null) ? stream.Sha256Sum.StringValue : null, 
                                        fileiteminfoid);
                }
            }
            if (file.PEInfo != null)
            {
                // The fourth positional argument is the file id, so the PE row is linked to this
                // file only.
                LoadPEInfo(file.PEInfo, null, null, fileiteminfoid);
            }
            if (file.Strings != null && file.Strings.Count > 0)
            {
                foreach (string s in file.Strings)
                {
                    db.InsertString(value:s, fileiteminfoid:fileiteminfoid);
                }
            }
        }

        /// <summary>
        /// Inserts one process with its handles, ports, anomaly strings, extracted strings and
        /// memory sections. Sections that carry PE information get a PE row linked to the section.
        /// </summary>
        private void LoadProcessItems(ProcessItem process, SQLiteDatabaseInterface db, int count)
        {
            if (process == null)
            {
                throw new ApplicationException("Invalid process");
            }
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            // A process already in the database with the same pid, parent pid, name and start time
            // is skipped entirely, with a warning. None of its handles, ports, strings or sections
            // are inserted either.
            if (db.IsProcessDuplicated(process.Pid, process.ParentPid, process.Name, process.StartTime))
            {
                log.WarnFormat("Process {0} ({1}) has already been imported, and is being ignored to avoid duplicates.", process.Name, process.Pid);
                return;
            }
            long processid = db.InsertProcess(process.ItemId, process.Pid, process.ParentPid, process.UserOwner, process.Path, process.Name,
			                                    process.Arguments, process.StartTime, process.KernelTimeElapsed, process.UserTimeElapsed, process.Hidden,
			                                    process.SID, process.SecurityType.HasValue ? process.SecurityType.ToString() : null, null);
            if (process.HandleList != null && process.HandleList.Count > 0)
            {
                foreach (ProcessItem.Handle handle in process.HandleList)
                {
                    db.InsertHandle(handle.Name, handle.Index, handle.AccessMask,handle.ObjectAddress, handle.HandleCount, handle.PointerCount, handle.Type, 
                                        processid);
                }
            }
            if (process.PortList != null && process.PortList.Count > 0)
            {
                foreach (PortItem port in process.PortList)
                {
                    // Ports listed under a process pass the process id in the last position, which
                    // sets the process owner column rather than leaving both owners null.
                    db.InsertPort(port.ItemId, port.Pid, port.Process, port.Path, port.State.ToString(), port.CreationTime, port.LocalIP, port.LocalPort,
                        port.RemoteIP, port.RemotePort, port.Protocol.ToString(), null, processid);
                }
            }
            if (process.DetectedAnomalies != null && process.DetectedAnomalies.Count > 0)
            {
                foreach (string anomaly in process.DetectedAnomalies)
                {
                    db.InsertString(value:anomaly, processitemid:processid);
                }
            }
            if (process.Strings != null && process.Strings.Count > 0)
            {
                foreach (string str in process.Strings)
                {
                    // The process id in the eighth position stores these as the process's
                    // extracted strings, separate from the anomalies written through the named
                    // argument.
                    db.InsertString(str, null, null, null, null, null, null, processid);
                }
            }

            // now we need to add the memory sections
            if (process.SectionList != null && process.SectionList.Count > 0)
            {
                foreach (ProcessItem.MemorySection section in process.SectionList)
                {
                    // Each section's signature fields and four hash values are null when the
                    // matching block is missing. The returned section id becomes the owner of any
                    // PE information found in that section.
                    long sectionid = db.InsertMemorySection(section.Protection, section.RegionStart, section.RegionSize, section.Mapped, 
                                        section.RawFlags, section.Name, section.Injected, (section.DigitalSignature != null) ? section.DigitalSignature.SignatureExists : null ,
                                        (section.DigitalSignature != null) ? section.DigitalSignature.SignatureVerified : null, (section.DigitalSignature != null) ? section.DigitalSignature.Description : null,
                                        (section.DigitalSignature != null) ? section.DigitalSignature.CertificateIssuer : null, (section.DigitalSignature != null) ? section.DigitalSignature.CertificateSubject : null,
                                        (section.Md5Sum != null) ? section.Md5Sum.StringValue : null , (section.Sha1Sum != null) ? section.Sha1Sum.StringValue : null,
                                        (section.Sha256Sum != null) ? section.Sha256Sum.StringValue : null, (section.MemD5 != null) ? section.MemD5.StringValue : null, processid);
                    if(section.PEInfo != null)
                    {
                        LoadPEInfo(section.PEInfo, sectionid);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one PE header row and its children. It reads the database through GetDatabase
        /// rather than taking it as a parameter. The caller picks the owner by argument position:
        /// memory section second, driver third, file fourth. InsertPEInfo receives these in the
        /// order file, memory section, driver.
        /// </summary>
        private long LoadPEInfo(Quarizo.Apollo.PEInfo peinfo, long? memsectionId = null, long? driverid = null, long? fileId = null)
        {
            if (peinfo == null)
            {
                throw new ApplicationException("Invalid PEInfo");
            }
            SQLiteDatabaseInterface db = GetDatabase();
            if (!db.IsOpen)
            {
                throw new ApplicationException(string.Format("This database {0} is not open", db.ConnectionString));
            }
            // The typed null casts give each conditional a nullable result type. When the
            // subsystem, jump codes, checksum, exports, signature or sections block is missing,
            // the matching columns are stored as null.
            long peinfoId = db.InsertPEInfo(peinfo.Type.ToString(), (peinfo.Subsystem != null) ? peinfo.Subsystem.ToString() : (string)null,
                peinfo.BaseAddress, peinfo.PETimeStamp, peinfo.ExtraneousBytes, (peinfo.EpJumpCodes != null) ? peinfo.EpJumpCodes.Depth : (int?)null, (peinfo.EpJumpCodes != null) ? peinfo.EpJumpCodes.Opcodes : (string)null,
			    (peinfo.PEChecksum != null) ? peinfo.PEChecksum.PEFileRaw : (long?)null, (peinfo.PEChecksum != null) ? peinfo.PEChecksum.PEFileAPI : (long?)null, (peinfo.PEChecksum != null) ? peinfo.PEChecksum.PEComputedAPI : (long?)null,
			    (peinfo.Exports != null) ? peinfo.Exports.ExportsTimeStamp : (System.DateTime?)null, (peinfo.Exports != null) ? peinfo.Exports.NumberOfFunctions : (long?)null,
                (peinfo.Exports != null) ? peinfo.Exports.NumberOfNames : (long?)null, (peinfo.Exports != null) ? peinfo.Exports.DllName : null,
			    (peinfo.DigitalSignature != null) ? peinfo.DigitalSignature.SignatureExists : (bool?)null, (peinfo.DigitalSignature != null) ? peinfo.DigitalSignature.SignatureVerified : (bool?)null,
                (peinfo.DigitalSignature != null) ? peinfo.DigitalSignature.Description : null, (peinfo.DigitalSignature != null) ? peinfo.DigitalSignature.CertificateIssuer : null,
			    (peinfo.DigitalSignature != null) ? peinfo.DigitalSignature.CertificateSubject : null, (peinfo.Sections != null) ? peinfo.Sections.NumberOfSections : (int?)null,
			    (peinfo.Sections != null) ? peinfo.Sections.ActualNumberOfSections : (int?)null,
			    fileId, memsectionId, driverid);

            if(peinfo.Sections != null && peinfo.Sections.Sections != null && peinfo.Sections.Sections.Count > 0)
            {
                foreach(Quarizo.Apollo.PEInfo.Section s in peinfo.Sections.Sections)
                {
                    // The section type and detected characteristics are stored as strings. Entropy
                    // is stored as its average, or null when absent, and the returned id owns that
                    // section's signature key strings.
                    long sectionId = db.InsertSection(s.Name, s.Type.ToString(), s.SizeInBytes, s.DetectedCharacteristics.ToString(),
			                                            (s.Entropy != null) ? s.Entropy.AverageValue : (float?)null, peinfoId);
                    if(s.DetectedSignatureKeys != null && s.DetectedSignatureKeys.Count > 0)
                    {
                        foreach(string str in s.DetectedSignatureKeys)
                        {
                            db.InsertString(str, null, null, sectionId);
                        }
                    }
                }
            }
            if(peinfo.Exports != null && peinfo.Exports.ExportedFunctions != null && peinfo.Exports.ExportedFunctions.Count > 0)
            {
                foreach(string s in peinfo.Exports.ExportedFunctions)
                {
                    // With the PE id in the third position, these strings are stored as exported
                    // function names. Anomalies, just below, put the same id second, so the same
                    // id lands in a different owner column.
                    db.InsertString(s, null, peinfoId, null, null, null, null, null, null, null, null, null,
			                                                null, null, null, null, null, null, null, null, null, null, null, null, null,
			                                                null, null, null, null, null, null, null, null, null, null);
                }
            }
            if(peinfo.DetectedAnomalies != null && peinfo.DetectedAnomalies.Count > 0)
            {
                foreach(string str in peinfo.DetectedAnomalies)
                {
                    db.InsertString(str, peinfoId);
                }
            }
            if(peinfo.VersionInfoList != null && peinfo.VersionInfoList.Count > 0)
            {
                foreach(Quarizo.Apollo.PEInfo.VersionInfoItem vif in peinfo.VersionInfoList)
                {
                    db.InsertVersionInfo(vif.Language, vif.ProductName, vif.ProductVersion, vif.Comments, vif.CompanyName,
			                                    vif.FileDescription, vif.FileVersion, vif.InternalName, vif.LegalCopyright,
			                                    vif.OriginalFilename, peinfoId);
                }
            }
            if(peinfo.ResourceInfoList != null && peinfo.ResourceInfoList.Count > 0)
            {
                foreach(Quarizo.Apollo.PEInfo.ResourceInfoItem ri in peinfo.ResourceInfoList)
                {
                    db.InsertResourceInfo(ri.Name, ri.Type, ri.Size, ri.Language, ri.Data, peinfoId);
                }
            }
            if(peinfo.DetectedEntryPointSignature != null && peinfo.DetectedEntryPointSignature.Count > 0)
            {
                foreach(Quarizo.Apollo.PEInfo.EntryPointSignature eps in peinfo.DetectedEntryPointSignature)
                {
                    db.InsertEPSignature(eps.Name, eps.Type.ToString(), peinfoId);
                }
            }
            if(peinfo.ImportedModules != null && peinfo.ImportedModules.Count > 0)
            {
                foreach(Quarizo.Apollo.PEInfo.Module module in peinfo.ImportedModules)
                {
                    // Each imported module row records its declared function count. Its id then
                    // owns the module's imported function names.
                    long moduleId = db.InsertModule(module.Name, module.NumberOfFunctions, peinfoId);
                    if(module.ImportedFunctions != null && module.ImportedFunctions.Count > 0)
                    {
                        foreach(string fnc in module.ImportedFunctions)
                        {
                            // Empty or null function names are skipped, so the number of rows can
                            // be smaller than both the list size and NumberOfFunctions.
                            if(!string.IsNullOrEmpty(fnc))
                            {
                                db.InsertString(fnc, null, null, null, moduleId, null, null, null, null, null, null, null, null, null,
			                                                null, null, null, null, null, null, null, null, null, null, null,
			                                                null, null, null, null, null, null, null, null, null, null);
                            }
                        }
                    }
                }
            }

            return peinfoId;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Every loader here goes through this cast. A missing Database, or one that is not a
        /// SQLiteDatabaseInterface, throws ApplicationException before any transaction or insert is
        /// attempted.
        /// </summary>
        public SQLiteDatabaseInterface GetDatabase()
        {
            SQLiteDatabaseInterface db = Database as SQLiteDatabaseInterface;
            if (db == null)
            {
                throw new ApplicationException("Database is either missing or not the right type");
            }
            return db;
        }

        #endregion
    }
}
