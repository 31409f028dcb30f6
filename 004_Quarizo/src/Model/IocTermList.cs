using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// The contents of an .iocterms file: the known search terms and when the list was last changed.
    /// </summary>
    [XmlRoot("iocterms")]
    public class IocTermList
    {
        #region Properties

        /// <summary>
        /// Gets or sets the time of the last change.
        /// </summary>
        [XmlIgnore]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Carries LastModified in the last-modified attribute (XmlSerializer has no nullable attributes).
        /// </summary>
        [XmlAttribute("last-modified")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string LastModifiedText
        {
            get
            {
                return LastModified.HasValue ? XmlConvert.ToString(LastModified.Value, XmlDateTimeSerializationMode.RoundtripKind) : null;
            }
            set
            {
                LastModified = String.IsNullOrEmpty(value) ? (DateTime?)null : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
            }
        }

        /// <summary>
        /// Gets or sets the terms.
        /// </summary>
        [XmlElement("iocterm")]
        public List<IocTerm> Terms { get; set; }

        #endregion

        #region Merge

        /// <summary>
        /// Appends the terms of the lists, given in priority order (highest first), to output, keyed
        /// by Text. A term whose Text came from an earlier list is left out, or with replace it takes
        /// the earlier term's place (last-in wins). Terms of one list are all kept, so duplicates
        /// within a file stay for the caller to report.
        /// </summary>
        public static void MergeTerms(IocTermList output, bool replace, IEnumerable<IocTermList> lists)
        {
            if (output.Terms == null)
            {
                output.Terms = new List<IocTerm>();
            }
            var positions = new Dictionary<string, int>();
            for (int i = 0; i < output.Terms.Count; i++)
            {
                positions[output.Terms[i].Text ?? String.Empty] = i;
            }
            foreach (IocTermList list in lists)
            {
                if (list == null || list.Terms == null)
                {
                    continue;
                }
                var added = new Dictionary<string, int>();
                foreach (IocTerm term in list.Terms)
                {
                    string key = term.Text ?? String.Empty;
                    int index;
                    if (positions.TryGetValue(key, out index))
                    {
                        if (replace)
                        {
                            output.Terms[index] = term;
                        }
                        continue;
                    }
                    output.Terms.Add(term);
                    added[key] = output.Terms.Count - 1;
                }
                foreach (var kv in added)
                {
                    positions[kv.Key] = kv.Value;
                }
            }
        }

        #endregion
    }
}
