/*
 * Declares a settable support flag, an event and a registration method for about requests, whose
 * handlers receive RequestorEventArgs.
 */
using System;

namespace BelbeVia
{
    public delegate void AboutRequestEventHandler(Object obj, RequestorEventArgs args);

    public interface IAboutRequestor
    {
        Boolean SupportsAboutRequesting
        {
            get;
            set;
        }

        event AboutRequestEventHandler AboutRequested;

        Boolean RegisterAboutRequestHandler(AboutRequestEventHandler handler);
    }
}
