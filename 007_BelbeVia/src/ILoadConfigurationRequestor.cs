using System;

namespace BelbeVia
{
    public delegate void LoadConfigurationRequestEventHandler(Object obj, LoadConfigurationRequestEventArgs args);

    /// <summary>
    /// Lets a module ask the host to run the load-configuration workflow.
    /// </summary>
    public interface ILoadConfigurationRequestor
    {
        Boolean SupportsLoadConfigurationRequesting
        {
            get;
            set;
        }

        event LoadConfigurationRequestEventHandler LoadConfigurationRequested;

        /// <summary>
        /// Raises the request; the handler fills in the args.
        /// </summary>
        void OnLoadConfigurationRequest(LoadConfigurationRequestEventArgs args);

        /// <summary>
        /// Returns a Boolean, so callers should check whether the handler was accepted.
        /// </summary>
        Boolean RegisterLoadConfigurationRequestHandler(LoadConfigurationRequestEventHandler handler);
    }
}
