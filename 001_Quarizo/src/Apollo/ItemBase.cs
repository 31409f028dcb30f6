/*
 * Provides an abstract base for XML-serialized items, holding a per-instance ID, a generation
 * time, a row ID and a list of anomaly strings, plus nested hash-sum and string-list helper types.
 * Identity rests on the item ID alone: Equals and GetHashCode both read it, so changing ItemId
 * while an item sits in a hash-based collection makes it unfindable there. ToString builds a
 * one-line label from the item's noun and its properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Quarizo.Apollo
{
    public abstract class ItemBase : IItem, IRow
    {
        #region Public Attributes

        public const string SchemaBase = "http://schemas.quarizo.example/2013/11/";

        /// <summary>
        /// Holds a digest as the element's text, with the algorithm name in a "method" attribute;
        /// ToString returns only the digest text.
        /// </summary>
        public class HashSum
        {
            [XmlText]
            public string StringValue
            {
                get;
                set;
            }

            [XmlAttribute("method")]
            public string Method
            {
                get;
                set;
            }

            public override string ToString()
            {
                return StringValue;
            }
        }

        [Display(SingularNoun = "MD5 Sum")]
        public class Md5HashSum : HashSum
        {
            /// <summary>
            /// Each derived sum sets Method in its constructor, so a new instance already names its
            /// algorithm before any digest is assigned.
            /// </summary>
            public Md5HashSum()
            {
                Method = "md5";
            }
        }

        [Display(SingularNoun = "SHA256 Sum")]
        public class Sha256HashSum : HashSum
        {
            public Sha256HashSum()
            {
                Method = "sha256";
            }
        }

        [Display(SingularNoun = "SHA1 Sum")]
        public class Sha1HashSum : HashSum
        {
            public Sha1HashSum()
            {
                Method = "sha1";
            }
        }

        public class StringList : List<string>
        {
            public StringList()
                : base()
            {
            }

            public StringList(IEnumerable<string> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Joins the items by appending the token after every item and then trimming the final
            /// token; for example, ["a","b"] with "," builds "a,b," and returns "a,b". An empty
            /// list returns an empty string, and a null or empty token becomes a single space, so
            /// the trim never removes zero characters.
            /// </summary>
            public string Combine(string token)
            {
                if (Count <= 0)
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();
                if (string.IsNullOrEmpty(token))
                {
                    token = " ";
                }

                foreach (string item in this)
                {
                    sb.Append(item);
                    sb.Append(token);
                }

                return sb.ToString().Remove(sb.ToString().Length - token.Length);
            }
        }

        [ReadOnly(true)]
        [XmlElement("detectedAnomaly")]
        [Display(Context = "grid", Hide = true)]
        [Display(Context = "sort", Hide = true)]
        [Display(Context = "search", Hide = true)]
        [Display("Detected Anomalies", Hide = true)]
        public StringList DetectedAnomalies { get; set; }

        #endregion

        #region Private Attributes

        /// <summary>
        /// Each instance starts with a fresh GUID string, so two newly built items never compare
        /// equal until one's ID is overwritten, for example from the "uid" attribute.
        /// </summary>
        private string itemId = Guid.NewGuid().ToString();
        private DateTime entityCreated = DateTime.UtcNow;
        private DateTime itemCreated;
        private string rowId;

        #endregion

        public ItemBase()
        {
        }

        #region IItem Members

        [XmlAttribute("uid")]
        [Display(SingularNoun = "Item ID", Hide = true)]
        [Display(Context = "grid", Hide = true)]
        [SearchTerm(Keyword = "uid")]
        [Browsable(false)]
        public virtual string ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;
            }
        }

        [XmlAttribute("created")]
        [Display(Context = "grid", Hide = true)]
        [Display(SingularNoun = "Item Generated", Hide = true)]
        [ReadOnly(true)]
        [SearchTerm(Keyword = "created")]
        public virtual DateTime ItemGenerated
        {
            get
            {
                return itemCreated;
            }
            set
            {
                itemCreated = value;
            }
        }

        [SearchTerm(Keyword = "rowid")]
        [XmlAttribute("rowid")]
        [Display(Context = "grid", Hide = true)]
        [Display(SingularNoun = "Row Id", Hide = true)]
        [ReadOnly(true)]
        public string RowId
        {
            get
            {
                return this.rowId;
            }
            set
            {
                this.rowId = value;
            }
        }
        #endregion

        #region Public Methods

        public override int GetHashCode()
        {
            // A null ID hashes to 0, and Equals also treats two null IDs as equal because string
            // == is true for two nulls, which keeps both methods consistent.
            if (itemId == null)
            {
                return 0;
            }
            return itemId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ItemBase item = obj as ItemBase;
            if (item == null)
            {
                return false;
            }

            // Only the IDs are compared, so items of different derived types that share an ID
            // count as equal.
            return this.itemId == item.itemId;
        }

        public override string ToString()
        {
            // The result has the form "(noun) properties", with the noun taken from
            // Describe.SingularNoun and the rest taken from DiagnosticUtils.Properties.
            return string.Format("({0}) {1}", Describe.SingularNoun(this), DiagnosticUtils.Properties(this, string.Empty, ", ", "grid"));
        }

        #endregion
    }
}
