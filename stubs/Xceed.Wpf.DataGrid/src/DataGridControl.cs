// Stand-in for the outside Xceed WPF DataGrid library: the grid control, shown as a WPF ListView whose
// GridView columns follow Columns; rows are DataRow containers; Copy runs the clipboard exporters, Select All
// selects every row.
namespace Xceed.Wpf.DataGrid
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using Xceed.Wpf.DataGrid.Export;
    using Xceed.Wpf.DataGrid.Settings;
    using Xceed.Wpf.DataGrid.Views;

    /// <summary>
    /// Handler of <see cref="DataGridControl.SelectionChanged"/>.
    /// </summary>
    public delegate void DataGridSelectionChangedEventHandler(object sender, DataGridSelectionChangedEventArgs e);

    /// <summary>
    /// Arguments of <see cref="DataGridControl.SelectionChanged"/>.
    /// </summary>
    public class DataGridSelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The grid a clipboard export runs for.
    /// </summary>
    public class DataGridContext
    {
        internal DataGridContext(DataGridControl dataGridControl)
        {
            this.DataGridControl = dataGridControl;
        }

        /// <summary>The grid.</summary>
        public DataGridControl DataGridControl { get; private set; }
    }

    /// <summary>
    /// The header cell of a column: shows the column's Title with its TitleTemplate, and tells the
    /// template which column it belongs to.
    /// </summary>
    public class ColumnManagerCell : ContentControl
    {
        /// <summary>The column of this header.</summary>
        public ColumnBase ParentColumn { get; internal set; }
    }

    /// <summary>
    /// The cell of a column in a row: shows the field's value with the column's CellContentTemplate, and
    /// tells the template which column it belongs to.
    /// </summary>
    public class DataCell : ContentPresenter
    {
        /// <summary>Identifies <see cref="ParentColumn"/>.</summary>
        public static readonly DependencyProperty ParentColumnProperty =
            DependencyProperty.Register("ParentColumn", typeof(ColumnBase), typeof(DataCell), new FrameworkPropertyMetadata(null));

        /// <summary>The column of this cell.</summary>
        public ColumnBase ParentColumn
        {
            get { return (ColumnBase)this.GetValue(ParentColumnProperty); }
            set { this.SetValue(ParentColumnProperty, value); }
        }
    }

    /// <summary>
    /// The container of one item (row) of the grid; its DataContext is the item.
    /// </summary>
    public class DataRow : ListViewItem
    {
    }

    /// <summary>
    /// A grid of items with columns, multiple selection, a current item, clipboard export and sorting
    /// by a header click.
    /// </summary>
    public class DataGridControl : ListView
    {
        #region Fields

        /// <summary>Identifies <see cref="CurrentItem"/>.</summary>
        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register("CurrentItem", typeof(object), typeof(DataGridControl), new FrameworkPropertyMetadata(null));

        private readonly Dictionary<ColumnBase, GridViewColumn> shownColumns = new Dictionary<ColumnBase, GridViewColumn>();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a grid with a table view, extended selection and the default clipboard exporters.
        /// </summary>
        public DataGridControl()
        {
            this.SelectionMode = SelectionMode.Extended;
            this.View = new TableflowView();
            this.Columns = new ColumnCollection();
            this.Columns.CollectionChanged += (s, e) => this.ShowColumns();
            this.ClipboardExporters = new Dictionary<string, ClipboardExporterBase>
            {
                { "CSV", new CsvClipboardExporter() },
                { "Text", new CsvClipboardExporter() },
                { "UnicodeText", new UnicodeCsvClipboardExporter() },
                { "HTML Format", new HtmlClipboardExporter() },
            };
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, this.Copy_Executed, this.Copy_CanExecute));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, this.SelectAll_Executed));
            this.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(this.ColumnHeader_Click));
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after the selection changed.
        /// </summary>
        public new event DataGridSelectionChangedEventHandler SelectionChanged;

        #endregion

        #region Properties

        /// <summary>The columns, shown in VisiblePosition order.</summary>
        public ColumnCollection Columns { get; private set; }

        /// <summary>The exporter of each clipboard format that Copy fills.</summary>
        public Dictionary<string, ClipboardExporterBase> ClipboardExporters { get; private set; }

        /// <summary>The item that has the keyboard focus.</summary>
        public object CurrentItem
        {
            get { return this.GetValue(CurrentItemProperty); }
            set { this.SetValue(CurrentItemProperty, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Scrolls the item into view.
        /// </summary>
        public void BringItemIntoView(object item)
        {
            this.ScrollIntoView(item);
        }

        /// <summary>
        /// Applies the column settings (keyed "/FieldName") of the repository to the columns.
        /// </summary>
        public void LoadUserSettings(SettingsRepository settingsRepository, UserSettings settings)
        {
            foreach (KeyValuePair<string, SettingsBase> pair in settingsRepository.Settings)
            {
                ColumnSettings columnSettings = pair.Value as ColumnSettings;
                ColumnBase column = columnSettings == null ? null : this.Columns[pair.Key.Trim('/')];
                if (column == null)
                {
                    continue;
                }

                if (columnSettings.Visible.HasValue)
                {
                    column.Visible = columnSettings.Visible.Value;
                }

                if (columnSettings.VisiblePosition.HasValue)
                {
                    column.VisiblePosition = columnSettings.VisiblePosition.Value;
                }

                if (columnSettings.Width.HasValue && columnSettings.Width.Value.UnitType == ColumnWidthUnitType.Pixel)
                {
                    column.Width = columnSettings.Width.Value.Value;
                }
            }

            this.ShowColumns();
        }

        /// <summary>
        /// Writes the columns' current visibility, position and width into the repository.
        /// </summary>
        public void SaveUserSettings(SettingsRepository settingsRepository, UserSettings settings)
        {
            GridView gridView = this.View as GridView;
            foreach (ColumnBase column in this.Columns.Where(c => !string.IsNullOrEmpty(c.FieldName)))
            {
                GridViewColumn shown;
                if (this.shownColumns.TryGetValue(column, out shown))
                {
                    column.Width = shown.ActualWidth;
                    column.VisiblePosition = gridView.Columns.IndexOf(shown);
                }

                string key = "/" + column.FieldName;
                settingsRepository.Settings[key] = new ColumnSettings
                {
                    SettingsKey = key,
                    Visible = column.Visible,
                    VisiblePosition = column.VisiblePosition,
                    Width = new XmlColumnWidth { Value = column.Width, UnitType = ColumnWidthUnitType.Pixel },
                };
            }
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc/>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRow();
        }

        /// <inheritdoc/>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataRow;
        }

        /// <inheritdoc/>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (e.AddedItems.Count > 0)
            {
                this.CurrentItem = e.AddedItems[e.AddedItems.Count - 1];
            }

            var handler = this.SelectionChanged;
            if (handler != null)
            {
                handler(this, new DataGridSelectionChangedEventArgs());
            }
        }

        /// <inheritdoc/>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ListView.ViewProperty && this.Columns != null)
            {
                this.ShowColumns();
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The value of an item's field (a DataRowView column or a property).
        /// </summary>
        internal static object GetFieldValue(object item, string fieldName)
        {
            if (item == null || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }

            PropertyDescriptor property = TypeDescriptor.GetProperties(item)[fieldName];
            return property == null ? null : property.GetValue(item);
        }

        #endregion

        #region Private Methods

        private IList<Column> GetShownColumns()
        {
            GridView gridView = this.View as GridView;
            return this.shownColumns
                .Where(p => p.Key is Column)
                .OrderBy(p => gridView == null ? 0 : gridView.Columns.IndexOf(p.Value))
                .Select(p => (Column)p.Key)
                .ToList();
        }

        private void ShowColumns()
        {
            GridView gridView = this.View as GridView;
            if (gridView == null)
            {
                return;
            }

            gridView.Columns.Clear();
            this.shownColumns.Clear();
            var ordered = this.Columns
                .Select((column, index) => new { Column = column, Index = index })
                .Where(c => c.Column.Visible)
                .OrderBy(c => c.Column.VisiblePosition < 0 ? c.Index : c.Column.VisiblePosition)
                .ThenBy(c => c.Index);
            foreach (var entry in ordered)
            {
                ColumnBase column = entry.Column;
                var cell = new FrameworkElementFactory(typeof(DataCell));
                cell.SetValue(DataCell.ParentColumnProperty, column);
                cell.SetBinding(ContentPresenter.ContentProperty, new Binding { Converter = new FieldValueConverter(column.FieldName) });
                if (column.CellContentTemplate != null)
                {
                    cell.SetValue(ContentPresenter.ContentTemplateProperty, column.CellContentTemplate);
                }

                var shown = new GridViewColumn
                {
                    Header = new ColumnManagerCell
                    {
                        ParentColumn = column,
                        Content = column.Title ?? column.FieldName,
                        ContentTemplate = column.TitleTemplate,
                    },
                    Width = column.Width,
                    CellTemplate = new DataTemplate { VisualTree = cell },
                };
                gridView.Columns.Add(shown);
                this.shownColumns[column] = shown;
            }
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            ColumnBase column = header == null ? null : this.shownColumns.FirstOrDefault(p => p.Value == header.Column).Key;
            if (column == null || !column.AllowSort || string.IsNullOrEmpty(column.FieldName))
            {
                return;
            }

            // A virtualizing view sorts in its queries; any other source is sorted by the items view.
            DataGridVirtualizingCollectionView virtualizingView = this.ItemsSource as DataGridVirtualizingCollectionView;
            SortDescriptionCollection sorts = virtualizingView != null ? virtualizingView.SortDescriptions : this.Items.SortDescriptions;
            ListSortDirection direction = sorts.Any(s => s.PropertyName == column.FieldName && s.Direction == ListSortDirection.Ascending)
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            sorts.Clear();
            sorts.Add(new SortDescription(column.FieldName, direction));
        }

        private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedItems.Count > 0;
            e.Handled = true;
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var items = this.SelectedItems.Cast<object>().OrderBy(i => this.Items.IndexOf(i)).ToList();
            IList<Column> columns = this.GetShownColumns();
            var context = new DataGridContext(this);
            var data = new DataObject();
            foreach (KeyValuePair<string, ClipboardExporterBase> exporter in this.ClipboardExporters)
            {
                data.SetData(exporter.Key, exporter.Value.Export(context, columns, items));
            }

            Clipboard.SetDataObject(data, true);
            e.Handled = true;
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.SelectAll();
            e.Handled = true;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Reads one field of the row item for a cell.
        /// </summary>
        private sealed class FieldValueConverter : IValueConverter
        {
            private readonly string fieldName;

            public FieldValueConverter(string fieldName)
            {
                this.fieldName = fieldName;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return GetFieldValue(value, this.fieldName);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        #endregion
    }
}
