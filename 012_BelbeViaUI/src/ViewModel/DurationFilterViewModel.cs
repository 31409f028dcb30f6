/*
 * Checks and formats a duration range given as two strings, Value for the start and ValueTo for
 * the end, using TimeSpan instead of int. It reuses the range error properties and message from
 * NumberRangeFilterViewModel. HasValue is the check to pass first, because GetFilter and ToString
 * parse both strings again with TimeSpan.Parse and throw on text that HasValue would reject.
 */
using System;

namespace BelbeVia.UI.ViewModel
{
    public class DurationFilterViewModel : NumberRangeFilterViewModel
    {
        #region Constructors
        public DurationFilterViewModel(string alias, AdvancedColumnFilterViewModel parent)
            : base(alias, parent)
        {
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Virtual method to be handled based on the specific implementing class. It validates
        /// values of individual fields
        /// </summary>
        /// <returns>True if it passes validation, False if value is not valid</returns>
        public override bool HasValue()
        {
            bool first = false;

            string timespanFormat = "d or d.hh:mm[:ss[.ff]] or hh:mm[:ss[.ff]], where elements in square brackets ([ and ]) are optional";
            TimeSpan timeFrom = new TimeSpan();
            TimeSpan timeTo = new TimeSpan(-1, 0, 0, 0);
            bool hasFromValue = false;
            ErrorText = ErrorToText = null;
            
            if (!string.IsNullOrEmpty(Value))
            {
                // TryParse follows the current culture, so input "1" reads as one day and "02:30"
                // as two hours thirty minutes.
                hasFromValue = TimeSpan.TryParse(Value, out timeFrom);
                if (!hasFromValue)
                    ErrorText = string.Format("'{0}' is not valid. Use format '{1}'", Value, timespanFormat);
            }

            first = hasFromValue;
            bool hasToValue = false;

            if (!string.IsNullOrEmpty(ValueTo))
            {
                hasToValue = TimeSpan.TryParse(ValueTo, out timeTo);
                if (!hasToValue)
                    ErrorToText = string.Format("'{0}' is not valid. Use format '{1}'", ValueTo, timespanFormat);
            }

            if (hasFromValue && hasToValue)
            {
                // Example: From "1.02:00" (26 hours) and To "03:00" put the shared message on both
                // fields, and the method returns false.
                if (timeTo < timeFrom)
                {
                    ErrorText = ErrorToText = fromLessThanTo;
                    hasToValue = false;
                }
            }
            
            // This overwrites the earlier assignment: the result is true only when both strings
            // parse and To is not earlier than From, and an empty field gives false with no error
            // text.
            first = (hasFromValue) ? hasToValue : false;

            return first;
        }

        public override IFilterSpec GetFilter()
        {
            // Both parsed spans are sent in TimeSpan's standard text, so "1" becomes "1.00:00:00".
            return new TwoValueFilterSpec{ FilterField = Field, FilterFirstValue = TimeSpan.Parse(Value).ToString(), FilterSecondValue = TimeSpan.Parse(ValueTo).ToString()};
        }

        /// <summary>
        /// Provide notation on what the filter will be
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            TimeSpan span1 = TimeSpan.Parse(Value);
            return (span1.ToString() + " - " + TimeSpan.Parse(ValueTo).ToString());
        } 
        #endregion
    }
}
