/*
 * Holds one browser history entry as plain auto-properties on ItemBase, registered under the
 * mir.urlhistory format with an itemList container. No property has an XmlElement attribute, so
 * XmlSerializer uses each property name as its element name, such as URL or HostName, and renaming
 * a property changes the XML. Every property is ReadOnly(true) and has a label set through
 * DisplayAttribute.
 */
#region

using System;
using System.ComponentModel;
using System.Xml.Serialization;

#endregion

namespace Quarizo.Apollo
{
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.urlhistory", ContainerName = "itemList", Priority = 0,
            MemberOf = "ResultDataOnly")
        ]
    public class UrlHistoryItem : ItemBase
    {
        #region Public Properties

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Profile")]
        public string Profile
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Browser Name")]
        public string BrowserName
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Browser Version")]
        public string BrowserVersion
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Username")]
        public string Username
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "URL")]
        [ReadOnly(true)]
        public string URL
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Page Title")]
        public string PageTitle
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Hostname")]
        public string HostName
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so an unknown value stays null rather than reading as false.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "User Typed")]
        public bool? Typed
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "Hidden")]
        [ReadOnly(true)]
        public bool? Hidden
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "Visited From")]
        [ReadOnly(true)]
        public string VisitFrom
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "Visit Type")]
        [ReadOnly(true)]
        public string VisitType
        {
            get;
            set;
        }

        /// <summary>
        /// int? rather than int, so an absent count stays null instead of becoming 0.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Visit Count")]
        [ReadOnly(true)]
        public int? VisitCount
        {
            get;
            set;
        }

        /// <summary>
        /// The last-visit time and its local form are stored separately, and this class never
        /// derives one from the other.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Last Visited")]
        public DateTime? LastVisitDate
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Last Visited Local")]
        public DateTime? LastVisitDateLocal
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "First Visited")]
        public DateTime? FirstVisitDate
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "First Bookmarked")]
        [ReadOnly(true)]
        public DateTime? FirstBookmarkDate
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the positional form DisplayAttribute("grid", ...) rather than Context = "grid"; the
        /// second attribute sets Hide on the Thumbnail label.
        /// </summary>
        [DisplayAttribute("grid", Hide = true)]
        [DisplayAttribute(SingularNoun = "Thumbnail", Hide = true)]
        [ReadOnly(true)]
        public string Thumbnail
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Indexed Content")]
        public string IndexedContent
        {
            get;
            set;
        }


        #endregion
    }
}
