using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelbeVia
{
    /// <summary>
    /// This carries the filter set to event handlers when filters change.
    /// </summary>
    public class FilterSpecEventArgs : EventArgs
    {
        public FilterSpecEventArgs(FilterSpecs filterSpecs)
        {
            this.FilterSpecs = filterSpecs;
        }

        public FilterSpecs FilterSpecs { get; set; }
    }

    /// <summary>
    /// Class that represents filter to perform on resultset
    /// </summary>
    public class FilterSpec
    {
        /// <summary>
        /// Constructor to set up filter defaults for object creation
        /// </summary>
        public FilterSpec()
        {
            // The defaults are Equal as the operator and OR as the condition joining this spec to
            // its siblings.
            this.FilterOperator = FilterOperator.Equal;
            this.FilterCondition = FilterCondition.OR;
            // Nested specs default to AND, while a bare FilterSpecs defaults to OR. The nested set
            // starts empty and is never null after construction.
            this.FilterSpecs = new FilterSpecs { FilterCondition = FilterCondition.AND };
        }

        /// <summary>
        /// Filter specification name
        /// </summary>
        [XmlElement("Name")]
        public string FilterName { get; set; }
        /// <summary>
        /// The field to filter on. NOTE: Prefix name alias with dot(.) if doing join query.
        /// </summary>
        [XmlElement("Field")]
        public string FilterField { get; set; }
        /// <summary>
        /// Value of the filter
        /// </summary>
        [XmlElement("Value")]
        public object FilterValue { get; set; }
        /// <summary>
        /// Filter operator
        /// </summary>
        [XmlElement("Operator")]
        public FilterOperator FilterOperator { get; set; }
        /// <summary>
        /// Filter condition
        /// </summary>
        [XmlElement("Condition")]
        public FilterCondition FilterCondition { get; set; }
        /// <summary>
        /// Filter specifications
        /// </summary>
        [XmlElement("FilterSpecs")]
        public FilterSpecs FilterSpecs { get; set; }
    }

    /// <summary>
    /// Set of filter objects
    /// </summary>
    public class FilterSpecs : System.Collections.Generic.List<FilterSpec>
    {
        /// <summary>
        /// Sibling specs are combined with OR unless FilterCondition is changed.
        /// </summary>
        public FilterSpecs()
        {
            this.FilterCondition = FilterCondition.OR;
        }


        /// <summary>
        /// Filter condition for multiple FilterSpec objects
        /// </summary>
        public FilterCondition FilterCondition { get; set; }
    }
}
