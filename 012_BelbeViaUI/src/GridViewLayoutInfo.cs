using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using ElleRia.Utils;

using Xceed.Wpf.DataGrid.Settings;

namespace BelbeVia.UI
{
	/// <summary>
	/// Maps view names to their grid layout information.
	/// </summary>
	public class ViewLayoutInfoMap : XmlDictionary<string, GridViewLayoutInfo>
	{
		/// <summary>
		/// Initializes a new instance of the ViewLayoutInfoMap class.
		/// </summary>
		public ViewLayoutInfoMap()
		{
		}
	}

	/// <summary>
	/// Layout information of a grid view.
	/// </summary>
	public class GridViewLayoutInfo
	{
		/// <summary>
		/// Gets or sets the name of the layout.
		/// </summary>
		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the context of the layout.
		/// </summary>
		[XmlElement("Context")]
		public string Context { get; set; }

		/// <summary>
		/// Gets or sets the sort descriptions of the grid.
		/// </summary>
		[XmlArray("SortDescriptions")]
		[XmlArrayItem("SortDescription")]
		public SortDescriptionCollection SortDescriptions { get; set; }

		/// <summary>
		/// Gets or sets the items of the grid view.
		/// </summary>
		[XmlArray("GridViewItems")]
		[XmlArrayItem("GridViewItem")]
		public GridViewItems ViewItems { get; set; }

		/// <summary>
		/// Gets or sets the column settings of the grid.
		/// </summary>
		[XmlElement("SettingsRepository")]
		public SettingsRepository ColumnSettings { get; set; }

		/// <summary>
		/// Initializes a new instance of the GridViewLayoutInfo class.
		/// </summary>
		public GridViewLayoutInfo()
		{
		}
	}

	/// <summary>
	/// List of grid view items.
	/// </summary>
	public class GridViewItems : List<GridViewItem>
	{
		/// <summary>
		/// Initializes a new instance of the GridViewItems class.
		/// </summary>
		public GridViewItems()
		{
		}
	}

	/// <summary>
	/// Describes a single column of a grid view.
	/// </summary>
	public class GridViewItem
	{
		/// <summary>
		/// Gets or sets the name of the item.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the value path of the item.
		/// </summary>
		public string ValuePath { get; set; }

		/// <summary>
		/// Gets or sets the data type of the item.
		/// </summary>
		public CustomType DataType { get; set; }

		/// <summary>
		/// Gets or sets whether the item is read only.
		/// </summary>
		public bool IsReadOnly { get; set; }

		/// <summary>
		/// Gets or sets whether the item is visible.
		/// </summary>
		public bool IsVisible { get; set; }

		/// <summary>
		/// Gets or sets whether distinct values are calculated for the item.
		/// </summary>
		public bool CalculateDistinctValues { get; set; }

		/// <summary>
		/// Gets or sets the title of the item.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets whether the item can be sorted.
		/// </summary>
		public bool AllowSort { get; set; }

		/// <summary>
		/// Initializes a new instance of the GridViewItem class.
		/// </summary>
		public GridViewItem()
		{
		}
	}
}
