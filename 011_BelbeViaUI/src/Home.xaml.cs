/*
 * Code-behind for the home view; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace BelbeVia.UI
{
    public partial class HomeView
    {
        #region Construction

        public HomeView()
        {
            InitializeComponent();
        }
        #endregion        
    }
}
