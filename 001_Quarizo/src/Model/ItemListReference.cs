/*
 * Points to an item list by its href address and records the generator, the generator version and
 * the item schema location. All four are written as XML attributes on an itemlist-ref root. It
 * holds no items itself and only stores these strings.
 */
#region

using System;
using System.Xml.Serialization;

#endregion

namespace Quarizo.Model
{
    [Serializable]
    [XmlRoot("itemlist-ref")]
    public class ItemListReference : IItemList
    {
        private string generator;
        private string schemaLocation;
        private string generatorVersion;
        private string address;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances on
        /// deserialization; it leaves every property null.
        /// </summary>
        public ItemListReference()
        {
        }

        /// <summary>
        /// Sets only the schema location, so the generator, the version and the address stay null
        /// until assigned.
        /// </summary>
        public ItemListReference(string schema)
        {
            ItemSchemaLocation = schema;
        }

        #region IItemList Members

        [XmlAttribute("generator")]
        public string Generator
        {
            get
            {
                return generator;
            }
            set
            {
                generator = value;
            }
        }

        [XmlAttribute("itemSchemaLocation")]
        public string ItemSchemaLocation
        {
            get
            {
                return schemaLocation;
            }
            set
            {
                schemaLocation = value;
            }
        }

        [XmlAttribute("generatorVersion")]
        public string GeneratorVersion
        {
            get
            {
                return generatorVersion;
            }
            set
            {
                generatorVersion = value;
            }
        }

        /// <summary>
        /// URL to the ItemList
        /// </summary>
        [XmlAttribute("href")]
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }

        #endregion
    }
}
