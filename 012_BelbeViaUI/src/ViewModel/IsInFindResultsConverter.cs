using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// True when a master row's ID is in the list of find-result row IDs.
    /// </summary>
    public class IsInFindResultsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // 2 values are required
            if (values == null ||
                values.Count() != 2 ||
                values[0] == null ||
                values[1] == null)
            {
                return false;
            }

            // first value is Row ID of master row. Second is list of row ID's to highlight;
            // a value can be passed that is NOT empty or NULL, but is in a different format
            // (such as a number-as-string from a static resource key). If that's the case,
            // parsing will fail, so do a try/fail and just return false;
            List<long> rowIDs = values[1] as List<long>;
            if (rowIDs == null || rowIDs.Count <= 0)
            {
                return false;
            }

            // The ID is parsed as an int and widened to long for the lookup, so IDs that do not
            // fit in an int never match.
            int rowID;
            if (!int.TryParse(values[0].ToString(), out rowID))
            {
                return false;
            }

            // Example: a row ID of 42 with the list {7, 42} returns true.
            return rowIDs.Contains(rowID);
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
