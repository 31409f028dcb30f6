#region USINGS

using System;
using System.Globalization;

#endregion

namespace ElleRia.Converters
{
    /// <summary>
    /// Formats an integer as hex text, e.g. 255 gives "0x000000ff"; a negative value is shown as
    /// its unsigned 64-bit form. Anything that is not an integer gives null.
    /// </summary>
    // Called directly (Convert(value, null, null, null)) by the audit loader and the SQL functions, never bound in XAML:
    // no WPF interface, so the loader also runs under Mono, which has no PresentationFramework.
    public class HexConverter
    {
        /// <summary>
        /// The hex text of value, or null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ulong)
            {
                return String.Format("0x{0:x8}", value);
            }
            if (!(value is long || value is int || value is uint || value is short || value is ushort || value is byte || value is sbyte))
            {
                return null;
            }
            long number = System.Convert.ToInt64(value);
            if (number < 0)
            {
                return String.Format("0x{0:x8}", unchecked((ulong)number));
            }
            return String.Format("0x{0:x8}", number);
        }

        /// <summary>
        /// Reads hex text, with or without "0x", back into a long.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }
            return unchecked((long)ulong.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }
}
