using System;

namespace BelbeVia
{
    /// <summary>
    /// Lets a module ask the host to show a message or error dialog.
    /// </summary>
    public interface IDisplayDialogRequestor
    {
        Boolean SupportsDisplayDialogRequesting
        {
            get;
            set;
        }

        event DisplayDialogRequestEventHandler DisplayDialogRequested;

        /// <summary>
        /// Returns a Boolean, so callers should check whether the handler was accepted.
        /// </summary>
        Boolean RegisterDisplayDialogRequestHandler(DisplayDialogRequestEventHandler handler);
    }
}
