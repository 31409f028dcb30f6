/*
 * Turns two groups of checkboxes, tag options and comment-state options, into one filter spec, and
 * tracks whether the boxes differ from the state last turned into a filter. The second constructor
 * subscribes option_PropertyChanged to every option and records each IsChecked value by index in
 * two bool lists. GetFilter builds the spec and then refreshes those lists. OnIsCheckedChanged
 * compares the boxes against the lists to set the parent's IsFilterChanged flag. ResetUi writes
 * the lists back onto the boxes. The lists are matched to the collections by position, so the
 * option collections must keep the count and order they had at construction.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;

namespace BelbeVia.UI.ViewModel
{
    public class TagAndCommentsFilterViewModel : AdvancedFilterViewModel
    {
        #region properties

        private ObservableCollection<TagFilterOption> tagFilterOptions;
        /// <summary>
        /// Holds the IsChecked value of each tag option at the same index, as of construction or
        /// the last GetFilter call.
        /// </summary>
        private List<bool> tagFilterOptionsCopy;
        public ObservableCollection<TagFilterOption> TagFilterOptions
        {
            get { return tagFilterOptions; }
            set
            {
                if (value != tagFilterOptions)
                {
                    OnPropertyChanging("TagFilterOptions");
                    tagFilterOptions = value;
                    OnPropertyChanged("TagFilterOptions");
                }
            }
        }

        private ObservableCollection<CheckboxSelection> commentsOptions;
        /// <summary>
        /// Holds the IsChecked value of each comment option at the same index, with the same
        /// lifetime as tagFilterOptionsCopy.
        /// </summary>
        private List<bool> commentsOptionsCopy;
        public ObservableCollection<CheckboxSelection> CommentsOptions
        {
            get { return commentsOptions; }
            set
            {
                if (value != commentsOptions)
                {
                    OnPropertyChanging("CommentsOptions");
                    commentsOptions = value;
                    OnPropertyChanged("CommentsOptions");
                }
            }
        }

        private bool isTagFilterEmpty;
        public bool IsTagFilterEmpty
        {
            get { return isTagFilterEmpty; }
            set
            {
                if (value != isTagFilterEmpty)
                {
                    OnPropertyChanging("IsTagFilterEmpty");
                    isTagFilterEmpty = value;
                    OnPropertyChanged("IsTagFilterEmpty");
                }
            }
        }

        #endregion properties

        /// <summary>
        /// Leaves both option collections and both snapshot lists unset.
        /// </summary>
        public TagAndCommentsFilterViewModel(string alias, AdvancedColumnFilterViewModel parent)
            : base(alias, parent)
        { }

        public TagAndCommentsFilterViewModel(string alias, AdvancedColumnFilterViewModel parent,
            ObservableCollection<TagFilterOption> tags, 
            ObservableCollection<CheckboxSelection> commentsOptions)
            : base(alias, parent)
        {
            TagFilterOptions = tags;
            tagFilterOptionsCopy = new List<bool>();
            // Each option is subscribed and its current state recorded in one pass, so the
            // snapshot starts out equal to the boxes and OnIsCheckedChanged first reports no
            // change.
            foreach (var tag in TagFilterOptions)
            {
                tag.PropertyChanged += option_PropertyChanged;
                tagFilterOptionsCopy.Add(tag.IsChecked);
            }

            CommentsOptions = commentsOptions;
            commentsOptionsCopy = new List<bool>();
            foreach (var comment in CommentsOptions)
            {
                comment.PropertyChanged += option_PropertyChanged;
                commentsOptionsCopy.Add(comment.IsChecked); //copy the current state of comment checkboxes
            }
        }

        /// <summary>
        /// Overwrites the snapshot in place by index rather than rebuilding it, which relies on the
        /// collections having the same counts as when the lists were filled.
        /// </summary>
        private void MakeCheckboxCopy()
        {
            for (int i = 0; i < TagFilterOptions.Count(); i++)
            {
                tagFilterOptionsCopy[i] = TagFilterOptions[i].IsChecked;
            }

            for (int i = 0; i < CommentsOptions.Count(); i++)
            {
                commentsOptionsCopy[i] = CommentsOptions[i].IsChecked;
            }
        }

        /// <summary>
        /// Each assignment goes through the option's IsChecked setter, so the PropertyChanged
        /// subscriptions made in the constructor can fire for every box restored.
        /// </summary>
        private void RestoreCheckboxesFromCopy()
        {
            for (int i = 0; i < TagFilterOptions.Count(); i++)
            {
                TagFilterOptions[i].IsChecked = tagFilterOptionsCopy[i];
            }

            for (int i = 0; i < CommentsOptions.Count(); i++)
            {
                CommentsOptions[i].IsChecked = commentsOptionsCopy[i];
            }
        }

        /// <summary>
        /// Result is an AND of an optional tags group and an optional comment condition, or null if
        /// neither applies. For example, with tags 0 and 5 checked and only Commented checked, it
        /// is AND(OR(OR(Tag = 0, Tag IsNull), AND(Tag = 5)), Comment NotNull).
        /// </summary>
        public override IFilterSpec GetFilter()
        {
            IFilterSpec tagsFilter = null;
            var checkedTags = TagFilterOptions.Where(option => option.IsChecked);
            if (checkedTags.Count() > 0)
            {
                var parentTags = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };
                foreach (var tagOption in checkedTags)
                {
                    var subtag = new ComplexFilterSpec();
                    // Option value 0 also matches rows whose Tag is null, so unset tags and tag 0
                    // are selected together.
                    if (tagOption.OptionValue == 0)
                    {
                        subtag.FilterCondition = FilterCondition.OR;
                        subtag.Filters.Add(new SimpleFilterSpec { FilterField = "Tag", FilterOperator = FilterOperator.Equal, FilterValue = 0});
                        subtag.Filters.Add(new SimpleFilterSpec { FilterField = "Tag", FilterOperator = FilterOperator.IsNull});
                    }
                    else
                    {
                        subtag.FilterCondition = FilterCondition.AND;
                        subtag.Filters.Add(new SimpleFilterSpec { FilterField = "Tag", FilterOperator = FilterOperator.Equal, FilterValue = tagOption.OptionValue });
                    }
                    parentTags.Filters.Add(subtag);
                }
                tagsFilter = parentTags;
            }

            SimpleFilterSpec commentedFilter = null;
            SimpleFilterSpec notCommentedFilter = null;
            foreach (var commentOption in CommentsOptions)
            {
                CommentState optionSelected;
                // OptionValue is turned into text and parsed as a CommentState. Unchecked options
                // are ignored, and so are values that do not parse. Parsed values other than
                // Commented and NotCommented hit the default case and are skipped.
                if (commentOption.IsChecked && Enum.TryParse<CommentState>(commentOption.OptionValue.ToString(), out optionSelected))
                {
                    switch (optionSelected)
                    {
                        case CommentState.Commented:
                            commentedFilter = new SimpleFilterSpec { FilterField = "Comment", FilterOperator = FilterOperator.NotNull };
                            break;
                        case CommentState.NotCommented:
                            notCommentedFilter = new SimpleFilterSpec { FilterField = "Comment", FilterOperator = FilterOperator.IsNull };
                            break;
                        default:
                            continue;
                    }
                }
            }

            IFilterSpec commentsFilter = null;
            // A comment condition is added only when exactly one of the two states is checked.
            // With both checked, Commented OR NotCommented would match every row, so no condition
            // is added. With neither checked, nothing is added either.
            if ((commentedFilter != null || notCommentedFilter != null) && (commentedFilter == null || notCommentedFilter == null))
                commentsFilter = commentedFilter == null ? notCommentedFilter : commentedFilter;

            //combine the tags filter and the comments filter... (must have at least one of them)
            var parentFilter = new ComplexFilterSpec { FilterCondition = FilterCondition.AND };
            if (tagsFilter != null)
                parentFilter.Filters.Add(tagsFilter);
            if (commentsFilter != null)
                parentFilter.Filters.Add(commentsFilter);

            // The snapshot is refreshed before the null check, so an empty selection also counts
            // as applied, and later comparisons in OnIsCheckedChanged measure against it.
            this.MakeCheckboxCopy(); //since the current state is deemed to be applied (since they are accounted in the filter) 
            if (parentFilter.Filters.Count > 0)
                return parentFilter;

            return null;
        }

        /// <summary>
        /// Sets the parent's flag to true as soon as any tag or comment box differs from its
        /// snapshot entry. It sets the flag back to false when every box matches again, for example
        /// after undoing a toggle.
        /// </summary>
        protected override void OnIsCheckedChanged()
        {
            bool hasFilterChanged = false;
            for (int i = 0; i < TagFilterOptions.Count(); i++)
            {
                if (TagFilterOptions[i].IsChecked != tagFilterOptionsCopy[i])
                {
                    hasFilterChanged = true;
                    break;
                }
            }
            if (hasFilterChanged == false)
            {
                for (int i = 0; i < CommentsOptions.Count(); i++)
                {
                    if (CommentsOptions[i].IsChecked != commentsOptionsCopy[i])
                    {
                        hasFilterChanged = true;
                        break;
                    }
                }
            }
            ParentViewModel.IsFilterChanged = hasFilterChanged;
        }

        /// <summary>
        /// Returns true if any box in either group is checked, whether or not that box changes the
        /// filter. If both comment states are checked, it still returns true even though GetFilter
        /// adds no comment condition.
        /// </summary>
        public override bool HasValue()
        {
            bool hasValue = false;

            foreach (var tagOption in TagFilterOptions)
            {
                if (tagOption.IsChecked)
                {
                    hasValue = true;
                    break;
                }
            }

            foreach (var commentsOption in CommentsOptions)
            {
                if (commentsOption.IsChecked)
                {
                    hasValue = true;
                    break;
                }
            }

            return hasValue;
        }

        /// <summary>
        /// Unchecks every box in both groups and returns how many were checked beforehand. For
        /// example, two tags and one comment option checked gives 3.
        /// </summary>
        public override int Clear()
        {
            int count = 0;
            foreach (var tagOption in TagFilterOptions)
            {
                if (tagOption.IsChecked)
                {
                    tagOption.IsChecked = false;
                    count++;
                }
            }

            foreach (var commentOption in CommentsOptions)
            {
                if (commentOption.IsChecked)
                {
                    commentOption.IsChecked = false;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Affects only the tag options. Comment options keep their current state.
        /// </summary>
        public override void SelectAll()
        {
            foreach (var tagOption in TagFilterOptions)
            {
                tagOption.IsChecked = true;
            }
        }

        /// <summary>
        /// Like SelectAll, this leaves comment options untouched, unlike Clear, which also unchecks
        /// them.
        /// </summary>
        public override void SelectNone()
        {
            foreach (var tagOption in TagFilterOptions)
            {
                tagOption.IsChecked = false;
            }
        }

        /// <summary>
        /// Discards edits made since the last GetFilter call by restoring the snapshot taken then.
        /// </summary>
        public override void ResetUi()
        {
            this.RestoreCheckboxesFromCopy();
        }
    }
}
