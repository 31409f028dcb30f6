/*
 * A column profile for boolean data, typed as bool and marked not searchable; the named
 * constructors also give it the Bool logical type and a 40-unit width.
 */
namespace BelbeVia.UI.ViewModel
{
    public class BooleanColumnProfile : ColumnProfile
    {
        /// <summary>
        /// Sets only searchability and type; LogicalType and Width keep their base values.
        /// </summary>
        public BooleanColumnProfile()
        {
            this.IsSearchable = false;
            this.DataType = typeof(bool);
        }

        /// <summary>
        /// Uses the column name as the display name as well.
        /// </summary>
        public BooleanColumnProfile(string column)
            : this(column, column)
        {
        }

        public BooleanColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            this.IsSearchable = false;
            this.LogicalType = LogicalType.Bool;
            this.DataType = typeof(bool);
            this.Width = 40;
        }

    }
}
