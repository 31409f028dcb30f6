/*
 * Builds one combined filter from a list of time-crunch data points: each point contributes its
 * own filter, and the results are joined with AND. Replacing the point list raises changing and
 * changed notifications, and the list is serialized as repeated TimeCrunchDataPoint elements.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelbeVia {
    public class TimeCrunch : INotifyPropertyChanged , INotifyPropertyChanging {
        public TimeCrunch() {
            // Starts with an empty list so points can be added right away. The setter still
            // accepts null, and GetTimeCrunchFilter handles that case.
            this.CrunchDataPoints = new TimeCrunchDataPoints();
        }

        private TimeCrunchDataPoints crunchDataPoints;
        [XmlArrayItem("TimeCrunchDataPoint")]
        public TimeCrunchDataPoints CrunchDataPoints { get { return crunchDataPoints; } set { if (value != crunchDataPoints) { OnPropertyChanging("CrunchDataPoints"); crunchDataPoints = value; OnPropertyChanged("CrunchDataPoints"); } } }

        public ComplexFilterSpec GetTimeCrunchFilter() {
            // A null or empty list yields null rather than an empty AND group, so callers must
            // check for null.
            if (CrunchDataPoints != null && CrunchDataPoints.Count > 0) {
                ComplexFilterSpec cfs = new ComplexFilterSpec();
                cfs.FilterCondition = FilterCondition.AND;
                foreach (TimeCrunchDataPoint crunchDataPoint in CrunchDataPoints) {
                    cfs.Filters.Add(crunchDataPoint.GetTimeCrunchDataPointFilter());
                }

                return cfs;
            }
            return null;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanging(string property) {
            if (PropertyChanging != null) { PropertyChanging(this, new PropertyChangingEventArgs(property)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string property) {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); }
        }
        #endregion
    }
}
