/*
 * Resolves a syndication item's self link to an absolute Uri, against the item's source feed base
 * or a base the caller gives.
 */
using System;
using System.Linq;

using System.ServiceModel.Syndication;

namespace Quarizo
{
    public static class SyndicationExtensions
    {
        public static SyndicationLink GetSelfLink(this SyndicationItem item)
        {
            // Null, empty and "self" relationship types all count as self; First throws when no
            // link matches.
            return item.Links.First( link => 
                link.RelationshipType == String.Empty || 
                link.RelationshipType == "self" ||
                link.RelationshipType == null);
        }

        public static Uri GetSelfLinkUri(this SyndicationItem item)
        {
            var    link = item.GetSelfLink();
            // Fails here when the item carries no source feed.
            var    feed = item.SourceFeed ?? throw new ArgumentNullException("SourceFeed");
            var    uri = item.GetSelfLinkUri(feed.BaseUri);
            return uri;
        }

        public static Uri GetSelfLinkUri(this SyndicationItem item, Uri feedBase)
        {
            var    link = item.GetSelfLink();
            // An absolute link Uri passes through unchanged; a relative one is resolved against
            // feedBase.
            var    uri = new Uri(feedBase, link.Uri);
            return uri;
        }
    }
}
