/*
 * Root document for a result. It serializes as a tipAnalysisResult element holding a wrapped list
 * of resource snapshots and an itemList of TIPItem entries.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Quarizo.Apollo
{
    [XmlRoot("tipAnalysisResult")]
    [XsdDataFormatAttribute("http://schemas.quarizo.com/2013/11/", "mir.tipresult", Priority = 0, MemberOf = "ResultDataOnly")]
    public class TIPResult
    {
        private List<Quarizo.Model.Identity> resourceSnapshotListField;

        private ItemList<TIPItem> itemListField;

        /// <summary>
        /// XmlArray and XmlArrayItem produce one resourceSnapshotList wrapper, with a
        /// resourceSnapshot child for each Identity.
        /// </summary>
        [XmlArray("resourceSnapshotList")]
        [XmlArrayItem("resourceSnapshot")]
        public List<Quarizo.Model.Identity> Resources
        {
            get
            {
                return this.resourceSnapshotListField;
            }
            set
            {
                this.resourceSnapshotListField = value;
            }
        }

        [XmlElement("itemList")]
        public ItemList<TIPItem> TIPItems
        {
            get
            {
                return this.itemListField;
            }
            set
            {
                this.itemListField = value;
            }
        }
    }
}
