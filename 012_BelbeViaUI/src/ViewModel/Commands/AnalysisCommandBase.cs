/*
 * Defines commands that drive an IAnalysisEngine and relay its progress into the command's
 * progress data. Assigning AnalysisEngine runs the overridden property-change hooks. Before the
 * field changes, OnPropertyChanging detaches the Progress handler from the old engine; after the
 * change, OnPropertyChanged attaches it to the new one, so only the current engine feeds progress.
 * Each progress event copies its description and count on the dispatcher. A Completed or Failed
 * state finishes the command, and any other state raises a progress notification. CanExecute is
 * false until an engine is set. The concrete commands differ in which engine calls they make and
 * whether they run asynchronously.
 */
using System;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel.Commands
{
    /// <summary>
    /// Base class for analysis commands
    /// </summary>
    public abstract class AnalysisCommandBase : UserViewModelCommand
    {
        #region Private Fields

        /// <summary>
        /// Changed only through AnalysisEngine, so the Progress subscription moves together with
        /// the engine reference.
        /// </summary>
        private IAnalysisEngine analysisEngine;

        #endregion // PrivateFields

        #region Constructor

        public AnalysisCommandBase(UserViewModel viewModel) 
            : base(viewModel)
        {
            // Base defaults: asynchronous, unmanaged and not silent. PreAnalysisCommand and
            // CheckAnalysesCommand override some of these.
            this.RunAsynchronously = true;
            this.IsManaged = false;
            this.IsSilent = false;
        }

        #endregion //Constructor

        #region Public Properties

        public IAnalysisEngine AnalysisEngine
        {
            get { return analysisEngine; }
            set
            {
                if (value != analysisEngine)
                {
                    OnPropertyChanging("AnalysisEngine");
                    analysisEngine = value;
                    OnPropertyChanged("AnalysisEngine");
                }
            }
        }
        #endregion // Public Properties

        #region Protected Methods

        /// <summary>
        /// Runs from OnPropertyChanging, before the field is assigned, so AnalysisEngine still
        /// returns the old engine here. Removing a newly created delegate works because delegates
        /// compare equal when their target and method match.
        /// </summary>
        protected virtual void OnAnalysisEngineChanging() 
        {
            if (this.AnalysisEngine != null)
            {
                this.AnalysisEngine.Progress -= new ProgressEventHandler(OnProgress);
            }
        }

        /// <summary>
        /// Runs after assignment, so the handler is attached to the new engine. Assigning the same
        /// engine again raises nothing, so no duplicate subscription results.
        /// </summary>
        protected virtual void OnAnalysisEngineChanged() 
        {
            if (this.AnalysisEngine != null)
            {
                this.AnalysisEngine.Progress += new ProgressEventHandler(OnProgress);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke waits for the update, so ProgressData already holds this event's
        /// description and count before the state is checked. For example, a Failed event calls
        /// FinishProgress with true and the engine's exception.
        /// </summary>
        protected override void OnProgress(object sender, ProgressEventArgs args)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                this.ProgressData.Description = args.Progress.Description;
                this.ProgressData.CompletedCount = args.Progress.CompletedCount;
            }));
            if (args.Progress.State == ProgressState.Completed ||
                args.Progress.State == ProgressState.Failed)
            {
                // Analysis is done. Raise the completion event
                this.FinishProgress(args.Progress.State == ProgressState.Failed, args.Progress.Exception);
            }
            else
            {
                // Raise the progress activity event
                this.OnProgress(this.ProgressData);
            }
        }

        /// <summary>
        /// AllowsCancel is set before the base initialization runs. The title and description are
        /// assigned after it, so they replace whatever the base set.
        /// </summary>
        protected override void InitializeProgressData()
        {
            this.AllowsCancel = true;

            base.InitializeProgressData();

            this.ProgressData.Title = "Analyzing Audit Data";
            this.ProgressData.Description = "Preparing Analysis Session for Analysis";
        }

        public override bool CanExecute(object parameter)
        {
            if (this.AnalysisEngine == null)
            {
                return false;
            }
            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommandCompleted()
        {
           
        }

        #endregion // ProtectedMethods

        #region Overridden/Event Handlers

        /// <summary>
        /// In both property overrides, the engine hook runs before the base notification: the
        /// detach happens before listeners hear of the change, and the attach happens before
        /// listeners see the new value.
        /// </summary>
        protected override void OnPropertyChanging(string property)
        {
            switch (property)
            {
                case ("AnalysisEngine"):
                    this.OnAnalysisEngineChanging();
                    break;
            }
            base.OnPropertyChanging(property);
        }

        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case ("AnalysisEngine"):
                    this.OnAnalysisEngineChanged();
                    break;
            }
            base.OnPropertyChanged(property);
        }

        #endregion // OverriddenMethods
    }

    /// <summary>
    /// Calculates Agent Event Boundaries
    /// </summary>
    public class CalculateAgentEventBoundariesAnalysisCommand : AnalysisCommandBase
    {
        #region Constructor

        public CalculateAgentEventBoundariesAnalysisCommand(UserViewModel viewModel) 
            : base(viewModel)
        {
            // No additional code
        }

        #endregion //Constructor

        #region Overriden/Event Handlers

        protected override void ExecuteCommand(object parameter)
        {
            // Runs only the agent event boundary step, using the base defaults (asynchronous,
            // unmanaged).
            AnalysisEngine.AnalyzeAgentEventBoundaries();
        }

        #endregion // OverridenMethods
    }

    public class PreAnalysisCommand : AnalysisCommandBase
    {
        #region Constructor

        public PreAnalysisCommand(UserViewModel viewModel)
            : base(viewModel)
        {
            // Runs synchronously and as a managed command, unlike the base defaults.
            this.RunAsynchronously = false;
            this.IsManaged = true;
            this.IsSilent = false;
        }

        #endregion //Constructor

        #region Overriden Methods
        protected override void InitializeProgressData()
        {
            base.InitializeProgressData();
            // The total of 9 matches the nine engine calls in ExecuteCommand. CompletedCount is
            // filled in from the engine's own progress events.
            this.ProgressData.TotalCount = 9;   
        }

        protected override void ExecuteCommand(object parameter)
        {
            this.AnalysisEngine.DetermineUniqueFilterFields();
            this.AnalysisEngine.AnalyzeAgentEventBoundaries();
            this.AnalysisEngine.CreateRegistryTree();
            this.AnalysisEngine.CreateDirectoryTree();
            this.AnalysisEngine.CreateDeviceTree();
            this.AnalysisEngine.AnalyzeHookTrustStatus();
            this.AnalysisEngine.CalculateMalwareRatingIndex(false);
            this.AnalysisEngine.CreateProcessTree();
            this.AnalysisEngine.PerformMD5Whitelisting();
        }

        #endregion // OverridenMethods
    }
    /// <summary>
    /// Checks analyses 
    /// </summary>
    public class CheckAnalysesCommand : AnalysisCommandBase
    {
        #region Constructor

        public CheckAnalysesCommand(UserViewModel viewModel)
            : base(viewModel)
        {
            // Only the asynchronous default changes; IsManaged and IsSilent keep the base values.
            this.RunAsynchronously = false;
        }

        #endregion //Constructor

        #region Overriden/Event Handlers

        protected override void ExecuteCommand(object parameter)
        {
            AnalysisEngine.CheckAnalyses();
        }

        #endregion // OverriddenMethods
    }
}
