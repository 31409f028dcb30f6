/*
 * Generic XML list that is serialized as the itemList root and carries item schema location and
 * generator attributes.
 */
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Xml;


namespace Quarizo.Apollo
{
    /// <summary>
    /// List of items
    /// </summary>
    [XmlRoot("itemList")]
    public class ItemList<Titem> : XmlList<Titem>, IItemList where Titem : ItemBase
    {
        /// <summary>
        /// The base receives an XmlSerializer built for Titem, so each entry is written and read as
        /// that item type.
        /// </summary>
        public ItemList()
            : base(new XmlSerializer(typeof(Titem)))
        {
        }

        [XmlAttribute("itemSchemaLocation")]
        public string ItemSchemaLocation { get; set; }

        [XmlAttribute("generator")]
        public string Generator { get; set; }

        [XmlAttribute("generatorVersion")]
        public string GeneratorVersion { get; set; }
    }
}
