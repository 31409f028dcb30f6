// Stand-in for the outside Xceed WPF DataGrid library: the clipboard exporters the grid's Copy runs,
// one per clipboard format (CSV, Unicode text, HTML).
namespace Xceed.Wpf.DataGrid.Export
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Turns the selected rows into the data of one clipboard format: for each item StartDataItem,
    /// then StartDataItemField for each shown column, then EndDataItem.
    /// </summary>
    public abstract class ClipboardExporterBase
    {
        /// <summary>
        /// Creates an exporter that writes column headers.
        /// </summary>
        protected ClipboardExporterBase()
        {
            this.IncludeColumnHeaders = true;
        }

        /// <summary>Whether a first line holds the column titles.</summary>
        public bool IncludeColumnHeaders { get; set; }

        /// <summary>Text written so far.</summary>
        internal StringBuilder Text { get; private set; }

        /// <summary>
        /// Exports the items over the columns and gives the clipboard data.
        /// </summary>
        internal object Export(DataGridContext dataGridContext, IList<Column> columns, IEnumerable items)
        {
            this.Text = new StringBuilder();
            this.StartExport(columns);
            foreach (object item in items)
            {
                this.StartDataItem(dataGridContext, item);
                foreach (Column column in columns)
                {
                    this.StartDataItemField(dataGridContext, column, DataGridControl.GetFieldValue(item, column.FieldName));
                }

                this.EndDataItem(dataGridContext, item);
            }

            return this.EndExport();
        }

        /// <summary>Begins the output (and writes headers when asked).</summary>
        internal abstract void StartExport(IList<Column> columns);

        /// <summary>Ends the output and gives the clipboard data.</summary>
        internal abstract object EndExport();

        /// <summary>Begins a row.</summary>
        protected virtual void StartDataItem(DataGridContext dataGridContext, object dataItem)
        {
        }

        /// <summary>Writes one field of the row.</summary>
        protected virtual void StartDataItemField(DataGridContext dataGridContext, Column column, object fieldValue)
        {
        }

        /// <summary>Ends a row.</summary>
        protected virtual void EndDataItem(DataGridContext dataGridContext, object dataItem)
        {
        }

        /// <summary>The text of a value (empty for null and DBNull).</summary>
        internal static string FormatValue(object value)
        {
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Comma-separated values, quoted where needed.
    /// </summary>
    public class CsvClipboardExporter : ClipboardExporterBase
    {
        private bool firstField = true;

        internal override void StartExport(IList<Column> columns)
        {
            if (!this.IncludeColumnHeaders)
            {
                return;
            }

            foreach (Column column in columns)
            {
                this.WriteField(FormatValue(column.Title ?? column.FieldName));
            }

            this.Text.AppendLine();
            this.firstField = true;
        }

        internal override object EndExport()
        {
            return this.Text.ToString();
        }

        /// <inheritdoc/>
        protected override void StartDataItem(DataGridContext dataGridContext, object dataItem)
        {
            this.firstField = true;
        }

        /// <inheritdoc/>
        protected override void StartDataItemField(DataGridContext dataGridContext, Column column, object fieldValue)
        {
            this.WriteField(FormatValue(fieldValue));
        }

        /// <inheritdoc/>
        protected override void EndDataItem(DataGridContext dataGridContext, object dataItem)
        {
            this.Text.AppendLine();
            this.firstField = true;
        }

        private void WriteField(string value)
        {
            if (!this.firstField)
            {
                this.Text.Append(',');
            }

            this.firstField = false;
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                value = "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            this.Text.Append(value);
        }
    }

    /// <summary>
    /// Comma-separated values for the Unicode text format.
    /// </summary>
    public class UnicodeCsvClipboardExporter : CsvClipboardExporter
    {
    }

    /// <summary>
    /// An HTML table in the clipboard's "HTML Format" (with its offset header).
    /// </summary>
    public class HtmlClipboardExporter : ClipboardExporterBase
    {
        private const string Header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";

        internal override void StartExport(IList<Column> columns)
        {
            this.Text.Append("<table>");
            if (!this.IncludeColumnHeaders)
            {
                return;
            }

            this.Text.Append("<tr>");
            foreach (Column column in columns)
            {
                this.Text.Append("<th>").Append(WebUtility.HtmlEncode(FormatValue(column.Title ?? column.FieldName))).Append("</th>");
            }

            this.Text.Append("</tr>");
        }

        internal override object EndExport()
        {
            this.Text.Append("</table>");
            string fragment = this.Text.ToString();
            const string Before = "<html><body><!--StartFragment-->";
            const string After = "<!--EndFragment--></body></html>";
            int headerLength = string.Format(CultureInfo.InvariantCulture, Header, 0, 0, 0, 0).Length;
            int startFragment = headerLength + Encoding.UTF8.GetByteCount(Before);
            int endFragment = startFragment + Encoding.UTF8.GetByteCount(fragment);
            int endHtml = endFragment + Encoding.UTF8.GetByteCount(After);
            return string.Format(CultureInfo.InvariantCulture, Header, headerLength, endHtml, startFragment, endFragment) + Before + fragment + After;
        }

        /// <inheritdoc/>
        protected override void StartDataItem(DataGridContext dataGridContext, object dataItem)
        {
            this.Text.Append("<tr>");
        }

        /// <inheritdoc/>
        protected override void StartDataItemField(DataGridContext dataGridContext, Column column, object fieldValue)
        {
            this.Text.Append("<td>").Append(WebUtility.HtmlEncode(FormatValue(fieldValue))).Append("</td>");
        }

        /// <inheritdoc/>
        protected override void EndDataItem(DataGridContext dataGridContext, object dataItem)
        {
            this.Text.Append("</tr>");
        }
    }
}
