/*
 * Defines XML-serializable lists of named priority groups, each group holding generator entries;
 * both list types add a string indexer that looks up an entry by its Name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelbeVia
{
    public class ModulePriorityGrouping
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("generator")]
        public GroupGenerators Generators;
    }

    public class GroupGenerators : List<Generator>
    {
        /// <summary>
        /// Returns the first generator whose Name matches exactly (case-sensitive), or null when
        /// none matches; later duplicates are never returned.
        /// </summary>
        public Generator this[string generatorName]
        {
            get
            {
                return Find(generator => generator.Name == generatorName);
            }
        }
    }

    [Serializable()]
    [XmlRoot("ModulePriorityGroups")]
    public class ModulePriorityGroups : List<ModulePriorityGrouping>
    {
        public ModulePriorityGrouping this[string groupname]
        {
            get
            {
                return Find(moduleGroup => moduleGroup.Name == groupname); 
            }
        }
    }
}
