/*
 * A column profile for free-text note columns, stored as string with the Note logical type and a
 * 200-unit width.
 */
namespace BelbeVia.UI.ViewModel
{
    public class CommentColumnProfile : ColumnProfile
    {
        /// <summary>
        /// Sets nothing, so every setting comes from the base class.
        /// </summary>
        public CommentColumnProfile()
        {
        }

        public CommentColumnProfile(string column)
            : this(column, column)
        {
        }

        public CommentColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            this.LogicalType = LogicalType.Note;
            this.DataType = typeof(string);
            this.Width = 200;
        }
    }
}
