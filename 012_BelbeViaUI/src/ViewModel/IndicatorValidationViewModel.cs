/*
 * Presents an indicator's validation result: flags derived from its search-term groups, an overall
 * issue level, and a list of issue entries for display. Assigning a different Result reaches
 * OnPropertyChanged. After notifying listeners, it appends entries built from the validation
 * exception and from the unsupported and not-collected term groups, then raises a change for
 * Issue. Entries are added to the existing Issues collection; nothing here clears it. Of the
 * derived properties, only Issue gets its own change notification.
 */
using System;
using System.Collections.ObjectModel;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel.Commands;

namespace BelbeVia.UI.ViewModel
{
    public class IndicatorValidationViewModel : UserViewModel
    {
        #region Private Fields

        private bool isSelected;
        private IndicatorValidationResult result;
        private ObservableCollection<IndicatorValidationIssueViewModel> issues = new ObservableCollection<IndicatorValidationIssueViewModel>();

        #endregion // PrivateFields

        #region Public Properties

        /// <summary>
        /// False with no Result or when validation threw, the same condition under which Issue
        /// reports Error.
        /// </summary>
        public bool CanUse
        {
            get
            {
                if (this.Result == null ||
                    this.Result.ValidationException != null)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// True only when a Result exists and its not-collected group holds at least one term. The
        /// two properties below follow the same pattern for the unsupported and valid groups.
        /// </summary>
        public bool HasNotCollectedTerms
        {
            get
            {
                if (this.Result != null &&
                    this.Result.SearchTermsNotCollected.SearchTerms.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool HasUnsupportedTerms
        {
            get
            {
                if (this.Result != null && 
                    this.Result.SearchTermsNotSupported.SearchTerms.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool HasValidTerms
        {
            get
            {
                if (this.Result != null &&
                    this.Result.ValidSearchTerms.SearchTerms.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Counts the entries in Issues, not the term groups, so it reflects whatever has been
        /// appended so far.
        /// </summary>
        public bool HasIssues
        {
            get
            {
                if (this.Issues != null &&
                    this.Issues.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Precedence is Error, then Warning, then None. For example, no exception, zero
        /// unsupported and two not-collected terms gives Warning. An Error entry that AddIssues
        /// creates from a group's Error does not change this value.
        /// </summary>
        public IndicatorIssueType Issue
        {
            get
            {
                if (this.Result == null ||
                    this.Result.ValidationException != null)
                {
                    return IndicatorIssueType.Error;
                }

                if (this.Result.SearchTermsNotSupported.SearchTerms.Count > 0 ||
                    this.Result.SearchTermsNotCollected.SearchTerms.Count > 0)
                {
                    return IndicatorIssueType.Warning;
                }

                return IndicatorIssueType.None;
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    OnPropertyChanging("IsSelected");
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public ObservableCollection<IndicatorValidationIssueViewModel> Issues
        {
            get { return issues; }
            set
            {
                if (value != issues)
                {
                    OnPropertyChanging("Issues");
                    issues = value;
                    OnPropertyChanged("Issues");
                }
            }
        }

        public IndicatorValidationResult Result
        {
            get { return result; }
            set
            {
                if (value != result)
                {
                    OnPropertyChanging("Result");
                    result = value;
                    OnPropertyChanged("Result");
                }
            }
        }
        #endregion // PublicProperties

        #region Public/Protected Methods
        /// <summary>
        /// The base notification runs first, so Result listeners fire before the Issues entries are
        /// appended.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);
            switch (property)
            {
                case ("Result"):
                    OnResultChanged();
                    break;
            }
        }
        #endregion // Public/ProtectedMethods

        #region Event Handlers
        /// <summary>
        /// With a null Result, nothing is added, but Issue is still raised and then reports Error.
        /// </summary>
        private void OnResultChanged()
        {
            if (this.Result != null)
            {
                if (this.Result.ValidationException != null)
                {
                    IndicatorValidationIssueViewModel issue = new IndicatorValidationIssueViewModel();
                    issue.IssueType = IndicatorIssueType.Error;
                    issue.IssueMessage = this.Result.ValidationException.Message;
                    this.Issues.Add(issue);
                }

                // Entries are appended in a fixed order: the validation exception, then the
                // unsupported group, then the not-collected group. Within each group, any Error
                // entry precedes its Warning.
                this.AddIssues(this.Result.SearchTermsNotSupported, "This indicator contains unsupported search terms. See below for more information.");
                this.AddIssues(this.Result.SearchTermsNotCollected, "This indicator contains search terms that are not collected. See below for more information.");
            }
            this.OnPropertyChanged("Issue");
        }

        #endregion // HandlerMethods

        #region SupportMethods
        /// <summary>
        /// Adds up to two entries per group. A group with an Error and three terms adds an Error
        /// entry carrying that error's message and a Warning entry with the given text. A null
        /// group adds nothing.
        /// </summary>
        private void AddIssues(IndicatorSearchTerms terms, String messsage)
        {
            if (terms != null)
            {
                if (terms.Error != null)
                {
                    IndicatorValidationIssueViewModel issue = new IndicatorValidationIssueViewModel();
                    issue.IssueType = IndicatorIssueType.Error;
                    // The message comes from terms.Error.
                    issue.IssueMessage = terms.Error.Message;
                    this.Issues.Add(issue);
                }

                if (terms.SearchTerms != null && terms.SearchTerms.Count > 0)
                {
                    IndicatorValidationIssueViewModel issue = new IndicatorValidationIssueViewModel();
                    issue.IssueType = IndicatorIssueType.Warning;
                    issue.IssueMessage = messsage;
                    this.Issues.Add(issue);
                }
            }
        }

        #endregion // SupportMethods
    }

    /// <summary>
    /// A single entry in the issue list: a level and a message. Each raises change notifications
    /// only when its value differs.
    /// </summary>
    public class IndicatorValidationIssueViewModel : UserViewModel
    {
        #region Private fields

        private IndicatorIssueType issueType;
        private String issueMessage;
        #endregion // Private Fields

        #region Public Properties
        public IndicatorIssueType IssueType
        {
            get { return issueType; }
            set
            {
                if (value != issueType)
                {
                    OnPropertyChanging("IssueType");
                    issueType = value;
                    OnPropertyChanged("IssueType");
                }
            }
        }

        public String IssueMessage
        {
            get { return issueMessage; }
            set
            {
                if (value != issueMessage)
                {
                    OnPropertyChanging("IssueMessage");
                    issueMessage = value;
                    OnPropertyChanged("IssueMessage");
                }
            }
        }
        #endregion // PublicProperties
    }
}
