// Stand-in for the outside Xceed WPF DataGrid library: the table view of the grid, a WPF GridView.
namespace Xceed.Wpf.DataGrid.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Shows the grid's items as a table with one column per grid column.
    /// </summary>
    public class TableflowView : GridView
    {
    }
}
