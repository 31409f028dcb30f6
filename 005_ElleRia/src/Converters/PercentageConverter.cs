#region USINGS

using System;
using System.Globalization;
using System.Windows.Data;

#endregion

namespace ElleRia.Converters
{
    /// <summary>
    /// Shows a fraction as a whole percentage, e.g. 0.25 gives "25%"; a value that is not a number
    /// gives null.
    /// </summary>
    public class PercentageConverter : IValueConverter
    {
        /// <summary>
        /// The percentage text of value, or null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is string || value is bool || !(value is IConvertible))
            {
                return null;
            }
            double fraction = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return Math.Round(fraction * 100).ToString("0", CultureInfo.InvariantCulture) + "%";
        }

        /// <summary>
        /// Reads "25%" (or "25") back as the fraction 0.25.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            return double.Parse(text.TrimEnd('%', ' '), CultureInfo.InvariantCulture) / 100;
        }
    }
}
