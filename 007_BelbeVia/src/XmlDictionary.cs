/*
 * A Dictionary that reads and writes itself as XML, one item element per entry, each holding a key
 * element and a value element. Keys and values pass through optional converter delegates to the
 * XML-side types TXmlKey and TXmlValue. Each side is written by its own XmlSerializer, built in
 * InitSerializers with ExtraTypes so that derived value types can be handled. XmlType holds a Type
 * as a name string for XML. NameValueXmlDictionary maps string names to objects and can list or
 * update its entries as Name/Value pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BelbeVia
{
    // note key must be XML serializable....also remember circular references might break it...
    [XmlRoot("dictionary")]
    public class XmlDictionary<TKey, TValue, TXmlKey, TXmlValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        // constructors
        public XmlDictionary()
        {
            // Field initializers run before this body, so ExtraTypes is still the empty list here
            // and the serializers are built with no extra types; types added to ExtraTypes later
            // take effect only after InitSerializers is called again.
            InitSerializers();
        }

        public virtual void InitSerializers()
        {
            // ExtraTypes is null only when null has been assigned to it, in which case the
            // serializers are built without extra types.
            if (ExtraTypes == null)
            {
                keySerializer = new XmlSerializer(typeof(TXmlKey));
                valueSerialzier = new XmlSerializer(typeof(TXmlValue));
            }
            else
            {
                keySerializer = new XmlSerializer(typeof(TXmlKey), ExtraTypes.ToArray()); 
                valueSerialzier = new XmlSerializer(typeof(TXmlValue), ExtraTypes.ToArray()); 
            }
        }

        // that is how we are attempting to support derived type values
        private List<Type> extraTypes = new List<Type>();

        [XmlArrayItem(Type = typeof(XmlType))]
        public List<Type> ExtraTypes
        {
            get { return extraTypes; }
            set { extraTypes = value; }
        }

        private Converter<TKey, TXmlKey> keyToXmlConverter;

        public Converter<TKey, TXmlKey> KeyToXmlConverter
        {
            get { return keyToXmlConverter; }
            set { keyToXmlConverter = value; }
        }

        private Converter<TXmlKey, TKey> xmlToKeyConverter;

        public Converter<TXmlKey, TKey> XmlToKeyConverter
        {
            get { return xmlToKeyConverter; }
            set { xmlToKeyConverter = value; }
        }

        private Converter<TValue, TXmlValue> valueToXmlConverter;

        public Converter<TValue, TXmlValue> ValueToXmlConverter
        {
            get { return valueToXmlConverter; }
            set { valueToXmlConverter = value; }
        }

        private Converter<TXmlValue, TValue> xmlToValueConverter;

        public Converter<TXmlValue, TValue> XmlToValueConverter
        {
            get { return xmlToValueConverter; }
            set { xmlToValueConverter = value; }
        }

        private XmlSerializer keySerializer;

        public XmlSerializer KeySerializer
        {
            get { return keySerializer; }
            set { keySerializer = value; }
        }

        private XmlSerializer valueSerialzier;

        public XmlSerializer ValueSerializer
        {
            get { return valueSerialzier; }
            set { valueSerialzier = value; }
        }

        /// <summary>
        /// A null converter works as an identity only when the input and output types are the same;
        /// otherwise it throws. The result is returned as object, so callers cast it to the target
        /// type.
        /// </summary>
        protected virtual object Convert<Tinput, Toutput>(Converter<Tinput, Toutput> converter, Tinput input)
        {
            if (converter == null)
            {
                if (typeof(Tinput) != typeof(Toutput))
                {
                    throw new ApplicationException(string.Format("No conversion exists from \"{0}\" to \"{1}\".  You must supply a converter delegate.", typeof(Tinput), typeof(Toutput)));
                }

                return input;
            }

            return converter(input);
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // This must be read before Read(), which moves past the start tag; an empty dictionary
            // element adds no entries and has no end tag to consume.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;
            // Each pass consumes one whole item element, so the loop stops at the dictionary's own
            // end tag.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                // The key serializer reads the key's nested element, and the converter maps that
                // value back to TKey.
                TKey key = (TKey)Convert(XmlToKeyConverter, (TXmlKey)keySerializer.Deserialize(reader));
                reader.ReadEndElement();

                // value could be a polymorphic type so will know it's type...can be nullable too

                reader.ReadStartElement("value");
                TXmlValue xmlValue = (TXmlValue)valueSerialzier.Deserialize(reader);
                TValue value = (TValue)Convert(XmlToValueConverter, xmlValue);
                reader.ReadEndElement();
                // Entries are added to what the dictionary already holds, which is not cleared
                // first; Dictionary.Add throws ArgumentException on a duplicate key.
                Add(key, value);
                reader.ReadEndElement();
                // Skips whitespace between items, so the NodeType test sees either the next item
                // or the closing tag.
                reader.MoveToContent();
            }
            // Consumes the dictionary's end tag so that the outer reader continues after this
            // element.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // The enclosing dictionary element is not written here, because the caller writes it
            // around an IXmlSerializable. The item, key and value nesting matches what ReadXml
            // expects.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                TXmlKey xmlKey = (TXmlKey)Convert(KeyToXmlConverter, key);
                keySerializer.Serialize(writer, xmlKey);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                TValue value = this[key];
                TXmlValue xmlValue = (TXmlValue)Convert(ValueToXmlConverter, value);
                // The value serializer writes its own element inside value; derived types are
                // handled only if they were in ExtraTypes when InitSerializers ran.
                valueSerialzier.Serialize(writer, xmlValue);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        #endregion
    }
    /// <summary>
    /// The XML-side types equal the dictionary types here, so converters can stay null and Convert
    /// passes keys and values through unchanged.
    /// </summary>
    [XmlRoot("dictionary")]
    public class XmlDictionary<TKey, TValue> : XmlDictionary<TKey, TValue, TKey, TValue>
    {
        public XmlDictionary() : base() { }
    }

    /// <summary>
    /// Holds a type name as XML text, with implicit conversions to and from Type.
    /// </summary>
    public class XmlType
    {

        private string typeString;

        [System.Xml.Serialization.XmlText()]
        public string TypeString
        {
            get { return typeString; }
            set { this.typeString = value; }
        }

        public static implicit operator Type(XmlType value)
        {
            if (value == null)
            {
                return null;
            }
            else
            {
                // The throwOnError argument is true, so a name that cannot be resolved throws
                // instead of yielding null.
                Type valT = Type.GetType(value.typeString, true);
                return valT;
            }
        }

        public static implicit operator XmlType(Type value)
        {
            if (value == default(Type))
            {
                return null;
            }
            else
            {
                XmlType valSurT = new XmlType();
                // When set, only "Namespace.Type, AssemblyName" is stored; otherwise the full
                // assembly-qualified name with version, culture and public key token is stored.
                if (VersionIndependent)
                {
                    valSurT.typeString = string.Format("{0}, {1}", value.FullName, value.Assembly.GetName().Name);
                }
                else
                {
                    valSurT.typeString = value.AssemblyQualifiedName;
                }
                return valSurT;
            }
        }

        public override bool Equals(object obj)
        {
            XmlType other = obj as XmlType;

            if (other == null)
            {
                return false;
            }
            // Equality compares the stored strings, so one type stored in both name forms compares
            // unequal.
            return object.Equals(this.typeString, other.typeString);
        }

        public override int GetHashCode()
        {
            return this.typeString == null ? 0 : this.typeString.GetHashCode();
        }

        public override string ToString()
        {
            return this.typeString;
        }

        /// <summary>
        /// This static flag is shared by every conversion and changes all later Type-to-XmlType
        /// results.
        /// </summary>
        public static bool VersionIndependent = true;
    }

    // ideal for engine to keep name/value lists for passing in and out
    public class NameValueXmlDictionary :XmlDictionary<string, object>
    {
        /// <summary>
        /// Lazily yields a new entry for each key as the sequence is enumerated.
        /// </summary>
        public IEnumerable<NameValueXmlDictionaryEntry> EnumEntries()
        {
            foreach (string name in Keys)
            {
                object val = this[name];
                NameValueXmlDictionaryEntry e = new NameValueXmlDictionaryEntry();
                e.Name = name;
                e.Value = val;
                yield return e;
            }
            
        }

        /// <summary>
        /// Only names that already exist are updated; for example, an entry named "x" is ignored
        /// unless "x" is already a key.
        /// </summary>
        public void Add(IEnumerable<NameValueXmlDictionaryEntry> entries)
        {
            foreach (var e in entries)
            {
                if (this.ContainsKey(e.Name)) 
                { 
                    this[e.Name] = e.Value;
                }
            }
        }

        public class NameValueXmlDictionaryEntry
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }
    }


}
