/*
 * Validates a single whole-number entry and turns it into one comparison spec. HasValue decides
 * whether the filter can be applied and sets ErrorText for the view. The IsNull and NotNull
 * operators need no entry at all.
 */
using System;
using BelbeVia.Core;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// A filter view model for a single non-negative whole number.
    /// </summary>
    public class SingleNumberFilterViewModel : AdvancedFilterWithOperatorAndErrorViewModel
    {
        protected const string notValidNumber = "'{0}' is not a valid number";
        protected const string negativeNumber = "Negative numbers are not allowed";

        public SingleNumberFilterViewModel(string alias, AdvancedColumnFilterViewModel parent)
            : base(alias, parent)
        {
            AllowedOperators.Add(FilterOperator.Equal);
            AllowedOperators.Add(FilterOperator.NotEqual);
            AllowedOperators.Add(FilterOperator.IsNull);
            AllowedOperators.Add(FilterOperator.NotNull);
        }

        public override bool HasValue()
        {
            bool hasValue = false;
            string error = null;

            if (FilterAs == FilterOperator.IsNull || FilterAs == FilterOperator.NotNull)
            {
                hasValue = true;
                // Null and not-null tests ignore Value, so they always count as set and clear the
                // error to an empty string.
                error = string.Empty;
            }
            else if (!string.IsNullOrEmpty(Value))
            {
                int result;
                // Example: "12" passes, "abc" fails with "'abc' is not a valid number", and "-3"
                // parses but is rejected below as negative; an empty entry leaves hasValue false
                // with no error.
                hasValue = int.TryParse(Value, out result);
                if (!hasValue)
                {
                    error = string.Format(notValidNumber, Value);
                }
                else if (result < 0)
                {
                    hasValue = false;
                    error = negativeNumber;
                }
            }

            ErrorText = error;

            return hasValue;
        }

        public override IFilterSpec GetFilter()
        {
            SimpleFilterSpec filter = new SimpleFilterSpec { FilterField = Field, FilterValue = Value, FilterOperator = FilterAs };

            return filter;
        }

        public override void InitInstance()
        {
            Value = "";
        }
    }
}
