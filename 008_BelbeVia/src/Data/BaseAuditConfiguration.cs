/*
 * Maps an XML audit configuration onto objects. Each named configuration holds a list of modules,
 * serialized as BaseAuditConfigurationModule elements inside a BaseAuditConfigurationModules
 * array. Both list types add a string indexer that finds an entry by its Name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelbeVia.Data
{
    public class BaseAuditConfiguration
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlArray("BaseAuditConfigurationModules")]
        [XmlArrayItem("BaseAuditConfigurationModule")]
        public BaseAuditConfigurationModuleList Modules { get; set; }
    }

    public class BaseAuditConfigurationList : List<BaseAuditConfiguration>
    {
        public BaseAuditConfiguration this[string name]
        {
            // Find returns the first configuration whose Name equals the given name, or null when
            // none matches. Null entries are skipped instead of being dereferenced, and later
            // entries with the same name are never reached.
            get { return (Find(
                    delegate (BaseAuditConfiguration config)
                    {
                        if (config != null)
                            return (config.Name == name);
                        else
                            return false;
                    }
                )); }
        }
    }

    public class BaseAuditConfigurationModuleList : List<BaseAuditConfigurationModule>
    {
        public BaseAuditConfigurationModule this[string name]
        {
            // This is the same lookup as the configuration list: the first non-null module whose
            // Name matches, or null if there is none.
            get { return (Find(
                    delegate (BaseAuditConfigurationModule auditConfig)
                    {
                        if (auditConfig != null)
                            return (auditConfig.Name == name);
                        else
                            return false;
                    }
                )); }
        }
    }
}
