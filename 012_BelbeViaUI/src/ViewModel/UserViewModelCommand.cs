namespace BelbeVia.UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Threading;

    using log4net;

    /// <summary>
    /// Base of every view model command. A command is bound to the view model that owns it and
    /// runs in one of four ways:
    /// managed and asynchronous: queued in the background queue of the ViewModelCommandManager;
    /// managed and synchronous: run modally by the ViewModelCommandManager (progress screen);
    /// unmanaged and asynchronous: run on its own background worker;
    /// unmanaged and synchronous: run at once on the calling thread.
    /// ExecuteCommand does the work (off the UI thread for all but the last way),
    /// ExecuteCommandCompleted runs afterwards on the thread that started the command, and the
    /// commands queued with EnqueueCommand run after that, in the order they were queued.
    /// </summary>
    public abstract class UserViewModelCommand : IManagedCommand, INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Logging

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Private Data Members

        private UserViewModel viewModel;
        private ProgressData progressData;
        private bool isSilent;
        private bool allowsCancel;
        private bool isManaged;
        private bool runAsynchronously = true;
        private bool cancelled;
        private bool isExecuting;
        private object queuedLock = new object();
        private List<QueuedCommand> queuedCommands = new List<QueuedCommand>();
        private EventHandler canExecuteChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a command owned by the given view model.
        /// </summary>
        protected UserViewModelCommand(UserViewModel viewModel)
        {
            this.viewModel = viewModel;
            this.creationDispatcher = Dispatcher.CurrentDispatcher;
            this.Worker = new BackgroundWorker();
            this.Worker.DoWork += (sender, e) => this.ExecuteStart(e.Argument);
            this.Worker.RunWorkerCompleted += (sender, e) =>
            {
                this.ExecuteFinish();
                if (this.ProgressData == null || this.ProgressData.State != ProgressState.Cancelled)
                {
                    this.ExecuteQueuedCommands();
                }
            };
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The view model that owns this command.
        /// </summary>
        public UserViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                if (value != this.viewModel)
                {
                    OnPropertyChanging("ViewModel");
                    this.viewModel = value;
                    OnPropertyChanged("ViewModel");
                }
            }
        }

        /// <summary>
        /// The dispatcher progress and bound data are written through: the application's (UI)
        /// dispatcher, or without an application the dispatcher of the thread that created the
        /// command. Commands are also created on worker threads (commands queued by a running
        /// command), whose own dispatcher runs no message loop.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return GetApplicationDispatcher() ?? this.creationDispatcher; }
        }
        private Dispatcher creationDispatcher;
        private static bool noPresentationFramework;

        private static Dispatcher GetApplicationDispatcher()
        {
            if (noPresentationFramework)
            {
                return null;
            }
            try
            {
                return ReadApplicationDispatcher();
            }
            catch (System.IO.FileNotFoundException)
            {
                // Mono has no PresentationFramework, so there is no WPF application to ask; on
                // Windows this is never reached.
                noPresentationFramework = true;
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Dispatcher ReadApplicationDispatcher()
        {
            System.Windows.Application application = System.Windows.Application.Current;
            return application != null ? application.Dispatcher : null;
        }

        /// <summary>
        /// The worker of unmanaged asynchronous runs.
        /// </summary>
        public BackgroundWorker Worker { get; private set; }

        /// <summary>
        /// A flag a command may set while it is busy outside ExecuteCommand.
        /// </summary>
        public bool IsBusy
        {
            get { return this.isBusy; }
            set
            {
                if (value != this.isBusy)
                {
                    OnPropertyChanging("IsBusy");
                    this.isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }
        private bool isBusy;

        /// <summary>
        /// Runs a delegate on the UI thread through the owning view model (directly when there is
        /// no WPF application).
        /// </summary>
        public void Invoke(DispatcherPriority priority, Delegate function)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.Invoke(priority, function);
            }
            else
            {
                function.DynamicInvoke(new object[] { });
            }
        }

        /// <summary>
        /// Progress of the current (or last) run; created by InitializeProgressData at each run.
        /// </summary>
        public ProgressData ProgressData
        {
            get { return this.progressData; }
            set
            {
                if (value != this.progressData)
                {
                    OnPropertyChanging("ProgressData");
                    this.progressData = value;
                    OnPropertyChanged("ProgressData");
                }
            }
        }

        /// <summary>
        /// A silent command never shows in the background task list or the progress screen.
        /// </summary>
        public bool IsSilent
        {
            get { return this.isSilent; }
            set
            {
                if (value != this.isSilent)
                {
                    OnPropertyChanging("IsSilent");
                    this.isSilent = value;
                    OnPropertyChanged("IsSilent");
                }
            }
        }

        /// <summary>
        /// Whether the user may cancel a run of this command.
        /// </summary>
        public bool AllowsCancel
        {
            get { return this.allowsCancel; }
            set
            {
                if (value != this.allowsCancel)
                {
                    OnPropertyChanging("AllowsCancel");
                    this.allowsCancel = value;
                    OnPropertyChanged("AllowsCancel");
                }
            }
        }

        /// <summary>
        /// Whether runs go through the application's ViewModelCommandManager; by default a command
        /// runs by itself (most commands act on the view and run on the UI thread).
        /// </summary>
        public bool IsManaged
        {
            get { return this.isManaged; }
            set
            {
                if (value != this.isManaged)
                {
                    OnPropertyChanging("IsManaged");
                    this.isManaged = value;
                    OnPropertyChanged("IsManaged");
                }
            }
        }

        /// <summary>
        /// Whether a run happens in the background (queue or own worker) rather than modally or
        /// at once.
        /// </summary>
        public bool RunAsynchronously
        {
            get { return this.runAsynchronously; }
            set
            {
                if (value != this.runAsynchronously)
                {
                    OnPropertyChanging("RunAsynchronously");
                    this.runAsynchronously = value;
                    OnPropertyChanged("RunAsynchronously");
                }
            }
        }

        /// <summary>
        /// True once Cancel was called during the current run.
        /// </summary>
        public bool Cancelled
        {
            get { return this.cancelled; }
            protected set
            {
                if (value != this.cancelled)
                {
                    OnPropertyChanging("Cancelled");
                    this.cancelled = value;
                    OnPropertyChanged("Cancelled");
                }
            }
        }

        /// <summary>
        /// True while ExecuteCommand runs.
        /// </summary>
        public bool IsExecuting
        {
            get { return this.isExecuting; }
            protected set
            {
                if (value != this.isExecuting)
                {
                    OnPropertyChanging("IsExecuting");
                    this.isExecuting = value;
                    OnPropertyChanged("IsExecuting");
                }
            }
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Raised when the command's ability to run may have changed. While a handler is
        /// attached the command is registered with the ViewModelCommandManager, whose timer
        /// re-checks it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                this.canExecuteChanged += value;
                ViewModelCommandManager manager = GetCommandManager();
                if (manager != null)
                {
                    manager.RegisterCommand(this);
                }
            }
            remove
            {
                this.canExecuteChanged -= value;
                ViewModelCommandManager manager = GetCommandManager();
                if (this.canExecuteChanged == null && manager != null)
                {
                    manager.UnRegisterCommand(this);
                }
            }
        }

        /// <summary>
        /// A command can run when it has a view model and is not running already.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            return this.ViewModel != null && !this.IsExecuting && !this.Worker.IsBusy;
        }

        /// <summary>
        /// Starts a run in the way IsManaged and RunAsynchronously select.
        /// </summary>
        public virtual void Execute(object parameter)
        {
            this.InitializeProgressData();
            ViewModelCommandManager manager = GetCommandManager();
            if (this.IsManaged && manager != null)
            {
                if (this.RunAsynchronously)
                {
                    manager.RunInBackground(this, parameter);
                }
                else
                {
                    manager.RunModal(this, parameter);
                }
            }
            else if (this.RunAsynchronously)
            {
                this.Worker.RunWorkerAsync(parameter);
            }
            else
            {
                this.ExecuteSynchronously(parameter);
            }
        }

        #endregion

        #region IManagedCommand Members

        /// <summary>
        /// Raised while the command reports progress.
        /// </summary>
        public event ProgressEventHandler Progress;

        /// <summary>
        /// Raised after a run finished (ExecuteCommandCompleted has run).
        /// </summary>
        public event EventHandler ExecuteCompleted;

        /// <summary>
        /// Asks the running work to stop; the work checks Cancelled.
        /// </summary>
        public virtual void Cancel()
        {
            this.Cancelled = true;
            if (this.ProgressData != null && this.ProgressData.State != ProgressState.Completed && this.ProgressData.State != ProgressState.Failed)
            {
                this.ProgressData.State = ProgressState.Cancelling;
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged, so bound controls re-query CanExecute.
        /// </summary>
        public virtual void ForceCanExecuteCheck()
        {
            EventHandler handler = this.canExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs the whole command on the calling thread: the work, its completion and then the
        /// commands it queued. An exception thrown by the work is thrown again here.
        /// </summary>
        public virtual void ExecuteSynchronously(object parameter)
        {
            if (this.ProgressData == null)
            {
                this.InitializeProgressData();
            }
            this.ExecuteStart(parameter);
            this.ExecuteFinish();
            if (this.ProgressData.Exception != null && this.ProgressData.State == ProgressState.Failed)
            {
                throw new ApplicationException(this.ProgressData.Exception.Message, this.ProgressData.Exception);
            }
            if (this.ProgressData.State != ProgressState.Cancelled)
            {
                this.ExecuteQueuedCommands();
            }
        }

        /// <summary>
        /// The working part of a run: calls ExecuteCommand and records the outcome (Completed,
        /// Cancelled or Failed with the exception) in ProgressData. Exceptions do not leave it.
        /// </summary>
        public virtual void ExecuteStart(object parameter)
        {
            if (this.ProgressData == null)
            {
                this.InitializeProgressData();
            }
            this.Cancelled = false;
            this.ProgressData.Exception = null;
            this.ProgressData.StartTime = DateTime.Now;
            this.ProgressData.CompletionTime = null;
            this.ProgressData.State = ProgressState.Running;
            this.IsExecuting = true;
            try
            {
                this.ExecuteCommand(parameter);
                if (this.ProgressData.Exception != null)
                {
                    this.ProgressData.State = ProgressState.Failed;
                }
                else if (this.Cancelled)
                {
                    this.ProgressData.State = ProgressState.Cancelled;
                }
                else
                {
                    this.ProgressData.State = ProgressState.Completed;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} failed", this.GetType().Name), ex);
                this.ProgressData.Exception = ex;
                this.ProgressData.State = ProgressState.Failed;
            }
            finally
            {
                this.ProgressData.CompletionTime = DateTime.Now;
                this.IsExecuting = false;
            }
            this.OnProgress();
        }

        /// <summary>
        /// The completing part of a run, on the thread that started it: ExecuteCommandCompleted,
        /// then ExecuteCompleted.
        /// </summary>
        public virtual void ExecuteFinish()
        {
            this.ExecuteCommandCompleted();
            EventHandler handler = this.ExecuteCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs, in order, the commands queued with EnqueueCommand during the last run, and
        /// empties the queue.
        /// </summary>
        public virtual void ExecuteQueuedCommands()
        {
            List<QueuedCommand> queued;
            lock (this.queuedLock)
            {
                queued = new List<QueuedCommand>(this.queuedCommands);
                this.queuedCommands.Clear();
            }
            foreach (QueuedCommand command in queued)
            {
                if (command.Command != null && command.Command.CanExecute(command.Parameter))
                {
                    command.Command.Execute(command.Parameter);
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The work of the command.
        /// </summary>
        protected abstract void ExecuteCommand(object parameter);

        /// <summary>
        /// Runs after the work, on the thread that started the command.
        /// </summary>
        protected abstract void ExecuteCommandCompleted();

        /// <summary>
        /// Creates fresh ProgressData for a run; derived commands set title, description and
        /// counts after calling the base.
        /// </summary>
        protected virtual void InitializeProgressData()
        {
            this.ProgressData = new ProgressData()
            {
                Title = this.GetType().Name,
                State = ProgressState.Initialized,
                TotalCount = 0,
                CompletedCount = 0
            };
        }

        /// <summary>
        /// Queues a command to run after this command has finished.
        /// </summary>
        protected void EnqueueCommand(IManagedCommand command)
        {
            this.EnqueueCommand(command, null);
        }

        /// <summary>
        /// Queues a command and its parameter to run after this command has finished.
        /// </summary>
        protected void EnqueueCommand(IManagedCommand command, object parameter)
        {
            if (command == null)
            {
                return;
            }
            lock (this.queuedLock)
            {
                this.queuedCommands.Add(new QueuedCommand() { Command = command, Parameter = parameter, State = ProgressState.Queued });
            }
        }

        /// <summary>
        /// Reports the current ProgressData.
        /// </summary>
        protected void OnProgress()
        {
            this.OnProgress(this.ProgressData);
        }

        /// <summary>
        /// Raises Progress with the given data.
        /// </summary>
        protected void OnProgress(ProgressData data)
        {
            ProgressEventHandler handler = this.Progress;
            if (handler != null)
            {
                handler(this, new ProgressEventArgs(data));
            }
        }

        /// <summary>
        /// Handler for the progress of the work this command drives (session, engine, manager):
        /// copies description and counts into this command's ProgressData and asks the sender to
        /// stop once the command was cancelled.
        /// </summary>
        protected virtual void OnProgress(object sender, ProgressEventArgs args)
        {
            if (args == null)
            {
                return;
            }
            if (this.Cancelled)
            {
                args.Cancel = true;
            }
            if (args.Progress == null || this.ProgressData == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(args.Progress.Description))
            {
                this.ProgressData.Description = args.Progress.Description;
            }
            this.ProgressData.TotalCount = args.Progress.TotalCount;
            this.ProgressData.CompletedCount = args.Progress.CompletedCount;
            this.OnProgress();
        }

        /// <summary>
        /// Sets the description, counts one step done when asked, and reports progress.
        /// </summary>
        protected void UpdateProgress(string description, bool incrementCompleted)
        {
            if (this.ProgressData == null)
            {
                return;
            }
            this.ProgressData.Description = description;
            if (incrementCompleted)
            {
                this.ProgressData.CompletedCount++;
            }
            this.OnProgress();
        }

        /// <summary>
        /// Ends the progress of one piece of work: a failure records its exception, so the run
        /// ends Failed; otherwise one step is counted done.
        /// </summary>
        protected void FinishProgress(bool failed, Exception exception)
        {
            if (this.ProgressData == null)
            {
                return;
            }
            if (failed)
            {
                this.ProgressData.Exception = exception ?? new ApplicationException(this.ProgressData.Description);
            }
            else if (this.ProgressData.CompletedCount < this.ProgressData.TotalCount)
            {
                this.ProgressData.CompletedCount++;
            }
            this.OnProgress();
        }

        #endregion

        #region Private Methods

        private ViewModelCommandManager GetCommandManager()
        {
            UserViewModel model = this.ViewModel;
            if (model == null || model.Manager == null)
            {
                return null;
            }
            return model.Manager.CommandManager;
        }

        #endregion

        #region INotifyPropertyChanging / INotifyPropertyChanged Members

        /// <summary>
        /// Raised before a property changes.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
