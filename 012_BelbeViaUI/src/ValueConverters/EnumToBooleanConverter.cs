/*
 * Reports true when the bound value equals the converter parameter; when a true check state comes
 * back, it writes the parameter back as the new value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace BelbeVia.UI.ValueConverters
{
    public class EnumToBooleanConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.Equals(true))
            {
                return parameter;
            }

            // A false state leaves the bound source unchanged.
            return Binding.DoNothing;
        }
    }    
}
