using System;
using System.Diagnostics;

using ElleRia.Utils;

namespace BelbeVia
{
    public static class DateTimeUtil
    {

        /// <summary>
        /// this function checks whether the given date string is a valid date pattern
        /// </summary>
        /// <param name="dateString"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static bool IsDate(string dateString, ref DateTime? date)
        {
            bool rstatus = false;

            if (string.IsNullOrEmpty(dateString))
            {
                return rstatus;
            }

            try
            {
                date = DateTime.Parse(dateString);
                // Parse either returns a value or throws, so this test only confirms the
                // assignment.
                if (date != null && date is DateTime)
                {
                    rstatus = true;
                }
            }
            catch (Exception)
            {
                rstatus = false;
                // The out value is cleared on failure, but on a null or empty input it is returned
                // untouched.
                date = null;
            }
            return rstatus;
        }

        /// <summary>
        /// this function will convert a given DateTime object into the following formate
        /// yyyy'-'MM'-'dd HH':'mm':'ss followed by a literal Z
        /// ex: 2013-12-10 13:00:00Z
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string ConvertDateTimeToTimeZoneFormat(this DateTime date)
        {
            // The Z is a literal and the value is not converted to UTC, so a local time comes out
            // labelled as UTC.
            return date.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'Z'");
        }

        public static DateTime RoundUp(this DateTime dt, TimeSpan d)
        {
            // Rounds the ticks up to the next multiple of d, keeping exact multiples as they are.
            // For example, 10:07 with a 5-minute span gives 10:10. A zero span divides by zero,
            // and the Kind of the input is lost.
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks);
        }
    }
}
