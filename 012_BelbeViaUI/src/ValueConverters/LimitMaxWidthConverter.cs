/*
 * A binding converter that caps a numeric value at a maximum width passed as the converter
 * parameter; ConvertBack is not supported.
 */
using System;
using System.Windows.Data;

namespace BelbeVia.UI.ValueConverters
{
    public class LimitMaxWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val;
            int maxWidth;

            // For example, value 300 with parameter "250" returns 250.0. If the value does not
            // parse, val is 0 and 0.0 is returned. If only the parameter fails to parse, the value
            // is returned uncapped.
            if (Double.TryParse(value.ToString(), out val) && Int32.TryParse(parameter.ToString(), out maxWidth))
            {
                if (val > maxWidth)
                {
                    return (double)maxWidth;
                }
            }
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
