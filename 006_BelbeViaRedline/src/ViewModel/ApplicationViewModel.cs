/*
 * Drives the main window's state: it restores and saves window position and size, tracks the
 * current analysis session, and decides whether the load options or a session view are shown.
 * Manager events arrive through handlers that assign Session and NavigationModel. The overridden
 * OnPropertyChanging and OnPropertyChanged hooks then close the old session, hook the new one,
 * retitle the window and rebuild SessionViewModel. Window geometry setters feed a one-second,
 * one-shot timer, so a burst of changes is saved once. Two nested commands close the application,
 * asking first if analysis is unfinished, and open the help URL.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using log4net;
using BelbeVia.UI;
using BelbeVia.UI.ViewModel;
using BelbeVia.Data;
using BelbeVia.Data.SQLite;
using BelbeVia.Data.AuditData;
using BelbeVia.Core;
using ElleRia.Utils;
using System.Timers;

namespace BelbeVia.Redline.ViewModel
{
    public class ApplicationViewModel : UserViewModel
    {
        /// <summary>
        /// Window geometry starts from the saved user settings and is written back by
        /// SaveWindowSettings.
        /// </summary>
        WindowState windowState = Properties.Settings.Default.WindowState;

        double windowHeight = Properties.Settings.Default.WindowHeight;

        double windowWidth = Properties.Settings.Default.WindowWidth;

        double windowTop = Properties.Settings.Default.WindowTop;

        double windowLeft = Properties.Settings.Default.WindowLeft;

        string title;

        /// <summary>
        /// Created lazily by InitializeDelay and used to debounce saves of the window settings.
        /// </summary>
        System.Timers.Timer delay;

        /// <summary>
        /// Passed to InitializeApplicationManager during construction.
        /// </summary>
        IDatabaseInterfaceFactory databaseInterfaceFactory = new SQLiteFactory();

        IAuditDataFactory dataFactory = new AuditDataFactory();

        ProgressViewModel progressViewModel;

        LoadSessionViewModel loadSessionViewModel;

        SessionViewModel sessionViewModel;

        NavigationViewModel navigationModel;

        AnalysisSession session;

        /// <summary>
        /// True while no SessionViewModel exists; OnSessionViewModelChanged keeps it in step.
        /// </summary>
        bool showLoadOptions = true;

        /// <summary>
        /// Set once the close command commits; it disables further close requests and lets
        /// ExecuteCommandCompleted shut the application down.
        /// </summary>
        bool finalizing = false;

        CloseApplicationViewModelCommand closeApplicationCommand;

        ShowHelpViewModelCommand showHelpCommand;

        public ApplicationViewModel()
        {
            // Session is still null here, so the title starts as the bare product name.
            SetApplicationTitle();

            // Settings are upgraded before the manager and child view models are created.
            UpgradeSettingsIfFirstRun();

            InitializeViewModel();

            SupportsFileLocationRequesting = true;

            SupportsAcquisitionHistoryRequesting = true;

            SupportsBackgroundProgressRequesting = true;
            
            SupportsSessionInfoRequesting = true;

            SupportsAboutRequesting = true;

            SupportsDisplayDialogRequesting = true;

            SupportsConfigurationRequesting = true;
        }

        #region Settings

        /// <summary>
        /// Upgrades this application's settings first, then each library's own settings.
        /// </summary>
        void UpgradeSettingsIfFirstRun()
        {
            // The shared mutex orders this with SaveWindowSettings, which can run on a timer
            // thread.
            lock (BelbeVia.Core.SettingsUpgradeUtil.SettingsMutex)
            {
                // UpgradeRequired stays true until the first run after an update; Upgrade pulls
                // values from the previous version's settings, and clearing and saving the flag
                // keeps this from repeating on later runs.
                if (Properties.Settings.Default.UpgradeRequired)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.UpgradeRequired = false;
                    Properties.Settings.Default.Save();
                }
            }
            
            // Gotta run the per-library upgrade methods or it just doesn't work...
            BelbeVia.Core.SettingsUpgradeUtil.UpgradeSettingsIfFirstRun();
            BelbeVia.Data.SQLite.SettingsUpgradeUtil.UpgradeSettingsIfFirstRun();
            BelbeVia.UI.SettingsUpgradeUtil.UpgradeSettingsIfFirstRun();
        }

        #endregion

        #region Properties

        #region Title

        public string Title
        {
            get { return title; }
            set
            {
                // As in the other properties here, assigning an equal value raises no
                // notifications, so none of the OnPropertyChanged side effects run.
                if (value != title)
                {
                    OnPropertyChanging("Title");
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        #endregion

        #region SetApplicationTitle

        void SetApplicationTitle()
        {
            // With a session the title shows its location, for example a session at D:\audit gives
            // "Redline® - D:\audit".
            if (Session != null)
            {
                Title = "Redline®" + " - " + Session.SessionLocation;
            }
            else
            {
                Title = "Redline®";
            }
        }

        #endregion

        #region delay_Elapsed

        void InitializeDelay()
        {
            // This guard keeps a single timer with a single Elapsed subscription.
            if (delay != null)
                return;

            delay = new System.Timers.Timer(1000);
            // With AutoReset false the timer fires once per Start.
            delay.AutoReset = false;
            delay.Elapsed += delay_Elapsed;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// SaveWindowSettings takes the settings lock.
        /// </summary>
        void delay_Elapsed(object sender, ElapsedEventArgs e)
        {
            SaveWindowSettings();
        }

        /// <summary>
        /// Debounces saves: each change restarts the one-second countdown, so a drag that changes
        /// WindowLeft every 50 ms saves once, one second after the last change.
        /// </summary>
        protected virtual void OnWindowSettingsChanged()
        {
            if (delay == null)
                InitializeDelay();

            // Stopping before starting resets the interval instead of letting an earlier countdown
            // finish.
            delay.Stop();
            delay.Start();
        }

        protected virtual void SaveWindowSettings()
        {
            // All five values are written and saved under the lock, so the stored settings are
            // updated together.
            lock (BelbeVia.Core.SettingsUpgradeUtil.SettingsMutex)
            {
                Properties.Settings.Default.WindowState = WindowState;
                Properties.Settings.Default.WindowHeight = WindowHeight;
                Properties.Settings.Default.WindowWidth = WindowWidth;
                Properties.Settings.Default.WindowTop = WindowTop;
                Properties.Settings.Default.WindowLeft = WindowLeft;
                Properties.Settings.Default.Save();
            }
        }

        #endregion

        #region WindowState

        public WindowState WindowState
        {
            get { return windowState; }
            set
            {
                if (value != windowState)
                {
                    OnPropertyChanging("WindowState");
                    windowState = value;
                    OnPropertyChanged("WindowState");
                }
            }
        }

        #endregion

        #region WindowHeight

        public double WindowHeight
        {
            get { return windowHeight; }
            set
            {
                if (value != windowHeight)
                {
                    OnPropertyChanging("WindowHeight");
                    windowHeight = value;
                    OnPropertyChanged("WindowHeight");
                }
            }
        }

        #endregion

        #region WindowWidth

        public double WindowWidth
        {
            get { return windowWidth; }
            set
            {
                if (value != windowWidth)
                {
                    OnPropertyChanging("WindowWidth");
                    windowWidth = value;
                    OnPropertyChanged("WindowWidth");
                }
            }
        }

        #endregion

        #region WindowTop

        public double WindowTop
        {
            get { return windowTop; }
            set
            {
                if (value != windowTop)
                {
                    OnPropertyChanging("WindowTop");
                    windowTop = value;
                    OnPropertyChanged("WindowTop");
                }
            }
        }

        #endregion

        #region WindowLeft

        public double WindowLeft
        {
            get { return windowLeft; }
            set
            {
                if (value != windowLeft)
                {
                    OnPropertyChanging("WindowLeft");
                    windowLeft = value;
                    OnPropertyChanged("WindowLeft");
                }
            }
        }

        #endregion

        #region DatabaseInterfaceFactory

        /// <summary>
        /// Changing the factory only raises notifications; the manager keeps the value it was given
        /// in the constructor.
        /// </summary>
        public IDatabaseInterfaceFactory DatabaseInterfaceFactory
        {
            get { return databaseInterfaceFactory; }
            set
            {
                if (value != databaseInterfaceFactory)
                {
                    OnPropertyChanging("DatabaseInterfaceFactory");
                    databaseInterfaceFactory = value;
                    OnPropertyChanged("DatabaseInterfaceFactory");
                }
            }
        }

        #endregion

        #region DataFactory

        public IAuditDataFactory DataFactory
        {
            get { return dataFactory; }
            set
            {
                if (value != dataFactory)
                {
                    OnPropertyChanging("DataFactory");
                    dataFactory = value;
                    OnPropertyChanged("DataFactory");
                }
            }
        }

        #endregion

        #region ProgressViewModel

        public ProgressViewModel ProgressViewModel
        {
            get { return progressViewModel; }
            set
            {
                if (value != progressViewModel)
                {
                    OnPropertyChanging("ProgressViewModel");
                    progressViewModel = value;
                    OnPropertyChanged("ProgressViewModel");
                }
            }
        }

        #endregion

        #region LoadSessionViewModel

        public LoadSessionViewModel LoadSessionViewModel
        {
            get { return loadSessionViewModel; }
            set
            {
                if (value != loadSessionViewModel)
                {
                    OnPropertyChanging("LoadSessionViewModel");
                    loadSessionViewModel = value;
                    OnPropertyChanged("LoadSessionViewModel");
                }
            }
        }

        #endregion

        #region SessionViewModel

        public SessionViewModel SessionViewModel
        {
            get { return sessionViewModel; }
            set
            {
                if (value != sessionViewModel)
                {
                    OnPropertyChanging("SessionViewModel");
                    sessionViewModel = value;
                    OnPropertyChanged("SessionViewModel");
                }
            }
        }

        #endregion

        #endregion

        #region InitializeViewModel

        void InitializeViewModel()
        {
            // Manager is only used after this call, so the event subscriptions must follow it.
            InitializeApplicationManager(DatabaseInterfaceFactory, DataFactory);

            // Both manager events feed properties whose change handlers build SessionViewModel.
            Manager.CurrentSessionChanged += Manager_CurrentSessionChanged;

            Manager.NavigationViewModelLoaded += Manager_NavigationViewModelLoaded;

            // The load and progress view models exist from startup, with or without a session.
            LoadSessionViewModel = new LoadSessionViewModel();

            ProgressViewModel = new ProgressViewModel();
        }

        #endregion

        #region CheckCreateSessionViewModel

        /// <summary>
        /// A SessionViewModel needs both a session and a navigation model; whichever arrives second
        /// creates it, and losing either resets it to null. Either assignment then updates
        /// ShowLoadOptions.
        /// </summary>
        protected virtual void CheckCreateSessionViewModel()
        {
            if (Session != null && NavigationModel != null)
                SessionViewModel = new SessionViewModel(NavigationModel);
            else
                SessionViewModel = null;
        }

        #endregion

        #region NavigationModel

        public NavigationViewModel NavigationModel
        {
            get { return navigationModel; }
            set
            {
                if (value != navigationModel)
                {
                    OnPropertyChanging("NavigationModel");
                    navigationModel = value;
                    OnPropertyChanged("NavigationModel");
                }
            }
        }

        #endregion

        #region Session

        public AnalysisSession Session
        {
            get { return session; }
            set
            {
                if (value != session)
                {
                    OnPropertyChanging("Session");
                    session = value;
                    OnPropertyChanged("Session");
                }
            }
        }

        #endregion

        #region OnSessionChanging

        /// <summary>
        /// Called from OnPropertyChanging, so Session is still the outgoing session; it is detached
        /// and closed before it is replaced.
        /// </summary>
        public void OnSessionChanging()
        {
            if (Session != null)
            {
                Session.FileLocationRequested -= new FileLocationRequestEventHandler(session_FileLocationRequested);
                Session.Close();
            }
        }

        #endregion

        #region OnSessionChanged

        /// <summary>
        /// Runs after the new value is stored: the title is refreshed through Invoke, and the new
        /// session's file location requests are forwarded.
        /// </summary>
        public void OnSessionChanged()
        {
            Invoke(DispatcherPriority.Normal, new Action(SetApplicationTitle));

            // Clearing the session only retitles the window; there is nothing to subscribe to.
            if (Session == null)
                return;

            Session.FileLocationRequested += new FileLocationRequestEventHandler(session_FileLocationRequested);
        }

        #endregion

        #region session_FileLocationRequested

        void session_FileLocationRequested(object obj, FileLocationRequestEventArgs args)
        {
            OnFileLocationRequest(args);
        }

        #endregion

        #region Manager_NavigationViewModelLoaded

        void Manager_NavigationViewModelLoaded(object sender, ValueEventArgs e)
        {
            // Values of any other type are ignored, leaving the current NavigationModel in place.
            NavigationViewModel navViewModel = e.Value as NavigationViewModel;

            if (navViewModel != null)
                NavigationModel = navViewModel;
        }

        #endregion

        #region Manager_CurrentSessionChanged

        void Manager_CurrentSessionChanged(object sender, ValueEventArgs e)
        {
            // Unlike the navigation handler, a value that is not an AnalysisSession becomes null,
            // which clears Session and closes the current one.
            AnalysisSession session = e.Value as AnalysisSession;

            // The assignment and all of its change handlers run through Invoke rather than
            // directly in this handler.
            Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.Session = session;
            }));

        }

        #endregion

        #region OnSessionViewModelChanged

        protected virtual void OnSessionViewModelChanged()
        {
            // Load options are shown exactly when no session view exists.
            ShowLoadOptions = SessionViewModel == null;
        }

        #endregion

        #region ShowLoadOptions

        public bool ShowLoadOptions
        {
            get { return showLoadOptions; }
            set
            {
                if (value != showLoadOptions)
                {
                    OnPropertyChanging("ShowLoadOptions");
                    showLoadOptions = value;
                    OnPropertyChanged("ShowLoadOptions");
                }
            }
        }

        #endregion

        #region Finalizing

        public bool Finalizing
        {
            get { return finalizing; }
            set
            {
                if (value != finalizing)
                {
                    OnPropertyChanging("Finalizing");
                    finalizing = value;
                    OnPropertyChanged("Finalizing");
                }
            }
        }

        #endregion

        #region CloseApplicationCommand

        public CloseApplicationViewModelCommand CloseApplicationCommand
        {
            get
            {
                // Created on first access and reused afterwards, bound to this view model.
                if (closeApplicationCommand == null)
                    closeApplicationCommand = new CloseApplicationViewModelCommand(this);

                return closeApplicationCommand;
            }
        }

        #endregion

        #region ShowHelpCommand

        public ShowHelpViewModelCommand ShowHelpCommand
        {
            get
            {
                if (showHelpCommand == null)
                    showHelpCommand = new ShowHelpViewModelCommand(this);

                return showHelpCommand;
            }
        }

        #endregion

        #region OnPropertyChanging

        /// <summary>
        /// Session is handled before the base notification and before the field changes, while the
        /// old session can still be reached.
        /// </summary>
        protected override void OnPropertyChanging(string property)
        {
            switch (property)
            {
                case "Session":
                    OnSessionChanging();
                    break;
            }

            base.OnPropertyChanging(property);
        }

        #endregion

        #region OnPropertyChanged

        protected override void OnPropertyChanged(string property)
        {
            // A Session change first rehooks and retitles, then rebuilds SessionViewModel, which
            // in turn updates ShowLoadOptions through the SessionViewModel case.
            switch (property)
            {
                case "Session":
                    OnSessionChanged();
                    CheckCreateSessionViewModel();
                    break;
                case "NavigationModel":
                    CheckCreateSessionViewModel();
                    break;
                case "SessionViewModel":
                    OnSessionViewModelChanged();
                    break;
                // All five geometry properties share one debounced save.
                case "WindowState":
                case "WindowHeight":
                case "WindowWidth":
                case "WindowTop":
                case "WindowLeft":
                    OnWindowSettingsChanged();
                    break;
            }

            // The local side effects run before the base notification is raised.
            base.OnPropertyChanged(property);
        }

        #endregion

        #region CloseApplicationViewModelCommand

        /// <summary>
        /// Closes the application in two steps: ExecuteCommand decides and sets Finalizing, and
        /// ExecuteCommandCompleted shuts down only when that flag is set.
        /// </summary>
        public class CloseApplicationViewModelCommand : UserViewModelCommand
        {
            public CloseApplicationViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                RunAsynchronously = false;

                IsSilent = true;
            }

            public override bool CanExecute(object parameter)
            {
                ApplicationViewModel viewModel = ViewModel as ApplicationViewModel;

                // Once Finalizing is set, the command reports that it cannot run, which blocks a
                // second close.
                if (viewModel == null || viewModel.Finalizing)
                    return false;

                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
                ApplicationViewModel viewModel = ViewModel as ApplicationViewModel;

                // The completion check applies only when an engine and a current session exist;
                // otherwise the close goes ahead without asking.
                if (viewModel != null && viewModel.Manager != null && viewModel.Manager.AnalysisEngine != null &&
                    viewModel.Manager.CurrentSession != null)
                {
                    bool completed = true;

                    // Every analysis type except None must be completed; the loop stops at the
                    // first one that is not.
                    foreach (AnalysisType type in Enum.GetValues(typeof(AnalysisType)))
                    {
                        if (type != AnalysisType.None && !viewModel.Manager.AnalysisEngine.IsAnalysisCompleted(type))
                        {
                            completed = false;

                            break;
                        }
                    }

                    if (!completed)
                    {
                        // The dialog defaults to No, and a No answer returns before Finalizing is
                        // set, so the application keeps running.
                        MessageBoxResult result = viewModel.RequestMessageDialog(
                            "Redline is still performing analysis on your audit data.\n" +
                            "Exiting before this is finished will cause some features to not be available the next time you open this sessions.\n\n" +
                            "Are you sure you want to exit?", "Confirm Exit", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No, MessageBoxOptions.None);

                        if (result == MessageBoxResult.No)
                            return;
                    }
                }

                // This commits the close: the flag blocks further close requests and triggers
                // Shutdown after the command completes.
                viewModel.Finalizing = true;

                // The timeline configuration is saved before shutdown whenever the manager has
                // one.
                if (UserViewModel.ApplicationManager != null && UserViewModel.ApplicationManager.TimelineConfiguration != null)
                    UserViewModel.ApplicationManager.TimelineConfiguration.SaveToDatabase();
            }

            protected override void ExecuteCommandCompleted()
            {
                ApplicationViewModel viewModel = ViewModel as ApplicationViewModel;

                // A cancelled close leaves Finalizing false, so nothing happens here.
                if (viewModel.Finalizing)
                    System.Windows.Application.Current.Shutdown();
            }
        }

        #endregion

        #region ShowHelpViewModelCommand

        public class ShowHelpViewModelCommand : UserViewModelCommand
        {
            public ShowHelpViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                IsManaged = false;

                RunAsynchronously = false;
            }

            public override bool CanExecute(object parameter)
            {
                // The command is disabled when no help URL is configured.
                if (String.IsNullOrEmpty(Properties.Settings.Default.HelpURL))
                    return false;

                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
                // Process.Start opens the URL with the shell's default handler.
                Process.Start(Properties.Settings.Default.HelpURL);
            }

            protected override void ExecuteCommandCompleted()
            {

            }
        }

        #endregion
    }
}
