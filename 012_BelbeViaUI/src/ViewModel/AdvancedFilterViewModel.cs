/*
 * Models one column's advanced filter: it holds the column Field, a link to the parent column
 * filter and an enabled flag. It also defines overridable hooks (HasValue, Clear, SelectAll,
 * SelectNone, InitInstance, ClearCachedValues) whose defaults do nothing or report no value, and
 * an abstract GetFilter that subclasses implement to produce an IFilterSpec. Setters raise
 * changing and changed notifications only when the value really differs. The OnPropertyChanged
 * override turns an IsEnabled change into a fresh run of the parent's filter on its grid.
 * Select-all and select-none commands are built lazily per instance and call back into SelectAll
 * and SelectNone.
 */
using System.ComponentModel;
using BelbeVia.Data;


namespace BelbeVia.UI.ViewModel
{
    public abstract class AdvancedFilterViewModel : UserViewModel, IAdvFilter
    {
        /// <summary>
        /// Starts true, and the setter ignores equal values, so a new instance triggers no filter
        /// run until IsEnabled actually flips.
        /// </summary>
        private bool isEnabled = true;
        private AdvancedColumnFilterViewModel parentViewModel;
        private string field;
        /// <summary>
        /// Built on first access by the matching command property and bound to this view model at
        /// that moment.
        /// </summary>
        private SelectAllViewModelCommand selectAllCommand;
        private SelectNoneViewModelCommand selectNoneCommand;

        #region Constructor
        /// <summary>
        /// Constructs a new instance of the AdvancedFilterViewModel class.
        /// </summary>
        public AdvancedFilterViewModel() : base()
        {
        }

        /// <summary>
        /// Unlike the parameterless constructor, this ties the instance to a parent, which
        /// FilterChanged and OnIsCheckedChanged rely on.
        /// </summary>
        public AdvancedFilterViewModel(string alias, AdvancedColumnFilterViewModel parent)
        {
            this.Field = alias;
            this.ParentViewModel = parent;
        }
        #endregion

        #region Properties
        public AdvancedColumnFilterViewModel ParentViewModel
        {
            get { return this.parentViewModel; }
            set
            {
                // Same pattern in every setter here: compare, raise changing, store, raise
                // changed; assigning the current value raises nothing.
                if (value != this.parentViewModel)
                {
                    this.OnPropertyChanging("ParentViewModel");
                    this.parentViewModel = value;
                    this.OnPropertyChanged("ParentViewModel");
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                if (value != this.isEnabled)
                {
                    this.OnPropertyChanging("IsEnabled");
                    this.isEnabled = value;
                    this.OnPropertyChanged("IsEnabled");
                }
            }
        }

        public string Field
        {
            get { return this.field; }
            set
            {
                if (value != this.field)
                {
                    this.OnPropertyChanging("Field");
                    this.field = value;
                    this.OnPropertyChanged("Field");
                }

            }
        }
        #endregion

        /// <summary>
        /// MemberwiseClone copies references only, so the copy shares the parent and any
        /// collections with the original. The cached commands are dropped so the copy builds its own.
        /// </summary>
        public virtual AdvancedFilterViewModel ShallowCopy()
        {
            AdvancedFilterViewModel copy = (AdvancedFilterViewModel)MemberwiseClone();
            copy.selectAllCommand = null;
            copy.selectNoneCommand = null;
            return copy;
        }

        /// <summary>
        /// Initializes all properties of the instance for use.
        /// </summary>
        public virtual void InitInstance()
        {
        }

        public virtual void ClearCachedValues()
        {
        }

        /// <summary>
        /// Extra work for specific properties runs before the base notification, so by the time
        /// listeners see IsEnabled change, the parent filter has already been re-executed.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "IsEnabled":
                    {
                        this.FilterChanged();
                        break;
                    }
            }

            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Re-applies filtering by handing the parent its own VirtualizedGridViewModel; with no
        /// parent, for example after the parameterless constructor, the change is only stored.
        /// </summary>
        private void FilterChanged()
        {
            AdvancedColumnFilterViewModel actFilter = this.ParentViewModel;

            if (actFilter == null)
            {
                return;
            }

            actFilter.ExecuteFilter(actFilter.VirtualizedGridViewModel);
        }

        /// <summary>
        /// Defaults for a filter with nothing to report: no value set and zero items cleared;
        /// subclasses override them.
        /// </summary>
        public virtual bool HasValue()
        {
            return false;
        }

        public virtual int Clear()
        {
            return 0;
        }

        public virtual void SelectAll()
        {
        }

        public virtual void SelectNone()
        {
        }
        #region Event Handlers
        /// <summary>
        /// Meant to be attached to the PropertyChanged event of option items; only an IsChecked
        /// change is acted on, and every other property name is ignored.
        /// </summary>
        protected void option_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                OnIsCheckedChanged();
            }
        }

        protected virtual void OnIsCheckedChanged()
        {
            // Only marks the parent as changed without running the filter; ParentViewModel must be
            // set here, since it is dereferenced with no null check.
            ParentViewModel.IsFilterChanged = true;
        }
        #endregion Events

        #region Commands
        public SelectAllViewModelCommand SelectAllCommand
        {
            get
            {
                if (this.selectAllCommand == null)
                {
                    this.selectAllCommand = new SelectAllViewModelCommand(this);
                }

                return this.selectAllCommand;
            }
        }

        public class SelectAllViewModelCommand : UserViewModelCommand
        {
            public SelectAllViewModelCommand(UserViewModel viewModel)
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

            /// <summary>
            /// Does nothing; the selection is applied in ExecuteCommandCompleted instead.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
            }

            protected override void ExecuteCommandCompleted()
            {
                // The command accepts any UserViewModel, so one bound to a view model that is not
                // an AdvancedFilterViewModel does nothing.
                AdvancedFilterViewModel aCol = this.ViewModel as AdvancedFilterViewModel;

                if (aCol == null)
                {
                    return;
                }

                aCol.SelectAll();
            }
        }

        public SelectNoneViewModelCommand SelectNoneCommand
        {
            get
            {
                if (this.selectNoneCommand == null)
                {
                    this.selectNoneCommand = new SelectNoneViewModelCommand(this);
                }

                return this.selectNoneCommand;
            }
        }

        public class SelectNoneViewModelCommand : UserViewModelCommand
        {
            public SelectNoneViewModelCommand(UserViewModel viewModel)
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
                // Same as the select-all command, but ends in SelectNone.
                AdvancedFilterViewModel aCol = this.ViewModel as AdvancedFilterViewModel;

                if (aCol == null)
                {
                    return;
                }

                aCol.SelectNone();
            }
        }

        #endregion Commands

        /// <summary>
        /// Resetting the UI means re-running InitInstance, so subclasses put their default values
        /// there.
        /// </summary>
        public virtual void ResetUi()
        {
            this.InitInstance();
        }

        /// <summary>
        /// Implementations build the spec from the current entries; the date/time subclass in this
        /// document returns null when its input does not parse.
        /// </summary>
        public abstract IFilterSpec GetFilter();
    }
}
