/*
 * Configuration object that wraps a ParameterList of module parameters. In XML it is a parameters
 * element with one param item per value.
 */
using System;
using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// Object containing a configuration of module parameters.
    /// </summary>
    [Serializable]
    public class ParameterListModuleConfig
    {
        ParameterList parameters;

        public ParameterListModuleConfig()
        {
        }

        public ParameterListModuleConfig(ParameterList parameters)
        {
            this.parameters = parameters;
        }

        [XmlArray("parameters"), XmlArrayItem("param")]
        public ParameterList Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                parameters = value;
            }
        }

        public override bool Equals(object obj)
        {
            ParameterListModuleConfig plmc = obj as ParameterListModuleConfig;
            if (plmc == null)
                return false;

            // Only the parameter lists are compared, through CollectionUtils.CollectionsEqual, and
            // no other state counts toward equality.
            bool paramsEqual = Quarizo.CollectionUtils.CollectionsEqual(parameters, plmc.parameters);
            return paramsEqual;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
