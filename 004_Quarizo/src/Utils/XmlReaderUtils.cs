using System;
using System.Net;
using System.Net.Security;
using System.Xml;
using log4net;

namespace Quarizo
{
    /// <summary>
    /// Creates XML readers over local paths and web URIs, with credentials for web servers.
    /// </summary>
    public static class XmlReaderUtils
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(typeof(XmlReaderUtils));

        #endregion

        #region Credentials

        /// <summary>
        /// Credentials for user and pass; with no user, the default credentials of the process when
        /// useDefaultCredentials is set, else null.
        /// </summary>
        public static ICredentials GetCredentials(string user, string pass, bool useDefaultCredentials)
        {
            if (!String.IsNullOrEmpty(user))
            {
                return new NetworkCredential(user, pass ?? String.Empty);
            }
            return useDefaultCredentials ? CredentialCache.DefaultCredentials : null;
        }

        #endregion

        #region Readers

        /// <summary>
        /// Creates a reader over a path or URI with default settings.
        /// </summary>
        public static XmlReader CreateXmlReader(string uri, string user, string pass, bool useDefaultCredentials)
        {
            return CreateXmlReader(uri, user, pass, useDefaultCredentials, new XmlReaderSettings());
        }

        /// <summary>
        /// Creates a reader over a path or URI with the given settings and the credentials of user and pass.
        /// </summary>
        public static XmlReader CreateXmlReader(string uri, string user, string pass, bool useDefaultCredentials, XmlReaderSettings settings)
        {
            return CreateXmlReader(uri, settings, GetCredentials(user, pass, useDefaultCredentials));
        }

        /// <summary>
        /// Creates a reader over a path or URI; the settings' resolver is given the credentials, so
        /// that a web server asking for them gets them.
        /// </summary>
        public static XmlReader CreateXmlReader(string uri, XmlReaderSettings settings, ICredentials credentials)
        {
            if (settings == null)
            {
                settings = new XmlReaderSettings();
            }
            settings.XmlResolver = new XmlUrlResolver { Credentials = credentials };
            return XmlReader.Create(uri, settings);
        }

        #endregion

        #region SSL

        /// <summary>
        /// Accepts server certificates whose name does not match the host (logged as a warning);
        /// every other certificate error still fails the connection.
        /// </summary>
        public static void ConfigureWeakSslWarnings()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
            {
                if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
                {
                    log.WarnFormat("Accepting a certificate whose name does not match the host: {0}", certificate == null ? null : certificate.Subject);
                }
                return (errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None;
            };
        }

        #endregion
    }
}
