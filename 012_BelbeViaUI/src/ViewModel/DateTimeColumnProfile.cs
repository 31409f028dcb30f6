/*
 * A column profile for DateTime columns that can name an associated timeline field. On export, any
 * value that parses as a date is rewritten in the fixed "u" pattern.
 */
namespace BelbeVia.UI.ViewModel
{
    using System;

    public class DateTimeColumnProfile : ColumnProfile
    {
        /// <summary>
        /// Set only by the three-argument constructor; the other constructors leave it null.
        /// </summary>
        private string timelineField;
        public string TimelineField
        {
            get
            {
                return this.timelineField;
            }
            set
            {
                // Notifications fire only on a real change: Changing before the store and Changed
                // after it.
                if (value != this.timelineField)
                {
                    this.OnPropertyChanging("TimelineField");
                    this.timelineField = value;
                    this.OnPropertyChanged("TimelineField");
                }
            }
        }

        public DateTimeColumnProfile()
        {
            this.DataType = typeof(DateTime);
        }

        public DateTimeColumnProfile(string column)
            : this(column, column)
        {
        }

        public DateTimeColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            this.LogicalType = LogicalType.DateTime;
            this.DataType = typeof(DateTime);
            this.Width = 125;
        }

        /// <summary>
        /// Chains to the two-name constructor first, so type, logical type and width are set before
        /// the timeline field.
        /// </summary>
        public DateTimeColumnProfile(string column, string displayname, string timeline)
            : this(column, displayname)
        {
            this.TimelineField = timeline;
        }

        public override object ConvertValueToExportString(object value, object item)
        {
            object returnval = value;

            DateTime parsed;
            // Parsing uses the current culture. The "u" pattern gives year-month-day with a
            // 24-hour time and a trailing Z, and it does not shift the time to UTC. Null or
            // unparsable values go to the base unchanged.
            if (returnval != null && DateTime.TryParse(returnval.ToString(), out parsed))
            {
                returnval = parsed.ToString("u");
            }

            return base.ConvertValueToExportString(returnval, item);
        }
    }
}
