/*
 * A column profile for byte counts held as long, with the ByteSize logical type and a 125-unit
 * width. On export it turns the raw count into a formatted size string instead of a bare number.
 */
namespace BelbeVia.UI.ViewModel
{
    using System;
    using ElleRia.Converters;

    public class ByteSizeColumnProfile : ColumnProfile
    {
        /// <summary>
        /// Sets only the data type; LogicalType and Width keep their base values.
        /// </summary>
        public ByteSizeColumnProfile()
        {
            this.DataType = typeof(long);
        }

        public ByteSizeColumnProfile(string column)
            : this(column, column)
        {
        }

        public ByteSizeColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            this.LogicalType = LogicalType.ByteSize;
            this.DataType = typeof(long);
            this.Width = 125;
        }

        /// <summary>
        /// FormattedByteSizeConverter, with ShowInBytes off, formats the count, and the base class
        /// then applies its own export handling to that string.
        /// </summary>
        public override object ConvertValueToExportString(object value, object item)
        {
            object returnval = value;

            var converter = new FormattedByteSizeConverter { ShowInBytes = false };
            returnval = converter.Convert(returnval, typeof(string), null, null);

            return base.ConvertValueToExportString(returnval, item);
        }
    }
}
