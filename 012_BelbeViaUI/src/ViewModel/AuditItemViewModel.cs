/*
 * Loads one detail row for an audit item from the current session's database and exposes it as
 * RowInfo. A new RowID, or the engine's CalculatingFinished for step items, calls UpdateContent.
 * UpdateContent starts the asynchronous PopulateDetailsRowCommand when it can run; if it can't, it
 * flags the request so that the command's ExecuteCompleted handler runs it again. The command
 * works off the UI thread and hands LoadInProgress and RowInfo changes back through Invoke.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Threading;

using BelbeVia.Core;
using BelbeVia.Data;

using log4net;
using System.Windows;
using System.Data.SqlClient;

namespace BelbeVia.UI.ViewModel
{
    public class AuditItemViewModel : AuditItemViewModelBase
    {
        #region Constructors

        /// <summary>
        /// The base constructor calls InitializeViewModel, so the override below runs before this
        /// body.
        /// </summary>
        public AuditItemViewModel() 
            : base()
        { 
        }

        /// <summary>
        /// Subscribes before the base setup; Manager and its MriEngine must already exist when the
        /// item is constructed, or this throws. The handler holds the item weakly, so the long-lived
        /// engine does not keep a discarded item alive; once the item is collected the handler removes
        /// itself.
        /// </summary>
        protected override void InitializeViewModel()
        {
            MalwareRatingIndexEngine engine = this.Manager.MriEngine;
            WeakReference<AuditItemViewModel> item = new WeakReference<AuditItemViewModel>(this);
            // The handler is declared null first so the lambda can refer to itself when it
            // unsubscribes.
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                AuditItemViewModel target;
                if (item.TryGetTarget(out target))
                    target.Engine_CalculatingFinished(sender, e);
                else
                    engine.CalculatingFinished -= handler;
            };
            engine.CalculatingFinished += handler;
            base.InitializeViewModel();
        }
        #endregion

        #region RowInfo DependencyProperty

        private DataRow rowInfo;
        /// <summary>
        /// The setter compares references, so assigning the same DataRow instance again raises no
        /// notification and does not recompute Hash.
        /// </summary>
        public DataRow RowInfo
        {
            get { return rowInfo; }
            set
            {
                if (value != rowInfo)
                {
                    OnPropertyChanging("RowInfo");
                    rowInfo = value;
                    OnPropertyChanged("RowInfo");
                }
            }
        }

        /// <summary>
        /// When RowInfo becomes null or has no Hash column, Hash keeps its previous value. A DBNull
        /// in the column becomes an empty string through ToString.
        /// </summary>
        protected virtual void OnRowInfoChanged()
        {
            if (this.RowInfo != null && this.RowInfo.Table.Columns.Contains("Hash"))
            {
                this.Hash = this.RowInfo["Hash"].ToString();
            }
        }

        /// <summary>
        /// Each new RowID starts a reload. The load runs asynchronously; Hash is set when its row
        /// arrives.
        /// </summary>
        protected override void OnRowIDChanged()
        {            
            this.UpdateContent();
        }
        #endregion
        
        /// <summary>
        /// Runs the load on the calling thread. If CanExecute is false, the request is dropped;
        /// unlike UpdateContent, no retry is recorded.
        /// </summary>
        public void UpdateContentSynchronously()
        {
            if (this.PopulateDetailsRowCommand.CanExecute(null))
            {
                this.PopulateDetailsRowCommand.ExecuteSynchronously(null);
            }
        }

        /// <summary>
        /// Set when a reload is asked for while the command cannot run, and cleared when a load
        /// starts.
        /// </summary>
        private bool updateRequested;

        /// <summary>
        /// Requests coalesce. If RowID changes twice during a running load, both calls only set the
        /// flag, and the completion handler runs one reload with the latest RowID.
        /// </summary>
        public void UpdateContent()
        {
            if (this.PopulateDetailsRowCommand.CanExecute(null))
            {
                this.updateRequested = false;
                this.PopulateDetailsRowCommand.Execute(null);
            }
            else
            {
                this.updateRequested = true;
            }
        }

        /// <summary>
        /// Reruns only a request that was deferred; a completed load with no pending request ends
        /// here.
        /// </summary>
        void populateDetailsRowCommand_ExecuteCompleted(object sender, EventArgs e)
        {
            if (this.updateRequested)
            {
                this.UpdateContent();
            }
        }

        /// <summary>
        /// RowID and AuditType are dispatched by the base override. Hash is set, and notified,
        /// before listeners hear that RowInfo changed.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "RowInfo":
                    this.OnRowInfoChanged();
                    break;
            }
            base.OnPropertyChanged(property);
        }

        #region Populate Content

        #region UpdateQuery DependencyProperty

        private string updateQuery;
        /// <summary>
        /// SQL text for the detail load. The command refuses to run while it is null or empty.
        /// </summary>
        public string UpdateQuery
        {
            get { return updateQuery; }
            set
            {
                if (value != updateQuery)
                {
                    OnPropertyChanging("UpdateQuery");
                    updateQuery = value;
                    OnPropertyChanged("UpdateQuery");
                }
            }
        }

        #endregion

        private PopulateDetailsRowViewModelCommand populateDetailsRowCommand;
        /// <summary>
        /// Created on first access. Because the instance is cached, ExecuteCompleted is subscribed
        /// once per item.
        /// </summary>
        public PopulateDetailsRowViewModelCommand PopulateDetailsRowCommand
        {
            get
            {
                if (this.populateDetailsRowCommand == null)
                {
                    this.populateDetailsRowCommand = new PopulateDetailsRowViewModelCommand(this);
                    this.populateDetailsRowCommand.ExecuteCompleted += new EventHandler(populateDetailsRowCommand_ExecuteCompleted);
                }
                return populateDetailsRowCommand;
            }
        }

        /// <summary>
        /// Only StepItem items reload after a calculation; other audit types ignore the event.
        /// </summary>
        void Engine_CalculatingFinished(object sender, EventArgs e)
        {
            if (this.AuditType == AuditType.StepItem)
            {
                UpdateContent();
            }
        }

        public class PopulateDetailsRowViewModelCommand : UserViewModelCommand
        {
            public PopulateDetailsRowViewModelCommand(UserViewModel viewModel) : base(viewModel)
            {
                this.IsManaged = false;
                this.RunAsynchronously = true;
                this.IsSilent = true;
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            /// <summary>
            /// Runs off the UI thread, so every property set on the model goes through Invoke.
            /// Missing session, closed database or empty query throw before LoadInProgress is set.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                AuditItemViewModel model = this.ViewModel as AuditItemViewModel;

                if (model.Manager == null || model.Manager.CurrentSession == null)
                {
                    throw new ApplicationException("Database not available");
                }

                IDatabaseInterface database = model.Manager.CurrentSession.Database;
                if (database == null || !database.IsOpen)
                {
                    throw new ApplicationException("Can not update, database not yet opened.");
                }

                if (string.IsNullOrEmpty(model.UpdateQuery))
                {
                    throw new ApplicationException("Can not update, query is empty.");
                }

                // LoadInProgress is set only after every check has passed, so the finally below
                // always resets a flag this run set.
                this.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                        {
                            model.LoadInProgress = true;
                        }));

                try
                {
                    // Only the first row is used; RowID is passed as the @RowID parameter, which
                    // UpdateQuery is expected to reference, and the page's AuditType as @AuditType.
                    DataRow tempresult = database.ExecuteQueryFirstRowOnly(model.UpdateQuery, new QueryParameter("@RowID", model.RowID), new QueryParameter("@AuditType", model.AuditType.ToString()));

                    // Assigning on the UI thread also runs OnRowInfoChanged there, so Hash changes
                    // on that thread.
                    this.Invoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            model.RowInfo = tempresult;
                        }));
                }
                catch (Exception e)
                {
                    // On failure the old row is cleared; Hash keeps its value because
                    // OnRowInfoChanged skips a null row. The exception then propagates to the
                    // command.
                    this.Invoke(DispatcherPriority.Normal,
                        new Action(() =>
                            {
                                model.RowInfo = null;
                            }));
                    throw e;
                }
                finally
                {
                    // Runs on success and failure alike, so the item never stays marked as
                    // loading.
                    this.Invoke(DispatcherPriority.Normal,
                        new Action(() =>
                            {
                                model.LoadInProgress = false;
                            }));
                }
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }
        #endregion
    }
}
