/*
 * Defines three dialog modes and a request-handler delegate taking DisplayDialogRequestEventArgs.
 */
using System;

namespace BelbeVia
{
    public enum DisplayDialogMode
    {
        Message,
        Error,
        DetailedError
    }

    public delegate void DisplayDialogRequestEventHandler(Object sender, DisplayDialogRequestEventArgs e);
}
