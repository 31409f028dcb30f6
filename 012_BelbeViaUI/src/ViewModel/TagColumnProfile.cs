/*
 * A column profile for tag columns stored as long and marked not searchable. The named
 * constructors also give it the Tag logical type and a 40-unit width, and set CanHide to false.
 */
namespace BelbeVia.UI.ViewModel
{
    public class TagColumnProfile : ColumnProfile
    {
        /// <summary>
        /// Sets no LogicalType, Width or CanHide.
        /// </summary>
        public TagColumnProfile()
        {
            this.IsSearchable = false;
            this.DataType = typeof(long);
        }

        public TagColumnProfile(string column)
            : this(column, column)
        {
        }

        public TagColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            this.IsSearchable = false;
            this.LogicalType = LogicalType.Tag;
            this.DataType = typeof(long);
            this.Width = 40;
            this.CanHide = false;
        }
    }
}
