/*
 * Describes one field value at one moment and turns it into a filter on two conditions: the field
 * column must equal that value, and the timestamp column must fall in a one-minute window. The two
 * conditions are joined with AND, and the group is marked as negated. Properties raise a changing
 * notification before assignment and a changed notification after it, and only when the new value
 * differs from the old one.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelbeVia {
    public class TimeCrunchDataPoint : INotifyPropertyChanged, INotifyPropertyChanging {
        /// <summary>
        /// The second argument sets TimestampColumnName, whatever its parameter name suggests.
        /// </summary>
        public TimeCrunchDataPoint(DateTime timestamp, string timeSpanColumnName, string field, string fieldColumnName) {
            this.TimeStamp = timestamp;
            this.TimestampColumnName = timeSpanColumnName;
            this.Field = field;
            this.FieldColumnName = fieldColumnName;
        }

        /// <summary>
        /// Defaults point at the EventTimestamp and EventType columns and the current UTC time;
        /// Field stays null until it is set.
        /// </summary>
        public TimeCrunchDataPoint() {
            this.TimeStamp = DateTime.UtcNow;
            this.TimestampColumnName = "EventTimestamp";
            this.FieldColumnName = "EventType";
        }

        private string fieldColumnName;
        [XmlElement("FieldColumnName")]
        public string FieldColumnName { get { return fieldColumnName; } set { if (value != fieldColumnName) { OnPropertyChanging("FieldColumnName"); fieldColumnName = value; OnPropertyChanged("FieldColumnName"); } } }

        private string field;
        [XmlElement("Field")]
        public string Field { get { return field; } set { if (value != field) { OnPropertyChanging("Field"); field = value; OnPropertyChanged("Field"); } } }

        private string timestampColumnName;
        [XmlElement("TimestampColumnName")]
        public string TimestampColumnName { get { return timestampColumnName; } set { if (value != timestampColumnName) { OnPropertyChanging("TimestampColumnName"); timestampColumnName = value; OnPropertyChanged("TimestampColumnName"); } } }

        private DateTime timeStamp;
        [XmlElement("Timestamp")]
        public DateTime TimeStamp { get { return timeStamp; } set { if (value != timeStamp) { OnPropertyChanging("TimeStamp"); timeStamp = value; OnPropertyChanged("TimeStamp"); } } }

        public IFilterSpec GetTimeCrunchDataPointFilter() {
            ComplexFilterSpec diffType = new ComplexFilterSpec();
            diffType.FilterCondition = FilterCondition.AND;
            // Negate is set on the AND group as a whole, not on either child filter.
            diffType.Negate = true;

            SimpleFilterSpec ssFilterField = new SimpleFilterSpec();
            ssFilterField.FilterField = FieldColumnName;
            ssFilterField.FilterOperator = FilterOperator.Equal;
            ssFilterField.FilterValue = Field;

            TwoValueFilterSpec tssFilterTime = new TwoValueFilterSpec();
            tssFilterTime.FilterOperator = FilterOperator.Between;
            tssFilterTime.FilterField = TimestampColumnName;
            // The window's upper end comes from RoundUp with a one-minute step, and the lower end
            // is always exactly one minute before the upper end.
            DateTime upper = this.TimeStamp.RoundUp(TimeSpan.FromMinutes(1));
            // When the seconds are zero, the window is pushed forward so the timestamp becomes its
            // start: 10:05:00 gives an upper end of 10:06:00 and a lower end of 10:05:00.
            // Milliseconds are not checked, so 10:05:00.500 also takes this branch and gives an
            // upper end of 10:06:00.500.
            if (this.TimeStamp.Second == 0) {
                upper = this.TimeStamp.Add(new TimeSpan(0, 1, 0));
            }
            DateTime lower = upper.Subtract(new TimeSpan(0, 1, 0));
            // Both bounds go through ConvertDateTimeToTimeZoneFormat in the same way before they
            // are stored on the filter.
            tssFilterTime.FilterFirstValue = lower.ConvertDateTimeToTimeZoneFormat();
            tssFilterTime.FilterSecondValue = upper.ConvertDateTimeToTimeZoneFormat();


            diffType.Filters.Add(ssFilterField);
            diffType.Filters.Add(tssFilterTime);

            return diffType;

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
