using System;
using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// Identifies a resource, such as a snapshot that an analysis result was made from.
    /// </summary>
    [Serializable]
    public class Identity
    {
        /// <summary>
        /// The identifier of the resource.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// The address of the resource.
        /// </summary>
        [XmlAttribute("href")]
        public string Address { get; set; }
    }
}
