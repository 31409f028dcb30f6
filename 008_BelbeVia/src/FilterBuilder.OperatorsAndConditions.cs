using System.ComponentModel;
using System.Text.RegularExpressions;

using ElleRia.Utils;

namespace BelbeVia
{
    public interface IFilterSpec {
        string FilterName { get; set; }
    }

    public delegate void FilterChangeEventHandler(object obj, FilterChangeEventArgs args);

    /// <summary>
    /// Each StringValue is a clause template where {value} is replaced by the operand. Like
    /// patterns use SQL wildcards: StartsWith "like {value}%" matches "abc" and anything
    /// that begins with it.
    /// </summary>
    public enum FilterOperator
    {
        [StringValue("= {value}")]
        [Description("equals")]
        Equal,
        [StringValue("!= {value}")]
        [Description("does not equal")]
        NotEqual,  
        [StringValue("< {value}")]
        LessThan,
        [StringValue("> {value}")]
        GreaterThan,
        [StringValue("<= {value}")]
        LessThanOrEqual,
        [StringValue(">= {value}")]
        GreaterThanOrEqual,
        [StringValue("like {value}%")]
        [Description("starts with")]
        StartsWith,
        [StringValue("not like {value}%")]
        [Description("does not start with")]
        DoesNotStartWith,
        [StringValue("like %{value}")]
        [Description("ends with")]
        EndsWith,
        [StringValue("not like %{value}")]
        [Description("does not end with")]
        DoesNotEndWith,
        [StringValue("like %{value}%")]
        [Description("contains")]
        Like,
        [StringValue("not like %{value}%")]
        [Description("does not contain")]
        NotLike,
        [StringValue("between {value}")]
        Between,
        [StringValue("not between {value}")]
        NotBetween,
        [StringValue("in {value}")]
        In,
        [StringValue("not in {value}")]
        NotIn,
        /// <summary>
        /// Templates without {value} take no operand.
        /// </summary>
        [StringValue("is null")]
        [Description("empty")]
        IsNull,
        [StringValue("is not null")]
        [Description("not empty")]
        NotNull,
        /// <summary>
        /// The pattern is bound as given; the REGEXP function registered with SQLite matches it.
        /// </summary>
        [StringValue("REGEXP {value}")]
        [Description("regex")]
        Regex,
        /// <summary>
        /// The C# literal is "like {value}\\%", matching the value followed by a backslash and any
        /// rest.
        /// </summary>
        [StringValue("like {value}\\\\%")]
        PathStartsWith,
        /// <summary>
        /// Exact match of a path; its value is bound without an escape clause.
        /// </summary>
        [StringValue("= {value}")]
        PathEquals
    }

    /// <summary>
    /// Text used to join clauses; either must match or all must match.
    /// </summary>
    public enum FilterCondition
    {
        [StringValue("OR")]
        OR,
        [StringValue("AND")]
        AND
    }

    public partial class FilterBuilderList
    {
        /// <summary>
        /// Sets Filter to an AND of the filters the items hold (items without one are skipped), or to null
        /// when no item holds a filter.
        /// </summary>
        private void RebuildFilters()
        {
            ComplexFilterSpec spec = new ComplexFilterSpec { FilterCondition = FilterCondition.AND };
            foreach (IFilterBuilder builder in this)
            {
                if (builder != null && builder.Filter != null)
                {
                    spec.Filters.Add(builder.Filter);
                }
            }
            Filter = spec.Filters.Count > 0 ? spec : null;
        }
    }
}
