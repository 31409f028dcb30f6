using Quarizo;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Shared schema binding for hash results; ProcessItem.MemorySection inherits these hash
    /// properties.
    /// </summary>
    [Quarizo.XsdDataFormat("http://schemas.vendor.example/2013/11/", "hashlist",
                   ContainerName = "itemList")]
    public class HashItem : ItemBase
    {
        /// <summary>
        /// Gets or sets a 128-bit MD5 sum for this item (optional choice).
        /// </summary>
        [XmlElement("Md5sum")]
        [ReadOnly(true)]
        public Md5HashSum Md5Sum { get; set; }

        /// <summary>
        /// Gets or sets a 160-bit SHA1 sum for this item (optional choice).
        /// </summary>
        [XmlElement("Sha1sum")]
        [ReadOnly(true)]
        public Sha1HashSum Sha1Sum { get; set; }

        /// <summary>
        /// Gets or sets a 256-bit SHA-256 sum for this item (optional choice).
        /// </summary>
        [XmlElement("Sha256sum")]
        [ReadOnly(true)]
        public Sha256HashSum Sha256Sum { get; set; }
    }
}
