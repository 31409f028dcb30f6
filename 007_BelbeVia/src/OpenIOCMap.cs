using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelbeVia
{
    /// <summary>
    /// The map of which collector module parameters answer which IOC terms, read from XML:
    /// &lt;OpenIOCMap&gt;&lt;Module name=".."&gt;&lt;Param name=".." type=".." value=".."&gt;&lt;Term&gt;FileItem/Md5sum&lt;/Term&gt;...
    /// </summary>
    [XmlRoot("OpenIOCMap")]
    public class OpenIOCMap
    {
        /// <summary>
        /// The modules, one per Module element.
        /// </summary>
        [XmlElement("Module")]
        public OpenIOCMapModules Modules { get; set; }

        /// <summary>
        /// Term prefix (the part before the first '/') to the names of the modules that support it; built
        /// by the reader after loading, not stored.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, List<string>> IOCTermsMap { get; set; }
    }

    /// <summary>
    /// One collector module and the parameters that enable its terms.
    /// </summary>
    public class OpenIOCMapModule
    {
        /// <summary>
        /// The module name, as in the collector script.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// The parameters, one per Param element.
        /// </summary>
        [XmlElement("Param")]
        public OpenIOCMapModuleParams ModuleParams { get; set; }
    }
}
