using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Xml;
using ElleRia.Utils;

namespace Quarizo.Commands
{
    /// <summary>
    /// Walks an Atom feed (following its "next" links) and hands each entry, with the URI of its
    /// self link, to OnFeedEntryAvailable. A derived command does the work per entry.
    /// </summary>
    public class DownloadFeedEntriesCommand : CommandLineCommandBase
    {
        #region Command Line Parameters

        /// <summary>
        /// Gets or sets the user name for the server.
        /// </summary>
        [CommandLineParameter("user", Usage = "The user credential for the controller")]
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the password for the server.
        /// </summary>
        [CommandLineParameter("pass", Usage = "The password for the controller")]
        public string Pass { get; set; }

        /// <summary>
        /// Gets or sets the URI of the feed.
        /// </summary>
        public string FeedUri { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the credentials used for the feed and its entries; built from User and Pass when null.
        /// </summary>
        public ICredentials Credentials { get; set; }

        #endregion

        #region Feed walk

        /// <summary>
        /// Called for each entry (itemIndex counts from 0). Returning true ends the walk.
        /// </summary>
        protected virtual bool OnFeedEntryAvailable(XmlReaderSettings xrs, Uri entryUri, int itemIndex, int itemsTotal, SyndicationItem item)
        {
            WriteLine(1, "[{0}/{1}] {2}", itemIndex + 1, itemsTotal, entryUri);
            return false;
        }

        /// <summary>
        /// Reads every page of the feed, then hands the entries on one by one.
        /// </summary>
        protected override void InnerExecute()
        {
            if (Credentials == null)
            {
                Credentials = XmlReaderUtils.GetCredentials(User, Pass, true);
            }

            var xrs = new XmlReaderSettings();
            var entries = new List<KeyValuePair<Uri, SyndicationItem>>();
            var visited = new HashSet<Uri>();
            Uri pageUri = new Uri(FeedUri);
            while (pageUri != null && visited.Add(pageUri))
            {
                SyndicationFeed feed;
                using (XmlReader xr = XmlReaderUtils.CreateXmlReader(pageUri.AbsoluteUri, xrs, Credentials))
                {
                    feed = SyndicationFeed.Load(xr);
                }
                Uri baseUri = feed.BaseUri == null ? pageUri : new Uri(pageUri, feed.BaseUri);
                foreach (SyndicationItem item in feed.Items)
                {
                    entries.Add(new KeyValuePair<Uri, SyndicationItem>(item.GetSelfLinkUri(baseUri), item));
                }
                SyndicationLink next = feed.Links.FirstOrDefault(l => l.RelationshipType == "next");
                pageUri = next == null ? null : new Uri(baseUri, next.Uri);
            }

            WriteLine(1, "{0} entries in {1}", entries.Count, FeedUri);
            for (int i = 0; i < entries.Count; i++)
            {
                if (OnFeedEntryAvailable(xrs, entries[i].Key, i, entries.Count, entries[i].Value))
                {
                    break;
                }
            }
        }

        #endregion
    }
}
