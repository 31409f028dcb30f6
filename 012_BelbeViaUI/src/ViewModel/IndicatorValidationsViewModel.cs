/*
 * Checks a directory of indicator-of-compromise files against the modules of an audit and keeps
 * the results so they can be ticked. Setting IOCDirectoryLocation, or setting AuditLocation once
 * an IOC directory is chosen, reaches the change handlers through the OnPropertyChanged override.
 * ValidateIndicators then loads audit modules and runs the nested command when its CanExecute
 * holds. The command's ExecuteCommand fills its own Results list through the data layer's script
 * builder. ExecuteCommandCompleted copies those results into ValidationResults, hooks each item's
 * tick and selects all valid items, and GetSelectedIndicators and GetSelectedSearchTerms later
 * read the ticked valid items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO;

using ElleRia.Utils;

using BelbeVia.Data;
using BelbeVia.Data.AuditData;

namespace BelbeVia.UI.ViewModel
{
	/// <summary>
	/// View model validating the indicators of compromise in a directory.
	/// </summary>
	public class IndicatorValidationsViewModel : UserViewModel
	{
		/// <summary>
		/// Command validating the indicators of compromise.
		/// </summary>
		public class ValidateIndicatorsViewModelCommand : UserViewModelCommand
		{
			/// <summary>
			/// Filled by ExecuteCommand and read by ExecuteCommandCompleted, which hands its items
			/// to the view model. The same list is kept and cleared on each later run rather than
			/// replaced.
			/// </summary>
			private List<IocValidationViewModel> results;

			public List<IocValidationViewModel> Results
			{
				get
				{
					return this.results;
				}
				set
				{
					if (value != this.results)
					{
						OnPropertyChanging("Results");
						this.results = value;
						OnPropertyChanged("Results");
					}
				}
			}

			/// <summary>
			/// Initializes a new instance of the ValidateIndicatorsViewModelCommand class.
			/// </summary>
			public ValidateIndicatorsViewModelCommand(UserViewModel viewModel)
				: base(viewModel)
			{
				this.IsManaged = false;
				this.RunAsynchronously = true;
			}

			/// <summary>
			/// Determines whether this instance can execute .
			/// </summary>
			/// <param name="parameter">The parameter.</param>
			/// <returns>
			/// 	<c>true</c> if this instance can execute the specified parameter; otherwise, <c>false</c>.
			/// </returns>
			public override bool CanExecute(object parameter)
			{
				IndicatorValidationsViewModel viewModel = this.ViewModel as IndicatorValidationsViewModel;

				// A view model of another type, or an empty location, disables the command before
				// any file system check is made.
				if ((viewModel == null) || string.IsNullOrEmpty(viewModel.IOCDirectoryLocation))
				{
					return false;
				}

				DirectoryInfo di = new DirectoryInfo(viewModel.IOCDirectoryLocation);

                // Validation needs a rooted path to an existing directory whose top level holds at
                // least one *.ioc file. For example, a folder holding only notes.txt fails, and so
                // does one with .ioc files only in subfolders. The checks short-circuit, so the
                // directory is listed only once it is known to exist.
                if (!Path.IsPathRooted(viewModel.IOCDirectoryLocation) ||
                    !Directory.Exists(viewModel.IOCDirectoryLocation) ||
					di.GetFileSystemInfos().Count() <= 0 ||
					di.GetFileSystemInfos("*.ioc", SearchOption.TopDirectoryOnly).Count() <= 0)
                {
                    return false;
                }

                return base.CanExecute(parameter);
			}

			/// <summary>
			/// Performs an application-defined task associated with deallocating or resetting resources.
			/// </summary>
			/// <param name="parameter">Parameter to use when executing.</param>
			protected override void ExecuteCommand(object parameter)
			{
				IndicatorValidationsViewModel viewModel = this.ViewModel as IndicatorValidationsViewModel;

                if (viewModel == null)
                {
                    return;
                }

				// A missing Manager or DataFactory throws. A missing directory, data utility or
				// script builder below just ends the run quietly and leaves Results untouched.
				if (viewModel.Manager == null || viewModel.Manager.DataFactory == null)
					throw new System.ApplicationException("Uninitialized Model encountered");

				IDataUtility dataUtility = viewModel.Manager.DataFactory.GetDataUtility();

				if (String.IsNullOrEmpty(viewModel.IOCDirectoryLocation) ||
					!Directory.Exists(viewModel.IOCDirectoryLocation) ||
					dataUtility == null)
				{
					return;
				}

				IScriptBuilder scriptBuilder = dataUtility.GetScriptBuilder();

                if (scriptBuilder == null)
                {
                    return;
                }

				viewModel.LoadingMessage = "Searching for valid search terms...";

				// In FollowUpIOC mode (an IOC report on the open session) the modules come from the
				// open session and replace any that were read from an audit location.
				if (viewModel.Mode == LoadConfigurationMode.FollowUpIOC)
				{
					if (viewModel.Manager.CurrentSession != null)
					{
						if (viewModel.Manager.CurrentSession.AuditInformation != null)
						{
							viewModel.AuditModules = viewModel.Manager.CurrentSession.AuditInformation.AuditModules;
						}
					}
				}

				// HasModuleInfo is set to true here and in ValidateIndicators and is never reset
				// by this class, so it stays true once any run has seen modules.
				if (viewModel.AuditModules != null && viewModel.AuditModules.Count > 0)
				{
					viewModel.HasModuleInfo = true;
				}

				// AuditModules is passed even when it is null or empty, for instance when no audit
				// location was given and the mode is not FollowUpIOC.
				List<IocValidationResult> results = scriptBuilder.GetIndicatorValidationResults(
					viewModel.IOCDirectoryLocation,
					viewModel.AuditModules,
					viewModel.mode);

				// With no results the previous Results list is emptied, so the completion
				// step shows an empty list.
				if (results == null || results.Count <= 0)
				{
					if (this.Results != null)
					{
						this.Results.Clear();
					}
					return;
				}

				if (this.Results != null)
				{
					this.Results.Clear();
				}
				else
				{
					this.Results = new List<IocValidationViewModel>();
				}

				// Each result is wrapped in an IocValidationViewModel, whose constructor already
				// works out its terms, issues and initial tick. LoadingMessage names each
				// indicator's location as it goes.
				foreach (IocValidationResult result in results)
				{
					viewModel.LoadingMessage = string.Format("Loading indicator: {0}", result.Location);
					this.Results.Add(new IocValidationViewModel(result));
				}
			}

			/// <summary>
			/// Executes command completed.
			/// </summary>
			protected override void ExecuteCommandCompleted()
			{
				IndicatorValidationsViewModel viewModel = this.ViewModel as IndicatorValidationsViewModel;

				if (viewModel != null)
				{
					viewModel.LoadingMessage = "Updating search terms...";

					// ValidationResults is created once and afterwards cleared and refilled, so a
					// view bound to the collection keeps the same instance across runs.
					if (viewModel.ValidationResults == null)
					{
						viewModel.ValidationResults = new ObservableCollection<IocValidationViewModel>();
					}
					else
					{
						viewModel.ValidationResults.Clear();
					}

					if (this.Results != null)
					{
						foreach (IocValidationViewModel result in this.Results)
						{
							// The subscription links each item's IsSelected changes to
							// ValidationResult_PropertyChanged, which recomputes HasSelection
							// whenever a row is ticked or unticked.
							result.PropertyChanged += viewModel.ValidationResult_PropertyChanged;
							viewModel.ValidationResults.Add(result);
						}
					}

					// Setting IsSelectAll to true ticks the valid items through
					// IsSelectAllChanged, but only when the value actually changes.
					// OnSelectionChanged is therefore called directly, so HasSelection is right
					// even when IsSelectAll was already true; new valid items start ticked anyway.
					viewModel.IsSelectAll = true;
					viewModel.OnSelectionChanged();
					viewModel.ValidationResultsCount = viewModel.ValidationResults.Count;
					viewModel.LoadingMessage = "Finished loading indicators";
					// Unitialized turns false only here, after a run completes, and a new IOC
					// directory sets it back to true.
					viewModel.Unitialized = false;
				}
			}
		}

		private string auditLocation;
		private LoadConfigurationMode mode;
		private bool unitialized = true;
		private SessionAuditModules auditModules;
		private string loadingMessage = "Choose a directory containing your Indicators of Compromise";
		private bool hasModuleInfo;
		private string iocDirectoryLocation;
		private bool hasSelection;
		/// <summary>
		/// Null is the indeterminate state of a three-state select-all, and IsSelectAllChanged
		/// leaves the ticks alone while it is null.
		/// </summary>
		private bool? isSelectAll = null;
		private object selectedItem;
		private bool hasSelectedItem;
		private ObservableCollection<IocValidationViewModel> validationResults;
		private int validationResultsCount;
		/// <summary>
		/// Created lazily by ValidateIndicatorsCommand, so one command and its Results list serve
		/// every run of this view model.
		/// </summary>
		private ValidateIndicatorsViewModelCommand validateIndicatorsCommand;

		/// <summary>
		/// Initializes a new instance of the IndicatorValidationsViewModel class.
		/// </summary>
		public IndicatorValidationsViewModel()
		{
		}

		/// <summary>
		/// Initializes a new instance of the IndicatorValidationsViewModel class.
		/// </summary>
		/// <param name="iocFolderLocation">Passed in iocFolderLocation to parse.</param>
		/// <param name="auditLocation">Passed in auditLocation to parse.</param>
		public IndicatorValidationsViewModel(string iocFolderLocation, string auditLocation)
		{
			// The IOC directory is set first, so its validation runs before any audit location is
			// known. Setting AuditLocation then validates again with that audit's modules if its
			// directory exists. A null argument equals the field's default, so its setter raises
			// no change and its handler does not run.
			this.IOCDirectoryLocation = iocFolderLocation;
			this.AuditLocation = auditLocation;
		}

		public string AuditLocation
		{
			get
			{
				return this.auditLocation;
			}
			set
			{
				if (value != this.auditLocation)
				{
					OnPropertyChanging("AuditLocation");
					this.auditLocation = value;
					OnPropertyChanged("AuditLocation");
				}
			}
		}

		public LoadConfigurationMode Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				if (value != this.mode)
				{
					OnPropertyChanging("Mode");
					this.mode = value;
					OnPropertyChanged("Mode");
				}
			}
		}

		public SessionAuditModules AuditModules
		{
			get
			{
				return this.auditModules;
			}
			set
			{
				if (value != this.auditModules)
				{
					OnPropertyChanging("AuditModules");
					this.auditModules = value;
					OnPropertyChanged("AuditModules");
				}
			}
		}

		/// <summary>
		/// Handles on audit location changed events specific to this instance.
		/// </summary>
		protected virtual void OnAuditLocationChanged()
		{
			// Manager and DataFactory are required even when the audit directory does not exist;
			// otherwise this throws. Validation reruns only for an existing audit directory when
			// an IOC directory is already chosen.
			if (this.Manager == null || this.Manager.DataFactory == null)
				throw new System.ApplicationException("Uninitialized Model encountered");

			if (Directory.Exists(AuditLocation))
			{
				if (!string.IsNullOrEmpty(this.IOCDirectoryLocation))
				{
					ValidateIndicators();
				}
			}
		}

		public bool HasModuleInfo
		{
			get
			{
				return this.hasModuleInfo;
			}
			set
			{
				if (value != this.hasModuleInfo)
				{
					OnPropertyChanging("HasModuleInfo");
					this.hasModuleInfo = value;
					OnPropertyChanged("HasModuleInfo");
				}
			}
		}

		public string IOCDirectoryLocation
		{
			get
			{
				return this.iocDirectoryLocation;
			}
			set
			{
				if (value != this.iocDirectoryLocation)
				{
					OnPropertyChanging("IOCDirectoryLocation");
					this.iocDirectoryLocation = value;
					OnPropertyChanged("IOCDirectoryLocation");
				}
			}
		}

		/// <summary>
		/// Handles on i o c directory location changed events specific to this instance.
		/// </summary>
		protected virtual void OnIOCDirectoryLocationChanged()
		{
			// Every new directory resets the view to its first prompt before validating. If
			// CanExecute then fails, for example because there are no .ioc files, the view stays
			// in that state and ValidationResults keeps the earlier items.
			this.Unitialized = true;
			this.LoadingMessage = "Choose a directory containing your Indicators of Compromise";
			ValidateIndicators();
		}

		private IAuditInformation GetAuditInformation()
		{
			// Returns null for an empty or missing audit directory. In that case
			// ValidateIndicators leaves AuditModules as it was, and the run uses whatever modules
			// it already holds.
			if (string.IsNullOrEmpty(this.AuditLocation) ||
				!Directory.Exists(this.AuditLocation))
			{
				return null;
			}

			Manager.DataFactory.GetAuditDataLoader();
			IAuditInformation info = Manager.DataFactory.GetAuditInformationFromAuditLocation(this.AuditLocation);
			return info;
		}

		private void ValidateIndicators()
		{
			// CanExecute is checked first, so audit information is only loaded when the IOC
			// directory is usable. Modules that are found replace AuditModules; when none are
			// found, the earlier value stays.
			if (this.ValidateIndicatorsCommand.CanExecute(null))
			{
				IAuditInformation info = GetAuditInformation();

				if (info != null &&
					info.AuditModules != null &&
					info.AuditModules.Count > 0)
				{
					this.HasModuleInfo = true;
					this.AuditModules = info.AuditModules;
				}

				this.ValidateIndicatorsCommand.Execute(null);
			}
		}

		public bool Unitialized
		{
			get
			{
				return this.unitialized;
			}
			set
			{
				if (value != this.unitialized)
				{
					OnPropertyChanging("Unitialized");
					this.unitialized = value;
					OnPropertyChanged("Unitialized");
				}
			}
		}

		public string LoadingMessage
		{
			get
			{
				return this.loadingMessage;
			}
			set
			{
				if (value != this.loadingMessage)
				{
					OnPropertyChanging("LoadingMessage");
					this.loadingMessage = value;
					OnPropertyChanged("LoadingMessage");
				}
			}
		}

		public bool HasSelection
		{
			get
			{
				return this.hasSelection;
			}
			set
			{
				if (value != this.hasSelection)
				{
					OnPropertyChanging("HasSelection");
					this.hasSelection = value;
					OnPropertyChanged("HasSelection");
				}
			}
		}

		/// <summary>
		/// HasSelection follows the ticks of the validated indicators: true while at least one
		/// valid indicator is ticked (those GetSelectedIndicators hands on). It is raised on every
		/// change of the ticks, so that a listener reads the new selection.
		/// </summary>
		private void OnSelectionChanged()
		{
			List<string> selected = this.GetSelectedIndicators();
			OnPropertyChanging("HasSelection");
			this.hasSelection = selected != null && selected.Count > 0;
			OnPropertyChanged("HasSelection");
		}

		private void ValidationResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only IsSelected changes matter, since other properties of an item do not affect the
			// selection.
			if (e.PropertyName == "IsSelected")
			{
				this.OnSelectionChanged();
			}
		}

		public bool? IsSelectAll
		{
			get
			{
				return this.isSelectAll;
			}
			set
			{
				if (value != this.isSelectAll)
				{
					OnPropertyChanging("IsSelectAll");
					this.isSelectAll = value;
					OnPropertyChanged("IsSelectAll");
				}
			}
		}

		public object SelectedItem
		{
			get
			{
				return this.selectedItem;
			}
			set
			{
				if (value != this.selectedItem)
				{
					OnPropertyChanging("SelectedItem");
					this.selectedItem = value;
					OnPropertyChanged("SelectedItem");
				}
			}
		}

		public bool HasSelectedItem
		{
			get
			{
				return this.hasSelectedItem;
			}
			set
			{
				if (value != this.hasSelectedItem)
				{
					OnPropertyChanging("HasSelectedItem");
					this.hasSelectedItem = value;
					OnPropertyChanged("HasSelectedItem");
				}
			}
		}

		private void SelectedItemChanged()
		{
			if (this.SelectedItem != null)
			{
				this.HasSelectedItem = true;
				return;
			}
			this.HasSelectedItem = false;
		}

		/// <summary>
		/// Handles on is select all changed events specific to this instance.
		/// </summary>
		private void IsSelectAllChanged()
		{
			// Null changes no ticks, while true or false is copied to the valid items only, so
			// invalid items keep their tick state. Each changed tick raises IsSelected, which
			// recomputes HasSelection through the subscription made when the results were loaded.
			if (this.IsSelectAll == null)
			{
				return;
			}

			if (this.ValidationResults != null && this.ValidationResults.Count > 0)
			{
				foreach (IocValidationViewModel validation in this.ValidationResults)
				{
					if (validation.IsValid)
					{
						validation.IsSelected = (this.IsSelectAll == null) ? false : (bool)this.IsSelectAll;
					}
				}
			}
		}

		public ObservableCollection<IocValidationViewModel> ValidationResults
		{
			get
			{
				return this.validationResults;
			}
			set
			{
				if (value != this.validationResults)
				{
					OnPropertyChanging("ValidationResults");
					this.validationResults = value;
					OnPropertyChanged("ValidationResults");
				}
			}
		}

		public int ValidationResultsCount
		{
			get
			{
				return this.validationResultsCount;
			}
			set
			{
				if (value != this.validationResultsCount)
				{
					OnPropertyChanging("ValidationResultsCount");
					this.validationResultsCount = value;
					OnPropertyChanged("ValidationResultsCount");
				}
			}
		}

		/// <summary>
		/// Responds to OnPropertyChanged events.
		/// </summary>
		/// <param name="property">Name of the property that has changed.</param>
		protected override void OnPropertyChanged(string property)
		{
			// The base notification is raised first, and then the change is routed to its handler.
			// The setters call this only when a value really changed, so each handler runs once
			// per actual change.
			base.OnPropertyChanged(property);

			switch (property)
			{
				case "IOCDirectoryLocation":
					OnIOCDirectoryLocationChanged();
					break;
				case "AuditLocation":
					OnAuditLocationChanged();
					break;
				case "IsSelectAll":
					IsSelectAllChanged();
					break;
				case "SelectedItem":
					SelectedItemChanged();
					break;
			}
		}

		public ValidateIndicatorsViewModelCommand ValidateIndicatorsCommand
		{
			get
			{
				if (this.validateIndicatorsCommand == null)
					this.validateIndicatorsCommand = new ValidateIndicatorsViewModelCommand(this);

				return this.validateIndicatorsCommand;
			}
		}

		/// <summary>
		/// Returns the Location of each ticked valid item, or null when there are no results at
		/// all. An empty list means results exist but none qualify, and OnSelectionChanged treats
		/// both cases as no selection.
		/// </summary>
		public List<string> GetSelectedIndicators()
		{
			if (this.ValidationResults == null || this.ValidationResults.Count <= 0)
			{
				return null;
			}

			List<string> selectedIndicators = new List<string>();

			foreach (IocValidationViewModel validation in this.ValidationResults)
			{
				if (validation.IsSelected && validation.Result != null && validation.IsValid)
				{
					selectedIndicators.Add(validation.Result.Location);
				}
			}

			return selectedIndicators;
		}

		/// <summary>
		/// Unites the supported and not-collected terms of every ticked valid item, skips
		/// unsupported terms and drops repeats by exact term text, in first-seen order. For
		/// example, A with supported x and y and not-collected z, plus B with supported y, yields
		/// x, y, z. Returns null when there are no results.
		/// </summary>
		public List<string> GetSelectedSearchTerms()
		{
			if (this.ValidationResults == null || this.ValidationResults.Count <= 0)
			{
				return null;
			}

			List<string> selectedSearchTerms = new List<string>();

			foreach (IocValidationViewModel validation in this.ValidationResults)
			{
				if (validation.IsSelected && validation.Result != null && validation.IsValid)
				{
					if (validation.SupportedTerms != null && validation.SupportedTerms.Count > 0)
					{
						foreach (IndicatorTerm supportedTerm in validation.SupportedTerms)
						{
							if (!selectedSearchTerms.Contains(supportedTerm.Term))
							{
								selectedSearchTerms.Add(supportedTerm.Term);
							}
						}
					}

					if (validation.NotCollectedTerms != null && validation.NotCollectedTerms.Count > 0)
					{
						foreach (IndicatorTerm notCollectedTerm in validation.NotCollectedTerms)
						{
							if (!selectedSearchTerms.Contains(notCollectedTerm.Term))
							{
								selectedSearchTerms.Add(notCollectedTerm.Term);
							}
						}
					}
				}
			}

			return selectedSearchTerms;
		}
	}
}
