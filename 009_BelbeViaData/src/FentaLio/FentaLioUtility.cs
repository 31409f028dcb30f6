/*
 * Works out which collection module produced a data file, keeps a catalog of module definitions
 * and a list of indicator documents, and turns script adapters into XML script files. The catalog
 * is read from the batch-result file named by the ClientModulePath setting and cached in
 * allModules. AllModules, GetGeneratorFromFileName and every script-builder factory share that
 * cache. Indicators are loaded from .ioc files and should be loaded before GetScriptBuilder or the
 * CreateScriptAdapter methods run, because each of those hands the current Indicators list to a
 * new ApolloScriptBuilder. CreateScriptFile loads a default script template, edits the commands it
 * finds by module name, and serializes the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Quarizo;
using Quarizo.Model;
using ElleRia.Utils;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.Data.FentaLio;
using BelbeVia.Data.FentaLio.Properties;

namespace BelbeVia.Data.FentaLio
{
    /// <summary>
    /// FentaLio Utility Class
    /// </summary>
    public class FentaLioUtility : IDataUtility
    {
        /// <summary>
        /// Cached module catalog, filled by InitializeClientModules after definitions with the
        /// 'filter' context are dropped and the rest are sorted. The constructor loads it, so a
        /// constructed instance normally holds it already. The AllModules getter reloads only while
        /// the field is still null.
        /// </summary>
        private ModuleInfoList allModules;

        /// <summary>
        /// Indicator documents handed to each ApolloScriptBuilder created here. The list starts
        /// empty. InitializeIndicators(string[]) clears and refills this same list object, while
        /// the Indicators setter can swap in a different list.
        /// </summary>
        private List<IndicatorOfCompromise> indicators = new List<IndicatorOfCompromise>();

        /// <summary>
        /// Initializes a new instance of the FentaLioUtility class
        /// </summary>
        public FentaLioUtility()
        {
            // A new instance has not set allModules yet, so this check passes on every
            // construction and the catalog is loaded eagerly. A load failure leaves the
            // constructor as the ApplicationException thrown by InitializeClientModules. Creating
            // the utility therefore requires a readable, valid client module file.
            if (this.allModules == null)
            {
                InitializeClientModules();
            }
        }

        /// <summary>
        /// Initializes the client modules
        /// </summary>
        private void InitializeClientModules()
        {
            // Every failure in this block is caught below and rethrown wrapped as 'Client module
            // initialization failed', with the specific cause kept as the inner exception. That
            // includes the ApplicationExceptions raised by its own checks. allModules is assigned
            // only as the last step, so any failing step leaves it unchanged.
            try
            {
                // An empty or missing ClientModulePath setting is rejected before any path is
                // resolved.
                if (string.IsNullOrEmpty(Settings.Default.ClientModulePath))
                {
                    throw new ApplicationException("ClientModulePath is empty");
                }

                // The configured value is passed through
                // AssemblyUtils.GetPathRelativeToApplication. The existence check below runs on
                // that resolved path, not on the raw setting.
                string clientPath = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.ClientModulePath);

                if (!File.Exists(clientPath))
                {
                    throw new ApplicationException(string.Format("{0} does not exist", clientPath));
                }

                BatchResult batchResult = null;
                // The whole client module file is deserialized as a BatchResult. If the
                // deserializer returns null, reading BatchProcessorInfo on the next line throws,
                // and the catch wraps that exception like the others.
                batchResult = XmlUtils.Deserialize<BatchResult>(clientPath);

                // Only an AgentManagerInfo processor carries the module definitions used here. The
                // 'as' cast yields null for any other processor type or a missing one, and that
                // case is reported as an invalid parameter definitions file.
                AgentManagerInfo agentManagerInfo = batchResult.BatchProcessorInfo as AgentManagerInfo;

                if (agentManagerInfo == null)
                {
                    throw new ApplicationException("Invalid Agent parameter definitions file");
                }

                // Definitions whose Context is exactly 'filter' (case-sensitive) are gathered
                // first and removed in a second loop. This way agentManagerInfo.Modules is not
                // changed while the first loop is still enumerating it. A definition with a null
                // Context is kept.
                List<ModuleDefinition> removeList = new List<ModuleDefinition>();

                foreach (ModuleDefinition moduleDefinition in agentManagerInfo.Modules)
                {
                    if (moduleDefinition.Context != null && moduleDefinition.Context == "filter")
                    {
                        removeList.Add(moduleDefinition);
                    }
                }

                // remove filter modules
                foreach (ModuleDefinition moduleDefinition in removeList)
                {
                    // Removal edits the deserialized list in place. That same list object becomes
                    // the cached catalog below, so the filtered entries never appear in
                    // AllModules.
                    agentManagerInfo.Modules.Remove(moduleDefinition);
                }

                // Sorts by each definition's ToString text in descending order, because y is
                // compared with x. For example 'w32system' comes before 'w32disks'. A longer
                // string that extends a shorter one, such as 'w32processes-memory' versus
                // 'w32processes', also comes first. GetGeneratorFromFileName returns the first
                // catalog entry whose name appears in the file name, so this order decides which
                // entry wins when several match.
                agentManagerInfo.Modules.Sort(delegate (ModuleDefinition x, ModuleDefinition y)
                {
                    return y.ToString().CompareTo(x.ToString());
                });

                // The filtered, sorted list is cached here, and later callers reuse it for the
                // life of the instance.
                this.allModules = agentManagerInfo.Modules;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Client module initialization failed", ex);
            }
        }

        /// <summary>
        /// Gets the configured All Modules.  (all modules from agent module definitions config)
        /// </summary>
        public ModuleInfoList AllModules
        {
            get
            {
                // The catalog is loaded only while the cache is still null. After that the getter
                // returns the same list object every time. Any change a caller makes to it is
                // therefore seen by every later user, including the script builders created by
                // this class.
                if (this.allModules == null)
                {
                    InitializeClientModules();
                }

                return this.allModules;
            }
        }

        /// <summary>
        /// Retrieves the type of data associated with the specified Xml file schema
        /// </summary>
        /// <param name="file">an xml file</param>
        public Type GetTypeFromSchema(string file)
        {
            // Returns null in every failure case: an empty or missing path, any exception while
            // opening or reading the file, or schema detection finding no item types.
            Type type = null;

            try
            {
                // File.Exists also returns false for directories and for paths the process cannot
                // access, so those cases come back as null without an exception.
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    // Load file into XmlReader
                    FentaLioReader adr = new FentaLioReader();

                    // MoveToContent skips the XML declaration, whitespace, comments and processing
                    // instructions, so the reader sits on the root element when DetectSchema
                    // starts.
                    XmlReader xr = XmlReader.Create(new StreamReader(file));
                    xr.MoveToContent();

                    adr.DetectSchema(xr);

                    // When more than one item type is detected, only the first one in
                    // DetectedItemTypes is reported, and callers cannot tell that others were
                    // present.
                    if (adr.DetectedItemTypes != null && adr.DetectedItemTypes.Length > 0)
                    {
                        type = adr.DetectedItemTypes[0];
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including XML parse errors from a malformed file, is swallowed
                // and reported as null. GetGeneratorFromSchema treats that the same as an
                // unrecognised schema.
                type = null;
            }

            return type;
        }

        /// <summary>
        /// Gets the module generator name from the file content schema
        /// </summary>
        /// <param name="file">the file to get the module generator for</param>
        /// <returns>the module generator</returns>
        public string GetGeneratorFromSchema(string file)
        {
            string generator;
            // The detected type is then looked up in reverse in
            // FentaLioConfiguration.AuditGeneratorMap, whose keys are generator names and whose
            // values are item types.
            Type type = GetTypeFromSchema(file);

            if (type == null)
            {
                return null;
            }

            // Linear scan over the map that compares each value with Type.Equals. Only the exact
            // detected type matches, not a base or derived type. A type absent from the map gives
            // null, just like an unreadable file.
            foreach (KeyValuePair<string, Type> entry in FentaLioConfiguration.AuditGeneratorMap)
            {
                if (entry.Value.Equals(type))
                {
                    generator = entry.Key;
                    // Returns on the first match. If several generator names map to the same type,
                    // the key returned is whichever the map enumerates first.
                    return generator;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Gets the audit generator name from the audit type
        /// </summary>
        /// <param name="auditType">the audit type</param>
        /// <returns>the audit generator</returns>
        public string GetGeneratorFromType(AuditType auditType)
        {
            // Fixed mapping from audit type to generator name, and several audit types share one
            // name. Ten of them map to 'stateagentinspector', and ProcessesAudit and
            // MemAcqMetadata both map to 'w32processes-memory'. For example AuditType.DnsMetadata
            // returns 'w32network-dns', while AuditType.DnsCacheAudit returns
            // 'stateagentinspector'.
            switch (auditType)
            {
                case AuditType.SystemStateAudit:
                case AuditType.DrivesAudit:
                case AuditType.DriversAudit:
                case AuditType.DriverImageAudit:
                case AuditType.HookDetectionAudit:
                case AuditType.ProcessImageAudit:
                case AuditType.ServicesImageAudit:
                case AuditType.PortsAudit:
                case AuditType.ArpCacheAudit:
                case AuditType.DnsCacheAudit:
                    return "stateagentinspector";
                case AuditType.ProcessesAudit:
                case AuditType.MemAcqMetadata:
                    return "w32processes-memory";
                case AuditType.SSDTDtAudit:
                    return "w32kernel-hookdetection";
                case AuditType.DriversMetadata:
                    return "w32drivers-modulelist";
                case AuditType.DriverImageMetadata:
                    return "w32drivers-signature";
                case AuditType.Systeminfo:
                    return "w32system";
                case AuditType.DrivesMetadata:
                    return "w32disks";
                case AuditType.eventlogMetadata:
                    return "w32eventlogs";
                case AuditType.filelistMetadata:
                    return "w32volumes";
                case AuditType.registryAPIMetadata:
                    return "w32registryraw";
                case AuditType.HiveList:
                    return "w32hivelist";
                case AuditType.ServicesMetadata:
                    return "w32services";
                case AuditType.ServicesImgMetadata:
                    return "w32rawfiles";
                case AuditType.PersistMetadata:
                    return "w32tasks";
                case AuditType.UaccountMetadata:
                    return "w32useraccounts";
                case AuditType.cookiesMetadata:
                    return "urlhistory";
                case AuditType.cookiesindexdatMetadata:
                    return "cookiehistory";
                case AuditType.formhistoryindexdatMetadata:
                    return "formhistory";
                case AuditType.downloadsMetadata:
                    return "filedownloadhistory";
                case AuditType.PortsMetadata:
                    return "w32ports";
                case AuditType.ArpMetadata:
                    return "w32network-arp";
                case AuditType.DnsMetadata:
                    return "w32network-dns";
                case AuditType.RouteMetadata:
                    return "w32network-route";
                case AuditType.WinPrefetch:
                    return "w32prefetch";
                case AuditType.StartupItems:
                    return "w32scripting-persistence";
                case AuditType.SystemRestore:
                    return "w32systemrestore";
                // Any audit type not listed above falls through to the null return, so callers
                // must handle a missing generator name.
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Gets the module generator name from the file name schema
        /// </summary>
        /// <param name="file">the file to get the module generator for</param>
        /// <returns>the module generator</returns>
        public string GetGeneratorFromFileName(string file)
        {
            // Constructing FileInfo does not touch the disk, so the file need not exist. A null
            // path throws ArgumentNullException, and an empty one throws ArgumentException, before
            // any check here runs.
            FileInfo fileInfo = new FileInfo(file);

            if (fileInfo == null)
            {
                return null;
            }

            // The checks run in a fixed order and the first hit wins. Any name containing
            // 'batchresult' in any letter case returns 'BatchResult', even with an .img or .xml
            // extension. For example 'Host.BatchResult.xml' yields 'BatchResult' and never reaches
            // the catalog scan.
            if (fileInfo.Name.ToLower().Contains("batchresult"))
            {
                return "BatchResult";
            }

            // Memory images are recognised by a .img or .dd extension in any case, or by a name
            // containing 'issues.memory.'. All of these report 'w32memory-acquisition' whatever
            // the rest of the name says. For example 'disk.DD' matches, while 'disk.dd.gz' has the
            // extension .gz and does not.
            if (fileInfo.Extension.ToUpper().Equals(".IMG") ||
                fileInfo.Extension.ToUpper().Equals(".DD") ||
                fileInfo.Name.ToLower().Contains("issues.memory."))
            {
                return "w32memory-acquisition";
            }

            // Only .xml files are matched against the catalog. Reading AllModules here loads the
            // catalog if the cache is still empty.
            if (fileInfo.Extension.ToUpper().Equals(".XML"))
            {
                foreach (ModuleDefinition moduleDefinition in this.AllModules)
                {
                    // Case-insensitive substring test of the whole file name, extension included,
                    // against each module name in catalog order. For example 'audit.w32ports.xml'
                    // contains 'w32ports' and returns that module. Because the first hit returns
                    // at once, a short module name contained in a longer one can win if it comes
                    // earlier in the catalog. The descending sort in InitializeClientModules
                    // governs that order.
                    if (fileInfo.Name.ToLower().Contains(moduleDefinition.Module.Name.ToLower()))
                    {
                        // The catalog's module name is returned, trimmed, rather than the matching
                        // part of the file name, so the caller gets the catalog spelling and
                        // letter case.
                        return moduleDefinition.Module.Name.Trim();
                    }
                }
            }

            // Reached in two cases: files with other extensions that matched neither earlier rule,
            // and .xml files whose name contains no catalog module name.
            return null;
        }

        /// <summary>
        /// Retrieves the collection type of data stored in a CF Database
        /// </summary>
        /// <param name="database">an initialized database interface </param>
        /// <remarks> the items queried from the database can be contingent on schema implementation and may need to be modified</remarks>
        public CollectionType GetCollectionTypeFromDatabase(IDatabaseInterface database)
        {
            // A null database is treated as an argument error. An empty or unusable result yields
            // CollectionType.Unknown instead of an exception. Errors thrown by ExecuteQuery itself
            // are not caught here.
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            CollectionType type = CollectionType.Unknown;
            // The using block disposes the result set once the value has been read. Only the first
            // table and its first row are consulted, and any further rows in AnalysisSessionInfo
            // are ignored.
            using (var resultSet = database.ExecuteQuery("SELECT CollectionType FROM AnalysisSessionInfo"))
            {
                if (resultSet.Tables != null && resultSet.Tables.Count > 0 && resultSet.Tables[0] != null &&
                    resultSet.Tables[0].Rows != null && resultSet.Tables[0].Rows.Count > 0)
                {
                    System.Data.DataRow row = resultSet.Tables[0].Rows[0];
                    CollectionType temp;
                    // The 'as string' cast turns a DBNull or non-string column value into null,
                    // and TryParse fails on null, so the result stays Unknown. TryParse is
                    // case-sensitive here, so a member name spelled in another letter case does
                    // not parse. A numeric string such as '3' does parse, even to a value that has
                    // no named member.
                    if (Enum.TryParse<CollectionType>(row["CollectionType"] as string, out temp))
                    {
                        type = temp;
                    }
                }
            }

            return type;
        }

        /// <summary>
        /// Gets and sets the indicators to use for module generation
        /// </summary>
        public List<IndicatorOfCompromise> Indicators
        {
            get
            {
                // Returns the live list itself. Callers that add to it or clear it change what
                // later builders receive.
                return this.indicators;
            }

            set
            {
                // The assignment is skipped when the same list is passed again. Any other value,
                // null included, replaces the stored list. After a null assignment,
                // InitializeIndicators fails on its first Clear call, and builders created
                // afterwards receive null.
                if (value != this.indicators)
                {
                    this.indicators = value;
                }
            }
        }

        /// <summary>
        /// Initializes the indicators using the specified paths to indicators
        /// </summary>
        /// <param name="iocPaths">indicator paths</param>
        public void InitializeIndicators(string[] iocPaths)
        {
            // The list is cleared before the input is examined, so calling with null or an empty
            // array leaves no indicators at all. The existing list object is emptied in place, not
            // replaced.
            this.Indicators.Clear();

            if (iocPaths == null || iocPaths.Length == 0)
            {
                return;
            }

            // Each path is handled on its own. Paths that do not exist are skipped silently, and a
            // path listed twice is loaded twice as two separate entries.
            foreach (string iocPath in iocPaths)
            {
                if (File.Exists(iocPath))
                {
                    // Nothing here catches exceptions from XmlUtils.Deserialize. If it throws for
                    // one file, the loop stops and the indicators from earlier paths stay in the
                    // list.
                    IndicatorOfCompromise indicatorOfCompromise = XmlUtils.Deserialize<IndicatorOfCompromise>(iocPath);

                    // Only indicators that deserialized and have at least one Definition entry are
                    // kept. A null result, or an indicator whose Definition is null or empty, is
                    // dropped.
                    if (indicatorOfCompromise != null && indicatorOfCompromise.Definition != null &&
                        indicatorOfCompromise.Definition.Count > 0)
                    {
                        // Indicators are appended in the order of iocPaths. For the folder
                        // overload that is the order Directory.GetFiles returns, which is not
                        // guaranteed to be sorted.
                        this.Indicators.Add(indicatorOfCompromise);
                    }
                }
            }
        }

        /// <summary>
        /// Loads every *.ioc file directly inside folderPath, not in its subfolders, by passing the
        /// list to the array overload. Unlike that overload, this one leaves the current indicators
        /// untouched when the folder path is empty, the folder is missing, or it holds no matching
        /// files. The clearing only happens inside the array overload.
        /// </summary>
        public void InitializeIndicators(string folderPath)
        {
            if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
            {
                string[] tempFiles;
                // On Windows the pattern match ignores letter case. A three-letter extension
                // pattern such as '*.ioc' also matches longer extensions that start with it, for
                // example 'a.iocx'.
                tempFiles = Directory.GetFiles(folderPath, "*.ioc", SearchOption.TopDirectoryOnly);
                
                if (tempFiles != null && tempFiles.Length > 0)
                {
                    // The clearing happens inside this call. A folder with at least one .ioc file
                    // therefore replaces all existing indicators, even when none of its files
                    // yields a usable indicator.
                    this.InitializeIndicators(tempFiles);
                }
            }
        }

        /// <summary>
        /// Gets an IScriptBuilder instance to reference
        /// </summary>
        /// <returns>IScriptBuilder</returns>
        public IScriptBuilder GetScriptBuilder()
        {
            // Each call builds a new ApolloScriptBuilder from the cached catalog and the current
            // Indicators list, and reading AllModules loads the catalog if needed. No builder is
            // reused between calls, so builder state never carries from one caller to the next.
            return new ApolloScriptBuilder(this.AllModules) { Indicators = this.Indicators };
        }

        /// <summary>
        /// Generates a new ScriptAdapter object from the indicator files in the given directory
        /// </summary>
        public IScriptAdapter CreateScriptAdapterFromIndicators(string iocDirectory, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            // Delegates to a fresh builder that gets the same catalog and indicators
            // GetScriptBuilder would give. iocDirectory, isIocOnly and baseScript are forwarded
            // unchanged.
            return new ApolloScriptBuilder(this.AllModules) { Indicators = this.Indicators }.CreateScriptAdapterFromIndicators(iocDirectory, isIocOnly, baseScript, false);
        }

        /// <summary>
        /// Generates a new ScriptAdapter object from the specified indicator terms
        /// </summary>
        public IScriptAdapter CreateScriptAdapterFromIndicatorTerms(List<string> indicatorTerms, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            // Same delegation for free-text indicator terms. The term list and baseScript go to a
            // new builder, and this instance's Indicators list is still attached to it.
            return new ApolloScriptBuilder(this.AllModules) { Indicators = this.Indicators }.CreateScriptAdapterFromIndicatorTerms(indicatorTerms, baseScript, false);
        }

        /// <summary>
        /// Generates a new ScriptAdapter object from the specified indicator files
        /// </summary>
        public IScriptAdapter CreateScriptAdapterFromIndicators(List<string> iocPaths, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            // Overload that takes explicit indicator file paths instead of a directory. The paths,
            // isIocOnly and baseScript go to a new builder that carries this instance's catalog
            // and indicators.
            return new ApolloScriptBuilder(this.AllModules) { Indicators = this.Indicators }.CreateScriptAdapterFromIndicators(iocPaths, isIocOnly, baseScript, false);
        }

        /// <summary>
        /// Creates the script adapter file and returns the output path
        /// </summary>
        /// <param name="scriptAdapter">the script adapter</param>
        /// <returns>the serialized output path</returns>
        public string CreateScriptFile(IScriptAdapter scriptAdapter, string location)
        {
            // A null adapter raises NullReferenceException with 'scriptAdapter' as its message,
            // not ArgumentNullException, before any template is read.
            if (scriptAdapter == null)
            {
                throw new NullReferenceException("scriptAdapter");
            }

            // Each 'as' cast yields null unless the adapter is of that type or derives from it.
            // The branches below are tried in the order driver acquisition, process acquisition,
            // audit, so an adapter matching more than one cast takes the earliest. An adapter
            // matching none raises 'Unknown Script Adapter Encountered' and nothing is written.
            DriverAcquisitionScript driverAcquisitionAdapter = scriptAdapter as DriverAcquisitionScript;
            ProcessAcquisitionScript processAcquisitionAdapter = scriptAdapter as ProcessAcquisitionScript;
            AuditScript auditAdapter = scriptAdapter as AuditScript;

            if (driverAcquisitionAdapter != null)
            {
                // The template path comes from the DefaultDriverAcquisitionAudit setting, made
                // application-relative. The template is read afresh on every call, edited in
                // memory, and written only to location.
                string defaultDriverAcquisitionAudit = PathUtils.MakeApplicationRelative(Settings.Default.DefaultDriverAcquisitionAudit);
                Script defaultDriverAcquisition = XmlUtils.Deserialize<Script>(defaultDriverAcquisitionAudit);

                // A failed deserialization and a template without a command list are both rejected
                // with an exception, so no output file is written in either case.
                if (defaultDriverAcquisition == null || defaultDriverAcquisition.CommandList == null)
                {
                    throw new ApplicationException("Unable to deserialize the default driver acquisition audit");
                }

                ParameterListModuleConfig driverAcquisitionConfig = null;                

                // Scans every command without stopping. If the template holds several
                // 'w32driver-memoryacquire' commands, the last one decides the configuration used,
                // and the others keep their template values. Commands for other modules are left
                // as they are.
                foreach (ScriptCommand cmd in defaultDriverAcquisition.CommandList)
                {
                    ExecuteModuleCommand execute = cmd as ExecuteModuleCommand;
                    if (execute != null && execute.Module != null && execute.Module.Name == "w32driver-memoryacquire")
                    {
                        // The configuration must be a ParameterListModuleConfig. Any other
                        // configuration type leaves driverAcquisitionConfig null, so there is
                        // nothing to edit.
                        driverAcquisitionConfig = execute.Configuration as ParameterListModuleConfig;
                    }
                }

                // When no matching command or parameter list was found, nothing is changed and the
                // template is written out unmodified.
                if (driverAcquisitionConfig != null && driverAcquisitionConfig.Parameters != null)
                {
                    // Driver name param
                    driverAcquisitionConfig.Parameters["driver name"].Value = driverAcquisitionAdapter.DriverName;

                    // With FromImage the 'memory file' parameter is set to ImageLocation.
                    // Otherwise the parameter is removed from the command entirely instead of
                    // keeping its template value, so the written script names no memory file.
                    if (driverAcquisitionAdapter.FromImage)
                    {
                        driverAcquisitionConfig.Parameters["memory file"].Value = driverAcquisitionAdapter.ImageLocation;
                    }
                    else
                    {
                        driverAcquisitionConfig.Parameters.Remove(driverAcquisitionConfig.Parameters["memory file"]);
                    }
                }

                // save the file
                XmlUtils.Serialize(location, defaultDriverAcquisition);
            }
            else if (processAcquisitionAdapter != null)
            {
                // Same template flow as the driver branch, but using the
                // DefaultProcessAcquisitionAudit setting.
                string defaultProcessAcquisitionAudit = PathUtils.MakeApplicationRelative(Settings.Default.DefaultProcessAcquisitionAudit);
                Script defaultProcessAcquisition = XmlUtils.Deserialize<Script>(defaultProcessAcquisitionAudit);

                if (defaultProcessAcquisition == null || defaultProcessAcquisition.CommandList == null)
                {
                    throw new ApplicationException("Unable to deserialize the default driver acquisition audit");
                }

                ParameterListModuleConfig processAcquisitionConfig = null; 

                foreach (ScriptCommand cmd in defaultProcessAcquisition.CommandList)
                {
                    ExecuteModuleCommand execute = cmd as ExecuteModuleCommand;
                    if (execute != null && execute.Module != null && execute.Module.Name == "w32processes-memoryacquire")
                    {
                        // As in the driver branch, the last command named
                        // 'w32processes-memoryacquire' decides the configuration used. A
                        // configuration that is not a parameter list leaves nothing to edit.
                        processAcquisitionConfig = execute.Configuration as ParameterListModuleConfig;
                    }
                }

                // The process ID is written into 'pid'. 'memory file' follows the driver rule: it
                // is set to ImageLocation when FromImage and removed otherwise.
                if (processAcquisitionConfig != null && processAcquisitionConfig.Parameters != null)
                {
                    // Process ID param
                    processAcquisitionConfig.Parameters["pid"].Value = processAcquisitionAdapter.Pid;

                    if (processAcquisitionAdapter.FromImage)
                    {
                        processAcquisitionConfig.Parameters["memory file"].Value = processAcquisitionAdapter.ImageLocation;
                    }
                    else
                    {
                        processAcquisitionConfig.Parameters.Remove(processAcquisitionConfig.Parameters["memory file"]);
                    }
                }

                // save the file
                XmlUtils.Serialize(location, defaultProcessAcquisition);
            }
            else if (auditAdapter != null)
            {
                // The audit branch starts from the default audit template named in settings, made
                // application-relative, and edits a fresh in-memory copy of it.
                string defaultAuditScript = PathUtils.MakeApplicationRelative(Settings.Default.DefaultMemoryzeAudit);
                Script defaultAudit = XmlUtils.Deserialize<Script>(defaultAuditScript);

                if (defaultAudit == null || defaultAudit.CommandList == null)
                {
                    throw new ApplicationException("Unable to deserialize the default memoryze audit");
                }

                // One slot per recognised module, 30 in all, each left null when the template
                // lacks that module. The slots hold the command objects from the template's
                // CommandList, so setting parameters through them edits the script that is
                // serialized at the end.
                ExecuteModuleCommand driverImage = null;
                ExecuteModuleCommand driverList = null;
                ExecuteModuleCommand hooks = null;
                ExecuteModuleCommand processMemory = null;
                ExecuteModuleCommand processAPIs = null;
                ExecuteModuleCommand processHandles = null;
                ExecuteModuleCommand memImage = null;
                ExecuteModuleCommand systemInfo = null;
                ExecuteModuleCommand drives = null;
                ExecuteModuleCommand eventLogs = null;
                ExecuteModuleCommand fileListApi = null;
                ExecuteModuleCommand fileListRaw = null;
                ExecuteModuleCommand networkARP = null;
                ExecuteModuleCommand networkDNS = null;
                ExecuteModuleCommand networkRoute = null;
                ExecuteModuleCommand portList = null;
                ExecuteModuleCommand persistence = null;
                ExecuteModuleCommand winPrefetch = null;
                ExecuteModuleCommand hiveListing = null;
                ExecuteModuleCommand registryApi = null;
                ExecuteModuleCommand registryRaw = null;
                ExecuteModuleCommand services = null;
                ExecuteModuleCommand systemRestore = null;
                ExecuteModuleCommand tasks = null;
                ExecuteModuleCommand userAccounts = null;
                ExecuteModuleCommand volumes = null;
                ExecuteModuleCommand cookieHistory = null;
                ExecuteModuleCommand fileDownloadHistory = null;
                ExecuteModuleCommand formHistory = null;
                ExecuteModuleCommand urlHistory = null;

                // Module names are compared exactly and case-sensitively. There is no break, so a
                // later command with the same module name replaces an earlier one in its slot, and
                // only the last one is configured or removed. Commands for modules not named here
                // stay in the script unchanged.
                foreach (ScriptCommand cmd in defaultAudit.CommandList)
                {
                    // Only ExecuteModuleCommand instances that have a Module are considered. Other
                    // command types in the list are skipped by the cast.
                    ExecuteModuleCommand execute = cmd as ExecuteModuleCommand;
                    if (execute != null && execute.Module != null)
                    {
                        // Driver data modules
                        if (execute.Module.Name == "w32drivers-signature")
                        {
                            driverImage = execute;
                        }
                        else if (execute.Module.Name == "w32drivers-modulelist")
                        {
                            driverList = execute;
                        }
                        else if (execute.Module.Name == "w32kernel-hookdetection")
                        {
                            hooks = execute;
                        }
                        else if (execute.Module.Name == "w32processes-memory")
                        {
                            processMemory = execute;
                        }
                        else if (execute.Module.Name == "w32processes-API")
                        {
                            processAPIs = execute;
                        }
                        else if (execute.Module.Name == "w32processes-handle")
                        {
                            processHandles = execute;
                        }
                        else if (execute.Module.Name == "w32memory-acquisition")
                        {
                            memImage = execute;
                        }
                        else if (execute.Module.Name == "w32system")
                        {
                            systemInfo = execute;
                        }
                        else if (execute.Module.Name == "w32disks")
                        {
                            drives = execute;
                        }
                        else if (execute.Module.Name == "w32eventlogs")
                        {
                            eventLogs = execute;
                        }
                        else if (execute.Module.Name == "w32apifiles")
                        {
                            fileListApi = execute;
                        }
                        else if (execute.Module.Name == "w32rawfiles")
                        {
                            fileListRaw = execute;
                        }
                        else if (execute.Module.Name == "w32network-arp")
                        {
                            networkARP = execute;
                        }
                        else if (execute.Module.Name == "w32network-dns")
                        {
                            networkDNS = execute;
                        }
                        else if (execute.Module.Name == "w32network-route")
                        {
                            networkRoute = execute;
                        }
                        else if (execute.Module.Name == "w32ports")
                        {
                            portList = execute;
                        }
                        else if (execute.Module.Name == "w32scripting-persistence")
                        {
                            persistence = execute;
                        }
                        else if (execute.Module.Name == "w32prefetch")
                        {
                            winPrefetch = execute;
                        }
                        else if (execute.Module.Name == "w32hivelist")
                        {
                            hiveListing = execute;
                        }
                        else if (execute.Module.Name == "w32registryapi")
                        {
                            registryApi = execute;
                        }
                        else if (execute.Module.Name == "w32registryraw")
                        {
                            registryRaw = execute;
                        }
                        else if (execute.Module.Name == "w32services")
                        {
                            services = execute;
                        }
                        else if (execute.Module.Name == "w32systemrestore")
                        {
                            systemRestore = execute;
                        }
                        else if (execute.Module.Name == "w32tasks")
                        {
                            tasks = execute;
                        }
                        else if (execute.Module.Name == "w32useraccounts")
                        {
                            userAccounts = execute;
                        }
                        else if (execute.Module.Name == "w32volumes")
                        {
                            volumes = execute;
                        }
                        else if (execute.Module.Name == "cookiehistory")
                        {
                            cookieHistory = execute;
                        }
                        else if (execute.Module.Name == "filedownloadhistory")
                        {
                            fileDownloadHistory = execute;
                        }
                        else if (execute.Module.Name == "formhistory")
                        {
                            formHistory = execute;
                        }
                        else if (execute.Module.Name == "urlhistory")
                        {
                            urlHistory = execute;
                        }
                    }
                }

                // Commands whose parameter group is disabled are collected here and removed after
                // all configuration is done. The image-related removals below, by contrast, edit
                // CommandList straight away.
                List<ExecuteModuleCommand> removeList = new List<ExecuteModuleCommand>();

                // The memory acquisition command survives only when full acquisition is enabled
                // and the audit is not of an existing image. For example EnableFullAcquire = true
                // with FromImage = false keeps it. FromImage = true removes it even when full
                // acquisition is requested.
                if (memImage != null)
                {
                    if (!auditAdapter.EnableFullAcquire || auditAdapter.FromImage)
                    {
                        defaultAudit.CommandList.Remove(memImage);
                    }
                }

                // Image-based audits drop the system information command outright, before any
                // parameter is checked. For live audits it is configured only when the command has
                // both a module and a configuration. A command lacking either is left in the
                // script exactly as the template has it.
                if (systemInfo != null && auditAdapter.FromImage)
                {
                    defaultAudit.CommandList.Remove(systemInfo);
                }
                else if (systemInfo != null && systemInfo.Module != null && systemInfo.Configuration != null)
                {
                    if (auditAdapter.SystemParameters.Enabled)
                    {
                        // The hibernation flag is written only when the template already defines
                        // that parameter; it is never added here.
                        ParameterListModuleConfig cfg = systemInfo.Configuration as ParameterListModuleConfig;

                        if (cfg.Parameters != null && cfg.Parameters != null && cfg.Parameters["Prevent Hibernation"] != null)
                        {
                            cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.SystemParameters.PreventHibernation;
                        }
                    }
                    else
                    {
                        // A disabled system section is queued rather than removed at once, so it
                        // leaves the script in the final pass along with the other disabled
                        // commands.
                        removeList.Add(systemInfo);
                    }
                }

                // Driver signature command: kept and configured when DriverParameters.Enabled is
                // set, queued for removal otherwise. Like every block below, it is skipped
                // entirely when the command is absent or lacks a module or configuration.
                if (driverImage != null && driverImage.Module != null && driverImage.Configuration != null)
                {
                    if (auditAdapter.DriverParameters.Enabled)
                    {
                        ParameterListModuleConfig cfg = driverImage.Configuration as ParameterListModuleConfig;

                        if (cfg.Parameters != null && cfg.Parameters != null)
                        {
                            // The XPath filter is attached through ApolloScriptBuilder's static
                            // helper before any parameter is touched, and only when the adapter
                            // asks for it.
                            if (auditAdapter.UseDriverSignatureXpathFilter)
                            {
                                ApolloScriptBuilder.AddXpathFilterToCommand(driverImage, auditAdapter.DriverSignatureXpathFilter);
                            }

                            // Template parameters are overwritten, never created. Each name is
                            // looked up first, and a parameter the template lacks stays absent
                            // from the script.
                            if (cfg.Parameters["enumerate imports"] != null)
                            {
                                cfg.Parameters["enumerate imports"].Value = auditAdapter.DriverParameters.EnumerateImports;
                            }

                            if (cfg.Parameters["enumerate exports"] != null)
                            {
                                cfg.Parameters["enumerate exports"].Value = auditAdapter.DriverParameters.EnumerateExports;
                            }

                            if (cfg.Parameters["strings"] != null)
                            {
                                cfg.Parameters["strings"].Value = auditAdapter.DriverParameters.GetStrings;
                            }

                            if (cfg.Parameters["Preserve Times"] != null)
                            {
                                cfg.Parameters["Preserve Times"].Value = auditAdapter.DriverParameters.PreserveTimes;
                            }

                            // Hashing and signature checks are switched off for image-based audits
                            // whatever the adapter chose. For example MD5 = true with FromImage =
                            // true writes false. Plain flags such as imports, exports and strings
                            // pass through unchanged.
                            if (cfg.Parameters["MD5"] != null)
                            {
                                cfg.Parameters["MD5"].Value = auditAdapter.DriverParameters.MD5 && !auditAdapter.FromImage;
                            }

                            if (cfg.Parameters["SHA1"] != null)
                            {
                                cfg.Parameters["SHA1"].Value = auditAdapter.DriverParameters.SHA1 && !auditAdapter.FromImage;
                            }

                            if (cfg.Parameters["SHA256"] != null)
                            {
                                cfg.Parameters["SHA256"].Value = auditAdapter.DriverParameters.SHA256 && !auditAdapter.FromImage;
                            }

                            if (cfg.Parameters["Verify Digital Signatures"] != null)
                            {
                                cfg.Parameters["Verify Digital Signatures"].Value = auditAdapter.DriverParameters.VerifyDigitalSignatures && !auditAdapter.FromImage;
                            }

                            if (cfg.Parameters["raw mode"] != null)
                            {
                                cfg.Parameters["raw mode"].Value = auditAdapter.DriverParameters.RawMode;
                            }

                            // Unlike the lookups above, this appends a new 'shortest matched
                            // string' entry whenever string extraction is on, whether or not the
                            // template already has one.
                            if (auditAdapter.DriverParameters.GetStrings)
                            {
                                cfg.Parameters.Add(new ParameterValue("shortest matched string", auditAdapter.DriverParameters.ShortestMatchedString));
                            }

                            // The image path is appended as a new 'memory file' parameter only for
                            // image-based audits with a non-empty ImageLocation. Live audits get
                            // no such entry.
                            if (auditAdapter.FromImage && !string.IsNullOrEmpty(auditAdapter.ImageLocation))
                            {
                                cfg.Parameters.Add(new ParameterValue("memory file", auditAdapter.ImageLocation));
                            }

                            // Prevent Hibernation is set last, after the appended parameters, from
                            // the driver parameter group.
                            if (cfg.Parameters["Prevent Hibernation"] != null)
                            {
                                cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.DriverParameters.PreventHibernation;
                            }
                        }
                    }
                    else
                    {
                        removeList.Add(driverImage);
                    }
                }

                // The driver module list shares DriverParameters.Enabled with the signature
                // command, so the two are kept or removed together. Only the filter, memory file
                // and hibernation settings apply to this command.
                if (driverList != null && driverList.Module != null && driverList.Configuration != null)
                {
                    if (auditAdapter.DriverParameters.Enabled)
                    {
                        ParameterListModuleConfig cfg = driverList.Configuration as ParameterListModuleConfig;

                        if (cfg.Parameters != null && cfg.Parameters != null)
                        {
                            if (auditAdapter.UseDriverModuleListXpathFilter)
                            {
                                ApolloScriptBuilder.AddXpathFilterToCommand(driverList, auditAdapter.DriverModuleListXpathFilter);
                            }

                            if (auditAdapter.FromImage && !string.IsNullOrEmpty(auditAdapter.ImageLocation))
                            {
                                cfg.Parameters.Add(new ParameterValue("memory file", auditAdapter.ImageLocation));
                            }                            

                            if (cfg.Parameters["Prevent Hibernation"] != null)
                            {
                                cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.DriverParameters.PreventHibernation;
                            }
                        }
                    }
                    else
                    {
                        removeList.Add(driverList);
                    }
                }

                // Hook detection follows the same keep, configure or queue pattern, driven by
                // HookDetectionParameters. Its signature verification is forced off for
                // image-based audits, like the driver hashes.
                if (hooks != null && hooks.Module != null && hooks.Configuration != null)
                {
                    if (auditAdapter.HookDetectionParameters.Enabled)
                    {
                        ParameterListModuleConfig cfg = hooks.Configuration as ParameterListModuleConfig;

                        if (cfg.Parameters != null && cfg.Parameters != null)
                        {
                            if (auditAdapter.UseHookDetectionXpathFilter)
                            {
                                ApolloScriptBuilder.AddXpathFilterToCommand(hooks, auditAdapter.HookDetectionXpathFilter);
                            }

                            // The idt, ssdt_index, ssdt_inline and drivers switches are copied
                            // directly from the adapter when the template defines them.
                            if (cfg.Parameters["idt"] != null)
                            {
                                cfg.Parameters["idt"].Value = auditAdapter.HookDetectionParameters.Idt;
                            }

                            if (cfg.Parameters["ssdt_index"] != null)
                            {
                                cfg.Parameters["ssdt_index"].Value = auditAdapter.HookDetectionParameters.SsdtIndex;
                            }

                            if (cfg.Parameters["ssdt_inline"] != null)
                            {
                                cfg.Parameters["ssdt_inline"].Value = auditAdapter.HookDetectionParameters.SsdtInline;
                            }

                            if (cfg.Parameters["drivers"] != null)
                            {
                                cfg.Parameters["drivers"].Value = auditAdapter.HookDetectionParameters.Drivers;
                            }

                            if (cfg.Parameters["Verify Digital Signatures"] != null)
                            {
                                cfg.Parameters["Verify Digital Signatures"].Value = auditAdapter.HookDetectionParameters.VerifyDigitalSignatures && !auditAdapter.FromImage;
                            }

                            if (auditAdapter.FromImage && !string.IsNullOrEmpty(auditAdapter.ImageLocation))
                            {
                                cfg.Parameters.Add(new ParameterValue("memory file", auditAdapter.ImageLocation));
                            }                            

                            if (cfg.Parameters["Prevent Hibernation"] != null)
                            {
                                cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.HookDetectionParameters.PreventHibernation;
                            }
                        }
                    }
                    else
                    {
                        removeList.Add(hooks);
                    }
                }

                // The process memory command is kept when process collection is enabled and Mode
                // is Memory or All; API or Handles mode queues it for removal. For example Mode =
                // Memory keeps only this one of the three process commands. Mode = All keeps all
                // three, the other two only on live audits that are not RedlineOnly.
                if (processMemory != null && processMemory.Module != null && processMemory.Configuration != null)
                {
                    if (auditAdapter.ProcessParameters.Enabled &&
                        (auditAdapter.ProcessParameters.Mode == ProcessParameters.ProcessMode.Memory ||
                        auditAdapter.ProcessParameters.Mode == ProcessParameters.ProcessMode.All))
                    {
                        ParameterListModuleConfig cfg = processMemory.Configuration as ParameterListModuleConfig;

                        if (cfg.Parameters != null && cfg.Parameters != null)
                        {
                            if (auditAdapter.UseProcessMemoryXpathFilter)
                            {
                                ApolloScriptBuilder.AddXpathFilterToCommand(processMemory, auditAdapter.ProcessMemoryXpathFilter);
                            }

                            // The pid is written only when the adapter supplies one whose text
                            // form is not empty. Otherwise the template's pid value stays.
                            if (cfg.Parameters["pid"] != null && auditAdapter.ProcessParameters.Pid != null && !string.IsNullOrEmpty(auditAdapter.ProcessParameters.Pid.ToString()))
                            {
                                cfg.Parameters["pid"].Value = auditAdapter.ProcessParameters.Pid;
                            }

                            // Likewise, the process name replaces the template value only when it
                            // is non-empty.
                            if (cfg.Parameters["process name"] != null && !string.IsNullOrEmpty(auditAdapter.ProcessParameters.ProcessName))
                            {
                                cfg.Parameters["process name"].Value = auditAdapter.ProcessParameters.ProcessName;
                            }

                            if (cfg.Parameters["handles"] != null)
                            {
                                cfg.Parameters["handles"].Value = auditAdapter.ProcessParameters.Handles;
                            }

                            if (cfg.Parameters["sections"] != null)
                            {
                                cfg.Parameters["sections"].Value = auditAdapter.ProcessParameters.Sections;
                            }

                            if (cfg.Parameters["ports"] != null)
                            {
                                cfg.Parameters["ports"].Value = auditAdapter.ProcessParameters.Ports;
                            }

                            if (cfg.Parameters["enumerate imports"] != null)
                            {
                                cfg.Parameters["enumerate imports"].Value = auditAdapter.ProcessParameters.EnumerateImports;
                            }

                            if (cfg.Parameters["enumerate exports"] != null)
                            {
                                cfg.Parameters["enumerate exports"].Value = auditAdapter.ProcessParameters.EnumerateExports;
                            }

                            // Content regexes are written as a string array, and only when the
                            // adapter's value really is a List<string>. Any other collection type,
                            // or null, leaves the template value in place.
                            if (cfg.Parameters["Content Regex"] != null)
                            {
                                List<string> contentRegexList = auditAdapter.ProcessParameters.ContentRegex as List<string>;

                                if (contentRegexList != null)
                                {
                                    cfg.Parameters["Content Regex"].Value = contentRegexList.ToArray();
                                }
                            }
                            
                            if (cfg.Parameters["Preserve Times"] != null)
                            {
                                cfg.Parameters["Preserve Times"].Value = auditAdapter.ProcessParameters.PreserveTimes;
                            }

                            // MemD5 passes through even for image-based audits. The MD5, SHA1,
                            // SHA256 and signature flags that follow are forced off in that case.
                            if (cfg.Parameters["MemD5"] != null)
                            {
                                cfg.Parameters["MemD5"].Value = auditAdapter.ProcessParameters.MemD5;
                            }

                            if (cfg.Parameters["MD5"] != null)
                            {
                                cfg.Parameters["MD5"].Value = auditAdapter.ProcessParameters.MD5 && !auditAdapter.FromImage;
                            }

                            if (cfg.Parameters["SHA1"] != null)
                            {
                                cfg.Parameters["SHA1"].Value = auditAdapter.ProcessParameters.SHA1 && !auditAdapter.FromImage;
                            }

                            if (cfg.Parameters["SHA256"] != null)
                            {
                                cfg.Parameters["SHA256"].Value = auditAdapter.ProcessParameters.SHA256 && !auditAdapter.FromImage;
                            }

                            if (cfg.Parameters["Verify Digital Signatures"] != null)
                            {
                                cfg.Parameters["Verify Digital Signatures"].Value = auditAdapter.ProcessParameters.VerifyDigitalSignatures && !auditAdapter.FromImage;
                            }

                            if (cfg.Parameters["raw mode"] != null)
                            {
                                cfg.Parameters["raw mode"].Value = auditAdapter.ProcessParameters.RawMode;
                            }

                            if (cfg.Parameters["detect injected dlls"] != null)
                            {
                                cfg.Parameters["detect injected dlls"].Value = auditAdapter.ProcessParameters.DetectInjectedDll;
                            }

                            if (cfg.Parameters["strings"] != null)
                            {
                                cfg.Parameters["strings"].Value = auditAdapter.ProcessParameters.GetStrings;
                            }

                            // When strings are requested, a 'shortest matched string' entry is
                            // appended, as for drivers. The image path follows for image-based
                            // audits.
                            if (auditAdapter.ProcessParameters.GetStrings)
                            {
                                cfg.Parameters.Add(new ParameterValue("shortest matched string", auditAdapter.ProcessParameters.ShortestMatchedString));
                            }

                            if (auditAdapter.FromImage && !string.IsNullOrEmpty(auditAdapter.ImageLocation))
                            {
                                cfg.Parameters.Add(new ParameterValue("memory file", auditAdapter.ImageLocation));
                            }
                        
                            if (cfg.Parameters["Prevent Hibernation"] != null)
                            {
                                cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.ProcessParameters.PreventHibernation;
                            }
                        }
                    }
                    else
                    {
                        removeList.Add(processMemory);
                    }
                }

                // RedlineOnly or image-based audits remove 24 live-system commands at once: disks,
                // event logs, both file listings, ARP, DNS, route, ports, persistence, process API
                // and handle lists, prefetch, hives, both registry listings, services, system
                // restore, tasks, user accounts, volumes and the four browser-history commands.
                // Driver, hook, process memory and memory acquisition commands stay under the
                // rules above. System information was removed above only for image audits, so it
                // survives RedlineOnly alone.
                if (auditAdapter.RedlineOnly || auditAdapter.FromImage)
                {
                    defaultAudit.CommandList.Remove(drives);
                    defaultAudit.CommandList.Remove(eventLogs);
                    defaultAudit.CommandList.Remove(fileListApi);
                    defaultAudit.CommandList.Remove(fileListRaw);
                    defaultAudit.CommandList.Remove(networkARP);
                    defaultAudit.CommandList.Remove(networkDNS);
                    defaultAudit.CommandList.Remove(networkRoute);
                    defaultAudit.CommandList.Remove(portList);
                    defaultAudit.CommandList.Remove(persistence);
                    defaultAudit.CommandList.Remove(processAPIs);
                    defaultAudit.CommandList.Remove(processHandles);
                    defaultAudit.CommandList.Remove(winPrefetch);
                    defaultAudit.CommandList.Remove(hiveListing);
                    defaultAudit.CommandList.Remove(registryApi);
                    defaultAudit.CommandList.Remove(registryRaw);
                    defaultAudit.CommandList.Remove(services);
                    defaultAudit.CommandList.Remove(systemRestore);
                    defaultAudit.CommandList.Remove(tasks);
                    defaultAudit.CommandList.Remove(userAccounts);
                    defaultAudit.CommandList.Remove(volumes);
                    defaultAudit.CommandList.Remove(cookieHistory);
                    defaultAudit.CommandList.Remove(fileDownloadHistory);
                    defaultAudit.CommandList.Remove(formHistory);
                    defaultAudit.CommandList.Remove(urlHistory);
                }
                else
                {
                    // Live audits that are not RedlineOnly configure each remaining command from
                    // its own parameter group. A group whose Enabled flag is off queues its
                    // command for removal.
                    if (drives != null && drives.Module != null && drives.Configuration != null)
                    {
                        if (auditAdapter.DiskParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = drives.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseDiskXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(drives, auditAdapter.DiskXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.DiskParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(drives);
                        }
                    }

                    // The process API listing is kept for Mode All or API, and process handles for
                    // Mode All or Handles. Both take their hibernation flag from
                    // ProcessParameters.
                    if (processAPIs != null && processAPIs.Module != null && processAPIs.Configuration != null)
                    {
                        if (auditAdapter.ProcessParameters.Enabled &&
                            (auditAdapter.ProcessParameters.Mode == ProcessParameters.ProcessMode.All || auditAdapter.ProcessParameters.Mode == ProcessParameters.ProcessMode.API))
                        {
                            ParameterListModuleConfig cfg = processAPIs.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseProcessApiXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(processAPIs, auditAdapter.ProcessApiXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.ProcessParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(processAPIs);
                        }
                    }

                    if (processHandles != null && processHandles.Module != null && processHandles.Configuration != null)
                    {
                        if (auditAdapter.ProcessParameters.Enabled &&
                            (auditAdapter.ProcessParameters.Mode == ProcessParameters.ProcessMode.Handles || auditAdapter.ProcessParameters.Mode == ProcessParameters.ProcessMode.All))
                        {
                            ParameterListModuleConfig cfg = processHandles.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseProcessHandleXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(processHandles, auditAdapter.ProcessHandleXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.ProcessParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(processHandles);
                        }
                    }

                    // Event logs: the eventlog and eventlogfullpath entries are replaced through
                    // AddParams, which expands a list of names into one parameter entry per name.
                    if (eventLogs != null && eventLogs.Module != null && eventLogs.Configuration != null)
                    {
                        if (auditAdapter.EventlogParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = eventLogs.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseEventlogXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(eventLogs, auditAdapter.EventlogXpathFilter);
                                }

                                // For example, an Eventlog list of 'Application' and 'System'
                                // removes the template's eventlog entry and appends two eventlog
                                // entries, one per name. An empty list or a value that is not a
                                // list leaves the template entry as it is.
                                if (cfg.Parameters["eventlog"] != null)
                                {
                                    AddParams("eventlog", auditAdapter.EventlogParameters.Eventlog, cfg);
                                }

                                if (cfg.Parameters["eventlogfullpath"] != null)
                                {
                                    AddParams("eventlogfullpath", auditAdapter.EventlogParameters.Eventlogfullpath, cfg);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.EventlogParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(eventLogs);
                        }
                    }

                    if (fileListApi != null && fileListApi.Module != null && fileListApi.Configuration != null)
                    {
                        // The API file listing runs for Mode Both or API, and the raw listing
                        // further down runs for Both or Raw. Mode Both therefore keeps both
                        // commands, with the same file settings applied to each.
                        if (auditAdapter.FileParameters.Enabled &&
                            (auditAdapter.FileParameters.Mode == FileParameters.FileMode.Both || auditAdapter.FileParameters.Mode == FileParameters.FileMode.API))
                        {
                            ParameterListModuleConfig cfg = fileListApi.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseFileApiXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(fileListApi, auditAdapter.FileApiXpathFilter);
                                }

                                // Path and Regex replace the template values only when non-empty,
                                // so an empty adapter field keeps the template default.
                                if (cfg.Parameters["Path"] != null && !string.IsNullOrEmpty(auditAdapter.FileParameters.Path))
                                {
                                    cfg.Parameters["Path"].Value = auditAdapter.FileParameters.Path;
                                }

                                if (cfg.Parameters["Regex"] != null && !string.IsNullOrEmpty(auditAdapter.FileParameters.Regex))
                                {
                                    cfg.Parameters["Regex"].Value = auditAdapter.FileParameters.Regex;
                                }

                                // Depth is appended as a new parameter whenever the adapter sets
                                // it, rather than overwriting an existing entry.
                                if (auditAdapter.FileParameters.Depth != null)
                                {
                                    cfg.Parameters.Add(new ParameterValue("Depth", auditAdapter.FileParameters.Depth));
                                }

                                // Hash flags are copied without the image check used for drivers
                                // and processes, because this block runs only when the audit is
                                // not image-based.
                                if (cfg.Parameters["MD5"] != null)
                                {
                                    cfg.Parameters["MD5"].Value = auditAdapter.FileParameters.MD5;
                                }

                                if (cfg.Parameters["SHA1"] != null)
                                {
                                    cfg.Parameters["SHA1"].Value = auditAdapter.FileParameters.SHA1;
                                }

                                if (cfg.Parameters["SHA256"] != null)
                                {
                                    cfg.Parameters["SHA256"].Value = auditAdapter.FileParameters.SHA256;
                                }

                                if (cfg.Parameters["Analyze Entropy"] != null)
                                {
                                    cfg.Parameters["Analyze Entropy"].Value = auditAdapter.FileParameters.AnalyzeEntropy;
                                }

                                if (cfg.Parameters["Enumerate Imports"] != null)
                                {
                                    cfg.Parameters["Enumerate Imports"].Value = auditAdapter.FileParameters.EnumerateImports;
                                }

                                if (cfg.Parameters["Enumerate Exports"] != null)
                                {
                                    cfg.Parameters["Enumerate Exports"].Value = auditAdapter.FileParameters.EnumerateExports;
                                }

                                if (cfg.Parameters["Analyze File Anomalies"] != null)
                                {
                                    cfg.Parameters["Analyze File Anomalies"].Value = auditAdapter.FileParameters.AnalyzeFileAnomalies;
                                }

                                if (cfg.Parameters["Scan Entry Point Distance"] != null)
                                {
                                    cfg.Parameters["Scan Entry Point Distance"].Value = auditAdapter.FileParameters.ScanEntryPointDistance;
                                }

                                if (cfg.Parameters["Verify Digital Signatures"] != null)
                                {
                                    cfg.Parameters["Verify Digital Signatures"].Value = auditAdapter.FileParameters.VerifyDigitalSignatures;
                                }

                                // Size limits, hash filters and content regexes are each written
                                // as string arrays, and only when the adapter holds a
                                // List<string>. Otherwise the template value stays.
                                if (cfg.Parameters["Minimum Sizes"] != null)
                                {
                                    List<string> minimumSizes = auditAdapter.FileParameters.MinimumSizes as List<string>;

                                    if (minimumSizes != null)
                                    {
                                        cfg.Parameters["Minimum Sizes"].Value = minimumSizes.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Maximum Sizes"] != null)
                                {
                                    List<string> maximumSizes = auditAdapter.FileParameters.MaximumSizes as List<string>;

                                    if (maximumSizes != null)
                                    {
                                        cfg.Parameters["Maximum Sizes"].Value = maximumSizes.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Filter MD5"] != null)
                                {
                                    List<string> filterMD5 = auditAdapter.FileParameters.FilterMD5 as List<string>;

                                    if (filterMD5 != null)
                                    {
                                        cfg.Parameters["Filter MD5"].Value = filterMD5.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Filter SHA1"] != null)
                                {
                                    List<string> filterSHA1 = auditAdapter.FileParameters.FilterSHA1 as List<string>;

                                    if (filterSHA1 != null)
                                    {
                                        cfg.Parameters["Filter SHA1"].Value = filterSHA1.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Filter SHA256"] != null)
                                {
                                    List<string> filterSHA256 = auditAdapter.FileParameters.FilterSHA256 as List<string>;

                                    if (filterSHA256 != null)
                                    {
                                        cfg.Parameters["Filter SHA256"].Value = filterSHA256.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Content Regex"] != null)
                                {
                                    List<string> contentRegexList = auditAdapter.FileParameters.ContentRegex as List<string>;

                                    if (contentRegexList != null)
                                    {
                                        cfg.Parameters["Content Regex"].Value = contentRegexList.ToArray();
                                    }
                                }

                                if (cfg.Parameters["AND Operator"] != null)
                                {
                                    cfg.Parameters["AND Operator"].Value = auditAdapter.FileParameters.AndOperator;
                                }

                                if (cfg.Parameters["Strings"] != null)
                                {
                                    cfg.Parameters["Strings"].Value = auditAdapter.FileParameters.GetStrings;
                                }

                                // As in the other modules, requesting strings appends a new
                                // 'shortest matched string' entry.
                                if (auditAdapter.FileParameters.GetStrings)
                                {
                                    cfg.Parameters.Add(new ParameterValue("shortest matched string", auditAdapter.FileParameters.ShortestMatchedString));
                                }

                                // Include Files, Include Directories, the resource options and
                                // Exclude Resource Types are mapped one to one from
                                // FileParameters.
                                if (cfg.Parameters["Include Files"] != null)
                                {
                                    cfg.Parameters["Include Files"].Value = auditAdapter.FileParameters.IncludeFiles;
                                }

                                if (cfg.Parameters["Include Directories"] != null)
                                {
                                    cfg.Parameters["Include Directories"].Value = auditAdapter.FileParameters.IncludeDirectories;
                                }

                                if (cfg.Parameters["Get Resources"] != null)
                                {
                                    cfg.Parameters["Get Resources"].Value = auditAdapter.FileParameters.GetResources;
                                }

                                if (cfg.Parameters["Get Resource Data"] != null)
                                {
                                    cfg.Parameters["Get Resource Data"].Value = auditAdapter.FileParameters.GetResourceData;
                                }

                                if (cfg.Parameters["Get Version Info"] != null)
                                {
                                    cfg.Parameters["Get Version Info"].Value = auditAdapter.FileParameters.GetVersionInfo;
                                }

                                if (cfg.Parameters["Exclude Resource Types"] != null)
                                {
                                    List<string> excludeResourceTypes = auditAdapter.FileParameters.ExcludeResourceTypes as List<string>;

                                    if (excludeResourceTypes != null)
                                    {
                                        cfg.Parameters["Exclude Resource Types"].Value = excludeResourceTypes.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Preserve Times"] != null)
                                {
                                    cfg.Parameters["Preserve Times"].Value = auditAdapter.FileParameters.PreserveTimes;
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.FileParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(fileListApi);
                        }
                    }

                    // The raw file listing repeats the API listing's settings, with its own XPath
                    // filter. It then adds the raw-only Active Files, Deleted Files and Parse NTFS
                    // INDX Buffers flags.
                    if (fileListRaw != null && fileListRaw.Module != null && fileListRaw.Configuration != null)
                    {
                        if (auditAdapter.FileParameters.Enabled &&
                            (auditAdapter.FileParameters.Mode == FileParameters.FileMode.Both || auditAdapter.FileParameters.Mode == FileParameters.FileMode.Raw))
                        {
                            ParameterListModuleConfig cfg = fileListRaw.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseFileRawXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(fileListRaw, auditAdapter.FileRawXpathFilter);
                                }

                                if (cfg.Parameters["Path"] != null && !string.IsNullOrEmpty(auditAdapter.FileParameters.Path))
                                {
                                    cfg.Parameters["Path"].Value = auditAdapter.FileParameters.Path;
                                }

                                if (cfg.Parameters["Regex"] != null && !string.IsNullOrEmpty(auditAdapter.FileParameters.Regex))
                                {
                                    cfg.Parameters["Regex"].Value = auditAdapter.FileParameters.Regex;
                                }

                                if (auditAdapter.FileParameters.Depth != null)
                                {
                                    cfg.Parameters.Add(new ParameterValue("Depth", auditAdapter.FileParameters.Depth));
                                }

                                if (cfg.Parameters["MD5"] != null)
                                {
                                    cfg.Parameters["MD5"].Value = auditAdapter.FileParameters.MD5;
                                }

                                if (cfg.Parameters["SHA1"] != null)
                                {
                                    cfg.Parameters["SHA1"].Value = auditAdapter.FileParameters.SHA1;
                                }

                                if (cfg.Parameters["SHA256"] != null)
                                {
                                    cfg.Parameters["SHA256"].Value = auditAdapter.FileParameters.SHA256;
                                }

                                if (cfg.Parameters["Analyze Entropy"] != null)
                                {
                                    cfg.Parameters["Analyze Entropy"].Value = auditAdapter.FileParameters.AnalyzeEntropy;
                                }

                                if (cfg.Parameters["Enumerate Imports"] != null)
                                {
                                    cfg.Parameters["Enumerate Imports"].Value = auditAdapter.FileParameters.EnumerateImports;
                                }

                                if (cfg.Parameters["Enumerate Exports"] != null)
                                {
                                    cfg.Parameters["Enumerate Exports"].Value = auditAdapter.FileParameters.EnumerateExports;
                                }

                                if (cfg.Parameters["Analyze File Anomalies"] != null)
                                {
                                    cfg.Parameters["Analyze File Anomalies"].Value = auditAdapter.FileParameters.AnalyzeFileAnomalies;
                                }

                                if (cfg.Parameters["Scan Entry Point Distance"] != null)
                                {
                                    cfg.Parameters["Scan Entry Point Distance"].Value = auditAdapter.FileParameters.ScanEntryPointDistance;
                                }

                                if (cfg.Parameters["Verify Digital Signatures"] != null)
                                {
                                    cfg.Parameters["Verify Digital Signatures"].Value = auditAdapter.FileParameters.VerifyDigitalSignatures;
                                }

                                if (cfg.Parameters["Minimum Sizes"] != null)
                                {
                                    List<string> minimumSizes = auditAdapter.FileParameters.MinimumSizes as List<string>;

                                    if (minimumSizes != null)
                                    {
                                        cfg.Parameters["Minimum Sizes"].Value = minimumSizes.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Maximum Sizes"] != null)
                                {
                                    List<string> maximumSizes = auditAdapter.FileParameters.MaximumSizes as List<string>;

                                    if (maximumSizes != null)
                                    {
                                        cfg.Parameters["Maximum Sizes"].Value = maximumSizes.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Filter MD5"] != null)
                                {
                                    List<string> filterMD5 = auditAdapter.FileParameters.FilterMD5 as List<string>;

                                    if (filterMD5 != null)
                                    {
                                        cfg.Parameters["Filter MD5"].Value = filterMD5.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Filter SHA1"] != null)
                                {
                                    List<string> filterSHA1 = auditAdapter.FileParameters.FilterSHA1 as List<string>;

                                    if (filterSHA1 != null)
                                    {
                                        cfg.Parameters["Filter SHA1"].Value = filterSHA1.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Filter SHA256"] != null)
                                {
                                    List<string> filterSHA256 = auditAdapter.FileParameters.FilterSHA256 as List<string>;

                                    if (filterSHA256 != null)
                                    {
                                        cfg.Parameters["Filter SHA256"].Value = filterSHA256.ToArray();
                                    }
                                }

                                if (cfg.Parameters["Content Regex"] != null)
                                {
                                    List<string> contentRegexList = auditAdapter.FileParameters.ContentRegex as List<string>;

                                    if (contentRegexList != null)
                                    {
                                        cfg.Parameters["Content Regex"].Value = contentRegexList.ToArray();
                                    }
                                }

                                if (cfg.Parameters["AND Operator"] != null)
                                {
                                    cfg.Parameters["AND Operator"].Value = auditAdapter.FileParameters.AndOperator;
                                }

                                if (cfg.Parameters["Strings"] != null)
                                {
                                    cfg.Parameters["Strings"].Value = auditAdapter.FileParameters.GetStrings;
                                }

                                if (auditAdapter.FileParameters.GetStrings)
                                {
                                    cfg.Parameters.Add(new ParameterValue("shortest matched string", auditAdapter.FileParameters.ShortestMatchedString));
                                }

                                if (cfg.Parameters["Include Files"] != null)
                                {
                                    cfg.Parameters["Include Files"].Value = auditAdapter.FileParameters.IncludeFiles;
                                }

                                if (cfg.Parameters["Include Directories"] != null)
                                {
                                    cfg.Parameters["Include Directories"].Value = auditAdapter.FileParameters.IncludeDirectories;
                                }

                                if (cfg.Parameters["Get Resources"] != null)
                                {
                                    cfg.Parameters["Get Resources"].Value = auditAdapter.FileParameters.GetResources;
                                }

                                if (cfg.Parameters["Get Resource Data"] != null)
                                {
                                    cfg.Parameters["Get Resource Data"].Value = auditAdapter.FileParameters.GetResourceData;
                                }

                                if (cfg.Parameters["Get Version Info"] != null)
                                {
                                    cfg.Parameters["Get Version Info"].Value = auditAdapter.FileParameters.GetVersionInfo;
                                }

                                if (cfg.Parameters["Exclude Resource Types"] != null)
                                {
                                    List<string> excludeResourceTypes = auditAdapter.FileParameters.ExcludeResourceTypes as List<string>;

                                    if (excludeResourceTypes != null)
                                    {
                                        cfg.Parameters["Exclude Resource Types"].Value = excludeResourceTypes.ToArray();
                                    }
                                }

                                // These three flags are set only in this raw block; the API
                                // listing never sets them.
                                if (cfg.Parameters["Active Files"] != null)
                                {
                                    cfg.Parameters["Active Files"].Value = auditAdapter.FileParameters.ActiveFiles;
                                }

                                if (cfg.Parameters["Deleted Files"] != null)
                                {
                                    cfg.Parameters["Deleted Files"].Value = auditAdapter.FileParameters.DeletedFiles;
                                }

                                if (cfg.Parameters["Parse NTFS INDX Buffers"] != null)
                                {
                                    cfg.Parameters["Parse NTFS INDX Buffers"].Value = auditAdapter.FileParameters.ParseNTFSIndexBuffers;
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.FileParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(fileListRaw);
                        }
                    }

                    // The ARP, DNS and route commands each depend on their own parameter group.
                    // They receive only an optional XPath filter and the hibernation flag.
                    if (networkARP != null && networkARP.Module != null && networkARP.Configuration != null)
                    {
                        if (auditAdapter.NetworkArpParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = networkARP.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseNetworkArpXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(networkARP, auditAdapter.NetworkArpXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.NetworkArpParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(networkARP);
                        }
                    }

                    if (networkDNS != null && networkDNS.Module != null && networkDNS.Configuration != null)
                    {
                        if (auditAdapter.NetworkDnsParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = networkDNS.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseNetworkDnsXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(networkDNS, auditAdapter.NetworkDnsXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.NetworkDnsParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(networkDNS);
                        }
                    }

                    if (networkRoute != null && networkRoute.Module != null && networkRoute.Configuration != null)
                    {
                        if (auditAdapter.NetworkRouteParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = networkRoute.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseNetworkRouteXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(networkRoute, auditAdapter.NetworkRouteXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.NetworkRouteParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(networkRoute);
                        }
                    }

                    // Port list: the same minimal pattern, driven by PortParameters.
                    if (portList != null && portList.Module != null && portList.Configuration != null)
                    {
                        if (auditAdapter.PortParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = portList.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UsePortXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(portList, auditAdapter.PortXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.PortParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(portList);
                        }
                    }

                    // Persistence copies the hashing, time preservation, PE analysis, signature
                    // and resource flags from PersistenceParameters, each only when the template
                    // defines the parameter.
                    if (persistence != null && persistence.Module != null && persistence.Configuration != null)
                    {
                        if (auditAdapter.PersistenceParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = persistence.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UsePersistenceXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(persistence, auditAdapter.PersistenceXpathFilter);
                                }

                                if (cfg.Parameters["MD5"] != null)
                                {
                                    cfg.Parameters["MD5"].Value = auditAdapter.PersistenceParameters.MD5;
                                }

                                if (cfg.Parameters["SHA1"] != null)
                                {
                                    cfg.Parameters["SHA1"].Value = auditAdapter.PersistenceParameters.SHA1;
                                }

                                if (cfg.Parameters["SHA256"] != null)
                                {
                                    cfg.Parameters["SHA256"].Value = auditAdapter.PersistenceParameters.SHA256;
                                }

                                if (cfg.Parameters["Preserve Times"] != null)
                                {
                                    cfg.Parameters["Preserve Times"].Value = auditAdapter.PersistenceParameters.PreserveTimes;
                                }

                                if (cfg.Parameters["Analyze Entropy"] != null)
                                {
                                    cfg.Parameters["Analyze Entropy"].Value = auditAdapter.PersistenceParameters.AnalyzeEntropy;
                                }

                                if (cfg.Parameters["Enumerate Imports"] != null)
                                {
                                    cfg.Parameters["Enumerate Imports"].Value = auditAdapter.PersistenceParameters.EnumerateImports;
                                }

                                if (cfg.Parameters["Enumerate Exports"] != null)
                                {
                                    cfg.Parameters["Enumerate Exports"].Value = auditAdapter.PersistenceParameters.EnumerateExports;
                                }

                                if (cfg.Parameters["Analyze File Anomalies"] != null)
                                {
                                    cfg.Parameters["Analyze File Anomalies"].Value = auditAdapter.PersistenceParameters.AnalyzeFileAnomalies;
                                }

                                if (cfg.Parameters["Scan Entry Point Distance"] != null)
                                {
                                    cfg.Parameters["Scan Entry Point Distance"].Value = auditAdapter.PersistenceParameters.ScanEntryPointDistance;
                                }

                                if (cfg.Parameters["Verify Digital Signatures"] != null)
                                {
                                    cfg.Parameters["Verify Digital Signatures"].Value = auditAdapter.PersistenceParameters.VerifyDigitalSignatures;
                                }

                                if (cfg.Parameters["Get Resources"] != null)
                                {
                                    cfg.Parameters["Get Resources"].Value = auditAdapter.PersistenceParameters.GetResources;
                                }

                                if (cfg.Parameters["Get Version Info"] != null)
                                {
                                    cfg.Parameters["Get Version Info"].Value = auditAdapter.PersistenceParameters.GetVersionInfo;
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.PersistenceParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(persistence);
                        }
                    }

                    // Prefetch, and the hive listing after it, each take only the filter and the
                    // hibernation flag from their own parameter groups.
                    if (winPrefetch != null && winPrefetch.Module != null && winPrefetch.Configuration != null)
                    {
                        if (auditAdapter.PrefetchParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = winPrefetch.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UsePrefetchXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(winPrefetch, auditAdapter.PrefetchXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.PrefetchParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(winPrefetch);
                        }
                    }

                    if (hiveListing != null && hiveListing.Module != null && hiveListing.Configuration != null)
                    {
                        if (auditAdapter.HiveListParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = hiveListing.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseHiveListXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(hiveListing, auditAdapter.HiveListXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.HiveListParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(hiveListing);
                        }
                    }

                    if (registryApi != null && registryApi.Module != null && registryApi.Configuration != null)
                    {
                        // The registry API command runs for Mode Both or API, and the raw command
                        // for Both or Raw. Both use the same path, regex, type and depth handling.
                        if (auditAdapter.RegistryParameters.Enabled &&
                            (auditAdapter.RegistryParameters.Mode == RegistryParameters.RegistryMode.Both ||
                            auditAdapter.RegistryParameters.Mode == RegistryParameters.RegistryMode.API))
                        {
                            ParameterListModuleConfig cfg = registryApi.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseRegistryApiXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(registryApi, auditAdapter.RegistryApiXpathFilter);
                                }

                                // Path, Path Regex, Value Regex and Type overwrite the template
                                // only when non-empty. Depth, when set, is appended as a new
                                // entry.
                                if (cfg.Parameters["Path"] != null && !string.IsNullOrEmpty(auditAdapter.RegistryParameters.Path))
                                {
                                    cfg.Parameters["Path"].Value = auditAdapter.RegistryParameters.Path;
                                }

                                if (cfg.Parameters["Path Regex"] != null && !string.IsNullOrEmpty(auditAdapter.RegistryParameters.PathRegex))
                                {
                                    cfg.Parameters["Path Regex"].Value = auditAdapter.RegistryParameters.PathRegex;
                                }

                                if (cfg.Parameters["Value Regex"] != null && !string.IsNullOrEmpty(auditAdapter.RegistryParameters.ValueRegex))
                                {
                                    cfg.Parameters["Value Regex"].Value = auditAdapter.RegistryParameters.ValueRegex;
                                }

                                if (cfg.Parameters["Type"] != null && !string.IsNullOrEmpty(auditAdapter.RegistryParameters.RegexType))
                                {
                                    cfg.Parameters["Type"].Value = auditAdapter.RegistryParameters.RegexType;
                                }

                                if (auditAdapter.RegistryParameters.Depth != null)
                                {
                                    cfg.Parameters.Add(new ParameterValue("Depth", auditAdapter.RegistryParameters.Depth));
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.RegistryParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(registryApi);
                        }
                    }

                    if (registryRaw != null && registryRaw.Module != null && registryRaw.Configuration != null)
                    {
                        // Raw registry mirrors the API block and differs only in the mode it
                        // accepts and its XPath filter.
                        if (auditAdapter.RegistryParameters.Enabled &&
                            (auditAdapter.RegistryParameters.Mode == RegistryParameters.RegistryMode.Both ||
                            auditAdapter.RegistryParameters.Mode == RegistryParameters.RegistryMode.Raw))
                        {
                            ParameterListModuleConfig cfg = registryRaw.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseRegistryRawXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(registryRaw, auditAdapter.RegistryRawXpathFilter);
                                }

                                if (cfg.Parameters["Path"] != null && !string.IsNullOrEmpty(auditAdapter.RegistryParameters.Path))
                                {
                                    cfg.Parameters["Path"].Value = auditAdapter.RegistryParameters.Path;
                                }

                                if (cfg.Parameters["Path Regex"] != null && !string.IsNullOrEmpty(auditAdapter.RegistryParameters.PathRegex))
                                {
                                    cfg.Parameters["Path Regex"].Value = auditAdapter.RegistryParameters.PathRegex;
                                }

                                if (cfg.Parameters["Value Regex"] != null && !string.IsNullOrEmpty(auditAdapter.RegistryParameters.ValueRegex))
                                {
                                    cfg.Parameters["Value Regex"].Value = auditAdapter.RegistryParameters.ValueRegex;
                                }

                                if (cfg.Parameters["Type"] != null && !string.IsNullOrEmpty(auditAdapter.RegistryParameters.RegexType))
                                {
                                    cfg.Parameters["Type"].Value = auditAdapter.RegistryParameters.RegexType;
                                }

                                if (auditAdapter.RegistryParameters.Depth != null)
                                {
                                    cfg.Parameters.Add(new ParameterValue("Depth", auditAdapter.RegistryParameters.Depth));
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.RegistryParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(registryRaw);
                        }
                    }

                    // Services, and tasks below, copy the hash, signature, time-preservation and
                    // raw-mode flags from their own groups. There is no image check here because
                    // only live audits reach this branch.
                    if (services != null && services.Module != null && services.Configuration != null)
                    {
                        if (auditAdapter.ServiceParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = services.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseServiceXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(services, auditAdapter.ServiceXpathFilter);
                                }

                                if (cfg.Parameters["MD5"] != null)
                                {
                                    cfg.Parameters["MD5"].Value = auditAdapter.ServiceParameters.MD5;
                                }

                                if (cfg.Parameters["SHA1"] != null)
                                {
                                    cfg.Parameters["SHA1"].Value = auditAdapter.ServiceParameters.SHA1;
                                }

                                if (cfg.Parameters["SHA256"] != null)
                                {
                                    cfg.Parameters["SHA256"].Value = auditAdapter.ServiceParameters.SHA256;
                                }

                                if (cfg.Parameters["Verify Digital Signatures"] != null)
                                {
                                    cfg.Parameters["Verify Digital Signatures"].Value = auditAdapter.ServiceParameters.VerifyDigitalSignatures;
                                }

                                if (cfg.Parameters["Preserve Times"] != null)
                                {
                                    cfg.Parameters["Preserve Times"].Value = auditAdapter.ServiceParameters.PreserveTimes;
                                }

                                if (cfg.Parameters["raw mode"] != null)
                                {
                                    cfg.Parameters["raw mode"].Value = auditAdapter.ServiceParameters.RawMode;
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.ServiceParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(services);
                        }
                    }

                    // System restore follows the minimal filter-and-hibernation pattern, driven by
                    // SystemRestoreParameters.
                    if (systemRestore != null && systemRestore.Module != null && systemRestore.Configuration != null)
                    {
                        if (auditAdapter.SystemRestoreParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = systemRestore.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseSystemRestoreXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(systemRestore, auditAdapter.SystemRestoreXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.SystemRestoreParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(systemRestore);
                        }
                    }

                    if (tasks != null && tasks.Module != null && tasks.Configuration != null)
                    {
                        if (auditAdapter.TaskParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = tasks.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseTaskXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(tasks, auditAdapter.TaskXpathFilter);
                                }

                                if (cfg.Parameters["MD5"] != null)
                                {
                                    cfg.Parameters["MD5"].Value = auditAdapter.TaskParameters.MD5;
                                }

                                if (cfg.Parameters["SHA1"] != null)
                                {
                                    cfg.Parameters["SHA1"].Value = auditAdapter.TaskParameters.SHA1;
                                }

                                if (cfg.Parameters["SHA256"] != null)
                                {
                                    cfg.Parameters["SHA256"].Value = auditAdapter.TaskParameters.SHA256;
                                }

                                if (cfg.Parameters["Verify Digital Signatures"] != null)
                                {
                                    cfg.Parameters["Verify Digital Signatures"].Value = auditAdapter.TaskParameters.VerifyDigitalSignatures;
                                }

                                if (cfg.Parameters["Preserve Times"] != null)
                                {
                                    cfg.Parameters["Preserve Times"].Value = auditAdapter.TaskParameters.PreserveTimes;
                                }

                                if (cfg.Parameters["raw mode"] != null)
                                {
                                    cfg.Parameters["raw mode"].Value = auditAdapter.TaskParameters.RawMode;
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.TaskParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(tasks);
                        }
                    }

                    // User accounts use the same minimal pattern, driven by UserAccountParameters.
                    if (userAccounts != null && userAccounts.Module != null && userAccounts.Configuration != null)
                    {
                        if (auditAdapter.UserAccountParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = userAccounts.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseUserAccountXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(userAccounts, auditAdapter.UserAccountXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.UserAccountParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(userAccounts);
                        }
                    }

                    // Volumes use the same minimal pattern, driven by VolumeParameters.
                    if (volumes != null && volumes.Module != null && volumes.Configuration != null)
                    {
                        if (auditAdapter.VolumeParameters.Enabled)
                        {
                            ParameterListModuleConfig cfg = volumes.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseVolumeXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(volumes, auditAdapter.VolumeXpathFilter);
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.VolumeParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(volumes);
                        }
                    }

                    // Each browser-history command needs both the shared
                    // BrowserHistoryParameters.Enabled switch and its own flag. For example
                    // Enabled = true with Cookies = false queues the cookie history command, while
                    // the other three may stay.
                    if (cookieHistory != null && cookieHistory.Module != null && cookieHistory.Configuration != null)
                    {
                        if (auditAdapter.BrowserHistoryParameters.Enabled && auditAdapter.BrowserHistoryParameters.Cookies)
                        {
                            ParameterListModuleConfig cfg = cookieHistory.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseCookieHistoryXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(cookieHistory, auditAdapter.CookieHistoryXpathFilter);
                                }

                                // TargetBrowser is expanded by AddParams into one entry per
                                // browser in the adapter's list. PathToHistoryFiles overwrites the
                                // template only when it is non-empty.
                                if (cfg.Parameters["TargetBrowser"] != null)
                                {
                                    AddParams("TargetBrowser", auditAdapter.BrowserHistoryParameters.TargetBrowser, cfg);
                                }

                                if (cfg.Parameters["PathToHistoryFiles"] != null && !string.IsNullOrEmpty(auditAdapter.BrowserHistoryParameters.PathToHistoryFiles))
                                {
                                    cfg.Parameters["PathToHistoryFiles"].Value = auditAdapter.BrowserHistoryParameters.PathToHistoryFiles;
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.BrowserHistoryParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(cookieHistory);
                        }
                    }

                    // File download history has the same shape, gated by the FileDownloads flag.
                    if (fileDownloadHistory != null && fileDownloadHistory.Module != null && fileDownloadHistory.Configuration != null)
                    {
                        if (auditAdapter.BrowserHistoryParameters.Enabled && auditAdapter.BrowserHistoryParameters.FileDownloads)
                        {
                            ParameterListModuleConfig cfg = fileDownloadHistory.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseFileDownloadHistoryXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(fileDownloadHistory, auditAdapter.FileDownloadHistoryXpathFilter);
                                }

                                if (cfg.Parameters["TargetBrowser"] != null)
                                {
                                    AddParams("TargetBrowser", auditAdapter.BrowserHistoryParameters.TargetBrowser, cfg);
                                }

                                if (cfg.Parameters["PathToHistoryFiles"] != null && !string.IsNullOrEmpty(auditAdapter.BrowserHistoryParameters.PathToHistoryFiles))
                                {
                                    cfg.Parameters["PathToHistoryFiles"].Value = auditAdapter.BrowserHistoryParameters.PathToHistoryFiles;
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.BrowserHistoryParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(fileDownloadHistory);
                        }
                    }

                    // Form history has the same shape, gated by the FormHistory flag.
                    if (formHistory != null && formHistory.Module != null && formHistory.Configuration != null)
                    {
                        if (auditAdapter.BrowserHistoryParameters.Enabled && auditAdapter.BrowserHistoryParameters.FormHistory)
                        {
                            ParameterListModuleConfig cfg = formHistory.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseFormHistoryXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(formHistory, auditAdapter.FormHistoryXpathFilter);
                                }

                                if (cfg.Parameters["TargetBrowser"] != null)
                                {
                                    AddParams("TargetBrowser", auditAdapter.BrowserHistoryParameters.TargetBrowser, cfg);
                                }

                                if (cfg.Parameters["PathToHistoryFiles"] != null && !string.IsNullOrEmpty(auditAdapter.BrowserHistoryParameters.PathToHistoryFiles))
                                {
                                    cfg.Parameters["PathToHistoryFiles"].Value = auditAdapter.BrowserHistoryParameters.PathToHistoryFiles;
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.BrowserHistoryParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(formHistory);
                        }
                    }

                    // URL history is gated by the UrlHistory flag. It also sets the thumbnail and
                    // indexed page content options when the template has them.
                    if (urlHistory != null && urlHistory.Module != null && urlHistory.Configuration != null)
                    {
                        if (auditAdapter.BrowserHistoryParameters.Enabled && auditAdapter.BrowserHistoryParameters.UrlHistory)
                        {
                            ParameterListModuleConfig cfg = urlHistory.Configuration as ParameterListModuleConfig;

                            if (cfg.Parameters != null && cfg.Parameters != null)
                            {
                                if (auditAdapter.UseUrlHistoryXpathFilter)
                                {
                                    ApolloScriptBuilder.AddXpathFilterToCommand(urlHistory, auditAdapter.UrlHistoryXpathFilter);
                                }

                                if (cfg.Parameters["TargetBrowser"] != null)
                                {
                                    AddParams("TargetBrowser", auditAdapter.BrowserHistoryParameters.TargetBrowser, cfg);
                                }

                                if (cfg.Parameters["PathToHistoryFiles"] != null && !string.IsNullOrEmpty(auditAdapter.BrowserHistoryParameters.PathToHistoryFiles))
                                {
                                    cfg.Parameters["PathToHistoryFiles"].Value = auditAdapter.BrowserHistoryParameters.PathToHistoryFiles;
                                }

                                if (cfg.Parameters["GetThumbnails"] != null)
                                {
                                    cfg.Parameters["GetThumbnails"].Value = auditAdapter.BrowserHistoryParameters.GetThumbnails;
                                }

                                if (cfg.Parameters["GetIndexedPageContent"] != null)
                                {
                                    cfg.Parameters["GetIndexedPageContent"].Value = auditAdapter.BrowserHistoryParameters.GetIndexedPageContent;
                                }

                                if (cfg.Parameters["Prevent Hibernation"] != null)
                                {
                                    cfg.Parameters["Prevent Hibernation"].Value = auditAdapter.BrowserHistoryParameters.PreventHibernation;
                                }
                            }
                        }
                        else
                        {
                            removeList.Add(urlHistory);
                        }
                    }
                }
                
                // Commands whose parameter group was disabled are removed here in one pass, after
                // every kept command has been configured. An empty queue skips the loop.
                if (removeList.Count > 0)
                {
                    foreach (ExecuteModuleCommand cmd in removeList)
                    {
                        defaultAudit.CommandList.Remove(cmd);
                    }
                }

                // save the file
                XmlUtils.Serialize(location, defaultAudit);
            }
            else
            {
                // Nothing is written for an unrecognised adapter.
                throw new ApplicationException("Unknown Script Adapter Encountered");
            }

            // Returns the location argument itself, which is where the chosen branch serialized
            // its script.
            return location;
        }

        /// <summary>
        /// Adds the list of params for the specified param name from the param value
        /// </summary>
        /// <param name="paramName">the param name</param>
        /// <param name="paramValue">the param value name</param>
        /// <param name="moduleConfig">the parameter list config</param>
        private static  void AddParams(string paramName, object paramValue, ParameterListModuleConfig moduleConfig)
        {
            // Does nothing unless the template already defines paramName, so entries are never
            // added for a parameter the template lacks.
            if (moduleConfig.Parameters[paramName] != null)
            {
                // The value must be a non-empty List<string>. Null, an empty list or any other
                // type leaves the template entry and its value unchanged.
                List<string> values = paramValue as List<string>;

                if (values != null && values.Count > 0)
                {
                    // Removes the entry returned by the name lookup, then appends one entry per
                    // list element in list order. For example TargetBrowser values 'A' and 'B'
                    // replace the template's TargetBrowser entry with two entries, 'A' then 'B',
                    // at the end of the parameter list.
                    moduleConfig.Parameters.Remove(moduleConfig.Parameters[paramName]);

                    foreach (string param in values)
                    {
                        moduleConfig.Parameters.Add(new ParameterValue(paramName, param));
                    }
                }
            }
        }
    }
}
