using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using Quarizo.Model;

namespace Quarizo.Commands
{
    /// <summary>
    /// Walks the controller's indicator feed and collects the indicators whose id is one of
    /// IdsToCheck, with the URI each is stored at.
    /// </summary>
    public class CompareIndicatorsToControllerCommand : DownloadFeedEntriesCommand
    {
        #region Fields

        private readonly IocReader reader = new IocReader();
        private List<KeyValuePair<Uri, IOCEntry>> collisions;
        private HashSet<string> ids;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the command with IndicatorsPath "/workspaces/1/indicators/all/".
        /// </summary>
        public CompareIndicatorsToControllerCommand()
        {
            IndicatorsPath = "/workspaces/1/indicators/all/";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ids to look for.
        /// </summary>
        public IEnumerable<string> IdsToCheck { get; set; }

        /// <summary>
        /// Gets or sets the URI of the controller.
        /// </summary>
        public string MirControllerUri { get; set; }

        /// <summary>
        /// Gets or sets the path of the indicator feed, relative to the controller URI.
        /// </summary>
        public string IndicatorsPath { get; set; }

        /// <summary>
        /// Gets the indicators found on the controller with one of the ids, by their URI.
        /// </summary>
        public IEnumerable<KeyValuePair<Uri, IOCEntry>> RemoteCollidingIocs
        {
            get { return collisions; }
        }

        #endregion

        #region Progress

        /// <summary>
        /// Raised for each entry of the feed.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Run

        /// <summary>
        /// Reads each entry's resource and keeps it when its id is looked for (ids compare without case).
        /// </summary>
        protected override bool OnFeedEntryAvailable(XmlReaderSettings xrs, Uri entryUri, int itemIndex, int itemsTotal, SyndicationItem item)
        {
            OnProgressChanged(new ProgressChangedEventArgs(Describe.IntPercent(itemIndex + 1, itemsTotal), this));
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            using (XmlReader xr = XmlReaderUtils.CreateXmlReader(entryUri.AbsoluteUri, xrs, Credentials))
            {
                doc.Load(xr);
            }
            IOCEntry entry = reader.ReadIocEntryFromIocResource(doc.OuterXml);
            if (entry.Id != null && ids.Contains(entry.Id))
            {
                collisions.Add(new KeyValuePair<Uri, IOCEntry>(entryUri, entry));
                WriteLine(2, "{0} exists at {1}", entry.Id, entryUri);
            }
            return false;
        }

        /// <summary>
        /// Walks the feed at IndicatorsPath of the controller.
        /// </summary>
        protected override void InnerExecute()
        {
            ids = new HashSet<string>((IdsToCheck ?? Enumerable.Empty<string>()).Where(id => id != null), StringComparer.OrdinalIgnoreCase);
            collisions = new List<KeyValuePair<Uri, IOCEntry>>();
            FeedUri = new Uri(new Uri(MirControllerUri), IndicatorsPath).AbsoluteUri;
            base.InnerExecute();
            WriteLine(1, "{0} of {1} indicators already on {2}", collisions.Count, ids.Count, MirControllerUri);
        }

        #endregion
    }
}
