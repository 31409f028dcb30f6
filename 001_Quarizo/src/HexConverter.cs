using System;
using System.ComponentModel;
using System.Globalization;

namespace Quarizo
{
    /// <summary>
    /// Shows addresses, masks and byte values as hex: integers as "0x0000abcd" (at least eight
    /// digits), byte arrays as "0x" and their bytes. Text in that form converts back: to a byte
    /// array for byte array properties, otherwise to an unsigned 64 bit number.
    /// </summary>
    public class HexConverter : TypeConverter
    {
        private static readonly Hex packed = new Hex(string.Empty);

        /// <summary>
        /// Converts from text.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts to text.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Parses "0x..." (the prefix may be left out); empty text gives null.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            text = text.Trim();
            if (text.Length == 0)
            {
                return null;
            }

            if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(byte[]))
            {
                return Hex.Parse(text);
            }

            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            return ulong.Parse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes integers and byte arrays as hex; null gives an empty string.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            if (value == null)
            {
                return string.Empty;
            }

            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                return "0x" + packed.GetHex(bytes, 0, bytes.Length);
            }

            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return string.Format(CultureInfo.InvariantCulture, "0x{0:x8}", value);
                default:
                    return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
