using System;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// Displayable result of one module; only the issues element is serialized.
    /// </summary>
    [Serializable]
    public class ModuleResult : Displayable
    {
        /// <summary>
        /// Starts non-null so callers can use Issues without creating it first.
        /// </summary>
        IssueListReference issues = new IssueListReference();

        /// <summary>
        /// The set of issues yielded by this module, including issue info,
        /// IOCs, and properties.
        /// </summary>
        [XmlElement("issues")]
        public IssueListReference Issues
        {
            get { return issues; }
            set { issues = value; }
        }

        /// <summary>
        /// Overridden only to add XmlIgnore, so the display name and type stay out of the XML.
        /// </summary>
        [XmlIgnore]
        public override string DisplayName
        {
            get { return base.DisplayName; }
            set { base.DisplayName = value; }
        }

        [XmlIgnore]
        public override Type DisplayType
        {
            get { return base.DisplayType; }
            set { base.DisplayType = value; }
        }
    }

    /// <summary>
    /// XmlInclude lets AuditModuleResult entries serialize inside this list of the base type.
    /// </summary>
    [XmlInclude(typeof(AuditModuleResult))]
    [Serializable]
    public class ModuleResultList : List<ModuleResult>
    {
        private ModuleDefinition moduleInfo;
       
        [XmlElement("module")]
        public ModuleDefinition ModuleInfo
        {
            get { return moduleInfo; }
            set { moduleInfo = value; }
        }

        public override bool Equals(object obj)
        {
            ModuleResultList resultsToTest = obj as ModuleResultList;
            // Equality looks only at ModuleInfo; the results in the list are not compared, so two
            // lists for the same module are always equal.
            if (resultsToTest == null)
                return false;

            // not a very stringent test, unfortunately it is probably fine since we
            // only test ModuleResultLists in situations where there's only a single instance
            // per issue...so a match indicates a module column match
            if (object.Equals(this.moduleInfo, resultsToTest.moduleInfo))
                return true;
            return false;            
        }

        public override int GetHashCode()
        {
            // Base object hash, which does not follow the ModuleInfo equality.
            return base.GetHashCode();
        }
    }
}
