/*
 * Cell view that rebuilds its content whenever the shared TagManager reports a tag override
 * change. It subscribes while loaded and unsubscribes when unloaded, so the static manager stops
 * referencing it.
 */
using System.Windows;
using BelbeVia.UI.ViewModel;

namespace BelbeVia.UI
{
    /// <summary>
    /// Interaction logic for TagCellView.xaml
    /// </summary>
    public partial class TagCellView : UserView
    {
        public TagCellView()
        {
            InitializeComponent();
        }


        private void UserView_Loaded(object sender, RoutedEventArgs e)
        {
            TagManager.Manager.TagOverrideUpdated += Manager_TagOverrideUpdated;
        }

        private void UserView_Unloaded(object sender, RoutedEventArgs e)
        {
            TagManager.Manager.TagOverrideUpdated -= Manager_TagOverrideUpdated;
        }

        private object reset = new object();
        private void Manager_TagOverrideUpdated(object sender, System.EventArgs e)
        {
            // Setting the content to the private reset object and then binding it back to the
            // DataContext changes it twice, so the ContentControl regenerates its display even
            // though the data object is unchanged.
            Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => { this.content.SetValue(System.Windows.Controls.ContentControl.ContentProperty, reset); 
        this.content.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, ".");
        }));
        }
    }
}
