using System;
using System.Xml;
using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// Reads indicators from ioc resources: a resource element holding an ioc element (selected by
    /// IocXPath), or an ioc element on its own.
    /// </summary>
    public class IocReader
    {
        #region Fields

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(IndicatorOfCompromise));

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a reader with the default XPath "/resource/mioc:ioc".
        /// </summary>
        public IocReader()
        {
            IocXPath = "/resource/{0}:ioc";
            IocNamespacePrefix = "mioc";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the XPath of the ioc element in a resource; {0} is replaced by IocNamespacePrefix.
        /// </summary>
        public string IocXPath { get; set; }

        /// <summary>
        /// Gets or sets the prefix bound to the ioc namespace in IocXPath.
        /// </summary>
        public string IocNamespacePrefix { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Finds the ioc element of a resource document, or the document element when it is an ioc
        /// element itself. Null when there is none.
        /// </summary>
        public virtual XmlElement FindIocElement(XmlDocument doc)
        {
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace(IocNamespacePrefix, IndicatorOfCompromise.IocNamespace);
            var element = doc.SelectSingleNode(String.Format(IocXPath, IocNamespacePrefix), nsmgr) as XmlElement;
            if (element == null && doc.DocumentElement != null
                && doc.DocumentElement.LocalName == "ioc" && doc.DocumentElement.NamespaceURI == IndicatorOfCompromise.IocNamespace)
            {
                element = doc.DocumentElement;
            }
            return element;
        }

        /// <summary>
        /// Reads the whole document from the reader (so that a validating reader reports every
        /// message) and returns its indicator. Throws when the document holds no ioc element.
        /// </summary>
        public virtual IndicatorOfCompromise ReadIndicatorFromIocResource(XmlReader reader)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(reader);
            var ioc = ReadIndicatorFromIocResource(doc);
            if (ioc == null)
            {
                throw new XmlException(String.Format("No ioc element found at {0} or as the document element", String.Format(IocXPath, IocNamespacePrefix)));
            }
            return ioc;
        }

        /// <summary>
        /// Returns the indicator of the document, or null when it holds no ioc element.
        /// </summary>
        public virtual IndicatorOfCompromise ReadIndicatorFromIocResource(XmlDocument doc)
        {
            var element = FindIocElement(doc);
            if (element == null)
            {
                return null;
            }
            using (var nodeReader = new XmlNodeReader(element))
            {
                return (IndicatorOfCompromise)serializer.Deserialize(nodeReader);
            }
        }

        /// <summary>
        /// Returns the id and last-modified time of the indicator in a resource's XML text.
        /// </summary>
        public virtual IOCEntry ReadIocEntryFromIocResource(string xml)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            var element = FindIocElement(doc);
            if (element == null)
            {
                throw new XmlException("No ioc element found in the resource");
            }
            string modified = element.GetAttribute("last-modified");
            return new IOCEntry
            {
                Id = element.GetAttribute("id"),
                LastModified = String.IsNullOrEmpty(modified) ? (DateTime?)null : XmlConvert.ToDateTime(modified, XmlDateTimeSerializationMode.RoundtripKind)
            };
        }

        /// <summary>
        /// Sets an attribute of the resource element, or removes it when value is null. A document
        /// without a resource element is left as it is.
        /// </summary>
        public virtual void SetResourceAttribute(XmlDocument doc, string name, string value)
        {
            XmlElement resource = doc.DocumentElement;
            if (resource == null || resource.LocalName != "resource" || resource.NamespaceURI.Length != 0)
            {
                return;
            }
            if (value == null)
            {
                resource.RemoveAttribute(name);
            }
            else
            {
                resource.SetAttribute(name, value);
            }
        }

        #endregion
    }
}
