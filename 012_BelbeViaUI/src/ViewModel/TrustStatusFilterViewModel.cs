/*
 * Builds an OR of one condition per checked trust-status option, testing the field for equality
 * with the option value, and refreshes the inherited check-state snapshot. No all-selected
 * shortcut is taken, so checking every option still yields a full OR spec, and checking none
 * yields an empty one.
 */
using System;
using System.Linq;
using BelbeVia.Data;
using System.Collections.ObjectModel;

namespace BelbeVia.UI.ViewModel
{
    public class TrustStatusFilterViewModel : CheckboxListFilterViewModel
    {
        public TrustStatusFilterViewModel(string alias, AdvancedColumnFilterViewModel parent, ObservableCollection<CheckboxSelection> selections)
            : base(alias, parent, selections)
        {
        }

        public override IFilterSpec GetFilter()
        {
            ComplexFilterSpec filter = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };

            foreach (CheckboxSelection selection in CheckboxSelections)
            {
                if (selection.IsChecked)
                {
                    SimpleFilterSpec simpleSpec = new SimpleFilterSpec();
                    simpleSpec.FilterField = Field;

                    // "Undetermined" is shown on the interface and filtered as an empty value
                    if (selection.OptionValue.ToString().Equals("Undetermined"))
                    {
                        // Undetermined adds an IsNull test with no FilterValue, so it matches rows
                        // whose field is null rather than the literal text.
                        simpleSpec.FilterOperator = FilterOperator.IsNull;
                    }
                    else
                    {
                        simpleSpec.FilterOperator = FilterOperator.Equal;
                        simpleSpec.FilterValue = selection.OptionValue;
                    }
                    filter.Filters.Add(simpleSpec);
                }
            }
            //make sure to adjust checkbox copy on next checkbox change from using default gui buttons
            MakeCheckboxCopy();

            return filter;
        }
    }
}
