using System;
using System.Linq;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Free-text filter whose operator the user picks from AllowedOperators; it defaults to IsLike.
    /// </summary>
    public class StringFilterViewModel : AdvancedFilterWithOperatorAndErrorViewModel
    {
        public StringFilterViewModel()
        {
            // needed only for desktop/serialization designer
        }

        /// <summary>
        /// Constructs a generic filter view model initialized to be of String type.
        /// </summary>
        /// <param name="alias">
        /// The variable where all information above this filter should be placed.
        /// </param>
        /// <param name="parent">
        /// The structure containing all the information that this filter can use. This could be information about
        /// what other filters on the same screen have been filled in.
        /// </param>
        public StringFilterViewModel(string alias, AdvancedColumnFilterViewModel parent)
            : base(alias, parent)
        {
            AllowedOperators.Add(FilterOperator.Like);
            AllowedOperators.Add(FilterOperator.NotLike);
            AllowedOperators.Add(FilterOperator.Equal);
            AllowedOperators.Add(FilterOperator.NotEqual);
            AllowedOperators.Add(FilterOperator.Like);
            AllowedOperators.Add(FilterOperator.NotLike);
            AllowedOperators.Add(FilterOperator.EndsWith);
            AllowedOperators.Add(FilterOperator.DoesNotEndWith);
            // StartsWith has no negated counterpart in this list, unlike the other operators.
            AllowedOperators.Add(FilterOperator.StartsWith);

            FilterAs = FilterOperator.Like;
        }

        public override IFilterSpec GetFilter()
        {
            IFilterSpec filter = new SimpleFilterSpec { FilterField = Field, FilterOperator = FilterAs, FilterValue = Value };

            return filter;
        }

        public override void InitInstance()
        {
            Value = "";
        }

        /// <summary>
        /// Any non-empty text counts as a value; there is no validation beyond that.
        /// </summary>
        public override bool HasValue()
        {
            return !string.IsNullOrEmpty(Value);
        }
    }
}
