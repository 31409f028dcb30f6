#region USINGS

using System.Windows;

#endregion

namespace ElleRia.Utils.Commands
{
    /// <summary>
    /// Routed event data that says whether the action was cancelled.
    /// </summary>
    public class RoutedCancelEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Creates the data for routedEvent with its cancel state.
        /// </summary>
        public RoutedCancelEventArgs(RoutedEvent routedEvent, bool cancel)
            : base(routedEvent)
        {
            Cancel = cancel;
        }

        /// <summary>
        /// True when the action was cancelled.
        /// </summary>
        public bool Cancel { get; set; }
    }
}

namespace ElleRia.Controls
{
    /// <summary>
    /// Routed event data for a navigation request.
    /// </summary>
    public class RoutedNavigationEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Creates the data for routedEvent with how the target is shown.
        /// </summary>
        public RoutedNavigationEventArgs(RoutedEvent routedEvent, NavigationType navigationType)
            : base(routedEvent)
        {
            NavigationType = navigationType;
        }

        /// <summary>
        /// How the navigation target is shown.
        /// </summary>
        public NavigationType NavigationType { get; private set; }
    }

    /// <summary>
    /// Routed event data for a search request.
    /// </summary>
    public class RoutedSearchEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Creates the data for routedEvent with the text searched for.
        /// </summary>
        public RoutedSearchEventArgs(RoutedEvent routedEvent, string searchText)
            : base(routedEvent)
        {
            SearchText = searchText;
        }

        /// <summary>
        /// The text searched for.
        /// </summary>
        public string SearchText { get; private set; }
    }
}
