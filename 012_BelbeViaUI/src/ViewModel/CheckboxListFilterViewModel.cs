/*
 * Builds filter specs from a list of checkbox options and tracks whether the checks differ from
 * the last applied state. The constructor subscribes to each option's PropertyChanged and records
 * a parallel list of check states. GetFilter turns checked options into an OR of equality tests
 * and re-records that list; OnIsCheckedChanged compares the live checks against it to set the
 * parent's IsFilterChanged flag, and ResetUi writes it back onto the options. The snapshot is
 * matched to the options by index, so both lists must keep the same order and length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelbeVia.Data;
using System.Collections.ObjectModel;

namespace BelbeVia.UI.ViewModel
{
    public class CheckboxListFilterViewModel : AdvancedFilterViewModel
    {
        private ObservableCollection<CheckboxSelection> checkboxSelections;
        /// <summary>
        /// Check states as of construction or the last GetFilter call; entry i belongs to
        /// CheckboxSelections[i].
        /// </summary>
        protected List<bool> checkboxSelectionsCopy;

        public CheckboxListFilterViewModel(string alias, AdvancedColumnFilterViewModel parent, ObservableCollection<CheckboxSelection> selections)
            : base(alias, parent)
        {
            CheckboxSelections = selections;
            checkboxSelectionsCopy = new List<bool>();

            foreach (CheckboxSelection selection in CheckboxSelections)
            {
                // so we know if something in the UI about this filter has changed
                selection.PropertyChanged += option_PropertyChanged;
                
                // also, store the value locally so it can be restored later if needed
                checkboxSelectionsCopy.Add(selection.IsChecked);
            }
        }

        public ObservableCollection<CheckboxSelection> CheckboxSelections
        {
            get { return checkboxSelections; }
            set
            {
                if (value != checkboxSelections)
                {
                    OnPropertyChanging("CheckboxSelections");
                    checkboxSelections = value;
                    OnPropertyChanged("CheckboxSelections");
                }
            }
        }

        protected void MakeCheckboxCopy()
        {
            for (int i = 0; i < CheckboxSelections.Count(); i++)
            {
                checkboxSelectionsCopy[i] = CheckboxSelections[i].IsChecked;
            }
        }

        protected void RestoreCheckboxesFromCopy()
        {
            for (int i = 0; i < CheckboxSelections.Count(); i++)
            {
                CheckboxSelections[i].IsChecked = checkboxSelectionsCopy[i];
            }
        }

        public override IFilterSpec GetFilter()
        {
            ComplexFilterSpec filter = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };

            int numSelected = 0;
            foreach (CheckboxSelection selection in CheckboxSelections)
            {
                if (selection.IsChecked)
                {
                    numSelected++;

                    SimpleFilterSpec simpleSpec = new SimpleFilterSpec();
                    simpleSpec.FilterField = Field;
                    simpleSpec.FilterOperator = FilterOperator.Equal;
                    simpleSpec.FilterValue = selection.OptionValue;

                    //special case; for "Suspicious" tag, need to include blank tags if 0 is specified
                    if (ParentViewModel.Type == LogicalType.Tag && selection.OptionValue.Equals("0"))
                    {
                        // For Tag columns, option "0" is rewritten to match anything other than
                        // "1", and an extra IsNull test joins the OR; checking only "0" yields
                        // (Field IS NULL) OR (Field != "1").
                        simpleSpec.FilterOperator = FilterOperator.NotEqual;
                        simpleSpec.FilterValue = "1";

                        SimpleFilterSpec simpleSpecTag = new SimpleFilterSpec();
                        simpleSpecTag.FilterField = Field;
                        simpleSpecTag.FilterOperator = FilterOperator.IsNull;

                        filter.Filters.Add(simpleSpecTag);
                    }
                    filter.Filters.Add(simpleSpec);
                }
            }

            // for the tag, both options selected covers every row (including empty tags),
            // so no filter needs to be applied
            if (ParentViewModel.Type == LogicalType.Tag && numSelected == 2)
            {
                // Example: with "0" and "1" both checked, the OR would hold IsNull, NotEqual "1"
                // and Equal "1", which together match every row, so null is returned instead.
                filter = null;
            }

            //make sure to adjust checkbox copy on next checkbox change from using default gui buttons
            MakeCheckboxCopy();

            // With nothing checked, the result is an OR spec with no members rather than null.
            return filter;
        }

        /// <summary>
        /// Sets the parent's IsFilterChanged to true as soon as one option's check differs from the
        /// snapshot, and to false when all match, for example after unchecking and rechecking the
        /// same box.
        /// </summary>
        protected override void OnIsCheckedChanged()
        {
            bool isChanged = false;
            for (int i = 0; i < CheckboxSelections.Count(); i++)
            {
                if (CheckboxSelections[i].IsChecked != checkboxSelectionsCopy[i])
                {
                    isChanged = true;
                    break;
                }
            }

            ParentViewModel.IsFilterChanged = isChanged;
        }

        /// <summary>
        /// True when at least one option is checked; an empty list gives false.
        /// </summary>
        public override bool HasValue()
        {
            bool hasValue = false;

            foreach (CheckboxSelection selection in CheckboxSelections)
            {
                if (selection.IsChecked)
                {
                    hasValue = true;
                }
            }

            return hasValue;
        }

        /// <summary>
        /// Unchecks every checked option and returns how many it changed; options already unchecked
        /// are left untouched.
        /// </summary>
        public override int Clear()
        {
            int numCleared = 0;

            // return how many selections were cleared so the display can react to it
            foreach (CheckboxSelection selection in CheckboxSelections)
            {
                if (selection.IsChecked)
                {
                    selection.IsChecked = false;
                    numCleared++;
                }
            }

            return numCleared;
        }

        public override void SelectAll()
        {
            foreach (CheckboxSelection selection in CheckboxSelections)
            {
                selection.IsChecked = true;
            }
        }

        public override void SelectNone()
        {
            foreach (CheckboxSelection selection in CheckboxSelections)
            {
                selection.IsChecked = false;
            }
        }

        /// <summary>
        /// Discards unapplied check changes by returning every option to the state recorded at the
        /// last GetFilter call or at construction.
        /// </summary>
        public override void ResetUi()
        {
            RestoreCheckboxesFromCopy();
        }
    }
}
