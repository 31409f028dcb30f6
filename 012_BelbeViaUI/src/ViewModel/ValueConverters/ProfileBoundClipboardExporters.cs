/*
 * Makes copying grid rows to the clipboard, as CSV, Unicode CSV or HTML, use each column's profile
 * to format its values. Each of the three exporters stores the current row in Item when a row
 * starts and clears it when the row ends. For each field in between, a ProfiledColumn with a
 * profile gets its value replaced by the profile's export string, which is computed from both the
 * value and the row. Any other column passes its value through unchanged.
 */
using System.Windows;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Export;

namespace BelbeVia.UI.ViewModel.ValueConverters
{
    public class ProfileBoundCsvClipboardExporter : CsvClipboardExporter
    {
        /// <summary>
        /// The row being exported, so field conversions can use the whole item. It is null outside
        /// a row.
        /// </summary>
        public object Item { get; set; }
        protected override void StartDataItem(DataGridContext dataGridContext, object dataItem)
        {
            // Stored before the base call, so the row is in place by the time its fields are
            // handled.
            Item = dataItem;
            base.StartDataItem(dataGridContext, dataItem);
        }

        protected override void StartDataItemField(DataGridContext dataGridContext, Xceed.Wpf.DataGrid.Column column, object fieldValue)
        {
            object value = fieldValue;
            ProfiledColumn profiledColumn = column as ProfiledColumn;
            // A column that is not a ProfiledColumn, or has no profile, keeps its raw field value.
            if (profiledColumn != null && profiledColumn.ColumnProfile != null)
            {
                // The converted text replaces the value, so the base writes the profile's export
                // form. Passing Item lets the conversion depend on the whole row, not just this
                // cell.
                value = profiledColumn.ColumnProfile.ConvertValueToExportString(value, Item);
            }
            base.StartDataItemField(dataGridContext, column, value);
        }

        protected override void EndDataItem(DataGridContext dataGridContext, object dataItem)
        {
            // Cleared so a finished row is not handed to any later conversion.
            Item = null;
            base.EndDataItem(dataGridContext, dataItem);
        }
    }

    /// <summary>
    /// Same row tracking and profile conversion as above, for Unicode CSV output.
    /// </summary>
    public class ProfileBoundUnicodeCsvClipboardExporter : UnicodeCsvClipboardExporter
    {
        public object Item { get; set; }
        protected override void StartDataItem(DataGridContext dataGridContext, object dataItem)
        {
            Item = dataItem;
            base.StartDataItem(dataGridContext, dataItem);
        }

        protected override void StartDataItemField(DataGridContext dataGridContext, Xceed.Wpf.DataGrid.Column column, object fieldValue)
        {
            object value = fieldValue;
            ProfiledColumn profiledColumn = column as ProfiledColumn;
            if (profiledColumn != null && profiledColumn.ColumnProfile != null)
            {
                value = profiledColumn.ColumnProfile.ConvertValueToExportString(value, Item);
            }
            base.StartDataItemField(dataGridContext, column, value);
        }

        protected override void EndDataItem(DataGridContext dataGridContext, object dataItem)
        {
            Item = null;
            base.EndDataItem(dataGridContext, dataItem);
        }
    }

    /// <summary>
    /// Same row tracking and profile conversion again, for HTML clipboard output.
    /// </summary>
    public class ProfileBoundHtmlClipboardExporter : HtmlClipboardExporter
    {
        public object Item { get; set; }
        protected override void StartDataItem(DataGridContext dataGridContext, object dataItem)
        {
            Item = dataItem;
            base.StartDataItem(dataGridContext, dataItem);
        }

        protected override void StartDataItemField(DataGridContext dataGridContext, Xceed.Wpf.DataGrid.Column column, object fieldValue)
        {
            object value = fieldValue;
            ProfiledColumn profiledColumn = column as ProfiledColumn;
            if (profiledColumn != null && profiledColumn.ColumnProfile != null)
            {
                value = profiledColumn.ColumnProfile.ConvertValueToExportString(value, Item);
            }
            base.StartDataItemField(dataGridContext, column, value);
        }

        protected override void EndDataItem(DataGridContext dataGridContext, object dataItem)
        {
            Item = null;
            base.EndDataItem(dataGridContext, dataItem);
        }
    }
}
