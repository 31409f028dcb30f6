/*
 * This node keeps a process details pane in step with its id filter. When the base class reports
 * an id filter change, the override runs the base handling first and then rebuilds the pane.
 * IsProcessBound mirrors whether IdFilter has a value. DetailsViewModel becomes a new pane for
 * that id, or null when no filter is set. Both properties raise changing and changed notifications
 * only when their value actually differs.
 */
namespace BelbeVia.UI.ViewModel {
    public class ProcessBoundGridNodeViewModel : GridNodeViewModel {

        #region Fields

        private bool isProcessBound;
        private ProcessDetailPaneViewModel detailsViewModel;

        #endregion // Fields

        #region Construction

        public ProcessBoundGridNodeViewModel(AuditType virtualizedGridViewModelType, AuditTypeContext context)
            : base(virtualizedGridViewModelType, context) {
            
        }

        #endregion // Construction

        #region Base Overrides
        protected override void OnIdFilterChanged() {
            // The base handling runs before the pane is rebuilt from IdFilter.
            base.OnIdFilterChanged();
            InitializeProcessDetailsViewModel();
        }

        #endregion // Base Overrides

        #region Properties

        public bool IsProcessBound {
            get { return isProcessBound; }
            set {
                if (value != isProcessBound) {
                    OnPropertyChanging("IsProcessBound");
                    isProcessBound = value;
                    OnPropertyChanged("IsProcessBound");
                }
            }
        }

        public ProcessDetailPaneViewModel DetailsViewModel {
            get { return detailsViewModel; }
            set {
                if (value != detailsViewModel) {
                    OnPropertyChanging("DetailsViewModel");
                    detailsViewModel = value;
                    OnPropertyChanged("DetailsViewModel");
                }
            }
        }

        #endregion // Properties

        #region Helpers

        void InitializeProcessDetailsViewModel() {
            // For example, an IdFilter of 42 sets IsProcessBound to true and creates a pane with
            // ID 42, while a null IdFilter sets it to false and clears the pane.
            IsProcessBound = IdFilter.HasValue;
            if (IsProcessBound) {
                // A new pane is created even if the id is the same as before.
                DetailsViewModel = new ProcessDetailPaneViewModel() { ID = IdFilter.Value };
            }
            else {
                DetailsViewModel = null;
            }
        }

        #endregion // Helpers
    }
}
