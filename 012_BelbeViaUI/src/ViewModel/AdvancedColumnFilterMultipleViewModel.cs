/*
 * Keeps a list of filter entries for one column, each a copy of the editing filter
 * (ColumnFilterViewModel) taken when the user adds it, and builds the column's find filter as an
 * AND of the enabled entries. A tri-state IsEnabled summarises the entries: true or false when all
 * agree, null when they are mixed. It is recomputed whenever an entry's IsEnabled changes.
 * EnableFilters pushes one value into every entry while AllowedToExecuteFilter is false, so
 * per-entry handling is skipped and the base class re-runs the filter once when the flag goes back
 * to true. The add, delete, delete-all and enable commands do nothing in ExecuteCommand and act in
 * ExecuteCommandCompleted.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace BelbeVia.UI.ViewModel
{
  public class AdvancedColumnFilterMultipleViewModel : AdvancedColumnFilterViewModel
  {
    public AdvancedColumnFilterMultipleViewModel()
    {

    }

    public AdvancedColumnFilterMultipleViewModel(ColumnProfile profile, ColumnFilterType filterType)
      : base(profile, filterType)
    {
    }

    /// <summary>
    /// Entries that feed GetFindFilter; each one stays subscribed to
    /// newColumnFilter_PropertyChanged while it is in the list.
    /// </summary>
    private ObservableCollection<AdvancedFilterViewModel> columnFilterViewModels = new ObservableCollection<AdvancedFilterViewModel>();
    public ObservableCollection<AdvancedFilterViewModel> ColumnFilterViewModels
    {
      get
      {
        return columnFilterViewModels;
      }
      set
      {
        if (value != columnFilterViewModels)
        {
          OnPropertyChanging("ColumnFilterViewModels");
          columnFilterViewModels = value;
          OnPropertyChanged("ColumnFilterViewModels");
        }
      }
    }

    protected void AddFilterToCollection()
    {
      // The list receives a copy, taken before InitInstance runs on the editing instance, so the
      // stored entry is a different object from the one re-initialised for the next input.
      AdvancedFilterViewModel newColumnFilter = this.ColumnFilterViewModel.ShallowCopy();
      // Unsubscribed again in Clear and DeleteFilterFromCollection; while subscribed, toggling the
      // entry's IsEnabled recomputes the summary.
      newColumnFilter.PropertyChanged += newColumnFilter_PropertyChanged;
      this.ColumnFilterViewModels.Add(newColumnFilter);
      SetIsEnabled();
      // Set here because this class's ExecuteFilter, unlike the base one, does not update
      // HasFilter.
      this.HasFilter = true;
      this.ColumnFilterViewModel.InitInstance();

      ExecuteFilter(this.VirtualizedGridViewModel);
    }

    void newColumnFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // EnableFilters sets this to false while it updates the entries, so each entry's change is
      // ignored here and EnableFilters sets the summary itself.
      if (!this.AllowedToExecuteFilter) return;

      switch (e.PropertyName)
      {
        case "IsEnabled":
          SetIsEnabled();
          break;
      }
    }

    /// <summary>
    /// Example: entries [true, true] give true, [false, false] give false, [true, false, true] give
    /// null; with no entries IsEnabled keeps its previous value.
    /// </summary>
    private void SetIsEnabled()
    {
      if (ColumnFilterViewModels.Count() == 0) return;

      bool firstIsEnabled = ColumnFilterViewModels[0].IsEnabled;
      bool match = false;
      for (int i = 1; i < ColumnFilterViewModels.Count; i++)
      {
        if (firstIsEnabled != ColumnFilterViewModels[i].IsEnabled)
        {
          // match becomes true as soon as any entry differs from the first, and the loop stops
          // there.
          match = true;
          break;
        }
      }

      if (match)
      {
        this.IsEnabled = null;
        return;
      }
      else
      {
        this.IsEnabled = firstIsEnabled;
        return;
      }
    }

    /// <summary>
    /// Returns the base count from the editing filter's Clear plus the number of entries removed,
    /// or 0 when the summary says every entry was disabled. Example: base 1 and 3 entries give 4,
    /// while 3 disabled entries give 0. DeleteAllFiltersFromCollection re-runs the filter only for
    /// a positive result.
    /// </summary>
    public override int Clear()
    {
      int count = base.Clear();
      count += this.ColumnFilterViewModels.Count();
      foreach (AdvancedFilterViewModel af in this.ColumnFilterViewModels)
      {
        // Detach before the list is emptied so removed entries no longer call back into this view
        // model.
        af.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(newColumnFilter_PropertyChanged);
      }
      this.ColumnFilterViewModels.Clear();
      if (IsEnabled != null && IsEnabled == false)
      {
        count = 0;
      }
      return count;
    }

    /// <summary>
    /// Unlike the base, ignores the editing filter and ANDs the non-null filters of enabled entries
    /// only. Example: three entries with the second disabled give two sub-filters. No entries, or
    /// all disabled, give an empty ComplexFilterSpec rather than null.
    /// </summary>
    public override IFilterSpec GetFindFilter()
    {
      IFilterSpec subFilter = null;

      ComplexFilterSpec totalFilter = new ComplexFilterSpec();
      totalFilter.FilterCondition = FilterCondition.AND;

      foreach (AdvancedFilterViewModel afilter in this.ColumnFilterViewModels)
      {
        if (afilter.IsEnabled)
        {
          subFilter = afilter.GetFilter();
          if (subFilter != null)
          {
            totalFilter.Filters.Add(subFilter);
          }
        }
      }

      return totalFilter;
    }

    /// <summary>
    /// A parameter that is not an AdvancedFilterViewModel is ignored. The filter is re-run only if
    /// the removed entry was enabled, since GetFindFilter skips disabled entries anyway.
    /// </summary>
    protected void DeleteFilterFromCollection(object parameter)
    {
      AdvancedFilterViewModel filter = parameter as AdvancedFilterViewModel;
      if (filter == null) return;

      filter.PropertyChanged -= newColumnFilter_PropertyChanged;
      this.ColumnFilterViewModels.Remove(filter);

      if (filter.IsEnabled)
      {
        ExecuteFilter(this.VirtualizedGridViewModel);
      }

      // Recomputed from what is left, so deleting the last entry clears HasFilter.
      this.HasFilter = this.ColumnFilterViewModels.Count() > 0;
      SetIsEnabled();
    }

    /// <summary>
    /// Unlike the base, skips while AllowedToExecuteFilter is false and leaves HasFilter and
    /// IsFilterChanged unchanged. A grid model that is not a CachedVirtualizedGridViewModel is
    /// ignored.
    /// </summary>
    public override void ExecuteFilter(IVirtualizedGridViewModel model)
    {
      if (!this.AllowedToExecuteFilter) return;

      CachedVirtualizedGridViewModel cvmodel = model as CachedVirtualizedGridViewModel;
      if (cvmodel == null) return;
      cvmodel.Filter = cvmodel.GetFilters();
    }

    /// <summary>
    /// Only the listed entries are cleared; the editing filter is not touched.
    /// </summary>
    public override void ClearCachedValues()
    {
      foreach (AdvancedFilterViewModel af in this.ColumnFilterViewModels)
      {
        af.ClearCachedValues();
      }
    }

    /// <summary>
    /// Enabled only while the editing filter HasValue; adding the copy to the list happens in
    /// ExecuteCommandCompleted.
    /// </summary>
    public class AddFilterViewModelCommand : UserViewModelCommand
    {
      public AddFilterViewModelCommand(UserViewModel viewModel)
        : base(viewModel)
      {
        this.IsManaged = false;
        this.RunAsynchronously = true;
        this.IsSilent = true;
      }

      public override bool CanExecute(object parameter)
      {
        var viewModel = this.ViewModel as AdvancedColumnFilterViewModel;
        if (viewModel == null || viewModel.ColumnFilterViewModel == null) return false;

        return viewModel.ColumnFilterViewModel.HasValue();
      }

      protected override void ExecuteCommand(object parameter)
      {
      }

      protected override void ExecuteCommandCompleted()
      {
        AdvancedColumnFilterMultipleViewModel viewModel = this.ViewModel as AdvancedColumnFilterMultipleViewModel;

        if (viewModel != null)
        {
          viewModel.AddFilterToCollection();
        }
      }
    }

    private AddFilterViewModelCommand addFilterCommand;
    /// <summary>
    /// Created on first read and then reused, so every binding gets the same command instance.
    /// </summary>
    public AddFilterViewModelCommand AddFilterCommand
    {
      get
      {
        if (addFilterCommand == null)
        {
          addFilterCommand = new AddFilterViewModelCommand(this);
        }
        return addFilterCommand;
      }
    }

    /// <summary>
    /// ExecuteCommandCompleted takes no parameter, so ExecuteCommand keeps the clicked entry in
    /// this field for it.
    /// </summary>
    public class DeleteFilterViewModelCommand : UserViewModelCommand
    {
      object parameter;

      public DeleteFilterViewModelCommand(UserViewModel viewModel)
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
        this.parameter = parameter;
      }

      protected override void ExecuteCommandCompleted()
      {
        AdvancedColumnFilterMultipleViewModel viewModel = this.ViewModel as AdvancedColumnFilterMultipleViewModel;
        if (viewModel == null) return;

        viewModel.DeleteFilterFromCollection(this.parameter);
      }
    }

    private DeleteFilterViewModelCommand deleteFilterCommand;
    public DeleteFilterViewModelCommand DeleteFilterCommand
    {
      get
      {
        if (deleteFilterCommand == null)
        {
          deleteFilterCommand = new DeleteFilterViewModelCommand(this);
        }
        return deleteFilterCommand;
      }
    }

    /// <summary>
    /// Re-runs the filter only when Clear reports something removed and not every entry was
    /// disabled.
    /// </summary>
    protected void DeleteAllFiltersFromCollection()
    {
      if (this.Clear() > 0)
      {
        ExecuteFilter(this.VirtualizedGridViewModel);
      }
    }

    public class DeleteAllFiltersViewModelCommand : UserViewModelCommand
    {
      public DeleteAllFiltersViewModelCommand(UserViewModel viewModel)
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
        AdvancedColumnFilterMultipleViewModel viewModel = this.ViewModel as AdvancedColumnFilterMultipleViewModel;
        if (viewModel == null) return;

        viewModel.DeleteAllFiltersFromCollection();
      }
    }

    private DeleteAllFiltersViewModelCommand deleteAllFiltersCommand;
    public DeleteAllFiltersViewModelCommand DeleteAllFiltersCommand
    {
      get
      {
        if (deleteAllFiltersCommand == null)
        {
          deleteAllFiltersCommand = new DeleteAllFiltersViewModelCommand(this);
        }
        return deleteAllFiltersCommand;
      }
    }

    /// <summary>
    /// null means the entries disagree; it starts as true while the list is empty.
    /// </summary>
    private bool? isEnabled = true;
    public bool? IsEnabled
    {
      get
      {
        return isEnabled;
      }
      set
      {
        if (value != isEnabled)
        {
          OnPropertyChanging("IsEnabled");
          isEnabled = value;
          OnPropertyChanged("IsEnabled");
        }
      }
    }

    /// <summary>
    /// Cycles the summary: null becomes false, false becomes true, and true stays true; the result
    /// is then written to every entry. Example: entries [true, false] (null) all become false, and
    /// pressing again makes them all true.
    /// </summary>
    protected void EnableFilters()
    {
      if (!this.IsEnabled.HasValue)
      {
        this.IsEnabled = false;
      }
      else if(!this.IsEnabled.Value)
      {
        this.IsEnabled = true;
      }

      // Suppresses newColumnFilter_PropertyChanged and this class's ExecuteFilter during the loop.
      this.AllowedToExecuteFilter = false;

      foreach (AdvancedFilterViewModel af in this.ColumnFilterViewModels)
      {
        af.IsEnabled = this.IsEnabled.Value;
      }

      // Setting the flag back to true makes the base OnPropertyChanged call ExecuteFilter once for
      // all the changes.
      this.AllowedToExecuteFilter = true;
    }

    public class EnableFiltersViewModelCommand : UserViewModelCommand
    {
      public EnableFiltersViewModelCommand(UserViewModel viewModel)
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
        AdvancedColumnFilterMultipleViewModel viewModel = this.ViewModel as AdvancedColumnFilterMultipleViewModel;
        if (viewModel == null) return;

        viewModel.EnableFilters();
      }
    }

    private EnableFiltersViewModelCommand enableFiltersCommand;
    public EnableFiltersViewModelCommand EnableFiltersCommand
    {
      get
      {
        if (enableFiltersCommand == null)
        {
          enableFiltersCommand = new EnableFiltersViewModelCommand(this);
        }
        return enableFiltersCommand;
      }
    }
  }
}
