/*
 * Combines a collection of TimeWrinkle entries into a single filter and reports changes to that
 * collection. GetTimeWrinkleFilter asks each wrinkle for its own filter and ORs together the ones
 * that have conditions. Replacing the whole Wrinkles collection raises PropertyChanging before the
 * swap and PropertyChanged after it.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace BelbeVia 
{
    public class TimeWrinkles : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public TimeWrinkles()
        {
            Wrinkles = new ObservableCollection<TimeWrinkle>();
        }

        /// <summary>
        /// The constructor assigns this collection, so it is non-null unless a caller sets Wrinkles
        /// to null.
        /// </summary>
        private ObservableCollection<TimeWrinkle> wrinkles;
        [XmlArrayItem("TimeWrinkle")]
        public ObservableCollection<TimeWrinkle> Wrinkles
        {
            get { return wrinkles; }
            // The check compares references, so assigning a different collection with the same
            // items still raises both events.
            set
            {
                if(object.ReferenceEquals(value, wrinkles) == false ) {
                    this.OnPropertyChanging( "Wrinkles" );
                    wrinkles = value;
                    this.OnPropertyChanged( "Wrinkles" );
                }
            }
        }
        /// <summary>
        /// Returns null when there is nothing to combine. Example: three wrinkles where one yields
        /// null or an empty Filters list give an OR filter with two children. If every wrinkle
        /// yields nothing, the result is a non-null OR filter with zero children, not null.
        /// </summary>
        public ComplexFilterSpec GetTimeWrinkleFilter()
        {
            if( this.Wrinkles == null || this.Wrinkles.Count <= 0 ) {
                return null;
            }

            ComplexFilterSpec filter = new ComplexFilterSpec() { FilterCondition = FilterCondition.OR };
            foreach( TimeWrinkle wrinkle in this.Wrinkles ) {
                ComplexFilterSpec cfs = wrinkle.GetTimeWrinkleFilter();
                if( cfs != null && cfs.Filters != null && cfs.Filters.Count > 0 ) {
                    filter.Filters.Add( cfs );
                }
            }

            return filter;
        }

        #region INotifyPropertyChanging
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging( string property )
        {
            if( this.PropertyChanging != null ) {
                this.PropertyChanging( this, new PropertyChangingEventArgs( property ) );
            }
        }
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged( string property )
        {
            if( this.PropertyChanged != null ) {
                this.PropertyChanged( this, new PropertyChangedEventArgs( property ) );
            }
        }
        #endregion

    }
}
