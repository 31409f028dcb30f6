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
    /// patterns use SQL wildcards: StartsWith "like {value}_%" also needs at least one more
    /// character, so "abc" alone does not match start "abc".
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
        [StringValue("like {value}_%")]
        [Description("starts with")]
        StartsWith,
        [StringValue("not like {value}_%")]
        [Description("does not start with")]
        DoesNotStartWith,
        [StringValue("like %_{value}")]
        [Description("ends with")]
        EndsWith,
        [StringValue("not like %_{value}")]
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
        /// Wraps the pattern in percent signs like Like, which a regex engine reads literally.
        /// </summary>
        [StringValue("REGEXP %{value}%")]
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
        PathEquals,

        // The names the callers use. Each copies the attributes of the member it stands for, because
        // ToString may return either name.
        [StringValue("= {value}")]
        [Description("equals")]
        Equals = Equal,
        [StringValue("= {value}")]
        [Description("equals")]
        Eq = Equal,
        [StringValue("= {value}")]
        [Description("equals")]
        EqualTo = Equal,
        [StringValue("= {value}")]
        [Description("equals")]
        IsEqual = Equal,
        [StringValue("= {value}")]
        [Description("equals")]
        CustomFilter = Equal,
        [StringValue("!= {value}")]
        [Description("does not equal")]
        DoesNotEqual = NotEqual,
        [StringValue("!= {value}")]
        [Description("does not equal")]
        NotEquals = NotEqual,
        [StringValue("!= {value}")]
        [Description("does not equal")]
        NotEqualTo = NotEqual,
        [StringValue("!= {value}")]
        [Description("does not equal")]
        IsNotEqual = NotEqual,
        [StringValue("!= {value}")]
        [Description("does not equal")]
        IsNotEqualTo = NotEqual,
        [StringValue("> {value}")]
        Greater = GreaterThan,
        [StringValue(">= {value}")]
        GreaterEqual = GreaterThanOrEqual,
        [StringValue(">= {value}")]
        GreaterThanEqualTo = GreaterThanOrEqual,
        [StringValue(">= {value}")]
        GreatherThanOrEqual = GreaterThanOrEqual,
        [StringValue("<= {value}")]
        LessEqual = LessThanOrEqual,
        [StringValue("<= {value}")]
        LessThanEqualTo = LessThanOrEqual,
        [StringValue("like {value}_%")]
        [Description("starts with")]
        BeginsWith = StartsWith,
        [StringValue("not like {value}_%")]
        [Description("does not start with")]
        NotStartsWith = DoesNotStartWith,
        [StringValue("not like %_{value}")]
        [Description("does not end with")]
        NotEndsWith = DoesNotEndWith,
        [StringValue("like %{value}%")]
        [Description("contains")]
        Contains = Like,
        [StringValue("like %{value}%")]
        [Description("contains")]
        IsLike = Like,
        [StringValue("not like %{value}%")]
        [Description("does not contain")]
        NotContains = NotLike,
        [StringValue("between {value}")]
        GreaterThanOrEqualToOrLessThanOrEqualTo = Between,
        [StringValue("is null")]
        [Description("empty")]
        IsEmpty = IsNull,
        [StringValue("is null")]
        [Description("empty")]
        NullOrBlank = IsNull,
        [StringValue("is not null")]
        [Description("not empty")]
        IsNotNull = NotNull,
        [StringValue("is not null")]
        [Description("not empty")]
        NotIsNull = NotNull,
        [StringValue("is not null")]
        [Description("not empty")]
        NotEmpty = NotNull,
        [StringValue("is not null")]
        [Description("not empty")]
        IsNotBlank = NotNull
    }

    /// <summary>
    /// Text used to join clauses; either must match or all must match.
    /// </summary>
    public enum FilterCondition
    {
        [StringValue("OR")]
        OR,
        [StringValue("AND")]
        AND,

        // The names the callers use, with the same text.
        [StringValue("OR")]
        Or = OR,
        [StringValue("OR")]
        OrCondition = OR,
        [StringValue("AND")]
        And = AND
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
