/*
 * Models a batch run. A BatchResult holds a processor description, a list of module results and
 * href and cancelHref attributes, and it serializes as the batchresult root element. Equality is
 * value-based but covers only the module results and the processor. The processor's own equality
 * reduces to its issues reference. BatchProcessorInfo is abstract, and AgentManagerInfo is its
 * XML-included subtype, which presets its name and version and adds module definitions.
 */
#region

using System;
using System.Xml.Serialization;

#endregion

namespace Quarizo.Model
{
    [Serializable]
    [DisplayAttribute(SingularNoun = "batchresult", ImageKey = "batchresult")]
    [XmlRoot("batchresult")]
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "BatchResult")]
    public class BatchResult : Displayable
    {
        /// <summary>
        /// Starts as an empty list, so ModuleResults is non-null unless a caller assigns null.
        /// </summary>
        private ModuleResultList moduleResults = new ModuleResultList();
        private string editAddress;
        private string cancelAddress;
        private BatchProcessorInfo batchProcessorInfo;

        [XmlAttribute("href")]
        public string EditAddress
        {
            get
            {
                return editAddress;
            }
            set
            {
                editAddress = value;
            }
        }

        [XmlAttribute("cancelHref")]
        public string CancelAddress
        {
            get
            {
                return cancelAddress;
            }
            set
            {
                cancelAddress = value;
            }
        }

        #region Public Properties

        [XmlElement("processor")]
        public BatchProcessorInfo BatchProcessorInfo
        {
            get
            {
                return batchProcessorInfo;
            }
            set
            {
                batchProcessorInfo = value;
            }
        }


        [XmlArray("moduleresults")]
        [XmlArrayItem("moduleresult")]
        public ModuleResultList ModuleResults
        {
            get
            {
                return moduleResults;
            }
            set
            {
                moduleResults = value;
            }
        }

        #endregion

        /// <summary>
        /// Check for value equality
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // EditAddress, CancelAddress and the display properties are ignored here.
            // Object.Equals treats two null members as equal and otherwise calls the member's own
            // Equals.
            BatchResult b = obj as BatchResult;
            if (b == null)
            {
                return false;
            }
            return Object.Equals(moduleResults, b.moduleResults) && Object.Equals(batchProcessorInfo, b.batchProcessorInfo);
        }


        /// <summary>
        /// Hashes only the processor, which is a subset of what Equals compares. Equal results
        /// therefore share a hash as long as BatchProcessorInfo hashes consistently with its own
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            if (batchProcessorInfo == null)
            {
                return 0;
            }
            else
            {
                return batchProcessorInfo.GetHashCode();
            }

        }

        /// <summary>
        /// Overridden only to add XmlIgnore, which keeps the inherited display name and type out of
        /// the XML; behavior is the base's.
        /// </summary>
        [XmlIgnore]
        public override string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
            set
            {
                base.DisplayName = value;
            }
        }

        [XmlIgnore]
        public override Type DisplayType
        {
            get
            {
                return base.DisplayType;
            }
            set
            {
                base.DisplayType = value;
            }
        }
    }

    #region BatchProcessorInfo types
    /// <summary>
    /// XmlInclude lets a property typed as this abstract base serialize an AgentManagerInfo, tagged
    /// with xsi:type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AgentManagerInfo))]
    public abstract class BatchProcessorInfo
    {
        private string name;
        private string version;

        [XmlAttribute("name")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        [XmlAttribute("version")]
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        /// <summary>
        /// Initialized to an empty reference, so Issues is non-null unless set to null.
        /// </summary>
        private IssueListReference issues = new IssueListReference();
        [XmlElement("issues")]
        public IssueListReference Issues
        {
            get
            {
                return issues;
            }
            set
            {
                issues = value;
            }
        }


        public override bool Equals(object obj)
        {
            BatchProcessorInfo b = obj as BatchProcessorInfo;
            if (b == null)
            {
                return false;
            }
            // Name and version are not compared. Neither IssueListReference nor ItemListReference
            // overrides Equals, so this is a reference comparison that is true only for the same
            // issues instance or when both are null.
            return Object.Equals(issues, b.issues);
        }


        public override int GetHashCode()
        {
            if (issues == null)
            {
                return 0;
            }
            else
            {
                return issues.GetHashCode();
            }

        }

        /// <summary>
        /// For example, the AgentManagerInfo defaults give AgentManager 1.0; a null name or version
        /// formats as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", name, version);
        }
    }

    [Serializable]
    public class AgentManagerInfo : BatchProcessorInfo
    {
        /// <summary>
        /// These defaults also apply during deserialization, and XmlSerializer then overwrites them
        /// with any name and version attributes present.
        /// </summary>
        public AgentManagerInfo()
        {
            Name = "AgentManager";
            Version = "1.0";
        }

        private ModuleInfoList modules = new ModuleInfoList();
        [XmlArray("moduledefs")]
        [XmlArrayItem("moduledef")]
        public ModuleInfoList Modules
        {
            get
            {
                return modules;
            }
            set
            {
                modules = value;
            }
        }
    }
    #endregion
}
