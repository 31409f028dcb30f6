using System;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// A time wrinkle the user places at a time he types (or picks in the calendar): the wrinkle
    /// is made on the first save, with one data point at that time.
    /// </summary>
    public class ManualTimeWrinkleViewModel : TimeWrinkleViewModel
    {
        #region Private Data Members

        private const string TimeFormat = "yyyy-MM-dd HH:mm:ssZ";

        private string timeString;
        private bool isValidTimeString;
        private bool showCalendar;
        private TimeSpan window = new TimeWrinkleDataPoint().UpperTimeSpan;

        #endregion

        #region Constructors

        /// <summary>
        /// A new wrinkle starts at the current time.
        /// </summary>
        public ManualTimeWrinkleViewModel()
        {
            TimeString = DateTime.UtcNow.ToString(TimeFormat);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The time of the wrinkle as typed.
        /// </summary>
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
                    DateTime parsed;
                    IsValidTimeString = !string.IsNullOrEmpty(timeString) && DateTime.TryParse(timeString, out parsed);
                }
            }
        }

        /// <summary>
        /// Whether TimeString is a time.
        /// </summary>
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

        /// <summary>
        /// Whether the calendar to pick the time shows.
        /// </summary>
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

        /// <summary>
        /// How far before and after the time the wrinkle reaches.
        /// </summary>
        public TimeSpan Window
        {
            get { return window; }
            set
            {
                if (value != window)
                {
                    OnPropertyChanging("Window");
                    window = value;
                    OnPropertyChanged("Window");
                }
            }
        }

        #endregion

        #region ITimeWrinkleViewModel Members

        /// <summary>
        /// Loads the wrinkle's time and window besides its descriptions.
        /// </summary>
        public override void RefreshFromTimeWrinkle()
        {
            base.RefreshFromTimeWrinkle();
            if (TimeWrinkle != null && TimeWrinkle.WrinkleDataPoints != null && TimeWrinkle.WrinkleDataPoints.Count > 0)
            {
                TimeWrinkleDataPoint dataPoint = TimeWrinkle.WrinkleDataPoints[0];
                TimeString = dataPoint.TimeStamp.ToUniversalTime().ToString(TimeFormat);
                Window = dataPoint.UpperTimeSpan;
            }
        }

        /// <summary>
        /// Makes the wrinkle on the first save and writes the time and window into its data point.
        /// </summary>
        public override void SaveToTimeWrinkle()
        {
            DateTime timeStamp = DateTime.Parse(TimeString).ToUniversalTime();
            if (TimeWrinkle == null)
            {
                TimeWrinkle wrinkle = new TimeWrinkle() { Manual = true, Description = Description ?? string.Format("Manual Time Wrinkle {0}", TimeString) };
                wrinkle.WrinkleDataPoints.Add(new TimeWrinkleDataPoint() { TimeStamp = timeStamp, Enabled = true });
                TimeWrinkle = wrinkle;
            }
            base.SaveToTimeWrinkle();
            if (TimeWrinkle.WrinkleDataPoints.Count > 0)
            {
                TimeWrinkleDataPoint dataPoint = TimeWrinkle.WrinkleDataPoints[0];
                dataPoint.TimeStamp = timeStamp;
                dataPoint.UpperTimeSpan = Window;
                dataPoint.LowerTimeSpan = Window;
            }
        }

        #endregion
    }
}
