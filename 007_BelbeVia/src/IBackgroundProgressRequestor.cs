/*
 * Declares the background-progress request contract: a settable support flag, an event, and a
 * handler registration method.
 */
using System;

namespace BelbeVia
{
    /// <summary>
    /// Same signature as the about and acquisition-history handlers.
    /// </summary>
    public delegate void BackgroundProgressRequestEventHandler(Object obj, RequestorEventArgs args);

    public interface IBackgroundProgressRequestor
    {
        Boolean SupportsBackgroundProgressRequesting
        {
            get;
            set;
        }

        event BackgroundProgressRequestEventHandler BackgroundProgressRequested;

        Boolean RegisterBackgroundProgressRequestHandler(BackgroundProgressRequestEventHandler handler);
    }
}
