// Stand-in for the outside Xceed WPF DataGrid library: assembly attributes, and the XAML namespace
// that the views name as xmlns:xcdg="http://schemas.xceed.com/wpf/xaml/datagrid".
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Xceed.Wpf.DataGrid (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid.Views")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/datagrid", "xcdg")]
