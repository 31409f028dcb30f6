/*
 * Builds a description of one audit session from a directory of audit result files or from an open
 * session database. The description covers the collection type, the audit, memory-image and
 * acquisitions locations, the audit modules grouped by generator, the issues and the IOC and EXD
 * triage alerts. UpdateFromAuditResultLocation sorts the directory's files by name, then parses
 * batch results, the manifest and script, hits, conditions and metadata JSON. It then reads the
 * XML schema of the remaining files to attach them to modules. UpdateFromDatabase reads the same
 * state back through IDatabaseInterface queries. Every setter raises change notifications, and
 * assigning Issues recomputes HasIssues.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using Quarizo;
using ElleRia.Utils;
using System.Xml;
using Quarizo.Model;
using BelbeVia;

namespace BelbeVia.Data.AuditData
{
    /// <summary>
    /// The parsing and loading methods write through the public properties rather than the fields,
    /// so bound listeners see each value change as it is filled in.
    /// </summary>
    public class AuditDataInformation : IAuditInformation, INotifyPropertyChanging, INotifyPropertyChanged
    {

        private CollectionType collectionType;
        private string auditLocation;
        private string memoryImageLocation;
        /// <summary>
        /// Evaluated when the instance is constructed, so a new instance already has an
        /// acquisitions location before any update method runs; UpdateFromAuditResultLocation
        /// replaces it only when an acquisitions path is supplied.
        /// </summary>
        private string acquisitionsLocation = BelbeVia.MemoryzeDelegator.GetBaseAcquisitionDirectory();
        private SessionAuditModules auditModules;
        private bool hasIssues;
        private AuditIssues issues;
        private List<Alert> iocAlerts;
        private List<Alert> exdAlerts;
        private string applianceUri;

        /// <summary>
        /// log4net logger named after the declaring type; the parsers below log failures through it
        /// and then continue with empty results instead of throwing.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		public CollectionType CollectionType
		{
			get
			{
				return this.collectionType;
			}
			set
			{
                // Assigning the value already held raises neither PropertyChanging nor
                // PropertyChanged; every setter in this class uses the same guard.
                if (value != this.collectionType)
				{
                    this.OnPropertyChanging("CollectionType");
                    this.collectionType = value;
                    this.OnPropertyChanged("CollectionType");
                }
			}
		}
		
		public string AuditLocation
		{
			get
			{
				return this.auditLocation;
			}
			set
			{
                if (value != this.auditLocation)
				{
                    this.OnPropertyChanging("AuditLocation");
                    this.auditLocation = value;
                    this.OnPropertyChanged("AuditLocation");
                }
			}
		}
		
		public string MemoryImageLocation
		{
			get
			{
				return this.memoryImageLocation;
			}
			set
			{
                    
                if (value != this.memoryImageLocation)
				{
                    this.OnPropertyChanging("MemoryImageLocation");
                    this.memoryImageLocation = value;
                    this.OnPropertyChanged("MemoryImageLocation");
                }
			}
		}

		public string AcquisitionsLocation
		{
			get { return this.acquisitionsLocation; }
			set
			{
               
                if (value != this.acquisitionsLocation)
				{
                    this.OnPropertyChanging("AcquisitionsLocation");
                    this.acquisitionsLocation = value;
                    this.OnPropertyChanged("AcquisitionsLocation");
                }
            }
        }
        
        public SessionAuditModules AuditModules
		{
			get
			{
				return this.auditModules;
			}
			set
			{
                if (value != this.auditModules)
				{
                    this.OnPropertyChanging("AuditModules");
                    this.auditModules = value;
                    this.OnPropertyChanged("AuditModules");
                }
			}
		}
		
		public bool HasIssues
		{
			get
			{
				return this.hasIssues;
			}
			set
			{
                if (value != this.hasIssues)
				{
                    this.OnPropertyChanging("HasIssues");
                    this.hasIssues = value;
                    this.OnPropertyChanged("HasIssues");
                }
			}
		}
		
		public AuditIssues Issues
		{
			get
			{
				return this.issues;
			}
			set
			{
                // Setting Issues goes through OnPropertyChanged, which for this property name also
                // recomputes HasIssues before listeners hear about Issues.
                if (value != this.issues)
				{
                    this.OnPropertyChanging("Issues");
                    this.issues = value;
                    this.OnPropertyChanged("Issues");
                }
			}
		}

        public List<Alert> IocAlerts
        {
            get
            {
                return this.iocAlerts;
            }
            set
            {
                if (value != this.iocAlerts)
                {
                    this.OnPropertyChanging("IocAlerts");
                    this.iocAlerts = value;
                    this.OnPropertyChanged("IocAlerts");
                }
            }
        }

        public List<Alert> ExdAlerts
        {
            get
            {
                return this.exdAlerts;
            }
            set
            {
                if (value != this.exdAlerts)
                {
                    this.OnPropertyChanging("ExdAlerts");
                    this.exdAlerts = value;
                    this.OnPropertyChanged("ExdAlerts");
                }
            }
        }

        public string ApplianceUri
        {
            get
            {
                return this.applianceUri;
            }
            set
            {
                if (value != this.applianceUri)
                {
                    this.OnPropertyChanging("ApplianceUri");
                    this.applianceUri = value;
                    this.OnPropertyChanged("ApplianceUri");
                }
            }
        }
		

        protected virtual void OnIssuesChanged()
        {
            // A null Issues collection and an empty one both give false. Adding items to the same
            // AuditIssues instance does not rerun this; only assigning a different value to Issues
            // does.
            this.HasIssues = (this.Issues != null) ? this.Issues.Count > 0 : false;
        }


        //#
        //#PARSER METHODS
        //#

        /// <summary>
        /// Initializes a session from the given audit results location
        /// </summary>
        /// <param name="location"></param>
        public void UpdateFromAuditResultLocation(String location)
        {
            // Passes no memory image, acquisitions or session path, and keeps the audit location
            // exactly as given.
            this.UpdateFromAuditResultLocation(location, null, null, null, SourceAuditHandlingMethod.UseOriginalLocation);
        }

        public void UpdateFromAuditResultLocation(String location, String memlocation, String acqlocation, String sessionLocation, SourceAuditHandlingMethod auditHandling)
        {
            // A null, empty or nonexistent path throws FileNotFoundException with the path as its
            // message before any property is touched.
            if (String.IsNullOrEmpty(location) || !System.IO.Directory.Exists(location))
            {
                throw new System.IO.FileNotFoundException(location);
            }
            // Only the top level of the directory is listed. A folder that holds nothing but
            // subdirectories therefore counts as empty and throws ApplicationException.
            string[] files = System.IO.Directory.GetFiles(location);
            if (files == null || files.Length <= 0)
            {
                throw new System.ApplicationException(String.Format("Audit location \"{0}\" does not contain any files", location));
            }
            // The existence checks above ran on the path as passed. For Copy and Move the stored
            // AuditLocation becomes relative to sessionLocation; any other handling method keeps
            // it unchanged.
            if (auditHandling == SourceAuditHandlingMethod.Copy || auditHandling == SourceAuditHandlingMethod.Move)
            {
                location = BelbeVia.AnalysisSession.MakeRelativePath(sessionLocation, location);
            }
            this.AuditLocation = location;
            if (!String.IsNullOrEmpty(acqlocation))
            {
                // Made relative to sessionLocation whatever the handling method, but only when an
                // acquisitions path is supplied; otherwise the value from construction stays.
                this.AcquisitionsLocation = BelbeVia.AnalysisSession.MakeRelativePath(sessionLocation, acqlocation);
            }

            string manifestfile = null;
            string scriptfile = null;
            string metadatafile = null;
            string hitsfile = null;
            string threatsfile = null;
            string conditionsfile = null;
            //detect important files:
            foreach (string file in files)
            {
                // Matching is by substring on the lower-cased file name, in this else-if order. A
                // name that fits several patterns lands in the first branch that fits it. When
                // several files fit one pattern, the last file listed wins, because each match
                // overwrites the variable.
                string filename = System.IO.Path.GetFileName(file).ToLower();
                if (filename.Contains("batchresults"))
                {
                    // A batch results file whose name also contains "issue" feeds Issues. Any
                    // other batch results file replaces AuditModules and marks the collection as
                    // v1.
                    if (filename.Contains("issue"))
                    {
                        //issues file for old cases
                        this.Issues = ParseAuditIssuesFromIssuesLocation(file);
                    }
                    else
                    {
                        this.AuditModules = InitializeModulesFromBatchResultLocation(file);
                        this.CollectionType = CollectionType.RedlineSessionAudit_v1;
                    }
                }
                else if (filename.Contains("manifest.json") || (filename.ToUpper().StartsWith("_MANIFEST") && filename.ToUpper().EndsWith(".JSON")))
                {
                    manifestfile = file;
                }
                else if (filename.Contains("metadata.json"))
                {
                    metadatafile = file;
                }
                else if (filename.Contains("hits.json"))
                {
                    hitsfile = file;
                }
                else if (filename.Contains("conditions.json"))
                {
                    conditionsfile = file;
                }
                else if (filename.Contains("threats.json"))
                {
                    threatsfile = file;
                }
                else if (filename.Contains("script.xml"))
                {
                    scriptfile = file;
                }
            }

            // The v2 layout needs both a manifest and a script file. When it is found, it
            // overrides any modules and v1 type taken from a batch results file. Its issues also
            // replace any issues read from a batch results issue file.
            if (!String.IsNullOrEmpty(manifestfile) && !String.IsNullOrEmpty(scriptfile))
            {
                this.Issues = ParseAuditIssuesFromManifestLocation(manifestfile);
                this.AuditModules = this.InitializeAuditModulesFromManifestLocation(manifestfile, scriptfile);
                this.CollectionType = CollectionType.RedlineSessionAudit_v2;
            }

            // Hits are parsed together with conditions, and the threats file is optional. Without
            // both hits and conditions, alerts come from the metadata file instead, whose path
            // stays null if no metadata file was seen.
            if (!String.IsNullOrEmpty(hitsfile) && !String.IsNullOrEmpty(conditionsfile))
            {
                this.ParseTriageAlertsFromHitsLocation(hitsfile, conditionsfile, threatsfile);
            }
            else
            {
                this.ParseTriageAlertsFromMetadataLocation(metadatafile);
            }

            // Runs whichever alert path was taken, so the appliance address is read from the
            // metadata file in both cases.
            this.ParseNonAlertsMetadata(metadatafile);

            if (this.AuditModules == null)
            {
                // The second pass below adds to and indexes AuditModules, so it must exist even
                // when neither batch results nor manifest produced modules.
                this.AuditModules = new SessionAuditModules();
            }

            string memoryfilename = null;
            // The manifest is parsed again here, for matching issue files to modules and for
            // finding the memory acquisition entry further down.
            ManifestInfo manifest = JsonParser.ParseManifest(manifestfile);
            IDataUtility datautility = AuditDataLoader.AuditDataFactory.GetDataUtility();
            foreach (string file in files)
            {
                string lcfile = file.ToLower();
                // Recorded before the ignore check, because IsFileIgnored drops .dd and .img
                // files. Only the first such file in listing order is kept as the fallback memory
                // image.
                if (String.IsNullOrEmpty(memoryfilename) && (lcfile.EndsWith(".dd") || lcfile.EndsWith(".img")))
                {
                    memoryfilename = file;
                }

                if (IsFileIgnored(file))
                {
                    continue;
                }

                // Returns null when the file is missing or its schema can't be read, "issues" for
                // an issue list, and otherwise the generator name found in the file.
                string generator = DetectGeneratorFromSchema(file);
                if (!String.IsNullOrEmpty(generator))
                {
                    if (generator == "issues")
                    {
                        //file is an issues file, figure out the module it corresponds to
                        if (this.CollectionType == CollectionType.RedlineSessionAudit_v2 && manifest != null)
                        {
                            //use manifest to figure out which issues belong to this module
                            foreach (KeyValuePair<string, AuditFileInfo> kvp in manifest.AuditFilesInfo)
                            {
                                if (file.Contains(kvp.Key) && this.AuditModules.ContainsKey(kvp.Value.GeneratorName))
                                {
                                    foreach (SessionAuditModule smod in this.AuditModules[kvp.Value.GeneratorName])
                                    {
                                        if (String.IsNullOrWhiteSpace(smod.IssuesFileLocation))
                                        {
                                            smod.IssuesFileLocation = file;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Outside v2 the generator is taken from the file name. A module is
                            // added only when the collection type is still Unknown and no module
                            // exists yet for that generator, so an issue file never duplicates an
                            // existing module.
                            string generatorname = datautility.GetGeneratorFromFileName(file);
                            if (!String.IsNullOrEmpty(generatorname) && !this.AuditModules.ContainsKey(generatorname) && this.CollectionType == CollectionType.Unknown)
                            {
                                this.AuditModules.Add(new SessionAuditModule() { Generator = generatorname });
                            }
                        }
                    }
                    else
                    {
                        // Every schema-detected audit file becomes a module of its own, so several
                        // files from one generator give several modules under the same key.
                        this.AuditModules.Add(new SessionAuditModule()
                        {
                            Generator = generator
                        });
                        // Count - 1 addresses the end of that generator's list, which is where the
                        // file path is attached.
                        this.AuditModules[generator][this.AuditModules[generator].Count - 1].AuditFileLocation = file;
                    }
                }
            }

            if (this.AuditModules != null && this.AuditModules.DuplicateAudits != null)
            {
                int count = this.AuditModules.DuplicateAudits.Count;
            }

            if (!String.IsNullOrEmpty(memlocation))
            {
                // The supplied memory path is applied first, but a memory acquisition entry in the
                // manifest overwrites it just below.
                this.MemoryImageLocation = memlocation;
            }

            //JSON files:
            if (manifest != null)
            {
                foreach (KeyValuePair<string, AuditFileInfo> kvp in manifest.AuditFilesInfo)
                {
                    if (kvp.Value.GeneratorName == "w32memory-acquisition")
                    {
                        // Combined with AuditLocation as stored above, which for Copy and Move is
                        // already relative to the session. Only the first memory acquisition entry
                        // is used.
                        this.MemoryImageLocation = System.IO.Path.Combine(this.AuditLocation, kvp.Key.ToString());
                        break;
                    }
                }
            }

            //fall back
            if (!String.IsNullOrEmpty(memoryfilename) && String.IsNullOrEmpty(this.MemoryImageLocation) && this.CollectionType == CollectionType.Unknown)
            {
                this.MemoryImageLocation = memoryfilename;
            }

            // As a last resort, module configurations are searched for a parameter named MEMORY
            // FILE, compared case-insensitively. It is accepted only when the file exists, and the
            // collection type then becomes MemoryImage. The inner break leaves the parameter loop,
            // and the check at the top of each module skips all remaining modules.
            foreach (List<SessionAuditModule> mods in this.AuditModules.Values)
            {
                foreach (SessionAuditModule mod in mods)
                {
                    if (!String.IsNullOrEmpty(this.MemoryImageLocation))
                    {
                        break;
                    }

                    if (mod.Configuration != null)
                    {
                        foreach (SessionAuditModuleParameter parameter in mod.Configuration)
                        {
                            if (!String.IsNullOrEmpty(parameter.Name) && parameter.Name.ToUpper().Equals("MEMORY FILE"))
                            {
                                string memfile = parameter.Value as string;
                                if (!String.IsNullOrEmpty(memfile) && File.Exists(memfile))
                                {
                                    this.MemoryImageLocation = memfile;
                                    this.CollectionType = CollectionType.MemoryImage;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

        }

        public void UpdateFromDatabase(IDatabaseInterface database)
        {
            // A null database, or one that is not open, throws ApplicationException before any
            // property changes.
            if (database == null || !database.IsOpen)
            {
                throw new ApplicationException("Database not found or not opened properly");
            }

            //session information
            string getsessioninfo = "SELECT * FROM SessionInformation";
            // Only the first SessionInformation row is read. When the table has no rows, the
            // session-level properties keep their current values.
            System.Data.DataRow row = database.ExecuteQueryFirstRowOnly(getsessioninfo);
            if (row != null)
            {
                // A missing, null or unknown enum name is swallowed, and the previous
                // CollectionType stays in place.
                try { this.CollectionType = (CollectionType)Enum.Parse(typeof(CollectionType), row["CollectionType"] as string); }
                catch (Exception) { }
                // The "as string" casts turn NULL columns, and any column that is not text, into
                // null rather than throwing.
                this.AuditLocation = row["AuditLocation"] as string;
                this.MemoryImageLocation = row["MemoryImageLocation"] as string;
                this.AcquisitionsLocation = row["AcquisitionsLocation"] as string;
                this.ApplianceUri = row["ApplianceUri"] as string;
            }

            //audit modules
            SessionAuditModules modules = new SessionAuditModules();
            string getaudits = "SELECT * FROM AuditModules";
            string getmoduleprops = "SELECT * FROM AuditModuleConfiguration WHERE AuditModuleID = @id";
            string getmoduleissues = "SELECT * FROM AuditModuleIssues WHERE Generator = @generator";
            foreach (System.Data.DataRow row1 in database.ExecuteQueryEnumerable(getaudits))
            {
                SessionAuditModule module = new SessionAuditModule();
                // These direct casts throw when the column holds NULL or a different type. That
                // stops the whole load after the session-level properties have already been
                // updated.
                long rowid = (long)row1["ID"];
                module.Generator = row1["Generator"] as string;
                module.AuditItemsCount = (long)row1["AuditItemsCount"];
                module.AuditFileLocation = row1["AuditFileLocation"] as string;
                module.IssuesFileLocation = row1["IssuesFileLocation"] as string;
                module.HasIssues = (bool)row1["HasIssues"];
                module.SuppressAudit = (bool)row1["SuppressAudit"];

                //configurations
                SessionAuditModuleParameters properties = new SessionAuditModuleParameters();
                // Parameter values come back as the column holds them: text (a boolean as "1").
                foreach (System.Data.DataRow row2 in database.ExecuteQueryEnumerable(getmoduleprops, new QueryParameter("@id", rowid)))
                {
                    SessionAuditModuleParameter property = new SessionAuditModuleParameter();
                    property.Name = row2["ParameterName"] as string;
                    property.Value = row2["ParameterValue"];
                    properties.Add(property);
                }
                module.Configuration = properties;

                //issues
                AuditIssues issues = new AuditIssues();
                // Issues are selected by generator name and not by module ID. Two modules with the
                // same generator therefore each get the full set of that generator's issues.
                foreach (System.Data.DataRow row3 in database.ExecuteQueryEnumerable(getmoduleissues, new QueryParameter("@generator", module.Generator)))
                {
                    AuditIssue issue = new AuditIssue();
                    issue.Number = (long)row3["Number"];
                    // Enum.Parse throws for a level name the enum does not define, which also
                    // aborts the load.
                    issue.Level = (AuditIssueLevel)Enum.Parse(typeof(AuditIssueLevel), row3["Level"] as string);
                    issue.Summary = row3["Summary"] as string;
                    issue.Code = row3["Code"] as string;
                    issue.Reference = row3["Reference"] as string;
                    issue.Context = row3["Context"] as string;
                    issue.ContextSummary = row3["ContextSummary"] as string;
                    issues.Add(issue);
                }
                module.Issues = issues;

                modules.Add(module);
            }
            // Assigned only after every module row has been read, so a failure partway through
            // leaves the previous AuditModules untouched.
            this.AuditModules = modules;

            this.LoadAlerts(database);
        }

        #region Load from Database methods

        /// <summary>
        /// Replaces both alert lists outright with what the database holds. Anything loaded earlier
        /// from files is discarded.
        /// </summary>
        private void LoadAlerts(IDatabaseInterface database)
        {
            //the IOC alerts
            this.IocAlerts = this.LoadIOCAlerts(database);

            //the EXD alerts
            this.ExdAlerts = this.LoadEXDAlerts(database);
        }

        private List<Alert> LoadIOCAlerts(IDatabaseInterface database)
        {
            List<Alert> alerts = new List<Alert>();
            // The join gives one row per IOC alert, with the shared Alerts columns and the
            // IOC-specific columns side by side. Each row then triggers three more queries: data
            // values, condition and threats.
            string getallerts = "SELECT * FROM Alerts master, IOCAlerts ioc WHERE ioc.Id = master.Id";
            foreach (System.Data.DataRow row1 in database.ExecuteQueryEnumerable(getallerts))
            {
                Alert alert = this.ParseAlert(row1);

                // When the ID column does not hold a 64-bit integer, id is null and the id.Value
                // calls below throw InvalidOperationException.
                long? id = row1["ID"] as long?;

                //ioc hit keys
                alert.Keys = new Dictionary<string, string>();
                // Five fixed keys are always present; a NULL column stores a null value under its
                // key.
                alert.Keys.Add("event_id", row1["EventId"] as string);
                alert.Keys.Add("indicator_id", row1["IndicatorId"] as string);
                alert.Keys.Add("match_timestamp", row1["MatchTimestamp"] as string);
                alert.Keys.Add("event_type", row1["AlertEventType"] as string);
                alert.Keys.Add("condition_id", row1["ConditionId"] as string);

                bool? eventAvailable = row1["IsEventAvailable"] as bool?;
                if (eventAvailable.HasValue && eventAvailable.HasValue)
                {
                    alert.IsEventAvailable = eventAvailable.Value;
                }

                //ioc hit values:
                alert.Values = LoadIOCDataValues(id.Value, database);

                //the alert condition:
                alert.Condition = LoadAlertCondition(id.Value, database);

                //the threats
                alert.Threats = LoadAlertThreats(alert.ConditionId, database);

                alerts.Add(alert);
            }
            return alerts;
        }

        private Dictionary<string, string> LoadIOCDataValues(long id, IDatabaseInterface database)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string getvalues = "SELECT * FROM IOCData d WHERE d.AlertID = @id";
            // The values are keyed by DataKey, so a key that repeats for one alert makes
            // Dictionary.Add throw ArgumentException.
            foreach (System.Data.DataRow row in database.ExecuteQueryEnumerable(getvalues, new QueryParameter("@id", id)))
            {
                if (row["DataKey"] != null)
                {
                    values.Add(row["DataKey"].ToString(), (row["DataValue"] != null) ? row["DataValue"].ToString() : null);
                }
            }
            return values;
        }

        private List<Alert> LoadEXDAlerts(IDatabaseInterface database)
        {
            List<Alert> alerts = new List<Alert>();
            // Joins the shared alert columns, the EXD link table and the agent event, which
            // supplies the process fields read below.
            string getallerts = "SELECT * FROM Alerts master, EXDAlertAgentEvents exd, AgentEvents a WHERE exd.Id = master.Id AND a.ID = exd.AgentEventID";
            foreach (System.Data.DataRow row1 in database.ExecuteQueryEnumerable(getallerts))
            {
                Alert alert = this.ParseAlert(row1);

                alert.SummaryId = row1["ItemSummaryId"] as long?;

                long? id = row1["ID"] as long?;
                //EarliestDetectionTime parsing
                if (row1["EarliestDetectionTime"] != null && !String.IsNullOrEmpty(row1["EarliestDetectionTime"].ToString()))
                {
                    alert.EarliestDetectionTime = DateTime.Parse(row1["EarliestDetectionTime"].ToString());
                }
                alert.ProcessId = row1["PID"] as long?;
                alert.ParentProcessId = row1["ParentProcessId"] as long?;
                alert.ProcessName = row1["ProcessName"] as string;
                // EXD alerts are always marked as having an event, whatever the database holds.
                alert.IsEventAvailable = true;

                string getvalues = "SELECT * FROM EXDAnalysisDetails d WHERE d.AlertID = @id";
                alert.Analysis = new List<AlertAnalysisDetails>();
                // One query per alert collects its analysis entries. DetailTime values that can't
                // be parsed become null, not errors.
                foreach (System.Data.DataRow row3 in database.ExecuteQueryEnumerable(getvalues, new QueryParameter("@id", id)))
                {
                    AlertAnalysisDetails details = new AlertAnalysisDetails();
                    details.Type = row3["DetailType"] as string;
                    details.Time = this.DateParseHelper(row3["DetailTime"]);
                    details.Details = row3["Json"] as string;
                    alert.Analysis.Add(details);
                }

                //the alert condition:
                alert.Condition = LoadAlertCondition(id.Value, database);

                //the threats
                alert.Threats = LoadAlertThreats(alert.ConditionId, database);

                alerts.Add(alert);
            }
            return alerts;
        }

        /// <summary>
        /// Maps the columns that the IOC and EXD queries share, so both loaders start from
        /// identical Alert fields.
        /// </summary>
        private Alert ParseAlert(System.Data.DataRow hit)
        {
            Alert alert = new Alert();
            alert.RawId = hit["RawId"] as string;
            alert.AgentId = hit["AgentId"] as string;
            alert.ConditionId = hit["ConditionId"] as string;
            alert.ThreatId = hit["ThreatId"] as string;
            alert.Marker = hit["Marker"] as string;
            alert.MatchHash = hit["MatchHash"] as string;
            alert.MatchedAt = this.DateParseHelper(hit["MatchedAt"]);
            alert.ReportedAt = this.DateParseHelper(hit["ReportedAt"]);

            AlertType type;
            // A missing or unrecognised Type falls back to IOC, because TryParse fails on null as
            // well as on unknown names.
            if (Enum.TryParse<AlertType>(hit["Type"] as string, out type))
            {
                alert.Type = type;
            }
            else
            {
                alert.Type = AlertType.IOC;
            }

            // Empty or NULL gives null. Any other text must be "true" or "false" in any case,
            // because bool.Parse throws on values such as "1".
            alert.Deleted = (hit["Deleted"] != null && !String.IsNullOrEmpty(hit["Deleted"].ToString())) ? bool.Parse(hit["Deleted"].ToString()) : null as bool?;

            return alert;
        }

        private AlertCondition LoadAlertCondition(long alertId, IDatabaseInterface database)
        {
            // The outer join gives one row per test, and a condition without tests still gives a
            // single row. That row's empty test columns produce one AlertTest whose fields are all
            // null.
            string getcondition = "SELECT * FROM AlertConditions c JOIN AlertConditionRelations r ON  c.Id = r.ConditionId AND r.AlertId = @id "
                + "LEFT OUTER JOIN AlertTests t ON c.ID = t.ConditionId";
            AlertCondition condition = new AlertCondition();
            condition.Tests = new List<AlertTest>();
            // The flag becomes true once the condition header has been read from the first row;
            // later rows contribute only tests. With no rows, the method returns a condition with
            // a null Id and an empty Tests list, never null.
            bool first = false;
            foreach (System.Data.DataRow row in database.ExecuteQueryEnumerable(getcondition, new QueryParameter("@id", alertId)))
            {
                if (!first)
                {
                    condition.Id = row["ID"] as string;
                    condition.Uuid = row["UUID"] as string;
                    condition.HashVersion = row["HashVersion"] as string;
                    if (row["Enabled"] != null && !String.IsNullOrEmpty(row["Enabled"].ToString()))
                    {
                        condition.Enabled = bool.Parse(row["Enabled"].ToString());
                    }
                    condition.TimeStamp = DateParseHelper(row["ConditionTimeStamp"]);
                    condition.UpdatedBy = row["UpdatedBy"] as string;
                    first = true;
                }

                AlertTest test = new AlertTest();
                test.Token = row["Token"] as string;
                test.Operator = row["Operator"] as string;
                test.Type = row["ConditionType"] as string;
                test.Value = row["Value"] as string;
                condition.Tests.Add(test);
            }
            return condition;
        }

        private List<AlertThreat> LoadAlertThreats(String conditionId, IDatabaseInterface database)
        {
            // With no condition ID the method returns null, while a condition without linked
            // threats returns an empty list.
            if (String.IsNullOrEmpty(conditionId))
            {
                return null;
            }
            List<AlertThreat> threats = new List<AlertThreat>();

            string getthreats = "SELECT * FROM ConditionThreatRelations r, Threats t WHERE r.ThreatId = t.Id AND r.ConditionId = @id";

            foreach (System.Data.DataRow row1 in database.ExecuteQueryEnumerable(getthreats, new QueryParameter("@id", conditionId)))
            {
                AlertThreat threat = new AlertThreat();
                threat.Id = row1["ID"] as string;
                threat.UriName = row1["UriName"] as string;
                threat.ExternalId = row1["ExternalId"] as string;
                threat.Name = row1["Name"] as string;
                threat.DisplayName = row1["DisplayName"] as string;

                threat.Type = row1["ThreatType"] as string;
                // The ThreatType column wins; the plain Type column is used only when ThreatType
                // is null or empty.
                if (String.IsNullOrEmpty(threat.Type))
                {
                    threat.Type = row1["Type"] as string;
                }
                threat.SubType = row1["SubType"] as string;
                threat.Signature = row1["ThreatSignature"] as string;
                threat.RawSignature = row1["RawSignature"] as string;
                threat.IntelVersion = row1["IntelVersion"] as string;
                threat.Meta = row1["Meta"] as string;
                threat.InputType = row1["InputType"] as string;

                threat.ActiveSince = this.DateParseHelper(row1["ActiveSince"]);
                threat.UpdateTime = this.DateParseHelper(row1["UpdateTime"]);
                threat.CreateText = row1["CreateText"] as string;
                threat.CreateActor = row1["CreateActor"] as string;
                threat.PendingChanges = row1["PendingChanges"] as string;
                threat.Revision = row1["Revision"] as string;
                threat.Category = row1["Category"] as string;
                threat.UpdateActor = row1["UpdateActor"] as string;
                threat.Description = row1["Description"] as string;
                threat.OriginText = row1["OriginText"] as string;
                threat.OriginActorId = row1["OriginActorId"] as string;

                bool executed = false;
                if (row1["Executed"] != null)
                {
                    // Text that bool.TryParse does not recognise, including NULL turned into text,
                    // leaves the flag false.
                    bool.TryParse(row1["Executed"].ToString(), out executed);
                }
                threat.Executed = executed;
                bool detected = false;
                if (row1["Detected"] != null)
                {
                    bool.TryParse(row1["Detected"].ToString(), out detected);
                }
                threat.Detected = detected;
                threat.Origin = row1["Origin"] as string;

                threats.Add(threat);
            }

            return threats;
        }

        #endregion

        #region Parsing helper methods

        private bool IsFileIgnored(string file)
        {
            string lc = file.ToLower();
            // The checks run on the full lower-cased path, so any name ending in "script.xml" is
            // skipped along with images, databases, JSON, logs and binaries.
            return (lc.EndsWith(".img") || lc.EndsWith(".dd") || lc.EndsWith(".db") || lc.EndsWith(".whdb") || lc.EndsWith(".json") || lc.EndsWith(".log")
                || lc.EndsWith(".sys") || lc.EndsWith(".exe") || lc.EndsWith(".dll") || lc.EndsWith("script.xml"));
        }

        /// <summary>
        /// Builds modules from a batch results XML file. A file that fails to deserialize is logged
        /// and yields an empty collection. Only audit module results whose first audit data entry
        /// names a generator become modules, with the generator name trimmed and the parameter list
        /// copied as name/value pairs.
        /// </summary>
        private SessionAuditModules InitializeModulesFromBatchResultLocation(string file)
        {
            BatchResult batchresult = null;
            try
            {
                batchresult = XmlUtils.Deserialize<BatchResult>(file);
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Could not parse batchresult file: \"{0}\"", file), ex);
            }

            SessionAuditModules modules = new SessionAuditModules();
            if (batchresult != null && batchresult.ModuleResults != null)
            {
                foreach (ModuleResult module in batchresult.ModuleResults)
                {
                    AuditModuleResult audit = module as AuditModuleResult;
                    if (audit != null && audit.AuditDataList != null && audit.AuditDataList.Count > 0
                        && !String.IsNullOrEmpty(audit.AuditDataList[0].Generator))
                    {
                        SessionAuditModule aud = new SessionAuditModule();
                        aud.Configuration = new SessionAuditModuleParameters();
                        aud.Generator = audit.AuditDataList[0].Generator.Trim();

                        ParameterListModuleConfig conf = audit.Configuration as ParameterListModuleConfig;
                        if (conf != null && conf.Parameters != null && conf.Parameters.Count > 0)
                        {
                            foreach (ParameterValue param in conf.Parameters)
                            {
                                SessionAuditModuleParameter aparam = new SessionAuditModuleParameter();
                                aparam.Name = param.ParamDefName;
                                aparam.Value = param.ParamValue;
                                aud.Configuration.Add(aparam);
                            }
                        }
                        modules.Add(aud);
                    }
                }
            }
            return modules;
        }

        /// <summary>
        /// Combines the script's execute-module commands with the manifest's module list. For each
        /// command, one module is added per manifest entry equal to the trimmed command module
        /// name. If a name is listed twice in the manifest, the command produces two modules with
        /// the same configuration; commands not listed produce none.
        /// </summary>
        private SessionAuditModules InitializeAuditModulesFromManifestLocation(string manifestfile, string scriptfile)
        {
            Script script = null;
            try
            {
                script = XmlUtils.Deserialize<Script>(scriptfile);
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Could not parse script file: \"{0}\"", scriptfile), ex);
            }

            ManifestInfo manifest = null;
            try
            {
                manifest = JsonParser.ParseManifest(manifestfile);
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Could not parse manifest file: \"{0}\"", manifestfile), ex);
            }

            SessionAuditModules modules = new SessionAuditModules();
            if (script != null && script.CommandList != null)
            {
                foreach (ScriptCommand command in script.CommandList)
                {
                    ExecuteModuleCommand cmd = command as ExecuteModuleCommand;
                    if (cmd != null && cmd.Module != null && !String.IsNullOrEmpty(cmd.Module.Name))
                    {
                        foreach (string genname in manifest.AuditModules)
                        {
                            SessionAuditModule aud = new SessionAuditModule();
                            aud.Configuration = new SessionAuditModuleParameters();
                            aud.Generator = cmd.Module.Name.Trim();
                            if (genname == aud.Generator)
                            {
                                ParameterListModuleConfig conf = cmd.Configuration as ParameterListModuleConfig;
                                if (conf != null && conf.Parameters != null && conf.Parameters.Count > 0)
                                {
                                    foreach (ParameterValue param in conf.Parameters)
                                    {
                                        SessionAuditModuleParameter aparam = new SessionAuditModuleParameter();
                                        aparam.Name = param.ParamDefName;
                                        aparam.Value = param.ParamValue;
                                        aud.Configuration.Add(aparam);
                                    }
                                }
                                modules.Add(aud);
                            }
                        }
                    }
                }
            }
            return modules;
        }

        private AuditIssues ParseAuditIssuesFromManifestLocation(string file)
        {
            AuditIssues issues = new AuditIssues();

            ManifestInfo manifest = JsonParser.ParseManifest(file);
            if (manifest != null && manifest.Issues != null)
            {
                foreach (AuditIssueInfo info in manifest.Issues)
                {
                    // Manifest level 3 maps to Critical and level 4 to Info, and all other levels
                    // are dropped. Every issue kept gets the number 15001.
                    if (info.Level == 3)
                    {
                        issues.Add(new AuditIssue(AuditIssueLevel.Critical, info.Message, 15001L));
                    }
                    else if (info.Level == 4)
                    {
                        issues.Add(new AuditIssue(AuditIssueLevel.Info, info.Message, 15001L));
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// Deserializes an XML issue list. Only Critical and Info entries are kept, with their
        /// summary, number, reference, context and code; a parse failure is logged and yields an
        /// empty collection.
        /// </summary>
        private AuditIssues ParseAuditIssuesFromIssuesLocation(string file)
        {
            IssueList list = null;
            try
            {
                list = XmlUtils.Deserialize<IssueList>(file);
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Could not parse batchresult issue file: \"{0}\"", file), ex);
            }

            AuditIssues issues = new AuditIssues();
            if (list != null)
            {
                foreach (Issue issue in list)
                {
                    if (issue.Level == IssueLevel.Critical)
                    {
                        issues.Add(new AuditIssue(AuditIssueLevel.Critical, issue.Summary, issue.Number) { Reference = issue.Reference, Context = issue.Context, Code = issue.Code });
                    }
                    else if (issue.Level == IssueLevel.Info)
                    {
                        issues.Add(new AuditIssue(AuditIssueLevel.Info, issue.Summary, issue.Number)
                        {
                            Reference = issue.Reference,
                            Context = issue.Context,
                            Code = issue.Code
                        });
                    }
                }
            }

            return issues;
        }

        private void ParseTriageAlertsFromHitsLocation(string hitsfile, string conditionsfile, string threatsfile)
        {
            List<AlertInfo> hits = JsonParser.ParseHits(hitsfile);
            List<AlertConditionInfo> conditions = JsonParser.ParseConditions(conditionsfile);
            List<AlertThreatInfo> threats = JsonParser.ParseThreats(threatsfile);

            // When hits can't be parsed, the existing alert lists stay as they are. Otherwise both
            // lists are replaced, even if no hit ends up in one of them.
            if (hits != null)
            {
                this.IocAlerts = new List<Alert>();
                this.ExdAlerts = new List<Alert>();

                foreach (AlertInfo info in hits)
                {
                    // Hits without a Source are skipped. "EXD" is matched case-insensitively, and
                    // every other source goes to the IOC list.
                    if (info.Source != null)
                    {
                        Alert alert = this.CreateAlertFromInfo(info, conditions, threats);

                        //create the alerts
                        switch (info.Source.ToUpper())
                        {
                            case "EXD":
                                this.ExdAlerts.Add(alert);
                                break;
                            default:
                                this.IocAlerts.Add(alert);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the fields of a parsed hit into an Alert in layers. The inline condition and
        /// threats come first. A matching entry in the conditions file then replaces the inline
        /// condition, and a non-null threats list replaces the inline threats. The metadata path
        /// passes null lists, so only the inline data is used there.
        /// </summary>
        private Alert CreateAlertFromInfo(AlertInfo info, List<AlertConditionInfo> conditions, List<AlertThreatInfo> threats)
        {
            Alert alert = new Alert();
            alert.RawId = info.Id;
            alert.AgentId = info.AgentId;
            alert.ConditionId = info.ConditionId;
            alert.ThreatId = info.ThreatId;
            alert.Marker = info.Marker;
            alert.MatchHash = info.MatchHash;
            alert.EventAt = info.EventAt;
            alert.MatchedAt = info.MatchedAt;
            alert.ReportedAt = info.ReportedAt;
            alert.Deleted = info.Deleted;
            alert.Keys = info.Keys;
            alert.Values = info.Values;

            alert.ProcessId = info.ProcessId;
            alert.ParentProcessId = info.ParentProcessId;
            alert.ProcessName = info.ProcessName;
            alert.EarliestDetectionTime = info.EarliestDetectionTime;

            //alert condition = inline 
            if (info.Condition != null)
            {
                AlertCondition condition = new AlertCondition();
                condition.Id = info.Condition.Id;
                condition.Uuid = info.Condition.Uuid;
                condition.HashVersion = info.Condition.HashVersion;
                condition.Enabled = info.Condition.Enabled;
                condition.EventType = info.Condition.EventType;
                condition.TimeStamp = info.Condition.TimeStamp;
                condition.UpdatedBy = info.Condition.UpdatedBy;

                if (info.Condition.Tests != null && info.Condition.Tests.Count > 0)
                {
                    condition.Tests = new List<AlertTest>();
                    foreach (AlertTestInfo test in info.Condition.Tests)
                    {
                        AlertTest caselet = new AlertTest();
                        caselet.Operator = test.Operator;
                        caselet.Token = test.Token;
                        caselet.Type = test.Type;
                        caselet.Value = test.Value;

                        condition.Tests.Add(caselet);
                    }
                }

                alert.Condition = condition;
            }

            //alert threats = inline
            if (info.Threats != null && info.Threats.Count > 0)
            {
                alert.Threats = new List<AlertThreat>();
                foreach (AlertThreatInfo somenthreat in info.Threats)
                {
                    AlertThreat threat = new AlertThreat();
                    threat.Id = somenthreat.Id;
                    threat.UriName = somenthreat.UriName;
                    threat.ExternalId = somenthreat.ExternalId;
                    threat.Name = somenthreat.Name;
                    threat.DisplayName = somenthreat.DisplayName;
                    threat.Type = somenthreat.Type;
                    threat.SubType = somenthreat.SubType;
                    threat.Signature = somenthreat.Signature;
                    threat.RawSignature = somenthreat.RawSignature;
                    threat.IntelVersion = somenthreat.IntelVersion;
                    threat.Meta = somenthreat.Meta;
                    threat.InputType = somenthreat.InputType;
                    threat.ActiveSince = somenthreat.ActiveSince;
                    threat.UpdateTime = somenthreat.UpdateTime;
                    threat.CreateText = somenthreat.CreateText;
                    threat.CreateActor = somenthreat.CreateActor;
                    threat.PendingChanges = somenthreat.PendingChanges;
                    threat.Revision = somenthreat.Revision;
                    threat.Category = somenthreat.Category;
                    threat.UpdateActor = somenthreat.UpdateActor;
                    threat.Description = somenthreat.Description;
                    threat.OriginText = somenthreat.OriginText;
                    threat.OriginActorId = somenthreat.OriginActorId;
                    threat.Executed = somenthreat.Executed;
                    threat.Detected = somenthreat.Detected;
                    threat.Origin = somenthreat.Origin;

                    alert.Threats.Add(threat);
                }
            }

            //EXD analysis data = inline
            if (info.AnalysisDetails != null && info.AnalysisDetails.Count > 0)
            {
                alert.Analysis = new List<AlertAnalysisDetails>();
                foreach (AnalysisDetails deets in info.AnalysisDetails)
                {
                    AlertAnalysisDetails details = new AlertAnalysisDetails();
                    details.Type = deets.Type;
                    details.Time = deets.Time;
                    details.Details = deets.Details;
                    alert.Analysis.Add(details);
                }
            }

            //the alerts condition from conditions file
            if (conditions != null && alert.ConditionId != null)
            {
                // The first condition whose Id equals the alert's ConditionId wins. Its threats
                // carry only Id and Type, which CreateThreat uses later to choose a threat type.
                foreach (AlertConditionInfo condinfo in conditions)
                {
                    if (condinfo.Id == alert.ConditionId)
                    {
                        AlertCondition condition = new AlertCondition();
                        condition.Id = condinfo.Id;
                        condition.Uuid = condinfo.Uuid;
                        condition.HashVersion = condinfo.HashVersion;
                        condition.Enabled = condinfo.Enabled;
                        condition.EventType = condinfo.EventType;
                        condition.TimeStamp = condinfo.TimeStamp;
                        condition.UpdatedBy = condinfo.UpdatedBy;

                        if (condinfo.Threats != null && condinfo.Threats.Count > 0)
                        {
                            condition.Threats = new List<AlertThreat>();
                            foreach (AlertThreatInfo threatinfo in condinfo.Threats)
                            {
                                AlertThreat threat = new AlertThreat();
                                threat.Id = threatinfo.Id;
                                threat.Type = threatinfo.Type;

                                condition.Threats.Add(threat);
                            }
                        }

                        if (condinfo.Tests != null && condinfo.Tests.Count > 0)
                        {
                            condition.Tests = new List<AlertTest>();
                            foreach (AlertTestInfo test in condinfo.Tests)
                            {
                                AlertTest caselet = new AlertTest();
                                caselet.Operator = test.Operator;
                                caselet.Token = test.Token;
                                caselet.Type = test.Type;
                                caselet.Value = test.Value;

                                condition.Tests.Add(caselet);
                            }
                        }

                        alert.Condition = condition;
                        break;
                    }
                }
            }

            //the alert threats from threats file
            if (threats != null)
            {
                // Any inline threats are discarded here. ThreatId takes precedence; otherwise each
                // threat of the condition is looked up. An id with no entry in the threats file
                // adds a null element.
                alert.Threats = new List<AlertThreat>();
                if (!String.IsNullOrEmpty(alert.ThreatId))
                {
                    AlertThreat threat = this.CreateThreat(alert.ThreatId, threats, alert);
                    alert.Threats.Add(threat);
                }
                else if (alert.Condition != null && alert.Condition.Threats != null)
                {
                    foreach (AlertThreat somenthreat in alert.Condition.Threats)
                    {
                        AlertThreat threat = this.CreateThreat(somenthreat.Id, threats, alert);
                        alert.Threats.Add(threat);
                    }
                }
            }

            // The final alert type comes from the hit's Source, after everything else has been
            // filled in.
            alert.Type = alert.GenerateType(info.Source);
            return alert;
        }

        /// <summary>
        /// Scans the whole list without stopping, so when ids repeat the last match wins, and when
        /// no entry matches the result is null.
        /// </summary>
        private AlertThreat CreateThreat(String threatId, List<AlertThreatInfo> threats, Alert hit)
        {
            AlertThreat threat = null;
            foreach (AlertThreatInfo somenthreat in threats)
            {
                if (threatId == somenthreat.Id)
                {
                    threat = new AlertThreat();
                    threat.Id = somenthreat.Id;
                    threat.UriName = somenthreat.UriName;
                    threat.ExternalId = somenthreat.ExternalId;
                    threat.Name = somenthreat.Name;
                    threat.DisplayName = somenthreat.DisplayName;
                    
                    //grab type
                    if (hit.Condition != null && hit.Condition.Threats != null)
                    {
                        foreach (AlertThreat condThreat in hit.Condition.Threats)
                        {
                            if (condThreat.Id == threat.Id)
                            {
                                if (!String.IsNullOrEmpty(condThreat.Type))
                                {
                                    threat.Type = condThreat.Type;
                                    break;
                                }
                                break;
                            }
                        }
                    }

                    if (String.IsNullOrEmpty(threat.Type))
                    {
                        threat.Type = somenthreat.Type;
                    }

                    threat.SubType = somenthreat.SubType;
                    threat.Signature = somenthreat.Signature;
                    threat.RawSignature = somenthreat.RawSignature;
                    threat.IntelVersion = somenthreat.IntelVersion;
                    threat.Meta = somenthreat.Meta;
                    threat.InputType = somenthreat.InputType;
                    threat.ActiveSince = somenthreat.ActiveSince;
                    threat.UpdateTime = somenthreat.UpdateTime;
                    threat.CreateText = somenthreat.CreateText;
                    threat.CreateActor = somenthreat.CreateActor;
                    threat.PendingChanges = somenthreat.PendingChanges;
                    threat.Revision = somenthreat.Revision;
                    threat.Category = somenthreat.Category;
                    threat.UpdateActor = somenthreat.UpdateActor;
                    threat.Description = somenthreat.Description;
                    threat.OriginText = somenthreat.OriginText;
                    threat.OriginActorId = somenthreat.OriginActorId;
                    threat.Executed = somenthreat.Executed;
                    threat.Detected = somenthreat.Detected;
                    threat.Origin = somenthreat.Origin;
                }
            }

            return threat;
        }

        private void ParseTriageAlertsFromMetadataLocation(string file)
        {
            MetadataInfo metadata = JsonParser.ParseMetadata(file);
            // Metadata holds at most one hit. It is appended to an existing list, or to a new list
            // when that list is null, so it does not clear alerts already present.
            if (metadata != null && metadata.HitInfo != null && metadata.HitInfo.Source != null)
            {
                Alert alert = this.CreateAlertFromInfo(metadata.HitInfo, null, null);

                //create the alerts
                switch (metadata.HitInfo.Source.ToUpper())
                {
                    case "EXD":
                        if (this.ExdAlerts == null)
                        {
                            this.ExdAlerts = new List<Alert>();
                        }
                        this.ExdAlerts.Add(alert);
                        break;
                    default:
                        if (this.IocAlerts == null)
                        {
                            this.IocAlerts = new List<Alert>();
                        }
                        this.IocAlerts.Add(alert);
                        break;
                }
            }
        }

        private void ParseNonAlertsMetadata(string fileLocation)
        {
            MetadataInfo metadata = JsonParser.ParseNonAlertsMetadata(fileLocation);
            if (metadata != null)
            {
                // Whenever metadata parses, ApplianceUri is overwritten, even with a null
                // ApplianceUrl. When metadata does not parse, the earlier value stays.
                this.ApplianceUri = metadata.ApplianceUrl;
            }
        }

        private DateTime? DateParseHelper(object date)
        {
            DateTime? parsedDate = null;
            DateTime newDate;
            // Null input or text DateTime.TryParse can't read gives null, so missing columns never
            // throw here.
            if (date != null && DateTime.TryParse(date.ToString(), out newDate))
            {
                parsedDate = newDate;
            }
            return parsedDate;
        }

        #endregion

        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this method; exceptions from files that
        /// aren't XML are expected and caught inside it.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private string DetectGeneratorFromSchema(string file)
        {
            string generatorName = null;
            try
            {
                if (String.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
                {
                    return generatorName;
                }

                Quarizo.FentaLioReader reader = new Quarizo.FentaLioReader();
                using (StreamReader streamReader = new StreamReader(file))
                using (System.Xml.XmlReader xreader = System.Xml.XmlReader.Create(streamReader))
                {
                    // Moves past the XML declaration and whitespace to the root element, so schema
                    // detection starts at the document content.
                    xreader.MoveToContent();

                    reader.DetectSchema(xreader);
                }

                if (!String.IsNullOrEmpty(reader.Generator))
                {
                    generatorName = reader.Generator;
                }

                if (reader.DetectedItemTypes != null && reader.DetectedItemTypes.Length > 0)
                {
                    // An issue list or issue as the first detected item type replaces any
                    // generator name with "issues", which the caller then routes to the issue
                    // handling.
                    if (reader.DetectedItemTypes[0] == typeof(IssueList) || reader.DetectedItemTypes[0] == typeof(Issue))
                    {
                        generatorName = "issues";
                    }
                }
            }
            catch (Exception)
            {
                // Any read or parse error, such as a file that isn't XML, gives null, and the
                // caller then skips the file.
                generatorName = null;
            }

            return generatorName;
        }

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(String property)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call can't cause a NullReferenceException.
            var e = PropertyChanging;
            if (e != null)
            {
                e(this, new PropertyChangingEventArgs(property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string property)
        {
            // Issues is handled before PropertyChanged is raised, so listeners get the HasIssues
            // change events before the Issues changed event.
            switch (property)
            {
                case "Issues":
                    OnIssuesChanged();
                    break;
            }
            var e = PropertyChanged;
            if (e != null)
                e(this, new PropertyChangedEventArgs(property));
        }
    }
}
