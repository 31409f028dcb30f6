/*
 * Describes one module of an audit configuration, read from XML attributes, with a list of
 * name/value parameters that can be looked up by name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelbeVia.Data
{
    public class BaseAuditConfigurationModule
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        
        [XmlAttribute("Enabled")]
        public bool Enabled { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlArray("BaseModuleParams")]
        [XmlArrayItem("BaseModuleParam")]
        public BaseModuleParams ModuleParams { get; set; }
    }

    public class BaseModuleParams : List<BaseModuleParam>
    {
        public BaseModuleParam this[string name]
        {
            // Returns the first non-null parameter whose ParamName matches, or null when none
            // does. If two parameters share a name, only the first is ever returned by this
            // indexer.
            get { return (Find(
                    delegate(BaseModuleParam param)
                    {
                        if (param != null)
                            return (param.ParamName == name);
                        else
                            return false;
                    }
                )); }
        }
    }

    public class BaseModuleParam
    {
        [XmlAttribute("ParamName")]
        public string ParamName { get; set; }

        /// <summary>
        /// Values are kept as strings whatever they represent.
        /// </summary>
        [XmlAttribute("ParamValue")]
        public string ParamValue { get; set; }
    }
}
