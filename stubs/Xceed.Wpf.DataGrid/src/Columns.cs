// Stand-in for the outside Xceed WPF DataGrid library: grid columns (the members 011/012 call).
namespace Xceed.Wpf.DataGrid
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Unit of a column width.
    /// </summary>
    public enum ColumnWidthUnitType
    {
        Pixel,
        Star
    }

    /// <summary>
    /// Base of a grid column: the field it shows, its title and its layout state.
    /// </summary>
    public abstract class ColumnBase : DependencyObject
    {
        #region Properties

        /// <summary>
        /// Name of the item field (column of the row view) this column shows.
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Header content.
        /// </summary>
        public object Title { get; set; }

        /// <summary>
        /// Template of the header content.
        /// </summary>
        public DataTemplate TitleTemplate { get; set; }

        /// <summary>
        /// Template of each cell's content; the cell value is its data context.
        /// </summary>
        public DataTemplate CellContentTemplate { get; set; }

        /// <summary>
        /// Whether a click on the header sorts the view by this column.
        /// </summary>
        public bool AllowSort { get; set; } = true;

        /// <summary>
        /// Whether the user may hide this column.
        /// </summary>
        public bool ShowInColumnChooser { get; set; } = true;

        /// <summary>
        /// Whether the column is shown.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Display position among the visible columns (-1: collection order).
        /// </summary>
        public int VisiblePosition { get; set; } = -1;

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public double Width { get; set; } = 150;

        #endregion
    }

    /// <summary>
    /// A plain grid column.
    /// </summary>
    public class Column : ColumnBase
    {
    }

    /// <summary>
    /// The grid's columns, addressable by field name.
    /// </summary>
    public class ColumnCollection : ObservableCollection<ColumnBase>
    {
        /// <summary>
        /// The column showing <paramref name="fieldName"/>, or null.
        /// </summary>
        public ColumnBase this[string fieldName]
        {
            get { return this.FirstOrDefault(c => string.Equals(c.FieldName, fieldName, StringComparison.Ordinal)); }
        }
    }
}
