/*
 * Lists the navigation kinds and declares the handler delegate for routed navigation events.
 */
using System.Windows;

namespace ElleRia.Controls
{
    public enum NavigationType
    {
        Navigate,
        Open,
        OpenBehind
    }

    public delegate void RoutedNavigationEventHandler(object sender, RoutedNavigationEventArgs e);
}
