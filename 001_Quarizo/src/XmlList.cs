using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Quarizo
{
    /// <summary>
    /// A list that XmlSerializer writes as its own element: the [XmlAttribute] properties of the
    /// subclass become attributes of that element and each item is written by the item
    /// serializer. A plain List would lose those attributes.
    /// </summary>
    [Serializable]
    public class XmlList<T> : List<T>, IXmlSerializable
    {
        [NonSerialized]
        private XmlSerializer itemSerializer;

        /// <summary>
        /// A list whose items are written with a serializer for T.
        /// </summary>
        public XmlList()
        {
        }

        /// <summary>
        /// A list whose items are written with the serializer given.
        /// </summary>
        public XmlList(XmlSerializer itemSerializer)
        {
            this.itemSerializer = itemSerializer;
        }

        /// <summary>
        /// The serializer of one item.
        /// </summary>
        protected XmlSerializer ItemSerializer
        {
            get
            {
                if (itemSerializer == null)
                {
                    itemSerializer = new XmlSerializer(typeof(T));
                }

                return itemSerializer;
            }
        }

        /// <summary>
        /// No schema is offered.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the attributes, then every child element the item serializer accepts; other
        /// elements are skipped.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            foreach (KeyValuePair<PropertyInfo, string> p in AttributeProperties())
            {
                string value = reader.GetAttribute(p.Value);
                if (value != null)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(p.Key.PropertyType);
                    p.Key.SetValue(this, converter.ConvertFromInvariantString(value), null);
                }
            }

            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element && ItemSerializer.CanDeserialize(reader))
                {
                    Add((T)ItemSerializer.Deserialize(reader));
                }
                else
                {
                    reader.Skip();
                }

                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the attributes that have a value, then the items.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<PropertyInfo, string> p in AttributeProperties())
            {
                object value = p.Key.GetValue(this, null);
                if (value != null)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(p.Key.PropertyType);
                    writer.WriteAttributeString(p.Value, converter.ConvertToInvariantString(value));
                }
            }

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            foreach (T item in this)
            {
                ItemSerializer.Serialize(writer, item, ns);
            }
        }

        /// <summary>
        /// The properties of the list type marked [XmlAttribute], with their attribute names.
        /// </summary>
        private IEnumerable<KeyValuePair<PropertyInfo, string>> AttributeProperties()
        {
            foreach (PropertyInfo pi in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!pi.CanRead || !pi.CanWrite || pi.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                XmlAttributeAttribute xa = (XmlAttributeAttribute)Attribute.GetCustomAttribute(pi, typeof(XmlAttributeAttribute));
                if (xa != null)
                {
                    yield return new KeyValuePair<PropertyInfo, string>(pi, string.IsNullOrEmpty(xa.AttributeName) ? pi.Name : xa.AttributeName);
                }
            }
        }
    }
}
