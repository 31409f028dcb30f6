using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// An Indicator element: an operator over its indicator items and nested indicators.
    /// </summary>
    [XmlType("Indicator", Namespace = IndicatorOfCompromise.IocNamespace)]
    public class IocIndicator
    {
        #region Constructors

        /// <summary>
        /// Creates an indicator with empty item and child lists.
        /// </summary>
        public IocIndicator()
        {
            IndicatorItems = new List<IndicatorItem>();
            IocIndicators = new List<IocIndicator>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the operator joining the children (OR, AND).
        /// </summary>
        [XmlAttribute("operator")]
        public string Operator { get; set; }

        /// <summary>
        /// Gets or sets the id of the indicator.
        /// </summary>
        [XmlAttribute("id")]
        public string UniqueIdentity { get; set; }

        /// <summary>
        /// Gets or sets the indicator items.
        /// </summary>
        [XmlElement("IndicatorItem")]
        public List<IndicatorItem> IndicatorItems { get; set; }

        /// <summary>
        /// Gets or sets the nested indicators.
        /// </summary>
        [XmlElement("Indicator")]
        public List<IocIndicator> IocIndicators { get; set; }

        #endregion

        #region Nested types

        /// <summary>
        /// An IndicatorItem element: a condition on the content found at a search term.
        /// </summary>
        [XmlType("IndicatorItem", Namespace = IndicatorOfCompromise.IocNamespace)]
        public class IndicatorItem
        {
            /// <summary>
            /// Gets or sets the id of the item.
            /// </summary>
            [XmlAttribute("id")]
            public string UniqueIdentity { get; set; }

            /// <summary>
            /// Gets or sets the condition (is, contains, ...).
            /// </summary>
            [XmlAttribute("condition")]
            public string Condition { get; set; }

            /// <summary>
            /// Gets or sets where the item looks.
            /// </summary>
            [XmlElement("Context")]
            public ItemContext Context { get; set; }

            /// <summary>
            /// Gets or sets the value the item looks for.
            /// </summary>
            [XmlElement("Content")]
            public ItemContent Content { get; set; }
        }

        /// <summary>
        /// The Context of an item: the document, the search term and the term's type.
        /// </summary>
        [XmlType("Context", Namespace = IndicatorOfCompromise.IocNamespace)]
        public class ItemContext
        {
            /// <summary>
            /// Gets or sets the document (audit item type) searched.
            /// </summary>
            [XmlAttribute("document")]
            public string Document { get; set; }

            /// <summary>
            /// Gets or sets the search term, e.g. "FileItem/Md5sum".
            /// </summary>
            [XmlAttribute("search")]
            public string SearchTerm { get; set; }

            /// <summary>
            /// Gets or sets the type of the term's vocabulary, e.g. "mir".
            /// </summary>
            [XmlAttribute("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// The Content of an item: the value and its display type.
        /// </summary>
        [XmlType("Content", Namespace = IndicatorOfCompromise.IocNamespace)]
        public class ItemContent
        {
            /// <summary>
            /// Gets or sets the display type of the value, e.g. "md5".
            /// </summary>
            [XmlAttribute("type")]
            public string Type { get; set; }

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            [XmlText]
            public string Content { get; set; }
        }

        #endregion
    }
}
