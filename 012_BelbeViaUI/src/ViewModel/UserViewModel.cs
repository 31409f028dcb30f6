/*
 * Defines a base view model that sends change notifications and asks a view to show dialogs and
 * windows through request events rather than opening them itself. Every instance shares one static
 * ApplicationManager, which InitializeApplicationManager must set before the commands or the
 * analysis check can use a session or analysis engine. Each request channel pairs a Supports flag
 * with a Register method that accepts only a first handler, an event, and a method that raises
 * that event. The nested commands are created lazily, test the shared manager and a Supports flag
 * in CanExecute, and raise the matching event when executed. Assigning a new AnalysisDependencies
 * list asks the analysis engine whether every listed analysis is finished, updates
 * AnalysisCompleted, and calls RefreshAnalysisDependencies when it is.
 */
namespace BelbeVia.UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Threading;

    using log4net;

    using BelbeVia.Data;

    /// <summary>
    /// Each requestor interface is met by one of the groups below, each with a flag, a registration
    /// method, an event and a raising method, and all of them report changes through the
    /// PropertyChanging and PropertyChanged events declared here.
    /// </summary>
    public class UserViewModel : INotifyPropertyChanging, INotifyPropertyChanged, ILoadConfigurationRequestor, IAcquisitionHistoryRequestor, IFileLocationRequestor, IDisplayDialogRequestor, IMRICommentRequestor, ISessionInfoRequestor, IAboutRequestor, IConfigurationRequestor, ICollectorInstructionsRequestor, IBackgroundProgressRequestor, IAnalysisDependent
    {
        #region Private Static Data Members.

        /// <summary>
        /// Generates log4net logging messages.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by every UserViewModel in the process and null until InitializeApplicationManager
        /// runs; calling that method again replaces the manager for all instances at once,
        /// including commands that were already created.
        /// </summary>
        private static ApplicationManager manager;
        #endregion

        /// <summary>
        /// Static route to the same shared manager, for code that holds no view model instance.
        /// </summary>
        public static ApplicationManager ApplicationManager
        {
            get { return manager; }
        }

        /// <summary>
        /// Instance route to the same static field; the nested commands reach the manager through
        /// it (ViewModel.Manager), and so does CheckAnalysisDependencies.
        /// </summary>
        public ApplicationManager Manager
        {
            get { return manager; }
        }

        /// <summary>
        /// When a WPF Application exists, the delegate runs on its dispatcher thread and the caller
        /// blocks until it finishes. Without one, the delegate runs directly on the calling thread
        /// with an empty argument array and the priority is ignored, so on that path the delegate
        /// must take no parameters.
        /// </summary>
        public void Invoke(DispatcherPriority priority, Delegate function)
        {
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(priority, function);
            else
                function.DynamicInvoke(new object[] {});
        }

        /// <summary>
        /// Commands whose CanExecute tests Manager for null report false until this has run, and
        /// CheckAnalysisDependencies reads Manager.AnalysisEngine, so this must happen before any
        /// dependency list is assigned.
        /// </summary>
        public static void InitializeApplicationManager(IDatabaseInterfaceFactory databaseFactory, BelbeVia.Data.AuditData.IAuditDataFactory dataFactory)
        {
            manager = new ApplicationManager(databaseFactory, dataFactory);
        }

        #region View Model Commands Public Properties.

        #region OpenFolderViewModelCommand Lazy Initializer Public Property.

        /// <summary>
        /// Created on first read of OpenFolderCommand and kept for the life of this view model.
        /// </summary>
        private OpenFolderViewModelCommand openFolderCommand;

        /// <summary>
        /// The first read creates the command and later reads return that same instance, so every
        /// binding to the property shares one command object.
        /// </summary>
        public OpenFolderViewModelCommand OpenFolderCommand
        {
            get
            {
                /// Initialize the command to execute on demand if it has not
                /// been initialized yet (i.e. only when the public property 
                /// 'OpenFolderCommand' is accessed).
                if (this.openFolderCommand == null)
                {
                    this.openFolderCommand = new OpenFolderViewModelCommand(this);
                }

                return this.openFolderCommand;
            }
        }

        #endregion

        #endregion

        #region INotifyPropertyChanging Members.

        /// <summary>
        /// Backing delegate for the hand-written PropertyChanging accessors below; null while
        /// nothing is subscribed.
        /// </summary>
        private PropertyChangingEventHandler propertyChanging;

        /// <summary>
        /// Subscribing and unsubscribing use a compare-and-swap loop instead of a lock, so handlers
        /// added from different threads at the same moment are not lost.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging
        {
            add
            {
                // Take a snapshot of the current invocation list; delegates are immutable, so
                // Combine builds a new list and never changes the snapshot.
                PropertyChangingEventHandler handler = this.propertyChanging;
                PropertyChangingEventHandler comparand;
                do
                {
                    comparand = handler;
                    PropertyChangingEventHandler newHandler = (PropertyChangingEventHandler)Delegate.Combine(comparand, value);
                    // CompareExchange stores newHandler only if the field still equals comparand,
                    // and it returns the value it found. If another thread changed the field in
                    // between, the returned value differs, the loop repeats, and the combine is
                    // redone on that newer list.
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref this.propertyChanging, newHandler, comparand);
                } while (!object.ReferenceEquals(handler, comparand));
            }
            // Delegate.Remove drops the last occurrence of value. Removing a handler that is not
            // subscribed leaves the list unchanged, and removing the only handler leaves the field
            // null.
            remove
            {
                PropertyChangingEventHandler handler = this.propertyChanging;
                PropertyChangingEventHandler comparand;
                do
                {
                    comparand = handler;
                    PropertyChangingEventHandler newHandler = (PropertyChangingEventHandler)Delegate.Remove(
                        comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref this.propertyChanging, newHandler, comparand);
                } while (!object.ReferenceEquals(handler, comparand));
            }
        }

        /// <summary>
        /// The field is copied to a local so the null check and the call both use the same list,
        /// even if a handler is removed on another thread in between.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler handler = this.propertyChanging;

            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion // INotifyPropertyChanging Members.

        #region INotifyPropertyChanged Members.

        /// <summary>
        /// Backing delegate for the PropertyChanged accessors, which use the same compare-and-swap
        /// pattern as PropertyChanging.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Same retry loop as PropertyChanging.add: combine onto the snapshot, swap, and
                // try again if another thread got in first.
                PropertyChangedEventHandler handler = this.propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref this.propertyChanged, newHandler, comparand);
                } while (!object.ReferenceEquals(handler, comparand));
            }
            remove
            {
                // Same retry loop as PropertyChanging.remove.
                PropertyChangedEventHandler handler = this.propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(
                        comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref this.propertyChanged, newHandler, comparand);
                } while (!object.ReferenceEquals(handler, comparand));
            }
        }

        /// <summary>
        /// The hook runs before subscribers hear about the change. Example: assigning a list whose
        /// second analysis is unfinished sets AnalysisCompleted to false inside the hook, so
        /// "AnalysisCompleted" is raised first and "AnalysisDependency" second.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            // The case label must match the exact string the AnalysisDependencies setter raises
            // ("AnalysisDependency", singular); if either string changes alone, the dependency
            // check no longer runs.
            switch (property)
            {
                case "AnalysisDependency":
                    OnAnalysisDependencyChanged();
                    break;
            }
            // Local copy, for the same reason as in OnPropertyChanging.
            PropertyChangedEventHandler handler = this.propertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion // INotifyPropertyChanged Members.

        #region ViewModel DisplayDialogRequesting Implementation.

        /// <summary>
        /// Every Supports flag in this class follows this pattern: PropertyChanging and
        /// PropertyChanged are raised only when the value actually changes, so setting the current
        /// value again raises nothing.
        /// </summary>
        public bool SupportsDisplayDialogRequesting
        {
            get
            {
                return this.supportsDisplayDialogRequesting;
            }
            set
            {
                if (value != this.supportsDisplayDialogRequesting)
                {
                    this.OnPropertyChanging("SupportsDisplayDialogRequesting");
                    {
                        this.supportsDisplayDialogRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsDisplayDialogRequesting");
                }
            }
        }

        /// <summary>
        /// Raises the dialog event synchronously and returns whatever DialogResult the handler
        /// wrote back into the args. With no handler registered, the args come back untouched. The
        /// exception's Message is read, so ex must not be null.
        /// </summary>
        public MessageBoxResult RequestErrorDialog(Exception ex, bool showDetails = false)
        {
            // showDetails chooses DetailedError over Error; the view decides how each mode is
            // shown.
            var args = new DisplayDialogRequestEventArgs
                           {
                               Exception = ex, 
                               Mode = showDetails ? DisplayDialogMode.DetailedError : DisplayDialogMode.Error,
                               Message = ex.Message
                           };

            this.OnDisplayDialogRequested(args);
            return args.DialogResult;
        }

        /// <summary>
        /// Builds a plain message request; the defaults give a single OK button with an information
        /// icon.
        /// </summary>
        public MessageBoxResult RequestMessageDialog(string message, string title, MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Information, MessageBoxResult defaultResult = MessageBoxResult.OK, MessageBoxOptions options = MessageBoxOptions.None)
        {
            var args = new DisplayDialogRequestEventArgs
            {
                Mode = DisplayDialogMode.Message,
                Message = message,
                Title = title, 
                Buttons = buttons,
                Image = image, 
                DefaultResult = defaultResult, 
                Options = options
            };

            // The result can only be read straight after raising the event because handlers run on
            // this call and fill DialogResult before it returns.
            this.OnDisplayDialogRequested(args);
            return args.DialogResult;
        }

        public event DisplayDialogRequestEventHandler DisplayDialogRequested;

        /// <summary>
        /// Unlike the other raising methods, this one reads the event field twice rather than
        /// copying it to a local first.
        /// </summary>
        protected virtual void OnDisplayDialogRequested(DisplayDialogRequestEventArgs args)
        {
            if (this.DisplayDialogRequested != null)
            {
                this.DisplayDialogRequested(this, args);
            }
        }

        /// <summary>
        /// Registration admits a single handler: the first caller wins and later callers get false,
        /// which lets a caller find out that another view already owns this request.
        /// </summary>
        public virtual bool RegisterDisplayDialogRequestHandler(
            DisplayDialogRequestEventHandler handler)
        {
            if (this.DisplayDialogRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.DisplayDialogRequested += handler;
            return true;
        }

        #endregion

        #region ViewModel LoadConfigurationRequesting Implementation.

        /// <summary>
        /// Follows the Supports-flag pattern described at SupportsDisplayDialogRequesting.
        /// </summary>
        public bool SupportsLoadConfigurationRequesting
        {
            get
            {
                return this.supportsLoadConfigurationRequesting;
            }
            set
            {
                if (value != this.supportsLoadConfigurationRequesting)
                {
                    this.OnPropertyChanging("SupportsLoadConfigurationRequesting");
                    {
                        this.supportsLoadConfigurationRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsLoadConfigurationRequesting");
                }
            }
        }

        public event LoadConfigurationRequestEventHandler LoadConfigurationRequested;

        /// <summary>
        /// Public, so code outside the class can raise the request too. The caller's args object
        /// goes to the handler as is, so results the handler puts in it can be read afterwards.
        /// </summary>
        public virtual void OnLoadConfigurationRequest(
            LoadConfigurationRequestEventArgs args)
        {
            LoadConfigurationRequestEventHandler handler =
                this.LoadConfigurationRequested;

            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// First handler wins; false means a handler was already in place and this one was not
        /// added.
        /// </summary>
        public virtual bool RegisterLoadConfigurationRequestHandler(
            LoadConfigurationRequestEventHandler handler)
        {
            if (this.LoadConfigurationRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.LoadConfigurationRequested += handler;
            return true;
        }

        #endregion // ViewModel LoadConfigurationRequesting Implementation.

        #region ViewModel FileLocationRequesting Implementation.

        /// <summary>
        /// Follows the Supports-flag pattern described at SupportsDisplayDialogRequesting.
        /// </summary>
        public bool SupportsFileLocationRequesting
        {
            get
            {
                return this.supportsFileLocationRequesting;
            }
            set
            {
                if (value != this.supportsFileLocationRequesting)
                {
                    this.OnPropertyChanging("SupportsFileLocationRequesting");
                    {
                        this.supportsFileLocationRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsFileLocationRequesting");
                }
            }
        }

        public event FileLocationRequestEventHandler FileLocationRequested;

        /// <summary>
        /// Public like OnLoadConfigurationRequest; the args are shared with the handler so a chosen
        /// location can be returned through them.
        /// </summary>
        public virtual void OnFileLocationRequest(
            FileLocationRequestEventArgs args)
        {
            FileLocationRequestEventHandler handler =
                this.FileLocationRequested;

            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// First handler wins; false means this handler was not added.
        /// </summary>
        public virtual bool RegisterFileLocationRequestHandler(
            FileLocationRequestEventHandler handler)
        {
            if (this.FileLocationRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.FileLocationRequested += handler;
            return true;
        }

        #endregion // ViewModel FileLocationRequesting Implementation.

        #region Open Acquisition History Requesting Implementation.

        /// <summary>
        /// Created on first read of OpenAcquisitionHistoryCommand.
        /// </summary>
        private OpenAcquisitionHistoryViewModelCommand openAcquisitionHistoryCommand;

        /// <summary>
        /// Lazily created and reused like OpenFolderCommand.
        /// </summary>
        public OpenAcquisitionHistoryViewModelCommand OpenAcquisitionHistoryCommand
        {
            get
            {
                /// Initialize the command to execute on demand if it has not
                /// been initialized yet (i.e. only when the public property 
                /// 'OpenAcquisitionHistoryCommand' is accessed).
                if (this.openAcquisitionHistoryCommand == null)
                {
                    this.openAcquisitionHistoryCommand = new OpenAcquisitionHistoryViewModelCommand(this);
                }

                return this.openAcquisitionHistoryCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view supports an 
        /// AcquisitionHistory workflow.
        /// </summary>
        public bool SupportsAcquisitionHistoryRequesting
        {
            get
            {
                return this.supportsAcquisitionHistoryRequesting;
            }
            // OpenAcquisitionHistoryViewModelCommand.CanExecute reads this flag each time it is
            // evaluated, so clearing it disables that command.
            set
            {
                if (value != this.supportsAcquisitionHistoryRequesting)
                {
                    this.OnPropertyChanging("SupportsAcquisitionHistoryRequesting");
                    {
                        this.supportsAcquisitionHistoryRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsAcquisitionHistoryRequesting");
                }
            }
        }

        /// <summary>
        /// First handler wins; false means this handler was not added.
        /// </summary>
        public virtual bool RegisterAcquisitionHistoryRequestHandler(
            AcquisitionHistoryRequestEventHandler handler)
        {
            if (this.AcquisitionHistoryRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.AcquisitionHistoryRequested += handler;
            return true;
        }

        public event AcquisitionHistoryRequestEventHandler AcquisitionHistoryRequested;

        /// <summary>
        /// Sends an empty RequestorEventArgs, so the handler gets nothing beyond the sender; with
        /// no handler the call does nothing.
        /// </summary>
        public virtual void OnRequestAcquisitionHistory()
        {
            AcquisitionHistoryRequestEventHandler handler = this.AcquisitionHistoryRequested;
            if (handler != null)
                handler(this, new RequestorEventArgs());
        }

        #endregion // Open Acquisition History Requesting Implementation.

        #region OpenBackgroundProgressViewModelCommand Lazy Initializer Public Property.

        /// <summary>
        /// Created on first read of OpenBackgroundProgressCommand.
        /// </summary>
        private OpenBackgroundProgressViewModelCommand openBackgroundProgressCommand;

        /// <summary>
        /// Lazily created and reused like OpenFolderCommand.
        /// </summary>
        public OpenBackgroundProgressViewModelCommand OpenBackgroundProgressCommand
        {
            get
            {
                if (this.openBackgroundProgressCommand == null)
                {
                    this.openBackgroundProgressCommand = new OpenBackgroundProgressViewModelCommand(this);
                }

                return this.openBackgroundProgressCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view supports an 
        /// BackgroundProgress workflow.
        /// </summary>
        public bool SupportsBackgroundProgressRequesting
        {
            get
            {
                return this.supportsBackgroundProgressRequesting;
            }
            // Read by OpenBackgroundProgressViewModelCommand.CanExecute, so clearing it disables
            // that command.
            set
            {
                if (value != this.supportsBackgroundProgressRequesting)
                {
                    this.OnPropertyChanging("SupportsBackgroundProgressRequesting");
                    {
                        this.supportsBackgroundProgressRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsBackgroundProgressRequesting");
                }
            }
        }

        /// <summary>
        /// First handler wins; false means this handler was not added.
        /// </summary>
        public virtual bool RegisterBackgroundProgressRequestHandler(
            BackgroundProgressRequestEventHandler handler)
        {
            if (this.BackgroundProgressRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.BackgroundProgressRequested += handler;
            return true;
        }

        public event BackgroundProgressRequestEventHandler BackgroundProgressRequested;

        /// <summary>
        /// Raises the request with an empty RequestorEventArgs; with no handler the call does
        /// nothing.
        /// </summary>
        public virtual void OnRequestBackgroundProgress()
        {
            BackgroundProgressRequestEventHandler handler = this.BackgroundProgressRequested;
            if (handler != null)
                handler(this, new RequestorEventArgs());
        }

        #endregion // OpenBackgroundProgressViewModelCommand Lazy Initializer Public Property.

        #region ViewModel MRICommentRequesting Implementation.

        /// <summary>
        /// Gets or sets a value indicating whether the view supports an
        /// MRIComment workflow.
        /// </summary>
        public bool SupportsMRICommentRequesting
        {
            get
            {
                return this.supportsMRICommentRequesting;
            }
            // Follows the Supports-flag pattern; no command in this class reads it.
            set
            {
                if (value != this.supportsMRICommentRequesting)
                {
                    this.OnPropertyChanging("SupportsMRICommentRequesting");
                    {
                        this.supportsMRICommentRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsMRICommentRequesting");
                }
            }
        }

        /// <summary>
        /// First handler wins; false means this handler was not added.
        /// </summary>
        public virtual bool RegisterMRICommentRequestHandler(MRICommentRequestEventHandler handler)
        {
            if (this.MRICommentRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.MRICommentRequested += handler;
            return true;
        }

        /// <summary>
        /// Event used to request an MRIComment workflow.
        /// </summary>
        public event MRICommentRequestEventHandler MRICommentRequested;

        /// <summary>
        /// Protected, so the request comes from this class or a subclass; the caller builds the
        /// args and passes them through unchanged.
        /// </summary>
        protected virtual void OnRequestMRIComment(MRICommentRequestEventArgs args)
        {
            MRICommentRequestEventHandler handler = this.MRICommentRequested;
            if (handler != null)
                handler(this, args);
        }

        #endregion // ViewModel MRICommentRequesting Implementation.

        #region ViewModel CollectorInstructionsRequesting Implementation.

        /// <summary>
        /// Gets or sets a value indicating whether the view supports an
        /// CollectorInstructions workflow.
        /// </summary>
        public bool SupportsCollectorInstructionsRequesting
        {
            get
            {
                return this.supportsCollectorInstructionsRequesting;
            }
            // Follows the Supports-flag pattern; no command in this class reads it.
            set
            {
                if (value != this.supportsCollectorInstructionsRequesting)
                {
                    this.OnPropertyChanging("SupportsCollectorInstructionsRequesting");
                    {
                        this.supportsCollectorInstructionsRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsCollectorInstructionsRequesting");
                }
            }
        }

        /// <summary>
        /// First handler wins; false means this handler was not added.
        /// </summary>
        public virtual bool RegisterCollectorInstructionsRequestHandler(CollectorInstructionsRequestEventHandler handler)
        {
            if (this.CollectorInstructionsRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.CollectorInstructionsRequested += handler;
            return true;
        }

        /// <summary>
        /// Event used to request the presentation of the instructions for a collector.
        /// </summary>
        public event CollectorInstructionsRequestEventHandler CollectorInstructionsRequested;

        /// <summary>
        /// Wraps the given path in CollectorInstructionsRequestEventArgs; the path is passed on
        /// without any check, null included.
        /// </summary>
        protected virtual void OnRequestCollectorInstructions(string path)
        {
            CollectorInstructionsRequestEventHandler handler = this.CollectorInstructionsRequested;
            if (handler != null)
                handler(this, new CollectorInstructionsRequestEventArgs {PathToCollector = path});
        }

        #endregion // ViewModel CollectorInstructionsRequesting Implementation.

        #region OpenSessionInfoViewModelCommand Lazy Initializer Public Property.

        /// <summary>
        /// Created on first read of OpenSessionInfoCommand.
        /// </summary>
        private OpenSessionInfoViewModelCommand openSessionInfoCommand;

        /// <summary>
        /// Lazily created and reused like OpenFolderCommand.
        /// </summary>
        public OpenSessionInfoViewModelCommand OpenSessionInfoCommand
        {
            get
            {
                if (this.openSessionInfoCommand == null)
                {
                    this.openSessionInfoCommand = new OpenSessionInfoViewModelCommand(this);
                }

                return this.openSessionInfoCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view supports an 
        /// SessionInfo workflow.
        /// </summary>
        public bool SupportsSessionInfoRequesting
        {
            get
            {
                return this.supportsSessionInfoRequesting;
            }
            // Read by OpenSessionInfoViewModelCommand.CanExecute, so clearing it disables that
            // command.
            set
            {
                if (value != this.supportsSessionInfoRequesting)
                {
                    this.OnPropertyChanging("SupportsSessionInfoRequesting");
                    {
                        this.supportsSessionInfoRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsSessionInfoRequesting");
                }
            }
        }

        /// <summary>
        /// Stores the handler on SessionInfoDialogRequested, whose name differs from the
        /// SessionInfoRequested used in the backing field's comment. First handler wins.
        /// </summary>
        public virtual bool RegisterSessionInfoRequestHandler(
            SessionInfoRequestEventHandler handler)
        {
            if (this.SessionInfoDialogRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.SessionInfoDialogRequested += handler;
            return true;
        }

        public event SessionInfoRequestEventHandler SessionInfoDialogRequested;

        /// <summary>
        /// Raises the request with an empty RequestorEventArgs; with no handler the call does
        /// nothing.
        /// </summary>
        protected virtual void OnSessionInfoDialogRequested()
        {
            SessionInfoRequestEventHandler handler = this.SessionInfoDialogRequested;
            if (handler != null)
                handler(this, new RequestorEventArgs());
        }

        #endregion // OpenSessionInfoViewModelCommand Lazy Initializer Public Property.

        #region OpenAboutViewModelCommand Lazy Initializer Public Property.

        /// <summary>
        /// Created on first read of OpenAboutCommand.
        /// </summary>
        private OpenAboutViewModelCommand openAboutCommand;

        /// <summary>
        /// Lazily created and reused like OpenFolderCommand.
        /// </summary>
        public OpenAboutViewModelCommand OpenAboutCommand
        {
            get
            {
                /// Initialize the command to execute on demand if it has not
                /// been initialized yet (i.e. only when the public property 
                /// 'OpenAboutCommand' is accessed).
                if (this.openAboutCommand == null)
                {
                    this.openAboutCommand = new OpenAboutViewModelCommand(this);
                }

                return this.openAboutCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view supports an
        /// About workflow.
        /// </summary>
        public bool SupportsAboutRequesting
        {
            get
            {
                return this.supportsAboutRequesting;
            }
            // Follows the Supports-flag pattern; OpenAboutViewModelCommand does not read this
            // flag.
            set
            {
                if (value != this.supportsAboutRequesting)
                {
                    this.OnPropertyChanging("SupportsAboutRequesting");
                    {
                        this.supportsAboutRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsAboutRequesting");
                }
            }
        }

        /// <summary>
        /// First handler wins; false means this handler was not added.
        /// </summary>
        public virtual bool RegisterAboutRequestHandler(AboutRequestEventHandler handler)
        {
            if (this.AboutRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.AboutRequested += handler;
            return true;
        }

        /// <summary>
        /// Event used to request the presentation of the about dialog window.
        /// </summary>
        public event AboutRequestEventHandler AboutRequested;

        /// <summary>
        /// Raises the request with an empty RequestorEventArgs; with no handler the call does
        /// nothing.
        /// </summary>
        protected virtual void OnAboutRequested()
        {
            AboutRequestEventHandler handler = this.AboutRequested;
            if (handler != null)
                handler(this, new RequestorEventArgs());
        }

        #endregion // OpenAboutViewModelCommand Lazy Initializer Public Property.

        #region OpenConfigurationViewModelCommand Lazy Initializer Public Property.

        /// <summary>
        /// Created on first read of OpenConfigurationCommand.
        /// </summary>
        private OpenConfigurationViewModelCommand openConfigurationCommand;

        /// <summary>
        /// Lazily created and reused like OpenFolderCommand; because one instance is kept, a Page
        /// set on it stays in place for later executions.
        /// </summary>
        public OpenConfigurationViewModelCommand OpenConfigurationCommand
        {
            get
            {
                if (this.openConfigurationCommand == null)
                {
                    this.openConfigurationCommand = new OpenConfigurationViewModelCommand(this);
                }

                return this.openConfigurationCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view supports an 
        /// Configuration workflow.
        /// </summary>
        public bool SupportsConfigurationRequesting
        {
            get
            {
                return this.supportsConfigurationRequesting;
            }
            // Follows the Supports-flag pattern; OpenConfigurationViewModelCommand does not read
            // this flag.
            set
            {
                if (value != this.supportsConfigurationRequesting)
                {
                    this.OnPropertyChanging("SupportsConfigurationRequesting");
                    {
                        this.supportsConfigurationRequesting = value;
                    }
                    this.OnPropertyChanged("SupportsConfigurationRequesting");
                }
            }
        }

        /// <summary>
        /// First handler wins; false means this handler was not added.
        /// </summary>
        public virtual bool RegisterConfigurationRequestHandler(
            ConfigurationRequestEventHandler handler)
        {
            if (this.ConfigurationRequested != null)
            {
                // Registering a default always fails when there is an
                // existing handler.

                return false;
            }

            // Registering a handler always works when there is no preexisting
            // handler.

            this.ConfigurationRequested += handler;
            return true;
        }

        /// <summary>
        /// Event used to request the presentation of a settings parameters type modal dialog window.
        /// </summary>
        public event ConfigurationRequestEventHandler ConfigurationRequested;

        /// <summary>
        /// Passes the requested page to the handler inside OpenOptionsRequestEventArgs; a null page
        /// is passed on as it is.
        /// </summary>
        protected virtual void OnConfigurationRequested(OptionsPage page)
        {
            ConfigurationRequestEventHandler handler = this.ConfigurationRequested;
            if (handler != null)
                handler(this, new OpenOptionsRequestEventArgs(page));
        }

        #endregion // OpenConfigurationViewModelCommand Lazy Initializer Public Property.

        #region IAnalysisDependent Members.

        /// <summary>
        /// Written by CheckAnalysisDependencies or directly by callers; read by
        /// OnAnalysisDependencyChanged to decide whether to refresh.
        /// </summary>
        private bool analysisCompleted;

        /// <summary>
        /// Gets or sets a value indicating whether an analysis has been processed.
        /// </summary>
        public bool AnalysisCompleted
        {
            get { return analysisCompleted; }
            // Compares against the property getter, which returns the same field; notifications
            // fire only when the value flips.
            set
            {
                if (value != this.AnalysisCompleted)
                {
                    this.OnPropertyChanging("AnalysisCompleted");
                    {
                        this.analysisCompleted = value;
                    }
                    this.OnPropertyChanged("AnalysisCompleted");
                }
            }
        }

        /// <summary>
        /// Starts as an empty list, so the getter returns a list until someone assigns null.
        /// </summary>
        private List<AnalysisType> analysisDependency = new List<AnalysisType>();

        /// <summary>
        /// Gets or sets a List that defines the analysis dependency for the view.
        /// </summary>
        public List<AnalysisType> AnalysisDependencies
        {
            get { return analysisDependency; }
            set
            {
                // The comparison is by reference. Adding to or removing from the current list in
                // place raises nothing and starts no dependency check; only assigning a different
                // list instance (or null) does.
                if (value != this.analysisDependency)
                {
                    // The name raised here is "AnalysisDependency", and OnPropertyChanged matches
                    // on it to start OnAnalysisDependencyChanged.
                    this.OnPropertyChanging("AnalysisDependency");
                    {
                        this.analysisDependency = value;
                    }
                    this.OnPropertyChanged("AnalysisDependency");
                }
            }
        }

        /// <summary>
        /// Runs from OnPropertyChanged after a new list is assigned. The check may update
        /// AnalysisCompleted first; the view refreshes only if the flag ends up true, which can
        /// also be a true value left over from before the check.
        /// </summary>
        protected virtual void OnAnalysisDependencyChanged()
        {
            CheckAnalysisDependencies();

            if (this.AnalysisCompleted)
            {
                RefreshAnalysisDependencies();
            }
        }

        /// <summary>
        /// Refreshes a view with the current analysis data.
        /// </summary>
        public virtual void RefreshAnalysisDependencies()
        {
        }

        /// <summary>
        /// Checks whether or not the AnalysisCompleted flag should be set.
        /// </summary>
        public virtual void CheckAnalysisDependencies()
        {
            // A null or empty list leaves AnalysisCompleted as it was; the flag is recomputed only
            // when at least one dependency is listed.
            if ((this.AnalysisDependencies != null) && (AnalysisDependencies.Count > 0))
            {
                // With no analysis engine yet, the check stops and the flag keeps its earlier
                // value.
                if (Manager.AnalysisEngine == null)
                    return;

                // This local hides the field of the same name. Every analysis must be complete for
                // the result to be true, and the loop stops at the first one that is not. Example:
                // with {A, B}, where A is complete and B is not, the result is false after two
                // checks.
                bool analysisCompleted = true;
                foreach (AnalysisType analysisType in AnalysisDependencies)
                {
                    if (Manager.AnalysisEngine.IsAnalysisCompleted(analysisType) == false)
                    {
                        analysisCompleted = false;
                        break;
                    }
                }
                // Assigning through the property raises the change events only if the result
                // differs from the current value.
                AnalysisCompleted = analysisCompleted;
            }
        }

        #endregion

        #region View Model Command Classes.

        /// <summary>
        /// Opens a folder named by a string path, either the path itself if it is a directory or
        /// else its parent directory.
        /// </summary>
        public class OpenFolderViewModelCommand : UserViewModelCommand
        {
            #region Constructors.

            /// <summary>
            /// Initializes a new instance of the OpenFolderViewModelCommand class.
            /// </summary>
            public OpenFolderViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                // These base-class settings are turned off for this command; the same choice is
                // made in most of the commands below.
                this.IsManaged = false;
                this.RunAsynchronously = false;
            }

            #endregion



            #region Command Members.

            /// <summary>
            /// DebuggerStepThrough makes the debugger step over this method, which runs often
            /// during binding. The command is enabled when the path exists as a directory or file,
            /// or when only its parent directory exists.
            /// </summary>
            [DebuggerStepThrough]
            public override bool CanExecute(object parameter)
            {
                // A parameter that is not a string comes out as null here and disables the
                // command.
                string path = parameter as string;
                if (String.IsNullOrEmpty(path))
                    return false;

                string dirName = null;
                // GetDirectoryName throws on malformed paths, such as ones with illegal
                // characters, and that disables the command instead of failing the binding.
                try
                {
                    dirName = Path.GetDirectoryName(path);
                }
                catch (Exception)
                {
                    return false;
                }

                // Example: "C:\data\new.txt" that does not exist, with C:\data present, passes
                // through the third test. For a root such as "C:\", dirName is null, but
                // Directory.Exists(path) already succeeds.
                if (!(Directory.Exists(path) || File.Exists(path) || Directory.Exists(dirName)))
                    return false;

                return base.CanExecute(parameter);
            }

            /// <summary>
            /// This command opens the folder of the specified path.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                // The checks are repeated because ExecuteCommand can be reached without CanExecute
                // having passed; here failures throw ApplicationException instead of returning
                // false.
                string path = parameter as string;
                if (String.IsNullOrEmpty(path))
                    throw new ApplicationException(String.Format("'{0}' is not a valid path", parameter.ToString()));

                if (!(Directory.Exists(path) || File.Exists(path) || Directory.Exists(Path.GetDirectoryName(path))))
                    throw new ApplicationException(String.Format("'{0}' not found", path));

                // File.GetAttributes works for both files and directories, and the Directory bit
                // chooses what to open. Example: an existing "C:\data\report.txt" opens C:\data,
                // while an existing "C:\data" opens itself.
                if (Directory.Exists(path) || File.Exists(path))
                {
                    FileAttributes attributes = File.GetAttributes(path);
                    if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        ProcessUtil.OpenFolder(path);
                    else
                        ProcessUtil.OpenFolder(Path.GetDirectoryName(path));
                }
                else
                    ProcessUtil.OpenFolder(Path.GetDirectoryName(path));
            }

            /// <summary>
            /// Nothing to do when the command completes.
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
             }

            #endregion
        }

        #region OpenAcquisitionHistoryViewModelCommand Class.

        /// <summary>
        /// Raises the acquisition history request on the owning view model.
        /// </summary>
        public class OpenAcquisitionHistoryViewModelCommand : UserViewModelCommand
        {
            #region Constructors.

            /// <summary>
            /// Initializes a new instance of the OpenAcquisitionHistoryViewModelCommand class.
            /// </summary>
            public OpenAcquisitionHistoryViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                this.IsManaged = false;
                this.RunAsynchronously = false;
            }

            #endregion

            #region Command Members.

            public override bool CanExecute(object parameter)
            {
                // The checks short-circuit left to right, so Manager is read only when a view
                // model exists, and CurrentSession only when a manager exists. The command stays
                // disabled until a session is open.
                if (this.ViewModel == null || this.ViewModel.Manager == null || this.ViewModel.Manager.CurrentSession == null)
                    return false;

                if (!this.ViewModel.SupportsAcquisitionHistoryRequesting)
                    return false;

                return base.CanExecute(parameter);
            }

            /// <summary>
            /// This command executes an AcquisitionHistoryRequest 
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                // Raised synchronously on the calling thread; with no registered handler nothing
                // happens.
                this.ViewModel.OnRequestAcquisitionHistory();
            }

            protected override void ExecuteCommandCompleted() { }



            #endregion
        }

        #endregion

        #region OpenBackgroundProgressViewModelCommand Class.

        /// <summary>
        /// Raises the background progress request on the owning view model.
        /// </summary>
        public class OpenBackgroundProgressViewModelCommand : UserViewModelCommand
        {
            #region Constructors.

            /// <summary>
            /// Initializes a new instance of the OpenBackgroundProgressViewModelCommand class.
            /// </summary>
            public OpenBackgroundProgressViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                this.IsManaged = false;
                this.RunAsynchronously = false;
            }

            #endregion


            #region Command Members.

            public override bool CanExecute(object parameter)
            {
                // Needs a view model, a manager and an open session, in that order, before the
                // flag and the base check are consulted.
                if (this.ViewModel == null || this.ViewModel.Manager == null || this.ViewModel.Manager.CurrentSession == null)
                    return false;

                if (!this.ViewModel.SupportsBackgroundProgressRequesting)
                    return false;

                return base.CanExecute(parameter);
            }

            /// <summary>
            /// This command executes an BackgroundProgressRequest 
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                // Raised synchronously; with no handler nothing happens.
                this.ViewModel.OnRequestBackgroundProgress();
            }

            protected override void ExecuteCommandCompleted() { }



            #endregion
        }

        #endregion

        #region OpenSessionInfoViewModelCommand Class.

        /// <summary>
        /// Raises the session information request on the owning view model.
        /// </summary>
        public class OpenSessionInfoViewModelCommand : UserViewModelCommand
        {
            #region Constructors.

            /// <summary>
            /// Initializes a new instance of the OpenSessionInfoViewModelCommand class.
            /// </summary>
            public OpenSessionInfoViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                this.IsManaged = false;
                this.RunAsynchronously = false;
            }

            #endregion


            #region Command Members.

            public override bool CanExecute(object parameter)
            {
                // Same gate as the acquisition history command: view model, manager, open session,
                // then the flag.
                if (this.ViewModel == null || this.ViewModel.Manager == null || this.ViewModel.Manager.CurrentSession == null)
                    return false;

                if (!this.ViewModel.SupportsSessionInfoRequesting)
                    return false;

                return base.CanExecute(parameter);
            }

            /// <summary>
            /// This command executes an SessionInfoRequest 
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                // Raised synchronously; with no handler nothing happens.
                this.ViewModel.OnSessionInfoDialogRequested();
            }

            protected override void ExecuteCommandCompleted() { }



            #endregion
        }

        #endregion

        #region OpenAboutViewModelCommand Class.

        /// <summary>
        /// Raises the About request; unlike the session-based commands it needs no manager or
        /// session.
        /// </summary>
        public class OpenAboutViewModelCommand : UserViewModelCommand
        {
            #region Constructors.

            public OpenAboutViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                this.IsManaged = false;
                // IsSilent is set explicitly here, alongside the two flags the other commands set.
                this.IsSilent = false;
                this.RunAsynchronously = false;
            }

            #endregion



            #region Command Members.

            /// <summary>
            /// No session or Supports-flag test, so availability depends only on the base class.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
                // The view model is read once into a local and checked for null before the request
                // is raised.
                UserViewModel viewModel = this.ViewModel;
                if (viewModel != null)
                    viewModel.OnAboutRequested();
            }

            protected override void ExecuteCommandCompleted() { }

            #endregion
        }

        #endregion

        #region OpenConfigurationViewModelCommand Class.

        /// <summary>
        /// Raises the options request for the page held in Page.
        /// </summary>
        public class OpenConfigurationViewModelCommand : UserViewModelCommand
        {
            #region Constructors.

            /// <summary>
            /// Initializes a new instance of the OpenConfigurationViewModelCommand class.
            /// </summary>
            public OpenConfigurationViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                // Unlike the other commands here, IsManaged is left at the base-class setting, and
                // IsSilent is set instead.
                this.IsSilent = false;
                this.RunAsynchronously = false;
            }

            #endregion



            #region Command Members.

            /// <summary>
            /// No session or flag test; availability depends only on the base class.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            /// <summary>
            /// Page must be set before Execute to pick the options page. It is not cleared
            /// afterwards, so the next execution reuses it unless it is changed.
            /// </summary>
            public OptionsPage Page { get; set; }

            protected override void ExecuteCommand(object parameter)
            {
                // Null-checked like the About command; the command parameter is ignored and Page
                // alone chooses the page.
                UserViewModel viewModel = this.ViewModel;
                if (viewModel != null)
                    viewModel.OnConfigurationRequested(Page);
            }

            /// <summary>
            /// Nothing to do when the command completes.
            /// </summary>
            protected override void ExecuteCommandCompleted() { }

            #endregion
        }

        #endregion

        #endregion // View Model Command Classes.

        #region Private Data Members.

        /// <summary>
        /// Stores a value indicating whether DisplayDialogRequested events can 
        /// be generated.
        /// </summary>
        private bool supportsDisplayDialogRequesting;

        /// <summary>
        /// Stores a value indicating whether LoadConfigurationRequested events can be 
        /// generated.
        /// </summary>
        private bool supportsLoadConfigurationRequesting;

        /// <summary>
        /// Stores a value indicating whether FileLocationRequested events can be 
        /// generated.
        /// </summary>
        private bool supportsFileLocationRequesting;

        #endregion

        #region Private Data Members.

        /// <summary>
        /// Stores a value indicating whether AcquisitionHistoryRequested events can be 
        /// generated.
        /// </summary>
        private bool supportsAcquisitionHistoryRequesting;

        #endregion // Private Data Members.

        #region Private Data Members.

        /// <summary>
        /// Stores a value indicating whether BackgroundProgressRequested events can be 
        /// generated.
        /// </summary>
        private bool supportsBackgroundProgressRequesting;

        #endregion

        #region Private Data Members.

        /// <summary>
        /// Stores a value indicating whether MRICommentRequested events can be 
        /// generated.
        /// </summary>
        private bool supportsMRICommentRequesting;

        #endregion

        #region Private Data Members.

        /// <summary>
        /// Stores a value indicating whether CollectorInstructionsRequested events can be 
        /// generated.
        /// </summary>
        private bool supportsCollectorInstructionsRequesting;

        #endregion

        #region Private Data Members.

        /// <summary>
        /// Stores a value indicating whether SessionInfoRequested events can be 
        /// generated.
        /// </summary>
        private bool supportsSessionInfoRequesting;

        #endregion

        #region Private Data Members.

        /// <summary>
        /// Stores a value indicating whether AboutRequested events can be 
        /// generated.
        /// </summary>
        private bool supportsAboutRequesting;

        #endregion

        #region Private Data Members.

        /// <summary>
        /// Stores a value indicating whether ConfigurationRequested events can be 
        /// generated.
        /// </summary>
        private bool supportsConfigurationRequesting;

        #endregion // Private Data Members.
    }
}
