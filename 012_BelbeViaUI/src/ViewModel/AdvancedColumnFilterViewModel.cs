/*
 * Base view model for a column's filter popup: it holds the column's ColumnProfile, the editing
 * filter (ColumnFilterViewModel) and the popup flags, and exposes the column's filter spec through
 * GetFindFilter. ExecuteFilter works only with a CachedVirtualizedGridViewModel, replacing its
 * Filter with what GetFilters returns, then recomputes HasFilter and clears IsFilterChanged.
 * Setting AllowedToExecuteFilter back to true re-runs ExecuteFilter from OnPropertyChanged, so a
 * derived class can batch changes by lowering the flag first. The set-filter and close-popup
 * commands act in ExecuteCommandCompleted.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelbeVia.UI.ViewModel
{
  public class AdvancedColumnFilterViewModel : UserViewModel, INotifyPropertyChanged, INotifyPropertyChanging
  {
    public enum ColumnFilterType : int
    {
      SingleNumber = 0,
      NumberRange,
      NumberRangeWithUnits,
      Hex,
      Duration,
      Hash,
      DateTime,
      Tag,
      CheckboxList,
      String,
    }

    /// <summary>
    /// Leaves Profile null, so Field and Type throw a NullReferenceException until Profile is set.
    /// </summary>
    public AdvancedColumnFilterViewModel()
    {

    }

    public AdvancedColumnFilterViewModel(ColumnProfile profile, ColumnFilterType filterType)
    {
      this.Profile = profile;

      // The filter type is fixed here, because FilterType has no setter.
      this.filterType = filterType;
    }
    public ColumnProfile Profile { get; protected set; }

    private bool hasFilter = false;
    public bool HasFilter
    {
      get
      {
        return hasFilter;
      }
      set
      {
        if (value != hasFilter)
        {
          OnPropertyChanging("HasFilter");
          hasFilter = value;
          OnPropertyChanged("HasFilter");
        }
      }
    }

    /// <summary>
    /// The base ExecuteFilter does not read this flag, but the override in
    /// AdvancedColumnFilterMultipleViewModel does. A change back to true triggers ExecuteFilter
    /// through OnPropertyChanged.
    /// </summary>
    private bool allowedToExecuteFilter = true;
    public bool AllowedToExecuteFilter
    {
      get
      {
        return allowedToExecuteFilter;
      }
      set
      {
        if (value != allowedToExecuteFilter)
        {
          OnPropertyChanging("AllowedToExecuteFilter");
          allowedToExecuteFilter = value;
          OnPropertyChanged("AllowedToExecuteFilter");
        }
      }
    }

    /// <summary>
    /// Prefers the profile's SortAlias. Example: a SortAlias of "size_sort" is returned as is,
    /// while a null or empty one falls back to ColumnName.
    /// </summary>
    public string Field
    {
      get
      {
        if (!string.IsNullOrEmpty(Profile.SortAlias))
        {
          return Profile.SortAlias;
        }

        return Profile.ColumnName;
      }
    }

    public LogicalType Type
    {
      get
      {
        return Profile.LogicalType;
      }
    }

    private ColumnFilterType filterType;
    public ColumnFilterType FilterType
    {
      get
      {
        return filterType;
      }
    }

    private FilterCondition filterCondition;
    public FilterCondition FilterCondition
    {
      get
      {
        return filterCondition;
      }
      set
      {
        if (value != filterCondition)
        {
          OnPropertyChanging("FilterCondition");
          filterCondition = value;
          OnPropertyChanged("FilterCondition");
        }
      }
    }

    private AdvancedFilterViewModel columnFilterViewModel;
    public AdvancedFilterViewModel ColumnFilterViewModel
    {
      get
      {
        return columnFilterViewModel;
      }
      set
      {
        if (value != columnFilterViewModel)
        {
          OnPropertyChanging("ColumnFilterViewModel");
          columnFilterViewModel = value;
          OnPropertyChanged("ColumnFilterViewModel");
        }
      }
    }

    /// <summary>
    /// Gates SetFilterCommand; ExecuteFilter and Clear reset it to false.
    /// </summary>
    private bool isFilterChanged = false;
    public bool IsFilterChanged
    {
      get
      {
        return isFilterChanged;
      }
      set
      {
        if (value != isFilterChanged)
        {
          OnPropertyChanging("IsFilterChanged");
          isFilterChanged = value;
          OnPropertyChanged("IsFilterChanged");
        }
      }
    }

    private IVirtualizedGridViewModel virtualizedGridViewModel;
    /// <summary>
    /// Excluded from XmlSerializer output.
    /// </summary>
    [XmlIgnore]
    public IVirtualizedGridViewModel VirtualizedGridViewModel
    {
      get
      {
        return virtualizedGridViewModel;
      }
      set
      {
        if (value != virtualizedGridViewModel)
        {
          OnPropertyChanging("VirtualizedGridViewModel");
          virtualizedGridViewModel = value;
          OnPropertyChanged("VirtualizedGridViewModel");
        }
      }
    }

    /// <summary>
    /// A model that is not a CachedVirtualizedGridViewModel returns before HasFilter and
    /// IsFilterChanged are touched. HasFilter follows the editing filter's HasValue, so
    /// ColumnFilterViewModel must be set before this runs.
    /// </summary>
    public virtual void ExecuteFilter(IVirtualizedGridViewModel model)
    {
      CachedVirtualizedGridViewModel cvmodel = model as CachedVirtualizedGridViewModel;
      if (cvmodel == null) return;
      cvmodel.Filter = cvmodel.GetFilters();

      HasFilter = ColumnFilterViewModel.HasValue();
      IsFilterChanged = false;
    }

    /// <summary>
    /// Returns whatever the editing filter's Clear reports; the multiple-filter subclass adds its
    /// entry count to this. Requires ColumnFilterViewModel to be set.
    /// </summary>
    public virtual int Clear()
    {
      this.HasFilter = false;
      this.IsFilterChanged = false;
      return ColumnFilterViewModel.Clear();
    }

    private bool isOpen = false;
    public bool IsOpen
    {
      get
      {
        return isOpen;
      }
      set
      {
        if (value != isOpen)
        {
          OnPropertyChanging("IsOpen");
          isOpen = value;
          OnPropertyChanged("IsOpen");
        }
      }
    }

    /// <summary>
    /// In the single-filter case the column's spec is just the editing filter's.
    /// </summary>
    public virtual IFilterSpec GetFindFilter()
    {
      IFilterSpec filter = ColumnFilterViewModel.GetFilter();

      return filter;
    }

    /// <summary>
    /// Nothing is cached at this level; the multiple-filter subclass forwards this call to each
    /// list entry.
    /// </summary>
    public virtual void ClearCachedValues()
    {
    }

    /// <summary>
    /// Enabled only while IsFilterChanged is true. ExecuteFilter is virtual, so a subclass's
    /// override is the one that runs from here.
    /// </summary>
    public class SetFilterViewModelCommand : UserViewModelCommand
    {
      public SetFilterViewModelCommand(UserViewModel viewModel)
        : base(viewModel)
      {
        this.IsManaged = false;
        this.RunAsynchronously = true;
        this.IsSilent = true;
      }

      public override bool CanExecute(object parameter)
      {
        var viewModel = this.ViewModel as AdvancedColumnFilterViewModel;
        return viewModel != null && viewModel.IsFilterChanged;
      }

      protected override void ExecuteCommand(object parameter)
      {
      }

      protected override void ExecuteCommandCompleted()
      {
        AdvancedColumnFilterViewModel viewModel = this.ViewModel as AdvancedColumnFilterViewModel;

        if (viewModel != null)
        {
          viewModel.ExecuteFilter(viewModel.VirtualizedGridViewModel);
        }
      }
    }

    private SetFilterViewModelCommand setFilterCommand;
    public SetFilterViewModelCommand SetFilterCommand
    {
      get
      {
        if (setFilterCommand == null)
        {
          setFilterCommand = new SetFilterViewModelCommand(this);
        }
        return setFilterCommand;
      }
    }

    /// <summary>
    /// Besides closing the popup, this calls ResetUi on the editing filter, so
    /// ColumnFilterViewModel must be set.
    /// </summary>
    protected virtual void ClosePopup()
    {
      this.IsOpen = false;
      ColumnFilterViewModel.ResetUi();
    }

    public class ClosePopupViewModelCommand : UserViewModelCommand
    {
      public ClosePopupViewModelCommand(UserViewModel viewModel)
        : base(viewModel)
      {
        this.IsManaged = false;
        this.RunAsynchronously = true;
        this.IsSilent = true;
      }

      public override bool CanExecute(object parameter)
      {
        return base.CanExecute(parameter);
      }

      protected override void ExecuteCommand(object parameter)
      {
      }

      protected override void ExecuteCommandCompleted()
      {
        AdvancedColumnFilterViewModel viewModel = this.ViewModel as AdvancedColumnFilterViewModel;
        if (viewModel == null) return;

        viewModel.ClosePopup();
      }
    }

    private ClosePopupViewModelCommand closePopupCommand;
    public ClosePopupViewModelCommand ClosePopupCommand
    {
      get
      {
        if (closePopupCommand == null)
        {
          closePopupCommand = new ClosePopupViewModelCommand(this);
        }
        return closePopupCommand;
      }
    }

    /// <summary>
    /// Called on every change of the flag, but acts only when it has just become true; the change
    /// to false does nothing here.
    /// </summary>
    protected virtual void OnAllowedToExecuteFilter()
    {
      if (this.AllowedToExecuteFilter)
      {
        ExecuteFilter(this.VirtualizedGridViewModel);
      }
    }
    
    /// <summary>
    /// Raises this object's PropertyChanged event.
    /// </summary>
    /// <param name="property">The property that has a new value.</param>
    protected override void OnPropertyChanged(string property)
    {
      // Handled before base.OnPropertyChanged, so the filter has already been re-run by the time
      // listeners see AllowedToExecuteFilter change.
      switch (property)
      {
        case "AllowedToExecuteFilter":
          OnAllowedToExecuteFilter();
          break;
      }

      base.OnPropertyChanged(property);
    }
  }
}
