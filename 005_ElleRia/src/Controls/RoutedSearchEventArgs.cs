/*
 * Declares the handler delegate for routed search events.
 */
#region USINGS

using System.Windows;

#endregion

namespace ElleRia.Controls
{
    public delegate void RoutedSearchEventHandler(object sender, RoutedSearchEventArgs e);
}
