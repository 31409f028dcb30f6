/*
 * Base view model for a node in the navigation tree. It holds display data, tree links (Parent,
 * Children, NavigationModel) and selection, expansion and pin state. It also works out from the
 * current session's audit modules whether the node's audit data loaded. InitializeNode drives that
 * work: InitializeIssues gathers module issues and sets the loading-problem flags and text,
 * OnIssuesChanged trims the issues to a short list, and InitializeContent, empty here, runs only
 * when some data is usable. Setters call OnPropertyChanging and OnPropertyChanged, whose overrides
 * dispatch by property name to change hooks, so a hook fires only for the exact string its setter
 * raises.
 */
using log4net;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using BelbeVia.Data.AuditData;
using System;

namespace BelbeVia.UI.ViewModel {
	public class NavigationNodeViewModel : UserViewModel, INavigationNodeViewModel {
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private bool isSpacer;
		private AuditType auditType;
		private AuditTypeContext auditTypeContext;
		private InvestigativeTipsViewModel investigativeTips;
		private string displayName;
		private string templateContext;
		private INavigationNodeViewModel parent;
		private NavigationViewModel navigationModel;
		private SortableObservableCollection<INavigationNodeViewModel> children;
		private bool isExpanded;
		private bool isSelected;
		private SelectNodeViewModelCommand selectNodeCommand;
		private bool hasLoadingProblems;
		/// <summary>
		/// Counts modules in the last InitializeIssues pass that had no issues and collected items.
		/// A value above zero lets InitializeNode load content even when loading problems were
		/// reported.
		/// </summary>
		private int hasNoLoadingProblemsCount;
		/// <summary>
		/// Counts modules in the last pass whose Issues list was non-null, including lists that are
		/// empty.
		/// </summary>
		private int hasLoadingProblemsCount;
		private string loadingProblemsTitle;
		private string loadingProblemsDescription;
		private bool hasIssues;
		private AuditIssues issues;
		private bool hasOverflowIssues;
		private AuditIssues topIssues;
		private int overflowIssuesCount;
		/// <summary>
		/// Set only after a full InitializeNode run. It stays false if InitializeIssues throws, so
		/// the next InitializeNode call tries again.
		/// </summary>
		protected bool initialized;
		/// <summary>
		/// Nodes start pinned, and UnpinPaneCommand toggles this value.
		/// </summary>
		private bool isPinned = true;
		private UnpinPaneViewModelCommand unpinPaneCommand;

		public NavigationNodeViewModel() : this(AuditType.Unknown) { }
		/// <summary>
		/// Children starts as an empty collection, so it is non-null unless someone assigns null to
		/// it.
		/// </summary>
		public NavigationNodeViewModel(AuditType auditType) {
			this.AuditType = auditType;
			this.Children = new SortableObservableCollection<INavigationNodeViewModel>();

			this.SupportsSessionInfoRequesting = true;
		}

		#region Properties
		public bool IsSpacer {
			get { return this.isSpacer; }
			set {
				if (value != this.isSpacer) {
					OnPropertyChanging("IsSpacer");
					this.isSpacer = value;
					OnPropertyChanged("IsSpacer");
				}
			}
		}

		public AuditType AuditType {
			get { return this.auditType; }
			set {
				if (value != this.auditType) {
					OnPropertyChanging("AuditType");
					this.auditType = value;
					OnPropertyChanged("AuditType");
				}
			}
		}

		public AuditTypeContext AuditTypeContext {
			get { return this.auditTypeContext; }
			set {
				// No equality guard: every set raises notifications, even for the same value.
				OnPropertyChanging("AuditTypeContext");
				this.auditTypeContext = value;
				OnPropertyChanged("AuditTypeContext");
			}
		}

		public InvestigativeTipsViewModel InvestigativeTips {
			get { return this.investigativeTips; }
			set {
				if (value != this.investigativeTips) {
					// The setter raises the name "InvestigativeNode", and OnPropertyChanged keys
					// OnInvestigativeTipsChanged on that same string. Both must change together,
					// or new tips models stop getting their ParentNode set.
					OnPropertyChanging("InvestigativeNode");
					this.investigativeTips = value;
					OnPropertyChanged("InvestigativeNode");
				}
			}
		}
		/// <summary>
		/// Links the new tips model back to this node. A null value leaves nothing to link.
		/// </summary>
		protected virtual void OnInvestigativeTipsChanged() {
			if (this.InvestigativeTips != null) {
				this.InvestigativeTips.ParentNode = this;
			}
		}

