/*
 * Formats a boxed long as a 0x-prefixed lowercase hex string of at least eight digits, for one-way
 * WPF bindings. Any other input, including a boxed int, fails the as-cast and yields null.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace BelbeVia.UI.ValueConverters
{
    // Formats the values to a hex string.
    public class HexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            long? baseValue = value as long?;
            if (baseValue == null)
            {
                return null;
            }
            // Negative values are reinterpreted as their unsigned 64-bit pattern, so -1 prints as
            // 0xffffffffffffffff.
            if (baseValue < 0)
            {
                byte[] b = BitConverter.GetBytes(baseValue.Value);
                ulong u = BitConverter.ToUInt64(b, 0);
                return String.Format("0x{0:x8}", u);
            }
            // x8 pads to at least eight digits, so 255 becomes 0x000000ff.
            return String.Format("0x{0:x8}", baseValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
