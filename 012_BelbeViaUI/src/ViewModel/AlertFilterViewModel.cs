/*
 * Turns the checked options of a checkbox list into an OR filter spec over alert data. GetFilter
 * walks the inherited selections and maps each checked option whose value names an AlertCheckboxes
 * member to a condition. It then refreshes the inherited snapshot of check states, so later change
 * detection compares against what was just applied.
 */
using System;
using System.Linq;
using BelbeVia.Data;
using System.Collections.ObjectModel;

namespace BelbeVia.UI.ViewModel
{
    public class AlertFilterViewModel : CheckboxListFilterViewModel
    {
        public enum AlertCheckboxes
        {
            [System.ComponentModel.Description("Alerts Only")]
            AlertsOnly
        }

        public AlertFilterViewModel(string alias, AdvancedColumnFilterViewModel parent, ObservableCollection<CheckboxSelection> selections)
            : base(alias, parent, selections)
        {
        }

        public override IFilterSpec GetFilter()
        {
            ComplexFilterSpec filter = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };

            AlertCheckboxes alertType;
            foreach (CheckboxSelection selection in CheckboxSelections)
            {
                if (selection.IsChecked)
                {
                    IFilterSpec spec = null;

                    // An option value that is not a string, or that does not name a member, makes
                    // TryParse fail, so that option adds nothing to the filter.
                    if (Enum.TryParse(selection.OptionValue as string, out alertType))
                    {
                        switch (alertType)
                        {
                            case AlertCheckboxes.AlertsOnly:
                                // Rows with any alert type pass; rows whose AlertType is null are
                                // left out.
                                spec = new SimpleFilterSpec { FilterField = "AlertType", FilterOperator = FilterOperator.NotNull };
                                break;
                        }
                        filter.Filters.Add(spec);
                    }
                }
            }

            //make sure to adjust checkbox copy on next checkbox change from using default gui buttons
            MakeCheckboxCopy();

            return filter;
        }
    }
}
