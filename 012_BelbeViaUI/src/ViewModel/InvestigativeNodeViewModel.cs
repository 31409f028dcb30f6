/*
 * Wraps another navigation node, the BaseNode, as one step of an investigation. The step copies
 * that node's loading-problem text, flags and issue list, forwards its grid double-click command,
 * and applies a chosen InvestigativeFilter to its grid. Setting BaseNode runs InitializeNode,
 * whose InitializeIssues override runs the base checks, then initializes the base node and copies
 * its results. Filter choice flows from ApplyFilterCommand to SelectedFilter. The changing and
 * changed hooks of SelectedFilter move the IsSelected mark from the old filter to the new one and
 * push the new filter to the grid's secondary filter.
 */
using System.Windows.Controls;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel {
	using log4net;
	using System.Reflection;

	public class InvestigativeNodeViewModel : NavigationNodeViewModel {
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private INavigationNodeViewModel baseNode;
		private bool completed;
		private InvestigativeStep step;
		private InvestigativeFilter selectedFilter;
		private ApplyFilterViewModelCommand applyFilterCommand;

		public INavigationNodeViewModel BaseNode {
			get { return this.baseNode; }
			set {
				if (value != this.baseNode) {
					OnPropertyChanging("BaseNode");
					this.baseNode = value;
					OnPropertyChanged("BaseNode");
				}
			}
		}
		/// <summary>
		/// InitializeNode returns early once this node is initialized, so only a BaseNode set made
		/// before the first successful initialization recomputes the issues here.
		/// </summary>
		protected virtual void OnBaseNodeChanged() {
			this.InitializeNode();
		}

		/// <summary>
		/// Null unless the base node is a GridNodeViewModel, so bindings get no double-click
		/// behaviour for other kinds of base node.
		/// </summary>
		public GridNodeViewModel.DoubleClickViewModelCommand DoubleClickCommand {
			get {
				GridNodeViewModel base_node = this.BaseNode as GridNodeViewModel;
				if (base_node == null) {
					return null;
				}
				else {
					return base_node.DoubleClickCommand;
				}
			}
		}

		public bool Completed {
			get { return this.completed; }
			set {
				if (value != this.completed) {
					OnPropertyChanging("Completed");
					this.completed = value;
					OnPropertyChanged("Completed");
				}
			}
		}

		public InvestigativeStep Step {
			get { return this.step; }
			set {
				if (value != this.step) {
					OnPropertyChanging("Step");
					this.step = value;
					OnPropertyChanged("Step");
				}
			}
		}

		public InvestigativeFilter SelectedFilter {
			get { return this.selectedFilter; }
			set {
				if (value != this.selectedFilter) {
					OnPropertyChanging("SelectedFilter");
					this.selectedFilter = value;
					OnPropertyChanged("SelectedFilter");
				}
			}
		}
		private void OnSelectedFilterChanging() {
			if (this.SelectedFilter != null) {
				this.SelectedFilter.IsSelected = false;
			}
		}
		private void OnSelectedFilterChanged() {
			if (this.SelectedFilter != null) {
				this.SelectedFilter.IsSelected = true;
				this.PushSelectedFilterToGrid();
			}
		}
		/// <summary>
		/// Does nothing unless a filter is selected and the base node is a grid with a virtualized
		/// grid model. In that case it replaces the grid's secondary filter and refreshes the grid
		/// so the rows reflect the filter.
		/// </summary>
		protected virtual void PushSelectedFilterToGrid() {
			if (this.SelectedFilter == null) {
				return;
			}

			// We have decided, for the time being, that we do not want to try an universally shoehorn filters into 
			// non virtualized pieces.

			GridNodeViewModel gridNode = this.BaseNode as GridNodeViewModel;
			if (gridNode == null) {
				return;
			}

			IVirtualizedGridViewModel virtualizedGrid = gridNode.VirtualizedGridViewModel;
			if (virtualizedGrid == null) {
				return;
			}

			if (virtualizedGrid.SecondaryFilter == null) {
				virtualizedGrid.SecondaryFilter = new SimpleFilterSpec();
			}
			virtualizedGrid.SecondaryFilter = this.SelectedFilter.Filter;
			virtualizedGrid.Refresh();
		}
		public ApplyFilterViewModelCommand ApplyFilterCommand {
			get {
				if (this.applyFilterCommand == null) {
					this.applyFilterCommand = new ApplyFilterViewModelCommand(this);
				}
				return this.applyFilterCommand;
			}
		}

		protected override void InitializeIssues() {
			// First, call the base class to initialize any issues
			base.InitializeIssues();

			// Also check our issues to see how quiet we want to be.  We want to know if my base node HasProblems
			// And someone else would like to know if we can still render OUR content
			if (this.BaseNode != null) {
				// Makes the base node compute its own problems before they are copied. If the base
				// node is already initialized, this call returns at once.
				this.BaseNode.InitializeNode();

				// Unless we've had someone change these, lets just match.
				this.LoadingProblemsTitle = this.BaseNode.LoadingProblemsTitle;
				this.LoadingProblemsDescription = this.BaseNode.LoadingProblemsDescription;
				this.HasLoadingProblems = this.BaseNode.HasLoadingProblems;

				// Assigning Issues runs OnIssuesChanged on this node, which rebuilds TopIssues and
				// the overflow values from the base node's list.
				this.Issues = this.BaseNode.Issues;
			}
		}

		protected override void OnPropertyChanging(string property) {
			switch (property) {
				case "SelectedFilter":
					// Runs before the field is assigned, so SelectedFilter still returns the old
					// filter, and that filter is the one unmarked.
					OnSelectedFilterChanging();
					break;
			}
			base.OnPropertyChanging(property);
		}
		protected override void OnPropertyChanged(string property) {
			switch (property) {
				case "SelectedFilter":
					OnSelectedFilterChanged();
					break;
				// Hooks run before the name is passed on to the base class, whose own dispatch
				// handles names such as Issues and IsSelected.
				case "BaseNode":
					OnBaseNodeChanged();
					break;
			}
			base.OnPropertyChanged(property);
		}

		public class ApplyFilterViewModelCommand : UserViewModelCommand {
			private InvestigativeFilter filter;

			public ApplyFilterViewModelCommand(UserViewModel model) : base(model) { 
				this.IsSilent = true;
				this.RunAsynchronously = false;
			}

			protected override void ExecuteCommand(object parameter) { 
				// Parameters that are not filters, and nodes without a BaseNode, are ignored, so
				// the selection changes only when there is a base node to apply it to.
				this.filter = parameter as InvestigativeFilter;
				if (this.filter == null) {
					return;
				}

				InvestigativeNodeViewModel viewModel = this.ViewModel as InvestigativeNodeViewModel;
				if (viewModel == null || viewModel.BaseNode == null) {
					return;
				}
				viewModel.SelectedFilter = this.filter;
			}
			protected override void ExecuteCommandCompleted() { }

		}
	}
}
