/*
 * Declares the configuration request contract: a settable support flag, an event, and a handler
 * registration method.
 */
using System;

namespace BelbeVia
{
    /// <summary>
    /// Handlers receive OpenOptionsRequestEventArgs, so the payload type differs from the interface
    /// name.
    /// </summary>
    public delegate void ConfigurationRequestEventHandler(Object obj, OpenOptionsRequestEventArgs args);

    public interface IConfigurationRequestor
    {
        Boolean SupportsConfigurationRequesting
        {
            get;
            set;
        }

        event ConfigurationRequestEventHandler ConfigurationRequested;

        Boolean RegisterConfigurationRequestHandler(ConfigurationRequestEventHandler handler);
    }
}
