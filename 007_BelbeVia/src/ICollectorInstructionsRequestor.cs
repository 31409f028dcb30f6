/*
 * Declares the collector-instructions request contract: a settable support flag, an event, and a
 * handler registration method.
 */
using System;

namespace BelbeVia
{
    /// <summary>
    /// Unlike the about, history and progress handlers, this one receives
    /// CollectorInstructionsRequestEventArgs rather than RequestorEventArgs.
    /// </summary>
    public delegate void CollectorInstructionsRequestEventHandler(Object obj, CollectorInstructionsRequestEventArgs args);

    public interface ICollectorInstructionsRequestor
    {
        Boolean SupportsCollectorInstructionsRequesting
        {
            get;
            set;
        }

        event CollectorInstructionsRequestEventHandler CollectorInstructionsRequested;

        Boolean RegisterCollectorInstructionsRequestHandler(CollectorInstructionsRequestEventHandler handler);
    }
}
