/*
 * Provides filter builders that hold an IFilterSpec in a notifying Filter property and announce
 * each new filter through FilterChanged. Assigning a different Filter raises PropertyChanging,
 * stores it, then fires FilterChanged before PropertyChanged. FilterBuilderList is also an
 * observable collection of builders and calls RebuildFilters after each collection change.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelbeVia
{
    /// <summary>
    /// A FilterBuilderList implements this and holds items of this type, so one list can contain
    /// other lists.
    /// </summary>
    public interface IFilterBuilder
    {
        IFilterSpec Filter { get; set; }
        event FilterChangeEventHandler FilterChanged;
    }

    /// <summary>
    /// IFilterBuilder is not among its interfaces, so only a derived type that adds it can go into
    /// a FilterBuilderList.
    /// </summary>
    public class FilterBuilderBase : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private IFilterSpec filter;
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

        public event FilterChangeEventHandler FilterChanged;

        protected virtual void OnFilterChanged()
        {
            if (FilterChanged == null)
                return;
            // Handlers receive the already stored Filter, so the event argument matches
            // this.Filter.
            FilterChanged(this, new FilterChangeEventArgs(Filter));
        }

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging == null)
                return;

            PropertyChanging(this, new PropertyChangingEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Filter is the only property with a side effect here, and FilterChanged runs before
        /// PropertyChanged listeners.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Filter": OnFilterChanged(); break;
            }

            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }

    public partial class FilterBuilderList : ObservableCollection<IFilterBuilder> , INotifyPropertyChanging, INotifyPropertyChanged, IFilterBuilder
    {
        #region NOTIFY PROPERTY CHANGED
        private IFilterSpec filter;
        public IFilterSpec Filter
        {
            get { return filter; }
            set
            {
                // IFilterSpec is an interface, so this compares references. Setting the same
                // instance again fires no events.
                if (value != filter)
                {
                    OnPropertyChanging("Filter");
                    filter = value;
                    OnPropertyChanged("Filter");
                }
            }
        }

        public event FilterChangeEventHandler FilterChanged;

        protected virtual void OnFilterChanged()
        {
            if (FilterChanged == null)
                return;
            FilterChanged(this, new FilterChangeEventArgs(Filter));
        }
        #endregion


        /// <summary>
        /// Collection-change handlers run first. RebuildFilters then follows every add, remove,
        /// replace, move or clear.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            RebuildFilters();
        }

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging == null)
                return;

            PropertyChanging(this, new PropertyChangingEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// As in the base class, FilterChanged fires before PropertyChanged for Filter.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Filter": OnFilterChanged(); break;
            }

            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

    }
}
