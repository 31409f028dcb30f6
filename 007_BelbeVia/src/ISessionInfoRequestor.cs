using System;

namespace BelbeVia
{
    public delegate void SessionInfoRequestEventHandler(Object obj, RequestorEventArgs args);

    /// <summary>
    /// Lets a module ask the host to show the session information.
    /// </summary>
    public interface ISessionInfoRequestor
    {
        Boolean SupportsSessionInfoRequesting
        {
            get;
            set;
        }

        event SessionInfoRequestEventHandler SessionInfoDialogRequested;

        /// <summary>
        /// Returns a Boolean, so callers should check whether the handler was accepted.
        /// </summary>
        Boolean RegisterSessionInfoRequestHandler(SessionInfoRequestEventHandler handler);
    }
}
