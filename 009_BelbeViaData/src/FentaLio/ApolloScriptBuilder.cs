/*
 * Turns OpenIOC indicator files into collection settings and reports which of their search terms
 * can actually be gathered. An IOC map is loaded lazily from the path in settings and cached; it
 * indexes each term prefix (the text before the first '/') to the modules whose parameters list
 * that term. The validation methods use this index to mark each term unsupported, not collected or
 * supported, checking collection against a Script rebuilt from a batch result or from session
 * modules, or, in image mode, against a fixed set of item types. The building path runs the other
 * way: valid terms select modules from AllModules, whose parameter defaults are overwritten first
 * from the map and then from local script options, and each module becomes a command with an
 * optional xpath filter derived from Indicators. BuildScriptAdapterFromScript then folds such a
 * Script into a caller-supplied AuditScript, changing it in place; AllModules must be set before
 * indicators are turned into scripts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Quarizo;
using Quarizo.Model;
using ElleRia.Utils;
using BelbeVia.Data.AuditData;
using BelbeVia.Data.FentaLio.Properties;
using System.Xml.Serialization;

namespace BelbeVia.Data.FentaLio
{
    /// <summary>
    /// This class provides helper methods to convert an Indicator of Compromise (IOC) to a batchmode script.
    /// </summary>
    public class ApolloScriptBuilder : IScriptBuilder
    {
        /// <summary>
        /// Key of the single parameter inside an xpath filter module's configuration.
        /// AddXpathFilterToCommand writes the expression under this key, and GetXpathFilterString
        /// and AreFiltersValidInScript read it back from the same key, so all three must agree on
        /// it or filters written by this class would no longer be found.
        /// </summary>
        private const string ExpressionParameter = "expression";
        /// <summary>
        /// Catalog of module definitions that GetModuleDefinition searches when search terms are
        /// turned into a script. It is enumerated there without a null check, so it must be
        /// non-null by the time any script is built from indicators or indicator terms.
        /// </summary>
        private Quarizo.Model.ModuleInfoList allModules;
        /// <summary>
        /// Backing field for IocMap. It stays null until the first read of the property loads the
        /// map from disk; after that the same instance serves every lookup made by this builder.
        /// </summary>
        private OpenIOCMap iocMap;
        /// <summary>
        /// Indicators passed to FilterSet.GenerateFrom when GetScript builds commands. It starts as
        /// an empty list, and while it is empty no xpath filters are generated. Nothing in this
        /// class adds to it, so filters depend entirely on what callers assign through the
        /// Indicators property.
        /// </summary>
        private List<IndicatorOfCompromise> indicators = new List<IndicatorOfCompromise>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ApolloScriptBuilder"/> class.
        /// </summary>
        /// <param name="modules"></param>
        public ApolloScriptBuilder(ModuleInfoList modules)
        {
            // Goes through the property setter. A null list is accepted here without complaint;
            // the failure would only appear later, when GetModuleDefinition enumerates AllModules.
            this.AllModules = modules;
        }

        #region Properties

        /// <summary>
        /// The setter stores the list only when it is a different reference, so assigning the
        /// current list again changes nothing. GetModuleDefinition reads the list each time
        /// indicators are turned into a script, so replacing it affects only later builds.
        /// </summary>
        public ModuleInfoList AllModules
        {
            get { return this.allModules; }
            set
            {
                if (value != this.allModules)
                {
                    this.allModules = value;
                }
            }
        }

        /// <summary>
        /// Lazily loaded IOC map shared by every term lookup in this class: validation, collection
        /// checks, support checks and GetRequiredModules. The first read calls InitializeIocMap,
        /// which either fills the field or throws an ApplicationException wrapping the cause, so a
        /// missing or malformed map file surfaces from whichever of those methods runs first.
        /// </summary>
        public OpenIOCMap IocMap
        {
            get
            {
                if (this.iocMap == null)
                {
                    // Only a null field triggers the load; a map loaded once is reused even if the
                    // settings or the file change afterwards.
                    this.InitializeIocMap();
                }

                // On success this is the cached instance; if the load threw, the exception leaves
                // this getter instead of a null being returned.
                return this.iocMap;
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Loads the map file named by Settings.Default.IocMapPath and builds IOCTermsMap, the
        /// index from term prefix to module names that IsTermInIOCMap, IsTermCollected and both
        /// Find methods depend on. Every failure, including the explicit checks below, is rethrown
        /// as one ApplicationException whose InnerException carries the original cause.
        /// </summary>
        private void InitializeIocMap()
        {
            try
            {
                // An empty setting fails before any file access; callers see the message only as
                // the inner exception of the wrapper thrown in the catch block.
                if (string.IsNullOrEmpty(Settings.Default.IocMapPath))
                {
                    throw new ApplicationException("IocMapPath is empty");
                }

                // The setting is passed through AssemblyUtils.GetPathRelativeToApplication before
                // the existence check, so both the check and the deserialization use the resolved
                // path rather than the raw setting.
                string path = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.IocMapPath);
                
                if (!File.Exists(path))
                {
                    throw new ApplicationException(string.Format("{0} does not exist", path));
                }

                // The field is assigned before the term index is built, so when the loop below
                // reads the IocMap property, the getter finds a non-null field and returns this
                // instance instead of calling InitializeIocMap again.
                this.iocMap = XmlUtils.Deserialize<OpenIOCMap>(path);
                // A map without modules is rejected because the index build below and every later
                // lookup enumerate or index Modules.
                if (this.iocMap == null || this.iocMap.Modules == null)
                {
                    throw new ApplicationException("Failed to initialize IOC map");
                }

                // Need to populate some properties that allow Search term lookup
                this.iocMap.IOCTermsMap = new Dictionary<string, List<string>>();
                // Index example: if a parameter's first usable term is "FileItem/X", the module's
                // name is stored under key "FileItem"; when another module's parameter starts with
                // the same prefix, that module's name is appended to the same list, and a module
                // already in the list is not added a second time.
                foreach(OpenIOCMapModule module in this.IocMap.Modules)
                {
                    if (module.ModuleParams != null && module.ModuleParams.Count > 0)
                    {
                        foreach(OpenIOCMapModuleParam param in module.ModuleParams)
                        {
                            if (param.Terms != null && param.Terms.Count > 0)
                            {
                                // For each parameter only the first term with a non-empty prefix
                                // is indexed: every branch below ends with break, which leaves
                                // this term loop. Later terms of the same parameter are not
                                // examined, so their prefixes reach the index only if some other
                                // parameter's first term carries them.
                                foreach(OpenIOCMapModuleParamTerm term in param.Terms)
                                {
                                    // The prefix is the text before the first '/'. A term without
                                    // '/' uses its whole text as prefix, while a term beginning
                                    // with '/' gives an empty prefix and the loop moves on to the
                                    // parameter's next term.
                                    string[] searchTerms = term.TermText.Split('/');
                                    if (!string.IsNullOrEmpty(searchTerms[0]))
                                    {
                                        // The first sighting of a prefix creates its module list
                                        // with this module as the only entry.
                                        if (!this.iocMap.IOCTermsMap.ContainsKey(searchTerms[0]))
                                        {
                                            this.iocMap.IOCTermsMap.Add(searchTerms[0], new List<string> { module.Name });
                                            break;
                                        }

                                        // We've already logged this module, so break
                                        if (this.iocMap.IOCTermsMap[searchTerms[0]].Contains(module.Name))
                                        {
                                            break;
                                        }

                                        this.iocMap.IOCTermsMap[searchTerms[0]].Add(module.Name);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // File-system errors, deserialization errors and the explicit checks above all
                // reach callers as this one exception type, so catching ApplicationException
                // around IocMap covers every load failure; the original exception is kept as
                // InnerException.
                throw new ApplicationException("IOC map initialization failed", e);
            }
        }

        /// <summary>
        /// Retrieves the valid indicator terms, invalid indicator terms and indicator terms not collected
        /// for each IOC found in the given directory, and outputs them into their respective properties.
        /// </summary>
        /// <param name="iocFolderPath">The IOC folder path. This should be a directory containing .ioc files</param>
        /// <param name="batchResultPath">The file path of the BatchResult for data collected by IOC Colllector</param>
        public IndicatorValidationResults GetValidIndicatorTerms(string iocFolderPath, string batchResultPath, LoadConfigurationMode mode)
        {
            // only pick *.ioc files from the specified directory
            if (string.IsNullOrEmpty(iocFolderPath))
            {
                // The folder is checked before the IOC map is touched, so a bad folder is reported
                // without loading the map.
                throw new ApplicationException("IOC folder path is empty");
            }

            // Path.GetFullPath resolves a relative folder against the process's current directory.
            string iocDirectory = Path.GetFullPath(iocFolderPath);
            if (!Directory.Exists(iocDirectory))
            {
                throw new ApplicationException("IOC directory does not exist");
            }

            // Get all IOC files
            string[] iocPaths = Directory.GetFiles(iocDirectory, "*.ioc", SearchOption.TopDirectoryOnly);
            // Only *.ioc files directly inside the folder are taken here; subfolders are not
            // searched, unlike GetScriptFromIndicators(string), which searches every subdirectory.
            if (iocPaths == null || iocPaths.Length <= 0)
            {
                throw new ApplicationException(string.Format("No IOC files were found in {0}", iocDirectory));
            }

            // Reading IocMap triggers the lazy load, which throws its own ApplicationException if
            // the map file cannot be read. This check additionally rejects a map that loaded but
            // produced no modules or an empty term index, since with it every term would be
            // reported as unsupported.
            if (this.IocMap == null || this.IocMap.Modules == null || this.IocMap.Modules.Count == 0 ||
                this.IocMap.IOCTermsMap == null || this.IocMap.IOCTermsMap.Count == 0)
            {
                throw new ApplicationException("IOC Map is not initialized");
            }

            // Delegates to the path-array overload, which GetScriptFromIndicators also uses with
            // an empty batch result path.
            return GetValidIndicatorTerms(iocPaths, batchResultPath, mode);
        }

        /// <summary>
        /// Retrieves the valid indicator terms, invalid indicator terms and indicator terms not collected
        /// for each IOC found in the given path list, and outputs them into their respective properties.
        /// </summary>
        /// <param name="iocPaths">The IOC paths.</param>
        /// <param name="batchResultPath">The file path of the BatchResult for data collected by IOC Colllector</param>
        public IndicatorValidationResults GetValidIndicatorTerms(string[] iocPaths, string batchResultPath, LoadConfigurationMode mode)
        {
            // Built once and shared by every file in the loop. It is null when batchResultPath is
            // empty or the file is missing; with an empty path GetValidIOCTerms skips the
            // collection check altogether, and with a non-empty path that yields no script
            // FindSearchTermsNotCollected records the reason in SearchTermsNotCollected.Error.
            Script script = this.BuildScriptFromBatchResult(batchResultPath);

            // One result per IOC path, in input order. GetValidIOCTerms keeps nearly all per-file
            // problems inside the result's own error fields, so one unreadable file does not stop
            // the remaining files from being validated.
            IndicatorValidationResults validationResults = new IndicatorValidationResults();
            IndicatorValidationResult validationResult;
            foreach(string iocPath in iocPaths)
            {
                validationResult = this.GetValidIOCTerms(iocPath, batchResultPath, script);
                this.GetIndicatorValidationResult(iocPath, script, mode);
                if (validationResult != null)
                {
                    validationResults.Add(validationResult);
                }
            }

            return validationResults;
        }

        /// <summary>
        ///  This method currently only works for audit, collection methods should be extended to support IOC search terms.
        /// </summary>
        /// <param name="iocDirectory"></param>
        /// <param name="auditModules"></param>
        /// <returns></returns>
        public List<IocValidationResult> GetIndicatorValidationResults(string iocDirectory, AnalysisSessionModules auditModules, LoadConfigurationMode mode)
        {
            // only pick *.ioc files from the specified directory
            if (string.IsNullOrEmpty(iocDirectory))
            {
                // Same folder checks as GetValidIndicatorTerms(string, ...), but the IOC map is
                // not required up front: it is loaded on first use, when ValidateIndicatorTerm
                // meets a "mir" term.
                throw new ApplicationException("IOC folder path is empty");
            }

            string iocDirectoryPath = Path.GetFullPath(iocDirectory);
            if (!Directory.Exists(iocDirectoryPath))
            {
                throw new ApplicationException("IOC directory does not exist");
            }

            // Get all IOC files
            string[] iocPaths = Directory.GetFiles(iocDirectoryPath, "*.ioc", SearchOption.TopDirectoryOnly);
            if (iocPaths == null || iocPaths.Length <= 0)
            {
                throw new ApplicationException(string.Format("No IOC files were found in {0}", iocDirectoryPath));
            }

            // Delegates to the array overload for AnalysisSessionModules, which rebuilds a Script
            // from the modules before validating each file.
            return GetIndicatorValidationResults(iocPaths, auditModules, mode);
        }

        /// <summary>
        ///  This method currently only works for audit, collection methods should be extended to support IOC search terms.
        /// </summary>
        /// <param name="iocDirectory"></param>
        /// <param name="auditModules"></param>
        /// <returns></returns>
        public List<IocValidationResult> GetIndicatorValidationResults(string iocDirectory, SessionAuditModules auditModules, LoadConfigurationMode mode)
        {
            // only pick *.ioc files from the specified directory
            if (string.IsNullOrEmpty(iocDirectory))
            {
                // Identical folder checks to the AnalysisSessionModules overload; only the type of
                // the module collection passed on differs.
                throw new ApplicationException("IOC folder path is empty");
            }

            string iocDirectoryPath = Path.GetFullPath(iocDirectory);
            if(!Directory.Exists(iocDirectoryPath))
            {
                throw new ApplicationException("IOC directory does not exist");
            }

            // Get all IOC files
            string[] iocPaths = Directory.GetFiles(iocDirectoryPath, "*.ioc", SearchOption.TopDirectoryOnly);
            if (iocPaths == null || iocPaths.Length <= 0)
            {
                throw new ApplicationException(string.Format("No IOC files were found in {0}", iocDirectoryPath));
            }

            // Delegates to the array overload for SessionAuditModules, which flattens every module
            // list into one Script.
            return GetIndicatorValidationResults(iocPaths, auditModules, mode);
        }        

        /// <summary>
        /// This method currently only works for audit, collection methods should be extended to support IOC search terms.
        /// </summary>
        /// <param name="iocPaths"></param>
        /// <param name="auditModules"></param>
        /// <returns></returns>
        public List<IocValidationResult> GetIndicatorValidationResults(string[] iocPaths, AnalysisSessionModules auditModules, LoadConfigurationMode mode)
        {
            // This will most likely have to change, unless indicator tern validation is done differently
            Script script = this.BuildScriptFromAuditModules(auditModules);
            // The script above is null when auditModules is null or empty; IsTermCollected then
            // treats every mapped term as collected, the same outcome as matching against the
            // current system.
            List<IocValidationResult> validationResults = new List<IocValidationResult>();

            IocValidationResult validationResult;
            // Files that are missing yield null and are left out, so the returned list can be
            // shorter than iocPaths; malformed files still produce an entry that carries an issue
            // message.
            foreach(string iocPath in iocPaths)
            {
                validationResult = this.GetIndicatorValidationResult(iocPath, script, mode);

                if (validationResult != null)
                {
                    validationResults.Add(validationResult);
                }
            }

            return validationResults;
        }

        /// <summary>
        /// This method currently only works for audit, collection methods should be extended to support IOC search terms.
        /// </summary>
        /// <param name="iocPaths"></param>
        /// <param name="auditModules"></param>
        /// <returns></returns>
        public List<IocValidationResult> GetIndicatorValidationResults(string[] iocPaths, SessionAuditModules auditModules, LoadConfigurationMode mode)
        {
            // This will most likely have to change, unless indicator tern validation is done differently
            Script script = this.BuildScriptFromSessionAuditModules(auditModules);
            // The script above holds one command per SessionAuditModule across all dictionary
            // entries, or is null for null or empty input, in which case every mapped term counts
            // as collected.
            List<IocValidationResult> validationResults = new List<IocValidationResult>();

            IocValidationResult validationResult;
            foreach (var iocPath in iocPaths)
            {
                // Each path is validated against the same script; only a null result, from an
                // empty or missing path, is dropped from the list.
                validationResult = this.GetIndicatorValidationResult(iocPath, script, mode);

                if (validationResult != null)
                {
                    validationResults.Add(validationResult);
                }
            }

            return validationResults;
        }

        /// <summary>
        /// Validates one IOC file into an IocValidationResult whose IndicatorTerms each carry a
        /// ValidationType. Returns null only for an empty path or a missing file, which the
        /// list-building callers drop; a file that does not deserialize, or has no Definition,
        /// yields a result holding a single issue and no terms.
        /// </summary>
        private IocValidationResult GetIndicatorValidationResult(string path, Script script, LoadConfigurationMode mode)
        {
            if(string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            // Location is set before parsing so that even a result for a malformed file identifies
            // which file it describes.
            IocValidationResult indicatorResult = new IocValidationResult();
            indicatorResult.Location = path;

            // A null result or a missing Definition is turned into an issue on the result rather
            // than an exception, so one bad file does not abort validation of the others.
            IndicatorOfCompromise indicator = XmlUtilsAddon.TryDeserialize<IndicatorOfCompromise>(path);
            if(indicator == null || indicator.Definition == null)
            {
                indicatorResult.Issues.Add(string.Format("{0} is either not an IOC file, or it is malformed", path));
                return indicatorResult;
            }

            // The descriptive fields are copied straight from the indicator so the result can be
            // shown without reopening the file.
            indicatorResult.Author = indicator.Author;
            indicatorResult.Created = indicator.AuthoredDate;
            indicatorResult.Description = indicator.Description;
            indicatorResult.ShortDescription = indicator.ShortDescription;

            // Terms from every nested indicator, with duplicates across nesting levels kept. The
            // list is null when Definition is empty, and in that case IndicatorTerms ends up null
            // rather than an empty list.
            List<IndicatorTerm> indicatorTerms = this.ExtractIndicatorTerms(indicator);
            
            if(indicatorTerms != null && indicatorTerms.Count > 0)
            {
                foreach(IndicatorTerm indicatorTerm in indicatorTerms)
                {
                    // ValidateIndicatorTerm writes ValidationType onto each term object, so the
                    // list assigned below already carries the outcome; the call returns nothing.
                    this.ValidateIndicatorTerm(indicatorTerm, script, mode);
                }
            }

            indicatorResult.IndicatorTerms = indicatorTerms;

            return indicatorResult;
        }

        /// <summary>
        /// Sets term.ValidationType to exactly one of three values, checked in this order:
        /// Unsupported for a non-"mir" context or a term the IOC map does not list, NotCollected
        /// when the chosen mode or script would not gather it, and Supported otherwise. The order
        /// matters because IsTermCollected assumes the term is already known to the map. Null terms
        /// are left untouched.
        /// </summary>
        private void ValidateIndicatorTerm(IndicatorTerm term, Script script, LoadConfigurationMode mode)
        {
            if(term == null)
            {
                return;
            }

            // Indicator term is invalid
            if (term.Context != "mir" || !this.IsTermInIOCMap(term))
            {
                term.ValidationType = IndicatorTermValidationType.Unsupported;
                return;
            }

            // Term is possibly valid, but is it being collected?
            if (!this.IsTermCollected(term, script, mode))
            {
                term.ValidationType = IndicatorTermValidationType.NotCollected;
                return;
            }

            // It is a valid term and it will be collected
            term.ValidationType = IndicatorTermValidationType.Supported;
            return;
        }

        /// <summary>
        /// Precondition: term is valid (it is in IOCMap)
        /// </summary>
        private bool IsTermCollected(IndicatorTerm term, Script script, LoadConfigurationMode mode)
        {
            // Indicators run against a memory image ignore the script entirely. Only the four item
            // types checked in IsTermValidForMemoryImage count as collected there.
            if(mode == LoadConfigurationMode.AnalyzeImage)
            {
                // The mode is tested before the script, so in AnalyzeImage mode a supplied script
                // has no effect on the outcome.
                return this.IsTermValidForMemoryImage(term);
            }

            // If matching against the current system then the term is always collected (for now)
            if (script == null)
            {
                // This is also the outcome whenever validation was given no batch result or no
                // session modules, because the script builders return null for empty input.
                return true;
            }

            // Script-based check, reached only in other modes with a script. The term counts as
            // collected once one module listed for its prefix has a parameter naming the full term
            // and passes CheckScript. Example: if the map lists "FileItem/X" under module
            // w32apifiles, parameter MD5, value "true", type "Boolean", the term is collected only
            // when the script holds a w32apifiles command whose MD5 parameter equals true or the
            // stored text "1".
            string[] searchTerms = term.Term.Split('/');
            if (string.IsNullOrEmpty(searchTerms[0]) || !this.IocMap.IOCTermsMap.ContainsKey(searchTerms[0]))
            {
                return false;
            }

            List<string> modulesThatSupportTerm = this.IocMap.IOCTermsMap[searchTerms[0]];
            OpenIOCMapModule module;
            foreach(string moduleName in modulesThatSupportTerm)
            {
                // Modules is indexed by name; the names come from IOCTermsMap, which
                // InitializeIocMap built from these same modules.
                module = this.IocMap.Modules[moduleName];
                if (module.ModuleParams != null && module.ModuleParams.Count > 0)
                {
                    foreach(OpenIOCMapModuleParam moduleParam in module.ModuleParams)
                    {
                        // The parameter's Terms collection is indexed by the full term text; a
                        // non-null entry means the map declares this exact term for the parameter,
                        // not just its prefix.
                        if (moduleParam.Terms != null && moduleParam.Terms.Count > 0 &&
                            moduleParam.Terms[term.Term] != null)
                        {
                            // GetParamValue converts the map's text value to the map's declared
                            // type. It gives null when the map has no value or no type, and
                            // CheckScript then only requires the module to appear in the script.
                            if(this.CheckScript(script, moduleName, moduleParam.ParamName,
                                                this.GetParamValue(moduleParam.ParamValue, moduleParam.ParamType)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts a term only when its prefix names one of four item types, compared ignoring
        /// case: "processitem/X" passes while "FileItem/X" does not. The script is not consulted at
        /// all. term.Term must be non-null, which ValidateIndicatorTerm guarantees by passing only
        /// terms that IsTermInIOCMap accepted.
        /// </summary>
        private bool IsTermValidForMemoryImage(IndicatorTerm term)
        {
            string[] terms = term.Term.Split('/');
            if(string.IsNullOrEmpty(terms[0]))
            {
                // A term beginning with '/' has an empty prefix and is never collectable from an
                // image.
                return false;
            }

            if(terms[0].Equals("DriverItem", StringComparison.InvariantCultureIgnoreCase) ||
               terms[0].Equals("ModuleItem", StringComparison.InvariantCultureIgnoreCase) ||
               terms[0].Equals("HookItem", StringComparison.InvariantCultureIgnoreCase) ||
               terms[0].Equals("ProcessItem", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the term's full text is listed under some parameter of a module indexed for
        /// its prefix. A known prefix alone is not enough: "FileItem/Unlisted" fails if no
        /// parameter lists that exact text, even though "FileItem" is a key. Null or empty term
        /// text fails before the IOC map is read.
        /// </summary>
        private bool IsTermInIOCMap(IndicatorTerm term)
        {
            if (term == null || string.IsNullOrEmpty(term.Term))
            {
                return false;
            }

            string[] searchTerms = term.Term.Split('/');
            // A prefix missing from the index fails immediately, without visiting any module.
            if (string.IsNullOrEmpty(searchTerms[0]) || !this.IocMap.IOCTermsMap.ContainsKey(searchTerms[0]))
            {
                return false;
            }

            List<string> modulesThatSupportTerm = this.IocMap.IOCTermsMap[searchTerms[0]];
            OpenIOCMapModule module;
            foreach (string moduleName in modulesThatSupportTerm)
            {
                module = this.IocMap.Modules[moduleName];
                if (module.ModuleParams != null && module.ModuleParams.Count > 0)
                {
                    foreach (OpenIOCMapModuleParam moduleParam in module.ModuleParams)
                    {
                        if (moduleParam.Terms != null && moduleParam.Terms.Count > 0 &&
                            moduleParam.Terms[term.Term] != null)
                        {
                            // One matching parameter is enough; the mapped value is not checked
                            // here, only in IsTermCollected.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Flattens an indicator file into IndicatorTerm objects, one list across all top-level
        /// indicators in Definition order. Returns null rather than an empty list when there are no
        /// definitions, which GetIndicatorValidationResult checks before validating.
        /// </summary>
        private List<IndicatorTerm> ExtractIndicatorTerms(IndicatorOfCompromise ioc)
        {
            if(ioc == null || ioc.Definition == null || ioc.Definition.Count == 0)
            {
                return null;
            }

            var terms = new List<IndicatorTerm>();
            foreach(IocIndicator indicator in ioc.Definition)
            {
                // AddRange keeps duplicates that occur in different indicators; duplicates are
                // removed only within one indicator's own items.
                terms.AddRange(this.ExtractIndicatorTerms(indicator));
            }

            return terms;
        }

        /// <summary>
        /// Depth-first: an indicator's own items come before its children's terms. Items without a
        /// context or with an empty search term are skipped. Every context type is kept here;
        /// non-"mir" terms are sorted out later by ValidateIndicatorTerm, which marks them
        /// Unsupported.
        /// </summary>
        private List<IndicatorTerm> ExtractIndicatorTerms(IocIndicator indicator)
        {
            List<IndicatorTerm> terms = new List<IndicatorTerm>();

            if(indicator != null && indicator.IndicatorItems != null)
            {
                IndicatorTerm term;
                foreach(IocIndicator.IndicatorItem item in indicator.IndicatorItems)
                {
                    if(item.Context != null && !string.IsNullOrEmpty(item.Context.SearchTerm))
                    {
                        // Context carries the item's context type and Term the search term text,
                        // e.g. Context "mir", Term "FileItem/X"; ValidateIndicatorTerm and the
                        // collection checks read exactly these two fields.
                        term = new IndicatorTerm { Context = item.Context.Type, Term = item.Context.SearchTerm};

                        // Contains compares with IndicatorTerm's equality, so only repeats among
                        // sibling items of this indicator are dropped.
                        if (!terms.Contains(term))
                        {
                            terms.Add(term);
                        }
                    }
                }
            }

            if(indicator != null && indicator.IocIndicators != null)
            {
                foreach(IocIndicator childIndicator in indicator.IocIndicators)
                {
                    // Children's lists are appended without checking them against this indicator's
                    // own terms.
                    terms.AddRange(this.ExtractIndicatorTerms(childIndicator));
                }
            }
            return terms;
        }

        /// <summary>
        /// Collects the distinct "mir" search term strings of the given IOC files, in first-seen
        /// order. Returns null only for a null or empty array; files that deserialize to nothing or
        /// have no definitions add no terms. XmlUtils.Deserialize is called without a try block, so
        /// its exceptions reach the caller, where GetValidIOCTerms stores them in
        /// ValidationException.
        /// </summary>
        private List<string> GetIocSearchTerms(string[] iocPaths)
        {
            if (iocPaths == null || iocPaths.Length == 0)
            {
                return null;
            }
            List<string> searchTerms = new List<string>();

            IndicatorOfCompromise ioc;
            foreach (string iocPath in iocPaths)
            {
                ioc = XmlUtils.Deserialize<IndicatorOfCompromise>(iocPath);
                if (ioc != null && ioc.Definition != null && ioc.Definition.Count > 0)
                {
                    foreach (IocIndicator indicator in ioc.Definition)
                    {
                        // The shared list is filled in place through the recursion, so
                        // deduplication spans every file and every nesting level.
                        FindIocSearchTerms(indicator, searchTerms);
                    }
                }
            }

            return searchTerms;
        }

        /// <summary>
        /// Appends unseen search terms from this indicator and all of its descendants to
        /// iocSearchTerms. A null indicator throws, which also applies to a null entry among the
        /// children.
        /// </summary>
        private void FindIocSearchTerms(IocIndicator indicator, List<string> iocSearchTerms)
        {
            if (indicator == null)
            {
                throw new ApplicationException("Indicator is null");
            }

            if (indicator.IndicatorItems != null && indicator.IndicatorItems.Count > 0)
            {
                foreach (IocIndicator.IndicatorItem item in indicator.IndicatorItems)
                {
                    //// Only the search terms that are defined in mir (Quarizo.Incident Response) context shall be collected
                    if (item.Context != null && item.Context.Type != "mir")
                    {
                        continue;
                    }

                    // An item with no context passes the filter above but is stopped here. The
                    // Contains check keeps the shared list free of repeats: two files that both
                    // name "FileItem/X" contribute it once.
                    if (item.Context != null && !string.IsNullOrEmpty(item.Context.SearchTerm) &&
                        !iocSearchTerms.Contains(item.Context.SearchTerm))
                    {
                        iocSearchTerms.Add(item.Context.SearchTerm);
                    }
                }
            }

            if (indicator.IocIndicators != null && indicator.IocIndicators.Count > 0)
            {
                foreach (IocIndicator childIndicator in indicator.IocIndicators)
                {
                    // Children are visited after this indicator's own items, the same order
                    // ExtractIndicatorTerms uses.
                    this.FindIocSearchTerms(childIndicator, iocSearchTerms);
                }
            }
        }

        /// <summary>
        /// Builds one IndicatorValidationResult for a file. Its search terms are split into
        /// supported and not supported using the IOC map alone; then, only when a batch result path
        /// is given and some terms are supported, those are checked against the batch result's
        /// script and uncollected ones move from ValidSearchTerms to SearchTermsNotCollected.
        /// GetScriptFromIndicators passes an empty path, so there every supported term stays valid.
        /// </summary>
        private IndicatorValidationResult GetValidIOCTerms(string iocPath, string batchResultPath, Script script)
        {
            IndicatorValidationResult validationResult = new IndicatorValidationResult();
            // IocPath is set before the try block so the result names its file even when the first
            // check throws.
            validationResult.IocPath = iocPath;
            
            // The two Find methods catch their own errors into their lists' Error properties;
            // ValidationException receives everything else, such as a missing file, a file that
            // does not deserialize, or an exception thrown while reading search terms.
            try
            {
                // if the IOC file does not exist -> throw an application exception
                if (!File.Exists(iocPath))
                {
                    throw new ApplicationException(string.Format("\"File: {0}\" does not exist", iocPath));
                }

                // if it is not an IOC file -> throw an application exception
                var ioc = XmlUtils.Deserialize<IndicatorOfCompromise>(iocPath);
                if (ioc == null)
                {
                    throw new ApplicationException(string.Format("{0} is not a valid indicator", iocPath));
                }

                // The descriptive fields are copied before term processing, so they survive any
                // exception raised afterwards.
                validationResult.Author = ioc.Author;
                validationResult.Created = ioc.AuthoredDate;
                validationResult.Description = ioc.Description;
                validationResult.ShortDescription = ioc.ShortDescription;

                // Reads the file a second time through the single-path overload. The path exists
                // at this point, so the list is non-null and the Count test below is safe.
                List<string> searchTerms = this.GetIocSearchTerms(iocPath);

                // A file with no "mir" search terms skips both checks and is returned with only
                // its descriptive fields filled.
                if (searchTerms.Count > 0)
                {
                    this.FindSearchTermsNotSupported(searchTerms, validationResult);
                    // Unsupported terms never reach the collection check, so each term ends up in
                    // at most one of the three lists.
                    if (!string.IsNullOrEmpty(batchResultPath) &&
                        validationResult.ValidSearchTerms.SearchTerms.Count > 0)
                    {
                        this.FindSearchTermsNotCollected(batchResultPath, validationResult, script);
                    }
                }
            }
            catch (Exception ex)
            {
                // The result keeps whatever was filled in before the exception, so callers can
                // still show the file's author and description.
                validationResult.ValidationException = ex;
            }

            return validationResult;
        }

        private bool IsBadIndicator(IndicatorOfCompromise ioc)
        {
            // (IsEqual) or (IsNotEqual) or (IsGreaterThan) or (IsLessThan) operators with (condition="present")
            // => this is a malformed file. Bad indicator!
            if (ioc.Definition == null || ioc.Definition.Count <= 0)
            {
                return true;
            }

            foreach (IocIndicator indicator in ioc.Definition)
            {
                if (this.IsBadIndicatorDefinition(indicator))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsBadIndicatorDefinition(IocIndicator indicator)
        {
            bool results = true;
            if (indicator.IndicatorItems != null && indicator.IndicatorItems.Count > 0)
            {
                foreach (IocIndicator.IndicatorItem item in indicator.IndicatorItems)
                {
                    if (item.Context.Type == "mir" && !string.IsNullOrEmpty(item.Context.SearchTerm))
                    {
                        results = false;
                        continue;
                    }

                    return true;
                }
            }

            if (indicator.IocIndicators != null && indicator.IocIndicators.Count > 0)
            {
                foreach (IocIndicator childIndicator in indicator.IocIndicators)
                {
                    if (this.IsBadIndicatorDefinition(childIndicator))
                    {
                        return true;
                    }

                    results = false;
                }
            }

            return results;
        }

        #region Find Search Term Not Collected

        /// <summary>
        /// Moves supported terms that the batch result's script would not gather out of
        /// ValidSearchTerms into SearchTermsNotCollected. A missing batch file or a null script is
        /// reported through SearchTermsNotCollected.Error and leaves ValidSearchTerms unchanged.
        /// </summary>
        private void FindSearchTermsNotCollected(string batchResultPath, IndicatorValidationResult validationResult, Script script)
        {
            try
            {
                // if batchmode result xml does not exist -> throw an application exception
                if (!File.Exists(batchResultPath))
                {
                    throw new ApplicationException(string.Format("\"File: {0}\" does not exist.", batchResultPath));
                }

                // if batchmode result is not a valid batchresult file -> throw an application exception
                if(script == null)
                {
                    // Reached when the batch file exists but BuildScriptFromBatchResult returned
                    // null, that is when it deserialized to nothing or held no module results.
                    throw new ApplicationException(string.Format("{0} is not a valid batchresult file.", batchResultPath));
                }

                bool isTermSupported;
                // Same lookup chain as IsTermCollected: prefix in the index, modules for the
                // prefix, parameters listing the full term, then CheckScript with the mapped
                // parameter value converted to its declared type.
                foreach (string iocSearchTerm in validationResult.ValidSearchTerms.SearchTerms)
                {
                    isTermSupported = false;
                    string[] searchTerms = iocSearchTerm.Split('/');
                    if (!string.IsNullOrEmpty(searchTerms[0]) && this.IocMap.IOCTermsMap.ContainsKey(searchTerms[0]))
                    {
                        List<string> modulesThatSupportTerm = this.IocMap.IOCTermsMap[searchTerms[0]];

                        foreach (string moduleName in modulesThatSupportTerm)
                        {
                            OpenIOCMapModule module = this.IocMap.Modules[moduleName];
                            if (module.ModuleParams != null && module.ModuleParams.Count > 0)
                            {
                                foreach (OpenIOCMapModuleParam moduleParam in module.ModuleParams)
                                {
                                    if (moduleParam.Terms != null && moduleParam.Terms.Count > 0 &&
                                        moduleParam.Terms[iocSearchTerm] != null)
                                    {
                                        if(this.CheckScript(script, moduleName, moduleParam.ParamName,
                                                            this.GetParamValue(moduleParam.ParamValue, moduleParam.ParamType)))
                                        {
                                            isTermSupported = true;
                                            // The break leaves only the parameter loop; later
                                            // modules are still visited, but isTermSupported
                                            // cannot return to false once set.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Each uncollected term is added once, even if ValidSearchTerms happened to
                    // hold it more than once.
                    if (!isTermSupported && 
                        !validationResult.SearchTermsNotCollected.SearchTerms.Contains(iocSearchTerm))
                    {
                        validationResult.SearchTermsNotCollected.SearchTerms.Add(iocSearchTerm);
                    }
                }

                // Removal waits until the loop above has finished because that loop enumerates
                // ValidSearchTerms itself. Example: valid ["A","B"] with B not collected ends as
                // valid ["A"] and not collected ["B"].
                if (validationResult.SearchTermsNotCollected.SearchTerms.Count > 0)
                {
                    // Update the SearchTermsNotSupported
                    foreach (string searchTerm in validationResult.SearchTermsNotCollected.SearchTerms)
                    {
                        validationResult.ValidSearchTerms.SearchTerms.Remove(searchTerm);
                    }
                }
            }
            catch (Exception ex)
            {
                // Recording the error here keeps it out of GetValidIOCTerms, which therefore still
                // returns the supported and unsupported split intact.
                validationResult.SearchTermsNotCollected.Error = ex;
            }
        }

        /// <summary>
        /// True when the script holds a command for scriptModule that meets the parameter
        /// condition. With a parameter name and a non-null value, the command's
        /// ParameterListModuleConfig must hold that parameter with a non-null value equal under
        /// IsSameParameterValue; otherwise the module's presence is enough. Commands that fail are
        /// skipped, so a later command for the same module can still match.
        /// </summary>
        private bool CheckScript(Script script, string scriptModule, string scriptModuleParameter, object scriptModuleParameterValue)
        {
            bool ret = false;

            // If module name, paramname, paramvalues are not null
            foreach (ExecuteModuleCommand moduleCmd in script.CommandList)
            {
                if (moduleCmd == null || moduleCmd.Module == null ||
                    string.IsNullOrEmpty(moduleCmd.Module.Name))
                {
                    continue;
                }

                // Module names are compared exactly and case-sensitively here, unlike
                // GetModuleDefinition, which selects definitions ignoring case.
                if (moduleCmd.Module.Name.Equals(scriptModule))
                {
                    // if param name and param value is not null (which is a valid situation. For example browser history modules
                    // don't have ParameterValues nor ParameterDefinitions)
                    if (!string.IsNullOrEmpty(scriptModuleParameter) && scriptModuleParameterValue != null)
                    {
                        if (moduleCmd.Configuration == null || moduleCmd.Configuration == null)
                        {
                            continue;
                        }

                        // A configuration of any other type cannot show a parameter value, so the
                        // command is skipped and the search continues.
                        ParameterListModuleConfig module = moduleCmd.Configuration as ParameterListModuleConfig;
                        if (module == null || module.Parameters == null || module.Parameters == null)
                        {
                            continue;
                        }

                        // The parameter is looked up by name in the command's list; a missing
                        // parameter, a null value or a different value all move on to the next
                        // command.
                        if (module.Parameters[scriptModuleParameter] == null ||
                            module.Parameters[scriptModuleParameter].Value == null ||
                            !IsSameParameterValue(module.Parameters[scriptModuleParameter].Value, scriptModuleParameterValue))
                        {
                            continue;
                        }

                        ret = true;
                        break;
                    }
                    else
                    {
                        // Without a parameter condition the first command with the module's name
                        // decides. Example: a module mapped with no parameter value matches any
                        // command carrying its name, whatever its configuration.
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// A loaded audit holds its module parameters typed (a boolean as true), while a reopened
        /// session reads them back from its database as text (a boolean as "1"); a text value is
        /// therefore compared with the text the database stores for the expected value.
        /// </summary>
        private static bool IsSameParameterValue(object value, object expected)
        {
            // The caller has already checked that value is non-null. Traces: value true, expected
            // true: not a string, so Equals gives true. Value "1", expected true: stored becomes 1
            // and "1" == "1". Value "true", expected true: "1" differs from "true", so false.
            // Value "5", expected 5: formatted as "5", equal.
            string text = value as string;
            if (text == null || expected is string)
            {
                // Also taken when both are strings; the comparison is then ordinal and
                // case-sensitive, so "True" does not equal "true".
                return value.Equals(expected);
            }
            // Booleans become 1 or 0; any other type is formatted with the invariant culture, so
            // the result does not depend on the machine's number format.
            object stored = expected is bool ? ((bool)expected ? 1 : 0) : expected;
            return text == Convert.ToString(stored, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Find Search Term Not Supported

        /// <summary>
        /// Sorts the given search terms into ValidSearchTerms or SearchTermsNotSupported using only
        /// the IOC map: a term is supported when its prefix is indexed and some parameter of an
        /// indexed module lists its full text. Each term goes to exactly one list, at most once.
        /// Any exception, including a failure to load the IOC map, is stored in
        /// SearchTermsNotSupported.Error and leaves the lists as filled so far.
        /// </summary>
        private void FindSearchTermsNotSupported(List<string> iocSearchTerms, IndicatorValidationResult validationResult)
        {
            try
            {
                bool isTermSupported;
                foreach (string iocSearchTerm in iocSearchTerms)
                {
                    isTermSupported = false;
                    // Example: "FileItem/X" splits into "FileItem" and "X"; only "FileItem" is
                    // used for the index lookup, while the full "FileItem/X" must appear in some
                    // parameter's Terms.
                    string[] searchTerms = iocSearchTerm.Split('/');
                    if (!string.IsNullOrEmpty(searchTerms[0]) && this.IocMap.IOCTermsMap.ContainsKey(searchTerms[0]))
                    {
                        List<string> modulesThatSupportTerm = this.IocMap.IOCTermsMap[searchTerms[0]];

                        foreach (string moduleName in modulesThatSupportTerm)
                        {
                            OpenIOCMapModule module = this.IocMap.Modules[moduleName];
                            if (module.ModuleParams != null && module.ModuleParams.Count > 0)
                            {
                                foreach (OpenIOCMapModuleParam moduleParam in module.ModuleParams)
                                {
                                    if (moduleParam.Terms != null && moduleParam.Terms.Count > 0 &&
                                        moduleParam.Terms[iocSearchTerm] != null)
                                    {
                                        isTermSupported = true;
                                        // Leaves the parameter loop only; the remaining modules
                                        // are still enumerated but cannot reset the flag.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (!isTermSupported)
                    {
                        if (!validationResult.SearchTermsNotSupported.SearchTerms.Contains(iocSearchTerm))
                        {
                            validationResult.SearchTermsNotSupported.SearchTerms.
                                Add(iocSearchTerm);
                        }

                        // Unsupported terms skip the valid list entirely, which keeps the two
                        // lists disjoint.
                        continue;
                    }

                    if (!validationResult.ValidSearchTerms.SearchTerms.Contains(iocSearchTerm))
                    {
                        validationResult.ValidSearchTerms.SearchTerms.Add(iocSearchTerm);
                    }
                }
            }
            catch (Exception ex)
            {
                validationResult.SearchTermsNotSupported.Error = ex;
            }
        }

        #endregion

        /// <summary>
        /// Builds an AuditScript configuration from a list of IOC files: their valid terms select
        /// modules and parameter defaults, GetScript turns those into a Script, and
        /// BuildScriptAdapterFromScript applies it to baseScript, which is changed in place and
        /// returned. With isIocOnly, every collection group the script does not mention ends up
        /// switched off. A null list throws at ToArray.
        /// </summary>
        [DebuggerStepThrough]
        public IScriptAdapter CreateScriptAdapterFromIndicators(
            List<string> iocPaths, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            // Prepare Script from IOC folder
            Script script = this.GetScriptFromIndicators(iocPaths.ToArray());
            // Create scriptAdapter (infrastructure to map Parameters (Script) with quarizo modules and their Parameters
            IScriptAdapter scriptAdapter = this.BuildScriptAdapterFromScript(script, isIocOnly, baseScript, isRedlineOnly);

            // When no term selected a module the script is null, and the adapter is baseScript
            // with only the isIocOnly and RedlineOnly settings applied.
            return scriptAdapter;
        }

        /// <summary>
        /// Same as the list overload but starts from term strings such as "FileItem/X", skipping
        /// file parsing and validation. isIocOnly is fixed to true, so only groups that the
        /// selected modules enable stay on. Terms the IOC map does not list select no module.
        /// </summary>
        [DebuggerStepThrough]
        public IScriptAdapter CreateScriptAdapterFromIndicatorTerms(
            List<string> indicatorTerms, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            // Prepare Script from the indicator terms
            Script script = this.GetScriptFromIndicatorTerms(indicatorTerms);
            // Create scriptAdapter (infrastructure to map Parameters (Script) with quarizo modules and their Parameters
            IScriptAdapter scriptAdapter = this.BuildScriptAdapterFromScript(script, true, baseScript, isRedlineOnly);

            return scriptAdapter;
        }

        /// <summary>
        /// Searches iocDirectory and all of its subdirectories for *.ioc files; an empty path, a
        /// missing folder or a folder without IOC files throws ApplicationException before
        /// baseScript is touched.
        /// </summary>
        [DebuggerStepThrough]
        public IScriptAdapter CreateScriptAdapterFromIndicators(
            string iocDirectory, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            // Prepare Script from IOC folder
            Script script = this.GetScriptFromIndicators(iocDirectory);
            // Create scriptAdapter (infrastructure to map Parameters (Script) with quarizo modules and their Parameters
            IScriptAdapter scriptAdapter = this.BuildScriptAdapterFromScript(script, isIocOnly, baseScript, isRedlineOnly);

            return scriptAdapter;
        }

        /// <summary>
        /// Reads a batch result file back into AnalysisSessionModules, one entry per audit module
        /// result with at least one audit data entry carrying a generator name. HasIssue is true
        /// when the result's Issues has a non-empty Address; parameters are copied by name and
        /// value. A missing file gives an empty collection, and a parse error is logged, returning
        /// whatever was added before the failure.
        /// </summary>
        public AnalysisSessionModules GetModulesFromBatchResultFile(string batchResultPath)
        {
            var auditGenerators = new AnalysisSessionModules();
            BatchResult batchResult = null;
            try
            {
                // A missing path leaves batchResult null, which skips the loop and returns the
                // empty collection.
                if (!string.IsNullOrEmpty(batchResultPath) && File.Exists(batchResultPath))
                {
                    batchResult = XmlUtils.Deserialize<BatchResult>(batchResultPath);
                }

                if (batchResult != null && batchResult.ModuleResults != null && batchResult.ModuleResults.Count > 0)
                {
                    AuditModuleResult auditModuleResult;
                    String generator;
                    bool hasIssue;
                    AnalysisSessionModule sessionModule;
                    ParameterListModuleConfig module;
                    foreach (var moduleResult in batchResult.ModuleResults)
                    {
                        // Non-audit results and audit results without data are skipped rather than
                        // failing the whole file, unlike BuildScriptFromBatchResult, which
                        // requires every result to be an audit result.
                        auditModuleResult = moduleResult as AuditModuleResult;
                        if (auditModuleResult == null || auditModuleResult.AuditDataList == null || auditModuleResult.AuditDataList.Count == 0)
                        {
                            continue;
                        }

                        // The first audit data entry alone names the module; later entries of the
                        // same result are not consulted.
                        generator = auditModuleResult.AuditDataList[0].Generator;
                        if (string.IsNullOrEmpty(generator))
                        {
                            continue;
                        }

                        hasIssue = false;
                        if (moduleResult.Issues != null)
                        {
                            // HasIssue mirrors whether Issues.Address is non-empty; results
                            // without an Issues object keep false.
                            hasIssue = (String.IsNullOrEmpty(moduleResult.Issues.Address)) ? false : true;
                        }

                        sessionModule = new AnalysisSessionModule();
                        // A fresh parameter list is always assigned, so consumers get an empty
                        // list rather than null for modules without parameters.
                        sessionModule.ModuleParams = new AnalysisModuleParams();
                        sessionModule.HasIssue = hasIssue;
                        // Trimmed; this value later becomes a command name that CheckScript
                        // compares exactly, so surrounding whitespace would prevent a match.
                        sessionModule.ModuleGenerator = generator.Trim();
                        
                        if (auditModuleResult.Configuration != null)
                        {
                            module = auditModuleResult.Configuration as ParameterListModuleConfig;
                            if (module != null && module.Parameters != null && module.Parameters.Count > 0)
                            {
                                AnalysisModuleParam param;
                                foreach (ParameterValue xmlParam in module.Parameters)
                                {
                                    param = new AnalysisModuleParam();
                                    param.ParamName = xmlParam.ParamDefName;
                                    // ParamValue is copied unchanged; BuildScriptFromAuditModules
                                    // writes it back the same way when these modules are turned
                                    // into a Script again, and IsSameParameterValue covers values
                                    // that come back as text.
                                    param.ParamValue = xmlParam.ParamValue;
                                    sessionModule.ModuleParams.Add(param);
                                }
                            }
                        }

                        auditGenerators.Add(sessionModule);
                    }
                }
            }
            catch(Exception ex)
            {
                // Logged through the static log4net logger declared at the end of the class; the
                // partly filled collection is still returned.
                log.Error(string.Format("Could not parse batchresult file: \"{0}\"", batchResultPath), ex);
            }

            return auditGenerators;
        }

        /// <summary>
        /// Returns null when the file is missing, does not deserialize, or holds no module results;
        /// otherwise the rebuilt script is applied to baseScript, which is modified and returned.
        /// </summary>
        [Obsolete("Use BuildScriptAdapterFromAuditModules")]
        public IScriptAdapter BuildScriptAdapterFromBatchResult(string batchResultPath, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            Script script = this.BuildScriptFromBatchResult(batchResultPath);
            if (script == null || script.CommandList == null || script.CommandList.Count <= 0)
            {
                return null;
            }

            return this.BuildScriptAdapterFromScript(script, isIocOnly, baseScript, isRedlineOnly);
        }

        /// <summary>
        /// Same shape as GetModulesFromBatchResultFile but reads a Script file: each
        /// ExecuteModuleCommand with a module name becomes one entry named after the trimmed module
        /// name, with parameters from a ParameterListModuleConfig. HasIssue is never set. Other
        /// command types are skipped; errors are logged and the partial collection is returned.
        /// </summary>
        public AnalysisSessionModules GetModulesFromScriptFile(string scriptLocation)
        {
            var auditGenerators = new AnalysisSessionModules();
            try
            {
                Script script = null;
                if (!string.IsNullOrEmpty(scriptLocation) && File.Exists(scriptLocation))
                {
                    script = XmlUtils.Deserialize<Script>(scriptLocation);
                }

                if (script != null && script.CommandList != null && script.CommandList.Count > 0)
                {
                    ExecuteModuleCommand cmd;
                    AnalysisSessionModule generator;
                    ParameterListModuleConfig module;
                    foreach (ScriptCommand command in script.CommandList)
                    {
                        // Commands of any other ScriptCommand type carry no module name and are
                        // skipped.
                        cmd = command as ExecuteModuleCommand;
                        if (cmd == null || cmd.Module == null || string.IsNullOrEmpty(cmd.Module.Name))
                        {
                            continue;
                        }

                        generator = new AnalysisSessionModule();
                        // Trimmed for the same reason as the generator names read from batch
                        // results: CheckScript matches names exactly.
                        generator.ModuleGenerator = cmd.Module.Name.Trim();
                        generator.ModuleParams = new AnalysisModuleParams();

                        if (cmd.Configuration != null)
                        {
                            module = cmd.Configuration as ParameterListModuleConfig;
                            if (module != null && module.Parameters != null && module.Parameters.Count > 0)
                            {
                                AnalysisModuleParam param;
                                foreach (ParameterValue xmlParam in module.Parameters)
                                {
                                    param = new AnalysisModuleParam();
                                    param.ParamName = xmlParam.ParamDefName;
                                    param.ParamValue = xmlParam.ParamValue;
                                    generator.ModuleParams.Add(param);
                                }
                            }
                        }

                        auditGenerators.Add(generator);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Could not parse script file: \"{0}\"", scriptLocation), ex);
            }

            return auditGenerators;
        }

        /// <summary>
        /// Returns null for an empty or missing path and for a script without commands; otherwise
        /// the script's commands are applied to baseScript, which is modified and returned.
        /// </summary>
        [Obsolete("Use BuildScriptAdapterFromAuditModules")]
        [DebuggerStepThrough]
        public IScriptAdapter BuildScriptAdapterFromScriptFile(string scriptLocation, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            if (string.IsNullOrEmpty(scriptLocation) || !File.Exists(scriptLocation))
            {
                return null;
            }

            // The full path is resolved before deserializing, so a relative path is taken against
            // the current directory.
            Script script = XmlUtils.Deserialize<Script>(Path.GetFullPath(scriptLocation));
            if (script == null || script.CommandList == null || script.CommandList.Count <= 0)
            {
                return null;
            }

            return this.BuildScriptAdapterFromScript(script, isIocOnly, baseScript, isRedlineOnly);
        }

        /// <summary>
        /// Converts session modules into a Script and applies it to baseScript. Returns null when
        /// auditModules is null or empty, in which case baseScript is left untouched.
        /// </summary>
        [DebuggerStepThrough]
        public IScriptAdapter BuildScriptAdapterFromAuditModules(
            AnalysisSessionModules auditModules, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            Script script = this.BuildScriptFromAuditModules(auditModules);
            if (script == null)
            {
                return null;
            }

            return this.BuildScriptAdapterFromScript(script, isIocOnly, baseScript, isRedlineOnly);
        }

        /// <summary>
        /// Inverse of GetModulesFromBatchResultFile: one ExecuteModuleCommand per session module,
        /// named by ModuleGenerator, with a ParameterListModuleConfig holding its parameters. Every
        /// command gets a configuration even without parameters, so BuildScriptAdapterFromScript,
        /// which skips commands lacking one, still enables that module's group. No filters are
        /// attached. Returns null for null or empty input, which IsTermCollected treats as
        /// everything collected.
        /// </summary>
        private Script BuildScriptFromAuditModules(AnalysisSessionModules auditModules)
        {
            if (auditModules == null || auditModules.Count <= 0)
            {
                return null;
            }

            Script script = new Script();
            script.CommandList = new ScriptCommandList();

            ExecuteModuleCommand moduleCmd;
            ParameterListModuleConfig config;
            ParameterValue mConfig;
            foreach (AnalysisSessionModule sessionModule in auditModules)
            {
                moduleCmd = new ExecuteModuleCommand();
                moduleCmd.Module = new VersionSelector();
                // The name is taken as stored; CheckScript and the adapter switch compare it
                // exactly against module names.
                moduleCmd.Module.Name = sessionModule.ModuleGenerator;
                config = new ParameterListModuleConfig();
                config.Parameters = new ParameterList();
                moduleCmd.Configuration = config;

                if (sessionModule.ModuleParams != null && sessionModule.ModuleParams.Count > 0)
                {
                    foreach (AnalysisModuleParam param in sessionModule.ModuleParams)
                    {
                        mConfig = new ParameterValue();
                        mConfig.ParamDefName = param.ParamName;
                        mConfig.ParamValue = param.ParamValue;
                        // Values are copied as they are, without conversion; IsSameParameterValue
                        // reconciles text values with typed map values when the script is checked.
                        config.Parameters.Add(mConfig);
                    }
                }

                // Commands keep the order of the session modules, which matters in
                // BuildScriptAdapterFromScript, where the last command wins for overwritten
                // settings.
                script.CommandList.Add(moduleCmd);
            }

            return script;
        }

        /// <summary>
        /// Applies session modules on top of the preset returned by
        /// AuditScript.GetPreconfiguredScriptByType for AuditScriptType.Compromise. isIocOnly and
        /// isRedlineOnly are false, so boolean settings from the modules are OR-ed onto the preset
        /// and no group is switched off. Returns null for null or empty input.
        /// </summary>
        public IScriptAdapter BuildScriptAdapterFromSessionAuditModules(
            SessionAuditModules auditModules)
        {
            Script script = this.BuildScriptFromSessionAuditModules(auditModules);
            if (script == null)
            {
                return null;
            }

            return this.BuildScriptAdapterFromScript(script, false, AuditScript.GetPreconfiguredScriptByType(AuditScriptType.Compromise, false) as AuditScript, false);
        }

        /// <summary>
        /// Flattens every SessionAuditModule in every dictionary value into commands named by
        /// Generator, with one parameter per Configuration entry taken from its Name and Value. The
        /// command order follows the dictionary's enumeration. Returns null for null or empty
        /// input.
        /// </summary>
        private Script BuildScriptFromSessionAuditModules(SessionAuditModules auditModules)
        {
            if(auditModules == null || auditModules.Count <= 0)
            {
                return null;
            }

            Script script = new Script();
            script.CommandList = new ScriptCommandList();
            ExecuteModuleCommand moduleCmd;
            ParameterListModuleConfig config;
            ParameterValue mConfig;

            foreach(List<SessionAuditModule> modules in auditModules.Values)
            {
                foreach (SessionAuditModule module in modules)
                {
                    moduleCmd = new ExecuteModuleCommand();
                    moduleCmd.Module = new VersionSelector();
                    moduleCmd.Module.Name = module.Generator;
                    config = new ParameterListModuleConfig();
                    config.Parameters = new ParameterList();
                    moduleCmd.Configuration = config;

                    // Modules without configuration entries still get an empty
                    // ParameterListModuleConfig, so they enable their group in
                    // BuildScriptAdapterFromScript.
                    if (module.Configuration != null && module.Configuration.Count > 0)
                    {
                        foreach (var param in module.Configuration)
                        {
                            mConfig = new ParameterValue();
                            mConfig.ParamDefName = param.Name;
                            mConfig.ParamValue = param.Value;
                            config.Parameters.Add(mConfig);
                        }
                    }

                    script.CommandList.Add(moduleCmd);
                }
            }

            return script;
        }

        /// <summary>
        /// Merges thatScript into thisScript when both are AuditScript instances and returns
        /// thisScript itself, modified. If thisScript is not an AuditScript, a new
        /// AuditScript(false) receives the merge instead; if thatScript is not one, nothing is
        /// merged. The merge itself is done by AuditScript.MergeScripts.
        /// </summary>
        public IScriptAdapter MergeScriptAdapters(IScriptAdapter thisScript, IScriptAdapter thatScript)
        {
            AuditScript thisAuditScript = new AuditScript(false);
            AuditScript tmp;

            tmp = thisScript as AuditScript;
            if (tmp != null)
            {
                thisAuditScript = tmp;
            }

            AuditScript thatAuditScript = thatScript as AuditScript;
            if (thatAuditScript != null)
            {
                // Only reached with two AuditScript instances; the merged result lives in
                // thisAuditScript.
                thisAuditScript.MergeScripts(thatAuditScript);
            }

            return thisAuditScript;
        }        

        /// <summary>
        /// out-of-the-box generator configuration is applied.
        /// 
        /// Parameters which are not related to the IOC indicators are being set to false in the scriptBase object
        /// </summary>
        /// <param name="mirScript"></param>
        /// <param name="isIocOnly"></param>
        /// <returns></returns>
        private IScriptAdapter BuildScriptAdapterFromScript(Script mirScript, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false)
        {
            // ret is baseScript itself, cast; every change below is made on the caller's object,
            // and the same object is returned. RedlineOnly is stored first because the block after
            // the switch reads ret.RedlineOnly rather than the argument.
            AuditScript ret = baseScript as AuditScript;
            ret.RedlineOnly = isRedlineOnly;

            // With isIocOnly, every group the switch can enable is first switched off, so only
            // groups named by commands in mirScript end up enabled; without it, groups keep the
            // base script's state and commands can only turn groups on.
            if (isIocOnly)
            {
                // Disable all Out-of-the-box Generator Configurations
                ret.DriverParameters.Enabled = false;
                ret.HookDetectionParameters.Enabled = false;
                ret.ProcessParameters.Enabled = false;
                ret.SystemParameters.Enabled = false;
                ret.DiskParameters.Enabled = false;
                ret.EventlogParameters.Enabled = false;
                ret.FileParameters.Enabled = false;
                ret.NetworkArpParameters.Enabled = false;
                ret.NetworkDnsParameters.Enabled = false;
                ret.NetworkRouteParameters.Enabled = false;
                ret.PortParameters.Enabled = false;
                ret.PersistenceParameters.Enabled = false;
                ret.PrefetchParameters.Enabled = false;
                ret.HiveListParameters.Enabled = false;
                ret.RegistryParameters.Enabled = false;
                ret.ServiceParameters.Enabled = false;
                ret.SystemRestoreParameters.Enabled = false;
                ret.TaskParameters.Enabled = false;
                ret.UserAccountParameters.Enabled = false;
                ret.VolumeParameters.Enabled = false;
                ret.BrowserHistoryParameters.Enabled = false;
            }

            // An empty or missing script returns here, before the RedlineOnly block after the
            // loop, so in that case the groups stay as the isIocOnly step left them.
            if (mirScript == null || mirScript.CommandList == null || mirScript.CommandList.Count <= 0)
            {
                return ret;
            }
            ExecuteModuleCommand moduleCmd;
            ParameterListModuleConfig paramList;

            // Commands for the same group accumulate. Booleans follow the merge rule explained at
            // the switch, while text and raw values such as paths, regexes and depths are
            // overwritten, so the last command in the list wins.
            foreach (ScriptCommand command in mirScript.CommandList)
            {
                moduleCmd = command as ExecuteModuleCommand;
                // A command without a configuration is skipped entirely, so its group is not
                // enabled.
                if (moduleCmd == null || moduleCmd.Module == null ||
                    string.IsNullOrEmpty(moduleCmd.Module.Name) || moduleCmd.Configuration == null)
                {
                    continue;
                }

                // Names are matched exactly and case-sensitively; unknown names are ignored. Each
                // case enables its group, stores the command's first xpath filter on the matching
                // filter property and copies recognized parameters. Booleans follow one rule: with
                // isIocOnly the command's value replaces the current one, otherwise it is OR-ed
                // in. Example: base MD5 true, command MD5 "false": isIocOnly gives false,
                // otherwise true.
                switch (moduleCmd.Module.Name)
                {
                    // Driver group, signature variant: sets DriverSignatureXpathFilter and reads
                    // the widest set of driver options, including imports, exports, strings,
                    // hashes and raw mode; w32drivers-modulelist below only adds its own filter
                    // and Prevent Hibernation.
                    case "w32drivers-signature":
                        {
                            // I think thus, if we are interested in "w32drivers-signature -> md5" parameter, and user enters "c:/ioc/samples/*.A*",
                            // then we will get all files in the c:/ioc/samples/ directory that their file names start with 'A'. Hence, the user only
                            // enters the depth, so the module name that we pick is "cert-modulelist"
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            // The continue statements inside this switch apply to the enclosing
                            // foreach and move on to the next command; a configuration that is not
                            // a ParameterListModuleConfig therefore leaves the group as it was.
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            // Enabling comes after the configuration check, so a command with this
                            // name but an unusable configuration leaves the group off when
                            // isIocOnly cleared it.
                            ret.DriverParameters.Enabled = true;

                            // cert-signature does not have parameters, so everything is around filter.
                            // Only "w32drivers-signature" is used for including drivers with signed-as-driver
                            ret.DriverSignatureXpathFilter = this.GetXpathFilterString(moduleCmd);
                            // Each Use flag is only ever set to true in this method; a later
                            // command of the same module without a filter stores an empty
                            // expression but leaves an earlier true flag in place.
                            if (!string.IsNullOrEmpty(ret.DriverSignatureXpathFilter))
                            {
                                ret.UseDriverSignatureXpathFilter = true;
                            }

                            // ImageLocation is shared by all groups; whichever command with a
                            // "memory file" value comes last sets it. ToString is used because
                            // Value is an object.
                            if (paramList.Parameters["memory file"] != null &&
                                paramList.Parameters["memory file"].Value != null)
                            {
                                ret.ImageLocation = paramList.Parameters["memory file"].Value.ToString();
                            }

                            // specific modules which are not intended for IOC collection (redline memoryImage exe)
                            if (paramList.Parameters["enumerate imports"] != null &&
                                paramList.Parameters["enumerate imports"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["enumerate imports"].Value))
                            {
                                // CanParseObjectAsBoolean is checked first, so a value it cannot
                                // read leaves EnumerateImports unchanged in both modes.
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["enumerate imports"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.EnumerateImports = val;
                                }
                                else
                                {
                                    // OR branch traces: base false and command true give true;
                                    // base true and command false stay true.
                                    ret.DriverParameters.EnumerateImports = val || ret.DriverParameters.EnumerateImports;
                                }
                            }

                            // specific modules which are not intended for IOC collection (redline memoryImage exe)
                            if (paramList.Parameters["enumerate exports"] != null &&
                                paramList.Parameters["enumerate exports"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["enumerate exports"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["enumerate exports"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.EnumerateExports = val;
                                }
                                else
                                {
                                    ret.DriverParameters.EnumerateExports = val || ret.DriverParameters.EnumerateExports;
                                }
                            }

                            // The driver and process cases read the key "strings" in lower case,
                            // while the file cases read "Strings"; each case looks up the key
                            // spelled as it is written there.
                            if (paramList.Parameters["strings"] != null &&
                                paramList.Parameters["strings"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["strings"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["strings"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.GetStrings = val;
                                }
                                else
                                {
                                    ret.DriverParameters.GetStrings = val || ret.DriverParameters.GetStrings;
                                }
                            }

                            if (paramList.Parameters["shortest matched string"] != null &&
                                paramList.Parameters["shortest matched string"].Value != null)
                            {
                                // Copied as the raw object value and overwritten regardless of
                                // isIocOnly, like the other non-boolean settings.
                                ret.DriverParameters.ShortestMatchedString = paramList.Parameters["shortest matched string"].Value;
                            }

                            if (paramList.Parameters["Preserve Times"] != null &&
                                paramList.Parameters["Preserve Times"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.PreserveTimes = val;
                                }
                                else
                                {
                                    ret.DriverParameters.PreserveTimes = val || ret.DriverParameters.PreserveTimes;
                                }
                            }

                            // specific modules which are not intended for IOC collection (redline client only)
                            if (paramList.Parameters["MD5"] != null &&
                                paramList.Parameters["MD5"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["MD5"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["MD5"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.MD5 = val;
                                }
                                else
                                {
                                    ret.DriverParameters.MD5 = val || ret.DriverParameters.MD5;
                                }
                            }

                            // specific modules which are not intended for IOC collection (redline client only)
                            if (paramList.Parameters["SHA1"] != null &&
                                paramList.Parameters["SHA1"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA1"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["SHA1"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.SHA1 = val;
                                }
                                else
                                {
                                    ret.DriverParameters.SHA1 = val || ret.DriverParameters.SHA1;
                                }
                            }

                            // specific modules which are not intended for IOC collection (redline client only)
                            if (paramList.Parameters["SHA256"] != null &&
                                paramList.Parameters["SHA256"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA256"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["SHA256"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.SHA256 = val;
                                }
                                else
                                {
                                    ret.DriverParameters.SHA256 = val || ret.DriverParameters.SHA256;
                                }
                            }

                            // specific modules which are not intended for IOC collection (redline client only)
                            if (paramList.Parameters["Verify Digital Signatures"] != null &&
                                paramList.Parameters["Verify Digital Signatures"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.VerifyDigitalSignatures = val;
                                }
                                else
                                {
                                    ret.DriverParameters.VerifyDigitalSignatures = val || ret.DriverParameters.VerifyDigitalSignatures;
                                }
                            }

                            // specific modules which are not intended for IOC collection (redline memoryImage exe)
                            if (paramList.Parameters["raw mode"] != null &&
                                paramList.Parameters["raw mode"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["raw mode"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["raw mode"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.RawMode = val;
                                }
                                else
                                {
                                    ret.DriverParameters.RawMode = val || ret.DriverParameters.RawMode;
                                }
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.DriverParameters.PreventHibernation = val || ret.DriverParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Driver group, module-list variant: only its filter, memory file and Prevent
                    // Hibernation are read; other driver options stay as the signature command or
                    // the base script set them.
                    case "w32drivers-modulelist":
                        {
                            // cert-modulelist
                            // I think thus, if we are interested in "w32drivers-modulelist -> md5" parameter, and user enters
                            // "c:/ioc/samples/*.A.dll", then we will get all drivers in the c:/ioc/samples/ directory.
                            // Hence, the user only enters the depth, so the module name that we pick is "cert-modulelist"
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.DriverParameters.Enabled = true;
                            // Stored in its own property, so the module-list filter and the
                            // signature filter do not overwrite each other even though both enable
                            // DriverParameters.
                            ret.DriverModuleListXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.DriverModuleListXpathFilter))
                            {
                                ret.UseDriverModuleListXpathFilter = true;
                            }

                            if (paramList.Parameters["memory file"] != null &&
                                paramList.Parameters["memory file"].Value != null)
                            {
                                ret.ImageLocation = paramList.Parameters["memory file"].Value.ToString();
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.DriverParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.DriverParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.DriverParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.DriverParameters.PreventHibernation = val || ret.DriverParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Hook detection group: the idt, ssdt_index, ssdt_inline and drivers switches
                    // follow the boolean merge rule, and a "memory file" value also sets the
                    // shared ImageLocation.
                    case "w32kernel-hookdetection":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.HookDetectionParameters.Enabled = true;
                            ret.HookDetectionXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.HookDetectionXpathFilter))
                            {
                                ret.UseHookDetectionXpathFilter = true;
                            }

                            if (paramList.Parameters["idt"] != null &&
                                paramList.Parameters["idt"].Value != null &&
                                ret.HookDetectionParameters.CanParseObjectAsBoolean(paramList.Parameters["idt"].Value))
                            {
                                bool val = ret.HookDetectionParameters.ParseObjectAsBoolean(paramList.Parameters["idt"].Value);
                                if (isIocOnly)
                                {
                                    ret.HookDetectionParameters.Idt = val;
                                }
                                else
                                {
                                    ret.HookDetectionParameters.Idt = val || ret.HookDetectionParameters.Idt;
                                }
                            }

                            if (paramList.Parameters["ssdt_index"] != null &&
                                paramList.Parameters["ssdt_index"].Value != null &&
                                ret.HookDetectionParameters.CanParseObjectAsBoolean(paramList.Parameters["ssdt_index"].Value))
                            {
                                bool val = ret.HookDetectionParameters.ParseObjectAsBoolean(paramList.Parameters["ssdt_index"].Value);
                                if (isIocOnly)
                                {
                                    ret.HookDetectionParameters.SsdtIndex = val;
                                }
                                else
                                {
                                    ret.HookDetectionParameters.SsdtIndex = val || ret.HookDetectionParameters.SsdtIndex;
                                }
                            }

                            if (paramList.Parameters["ssdt_inline"] != null &&
                                paramList.Parameters["ssdt_inline"].Value != null &&
                                ret.HookDetectionParameters.CanParseObjectAsBoolean(paramList.Parameters["ssdt_inline"].Value))
                            {
                                bool val = ret.HookDetectionParameters.ParseObjectAsBoolean(paramList.Parameters["ssdt_inline"].Value);
                                if (isIocOnly)
                                {
                                    ret.HookDetectionParameters.SsdtInline = val;
                                }
                                else
                                {
                                    ret.HookDetectionParameters.SsdtInline = val || ret.HookDetectionParameters.SsdtInline;
                                }
                            }

                            if (paramList.Parameters["drivers"] != null &&
                                paramList.Parameters["drivers"].Value != null &&
                                ret.HookDetectionParameters.CanParseObjectAsBoolean(paramList.Parameters["drivers"].Value))
                            {
                                bool val = ret.HookDetectionParameters.ParseObjectAsBoolean(paramList.Parameters["drivers"].Value);
                                if (isIocOnly)
                                {
                                    ret.HookDetectionParameters.Drivers = val;
                                }
                                else
                                {
                                    ret.HookDetectionParameters.Drivers = val || ret.HookDetectionParameters.Drivers;
                                }
                            }

                            // idt, ssdt-index, ssdt-inline, drivers modules supports memory-file option
                            if (paramList.Parameters["memory file"] != null &&
                                paramList.Parameters["memory file"].Value != null)
                            {
                                // Overwrites any ImageLocation set by an earlier driver or process
                                // command.
                                ret.ImageLocation = paramList.Parameters["memory file"].Value.ToString();
                            }

                            // specific modules which are not intended for IOC collection (redline memoryImage exe)
                            if (paramList.Parameters["Verify Digital Signatures"] != null &&
                                paramList.Parameters["Verify Digital Signatures"].Value != null &&
                                ret.HookDetectionParameters.CanParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value))
                            {
                                bool val = ret.HookDetectionParameters.ParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value);
                                if (isIocOnly)
                                {
                                    ret.HookDetectionParameters.VerifyDigitalSignatures = val;
                                }
                                else
                                {
                                    ret.HookDetectionParameters.VerifyDigitalSignatures = val || ret.HookDetectionParameters.VerifyDigitalSignatures;
                                }
                            }

                            // specific modules which are not intended for IOC collection (redline memoryImage exe)
                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.HookDetectionParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.HookDetectionParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.HookDetectionParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.HookDetectionParameters.PreventHibernation = val || ret.HookDetectionParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // The three w32processes-* cases all enable ProcessParameters; each keeps its
                    // filter in its own property and adjusts Mode before reading parameters.
                    case "w32processes-handle":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.ProcessParameters.Enabled = true;
                            ret.ProcessHandleXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.ProcessHandleXpathFilter))
                            {
                                ret.UseProcessHandleXpathFilter = true;
                            }

                            if (ret.ProcessParameters.Mode != ProcessParameters.ProcessMode.API)
                            {
                                ret.ProcessParameters.Mode = ProcessParameters.ProcessMode.All;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.PreventHibernation = val || ret.ProcessParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Besides its filter and Mode, this variant reads only Prevent Hibernation;
                    // detailed process options come from w32processes-memory.
                    case "w32processes-API":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.ProcessParameters.Enabled = true;
                            ret.ProcessApiXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.ProcessApiXpathFilter))
                            {
                                ret.UseProcessApiXpathFilter = true;
                            }

                            if (ret.ProcessParameters.Mode != ProcessParameters.ProcessMode.Handles)
                            {
                                ret.ProcessParameters.Mode = ProcessParameters.ProcessMode.All;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.PreventHibernation = val || ret.ProcessParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Memory variant, the one carrying detailed process options: pid and process
                    // name overwrite, while handles, sections, ports, imports, exports, hashes,
                    // signature checks, raw mode, injected DLL detection and strings follow the
                    // boolean merge rule.
                    case "w32processes-memory":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.ProcessParameters.Enabled = true;
                            ret.ProcessMemoryXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.ProcessMemoryXpathFilter))
                            {
                                ret.UseProcessMemoryXpathFilter = true;
                            }

                            if (ret.ProcessParameters.Mode != ProcessParameters.ProcessMode.Memory)
                            {
                                ret.ProcessParameters.Mode = ProcessParameters.ProcessMode.All;
                            }

                            if (paramList.Parameters["pid"] != null &&
                                paramList.Parameters["pid"].Value != null)
                            {
                                // Pid keeps the raw object value, while ProcessName below is
                                // converted to text.
                                ret.ProcessParameters.Pid = paramList.Parameters["pid"].Value;
                            }

                            if (paramList.Parameters["process name"] != null &&
                                paramList.Parameters["process name"].Value != null)
                            {
                                ret.ProcessParameters.ProcessName = paramList.Parameters["process name"].Value.ToString();
                            }

                            if (paramList.Parameters["handles"] != null &&
                                paramList.Parameters["handles"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["handles"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["handles"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.Handles = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.Handles = val || ret.ProcessParameters.Handles;
                                }
                            }

                            if (paramList.Parameters["sections"] != null &&
                                paramList.Parameters["sections"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["sections"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["sections"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.Sections = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.Sections = val || ret.ProcessParameters.Sections;
                                }
                            }

                            if (paramList.Parameters["ports"] != null &&
                                paramList.Parameters["ports"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["ports"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["ports"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.Ports = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.Ports = val || ret.ProcessParameters.Ports;
                                }
                            }

                            if (paramList.Parameters["enumerate imports"] != null &&
                                paramList.Parameters["enumerate imports"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["enumerate imports"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["enumerate imports"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.EnumerateImports = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.EnumerateImports = val || ret.ProcessParameters.EnumerateImports;
                                }
                            }

                            if (paramList.Parameters["enumerate exports"] != null &&
                                paramList.Parameters["enumerate exports"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["enumerate exports"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["enumerate exports"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.EnumerateExports = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.EnumerateExports = val || ret.ProcessParameters.EnumerateExports;
                                }
                            }

                            if (paramList.Parameters["Content Regex"] != null &&
                                paramList.Parameters["Content Regex"].Value != null)
                            {
                                // Content Regex is stored from the ParameterValue's ParamValue
                                // rather than Value; the outer test checks Value for null, the
                                // inner one ParamValue.
                                ParameterValue pvrxContent = paramList.Parameters["Content Regex"];
                                if (pvrxContent != null && pvrxContent.ParamValue != null)
                                {
                                    ret.ProcessParameters.ContentRegex = pvrxContent.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Preserve Times"] != null &&
                                paramList.Parameters["Preserve Times"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.PreserveTimes = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.PreserveTimes = val || ret.ProcessParameters.PreserveTimes;
                                }
                            }

                            if (paramList.Parameters["MemD5"] != null &&
                                paramList.Parameters["MemD5"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["MemD5"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["MemD5"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.MemD5 = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.MemD5 = val || ret.ProcessParameters.MemD5;
                                }
                            }

                            if (paramList.Parameters["MD5"] != null &&
                                paramList.Parameters["MD5"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["MD5"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["MD5"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.MD5 = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.MD5 = val || ret.ProcessParameters.MD5;
                                }
                            }

                            if (paramList.Parameters["SHA1"] != null &&
                                paramList.Parameters["SHA1"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA1"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["SHA1"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.SHA1 = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.SHA1 = val || ret.ProcessParameters.SHA1;
                                }
                            }

                            if (paramList.Parameters["SHA256"] != null &&
                                paramList.Parameters["SHA256"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA256"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["SHA256"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.SHA256 = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.SHA256 = val || ret.ProcessParameters.SHA256;
                                }
                            }

                            if (paramList.Parameters["Verify Digital Signatures"] != null &&
                                paramList.Parameters["Verify Digital Signatures"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.VerifyDigitalSignatures = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.VerifyDigitalSignatures = val || ret.ProcessParameters.VerifyDigitalSignatures;
                                }
                            }

                            if (paramList.Parameters["raw mode"] != null &&
                                paramList.Parameters["raw mode"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["raw mode"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["raw mode"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.RawMode = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.RawMode = val || ret.ProcessParameters.RawMode;
                                }
                            }

                            if (paramList.Parameters["detect injected dlls"] != null &&
                                paramList.Parameters["detect injected dlls"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["detect injected dlls"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["detect injected dlls"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.DetectInjectedDll = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.DetectInjectedDll = val || ret.ProcessParameters.DetectInjectedDll;
                                }
                            }

                            if (paramList.Parameters["strings"] != null &&
                                paramList.Parameters["strings"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["strings"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["strings"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.GetStrings = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.GetStrings = val || ret.ProcessParameters.GetStrings;
                                }
                            }

                            if (paramList.Parameters["shortest matched string"] != null &&
                                paramList.Parameters["shortest matched string"].Value != null)
                            {
                                // Overwrites the value from any earlier process command,
                                // independent of isIocOnly.
                                ret.ProcessParameters.ShortestMatchedString = paramList.Parameters["shortest matched string"].Value;
                            }

                            // for all of the modules start-ports, start-sections, start-imports, start-exports (memoryImage mode)
                            if (paramList.Parameters["memory file"] != null &&
                                paramList.Parameters["memory file"].Value != null)
                            {
                                ret.ImageLocation = paramList.Parameters["memory file"].Value.ToString();
                            }

                            // specific modules which are not intended for IOC collection (redline memoryImage exe)
                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.ProcessParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.ProcessParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.ProcessParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.ProcessParameters.PreventHibernation = val || ret.ProcessParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Both system module names feed the same group and have no filter property;
                    // only Prevent Hibernation is read. GetXpathFilterExpression maps only
                    // "w32system" to an item type, so scripts generated from indicators never give
                    // "w32system2" a filter.
                    case "w32system2":
                    case "w32system":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            // The group is enabled even when the command carries no parameters at
                            // all.
                            ret.SystemParameters.Enabled = true;

                            // Prevent hibernation for system does not have any filter based configuration, for that it does not support for IOC
                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.SystemParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.SystemParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.SystemParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.SystemParameters.PreventHibernation = val || ret.SystemParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Disk group: filter and Prevent Hibernation only.
                    case "w32disks":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.DiskParameters.Enabled = true;
                            ret.DiskXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.DiskXpathFilter))
                            {
                                ret.UseDiskXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.DiskParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.DiskParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.DiskParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.DiskParameters.PreventHibernation = val || ret.DiskParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Event log group: eventlog and eventlogfullpath may each appear several times
                    // in one command, and GetParams merges all of their text values into the
                    // current lists, so names from several commands accumulate instead of
                    // replacing each other.
                    case "w32eventlogs":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.EventlogParameters.Enabled = true;
                            ret.EventlogXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.EventlogXpathFilter))
                            {
                                ret.UseEventlogXpathFilter = true;
                            }

                            // Retrieve the existing parameters to check against
                            if (paramList.Parameters["eventlog"] != null &&
                                paramList.Parameters["eventlog"].Value != null)
                            {
                                // Example: Eventlog already holding ["Application"] and a command
                                // with eventlog values "Application" and "System" yields
                                // ["Application","System"].
                                ret.EventlogParameters.Eventlog = GetParams("eventlog",
                                                                            ret.EventlogParameters.Eventlog,
                                                                            paramList) as object;
                            }

                            if (paramList.Parameters["eventlogfullpath"] != null &&
                                paramList.Parameters["eventlogfullpath"].Value != null)
                            {
                                ret.EventlogParameters.Eventlogfullpath = GetParams("eventlogfullpath",
                                                                                    ret.EventlogParameters.Eventlogfullpath,
                                                                                    paramList) as object;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.EventlogParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.EventlogParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.EventlogParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.EventlogParameters.PreventHibernation = val || ret.EventlogParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // API file group: Path, Regex and Depth overwrite; hash, analysis, resource,
                    // include and timing flags follow the boolean merge rule; size limits, hash
                    // filters, content regex and excluded resource types are taken from
                    // ParamValue.
                    case "w32apifiles":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.FileParameters.Enabled = true;
                            ret.FileApiXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.FileApiXpathFilter))
                            {
                                ret.UseFileApiXpathFilter = true;
                            }

                            // This is for Both and File modes (not used by memoryImage)
                            if (ret.FileParameters.Mode != FileParameters.FileMode.API)
                            {
                                ret.FileParameters.Mode = FileParameters.FileMode.Both;
                            }

                            if (paramList.Parameters["Path"] != null &&
                                paramList.Parameters["Path"].Value != null)
                            {
                                // Both file cases write this same Path, so when a script has
                                // w32apifiles and w32rawfiles commands, the later one's Path wins.
                                ret.FileParameters.Path = paramList.Parameters["Path"].Value.ToString();
                            }

                            if (paramList.Parameters["Regex"] != null &&
                                paramList.Parameters["Regex"].Value != null)
                            {
                                ret.FileParameters.Regex = paramList.Parameters["Regex"].Value.ToString();
                            }

                            if (paramList.Parameters["Depth"] != null &&
                                paramList.Parameters["Depth"].Value != null)
                            {
                                // Depth keeps the raw object value; no conversion happens here.
                                ret.FileParameters.Depth = paramList.Parameters["Depth"].Value;
                            }

                            if (paramList.Parameters["MD5"] != null &&
                                paramList.Parameters["MD5"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["MD5"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["MD5"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.MD5 = val;
                                }
                                else
                                {
                                    ret.FileParameters.MD5 = val || ret.FileParameters.MD5;
                                }
                            }

                            if (paramList.Parameters["SHA1"] != null &&
                                paramList.Parameters["SHA1"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA1"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["SHA1"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.SHA1 = val;
                                }
                                else
                                {
                                    ret.FileParameters.SHA1 = val || ret.FileParameters.SHA1;
                                }
                            }

                            if (paramList.Parameters["SHA256"] != null &&
                                paramList.Parameters["SHA256"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA256"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["SHA256"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.SHA256 = val;
                                }
                                else
                                {
                                    ret.FileParameters.SHA256 = val || ret.FileParameters.SHA256;
                                }
                            }

                            if (paramList.Parameters["Analyze Entropy"] != null &&
                                paramList.Parameters["Analyze Entropy"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Analyze Entropy"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Analyze Entropy"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.AnalyzeEntropy = val;
                                }
                                else
                                {
                                    ret.FileParameters.AnalyzeEntropy = val || ret.FileParameters.AnalyzeEntropy;
                                }
                            }

                            if (paramList.Parameters["Enumerate Imports"] != null &&
                                paramList.Parameters["Enumerate Imports"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Enumerate Imports"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Enumerate Imports"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.EnumerateImports = val;
                                }
                                else
                                {
                                    ret.FileParameters.EnumerateImports = val || ret.FileParameters.EnumerateImports;
                                }
                            }

                            if (paramList.Parameters["Enumerate Exports"] != null &&
                                paramList.Parameters["Enumerate Exports"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Enumerate Exports"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Enumerate Exports"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.EnumerateExports = val;
                                }
                                else
                                {
                                    ret.FileParameters.EnumerateExports = val || ret.FileParameters.EnumerateExports;
                                }
                            }

                            if (paramList.Parameters["Analyze File Anomalies"] != null &&
                                paramList.Parameters["Analyze File Anomalies"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Analyze File Anomalies"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Analyze File Anomalies"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.AnalyzeFileAnomalies = val;
                                }
                                else
                                {
                                    ret.FileParameters.AnalyzeFileAnomalies = val || ret.FileParameters.AnalyzeFileAnomalies;
                                }
                            }

                            if (paramList.Parameters["Scan Entry Point Distance"] != null &&
                                paramList.Parameters["Scan Entry Point Distance"].Value != null)
                            {
                                // Scan Entry Point Distance is stored as the raw value and
                                // overwrites any earlier one.
                                ret.FileParameters.ScanEntryPointDistance = paramList.Parameters["Scan Entry Point Distance"].Value;
                            }

                            if (paramList.Parameters["Verify Digital Signatures"] != null &&
                                paramList.Parameters["Verify Digital Signatures"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.VerifyDigitalSignatures = val;
                                }
                                else
                                {
                                    ret.FileParameters.VerifyDigitalSignatures = val || ret.FileParameters.VerifyDigitalSignatures;
                                }
                            }

                            if (paramList.Parameters["Minimum Sizes"] != null &&
                                paramList.Parameters["Minimum Sizes"].Value != null)
                            {
                                ParameterValue pvrxFileMinimumSize = paramList.Parameters["Minimum Sizes"];
                                if (pvrxFileMinimumSize != null && pvrxFileMinimumSize.ParamValue != null)
                                {
                                    // Size limits, like the hash filters and content regex below,
                                    // overwrite without regard to isIocOnly.
                                    ret.FileParameters.MinimumSizes = pvrxFileMinimumSize.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Maximum Sizes"] != null &&
                                paramList.Parameters["Maximum Sizes"].Value != null)
                            {
                                ParameterValue pvrxFileMaximumSize = paramList.Parameters["Maximum Sizes"];
                                if (pvrxFileMaximumSize != null && pvrxFileMaximumSize.ParamValue != null)
                                {
                                    ret.FileParameters.MaximumSizes = pvrxFileMaximumSize.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Filter MD5"] != null &&
                                paramList.Parameters["Filter MD5"].Value != null)
                            {
                                ParameterValue pvrxFileMD5 = paramList.Parameters["Filter MD5"];
                                if (pvrxFileMD5 != null && pvrxFileMD5.ParamValue != null)
                                {
                                    ret.FileParameters.FilterMD5 = pvrxFileMD5.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Filter SHA1"] != null &&
                                paramList.Parameters["Filter SHA1"].Value != null)
                            {
                                ParameterValue pvrxFileSHA1 = paramList.Parameters["Filter SHA1"];
                                if (pvrxFileSHA1 != null && pvrxFileSHA1.ParamValue != null)
                                {
                                    ret.FileParameters.FilterSHA1 = pvrxFileSHA1.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Filter SHA256"] != null &&
                                paramList.Parameters["Filter SHA256"].Value != null)
                            {
                                ParameterValue pvrxFileSHA256 = paramList.Parameters["Filter SHA256"];
                                if (pvrxFileSHA256 != null && pvrxFileSHA256.ParamValue != null)
                                {
                                    ret.FileParameters.FilterSHA256 = pvrxFileSHA256.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Content Regex"] != null &&
                                paramList.Parameters["Content Regex"].Value != null)
                            {
                                ParameterValue pvrxContent = paramList.Parameters["Content Regex"];
                                if (pvrxContent != null && pvrxContent.ParamValue != null)
                                {
                                    ret.FileParameters.ContentRegex = pvrxContent.ParamValue;
                                }
                            }

                            if (paramList.Parameters["AND Operator"] != null &&
                                paramList.Parameters["AND Operator"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["AND Operator"].Value))
                            {
                                // AND Operator follows the same boolean rule as the other flags,
                                // so without isIocOnly a true from the base script cannot be
                                // cleared by a command.
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["AND Operator"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.AndOperator = val;
                                }
                                else
                                {
                                    ret.FileParameters.AndOperator = val || ret.FileParameters.AndOperator;
                                }
                            }

                            if (paramList.Parameters["Strings"] != null &&
                                paramList.Parameters["Strings"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Strings"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Strings"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.GetStrings = val;
                                }
                                else
                                {
                                    ret.FileParameters.GetStrings = val || ret.FileParameters.GetStrings;
                                }
                            }

                            if (paramList.Parameters["shortest matched string"] != null &&
                                paramList.Parameters["shortest matched string"].Value != null)
                            {
                                ret.FileParameters.ShortestMatchedString = paramList.Parameters["shortest matched string"].Value;
                            }

                            if (paramList.Parameters["Include Files"] != null &&
                                paramList.Parameters["Include Files"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Include Files"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Include Files"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.IncludeFiles = val;
                                }
                                else
                                {
                                    ret.FileParameters.IncludeFiles = val || ret.FileParameters.IncludeFiles;
                                }
                            }

                            if (paramList.Parameters["Include Directories"] != null &&
                                paramList.Parameters["Include Directories"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Include Directories"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Include Directories"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.IncludeDirectories = val;
                                }
                                else
                                {
                                    ret.FileParameters.IncludeDirectories = val || ret.FileParameters.IncludeDirectories;
                                }
                            }

                            if (paramList.Parameters["Get Resources"] != null &&
                                paramList.Parameters["Get Resources"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Get Resources"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Get Resources"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.GetResources = val;
                                }
                                else
                                {
                                    ret.FileParameters.GetResources = val || ret.FileParameters.GetResources;
                                }
                            }

                            if (paramList.Parameters["Get Resource Data"] != null &&
                                paramList.Parameters["Get Resource Data"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Get Resource Data"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Get Resource Data"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.GetResourceData = val;
                                }
                                else
                                {
                                    ret.FileParameters.GetResourceData = val || ret.FileParameters.GetResourceData;
                                }
                            }

                            if (paramList.Parameters["Get Version Info"] != null &&
                                paramList.Parameters["Get Version Info"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Get Version Info"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Get Version Info"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.GetVersionInfo = val;
                                }
                                else
                                {
                                    ret.FileParameters.GetVersionInfo = val || ret.FileParameters.GetVersionInfo;
                                }
                            }

                            if (paramList.Parameters["Exclude Resource Types"] != null &&
                                paramList.Parameters["Exclude Resource Types"].Value != null)
                            {
                                ParameterValue pvrxExcludedResourceType = paramList.Parameters["Exclude Resource Types"];
                                if (pvrxExcludedResourceType != null && pvrxExcludedResourceType.ParamValue != null)
                                {
                                    ret.FileParameters.ExcludeResourceTypes = pvrxExcludedResourceType.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Preserve Times"] != null &&
                                paramList.Parameters["Preserve Times"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.PreserveTimes = val;
                                }
                                else
                                {
                                    ret.FileParameters.PreserveTimes = val || ret.FileParameters.PreserveTimes;
                                }
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.FileParameters.PreventHibernation = val || ret.FileParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Raw file group: reads the same parameters as w32apifiles plus Active Files,
                    // Deleted Files and Parse NTFS INDX Buffers, and stores its filter in
                    // FileRawXpathFilter. Both cases write the same FileParameters.
                    case "w32rawfiles":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.FileParameters.Enabled = true;
                            ret.FileRawXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.FileRawXpathFilter))
                            {
                                ret.UseFileRawXpathFilter = true;
                            }

                            // This is for Both and Memory modes (not used by memoryImage)
                            if (ret.FileParameters.Mode != FileParameters.FileMode.Raw)
                            {
                                ret.FileParameters.Mode = FileParameters.FileMode.Both;
                            }

                            if (paramList.Parameters["Path"] != null &&
                                paramList.Parameters["Path"].Value != null)
                            {
                                // Shared with w32apifiles; the command that comes later in the
                                // script sets the final Path.
                                ret.FileParameters.Path = paramList.Parameters["Path"].Value.ToString();
                            }

                            if (paramList.Parameters["Regex"] != null &&
                                paramList.Parameters["Regex"].Value != null)
                            {
                                ret.FileParameters.Regex = paramList.Parameters["Regex"].Value.ToString();
                            }

                            if (paramList.Parameters["Depth"] != null &&
                                paramList.Parameters["Depth"].Value != null)
                            {
                                ret.FileParameters.Depth = paramList.Parameters["Depth"].Value;
                            }

                            if (paramList.Parameters["MD5"] != null &&
                                paramList.Parameters["MD5"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["MD5"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["MD5"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.MD5 = val;
                                }
                                else
                                {
                                    ret.FileParameters.MD5 = val || ret.FileParameters.MD5;
                                }
                            }

                            if (paramList.Parameters["SHA1"] != null &&
                                paramList.Parameters["SHA1"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA1"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["SHA1"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.SHA1 = val;
                                }
                                else
                                {
                                    ret.FileParameters.SHA1 = val || ret.FileParameters.SHA1;
                                }
                            }

                            if (paramList.Parameters["SHA256"] != null &&
                                paramList.Parameters["SHA256"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA256"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["SHA256"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.SHA256 = val;
                                }
                                else
                                {
                                    ret.FileParameters.SHA256 = val || ret.FileParameters.SHA256;
                                }
                            }

                            if (paramList.Parameters["Analyze Entropy"] != null &&
                                paramList.Parameters["Analyze Entropy"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Analyze Entropy"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Analyze Entropy"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.AnalyzeEntropy = val;
                                }
                                else
                                {
                                    ret.FileParameters.AnalyzeEntropy = val || ret.FileParameters.AnalyzeEntropy;
                                }
                            }

                            if (paramList.Parameters["Enumerate Imports"] != null &&
                                paramList.Parameters["Enumerate Imports"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Enumerate Imports"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Enumerate Imports"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.EnumerateImports = val;
                                }
                                else
                                {
                                    ret.FileParameters.EnumerateImports = val || ret.FileParameters.EnumerateImports;
                                }
                            }

                            if (paramList.Parameters["Enumerate Exports"] != null &&
                                paramList.Parameters["Enumerate Exports"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Enumerate Exports"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Enumerate Exports"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.EnumerateExports = val;
                                }
                                else
                                {
                                    ret.FileParameters.EnumerateExports = val || ret.FileParameters.EnumerateExports;
                                }
                            }

                            if (paramList.Parameters["Analyze File Anomalies"] != null &&
                                paramList.Parameters["Analyze File Anomalies"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Analyze File Anomalies"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Analyze File Anomalies"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.AnalyzeFileAnomalies = val;
                                }
                                else
                                {
                                    ret.FileParameters.AnalyzeFileAnomalies = val || ret.FileParameters.AnalyzeFileAnomalies;
                                }
                            }

                            if (paramList.Parameters["Scan Entry Point Distance"] != null &&
                                paramList.Parameters["Scan Entry Point Distance"].Value != null)
                            {
                                ret.FileParameters.ScanEntryPointDistance = paramList.Parameters["Scan Entry Point Distance"].Value;
                            }

                            if (paramList.Parameters["Verify Digital Signatures"] != null &&
                                paramList.Parameters["Verify Digital Signatures"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.VerifyDigitalSignatures = val;
                                }
                                else
                                {
                                    ret.FileParameters.VerifyDigitalSignatures = val || ret.FileParameters.VerifyDigitalSignatures;
                                }
                            }

                            if (paramList.Parameters["Minimum Sizes"] != null &&
                                paramList.Parameters["Minimum Sizes"].Value != null)
                            {
                                ParameterValue pvrxFileMinimumSize = paramList.Parameters["Minimum Sizes"];
                                if (pvrxFileMinimumSize != null && pvrxFileMinimumSize.ParamValue != null)
                                {
                                    ret.FileParameters.MinimumSizes = pvrxFileMinimumSize.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Maximum Sizes"] != null &&
                                paramList.Parameters["Maximum Sizes"].Value != null)
                            {
                                ParameterValue pvrxFileMaximumSize = paramList.Parameters["Maximum Sizes"];
                                if (pvrxFileMaximumSize != null && pvrxFileMaximumSize.ParamValue != null)
                                {
                                    ret.FileParameters.MaximumSizes = pvrxFileMaximumSize.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Filter MD5"] != null &&
                                paramList.Parameters["Filter MD5"].Value != null)
                            {
                                ParameterValue pvrxFileMD5 = paramList.Parameters["Filter MD5"];
                                if (pvrxFileMD5 != null && pvrxFileMD5.ParamValue != null)
                                {
                                    ret.FileParameters.FilterMD5 = pvrxFileMD5.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Filter SHA1"] != null &&
                                paramList.Parameters["Filter SHA1"].Value != null)
                            {
                                ParameterValue pvrxFileSHA1 = paramList.Parameters["Filter SHA1"];
                                if (pvrxFileSHA1 != null && pvrxFileSHA1.ParamValue != null)
                                {
                                    ret.FileParameters.FilterSHA1 = pvrxFileSHA1.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Filter SHA256"] != null &&
                                paramList.Parameters["Filter SHA256"].Value != null)
                            {
                                ParameterValue pvrxFileSHA256 = paramList.Parameters["Filter SHA256"];
                                if (pvrxFileSHA256 != null && pvrxFileSHA256.ParamValue != null)
                                {
                                    ret.FileParameters.FilterSHA256 = pvrxFileSHA256.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Content Regex"] != null &&
                                paramList.Parameters["Content Regex"].Value != null)
                            {
                                ParameterValue pvrxContent = paramList.Parameters["Content Regex"];
                                if (pvrxContent != null && pvrxContent.ParamValue != null)
                                {
                                    ret.FileParameters.ContentRegex = pvrxContent.ParamValue;
                                }
                            }

                            if (paramList.Parameters["AND Operator"] != null &&
                                paramList.Parameters["AND Operator"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["AND Operator"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["AND Operator"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.AndOperator = val;
                                }
                                else
                                {
                                    ret.FileParameters.AndOperator = val || ret.FileParameters.AndOperator;
                                }
                            }

                            if (paramList.Parameters["Strings"] != null &&
                                paramList.Parameters["Strings"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Strings"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Strings"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.GetStrings = val;
                                }
                                else
                                {
                                    ret.FileParameters.GetStrings = val || ret.FileParameters.GetStrings;
                                }
                            }

                            if (paramList.Parameters["shortest matched string"] != null &&
                                paramList.Parameters["shortest matched string"].Value != null)
                            {
                                ret.FileParameters.ShortestMatchedString = paramList.Parameters["shortest matched string"].Value;
                            }

                            if (paramList.Parameters["Include Files"] != null &&
                                paramList.Parameters["Include Files"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Include Files"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Include Files"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.IncludeFiles = val;
                                }
                                else
                                {
                                    ret.FileParameters.IncludeFiles = val || ret.FileParameters.IncludeFiles;
                                }
                            }

                            if (paramList.Parameters["Include Directories"] != null &&
                                paramList.Parameters["Include Directories"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Include Directories"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Include Directories"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.IncludeDirectories = val;
                                }
                                else
                                {
                                    ret.FileParameters.IncludeDirectories = val || ret.FileParameters.IncludeDirectories;
                                }
                            }

                            if (paramList.Parameters["Get Resources"] != null &&
                                paramList.Parameters["Get Resources"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Get Resources"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Get Resources"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.GetResources = val;
                                }
                                else
                                {
                                    ret.FileParameters.GetResources = val || ret.FileParameters.GetResources;
                                }
                            }

                            if (paramList.Parameters["Get Resource Data"] != null &&
                                paramList.Parameters["Get Resource Data"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Get Resource Data"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Get Resource Data"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.GetResourceData = val;
                                }
                                else
                                {
                                    ret.FileParameters.GetResourceData = val || ret.FileParameters.GetResourceData;
                                }
                            }

                            if (paramList.Parameters["Get Version Info"] != null &&
                                paramList.Parameters["Get Version Info"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Get Version Info"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Get Version Info"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.GetVersionInfo = val;
                                }
                                else
                                {
                                    ret.FileParameters.GetVersionInfo = val || ret.FileParameters.GetVersionInfo;
                                }
                            }

                            if (paramList.Parameters["Exclude Resource Types"] != null &&
                                paramList.Parameters["Exclude Resource Types"].Value != null)
                            {
                                ParameterValue pvrxExcludedResourceType = paramList.Parameters["Exclude Resource Types"];
                                if (pvrxExcludedResourceType != null && pvrxExcludedResourceType.ParamValue != null)
                                {
                                    ret.FileParameters.ExcludeResourceTypes = pvrxExcludedResourceType.ParamValue;
                                }
                            }

                            if (paramList.Parameters["Active Files"] != null &&
                                paramList.Parameters["Active Files"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Active Files"].Value))
                            {
                                // Active Files, Deleted Files and Parse NTFS INDX Buffers are read
                                // only by this case; w32apifiles never changes them.
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Active Files"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.ActiveFiles = val;
                                }
                                else
                                {
                                    ret.FileParameters.ActiveFiles = val || ret.FileParameters.ActiveFiles;
                                }
                            }

                            if (paramList.Parameters["Deleted Files"] != null &&
                                paramList.Parameters["Deleted Files"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Deleted Files"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Deleted Files"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.DeletedFiles = val;
                                }
                                else
                                {
                                    ret.FileParameters.DeletedFiles = val || ret.FileParameters.DeletedFiles;
                                }
                            }

                            if (paramList.Parameters["Parse NTFS INDX Buffers"] != null &&
                                paramList.Parameters["Parse NTFS INDX Buffers"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Parse NTFS INDX Buffers"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Parse NTFS INDX Buffers"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.ParseNTFSIndexBuffers = val;
                                }
                                else
                                {
                                    ret.FileParameters.ParseNTFSIndexBuffers = val || ret.FileParameters.ParseNTFSIndexBuffers;
                                }
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.FileParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.FileParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.FileParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.FileParameters.PreventHibernation = val || ret.FileParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Network ARP group: filter and Prevent Hibernation only. The DNS, route,
                    // ports, hive list, system restore, user account and volume cases follow the
                    // same shape with their own filter properties.
                    case "w32network-arp":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.NetworkArpParameters.Enabled = true;
                            ret.NetworkArpXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.NetworkArpXpathFilter))
                            {
                                ret.UseNetworkArpXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.NetworkArpParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.NetworkArpParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.NetworkArpParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.NetworkArpParameters.PreventHibernation = val || ret.NetworkArpParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Same shape as w32network-arp, storing its filter in NetworkDnsXpathFilter.
                    case "w32network-dns":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.NetworkDnsParameters.Enabled = true;
                            ret.NetworkDnsXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.NetworkDnsXpathFilter))
                            {
                                ret.UseNetworkDnsXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.NetworkDnsParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.NetworkDnsParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.NetworkDnsParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.NetworkDnsParameters.PreventHibernation = val || ret.NetworkDnsParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Same shape as w32network-arp, storing its filter in NetworkRouteXpathFilter.
                    case "w32network-route":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.NetworkRouteParameters.Enabled = true;
                            ret.NetworkRouteXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.NetworkRouteXpathFilter))
                            {
                                ret.UseNetworkRouteXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.NetworkRouteParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.NetworkRouteParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.NetworkRouteParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.NetworkRouteParameters.PreventHibernation = val || ret.NetworkRouteParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Same shape as w32network-arp, storing its filter in PortXpathFilter.
                    case "w32ports":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.PortParameters.Enabled = true;
                            ret.PortXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.PortXpathFilter))
                            {
                                ret.UsePortXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.PortParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.PortParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.PortParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.PortParameters.PreventHibernation = val || ret.PortParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Persistence group: hash, timing, analysis, signature, resource and version
                    // flags follow the boolean merge rule; Scan Entry Point Distance overwrites
                    // with the raw value.
                    case "w32scripting-persistence":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.PersistenceParameters.Enabled = true;
                            ret.PersistenceXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.PersistenceXpathFilter))
                            {
                                ret.UsePersistenceXpathFilter = true;
                            }

                            if (paramList.Parameters["MD5"] != null &&
                                paramList.Parameters["MD5"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["MD5"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["MD5"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.MD5 = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.MD5 = val || ret.PersistenceParameters.MD5;
                                }
                            }

                            if (paramList.Parameters["SHA1"] != null &&
                                paramList.Parameters["SHA1"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA1"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["SHA1"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.SHA1 = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.SHA1 = val || ret.PersistenceParameters.SHA1;
                                }
                            }

                            if (paramList.Parameters["SHA256"] != null &&
                                paramList.Parameters["SHA256"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA256"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["SHA256"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.SHA256 = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.SHA256 = val || ret.PersistenceParameters.SHA256;
                                }
                            }

                            if (paramList.Parameters["Preserve Times"] != null &&
                                paramList.Parameters["Preserve Times"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.PreserveTimes = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.PreserveTimes = val || ret.PersistenceParameters.PreserveTimes;
                                }
                            }

                            if (paramList.Parameters["Analyze Entropy"] != null &&
                                paramList.Parameters["Analyze Entropy"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["Analyze Entropy"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["Analyze Entropy"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.AnalyzeEntropy = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.AnalyzeEntropy = val || ret.PersistenceParameters.AnalyzeEntropy;
                                }
                            }

                            if (paramList.Parameters["Enumerate Imports"] != null &&
                                paramList.Parameters["Enumerate Imports"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["Enumerate Imports"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["Enumerate Imports"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.EnumerateImports = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.EnumerateImports = val || ret.PersistenceParameters.EnumerateImports;
                                }
                            }

                            if (paramList.Parameters["Enumerate Exports"] != null &&
                                paramList.Parameters["Enumerate Exports"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["Enumerate Exports"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["Enumerate Exports"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.EnumerateExports = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.EnumerateExports = val || ret.PersistenceParameters.EnumerateExports;
                                }
                            }

                            if (paramList.Parameters["Analyze File Anomalies"] != null &&
                                paramList.Parameters["Analyze File Anomalies"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["Analyze File Anomalies"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["Analyze File Anomalies"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.AnalyzeFileAnomalies = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.AnalyzeFileAnomalies = val || ret.PersistenceParameters.AnalyzeFileAnomalies;
                                }
                            }

                            if (paramList.Parameters["Scan Entry Point Distance"] != null &&
                                paramList.Parameters["Scan Entry Point Distance"].Value != null)
                            {
                                // Overwritten regardless of isIocOnly, like the file cases' value
                                // of the same name.
                                ret.PersistenceParameters.ScanEntryPointDistance = paramList.Parameters["Scan Entry Point Distance"].Value;
                            }

                            if (paramList.Parameters["Verify Digital Signatures"] != null &&
                                paramList.Parameters["Verify Digital Signatures"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.VerifyDigitalSignatures = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.VerifyDigitalSignatures = val || ret.PersistenceParameters.VerifyDigitalSignatures;
                                }
                            }

                            if (paramList.Parameters["Get Resources"] != null &&
                                paramList.Parameters["Get Resources"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["Get Resources"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["Get Resources"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.GetResources = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.GetResources = val || ret.PersistenceParameters.GetResources;
                                }
                            }

                            if (paramList.Parameters["Get Version Info"] != null &&
                                paramList.Parameters["Get Version Info"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["Get Version Info"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["Get Version Info"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.GetVersionInfo = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.GetVersionInfo = val || ret.PersistenceParameters.GetVersionInfo;
                                }
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.PersistenceParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.PersistenceParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.PersistenceParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.PersistenceParameters.PreventHibernation = val || ret.PersistenceParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Prefetch also enables VolumeParameters, even when isIocOnly switched that
                    // group off above; volume options themselves are not changed here.
                    case "w32prefetch":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.PrefetchParameters.Enabled = true;
                            ret.VolumeParameters.Enabled = true;
                            ret.PrefetchXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.PrefetchXpathFilter))
                            {
                                ret.UsePrefetchXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.PrefetchParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.PrefetchParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.PrefetchParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.PrefetchParameters.PreventHibernation = val || ret.PrefetchParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Hive list group: filter and Prevent Hibernation only.
                    case "w32hivelist":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.HiveListParameters.Enabled = true;
                            ret.HiveListXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.HiveListXpathFilter))
                            {
                                ret.UseHiveListXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.HiveListParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.HiveListParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.HiveListParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.HiveListParameters.PreventHibernation = val || ret.HiveListParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Registry API group: Path, Path Regex, Value Regex, Type (stored as
                    // RegexType) and Depth overwrite. Both registry cases write the same
                    // RegistryParameters, so the later command's values win.
                    case "w32registryapi":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.RegistryParameters.Enabled = true;
                            ret.RegistryApiXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.RegistryApiXpathFilter))
                            {
                                ret.UseRegistryApiXpathFilter = true;
                            }

                            // This is for Both and Registry modes (not used by memoryImage)
                            if (ret.RegistryParameters.Mode != RegistryParameters.RegistryMode.API)
                            {
                                ret.RegistryParameters.Mode = RegistryParameters.RegistryMode.Both;
                            }

                            if (paramList.Parameters["Path"] != null &&
                                paramList.Parameters["Path"].Value != null)
                            {
                                ret.RegistryParameters.Path = paramList.Parameters["Path"].Value.ToString();
                            }

                            if (paramList.Parameters["Path Regex"] != null &&
                                paramList.Parameters["Path Regex"].Value != null)
                            {
                                ret.RegistryParameters.PathRegex = paramList.Parameters["Path Regex"].Value.ToString();
                            }

                            if (paramList.Parameters["Value Regex"] != null &&
                                paramList.Parameters["Value Regex"].Value != null)
                            {
                                ret.RegistryParameters.ValueRegex = paramList.Parameters["Value Regex"].Value.ToString();
                            }

                            if (paramList.Parameters["Type"] != null &&
                                paramList.Parameters["Type"].Value != null)
                            {
                                // The "Type" parameter lands in RegexType, as text.
                                ret.RegistryParameters.RegexType = paramList.Parameters["Type"].Value.ToString();
                            }

                            if (paramList.Parameters["Depth"] != null &&
                                paramList.Parameters["Depth"].Value != null)
                            {
                                ret.RegistryParameters.Depth = paramList.Parameters["Depth"].Value;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.RegistryParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.RegistryParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.RegistryParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.RegistryParameters.PreventHibernation = val || ret.RegistryParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Raw registry group: same parameters as w32registryapi, with its own filter
                    // property.
                    case "w32registryraw":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.RegistryParameters.Enabled = true;
                            ret.RegistryRawXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.RegistryRawXpathFilter))
                            {
                                ret.UseRegistryRawXpathFilter = true;
                            }

                            // This is for Both and Memory modes (not used by memoryImage)
                            if (ret.RegistryParameters.Mode != RegistryParameters.RegistryMode.Raw)
                            {
                                ret.RegistryParameters.Mode = RegistryParameters.RegistryMode.Both;
                            }

                            if (paramList.Parameters["Path"] != null &&
                                paramList.Parameters["Path"].Value != null)
                            {
                                ret.RegistryParameters.Path = paramList.Parameters["Path"].Value.ToString();
                            }

                            if (paramList.Parameters["Path Regex"] != null &&
                                paramList.Parameters["Path Regex"].Value != null)
                            {
                                ret.RegistryParameters.PathRegex = paramList.Parameters["Path Regex"].Value.ToString();
                            }

                            if (paramList.Parameters["Value Regex"] != null &&
                                paramList.Parameters["Value Regex"].Value != null)
                            {
                                ret.RegistryParameters.ValueRegex = paramList.Parameters["Value Regex"].Value.ToString();
                            }

                            if (paramList.Parameters["Type"] != null &&
                                paramList.Parameters["Type"].Value != null)
                            {
                                ret.RegistryParameters.RegexType = paramList.Parameters["Type"].Value.ToString();
                            }

                            if (paramList.Parameters["Depth"] != null &&
                                paramList.Parameters["Depth"].Value != null)
                            {
                                ret.RegistryParameters.Depth = paramList.Parameters["Depth"].Value;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.RegistryParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.RegistryParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.RegistryParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.RegistryParameters.PreventHibernation = val || ret.RegistryParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Services group: hashes, signature verification, Preserve Times, raw mode and
                    // Prevent Hibernation follow the boolean merge rule.
                    case "w32services":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.ServiceParameters.Enabled = true;
                            ret.ServiceXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.ServiceXpathFilter))
                            {
                                ret.UseServiceXpathFilter = true;
                            }

                            if (paramList.Parameters["MD5"] != null &&
                                paramList.Parameters["MD5"].Value != null &&
                                ret.ServiceParameters.CanParseObjectAsBoolean(paramList.Parameters["MD5"].Value))
                            {
                                bool val = ret.ServiceParameters.ParseObjectAsBoolean(paramList.Parameters["MD5"].Value);
                                if (isIocOnly)
                                {
                                    ret.ServiceParameters.MD5 = val;
                                }
                                else
                                {
                                    ret.ServiceParameters.MD5 = val || ret.ServiceParameters.MD5;
                                }
                            }

                            if (paramList.Parameters["SHA1"] != null &&
                                paramList.Parameters["SHA1"].Value != null &&
                                ret.ServiceParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA1"].Value))
                            {
                                bool val = ret.ServiceParameters.ParseObjectAsBoolean(paramList.Parameters["SHA1"].Value);
                                if (isIocOnly)
                                {
                                    ret.ServiceParameters.SHA1 = val;
                                }
                                else
                                {
                                    ret.ServiceParameters.SHA1 = val || ret.ServiceParameters.SHA1;
                                }
                            }

                            if (paramList.Parameters["SHA256"] != null &&
                                paramList.Parameters["SHA256"].Value != null &&
                                ret.ServiceParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA256"].Value))
                            {
                                bool val = ret.ServiceParameters.ParseObjectAsBoolean(paramList.Parameters["SHA256"].Value);
                                if (isIocOnly)
                                {
                                    ret.ServiceParameters.SHA256 = val;
                                }
                                else
                                {
                                    ret.ServiceParameters.SHA256 = val || ret.ServiceParameters.SHA256;
                                }
                            }

                            if (paramList.Parameters["Verify Digital Signatures"] != null &&
                                paramList.Parameters["Verify Digital Signatures"].Value != null &&
                                ret.ServiceParameters.CanParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value))
                            {
                                bool val = ret.ServiceParameters.ParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value);
                                if (isIocOnly)
                                {
                                    ret.ServiceParameters.VerifyDigitalSignatures = val;
                                }
                                else
                                {
                                    ret.ServiceParameters.VerifyDigitalSignatures = val || ret.ServiceParameters.VerifyDigitalSignatures;
                                }
                            }

                            if (paramList.Parameters["Preserve Times"] != null &&
                                paramList.Parameters["Preserve Times"].Value != null &&
                                ret.ServiceParameters.CanParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value))
                            {
                                bool val = ret.ServiceParameters.ParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value);
                                if (isIocOnly)
                                {
                                    ret.ServiceParameters.PreserveTimes = val;
                                }
                                else
                                {
                                    ret.ServiceParameters.PreserveTimes = val || ret.ServiceParameters.PreserveTimes;
                                }
                            }

                            // For memoryImage mode
                            if (paramList.Parameters["raw mode"] != null &&
                                paramList.Parameters["raw mode"].Value != null &&
                                ret.ServiceParameters.CanParseObjectAsBoolean(paramList.Parameters["raw mode"].Value))
                            {
                                bool val = ret.ServiceParameters.ParseObjectAsBoolean(paramList.Parameters["raw mode"].Value);
                                if (isIocOnly)
                                {
                                    ret.ServiceParameters.RawMode = val;
                                }
                                else
                                {
                                    ret.ServiceParameters.RawMode = val || ret.ServiceParameters.RawMode;
                                }
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.ServiceParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.ServiceParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.ServiceParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.ServiceParameters.PreventHibernation = val || ret.ServiceParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // System restore group: filter and Prevent Hibernation only.
                    case "w32systemrestore":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.SystemRestoreParameters.Enabled = true;
                            ret.SystemRestoreXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.SystemRestoreXpathFilter))
                            {
                                ret.UseSystemRestoreXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.SystemRestoreParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.SystemRestoreParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.SystemRestoreParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.SystemRestoreParameters.PreventHibernation = val || ret.SystemRestoreParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Tasks group: the same option set as services, applied to TaskParameters.
                    case "w32tasks":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.TaskParameters.Enabled = true;
                            ret.TaskXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.TaskXpathFilter))
                            {
                                ret.UseTaskXpathFilter = true;
                            }

                            if (paramList.Parameters["MD5"] != null &&
                                paramList.Parameters["MD5"].Value != null &&
                                ret.TaskParameters.CanParseObjectAsBoolean(paramList.Parameters["MD5"].Value))
                            {
                                bool val = ret.TaskParameters.ParseObjectAsBoolean(paramList.Parameters["MD5"].Value);
                                if (isIocOnly)
                                {
                                    ret.TaskParameters.MD5 = val;
                                }
                                else
                                {
                                    ret.TaskParameters.MD5 = val || ret.TaskParameters.MD5;
                                }
                            }

                            if (paramList.Parameters["SHA1"] != null &&
                                paramList.Parameters["SHA1"].Value != null &&
                                ret.TaskParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA1"].Value))
                            {
                                bool val = ret.TaskParameters.ParseObjectAsBoolean(paramList.Parameters["SHA1"].Value);
                                if (isIocOnly)
                                {
                                    ret.TaskParameters.SHA1 = val;
                                }
                                else
                                {
                                    ret.TaskParameters.SHA1 = val || ret.TaskParameters.SHA1;
                                }
                            }

                            if (paramList.Parameters["SHA256"] != null &&
                                paramList.Parameters["SHA256"].Value != null &&
                                ret.TaskParameters.CanParseObjectAsBoolean(paramList.Parameters["SHA256"].Value))
                            {
                                bool val = ret.TaskParameters.ParseObjectAsBoolean(paramList.Parameters["SHA256"].Value);
                                if (isIocOnly)
                                {
                                    ret.TaskParameters.SHA256 = val;
                                }
                                else
                                {
                                    ret.TaskParameters.SHA256 = val || ret.TaskParameters.SHA256;
                                }
                            }

                            if (paramList.Parameters["Verify Digital Signatures"] != null &&
                                paramList.Parameters["Verify Digital Signatures"].Value != null &&
                                ret.TaskParameters.CanParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value))
                            {
                                bool val = ret.TaskParameters.ParseObjectAsBoolean(paramList.Parameters["Verify Digital Signatures"].Value);
                                if (isIocOnly)
                                {
                                    ret.TaskParameters.VerifyDigitalSignatures = val;
                                }
                                else
                                {
                                    ret.TaskParameters.VerifyDigitalSignatures = val || ret.TaskParameters.VerifyDigitalSignatures;
                                }
                            }

                            if (paramList.Parameters["Preserve Times"] != null &&
                                paramList.Parameters["Preserve Times"].Value != null &&
                                ret.TaskParameters.CanParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value))
                            {
                                bool val = ret.TaskParameters.ParseObjectAsBoolean(paramList.Parameters["Preserve Times"].Value);
                                if (isIocOnly)
                                {
                                    ret.TaskParameters.PreserveTimes = val;
                                }
                                else
                                {
                                    ret.TaskParameters.PreserveTimes = val || ret.TaskParameters.PreserveTimes;
                                }
                            }

                            if (paramList.Parameters["raw mode"] != null &&
                                paramList.Parameters["raw mode"].Value != null &&
                                ret.TaskParameters.CanParseObjectAsBoolean(paramList.Parameters["raw mode"].Value))
                            {
                                bool val = ret.TaskParameters.ParseObjectAsBoolean(paramList.Parameters["raw mode"].Value);
                                if (isIocOnly)
                                {
                                    ret.TaskParameters.RawMode = val;
                                }
                                else
                                {
                                    ret.TaskParameters.RawMode = val || ret.TaskParameters.RawMode;
                                }
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.TaskParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.TaskParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.TaskParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.TaskParameters.PreventHibernation = val || ret.TaskParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // User account group: filter and Prevent Hibernation only.
                    case "w32useraccounts":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.UserAccountParameters.Enabled = true;
                            ret.UserAccountXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.UserAccountXpathFilter))
                            {
                                ret.UseUserAccountXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.UserAccountParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.UserAccountParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.UserAccountParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.UserAccountParameters.PreventHibernation = val || ret.UserAccountParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Volume group: filter and Prevent Hibernation only; w32prefetch also enables
                    // this group.
                    case "w32volumes":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.VolumeParameters.Enabled = true;
                            ret.VolumeXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.VolumeXpathFilter))
                            {
                                ret.UseVolumeXpathFilter = true;
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.VolumeParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.VolumeParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.VolumeParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.VolumeParameters.PreventHibernation = val || ret.VolumeParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // The four history cases share BrowserHistoryParameters; each switches on its
                    // own history kind, Cookies here, in addition to Enabled, and never turns the
                    // other kinds off.
                    case "cookiehistory":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.BrowserHistoryParameters.Enabled = true;
                            ret.BrowserHistoryParameters.Cookies = true;
                            ret.CookieHistoryXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.CookieHistoryXpathFilter))
                            {
                                ret.UseCookieHistoryXpathFilter = true;
                            }

                            if (paramList.Parameters["TargetBrowser"] != null &&
                                paramList.Parameters["TargetBrowser"].Value != null)
                            {
                                // Only the exact text "All" clears TargetBrowser to null; any
                                // other value is merged by GetParams into the current list, so
                                // browsers from several history commands accumulate, and a later
                                // "All" discards an earlier list.
                                string value = paramList.Parameters["TargetBrowser"].Value.ToString();

                                // Empty or null value means "research all available browsers", and that's = "All"
                                // empty or null is different than partial default browser set
                                if (value.Equals("All"))
                                {
                                    ret.BrowserHistoryParameters.TargetBrowser = null;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.TargetBrowser = GetParams("TargetBrowser",
                                                                    ret.BrowserHistoryParameters.TargetBrowser,
                                                                    paramList) as object;
                                }
                            }

                            if (paramList.Parameters["PathToHistoryFiles"] != null &&
                                paramList.Parameters["PathToHistoryFiles"].Value != null)
                            {
                                // PathToHistoryFiles is shared by all four history cases; the last
                                // command with a value sets it.
                                ret.BrowserHistoryParameters.PathToHistoryFiles = paramList.Parameters["PathToHistoryFiles"].Value.ToString();
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.BrowserHistoryParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.BrowserHistoryParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.BrowserHistoryParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.PreventHibernation = val || ret.BrowserHistoryParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // File download history: sets FileDownloads; TargetBrowser and path handling
                    // match cookiehistory.
                    case "filedownloadhistory":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.BrowserHistoryParameters.Enabled = true;
                            ret.BrowserHistoryParameters.FileDownloads = true;
                            ret.FileDownloadHistoryXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.FileDownloadHistoryXpathFilter))
                            {
                                ret.UseFileDownloadHistoryXpathFilter = true;
                            }

                            if (paramList.Parameters["TargetBrowser"] != null &&
                                paramList.Parameters["TargetBrowser"].Value != null)
                            {
                                string value = paramList.Parameters["TargetBrowser"].Value.ToString();

                                // Empty or null value means "research all available browsers", and that's = "All"
                                // empty or null is different than partial default browser set
                                if (value.Equals("All"))
                                {
                                    ret.BrowserHistoryParameters.TargetBrowser = null;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.TargetBrowser = GetParams("TargetBrowser",
                                                                    ret.BrowserHistoryParameters.TargetBrowser,
                                                                    paramList) as object;
                                }
                            }

                            if (paramList.Parameters["PathToHistoryFiles"] != null &&
                                paramList.Parameters["PathToHistoryFiles"].Value != null)
                            {
                                ret.BrowserHistoryParameters.PathToHistoryFiles = paramList.Parameters["PathToHistoryFiles"].Value.ToString();
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.BrowserHistoryParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.BrowserHistoryParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.BrowserHistoryParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.PreventHibernation = val || ret.BrowserHistoryParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // Form history: sets FormHistory; TargetBrowser and path handling match
                    // cookiehistory.
                    case "formhistory":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.BrowserHistoryParameters.Enabled = true;
                            ret.BrowserHistoryParameters.FormHistory = true;
                            ret.FormHistoryXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.FormHistoryXpathFilter))
                            {
                                ret.UseFormHistoryXpathFilter = true;
                            }

                            if (paramList.Parameters["TargetBrowser"] != null &&
                                paramList.Parameters["TargetBrowser"].Value != null)
                            {
                                string value = paramList.Parameters["TargetBrowser"].Value.ToString();

                                // Empty or null value means "research all available browsers", and that's = "All"
                                // empty or null is different than partial default browser set
                                if (value.Equals("All"))
                                {
                                    ret.BrowserHistoryParameters.TargetBrowser = null;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.TargetBrowser = GetParams("TargetBrowser",
                                                                    ret.BrowserHistoryParameters.TargetBrowser,
                                                                    paramList) as object;
                                }
                            }

                            if (paramList.Parameters["PathToHistoryFiles"] != null &&
                                paramList.Parameters["PathToHistoryFiles"].Value != null)
                            {
                                ret.BrowserHistoryParameters.PathToHistoryFiles = paramList.Parameters["PathToHistoryFiles"].Value.ToString();
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.BrowserHistoryParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.BrowserHistoryParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.BrowserHistoryParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.PreventHibernation = val || ret.BrowserHistoryParameters.PreventHibernation;
                                }
                            }
                        }
                        break;

                    // URL history: sets UrlHistory and additionally reads GetThumbnails and
                    // GetIndexedPageContent.
                    case "urlhistory":
                        {
                            paramList = moduleCmd.Configuration as ParameterListModuleConfig;
                            if (paramList == null || paramList.Parameters == null || paramList.Parameters == null)
                            {
                                continue;
                            }

                            ret.BrowserHistoryParameters.Enabled = true;
                            ret.BrowserHistoryParameters.UrlHistory = true;
                            ret.UrlHistoryXpathFilter = this.GetXpathFilterString(moduleCmd);
                            if (!string.IsNullOrEmpty(ret.UrlHistoryXpathFilter))
                            {
                                ret.UseUrlHistoryXpathFilter = true;
                            }

                            if (paramList.Parameters["TargetBrowser"] != null &&
                                paramList.Parameters["TargetBrowser"].Value != null)
                            {
                                string value = paramList.Parameters["TargetBrowser"].Value.ToString();

                                // Empty or null value means "research all available browsers", and that's = "All"
                                // empty or null is different than partial default browser set
                                if (value.Equals("All"))
                                {
                                    ret.BrowserHistoryParameters.TargetBrowser = null;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.TargetBrowser = GetParams("TargetBrowser",
                                                                    ret.BrowserHistoryParameters.TargetBrowser,
                                                                    paramList) as object;
                                }
                            }

                            if (paramList.Parameters["PathToHistoryFiles"] != null &&
                                paramList.Parameters["PathToHistoryFiles"].Value != null)
                            {
                                ret.BrowserHistoryParameters.PathToHistoryFiles = paramList.Parameters["PathToHistoryFiles"].Value.ToString();
                            }

                            if (paramList.Parameters["GetThumbnails"] != null &&
                                paramList.Parameters["GetThumbnails"].Value != null &&
                                ret.BrowserHistoryParameters.CanParseObjectAsBoolean(paramList.Parameters["GetThumbnails"].Value))
                            {
                                // Like the other history flags, this follows the boolean merge
                                // rule.
                                bool val = ret.BrowserHistoryParameters.ParseObjectAsBoolean(paramList.Parameters["GetThumbnails"].Value);
                                if (isIocOnly)
                                {
                                    ret.BrowserHistoryParameters.GetThumbnails = val;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.GetThumbnails = val || ret.BrowserHistoryParameters.GetThumbnails;
                                }
                            }

                            if (paramList.Parameters["GetIndexedPageContent"] != null &&
                                paramList.Parameters["GetIndexedPageContent"].Value != null &&
                                ret.BrowserHistoryParameters.CanParseObjectAsBoolean(paramList.Parameters["GetIndexedPageContent"].Value))
                            {
                                bool val = ret.BrowserHistoryParameters.ParseObjectAsBoolean(paramList.Parameters["GetIndexedPageContent"].Value);
                                if (isIocOnly)
                                {
                                    ret.BrowserHistoryParameters.GetIndexedPageContent = val;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.GetIndexedPageContent = val || ret.BrowserHistoryParameters.GetIndexedPageContent;
                                }
                            }

                            if (paramList.Parameters["Prevent Hibernation"] != null &&
                                paramList.Parameters["Prevent Hibernation"].Value != null &&
                                ret.BrowserHistoryParameters.CanParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value))
                            {
                                bool val = ret.BrowserHistoryParameters.ParseObjectAsBoolean(paramList.Parameters["Prevent Hibernation"].Value);
                                if (isIocOnly)
                                {
                                    ret.BrowserHistoryParameters.PreventHibernation = val;
                                }
                                else
                                {
                                    ret.BrowserHistoryParameters.PreventHibernation = val || ret.BrowserHistoryParameters.PreventHibernation;
                                }
                            }
                        }
                        break;
                }
            }

            // disable some specific modules
            if (ret.RedlineOnly)
            {
                // disk-info 
                ret.DiskParameters.Enabled = false;

                // event-logs
                ret.EventlogParameters.Enabled = false;

                // api-filess, raw-files
                ret.FileParameters.Enabled = false;

                // available in redline but not collector
                // api-network-arp
                ret.NetworkArpParameters.Enabled = false;
                // api-network-dns
                ret.NetworkDnsParameters.Enabled = false;
                // api-network-route
                ret.NetworkRouteParameters.Enabled = false;

                // api-network-ports
                ret.PortParameters.Enabled = false;

                // disable persistence
                ret.PersistenceParameters.Enabled = false;

                // disable prefetch
                ret.PrefetchParameters.Enabled = false;

                // disable hive list
                ret.HiveListParameters.Enabled = false;

                // disable registry
                ret.RegistryParameters.Enabled = false;

                // disable services
                ret.ServiceParameters.Enabled = false;

                // disable system restore
                ret.SystemRestoreParameters.Enabled = false;

                // disable tasks
                ret.TaskParameters.Enabled = false;

                // disable user-accounts
                ret.UserAccountParameters.Enabled = false;
                
                // disable volumes
                ret.VolumeParameters.Enabled = false;

                // disable browserhistory
                ret.BrowserHistoryParameters.Enabled = false;
            }

            // ret is the same object passed in as baseScript, so callers holding baseScript see
            // every change. When RedlineOnly was set, the block above has switched off seventeen
            // groups, leaving only driver, hook detection, process and system collection as the
            // commands set them.
            return ret;
        }

        /// <summary>
        /// Gets the params.
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="paramValue">The param value.</param>
        /// <param name="moduleConfig">The module config.</param>
        /// <returns></returns>
        private static List<string> GetParams(string paramName, object paramValue, ParameterListModuleConfig moduleConfig)
        {
            // Merges every text value of paramName in moduleConfig into paramValue's list and
            // returns it; the result is null when paramName has no values. A null paramValue
            // starts a new list, and an existing List<string> is extended in place, skipping empty
            // strings, values already present and non-string values.
            List<string> listValues = null;
            // event-logs : tried event log name has to be preserved
            if (moduleConfig.Parameters.GetAllParameterValues(paramName) != null &&
            moduleConfig.Parameters.GetAllParameterValues(paramName).Count > 0)
            {
                if (paramValue == null)
                {
                    paramValue = new List<string>();
                }

                listValues = (paramValue as List<string>);
                if (listValues != null)
                {
                    foreach (ParameterValue pv in moduleConfig.Parameters.GetAllParameterValues(paramName))
                    {
                        var val = pv.ParamValue as string;
                        if (!string.IsNullOrEmpty(val) && !listValues.Contains(val))
                        {
                            listValues.Add(val);
                        }
                    }
                }
            }

            return listValues;
        }

        /// <summary>
        /// Returns the expression of the command's first filter, or an empty string when there is
        /// no filter, the filter has no ParameterListModuleConfig, or the expression is null. Later
        /// filters are never read, which pairs with AddXpathFilterToCommand only when that filter
        /// was the first one added.
        /// </summary>
        private string GetXpathFilterString(ExecuteModuleCommand module)
        {
            if (module != null && module.Filters != null && module.Filters.Count > 0)
            {
                ExecuteModuleCommand.FilterModule filter = module.Filters[0];
                if (filter != null && filter.Configuration != null)
                {
                    ParameterListModuleConfig moduleConfig = filter.Configuration as ParameterListModuleConfig;
                    if (moduleConfig != null && moduleConfig.Parameters != null && moduleConfig.Parameters.Count > 0 &&
                        moduleConfig.Parameters[ExpressionParameter].ParamValue != null)
                    {
                        return moduleConfig.Parameters[ExpressionParameter].ParamValue.ToString();
                    }
                }
            }

            // An empty string rather than null, so callers can test the result with
            // string.IsNullOrEmpty.
            return string.Empty;
        }

        /// <summary>
        /// Builds a Script object from a BatchResult file.
        /// </summary>
        /// <param name="batchResultPath"> The file path of a BatchResult (produced by IOC Collector) to build the Script from </param>
        /// <returns> A Script with one command per module result. </returns>
        [DebuggerStepThrough]
        private Script BuildScriptFromBatchResult(string batchResultPath)
        {
            // Null for a missing file or a batch result without module results; callers read that
            // as no collection information.
            if (string.IsNullOrEmpty(batchResultPath) || !File.Exists(batchResultPath))
            {
                return null;
            }

            BatchResult batchResult = XmlUtils.Deserialize<BatchResult>(Path.GetFullPath(batchResultPath));
            if (batchResult == null || batchResult.ModuleResults == null || batchResult.ModuleResults.Count <= 0)
            {
                return null;
            }

            Script script = new Script();
            script.CommandList = new ScriptCommandList();
            AuditModuleResult auditModule;
            VersionSelector vs;
            ExecuteModuleCommand mc;
            foreach (var module in batchResult.ModuleResults)
            {
                // Every module result must be an AuditModuleResult with at least one audit data
                // entry: the cast and the [0] index are unguarded here, unlike
                // GetModulesFromBatchResultFile, which skips such entries. The command is given
                // the result's Configuration, which is what CheckScript compares parameter values
                // against.
                auditModule = (AuditModuleResult)module;

                // Generator name and version are used as recorded, without trimming.
                vs = new VersionSelector(auditModule.AuditDataList[0].Generator, auditModule.AuditDataList[0].GeneratorVersion);
                mc = new ExecuteModuleCommand(vs, auditModule.Configuration);
                script.CommandList.Add(mc);
            }

            return script;
        }

        /// <summary>
        /// Convert a list of IOC paths into a Script object.
        /// </summary>
        /// <param name="iocFolderPath"> The IOC folder path. This should be a directory containing .ioc files </param>
        /// <returns> BatchResult objects to collect IOCs. </returns>
        [DebuggerStepThrough]
        private Script GetScriptFromIndicators(string iocFolderPath)
        {
            // only pick *.ioc files from the specified directory
            if (string.IsNullOrEmpty(iocFolderPath))
            {
                // All three checks throw ApplicationException before any IOC file is read.
                throw new ApplicationException("IOC folder path is empty");
            }

            string iocDirectory = Path.GetFullPath(iocFolderPath);
            if (!Directory.Exists(iocDirectory))
            {
                throw new ApplicationException("IOC directory does not exist");
            }

            // Get all IOC files
            string[] iocPaths = Directory.GetFiles(iocDirectory, "*.ioc", SearchOption.AllDirectories);
            // Unlike the validation entry points, this search descends into every subdirectory.
            if (iocPaths == null || iocPaths.Length <= 0)
            {
                throw new ApplicationException(string.Format("No *.ioc file found in {0}", iocDirectory));
            }

            return GetScriptFromIndicators(iocPaths);
        }

        /// <summary>
        /// Indicators used to derive xpath filters in GetScript. Setting null is allowed; GetScript
        /// then builds no filters.
        /// </summary>
        public List<IndicatorOfCompromise> Indicators
        {
            get { return this.indicators; }
            set
            {
                if (value != this.indicators)
                {
                    this.indicators = value;
                }
            }
        }

        /// <summary>
        /// Convert a list of IOC paths into a Script object.
        /// </summary>
        /// <param name="iocPaths"> The IOC file paths. </param>
        /// <returns> BatchResult objects to collect IOCs. </returns>
        private Script GetScriptFromIndicators(string[] iocPaths)
        {
            // An empty batch result path and StandardCollector mode mean no collection check runs,
            // so every term the IOC map supports counts as valid. Files that fail are represented
            // by results with empty valid lists and add nothing.
            IndicatorValidationResults validationResults = this.GetValidIndicatorTerms(iocPaths, string.Empty, LoadConfigurationMode.StandardCollector);
            // Each path yields one result, so this is empty only for an empty path array.
            if (validationResults == null || validationResults.Count <= 0)
            {
                return null;
            }

            // Converting all search terms for all iocPath files into one lump sum list
            List<string> iocSearchTerms = new List<string>();
            // Union of valid terms across files in first-seen order: file A with ["X","Y"] and
            // file B with ["Y","Z"] give ["X","Y","Z"].
            foreach (IndicatorValidationResult indicatorValidationResult in validationResults)
            {
                if (indicatorValidationResult.ValidSearchTerms != null &&
                    indicatorValidationResult.ValidSearchTerms.SearchTerms != null &&
                    indicatorValidationResult.ValidSearchTerms.SearchTerms.Count > 0)
                {
                    foreach(string searchTerm in indicatorValidationResult.ValidSearchTerms.SearchTerms)
                    {
                        if(!iocSearchTerms.Contains(searchTerm))
                        {
                            iocSearchTerms.Add(searchTerm);
                        }
                    }
                }
            }

            return this.GetScriptFromIndicatorTerms(iocSearchTerms);
        }
        /// <summary>
        /// Returns null when no module in AllModules matches the terms; otherwise the script built
        /// by GetScript.
        /// </summary>
        private Script GetScriptFromIndicatorTerms(List<string> iocSearchTerms)
        {
            // GetModuleDefinition also writes parameter defaults on the selected definitions,
            // which GetScript then copies into each command.
            ModuleInfoList moduleDefinitions = this.GetModuleDefinition(iocSearchTerms);
            if (moduleDefinitions == null || moduleDefinitions.Count <= 0)
            {
                return null;
            }

            Script script = this.GetScript(moduleDefinitions);
            if (script == null)
            {
                return null;
            }

            return script;
        }

        /// <summary>
        /// Turns each selected module definition into an ExecuteModuleCommand whose parameters
        /// carry the definitions' current DefaultValue, skipping deprecated ones, plus an xpath
        /// filter derived from Indicators for the module's item type when there is one. The
        /// FilterSet is built once per call and shared by every module.
        /// </summary>
        private Script GetScript(ModuleInfoList moduleDefinitions)
        {
            if (moduleDefinitions == null || moduleDefinitions.Count <= 0)
            {
                return null;
            }

            FilterSet filterSet = new FilterSet();
            // With no indicators, filterSet stays empty and GetXpathFilterExpression returns an
            // empty string for every module.
            if(this.Indicators != null && this.Indicators.Count > 0)
            {
                filterSet.GenerateFrom(Indicators);
            }

            Script script = new Script();
            if (script.CommandList == null)
            {
                script.CommandList = new ScriptCommandList();
            }

            ParameterListModuleConfig config;
            ExecuteModuleCommand moduleCmd;
            ParameterValue param;
            foreach (var module in moduleDefinitions)
            {
                config = new ParameterListModuleConfig();
                moduleCmd = new ExecuteModuleCommand(module.Module, config);
                moduleCmd.Configuration = config;

                // If we're not overriding any module arguments, we don't need to 
                // re-create the parameter list
                if (config.Parameters == null)
                {
                    config.Parameters = new ParameterList();
                }

                foreach (var paramDef in module.ParameterDefinitions)
                {
                    // Status is compared case-sensitively with "deprecated".
                    if (paramDef.Status == "deprecated")
                    {
                        continue;
                    }
                    param = new ParameterValue();
                    param.Definition = paramDef;
                    param.ParamDefName = paramDef.ParameterName;
                    // DefaultValue at this point holds values written by SetParameterValueFromIoc
                    // and ApplyDefaultConfiguration, or the definition's own default where neither
                    // applied.
                    param.Value = paramDef.DefaultValue;
                    config.Parameters.Add(param);
                }

                if (moduleCmd.Filters == null)
                {
                    // The filter list is created fresh here, so AddXpathFilterToCommand appends to
                    // an empty list and its filter sits at index 0, where GetXpathFilterString and
                    // AreFiltersValidInScript look.
                    moduleCmd.Filters = new ExecuteModuleCommand.FilterModuleList();
                }

                string xpathFilter = this.GetXpathFilterExpression(module, filterSet);
                if (!string.IsNullOrEmpty(xpathFilter))
                {
                    AddXpathFilterToCommand(moduleCmd, xpathFilter);
                }

                script.CommandList.Add(moduleCmd);
            }

            return script;
        }

        /// <summary>
        /// Maps a module name to the item type its results are filtered on and returns that type's
        /// filters from filterSet as text, or an empty string. When filterSet is null or empty the
        /// switch is skipped, xpathItemType stays empty, and the &amp;&amp; in the final test stops
        /// before filterSet is touched. Example: "w32apifiles" and "w32rawfiles" both use the
        /// "FileItem" filters.
        /// </summary>
        private string GetXpathFilterExpression(ModuleDefinition moduleDef, FilterSet filterSet)
        {
            string xpathFilterExpression = string.Empty;

            string xpathItemType = string.Empty;
            if (moduleDef != null && moduleDef.Module != null && !string.IsNullOrEmpty(moduleDef.Module.Name) &&
                filterSet != null && filterSet.Count > 0)
            {
                switch (moduleDef.Module.Name)
                {
                    // cert-signature : --> DriverItem
                    case "w32drivers-signature":
                        xpathItemType = "DriverItem";
                        break;
                    // cert-modulelist: --> ModuleItem
                    case "w32drivers-modulelist":
                        xpathItemType = "ModuleItem";
                        break;
                    // idt, sddt_index, ssdt-inline, drivers: --> HookItem
                    case "w32kernel-hookdetection":
                        xpathItemType = "HookItem";
                        break;
                    // mem-ports, mem-exports, mem-sections, mem->3-imports : --> ProcessItem
                    case "w32processes-memory":
                    case "w32processes-API":
                    case "w32processes-handle":
                        xpathItemType = "ProcessItem";
                        break;
                    // system-info : --> SystemInfoItem
                    case "w32system":
                        xpathItemType = "SystemInfoItem";
                        break;
                    // disk-info : --> DiskItem
                    case "w32disks":
                        xpathItemType = "DiskItem";
                        break;
                    // event-logs : --> EventlogItem
                    case "w32eventlogs":
                        xpathItemType = "EventLogItem";
                        break;
                    // api-files', raw-files : --> FileItem
                    case "w32apifiles":
                    case "w32rawfiles":
                        xpathItemType = "FileItem";
                        break;
                    // api-network-arp: --> ArpEntryItem
                    case "w32network-arp":
                        xpathItemType = "ArpEntryItem";
                        break;
                    // api-network-dns: --> DnsEntryItem
                    case "w32network-dns":
                        xpathItemType = "DnsEntryItem";
                        break;
                    // api-network-route: --> RouteEntryItem
                    case "w32network-route":
                        xpathItemType = "RouteEntryItem";
                        break;
                    // api-network-ports: --> Port Item
                    case "w32ports":
                        xpathItemType = "PortItem";
                        break;
                    // persistence: --> PersistenceItem
                    case "w32scripting-persistence":
                        xpathItemType = "PersistenceItem";
                        break;
                    // prefetch: --> PrefetchItem
                    case "w32prefetch":
                        xpathItemType = "PrefetchItem";
                        break;
                    // hivelist: --> RegistryHiveItem
                    case "w32hivelist":
                        xpathItemType = "RegistryHiveItem";
                        break;
                    // registry-parser-api,raw mode: --> RegistryItem
                    case "w32registryapi":
                    case "w32registryraw":
                        xpathItemType = "RegistryItem";
                        break;
                    // service-parser-api,raw mode: --> ServiceItem
                    case "w32services":
                        xpathItemType = "ServiceItem";
                        break;
                    // common-systemrestore: --> SystemRestoreItem
                    case "w32systemrestore":
                        xpathItemType = "SystemRestoreItem";
                        break;
                    // common-tasks: --> TaskItem
                    case "w32tasks":
                        xpathItemType = "TaskItem";
                        break;
                    // common-useraccounts: --> UserItem
                    case "w32useraccounts":
                        xpathItemType = "UserItem";
                        break;
                    // common-volumes: --> VolumeItem
                    case "w32volumes":
                        xpathItemType = "VolumeItem";
                        break;
                    // cookie-history: --> CookieHistoryItem
                    case "cookiehistory":
                        xpathItemType = "CookieHistoryItem";
                        break;
                    // file-download-history: --> FileDownloadHistoryItem
                    case "filedownloadhistory":
                        xpathItemType = "FileDownloadHistoryItem";
                        break;
                    // form-history: --> FormHistoryItem
                    case "formhistory":
                        xpathItemType = "FormHistoryItem";
                        break;
                    // url-history: --> UrlHistoryItem
                    case "urlhistory":
                        xpathItemType = "UrlHistoryItem";
                        break;
                    // non Ioc Modules : certificateCatalog, imagedllList, imageExecutable, imagePhysMemBlocks
                    default:
                        break;
                }
            }

            // Modules whose item type has no entry in filterSet get an empty expression and
            // therefore no filter command.
            if (!string.IsNullOrEmpty(xpathItemType) && filterSet.Keys.Contains(xpathItemType))
            {
                DocumentFilters filters = filterSet[xpathItemType];
                xpathFilterExpression = filters.ToString();
            }

            return xpathFilterExpression;
        }

        /// <summary>
        /// Gets IOC search terms from an IOC file path.
        /// </summary>
        /// <param name="iocPath"> IOC file path </param>
        /// <returns> A list containing search terms. </returns>
        [DebuggerStepThrough]
        private List<string> GetIocSearchTerms(string iocPath)
        {
            // Null for an empty path; otherwise the array overload with a single element.
            if (string.IsNullOrEmpty(iocPath))
            {
                return null;
            }

            return this.GetIocSearchTerms(new[] { iocPath });
        }

        /// <summary>
        /// Gets the module definition based on a search term from the IOC map.
        /// </summary>
        /// <param name="searchTerm"> Search term to be collected. </param>
        /// <returns> A <see cref=" ModuleInfoList"/> objects from the ModuleDefinition of the
        /// WmiSchema</returns>
        private ModuleInfoList GetModuleDefinition(List<string> searchTerm)
        {
            // Selects, from AllModules, the module definitions that the IOC map ties to any of the
            // search terms, and prepares their parameter defaults. Null for no terms or when no
            // map module lists any of them.
            if (searchTerm == null || searchTerm.Count <= 0)
            {
                return null;
            }

            var requiredModules = this.GetRequiredModules(searchTerm);
            if (requiredModules == null || requiredModules.Count <= 0)
            {
                return null;
            }

            ModuleInfoList scriptModules = new ModuleInfoList();
            // Names are compared ignoring case, so a map module "W32ApiFiles" would select the
            // definition "w32apifiles". AllModules must be non-null here.
            foreach (var module in this.AllModules)
            {
                if(module.Module != null && !string.IsNullOrEmpty(module.Module.Name) && 
                   requiredModules.Keys.Contains(module.Module.Name, StringComparer.InvariantCultureIgnoreCase))
                {
                    scriptModules.Add(module);
                }
            }

             if (scriptModules.Count >= 0)
            {
                // IOC-derived values are written first and ApplyDefaultConfiguration runs second,
                // so a parameter set by both ends with the local configuration's value, and
                // modules the local configuration disables are removed from the returned list.
                this.SetParameterValueFromIoc(scriptModules, requiredModules);
                this.ApplyDefaultConfiguration(scriptModules);
            }

            return scriptModules;
        }

        /// <summary>
        /// For each selected module, finds its requiredModules entry ignoring case and writes each
        /// mapped parameter's value, converted to the definition's type, into that definition's
        /// DefaultValue. Parameters unknown to the definition, and values GetParamValue turns into
        /// null, are skipped.
        /// </summary>
        private void SetParameterValueFromIoc(ModuleInfoList scriptModules, Dictionary<string, OpenIOCMapModuleParams> requiredModules)
        {
            if(scriptModules == null || scriptModules.Count <= 0)
            {
                return;
            }

            if(requiredModules == null || requiredModules.Count <= 0)
            {
                return;
            }

            foreach(var module in scriptModules)
            {
                // update params with IOC
                string moduleKey = requiredModules.Keys.FirstOrDefault(k => string.Equals(k, module.Module.Name, StringComparison.InvariantCultureIgnoreCase));
                if (moduleKey != null &&
                    requiredModules[moduleKey] != null && 
                    requiredModules[moduleKey].Count > 0)
                {
                    foreach (OpenIOCMapModuleParam param in requiredModules[moduleKey])
                    {
                        ParameterDefinition parameterDefinition = module.ParameterDefinitions[param.ParamName];
                        if (parameterDefinition != null)
                        {
                            // The type comes from the module definition here, not from the map's
                            // ParamType, which IsTermCollected uses instead.
                            object value = this.GetParamValue(param.ParamValue, parameterDefinition.ParameterTypeString);
                            if (value != null)
                            {
                                parameterDefinition.DefaultValue = value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the local ScriptOptionsConfiguration and applies it on top of the IOC defaults:
        /// modules switched off in any audit configuration are removed from scriptModules, and
        /// enabled ones that list parameters get those values plus the global Preserve Times, raw
        /// mode and Prevent Hibernation options. Without a configuration, or with none listing
        /// modules, nothing changes.
        /// </summary>
        private void ApplyDefaultConfiguration(ModuleInfoList scriptModules)
        {
            if(scriptModules == null || scriptModules.Count <= 0)
            {
                return;
            }

            // Unless user doesn't have local settings file, the only thing changes from out-of-the-box are:
            // Remember that enable/disable is an individual property for each module, not the whole AuditConfiguration object, it's been missing all the time
            // certificateCatalog (w32drivers-signature, w32drivers-modulelist)
            // ImageExecutable (w32drivers-modulelist, w32kernerl-hookdetection, w32processes-handle, w32processes-api, w32processes-memory)
            ScriptOptionsConfiguration scriptOptionsConfiguration = ScriptOptionsConfiguration.OpenScriptOptionsConfiguration();
            if (scriptOptionsConfiguration == null ||
                scriptOptionsConfiguration.AuditConfigurations == null ||
                scriptOptionsConfiguration.AuditConfigurations.Count == 0)
            {
                return;
            }

            // Disabled modules are gathered and removed only after the loops, because
            // scriptModules is being enumerated inside them.
            ModuleInfoList disabledModules = new ModuleInfoList();
            foreach (var alc in scriptOptionsConfiguration.AuditConfigurations)
            {
                if (alc.Modules != null && alc.Modules.Count > 0)
                {
                    foreach (var module in scriptModules)
                    {
                        // Each audit configuration is searched by exact module name; modules it
                        // does not mention are left as they are.
                        BaseAuditConfigurationModule localMod = alc.Modules[module.Module.Name];
                        if (localMod != null)
                        {
                            if (!localMod.Enabled)
                            {
                                disabledModules.Add(module);
                            }
                            else
                            {
                                if (localMod.ModuleParams != null && localMod.ModuleParams.Count > 0)
                                {
                                    foreach (BaseModuleParam modParam in localMod.ModuleParams)
                                    {
                                        ParameterDefinition paramDef = module.ParameterDefinitions[modParam.ParamName];
                                        if (paramDef != null)
                                        {
                                            object value = this.GetParamValue(modParam.ParamValue, paramDef.ParameterTypeString);
                                            if (value != null)
                                            {
                                                paramDef.DefaultValue = value;
                                            }
                                        }
                                    }

                                    // Every module except filesystem whatever have "preserve times" and "enumerate exports" flag
                                    ParameterDefinition preserveDef = module.ParameterDefinitions["Preserve Times"];
                                    // Example: PreserveTimes true becomes "True", which
                                    // GetParamValue parses to true for a "Boolean" parameter.
                                    // These three options are applied only when the local module
                                    // lists at least one parameter.
                                    if (preserveDef != null)
                                    {
                                        preserveDef.DefaultValue = this.GetParamValue(scriptOptionsConfiguration.PreserveTimes.ToString(), preserveDef.ParameterTypeString);
                                    }

                                    // Every module except filesystem whatever have "raw mode"
                                    ParameterDefinition rawDef = module.ParameterDefinitions["raw mode"];
                                    if (rawDef != null)
                                    {
                                        rawDef.DefaultValue = this.GetParamValue(scriptOptionsConfiguration.RawMode.ToString(), rawDef.ParameterTypeString);
                                    }

                                    // all modules other than services have hibernation
                                    ParameterDefinition preventhibernationDef = module.ParameterDefinitions["Prevent Hibernation"];
                                    if (preventhibernationDef != null)
                                    {
                                        preventhibernationDef.DefaultValue = this.GetParamValue(scriptOptionsConfiguration.PreventHibernation.ToString(), preventhibernationDef.ParameterTypeString);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (disabledModules.Count > 0)
            {
                foreach (var disabled in disabledModules)
                {
                    // Removing a module removes it from the list returned by GetModuleDefinition,
                    // so no command is built for it.
                    scriptModules.Remove(disabled);
                }
            }
        }

        /// <summary>
        /// Converts a text value to the type named by paramType; null when either input is null or
        /// empty. "String" and unrecognized type names return the text unchanged. "Int32" returns
        /// the parsed number or null: "10" gives 10, "abc" gives null. "Boolean" uses
        /// bool.TryParse, so "True" and "false" parse, while "1" or "yes" give false.
        /// </summary>
        private object GetParamValue(string paramValue, string paramType)
        {
            if (string.IsNullOrEmpty(paramValue) || string.IsNullOrEmpty(paramType))
            {
                return null;
            }

            bool isBooleanValid;
            int intValue;
            uint uintVal;
            ulong ulongVal;

            // Type names must match exactly; "int32", for example, falls to the default branch and
            // returns the text.
            switch (paramType)
            {
                case "String":                    
                    return paramValue;
                
                case "Int32":
                    
                    if(int.TryParse(paramValue, out intValue))
                    {
                        return intValue;
                    }

                    return null;

                case "Boolean":
                    if(bool.TryParse(paramValue, out isBooleanValid))
                    {
                        return isBooleanValid;
                    }

                    return false;

                case "UInt32":
                    if(uint.TryParse(paramValue, out uintVal))
                    {
                        return uintVal;
                    }

                    return false;

                case "UInt64":
                    if(ulong.TryParse(paramValue, out ulongVal))
                    {
                        return ulongVal;
                    }

                    return false;

                default:

                    // notimplemented parameter Types : CombinedWOW64, EvaluableNumber, EvaluableString, 
                    //                          NaturalNumber, UnsignedNumber, ArrayOfString
                    return paramValue;
            }
        }

        /// <summary>
        /// Gets the required modules for an IOC.
        /// </summary>
        /// <param name="searchTerm"> Search terms to be collected. </param>
        /// <returns> A <see cref=" OpenIOCMapModuleParams "/> object containing modules and their
        /// parameters.</returns>
        private Dictionary<string, OpenIOCMapModuleParams> GetRequiredModules(List<string> searchTerm)
        {
            // Builds the map from map module name to the parameters whose Terms list any of the
            // search terms, comparing full term text ignoring case. A module is added as soon as
            // one of its terms matches, even if that parameter lacks a name or value, so a module
            // can map to an empty list; GetModuleDefinition still selects it, it just receives no
            // IOC values. Each parameter appears once per module.
            if (searchTerm == null || searchTerm.Count <= 0)
            {
                return null;
            }

            var results = new Dictionary<string, OpenIOCMapModuleParams>();

            OpenIOCMapModuleParams parameters;
            foreach (OpenIOCMapModule module in this.IocMap.Modules)
            {
                if (module.ModuleParams != null && module.ModuleParams.Count > 0)
                {
                    foreach (OpenIOCMapModuleParam param in module.ModuleParams)
                    {
                        if (param.Terms != null && param.Terms.Count > 0)
                        {
                            foreach (OpenIOCMapModuleParamTerm term in param.Terms)
                            {
                                // The full term is compared, not only its prefix: "fileitem/x"
                                // matches a map term "FileItem/X".
                                if (searchTerm.Contains(term.TermText, StringComparer.InvariantCultureIgnoreCase))
                                {
                                    if (!results.Keys.Contains(module.Name))
                                    {
                                        parameters = new OpenIOCMapModuleParams();
                                        results.Add(module.Name, parameters);
                                    }

                                    if (param.ParamName != null && param.ParamValue != null &&
                                        !results[module.Name].Contains(param))
                                    {
                                        results[module.Name].Add(param);
                                    }
                                }
                            }
                        }
                    }
                }

            }

            return results;
        }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be read or parsed; every exception
        /// is swallowed.
        /// </summary>
        [DebuggerStepThrough]
        public static IndicatorOfCompromise TryDeserializeIndicator(string iocPath)
        {
            try
            {
                return XmlUtils.Deserialize<IndicatorOfCompromise>(iocPath);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Adds a filter to a module command.
        /// </summary>
        /// <param name="moduleCmd"> Module to which the filter needs to be added. </param>
        /// <param name="xpathFilter"> Xpath filter value. </param>
        public static void AddXpathFilterToCommand(ExecuteModuleCommand moduleCmd, string xpathFilter)
        {
            // If either the command is null, or there is no filter then return
            if (moduleCmd == null || string.IsNullOrEmpty(xpathFilter))
            {
                // A null command or an empty expression is ignored, so callers can pass
                // GetXpathFilterExpression's result directly.
                return;
            }

            if (moduleCmd.Filters == null)
            {
                moduleCmd.Filters = new ExecuteModuleCommand.FilterModuleList();
            }

            // The filter is a module named "xpath" whose single parameter, keyed by
            // ExpressionParameter, holds the expression. It is appended, so on a command that
            // already has filters it is not the first one and GetXpathFilterString will not see
            // it.
            ExecuteModuleCommand.FilterModule filterCmd = new ExecuteModuleCommand.FilterModule();
            filterCmd.Module = new VersionSelector("xpath");
            filterCmd.Configuration = new ParameterListModuleConfig(new ParameterList(new ParameterValue(ExpressionParameter, xpathFilter)));
            moduleCmd.Filters.Add(filterCmd);
        }

        public static bool IsScriptRedlineOnly(string scriptLocation)
        {
            // Deserializes without an existence check. Returns true for an empty script, and
            // otherwise true unless some command names one of the modules listed below, which ends
            // the scan with false. Driver, kernel hook detection, w32processes-memory and system
            // modules do not count, so a script made only of those yields true.
            Script script = XmlUtils.Deserialize<Script>(scriptLocation);
            if (script == null || script.CommandList == null || script.CommandList.Count <= 0)
            {
                return true;
            }
            
            bool result = true;
            ExecuteModuleCommand module;
            foreach (ScriptCommand command in script.CommandList)
            {
                module = command as ExecuteModuleCommand;
                if (module != null && module.Module != null)
                {
                    switch (module.Module.Name)
                    {
                        // now, we don't need to collect these from IOC because these modules exist in IOC Collector
                        // or they don't need user input at all
                        // w32drivers-memory-list should be included here; however, it will never be available in hx-client/server because
                        // it has physical memory dependency
                        case "w32disks":
                        case "w32eventlogs":
                        case "w32apifiles":
                        case "w32rawfiles":
                        case "w32network-arp":
                        case "w32network-dns":
                        case "w32network-route":
                        case "w32ports":
                        case "w32scripting-persistence":
                        case "w32processes-API":
                        case "w32processes-handle":
                        case "w32prefetch":
                        case "w32hivelist":
                        case "w32registryapi":
                        case "w32registryraw":
                        case "w32services":
                        case "w32systemrestore":
                        case "w32tasks":
                        case "w32useraccounts":
                        case "w32volumes":
                        case "cookiehistory":
                        case "filedownloadhistory":
                        case "formhistory":
                        case "urlhistory":
                            return false;
                    }
                }
            }             

            return result;
        }

        public static bool AreFiltersValidInScript(string scriptFile, ref string xpathValidationError)
        {
            // True unless some command's first filter expression fails
            // AuditScript.ValidateXpathExpression; the scan stops at the first failure, returns
            // false and leaves that message in xpathValidationError. On success the ref string
            // holds the last validator result, or its incoming value if no command has a filter
            // expression.
            Script script = XmlUtils.Deserialize<Script>(scriptFile);
            if (script == null || script.CommandList == null || script.CommandList.Count <= 0)
            {
                return true;
            }
            
            bool result = true;
            ExecuteModuleCommand module;
            ExecuteModuleCommand.FilterModule filterModule;
            foreach (ScriptCommand command in script.CommandList)
            {
                module = command as ExecuteModuleCommand;
                
                if (module != null && module.Filters != null && module.Filters.Count > 0)
                {
                    // Only the first filter of each command is checked, the same position
                    // GetXpathFilterString reads.
                    filterModule = module.Filters[0];
                    if (filterModule != null && filterModule.Configuration != null)
                    {
                        ParameterListModuleConfig moduleConfig = filterModule.Configuration as ParameterListModuleConfig;
                        if (moduleConfig != null && moduleConfig.Parameters != null && moduleConfig.Parameters.Count > 0 &&
                            moduleConfig.Parameters[ExpressionParameter].ParamValue != null)
                        {
                            string filter = moduleConfig.Parameters[ExpressionParameter].ParamValue.ToString();
                            xpathValidationError = AuditScript.ValidateXpathExpression(filter);
                            if(!string.IsNullOrEmpty(xpathValidationError))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return result;
        }
        #endregion /* Functions */

        /// <summary>
        /// Static log4net logger named after this type, used by the GetModulesFrom... methods to
        /// report parse failures. Static field initializers run before the class's static members
        /// are first used, so its position at the end of the class does not matter.
        /// </summary>
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
