/*
 * WPF binding converter that replaces a null or empty string with string.Empty and passes any
 * other string through unchanged, identically in both directions.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace BelbeVia.UI.ValueConverters
{
    public class StringToNullableConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value casts to a null string and is then replaced; a non-string value makes
            // this cast throw InvalidCastException.
            string result = (string)value;
            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = (string)value;
            if (string.IsNullOrEmpty(result))
            {
                return string.Empty;
            }
            return result;
        }

        #endregion
    }
}
