/*
 * Extends ICommand with a cancelled flag and a Cancel method, and declares a routed cancel handler
 * delegate.
 */
#region USINGS

using System.Windows.Input;

#endregion

namespace ElleRia.Utils.Commands
{
    public interface ICancelableCommand : ICommand
    {
        bool Cancelled { get; set; }
        void Cancel();
    }

    public delegate void RoutedCancelEventHandler(object sender, RoutedCancelEventArgs e);
}
