/*
 * Two filter specifications implement IFilterSpec: one holds a pair of bound values and defaults
 * to the Between operator, the other holds an array of values and defaults to In. Name, field and
 * values are plain auto-properties. Only operator changes go through a setter, which raises
 * PropertyChanging before the stored value is replaced and PropertyChanged after, so listeners see
 * the old value first and the new one second. Assigning the operator its current value raises
 * neither event.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;

namespace BelbeVia {
    public class TwoValueFilterSpec : IFilterSpec, System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged {
        FilterOperator filterOperator;

        /// <summary>
        /// The assignment runs through the property setter, but no handler can be attached while
        /// the constructor runs, so no listener hears this initial value.
        /// </summary>
        public TwoValueFilterSpec() {
            FilterOperator = FilterOperator.Between;
        }

        public string FilterName { get; set; }
        public string FilterField { get; set; }
        public FilterOperator FilterOperator { get {
            return filterOperator;
        } set {
            // Comparing first stops a repeated assignment of an equal operator from notifying
            // listeners.
            if (value != filterOperator) {
                this.OnPropertyChanging("FilterOperator");
                filterOperator = value;
                this.OnPropertyChanged("FilterOperator");
            }
        } }

        protected virtual void OnFilterOperatorChanged() {
            if (FilterOperator != BelbeVia.FilterOperator.Between &&
                FilterOperator != BelbeVia.FilterOperator.NotBetween)
            {
                throw new System.ApplicationException(
                    String.Format("{0} is not a valid operator for TwoValueFilterSpec", 
                    FilterOperator.ToString()
                    ));
            }
        }

        /// <summary>
        /// The two bounds are untyped and unchecked here, so either may be null.
        /// </summary>
        public object FilterFirstValue { get; set; }
        public object FilterSecondValue { get; set; }

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property) {
            // Copying the delegate to a local means a subscriber that removes itself on another
            // thread between the null check and the call cannot leave a null delegate to invoke.
            var handler = PropertyChanging;
            if (handler == null) return;
            handler(this, new System.ComponentModel.PropertyChangingEventArgs(property));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property) {
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
    }

    public class ManyValueFilterSpec : IFilterSpec, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging
    {
        FilterOperator filterOperator;

        public ManyValueFilterSpec() {
            // As with the two-value spec, this default is set through the setter before anyone can
            // subscribe.
            FilterOperator = FilterOperator.In;
        }

        public string FilterName { get; set; }
        public string FilterField { get; set; }
        public FilterOperator FilterOperator
        {
            get
            {
                return filterOperator;
            }
            set
            {
                if (value != filterOperator)
                {
                    this.OnPropertyChanging("FilterOperator");
                    filterOperator = value;
                    this.OnPropertyChanged("FilterOperator");
                }
            }
        }

        protected virtual void OnFilterOperatorChanged()
        {
            if (FilterOperator != BelbeVia.FilterOperator.In &&
                FilterOperator != BelbeVia.FilterOperator.NotIn)
            {
                throw new System.ApplicationException(
                    String.Format("{0} is not a valid operator for ManyValueFilterSpec",
                    FilterOperator.ToString()
                    ));
            }
        }

        /// <summary>
        /// The array is stored by reference, so changing its elements later raises no change event;
        /// only the operator notifies.
        /// </summary>
        public object[] FilterValues { get; set; }

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            var handler = PropertyChanging;
            if (handler == null) return;
            handler(this, new System.ComponentModel.PropertyChangingEventArgs(property));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            // The local copy here serves the same purpose as in OnPropertyChanging.
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
    }
}
