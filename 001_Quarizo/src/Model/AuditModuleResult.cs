/*
 * Extends ModuleResult with a configuration typed as object, a filter list and references to audit
 * data lists, all mapped for XML serialization.
 */
#region

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace Quarizo.Model
{
    // Because Configuration is typed as object, XmlSerializer handles only the types listed in
    // XmlInclude here and tags them with xsi:type; a configuration of any other type fails to
    // serialize.
    [Serializable]
    [XmlInclude(typeof(ItemListReference))]
    #region Audit config types

    [XmlInclude(typeof(AnalysisConfig))]
    [XmlInclude(typeof(ParameterListModuleConfig))]

    #endregion
    public class AuditModuleResult : ModuleResult
    {
        private object configuration;
        private List<ItemListReference> auditDataList;

        #region Public Properties

        [XmlElement("config")]
        public object Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                configuration = value;
            }
        }

        [XmlArrayItem("filter")]
        [XmlArray("filters")]
        public ExecuteModuleCommand.FilterModuleList Filters
        {
            get;
            set;
        }

        /// <summary>
        /// XmlElement on the list writes each reference as a repeated auditdata element without a
        /// wrapper.
        /// </summary>
        [XmlElement("auditdata")]
        public List<ItemListReference> AuditDataList
        {
            get
            {
                return auditDataList;
            }
            set
            {
                auditDataList = value;
            }
        }

        #endregion
    }
}
