using System;
using System.Windows.Threading;

using log4net;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Holds the suggested investigative filters for a node and pushes the chosen one into the
    /// parent grid's secondary filter.
    /// </summary>
    public class InvestigativeTipsViewModel : UserViewModel
    {
        #region INavigationNodeViewModel ParentNode (read/write, Property Changed Notification, Calls OnParentNodeChanged())
        private INavigationNodeViewModel parentNode;
        /// <summary>
        /// Gets or sets the parent node.  The ParentNode is determined after the tree structure has been built.
        /// </summary>
        /// <value>The parent node.</value>
        public INavigationNodeViewModel ParentNode
        {
            get { return parentNode; }
            set
            {
                // Reference comparison means assigning the same instance twice raises no events
                // and does not reselect the filter.
                if (value != parentNode)
                {
                    OnPropertyChanging("ParentNode");
                    parentNode = value;
                    OnPropertyChanged("ParentNode");
                }
            }
        }

        /// <summary>
        /// Called when [parent node changed].
        /// </summary>
        protected virtual void OnParentNodeChanged()
        {
        }
        #endregion

        #region InvestigativeStep/InvestigativeFilter Step (read/write, Property Changed Notification)
        private InvestigativeStep step;
        /// <summary>
        /// Gets or sets the step.
        /// </summary>
        /// <value>The step.</value>
        public InvestigativeStep Step
        {
            get { return step; }
            set
            {
                if (value != step)
                {
                    OnPropertyChanging("Step");
                    step = value;
                    OnPropertyChanged("Step");
                }
            }
        }
        #endregion

        #region InvestigativeFilter SelectedFilter (read/write, Property Changed Notification, Calls OnSelectedFilterChanged())
        private InvestigativeFilter selectedFilter;

        /// <summary>
        /// Gets or sets the selected filter.
        /// </summary>
        /// <value>The selected filter.</value>
        public InvestigativeFilter SelectedFilter
        {
            get { return selectedFilter; }
            set
            {
                // Setting the same filter again does not refresh the grid, because the change
                // events are skipped.
                if (value != selectedFilter)
                {
                    OnPropertyChanging("SelectedFilter");
                    selectedFilter = value;
                    OnPropertyChanged("SelectedFilter");
                }
            }
        }

        /// <summary>
        /// Called when [selected filter changing].
        /// </summary>
        private void OnSelectedFilterChanging()
        {
            // This runs from OnPropertyChanging, before the field is replaced, so it clears the
            // flag on the outgoing filter.
            if (SelectedFilter != null)
            {
                SelectedFilter.IsSelected=false;
            }
        }

        /// <summary>
        /// Called when [selected filter changed].
        /// </summary>
        private void OnSelectedFilterChanged()
        {
            // Setting null only deselects the old filter; the grid keeps its last secondary
            // filter.
            if (SelectedFilter != null)
            {
                SelectedFilter.IsSelected = true;
                PushSelectedFilterToGrid();
            }
        }

        /// <summary>
        /// Pushes the selected filter to the grid.
        /// </summary>
        protected virtual void PushSelectedFilterToGrid()
        {
            if (this.SelectedFilter == null)
            {
                return;
            }

            // Only a GridNodeViewModel parent can receive the filter; any other parent, or none,
            // leaves the grid untouched.
            GridNodeViewModel gridNode = this.ParentNode as GridNodeViewModel;

            if (gridNode == null || gridNode.VirtualizedGridViewModel == null)
            {
                return;
            }

            IVirtualizedGridViewModel virtualizedGrid = gridNode.VirtualizedGridViewModel;

            if (virtualizedGrid.SecondaryFilter == null)
            {
                virtualizedGrid.SecondaryFilter = new SimpleFilterSpec();
            }

            // The selected filter's spec replaces the secondary filter outright and is not merged
            // with it; Refresh then reloads the rows.
            virtualizedGrid.SecondaryFilter = this.SelectedFilter.Filter;
            virtualizedGrid.Refresh();
        }
        #endregion

        #region ApplyFilterViewModelCommand ApplyFilterCommand (read-only)
        private ApplyFilterViewModelCommand applyFilterCommand;

        /// <summary>
        /// Gets the apply filter command.
        /// </summary>
        /// <value>The apply filter command.</value>
        public ApplyFilterViewModelCommand ApplyFilterCommand
        {
            get
            {
                // The command is created lazily and then reused for the life of this view model.
                if (applyFilterCommand == null)
                {
                    applyFilterCommand = new ApplyFilterViewModelCommand(this);
                }

                return applyFilterCommand;
            }
        }
        #endregion

        #region Class ApplyFilterViewModelCommand : UserViewModelCommand
        /// <summary>
        /// An apply filter command that will reload the grid as necessary.
        /// </summary>
        public class ApplyFilterViewModelCommand : UserViewModelCommand
        {
            private InvestigativeFilter filter;
            
            /// <summary>
            /// Initializes a new instance of the <see cref="ApplyFilterViewModelCommand"/> class.
            /// </summary>
            /// <param name="model">The model.</param>
            public ApplyFilterViewModelCommand(UserViewModel model)
                : base(model)
            {
                //because this is called automatically, we don't want the command refreshing the
                //screen constantly
                this.IsSilent = true;

                // Keeping the command synchronous means the selection is queued to the dispatcher
                // during Execute instead of on a worker thread.
                this.RunAsynchronously = false;
            }

            /// <summary>
            /// Will execute the command.  Override in subclass.
            /// </summary>
            /// <param name="parameter">The parameter.</param>
            protected override void ExecuteCommand(object parameter)
            {
                // The last parameter is kept in a field, so the closure below reads whatever that
                // field holds when the dispatcher runs it.
                this.filter = parameter as InvestigativeFilter;

                if (filter == null)
                {
                    return;
                }

                InvestigativeTipsViewModel iTipViewModel = this.ViewModel as InvestigativeTipsViewModel;
                // Without a parent node there is no grid to filter, so the command does nothing.
                if (iTipViewModel == null || iTipViewModel.ParentNode == null)
                {
                    return;
                }

                // Selection changes raise property events that update bound UI state, so they are
                // queued at normal priority through Invoke.
                Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        iTipViewModel.SelectedFilter = filter;
                    }
                ));
            }

            /// <summary>
            /// Will execute after the execute command finishes.  Override in subclass.
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
            }
        }
        #endregion

        #region Overridden methods

        #region OnPropertyChanging(string property)
        /// <summary>
        /// Raises the <see cref="E:PropertyChanging"/> event.
        /// </summary>
        /// <param name="property">The property.</param>
        protected override void OnPropertyChanging(string property)
        {
            switch (property)
            {
                // Deselection has to happen here, while SelectedFilter still returns the old
                // value.
                case "SelectedFilter":
                    OnSelectedFilterChanging();
                    break;
            }

            base.OnPropertyChanging(property);
        }
        #endregion
        #region OnPropertyChanged(string property)
        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="property">The property.</param>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                // Selecting the new filter and pushing it to the grid happen before listeners get
                // PropertyChanged.
                case "SelectedFilter":
                    OnSelectedFilterChanged();
                    break;
                case "ParentNode":
                    // OnParentNodeChanged is a hook for subclasses; it is called here because the
                    // ParentNode setter does not call it itself.
                    OnParentNodeChanged();
                    break;
            }

            base.OnPropertyChanged(property);
        }
        #endregion
        #endregion
    }
}
