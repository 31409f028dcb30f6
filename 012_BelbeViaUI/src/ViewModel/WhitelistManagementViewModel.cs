using System;
using System.IO;
using System.Linq;
using System.Windows;
using BelbeVia.Data;
using BelbeVia.Core;
using BelbeVia.UI.ViewModel.Properties;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Represents the <see cref="UserViewModel"/> that is responsible for handling the management of the ExclusionWhitelist
    /// configuration associated with the Managed tab
    /// </summary>
    public class WhitelistManagementViewModel : UserViewModel
    {
        /// <summary>
        /// Whitelisted items are hidden by default until the engine's own setting is read in
        /// RevertConfiguration.
        /// </summary>
        private bool hideByDefault = true;        
        /// <summary>
        /// Specifies whether items associated with the whitelist should be hidden from the views by default
        /// </summary>
        public bool HideByDefault
        {
            get { return hideByDefault; }
            set
            {
                if (value != hideByDefault)
                {
                    OnPropertyChanging("HideByDefault");
                    hideByDefault = value;
                    OnPropertyChanged("HideByDefault");
                }
            }
        }

        /// <summary>
        /// Null means the whitelist has not been updated.
        /// </summary>
        private DateTime? lastUpdated = null;
        /// <summary>
        /// Returns the last time that the whitelist was updated, if it has been updated at all
        /// </summary>
        public DateTime? LastUpdated
        {
            get { return lastUpdated; }
            set
            {
                if (value != lastUpdated)
                {
                    OnPropertyChanging("LastUpdated");
                    lastUpdated = value;
                    OnPropertyChanged("LastUpdated");
                }
            }
        }
        

        private int totalCount = 0;
        /// <summary>
        /// Returns the number of elements within the whitelist
        /// </summary>
        public int TotalCount
        {
            get { return totalCount; }
            set
            {
                if (value != totalCount)
                {
                    OnPropertyChanging("TotalCount");
                    totalCount = value;
                    OnPropertyChanged("TotalCount");
                }
            }
        }

        /// <summary>
        /// Setting this property runs validation through the OnPropertyChanged override, which
        /// updates the count, the message and the validity flag.
        /// </summary>
        private string importLocation = null;
        /// <summary>
        /// Specifies the location that whitelist data may be imported from
        /// </summary>
        public string ImportLocation
        {
            get { return importLocation; }
            set
            {
                if (value != importLocation)
                {
                    OnPropertyChanging("ImportLocation");
                    importLocation = value;
                    OnPropertyChanged("ImportLocation");
                }
            }
        }

        /// <summary>
        /// This is the raw line count of the file, not the number of entries that parse as hashes.
        /// </summary>
        private int importCount = 0;
        /// <summary>
        /// Returns the number of elements in the import location
        /// </summary>
        public int ImportCount
        {
            get { return importCount; }
            set
            {
                if (value != importCount)
                {
                    OnPropertyChanging("ImportCount");
                    importCount = value;
                    OnPropertyChanged("ImportCount");
                }
            }
        }
                                   
        /// <summary>
        /// Null when there is nothing to report, including when no location has been given.
        /// </summary>
        private string locationException = null;
        /// <summary>
        /// Returns any exception related to the specified location of the import file
        /// </summary>
        public string LocationException
        {
            get { return locationException; }
            set
            {
                if (value != locationException)
                {
                    OnPropertyChanging("LocationException");
                    locationException = value;
                    OnPropertyChanged("LocationException");
                }
            }
        }

        /// <summary>
        /// Import commands check this flag in CanExecute, so an import is offered only while it is
        /// true.
        /// </summary>
        private bool isImportLocationValid = false;
        /// <summary>
        /// Returns whether the import location is valid
        /// </summary>
        public bool IsImportLocationValid
        {
            get { return isImportLocationValid; }
            set
            {
                if (value != isImportLocationValid)
                {
                    OnPropertyChanging("IsImportLocationValid");
                    isImportLocationValid = value;
                    OnPropertyChanged("IsImportLocationValid");
                }
            }
        }

        /// <summary>
        /// Invalidates any cached whitelisting data
        /// </summary>
        public void UpdateCache()
        {
            // Nothing is invalidated if the cache manager has not been created.
            if(CachedVirtualizedGridViewModel.CacheManager != null)
            {
                // Every audit type whose views show whitelist results is invalidated; a null first
                // argument is passed for each call.
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.Directories);
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.FullFileList);
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.Hooks);
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.LoadedImageState);
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.ProcessSections);
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.KernelModules);
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.Hooks);
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.Services);
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.Files);
                CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(null, AuditType.Persistence);
            }
        }
        
        /// <summary>
        /// Occurs whenever the ImportLocation property is set
        /// </summary>
        public virtual void OnImportLocationChanged()
        {
            // validate the file existence
            bool importFileExists = File.Exists(this.ImportLocation);

            // update our own flag
            this.IsImportLocationValid = string.IsNullOrEmpty(this.ImportLocation) ? false : importFileExists;
            
            // check the location
            if (string.IsNullOrEmpty(this.ImportLocation))
            {
                this.LocationException = null;
            }
            else if (!Path.IsPathRooted(ImportLocation))
            {
                this.LocationException = "Relative paths are not allowed, please specify a full path";
            }
            else if (!importFileExists)
            {
                this.LocationException = "File does not exist";
            }
            else
            {
                this.LocationException = null;
            }

            // if the file exists, run a quick count
            if (importFileExists)
            {
                // count the lines
                this.ImportCount = File.ReadLines(this.ImportLocation).Count();     
           
                // do some checks on the file
                if (this.ImportCount <= 0)
                {
                    this.LocationException = "File is empty";                    
                    this.IsImportLocationValid = false;
                }

                // the whitelisting engine parses lines of 32 hex characters.  Re-check the first lines to make sure they're all good
                using (StreamReader sreader = new StreamReader(File.OpenRead(this.ImportLocation)))
                {
                    // The loop counts down from 3, reading at most three lines.
                    for (int i = 3; i > 0; i--)
                    {
                        // get the next line
                        string nextLine = sreader.ReadLine();

                        // check if it's empty or we hit the end-of-file
                        if(string.IsNullOrEmpty(nextLine))
                        {
                            break;
                        }

                        // make sure it conforms to the correct format standards
                        long firstHalf = 0;
                        long secondHalf = 0;
                        // A line is accepted when it is exactly 32 characters and each
                        // 16-character half parses as hex into a long; for example
                        // "0123456789abcdef0123456789abcdef" splits into two 16-digit hex halves.
                        if(nextLine.Length != 32 || 
                            !Int64.TryParse(nextLine.Substring(0, 16), System.Globalization.NumberStyles.HexNumber, null, out firstHalf) ||
                            !Int64.TryParse(nextLine.Substring(16, 16), System.Globalization.NumberStyles.HexNumber, null, out secondHalf))
                        {
                            this.LocationException = "File does not appear to be the correct format";
                            this.IsImportLocationValid = false;
                            break;
                        }                                                                        
                    }
                }
            }           
        }

        /// <summary>
        /// Raises the property changed notification, validating the import location first whenever it changes
        /// </summary>
        /// <param name="property">The name of the property that changed</param>
        protected override void OnPropertyChanged(string property)
        {
            // Validation runs before listeners are told of the change, so the exception text,
            // count and validity flag are current when the view reacts.
            if (property == "ImportLocation")
            {
                OnImportLocationChanged();
            }
            base.OnPropertyChanged(property);
        }

        #region Commands
        private LocateImportLocationViewModelCommand locateImportLocationCommand = null;
        /// <summary>
        /// Returns a <see cref="UserViewModelCommand"/> that will prompt the user to specify an import location for a whitelisting file
        /// </summary>
        public LocateImportLocationViewModelCommand LocateImportLocationCommand
        {
            get
            {
                // Each command is created on first access and then reused, so bindings always see
                // the same instance.
                if (locateImportLocationCommand == null)
                {
                    locateImportLocationCommand = new LocateImportLocationViewModelCommand(this);
                }
                return locateImportLocationCommand;
            }
        }

        private ImportWhitelistViewModelCommand appendWhitelistCommand = null;
        /// <summary>
        /// Returns a <see cref="UserViewModelCommand"/> that will append the entire contents of whitelist file to the existing whitelist
        /// </summary>
        public ImportWhitelistViewModelCommand AppendWhitelistCommand
        {
            get
            {
                if (appendWhitelistCommand == null)
                {
                    // Append keeps the existing entries and adds those from the file.
                    appendWhitelistCommand = new ImportWhitelistViewModelCommand(this) { Replace = false };
                }
                return appendWhitelistCommand;
            }
        }

        private ImportWhitelistViewModelCommand replaceWhitelistCommand = null;
        /// <summary>
        /// Returns a<see cref="UserViewModelCommand"/> that will replace the entire contents of the the whitelist file to the existing whitelist
        /// </summary>
        public ImportWhitelistViewModelCommand ReplaceWhitelistCommand
        {
            get
            {
                if (replaceWhitelistCommand == null)
                {
                    // Replace discards the existing entries in favour of the file's contents.
                    replaceWhitelistCommand = new ImportWhitelistViewModelCommand(this) { Replace = true };
                }
                return replaceWhitelistCommand;
            }
        }

        private ExportWhitelistViewModelCommand exportWhitelistCommand = null;
        /// <summary>
        /// Returns a<see cref="UserViewModelCommand"/> that will export the contents of the whitelist to a file
        /// </summary>
        public ExportWhitelistViewModelCommand ExportWhitelistCommand
        {
            get
            {
                if (exportWhitelistCommand == null)
                {
                    exportWhitelistCommand = new ExportWhitelistViewModelCommand(this);
                }
                return exportWhitelistCommand;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public WhitelistManagementViewModel()
        {
            // hook in features            
            this.SupportsFileLocationRequesting = true;
            this.SupportsDisplayDialogRequesting = true;

            // revert to our defaults
            this.RevertConfiguration();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Instructs the Whitelist to revert back to its default configuration and updates the ViewModel accordingly
        /// </summary>
        public virtual void ResetToDefaults()
        {
            // make sure the manager is valid
            if (Manager == null || Manager.WhitelistingAnalysisEngine == null || Manager.WhitelistingAnalysisEngine.Whitelist == null)
            {
                return;
            }

            // reset and revert
            Manager.WhitelistingAnalysisEngine.Whitelist.ResetToDefaults();
            // The view model is reloaded from the engine after the reset, so it shows the restored
            // defaults.
            this.RevertConfiguration();
        }

        /// <summary>
        /// Instructs the Whitelist to accept the contents of this ViewModel for future computations
        /// </summary>
        public virtual void SaveConfiguration()
        {
            // make sure the manager is valid
            if (Manager == null || Manager.WhitelistingAnalysisEngine == null || Manager.WhitelistingAnalysisEngine.Whitelist == null)
            {
                return;
            }

            // cast the results
            BloomFilterWhitelistingEngine engine = Manager.WhitelistingAnalysisEngine.Whitelist as BloomFilterWhitelistingEngine;

            // update everything
            engine.HideByDefault = this.HideByDefault;            
        }

        /// <summary>
        /// Instructs the Whitelist to revert back to its last-known state and updates the ViewModel accordingly
        /// </summary>
        public virtual void RevertConfiguration()
        {
            // make sure the manager is valid
            if (Manager == null || Manager.WhitelistingAnalysisEngine == null || Manager.WhitelistingAnalysisEngine.Whitelist == null)
            {
                return;
            }

            // cast the results
            BloomFilterWhitelistingEngine engine = Manager.WhitelistingAnalysisEngine.Whitelist as BloomFilterWhitelistingEngine;

            // update everything
            this.TotalCount = engine.TotalCount;
            // Clearing the import location also resets the import validation state through the
            // ImportLocation change handler.
            this.ImportLocation = null;
            this.LastUpdated = engine.LastUpdated;
            this.HideByDefault = engine.HideByDefault;
        }        
        #endregion

        #region Inner Classes
        /// <summary>
        /// Represents the class that will request a file from the system and set the <see cref="WhitelistManagementViewModel.ImportLocation"/> accordingly
        /// </summary>
        public class LocateImportLocationViewModelCommand : UserViewModelCommand
        {
            #region Constructor
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="viewModel">The <see cref="UserViewModel"/> that this command applies to</param>
            public LocateImportLocationViewModelCommand(UserViewModel viewModel) : base(viewModel)
            {
                // This command is unmanaged, silent and runs on the calling thread.
                this.IsManaged = false;
                this.IsSilent = true;
                this.RunAsynchronously = false;
            }
            #endregion

            #region Overrides
            /// <summary>
            /// Determines whether the command can execute
            /// </summary>
            /// <param name="parameter">A paramater to base the execution on</param>
            /// <returns>True if the command can execute, false otherwise</returns>
            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }
                        
            /// <summary>
            /// Occurs whenever this command is executed            
            /// </summary>
            /// <param name="parameter">The paramater may be a string holding the file location</param>
            protected override void ExecuteCommand(object parameter)
            {
                // cast the viewModel
                WhitelistManagementViewModel viewModel = this.ViewModel as WhitelistManagementViewModel;

                // if there is no viewmodel, die
                if (viewModel == null)
                {
                    return;
                }

                // determine if a location was given
                string fileLocation = parameter as String;
                // A non-empty string parameter is used as the location directly, and the file
                // dialog is skipped.
                if (string.IsNullOrEmpty(fileLocation))
                {
                    // create the event args to route the request
                    FileLocationRequestEventArgs e = new FileLocationRequestEventArgs()
                    {
                        RequestType = FileLocationRequestType.OpenFile,
                        InitialDirectory = Settings.Default.RecentMd5WhitelistImportLocation,
                        DefaultExt = ".txt",
                        Filter = "Whitelist File|*.txt|All Files (*.*)|*.*"
                    };
                    viewModel.OnFileLocationRequest(e);

                    // if not-cancelled, update
                    if (!e.Cancel)
                    {
                        // update the recent setting
                        lock (SettingsUpgradeUtil.SettingsMutex)
                        {
                            Settings.Default.RecentMd5WhitelistImportLocation = e.FileLocation;
                            Settings.Default.Save();
                        }

                        // set the location
                        fileLocation = e.FileLocation;
                    }
                    else
                    {
                        // die
                        return;
                    }
                }

                // set the location in the viewmodel
                viewModel.ImportLocation = fileLocation;
            }

            /// <summary>
            /// This command occurs after the actual command has been completed.  Unless a special procedure is required, this can
            /// be left unimplemented
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
                
            }
            #endregion
        }

        /// <summary>
        /// Represents the <see cref="UserViewModelCommand"/> that prompts the user to locate a whitelist file to import and then schedules the import
        /// </summary>
        public class RequestFileForImportWhitelistViewModelCommand : UserViewModelCommand
        {
            #region Primary Constructor
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="viewModel">The <see cref="UserViewModel"/> that this command applies to</param>
            public RequestFileForImportWhitelistViewModelCommand(UserViewModel viewModel) :
                base(viewModel)
            {
                // setup
                this.RunAsynchronously = false;
                // The file prompt runs silently on the calling thread; the import itself is queued
                // as a separate command.
                this.IsSilent = true;
            }
            #endregion

            #region Properties
            private bool replace = true;
            /// <summary>
            /// Specifies whether this command represents a replace operator
            /// </summary>
            public bool Replace
            {
                get { return replace; }
                set
                {
                    if (value != replace)
                    {
                        OnPropertyChanging("Replace");
                        replace = value;
                        OnPropertyChanged("Replace");
                    }
                }
            }
            #endregion

            #region Overrides
            /// <summary>
            /// Determines whether the command can execute
            /// </summary>
            /// <param name="parameter">A paramater to base the execution on</param>
            /// <returns>True if the command can execute, false otherwise</returns>
            public override bool CanExecute(object parameter)
            {
                WhitelistManagementViewModel viewModel = this.ViewModel as WhitelistManagementViewModel;
                if (viewModel == null || viewModel.Manager == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine.Whitelist == null)
                {
                    return false;
                }

                // return the base class's value
                return base.CanExecute(parameter);
            }

            /// <summary>
            /// Occurs whenever a Run is executed            
            /// </summary>
            /// <param name="parameter">The command parameter</param>
            protected override void ExecuteCommand(object parameter)
            {
                // cast viewModel
                if (this.ViewModel == null)
                {                        
                    return;
                }

                // determine if a valid path was given
                string path = parameter as String;
                // A parameter is used only when it names an existing file; otherwise the user is
                // prompted.
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    // create the event args to route the request
                    FileLocationRequestEventArgs e = new FileLocationRequestEventArgs()
                    {
                        RequestType = FileLocationRequestType.OpenFile,
                        InitialDirectory = Settings.Default.RecentMd5WhitelistImportLocation,
                        DefaultExt = ".txt",
                        Filter = "Whitelist File|*.txt|All Files (*.*)|*.*"
                    };
                    this.ViewModel.OnFileLocationRequest(e);

                    // if not-cancelled, update
                    if (!e.Cancel)
                    {
                        // update the recent setting
                        lock (SettingsUpgradeUtil.SettingsMutex)
                        {
                            // Only the folder of the chosen file is remembered, to start the next
                            // dialog there.
                            Settings.Default.RecentMd5WhitelistImportLocation = Path.GetDirectoryName(e.FileLocation);
                            Settings.Default.Save();
                        }

                        // set the path
                        path = e.FileLocation;
                    }
                    else
                    {
                        // die
                        return;
                    }
                }

                // enqueue the continuing command
                EnqueueCommand(new ImportWhitelistViewModelCommand(this.ViewModel) { Replace = this.Replace }, path);                
            }

            /// <summary>
            /// This command occurs after the actual command has been completed.  Unless a special procedure is required, this can
            /// be left unimplemented
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
                
            }
            #endregion
        }

        /// <summary>
        /// Implements the command for importing an MD5 whitelist file
        /// </summary>
        public class ImportWhitelistViewModelCommand : UserViewModelCommand
        {
            #region Primary Constructor
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="viewModel">The <see cref="UserViewModel"/> that this command applies to</param>
            public ImportWhitelistViewModelCommand(UserViewModel viewModel) : 
                base(viewModel)
            {
                // setup
                this.AllowsCancel = false;
                this.RunAsynchronously = false;
                // The import is a managed command and reports progress.
                this.IsManaged = true;
            }
            #endregion

            #region Properties
            private bool replace = true;
            /// <summary>
            /// Specifies whether this command represents a replace operator
            /// </summary>
            public bool Replace
            {
                get { return replace; }
                set
                {
                    if (value != replace)
                    {
                        OnPropertyChanging("Replace");
                        replace = value;
                        OnPropertyChanged("Replace");
                    }
                }
            }
            #endregion

            #region Overrides
            /// <summary>
            /// Determines whether the command can execute
            /// </summary>
            /// <param name="parameter">A paramater to base the execution on</param>
            /// <returns>True if the command can execute, false otherwise</returns>
            public override bool CanExecute(object parameter)
            {
                WhitelistManagementViewModel viewModel = this.ViewModel as WhitelistManagementViewModel;
                if (viewModel == null || viewModel.Manager == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine.Whitelist == null)
                {
                    return false;
                }

                // check the parameter
                string location = parameter as string;
                // An import needs an existing path and a location that passed validation in the
                // view model.
                if (string.IsNullOrEmpty(location) || !File.Exists(location) || !viewModel.IsImportLocationValid)
                {
                    return false;
                }

                // return the base class's value
                return base.CanExecute(parameter);
            }
            
            /// <summary>
            /// This event will set the <see cref="CommandProgressData.Title"/> of the command
            /// </summary>
            protected override void InitializeProgressData()
            {
                // call the base
                AllowsCancel = true;
                base.InitializeProgressData();

                // setup the other data
                if (this.Replace)
                {
                    this.ProgressData.Title = "Replacing MD5 Whitelist";
                }
                else
                {
                    this.ProgressData.Title = "Adding to MD5 Whitelist";
                }
                this.ProgressData.Description = "Preparing to modify your MD5 whitelisting file";
                // Two steps: the import, then the recalculation of whitelist values.
                this.ProgressData.TotalCount = 2;
            }            

            /// <summary>
            /// Occurs whenever a Run is executed
            /// </summary>
            /// <param name="parameter">The command parameter</param>
            protected override void ExecuteCommand(object parameter)
            {
                // cast the parameter
                string path = parameter as String;
                // The file is checked again here because it may have been removed between
                // CanExecute and execution.
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    throw new ApplicationException(string.Format("Invalid import path: {0}", path));
                }

                // make sure we're valid
                WhitelistManagementViewModel viewModel = this.ViewModel as WhitelistManagementViewModel;
                if (viewModel == null || viewModel.Manager == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine.Whitelist == null)
                {
                    throw new ApplicationException("Unable to import: Whitelist Analysis Engine has not been initialized");
                }

                // update our progress
                UpdateProgress(string.Format("Importing {0} to your MD5 Whitelist", path),true);

                // perform the import
                IWhitelistingEngine engine = viewModel.Manager.WhitelistingAnalysisEngine.Whitelist;
                // The Replace flag decides whether the file's entries replace the whitelist or are
                // added to it.
                engine.ImportWhitelistFromFile(path, this.Replace);

                // update our progress
                UpdateProgress("Recalculating MD5 Whitelist values",true);

                // update whitelisting
                WhitelistingAnalysisEngine whitelistEngine = viewModel.Manager.WhitelistingAnalysisEngine;
                // Whitelist results are recalculated only when the whitelist is ready.
                if(whitelistEngine.IsWhitelistReady)
                {
                    // run the reapply command in a self-replacing manner
                    EnqueueCommand(new UI.Commands.RunWhitelistingViewModelCommand(this.ViewModel), true);
                }                                   
            }

            /// <summary>
            /// This event is fired when ExecuteCommand has completed execution and the progress report is ending
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
                // cast the results
                WhitelistManagementViewModel viewModel = this.ViewModel as WhitelistManagementViewModel;
                if (viewModel != null)
                {
                    // revert the config
                    viewModel.RevertConfiguration();

                    // invalidate the cache
                    viewModel.UpdateCache();
                }                
            }
            #endregion
        }

        /// <summary>
        /// Implements the command for exporting an MD5 whitelist file
        /// </summary>
        public class ExportWhitelistViewModelCommand : UserViewModelCommand
        {
            #region Primary Constructor
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="viewModel">The <see cref="UserViewModel"/> that this command applies to</param>
            public ExportWhitelistViewModelCommand(UserViewModel viewModel) :
                base(viewModel)
            {
                // setup
                this.RunAsynchronously = false;
                this.IsSilent = true;
            }
            #endregion

            #region Overrides
            /// <summary>
            /// Determines whether the command can execute
            /// </summary>
            /// <param name="parameter">A paramater to base the execution on</param>
            /// <returns>True if the command can execute, false otherwise</returns>
            public override bool CanExecute(object parameter)
            {
                // make sure we're valid
                WhitelistManagementViewModel viewModel = this.ViewModel as WhitelistManagementViewModel;
                if (viewModel == null || viewModel.Manager == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine.Whitelist == null)
                {                    
                    return false;
                }

                // check the whitelist file
                BloomFilterWhitelistingEngine engine = viewModel.Manager.WhitelistingAnalysisEngine.Whitelist as BloomFilterWhitelistingEngine;
                // Export is offered only for the bloom filter engine and only when its raw MD5
                // list file exists.
                if (engine == null || string.IsNullOrEmpty(engine.RawMd5ListPath) || !File.Exists(engine.RawMd5ListPath))
                {
                    return false;
                }

                // return the base class's value
                return base.CanExecute(parameter);
            }
                        
            /// <summary>
            /// Occurs whenever this command is executed
            /// </summary>
            /// <param name="parameter">The command parameter</param>
            protected override void ExecuteCommand(object parameter)
            {
                // cast the viewmodel
                WhitelistManagementViewModel viewModel = this.ViewModel as WhitelistManagementViewModel;
                if (viewModel == null || viewModel.Manager == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine == null ||
                        viewModel.Manager.WhitelistingAnalysisEngine.Whitelist == null)
                {
                    return;
                }

                // check the whitelist file
                BloomFilterWhitelistingEngine engine = viewModel.Manager.WhitelistingAnalysisEngine.Whitelist as BloomFilterWhitelistingEngine;
                // The checks from CanExecute are repeated, since the state may change before
                // execution.
                if (engine == null || string.IsNullOrEmpty(engine.RawMd5ListPath) || !File.Exists(engine.RawMd5ListPath))
                {
                    return;
                }
                
                // determine if a location was given
                string loc = parameter as String;
                // A non-empty string parameter is used as the destination directly; otherwise a
                // save dialog is requested.
                if (string.IsNullOrEmpty(loc))
                {
                    // create the event args to route the request
                    FileLocationRequestEventArgs e = new FileLocationRequestEventArgs()
                    {
                        RequestType = FileLocationRequestType.SaveFile,
                        InitialDirectory = Settings.Default.RecentMd5WhitelistExportLocation,
                        DefaultFilename = "ExportedWhitelist.txt",
                        DefaultExt = ".txt",
                        Filter = "Whitelist File|*.txt|All Files (*.*)|*.*"
                    };
                    this.ViewModel.OnFileLocationRequest(e);

                    // if not-cancelled, update
                    if (!e.Cancel)
                    {
                        // update the recent setting
                        lock (SettingsUpgradeUtil.SettingsMutex)
                        {
                            Settings.Default.RecentMd5WhitelistExportLocation = e.FileLocation;
                            Settings.Default.Save();
                        }

                        // set the location
                        loc = e.FileLocation;
                    }
                    else
                    {
                        // die
                        return;
                    }
                }
                                
                // export to the location
                File.Copy(engine.RawMd5ListPath, loc, true);                
            }

            /// <summary>
            /// This event is fired when ExecuteCommand has completed execution and the progress report is ending
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
                
            }
            #endregion
        }
        #endregion
    }
}
