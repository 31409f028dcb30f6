/*
 * Scans one audit folder, sorts its files into a batch result, issue lists and per-generator
 * result files, and records what it finds in properties that raise change notifications.
 * LoadBatchResultInformationFromAuditLocation does all the work. It stops on fatal or error
 * issues, reads the batch result XML to find a memory image and a digital signature setting, loads
 * priority groupings from a path in the application settings, and then builds the generator and
 * file lists. IsOverriden reads both PriorityGroupings and AvailableGenerators, so both must be
 * filled before the file lists are filtered and overridden generators are removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Quarizo.Model;
using ElleRia.Utils;
using BelbeVia;
using BelbeVia.Data.FentaLio.Properties;

namespace BelbeVia.Data.FentaLio
{
    /// <summary>
    /// State builds up across calls. The lists are never cleared at the start of a load, and a
    /// BatchResultLocation set by an earlier call stops the search for a new one, so a second load
    /// on the same instance keeps the earlier values.
    /// </summary>
    public class FentaLioBatchResultInformation : IBatchResultInformation, INotifyPropertyChanging, INotifyPropertyChanged
    {
        private bool loaded;
        private bool isBatchResultAvailable;
        private bool containsDuplicateModules;
        private string memoryImageLocation;
        private bool isFromMemoryImage;
        private bool isDigitalSignatureAvailable;
        private List<string> availableGenerators = new List<string>();
        private List<string> issueFiles = new List<string>();
        private List<string> auditResultFiles = new List<string>();
        private string batchResultLocation;
        /// <summary>
        /// Maps a result file name to its generator id during a load. It can be swapped through
        /// DataUtility before loading.
        /// </summary>
        private IDataUtility dataUtility = new FentaLioUtility();
        /// <summary>
        /// Stays null until a load deserializes the groupings file. While it is null, IsOverriden
        /// returns false for every generator, so nothing is filtered or removed.
        /// </summary>
        private ModulePriorityGroups priorityGroupings;
        private List<string> duplicateFilesByGenerator = new List<string>();

        public bool Loaded
        {
            get { return loaded; }
            set
            {
                // Events fire only when the value really changes, so setting the same value again
                // is silent.
                if (value != loaded)
                {
                    OnPropertyChanging("Loaded");
                    loaded = value;
                    OnPropertyChanged("Loaded");
                }
            }
        }

        public bool IsBatchResultAvailable
        {
            get { return isBatchResultAvailable; }
            set
            {
                // Unlike Loaded, this setter raises both events on every assignment, even when the
                // value is the same.
                OnPropertyChanging("IsBatchResultAvailable");
                isBatchResultAvailable = value;
                OnPropertyChanged("IsBatchResultAvailable");
            }
        }

        public bool ContainsDuplicateModulesInBatchResult
        {
            get { return containsDuplicateModules; }
            set
            {
                OnPropertyChanging("ContainsDuplicateModules");
                containsDuplicateModules = value;
                OnPropertyChanged("ContainsDuplicateModules");
            }
        }

        public string MemoryImageLocation
        {
            get { return memoryImageLocation; }
            set
            {
                if (value != memoryImageLocation)
                {
                    OnPropertyChanging("MemoryImageLocation");
                    memoryImageLocation = value;
                    OnPropertyChanged("MemoryImageLocation");
                }
            }
        }

        public List<string> AvailableGenerators
        {
            // The getter returns the live list. The load method adds to it and removes from it
            // through this getter, and those edits raise no change events.
            get { return availableGenerators; }
            set
            {
                OnPropertyChanging("AvailableGenerators");
                availableGenerators = value;
                OnPropertyChanged("AvailableGenerators");
            }
        }

        public bool IsFromMemoryImage
        {
            get { return isFromMemoryImage; }
            set
            {
                OnPropertyChanging("IsFromMemoryImage");
                isFromMemoryImage = value;
                OnPropertyChanged("IsFromMemoryImage");
            }
        }

        public bool IsDigitalSignatureAvailable
        {
            get { return isDigitalSignatureAvailable; }
            set
            {
                OnPropertyChanging("IsDigitalSignatureAvailable");
                isDigitalSignatureAvailable = value;
                OnPropertyChanged("IsDigitalSignatureAvailable");
            }
        }

        public List<string> IssueFiles
        {
            get { return issueFiles; }
            set
            {
                // The comparison is by reference. Assigning the same list instance raises nothing,
                // while a different list with identical contents still raises both events.
                if (value != issueFiles)
                {
                    OnPropertyChanging("IssueFiles");
                    issueFiles = value;
                    OnPropertyChanged("IssueFiles");
                }
            }
        }

        public List<string> AuditResultFiles
        {
            get { return auditResultFiles; }
            set
            {
                if (value != auditResultFiles)
                {
                    OnPropertyChanging("AuditResultFiles");
                    auditResultFiles = value;
                    OnPropertyChanged("AuditResultFiles");
                }
            }
        }

        public string BatchResultLocation
        {
            get { return batchResultLocation; }
            set 
            {
                if (value != batchResultLocation)
                {
                    OnPropertyChanging("BatchResultLocation");
                    batchResultLocation = value;
                    OnPropertyChanged("BatchResultLocation");
                }
            }
        }

        public IDataUtility DataUtility
        {
            get { return dataUtility; }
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

        public ModulePriorityGroups PriorityGroupings
        {
            get { return priorityGroupings; }
            set
            {
                if (value != priorityGroupings)
                {
                    OnPropertyChanging("PriorityGroupings");
                    priorityGroupings = value;
                    OnPropertyChanged("PriorityGroupings");
                }
            }
        }

        public List<string> DuplicateFilesByGenerator
        {
            get { return duplicateFilesByGenerator; }
            set
            {
                if (value != duplicateFilesByGenerator)
                {
                    OnPropertyChanging("DuplicateFilesByGenerator");
                    duplicateFilesByGenerator = value;
                    OnPropertyChanged("DuplicateFilesByGenerator");
                }
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void LoadBatchResultInformationFromAuditLocation(string location)
        {
            // A null or empty location, or one that is not an existing directory, is rejected
            // before any file access, with the location as the exception message.
            if (string.IsNullOrEmpty(location) || !Directory.Exists(location))
            {
                throw new FileNotFoundException(location);
            }

            // We determine what files were included in this audit
            var pathes = System.IO.Directory.GetFiles(location);

            // Fill the lists up and test for batchresults/digital signatures
            if (pathes == null || pathes.Length <= 0) throw new ApplicationException(String.Format("Audit location \"{0}\" does not contain any files", location));
            // GetFiles lists only the top-level files of the folder, not subfolders. Every later
            // scan in this method works on this one flat list in the order it was returned.
            var files = new List<String>(pathes);

            // Find Batch Result and Issue List
            string issueListLocation = string.Empty;

            // The first file whose lower-cased name contains "batchresult" but not "issue" becomes
            // the batch result, and the first name containing both becomes the issue list. For
            // example, "BatchResult.xml" is taken as the batch result and "BatchResult.issues.xml"
            // as the issue list. Later files that match either pattern are ignored.
            foreach (var filePath in files)
            {
                var fileName = Path.GetFileName(filePath).ToLower();
                if (string.IsNullOrEmpty(BatchResultLocation) && fileName.Contains("batchresult") && !fileName.Contains("issue"))
                {
                    BatchResultLocation = filePath;
                }
                else if (string.IsNullOrEmpty(issueListLocation) && Path.GetFileName(filePath).ToLower().Contains("batchresult") && Path.GetFileName(filePath).ToLower().Contains("issue"))
                {
                    IssueFiles.Add(filePath);
                    issueListLocation = filePath;
                }
            }

            // check the issue list for fatal/errors that are unrecoverable
            if (!string.IsNullOrEmpty(issueListLocation) && File.Exists(issueListLocation))
            {
                // Only this first issue list is checked. The first Fatal or Error entry stops the
                // whole load with its summary in the message; entries at any other level let
                // loading continue.
                var issueList = XmlUtils.Deserialize<IssueList>(issueListLocation);
                if (issueList != null && issueList.Count > 0)
                {
                    foreach (var issue in issueList)
                    {
                        if (issue.Level == IssueLevel.Fatal || issue.Level == IssueLevel.Error)
                        {
                            throw new ApplicationException(String.Format("Unable to open {0}, it contains a Fatal or Error level issue:\r\n{1}", issueListLocation, issue.Summary));
                        }
                    }
                }
            }

            // check the batch result for a memory image, and check if a digital signature is available
            BatchResult batchResult = null;
            if (!string.IsNullOrEmpty(BatchResultLocation) && File.Exists(BatchResultLocation))
            {
                // batchResult stays null when no batch result file was found, and every later step
                // treats null as "no batch result".
                batchResult = XmlUtils.Deserialize<BatchResult>(BatchResultLocation);
            }

            // This becomes true when any qualifying audit module's first generator is
            // W32MEMORY-ACQUISITION. It allows the fallback search of the folder for an image file
            // below.
            var usingWin32MemoryForDd = false;

            if (batchResult != null && batchResult.ModuleResults != null && batchResult.ModuleResults.Count > 0)
            {
                foreach (var moduleResult in batchResult.ModuleResults)
                {
                    var moduleResultAudit = moduleResult as AuditModuleResult;
                    // A module counts only if it is an audit module with at least one audit data
                    // entry and a parameter list configuration with parameters. Only the first
                    // entry's generator is read.
                    if (moduleResultAudit != null && moduleResultAudit.AuditDataList != null && moduleResultAudit.AuditDataList.Count >= 1)
                    {
                        var config = moduleResultAudit.Configuration as ParameterListModuleConfig;
                        if (config != null && config.Parameters != null && config.Parameters.Count >= 1)
                        {
                            var generator = moduleResultAudit.AuditDataList[0].Generator;
                            if (!string.IsNullOrEmpty(generator) && generator.ToUpper().Equals("W32MEMORY-ACQUISITION"))
                            {
                                usingWin32MemoryForDd = true;
                            }

                            foreach (var parameter in config.Parameters)
                            {
                                if (!string.IsNullOrEmpty(parameter.ParamDefName) && parameter.ParamDefName.ToUpper().Equals("MEMORY FILE") && parameter.ParamValue != null)
                                {
                                    var paramValue = parameter.ParamValue.ToString();
                                    // Object.ToString returns the full type name when a type does
                                    // not override it. A ToString result equal to the type name is
                                    // therefore treated as having no usable value.
                                    if (!string.IsNullOrEmpty(paramValue) && parameter.ParamValue.GetType().FullName != paramValue)
                                    {
                                        // we can have a dd from a batch result
                                        IsFromMemoryImage = true;
                                        // IsFromMemoryImage is already true at this point, even if
                                        // the named file does not exist. Only a path that exists
                                        // is stored, and storing it ends the parameter search.
                                        if (File.Exists(paramValue))
                                        {
                                            MemoryImageLocation = paramValue;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Once an existing memory file has been stored, the module loop stops,
                            // so the first module that names one wins.
                            if (!string.IsNullOrEmpty(MemoryImageLocation))
                            {
                                break;
                            }
                        }
                    }  
                }
            }

            // if the module result was not found, have to default to the dd file in the batch result's folder (Collection Only)
            if (string.IsNullOrEmpty(MemoryImageLocation))
            {
                // The folder fallback applies only when there is no batch result or an acquisition
                // module was seen. It takes the first .img or .dd file in list order and does not
                // set IsFromMemoryImage. A batch result with neither an acquisition module nor a
                // usable memory file parameter leaves MemoryImageLocation empty.
                if (batchResult == null || usingWin32MemoryForDd)
                {
                    foreach (var filePath in files)
                    {
                        if (Path.GetExtension(filePath).ToUpper().Equals(".IMG") ||
                           Path.GetExtension(filePath).ToUpper().Equals(".DD"))
                        {
                            MemoryImageLocation = filePath;
                            break;
                        }
                    }
                }
            }

            // Find all the xml files that are not batch results in the audit collected folder
            // Put them in a collection & tally up the files by generator id and distill them by
            // generator id
            IsDigitalSignatureAvailable = false;
            // The signature check is skipped whenever the audit came from a memory image. It looks
            // only at the first W32PROCESSES-MEMORY module.
            if (batchResult != null && !IsFromMemoryImage && batchResult.ModuleResults != null && batchResult.ModuleResults.Count > 0)
            {
                foreach (var moduleResult in batchResult.ModuleResults)
                {
                    var moduleResultAudit = moduleResult as AuditModuleResult;
                    if (moduleResultAudit != null && moduleResultAudit.AuditDataList != null && moduleResultAudit.AuditDataList.Count >= 1)
                    {
                        var config = moduleResultAudit.Configuration as ParameterListModuleConfig;
                        if (config != null && config.Parameters != null && config.Parameters.Count >= 1)
                        {
                            var generator = moduleResultAudit.AuditDataList[0].Generator;
                            if (!string.IsNullOrEmpty(generator) && generator.ToUpper().Equals("W32PROCESSES-MEMORY"))
                            {
                                foreach (var parameter in config.Parameters)
                                {
                                    if (!string.IsNullOrEmpty(parameter.ParamDefName) && parameter.ParamDefName.ToUpper().Equals("VERIFY DIGITAL SIGNATURES"))
                                    {
                                        if (parameter.ParamValue == null)
                                        {
                                            break;
                                        }

                                        var paramValue = parameter.ParamValue.ToString();

                                        // A null value, an empty value or one whose text is just
                                        // the type name leaves IsDigitalSignatureAvailable at the
                                        // false set above.
                                        if (string.IsNullOrEmpty(paramValue) || parameter.ParamValue.GetType().FullName == paramValue)
                                        {
                                            break;
                                        }

                                        IsDigitalSignatureAvailable = (bool)parameter.ParamValue;
                                        break;
                                    }
                                }

                                // The search stops after the first W32PROCESSES-MEMORY module,
                                // whether or not that module had the signature parameter.
                                break;
                            }
                        }
                    }
                }
            }

            // Find the priority groupings for the batch result if available
            try
            {
                // The groupings file is resolved relative to the application from the ModuleGroups
                // setting. If anything here throws, the exception is swallowed and
                // PriorityGroupings keeps its previous value, which is null on a first load, so no
                // override filtering happens.
                var priorityGroupPath = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.ModuleGroups);
                PriorityGroupings = XmlUtils.Deserialize<ModulePriorityGroups>(priorityGroupPath);
            }
            catch (Exception)
            {
            }

            // load an audit instance from the batch result
            IsBatchResultAvailable = batchResult != null && batchResult.ModuleResults != null && batchResult.ModuleResults.Count > 0;
            // True only when the batch result was read and holds at least one module result. It
            // decides below whether generators come from the batch result or from file names.
            if (IsBatchResultAvailable)
            {
                // We want to check the batch result for when pairs are available
                // We also want to load in the batch result so that we get enough information to sort out
                // priority groupings
                foreach (var moduleResult in batchResult.ModuleResults)
                {
                    var moduleResultAudit = moduleResult as AuditModuleResult;
                    if (moduleResultAudit != null && moduleResultAudit.AuditDataList != null && moduleResultAudit.AuditDataList.Count >= 1 && !string.IsNullOrEmpty(moduleResultAudit.AuditDataList[0].Generator))
                    {
                        // Each module adds its first generator once. A repeated generator sets the
                        // duplicate flag and returns at once, so no result or issue files from the
                        // folder are added, DuplicateFilesByGenerator is left unchanged and
                        // overridden generators stay in the list. For example, two modules that
                        // both report the same generator stop the load at the second one.
                        if (!AvailableGenerators.Contains(moduleResultAudit.AuditDataList[0].Generator))
                        {
                            AvailableGenerators.Add(moduleResultAudit.AuditDataList[0].Generator);
                        }
                        else
                        {
                            ContainsDuplicateModulesInBatchResult = true;
                            return;
                        }
                    }
                }
            }

            // used to remove dup generators
            var generatorFiles = new Dictionary<string, string>();
            // Keys are full file paths and values are generator ids. Each file appears once, while
            // several files can map to the same generator.
            var issueGeneratorFiles = new Dictionary<string, string>();
            foreach (var filePath in files)
            {
                // Only .xml files without "BATCHRESULT" in the name are considered. A file for
                // which DataUtility returns no generator is skipped entirely.
                if (Path.GetExtension(filePath).ToUpper().Equals(".XML") && !Path.GetFileName(filePath).ToUpper().Contains("BATCHRESULT"))
                {
                    var generator = this.DataUtility.GetGeneratorFromFileName(filePath);
                    if (!string.IsNullOrEmpty(generator))
                    {
                        // A name containing "issue" marks a generator issue file. Any other file
                        // is treated as a result file.
                        if (Path.GetFileName(filePath).ToLower().Contains("issue") && !issueGeneratorFiles.ContainsKey(filePath))
                        {
                            issueGeneratorFiles.Add(filePath, generator);
                        }
                        else if (!generatorFiles.ContainsKey(filePath))
                        {
                            generatorFiles.Add(filePath, generator);
                        }

                        // only add the generator to the list when there is no batch result
                        if (!IsBatchResultAvailable && !AvailableGenerators.Contains(generator))
                        {
                            AvailableGenerators.Add(generator);
                        }
                    }
                }
            }

            // determine duplicated generators files
            this.DuplicateFilesByGenerator = new List<string>();


            // strip out overriden files
            foreach (var generatorFileName in generatorFiles.Keys)
            {
                // Duplicates are counted per generator. For example, if a.xml and b.xml both map
                // to generator G, the count is 2 and both paths are added to
                // DuplicateFilesByGenerator. Both can still go into AuditResultFiles, because
                // duplicates are only reported, not dropped.
                var generator = generatorFiles[generatorFileName];
              
                // loop through list and make a list of duplicate file names
                var count = generatorFiles.Values.Count(gen => gen == generator);

                if (count > 1)
                {
                    this.DuplicateFilesByGenerator.Add(generatorFileName);
                }

                // A file is kept when its generator is not overridden and either there is no batch
                // result or some module in the batch result has that generator as its first one.
                if (!IsOverriden(generator))
                {
                    if ((IsBatchResultAvailable && IsInBatchResult(generator,batchResult)) || !IsBatchResultAvailable)
                    {
                        AuditResultFiles.Add(generatorFileName);
                    }
                }
            }

            // Issue files follow the same duplicate, override and batch result rules. They are
            // appended to IssueFiles after the batch result's own issue list found earlier.
            foreach (var generatorFileName in issueGeneratorFiles.Keys)
            {
                var generator = issueGeneratorFiles[generatorFileName];

                // loop through list and make a list of duplicate file names
                var count = issueGeneratorFiles.Values.Count(gen => gen == generator);

                if (count > 1)
                {
                    this.DuplicateFilesByGenerator.Add(generatorFileName);
                }

                if (!IsOverriden(generator))
                {
                    if ((IsBatchResultAvailable && IsInBatchResult(generator, batchResult)) || !IsBatchResultAvailable)
                    {
                        IssueFiles.Add(generatorFileName);
                    }
                }
            }


            // finally remove overriden modules from the list
            var generatorsToRemove = new List<string>();
            // Overridden generators are collected first and removed afterwards, because removing
            // items from a List inside a foreach over it throws InvalidOperationException. Each
            // check therefore sees the full list. Removal is skipped when at most one generator is
            // listed.
            if (AvailableGenerators.Count > 1)
            {
                foreach (var generator in AvailableGenerators)
                {
                    if (IsOverriden(generator))
                    {
                        generatorsToRemove.Add(generator);
                    }
                }

                if (generatorsToRemove.Count > 0)
                {
                    foreach (var generatorToRemove in generatorsToRemove)
                    {
                        AvailableGenerators.Remove(generatorToRemove);
                    }
                }
            }
        }

        private bool IsInBatchResult(string generator, BatchResult batchResult)
        {
            // The match is an exact, case-sensitive comparison with each module's first generator.
            // Callers pass batchResult only when IsBatchResultAvailable is true, so ModuleResults
            // is present.
            var count = batchResult.ModuleResults.Count(module =>
                        {
                            var moduleGenerator = GetFirstGeneratorFromModuleResult(module);
                            return moduleGenerator == generator;
                        });

            return count > 0;
        }

        /// <summary>
        /// Determines if the module should be overriden
        /// </summary>
        /// <param name="moduleGenerator">the module generator name</param>
        /// <returns></returns>
        private bool IsOverriden(string moduleGenerator)
        {
            var isOverriden = false;

            if (this.PriorityGroupings == null)
            {
                return isOverriden;
            }

            // A group applies when its name appears, ignoring case, inside moduleGenerator. The
            // generator is overridden if any available generator in the same group has a strictly
            // higher priority. For example, with G1 at priority 1 and G2 at priority 2 both in a
            // group, G1 is overridden and G2 is not. If the priority lookup throws, that group is
            // skipped.
            foreach (var priorityGrouping in this.PriorityGroupings)
            {
                if (priorityGrouping.Generators != null && priorityGrouping.Generators.Count > 0)
                {
                    if (moduleGenerator.ToLower().Contains(priorityGrouping.Name.ToLower()))
                    {
                        try
                        {
                            var priority = priorityGrouping.Generators[moduleGenerator].Priority;

                            var countGenerators = AvailableGenerators.Count(gen =>
                                                     {
                                                         // Empty generators and generators outside the group
                                                         // never count. A failed lookup counts as not higher.
                                                         // A generator can never override itself, because
                                                         // equal priorities fail the strict comparison.
                                                         if (string.IsNullOrEmpty(gen) || !gen.ToLower().Contains(priorityGrouping.Name.ToLower())){
                                                             return false;
                                                         }
                                                         try
                                                         {
                                                             var genPriority = priorityGrouping.Generators[gen].Priority;
                                                             return genPriority > priority;
                                                         }
                                                         catch (Exception)
                                                         {
                                                             return false;
                                                         }
                                                     });

                            // Module collides with another module in the same priority grouping
                            if (countGenerators > 0)
                            {
                                isOverriden = true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return isOverriden;
        }

        private string GetFirstGeneratorFromModuleResult(ModuleResult moduleResult)
        {
            // Returns null for modules that are not audit modules or that have no audit data. The
            // generators passed to IsInBatchResult are never empty, so such modules never match
            // them.
            var moduleResultAudit = moduleResult as AuditModuleResult;
            if (moduleResultAudit == null || moduleResultAudit.AuditDataList == null || moduleResultAudit.AuditDataList.Count <= 0)
            {
                return null;
            }

            return moduleResultAudit.AuditDataList[0].Generator;
        }

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            // The event is raised only when a handler is attached. With no subscribers, property
            // setters just store the value.
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
