/*
 * Turns one IocValidationResult into display state for a single indicator row. Setting Result, as
 * the constructor does, passes through the OnPropertyChanged override into OnResultChanged. That
 * method sorts the result's terms into supported, unsupported and not-collected lists and builds
 * issues from the result's own messages and from that mix of terms. It then derives HasIssues,
 * IsValid and the initial IsSelected, and Issue reduces those flags to a single severity for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using ElleRia.Utils;

using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
	/// <summary>
	/// View model of the validation result of a single indicator of compromise.
	/// </summary>
	public class IocValidationViewModel : UserViewModel
	{
		/// <summary>
		/// Set to IsValid whenever a result is applied, and changed afterwards only through the
		/// public setter, for example by the parent's select-all.
		/// </summary>
		private bool isSelected;

		private bool hasUnsupportedTerms;
		private bool hasSupportedTerms;
		private bool hasNotCollectedTerms;

		private List<IndicatorTerm> unsupportedTerms;
		private List<IndicatorTerm> supportedTerms;
		private List<IndicatorTerm> notCollectedTerms;

		private bool hasIssues;
		private bool isValid;
		private List<IndicatorValidationIssueViewModel> issues;
		private IocValidationResult result;

		/// <summary>
		/// Initializes a new instance of the IocValidationViewModel class.
		/// </summary>
		/// <param name="result">Passed in result to parse.</param>
		public IocValidationViewModel(IocValidationResult result)
		{
			this.Result = result;
		}

		public bool IsSelected
		{
			get
			{
				return this.isSelected;
			}
			set
			{
				if (value != this.isSelected)
				{
					OnPropertyChanging("IsSelected");
					this.isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public bool HasUnsupportedTerms
		{
			get
			{
				return this.hasUnsupportedTerms;
			}
			set
			{
				if (value != this.hasUnsupportedTerms)
				{
					OnPropertyChanging("HasUnsupportedTerms");
					this.hasUnsupportedTerms = value;
					OnPropertyChanged("HasUnsupportedTerms");
				}
			}
		}

		public bool HasSupportedTerms
		{
			get
			{
				return this.hasSupportedTerms;
			}
			set
			{
				if (value != this.hasSupportedTerms)
				{
					OnPropertyChanging("HasSupportedTerms");
					this.hasSupportedTerms = value;
					OnPropertyChanged("HasSupportedTerms");
				}
			}
		}

		public bool HasNotCollectedTerms
		{
			get
			{
				return this.hasNotCollectedTerms;
			}
			set
			{
				if (value != this.hasNotCollectedTerms)
				{
					OnPropertyChanging("HasNotCollectedTerms");
					this.hasNotCollectedTerms = value;
					OnPropertyChanged("HasNotCollectedTerms");
				}
			}
		}

		public List<IndicatorTerm> UnsupportedTerms
		{
			get
			{
				return this.unsupportedTerms;
			}
			set
			{
				if (value != this.unsupportedTerms)
				{
					OnPropertyChanging("UnsupportedTerms");
					this.unsupportedTerms = value;
					OnPropertyChanged("UnsupportedTerms");
				}
			}
		}

		public List<IndicatorTerm> SupportedTerms
		{
			get
			{
				return this.supportedTerms;
			}
			set
			{
				if (value != this.supportedTerms)
				{
					OnPropertyChanging("SupportedTerms");
					this.supportedTerms = value;
					OnPropertyChanged("SupportedTerms");
				}
			}
		}

		public List<IndicatorTerm> NotCollectedTerms
		{
			get
			{
				return this.notCollectedTerms;
			}
			set
			{
				if (value != this.notCollectedTerms)
				{
					OnPropertyChanging("NotCollectedTerms");
					this.notCollectedTerms = value;
					OnPropertyChanged("NotCollectedTerms");
				}
			}
		}

		public bool HasIssues
		{
			get
			{
				return this.hasIssues;
			}
			set
			{
				if (value != this.hasIssues)
				{
					OnPropertyChanging("HasIssues");
					this.hasIssues = value;
					OnPropertyChanged("HasIssues");
				}
			}
		}

		public bool IsValid
		{
			get
			{
				return this.isValid;
			}
			set
			{
				if (value != this.isValid)
				{
					OnPropertyChanging("IsValid");
					this.isValid = value;
					OnPropertyChanged("IsValid");
				}
			}
		}

		public List<IndicatorValidationIssueViewModel> Issues
		{
			get
			{
				return this.issues;
			}
			set
			{
				if (value != this.issues)
				{
					OnPropertyChanging("Issues");
					this.issues = value;
					OnPropertyChanged("Issues");
				}
			}
		}

		public IocValidationResult Result
		{
			get
			{
				return this.result;
			}
			set
			{
				if (value != this.result)
				{
					OnPropertyChanging("Result");
					this.result = value;
					OnPropertyChanged("Result");
				}
			}
		}

		/// <summary>
		/// Handles on result changed events specific to this instance.
		/// </summary>
		protected virtual void OnResultChanged()
		{
			// A null result leaves all derived lists and flags at their previous values.
			if (this.Result == null)
			{
				return;
			}

			//Update issues
			this.Issues = new List<IndicatorValidationIssueViewModel>();

			// Every message the result carries becomes an Error, so any one of them makes the
			// indicator invalid.
			foreach (string exceptionMessage in this.Result.Issues)
			{
				this.Issues.Add(new IndicatorValidationIssueViewModel() { IssueMessage = exceptionMessage, IssueType = IndicatorIssueType.Error });
			}

			//Update unsupported terms
			this.UnsupportedTerms = new List<IndicatorTerm>();
			// Terms are split by ValidationType, and a term whose type is none of the three ends
			// up in no list.
			this.UnsupportedTerms.AddRange(this.Result.IndicatorTerms.Where(term => term.ValidationType == IndicatorTermValidationType.Unsupported));
			this.HasUnsupportedTerms = (this.UnsupportedTerms.Count > 0);

			//Update supported terms
			this.SupportedTerms = new List<IndicatorTerm>();
			this.SupportedTerms.AddRange(this.Result.IndicatorTerms.Where(term => term.ValidationType == IndicatorTermValidationType.Supported));
			this.HasSupportedTerms = (this.SupportedTerms.Count > 0);

			//Update not collected terms
			this.NotCollectedTerms = new List<IndicatorTerm>();
			this.NotCollectedTerms.AddRange(this.Result.IndicatorTerms.Where(term => term.ValidationType == IndicatorTermValidationType.NotCollected));
			this.HasNotCollectedTerms = (this.NotCollectedTerms.Count > 0);
			
			//Update Issue
			if (this.HasNotCollectedTerms)
			{
				this.Issues.Add(new IndicatorValidationIssueViewModel()
				{
					IssueMessage = string.Format("This IOC contains {0} search terms that were not configured to be collected by the original audit. See below for more information.", this.NotCollectedTerms.Count),
					IssueType = IndicatorIssueType.Warning
				});
			}

			if (this.HasUnsupportedTerms)
			{
				this.Issues.Add(new IndicatorValidationIssueViewModel()
				{
					IssueMessage = string.Format("This IOC contains {0} search terms that are not supported by Redline's IOC Engine. See below for more information.", this.UnsupportedTerms.Count),
					IssueType = IndicatorIssueType.Warning
				});
			}

			// Having no supported terms is an Error even when other terms exist. A result whose
			// terms are all unsupported gets a Warning above plus this Error, so it ends up
			// invalid and unticked.
			if (!this.HasSupportedTerms)
			{
				this.Issues.Add(new IndicatorValidationIssueViewModel()
				{
					IssueMessage = string.Format("This IOC contains no search terms that are supported by Redline's IOC Engine that were collected by the original audit. See below for more information."),
					IssueType = IndicatorIssueType.Error
				});
			}

			// OrderBy is stable, so issues are grouped by the numeric order of IssueType and keep
			// their insertion order within each type. The list is replaced, which raises Issues
			// again.
			this.Issues = this.Issues.OrderBy(issue => issue.IssueType).ToList();

			this.HasIssues = (this.Issues.Count > 0);
			// IsValid ignores warnings. For example, no messages and terms of type Supported and
			// NotCollected give one Warning, so HasIssues is true, IsValid is true and the row
			// starts ticked.
			this.IsValid = (this.Issues.Count(issue => issue.IssueType == IndicatorIssueType.Error) <= 0);
			this.IsSelected = this.IsValid;
			
			// Issue has no setter and is computed from IsValid and HasIssues, so its change is
			// announced by hand once both are set.
			OnPropertyChanged("Issue");
		}

		/// <summary>
		/// Error outranks Warning: an invalid result reports Error even when it also has warnings,
		/// and None requires an empty issue list.
		/// </summary>
		public IndicatorIssueType Issue
		{
			get 
			{
				if (!this.IsValid)
				{
					return IndicatorIssueType.Error;
				}
				else if (this.HasIssues)
				{
					return IndicatorIssueType.Warning;
				}
				else
				{
					return IndicatorIssueType.None;
				}
			}
		}

		/// <summary>
		/// Responds to OnPropertyChanged events.
		/// </summary>
		/// <param name="property">Name of the property that has changed.</param>
		protected override void OnPropertyChanged(string property)
		{
			// A Result change is handled before the call to the base, so the derived lists and
			// flags are already updated when the base receives the Result notification.
			switch (property)
			{
				case "Result":
					OnResultChanged();
					break;
				default:
					break;
			}

			base.OnPropertyChanged(property);
		}
	}
}
