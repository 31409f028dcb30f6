/*
 * A binding converter that shows only the file name of a path string. Null, empty or non-string
 * input gives null, and converting back is not supported.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace BelbeVia.UI.ValueConverters
{
    public class FullPathToFilenameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = value as string;
            if (string.IsNullOrEmpty(result))
            {
                return null;
            }
            // Keeps the text after the last directory separator, so C:\tools\app.exe becomes
            // app.exe; a path ending in a separator gives an empty string.
            return Path.GetFileName(result);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
