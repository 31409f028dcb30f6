/*
 * Turns any bound value into a display string. Null, or a value whose string form is empty,
 * becomes null or the empty string depending on EmptyIsNull, and anything else passes through as
 * its string form.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace BelbeVia.UI.ValueConverters
{
    /// <summary>
    /// String converter with option EmptyIsNull property.  Used a lot with combo boxes.
    /// </summary>
    public class StringConverter : IValueConverter
    {
        public bool EmptyIsNull { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if( value == null)
            {
                return EmptyIsNull ? null : string.Empty;
            }

            var s = value as string;
            if (s == null)
            {
                // Non-string values fall back to ToString; if that returns null or "", the check
                // below treats it like a null value.
                s = value.ToString();
            }
            if( string.IsNullOrEmpty(s))
            {
                return EmptyIsNull ? null : string.Empty;
            }

            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
