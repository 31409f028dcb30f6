// Stand-in for the outside Xceed WPF DataGrid library: item property descriptions of a collection view.
namespace Xceed.Wpf.DataGrid
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Describes one field of the items of a collection view.
    /// </summary>
    public class DataGridItemProperty
    {
        /// <summary>Field name.</summary>
        public string Name { get; set; }

        /// <summary>Path of the value in an item.</summary>
        public string ValuePath { get; set; }

        /// <summary>Type of the value.</summary>
        public Type DataType { get; set; }

        /// <summary>Whether the value is read only.</summary>
        public bool IsReadOnly { get; set; }

        /// <summary>Whether distinct values are gathered for filtering.</summary>
        public bool CalculateDistinctValues { get; set; }

        /// <summary>Display title.</summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// The item properties of a collection view.
    /// </summary>
    public class DataGridItemPropertyCollection : ObservableCollection<DataGridItemProperty>
    {
    }
}
