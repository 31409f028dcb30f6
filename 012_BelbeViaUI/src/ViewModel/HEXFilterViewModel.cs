using System;
using System.Collections.Generic;
using System.Linq;
using BelbeVia.Data;
using System.Text.RegularExpressions;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Hex text filter that accepts an optional "0x" prefix and compares against the displayed form
    /// of the column.
    /// </summary>
    public class HexFilterViewModel : StringFilterViewModel
    {
        /// <summary>
        /// Constructs a generic filter view model initialized to be of hexadecimal type.
        /// </summary>
        /// <param name="alias">
        /// The variable where all information above this filter should be placed.
        /// </param>
        /// <param name="parent">
        /// The structure containing all the information that this filter can use. This could be information about
        /// what other filters on the same screen have been filled in.
        /// </param>
        public HexFilterViewModel(string alias, AdvancedColumnFilterViewModel parent)
            : base(alias, parent)
        {
            AllowedOperators.Remove(FilterOperator.Like);
            AllowedOperators.Remove(FilterOperator.NotLike);
            AllowedOperators.Remove(FilterOperator.EndsWith);
            AllowedOperators.Remove(FilterOperator.DoesNotEndWith);
            AllowedOperators.Remove(FilterOperator.StartsWith);

            FilterAs = FilterOperator.Like;
        }

        public override IFilterSpec GetFilter()
        {
            // Compares against the column with "AsDisplayed" appended, so the typed text is
            // matched against the formatted hex string and not against the stored number.
            IFilterSpec filter = new SimpleFilterSpec { FilterField = Field+"AsDisplayed", FilterValue = Value, FilterOperator = FilterAs };

            return filter;
        }

        public override bool HasValue()
        {
            bool hasValue = base.HasValue();
            ErrorText = null;
            if(hasValue)
            {
                string hexString = Value;
                // The prefix check is case-sensitive, so "0X" is left in place and then fails the
                // hex check.
                if(Value.StartsWith("0x"))
                {
                    hexString = hexString.Substring(2);
                }
                Regex regex = new Regex(@"^[0-9A-Fa-f]+$");

                // Just "0x" leaves an empty string, which is accepted and gives no error.
                ErrorText = string.IsNullOrEmpty(hexString) || regex.IsMatch(hexString)? null : "Invalid Number";

                hasValue = string.IsNullOrEmpty(ErrorText);
            }
            return hasValue;
        }
    }
}
