/*
 * Lets the user view and edit where the open analysis session keeps its audit, memory image and
 * acquisition data. On construction it loads these locations from the current session as full
 * paths and shows the session's audit modules as a read-only script. All state changes go through
 * property setters into the OnPropertyChanged override, which routes each location change to its
 * own validator and then recomputes IsConfigurationValid. A Session change rebuilds the script.
 * The three nested browse commands either take a path as their parameter or ask the view for one
 * through a file location request, then set the matching location property. UpdateSessionConfig
 * writes the locations back to the session, the acquisition manager and the database.
 */
using System;
using BelbeVia.Data;
using BelbeVia.Core;
using System.IO;
using BelbeVia.UI.ViewModel.Properties;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Each location has three pieces of state: a path, an error message that is null when the path
    /// is accepted, and a validity flag.
    /// </summary>
    public class AnalysisSessionInfoViewModel : UserViewModel
    {
        private ScriptEditorViewModel scriptEditorViewModel;
        private AnalysisSession session;
        private string databaseVersion;
        private string auditLocation;
        private string auditLocationException;
        private BrowseAuditViewModelCommand browseAuditCommand;
        private string memoryImageLocation;
        private string memoryImageLocationException;
        private BrowseImageViewModelCommand browseImageCommand;
        private string acquisitionLocation;
        private string acquisitionLocationException;
        private BrowseAcquisitionViewModelCommand browseAcquisitionCommand;
        /// <summary>
        /// All validity flags start as true, so a location that is never set and never validated
        /// counts as valid.
        /// </summary>
        private bool isConfigurationValid = true;
        private bool isAuditLocationValid = true;
        private bool isMemoryImageLocationValid = true;
        private bool isAcquisitionLocationValid = true;

        /// <summary>
        /// If Manager.CurrentSession is null, nothing is loaded, ScriptEditorViewModel stays null,
        /// and UpdateSessionConfig will throw until a session is supplied.
        /// </summary>
        public AnalysisSessionInfoViewModel()
        {
            InitializeSessionInfoViewModel(Manager.CurrentSession);
            SupportsDisplayDialogRequesting = true;
            SupportsFileLocationRequesting = true;
        }

        /// <summary>
        /// The editor must exist before Session is assigned, because assigning Session runs
        /// OnSessionChanged, which writes into ScriptEditorViewModel.Script.
        /// </summary>
        private void InitializeSessionInfoViewModel(AnalysisSession analysisSession)
        {
            if (analysisSession != null)
            {
                if (ScriptEditorViewModel == null)
                {
                    ScriptEditorViewModel = new ScriptEditorViewModel();
                    // The editor is read-only because the script is rebuilt from the session's
                    // audit modules and is not stored back.
                    ScriptEditorViewModel.IsReadOnly = true;
                }
                Session = analysisSession;
                // The session stores these locations relative to its own folder, and
                // GetLocationFullPath turns them into full paths. Each assignment validates that
                // one location, but only when the new value differs from the current field; a null
                // result while the field is still null raises no change and runs no validation.
                AuditLocation = Session.GetLocationFullPath(analysisSession.AuditInformation.AuditLocation);
                MemoryImageLocation = Session.GetLocationFullPath(Session.AuditInformation.MemoryImageLocation);
                AcquisitionLocation = Session.GetLocationFullPath(Session.AuditInformation.AcquisitionsLocation);
                // If the database or its version is missing, DatabaseVersion keeps its previous
                // value rather than being cleared.
                if (Session.Database != null && Session.Database.Version != null)
                {
                    DatabaseVersion = Session.Database.Version.ToString();
                }
            }
        }

        public ScriptEditorViewModel ScriptEditorViewModel
        {
            get { return scriptEditorViewModel; }
            set
            {
                if (value != scriptEditorViewModel)
                {
                    OnPropertyChanging("ScriptEditorViewModel");
                    scriptEditorViewModel = value;
                    OnPropertyChanged("ScriptEditorViewModel");
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no equality check, so assigning the same session
        /// again still rebuilds the script.
        /// </summary>
        public AnalysisSession Session
        {
            get { return session; }
            set
            {
                OnPropertyChanging("Session");
                session = value;
                OnPropertyChanged("Session");
            }
        }

        protected virtual void OnSessionChanged()
        {
            UpdateScriptFromAuditResultInfo();
        }

        /// <summary>
        /// The script builder comes fresh from the data factory on each call. When the session has
        /// no AuditInformation, the editor keeps whatever script it had before.
        /// </summary>
        private void UpdateScriptFromAuditResultInfo()
        {
            IDataUtility dataUtil = Manager.DataFactory.GetDataUtility();
            IScriptBuilder scriptBuilder = dataUtil.GetScriptBuilder();
            if (Session.AuditInformation != null)
            {
                ScriptEditorViewModel.Script = scriptBuilder.BuildScriptAdapterFromSessionAuditModules(Session.AuditInformation.AuditModules);
            }
        }

        /// <summary>
        /// Stores the configured locations in the session, the acquisition manager and the database.
        /// </summary>
        public void UpdateSessionConfig()
        {
            // Each guard throws before anything is written, so a failed call leaves the session,
            // the acquisition manager and the database unchanged. Nothing here checks
            // IsConfigurationValid first.
            if (Session == null)
            {
                throw new ApplicationException("Analysis session is not yet opened or initialized.");
            }
            IDatabaseInterface db = Session.Database;
            if (db == null || !db.IsOpen)
            {
                throw new ApplicationException("Database is not yet opened, can not update audit location");
            }
            // The session stores each path relative to SessionLocation. The database call at the
            // end reads these fields back, so it receives the relative forms, and these
            // assignments must come before it.
            Session.AuditInformation.AuditLocation = AnalysisSession.MakeRelativePath(Session.SessionLocation, AuditLocation);
            Session.AuditInformation.MemoryImageLocation = AnalysisSession.MakeRelativePath(Session.SessionLocation, MemoryImageLocation);
            Session.AuditInformation.AcquisitionsLocation = AnalysisSession.MakeRelativePath(Session.SessionLocation, AcquisitionLocation);
            // The acquisition manager receives the full paths held by this view model, not the
            // relative forms stored in the session.
            Manager.AcquisitionManager.DownloadLocation = AcquisitionLocation;
            Manager.AcquisitionManager.ImageLocation = MemoryImageLocation;
            // CollectionType and ApplianceUri are passed through unchanged from the session's
            // current audit information.
            db.UpdateAuditInformation(Session.AuditInformation.CollectionType, Session.AuditInformation.AuditLocation, Session.AuditInformation.MemoryImageLocation, Session.AuditInformation.AcquisitionsLocation, Session.AuditInformation.ApplianceUri);
        }

        #region Properties

        /// <summary>
        /// Gets/Sets an indicator of whether the configuration settings are valid.
        /// </summary>
        public bool IsConfigurationValid
        {
            get { return isConfigurationValid; }
            set
            {
                if (value != isConfigurationValid)
                {
                    OnPropertyChanging("IsConfigurationValid");
                    isConfigurationValid = value;
                    OnPropertyChanged("IsConfigurationValid");
                }
            }
        }

        /// <summary>
        /// The overall flag depends on the three error messages, not on the Is*Valid flags. For
        /// example, an empty audit location sets AuditLocationException to "Audit Location must be
        /// provided", and IsConfigurationValid becomes false even if the other two locations are
        /// fine.
        /// </summary>
        private void CheckValidConfiguration()
        {
            if (MemoryImageLocationException == null && AuditLocationException == null && AcquisitionLocationException == null)
            {
                IsConfigurationValid = true;
            }
            else
            {
                IsConfigurationValid = false;
            }
        }

        /// <summary>
        /// Gets/Sets the database version as a string.
        /// </summary>
        public string DatabaseVersion
        {
            get { return databaseVersion; }
            set
            {
                if (databaseVersion != value)
                {
                    OnPropertyChanging("DatabaseVersion");
                    databaseVersion = value;
                    OnPropertyChanged("DatabaseVersion");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the location of an audit.
        /// </summary>
        public string AuditLocation
        {
            get { return auditLocation; }
            set
            {
                if (auditLocation != value)
                {
                    OnPropertyChanging("AuditLocation");
                    auditLocation = value;
                    OnPropertyChanged("AuditLocation");
                }
            }
        }

        /// <summary>
        /// Called from OnPropertyChanged before the base class raises the event, so listeners for
        /// AuditLocation already see the new error state.
        /// </summary>
        protected virtual void OnAuditLocationChanged()
        {
            ValidateAuditLocation();
            CheckValidConfiguration();
        }

        /// <summary>
        /// Validates the Audit Location exists and contains files.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public virtual void ValidateAuditLocation()
        {
            // The message and flag are reset first, so a stale error from an earlier value never
            // survives a successful check.
            AuditLocationException = null;
            IsAuditLocationValid = true;
            try
            {
                // An empty audit location is an error. Compare the memory image check, where an
                // empty location is accepted.
                if (String.IsNullOrEmpty(AuditLocation))
                {
                    AuditLocationException = "Audit Location must be provided";
                    IsAuditLocationValid = false;
                    return;
                }
                // Each failed check throws, and the catch below turns the exception into the
                // displayed message. Exceptions from the file system calls themselves, such as
                // Directory.GetFiles, surface the same way.
                if (Path.IsPathRooted(AuditLocation) == false)
                {
                    throw new ApplicationException("Relative paths are not allowed, please specify a full path");
                }
                if (Directory.Exists(AuditLocation) == false)
                {
                    throw new ApplicationException("Directory does not exist");
                }
                // Only files directly in the directory count; a folder that holds only
                // subdirectories is rejected.
                string[] files = Directory.GetFiles(AuditLocation);
                if (files == null || files.Length <= 0)
                {
                    throw new ApplicationException("Audit location does not contain any potential audit files");
                }
            }
            catch (Exception ex)
            {
                // A caught exception's Message becomes the text shown for this location, which is
                // why the checks above throw with user-facing wording.
                AuditLocationException = ex.Message;
                IsAuditLocationValid = false;
            }
        }

        /// <summary>
        /// Gets/Sets an indicator of whether the audit location is valid/exists.
        /// </summary>
        public bool IsAuditLocationValid
        {
            get { return isAuditLocationValid; }
            set
            {
                if (value != isAuditLocationValid)
                {
                    OnPropertyChanging("IsAuditLocationValid");
                    isAuditLocationValid = value;
                    OnPropertyChanged("IsAuditLocationValid");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the Audit Location Exception
        /// </summary>
        public string AuditLocationException
        {
            // A null value means no error, and CheckValidConfiguration depends on that.
            get { return auditLocationException; }
            set
            {
                if (value != auditLocationException)
                {
                    OnPropertyChanging("AuditLocationException");
                    auditLocationException = value;
                    OnPropertyChanged("AuditLocationException");
                }
            }
        }

        /// <summary>
        /// Browses for an audit location.
        /// </summary>
        public BrowseAuditViewModelCommand BrowseAuditCommand
        {
            get
            {
                // Created on first access and reused afterwards, so a binding always gets the same
                // command instance.
                if (browseAuditCommand == null)
                {
                    browseAuditCommand = new BrowseAuditViewModelCommand(this);
                }
                return browseAuditCommand;
            }
        }

        /// <summary>
        /// Gets/Sets the location of the memory image file.
        /// </summary>
        public string MemoryImageLocation
        {
            get { return memoryImageLocation; }
            set
            {
                if (memoryImageLocation != value)
                {
                    OnPropertyChanging("MemoryImageLocation");
                    memoryImageLocation = value;
                    OnPropertyChanged("MemoryImageLocation");
                }
            }
        }

        /// <summary>
        /// This handler follows the same validate-then-recompute pattern as the audit location
        /// handler.
        /// </summary>
        protected virtual void OnMemoryImageLocationChanged()
        {
            ValidateMemoryImageLocation();
            CheckValidConfiguration();
        }

        /// <summary>
        /// Validates the Memory Image Location is a full path to an existing file.
        /// </summary>
        public virtual void ValidateMemoryImageLocation()
        {
            // The reset values are kept when the location is empty, so no memory image counts as a
            // valid configuration.
            MemoryImageLocationException = null;
            IsMemoryImageLocationValid = true;
            try
            {
                if (String.IsNullOrEmpty(MemoryImageLocation))
                {
                    return;
                }
                if (Path.IsPathRooted(MemoryImageLocation) == false)
                {
                    throw new ApplicationException("Relative paths are not allowed, please specify a full path");
                }
                // The file must exist. A directory path fails here because FileInfo.Exists is
                // false for directories.
                FileInfo fi = new FileInfo(MemoryImageLocation);
                if (fi == null || fi.Exists == false)
                {
                    throw new ApplicationException("File does not exist");
                }
            }
            catch (Exception ex)
            {
                // As in the audit check, the exception message becomes the error text shown next
                // to this location.
                MemoryImageLocationException = ex.Message;
                IsMemoryImageLocationValid = false;
            }
        }

        /// <summary>
        /// Gets/Sets an indicator of whether the memory image location is valid/exists.
        /// </summary>
        public bool IsMemoryImageLocationValid
        {
            get { return isMemoryImageLocationValid; }
            set
            {
                if (value != isMemoryImageLocationValid)
                {
                    OnPropertyChanging("IsMemoryImageLocationValid");
                    isMemoryImageLocationValid = value;
                    OnPropertyChanged("IsMemoryImageLocationValid");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the Memory Image Location Exception
        /// </summary>
        public string MemoryImageLocationException
        {
            get { return memoryImageLocationException; }
            set
            {
                if (value != memoryImageLocationException)
                {
                    OnPropertyChanging("MemoryImageLocationException");
                    memoryImageLocationException = value;
                    OnPropertyChanged("MemoryImageLocationException");
                }
            }
        }

        /// <summary>
        /// Browses for an memory image location.
        /// </summary>
        public BrowseImageViewModelCommand BrowseImageCommand
        {
            get
            {
                if (browseImageCommand == null)
                {
                    browseImageCommand = new BrowseImageViewModelCommand(this);
                }
                return browseImageCommand;
            }
        }

        /// <summary>
        /// Gets/Sets the location of the acquisitions directory.
        /// </summary>
        public string AcquisitionLocation
        {
            get { return acquisitionLocation; }
            set
            {
                if (value != acquisitionLocation)
                {
                    OnPropertyChanging("AcquisitionLocation");
                    acquisitionLocation = value;
                    OnPropertyChanged("AcquisitionLocation");
                }
            }
        }

        /// <summary>
        /// Validates the Acquisition Location is a full path to an existing directory.
        /// </summary>
        public virtual void ValidateAcquisitionLocation()
        {
            // This check sets the message and flag and returns at each failure instead of
            // throwing, and has no catch.
            AcquisitionLocationException = null;
            IsAcquisitionLocationValid = true;
            // An empty acquisition location is an error, as it is for the audit location.
            if (string.IsNullOrEmpty(AcquisitionLocation))
            {
                AcquisitionLocationException = "Acquisition Location must be provided";
                IsAcquisitionLocationValid = false;
                return;
            }
            if (Path.IsPathRooted(AcquisitionLocation) == false)
            {
                AcquisitionLocationException = "Relative paths are not allowed, please specify a full path";
                IsAcquisitionLocationValid = false;
                return;
            }
            // Only existence is checked; unlike the audit location, an empty directory is
            // accepted.
            if (Directory.Exists(AcquisitionLocation) == false)
            {
                AcquisitionLocationException = "Directory does not exist";
                IsAcquisitionLocationValid = false;
            }
        }

        /// <summary>
        /// Gets/Sets an indicator of whether the acquisition location is valid/exists.
        /// </summary>
        public bool IsAcquisitionLocationValid
        {
            get { return isAcquisitionLocationValid; }
            set
            {
                if (value != isAcquisitionLocationValid)
                {
                    OnPropertyChanging("IsAcquisitionLocationValid");
                    isAcquisitionLocationValid = value;
                    OnPropertyChanged("IsAcquisitionLocationValid");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the Acquisition Location Exception
        /// </summary>
        public string AcquisitionLocationException
        {
            get { return acquisitionLocationException; }
            set
            {
                if (value != acquisitionLocationException)
                {
                    OnPropertyChanging("AcquisitionLocationException");
                    acquisitionLocationException = value;
                    OnPropertyChanged("AcquisitionLocationException");
                }
            }
        }

        /// <summary>
        /// Like the other location handlers, this one validates the acquisition location first and
        /// then recomputes the overall flag.
        /// </summary>
        protected virtual void OnAcquisitionLocationChanged()
        {
            ValidateAcquisitionLocation();
            CheckValidConfiguration();
        }


        /// <summary>
        /// Browses for an acquisition location.
        /// </summary>
        public BrowseAcquisitionViewModelCommand BrowseAcquisitionCommand
        {
            get
            {
                if (browseAcquisitionCommand == null)
                {
                    browseAcquisitionCommand = new BrowseAcquisitionViewModelCommand(this);
                }
                return browseAcquisitionCommand;
            }
        }
        #endregion

        /// <summary>
        /// Every property change in this view model passes through here, including those raised by
        /// the exception and flag setters, which match no case and go straight to the base class.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            // The names are matched as string literals, so renaming one of these properties
            // without updating its case silently stops its validation or the script rebuild.
            switch (property)
            {
                case "AuditLocation":
                    OnAuditLocationChanged();
                    break;
                case "MemoryImageLocation":
                    OnMemoryImageLocationChanged();
                    break;
                case "AcquisitionLocation":
                    OnAcquisitionLocationChanged();
                    break;
                case "Session":
                    OnSessionChanged();
                    break;
            }
            // The base call comes last, so the derived validation or script state is already
            // updated when the change notification for the original property is raised.
            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Browse for relative or full path to audit file
        /// </summary>
        public class BrowseAuditViewModelCommand : UserViewModelCommand
        {
            /// <summary>
            /// The constructor accepts any UserViewModel, which is why ExecuteCommand checks the
            /// view model's type.
            /// </summary>
            public BrowseAuditViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                IsManaged = false;
                IsSilent = true;
                RunAsynchronously = false;
            }

            /// <summary>
            /// This adds no rules of its own; the base class decides whether the command can run.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
                // If the command is attached to a different view model type, it does nothing.
                AnalysisSessionInfoViewModel vm = ViewModel as AnalysisSessionInfoViewModel;
                if (vm == null)
                {
                    return;
                }
                // A non-empty string parameter is used as the new location directly, with no
                // dialog. A null, empty or non-string parameter opens the request instead.
                string newLocation = parameter as string;
                if (string.IsNullOrEmpty(newLocation))
                {
                    // The directory request starts from the last audit location remembered in the
                    // user settings.
                    FileLocationRequestEventArgs args = new FileLocationRequestEventArgs() { RequestType = FileLocationRequestType.OpenDirectory, InitialDirectory = Settings.Default.RecentAuditLocation};
                    vm.OnFileLocationRequest(args);
                    // The chosen location is saved under the shared settings mutex before Cancel
                    // is checked, so the saved value is whatever FileLocation holds after the
                    // request, even when it was cancelled.
                    lock (SettingsUpgradeUtil.SettingsMutex)
                    {
                        Settings.Default.RecentAuditLocation = args.FileLocation;
                        Settings.Default.Save();
                    }
                    if (args.Cancel)
                    {
                        return;
                    }
                    newLocation = args.FileLocation;
                }
                // Assigning the property runs audit validation and the overall check through
                // OnPropertyChanged, so no separate validation call is needed here.
                vm.AuditLocation = newLocation;
            }

            /// <summary>
            /// Nothing to finish after completion; the location setter has already done the
            /// validation.
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
            }
        }

        /// <summary>
        /// Browse for relative or full path to a memory image file
        /// </summary>
        public class BrowseImageViewModelCommand : UserViewModelCommand
        {
            /// <summary>
            /// This command is set up like the audit browse command, but its request asks for a
            /// file instead of a directory.
            /// </summary>
            public BrowseImageViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                IsManaged = false;
                IsSilent = true;
                RunAsynchronously = false;
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
                AnalysisSessionInfoViewModel vm = ViewModel as AnalysisSessionInfoViewModel;
                if (vm == null)
                {
                    return;
                }
                // As in the audit command, a non-empty string parameter skips the dialog.
                string newLocation = parameter as string;
                if (string.IsNullOrEmpty(newLocation))
                {
                    // The file request defaults to the .img extension and offers an all-files
                    // filter as a fallback. It starts from the remembered memory image location.
                    FileLocationRequestEventArgs args = new FileLocationRequestEventArgs()
                    {
                        RequestType = FileLocationRequestType.OpenFile,
                        InitialDirectory = Settings.Default.RecentMemoryImageLocation,
                        DefaultExt = ".img",
                        Filter = "Memory Images|*.img|All Files (*.*)|*.*"
                    };
                    vm.OnFileLocationRequest(args);
                    // The result is saved under the same mutex and ordering as the audit command:
                    // before Cancel is checked.
                    lock (SettingsUpgradeUtil.SettingsMutex)
                    {
                        Settings.Default.RecentMemoryImageLocation = args.FileLocation;
                        Settings.Default.Save();
                    }
                    if (args.Cancel)
                    {
                        return;
                    }
                    newLocation = args.FileLocation;
                }
                // Setting the property runs memory image validation, which accepts only a full
                // path to an existing file.
                vm.MemoryImageLocation = newLocation;
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }

        /// <summary>
        /// Browse for relative or full path to an acquisitions directory
        /// </summary>
        public class BrowseAcquisitionViewModelCommand : UserViewModelCommand
        {
            /// <summary>
            /// This command is also set up like the audit browse command and asks for a directory.
            /// </summary>
            public BrowseAcquisitionViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                IsManaged = false;
                IsSilent = true;
                RunAsynchronously = false;
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
                AnalysisSessionInfoViewModel vm = ViewModel as AnalysisSessionInfoViewModel;
                if (vm == null)
                {
                    return;
                }
                string newLocation = parameter as string;
                if (string.IsNullOrEmpty(newLocation))
                {
                    // The request starts from, and afterwards overwrites, the RecentAuditLocation
                    // setting, which the audit browse command also uses. Choosing a folder here
                    // therefore changes where the audit dialog opens next.
                    FileLocationRequestEventArgs args = new FileLocationRequestEventArgs() { RequestType = FileLocationRequestType.OpenDirectory, InitialDirectory = Settings.Default.RecentAuditLocation };
                    vm.OnFileLocationRequest(args);
                    lock (SettingsUpgradeUtil.SettingsMutex)
                    {
                        Settings.Default.RecentAuditLocation = args.FileLocation;
                        Settings.Default.Save();
                    }
                    if (args.Cancel)
                    {
                        return;
                    }
                    newLocation = args.FileLocation;
                }
                // Setting the property runs acquisition validation, which requires a full path to
                // an existing directory.
                vm.AcquisitionLocation = newLocation;
            }

            /// <summary>
            /// Nothing to finish after completion; the location setter has already done the
            /// validation.
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
            }
        }
    }
}