		public string DisplayName {
			get { return this.displayName; }
			set {
				if (value != this.displayName) {
					OnPropertyChanging("DisplayName");
					this.displayName = value;
					OnPropertyChanged("DisplayName");
				}
			}
		}
		/// <summary>
		/// Returns null while DisplayName is unset.
		/// </summary>
		public override string ToString() {
			return this.DisplayName;
		}

		public string TemplateContext {
			get { return this.templateContext; }
			set {
				if (value != this.templateContext) {
					OnPropertyChanging("TemplateContext");
					this.templateContext = value;
					OnPropertyChanged("TemplateContext");
				}
			}
		}

		public INavigationNodeViewModel Parent {
			get { return this.parent; }
			set {
				// No equality guard here either: assigning the same parent still raises both
				// notifications.
				OnPropertyChanging("Parent");
				this.parent = value;
				OnPropertyChanged("Parent");
			}
		}

		public NavigationViewModel NavigationModel {
			get { return this.navigationModel; }
			set {
				if (value != this.navigationModel) {
					OnPropertyChanging("NavigationModel");
					this.navigationModel = value;
					OnPropertyChanged("NavigationModel");
				}
			}
		}

		public SortableObservableCollection<INavigationNodeViewModel> Children {
			get { return this.children; }
			set {
				if (value != this.children) {
					OnPropertyChanging("Children");
					this.children = value;
					OnPropertyChanged("Children");
				}
			}
		}
		protected virtual void OnChildrenChanging() { }
		protected virtual void OnChildrenChanged() { }

		public bool IsExpanded {
			get { return this.isExpanded; }
			set {
				if (value != this.isExpanded) {
					OnPropertyChanging("IsExpanded");
					this.isExpanded = value;
					OnPropertyChanged("IsExpanded");
				}
			}
		}
		/// <summary>
		/// Walks up the Parent chain. The first call passes false, so the starting node keeps its
		/// own state, and each ancestor is called with true and expanded if it is collapsed. For a
		/// leaf C under B under A, the call expands B and A but not C.
		/// </summary>
		public void ExpandParents(bool isParent) {
			if (isParent && !this.IsExpanded) {
				this.IsExpanded = true;
			}

			if (this.Parent != null) {
				this.Parent.ExpandParents(true);
			}
		}

