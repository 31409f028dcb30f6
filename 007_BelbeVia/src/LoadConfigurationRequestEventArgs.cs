/*
 * Request event data for loading a configuration. The constructor fixes the load mode and data
 * utility, and the other properties carry script, portable, audit, session and IOC locations plus
 * the audit handling method.
 */
using System.Collections.Generic;

using BelbeVia.Data;
using BelbeVia.Data.AuditData;

namespace BelbeVia
{
    public class LoadConfigurationRequestEventArgs : RequestorEventArgs
    {
        /// <summary>Initialize a new instance of <see cref="LoadConfigurationRequestEventArgs"/>.</summary>
        public LoadConfigurationRequestEventArgs(LoadConfigurationMode mode, IDataUtility dataUtility)
        { Mode = mode; DataUtility = dataUtility; }

        public IScriptAdapter Script { get; set; }

        public string PortableLocation { get; set; }

        public string AuditLocation { get; set; }

        /// <summary>
        /// Both a list and a single IOC location are exposed, and nothing here keeps them in step.
        /// </summary>
        public List<string> IOCLocations { get; set; }

        public string SessionLocation { get; set; }

        public string IOCLocation { get; set; }

        public bool UseIocs { get; set; }

        public LoadConfigurationMode Mode { get; set; }

        public SourceAuditHandlingMethod AuditHandling { get; set; }

        public IDataUtility DataUtility { get; set; }
    }
}
