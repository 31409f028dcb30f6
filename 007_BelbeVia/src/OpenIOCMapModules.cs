/*
 * Lists that model an OpenIOC map of modules, each module's parameters and each parameter's terms.
 * XML serialization attributes map the parameter fields to name, type and value attributes, and
 * the terms to Term elements. Each list adds a string indexer that returns the first entry whose
 * name or text matches, or null when none does.
 */
using System;
using System.Collections.Generic;
namespace BelbeVia
{
    public class OpenIOCMapModules : List<OpenIOCMapModule>
    {
        public OpenIOCMapModule this[string name]
        {
            get
            {
                // Matching ignores case under the invariant culture, so asking for "file" finds a
                // module named "File".
                return this.Find(module => module.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            }
        }
    }
    public class OpenIOCMapModuleParam
    {
        [System.Xml.Serialization.XmlAttribute("name")]
        public string ParamName
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttribute("type")]
        public string ParamType
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttribute("value")]
        public string ParamValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElement("Term")]
        public OpenIOCMapModuleParamTerms Terms
        {
            get;
            set;
        }
    }
    public class OpenIOCMapModuleParams : List<OpenIOCMapModuleParam>
    {
        public OpenIOCMapModuleParam this[string paramName]
        {
            get
            {
                return this.Find(moduleParam => moduleParam.ParamName.Equals(paramName, StringComparison.InvariantCultureIgnoreCase));
            }
        }
    }
    public class OpenIOCMapModuleParamTerm
    {
        [System.Xml.Serialization.XmlText]
        public string TermText
        {
            get;
            set;
        }
    }
    public class OpenIOCMapModuleParamTerms : List<OpenIOCMapModuleParamTerm>
    {
        public OpenIOCMapModuleParamTerm this[string paramTermText]
        {
            get
            {
                // Term text is matched case-sensitively, unlike the module and parameter lookups,
                // so "abc" will not find "ABC".
                return this.Find(patamTerm => patamTerm.TermText.Equals(paramTermText, StringComparison.InvariantCulture));
            }
        }
    }
}
