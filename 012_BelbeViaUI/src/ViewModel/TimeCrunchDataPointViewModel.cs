/*
 * Edits one TimeCrunchDataPoint's timestamp and field name, showing the timestamp as editable UTC
 * text. A TimeStamp change rewrites TimeString, and a TimeString change recomputes
 * IsValidTimeString. Assigning DataPoint copies its values in through RefreshFromDataPoint;
 * SaveToDataPoint parses the text back and updates or creates the data point. Field choices come
 * from the application's default timeline field settings, sorted. The IDataErrorInfo indexer
 * checks TimeString and records failures in TimeCrunchDataPointValidationError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using log4net;
using System.Reflection;
using BelbeVia.Data;
using System.Globalization;
using System.Windows.Threading;
using System.Windows;
using Xceed.Wpf.DataGrid;

namespace BelbeVia.UI.ViewModel
{
    public class TimeCrunchDataPointViewModel : UserViewModel, IDataErrorInfo
    {
        #region Logging

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region AvailableFields DependencyProperty

        private List<string> availableFields;
        public List<string> AvailableFields
        {
            get { return availableFields; }
            set
            {
                if (value != availableFields)
                {
                    OnPropertyChanging("AvailableFields");
                    availableFields = value;
                    OnPropertyChanged("AvailableFields");
                }
            }
        }

        #endregion

        #region DataPoint DependencyProperty

        private TimeCrunchDataPoint dataPoint;
        /// <summary>
        /// Assigning a different instance refreshes every edited value from it; assigning null
        /// leaves the current values as they are.
        /// </summary>
        public TimeCrunchDataPoint DataPoint
        {
            get { return dataPoint; }
            set
            {
                if (value != dataPoint)
                {
                    OnPropertyChanging("DataPoint");
                    dataPoint = value;
                    OnPropertyChanged("DataPoint");
                }
            }
        }

        protected virtual void OnDataPointChanged()
        {
            RefreshFromDataPoint();
        }

        #endregion

        #region TimeStamp DependencyProperty

        private DateTime timeStamp;
        /// <summary>
        /// Each change reformats TimeString, so editing the text and setting the timestamp stay
        /// linked in one direction only.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set
            {
                if (value != timeStamp)
                {
                    OnPropertyChanging("TimeStamp");
                    timeStamp = value;
                    OnPropertyChanged("TimeStamp");
                }
            }
        }

        protected virtual void OnTimeStampChanged()
        {
            // ToUniversalTime converts Local and Unspecified values and leaves Utc values
            // unchanged. The format drops milliseconds and ends with a literal Z, so seconds are
            // the finest unit that survives a round trip.
            TimeString = TimeStamp.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ssZ");
        }

        #endregion

        #region TimeString DependencyProperty

        private string timeString;
        public string TimeString
        {
            get { return timeString; }
            set
            {
                if (value != timeString)
                {
                    OnPropertyChanging("TimeString");
                    timeString = value;
                    OnPropertyChanged("TimeString");
                }
            }
        }

        protected virtual void OnTimeStringChanged()
        {
            DateTime dt;
            // An empty string counts as invalid here, while the indexer below reports no error for
            // it.
            IsValidTimeString = !string.IsNullOrEmpty(TimeString) && DateTime.TryParse(TimeString, out dt);
        }

        #endregion

        #region IsValidTimeString DependencyProperty

        private bool isValidTimeString;
        public bool IsValidTimeString
        {
            get { return isValidTimeString; }
            set
            {
                if (value != isValidTimeString)
                {
                    OnPropertyChanging("IsValidTimeString");
                    isValidTimeString = value;
                    OnPropertyChanged("IsValidTimeString");
                }
            }
        }

        #endregion

        #region Field DependencyProperty

        private string field;
        /// <summary>
        /// Always one of AvailableFields when set by this class, because empty data point fields
        /// fall back to the first entry.
        /// </summary>
        public string Field
        {
            get { return field; }
            set
            {
                if (value != field)
                {
                    OnPropertyChanging("Field");
                    field = value;
                    OnPropertyChanged("Field");
                }
            }
        }

        #endregion

        #region IsEditing DependencyProperty

        private bool isEditing;
        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (value != isEditing)
                {
                    OnPropertyChanging("IsEditing");
                    isEditing = value;
                    OnPropertyChanged("IsEditing");
                }
            }
        }

        #endregion

        #region ShowCalendar DependencyProperty

        private bool showCalendar;
        public bool ShowCalendar
        {
            get { return showCalendar; }
            set
            {
                if (value != showCalendar)
                {
                    OnPropertyChanging("ShowCalendar");
                    showCalendar = value;
                    OnPropertyChanged("ShowCalendar");
                }
            }
        }

        #endregion

        /// <summary>
        /// Holds only the columns whose last check failed, keyed by column name with the shown
        /// message as value.
        /// </summary>
        private Dictionary<string, string> timeCrunchDataPointValidationError = new Dictionary<string, string>();
        public Dictionary<string, string> TimeCrunchDataPointValidationError
        {
            get { return timeCrunchDataPointValidationError; }
            set
            {
                if (value != timeCrunchDataPointValidationError)
                {
                    OnPropertyChanging("TimeCrunchDataPointValidationError");
                    timeCrunchDataPointValidationError = value;
                    OnPropertyChanged("TimeCrunchDataPointValidationError");
                }
            }
        }

        #region Constructors

        /// <summary>
        /// Needs at least one default timeline field; on an empty list, the [0] index throws
        /// ArgumentOutOfRangeException. Setting TimeStamp cascades into TimeString and then
        /// IsValidTimeString, so a new item starts valid.
        /// </summary>
        public TimeCrunchDataPointViewModel()
        {
            InitializeAvailableFields();
            this.TimeStamp = DateTime.UtcNow;
            this.Field = this.AvailableFields[0];
        }

        #endregion

        #region Methods

        /// <summary>
        /// List.Sort uses the default, culture-sensitive string comparer.
        /// </summary>
        private void InitializeAvailableFields()
        {
            this.AvailableFields = new List<string>();

            foreach (TimelineField field in UserViewModel.ApplicationManager.TimelineConfiguration.DefaultFieldSettings)
            {
                this.AvailableFields.Add(field.FieldName);
            }
            this.AvailableFields.Sort();
        }

        /// <summary>
        /// TimeString is also set directly because the TimeStamp setter does nothing when the value
        /// is unchanged. If the user edited the text and the data point holds the same timestamp,
        /// only this line restores the text.
        /// </summary>
        public virtual void RefreshFromDataPoint()
        {
            if (this.DataPoint == null)
            {
                return;
            }

            this.TimeStamp = this.DataPoint.TimeStamp;
            this.TimeString = this.TimeStamp.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ssZ");
            if (string.IsNullOrEmpty(this.DataPoint.Field))
            {
                this.Field = this.AvailableFields[0];
            }
            else
            {
                this.Field = this.DataPoint.Field;
            }
        }

        /// <summary>
        /// DateTime.Parse throws FormatException on invalid text before anything is written. With
        /// AssumeUniversal and AdjustToUniversal, text without a zone is read as UTC and the result
        /// has Kind Utc. A newly created data point goes through the DataPoint setter, which copies
        /// the same values back.
        /// </summary>
        public virtual void SaveToDataPoint()
        {
            this.TimeStamp = DateTime.Parse(this.TimeString, null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            if (this.DataPoint == null)
            {
                this.DataPoint = new TimeCrunchDataPoint()
                {
                    TimeStamp = this.TimeStamp,
                    Field = this.Field,
                };
            }
            else
            {
                this.TimeStamp = DateTime.Parse(this.TimeString, null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                this.DataPoint.TimeStamp = this.TimeStamp;
                this.DataPoint.Field = this.Field;
            }
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Always null, so no object-level error is reported; only the indexer reports errors.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// The old entry is removed first, so a corrected value clears its error, and Add never
        /// meets a duplicate key. For the text abc the message is 'abc' is not a valid date.
        /// Columns other than TimeString always return an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;

                TimeCrunchDataPointValidationError.Remove(columnName);

                switch (columnName)
                {
                    case "TimeString":
                        DateTime dt;
                        if (!string.IsNullOrEmpty(this.TimeString) && !DateTime.TryParse(this.TimeString, null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt))
                        {
                            result = string.Format("'{0}' is not a valid date", this.TimeString);
                        }
                        break;
                }

                if (!string.IsNullOrEmpty(result))
                {
                    TimeCrunchDataPointValidationError.Add(columnName, result);
                }

                return result;
            }
        }

        #endregion

        #region OnPropertyChanged

        /// <summary>
        /// DataPoint, TimeStamp, and TimeString hooks run before base raises the notification, so
        /// dependent values are already updated when listeners react.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "TimeString":
                    this.OnTimeStringChanged();
                    break;
                case "TimeStamp":
                    this.OnTimeStampChanged();
                    break;
                case "DataPoint":
                    this.OnDataPointChanged();
                    break;
            }

            base.OnPropertyChanged(property);
        }

        #endregion
    }
}
