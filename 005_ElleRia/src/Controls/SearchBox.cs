#region USINGS

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace ElleRia.Controls
{
    /// <summary>
    /// A text box for search text; Enter raises the Search routed event with the text.
    /// </summary>
    public class SearchBox : TextBox
    {
        /// <summary>
        /// Raised when Enter is pressed in the box.
        /// </summary>
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent("Search", RoutingStrategy.Bubble, typeof(RoutedSearchEventHandler), typeof(SearchBox));

        /// <summary>
        /// Raised when Enter is pressed in the box.
        /// </summary>
        public event RoutedSearchEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                RaiseEvent(new RoutedSearchEventArgs(SearchEvent, Text));
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
