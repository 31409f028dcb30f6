/*
 * Groups time-wrinkle data points and joins the filters of the enabled ones with OR, so a row that
 * matches any enabled point's time window matches the whole group. Manual, Description and
 * FullDescription are serialized and raise notifications but are not read by the filter method.
 * Setters raise changing and changed events only when the value differs.
 */
using System.ComponentModel;
using System.Xml.Serialization;
namespace BelbeVia {
    public class TimeWrinkle : INotifyPropertyChanged, INotifyPropertyChanging {
        private bool manual;
        [XmlAttribute("Manual")]
        public bool Manual { get { return manual; } set { if (value != manual) { OnPropertyChanging("Manual"); manual = value; OnPropertyChanged("Manual"); } } }

        private string description;
        [XmlElement("Description")]
        public string Description { get { return description; } set { if (value != description) { OnPropertyChanging("Description"); description = value; OnPropertyChanged("Description"); } } }

        private string fullDescription;
        [XmlElement("FullDescription")]
        public string FullDescription { get { return fullDescription; } set { if (value != fullDescription) { OnPropertyChanging("FullDescription"); fullDescription = value; OnPropertyChanged("FullDescription"); } } }

        /// <summary>
        /// Initialized inline so a new instance starts with an empty list; the setter can still
        /// store null.
        /// </summary>
        private TimeWrinkleDataPoints wrinkleDataPoints = new TimeWrinkleDataPoints();
        [XmlArrayItem("TimeWrinkleDataPoint")]
        [XmlArray("TimeWrinkleDataPoints")]
        public TimeWrinkleDataPoints WrinkleDataPoints { get { return wrinkleDataPoints; } set { if (value != wrinkleDataPoints) { OnPropertyChanging("WrinkleDataPoints"); wrinkleDataPoints = value; OnPropertyChanged("WrinkleDataPoints");  } } }

        public ComplexFilterSpec GetTimeWrinkleFilter() {
            // A null or empty list gives null. A non-empty list whose points are all disabled
            // gives an OR group with no child filters, not null.
            if (WrinkleDataPoints != null && WrinkleDataPoints.Count > 0) {
                ComplexFilterSpec cfs = new ComplexFilterSpec();
                cfs.FilterCondition = FilterCondition.OR;
                foreach (TimeWrinkleDataPoint wrinkleDataPoint in WrinkleDataPoints) {
                    // Points whose Enabled is false are skipped here, not removed from the list.
                    if (wrinkleDataPoint.Enabled) {
                        cfs.Filters.Add(wrinkleDataPoint.GetTimeWrinkleDataPointFilter());
                    }
                }

                return cfs;
            }
            return null;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanging(string property) {
            if (PropertyChanging != null) { PropertyChanging(this, new PropertyChangingEventArgs(property));}
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string property) {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); }
        }
        #endregion
    }
}
