/*
 * Maps a bool to a window ResizeMode for bindings: true gives a resizable window with a grip, and
 * anything else gives a fixed-size window.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BelbeVia.UI
{
    /// <summary>
    /// Converts boolean values to window's ResizeMode property values
    /// </summary>
    public class BooleanToResizeModeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value becomes an empty nullable here, so it falls through to
            // NoResize.
            bool? bValue = value as bool?;

            if (bValue.HasValue && bValue.Value)
            {
                return ResizeMode.CanResizeWithGrip;
            }

            return ResizeMode.NoResize;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Writing back through this converter throws, so bind it one way only.
            throw new NotSupportedException();
        }

        #endregion
    }
}
