using System;

using ElleRia.Utils;


namespace BelbeVia.UI.ViewModel.Commands
{
    /// <summary>
    /// Handles tasks associated with recalculating MRI(MWAV) scores and rebuilding reports.
    /// </summary>
    public class RecalculateMRIViewModelCommand : UserViewModelCommand
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RecalculateMRIViewModelCommand(UserViewModel viewModel)
            : base(viewModel)
        {
            // Runs on the calling thread under the managed progress pipeline, so the engine's
            // progress events arrive synchronously and can be forwarded directly.
            this.IsManaged = true;
            this.RunAsynchronously = false;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Initializes ProgressData for this instance.
        /// </summary>
        protected override void InitializeProgressData()
        {
            base.InitializeProgressData();

            this.ProgressData.Title = "Recalculating MRI Scores";
            this.ProgressData.Description = "Recalculating MRI Scores across the system and rebuilds the affected reports";
            // A total of -1 leaves the progress bar indeterminate, since the engine does not
            // report a count up front.
            this.ProgressData.TotalCount = -1;
        }

        /// <summary>
        /// Determines whether this instance can execute .
        /// </summary>
        /// <param name="parameter">Parameter to onsider</param>
        /// <returns>
        /// true if this instance can execute the specified parameter; otherwise, false.
        /// </returns>
        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter);
        }

        /// <summary>
        /// Executes command.
        /// </summary>
        /// <param name="parameter">Parameter to use when executing.</param>
        protected override void ExecuteCommand(object parameter)
        {
            UserViewModel viewModel = this.ViewModel;

            // Every engine piece used below and in the completion step must exist, and the engine
            // must report itself ready; otherwise the command fails with an exception instead of
            // doing a partial recalculation.
            if (viewModel.Manager == null ||
                viewModel.Manager.MriEngine == null ||
                !viewModel.Manager.MriEngine.IsMRIReadyToCalculate ||
                viewModel.Manager.AnalysisEngine == null)
            {
                throw new ApplicationException("MRI engine not available and ready");
            }

            // Progress is subscribed before the transaction opens and unsubscribed once the run
            // ends, committed or failed, so every progress report from the calculation reaches
            // this command and later runs of the engine do not.
            MalwareRatingIndexEngine mriEngine = viewModel.Manager.MriEngine;
            
            // monitor progress from engine, it is a synchronous engine so we are ok.
            mriEngine.Progress += new ProgressEventHandler(this.OnProgress);
            try
            {
                // ensure we can persist the new scores
                mriEngine.Database.BeginTransaction(false);
                try
                {
                    // calculate the malware rating index scores
                    mriEngine.CalculateMalwareRatingIndex(true);

                    // commit transaction to persist the new scores
                    mriEngine.Database.CommitTransaction();
                }
                catch
                {
                    // a failed calculation is rolled back, so the earlier scores stay as they were
                    mriEngine.Database.RollBackTransaction();
                    throw;
                }
            }
            finally
            {
                // remove progress from engine 
                mriEngine.Progress -= new ProgressEventHandler(this.OnProgress);
            }
        }

        /// <summary>
        /// Executes command completed.
        /// </summary>
        protected override void ExecuteCommandCompleted()
        {
            UserViewModel viewModel = this.ViewModel;

            // The completion step re-checks the manager state and also requires a current session,
            // returning quietly if any piece is gone, because it may run after the state has
            // changed.
            if (viewModel.Manager == null ||
                viewModel.Manager.CurrentSession == null ||
                viewModel.Manager.MriEngine == null ||
                !viewModel.Manager.MriEngine.IsMRIReadyToCalculate)
            {
                return;
            }

            MalwareRatingIndexEngine mriEngine = viewModel.Manager.MriEngine;

            mriEngine.OnCalculatingFinished();
        }

        #endregion
    }
}
