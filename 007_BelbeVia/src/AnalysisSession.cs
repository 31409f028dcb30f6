using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BelbeVia
{
    /// <summary>
    /// The AnalysisSession is a class that handles the interaction between the different modules
    /// involved in the analysis process.  It is designed to be used by a consumer client at 
    /// a portal level, lending top-level access to the session data and core feature set.
    /// </summary>
    public class AnalysisSession : INotifyPropertyChanging, INotifyPropertyChanged, IDisposable, IProgressProvider, IFileLocationRequestor
    {
        /// <summary>
        /// Reference to the log component
        /// </summary>
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Indicates if this AnalysisSession supports requesting file location from the subscriber (default=true)
        /// </summary>
        private bool supportsFileLocationRequesting = true;


        /// <summary>
        /// Backing store for the Database.
        /// </summary>
        private IDatabaseInterfaceFactory databaseFactory;
        /// <summary>
        /// A factory object used to create database connections in this console.
        /// </summary>
        public IDatabaseInterfaceFactory DatabaseFactory
        {
            get { return databaseFactory; }
            set
            {
                // Like every setter in this class, notifications fire only on an actual change.
                // Interface values are compared by reference, so assigning the same instance
                // raises nothing.
                if (value != this.databaseFactory)
                {
                    this.OnPropertyChanging("DatabaseFactory");
                    this.databaseFactory = value;
                    this.OnPropertyChanged("DatabaseFactory");
                }
            }
        }

        /// <summary>
        /// Name for the directory holding collected audit information
        /// </summary>
        public static string AuditDirName = "Audits";
        /// <summary>
        /// Name of the directory on collected acquisitions
        /// </summary>
        public static string AcquisitionsDirName = "Acquisitions";
        /// <summary>
        /// Directory name used for an imported audit whose source directory has no name
        /// </summary>
        public static string WellKnownTimestamp = "00001122334455";
        /// <summary>
        /// Backing store for the AuditDataFactory
        /// </summary>
        private IAuditDataFactory auditDataFactory;
        /// <summary>
        /// A factory object used to create AuditDataLoader objects in this console.
        /// </summary>
        public IAuditDataFactory AuditDataFactory
        {
            get { return auditDataFactory; }
            set
            {
                if (value != this.auditDataFactory)
                {
                    this.OnPropertyChanging("AuditDataFactory");
                    this.auditDataFactory = value;
                    this.OnPropertyChanged("AuditDataFactory");
                }
            }
        }

        /// <summary>
        /// Backing store for the Database
        /// </summary>
        private IDatabaseInterface database;
        /// <summary>
        /// A Database Interface that allows interaction with the underlying data store.
        /// </summary>
        public IDatabaseInterface Database
        {
            get { return database; }
            set
            {
                if (value != this.database)
                {
                    this.OnPropertyChanging("Database");
                    this.database = value;
                    this.OnPropertyChanged("Database");
                }
            }
        }

        /// <summary>
        /// Backing store for the AuditInformation
        /// </summary>
        private IAuditInformation auditInformation;
        /// <summary>
        /// Provides access to session information about the analysis done of this system.
        /// </summary>
        public IAuditInformation AuditInformation
        {
            get { return auditInformation; }
            set
            {
                if (value != auditInformation)
                {
                    this.OnPropertyChanging("AuditInformation");
                    this.auditInformation = value;
                    this.OnPropertyChanged("AuditInformation");
                }
            }
        }

        /// <summary>
        /// Try to get the full path of an item referenced by relative path
        /// This will find the actual location in the session folder depending if the acquisition or audit phase of loading
        /// has been completed
        /// </summary>
        /// <param name="componentPath"></param>
        /// <returns></returns>
        public string GetLocationFullPath(string componentPath)
        {
            string retLocation = componentPath;
            if(!String.IsNullOrEmpty(retLocation) && !Path.IsPathRooted(retLocation))
            {
                // Relative paths are resolved against the folder holding the session file. With a
                // session at "C:\Cases\s.db", "Audits\x\f.xml" becomes "C:\Cases\Audits\x\f.xml".
                // Null, empty and already rooted paths come back unchanged.
                retLocation = Path.Combine(Path.GetDirectoryName(this.SessionLocation), componentPath);
                // If the session location is itself relative, the combined path is not rooted, and
                // an empty string is returned instead of a path relative to the working directory.
                if (!Path.IsPathRooted(retLocation))
                {
                    retLocation = String.Empty;
                }
            }

            return retLocation;
        }

        /// <summary>
        /// Create a relative path from one path to another.
        /// </summary>
        ///
        /// <exception cref="T:System.ArgumentNullException">
        ///		<para><paramref name="fromPath"/> is <see langword="null"/> or empty.</para>
        ///		<para>-or-</para>
		///		<para><paramref name="toPath"/> is <see langword="null"/> or empty.</para>
        ///	</exception>
        /// <param name="fromPath">The source path the output should be relative to.</param>
        /// <param name="toPath">The destination path.</param>
        /// <returns>The relative path or <paramref name="toPath"/> if the paths don't share the same scheme.</returns>
        /// <filterpriority>1</filterpriority>
        static public string MakeRelativePath(String fromPath, String toPath)
        {
            if (String.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
            if (String.IsNullOrEmpty(toPath)) throw new ArgumentNullException("toPath");

            // Both arguments must be absolute. The Uri constructor throws UriFormatException for a
            // relative path string.
            Uri relRoot = new Uri(fromPath);
            Uri pathRoot = new Uri(toPath);

            if (relRoot.Scheme != pathRoot.Scheme)
            {
                // Cannot make relative path, for example, from a file:// to http:// url
                return toPath;
            }

            // A fromPath without a trailing separator is treated as a file, so its last segment
            // appears in the result. From "C:\a\b" to "C:\a\b\c\d.txt" gives "b\c\d.txt", while
            // from "C:\a\b\" it gives "c\d.txt".
            Uri relativeUri = relRoot.MakeRelativeUri(pathRoot);
            // Uri output is percent-escaped, for example a space as %20. It is unescaped so the
            // result can be used as a file path.
            string relativePath = Uri.UnescapeDataString(relativeUri.ToString());

            if (pathRoot.Scheme.ToUpperInvariant() == "FILE")
            {
                // Uri separators are forward slashes. For file paths they are turned back into the
                // platform separator.
                relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            return relativePath;
        }

        #region Session File Management
        /// <summary>
        /// Backing store for the SessionLocation
        /// </summary>
        private string sessionLocation;
        /// <summary>
        /// The path/filename of the current Analysis Session
        /// </summary>
        public string SessionLocation
        {
            get { return sessionLocation; }
            set
            {
                if (value != this.sessionLocation)
                {
                    this.OnPropertyChanging("SessionLocation");
                    this.sessionLocation = value;
                    this.OnPropertyChanged("SessionLocation");
                }
            }
        }

        /// <summary>
        /// Backing store for the IsOpen flag.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// Indicates if this Analysis Session is open.
        /// </summary>
        public bool IsOpen
        {
            get { return this.isOpen; }
            set
            {
                if (value != this.isOpen)
                {
                    this.OnPropertyChanging("IsOpen");
                    this.isOpen = value;
                    this.OnPropertyChanged("IsOpen");
                }
            }
        }

        /// <summary>
        /// Create a new analysis session
        /// </summary>
        /// <param name="sessionLocation">Path and filename of the new analysis session to create</param>
        /// <returns>Newly created AnalysisSession object</returns>
        public static AnalysisSession Create(string sessionLocation)
        {
            // Create only checks the path and sets state. It does not touch the disk; the session
            // file is opened later by the database on load.
            string path = sessionLocation;
            if (string.IsNullOrEmpty(path))
            {
                throw new ApplicationException("Cannot create analysis session: path/filename is empty.");
            }

            // Otherwise, we're good to go.
            AnalysisSession analysisSession = new AnalysisSession();
            analysisSession.SessionLocation = path;
            analysisSession.IsOpen = true;

            log.DebugFormat("Created new Session at location: {0}", analysisSession.SessionLocation);
            return analysisSession;
        }

        /// <summary>
        /// Open an existing Analysis Session.
        /// </summary>
        /// <param name="sessionLocation">Path and filename of teh Analysis Session to open</param>
        /// <returns>Newly opened AnalysisSession object.</returns>
        /// <example>
        /// <code>
        /// AnalysisSession session = AnalysisSession.Open($$PATH_TO_YOUR_SESSION$$);
        /// Console.WriteLine($$AN_ITEM_FROM_YOUR_SESSION$$);
        /// </code>
        /// </example>
        public static AnalysisSession Open(string sessionLocation)
        {
            // Unlike Create, Open requires the session file to exist already.
            if (String.IsNullOrEmpty(sessionLocation) || !File.Exists(sessionLocation))
            {
                throw new FileNotFoundException(String.Format("A Malware Analysis Session file was not found at \"{0}\".", sessionLocation), sessionLocation);
            }
            AnalysisSession analysisSession = new AnalysisSession();
            analysisSession.SessionLocation = sessionLocation;
            analysisSession.IsOpen = true;

            log.InfoFormat("Opening Session at location: {0}", analysisSession.SessionLocation);

            return analysisSession;
        }

        /// <summary>
        /// Backing store for the IsLoaded
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Indicates if this session is fully loaded
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
            set
            {
                if (value != isLoaded)
                {
                    this.OnPropertyChanging("IsLoaded");
                    isLoaded = value;
                    this.OnPropertyChanged("IsLoaded");
                }
            }
        }

        /// <summary>
        /// Figure out the path where acquisitions will be stored based on the session path
        /// </summary>
        /// <returns></returns>
        string GetSessionAcquisitionLocation()
        {
            // Acquisitions go in a folder beside the session file. An empty string is returned
            // when the session location is not rooted.
            string acqPath = Path.Combine(Path.GetDirectoryName(this.SessionLocation), AcquisitionsDirName);
            if (!Path.IsPathRooted(acqPath))
            {
                acqPath = String.Empty;
            }
            return acqPath;
        }

        /// <summary>
        /// Load this Analysis Session from an existing set of Audit data.
        /// </summary>
        /// <param name="dbFactory">Database Interface Factory used by this component to create a database.</param>
        /// <param name="dataFactory">AuditData Factory used by this component to create an AuditData Loader.</param>
        public void LoadFromAuditLocation(string location, IDatabaseInterfaceFactory dbFactory, IAuditDataFactory dataFactory,
            SourceAuditHandlingMethod auditHandling)
        {
            this.DatabaseFactory = dbFactory;
            this.AuditDataFactory = dataFactory;
            this.LoadFromAuditLocation(location, auditHandling);
        }

        /// <summary>
        /// Load this Analysis Session from existing Audit Data using preassigned DatabaseFactory and AuditDataFactory objects.
        /// </summary>
        public void LoadFromAuditLocation(string location, SourceAuditHandlingMethod auditHandling)
        {
            // No image location is available on this path, so null is passed through.
            this.LoadFromAuditLocation(location, null, this.GetSessionAcquisitionLocation(), auditHandling);
        }

        /// <summary>
        /// Load this Analysis Session from existing Audit Data using preassigned DatabaseFactory and AuditDataFactory objects.
        /// </summary>
        public void LoadFromAuditLocation(string location, string imglocation, string acqlocation, SourceAuditHandlingMethod auditHandling)
        {
            if (!IsOpen)
            {
                throw new ApplicationException("Cannot load an unopened Analysis Session");
            }
            if (null == DatabaseFactory)
            {
                throw new ApplicationException("Cannot create a Database without an IDatabaseInterfaceFactory");
            }
            if (null == AuditDataFactory)
            {
                throw new ApplicationException("Cannot create a Database without an IAnalysisDataLoaderFactory");
            }

            string currentLocation = location;

            // Any other handling method loads the audit from its given location.
            if ((auditHandling == SourceAuditHandlingMethod.Move) ||
                (auditHandling == SourceAuditHandlingMethod.Copy))
            {
                string slimSessionDir = Path.GetFullPath(Path.GetDirectoryName(this.SessionLocation));
                // Audits already inside the session directory are loaded where they are, with no
                // move or copy. The test is a case-insensitive prefix match on full paths, so
                // "c:\cases\audits\x" under a session at "C:\Cases\s.db" counts as inside.
                if (!Path.GetFullPath(location).StartsWith(slimSessionDir, StringComparison.CurrentCultureIgnoreCase))
                {
                    DirectoryInfo auditInfo = new DirectoryInfo(location);
                    // If the source directory has no name, WellKnownTimestamp is used as the
                    // target folder name, so the audit still gets a subfolder under Audits.
                    string sourceDir = string.IsNullOrEmpty(auditInfo.Name) ? WellKnownTimestamp : auditInfo.Name;
                    string SessionAuditPath = Path.Combine(Path.GetDirectoryName(this.SessionLocation), AuditDirName, sourceDir);
                    // CreateDirectory also creates the Audits folder when it is missing.
                    if (!Directory.Exists(SessionAuditPath))
                    {
                        Directory.CreateDirectory(SessionAuditPath);
                    }

                    // Only the top-level files of the audit directory are moved or copied.
                    // Subdirectories stay behind and are not loaded from the new location.
                    foreach (var fileItem in auditInfo.EnumerateFiles())
                    {
                        if (auditHandling == SourceAuditHandlingMethod.Move)
                        {
                            // FileInfo.MoveTo throws if the destination file already exists, and
                            // the catch below does not cover this step. Only the copy branch
                            // overwrites.
                            fileItem.MoveTo(Path.Combine(SessionAuditPath, fileItem.Name));
                        }
                        else
                        {
                            fileItem.CopyTo(Path.Combine(SessionAuditPath, fileItem.Name), true);
                        }
                    }
                    // From here on the loader reads from the session's copy. The original location
                    // is only used for the folder name.
                    currentLocation = SessionAuditPath;
                }
            }

            // An empty or missing currentLocation makes Directory.GetFiles throw here, before
            // progress starts and outside the try block.
            string[] files = Directory.GetFiles(currentLocation);

            InitializeProgressData();
            // Temporary total, replaced once the module map is known.
            this.ProgressData.TotalCount = files.Length;
            // The load is cancellable: Cancel stops it before its next module.
            this.AllowsCancel = true;
            this.StartProgress();
            
            // Cleared before the database is replaced so observers see the session as unloaded
            // while it loads.
            this.IsLoaded = false;
            try
            {
                IDatabaseInterface database = this.DatabaseFactory.GetDatabaseInterface();
                // Load opens the same file without the second argument. The two paths open the
                // database differently.
                database.Open(this.SessionLocation, true);
                this.Database = database;

                // Create an AnalysisDataLoader
                using (IAuditDataLoader loader = this.AuditDataFactory.GetAuditDataLoader())
                {
                    loader.DatabaseInterface = database;
                    loader.Progress += this.OnProgress;

                    this.AuditInformation = this.AuditDataFactory.GetAuditInformationFromAuditLocation(currentLocation, imglocation, acqlocation,
                        this.SessionLocation, auditHandling);
                    // Without audit information or a module map there is nothing to load. Progress
                    // ends as errored and IsLoaded stays false. Returning inside the using block
                    // still disposes the loader.
                    if (null == AuditInformation || null== AuditInformation.AuditModules)
                    {
                        this.FinishProgress(false, new ApplicationException(string.Format("Unable to properly load the audit at {0}",
                            currentLocation)));
                        return;
                    }
                    // Each entry in AuditModules counts for two progress steps, one for its audit
                    // file and one for its issues file. Three entries give a TotalCount of 6. This
                    // replaces the file count set before the loader was created.
                    this.ProgressData.TotalCount = AuditInformation.AuditModules.Values.Count*2;

                    long loadedFiles = 0;
                    long loadedIssues = 0;
                    AuditIssues allIssues = new AuditIssues();
                    List<SessionAuditModule> w32scriptPersist = new List<SessionAuditModule>();
                    List<SessionAuditModule> otherFiles = new List<SessionAuditModule>();
                    List<SessionAuditModule> systemRestoreFiles = new List<SessionAuditModule>();

                    foreach (List<SessionAuditModule> modules in AuditInformation.AuditModules.Values)
                    {
                        foreach (SessionAuditModule module in modules)
                        {
                            switch (module.Generator)
                            {
                                case @"w32scripting-persistence":
                                    w32scriptPersist.Add(module);
                                    break;
                                case @"w32prefetch":
                                case @"w32systemrestore":
                                case @"w32processes-memory":
                                    systemRestoreFiles.Add(module);
                                    break;
                                default:
                                    otherFiles.Add(module);
                                    break;
                            }
                        }

                    }

                    // The load order is fixed here: "w32scripting-persistence" modules first, then
                    // every generator not named in the switch, then "w32prefetch",
                    // "w32systemrestore" and "w32processes-memory" last. Swapping these two
                    // AddRange calls changes the order in which the loader receives modules.
                    otherFiles.AddRange(systemRestoreFiles);
                    w32scriptPersist.AddRange(otherFiles);


                    foreach (SessionAuditModule module in  w32scriptPersist)
                    {
                        // Cancellation is checked only between modules, never during a single
                        // LoadAuditFile call. Passing this.Cancelled (true here) marks progress as
                        // Cancelled. Modules loaded before this point stay in the database, and
                        // IsLoaded stays false.
                        if (this.Cancelled)
                        {
                            this.FinishProgress(this.Cancelled, null);
                            return;
                        }

                        

                        if (module != null)
                        {
                            // Suppressed modules add no progress steps. CompletedCount can
                            // therefore end below TotalCount.
                            if (module.SuppressAudit)
                            {
                                continue;
                            }


                            if (!String.IsNullOrEmpty(module.AuditFileLocation))
                            {
                                this.UpdateProgress(string.Format("Loading Audit Data from {0}", module.AuditFileLocation), true);
                                long auditCount = loader.LoadAuditFile(module.AuditFileLocation, module.Generator);
                                // A count of zero records nothing: no item count and no issue.
                                // Only a negative count is treated as a parse failure.
                                if (auditCount > 0)
                                {
                                    module.AuditItemsCount = auditCount;
                                    loadedFiles++;
                                }
                                else if (auditCount < 0)
                                {
                                    // A parse failure becomes an Error issue with code "9998" and
                                    // a zero item count. It is appended to any issues the module
                                    // already holds rather than replacing them.
                                    AuditIssue loadIssue = new AuditIssue(AuditIssueLevel.Error, "Parsing error.", 0) { Context = "", ContextSummary = "There was an issue parsing the collected data." };
                                    loadIssue.Number = 9998;
                                    loadIssue.Code = "9998";
                                    loadIssue.Summary = loadIssue.ContextSummary;
                                    if (module.Issues != null)
                                    {
                                        module.Issues.Add(loadIssue);
                                    }
                                    else
                                    {
                                        module.Issues = new AuditIssues();
                                        module.Issues.Add(loadIssue);
                                    }
                                    allIssues.AddRange(module.Issues);
                                    loadedIssues++;
                                    module.HasIssues = true;
                                    module.AuditItemsCount = 0;
                                }
                            }

                            if (!String.IsNullOrEmpty(module.IssuesFileLocation))
                            {
                                this.UpdateProgress(string.Format("Loading Issues Data from {0}", module.IssuesFileLocation), true);
                                AuditIssues issues = loader.LoadIssuesFile(module.IssuesFileLocation, module.Generator);
                                // A null result from LoadIssuesFile leaves module.Issues
                                // unchanged. The progress step for the issues file was already
                                // counted above.
                                if (null != issues)
                                {
                                    if (null != module.Issues)
                                    {
                                        module.Issues.AddRange(issues);
                                    }
                                    else
                                    {
                                        module.Issues = issues;
                                    }
                                    allIssues.AddRange(module.Issues);
                                    loadedIssues++;
                                }
                            }

                            // The limit is strictly greater than 1,000,000 and applies only to the
                            // two registry generators. A registry audit of exactly 1,000,000 items
                            // gets no issue. The item count set above is kept, and the data stays
                            // loaded.
                            if (module.AuditItemsCount > 1000000
                                && (module.Generator == "w32registryapi" || module.Generator == "w32registryraw"))
                            {
                                // Error issue with code "9999". It is added alongside any parse or
                                // file issues the module already has.
                                AuditIssue tooManyIssue = new AuditIssue(AuditIssueLevel.Error, "This registry audit contained too many items to be displayed.", 0);
                                tooManyIssue.Context = "";
                                tooManyIssue.ContextSummary = "Registry tree could not be constructed due to the high number of records.";
                                tooManyIssue.Number = 9999;
                                tooManyIssue.Code = "9999";                            
                                tooManyIssue.Level = AuditIssueLevel.Error;
                                if (module.Issues != null)
                                {
                                    module.Issues.Add(tooManyIssue);
                                }
                                else
                                {
                                    module.Issues = new AuditIssues();
                                    module.Issues.Add(tooManyIssue);
                                }
                                allIssues.AddRange(module.Issues);
                                loadedIssues++;
                                module.HasIssues = true;
                            }
                        }
                    }

                    // The collected issues are attached before LoadAuditInformation so the loader
                    // receives them together with the audit information.
                    AuditInformation.Issues = allIssues;

                    loader.LoadAuditInformation(this.AuditInformation);

                    loader.LoadAuditAlerts(this.AuditInformation);
                }

                this.IsLoaded = true;
            }
            catch (Exception ex)
            {
                this.IsLoaded = false;
                this.FinishProgress(false, ex);
            }
        }

        /// <summary>
        /// Run a collection script and immediately load the audit data results into this analysis session
        /// </summary>
        /// <param name="script">The script to run</param>
        /// <param name="dbFactory">Database Interface Factory used by this component to create a database.</param>
        /// <param name="dataFactory">AuditData Factory used by this component to create an AuditData Loader.</param>
        public void RunScriptAndLoadAudit(IScriptAdapter script, IDatabaseInterfaceFactory dbFactory, IAuditDataFactory dataFactory, SourceAuditHandlingMethod auditHandling)
        {
            this.DatabaseFactory = dbFactory;
            this.AuditDataFactory = dataFactory;
            this.RunScriptAndLoadAudit(script, auditHandling);
        }

        /// <summary>
        /// Run a collection script and immediately load the audit data results into this analysis session
        /// </summary>
        /// <param name="script">The script to run</param>
        public void RunScriptAndLoadAudit(IScriptAdapter script, SourceAuditHandlingMethod auditHandling)
        {
            if (!IsOpen)
            {
                throw new ApplicationException("Cannot load an unopened Analysis Session");
            }
            if (null == DatabaseFactory)
            {
                throw new ApplicationException("Cannot create a Database without an IDatabaseInterfaceFactory");
            }
            if (null == AuditDataFactory)
            {
                throw new ApplicationException("Cannot create a Database without an IAnalysisDataLoaderFactory");
            }
            if (null == script)
            {
                throw new ApplicationException("Requires a script to run and load an audit");
            }

            this.InitializeProgressData();
            // Starting total only. OnProgress(sender, args) copies TotalCount from the delegator's
            // progress once it reports.
            this.ProgressData.TotalCount = 10;
            this.StartProgress();

            this.IsLoaded = false;

            try
            {
                MemoryzeDelegator memDelegator = new MemoryzeDelegator();
                // The collection script is written as Script.xml beside the session file. An
                // existing file of that name is handed to CreateScriptFile as the same path.
                memDelegator.ScriptLocation = script.CreateScriptFile(this.AuditDataFactory.GetDataUtility(), Path.Combine(Path.GetDirectoryName(SessionLocation), @"Script.xml"));
                // The script will create its own timestamped directory within the audits subfolder
                string auditLocation = Path.Combine(Path.GetDirectoryName(SessionLocation), AuditDirName);
                if (!Directory.Exists(auditLocation))
                {
                    Directory.CreateDirectory(auditLocation);
                }
                memDelegator.BaseDirectory = auditLocation;

                memDelegator.Progress += this.OnProgress;

                // This sets the remainder of the MemoryzeDelegator properties and runs the audit
                memDelegator.RunAudit();

                // A cancelled run skips the error check and the load. Progress is finished as
                // Cancelled.
                if (memDelegator.Cancelled)
                {
                    this.FinishProgress(true, null);
                }
                else
                {
                    // check the return code and throw an exception if we get an error code.
                    memDelegator.CheckErrorCondition();
                    // load that audit
                    // LoadFromAuditLocation sets IsLoaded from its own outcome, so a failed or
                    // cancelled load is not reported as loaded.
                    LoadFromAuditLocation(memDelegator.OutputDirectory, script.ImageLocation, this.GetSessionAcquisitionLocation(), auditHandling);
                }
            }
            catch (Exception ex)
            {
                this.IsLoaded = false;
                this.FinishProgress(false, ex);
            }
        }


        /// <summary>
        /// Load this Analysis Session from an existing data source in this Console.
        /// </summary>
        /// <param name="dbFactory">Database Interface Factory used by this component to create a database.</param>
        /// <param name="dataFactory">AuditData Factory used by this component to create an AuditData Loader.</param>
        public void Load(IDatabaseInterfaceFactory dbFactory, IAuditDataFactory dataFactory)
        {
            this.DatabaseFactory = dbFactory;
            this.AuditDataFactory = dataFactory;
            this.Load();
        }

        /// <summary>
        /// Load this Analysis Session from an existing data source in this Console using predefined IDatabaseInterfaceFactory and
        /// IAuditDataFactory object.
        /// </summary>
        public void Load()
        {
            if (!IsOpen)
            {
                throw new ApplicationException("Cannot load an unopened Analysis Session");
            }
            if (null == DatabaseFactory)
            {
                throw new ApplicationException("Cannot create a Database without an IDatabaseInterfaceFactory");
            }
            if (null == AuditDataFactory)
            {
                throw new ApplicationException("Cannot create a Database without an IAnalysisDataLoaderFactory");
            }

            InitializeProgressData();
            // Loading from an existing session has no countable steps. Progress only reports
            // descriptions and the final state.
            this.ProgressData.TotalCount = 0;
            this.StartProgress();

            this.IsLoaded = false;
            try
            {
                // Get a connection to the DatabaseFactory
                IDatabaseInterface database = this.DatabaseFactory.GetDatabaseInterface();
                database.Open(this.SessionLocation);
                this.Database = database;
                // A version mismatch is fatal unless the database supports upgrade. After an
                // upgrade the version is checked again, so an upgrade that reports success but
                // leaves the wrong version still fails.
                if (!database.IsExpectedVersion)
                {
                    if (!database.SupportsUpgrade)
                    {
                        throw new ApplicationException(string.Format("This Analysis session was created with a version ({0}) that is not compatible with this version.  Please reimport your Audit Data into a new Analysis Session.", database.Version));
                    }
                    this.ProgressData.Description = string.Format("Attempting to upgrade your Analysis Session.  This may take a few minutes...");
                    // Raised before the upgrade so subscribers see the description during a
                    // possibly long call.
                    this.OnProgress();
                    bool upgraded = database.Upgrade();
                    if ((!upgraded)  || (!database.IsExpectedVersion))
                    {
                        throw new ApplicationException(string.Format("Upgrade Failed: This Analysis session may have been created with a version ({0}) that is not compatible with this version.  Please reimport your Audit Data into a new Analysis Session.", database.Version));
                    }

                }
                // Read the audit information from the database
                this.AuditInformation = this.AuditDataFactory.GetAuditInformationFromDatabase(this.database);

                this.IsLoaded = true;
            }
            catch (Exception ex)
            {
                this.IsLoaded = false;
                this.FinishProgress(false, ex);
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes this Analysis Session.
        /// </summary>
        public void Dispose()
        {
            // Dispose does nothing for a session that is not open, so calling it twice is
            // harmless.
            if (this.IsOpen)
            {
                this.Close();
            }
        }
        #endregion

        #region Session Opening

        /// <summary>
        /// Close this AnalysisSession
        /// </summary>
        public void Close()
        {
            // IsOpen is cleared only when a database has been assigned. A session created or
            // opened but never loaded stays open after Close.
            if(null != Database )
            {
                Database.Close();
                this.IsOpen = false;
            }
        }

        #endregion

        #region Property Chaining Overrides
        /// <summary>
        /// Reference to the PropertyChanging event list
        /// </summary>
        private PropertyChangingEventHandler PropertyChangingEvent;
        /// <summary>
        /// Notification of changing properties
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging
        {
            add { PropertyChangingEvent += value; }
            remove { PropertyChangingEvent -= value; }
        }
        /// <summary>
        /// OnPropertyChkanging
        /// </summary>
        /// <param name="property"></param>
        protected virtual void OnPropertyChanging(string property)
        {
            // Raising a null delegate would throw, so the event is raised only when there are
            // subscribers.
            if (null == PropertyChangingEvent) return;
            PropertyChangingEvent(this, new PropertyChangingEventArgs(property));
        }

        /// <summary>
        /// Reference to the PropertyChanged event list
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedEvent;
        /// <summary>
        /// Notification of changed properties
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { PropertyChangedEvent += value; }
            remove { PropertyChangedEvent -= value; }
        }
        /// <summary>
        /// OPropertyChanged
        /// </summary>
        /// <param name="property"></param>
        protected virtual void OnPropertyChanged(string property)
        {
            if (null == PropertyChangedEvent) return;
            PropertyChangedEvent(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        #region Progress Overrides

        /// <summary>
        /// Reset the progress data contained within this component
        /// </summary>
        protected virtual void InitializeProgressData()
        {
            this.ProgressData = new ProgressData()
            {
                Title = "Loading Analysis Session",
                Description = "Preparing Analysis Session for Loading",
                Exception = null,
                CompletedCount = 0,
                StartTime = DateTime.Now,
                State = ProgressState.Initialized,
                TotalCount = 0,
                RequiresVerbosity = false,
                CompletionTime = null
            };
            
        }
        /// <summary>
        /// Initialize the progress data and update progress data to indicate that processing is starting
        /// </summary>
        protected virtual void StartProgress()
        {
            // Expects ProgressData to be set already; a null value throws here. A progress record
            // left from an earlier run is replaced instead of reused.
            if(this.ProgressData.State != ProgressState.Initialized)
            {
                InitializeProgressData();
            }
            this.ProgressData.StartTime = DateTime.Now;
            this.ProgressData.CompletedCount = 0;
            this.ProgressData.State = ProgressState.Running;
            // Clears any earlier cancellation so it cannot stop the new run at its first check.
            this.Cancelled = false;
            this.OnProgress();
        }

        /// <summary>
        /// Update the progress with new data
        /// </summary>
        /// <param name="description">The new descriptive text</param>
        /// <param name="incrementCount">Indicates whether the count should be incremented by one</param>
        protected virtual void UpdateProgress(string description, bool incrementCount = false)
        {
            if(null == this.ProgressData)
            {
                this.InitializeProgressData();
            }
            this.ProgressData.Description = description;
            if(incrementCount)
            {
                this.ProgressData.CompletedCount++;
            }
            this.OnProgress();
        }


        /// <summary>
        /// Complete the progress 
        /// </summary>
        /// <param name="cancelled">Indicates if the result is complete or cancelled</param>
        /// <param name="ex">Indicates the exception that was trapped during the process (if any)</param>
        protected virtual void FinishProgress(bool cancelled, Exception ex)
        {
            if(null == this.ProgressData)
            {
                this.InitializeProgressData();
            }
            this.ProgressData.CompletionTime = DateTime.Now;
            // The completed count is forced to the total for every outcome, so a progress bar
            // shows full even on error or cancel.
            this.ProgressData.CompletedCount = this.ProgressData.TotalCount;
            this.ProgressData.Exception = ex;
            // Cancellation wins over an exception when both are given.
            if(cancelled)
            {
                this.ProgressData.State = ProgressState.Cancelled;
            }
            else if (null != ex)
            {
                this.ProgressData.State = ProgressState.Failed;
                this.ProgressData.Description = ex.Message;
                log.ErrorFormat("Error Encountered in Analysis Session Progress: {0}", ex.Message);
                log.Error(ex.StackTrace);
            
            }else
            {
                this.ProgressData.State = ProgressState.Completed;
            }
            this.OnProgress();
        }

        /// <summary>
        /// Backing field for the progress data.
        /// </summary>
        private ProgressData progressData;
        /// <summary>
        /// Reference to the progress data
        /// </summary>
        public ProgressData ProgressData
        {
            get { return this.progressData; }
            set
            {
                if (value != this.progressData)
                {
                    this.OnPropertyChanging("ProgressData");
                    this.progressData = value;
                    this.OnPropertyChanged("ProgressData");
                }
            }
        }

        /// <summary>
        /// Reference to the event list for this class
        /// </summary>
        private ProgressEventHandler ProgressEvent;
        /// <summary>
        /// Event for the subscription of progress changes
        /// </summary>
        public event ProgressEventHandler Progress
        {
            add { ProgressEvent += value; }
            remove { ProgressEvent -= value; }
        }

        /// <summary>
        /// Help function to notify the progress event of updated status chacking if the 
        /// progress event handler is null
        /// </summary>
        protected virtual void OnProgress()
        {
            OnProgress(this.ProgressData);
        }

        /// <summary>
        /// Help function to notify the progress event of updated status
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="args">Progress information</param>
        protected virtual void OnProgress(object sender, ProgressEventArgs args)
        {
            // Progress from the loader or the script delegator is copied into this session's
            // record instead of being forwarded as is. ProgressData must not be null here.
            this.ProgressData.Description = args.Progress.Description;
            this.ProgressData.CompletedCount = args.Progress.CompletedCount;
            this.ProgressData.TotalCount = args.Progress.TotalCount;
            // A child that errors or is cancelled finishes this session's progress too. Other
            // states are re-raised with this session as sender.
            if (args.Progress.State == ProgressState.Failed || args.Progress.State == ProgressState.Cancelled)
            {
                this.FinishProgress(args.Progress.State == ProgressState.Cancelled,args.Progress.Exception);
            }
            else
            {
                this.OnProgress(this.ProgressData);
            }
        }

        /// <summary>
        /// Notify progress with a progress argument
        /// </summary>
        /// <param name="progressData"></param>
        protected virtual void OnProgress(ProgressData progressData)
        {
            // Every progress update is logged at debug level, including each module description
            // during a load.
            log.Debug(progressData);
            if (null == ProgressEvent) return;
            ProgressEvent(this, new ProgressEventArgs(progressData));
        }


        /// <summary>
        /// Private backing file for the Cancel property
        /// </summary>
        private bool cancelled;
        /// <summary>
        /// Indicates if this component operation has been cancelled
        /// </summary>
        public bool Cancelled
        {
            get { return this.cancelled; }
            set
            {
                if (value != this.cancelled)
                {
                    this.OnPropertyChanging("Cancelled");
                    this.cancelled = value;
                    this.OnPropertyChanged("Cancelled");
                }
            }
        }

        /// <summary>
        /// Private backing file for AllowsCancel
        /// </summary>
        private bool allowsCancel;
        /// <summary>
        /// Indicates whether this operation can be cancelled by the underlying provider.
        /// </summary>
        public bool AllowsCancel
        {
            get { return this.allowsCancel; }
            set
            {
                if (value != this.allowsCancel)
                {
                    this.OnPropertyChanging("AllowsCancel");
                    this.allowsCancel = value;
                    this.OnPropertyChanged("AllowsCancel");
                }
            }
        }

        /// <summary>
        /// Cancel the current running operation.
        /// </summary>
        public virtual void Cancel()
        {
            // AllowsCancel is set when a load from an audit location starts; before that, Cancel has no effect.
            if (!this.AllowsCancel)
            {
                return;
            }
            if(null == this.ProgressData)
            {
                this.InitializeProgressData();
            }
            // Only flags the request. The load loop acts on it before its next module.
            this.ProgressData.State = ProgressState.Cancelling;
            this.Cancelled = true;            
        }
        #endregion

        #region File Location Requestor event
        /// <summary>
        /// Indicates if this AnalysisSession supports requests for file location
        /// </summary>
        public bool SupportsFileLocationRequesting
        {
            get
            {
                return this.supportsFileLocationRequesting;
            }
            set
            {
                if (value != this.supportsFileLocationRequesting)
                {
                    this.OnPropertyChanging("SupportsFileLocationRequesting");
                    this.supportsFileLocationRequesting = value;
                    this.OnPropertyChanged("SupportsFileLocationRequesting");
                }
            }
        }

        /// <summary>
        /// Reference to the Event list
        /// </summary>
        private FileLocationRequestEventHandler FileLocationRequestEvent;
        /// <summary>
        /// Event raised when the file location is requested (delegated by the consumer)
        /// </summary>
        public event FileLocationRequestEventHandler FileLocationRequested
        {
            add { FileLocationRequestEvent += value; }
            remove { FileLocationRequestEvent -= value; }
        }
        /// <summary>
        /// Sends the location request event 
        /// </summary>
        /// <param name="args"></param>
        public virtual void OnFileLocationRequest(FileLocationRequestEventArgs args)
        {
            // With no handler attached the request is dropped silently, and args comes back
            // unchanged.
            if (null == FileLocationRequestEvent) return;
            FileLocationRequestEvent(this, args);            
        }
        /// <summary>
        /// Register a class to handle this request
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        public virtual bool RegisterFileLocationRequestHandler(FileLocationRequestEventHandler handler)
        {
            // Only one handler is accepted through this method, and later requests return false.
            // Subscribing through the FileLocationRequested event directly skips this check.
            if(null != FileLocationRequestEvent )
            {
                // An event is already registered, refuse the request
                return false;
            }
            else
            {
                this.FileLocationRequested += handler;
                return true;
            }
            
        }
        #endregion
    }
}
