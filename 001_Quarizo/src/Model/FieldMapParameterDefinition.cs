/*
 * Describes one mapping between a document-side name and type and a field-side name and type, with
 * required and repeatable flags and usage text, all stored as XML attributes. Types are kept only
 * as their short Name strings, so a definition serializes without holding Type objects. Equality
 * ignores the usage text. Hashing uses only the document name, which stays consistent with that
 * equality.
 */
using System;

using System.Xml.Serialization;

namespace Quarizo.Model
{
    [Serializable]
    public class FieldMapParameterDefinition
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create an instance before it sets
        /// the attributes.
        /// </summary>
        public FieldMapParameterDefinition() { }

        /// <summary>
        /// Stores only Type.Name, without a namespace. For example, typeof(string) gives String,
        /// and the StringList property below gives String[]. A null type1 or type2 throws
        /// NullReferenceException here.
        /// </summary>
        public FieldMapParameterDefinition(string name1, Type type1, string name2, Type type2, bool isRequired, bool isRepeatable, string usage)
        {
            documentName = name1;
            documentTypeString = type1.Name;
            fieldName = name2;
            fieldTypeString = type2.Name;
            this.isRequired = isRequired;
            this.isRepeatable = isRepeatable;
            this.usage = usage;
        }

        private string documentName;
        [XmlAttribute("documentname")]
        public string DocumentName
        {
            get { return documentName; }
            set { documentName = value; }
        }

        private string documentTypeString;
        /// <summary>
        /// This string is the attribute name read and written in XML, so it must stay as spelt for
        /// existing documents to load.
        /// </summary>
        [XmlAttribute("docuemnttype")]
        public string DocumentTypeString
        {
            get { return documentTypeString; }
            set { documentTypeString = value; }
        }

        private string fieldName;
        [XmlAttribute("fieldname")]
        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        private string fieldTypeString;
        [XmlAttribute("fieldtype")]
        public string FieldTypeString
        {
            get { return fieldTypeString; }
            set { fieldTypeString = value; }
        }

        private bool isRequired;
        [XmlAttribute("required")]
        public bool IsRequired
        {
            get { return isRequired; }
            set { isRequired = value; }
        }

        private bool isRepeatable;
        [XmlAttribute("repeatable")]
        public bool IsRepeatable
        {
            get { return isRepeatable; }
            set { isRepeatable = value; }
        }

        private string usage;
        [XmlAttribute("usage")]
        public string Usage
        {
            get { return usage; }
            set { usage = value; }
        }

        /// <summary>
        /// Turns the literal text &amp;#xA; into Environment.NewLine. For example, a&amp;#xA;b
        /// becomes a, a newline, then b. Null usage returns an empty string rather than null.
        /// </summary>
        public string FormatUsage()
        {
            if (usage == null)
            {
                return string.Empty;
            }

            return usage.Replace("&#xA;", Environment.NewLine);
        }

        /// <summary>
        /// Usage is not compared, so two definitions that differ only in usage text are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var pd = obj as FieldMapParameterDefinition;
            if (pd == null) { return false; }

            return object.Equals(documentName, pd.documentName) &&
                object.Equals(documentTypeString, pd.documentTypeString) &&
                object.Equals(fieldName, pd.fieldName) &&
                object.Equals(fieldTypeString, pd.fieldTypeString) &&
                object.Equals(isRequired, pd.isRequired) &&
                object.Equals(isRepeatable, pd.isRepeatable);
        }

        /// <summary>
        /// Hashes documentName alone. Objects that are equal under Equals share that name and so
        /// hash alike, and a null name hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (documentName == null) { return 0; }

            return documentName.GetHashCode();
        }

        public static Type StringList
        {
            get { return typeof(string[]); }
        }

        /// <summary>
        /// Arguments are used out of order. For example, DocumentName Path, FieldName file, both
        /// types String and only required set yield Path-file (String-String  required).
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{4} ({1}-{5} {2}{3})",
                this.DocumentName, this.DocumentTypeString,
                this.IsRequired ? " required" : string.Empty,
                this.IsRepeatable ? " repeatable" : string.Empty, this.FieldName, this.FieldTypeString);
        }
    }
}