		public bool IsSelected {
			get { return this.isSelected; }
			set {
				if (value != this.isSelected) {
					OnPropertyChanging("IsSelected");
					this.isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}
		/// <summary>
		/// Acts only when the node becomes selected and has a NavigationModel. It makes this node
		/// the navigation's SelectedItem and, through the as cast, its SelectedInvestigativeStep,
		/// which is null for nodes that are not investigative. The inequality checks skip assigning
		/// values that are already current.
		/// </summary>
		public virtual void OnIsSelectedChanged() {
			if (this.NavigationModel != null && this.IsSelected) {
				INavigationNodeViewModel thisInvestigativeStep = this;
				var step = this as InvestigativeNodeViewModel;

				if (this.NavigationModel.SelectedItem != thisInvestigativeStep) {
					this.NavigationModel.SelectedItem = thisInvestigativeStep;
				}
				if (this.NavigationModel.SelectedInvestigativeStep != step) {
					this.NavigationModel.SelectedInvestigativeStep = step;
				}

				// Item-detail nodes get selected without opening their ancestors in the tree.
				if (!(this is ItemDetailsNodeViewModel)) {
					thisInvestigativeStep.ExpandParents(false);
				}
			}
		}

		public SelectNodeViewModelCommand SelectNodeCommand {
			get {
				// Created on first access and reused afterwards, so every binding shares one
				// command instance per node.
				if (this.selectNodeCommand == null) {
					this.selectNodeCommand = new SelectNodeViewModelCommand(this);
				}
				return this.selectNodeCommand;
			}
		}

		public bool HasLoadingProblems {
			get { return this.hasLoadingProblems; }
			set {
				if (value != this.hasLoadingProblems) {
					OnPropertyChanging("HasLoadingProblems");
					this.hasLoadingProblems = value;
					OnPropertyChanged("HasLoadingProblems");
				}
			}
		}
		public int HasNoLoadingProblemsCount {
			get { return this.hasNoLoadingProblemsCount; }
			set {
				if (value != this.hasNoLoadingProblemsCount) {
					OnPropertyChanging("HasNoLoadingProblemsCount");
					this.hasNoLoadingProblemsCount = value;
					OnPropertyChanged("HasNoLoadingProblemsCount");
				}
			}
		}
		public int HasLoadingProblemsCount {
			get { return this.hasLoadingProblemsCount; }
			set {
				if (value != this.hasLoadingProblemsCount) {
					OnPropertyChanging("HasLoadingProblems");
					this.hasLoadingProblemsCount = value;
					OnPropertyChanged("HasLoadingProblems");
				}
			}
		}
		public string LoadingProblemsTitle {
			get { return this.loadingProblemsTitle; }
			set {
				if (value != this.loadingProblemsTitle) {
					OnPropertyChanging("LoadingProblemsTitle");
					this.loadingProblemsTitle = value;
					OnPropertyChanged("LoadingProblemsTitle");
				}
			}
		}
		public string LoadingProblemsDescription {
			get { return this.loadingProblemsDescription; }
			set {
				if (value != this.loadingProblemsDescription) {
					OnPropertyChanging("LoadingProblemsDescription");
					this.loadingProblemsDescription = value;
					OnPropertyChanged("LoadingProblemsDescription");
				}
			}
		}

		/// <summary>
		/// No equality guard: every set raises notifications.
		/// </summary>
		public bool HasIssues {
			get { return this.hasIssues; }
			set {
				OnPropertyChanging("HasIssues");
				this.hasIssues = value;
				OnPropertyChanged("HasIssues");
			}
		}

		/// <summary>
		/// No equality guard: each assignment, even of the same list, runs OnIssuesChanged. Adding
		/// items to the list later raises nothing, which is why InitializeIssues calls
		/// OnIssuesChanged itself after filling the list.
		/// </summary>
		public AuditIssues Issues {
			get { return this.issues; }
			set {
				OnPropertyChanging("Issues");
				this.issues = value;
				OnPropertyChanged("Issues");
			}
		}
		public bool HasOverflowIssues {
			get { return this.hasOverflowIssues; }
			set {
				if (value != this.hasOverflowIssues) {
					OnPropertyChanging("HasOverflowIssues");
					this.hasOverflowIssues = value;
					OnPropertyChanged("HasOverflowIssues");
				}
			}
		}

		public AuditIssues TopIssues {
			get { return this.topIssues; }
			set {
				if (value != this.topIssues) {
					OnPropertyChanging("TopIssues");
					this.topIssues = value;
					OnPropertyChanged("TopIssues");
				}
			}
		}

		public int OverflowIssuesCount {
			get { return this.overflowIssuesCount; }
			set {
				if (value != this.overflowIssuesCount) {
					OnPropertyChanging("OverflowIssuesCount");
					this.overflowIssuesCount = value;
					OnPropertyChanged("OverflowIssuesCount");
				}
			}
		}

		/// <summary>
		/// Rebuilds the short list shown for Issues: up to NumberOfIssuesToShow entries, fatal
		/// issues first and then errors. Issues of any other level never enter the short list but
		/// still count toward the overflow.
		/// </summary>
		protected virtual void OnIssuesChanged() {
			// A null or empty issue list clears every derived value.
			if (this.Issues == null || this.Issues.Count <= 0) {
				this.TopIssues = new AuditIssues();
				this.HasIssues = false;
				this.HasOverflowIssues = false;
				this.OverflowIssuesCount = 0;
				return;
			}

			AuditIssues temporaryList = new AuditIssues();

			IEnumerable<AuditIssue> fatalIssues = this.Issues.Where(fatalIssue => fatalIssue.Level == AuditIssueLevel.Fatal);
			IEnumerable<AuditIssue> errorIssues = this.Issues.Where(errorIssue => errorIssue.Level == AuditIssueLevel.Error);
			int itensToShow = Properties.Settings.Default.NumberOfIssuesToShow;

			// Add the fatel errors first
			foreach (var fatalIssue in fatalIssues) {
				// The counter is tested before it is decremented, so a limit of 3 admits exactly
				// three issues. The values 3, 2 and 1 pass, and 0 breaks the loop, leaving the
				// counter at -1.
				if (itensToShow-- <= 0) break;
				temporaryList.Add(fatalIssue);
			}

			// Add the normal ones if we have space
			if (itensToShow > 0) {
				foreach (var normalIssue in errorIssues) {
					if (itensToShow-- <= 0) break;
					temporaryList.Add(normalIssue);
				}
			}

			// If we only have 1 more error to show, don't bother having an overflow method
			if (this.Issues.Count - temporaryList.Count == 1) {
				this.TopIssues = this.Issues;
			}
			else {
				this.TopIssues = temporaryList;
			}

			// Update the count
			this.OverflowIssuesCount = this.Issues.Count - this.TopIssues.Count;
			this.HasOverflowIssues = this.OverflowIssuesCount > 0;
			this.HasIssues = this.Issues.Count > 0;
		}

		/// <summary>
		/// Initializes the node to contain the correct problem reports.
		/// </summary>
		public void InitializeNode(bool refresh = false) {
			// Runs once unless refresh is true.
			if (this.initialized && !refresh) {
				return;
			}

			this.InitializeIssues();

			// If we only have loading problems we don't want to initialize
			if (this.HasNoLoadingProblemsCount > 0 || !this.HasLoadingProblems) {
				// Content loads when at least one module collected items without issues, or when
				// no loading problem was found. For example, one failing module plus one module
				// with 50 clean items still loads content.
				this.InitializeContent();
			}

			this.initialized = true;
		}

		/// <summary>
		/// True for a null list, an empty list, or a list whose modules all report zero audit
		/// items.
		/// </summary>
		protected static bool isModuleEmpty(List<SessionAuditModule> module) {
			bool result = true;
			if (module != null) {
				foreach (var sessionAuditModule in module) {
					if (sessionAuditModule.AuditItemsCount != 0) {
						result = false;
						break;
					}
				}
			}
			return result;

		}
		/// <summary>
		/// Rebuilds Issues, the two module counters and the loading-problem title, text and flag
		/// from the current session's audit modules for this node's AuditType.
		/// </summary>
		protected virtual void InitializeIssues() {
			// Initialize local variables
			this.Issues = new AuditIssues();
			this.HasLoadingProblemsCount = 0;
			this.HasNoLoadingProblemsCount = 0;
			this.HasLoadingProblems = false;

			// Run a series of basic null checks and abort if it fails
			if (this.Manager == null || this.Manager.CurrentSession == null || this.Manager.CurrentSession.AuditInformation == null || this.Manager.CurrentSession.AuditInformation.AuditModules == null) {
				// Throws before any generator lookup, leaving the counters and flags at their
				// reset values.
				throw new ApplicationException("Audit Information not available");
			}

			string auditGenerator = this.Manager.DataFactory.GetDataUtility().GetGeneratorFromType(this.AuditType);

			// With no generator for this audit type there is nothing to check. The node keeps an
			// empty issue list and no loading problem, so InitializeNode will load its content.
			if (string.IsNullOrEmpty(auditGenerator)) {
				return;
			}

			// Now we need to verify that the module exists and that our module is configured properly
			SessionAuditModules allModules = this.Manager.CurrentSession.AuditInformation.AuditModules;

			List<SessionAuditModule> sessionModules = null;
			if (allModules.ContainsKey(auditGenerator)) {
				sessionModules = allModules[auditGenerator];
			}
			
			// If a module wasn't configured we need to check to see if the same data was accessible from a different source.
			// We are checking all the methods by which each audit type traditionally gets this data, and hopefully someone will have gotten it.
			if (sessionModules == null || isModuleEmpty(sessionModules)) {
				// In the fallbacks below, a missing list is usually replaced by an alternate
				// source's list, and an empty list gets the alternate's modules appended. For
				// example, w32volumes with no list of its own takes the w32prefetch list.
				if (auditGenerator == "w32volumes" && allModules.ContainsKey("w32prefetch")) {
					if (sessionModules == null) {
						sessionModules = allModules["w32prefetch"];
					}
					else if (isModuleEmpty(sessionModules)) {
						sessionModules.AddRange(allModules["w32prefetch"]);
					}

				}
				else if (auditGenerator == "w32processes-memory") {
					// An API list, when present, replaces this generator's list whether it was
					// missing or empty. The handle list is used only when there is no API list.
					if (allModules.ContainsKey("w32processes-API")) {
						sessionModules = allModules["w32processes-API"];
					}
					else if (sessionModules == null && allModules.ContainsKey("w32processes-handle")) {
						sessionModules = allModules["w32processes-handle"];
					}
					else if (sessionModules != null && isModuleEmpty(sessionModules) && allModules.ContainsKey("w32processes-handle")) {
						sessionModules.AddRange(allModules["w32processes-handle"]);
					}
				}
				else if (auditGenerator == "w32apifiles") {
					if (allModules.ContainsKey("w32rawfiles")) {
						sessionModules = allModules["w32rawfiles"];
					}
					else if (sessionModules == null && allModules.ContainsKey("w32scripting-persistence")) {
						sessionModules = allModules["w32scripting-persistence"];
					}
					else if (sessionModules != null && isModuleEmpty(sessionModules) && allModules.ContainsKey("w32scripting-persistence")) {
						sessionModules.AddRange(allModules["w32scripting-persistence"]);
					}
				}
				else if (auditGenerator == "w32rawfiles") {
					if (allModules.ContainsKey("w32apifiles")) {
						sessionModules = allModules["w32apifiles"];
					}
					else if (allModules.ContainsKey("w32scripting-persistence") && sessionModules == null) {
						sessionModules = allModules["w32scripting-persistence"];
					}
					else if (sessionModules != null && isModuleEmpty(sessionModules) && allModules.ContainsKey("w32scripting-persistence")) {
						sessionModules.AddRange(allModules["w32scripting-persistence"]);
					}
				}
				else if (auditGenerator == "w32registryapi") {
					// The persistence check below is a separate if rather than an else. It
					// therefore also runs after the raw registry list is taken, and it appends the
					// persistence modules if that list is empty.
					if (allModules.ContainsKey("w32registryraw")) {
						sessionModules = allModules["w32registryraw"];
					}

					if (sessionModules == null && allModules.ContainsKey("w32scripting-persistence")) {
						sessionModules = allModules["w32scripting-persistence"];
					}
					else if (sessionModules != null && isModuleEmpty(sessionModules) && allModules.ContainsKey("w32scripting-persistence")) {
						sessionModules.AddRange(allModules["w32scripting-persistence"]);
					}
				}
				else if (auditGenerator == "w32registryraw") {
					if (allModules.ContainsKey("w32registryapi")) {
						sessionModules = allModules["w32registryapi"];
					}
					else if (sessionModules == null && allModules.ContainsKey("w32scripting-persistence")) {
						sessionModules = allModules["w32scripting-persistence"];
					}
					else if (sessionModules != null && isModuleEmpty(sessionModules) && allModules.ContainsKey("w32scripting-persistence")) {
						sessionModules.AddRange(allModules["w32scripting-persistence"]);
					}
				}
				else if (auditGenerator == "w32services") {
					// Services fall back only to the persistence modules, which replace a missing
					// or empty list.
					if (allModules.ContainsKey("w32scripting-persistence")) {
						sessionModules = allModules["w32scripting-persistence"];
					}
				}

			}

			// A null list here means neither this generator nor any fallback had modules, and the
			// node is reported as not configured.
			if (sessionModules != null) {
				long sessionItemCount = 0;
				bool moduleHasIssues = false;

				// Now for each session module, walk through and validate
				foreach (var sessionModule in sessionModules) {
					if (sessionModule.Issues != null) {
						this.Issues.AddRange(sessionModule.Issues);
						// HasLoadingProblemsCount and HasNoLoadingProblemsCount are reset at the
						// start of InitializeIssues, so a refresh starts from zero.
						HasLoadingProblemsCount++;
					}

					// Item counts add up across all modules, so a single module with data is
					// enough to avoid the no-data message.
					sessionItemCount += sessionModule.AuditItemsCount;
					moduleHasIssues = moduleHasIssues || sessionModule.HasIssues;
					
					// A module may have issues while its item count is still greater than 0.
					// Only modules without issues that collected items count as having no loading problems.

					if (!sessionModule.HasIssues && sessionModule.AuditItemsCount > 0) {
						HasNoLoadingProblemsCount++;
					}
				}

				// The issue message needs a non-empty issue list and at least one module flagged
				// HasIssues. If there are issues but no flagged module, the no-data check below
				// runs instead.
				if (this.Issues != null && this.Issues.Count > 0 && moduleHasIssues) {
					this.HasLoadingProblems = true;
					this.LoadingProblemsTitle = string.Format("Issues found for {0}", this.DisplayName);
					this.LoadingProblemsDescription =
						"The issues shown below were encountered while running this audit.  For this reason, Redline was unable to analyze the audit file.  " +
						"Clicking on the link below will open the Session Information dialog where you can verify your data collection was properly configured.";
				}

				else if (sessionItemCount <= 0) {
					this.HasLoadingProblems = true;
					this.LoadingProblemsTitle = string.Format("No data was collected for \"{0}\"", this.DisplayName);
					this.LoadingProblemsDescription =
						"The issues shown below were encountered while running this audit.  For this reason, Redline was unable to analyze the audit file.  " + 
						"Clicking on the link below will open the Session Information dialog where you can verify your data collection was properly configured.";
				}

			}
			else {
				this.HasLoadingProblems = true;
				this.LoadingProblemsTitle = string.Format("{0} was not configured to be collected", this.DisplayName);
				this.LoadingProblemsDescription =
					"This audit was not configured to be collected.  For this reason, there was no data for Redline to analyze.  " +
					"Clicking on the link below will open the Session Information dialog where you can review which audits were configured to collect data.";
			}

			// Now that the issues are initialized force them to initialize
			this.OnIssuesChanged();
		}

		/// <summary>
		/// Hook for subclasses to build their displayed data. InitializeNode calls it only after
		/// InitializeIssues, and only when some data is usable.
		/// </summary>
		protected virtual void InitializeContent() { }

		public bool IsPinned {
			get { return this.isPinned; }
			set {
				if (value != this.isPinned) {
					OnPropertyChanging("IsPinned");
					this.isPinned = value;
					OnPropertyChanged("IsPinned");
				}
			}
		}

		public UnpinPaneViewModelCommand UnpinPaneCommand {
			get {
				if (this.unpinPaneCommand == null) {
					this.unpinPaneCommand = new UnpinPaneViewModelCommand(this);
				}
				return this.unpinPaneCommand;
			}
		}
		#endregion
		#region Processing Methods
		/// <summary>
		/// Runs the Children changing hook before the field is replaced, so OnChildrenChanging
		/// still sees the old collection.
		/// </summary>
		protected override void OnPropertyChanging(string property) {
			switch (property) {
				case "Children":
					this.OnChildrenChanging();
					break;
			}
			base.OnPropertyChanging(property);
		}

		/// <summary>
		/// Dispatches by name before passing the name to the base class. Subclass overrides run
		/// their own hooks first and then call this method.
		/// </summary>
		protected override void OnPropertyChanged(string property) {
			switch (property) {
				case "IsSelected":
					this.OnIsSelectedChanged();
					break;
				case "Issues":
					this.OnIssuesChanged();
					break;
				case "Children":
					this.OnChildrenChanged();
					break;
				case "InvestigativeNode":
					this.OnInvestigativeTipsChanged();
					break;
			}
			base.OnPropertyChanged(property);
		}
		#endregion
		#region Commands
		public class SelectNodeViewModelCommand : UserViewModelCommand {
			public SelectNodeViewModelCommand(UserViewModel viewModel) : base(viewModel) {
				this.IsSilent = true;
				this.RunAsynchronously = false;
			}

			public override bool CanExecute(object parameter) {
				return base.CanExecute(parameter);
			}

			protected override void ExecuteCommand(object parameter) { }

			/// <summary>
			/// The work happens on completion rather than in ExecuteCommand. An investigative node
			/// with a BaseNode selects that base node instead of itself, and any other node selects
			/// itself.
			/// </summary>
			protected override void ExecuteCommandCompleted() {
				INavigationNodeViewModel viewModel = this.ViewModel as INavigationNodeViewModel;
				if (viewModel == null) {
					return;
				}

				InvestigativeNodeViewModel investigativeViewModel = viewModel as InvestigativeNodeViewModel;
				if (investigativeViewModel != null && investigativeViewModel.BaseNode != null) {
					investigativeViewModel.BaseNode.IsSelected = true;
				}
				else {
					viewModel.IsSelected = true;
				}
			}
		}
		public class UnpinPaneViewModelCommand : UserViewModelCommand {
			public UnpinPaneViewModelCommand(UserViewModel viewModel) : base(viewModel) {
				this.IsManaged = false;
				this.IsSilent = true;
				this.RunAsynchronously = false;
			}

			public override bool CanExecute(object parameter) {
				return base.CanExecute(parameter);
			}

			/// <summary>
			/// Flips the pin state on each run, and does nothing if the command's view model is not
			/// a navigation node.
			/// </summary>
			protected override void ExecuteCommand(object parameter) {
				NavigationNodeViewModel viewModel = this.ViewModel as NavigationNodeViewModel;
				if (viewModel == null) {
					return;
				}

				viewModel.IsPinned = !viewModel.IsPinned;
			}

			protected override void ExecuteCommandCompleted() {
			}
		}

		#endregion
	}
}
