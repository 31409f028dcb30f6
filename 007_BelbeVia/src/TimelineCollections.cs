using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelbeVia
{
    /// <summary>
    /// The timestamp fields shown on the timeline, looked up by field name.
    /// </summary>
    public class TimelineFields : List<TimelineField>
    {
        /// <summary>
        /// The field with the given name; throws KeyNotFoundException when the list holds none, so that
        /// callers can fall back to the default settings.
        /// </summary>
        public TimelineField this[string fieldName]
        {
            get
            {
                TimelineField field = this.Find(f => f.FieldName == fieldName);
                if (field == null)
                {
                    throw new KeyNotFoundException(String.Format("No timeline field named {0}", fieldName));
                }
                return field;
            }
        }
    }

    /// <summary>
    /// The data points of a time wrinkle.
    /// </summary>
    public class TimeWrinkleDataPoints : ObservableCollection<TimeWrinkleDataPoint>
    {
    }

    /// <summary>
    /// The data points of a time crunch.
    /// </summary>
    public class TimeCrunchDataPoints : ObservableCollection<TimeCrunchDataPoint>
    {
    }
}
