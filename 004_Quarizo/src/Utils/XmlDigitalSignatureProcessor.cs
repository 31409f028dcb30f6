using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Quarizo
{
    /// <summary>
    /// Signs selected elements of an XML file with enveloped XML digital signatures.
    /// </summary>
    public class XmlDigitalSignatureProcessor
    {
        #region Nested types

        /// <summary>
        /// SignedXml that also finds the referenced element by a chosen id attribute.
        /// </summary>
        private class IdAttributeSignedXml : SignedXml
        {
            private readonly string idAttribute;
            private readonly string idAttributeNamespace;

            public IdAttributeSignedXml(XmlDocument doc, string idAttribute, string idAttributeNamespace)
                : base(doc)
            {
                this.idAttribute = idAttribute;
                this.idAttributeNamespace = idAttributeNamespace ?? String.Empty;
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                XmlElement found = base.GetIdElement(document, idValue);
                if (found != null || String.IsNullOrEmpty(idAttribute))
                {
                    return found;
                }
                foreach (XmlElement element in document.GetElementsByTagName("*"))
                {
                    if (element.GetAttribute(idAttribute, idAttributeNamespace) == idValue)
                    {
                        return element;
                    }
                }
                return null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Signs every element of inPath that xpath selects (prefix bound to ns) and writes the
        /// document to outPath. Each signature references its element by the idAttribute value
        /// ("#id"), or the whole document when the element has none, goes inside the element, and
        /// carries the objects. keyInfo null puts the RSA public key in the signature. Returns the
        /// signature elements.
        /// </summary>
        public IEnumerable<XmlElement> SignXml(AsymmetricAlgorithm key, KeyInfo keyInfo, string inPath, string outPath, string xpath, string prefix, string ns, string idAttribute, string idAttributeNamespace, DataObject[] objects)
        {
            var doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.XmlResolver = null;
            doc.Load(inPath);

            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            if (!String.IsNullOrEmpty(prefix))
            {
                nsmgr.AddNamespace(prefix, ns);
            }

            var signatures = new List<XmlElement>();
            foreach (XmlElement element in doc.SelectNodes(xpath, nsmgr).OfType<XmlElement>().ToList())
            {
                var signedXml = new IdAttributeSignedXml(doc, idAttribute, idAttributeNamespace);
                signedXml.SigningKey = key;

                string id = String.IsNullOrEmpty(idAttribute) ? null : element.GetAttribute(idAttribute, idAttributeNamespace ?? String.Empty);
                var reference = new Reference(String.IsNullOrEmpty(id) ? String.Empty : "#" + id);
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigC14NTransform());
                signedXml.AddReference(reference);

                if (keyInfo != null)
                {
                    signedXml.KeyInfo = keyInfo;
                }
                else if (key is RSA)
                {
                    signedXml.KeyInfo = new KeyInfo();
                    signedXml.KeyInfo.AddClause(new RSAKeyValue((RSA)key));
                }

                if (objects != null)
                {
                    foreach (DataObject dataObject in objects)
                    {
                        signedXml.AddObject(dataObject);
                    }
                }

                signedXml.ComputeSignature();
                var signature = (XmlElement)doc.ImportNode(signedXml.GetXml(), true);
                element.AppendChild(signature);
                signatures.Add(signature);
            }

            doc.Save(outPath);
            return signatures;
        }

        #endregion
    }
}
