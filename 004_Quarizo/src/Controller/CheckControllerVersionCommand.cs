using System;
using System.Net;
using ElleRia.Utils;

namespace Quarizo.Commands
{
    /// <summary>
    /// Asks a controller for its version (GET VersionPath, answered with the version as text).
    /// </summary>
    public class CheckControllerVersionCommand : CommandLineCommandBase
    {
        #region Constructors

        /// <summary>
        /// Creates the command with VersionPath "/version".
        /// </summary>
        public CheckControllerVersionCommand()
        {
            VersionPath = "/version";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the client used for the request (with its credentials); a new one when null.
        /// </summary>
        public WebClient WebClient { get; set; }

        /// <summary>
        /// Gets or sets the URI of the controller.
        /// </summary>
        public string MirControllerUri { get; set; }

        /// <summary>
        /// Gets or sets the path of the version request, relative to the controller URI.
        /// </summary>
        public string VersionPath { get; set; }

        /// <summary>
        /// Gets the version the controller reported.
        /// </summary>
        public Version ControllerVersion { get; private set; }

        #endregion

        #region Run

        /// <summary>
        /// Requests the version and parses it into ControllerVersion.
        /// </summary>
        protected override void InnerExecute()
        {
            Uri versionUri = new Uri(new Uri(MirControllerUri), VersionPath);
            WebClient client = WebClient ?? new WebClient();
            try
            {
                string text = client.DownloadString(versionUri);
                ControllerVersion = new Version(text.Trim());
            }
            finally
            {
                if (WebClient == null)
                {
                    client.Dispose();
                }
            }
            WriteLine(1, "Controller {0} reports version {1}", MirControllerUri, ControllerVersion);
            Result = ReturnCode.Success;
        }

        #endregion
    }
}
