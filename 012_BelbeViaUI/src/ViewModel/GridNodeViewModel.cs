/*
 * Shows an audit-type grid as a navigation node and opens a detail node when a grid row is
 * double-clicked. Property setters notify through OnPropertyChanging and OnPropertyChanged, and
 * the overrides at the end of the class turn those notifications into hooks. Swapping the grid
 * model moves the SelectedItemChanged subscription, and changing IdFilter or Filter pushes the
 * value into the current grid model. The double-click command keeps the clicked row between
 * ExecuteCommand and ExecuteCommandCompleted, and then fills FullDetails on the owning node;
 * selecting the node clears it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows;
using BelbeVia.Data;
using Xceed.Wpf.DataGrid;
using BelbeVia.UI.ViewModel.AuditTypeFramework;

namespace BelbeVia.UI.ViewModel
{
  public class GridNodeViewModel : NavigationNodeViewModel
  {
    public GridNodeViewModel(AuditType auditType, AuditTypeContext context)
      : base(auditType)
    {
      // Assigning through the property runs OnVirtualizedGridViewModelChanged, so the new grid
      // model is subscribed to SelectedItemChanged at once. IdFilter is still null here, so the
      // next statement hands the grid model a null filter.
      VirtualizedGridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(auditType, context);
      VirtualizedGridViewModel.IdFilter = IdFilter;
      // Children starts empty, and ExecuteCommandCompleted treats an empty Children as the
      // condition for filling FullDetails.
      Children = new SortableObservableCollection<INavigationNodeViewModel>();
    }

    #region VirtualizedGridViewModel

    private IVirtualizedGridViewModel virtualizedGridViewModel = null;
    public IVirtualizedGridViewModel VirtualizedGridViewModel
    {
      get { return virtualizedGridViewModel; }
      set
      {
        // This is a reference comparison: reassigning the same instance raises no notifications
        // and leaves the event subscription as it is.
        if (value != virtualizedGridViewModel)
        {
          OnPropertyChanging("VirtualizedGridViewModel");
          virtualizedGridViewModel = value;
          OnPropertyChanged("VirtualizedGridViewModel");
        }
      }
    }

    /// <summary>
    /// This runs from OnPropertyChanging while the field still holds the outgoing grid model, so
    /// the handler is detached from that instance before the field is overwritten.
    /// </summary>
    protected virtual void OnVirtualizedGridViewModelChanging()
    {
      if (VirtualizedGridViewModel != null)
      {
        VirtualizedGridViewModel.SelectedItemChanged -= OnSelectedItemChanged;
      }
    }

    protected virtual void OnVirtualizedGridViewModelChanged()
    {
      if (VirtualizedGridViewModel != null)
      {
        VirtualizedGridViewModel.SelectedItemChanged += OnSelectedItemChanged;
      }
    }

    /// <summary>
    /// This handler does nothing here. The subscription binds this virtual method, so a derived
    /// node's override is what runs.
    /// </summary>
    protected virtual void OnSelectedItemChanged(object sender, EventArgs e)
    {
    }

    #endregion

    #region IdFilter

    private long? idFilter = null;
    public long? IdFilter
    {
      get { return idFilter; }
      set
      {
        if (value != idFilter)
        {
          OnPropertyChanging("IdFilter");
          idFilter = value;
          OnPropertyChanged("IdFilter");
        }
      }
    }

    /// <summary>
    /// The new value is forwarded, null included. A grid model assigned later does not get the
    /// current IdFilter from this hook.
    /// </summary>
    protected virtual void OnIdFilterChanged()
    {
      if (VirtualizedGridViewModel != null)
      {
        VirtualizedGridViewModel.IdFilter = IdFilter;
      }
    }

    #endregion

    #region Filter

    private IFilterSpec filter = null;
    public IFilterSpec Filter
    {
      get { return filter; }
      set
      {
        if (value != filter)
        {
          OnPropertyChanging("Filter");
          filter = value;
          OnPropertyChanged("Filter");
        }
      }
    }

    /// <summary>
    /// Unlike IdFilter, a null Filter is not forwarded: setting Filter back to null leaves the grid
    /// model's SecondaryFilter at its last non-null value.
    /// </summary>
    protected virtual void OnFilterChanged()
    {
      if (VirtualizedGridViewModel != null && Filter != null)
      {
        VirtualizedGridViewModel.SecondaryFilter = Filter;
      }
    }

    #endregion

    /// <summary>
    /// The command is created on first read and reused after that, so each node hands out one
    /// command instance.
    /// </summary>
    public DoubleClickViewModelCommand DoubleClickCommand
    {
      get
      {
        if (doubleClickCommand == null)
        {
          doubleClickCommand = new DoubleClickViewModelCommand(this);
        }
        return doubleClickCommand;
      }
    }

    private DoubleClickViewModelCommand doubleClickCommand = null;
    public class DoubleClickViewModelCommand : UserViewModelCommand
    {
      private Xceed.Wpf.DataGrid.DataRow Row;

      public DoubleClickViewModelCommand(UserViewModel viewModel)
        : base(viewModel)
      {
        IsSilent = true;
        RunAsynchronously = false;
      }

      public override bool CanExecute(object parameter)
      {
        return base.CanExecute(parameter);
      }

      protected override void ExecuteCommand(object parameter)
      {
        // A parameter that is not an Xceed DataRow leaves Row unchanged, so the completion step
        // still acts on the previously recorded row.
        Xceed.Wpf.DataGrid.DataRow row = parameter as Xceed.Wpf.DataGrid.DataRow;
        if (row != null)
        {
          Row = row;
        }
      }

      protected override void ExecuteCommandCompleted()
      {
        GridNodeViewModel viewModel = ViewModel as GridNodeViewModel;
        if (viewModel == null || Row == null) return;

        DataRowView drv = Row.DataContext as DataRowView;
        if (drv == null) return;

        // The details come from the grid model's DetailsViewModel, not from the clicked row.
        // Without one, the double-click does nothing further.
        if (viewModel != null && viewModel.VirtualizedGridViewModel != null && viewModel.VirtualizedGridViewModel.DetailsViewModel != null)
        {
          // display ItemDetailsNodeViewModel as first line in document
          ItemDetailsNodeViewModel itemDetailsNodeViewModel = new ItemDetailsNodeViewModel() { DisplayName = "Full Detailed Information", Parent = viewModel, NavigationModel = viewModel.NavigationModel, AuditTypeContext = AuditTypeContext.Instance };
          // Only a node with no children gets the detail node in FullDetails as a one-item list.
          // Otherwise the detail node is still created, given the details view model and selected,
          // but is not put in FullDetails.
          if (viewModel.Children == null || viewModel.Children.Count <= 0)
          {
            viewModel.ShowingFullDetails = true;
            viewModel.FullDetails = new List<object> { itemDetailsNodeViewModel };
          }
          itemDetailsNodeViewModel.AuditItemViewModel = viewModel.VirtualizedGridViewModel.DetailsViewModel;
          itemDetailsNodeViewModel.IsSelected = true;
        }
      }
    }

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region ShowingFullDetails

    private bool showingFullDetails = false;
    public bool ShowingFullDetails
    {
      get { return showingFullDetails; }
      set
      {
        if (value != showingFullDetails)
        {
          OnPropertyChanging("ShowingFullDetails");
          showingFullDetails = value;
          OnPropertyChanged("ShowingFullDetails");
        }
      }
    }

    #endregion

    #region FullDetails
    
    private List<object> fullDetails = null;
    public List<object> FullDetails
    {
      get { return fullDetails; }
      set
      {
        if (value != fullDetails)
        {
          OnPropertyChanging("FullDetails");
          fullDetails = value;
          OnPropertyChanged("FullDetails");
        }
      }
    }

    #endregion

    /// <summary>
    /// When the node itself becomes selected, double-click details are dropped and both properties
    /// return to their initial false and null.
    /// </summary>
    public override void OnIsSelectedChanged()
    {
      if (IsSelected)
      {
        ShowingFullDetails = false;
        FullDetails = null;
      }

      base.OnIsSelectedChanged();
    }

    protected override void OnPropertyChanging(string property)
    {
      switch (property)
      {
        case "VirtualizedGridViewModel": OnVirtualizedGridViewModelChanging(); break;
      }
      base.OnPropertyChanging(property);
    }

    /// <summary>
    /// The per-property hooks run before the base notification, so the subscription and grid
    /// filters are already updated when listeners hear of the change.
    /// </summary>
    protected override void OnPropertyChanged(string property)
    {
      switch (property)
      {
        case "IdFilter": OnIdFilterChanged(); break;
        case "Filter": OnFilterChanged(); break;
        case "VirtualizedGridViewModel": OnVirtualizedGridViewModelChanged(); break;
      }
      base.OnPropertyChanged(property);
    }
  }
}
