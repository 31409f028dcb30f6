using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// An indicator of compromise: the ioc element of namespace http://schemas.quarizo.com/2010/ioc,
    /// with its descriptive fields, links and the tree of indicators in its definition.
    /// </summary>
    [XmlRoot("ioc", Namespace = IndicatorOfCompromise.IocNamespace)]
    [XmlType("ioc", Namespace = IndicatorOfCompromise.IocNamespace)]
    public class IndicatorOfCompromise
    {
        #region Constants

        /// <summary>
        /// The XML namespace of ioc documents.
        /// </summary>
        public const string IocNamespace = "http://schemas.quarizo.com/2010/ioc";

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an indicator with an empty link list.
        /// </summary>
        public IndicatorOfCompromise()
        {
            Links = new LinkList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the unique id of the indicator.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the time of the last change; null when the document has none.
        /// </summary>
        [XmlIgnore]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Carries LastModified in the last-modified attribute (XmlSerializer has no nullable attributes).
        /// </summary>
        [XmlAttribute("last-modified")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string LastModifiedText
        {
            get
            {
                return LastModified.HasValue ? XmlConvert.ToString(LastModified.Value, XmlDateTimeSerializationMode.RoundtripKind) : null;
            }
            set
            {
                LastModified = String.IsNullOrEmpty(value) ? (DateTime?)null : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
            }
        }

        /// <summary>
        /// Gets or sets the short description (the indicator's name).
        /// </summary>
        [XmlElement("short_description")]
        public string ShortDescription { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        [XmlElement("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the keywords.
        /// </summary>
        [XmlElement("keywords")]
        public string Keywords { get; set; }

        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        [XmlElement("authored_by")]
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the date the indicator was written.
        /// </summary>
        [XmlElement("authored_date")]
        public DateTime? AuthoredDate { get; set; }

        /// <summary>
        /// Gets or sets the links (relationship and content pairs).
        /// </summary>
        [XmlArray("links")]
        [XmlArrayItem("link")]
        public LinkList Links { get; set; }

        /// <summary>
        /// Gets or sets the top-level indicators of the definition.
        /// </summary>
        [XmlArray("definition")]
        [XmlArrayItem("Indicator")]
        public List<IocIndicator> Definition { get; set; }

        #endregion
    }

    /// <summary>
    /// A link of an indicator: a relationship name and its text.
    /// </summary>
    [XmlType("link", Namespace = IndicatorOfCompromise.IocNamespace)]
    public class Link
    {
        /// <summary>
        /// Gets or sets the relationship, e.g. "threatgroup".
        /// </summary>
        [XmlAttribute("rel")]
        public string Relationship { get; set; }

        /// <summary>
        /// Gets or sets the text of the link.
        /// </summary>
        [XmlText]
        public string Content { get; set; }
    }

    /// <summary>
    /// The links of an indicator.
    /// </summary>
    public class LinkList : List<Link>
    {
    }
}
