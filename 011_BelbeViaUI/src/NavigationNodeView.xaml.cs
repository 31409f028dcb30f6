namespace BelbeVia.UI
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using BelbeVia.UI.ViewModel;

    /// <summary>
    /// Interaction logic for NavigationNodeView.xaml: the page NavigationView shows for a selected node.
    /// </summary>
    public partial class NavigationNodeView : UserView
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationNodeView"/> class.
        /// </summary>
        public NavigationNodeView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Hands a double-clicked row to the double-click command of the grid node that shows it.
        /// </summary>
        private void DataRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            for (DependencyObject element = sender as DependencyObject; element != null; element = VisualTreeHelper.GetParent(element))
            {
                var frameworkElement = element as FrameworkElement;
                var node = frameworkElement == null ? null : frameworkElement.DataContext as GridNodeViewModel;
                if (node != null)
                {
                    if (node.DoubleClickCommand.CanExecute(sender))
                    {
                        node.DoubleClickCommand.Execute(sender);
                    }

                    e.Handled = true;
                    return;
                }
            }
        }

        #endregion
    }
}
