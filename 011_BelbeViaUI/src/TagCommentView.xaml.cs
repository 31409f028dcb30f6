/*
 * While loaded, listens for tag override updates from the shared tag manager and answers each by
 * briefly replacing its content control's content with a placeholder, then binding it back to the
 * data context, so templates are rebuilt even when the bound object is unchanged.
 */
using System;
using BelbeVia.UI.ViewModel;
using System.Windows.Threading;

namespace BelbeVia.UI
{
    public partial class TagCommentView : UserView
    {
        /// <summary>
        /// Placeholder that never equals any real data context, so assigning it always changes the
        /// content.
        /// </summary>
        private Object reset = new object();

        public TagCommentView()
            : base()
        {
            InitializeComponent();
        }

        private void UserView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            TagManager.Manager.TagOverrideUpdated += new EventHandler(Manager_TagOverrideUpdated);
        }

        private void UserView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Detaching here keeps the long-lived manager from holding this view after unload.
            TagManager.Manager.TagOverrideUpdated -= Manager_TagOverrideUpdated;
        }

        private void Manager_TagOverrideUpdated(object sender, EventArgs e)
        {
            Invoke(DispatcherPriority.Normal, 
                new Action(() => {
                    content.SetValue(System.Windows.Controls.ContentControl.ContentProperty, reset);
                    // Binding to "." restores the current data context as content.
                    content.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, ".");
                }
            ));
        }
    }
}
