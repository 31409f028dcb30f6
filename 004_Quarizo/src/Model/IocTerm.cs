using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// A known search term of an .iocterms file: the term's text and the display type of its content.
    /// </summary>
    [XmlType("iocterm")]
    public class IocTerm
    {
        /// <summary>
        /// Gets or sets the search term, e.g. "FileItem/Md5sum"; the key when terms are merged.
        /// </summary>
        [XmlAttribute("text")]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the display type given to content searched by this term, e.g. "md5".
        /// </summary>
        [XmlAttribute("display-type")]
        public string DisplayType { get; set; }
    }
}
