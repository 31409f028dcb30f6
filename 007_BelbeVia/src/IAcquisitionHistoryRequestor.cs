/*
 * Declares the acquisition-history request contract: a support flag, an event, and a method for
 * registering a handler.
 */
using System;

namespace BelbeVia
{
    public delegate void AcquisitionHistoryRequestEventHandler(Object obj, RequestorEventArgs args);

    public interface IAcquisitionHistoryRequestor
    {
        /// <summary>
        /// Has a setter, so the flag can be changed after the object is created.
        /// </summary>
        Boolean SupportsAcquisitionHistoryRequesting
        {
            get;
            set;
        }

        event AcquisitionHistoryRequestEventHandler AcquisitionHistoryRequested;

        Boolean RegisterAcquisitionHistoryRequestHandler(AcquisitionHistoryRequestEventHandler handler);
    }
}
