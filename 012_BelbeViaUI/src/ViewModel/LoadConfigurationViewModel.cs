/*
 * Drives a wizard that sets up either a collector package or an analysis session, with the steps
 * and checks chosen by the current mode. Setting Mode runs OnModeChanged, which loads a
 * preconfigured script and the page texts and moves State. Setting State runs OnStateChanged,
 * which sets the Ok, Next and Previous flags and, for the IOC collector, rebuilds the script from
 * the selected indicators. The path properties pass through the overridden OnPropertyChanged into
 * OnAuditLocationChanged, which checks them on disk and records a message, and then into
 * CheckValidConfiguration, which sets the IsConfigurationValid flag that the navigation commands
 * read. The nested command classes ask the view for a file or folder, store the choice in user
 * settings under a shared lock, and set the matching path property.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using BelbeVia.UI.ViewModel.Properties;
using System.Collections.Generic;
using BelbeVia.Core;


namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Most properties follow one pattern: compare with the field, raise the changing notification,
    /// store the value, raise the changed notification. The OnPropertyChanged override then adds
    /// the side effects, so setting a property can revalidate the wizard or move it to another
    /// step.
    /// </summary>
    public class LoadConfigurationViewModel : UserViewModel
    {
        #region Constructors

        /// <summary>
        /// The two child view models are created before Mode is assigned, so OnModeChanged can load
        /// scripts into them and pass the mode to the indicator view. Assigning Mode last runs the
        /// mode setup only when the given value differs from the field's current value.
        /// </summary>
        public LoadConfigurationViewModel(LoadConfigurationMode mode)
        {
            SupportsFileLocationRequesting = true;
            SupportsDisplayDialogRequesting = true;
            ScriptViewModel = new ScriptEditorViewModel();
            IndicatorValidationViewModel = new IndicatorValidationsViewModel();
            // Keeps IOCDirectoryLocations in step with the indicators ticked in the child view,
            // and revalidates the follow-up IOC mode whenever its selection changes.
            IndicatorValidationViewModel.PropertyChanged += IndicatorValidationViewModel_PropertyChanged;
            // Runs while Mode still holds its field default. Setting Location here already
            // renumbers FolderName and runs the path checks, and the mode setup that follows
            // checks them again.
            CreateSuggestedAnalysisLocation();
            Mode = mode;
        }

        /// <summary>
        /// Picks the starting parent folder for the analysis session: the folder last used, if it
        /// still exists, or else the user's documents folder. The result is kept only if it is an
        /// absolute path and is null otherwise.
        /// </summary>
        private void CreateSuggestedAnalysisLocation()
        {
            string suggestedDir = String.Empty;
            if (!String.IsNullOrEmpty(Settings.Default.RecentAnalysisSessionLocation))
            {
                suggestedDir = Settings.Default.RecentAnalysisSessionLocation;
            }
            // A remembered folder that was deleted or renamed fails Directory.Exists, so the
            // documents folder is used instead of a path that is gone.
            if (String.IsNullOrEmpty(suggestedDir) || !Directory.Exists(suggestedDir))
            {
                // GetFolderPath can return an empty string when the special folder is not
                // available. The next check turns that case into a null suggestion.
                suggestedDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            // A relative or empty path is dropped, because the session checks later reject
            // relative paths.
            if (!String.IsNullOrEmpty(suggestedDir) && Path.IsPathRooted(suggestedDir))
            {
                SuggestedLocation = suggestedDir;
            }
            else
            {
                SuggestedLocation = null;
            }
            // Assigning Location raises the Location change, which gives FolderName the next free
            // numbered name under this folder.
            Location = SuggestedLocation;
        }

        /// <summary>
        /// Returns the template followed by one more than the highest number found after the
        /// template in the names of existing subfolders. For example, with AnalysisSession1,
        /// AnalysisSession3 and AnalysisSessionOld present, the highest number is 3 and the result
        /// is AnalysisSession4. If path is missing or has no matching folders, the result is
        /// AnalysisSession1.
        /// </summary>
        private string GetNextFolderName(string path, string folderTemplateName)
        {
            int maxFolderNumber = 0;

            if (Directory.Exists(path))
            {
                // The wildcard matches only subfolders whose names start with the template. Files
                // are not enumerated, so a session file does not count toward the number.
                var folders = Directory.EnumerateDirectories(path, folderTemplateName + '*');
                foreach (var folder in folders)
                {
                    var folderInfo = new DirectoryInfo(folder);
                    var name = folderInfo.Name;
                    int number;
                    // The part of the name after the template must parse as an integer. A folder
                    // named exactly after the template leaves an empty suffix, and a suffix such
                    // as Old does not parse, so both are skipped.
                    if (Int32.TryParse(name.Substring(folderTemplateName.Length), out number))
                    {
                        // Only the largest number counts, so gaps are not reused. With folders 1
                        // and 3, the next name is 4, not 2.
                        if (maxFolderNumber < number)
                        {
                            maxFolderNumber = number;
                        }
                    }
                }
            }
            // The number is appended with no separator, matching the way the suffix is read back
            // by Substring above.
            return String.Format("{0}{1}", folderTemplateName, maxFolderNumber + 1);
        }

        /// <summary>
        /// The name prefix shared by automatically numbered session folders. The Location handler
        /// treats any FolderName that starts with it, in any letter case, as automatic and replaces
        /// it.
        /// </summary>
        private const string folderTemplate = "AnalysisSession";
        /// <summary>
        /// Starts as the bare template with no number, until the first Location change numbers it.
        /// </summary>
        private string folderName = folderTemplate;

        /// <summary>
        /// The ticked indicators are what the wizard hands back (IOCDirectoryLocations). Only the
        /// IOC follow-up mode revalidates on a selection change, because its validity depends on
        /// HasSelection alone.
        /// </summary>
        void IndicatorValidationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the HasSelection notification is acted on. Any other property name from the
            // indicator view is ignored.
            switch (e.PropertyName)
            {
                case "HasSelection":
                    // Replaces the whole list with a fresh copy of the current selection each
                    // time, rather than updating the list in place.
                    IOCDirectoryLocations = IndicatorValidationViewModel.GetSelectedIndicators();
                    if (Mode == LoadConfigurationMode.FollowUpIOC)
                    {
                        CheckValidConfiguration();
                    }
                    break;
            }
        }

        #endregion Constructors

        #region ScriptViewModel

        private ScriptEditorViewModel scriptViewModel;

        /// <summary>
        /// Holds the script shown and edited on the confirmation page. OnModeChanged and
        /// CreateScriptCommand replace its Script and BaseScript as the mode or the indicator
        /// selection changes.
        /// </summary>
        public ScriptEditorViewModel ScriptViewModel
        {
            get
            {
                return scriptViewModel;
            }
            set
            {
                if (value != scriptViewModel)
                {
                    OnPropertyChanging("ScriptViewModel");
                    scriptViewModel = value;
                    OnPropertyChanged("ScriptViewModel");
                }
            }
        }

        #endregion ScriptViewModel

        #region IndicatorValidationViewModel

        private IndicatorValidationsViewModel indicatorValidationViewModel;

        /// <summary>
        /// The child view that lists indicators and their selection. This class reads HasSelection,
        /// the selected indicators and the selected search terms from it, and passes it the mode,
        /// the audit folder and the IOC folder.
        /// </summary>
        public IndicatorValidationsViewModel IndicatorValidationViewModel
        {
            get
            {
                return indicatorValidationViewModel;
            }
            set
            {
                if (value != indicatorValidationViewModel)
                {
                    OnPropertyChanging("IndicatorValidationModel");
                    indicatorValidationViewModel = value;
                    OnPropertyChanged("IndicatorValidationModel");
                }
            }
        }

        #endregion IndicatorValidationViewModel

        #region State

        private LoadConfigurationState state;

        /// <summary>
        /// The current wizard step. A change runs OnStateChanged through the OnPropertyChanged
        /// override. Both the mode setup and the navigation command move the wizard by setting this
        /// property.
        /// </summary>
        public LoadConfigurationState State
        {
            get
            {
                return state;
            }
            set
            {
                if (value != state)
                {
                    OnPropertyChanging("State");
                    state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Recomputes the step-dependent state after every State change: the script for the IOC
        /// collector, the validity flag, and which navigation buttons are shown.
        /// </summary>
        protected virtual void OnStateChanged()
        {
            // The IOC collector's script is built from indicators only when the confirmation page
            // is entered. This means it reflects the selection made on the IOC page just before.
            if (Mode == LoadConfigurationMode.IOCCollector && State == LoadConfigurationState.ConfirmConfiguration)
            {
                CreateScript();
            }

            // Validity has to be recomputed here because CheckValidConfiguration adds destination
            // checks only in the confirmation state.
            CheckValidConfiguration();

            // Ok replaces Next on the last step. For example, the follow-up IOC mode has no
            // confirmation page, so its IOC selection page already shows Ok, and Next is hidden.
            ShowOk = State == LoadConfigurationState.ConfirmConfiguration
                || (Mode == LoadConfigurationMode.FollowUpIOC && State == LoadConfigurationState.IOCSelection);
            ShowNext = !ShowOk;
            // Previous is hidden on the first page and in the three modes that open straight on
            // confirmation, since those have no earlier page. For example, the Standard Collector
            // in confirmation shows Ok but not Previous, while the IOC Collector in confirmation
            // shows both.
            ShowPrevious = State != LoadConfigurationState.IOCSelection &&
                Mode != LoadConfigurationMode.StandardCollector &&
                Mode != LoadConfigurationMode.ComprehensiveCollector &&
                Mode != LoadConfigurationMode.AnalyzeLocalAudit;
        }

        #endregion State

        #region Mode

        private LoadConfigurationMode mode;

        public LoadConfigurationMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                if (value != mode)
                {
                    OnPropertyChanging("Mode");
                    mode = value;
                    OnPropertyChanged("Mode");
                }
            }
        }

        /// <summary>
        /// Sets up the wizard for the chosen mode: the script, the page texts, the UAC flag and the
        /// first State. It then passes the mode to the indicator view and revalidates.
        /// </summary>
        protected virtual void OnModeChanged()
        {
            switch (Mode)
            {
                case LoadConfigurationMode.StandardCollector:
                    {
                        // A view model may have been set to null from outside, so each case that
                        // needs a script recreates the editor first.
                        if (ScriptViewModel == null)
                            ScriptViewModel = new ScriptEditorViewModel();
                        // Starts from the standard preconfigured script. FromImage is cleared
                        // because this collector reads a live system and not a memory image.
                        ScriptViewModel.Script = AuditScript.GetPreconfiguredScriptByType(AuditScriptType.StandardScript);
                        ScriptViewModel.Script.FromImage = false;
                        ConfirmationTitle = "You have chosen to create a Standard Collector";
                        ConfirmationInstructions = "The standard collector will collect the data necessary to perform a Redline Analysis focused on memory based audits.  Note: this will not enable the options for the full range of data that Redline is capable of collecting, reducing the effectiveness of many Indicators of Compromise.";
                        // Collector modes with a fixed script skip IOC selection and open on
                        // confirmation. Setting State here runs OnStateChanged, which sets the
                        // buttons.
                        State = LoadConfigurationState.ConfirmConfiguration;
                        break;
                    }
                case LoadConfigurationMode.ComprehensiveCollector:
                    {
                        if (ScriptViewModel == null)
                            ScriptViewModel = new ScriptEditorViewModel();
                        ScriptViewModel.Script = AuditScript.GetPreconfiguredScriptByType(AuditScriptType.CompleteScript);
                        ScriptViewModel.Script.FromImage = false;
                        ConfirmationTitle = "You have chosen to create a Comprehensive Collector";
                        ConfirmationInstructions = "The comprehensive collector will gather most of the data Redline is capable of collecting.  Note: this will not collect strings which can be manually enabled by choosing to edit the script below.";
                        State = LoadConfigurationState.ConfirmConfiguration;
                        break;
                    }
                case LoadConfigurationMode.IOCCollector:
                    // Setting UseIocs also runs the IOC folder checks through OnPropertyChanged,
                    // before State moves to IOC selection.
                    UseIocs = true;
                    ConfirmationTitle = "You have chosen to create an IOC based Collector";
                    ConfirmationInstructions = "The IOC based collector will gather only the data necessary to identify the specified Indicators of Compromise (IOCs).";
                    State = LoadConfigurationState.IOCSelection;
                    break;
                case LoadConfigurationMode.FollowUpIOC:
                    UseIocs = true;
                    // The follow-up mode changes State before NeedsUAC and the instructions, so
                    // OnStateChanged runs before those two values are updated.
                    State = LoadConfigurationState.IOCSelection;
                    // NeedsUAC is set to true only in this mode and in local analysis. No code in
                    // this class ever sets it back to false.
                    NeedsUAC = true;
                    ConfigurationInstructions = "Indicators of Compromise are forensic artifacts left behind by an intrusion. An IOC file describes these artifacts using the OpenIOC format. When configuring an audit, Redline verifies that the correct data exists, or will be acquired, so that these artifacts can be identified.\n\nNote that IOC sets may be run against an audit after collection and analysis. Redline will issue a warning if an IOC is selected which requires data that was not collected in the original audit.";
                    break;
                case LoadConfigurationMode.AnalyzeLocalAudit:
                    if (ScriptViewModel == null)
                        ScriptViewModel = new ScriptEditorViewModel();
                    ScriptViewModel.Script = AuditScript.GetPreconfiguredScriptByType(AuditScriptType.StandardScript);
                    ScriptViewModel.Script.FromImage = false;
                    ConfirmationTitle = "You have chosen to analyze your Local Computer";
                    ConfirmationInstructions = "This will collect the data necessary to perform a Redline Analysis from this computer.  This mode should only be utilized for familiarizing yourself with Redline's analysis capabilities.  For a real investigation, you should use of one of the Collector options.";
                    // The null-coalescing fallback gives an empty text if IOCDescription is null.
                    // The field is initialised with text, so as written the description itself is
                    // used.
                    ConfigurationInstructions = IOCDescription ?? "";
                    NeedsUAC = true;
                    State = LoadConfigurationState.ConfirmConfiguration;
                    break;
                case LoadConfigurationMode.AnalyzeImage:
                    if (ScriptViewModel == null)
                        ScriptViewModel = new ScriptEditorViewModel();
                    ScriptViewModel.Script = AuditScript.GetPreconfiguredScriptByType(AuditScriptType.StandardScript);
                    // The image modes flag the script as reading from a memory image. The image
                    // path is copied into the script later by OnAuditLocationChanged.
                    ScriptViewModel.Script.FromImage = true;
                    ScriptViewModel.Script.RedlineOnly = true;
                    ConfirmationTitle = "You have chosen to analyze a Saved Memory Image File";
                    ConfirmationInstructions = "This will collect available data from a Saved Memory Image file and analyze it";
                    ConfigurationInstructions = "Select the memory image captured. Redline will analyze this image to aid in navigation and to assist in the identification of potential issues. Redline can also search for Indicators of Compromise (described below) at this time. If you wish to search for Indicators of Compromise (IOCs) at a later time, this option can be found under the IOC reports tab.\n\n" + IOCDescription;

                    State = LoadConfigurationState.IOCSelection;
                    break;
                // This mode leaves the script editor untouched and relies on the audit folder that
                // LocateAuditCommand supplies.
                case LoadConfigurationMode.AnalyzeAuditDirectory:
                    ConfirmationTitle = "You have chosen to analyze data you have collected";
                    ConfirmationInstructions = "This will import and analyze the data you may have collected using Redline Collector Package.  You may also use this option to import and analyze data which you have exported from Quarizo Intelligent Response.";
                    ConfigurationInstructions = "Select the location of your audit data folder produced by your data collector. Redline will analyze this data to aid in navigation and to assist in the identification of potential issues. Redline can also search for Indicators of Compromise (described below) at this time. If you wish to search for Indicators of Compromise (IOCs) at a later time, this option can be found under the IOC reports tab.\n\n" + IOCDescription;

                    State = LoadConfigurationState.IOCSelection;
                    break;
                // A folder given on the command line is the audit already, so only the session
                // location is asked for: the wizard starts on confirmation.
                case LoadConfigurationMode.AnalyzeAuditDirectoryFromCmdLine:
                    {
                        State = LoadConfigurationState.ConfirmConfiguration;
                        break;
                    }
            }
            // The indicator view gets the mode only after State has been set. Code run by the
            // State change therefore still sees the old mode there.
            if (IndicatorValidationViewModel != null)
            {
                IndicatorValidationViewModel.Mode = Mode;
            }
            // Revalidates here as well, because setting State to the value it already holds does
            // not raise a change, and then OnStateChanged would not run.
            CheckValidConfiguration();
        }

        #endregion Mode

        #region LocateLocalImage

        #region ImageLocation

        private string imageLocation;

        /// <summary>
        /// The path of the memory image used in the image mode. Setting it runs
        /// OnAuditLocationChanged, which requires an absolute path to an existing file and copies
        /// it into the script.
        /// </summary>
        public string ImageLocation
        {
            get
            {
                return imageLocation;
            }
            set
            {
                if (value != imageLocation)
                {
                    OnPropertyChanging("ImageLocation");
                    imageLocation = value;
                    OnPropertyChanged("ImageLocation");
                }
            }
        }

        #endregion ImageLocation

        #region LocateLocalImageCommand

        private LocateLocalImageViewModelCommand locateLocalImageCommand;

        /// <summary>
        /// The command is created on first access and then reused, so bindings share one instance.
        /// This pattern repeats for every command property below.
        /// </summary>
        public LocateLocalImageViewModelCommand LocateLocalImageCommand
        {
            get
            {
                if (locateLocalImageCommand == null)
                {
                    locateLocalImageCommand = new LocateLocalImageViewModelCommand(this);
                }
                return locateLocalImageCommand;
            }
        }

        /// <summary>
        /// Chooses the memory image file. It takes a path from the command parameter, or asks the
        /// view for one through a file request, and stores the result in ImageLocation.
        /// </summary>
        public class LocateLocalImageViewModelCommand : UserViewModelCommand
        {
            public LocateLocalImageViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                // Configured to run synchronously, so ImageLocation is set before Execute returns.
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

                // Has no effect when the command is attached to a view model of another type.
                if (!(ViewModel is LoadConfigurationViewModel model))
                {
                    return;
                }
                // A non-empty string parameter is used as the path as it is, and no dialog is
                // shown or setting saved. Null, empty or non-string parameters open the request.
                String filePath = parameter as String;
                if (String.IsNullOrEmpty(filePath))
                {
                    var args = new FileLocationRequestEventArgs
                    {
                        RequestType = FileLocationRequestType.OpenFile,
                        InitialDirectory = Settings.Default.RecentMemoryImageLocation,
                        DefaultExt = ".img",
                        Filter = "Memory Images|*.img|All Files (*.*)|*.*"
                    };
                    // The request goes out through the view model, and the code then reads Cancel
                    // and FileLocation back from the same args object.
                    model.OnFileLocationRequest(args);

                    // A cancelled request returns before anything is saved, so the remembered
                    // folder and ImageLocation stay as they were.
                    if (args.Cancel)
                        return;
                    // Writes to the shared settings object are serialised on the common settings
                    // mutex, which the other commands in this class also use.
                    lock (SettingsUpgradeUtil.SettingsMutex)
                    {
                        Settings.Default.RecentMemoryImageLocation = args.FileLocation;
                        Settings.Default.Save();
                    }
                    filePath = args.FileLocation;
                }

                // Setting the path runs the image checks and revalidation through
                // OnPropertyChanged.
                model.ImageLocation = filePath;
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }

        #endregion LocateLocalImageCommand

        #endregion LocateLocalImage

        #region LocateAnalysis

        #region SuggestedLocation

        private string suggestedLocation;

        /// <summary>
        /// The starting folder offered when choosing the session location. It is computed once, in
        /// the constructor, from the remembered setting or the documents folder.
        /// </summary>
        public string SuggestedLocation
        {
            get
            {
                return suggestedLocation;
            }
            set
            {
                if (value != suggestedLocation)
                {
                    OnPropertyChanging("SuggestedLocation");
                    suggestedLocation = value;
                    OnPropertyChanged("SuggestedLocation");
                }
            }
        }

        #endregion SuggestedLocation

        #region AnalysisLocation

        private string analysisLocation;

        /// <summary>
        /// Builds the full path of the session file from the parent folder, the session folder and
        /// the file name. For example, Location D:\Sessions with FolderName AnalysisSession4 gives
        /// D:\Sessions\AnalysisSession4\AnalysisSession4.mans. It is null while Location is null or
        /// empty.
        /// </summary>
        public string AnalysisLocation
        {
            get
            {
                string analysisSessionFullName = null;
                if (!String.IsNullOrEmpty(Location))
                {
                    analysisSessionFullName = Path.Combine(Location, FolderName, FileName);
                }
                return analysisSessionFullName;
            }
        }

        #endregion AnalysisLocation

        #region FileName

        private const string analysisSessionExtension = ".mans";

        /// <summary>
        /// The session file is named after its folder. FolderName AnalysisSession4 gives
        /// AnalysisSession4.mans.
        /// </summary>
        public string FileName
        {
            get
            {
                return FolderName + analysisSessionExtension; 
            }
        }

        #endregion FileName

        #region FolderName

        /// <summary>
        /// The name of the session subfolder. A change runs the path checks, and a change of
        /// Location renames it if it still begins with the automatic prefix.
        /// </summary>
        public string FolderName
        {
            get
            {
                return folderName;
            }
            set
            {
                if (value != folderName)
                {
                    OnPropertyChanging("FolderName");
                    folderName = value;
                    OnPropertyChanged("FolderName");
                }
            }
        }

        #endregion FolderName

        #region Location

        private string location;

        /// <summary>
        /// The parent folder for the analysis session. A change renumbers an automatic FolderName
        /// and revalidates, and the backward navigation clears it when the paths are invalid.
        /// </summary>
        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                if (value != location)
                {
                    OnPropertyChanging("Location");
                    location = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        #endregion Location

        #region LocateAnalysisCommand

        private LocateAnalysisViewModelCommand locateAnalysisCommand;

        public LocateAnalysisViewModelCommand LocateAnalysisCommand
        {
            get
            {
                if (locateAnalysisCommand == null)
                {
                    locateAnalysisCommand = new LocateAnalysisViewModelCommand(this);
                }
                return locateAnalysisCommand;
            }
        }

        /// <summary>
        /// Chooses the parent folder of the analysis session and starts the folder request at
        /// SuggestedLocation.
        /// </summary>
        public class LocateAnalysisViewModelCommand : UserViewModelCommand
        {
            public LocateAnalysisViewModelCommand(UserViewModel viewModel)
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

                if (!(ViewModel is LoadConfigurationViewModel model))
                {
                    return;
                }
                String directory = parameter as String;
                if (String.IsNullOrEmpty(directory))
                {
                    var args = new FileLocationRequestEventArgs
                    {
                        RequestType = FileLocationRequestType.OpenDirectory,
                        InitialDirectory = model.SuggestedLocation
                    };
                    model.OnFileLocationRequest(args);

                    if (args.Cancel)
                        return;
                    lock (SettingsUpgradeUtil.SettingsMutex)
                    {
                        // Saves the chosen folder so that the next wizard offers it as
                        // SuggestedLocation.
                        Settings.Default.RecentAnalysisSessionLocation = args.FileLocation;
                        Settings.Default.Save();
                    }
                    directory = args.FileLocation;
                }

                // Setting Location renames an automatic FolderName to the next free number in the
                // new folder and revalidates.
                model.Location = directory;
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }

        #endregion LocateAnalysisCommand

        #endregion LocateAnalysis

        #region LocateAudit

        #region AuditLocation

        private string auditLocation;

        /// <summary>
        /// The folder of collected audit data used in the audit folder mode. OnAuditLocationChanged
        /// requires it to be absolute, to exist and to hold at least one entry, and then passes it
        /// to the indicator view.
        /// </summary>
        public string AuditLocation
        {
            get
            {
                return auditLocation;
            }
            set
            {
                if (value != auditLocation)
                {
                    OnPropertyChanging("AuditLocation");
                    auditLocation = value;
                    OnPropertyChanged("AuditLocation");
                }
            }
        }

        #endregion AuditLocation

        #region AuditHandling

        /// <summary>
        /// Starts from the value stored in user settings, and every change is written back by
        /// OnAuditHandlingChanged.
        /// </summary>
        private BelbeVia.Data.AuditData.SourceAuditHandlingMethod auditHandling = Settings.Default.AuditHandling;

        public BelbeVia.Data.AuditData.SourceAuditHandlingMethod AuditHandling
        {
            get
            {
                return auditHandling;
            }
            set
            {
                if (value != auditHandling)
                {
                    OnPropertyChanging("AuditHandling");
                    auditHandling = value;
                    OnPropertyChanged("AuditHandling");
                }
            }
        }

        /// <summary>
        /// Persists the audit handling choice as soon as it changes, under the shared settings
        /// lock.
        /// </summary>
        protected virtual void OnAuditHandlingChanged()
        {
            lock (SettingsUpgradeUtil.SettingsMutex)
            {
                Settings.Default.AuditHandling = AuditHandling;
                Settings.Default.Save();
            }
        }

        #endregion AuditHandling

        #region ShowAdvanced

        private bool showAdvanced = false;

        public bool ShowAdvanced
        {
            get
            {
                return showAdvanced;
            }
            set
            {
                if (value != showAdvanced)
                {
                    OnPropertyChanging("ShowAdvanced");
                    showAdvanced = value;
                    OnPropertyChanged("ShowAdvanced");
                }
            }
        }

        #endregion ShowAdvanced

        #region LocateAuditCommand

        private LocateAuditViewModelCommand locateAuditCommand;

        public LocateAuditViewModelCommand LocateAuditCommand
        {
            get
            {
                if (locateAuditCommand == null)
                {
                    locateAuditCommand = new LocateAuditViewModelCommand(this);
                }
                return locateAuditCommand;
            }
        }

        /// <summary>
        /// Chooses the folder of collected audit data, starting the request at the remembered audit
        /// folder.
        /// </summary>
        public class LocateAuditViewModelCommand : UserViewModelCommand
        {
            public LocateAuditViewModelCommand(UserViewModel viewModel)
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

                if (!(ViewModel is LoadConfigurationViewModel model))
                {
                    return;
                }
                String directory = parameter as String;
                if (String.IsNullOrEmpty(directory))
                {
                    var args = new FileLocationRequestEventArgs
                    {
                        RequestType = FileLocationRequestType.OpenDirectory,
                        InitialDirectory = Settings.Default.RecentAuditLocation
                    };
                    model.OnFileLocationRequest(args);
                    lock (SettingsUpgradeUtil.SettingsMutex)
                    {
                        Settings.Default.RecentAuditLocation = args.FileLocation;
                        Settings.Default.Save();
                    }
                    if (args.Cancel)
                        return;

                    directory = args.FileLocation;
                }

                // Setting AuditLocation runs the audit folder checks and passes the folder to the
                // indicator view.
                model.AuditLocation = directory;
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }

        #endregion LocateAuditCommand

        #endregion LocateAudit

        #region LocatePortable

        #region PortableLocation

        private string portableLocation;

        /// <summary>
        /// The output folder for a collector package. In the collector modes it must be an absolute
        /// path and, if it already exists, it must be empty.
        /// </summary>
        public string PortableLocation
        {
            get
            {
                return portableLocation;
            }
            set
            {
                if (value != portableLocation)
                {
                    OnPropertyChanging("PortableLocation");
                    portableLocation = value;
                    OnPropertyChanged("PortableLocation");
                }
            }
        }

        #endregion PortableLocation

        #region LocatePortableCommand

        private LocatePortableViewModelCommand locatePortableCommand;

        public LocatePortableViewModelCommand LocatePortableCommand
        {
            get
            {
                if (locatePortableCommand == null)
                {
                    locatePortableCommand = new LocatePortableViewModelCommand(this);
                }
                return locatePortableCommand;
            }
        }

        /// <summary>
        /// Chooses the collector output folder, starting the request at the remembered output
        /// folder.
        /// </summary>
        public class LocatePortableViewModelCommand : UserViewModelCommand
        {
            public LocatePortableViewModelCommand(UserViewModel viewModel)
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

                if (!(ViewModel is LoadConfigurationViewModel model))
                {
                    return;
                }
                String directory = parameter as String;
                if (String.IsNullOrEmpty(directory))
                {
                    var args = new FileLocationRequestEventArgs
                    {
                        RequestType = FileLocationRequestType.OpenDirectory,
                        InitialDirectory = Settings.Default.RecentPortableLocation
                    };
                    model.OnFileLocationRequest(args);
                    lock (SettingsUpgradeUtil.SettingsMutex)
                    {
                        Settings.Default.RecentPortableLocation = args.FileLocation;
                        Settings.Default.Save();
                    }
                    if (args.Cancel)
                        return;

                    directory = args.FileLocation;
                }

                // Setting PortableLocation runs the empty-folder check and revalidation through
                // OnPropertyChanged.
                model.PortableLocation = directory;
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }

        #endregion LocatePortableCommand

        #endregion LocatePortable

        #region LocateIocDirectory

        #region UseIocs

        private bool useIocs;

        /// <summary>
        /// Whether indicators take part in the configuration. A change runs the IOC folder checks,
        /// and when it is set, the Next command also requires an indicator selection.
        /// </summary>
        public bool UseIocs
        {
            get
            {
                return useIocs;
            }
            set
            {
                if (value != useIocs)
                {
                    OnPropertyChanging("UseIocs");
                    useIocs = value;
                    OnPropertyChanged("UseIocs");
                }
            }
        }

        #endregion UseIocs

        #region IOCDirectoryLocation

        private string iocDirectoryLocation;

        /// <summary>
        /// The folder of indicator files. When UseIocs is set, it must be absolute, exist and
        /// contain at least one .ioc file at its top level. It is passed to the indicator view
        /// after every check, whether or not the check passed.
        /// </summary>
        public string IOCDirectoryLocation
        {
            get
            {
                return iocDirectoryLocation;
            }
            set
            {
                if (value != iocDirectoryLocation)
                {
                    OnPropertyChanging("IOCDirectoryLocation");
                    iocDirectoryLocation = value;
                    OnPropertyChanged("IOCDirectoryLocation");
                }
            }
        }

        #endregion IOCDirectoryLocation

        #region IOCDirectoryLocations

        private List<String> iocDirectoryLocations;

        /// <summary>
        /// The indicators currently ticked in the indicator view. The HasSelection handler replaces
        /// it each time the selection changes.
        /// </summary>
        public List<String> IOCDirectoryLocations
        {
            get
            {
                return iocDirectoryLocations;
            }
            set
            {
                if (value != iocDirectoryLocations)
                {
                    OnPropertyChanging("IOCDirectoryLocations");
                    iocDirectoryLocations = value;
                    OnPropertyChanged("IOCDirectoryLocations");
                }
            }
        }

        #endregion IOCDirectoryLocations

        #region LocateIocDirectoryCommand

        private LocateIocDirectoryViewModelCommand locateIocDirectoryCommand;

        public LocateIocDirectoryViewModelCommand LocateIocDirectoryCommand
        {
            get
            {
                if (locateIocDirectoryCommand == null)
                {
                    locateIocDirectoryCommand = new LocateIocDirectoryViewModelCommand(this);
                }
                return locateIocDirectoryCommand;
            }
        }

        /// <summary>
        /// Chooses the folder of indicator files, starting the request at the remembered indicator
        /// folder.
        /// </summary>
        public class LocateIocDirectoryViewModelCommand : UserViewModelCommand
        {
            public LocateIocDirectoryViewModelCommand(UserViewModel viewModel)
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

                if (!(ViewModel is LoadConfigurationViewModel model))
                {
                    return;
                }
                String directory = parameter as String;
                if (String.IsNullOrEmpty(directory))
                {
                    var args = new FileLocationRequestEventArgs
                    {
                        RequestType = FileLocationRequestType.OpenDirectory,
                        InitialDirectory = Settings.Default.RecentIocLocation
                    };
                    model.OnFileLocationRequest(args);
                    lock (SettingsUpgradeUtil.SettingsMutex)
                    {
                        Settings.Default.RecentIocLocation = args.FileLocation;
                        Settings.Default.Save();
                    }
                    if (args.Cancel)
                        return;

                    directory = args.FileLocation;
                }

                // UseIocs is set before the folder so that the checks run by the folder change
                // already include the IOC folder rules.
                model.UseIocs = true;
                model.IOCDirectoryLocation = directory;
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }

        #endregion LocateIocDirectoryCommand

        #endregion LocateIocDirectory

        #region CreateScript

        /// <summary>
        /// Runs the script command only when its CanExecute allows it, so a missing data factory or
        /// child view model leaves the current script in place.
        /// </summary>
        protected virtual void CreateScript()
        {
            if (CreateScriptCommand.CanExecute(null))
            {
                CreateScriptCommand.Execute(null);
            }
        }

        #region CreateScriptCommand

        private CreateScriptViewModelCommand createScriptCommand;

        public CreateScriptViewModelCommand CreateScriptCommand
        {
            get
            {
                if (createScriptCommand == null)
                {
                    createScriptCommand = new CreateScriptViewModelCommand(this);
                }
                return createScriptCommand;
            }
        }

        public class CreateScriptViewModelCommand : UserViewModelCommand
        {
            public CreateScriptViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                IsManaged = false;
                IsSilent = true;
                RunAsynchronously = false;
            }

            public override bool CanExecute(object parameter)
            {
                // The command needs a data factory from the manager and both child view models. If
                // any is missing, it cannot run.
                if (!(ViewModel is LoadConfigurationViewModel model) ||
                    model.Manager.DataFactory == null ||
                    model.IndicatorValidationViewModel == null ||
                    model.ScriptViewModel == null
                    )
                {
                    return false;
                }

                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {

                // The same checks are repeated because Execute can be called without asking
                // CanExecute first.
                if (!(ViewModel is LoadConfigurationViewModel model) ||
                    model.Manager.DataFactory == null ||
                    model.IndicatorValidationViewModel == null ||
                    model.ScriptViewModel == null)
                {
                    return;
                }
                var utility = model.Manager.DataFactory.GetDataUtility();
                // Reads both the search terms and the indicators from the current selection in the
                // indicator view.
                List<String> searchTerms = model.IndicatorValidationViewModel.GetSelectedSearchTerms();
                var indicators = model.IndicatorValidationViewModel.GetSelectedIndicators();
                // A null or empty selection falls through to the standard script, so the IOC
                // collector still gets a usable script when no indicator is ticked.
                if (indicators != null && indicators.Count > 0)
                {
                    // The utility is given the indicators first, and then two scripts are built
                    // from it, each starting from the empty preconfigured script.
                    utility.InitializeIndicators(indicators.ToArray());
                    // BaseScript is built from the selected search terms, while Script, set next,
                    // is built from the indicators themselves.
                    model.ScriptViewModel.BaseScript = utility.CreateScriptAdapterFromIndicatorTerms(
                        searchTerms, AuditScript.GetPreconfiguredScriptByType(AuditScriptType.EmptyScript) as AuditScript);
                    model.ScriptViewModel.Script = utility.CreateScriptAdapterFromIndicators(indicators,
                        false,
                        AuditScript.GetPreconfiguredScriptByType(AuditScriptType.EmptyScript) as AuditScript);
                    // Tells the editor that the script came from indicators, and the else branch
                    // below clears the flag again.
                    model.ScriptViewModel.UseIocs = true;
                }
                else
                {
                    // Clears the indicator-based base script, so nothing from an earlier selection
                    // remains.
                    model.ScriptViewModel.BaseScript = null;
                    model.ScriptViewModel.Script = AuditScript.GetPreconfiguredScriptByType(AuditScriptType.StandardScript);
                    model.ScriptViewModel.UseIocs = false;
                }
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }

        #endregion CreateScriptCommand

        #endregion CreateScript

        #region ConfigurationInstructions

        /// <summary>
        /// The description of indicators that the audit folder, image and local analysis modes add
        /// to their instructions. The image and audit folder modes place it after a blank line.
        /// </summary>
        private string IOCDescription = "Indicators of Compromise:\n\nIndicators of Compromise are forensic artifacts left behind by an intrusion. An IOC file describes these artifacts using the OpenIOC format. When configuring an audit, Redline verifies that the correct data exists, or will be acquired, so that these artifacts can be identified.\n\nNote that IOC sets may be run against an audit after collection and analysis. Redline will issue a warning if an IOC is selected which requires data that was not collected in the original audit.";

        /// <summary>
        /// The initial instructions are the same text as IOCDescription without its heading line.
        /// </summary>
        private string configurationInstructions = "Indicators of Compromise are forensic artifacts left behind by an intrusion. An IOC file describes these artifacts using the OpenIOC format. When configuring an audit, Redline verifies that the correct data exists, or will be acquired, so that these artifacts can be identified.\n\nNote that IOC sets may be run against an audit after collection and analysis. Redline will issue a warning if an IOC is selected which requires data that was not collected in the original audit.";

        public string ConfigurationInstructions
        {
            get
            {
                return configurationInstructions;
            }
            set
            {
                if (value != configurationInstructions)
                {
                    OnPropertyChanging("ConfigurationInstructions");
                    configurationInstructions = value;
                    OnPropertyChanged("ConfigurationInstructions");
                }
            }
        }

        #endregion ConfigurationInstructions

        #region ConfigurationException

        private string configurationException;

        /// <summary>
        /// The message of the last failed path check, shown to the user. It is cleared at the start
        /// of each check run and is null when every check passed.
        /// </summary>
        public string ConfigurationException
        {
            get
            {
                return configurationException;
            }
            set
            {
                if (value != configurationException)
                {
                    OnPropertyChanging("ConfigurationException");
                    configurationException = value;
                    OnPropertyChanged("ConfigurationException");
                }
            }
        }

        #endregion ConfigurationException

        #region IsConfigurationValid

        /// <summary>
        /// Starts as true and is recomputed by CheckValidConfiguration. The Next command is
        /// disabled while it is false.
        /// </summary>
        private bool isConfigurationValid = true;

        public bool IsConfigurationValid
        {
            get
            {
                return isConfigurationValid;
            }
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
        /// Computes validity in two phases: the source required by the mode, and then, on the
        /// confirmation page only, the destination. Modes without a case in the first switch, such
        /// as the command-line audit folder mode, keep the value computed earlier.
        /// </summary>
        private void CheckValidConfiguration()
        {
            switch (Mode)
            {
                case LoadConfigurationMode.AnalyzeAuditDirectory:
                    // An audit folder must be chosen and must have passed the disk checks. The
                    // checks themselves are done by OnAuditLocationChanged, which sets
                    // IsLocationValid.
                    IsConfigurationValid = (String.IsNullOrEmpty(AuditLocation) == false) && IsLocationValid;
                    break;
                case LoadConfigurationMode.AnalyzeImage:
                    // File.Exists is checked again here, so an image file deleted after it was
                    // chosen makes the wizard invalid on the next revalidation.
                    IsConfigurationValid = (String.IsNullOrEmpty(ImageLocation) == false) && File.Exists(ImageLocation) && IsLocationValid;
                    break;
                case LoadConfigurationMode.AnalyzeLocalAudit:
                    // Local analysis needs only a script, which OnModeChanged loads, so its IOC
                    // page is valid without any path.
                    IsConfigurationValid = ScriptViewModel != null && ScriptViewModel.Script != null;
                    break;
                case LoadConfigurationMode.ComprehensiveCollector:
                case LoadConfigurationMode.StandardCollector:
                    // For example, the Standard Collector with PortableLocation E:\Out, an empty
                    // folder, is valid. If E:\Out holds a file, IsLocationValid is false and so is
                    // this flag.
                    IsConfigurationValid = (String.IsNullOrEmpty(PortableLocation) == false) && IsLocationValid;
                    break;
                case LoadConfigurationMode.IOCCollector:
                    // Without indicators the IOC Collector is valid on this phase, and with them
                    // it needs a checked indicator folder.
                    IsConfigurationValid = UseIocs ? ((String.IsNullOrEmpty(IOCDirectoryLocation) == false) && IsLocationValid) : true;

                    break;
                case LoadConfigurationMode.FollowUpIOC:
                    // The follow-up mode is valid exactly when at least one indicator is ticked.
                    IsConfigurationValid = IndicatorValidationViewModel.HasSelection;
                    break;
            }

            // The destination is checked only on the last page, so a missing session or output
            // folder does not block the first page.
            if (State == LoadConfigurationState.ConfirmConfiguration)
            {
                switch (Mode)
                {
                    case LoadConfigurationMode.AnalyzeAuditDirectory:
                    case LoadConfigurationMode.AnalyzeLocalAudit:
                    case LoadConfigurationMode.AnalyzeImage:
                        // The analysis modes also need a session path, which needs a non-empty
                        // Location.
                        IsConfigurationValid = IsConfigurationValid && (String.IsNullOrEmpty(AnalysisLocation) == false) && IsLocationValid;
                        break;
                    case LoadConfigurationMode.IOCCollector:
                    case LoadConfigurationMode.ComprehensiveCollector:
                    case LoadConfigurationMode.StandardCollector:
                        // The IOC collector also needs an output folder here, while the other two
                        // collector modes already required one in the first phase.
                        IsConfigurationValid = IsConfigurationValid && (String.IsNullOrEmpty(PortableLocation) == false) && IsLocationValid;
                        break;
                }
            }
        }

        #endregion IsConfigurationValid

        #region IsLocationValid

        private bool isLocationValid = true;

        /// <summary>
        /// The result of the last run of path checks. It is reset to true before each run and set
        /// to false when any check fails.
        /// </summary>
        public bool IsLocationValid
        {
            get
            {
                return isLocationValid;
            }
            set
            {
                if (value != isLocationValid)
                {
                    OnPropertyChanging("IsLocationValid");
                    isLocationValid = value;
                    OnPropertyChanged("IsLocationValid");
                }
            }
        }

        /// <summary>
        /// Runs all path checks for the current mode and stops at the first failure. Each check
        /// throws an ApplicationException whose message becomes ConfigurationException. Any other
        /// exception raised while reading the disk is caught the same way. The method ends by
        /// revalidating the whole configuration. DebuggerStepThrough makes the debugger step over
        /// this method.
        /// </summary>
        [DebuggerStepThrough]
        public virtual void OnAuditLocationChanged()
        {
            // Clears the previous result first, so a check that now passes removes the old
            // message.
            ConfigurationException = null;
            IsLocationValid = true;
            try
            {

                // Collector output folders may be new or empty. A folder that does not exist yet
                // passes, while an existing folder with any file or subfolder fails.
                if (Mode == LoadConfigurationMode.ComprehensiveCollector ||
                    Mode == LoadConfigurationMode.StandardCollector ||
                    Mode == LoadConfigurationMode.IOCCollector)
                {
                    if (!String.IsNullOrEmpty(PortableLocation))
                    {
                        DirectoryInfo info = new DirectoryInfo(PortableLocation);
                        if (!Path.IsPathRooted(PortableLocation))
                        {
                            throw new ApplicationException("Relative paths are not allowed, please specify a full path");
                        }
                        else if (Directory.Exists(PortableLocation) && info.GetFileSystemInfos().Count() > 0)
                        {
                            throw new ApplicationException("Please select an empty directory.");
                        }
                    }
                }

                // An audit folder must be absolute, exist and hold at least one entry, checked in
                // that order. A relative path therefore reports the relative-path message even if
                // such a folder exists.
                if (Mode == LoadConfigurationMode.AnalyzeAuditDirectory && !String.IsNullOrEmpty(AuditLocation))
                {
                    DirectoryInfo info = new DirectoryInfo(AuditLocation);
                    if (!Path.IsPathRooted(AuditLocation))
                    {
                        throw new ApplicationException("Relative paths are not allowed, please specify a full path");
                    }
                    else if (!Directory.Exists(AuditLocation))
                    {
                        throw new ApplicationException("Audit Directory does not exist");
                    }
                    else if (info.GetFileSystemInfos().Count() <= 0)
                    {
                        throw new ApplicationException("Please select a non empty directory.");
                    }

                    if (IndicatorValidationViewModel != null)
                    {
                        // The indicator view gets the audit folder only after it passes every
                        // check.
                        IndicatorValidationViewModel.AuditLocation = AuditLocation;
                    }
                }
                else if (Mode == LoadConfigurationMode.AnalyzeImage && !String.IsNullOrEmpty(ImageLocation))
                {
                    // The image checks run only when the mode is not the audit folder mode,
                    // because of the else above.
                    if (!Path.IsPathRooted(ImageLocation))
                    {
                        throw new ApplicationException("Relative paths are not allowed, please specify a full path for Image Location");
                    }
                    else if (!File.Exists(ImageLocation))
                    {
                        throw new ApplicationException("Memory Image does not exist");
                    }
                    if (ScriptViewModel != null)
                    {
                        // The script gets the image path only after the path checks pass.
                        ScriptViewModel.Script.ImageLocation = ImageLocation;
                    }
                }

                // AnalysisLocation is non-empty only when Location is set, so the session checks
                // are skipped until a parent folder is chosen.
                if (!String.IsNullOrEmpty(AnalysisLocation))
                {
                    if (Mode == LoadConfigurationMode.AnalyzeLocalAudit ||
                        Mode == LoadConfigurationMode.AnalyzeImage ||
                        mode == LoadConfigurationMode.AnalyzeAuditDirectory)
                    {
                        if (!Path.IsPathRooted(AnalysisLocation))
                        {
                            throw new ApplicationException("Relative paths are not allowed, please specify a full path for Analysis Session Location");
                        }
                        else
                        {
                            // Checks the session subfolder and not the file inside it. For
                            // example, D:\Sessions\AnalysisSession4 holding any entry is reported
                            // as an existing name, while an empty or missing folder passes.
                            string fullSession = Path.Combine(Location, FolderName);
                            if (Directory.Exists(fullSession))
                            {

                                DirectoryInfo info = new DirectoryInfo(fullSession);
                                if (info.GetFileSystemInfos().Count() > 0)
                                {
                                    throw new ApplicationException("This name already exists.");
                                }
                            }
                        }
                    }
                }

                // The IOC folder checks run in every mode while UseIocs is set, as long as a
                // folder has been chosen.
                if (UseIocs && !String.IsNullOrEmpty(IOCDirectoryLocation))
                {
                    DirectoryInfo info = new DirectoryInfo(IOCDirectoryLocation);
                    if (!Path.IsPathRooted(IOCDirectoryLocation))
                    {
                        throw new ApplicationException("Relative paths are not allowed, please specify a full path");
                    }
                    else if (!Directory.Exists(IOCDirectoryLocation))
                    {
                        throw new ApplicationException("IOC Directory does not exist");
                    }
                    else if (info.GetFileSystemInfos().Count() <= 0)
                    {
                        throw new ApplicationException("Please select a non empty directory.");

                    }
                    else if (info.GetFileSystemInfos("*.ioc", SearchOption.TopDirectoryOnly).Count() <= 0)
                    {
                        throw new ApplicationException("No indicators found in IOC directory");
                    }
                }
            }
            catch (Exception e)
            {
                // Keeps only the message for display and marks the locations invalid. The
                // exception itself is not rethrown.
                ConfigurationException = e.Message;
                IsLocationValid = false;
            }

            if (IndicatorValidationViewModel != null)
            {
                // The indicator view gets the IOC folder after every check run, including runs
                // that failed.
                IndicatorValidationViewModel.IOCDirectoryLocation = IOCDirectoryLocation;
            }
            // Revalidation reads IsLocationValid, so it has to run after the checks.
            CheckValidConfiguration();
        }

        #endregion IsLocationValid

        #region ShowOk

        private bool showOk;

        /// <summary>
        /// Set only by OnStateChanged, on the last step of the wizard. ShowNext is always its
        /// opposite.
        /// </summary>
        public bool ShowOk
        {
            get
            {
                return showOk;
            }
            set
            {
                if (value != showOk)
                {
                    OnPropertyChanging("ShowOk");
                    showOk = value;
                    OnPropertyChanged("ShowOk");
                }
            }
        }

        #endregion ShowOk

        #region ShowNext

        private bool showNext;

        public bool ShowNext
        {
            get
            {
                return showNext;
            }
            set
            {
                if (value != showNext)
                {
                    OnPropertyChanging("ShowNext");
                    showNext = value;
                    OnPropertyChanged("ShowNext");
                }
            }
        }

        #endregion ShowNext

        #region ShowPrevious

        /// <summary>
        /// Set only by OnStateChanged, and false on the first page and in the modes that open on
        /// confirmation.
        /// </summary>
        private bool showPrevious;

        public bool ShowPrevious
        {
            get
            {
                return showPrevious;
            }
            set
            {
                if (value != showPrevious)
                {
                    OnPropertyChanging("ShowPrevious");
                    showPrevious = value;
                    OnPropertyChanged("ShowPrevious");
                }
            }
        }

        #endregion ShowPrevious

        #region NextCommand

        private WizardNavigationViewModelCommand nextCommand;

        public WizardNavigationViewModelCommand NextCommand
        {
            get
            {
                if (nextCommand == null)
                {
                    // The true argument makes this instance move forward, and the Previous command
                    // below passes false.
                    nextCommand = new WizardNavigationViewModelCommand(this, true);
                }
                return nextCommand;
            }
        }

        #endregion NextCommand

        #region PreviousCommand

        private WizardNavigationViewModelCommand previousCommand;

        public WizardNavigationViewModelCommand PreviousCommand
        {
            get
            {
                if (previousCommand == null)
                {
                    previousCommand = new WizardNavigationViewModelCommand(this, false);
                }
                return previousCommand;
            }
        }

        #endregion PreviousCommand

        /// <summary>
        /// Adds the side effects of each property before the base notification, so listeners see
        /// the updated validity and state. The handlers set further properties, which come back
        /// through this method, and their notifications are raised before the one for the original
        /// property.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                // Every change to a path or to the IOC switch reruns the full path checks.
                case "FolderName":
                case "AuditLocation":
                case "ImageLocation":
                case "PortableLocation":
                case "IOCDirectoryLocation":
                case "UseIocs":
                    {
                        OnAuditLocationChanged();
                        break;
                    }
                case "Location":
                    {
                        // A name that starts with the template, in any letter case, is treated as
                        // automatic and renumbered for the new folder, while a name typed by the
                        // user is kept. When Location is cleared to null, the next-name search
                        // finds no folder and the name becomes AnalysisSession1.
                        if (FolderName.ToUpper().StartsWith(folderTemplate.ToUpper()))
                        {
                            // Setting FolderName runs the checks through its own case, and they
                            // run once more on the next line.
                            FolderName = GetNextFolderName(Location, folderTemplate);
                        }
                        OnAuditLocationChanged();
                        break;
                    }
                case "Mode":
                    OnModeChanged();
                    break;
                case "State":
                    OnStateChanged();
                    break;
                case "AuditHandling":
                    OnAuditHandlingChanged();
                    break;
            }
            // The base notification is raised for every property, whether or not it has a handler
            // above.
            base.OnPropertyChanged(property);
        }

        #region NeedsUAC

        private bool needsUAC;

        /// <summary>
        /// Set by the mode setup for the follow-up and local analysis modes. This class does not
        /// read it.
        /// </summary>
        public bool NeedsUAC
        {
            get
            {
                return needsUAC;
            }
            set
            {
                if (needsUAC != value)
                {
                    OnPropertyChanging("NeedsUAC");
                    needsUAC = value;
                    OnPropertyChanged("NeedsUAC");
                }
            }
        }

        #endregion NeedsUAC

        #region ConfirmationInstructions

        private string confirmationInstructions;

        /// <summary>
        /// The explanation shown on the confirmation page, set for each mode by OnModeChanged.
        /// </summary>
        public string ConfirmationInstructions
        {
            get
            {
                return confirmationInstructions;
            }
            set
            {
                if (value != confirmationInstructions)
                {
                    OnPropertyChanging("ConfirmationInstructions");
                    confirmationInstructions = value;
                    OnPropertyChanged("ConfirmationInstructions");
                }
            }
        }

        #endregion ConfirmationInstructions

        #region ConfirmationTitle

        private string confirmationTitle;

        /// <summary>
        /// The heading of the confirmation page, set for each mode by OnModeChanged. The follow-up
        /// and command-line audit folder modes do not change it.
        /// </summary>
        public string ConfirmationTitle
        {
            get
            {
                return confirmationTitle;
            }
            set
            {
                if (value != confirmationTitle)
                {
                    OnPropertyChanging("ConfirmationTitle");
                    confirmationTitle = value;
                    OnPropertyChanged("ConfirmationTitle");
                }
            }
        }

        #endregion ConfirmationTitle

        #region WizardNavigationCommand

        /// <summary>
        /// Moves the wizard one step forward or back between IOC selection and confirmation. The
        /// direction is fixed when the command is created.
        /// </summary>
        public class WizardNavigationViewModelCommand : UserViewModelCommand
        {
            public WizardNavigationViewModelCommand(UserViewModel viewModel, bool navigateForward)
                : base(viewModel)
            {
                NavigateForward = navigateForward;

                IsManaged = false;
                IsSilent = true;
                RunAsynchronously = false;
            }

            /// <summary>
            /// The attribute only describes a default for tools and serializers. The value actually
            /// used is the one passed to the constructor.
            /// </summary>
            [DefaultValue(true)]
            public bool NavigateForward
            {
                get;
                set;
            }

            /// <summary>
            /// Backward navigation is allowed while the configuration is invalid, so the user can
            /// go back and correct it, and only forward navigation is blocked.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                if (!(ViewModel is LoadConfigurationViewModel model))
                {
                    return false;
                }

                if (!model.IsConfigurationValid && NavigateForward)
                {
                    return false;
                }

                // When indicators are used, moving forward also needs at least one ticked
                // indicator and valid paths.
                if (model.UseIocs)
                {
                    if (!model.IndicatorValidationViewModel.HasSelection ||
                        !model.IsLocationValid)
                    {
                        if (NavigateForward)
                        {
                            return false;
                        }
                    }
                }

                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {

                if (!(ViewModel is LoadConfigurationViewModel model))
                {
                    return;
                }

                if (NavigateForward)
                {
                    // Forward navigation acts only on the IOC selection page. Only the listed
                    // modes move to confirmation, so the follow-up mode, which finishes with Ok on
                    // this page, does not move.
                    if (model.State == LoadConfigurationState.IOCSelection)
                    {
                        if (model.Mode == LoadConfigurationMode.IOCCollector
                            || model.Mode == LoadConfigurationMode.AnalyzeLocalAudit
                            || model.Mode == LoadConfigurationMode.AnalyzeImage
                            || model.Mode == LoadConfigurationMode.AnalyzeAuditDirectory
                            || model.Mode == LoadConfigurationMode.AnalyzeAuditDirectoryFromCmdLine)
                        {

                            model.State = LoadConfigurationState.ConfirmConfiguration;
                        }
                    }
                }
                else
                {
                    // Going back only leaves the confirmation page, and a press on any other page
                    // does nothing.
                    if (model.State == LoadConfigurationState.ConfirmConfiguration)
                    {
                        // When the paths are invalid, the session and output folders are cleared,
                        // so the error is not carried back. Clearing Location also resets
                        // FolderName and reruns the checks.
                        if (!model.IsLocationValid)
                        {
                            model.Location = null;
                            model.PortableLocation = null;
                        }

                        // Setting State runs OnStateChanged, which restores Next and recomputes
                        // the buttons for the IOC page.
                        model.State = LoadConfigurationState.IOCSelection;
                    }
                }
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }

        #endregion WizardNavigationCommand
    }
}
