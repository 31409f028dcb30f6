/*
 * Describes a time window around one timestamp, reaching LowerTimeSpan before it and UpperTimeSpan
 * after it, and turns it into a Between filter on the timestamp column. The two spans are
 * serialized through the Duration type. Setters raise a changing notification, then a changed
 * notification, and do nothing when the new value equals the old one.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Quarizo;

namespace BelbeVia {
    public class TimeWrinkleDataPoint : INotifyPropertyChanged, INotifyPropertyChanging {

        /// <summary>
        /// The fourth argument sets TimestampColumnName. Enabled is left false, so
        /// TimeWrinkle.GetTimeWrinkleFilter skips this point until it is enabled.
        /// </summary>
        public TimeWrinkleDataPoint(TimeSpan upper, TimeSpan lower, DateTime timestamp, string timespanColumnName) {
            this.UpperTimeSpan = upper;
            this.LowerTimeSpan = lower;
            this.TimeStamp = timestamp;
            this.TimestampColumnName = timespanColumnName;
        }

        public TimeWrinkleDataPoint() {
            // Both spans start from the same application setting, giving a window symmetric around
            // the current UTC time. Enabled also stays false here.
            this.UpperTimeSpan = Properties.Settings.Default.DefaultWrinkleTimeSpan;
            this.LowerTimeSpan = Properties.Settings.Default.DefaultWrinkleTimeSpan;
            this.TimeStamp = DateTime.UtcNow;
            this.TimestampColumnName = "EventTimestamp";
        }

        private string fieldName;
        [XmlElement("FieldName")]
        public string FieldName { get { return fieldName; } set { if (value != fieldName) { OnPropertyChanging("FieldName"); fieldName = value; OnPropertyChanged("FieldName"); } } }

        private bool enabled;
        [XmlAttribute("Enabled")]
        public bool Enabled { get { return enabled; } set { if (value != enabled) { OnPropertyChanging("Enabled"); enabled = value; OnPropertyChanged("Enabled"); } } }

        private string timestampColumnName;
        [XmlElement("ColumnName")]
        public string TimestampColumnName { get { return timestampColumnName; } set { if (value != timestampColumnName) { OnPropertyChanging("TimestampColumnName"); timestampColumnName = value; OnPropertyChanged("TimestampColumnName"); } } }

        private DateTime timeStamp;
        [XmlElement("Timestamp")]
        public DateTime TimeStamp { get { return timeStamp; } set { if (value != timeStamp) { OnPropertyChanging("TimeStamp"); timeStamp = value; OnPropertyChanged("TimeStamp"); } } }

        private TimeSpan upperTimeSpan;
        [XmlElement("UpperTimeSpan", Type = typeof(Duration))]
        public TimeSpan UpperTimeSpan { get { return upperTimeSpan; } set { if (value != upperTimeSpan) { OnPropertyChanging("UpperTimeSpan"); upperTimeSpan = value; OnPropertyChanged("UpperTimeSpan"); } } }

        private TimeSpan lowerTimeSpan;
        [XmlElement("LowerTimeSpan", Type = typeof(Duration))]
        public TimeSpan LowerTimeSpan { get { return lowerTimeSpan; } set { if (value != lowerTimeSpan) { OnPropertyChanging("LowerTimeSpan"); lowerTimeSpan = value; OnPropertyChanged("LowerTimeSpan"); } } }

        public IFilterSpec GetTimeWrinkleDataPointFilter() {
            TwoValueFilterSpec twoValueFilterSpec = new TwoValueFilterSpec();
            twoValueFilterSpec.FilterOperator = FilterOperator.Between;
            twoValueFilterSpec.FilterField = TimestampColumnName;
            // Subtracting a span longer than the ticks since DateTime.MinValue throws, so in that
            // case the lower bound becomes the integer 0 instead of a converted date. The <= also
            // sends an exactly equal span here. For example, a TimeStamp of 12:00 with a
            // LowerTimeSpan of 5 minutes takes the else branch, and the window starts at 11:55.
            if (this.TimeStamp.Ticks <= this.LowerTimeSpan.Ticks) {
                twoValueFilterSpec.FilterFirstValue = 0;
            } else {
                twoValueFilterSpec.FilterFirstValue = this.TimeStamp.Subtract(this.LowerTimeSpan).ConvertDateTimeToTimeZoneFormat();
            }
            
            // Continuing the example, an UpperTimeSpan of 10 minutes gives an upper bound of
            // 12:10, so the window runs from 11:55 to 12:10 before both ends are converted.
            twoValueFilterSpec.FilterSecondValue = this.TimeStamp.Add(this.UpperTimeSpan).ConvertDateTimeToTimeZoneFormat();
            return twoValueFilterSpec;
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
