using System;

namespace BelbeVia
{
    /// <summary>
    /// Display mode a module asks the host to use for a dialog.
    /// </summary>
    public enum DisplayDialogMode
    {
        Message,
        Error,
        DetailedError,

        // The names the interface's callers use.
        Exception = Error,
        Details = DetailedError
    }

    public delegate void DisplayDialogRequestEventHandler(Object sender, DisplayDialogRequestEventArgs e);
}
