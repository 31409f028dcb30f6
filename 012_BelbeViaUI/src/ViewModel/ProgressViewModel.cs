/*
 * Mirrors a ViewModelCommandManager's modal and background command into bindable properties for a
 * progress overlay and a background task list, and saves the task window's placement. Assigning
 * CommandManager unsubscribes from the old manager in OnPropertyChanging and subscribes to the new
 * one in OnPropertyChanged. The manager's change events then copy its ModalCommand and
 * BackgroundCommand through the application dispatcher. ModalCommand drives IsModalRunning,
 * BackgroundCommand drives ShowBackgroundToast, and HasBackgroundTasks follows the manager's
 * History count. Nested commands show the task list, dismiss the toast, clear finished tasks, and
 * cancel a running task.
 */
using System;
using System.Reflection;
using log4net;
using System.Windows.Threading;
using System.Windows;
using BelbeVia.UI.ViewModel.Properties;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel
{
    public class ProgressViewModel : UserViewModel
    {
        #region Logging

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructors

        /// <summary>
        /// Without a Manager, CommandManager stays null and nothing is subscribed. With one, the
        /// assignment goes through the setter, which subscribes and computes HasBackgroundTasks.
        /// The manager's current ModalCommand and BackgroundCommand are copied only when it next
        /// raises its change events.
        /// </summary>
        public ProgressViewModel() 
            : base()
        {
            if (this.Manager != null)
            {
                this.CommandManager = this.Manager.CommandManager;
            }            
            this.SupportsBackgroundProgressRequesting = true;
        }

        #endregion

        #region ShowBackgroundTasksCommand DependencyProperty

        private ShowBackgroundTasksViewModelCommand showBackgroundTasksCommand;
        /// <summary>
        /// Created once on first access and cached.
        /// </summary>
        public ShowBackgroundTasksViewModelCommand ShowBackgroundTasksCommand
        {
            get
            {
                if (this.showBackgroundTasksCommand == null)
                {
                    this.showBackgroundTasksCommand = new ShowBackgroundTasksViewModelCommand(this);
                }
                return showBackgroundTasksCommand;
            }
        }

        public class ShowBackgroundTasksViewModelCommand : UserViewModelCommand
        {
            public ShowBackgroundTasksViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                this.IsManaged = false;
                this.IsSilent = true;
                this.RunAsynchronously = false;
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            /// <summary>
            /// Clearing BackgroundCommand first hides the toast, through
            /// OnBackgroundCommandChanged, before the base class's OnRequestBackgroundProgress is
            /// called.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                ProgressViewModel model = this.ViewModel as ProgressViewModel;
                if (model != null)
                {
                    model.BackgroundCommand = null;
                    model.OnRequestBackgroundProgress();
                }
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }
        #endregion

        #region CommandManager DependencyProperty

        private ViewModelCommandManager commandManager;
        /// <summary>
        /// Replacing the manager moves the event subscriptions from the old instance to the new
        /// one, so only one manager's events reach this view model at a time.
        /// </summary>
        public ViewModelCommandManager CommandManager
        {
            get { return commandManager; }
            set
            {
                if (value != commandManager)
                {
                    OnPropertyChanging("CommandManager");
                    commandManager = value;
                    OnPropertyChanged("CommandManager");
                }
            }
        }

        /// <summary>
        /// Runs from OnPropertyChanging, while the field still holds the old manager. A freshly
        /// created EventHandler removes the earlier subscription because delegate equality compares
        /// target and method.
        /// </summary>
        protected virtual void OnCommandManagerChanging()
        {
            if (this.CommandManager != null)
            {
                this.CommandManager.ModalCommandChanged -= new EventHandler(CommandManager_ModalCommandChanged);
                this.CommandManager.BackgroundCommandChanged -= new EventHandler(CommandManager_BackgroundCommandChanged);
            }
        }

        /// <summary>
        /// Runs after the field holds the new value. With a null manager, CheckBackgroundTasks sets
        /// HasBackgroundTasks to false and nothing is subscribed.
        /// </summary>
        protected virtual void OnCommandManagerChanged()
        {
            this.CheckBackgroundTasks();
            if (this.CommandManager != null)
            {
                this.CommandManager.ModalCommandChanged += new EventHandler(CommandManager_ModalCommandChanged);
                this.CommandManager.BackgroundCommandChanged += new EventHandler(CommandManager_BackgroundCommandChanged);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the raising thread until the UI thread has copied the value.
        /// The resulting IsModalRunning change therefore also happens on the UI thread.
        /// </summary>
        void CommandManager_ModalCommandChanged(object sender, EventArgs e)
        {
            if (this.CommandManager == null)
            {
                this.ModalCommand = null;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                {
                    this.ModalCommand = this.CommandManager.ModalCommand;
                }));
            }
        }

        /// <summary>
        /// HasBackgroundTasks is recomputed on the raising thread before the command itself is
        /// copied through the dispatcher.
        /// </summary>
        void CommandManager_BackgroundCommandChanged(object sender, EventArgs e)
        {
            this.CheckBackgroundTasks();

            if (this.CommandManager == null)
            {
                this.BackgroundCommand = null;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        this.BackgroundCommand = this.CommandManager.BackgroundCommand;
                    }));
            }
        }
        #endregion
        
        #region HasBackgroundTasks DependencyProperty

        private bool hasBackgroundTasks;
        /// <summary>
        /// Tracks whether the manager's History holds any entry; the task list button binds against
        /// it.
        /// </summary>
        public bool HasBackgroundTasks
        {
            get { return hasBackgroundTasks; }
            set
            {
                if (value != hasBackgroundTasks)
                {
                    OnPropertyChanging("HasBackgroundTasks");
                    hasBackgroundTasks = value;
                    OnPropertyChanged("HasBackgroundTasks");
                }
            }
        }

        #endregion

        /// <summary>
        /// True only when the manager and its History exist and History holds at least one entry.
        /// For example, two entries give true; after a clear leaves none, it gives false.
        /// </summary>
        protected void CheckBackgroundTasks()
        {
            this.HasBackgroundTasks = (this.CommandManager != null && 
                                       this.CommandManager.History != null &&
                                       this.CommandManager.History.Count > 0);
        }

        #region BackgroundCommand DependencyProperty

        private IManagedCommand backgroundCommand;
        /// <summary>
        /// The manager's latest background command, as copied by the change handler. The show and
        /// dismiss commands set it back to null locally without touching the manager.
        /// </summary>
        public IManagedCommand BackgroundCommand
        {
            get { return backgroundCommand; }
            set
            {
                if (value != backgroundCommand)
                {
                    OnPropertyChanging("BackgroundCommand");
                    backgroundCommand = value;
                    OnPropertyChanged("BackgroundCommand");
                }
            }
        }

        /// <summary>
        /// The toast shows exactly when a background command is held.
        /// </summary>
        protected virtual void OnBackgroundCommandChanged()
        {
            this.ShowBackgroundToast = !(this.BackgroundCommand == null);
        }

        #endregion

        #region ShowBackgroundToast DependencyProperty

        private bool showBackgroundToast;
        public bool ShowBackgroundToast
        {
            get { return showBackgroundToast; }
            set
            {
                if (value != showBackgroundToast)
                {
                    OnPropertyChanging("ShowBackgroundToast");
                    showBackgroundToast = value;
                    OnPropertyChanged("ShowBackgroundToast");
                }
            }
        }
        #endregion

        #region DismissBackgroundToastCommand DependencyProperty
        private DismissBackgroundToastViewModelCommand dismissBackgroundToastCommand;
        /// <summary>
        /// Created once on first access and cached.
        /// </summary>
        public DismissBackgroundToastViewModelCommand DismissBackgroundToastCommand
        {
            get
            {
                if (this.dismissBackgroundToastCommand == null)
                {
                    this.dismissBackgroundToastCommand = new DismissBackgroundToastViewModelCommand(this);
                }
                return dismissBackgroundToastCommand;
            }
        }

        public class DismissBackgroundToastViewModelCommand : UserViewModelCommand
        {
            public DismissBackgroundToastViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                this.IsManaged = false;
                this.IsSilent = true;
                this.RunAsynchronously = false;
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            /// <summary>
            /// Only hides the toast. The task stays in the manager's History, so HasBackgroundTasks
            /// does not change.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                ProgressViewModel model = this.ViewModel as ProgressViewModel;
                if (model != null)
                {
                    model.BackgroundCommand = null;
                }
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }
        #endregion

        #region ClearBackgroundTasksCommand DependencyProperty
        private ClearBackgroundTasksViewModelCommand clearBackgroundTasksCommand;
        /// <summary>
        /// Created once on first access and cached.
        /// </summary>
        public ClearBackgroundTasksViewModelCommand ClearBackgroundTasksCommand
        {
            get
            {
                if (this.clearBackgroundTasksCommand == null)
                {
                    this.clearBackgroundTasksCommand = new ClearBackgroundTasksViewModelCommand(this);
                }
                return clearBackgroundTasksCommand;
            }
        }

        public class ClearBackgroundTasksViewModelCommand : UserViewModelCommand
        {
            public ClearBackgroundTasksViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                this.IsManaged = false;
                this.IsSilent = true;
                this.RunAsynchronously = true;
            }

            /// <summary>
            /// Uses the same test as CheckBackgroundTasks. With no manager or an empty History it
            /// returns false without consulting the base.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                ProgressViewModel model = this.ViewModel as ProgressViewModel;
                if (model != null &&
                    model.CommandManager != null && 
                    model.CommandManager.History != null &&
                    model.CommandManager.History.Count > 0)
                {
                    return base.CanExecute(parameter);
                }

                return false;
            }

            /// <summary>
            /// Does no work here; the clearing happens in ExecuteCommandCompleted.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
            }

            /// <summary>
            /// HasBackgroundTasks is recomputed after the clear, since whatever the manager leaves
            /// in History decides its value.
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
                ProgressViewModel model = this.ViewModel as ProgressViewModel;
                if (model != null && 
                    model.CommandManager != null)
                {
                    model.CommandManager.ClearCompletedBackgroundTasks();
                    model.CheckBackgroundTasks();
                }
            }
        }
        #endregion
                
        #region CancelTaskCommand DependencyProperty
        private CancelTaskViewModelCommand cancelTaskCommand;

        /// <summary>
        /// Cancels the task given as its parameter: the modal task of the progress overlay, or a task
        /// of the background task list.
        /// </summary>
        public CancelTaskViewModelCommand CancelTaskCommand
        {
            get
            {
                if (this.cancelTaskCommand == null)
                {
                    this.cancelTaskCommand = new CancelTaskViewModelCommand(this);
                }
                return cancelTaskCommand;
            }
        }

        /// <summary>
        /// Calls the task's own Cancel, which stops its work (a session load, an acquisition, a
        /// whitelist comparison ...).
        /// </summary>
        public class CancelTaskViewModelCommand : UserViewModelCommand
        {
            public CancelTaskViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                this.IsManaged = false;
                this.IsSilent = true;
                this.RunAsynchronously = false;
            }

            /// <summary>
            /// Only a running task that allows cancelling; a queued one is not yet running, and its
            /// start clears a cancel.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                // The checks short-circuit in order. A null or non-IManagedCommand parameter stops
                // at the first test, and a null ProgressData is never read for State.
                IManagedCommand task = parameter as IManagedCommand;
                return task != null && task.AllowsCancel && task.ProgressData != null &&
                       task.ProgressData.State == ProgressState.Running && base.CanExecute(parameter);
            }

            /// <summary>
            /// The direct cast relies on the parameter having passed CanExecute.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                ((IManagedCommand)parameter).Cancel();
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }
        #endregion

        #region ModalCommand DependencyProperty

        private IManagedCommand modalCommand;
        /// <summary>
        /// Copied from the manager through the dispatcher; null when no modal command runs.
        /// </summary>
        public IManagedCommand ModalCommand
        {
            get { return modalCommand; }
            set
            {
                if (value != modalCommand)
                {
                    OnPropertyChanging("ModalCommand");
                    modalCommand = value;
                    OnPropertyChanged("ModalCommand");
                }
            }
        }

        /// <summary>
        /// IsModalRunning is true exactly when a modal command is held.
        /// </summary>
        protected virtual void OnModalCommandChanged()
        {
            this.IsModalRunning = !(this.ModalCommand == null);
        }

        #endregion

        #region IsModalRunning DependencyProperty

        private bool isModalRunning;
        public bool IsModalRunning
        {
            get { return isModalRunning; }
            set
            {
                if (value != isModalRunning)
                {
                    OnPropertyChanging("IsModalRunning");
                    isModalRunning = value;
                    OnPropertyChanged("IsModalRunning");
                }
            }
        }

        #endregion

        /// <summary>
        /// The CommandManager hook runs before base raises the changing notification, while the old
        /// manager is still in the field.
        /// </summary>
        protected override void OnPropertyChanging(string property)
        {
            switch (property)
            {
                case "CommandManager":
                    this.OnCommandManagerChanging();
                    break;
            }

            base.OnPropertyChanging(property);
        }

        /// <summary>
        /// All five window properties share one save hook; the other cases keep derived flags in
        /// step with their source property.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "WindowState":
                case "WindowHeight":
                case "WindowWidth":
                case "WindowTop":
                case "WindowLeft":
                    this.OnWindowSettingsChanged();
                    break;
                case "ModalCommand":
                    this.OnModalCommandChanged();
                    break;
                case "BackgroundCommand":
                    this.OnBackgroundCommandChanged();
                    break;
                case "CommandManager":
                    this.OnCommandManagerChanged();
                    break;
            }

            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Writes all five values and saves on every single change. Moving the window, which
        /// changes WindowTop and WindowLeft, saves twice.
        /// </summary>
        protected virtual void OnWindowSettingsChanged()
        {
            // Use a lock to avoid contention between multiple threads sending this event
            lock (SettingsUpgradeUtil.SettingsMutex)
            {
                ViewSettings.Default.BackgroundDialogState = this.WindowState;
                ViewSettings.Default.BackgroundDialogHeight = this.WindowHeight;
                ViewSettings.Default.BackgroundDialogWidth = this.WindowWidth;
                ViewSettings.Default.BackgroundDialogTop = this.WindowTop;
                ViewSettings.Default.BackgroundDialogLeft = this.WindowLeft;
                ViewSettings.Default.Save();
            }
        }

        #region WindowState DependencyProperty

        /// <summary>
        /// The geometry fields start from the saved settings, so a new instance reopens where the
        /// last one was saved. Field initializers bypass the setters, so construction itself saves
        /// nothing.
        /// </summary>
        private WindowState windowState = Properties.ViewSettings.Default.BackgroundDialogState;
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

        #region WindowHeight DependencyProperty

        private double windowHeight = Properties.ViewSettings.Default.BackgroundDialogHeight;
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

        #region WindowWidth DependencyProperty

        private double windowWidth = Properties.ViewSettings.Default.BackgroundDialogWidth;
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

        #region WindowTop DependencyProperty

        private double windowTop = Properties.ViewSettings.Default.BackgroundDialogTop;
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

        #region WindowLeft DependencyProperty

        private double windowLeft = Properties.ViewSettings.Default.BackgroundDialogLeft;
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
    }
}
