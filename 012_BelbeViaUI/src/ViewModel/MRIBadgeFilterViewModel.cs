/*
 * Maps three badge checkboxes to score ranges on the filtered field, using two thresholds from
 * application settings, and combines the checked ranges with OR. The ranges meet without gaps: up
 * to the half threshold, above it up to the full threshold, and above the full threshold. When
 * every option is checked no filter is returned, and each call refreshes the inherited snapshot of
 * check states.
 */
using System;
using System.Linq;
using BelbeVia.Data;
using System.Collections.ObjectModel;

namespace BelbeVia.UI.ViewModel
{
    public class MRIBadgeFilterViewModel : CheckboxListFilterViewModel
    {
        /// <summary>
        /// Option values are matched against these member names by Enum.TryParse.
        /// </summary>
        public enum BadgeType
        {
            [System.ComponentModel.Description("Safe")]
            CircleEmpty,
            [System.ComponentModel.Description("Questionable")]
            CircleHalf,
            [System.ComponentModel.Description("Suspicious")]
            CircleFull
        }

        public MRIBadgeFilterViewModel(string alias, AdvancedColumnFilterViewModel parent, ObservableCollection<CheckboxSelection> selections)
            : base(alias, parent, selections)
        {
        }

        public override IFilterSpec GetFilter()
        {
            ComplexFilterSpec filter = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };

            int numSelected = 0;
            BadgeType type;
            foreach (CheckboxSelection selection in CheckboxSelections)
            {
                if (selection.IsChecked)
                {
                    IFilterSpec spec = null;
                    SimpleFilterSpec simpleSpec = new SimpleFilterSpec();
                
                    // Counts every checked option, including ones whose value does not parse to a
                    // BadgeType, so the all-selected test below compares against all options.
                    numSelected++;

                    if (Enum.TryParse(selection.OptionValue as string, out type))
                    {
                        switch (type)
                        {
                            // Example: if the half threshold were 3 and the full threshold 7, a
                            // score of 3 matches here, 5 matches CircleHalf and 8 matches
                            // CircleFull.
                            case BadgeType.CircleEmpty:
                                simpleSpec.FilterField = Field;
                                simpleSpec.FilterOperator = FilterOperator.LessThanOrEqual;
                                simpleSpec.FilterValue = Properties.Settings.Default.MRIBadgeHalfScoreThreshold;
                                spec = simpleSpec;
                                break;
                            case BadgeType.CircleHalf:
                                simpleSpec.FilterField = Field;
                                simpleSpec.FilterOperator = FilterOperator.GreaterThan;
                                simpleSpec.FilterValue = Properties.Settings.Default.MRIBadgeHalfScoreThreshold;

                                // The middle band needs both bounds, so the two comparisons are
                                // wrapped in an AND spec that sits as one member of the outer OR.
                                ComplexFilterSpec complexSpec = new ComplexFilterSpec { FilterCondition = FilterCondition.AND };
                                complexSpec.Filters.Add(simpleSpec);

                                simpleSpec = new SimpleFilterSpec();
                                simpleSpec.FilterField = Field;
                                simpleSpec.FilterOperator = FilterOperator.LessThanOrEqual;
                                simpleSpec.FilterValue = Properties.Settings.Default.MRIBadgeFullScoreThreshold;
                                complexSpec.Filters.Add(simpleSpec);

                                spec = complexSpec;
                                break;
                            case BadgeType.CircleFull:
                                simpleSpec.FilterField = Field;
                                simpleSpec.FilterOperator = FilterOperator.GreaterThan;
                                simpleSpec.FilterValue = Properties.Settings.Default.MRIBadgeFullScoreThreshold;
                                spec = simpleSpec;
                                break;
                        }
                        filter.Filters.Add(spec);
                    }
                }
            }

            // we don't want to apply a filter if everything is selected, since this is kind of the
            // default state;
            if (numSelected == CheckboxSelections.Count())
            {
                // Also returns null when the option list is empty, since zero checked equals zero
                // options.
                filter = null;
            }

            //make sure to adjust checkbox copy on next checkbox change from using default gui buttons
            MakeCheckboxCopy();

            return filter;
        }
    }
}
