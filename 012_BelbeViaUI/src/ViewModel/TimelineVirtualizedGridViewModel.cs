/*
 * Backs a virtualized timeline grid. It combines per-event-type visibility flags, time wrinkles,
 * time crunches and the selected unique usernames and processes into one filter spec, and lists
 * the alerts that are still visible under that filter. The flags are loaded from and saved back to
 * the field settings of a shared TimelineManager. Change handlers mirror that manager's wrinkle
 * and crunch collections into view-model collections. Property setters route through the
 * OnPropertyChanging and OnPropertyChanged overrides, which rebuild filters or recompute alerts.
 * Nested commands edit, commit and remove wrinkles and crunches by changing the shared
 * collections, and one command moves the grid to an alert's row.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using System.Data;
using Xceed.Wpf.DataGrid;
using System.Linq;
using System.Windows.Controls;
using System.Collections;
using Dispatcher = System.Windows.Threading.Dispatcher;
using System.Collections.Specialized;
using BelbeVia.UI.Commands;
using BelbeVia.Core;
using BelbeVia.Data;
namespace BelbeVia.UI.ViewModel {
	/// <summary>
	/// Adds timeline filtering on top of the cached grid base class. GetFilters appends this
	/// class's own specs to the base filter. The constructor loads flags, wrinkles, crunches and
	/// alerts from the application's timeline configuration.
	/// </summary>
	public class TimelineVirtualizedGridViewModel : CachedVirtualizedGridViewModel {
		// The tab indexes for the virtualized view
		public const int FieldsTabIndex = 0;
		/// <summary>
		/// Shown by Wrinkles_CollectionChanged whenever a wrinkle is added to the shared
		/// configuration, even if a view model for it already existed.
		/// </summary>
		public const int TimeWrinklesTabIndex = 1;
		/// <summary>
		/// Shown by CrunchDataPoints_CollectionChanged whenever a data point is added to the shared
		/// crunch configuration.
		/// </summary>
		public const int TimeCrunchesTabIndex = 2;
		public const int UsersTabIndex = 3;
		public const int ProcessesTabIndex = 4;
		/// <summary>
		/// Preselected during construction when at least one alert with an available event was
		/// loaded.
		/// </summary>
		public const int AlertsTabIndex = 5;

		private int selectedPageIndex;
		private TimelineManager timelineManager;
		private ObservableCollection<Alert> alerts;
		/// <summary>
		/// Number of alerts with an available event at start-up. OnCountLoaded subtracts the
		/// filtered alert count from it to say how many alerts are hidden.
		/// </summary>
		private int totalAlertsCount;
		private string alertsMessage;
		/// <summary>
		/// True from the changing notification to the changed notification of an event-type flag or
		/// of UpdateFilter, which spans the column-filter rebuild.
		/// </summary>
		private bool selectInProgress;
		private bool showAllUniqueUsernames;
		private bool hasUniqueUsernames;
		private ObservableCollection<UniqueFieldFilterViewModel> uniqueUsernames;
		private bool showAllUniqueProcesses;
		private ObservableCollection<UniqueFieldFilterViewModel> uniqueProcesses;
		private bool hasUniqueProcesses;
		/// <summary>
		/// True when no event-type flag is set. The toggle command passes this value on, so an
		/// all-clear state turns every flag on, and any other state turns every flag off.
		/// </summary>
		private bool areAllFieldFilteresCleared;
		/// <summary>
		/// Shared by the wrinkle edit command and the crunch edit command. Start is refused while
		/// it is true, so only one wrinkle or crunch can be in edit mode at a time.
		/// </summary>
		private bool isTimelineFilterEditing;
		private bool showFileCreated;
		private bool showFileAccessed;
		private bool showFileModified;
		private bool showFileChanged;
		private bool showFileFilenameCreated;
		private bool showFileFilenameAccessed;
		private bool showFileFilenameModified;
		private bool showFileFilenameChanged;
		private bool showPEInfoExportsTimestamp;
		private bool showPEInfoPETimestamp;
		private bool showProcStartTime;
		private bool showRegModified;
		private bool showEventGenTime;
		private bool showEventWriteTime;
		private bool showTaskNextRunTime;
		private bool showTaskMostRecentRunTime;
		private bool showTaskCreationTime;
		private bool showTaskTriggerBegin;
		private bool showTaskTriggerEnd;
		private bool showLastLogin;
		private bool showSystemDate;
		private bool showInstallDate;
		private bool showDhcpExpires;
		private bool showDhcpObtained;
		private bool showPortCreation;
		private bool showPrefetchLastRun;
		private bool showPrefetchCreated;
		private bool showVolumeCreation;
		private bool showRestoreCreated;
		private bool showRestoreDebug;
		private bool showUrlBookmark;
		private bool showUrlFirstVisit;
		private bool showUrlLastVisit;
		private bool showUrlLastVisitLocal;
		private bool showDownloadStart;
		private bool showDownloadEnd;
		private bool showDownloadAccessed;
		private bool showDownloadCache;
		private bool showDownloadChecked;
		private bool showDownloadModified;
		private bool showCookieCreation;
		private bool showCookieExpiration;
		private bool showCookieAccessed;
		private bool showCookieModified;
		private bool showFormCreation;
		private bool showFormFirstUsed;
		private bool showFormLastUsed;
		private bool showDnsExpiration;
		private bool showDnsSigned;
		private bool showDnsCreation;
		private bool showFileWriteAgentEvents;
		private bool showDnsLookupAgentEvents;
		private bool showRegKeyAgentEvents;
		private bool showAddressNotificationAgentEvents;
		private bool showNetworkAgentEvents;
		private bool showImageLoadAgentEvents;
		private bool showProcessLoadAgentEvents;
		private bool showDllLoadAgentEvents;
		private bool showProcessStartAgentEvents;
		private bool showProcessEndAgentEvents;
		private bool showProcessRunningAgentEvents;
		private bool showUrlMonitorAgentEvents;
		private bool showOtherAgentEvents;
		private bool showExDAlertAgentEvents;
		/// <summary>
		/// When true, OnFilterOptionChanged sets ColumnFilter to null, so no event-type restriction
		/// applies whatever the individual flags hold.
		/// </summary>
		private bool showAll;
		/// <summary>
		/// Event-type filter built by OnFilterOptionChanged. It is null when ShowAll is on.
		/// </summary>
		private IFilterSpec columnFilter;
		private ToggleFieldFilterViewModelCommand toggleFieldFilterSelectCommand;
		/// <summary>
		/// Holds either null or a wrinkle spec with at least one sub-filter, so GetFilters never
		/// adds an empty one.
		/// </summary>
		private IFilterSpec timeWrinkleFilter;
		private AddTimeWrinkleViewModelCommand addManualTimeWrinkleCommand;
		private AddTimeWrinkleViewModelCommand addTimeWrinkleCommand;
		private RemoveTimeWrinkleViewModelCommand removeTimeWrinkleCommand;
		private EditTimeWrinkleViewModelCommand editTimeWrinkleCommand;
		private EditTimeWrinkleViewModelCommand commitTimeWrinkledCommand;
		private EditTimeWrinkleViewModelCommand cancelTimeWrinkleCommand;
		/// <summary>
		/// Taken as returned from the manager's time crunch, so it may be null or empty.
		/// </summary>
		private IFilterSpec timeCrunchFilter;
		private AddTimeCrunchViewModelCommand addManualTimeCrunchCommand;
		private AddTimeCrunchViewModelCommand addTimeCrunchCommand;
		private RemoveTimeCrunchViewModelCommand removeTimeCrunchCommand;
		private EditTimeCrunchViewModelCommand editTimeCrunchCommand;
		private EditTimeCrunchViewModelCommand commitTimeCrunchdCommand;
		private EditTimeCrunchViewModelCommand cancelTimeCrunchCommand;
		/// <summary>
		/// Built lazily by the AuditTypeLookup getter and never rebuilt afterwards.
		/// </summary>
		private Dictionary<string, AuditType> auditTypeLookup;
		/// <summary>
		/// Gate checked first by OnFilterOptionChanged. While it is false, flag setters do not
		/// rebuild the column filter, so bulk updates can set every flag and then rebuild once.
		/// </summary>
		private bool updateFilter;
		private ShowSelectedUserCommand showSelectedUserOnlyCommand;
		private ShowSelectedProcessCommand showSelectedProcessOnlyCommand;
		private ShowSelectedParentProcessCommand showSelectedParentProcessOnlyCommand;
		private NavigateToAlertViewModelCommand navigateToAlertCommand;
		/// <summary>
		/// Replaced by a new collection in InitializeTimelineFilterConfiguration during
		/// construction, so this initial instance is short-lived.
		/// </summary>
		private ObservableCollection<ITimeWrinkleViewModel> timeWrinkleViewModels = new ObservableCollection<ITimeWrinkleViewModel>();
		private ObservableCollection<TimeCrunchDataPointViewModel> timeCrunchDataPointViewModels = new ObservableCollection<TimeCrunchDataPointViewModel>();
		/// <summary>
		/// One log4net logger for the class. It is named after the declaring type and shared by the
		/// nested commands.
		/// </summary>
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// All configuration loading runs from here. If UserViewModel.ApplicationManager gives no
		/// TimelineConfiguration, TimelineManager stays null and the field-configuration step and
		/// its fallback both throw, so construction fails with an exception.
		/// </summary>
		public TimelineVirtualizedGridViewModel()
			: base()
		{
			this.InitializeTimelineFilterConfiguration();
		}
		/// <summary>
		/// Appends the column, wrinkle, crunch, process and username filters to the Filters list of
		/// the spec the base returns, so they combine under that spec's own condition. Parts that
		/// are null are left out. If the base returns a spec that is not a ComplexFilterSpec, or
		/// one whose Filters list is null, it is returned unchanged and none of these filters
		/// apply.
		/// </summary>
		public override IFilterSpec GetFilters()
		{
			// The additions below go into this same object, not into a copy.
			IFilterSpec returnFilter = base.GetFilters();
			//get our base filter
			ComplexFilterSpec complexFilter = returnFilter as ComplexFilterSpec;
			//if we were able to convert the base filter to a complex spec
			if ((complexFilter != null) && (complexFilter.Filters != null)) {
				if (this.ColumnFilter != null) {
					//add the column filter
					complexFilter.Filters.Add(this.ColumnFilter);
				}
				if (this.TimeWrinkleFilter != null) {
					complexFilter.Filters.Add(this.TimeWrinkleFilter);
				}
				if (this.TimeCrunchFilter != null) {
					complexFilter.Filters.Add(this.TimeCrunchFilter);
				}
				// The process and username filters are rebuilt from the current selections on
				// every call; they are not cached.
				IFilterSpec processesFilter = this.GetUniqueProcessesFilter();
				if (processesFilter != null) {
					complexFilter.Filters.Add(processesFilter);
				}
				IFilterSpec usernamesFilter = this.GetUniqueUsernamesFilter();
				if (usernamesFilter != null) {
					complexFilter.Filters.Add(usernamesFilter);
				}
			}
			return returnFilter;
		}
		/// <summary>
		/// Tab index bound to the view. Code sets it to the tab constants when alerts, wrinkles or
		/// crunches appear.
		/// </summary>
		public int SelectedPageIndex { get {return this.@selectedPageIndex;} set{ int oldValue = this.selectedPageIndex;  if (value != oldValue) {this.OnPropertyChanging("SelectedPageIndex"); this.selectedPageIndex = value; this.OnPropertyChanged("SelectedPageIndex");}}}
		/// <summary>
		/// The setter raises OnPropertyChanging before it stores the value and OnPropertyChanged
		/// after. As a result the outgoing manager's collection handlers are detached before the
		/// new manager's are attached. Assigning the same reference again does nothing.
		/// </summary>
		public TimelineManager TimelineManager { get {return this.@timelineManager;} set{ TimelineManager oldValue = this.timelineManager;  if (!object.ReferenceEquals(value, oldValue)) {this.OnPropertyChanging("TimelineManager"); this.timelineManager = value; this.OnPropertyChanged("TimelineManager");}}}
		/// <summary>
		/// Removes the handlers only when the whole chain down to both the crunch data points and
		/// the wrinkle list exists. The crunch list is explicitly cast to
		/// ObservableCollection&lt;TimeCrunchDataPoint&gt;, so any other collection type there
		/// raises InvalidCastException.
		/// </summary>
		protected virtual void OnTimelineManagerChanging()
		{
			if ((this.TimelineManager == null) || (this.TimelineManager.TimeCrunch == null) || (this.TimelineManager.TimeCrunch.CrunchDataPoints == null) || (this.TimelineManager.TimeWrinkles == null) || (this.TimelineManager.TimeWrinkles.Wrinkles == null)) {
				return;
			}
			// Unsubscribe
			this.TimelineManager.TimeWrinkles.Wrinkles.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.@Wrinkles_CollectionChanged);
			((System.Collections.ObjectModel.ObservableCollection<TimeCrunchDataPoint>)(this.TimelineManager.TimeCrunch.CrunchDataPoints)).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.@CrunchDataPoints_CollectionChanged);
		}
		/// <summary>
		/// Counterpart of the unsubscribe step, run after the new manager is stored. It is what
		/// lets additions and removals in the shared configuration reach the wrinkle and crunch
		/// view-model lists and refresh their filters.
		/// </summary>
		protected virtual void OnTimelineManagerChanged()
		{
			if ((this.TimelineManager == null) || (this.TimelineManager.TimeCrunch == null) || (this.TimelineManager.TimeCrunch.CrunchDataPoints == null) || (this.TimelineManager.TimeWrinkles == null) || (this.TimelineManager.TimeWrinkles.Wrinkles == null)) {
				return;
			}
			// Subscribe
			this.TimelineManager.TimeWrinkles.Wrinkles.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.@Wrinkles_CollectionChanged);
			((System.Collections.ObjectModel.ObservableCollection<TimeCrunchDataPoint>)(this.TimelineManager.TimeCrunch.CrunchDataPoints)).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.@CrunchDataPoints_CollectionChanged);
		}
		/// <summary>
		/// Replaced as a whole at start-up and in OnCountLoaded, never edited in place. Bindings
		/// therefore see one property change per recompute.
		/// </summary>
		public ObservableCollection<Alert> Alerts { get {return this.@alerts;} set{ ObservableCollection<Alert> oldValue = this.alerts;  if (!object.ReferenceEquals(value, oldValue)) {this.OnPropertyChanging("Alerts"); this.alerts = value; this.OnPropertyChanged("Alerts");}}}
		/// <summary>
		/// Set once at start-up. OnCountLoaded only reads it.
		/// </summary>
		public int TotalAlertsCount { get {return this.@totalAlertsCount;} set{ int oldValue = this.totalAlertsCount;  if (value != oldValue) {this.OnPropertyChanging("TotalAlertsCount"); this.totalAlertsCount = value; this.OnPropertyChanged("TotalAlertsCount");}}}
		/// <summary>
		/// Null when every loaded alert is visible. Otherwise it holds a sentence giving how many
		/// alerts the filters hide.
		/// </summary>
		public string AlertsMessage { get {return this.@alertsMessage;} set{ string oldValue = this.alertsMessage;  if (value != oldValue) {this.OnPropertyChanging("AlertsMessage"); this.alertsMessage = value; this.OnPropertyChanged("AlertsMessage");}}}
		// 
		// Configuration                                                                                                                              
		// 
		[System.Diagnostics.DebuggerStepThrough] private void InitializeTimelineFilterConfiguration()
		{
			// Initialize filter selectors
			this.TimeWrinkleViewModels = new ObservableCollection<ITimeWrinkleViewModel>();
			// Together with the line above, this starts both lists empty. The steps below fill
			// them from the manager, then load the alerts.
			this.TimeCrunchDataPointViewModels = new ObservableCollection<TimeCrunchDataPointViewModel>();

			// Get a binding to the timeline manager
			if ((UserViewModel.ApplicationManager != null) && (UserViewModel.ApplicationManager.TimelineConfiguration != null))
			{
				// Assigning through the property also subscribes to the manager's wrinkle and
				// crunch collections, through OnTimelineManagerChanged.
				this.TimelineManager = UserViewModel.ApplicationManager.TimelineConfiguration;
			}

			// Update the UI with the values from the current configuration
			try {
				// Copies each persisted flag into its Show property while UpdateFilter is still
				// false, so no per-flag rebuild happens. The UpdateFilter = true at the end of
				// that method builds the column filter once and writes the flags back.
				this.UpdateFieldConfiguration();
			} catch (System.Exception ) {
				// If there was an error initializing the configuration, the configuration
				// file is probably corrupted, so use the Default configuration
				this.TimelineManager.UpdateFieldSettings(this.TimelineManager.DefaultFieldSettings);
				// Second attempt after the field settings are reset to DefaultFieldSettings. An
				// exception here is not caught and leaves the constructor.
				this.UpdateFieldConfiguration();
			}

			// Update the wrinkle view models with the values from the current time wrinkle configuration
			if ((this.TimelineManager == null) || (this.TimelineManager.TimeCrunch == null) || (this.TimelineManager.TimeCrunch.CrunchDataPoints == null) || (this.TimelineManager.TimeWrinkles == null) || (this.TimelineManager.TimeWrinkles.Wrinkles == null)) {
				// Without a complete wrinkle and crunch configuration the method stops here. In
				// that case no wrinkle or crunch view models are made, no alerts are loaded and
				// the alerts tab is not preselected.
				return;
			}

			// The wrinkle filter is computed directly from the manager, before the view-model list
			// is filled.
			this.UpdateTimeWrinkleFilter();
			foreach (TimeWrinkle wrinkle in this.TimelineManager.TimeWrinkles.Wrinkles) {
				ITimeWrinkleViewModel wrinkleViewModel;
				// A manual wrinkle gets the ManualTimeWrinkleViewModel. The edit command checks
				// that type's IsValidTimeString before a commit. Other wrinkles get the plain view
				// model.
				if (wrinkle.Manual) {
					wrinkleViewModel = new ManualTimeWrinkleViewModel();
				} else {
					wrinkleViewModel = new TimeWrinkleViewModel();
				}
				// The view model keeps a reference to the shared wrinkle object.
				// GetTimeWrinkleViewModelFromTimeWrinkle later relies on that reference for
				// lookups.
				wrinkleViewModel.TimeWrinkle = wrinkle;
				this.TimeWrinkleViewModels.Add(wrinkleViewModel);
			}

			// Update the time crunch viewmodels and filter with the values from the current time crunch configuration
			this.UpdateTimeCrunchFilter();
			foreach (TimeCrunchDataPoint dataPoint in this.TimelineManager.TimeCrunch.CrunchDataPoints) {
				// Start-up copies Field and TimeStamp into the view model in addition to the data
				// point. CrunchDataPoints_CollectionChanged sets only DataPoint for later
				// additions.
				TimeCrunchDataPointViewModel dataPointViewModel = new TimeCrunchDataPointViewModel();
				dataPointViewModel.DataPoint = dataPoint;
				dataPointViewModel.Field = dataPoint.Field;
				dataPointViewModel.TimeStamp = dataPoint.TimeStamp;
				this.TimeCrunchDataPointViewModels.Add(dataPointViewModel);
			}

			ObservableCollection<Alert> alerts = new ObservableCollection<Alert>();
			// IOC alerts are added first, then EXD alerts. Only alerts whose IsEventAvailable is
			// true are kept, so alerts without an event are left out of both the list and the
			// total.
			if ((Manager.CurrentSession.AuditInformation.IocAlerts != null) && (Manager.CurrentSession.AuditInformation.IocAlerts.Count > 0)) {
				foreach (Alert alert in Manager.CurrentSession.AuditInformation.IocAlerts) {
					if (alert.IsEventAvailable) {
						alerts.Add(alert);
					}
				}
			}
			if ((Manager.CurrentSession.AuditInformation.ExdAlerts != null) && (Manager.CurrentSession.AuditInformation.ExdAlerts.Count > 0)) {
				foreach (Alert alert in Manager.CurrentSession.AuditInformation.ExdAlerts) {
					if (alert.IsEventAvailable) {
						alerts.Add(alert);
					}
				}
			}
			// Example: four IOC alerts of which three have events, plus one EXD alert with an
			// event, give a list of four and a TotalAlertsCount of four, and the alerts tab is
			// selected.
			this.Alerts = alerts;
			this.TotalAlertsCount = alerts.Count;
			
			// With no alerts the page index keeps its current value.
			if (this.Alerts.Count > 0) {
				this.SelectedPageIndex = AlertsTabIndex;
			}
		}
		/// <summary>
		/// Reloads the unique username and process lists from the database before running the base
		/// refresh. Each reassignment of those lists raises OnFiltersChanged through
		/// OnPropertyChanged.
		/// </summary>
		public override void RefreshAnalysisDependencies()
		{
			this.PopulateUniqueFieldFilters();
			base.RefreshAnalysisDependencies();
		}
		#region "Standard Properties"
		/// <summary>
		/// Raised true and false by the property-change switches around each flag rebuild. The view
		/// can bind to it.
		/// </summary>
		public bool SelectInProgress { get {return this.@selectInProgress;} set{ bool oldValue = this.selectInProgress;  if (value != oldValue) {this.OnPropertyChanging("SelectInProgress"); this.selectInProgress = value; this.OnPropertyChanged("SelectInProgress");}}}
		/// <summary>
		/// Requests a deferred cache clear only when the invalidated audit type is one of the field
		/// types in AuditTypeLookup. Other audit types are ignored. The getter builds the lookup on
		/// first use, which needs TimelineManager.
		/// </summary>
		protected override void CacheManager_CacheInvalidated(object sender, CacheInvalidatedEventArgs args)
		{
			// The null test on AuditTypeLookup can only see a built map, because the getter
			// creates the map before it returns.
			bool validCache = this.AuditTypeLookup != null && this.AuditTypeLookup.ContainsValue(args.AuditType);
			if (validCache) {
				this.DeferredCacheClearRequested = true;
			}
		}
		#endregion
		#region "Unique Username Filter"
		
		/// <summary>
		/// The username filter is built only while this is true. When it is false,
		/// GetUniqueUsernamesFilter returns null and no username restriction applies.
		/// </summary>
		public bool ShowAllUniqueUsernames { get {return this.@showAllUniqueUsernames;} set{ bool oldValue = this.showAllUniqueUsernames;  if (value != oldValue) {this.OnPropertyChanging("ShowAllUniqueUsernames"); this.showAllUniqueUsernames = value; this.OnPropertyChanged("ShowAllUniqueUsernames");}}}
		/// <summary>
		/// Set after the lists are populated. It is true when the UniqueUsers query returned at
		/// least one row.
		/// </summary>
		public bool HasUniqueUsernames { get {return this.@hasUniqueUsernames;} set{ bool oldValue = this.hasUniqueUsernames;  if (value != oldValue) {this.OnPropertyChanging("HasUniqueUsernames"); this.hasUniqueUsernames = value; this.OnPropertyChanged("HasUniqueUsernames");}}}
		public ObservableCollection<UniqueFieldFilterViewModel> UniqueUsernames { get {return this.@uniqueUsernames;} set{ ObservableCollection<UniqueFieldFilterViewModel> oldValue = this.uniqueUsernames;  if (!object.ReferenceEquals(value, oldValue)) {this.OnPropertyChanging("UniqueUsernames"); this.uniqueUsernames = value; this.OnPropertyChanged("UniqueUsernames");}}}
		/// <summary>
		/// Returns an OR of equality tests on UniqueUsername, one per selected entry. For example,
		/// two selected users give UniqueUsername = first OR UniqueUsername = second. Returns null
		/// for a null or empty list, when the show flag is off, or when nothing is selected.
		/// </summary>
		private IFilterSpec GetUniqueUsernamesFilter()
		{
			if ((this.UniqueUsernames == null) || (this.UniqueUsernames.Count <= 0)) {
				//no usernames
				return null;
			}
			//if not showing all usernames then return null
			if (!this.ShowAllUniqueUsernames) {
				return null;
			}
			ComplexFilterSpec filter = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };
			// Each item is cast to UniqueUsernameFilterViewModel, so the list must hold only that
			// subtype or the loop throws InvalidCastException.
			foreach (UniqueUsernameFilterViewModel viewModel in this.UniqueUsernames) {
				if (viewModel.Selected) {
					filter.Filters.Add(new SimpleFilterSpec { FilterValue = viewModel.Username, FilterField = "UniqueUsername", FilterOperator = FilterOperator.Equal });
				}
			}
			// No selected entry leaves the OR empty, and returning null then keeps GetFilters from
			// adding an empty spec.
			if ((filter.Filters == null) || (filter.Filters.Count <= 0)) {
				return null;
			}
			return filter;
		}
		#endregion
		#region "Unique Process Filter"
		/// <summary>
		/// Like the username flag: the process filter is built only while this is true.
		/// </summary>
		public bool ShowAllUniqueProcesses { get {return this.@showAllUniqueProcesses;} set{ bool oldValue = this.showAllUniqueProcesses;  if (value != oldValue) {this.OnPropertyChanging("ShowAllUniqueProcesses"); this.showAllUniqueProcesses = value; this.OnPropertyChanged("ShowAllUniqueProcesses");}}}
		public ObservableCollection<UniqueFieldFilterViewModel> UniqueProcesses { get {return this.@uniqueProcesses;} set{ ObservableCollection<UniqueFieldFilterViewModel> oldValue = this.uniqueProcesses;  if (!object.ReferenceEquals(value, oldValue)) {this.OnPropertyChanging("UniqueProcesses"); this.uniqueProcesses = value; this.OnPropertyChanged("UniqueProcesses");}}}
		public bool HasUniqueProcesses { get {return this.@hasUniqueProcesses;} set{ bool oldValue = this.hasUniqueProcesses;  if (value != oldValue) {this.OnPropertyChanging("HasUniqueProcesses"); this.hasUniqueProcesses = value; this.OnPropertyChanged("HasUniqueProcesses");}}}
		/// <summary>
		/// Returns an OR of two tests per selected process, one on UniquePID1 and one on
		/// UniquePID2. A row therefore matches when the process appears as either the process or
		/// the parent. For example, selected PIDs 4 and 812 give four tests: UniquePID1 = 4,
		/// UniquePID2 = 4, UniquePID1 = 812 and UniquePID2 = 812.
		/// </summary>
		private IFilterSpec GetUniqueProcessesFilter()
		{
			if ((this.UniqueProcesses == null) || (this.UniqueProcesses.Count <= 0)) {
				//no Pids
				return null;
			}
			//if not showing all Pids then return null
			if (!this.ShowAllUniqueProcesses) {
				return null;
			}
			ComplexFilterSpec filter = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };
			// As in the username filter, each item must be a UniqueProcessesFilterViewModel or the
			// cast throws.
			foreach (UniqueProcessesFilterViewModel viewModel in this.UniqueProcesses) {
				if (viewModel.Selected) {
					filter.Filters.Add(new SimpleFilterSpec { FilterValue = viewModel.Pid, FilterField = "UniquePID1", FilterOperator = FilterOperator.Equal });
					filter.Filters.Add(new SimpleFilterSpec { FilterValue = viewModel.Pid, FilterField = "UniquePID2", FilterOperator = FilterOperator.Equal });
				}
			}
			// Returns null when no process is selected, so GetFilters skips it.
			if ((filter.Filters == null) || (filter.Filters.Count <= 0)) {
				return null;
			}
			return filter;
		}
		/// <summary>
		/// Does nothing unless the database exists and is open. Both lists are built in local
		/// collections and assigned to the properties only at the end, so bindings see each
		/// finished list in a single change.
		/// </summary>
		private void PopulateUniqueFieldFilters()
		{
			if ((this.Database == null) || (!this.Database.IsOpen)) {
				return;
			}
			ObservableCollection<UniqueFieldFilterViewModel> uniqueUsernames = new ObservableCollection<UniqueFieldFilterViewModel>();
			// COLLATE NOCASE makes the SQLite sort ignore case, so usernames that differ only in
			// case sort next to each other.
			string usernameQuery = "SELECT * FROM UniqueUsers ORDER BY Username COLLATE NOCASE ASC;";
			foreach (System.Data.DataRow row in this.Database.ExecuteQueryEnumerable(usernameQuery)) {
				// The as string cast yields null for DBNull or a non-string value, so empty
				// columns reach the view model as null.
				string username = row["Username"] as string;
				string sid = row["SID"] as string;
				string sidType = row["SidType"] as string;
				UniqueUsernameFilterViewModel viewModel = new UniqueUsernameFilterViewModel(username, sid, sidType);
				// Every entry reports selection changes to the same handler, which reruns the grid
				// filters.
				viewModel.SelectionUpdated += new System.EventHandler(@uniqueFieldFilter_SelectionUpdated);
				uniqueUsernames.Add(viewModel);
			}
			if (uniqueUsernames.Count > 0) {
				// Only the first entry in sort order starts selected. The others start with the
				// value the view model's constructor gives them.
				uniqueUsernames[0].Selected = true;
			}
			ObservableCollection<UniqueFieldFilterViewModel> uniqueProcesses = new ObservableCollection<UniqueFieldFilterViewModel>();
			// The LEFT OUTER JOINs keep processes that have no Processes or MRIScores match, and
			// such processes get a null Score. A PID that matches several rows in those tables
			// yields one entry per joined row.
			string processesQuery = "SELECT master.*, mri.Score " + System.Environment.NewLine + "\t\t\t\t\tFROM UniqueProcesses master " + System.Environment.NewLine + "\t\t\t\t\tLEFT OUTER JOIN Processes proc ON proc.PID = master.PID " + System.Environment.NewLine + "\t\t\t\t\tLEFT OUTER JOIN MRIScores mri on proc.ID = mri.ProcessID ORDER BY master.PID COLLATE NOCASE ASC;";
			foreach (System.Data.DataRow processRow in this.Database.ExecuteQueryEnumerable(processesQuery)) {
				// The as long? cast gives null when the column holds DBNull or a value not stored
				// as a 64-bit integer.
				long? pid = processRow["PID"] as long?;
				string path = processRow["Path"] as string;
				string processName = processRow["ProcessName"] as string;
				string arguments = processRow["Arguments"] as string;
				long? score = processRow["Score"] as long?;
				UniqueProcessesFilterViewModel processViewModel = new UniqueProcessesFilterViewModel(pid, processName, arguments, path, score);
				processViewModel.SelectionUpdated += new System.EventHandler(@uniqueFieldFilter_SelectionUpdated);
				uniqueProcesses.Add(processViewModel);
			}
			if (uniqueProcesses.Count > 0) {
				// As with usernames, only the lowest PID in sort order starts selected.
				uniqueProcesses[0].Selected = true;
			}
			// assign finalized collections to properties
			this.UniqueUsernames = uniqueUsernames;
			this.UniqueProcesses = uniqueProcesses;
			this.HasUniqueUsernames = uniqueUsernames.Count > 0;
			this.HasUniqueProcesses = uniqueProcesses.Count > 0;
		}
		/// <summary>
		/// Shared by every username and process entry. Any selection toggle reruns the grid
		/// filters, and GetFilters then rebuilds both unique filters.
		/// </summary>
		protected void uniqueFieldFilter_SelectionUpdated(object sender, System.EventArgs e)
		{
			this.OnFiltersChanged();
		}
		#endregion
		#region "Timeline field filter"
		/// <summary>
		/// Written on the UI dispatcher inside OnFilterOptionChanged and read by the toggle
		/// command.
		/// </summary>
		public bool AreAllFieldFiltersCleared { get {return this.@areAllFieldFilteresCleared;} set{ bool oldValue = this.areAllFieldFilteresCleared;  if (value != oldValue) {this.OnPropertyChanging("AreAllFieldFiltersCleared"); this.areAllFieldFilteresCleared = value; this.OnPropertyChanged("AreAllFieldFiltersCleared");}}}
		/// <summary>
		/// Set and cleared by the wrinkle and crunch edit commands. Their Start checks refuse to
		/// begin a second edit while it is true.
		/// </summary>
		public bool IsTimelineFilterEditing { get {return this.@isTimelineFilterEditing;} set{ bool oldValue = this.isTimelineFilterEditing;  if (value != oldValue) {this.OnPropertyChanging("IsTimelineFilterEditing"); this.isTimelineFilterEditing = value; this.OnPropertyChanged("IsTimelineFilterEditing");}}}
		/// <summary>
		/// Each Show flag enables one EventType value in OnFilterOptionChanged and mirrors one key
		/// in TimelineManager.FieldSettings. Setting a flag runs the property-change switches,
		/// which rebuild the column filter while UpdateFilter is true.
		/// </summary>
		public bool ShowFileCreated { get {return this.@showFileCreated;} set{ bool oldValue = this.showFileCreated;  if (value != oldValue) {this.OnPropertyChanging("ShowFileCreated"); this.showFileCreated = value; this.OnPropertyChanged("ShowFileCreated");}}}
		public bool ShowFileAccessed { get {return this.@showFileAccessed;} set{ bool oldValue = this.showFileAccessed;  if (value != oldValue) {this.OnPropertyChanging("ShowFileAccessed"); this.showFileAccessed = value; this.OnPropertyChanged("ShowFileAccessed");}}}
		public bool ShowFileModified { get {return this.@showFileModified;} set{ bool oldValue = this.showFileModified;  if (value != oldValue) {this.OnPropertyChanging("ShowFileModified"); this.showFileModified = value; this.OnPropertyChanged("ShowFileModified");}}}
		public bool ShowFileChanged { get {return this.@showFileChanged;} set{ bool oldValue = this.showFileChanged;  if (value != oldValue) {this.OnPropertyChanging("ShowFileChanged"); this.showFileChanged = value; this.OnPropertyChanged("ShowFileChanged");}}}
		public bool ShowFileFilenameCreated { get {return this.@showFileFilenameCreated;} set{ bool oldValue = this.showFileFilenameCreated;  if (value != oldValue) {this.OnPropertyChanging("ShowFileFilenameCreated"); this.showFileFilenameCreated = value; this.OnPropertyChanged("ShowFileFilenameCreated");}}}
		public bool ShowFileFilenameAccessed { get {return this.@showFileFilenameAccessed;} set{ bool oldValue = this.showFileFilenameAccessed;  if (value != oldValue) {this.OnPropertyChanging("ShowFileFilenameAccessed"); this.showFileFilenameAccessed = value; this.OnPropertyChanged("ShowFileFilenameAccessed");}}}
		public bool ShowFileFilenameModified { get {return this.@showFileFilenameModified;} set{ bool oldValue = this.showFileFilenameModified;  if (value != oldValue) {this.OnPropertyChanging("ShowFileFilenameModified"); this.showFileFilenameModified = value; this.OnPropertyChanged("ShowFileFilenameModified");}}}
		public bool ShowFileFilenameChanged { get {return this.@showFileFilenameChanged;} set{ bool oldValue = this.showFileFilenameChanged;  if (value != oldValue) {this.OnPropertyChanging("ShowFileFilenameChanged"); this.showFileFilenameChanged = value; this.OnPropertyChanged("ShowFileFilenameChanged");}}}
		public bool ShowPEInfoExportsTimestamp { get {return this.@showPEInfoExportsTimestamp;} set{ bool oldValue = this.showPEInfoExportsTimestamp;  if (value != oldValue) {this.OnPropertyChanging("ShowPEInfoExportsTimestamp"); this.showPEInfoExportsTimestamp = value; this.OnPropertyChanged("ShowPEInfoExportsTimestamp");}}}
		public bool ShowPEInfoPETimestamp { get {return this.@showPEInfoPETimestamp;} set{ bool oldValue = this.showPEInfoPETimestamp;  if (value != oldValue) {this.OnPropertyChanging("ShowPEInfoPETimestamp"); this.showPEInfoPETimestamp = value; this.OnPropertyChanged("ShowPEInfoPETimestamp");}}}
		public bool ShowProcStartTime { get {return this.@showProcStartTime;} set{ bool oldValue = this.showProcStartTime;  if (value != oldValue) {this.OnPropertyChanging("ShowProcStartTime"); this.showProcStartTime = value; this.OnPropertyChanged("ShowProcStartTime");}}}
		public bool ShowRegModified { get {return this.@showRegModified;} set{ bool oldValue = this.showRegModified;  if (value != oldValue) {this.OnPropertyChanging("ShowRegModified"); this.showRegModified = value; this.OnPropertyChanged("ShowRegModified");}}}
		public bool ShowEventGenTime { get {return this.@showEventGenTime;} set{ bool oldValue = this.showEventGenTime;  if (value != oldValue) {this.OnPropertyChanging("ShowEventGenTime"); this.showEventGenTime = value; this.OnPropertyChanged("ShowEventGenTime");}}}
		public bool ShowEventWriteTime { get {return this.@showEventWriteTime;} set{ bool oldValue = this.showEventWriteTime;  if (value != oldValue) {this.OnPropertyChanging("ShowEventWriteTime"); this.showEventWriteTime = value; this.OnPropertyChanged("ShowEventWriteTime");}}}
		/// <summary>
		/// Task flags map to Task/NextRunTime, Task/MostRecentRunTime, Task/CreationDate and the
		/// Trigger Begin and End keys. ShowTaskCreationTime uses the CreationDate key.
		/// </summary>
		public bool ShowTaskNextRunTime { get {return this.@showTaskNextRunTime;} set{ bool oldValue = this.showTaskNextRunTime;  if (value != oldValue) {this.OnPropertyChanging("ShowTaskNextRunTime"); this.showTaskNextRunTime = value; this.OnPropertyChanged("ShowTaskNextRunTime");}}}
		public bool ShowTaskMostRecentRunTime { get {return this.@showTaskMostRecentRunTime;} set{ bool oldValue = this.showTaskMostRecentRunTime;  if (value != oldValue) {this.OnPropertyChanging("ShowTaskMostRecentRunTime"); this.showTaskMostRecentRunTime = value; this.OnPropertyChanged("ShowTaskMostRecentRunTime");}}}
		public bool ShowTaskCreationTime { get {return this.@showTaskCreationTime;} set{ bool oldValue = this.showTaskCreationTime;  if (value != oldValue) {this.OnPropertyChanging("ShowTaskCreationTime"); this.showTaskCreationTime = value; this.OnPropertyChanged("ShowTaskCreationTime");}}}
		public bool ShowTaskTriggerBegin { get {return this.@showTaskTriggerBegin;} set{ bool oldValue = this.showTaskTriggerBegin;  if (value != oldValue) {this.OnPropertyChanging("ShowTaskTriggerBegin"); this.showTaskTriggerBegin = value; this.OnPropertyChanged("ShowTaskTriggerBegin");}}}
		public bool ShowTaskTriggerEnd { get {return this.@showTaskTriggerEnd;} set{ bool oldValue = this.showTaskTriggerEnd;  if (value != oldValue) {this.OnPropertyChanging("ShowTaskTriggerEnd"); this.showTaskTriggerEnd = value; this.OnPropertyChanged("ShowTaskTriggerEnd");}}}
		public bool ShowLastLogin { get {return this.@showLastLogin;} set{ bool oldValue = this.showLastLogin;  if (value != oldValue) {this.OnPropertyChanging("ShowLastLogin"); this.showLastLogin = value; this.OnPropertyChanged("ShowLastLogin");}}}
		public bool ShowSystemDate { get {return this.@showSystemDate;} set{ bool oldValue = this.showSystemDate;  if (value != oldValue) {this.OnPropertyChanging("ShowSystemDate"); this.showSystemDate = value; this.OnPropertyChanged("ShowSystemDate");}}}
		public bool ShowInstallDate { get {return this.@showInstallDate;} set{ bool oldValue = this.showInstallDate;  if (value != oldValue) {this.OnPropertyChanging("ShowInstallDate"); this.showInstallDate = value; this.OnPropertyChanged("ShowInstallDate");}}}
		public bool ShowDhcpExpires { get {return this.@showDhcpExpires;} set{ bool oldValue = this.showDhcpExpires;  if (value != oldValue) {this.OnPropertyChanging("ShowDhcpExpires"); this.showDhcpExpires = value; this.OnPropertyChanged("ShowDhcpExpires");}}}
		public bool ShowDhcpObtained { get {return this.@showDhcpObtained;} set{ bool oldValue = this.showDhcpObtained;  if (value != oldValue) {this.OnPropertyChanging("ShowDhcpObtained"); this.showDhcpObtained = value; this.OnPropertyChanged("ShowDhcpObtained");}}}
		public bool ShowPortCreation { get {return this.@showPortCreation;} set{ bool oldValue = this.showPortCreation;  if (value != oldValue) {this.OnPropertyChanging("ShowPortCreation"); this.showPortCreation = value; this.OnPropertyChanged("ShowPortCreation");}}}
		public bool ShowPrefetchLastRun { get {return this.@showPrefetchLastRun;} set{ bool oldValue = this.showPrefetchLastRun;  if (value != oldValue) {this.OnPropertyChanging("ShowPrefetchLastRun"); this.showPrefetchLastRun = value; this.OnPropertyChanged("ShowPrefetchLastRun");}}}
		public bool ShowPrefetchCreated { get {return this.@showPrefetchCreated;} set{ bool oldValue = this.showPrefetchCreated;  if (value != oldValue) {this.OnPropertyChanging("ShowPrefetchCreated"); this.showPrefetchCreated = value; this.OnPropertyChanged("ShowPrefetchCreated");}}}
		public bool ShowVolumeCreation { get {return this.@showVolumeCreation;} set{ bool oldValue = this.showVolumeCreation;  if (value != oldValue) {this.OnPropertyChanging("ShowVolumeCreation"); this.showVolumeCreation = value; this.OnPropertyChanged("ShowVolumeCreation");}}}
		public bool ShowRestoreCreated { get {return this.@showRestoreCreated;} set{ bool oldValue = this.showRestoreCreated;  if (value != oldValue) {this.OnPropertyChanging("ShowRestoreCreated"); this.showRestoreCreated = value; this.OnPropertyChanged("ShowRestoreCreated");}}}
		public bool ShowRestoreDebug { get {return this.@showRestoreDebug;} set{ bool oldValue = this.showRestoreDebug;  if (value != oldValue) {this.OnPropertyChanging("ShowRestoreDebug"); this.showRestoreDebug = value; this.OnPropertyChanged("ShowRestoreDebug");}}}
		public bool ShowUrlBookmark { get {return this.@showUrlBookmark;} set{ bool oldValue = this.showUrlBookmark;  if (value != oldValue) {this.OnPropertyChanging("ShowUrlBookmark"); this.showUrlBookmark = value; this.OnPropertyChanged("ShowUrlBookmark");}}}
		public bool ShowUrlFirstVisit { get {return this.@showUrlFirstVisit;} set{ bool oldValue = this.showUrlFirstVisit;  if (value != oldValue) {this.OnPropertyChanging("ShowUrlFirstVisit"); this.showUrlFirstVisit = value; this.OnPropertyChanged("ShowUrlFirstVisit");}}}
		public bool ShowUrlLastVisit { get {return this.@showUrlLastVisit;} set{ bool oldValue = this.showUrlLastVisit;  if (value != oldValue) {this.OnPropertyChanging("ShowUrlLastVisit"); this.showUrlLastVisit = value; this.OnPropertyChanged("ShowUrlLastVisit");}}}
		public bool ShowUrlLastVisitLocal { get {return this.@showUrlLastVisitLocal;} set{ bool oldValue = this.showUrlLastVisitLocal;  if (value != oldValue) {this.OnPropertyChanging("ShowUrlLastVisitLocal"); this.showUrlLastVisitLocal = value; this.OnPropertyChanged("ShowUrlLastVisitLocal");}}}
		public bool ShowDownloadStart { get {return this.@showDownloadStart;} set{ bool oldValue = this.showDownloadStart;  if (value != oldValue) {this.OnPropertyChanging("ShowDownloadStart"); this.showDownloadStart = value; this.OnPropertyChanged("ShowDownloadStart");}}}
		public bool ShowDownloadEnd { get {return this.@showDownloadEnd;} set{ bool oldValue = this.showDownloadEnd;  if (value != oldValue) {this.OnPropertyChanging("ShowDownloadEnd"); this.showDownloadEnd = value; this.OnPropertyChanged("ShowDownloadEnd");}}}
		public bool ShowDownloadAccessed { get {return this.@showDownloadAccessed;} set{ bool oldValue = this.showDownloadAccessed;  if (value != oldValue) {this.OnPropertyChanging("ShowDownloadAccessed"); this.showDownloadAccessed = value; this.OnPropertyChanged("ShowDownloadAccessed");}}}
		public bool ShowDownloadCache { get {return this.@showDownloadCache;} set{ bool oldValue = this.showDownloadCache;  if (value != oldValue) {this.OnPropertyChanging("ShowDownloadCache"); this.showDownloadCache = value; this.OnPropertyChanged("ShowDownloadCache");}}}
		public bool ShowDownloadChecked { get {return this.@showDownloadChecked;} set{ bool oldValue = this.showDownloadChecked;  if (value != oldValue) {this.OnPropertyChanging("ShowDownloadChecked"); this.showDownloadChecked = value; this.OnPropertyChanged("ShowDownloadChecked");}}}
		public bool ShowDownloadModified { get {return this.@showDownloadModified;} set{ bool oldValue = this.showDownloadModified;  if (value != oldValue) {this.OnPropertyChanging("ShowDownloadModified"); this.showDownloadModified = value; this.OnPropertyChanged("ShowDownloadModified");}}}
		public bool ShowCookieCreation { get {return this.@showCookieCreation;} set{ bool oldValue = this.showCookieCreation;  if (value != oldValue) {this.OnPropertyChanging("ShowCookieCreation"); this.showCookieCreation = value; this.OnPropertyChanged("ShowCookieCreation");}}}
		public bool ShowCookieExpiration { get {return this.@showCookieExpiration;} set{ bool oldValue = this.showCookieExpiration;  if (value != oldValue) {this.OnPropertyChanging("ShowCookieExpiration"); this.showCookieExpiration = value; this.OnPropertyChanged("ShowCookieExpiration");}}}
		public bool ShowCookieAccessed { get {return this.@showCookieAccessed;} set{ bool oldValue = this.showCookieAccessed;  if (value != oldValue) {this.OnPropertyChanging("ShowCookieAccessed"); this.showCookieAccessed = value; this.OnPropertyChanged("ShowCookieAccessed");}}}
		public bool ShowCookieModified { get {return this.@showCookieModified;} set{ bool oldValue = this.showCookieModified;  if (value != oldValue) {this.OnPropertyChanging("ShowCookieModified"); this.showCookieModified = value; this.OnPropertyChanged("ShowCookieModified");}}}
		public bool ShowFormCreation { get {return this.@showFormCreation;} set{ bool oldValue = this.showFormCreation;  if (value != oldValue) {this.OnPropertyChanging("ShowFormCreation"); this.showFormCreation = value; this.OnPropertyChanged("ShowFormCreation");}}}
		public bool ShowFormFirstUsed { get {return this.@showFormFirstUsed;} set{ bool oldValue = this.showFormFirstUsed;  if (value != oldValue) {this.OnPropertyChanging("ShowFormFirstUsed"); this.showFormFirstUsed = value; this.OnPropertyChanged("ShowFormFirstUsed");}}}
		public bool ShowFormLastUsed { get {return this.@showFormLastUsed;} set{ bool oldValue = this.showFormLastUsed;  if (value != oldValue) {this.OnPropertyChanging("ShowFormLastUsed"); this.showFormLastUsed = value; this.OnPropertyChanged("ShowFormLastUsed");}}}
		public bool ShowDnsExpiration { get {return this.@showDnsExpiration;} set{ bool oldValue = this.showDnsExpiration;  if (value != oldValue) {this.OnPropertyChanging("ShowDnsExpiration"); this.showDnsExpiration = value; this.OnPropertyChanged("ShowDnsExpiration");}}}
		public bool ShowDnsSigned { get {return this.@showDnsSigned;} set{ bool oldValue = this.showDnsSigned;  if (value != oldValue) {this.OnPropertyChanging("ShowDnsSigned"); this.showDnsSigned = value; this.OnPropertyChanged("ShowDnsSigned");}}}
		public bool ShowDnsCreation { get {return this.@showDnsCreation;} set{ bool oldValue = this.showDnsCreation;  if (value != oldValue) {this.OnPropertyChanging("ShowDnsCreation"); this.showDnsCreation = value; this.OnPropertyChanged("ShowDnsCreation");}}}
		public bool ShowFileWriteAgentEvents { get {return this.@showFileWriteAgentEvents;} set{ bool oldValue = this.showFileWriteAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowFileWriteAgentEvents"); this.showFileWriteAgentEvents = value; this.OnPropertyChanged("ShowFileWriteAgentEvents");}}}
		public bool ShowDnsLookupAgentEvents { get {return this.@showDnsLookupAgentEvents;} set{ bool oldValue = this.showDnsLookupAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowDnsLookupAgentEvents"); this.showDnsLookupAgentEvents = value; this.OnPropertyChanged("ShowDnsLookupAgentEvents");}}}
		public bool ShowRegKeyAgentEvents { get {return this.@showRegKeyAgentEvents;} set{ bool oldValue = this.showRegKeyAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowRegKeyAgentEvents"); this.showRegKeyAgentEvents = value; this.OnPropertyChanged("ShowRegKeyAgentEvents");}}}
		public bool ShowAddressNotificationAgentEvents { get {return this.@showAddressNotificationAgentEvents;} set{ bool oldValue = this.showAddressNotificationAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowAddressNotificationAgentEvents"); this.showAddressNotificationAgentEvents = value; this.OnPropertyChanged("ShowAddressNotificationAgentEvents");}}}
		public bool ShowNetworkAgentEvents { get {return this.@showNetworkAgentEvents;} set{ bool oldValue = this.showNetworkAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowNetworkAgentEvents"); this.showNetworkAgentEvents = value; this.OnPropertyChanged("ShowNetworkAgentEvents");}}}
		/// <summary>
		/// Maps to ImageLoadAgentEvent/Other/Generated. Process and DLL image loads have their own
		/// flags.
		/// </summary>
		public bool ShowImageLoadAgentEvents { get {return this.@showImageLoadAgentEvents;} set{ bool oldValue = this.showImageLoadAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowImageLoadAgentEvents"); this.showImageLoadAgentEvents = value; this.OnPropertyChanged("ShowImageLoadAgentEvents");}}}
		/// <summary>
		/// Maps to ImageLoadAgentEvent/Process/Generated.
		/// </summary>
		public bool ShowProcessLoadAgentEvents { get {return this.@showProcessLoadAgentEvents;} set{ bool oldValue = this.showProcessLoadAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowProcessLoadAgentEvents"); this.showProcessLoadAgentEvents = value; this.OnPropertyChanged("ShowProcessLoadAgentEvents");}}}
		/// <summary>
		/// Maps to ImageLoadAgentEvent/DLL/Generated.
		/// </summary>
		public bool ShowDllLoadAgentEvents { get {return this.@showDllLoadAgentEvents;} set{ bool oldValue = this.showDllLoadAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowDllLoadAgentEvents"); this.showDllLoadAgentEvents = value; this.OnPropertyChanged("ShowDllLoadAgentEvents");}}}
		public bool ShowProcessStartAgentEvents { get {return this.@showProcessStartAgentEvents;} set{ bool oldValue = this.showProcessStartAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowProcessStartAgentEvents"); this.showProcessStartAgentEvents = value; this.OnPropertyChanged("ShowProcessStartAgentEvents");}}}
		public bool ShowProcessEndAgentEvents { get {return this.@showProcessEndAgentEvents;} set{ bool oldValue = this.showProcessEndAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowProcessEndAgentEvents"); this.showProcessEndAgentEvents = value; this.OnPropertyChanged("ShowProcessEndAgentEvents");}}}
		public bool ShowProcessRunningAgentEvents { get {return this.@showProcessRunningAgentEvents;} set{ bool oldValue = this.showProcessRunningAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowProcessRunningAgentEvents"); this.showProcessRunningAgentEvents = value; this.OnPropertyChanged("ShowProcessRunningAgentEvents");}}}
		public bool ShowUrlMonitorAgentEvents { get {return this.@showUrlMonitorAgentEvents;} set{ bool oldValue = this.showUrlMonitorAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowUrlMonitorAgentEvents"); this.showUrlMonitorAgentEvents = value; this.OnPropertyChanged("ShowUrlMonitorAgentEvents");}}}
		public bool ShowOtherAgentEvents { get {return this.@showOtherAgentEvents;} set{ bool oldValue = this.showOtherAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowOtherAgentEvents"); this.showOtherAgentEvents = value; this.OnPropertyChanged("ShowOtherAgentEvents");}}}
		public bool ShowExDAlertAgentEvents { get {return this.@showExDAlertAgentEvents;} set{ bool oldValue = this.showExDAlertAgentEvents;  if (value != oldValue) {this.OnPropertyChanging("ShowExDAlertAgentEvents"); this.showExDAlertAgentEvents = value; this.OnPropertyChanged("ShowExDAlertAgentEvents");}}}
		/// <summary>
		/// Not touched by UpdateTimelineConfiguration or the field settings. It only decides
		/// whether ColumnFilter is dropped.
		/// </summary>
		public bool ShowAll { get {return this.@showAll;} set{ bool oldValue = this.showAll;  if (value != oldValue) {this.OnPropertyChanging("ShowAll"); this.showAll = value; this.OnPropertyChanged("ShowAll");}}}
		/// <summary>
		/// Assigning a different reference raises OnFiltersChanged from OnPropertyChanged.
		/// OnFilterOptionChanged assigns a new object on every rebuild unless ShowAll is on.
		/// </summary>
		public IFilterSpec ColumnFilter { get {return this.@columnFilter;} set{ IFilterSpec oldValue = this.columnFilter;  if (!object.ReferenceEquals(value, oldValue)) {this.OnPropertyChanging("ColumnFilter"); this.columnFilter = value; this.OnPropertyChanged("ColumnFilter");}}}
		/// <summary>
		/// Rebuilds ColumnFilter as an OR of EventType equality tests. For example, with only
		/// ShowFileCreated and ShowProcStartTime set, it matches EventType = File/Created OR
		/// EventType = Process/StartTime. It is skipped entirely while UpdateFilter is false.
		/// Afterwards it writes the flags back to the field settings.
		/// </summary>
		protected virtual void OnFilterOptionChanged()
		{
			if (!this.UpdateFilter) {
				return;
			}
			// A new flag behaves like the existing ones only if it has a property, an entry here,
			// entries in UpdateFieldConfiguration, RetrieveFieldConfiguration and
			// UpdateTimelineConfiguration, and cases in both property-change switches.
			ComplexFilterSpec complexFieldFilter = new ComplexFilterSpec { FilterCondition = FilterCondition.OR };
			if (this.ShowFileCreated) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/Created", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFileAccessed) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/Accessed", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFileModified) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/Modified", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFileChanged) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/Changed", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFileFilenameCreated) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/FilenameCreated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFileFilenameAccessed) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/FilenameAccessed", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFileFilenameModified) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/FilenameModified", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFileFilenameChanged) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/FilenameChanged", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowPEInfoExportsTimestamp) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/PEInfo/Exports/ExportsTimestamp", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowPEInfoPETimestamp) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "File/PEInfo/PETimestamp", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowProcStartTime) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Process/StartTime", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowRegModified) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Registry/Modified", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowEventGenTime) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "EventLog/GenTime", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowEventWriteTime) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "EventLog/WriteTime", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowTaskNextRunTime) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Task/NextRunTime", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowTaskMostRecentRunTime) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Task/MostRecentRunTime", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowTaskCreationTime) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Task/CreationDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowTaskTriggerBegin) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Task/Trigger/Begin", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowTaskTriggerEnd) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Task/Trigger/End", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowLastLogin) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "User/LastLogin", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowSystemDate) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "System/SystemDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowInstallDate) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "System/InstallDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDhcpExpires) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "System/NetworkInfo/DHCPLeaseExpires", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDhcpObtained) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "System/NetworkInfo/DHCPLeaseObtained", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowPortCreation) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Port/CreationTime", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowPrefetchLastRun) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Prefetch/LastRun", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowPrefetchCreated) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Prefetch/Created", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowVolumeCreation) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "Volume/CreationTime", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowRestoreCreated) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "SystemRestore/Created", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowRestoreDebug) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "SystemRestore/DebugInfoTimeStamp", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowUrlBookmark) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "URLHistory/FirstBookmarkDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowUrlFirstVisit) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "URLHistory/FirstVisitDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowUrlLastVisit) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "URLHistory/LastVisitDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowUrlLastVisitLocal) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "URLHistory/LastVisitDateLocal", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDownloadStart) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FileDownloadHistory/StartDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDownloadEnd) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FileDownloadHistory/EndDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDownloadAccessed) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FileDownloadHistory/LastAccessedDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDownloadCache) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FileDownloadHistory/LastCacheSynchDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDownloadChecked) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FileDownloadHistory/LastCheckedDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDownloadModified) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FileDownloadHistory/LastModifiedDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowCookieAccessed) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "CookieHistory/LastAccessedDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowCookieCreation) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "CookieHistory/CreationDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowCookieExpiration) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "CookieHistory/ExpirationDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowCookieModified) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "CookieHistory/LastModifiedDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFormCreation) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FormHistory/CreationDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFormFirstUsed) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FormHistory/FirstUsedDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFormLastUsed) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FormHistory/LastUsedDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDnsCreation) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "DnsEntry/RecordData/CreationDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDnsSigned) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "DnsEntry/RecordData/DateSigned", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDnsExpiration) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "DnsEntry/RecordData/ExpirationDate", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowFileWriteAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "FileWriteAgentEvent/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDnsLookupAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "DNSLookupAgentEvent/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowRegKeyAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "RegKeyAgentEvent/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowAddressNotificationAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "AddressNotificationAgentEvent/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowNetworkAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "NetworkAgentEvent/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			// The Process and DLL image-load tests come before the generic image-load test. Order
			// inside an OR does not change which rows match.
			if (this.ShowProcessLoadAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "ImageLoadAgentEvent/Process/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowDllLoadAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "ImageLoadAgentEvent/DLL/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowImageLoadAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "ImageLoadAgentEvent/Other/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowProcessStartAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "ProcessAgentEvent/Start/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowProcessEndAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "ProcessAgentEvent/End/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowProcessRunningAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "ProcessAgentEvent/Running/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowExDAlertAgentEvents) {
				//exploit alerts
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "ExploitAlert/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowUrlMonitorAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "UrlMonitorAgentEvent/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			if (this.ShowOtherAgentEvents) {
				complexFieldFilter.Filters.Add(new SimpleFilterSpec { FilterValue = "OtherAgentEvent/Generated", FilterField = "EventType", FilterOperator = FilterOperator.Equal });
			}
			// Invoke runs the update synchronously on the application's dispatcher, so the cleared
			// flag is set before ColumnFilter changes. It requires Application.Current. The flag
			// reflects the individual flags even when ShowAll is on.
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action) delegate { this.AreAllFieldFiltersCleared = (complexFieldFilter.Filters.Count == 0); });
			// There are three outcomes. ShowAll removes the event-type restriction. No selected
			// flag gives an EventType IS NULL test, so only rows without an event type pass rather
			// than every row. Otherwise the OR built above applies.
			if (this.ShowAll) {
				this.ColumnFilter = null;
			} else if ((complexFieldFilter.Filters == null) || (complexFieldFilter.Filters.Count <= 0)) {
				this.ColumnFilter = new SimpleFilterSpec { FilterField = "EventType", FilterOperator = FilterOperator.IsNull };
			} else {
				this.ColumnFilter = complexFieldFilter;
			}
			//save our current selections
			this.RetrieveFieldConfiguration();
		}
		/// <summary>
		/// Runs through OnPropertyChanged when CountLoaded is raised, and does nothing unless
		/// CountLoaded is true. It rebuilds Alerts from the alerts whose IDs occur in the cached
		/// result table for the current filters and sort.
		/// </summary>
		protected virtual void OnCountLoaded()
		{
			if (!this.CountLoaded) {
				return;
			}
			IFilterSpec filter = this.GetFilters();
			QueryParameter[] filterParameters;
			// Builds the same cache query the grid uses for the current base query, sort and
			// filters. FindOrCreateCachedQueryTable then returns the name of the table holding
			// those rows.
			string cacheQuery = QueryUtil.BuildCacheQuery(this.BaseQuery, this.Sort, filter, out filterParameters);
			string cachedTable = this.Database.FindOrCreateCachedQueryTable(cacheQuery, this.BaseQuery, this.Sort, filterParameters);
			ObservableCollection<Alert> alerts = new ObservableCollection<Alert>();
			// IOC alerts are matched by RawId and EXD alerts by SummaryId converted to text, the
			// two forms GetAlerts returns.
			HashSet<string> iocIDs = this.GetAlerts(cachedTable, AlertType.IOC);
			// Alerts are taken from the full session lists here, without the IsEventAvailable test
			// used at start-up.
			if ((Manager.CurrentSession.AuditInformation.IocAlerts != null) && (iocIDs.Count > 0)) {
				foreach (Alert alert in Manager.CurrentSession.AuditInformation.IocAlerts) {
					if (iocIDs.Contains(alert.RawId)) {
						alerts.Add(alert);
					}
				}
			}
			HashSet<string> exdIDs = this.GetAlerts(cachedTable, AlertType.XPL);
			if ((Manager.CurrentSession.AuditInformation.ExdAlerts != null) && (exdIDs.Count > 0)) {
				foreach (Alert alert in Manager.CurrentSession.AuditInformation.ExdAlerts) {
					if (exdIDs.Contains(alert.SummaryId.ToString())) {
						alerts.Add(alert);
					}
				}
			}
			// The new list replaces the old one in a single property change.
			this.Alerts = alerts;
			// Example: a TotalAlertsCount of 10 with 7 alerts in the cached table gives "3 alerts
			// are hidden due to applied filters.". Equal counts reset the message to null.
			if (this.TotalAlertsCount != alerts.Count) {
				this.AlertsMessage = string.Format("{0} alerts are hidden due to applied filters.", this.TotalAlertsCount - alerts.Count);
			} else {
				this.AlertsMessage = null;
			}
		}
		#endregion
		#region "Toggle Timeline Fields"
		/// <summary>
		/// Created on first access and reused afterwards, like the other command properties in this
		/// class.
		/// </summary>
		public ToggleFieldFilterViewModelCommand ToggleFieldFilterSelectCommand { get { if (this.toggleFieldFilterSelectCommand == null) {  this.toggleFieldFilterSelectCommand = new ToggleFieldFilterViewModelCommand(this); } return this.toggleFieldFilterSelectCommand; } }
		/// <summary>
		/// Sets every event-type flag to the same value with UpdateFilter off, so no per-flag
		/// rebuild happens. Turning UpdateFilter back on already triggers a rebuild through
		/// OnPropertyChanged, and the explicit call afterwards rebuilds the filter and saves the
		/// flags once more.
		/// </summary>
		protected void UpdateTimelineConfiguration(bool selected)
		{
			// If UpdateFilter was true, this assignment raises OnFilterOptionChanged, which
			// returns at once because the value is already false.
			this.UpdateFilter = false;
			this.ShowFileCreated = selected;
			this.ShowFileAccessed = selected;
			this.ShowFileModified = selected;
			this.ShowFileChanged = selected;
			this.ShowFileFilenameCreated = selected;
			this.ShowFileFilenameAccessed = selected;
			this.ShowFileFilenameModified = selected;
			this.ShowFileFilenameChanged = selected;
			this.ShowPEInfoExportsTimestamp = selected;
			this.ShowPEInfoPETimestamp = selected;
			this.ShowProcStartTime = selected;
			this.ShowRegModified = selected;
			this.ShowEventGenTime = selected;
			this.ShowEventWriteTime = selected;
			this.ShowTaskNextRunTime = selected;
			this.ShowTaskMostRecentRunTime = selected;
			this.ShowTaskCreationTime = selected;
			this.ShowTaskTriggerBegin = selected;
			this.ShowTaskTriggerEnd = selected;
			this.ShowLastLogin = selected;
			this.ShowSystemDate = selected;
			this.ShowInstallDate = selected;
			this.ShowDhcpExpires = selected;
			this.ShowDhcpObtained = selected;
			this.ShowPortCreation = selected;
			this.ShowPrefetchLastRun = selected;
			this.ShowPrefetchCreated = selected;
			this.ShowVolumeCreation = selected;
			this.ShowRestoreCreated = selected;
			this.ShowRestoreDebug = selected;
			this.ShowUrlBookmark = selected;
			this.ShowUrlFirstVisit = selected;
			this.ShowUrlLastVisit = selected;
			this.ShowUrlLastVisitLocal = selected;
			this.ShowDownloadStart = selected;
			this.ShowDownloadEnd = selected;
			this.ShowDownloadAccessed = selected;
			this.ShowDownloadCache = selected;
			this.ShowDownloadChecked = selected;
			this.ShowDownloadModified = selected;
			this.ShowCookieAccessed = selected;
			this.ShowCookieCreation = selected;
			this.ShowCookieExpiration = selected;
			this.ShowCookieModified = selected;
			this.ShowFormCreation = selected;
			this.ShowFormFirstUsed = selected;
			this.ShowFormLastUsed = selected;
			this.ShowDnsCreation = selected;
			this.ShowDnsSigned = selected;
			this.ShowDnsExpiration = selected;
			this.ShowFileWriteAgentEvents = selected;
			this.ShowDnsLookupAgentEvents = selected;
			this.ShowRegKeyAgentEvents = selected;
			this.ShowAddressNotificationAgentEvents = selected;
			this.ShowNetworkAgentEvents = selected;
			this.ShowImageLoadAgentEvents = selected;
			this.ShowProcessLoadAgentEvents = selected;
			this.ShowDllLoadAgentEvents = selected;
			this.ShowProcessStartAgentEvents = selected;
			this.ShowProcessEndAgentEvents = selected;
			this.ShowProcessRunningAgentEvents = selected;
			this.ShowExDAlertAgentEvents = selected;
			this.ShowUrlMonitorAgentEvents = selected;
			this.ShowOtherAgentEvents = selected;
			// This change from false to true runs OnFilterOptionChanged through the UpdateFilter
			// case of OnPropertyChanged.
			this.UpdateFilter = true;
			this.OnFilterOptionChanged();
		}
		#endregion
		#region "Time Wrinkle Filter"
		/// <summary>
		/// Read by GetFilters. Only UpdateTimeWrinkleFilter assigns it.
		/// </summary>
		public IFilterSpec TimeWrinkleFilter { get {return this.@timeWrinkleFilter;} set{ IFilterSpec oldValue = this.timeWrinkleFilter;  if (!object.ReferenceEquals(value, oldValue)) {this.OnPropertyChanging("TimeWrinkleFilter"); this.timeWrinkleFilter = value; this.OnPropertyChanged("TimeWrinkleFilter");}}}
		/// <summary>
		/// Stores null rather than an empty spec when the wrinkle set yields no sub-filters, so
		/// GetFilters adds nothing. A null manager or wrinkle set also resets the filter to null.
		/// </summary>
		protected virtual void UpdateTimeWrinkleFilter()
		{
			ComplexFilterSpec filterSpec = null;
			if ((this.TimelineManager != null) && (this.TimelineManager.TimeWrinkles != null)) {
				filterSpec = this.TimelineManager.TimeWrinkles.GetTimeWrinkleFilter();
				if ((filterSpec == null) || (filterSpec.Filters == null) || (filterSpec.Filters.Count <= 0)) {
					filterSpec = null;
				}
			}
			this.TimeWrinkleFilter = filterSpec;
		}
		/// <summary>
		/// Raised for a view model created for a newly added wrinkle, and by the edit command
		/// whenever a Start step completes.
		/// </summary>
		public event System.EventHandler<EventArgs<ITimeWrinkleViewModel>> TimeWrinkleViewModelAdded;
		/// <summary>
		/// Copies the delegate to a local before the null check, so a subscriber removed between
		/// the check and the call cannot cause a null invocation.
		/// </summary>
		public virtual void OnTimeWrinkleViewModelAdded(ITimeWrinkleViewModel model)
		{
			System.EventHandler<EventArgs<ITimeWrinkleViewModel>> handler = this.TimeWrinkleViewModelAdded;
			if (handler != null) {
				handler(this, new EventArgs<ITimeWrinkleViewModel>(model));
			}
		}
		public ObservableCollection<ITimeWrinkleViewModel> TimeWrinkleViewModels { get {return this.@timeWrinkleViewModels;} set{ ObservableCollection<ITimeWrinkleViewModel> oldValue = this.timeWrinkleViewModels;  if (!object.ReferenceEquals(value, oldValue)) {this.OnPropertyChanging("TimeWrinkleViewModels"); this.timeWrinkleViewModels = value; this.OnPropertyChanged("TimeWrinkleViewModels");}}}
		/// <summary>
		/// Detaches TimeWrinkleViewModels_CollectionChanged from the current list, if there is one.
		/// </summary>
		protected virtual void OnTimeWrinkleViewModelsChanging()
		{
			// Unsubscribe
			if (this.TimeWrinkleViewModels != null) {
				this.TimeWrinkleViewModels.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.@TimeWrinkleViewModels_CollectionChanged);
			}
		}
		protected virtual void OnTimeWrinkleViewModelsChanged()
		{
			// Subscribe
			if (this.TimeWrinkleViewModels != null) {
				this.TimeWrinkleViewModels.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.@TimeWrinkleViewModels_CollectionChanged);
			}
		}
		/// <summary>
		/// Matches by reference, not by value equality, and returns null when no view model wraps
		/// the wrinkle. The loop does not stop at a match, so if two view models wrap the same
		/// wrinkle the later one is returned.
		/// </summary>
		private ITimeWrinkleViewModel GetTimeWrinkleViewModelFromTimeWrinkle(TimeWrinkle timeWrinkle)
		{
			ITimeWrinkleViewModel foundModel = null;
			if ((this.TimeWrinkleViewModels != null) && (this.TimeWrinkleViewModels.Count > 0)) {
				foreach (ITimeWrinkleViewModel model in this.TimeWrinkleViewModels) {
					if (object.ReferenceEquals(model.TimeWrinkle, timeWrinkle)) {
						foundModel = model;
					}
				}
			}
			return foundModel;
		}
		private void TimeWrinkleViewModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
		}
		/// <summary>
		/// Keeps TimeWrinkleViewModels in step with the shared wrinkle list. Only Add and Remove
		/// are handled, and only the first item of each batch; other actions just refresh the
		/// filter. An early return on an empty batch or a non-wrinkle item also skips the refresh.
		/// </summary>
		private void Wrinkles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add) {
				if ((e.NewItems == null) || (e.NewItems.Count <= 0)) {
					return;
				}
				TimeWrinkle wrinkle = e.NewItems[0] as TimeWrinkle;
				if (wrinkle == null) {
					return;
				}
				// A view model may already exist, for instance when the edit command commits a new
				// wrinkle and adds it to the configuration. In that case no second view model is
				// made and no Added event is raised.
				ITimeWrinkleViewModel wrinkleModel = this.GetTimeWrinkleViewModelFromTimeWrinkle(wrinkle);
				if (wrinkleModel == null) {
					if (wrinkle.Manual) {
						wrinkleModel = new ManualTimeWrinkleViewModel { TimeWrinkle = wrinkle };
					} else {
						wrinkleModel = new TimeWrinkleViewModel { TimeWrinkle = wrinkle };
					}
					this.TimeWrinkleViewModels.Add(wrinkleModel);
					this.OnTimeWrinkleViewModelAdded(wrinkleModel);
				}
				// The wrinkles tab is shown even when the view model already existed.
				this.SelectedPageIndex = TimeWrinklesTabIndex;
			} else if (e.Action == NotifyCollectionChangedAction.Remove) {
				if ((e.OldItems == null) || (e.OldItems.Count <= 0)) {
					return;
				}
				TimeWrinkle wrinkle = e.OldItems[0] as TimeWrinkle;
				if (wrinkle == null) {
					return;
				}
				// A removed wrinkle that no view model wraps leaves the list unchanged, but the
				// filter is still refreshed.
				ITimeWrinkleViewModel wrinkleModel = this.GetTimeWrinkleViewModelFromTimeWrinkle(wrinkle);
				if (wrinkleModel != null) {
					this.TimeWrinkleViewModels.Remove(wrinkleModel);
				}
			}
			// Runs after both Add and Remove, and after any other action, so the grid filter
			// follows the configuration.
			this.UpdateTimeWrinkleFilter();
		}
		#region "Commands"
		/// <summary>
		/// ZeroOrOne lets this command run with no selected row. AddTimeWrinkleCommand leaves the
		/// mode at its default. Both read their time from the EventTimestamp field.
		/// </summary>
		public AddTimeWrinkleViewModelCommand AddManualTimeWrinkleCommand { get { if (this.addManualTimeWrinkleCommand == null) {  this.addManualTimeWrinkleCommand = new AddTimeWrinkleViewModelCommand(this) { FieldName = "EventTimestamp", SelectedItemsMode = BelbeVia.UI.Commands.SelectedItemsUserViewModelCommand.SelectedItemsCommandMode.ZeroOrOne }; } return this.addManualTimeWrinkleCommand; } }
		
		public AddTimeWrinkleViewModelCommand AddTimeWrinkleCommand { get { if (this.addTimeWrinkleCommand == null) {  this.addTimeWrinkleCommand = new AddTimeWrinkleViewModelCommand(this) { FieldName = "EventTimestamp" }; } return this.addTimeWrinkleCommand; } }
		
		public RemoveTimeWrinkleViewModelCommand RemoveTimeWrinkleCommand { get { if (this.removeTimeWrinkleCommand == null) {  this.removeTimeWrinkleCommand = new RemoveTimeWrinkleViewModelCommand(this); } return this.removeTimeWrinkleCommand; } }
		
		/// <summary>
		/// Three instances of the same command class differ only in Mode: Start here, Commit and
		/// Cancel in the next two properties.
		/// </summary>
		public EditTimeWrinkleViewModelCommand EditTimeWrinkleCommand { get { if (this.editTimeWrinkleCommand == null) {  this.editTimeWrinkleCommand = new EditTimeWrinkleViewModelCommand(this) { Mode = EditMode.Start }; } return this.editTimeWrinkleCommand; } }
		
		public EditTimeWrinkleViewModelCommand CommitTimeWrinkleCommand { get { if (this.commitTimeWrinkledCommand == null) {  this.commitTimeWrinkledCommand = new EditTimeWrinkleViewModelCommand(this) { Mode = EditMode.Commit }; } return this.commitTimeWrinkledCommand; } }
		
		public EditTimeWrinkleViewModelCommand CancelTimeWrinkleCommand { get { if (this.cancelTimeWrinkleCommand == null) {  this.cancelTimeWrinkleCommand = new EditTimeWrinkleViewModelCommand(this) { Mode = EditMode.Cancel }; } return this.cancelTimeWrinkleCommand; } }
		
		#endregion
		#endregion
		#region "Time Crunch Filter"
		
		/// <summary>
		/// Read by GetFilters. Only UpdateTimeCrunchFilter assigns it.
		/// </summary>
		public IFilterSpec TimeCrunchFilter { get {return this.@timeCrunchFilter;} set{ IFilterSpec oldValue = this.timeCrunchFilter;  if (!object.ReferenceEquals(value, oldValue)) {this.OnPropertyChanging("TimeCrunchFilter"); this.timeCrunchFilter = value; this.OnPropertyChanged("TimeCrunchFilter");}}}
		
		/// <summary>
		/// When the manager or its crunch is null, this leaves the current filter in place, whereas
		/// the wrinkle version resets to null. Otherwise it stores whatever GetTimeCrunchFilter
		/// returns.
		/// </summary>
		protected virtual void UpdateTimeCrunchFilter()
		{
			if ((this.TimelineManager != null) && (this.TimelineManager.TimeCrunch != null)) {
				this.TimeCrunchFilter = this.TimelineManager.TimeCrunch.GetTimeCrunchFilter();
			}
		}
		public event System.EventHandler<EventArgs<TimeCrunchDataPointViewModel>> TimeCrunchDataPointViewModelAdded;
		/// <summary>
		/// Same local-copy pattern as the wrinkle event, for crunch data point view models.
		/// </summary>
		public virtual void OnTimeCrunchDataPointViewModelAdded(TimeCrunchDataPointViewModel model)
		{
			System.EventHandler<EventArgs<TimeCrunchDataPointViewModel>> handler = this.TimeCrunchDataPointViewModelAdded;
			if (handler != null) {
				handler(this, new EventArgs<TimeCrunchDataPointViewModel>(model));
			}
		}
		
		public ObservableCollection<TimeCrunchDataPointViewModel> TimeCrunchDataPointViewModels { get {return this.@timeCrunchDataPointViewModels;} set{ ObservableCollection<TimeCrunchDataPointViewModel> oldValue = this.timeCrunchDataPointViewModels;  if (!object.ReferenceEquals(value, oldValue)) {this.OnPropertyChanging("TimeCrunchDataPointViewModels"); this.timeCrunchDataPointViewModels = value; this.OnPropertyChanged("TimeCrunchDataPointViewModels");}}}
		protected virtual void OnTimeCrunchDataPointViewModelsChanging()
		{
			// Unsubscribe
			if (this.TimeCrunchDataPointViewModels != null) {
				this.TimeCrunchDataPointViewModels.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.@TimeCrunchDataPointViewModels_CollectionChanged);
			}
		}
		protected virtual void OnTimeCrunchDataPointViewModelsChanged()
		{
			// Subscribe
			if (this.TimeCrunchDataPointViewModels != null) {
				this.TimeCrunchDataPointViewModels.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.@TimeCrunchDataPointViewModels_CollectionChanged);
			}
		}
		/// <summary>
		/// Reference match on DataPoint. The last match wins and null means none.
		/// </summary>
		private TimeCrunchDataPointViewModel GetTimeCrunchViewModelFromDataPoint(TimeCrunchDataPoint dataPoint)
		{
			TimeCrunchDataPointViewModel foundModel = null;
			if ((this.TimeCrunchDataPointViewModels != null) && (this.TimeCrunchDataPointViewModels.Count > 0)) {
				foreach (TimeCrunchDataPointViewModel model in this.TimeCrunchDataPointViewModels) {
					if (object.ReferenceEquals(model.DataPoint, dataPoint)) {
						foundModel = model;
					}
				}
			}
			return foundModel;
		}
		private void TimeCrunchDataPointViewModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
		}
		/// <summary>
		/// Same flow as Wrinkles_CollectionChanged for crunch data points: first item only, Add or
		/// Remove, the crunch tab on Add, and a filter refresh at the end. A view model created
		/// here carries only DataPoint, without the Field and TimeStamp copies made at start-up.
		/// </summary>
		private void CrunchDataPoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add) {
				if ((e.NewItems == null) || (e.NewItems.Count <= 0)) {
					return;
				}
				TimeCrunchDataPoint dataPoint = e.NewItems[0] as TimeCrunchDataPoint;
				if (dataPoint == null) {
					return;
				}
				TimeCrunchDataPointViewModel dataPointModel = this.GetTimeCrunchViewModelFromDataPoint(dataPoint);
				if (dataPointModel == null) {
					dataPointModel = new TimeCrunchDataPointViewModel { DataPoint = dataPoint };
					this.TimeCrunchDataPointViewModels.Add(dataPointModel);
					this.OnTimeCrunchDataPointViewModelAdded(dataPointModel);
				}
				// Shown even when a view model for the data point already existed.
				this.SelectedPageIndex = TimeCrunchesTabIndex;
			} else if (e.Action == NotifyCollectionChangedAction.Remove) {
				if ((e.OldItems == null) || (e.OldItems.Count <= 0)) {
					return;
				}
				TimeCrunchDataPoint dataPoint = e.OldItems[0] as TimeCrunchDataPoint;
				if (dataPoint == null) {
					return;
				}
				TimeCrunchDataPointViewModel dataPointModel = this.GetTimeCrunchViewModelFromDataPoint(dataPoint);
				if (dataPointModel != null) {
					this.TimeCrunchDataPointViewModels.Remove(dataPointModel);
				}
			}
			this.UpdateTimeCrunchFilter();
		}
		#region "Commands"
		/// <summary>
		/// Takes EventTimestamp as the time field and EventType as the value field. ZeroOrOne
		/// allows running without a selected row.
		/// </summary>
		public AddTimeCrunchViewModelCommand AddManualTimeCrunchCommand { get { if (this.addManualTimeCrunchCommand == null) {  this.addManualTimeCrunchCommand = new AddTimeCrunchViewModelCommand(this) { TimeFieldName = "EventTimestamp", ValueFieldName = "EventType", SelectedItemsMode = BelbeVia.UI.Commands.SelectedItemsUserViewModelCommand.SelectedItemsCommandMode.ZeroOrOne }; } return this.addManualTimeCrunchCommand; } }
		
		public AddTimeCrunchViewModelCommand AddTimeCrunchCommand { get { if (this.addTimeCrunchCommand == null) {  this.addTimeCrunchCommand = new AddTimeCrunchViewModelCommand(this) { TimeFieldName = "EventTimestamp", ValueFieldName = "EventType" }; } return this.addTimeCrunchCommand; } }
		
		public RemoveTimeCrunchViewModelCommand RemoveTimeCrunchCommand { get { if (this.removeTimeCrunchCommand == null) {  this.removeTimeCrunchCommand = new RemoveTimeCrunchViewModelCommand(this); } return this.removeTimeCrunchCommand; } }
		
		/// <summary>
		/// As with wrinkles, the Start, Commit and Cancel instances share one class and differ only
		/// in Mode.
		/// </summary>
		public EditTimeCrunchViewModelCommand EditTimeCrunchCommand { get { if (this.editTimeCrunchCommand == null) {  this.editTimeCrunchCommand = new EditTimeCrunchViewModelCommand(this) { Mode = EditMode.Start }; } return this.editTimeCrunchCommand; } }
		
		public EditTimeCrunchViewModelCommand CommitTimeCrunchCommand { get { if (this.commitTimeCrunchdCommand == null) {  this.commitTimeCrunchdCommand = new EditTimeCrunchViewModelCommand(this) { Mode = EditMode.Commit }; } return this.commitTimeCrunchdCommand; } }
		
		public EditTimeCrunchViewModelCommand CancelTimeCrunchCommand { get { if (this.cancelTimeCrunchCommand == null) {  this.cancelTimeCrunchCommand = new EditTimeCrunchViewModelCommand(this) { Mode = EditMode.Cancel }; } return this.cancelTimeCrunchCommand; } }
		
		#endregion
		#endregion
		#region "Additional Field Configuration"
		
		// ReSharper disable InconsistentNaming
		private List<string> IdColumnNames = new System.Collections.Generic.List<string>() { "EventsId", "AgentEventId", "ProcessId", "FileItemId", "SystemId", "RegistryId", "PortsId", "TaskId", "PEInfoId", "DnsId", "PrefetchId", "RestoreId", "UserId", "VolumeId", "UrlHistoryId", "CookieHistoryId", "FormHistoryId", "FileDownloadId" };
		/// <summary>
		/// Built on first read from TimelineManager.FieldSettings and kept afterwards, so later
		/// changes to the field list do not reach it.
		/// </summary>
		public Dictionary<string, AuditType> AuditTypeLookup { get { if (this.auditTypeLookup == null) {  this.auditTypeLookup = this.InitializeAuditTypeLookup(); } return this.auditTypeLookup; } }

		/// <summary>
		/// Maps each field's FieldName to its FieldType. A repeated FieldName makes Dictionary.Add
		/// throw ArgumentException, and a null TimelineManager throws before any entry is added.
		/// </summary>
		private Dictionary<string, AuditType> InitializeAuditTypeLookup()
		{
			Dictionary<string, AuditType> lookup = new System.Collections.Generic.Dictionary<string, AuditType>();
			foreach (TimelineField field in this.TimelineManager.FieldSettings) {
				lookup.Add(field.FieldName, field.FieldType);
			}
			return lookup;
		}
		/// <summary>
		/// Its case in the property-change switches treats it like a flag: a change marks
		/// SelectInProgress and runs OnFilterOptionChanged.
		/// </summary>
		public bool UpdateFilter { get {return this.@updateFilter;} set{ bool oldValue = this.updateFilter;  if (value != oldValue) {this.OnPropertyChanging("UpdateFilter"); this.updateFilter = value; this.OnPropertyChanged("UpdateFilter");}}}
		/// <summary>
		/// Copies each persisted field value into its flag property. While UpdateFilter is false,
		/// the setters leave the column filter alone. Setting it to true at the end, if it was
		/// false, triggers one rebuild and a write-back of the same values. Any exception here
		/// makes the initializer fall back to the default settings.
		/// </summary>
		private void UpdateFieldConfiguration()
		{
			this.ShowFileCreated = this.TimelineManager.FieldSettings["File/Created"].FieldValue;
			this.ShowFileAccessed = this.TimelineManager.FieldSettings["File/Accessed"].FieldValue;
			this.ShowFileModified = this.TimelineManager.FieldSettings["File/Modified"].FieldValue;
			this.ShowFileChanged = this.TimelineManager.FieldSettings["File/Changed"].FieldValue;
			this.ShowFileFilenameCreated = this.TimelineManager.FieldSettings["File/FilenameCreated"].FieldValue;
			this.ShowFileFilenameAccessed = this.TimelineManager.FieldSettings["File/FilenameAccessed"].FieldValue;
			this.ShowFileFilenameModified = this.TimelineManager.FieldSettings["File/FilenameModified"].FieldValue;
			this.ShowFileFilenameChanged = this.TimelineManager.FieldSettings["File/FilenameChanged"].FieldValue;
			this.ShowPEInfoExportsTimestamp = this.TimelineManager.FieldSettings["File/PEInfo/Exports/ExportsTimestamp"].FieldValue;
			this.ShowPEInfoPETimestamp = this.TimelineManager.FieldSettings["File/PEInfo/PETimestamp"].FieldValue;
			this.ShowProcStartTime = this.TimelineManager.FieldSettings["Process/StartTime"].FieldValue;
			this.ShowRegModified = this.TimelineManager.FieldSettings["Registry/Modified"].FieldValue;
			this.ShowEventGenTime = this.TimelineManager.FieldSettings["EventLog/GenTime"].FieldValue;
			this.ShowEventWriteTime = this.TimelineManager.FieldSettings["EventLog/WriteTime"].FieldValue;
			this.ShowTaskNextRunTime = this.TimelineManager.FieldSettings["Task/NextRunTime"].FieldValue;
			this.ShowTaskMostRecentRunTime = this.TimelineManager.FieldSettings["Task/MostRecentRunTime"].FieldValue;
			this.ShowTaskCreationTime = this.TimelineManager.FieldSettings["Task/CreationDate"].FieldValue;
			this.ShowTaskTriggerBegin = this.TimelineManager.FieldSettings["Task/Trigger/Begin"].FieldValue;
			this.ShowTaskTriggerEnd = this.TimelineManager.FieldSettings["Task/Trigger/End"].FieldValue;
			this.ShowLastLogin = this.TimelineManager.FieldSettings["User/LastLogin"].FieldValue;
			this.ShowSystemDate = this.TimelineManager.FieldSettings["System/SystemDate"].FieldValue;
			this.ShowInstallDate = this.TimelineManager.FieldSettings["System/InstallDate"].FieldValue;
			this.ShowDhcpExpires = this.TimelineManager.FieldSettings["System/NetworkInfo/DHCPLeaseExpires"].FieldValue;
			this.ShowDhcpObtained = this.TimelineManager.FieldSettings["System/NetworkInfo/DHCPLeaseObtained"].FieldValue;
			this.ShowPortCreation = this.TimelineManager.FieldSettings["Port/CreationTime"].FieldValue;
			this.ShowPrefetchLastRun = this.TimelineManager.FieldSettings["Prefetch/LastRun"].FieldValue;
			this.ShowPrefetchCreated = this.TimelineManager.FieldSettings["Prefetch/Created"].FieldValue;
			this.ShowVolumeCreation = this.TimelineManager.FieldSettings["Volume/CreationTime"].FieldValue;
			this.ShowRestoreCreated = this.TimelineManager.FieldSettings["SystemRestore/Created"].FieldValue;
			this.ShowRestoreDebug = this.TimelineManager.FieldSettings["SystemRestore/DebugInfoTimeStamp"].FieldValue;
			this.ShowUrlBookmark = this.TimelineManager.FieldSettings["URLHistory/FirstBookmarkDate"].FieldValue;
			this.ShowUrlFirstVisit = this.TimelineManager.FieldSettings["URLHistory/FirstVisitDate"].FieldValue;
			this.ShowUrlLastVisit = this.TimelineManager.FieldSettings["URLHistory/LastVisitDate"].FieldValue;
			this.ShowUrlLastVisitLocal = this.TimelineManager.FieldSettings["URLHistory/LastVisitDateLocal"].FieldValue;
			this.ShowDownloadStart = this.TimelineManager.FieldSettings["FileDownloadHistory/StartDate"].FieldValue;
			this.ShowDownloadEnd = this.TimelineManager.FieldSettings["FileDownloadHistory/EndDate"].FieldValue;
			this.ShowDownloadAccessed = this.TimelineManager.FieldSettings["FileDownloadHistory/LastAccessedDate"].FieldValue;
			this.ShowDownloadCache = this.TimelineManager.FieldSettings["FileDownloadHistory/LastCacheSynchDate"].FieldValue;
			this.ShowDownloadChecked = this.TimelineManager.FieldSettings["FileDownloadHistory/LastCheckedDate"].FieldValue;
			this.ShowDownloadModified = this.TimelineManager.FieldSettings["FileDownloadHistory/LastModifiedDate"].FieldValue;
			this.ShowCookieAccessed = this.TimelineManager.FieldSettings["CookieHistory/LastAccessedDate"].FieldValue;
			this.ShowCookieCreation = this.TimelineManager.FieldSettings["CookieHistory/CreationDate"].FieldValue;
			this.ShowCookieExpiration = this.TimelineManager.FieldSettings["CookieHistory/ExpirationDate"].FieldValue;
			this.ShowCookieModified = this.TimelineManager.FieldSettings["CookieHistory/LastModifiedDate"].FieldValue;
			this.ShowFormCreation = this.TimelineManager.FieldSettings["FormHistory/CreationDate"].FieldValue;
			this.ShowFormFirstUsed = this.TimelineManager.FieldSettings["FormHistory/FirstUsedDate"].FieldValue;
			this.ShowFormLastUsed = this.TimelineManager.FieldSettings["FormHistory/LastUsedDate"].FieldValue;
			this.ShowDnsCreation = this.TimelineManager.FieldSettings["DnsEntry/RecordData/CreationDate"].FieldValue;
			this.ShowDnsSigned = this.TimelineManager.FieldSettings["DnsEntry/RecordData/DateSigned"].FieldValue;
			this.ShowDnsExpiration = this.TimelineManager.FieldSettings["DnsEntry/RecordData/ExpirationDate"].FieldValue;
			this.ShowFileWriteAgentEvents = this.TimelineManager.FieldSettings["FileWriteAgentEvent/Generated"].FieldValue;
			this.ShowDnsLookupAgentEvents = this.TimelineManager.FieldSettings["DNSLookupAgentEvent/Generated"].FieldValue;
			this.ShowRegKeyAgentEvents = this.TimelineManager.FieldSettings["RegKeyAgentEvent/Generated"].FieldValue;
			this.ShowAddressNotificationAgentEvents = this.TimelineManager.FieldSettings["AddressNotificationAgentEvent/Generated"].FieldValue;
			this.ShowNetworkAgentEvents = this.TimelineManager.FieldSettings["NetworkAgentEvent/Generated"].FieldValue;
			this.ShowProcessLoadAgentEvents = this.TimelineManager.FieldSettings["ImageLoadAgentEvent/Process/Generated"].FieldValue;
			this.ShowDllLoadAgentEvents = this.TimelineManager.FieldSettings["ImageLoadAgentEvent/DLL/Generated"].FieldValue;
			this.ShowImageLoadAgentEvents = this.TimelineManager.FieldSettings["ImageLoadAgentEvent/Other/Generated"].FieldValue;
			this.ShowProcessStartAgentEvents = this.TimelineManager.FieldSettings["ProcessAgentEvent/Start/Generated"].FieldValue;
			this.ShowProcessEndAgentEvents = this.TimelineManager.FieldSettings["ProcessAgentEvent/End/Generated"].FieldValue;
			this.ShowProcessRunningAgentEvents = this.TimelineManager.FieldSettings["ProcessAgentEvent/Running/Generated"].FieldValue;
			this.ShowExDAlertAgentEvents = this.@timelineManager.FieldSettings["ExploitAlert/Generated"].FieldValue;
			this.ShowUrlMonitorAgentEvents = this.TimelineManager.FieldSettings["UrlMonitorAgentEvent/Generated"].FieldValue;
			this.ShowOtherAgentEvents = this.TimelineManager.FieldSettings["OtherAgentEvent/Generated"].FieldValue;
			// A change from false to true here is what builds the column filter at start-up.
			this.UpdateFilter = true;
		}
		/// <summary>
		/// Writes the flags into TimelineManager.FieldSettings with the same keys
		/// UpdateFieldConfiguration reads. OnFilterOptionChanged calls it at the end of every
		/// column-filter rebuild.
		/// </summary>
		private void RetrieveFieldConfiguration()
		{
			this.TimelineManager.FieldSettings["File/Created"].FieldValue = this.ShowFileCreated;
			this.TimelineManager.FieldSettings["File/Accessed"].FieldValue = this.ShowFileAccessed;
			this.TimelineManager.FieldSettings["File/Modified"].FieldValue = this.ShowFileModified;
			this.TimelineManager.FieldSettings["File/Changed"].FieldValue = this.ShowFileChanged;
			this.TimelineManager.FieldSettings["File/FilenameCreated"].FieldValue = this.ShowFileFilenameCreated;
			this.TimelineManager.FieldSettings["File/FilenameAccessed"].FieldValue = this.ShowFileFilenameAccessed;
			this.TimelineManager.FieldSettings["File/FilenameModified"].FieldValue = this.ShowFileFilenameModified;
			this.TimelineManager.FieldSettings["File/FilenameChanged"].FieldValue = this.ShowFileFilenameChanged;
			this.TimelineManager.FieldSettings["File/PEInfo/Exports/ExportsTimestamp"].FieldValue = this.ShowPEInfoExportsTimestamp;
			this.TimelineManager.FieldSettings["File/PEInfo/PETimestamp"].FieldValue = this.ShowPEInfoPETimestamp;
			this.TimelineManager.FieldSettings["Process/StartTime"].FieldValue = this.ShowProcStartTime;
			this.TimelineManager.FieldSettings["Registry/Modified"].FieldValue = this.ShowRegModified;
			this.TimelineManager.FieldSettings["EventLog/GenTime"].FieldValue = this.ShowEventGenTime;
			this.TimelineManager.FieldSettings["EventLog/WriteTime"].FieldValue = this.ShowEventWriteTime;
			this.TimelineManager.FieldSettings["Task/NextRunTime"].FieldValue = this.ShowTaskNextRunTime;
			this.TimelineManager.FieldSettings["Task/MostRecentRunTime"].FieldValue = this.ShowTaskMostRecentRunTime;
			this.TimelineManager.FieldSettings["Task/CreationDate"].FieldValue = this.ShowTaskCreationTime;
			this.TimelineManager.FieldSettings["Task/Trigger/Begin"].FieldValue = this.ShowTaskTriggerBegin;
			this.TimelineManager.FieldSettings["Task/Trigger/End"].FieldValue = this.ShowTaskTriggerEnd;
			this.TimelineManager.FieldSettings["User/LastLogin"].FieldValue = this.ShowLastLogin;
			this.TimelineManager.FieldSettings["System/SystemDate"].FieldValue = this.ShowSystemDate;
			this.TimelineManager.FieldSettings["System/InstallDate"].FieldValue = this.ShowInstallDate;
			this.TimelineManager.FieldSettings["System/NetworkInfo/DHCPLeaseExpires"].FieldValue = this.ShowDhcpExpires;
			this.TimelineManager.FieldSettings["System/NetworkInfo/DHCPLeaseObtained"].FieldValue = this.ShowDhcpObtained;
			this.TimelineManager.FieldSettings["Port/CreationTime"].FieldValue = this.ShowPortCreation;
			this.TimelineManager.FieldSettings["Prefetch/LastRun"].FieldValue = this.ShowPrefetchLastRun;
			this.TimelineManager.FieldSettings["Prefetch/Created"].FieldValue = this.ShowPrefetchCreated;
			this.TimelineManager.FieldSettings["Volume/CreationTime"].FieldValue = this.ShowVolumeCreation;
			this.TimelineManager.FieldSettings["SystemRestore/Created"].FieldValue = this.ShowRestoreCreated;
			this.TimelineManager.FieldSettings["SystemRestore/DebugInfoTimeStamp"].FieldValue = this.ShowRestoreDebug;
			this.TimelineManager.FieldSettings["URLHistory/FirstBookmarkDate"].FieldValue = this.ShowUrlBookmark;
			this.TimelineManager.FieldSettings["URLHistory/FirstVisitDate"].FieldValue = this.ShowUrlFirstVisit;
			this.TimelineManager.FieldSettings["URLHistory/LastVisitDate"].FieldValue = this.ShowUrlLastVisit;
			this.TimelineManager.FieldSettings["URLHistory/LastVisitDateLocal"].FieldValue = this.ShowUrlLastVisitLocal;
			this.TimelineManager.FieldSettings["FileDownloadHistory/StartDate"].FieldValue = this.ShowDownloadStart;
			this.TimelineManager.FieldSettings["FileDownloadHistory/EndDate"].FieldValue = this.ShowDownloadEnd;
			this.TimelineManager.FieldSettings["FileDownloadHistory/LastAccessedDate"].FieldValue = this.ShowDownloadAccessed;
			this.TimelineManager.FieldSettings["FileDownloadHistory/LastCacheSynchDate"].FieldValue = this.ShowDownloadCache;
			this.TimelineManager.FieldSettings["FileDownloadHistory/LastCheckedDate"].FieldValue = this.ShowDownloadChecked;
			this.TimelineManager.FieldSettings["FileDownloadHistory/LastModifiedDate"].FieldValue = this.ShowDownloadModified;
			this.TimelineManager.FieldSettings["CookieHistory/LastAccessedDate"].FieldValue = this.ShowCookieAccessed;
			this.TimelineManager.FieldSettings["CookieHistory/CreationDate"].FieldValue = this.ShowCookieCreation;
			this.TimelineManager.FieldSettings["CookieHistory/ExpirationDate"].FieldValue = this.ShowCookieExpiration;
			this.TimelineManager.FieldSettings["CookieHistory/LastModifiedDate"].FieldValue = this.ShowCookieModified;
			this.TimelineManager.FieldSettings["FormHistory/CreationDate"].FieldValue = this.ShowFormCreation;
			this.TimelineManager.FieldSettings["FormHistory/FirstUsedDate"].FieldValue = this.ShowFormFirstUsed;
			this.TimelineManager.FieldSettings["FormHistory/LastUsedDate"].FieldValue = this.ShowFormLastUsed;
			this.TimelineManager.FieldSettings["DnsEntry/RecordData/CreationDate"].FieldValue = this.ShowDnsCreation;
			this.TimelineManager.FieldSettings["DnsEntry/RecordData/DateSigned"].FieldValue = this.ShowDnsSigned;
			this.TimelineManager.FieldSettings["DnsEntry/RecordData/ExpirationDate"].FieldValue = this.ShowDnsExpiration;
			this.TimelineManager.FieldSettings["FileWriteAgentEvent/Generated"].FieldValue = this.ShowFileWriteAgentEvents;
			this.TimelineManager.FieldSettings["DNSLookupAgentEvent/Generated"].FieldValue = this.ShowDnsLookupAgentEvents;
			this.TimelineManager.FieldSettings["RegKeyAgentEvent/Generated"].FieldValue = this.ShowRegKeyAgentEvents;
			this.TimelineManager.FieldSettings["AddressNotificationAgentEvent/Generated"].FieldValue = this.ShowAddressNotificationAgentEvents;
			this.TimelineManager.FieldSettings["NetworkAgentEvent/Generated"].FieldValue = this.ShowNetworkAgentEvents;
			this.TimelineManager.FieldSettings["ImageLoadAgentEvent/Process/Generated"].FieldValue = this.ShowProcessLoadAgentEvents;
			this.TimelineManager.FieldSettings["ImageLoadAgentEvent/DLL/Generated"].FieldValue = this.ShowDllLoadAgentEvents;
			this.TimelineManager.FieldSettings["ImageLoadAgentEvent/Other/Generated"].FieldValue = this.ShowImageLoadAgentEvents;
			this.TimelineManager.FieldSettings["ProcessAgentEvent/Start/Generated"].FieldValue = this.ShowProcessStartAgentEvents;
			this.TimelineManager.FieldSettings["ProcessAgentEvent/End/Generated"].FieldValue = this.ShowProcessEndAgentEvents;
			this.TimelineManager.FieldSettings["ProcessAgentEvent/Running/Generated"].FieldValue = this.ShowProcessRunningAgentEvents;
			this.TimelineManager.FieldSettings["ExploitAlert/Generated"].FieldValue = this.ShowExDAlertAgentEvents;
			this.TimelineManager.FieldSettings["UrlMonitorAgentEvent/Generated"].FieldValue = this.ShowUrlMonitorAgentEvents;
			this.TimelineManager.FieldSettings["OtherAgentEvent/Generated"].FieldValue = this.ShowOtherAgentEvents;
		}
		/// <summary>
		/// Both overrides delegate directly to the base and add nothing.
		/// </summary>
		public override long? GetRowIDFromRow(DataRowView rowView)
		{
			return base.GetRowIDFromRow(rowView);
		}
		public override AuditType GetAuditTypeFromRow(DataRowView rowView)
		{
			return base.GetAuditTypeFromRow(rowView);
		}
		
		/// <summary>
		/// Reads UniqueUsername from the selected grid row. Returns an empty string when nothing is
		/// selected, when the selection is not a DataRowView, or when reading the column throws,
		/// which is logged at debug level. A DBNull or non-string value yields null instead.
		/// </summary>
		public string GetUserNameFromSelectedRow()
		{
			string result = string.Empty;
			string columnName = "UniqueUsername";
			if (this.@SelectedItem == null) {
				return result;
			}
			System.Data.DataRowView rowView = this.@SelectedItem as System.Data.DataRowView;
			if (rowView == null) {
				return result;
			}
			try {
				if (!string.IsNullOrEmpty(columnName)) {
					result = rowView[columnName] as string;
				}
			} catch (System.Exception e) {
				log.Debug("Could not get user name", e);
				result = string.Empty;
			}
			return result;
		}
		/// <summary>
		/// Chooses which process column of a timeline row is read: pid maps to UniquePID1 and
		/// parentPid to UniquePID2, the same pair GetUniqueProcessesFilter tests.
		/// </summary>
		public enum ProcessIdType 
		{
			pid = 0,
			parentPid = 1
		}
		/// <summary>
		/// Returns null when no row is selected, when the selection is not a DataRowView, when the
		/// value is not a boxed long, or when reading it throws. A pidType outside the two named
		/// values leaves the column name empty, which is logged as an error.
		/// </summary>
		public long? GetProcessIDFromSelectedRow(ProcessIdType pidType)
		{
			long? result = null;
			string columnName = string.Empty;
			switch (pidType) {
				case ProcessIdType.pid:
					columnName = "UniquePID1";
					break;
				case ProcessIdType.parentPid:
					columnName = "UniquePID2";
					break;
			}
			if (string.IsNullOrEmpty(columnName)) {
				log.Error(string.Format("Could not get Process ID column from \"{0}\"", pidType.ToString()));
				return result;
			}
			if (this.@SelectedItem == null) {
				return result;
			}
			System.Data.DataRowView rowView = this.@SelectedItem as System.Data.DataRowView;
			if (rowView == null) {
				return result;
			}
			try {
				if (!string.IsNullOrEmpty(columnName)) {
					result = rowView[columnName] as long?;
				}
			} catch (System.Exception e) {
				log.Debug("Could not get process ID", e);
				result = null;
			}
			return result;
		}
		/// <summary>
		/// Offered in the grid's context menu by GetContextCommands, like the two process commands
		/// below.
		/// </summary>
		public ShowSelectedUserCommand ShowSelectedUserOnlyCommand { get { if (this.showSelectedUserOnlyCommand == null) {  this.showSelectedUserOnlyCommand = new ShowSelectedUserCommand(this); } return this.showSelectedUserOnlyCommand; } }
		
		public ShowSelectedProcessCommand ShowSelectedProcessOnlyCommand { get { if (this.showSelectedProcessOnlyCommand == null) {  this.showSelectedProcessOnlyCommand = new ShowSelectedProcessCommand(this); } return this.showSelectedProcessOnlyCommand; } }
		
		public ShowSelectedParentProcessCommand ShowSelectedParentProcessOnlyCommand { get { if (this.showSelectedParentProcessOnlyCommand == null) {  this.showSelectedParentProcessOnlyCommand = new ShowSelectedParentProcessCommand(this); } return this.showSelectedParentProcessOnlyCommand; } }
		
		/// <summary>
		/// Not added to the context menu; it takes an Alert as its parameter.
		/// </summary>
		public NavigateToAlertViewModelCommand NavigateToAlertCommand { get { if (this.navigateToAlertCommand == null) {  this.navigateToAlertCommand = new NavigateToAlertViewModelCommand(this); } return this.navigateToAlertCommand; } }

		/// <summary>
		/// Extends the base context menu with the wrinkle, crunch, user and process commands,
		/// appended in this order after the base entries. The Contains checks keep a command from
		/// being listed twice if the base list already holds it.
		/// </summary>
		public override List<ContextMenuUserViewModelCommand> GetContextCommands()
		{
			List<ContextMenuUserViewModelCommand> menuCommands = base.GetContextCommands();
			if (!menuCommands.Contains(this.AddTimeWrinkleCommand)) {
				menuCommands.Add(this.AddTimeWrinkleCommand);
			}
			if (!menuCommands.Contains(this.AddTimeCrunchCommand)) {
				menuCommands.Add(this.AddTimeCrunchCommand);
			}
			if (!menuCommands.Contains(this.ShowSelectedUserOnlyCommand)) {
				menuCommands.Add(this.ShowSelectedUserOnlyCommand);
			}
			if (!menuCommands.Contains(this.ShowSelectedProcessOnlyCommand)) {
				menuCommands.Add(this.ShowSelectedProcessOnlyCommand);
			}
			if (!menuCommands.Contains(this.ShowSelectedParentProcessOnlyCommand)) {
				menuCommands.Add(this.ShowSelectedParentProcessOnlyCommand);
			}
			return menuCommands;
		}
		/// <summary>
		/// Runs before the field is assigned. A TimelineManager change detaches the outgoing
		/// manager's handlers. A flag or UpdateFilter change marks SelectInProgress. The base
		/// notification follows in every case.
		/// </summary>
		protected override void OnPropertyChanging(string property)
		{
			switch (property) {
				case "TimelineManager":
					this.OnTimelineManagerChanging();
					break;
				case "TimeWrinkleDataPointViewModels":
					this.OnTimeWrinkleViewModelsChanging();
					break;
				case "ShowAll":
				case "ShowFileCreated":
				case "ShowFileAccessed":
				case "ShowFileModified":
				case "ShowFileChanged":
				case "ShowFileFilenameCreated":
				case "ShowFileFilenameAccessed":
				case "ShowFileFilenameModified":
				case "ShowFileFilenameChanged":
				case "ShowPEInfoExportsTimestamp":
				case "ShowPEInfoPETimestamp":
				case "ShowProcStartTime":
				case "ShowRegModified":
				case "ShowEventGenTime":
				case "ShowEventWriteTime":
				case "ShowTaskNextRunTime":
				case "ShowTaskMostRecentRunTime":
				case "ShowTaskCreationTime":
				case "ShowTaskTriggerBegin":
				case "ShowTaskTriggerEnd":
				case "ShowLastLogin":
				case "ShowSystemDate":
				case "ShowInstallDate":
				case "ShowDhcpExpires":
				case "ShowDhcpObtained":
				case "ShowPortCreation":
				case "ShowPrefetchLastRun":
				case "ShowPrefetchCreated":
				case "ShowVolumeCreation":
				case "ShowRestoreCreated":
				case "ShowRestoreDebug":
				case "ShowUrlBookmark":
				case "ShowUrlFirstVisit":
				case "ShowUrlLastVisit":
				case "ShowUrlLastVisitLocal":
				case "ShowDownloadStart":
				case "ShowDownloadEnd":
				case "ShowDownloadAccessed":
				case "ShowDownloadCache":
				case "ShowDownloadChecked":
				case "ShowDownloadModified":
				case "ShowCookieCreation":
				case "ShowCookieExpiration":
				case "ShowCookieAccessed":
				case "ShowCookieModified":
				case "ShowFormCreation":
				case "ShowFormFirstUsed":
				case "ShowFormLastUsed":
				case "ShowDnsCreation":
				case "ShowDnsExpiration":
				case "ShowDnsSigned":
				case "ShowFileWriteAgentEvents":
				case "ShowDnsLookupAgentEvents":
				case "ShowRegKeyAgentEvents":
				case "ShowAddressNotificationAgentEvents":
				case "ShowNetworkAgentEvents":
				case "ShowProcessLoadAgentEvents":
				case "ShowDllLoadAgentEvents":
				case "ShowImageLoadAgentEvents":
				case "ShowProcessStartAgentEvents":
				case "ShowProcessEndAgentEvents":
				case "ShowProcessRunningAgentEvents":
				case "ShowUrlMonitorAgentEvents":
				case "ShowOtherAgentEvents":
				case "UpdateFilter":
					this.@SelectInProgress = true;
					break;
			}
			base.OnPropertyChanging(property);
		}
		/// <summary>
		/// Runs after assignment and before the base notification. Flags and UpdateFilter rebuild
		/// the column filter and clear SelectInProgress. A new column filter or unique list, or a
		/// changed unique show flag, reruns the grid filters. CountLoaded recomputes the visible
		/// alerts.
		/// </summary>
		protected override void OnPropertyChanged(string property)
		{
			switch (property) {
				case "TimelineManager":
					this.OnTimelineManagerChanged();
					break;
				case "TimeWrinkleDataPointViewModels":
					this.OnTimeWrinkleViewModelsChanged();
					break;
				case "ShowAll":
				case "ShowFileCreated":
				case "ShowFileAccessed":
				case "ShowFileModified":
				case "ShowFileChanged":
				case "ShowFileFilenameCreated":
				case "ShowFileFilenameAccessed":
				case "ShowFileFilenameModified":
				case "ShowFileFilenameChanged":
				case "ShowPEInfoExportsTimestamp":
				case "ShowPEInfoPETimestamp":
				case "ShowProcStartTime":
				case "ShowRegModified":
				case "ShowEventGenTime":
				case "ShowEventWriteTime":
				case "ShowTaskNextRunTime":
				case "ShowTaskMostRecentRunTime":
				case "ShowTaskCreationTime":
				case "ShowTaskTriggerBegin":
				case "ShowTaskTriggerEnd":
				case "ShowLastLogin":
				case "ShowSystemDate":
				case "ShowInstallDate":
				case "ShowDhcpExpires":
				case "ShowDhcpObtained":
				case "ShowPortCreation":
				case "ShowPrefetchLastRun":
				case "ShowPrefetchCreated":
				case "ShowVolumeCreation":
				case "ShowRestoreCreated":
				case "ShowRestoreDebug":
				case "ShowUrlBookmark":
				case "ShowUrlFirstVisit":
				case "ShowUrlLastVisit":
				case "ShowUrlLastVisitLocal":
				case "ShowDownloadStart":
				case "ShowDownloadEnd":
				case "ShowDownloadAccessed":
				case "ShowDownloadCache":
				case "ShowDownloadChecked":
				case "ShowDownloadModified":
				case "ShowCookieCreation":
				case "ShowCookieExpiration":
				case "ShowCookieAccessed":
				case "ShowCookieModified":
				case "ShowFormCreation":
				case "ShowFormFirstUsed":
				case "ShowFormLastUsed":
				case "ShowDnsCreation":
				case "ShowDnsExpiration":
				case "ShowDnsSigned":
				case "ShowFileWriteAgentEvents":
				case "ShowDnsLookupAgentEvents":
				case "ShowRegKeyAgentEvents":
				case "ShowAddressNotificationAgentEvents":
				case "ShowNetworkAgentEvents":
				case "ShowProcessLoadAgentEvents":
				case "ShowDllLoadAgentEvents":
				case "ShowImageLoadAgentEvents":
				case "ShowProcessStartAgentEvents":
				case "ShowProcessEndAgentEvents":
				case "ShowProcessRunningAgentEvents":
				case "ShowExDAlertAgentEvents":
				case "ShowUrlMonitorAgentEvents":
				case "ShowOtherAgentEvents":
				case "UpdateFilter":
					// Assigning ColumnFilter inside this call re-enters this method with
					// ColumnFilter, so OnFiltersChanged runs before SelectInProgress is cleared.
					this.OnFilterOptionChanged();
					this.@SelectInProgress = false;
					break;
				case "ColumnFilter":
					this.OnFiltersChanged();
					break;
				case "ShowAllUniqueProcesses":
				case "UniqueProcesses":
				case "ShowAllUniqueUsernames":
				case "UniqueUsernames":
					this.OnFiltersChanged();
					break;
				// OnCountLoaded ignores the notification unless CountLoaded is now true.
				case "CountLoaded":
					this.OnCountLoaded();
					break;
			}
			base.OnPropertyChanged(property);
		}
		
		/// <summary>
		/// Finds the alert's row in the cached table for the current query and selects it. Returns
		/// false and sets FindResults to null when no row matches, so an alert filtered out of the
		/// view cannot be reached.
		/// </summary>
		public bool NavigateToAlertItem(string alertId)
		{
			bool result = false;
			IEnumerable<System.Data.DataRow> results = this.GetAlertDataRow(alertId);
			if (Enumerable.LongCount(results) > 0) {
				System.Data.DataRow rowValue = Enumerable.First(results);
				if (rowValue != null) {
					// The row must carry a cachID stored as a long; the unboxing cast throws
					// otherwise.
					long cachID = (long)rowValue["cachID"];
					List<long> findResults = new System.Collections.Generic.List<long>();
					findResults.Add(cachID);
					this.FindResults = findResults;

					// cachID is treated as 1-based. A cachID of 42 selects index 41 and navigates
					// there.
					this.SelectedIndex = (int)cachID - 1;
					this.OnNavigateToIndex(cachID - 1);
					// The single match is kept in FindResults while the find indicator, status
					// text and previous find value are reset.
					this.HasFindResults = false;
					this.FindStatusText = string.Empty;
					result = true;
					this.PreviousFindValue = null;
				}
			} else {
				this.FindResults = null;
			}
			return result;
		}
		/// <summary>
		/// Uses the same cache query as OnCountLoaded, so only rows that pass the current filters
		/// and sort are searched.
		/// </summary>
		private IEnumerable<System.Data.DataRow> GetAlertDataRow(string alertId)
		{
			IFilterSpec filter = this.GetFilters();
			QueryParameter[] filterParameters;
			QueryParameter[] whereParameters;
			string cacheQuery = QueryUtil.BuildCacheQuery(this.BaseQuery, this.Sort, filter, out filterParameters);
			string cachedTable = this.Database.FindOrCreateCachedQueryTable(cacheQuery, this.BaseQuery, this.Sort, filterParameters);
			string whereClause = null;
			long? summaryID = null;
			// An id equal to an EXD alert's RawId is looked up by that alert's SummaryId on
			// master.ItemSummaryID, the key GetAlerts uses for EXD alerts. Any other id is matched
			// on a.RawId.
			if (Manager.CurrentSession.AuditInformation.ExdAlerts != null) {
				foreach (Alert alert in Manager.CurrentSession.AuditInformation.ExdAlerts) {
					if (alert.RawId == alertId) {
						summaryID = alert.SummaryId;
						break;
					}
				}
			}
			SimpleFilterSpec simpleFilter;
			// True exactly when summaryID is null, meaning no EXD alert had this RawId.
			if ((summaryID == null) && !summaryID.HasValue) {
				simpleFilter = new SimpleFilterSpec { FilterOperator = FilterOperator.Equal, FilterField = "a.RawId", FilterValue = alertId };
			} else {
				simpleFilter = new SimpleFilterSpec { FilterOperator = FilterOperator.Equal, FilterField = "master.ItemSummaryID", FilterValue = summaryID };
			}
			whereClause = QueryUtil.BuildWhereClause(simpleFilter, out whereParameters);
			// The where clause takes the place of the paging clause in PageQuery, so the query
			// returns every matching row of the cached table rather than a single page.
			string resultsQuery = this.PageQuery.Replace("%CACHEDTABLENAME%", cachedTable).Replace("%PAGING CLAUSE%", whereClause);
			return this.Database.ExecuteQueryEnumerable(resultsQuery, whereParameters);
		}
		/// <summary>
		/// Returns the distinct alert IDs linked to rows of the given cache table, as strings. XPL
		/// gives ItemSummaryID values of rows with EXD alert agent events. Any other type follows
		/// ItemSummaries, IOCAlerts and Alerts to RawId values.
		/// </summary>
		private HashSet<string> GetAlerts(string cacheTableName, AlertType alertType)
		{
			string query = string.Empty;
			if (alertType == AlertType.XPL) {
				query = "SELECT DISTINCT master.ItemSummaryID as ID FROM " + cacheTableName + " c " + "INNER JOIN TimelineItems master ON master.ID = c.MasterID " + "INNER JOIN EXDAlertAgentEvents exd ON exd.ItemSummaryID = master.ItemSummaryID";
			} else {
				query = "SELECT DISTINCT a.RawId as ID FROM " + cacheTableName + " c " + "INNER JOIN TimelineItems master ON master.ID = c.MasterID " + "INNER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID " + "INNER JOIN IOCAlerts h ON h.EventId = summary.RowGUID " + "INNER JOIN Alerts a ON a.ID = h.Id";
			}
			IEnumerable<System.Data.DataRow> rows = this.Database.ExecuteQueryEnumerable(query, null);
			HashSet<string> ids = new HashSet<string>();
			foreach (System.Data.DataRow row in rows) {
				// Null and DBNull IDs are skipped, so the set may be empty but is never null, and
				// callers can read Count safely.
				if (!(DBNull.Value.Equals(row["ID"])) && (row["ID"] != null)) {
					ids.Add(row["ID"].ToString());
				}
			}
			return ids;
		}
		#endregion
		#region "ToggleFilterSelectorCommand"
		/// <summary>
		/// Switches all event-type flags at once: when none is set they are all turned on,
		/// otherwise they are all turned off.
		/// </summary>
		public class ToggleFieldFilterViewModelCommand : UserViewModelCommand {
			public ToggleFieldFilterViewModelCommand(UserViewModel viewModel)
				: base(viewModel)
			{
				this.IsManaged = false;
				this.IsSilent = true;
				this.RunAsynchronously = true;
			}
			public override bool CanExecute(object parameter)
			{
				return base.CanExecute(parameter);
			}
			protected override void ExecuteCommand(object parameter)
			{
				TimelineVirtualizedGridViewModel model = this.ViewModel as TimelineVirtualizedGridViewModel;
				if (model == null) {
					return;
				}
				// Invoke marshals to the application's dispatcher and waits.
				// AreAllFieldFiltersCleared is read there, at the moment of the switch.
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action) delegate { model.UpdateTimelineConfiguration(model.AreAllFieldFiltersCleared); });
			}
			protected override void ExecuteCommandCompleted()
			{
			}
		}
		#endregion
		#region "RemoveTimeWrinkledCommand"
		/// <summary>
		/// Removes a wrinkle in two phases. ExecuteCommand only records the target, and
		/// ExecuteCommandCompleted carries out the removal.
		/// </summary>
		public class RemoveTimeWrinkleViewModelCommand : UserViewModelCommand {
			public ITimeWrinkleViewModel TimeWrinkle { get; set; }
			public RemoveTimeWrinkleViewModelCommand(UserViewModel viewModel)
				: base(viewModel)
			{
				this.IsSilent = true;
				this.IsManaged = false;
				this.RunAsynchronously = true;
			}
			/// <summary>
			/// A wrinkle in edit mode cannot be removed, and the command stays disabled unless it
			/// belongs to a timeline view model.
			/// </summary>
			public override bool CanExecute(object parameter)
			{
				ITimeWrinkleViewModel model = parameter as ITimeWrinkleViewModel;
				if ((model == null) || model.IsEditing) {
					return false;
				}
				TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if (viewModel == null) {
					return false;
				}
				return base.CanExecute(parameter);
			}
			protected override void ExecuteCommand(object parameter)
			{
				ITimeWrinkleViewModel viewModel = parameter as ITimeWrinkleViewModel;
				if ((viewModel == null) || viewModel.IsEditing) {
					// Rejects the same cases CanExecute refuses, should the command be run
					// regardless.
					throw new System.ApplicationException("Unable to determine which time Wrinkle to remove");
				}
				this.TimeWrinkle = viewModel;
			}
			/// <summary>
			/// A saved wrinkle is removed from the application's shared configuration. When this
			/// view model's TimelineManager is that same configuration, Wrinkles_CollectionChanged
			/// then removes its view model and refreshes the filter. A view model with no wrinkle
			/// behind it is removed from the list directly. A saved wrinkle absent from the
			/// configuration is left alone.
			/// </summary>
			protected override void ExecuteCommandCompleted()
			{
				TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if ((viewModel == null) || (viewModel.TimeWrinkleViewModels == null)) {
					return;
				}
				if (this.TimeWrinkle == null) {
					return;
				}
				if (this.TimeWrinkle.TimeWrinkle != null) {
					if ((UserViewModel.ApplicationManager != null) && (UserViewModel.ApplicationManager.TimelineConfiguration != null) && (UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles != null) && (UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles.Wrinkles != null) && UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles.Wrinkles.Contains(this.TimeWrinkle.TimeWrinkle)) {
						UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles.Wrinkles.Remove(this.TimeWrinkle.TimeWrinkle);
					}
				} else if (viewModel.TimeWrinkleViewModels.Contains(this.TimeWrinkle)) {
					viewModel.TimeWrinkleViewModels.Remove(this.TimeWrinkle);
				}
			}
		}
		#endregion
		#region "EditTimeWrinkledCommand"
		/// <summary>
		/// One class drives the three edit steps, chosen by Mode. Unknown, set by the constructor,
		/// keeps the command disabled until a mode is assigned.
		/// </summary>
		public class EditTimeWrinkleViewModelCommand : UserViewModelCommand {
			public EditMode Mode { get; set; }
			public EditTimeWrinkleViewModelCommand(UserViewModel viewModel)
				: base(viewModel)
			{
				this.IsManaged = false;
				this.RunAsynchronously = true;
				this.IsSilent = true;
				this.Mode = EditMode.Unknown;
			}
			/// <summary>
			/// Commit and Cancel need the wrinkle in edit mode, and committing a manual wrinkle
			/// also needs a valid time string. Start needs the wrinkle idle and no wrinkle or
			/// crunch in edit mode, through the shared IsTimelineFilterEditing flag.
			/// </summary>
			public override bool CanExecute(object parameter)
			{
				ITimeWrinkleViewModel wrinkleModel = parameter as ITimeWrinkleViewModel;
				if (wrinkleModel == null) {
					return false;
				}
				TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if (viewModel == null) {
					return false;
				}
				if (this.Mode == EditMode.Unknown) {
					return false;
				}
				if ((this.Mode == EditMode.Commit) || (this.Mode == EditMode.Cancel)) {
					if (!wrinkleModel.IsEditing) {
						return false;
					}
				}
				ManualTimeWrinkleViewModel manualWrinkleModel = wrinkleModel as ManualTimeWrinkleViewModel;
				if ((this.Mode == EditMode.Commit) && (manualWrinkleModel != null) && !manualWrinkleModel.IsValidTimeString) {
					return false;
				}
				if (this.Mode == EditMode.Start) {
					if (wrinkleModel.IsEditing || viewModel.IsTimelineFilterEditing) {
						return false;
					}
				}
				return base.CanExecute(parameter);
			}
			public ManualTimeWrinkleViewModel TimeWrinkle { get; set; }
			protected override void ExecuteCommand(object parameter)
			{
				ITimeWrinkleViewModel wrinkleModel = parameter as ITimeWrinkleViewModel;
				if (wrinkleModel == null) {
					throw new System.ApplicationException("Unable to determine which time Wrinkle to remove");
				}
				// Remembered for ExecuteCommandCompleted, which acts on the same view model.
				this.WrinkleModel = wrinkleModel;
				TimelineVirtualizedGridViewModel timelineModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if (timelineModel == null) {
					throw new System.ApplicationException("Invalid timeline view model");
				}
				if (this.Mode == EditMode.Start) {
					// Start only sets the two editing flags, inside one dispatcher call.
					this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action) delegate { wrinkleModel.IsEditing = true; timelineModel.IsTimelineFilterEditing = true; });
					return;
				} else if (this.Mode == EditMode.Commit) {
					// Commit saves the view model's edits into its TimeWrinkle outside the
					// dispatcher, then adds the wrinkle to the shared configuration if it is new.
					// That addition runs Wrinkles_CollectionChanged, which finds the existing view
					// model, shows the wrinkles tab and refreshes the filter.
					wrinkleModel.SaveToTimeWrinkle();
					if ((UserViewModel.ApplicationManager != null) && (UserViewModel.ApplicationManager.TimelineConfiguration != null) && (UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles != null) && (UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles.Wrinkles != null) && !UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles.Wrinkles.Contains(wrinkleModel.TimeWrinkle)) {
						UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles.Wrinkles.Add(wrinkleModel.TimeWrinkle);
					}
					this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action) delegate { timelineModel.IsTimelineFilterEditing = false; wrinkleModel.IsEditing = false; });
					return;
				} else if (this.Mode == EditMode.Cancel) {
					// Cancel restores the view model from its wrinkle and clears both editing
					// flags in one dispatcher call.
					this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action) delegate { wrinkleModel.RefreshFromTimeWrinkle(); timelineModel.IsTimelineFilterEditing = false; wrinkleModel.IsEditing = false; });
				}
			}
			public ITimeWrinkleViewModel WrinkleModel { get; set; }
			/// <summary>
			/// Commit always refreshes the wrinkle filter here, which also covers edits to a
			/// wrinkle already in the configuration, where no collection change fires. A manual
			/// view model's calendar is hidden after every step.
			/// </summary>
			protected override void ExecuteCommandCompleted()
			{
				TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if (viewModel == null) {
					return;
				}
				if (this.Mode == EditMode.Commit) {
					viewModel.UpdateTimeWrinkleFilter();
				}
				if (this.WrinkleModel == null) {
					return;
				}
				ManualTimeWrinkleViewModel manualWrinkleModel = this.WrinkleModel as ManualTimeWrinkleViewModel;
				if (manualWrinkleModel != null) {
					manualWrinkleModel.ShowCalendar = false;
				}
				// A cancelled view model with no wrinkle behind it was never saved, so it is
				// dropped from the list.
				if ((viewModel != null) && (this.Mode == EditMode.Cancel) && (this.WrinkleModel.TimeWrinkle == null)) {
					viewModel.TimeWrinkleViewModels.Remove(this.WrinkleModel);
				}
				// Each completed Start raises TimeWrinkleViewModelAdded for the view model that
				// entered edit mode.
				if (this.Mode == EditMode.Start) {
					viewModel.OnTimeWrinkleViewModelAdded(this.WrinkleModel);
				}
			}
		}
		#endregion
		#region "RemoveTimeCrunchCommand"
		/// <summary>
		/// Same two-phase removal as the wrinkle command, applied to crunch data points in the
		/// shared configuration.
		/// </summary>
		public class RemoveTimeCrunchViewModelCommand : UserViewModelCommand {
			public TimeCrunchDataPointViewModel TimeCrunch { get; set; }
			public RemoveTimeCrunchViewModelCommand(UserViewModel viewModel)
				: base(viewModel)
			{
				this.IsSilent = true;
				this.IsManaged = false;
				this.RunAsynchronously = true;
			}
			public override bool CanExecute(object parameter)
			{
				TimeCrunchDataPointViewModel model = parameter as TimeCrunchDataPointViewModel;
				if ((model == null) || model.IsEditing) {
					return false;
				}
				TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if (viewModel == null) {
					return false;
				}
				return base.CanExecute(parameter);
			}
			protected override void ExecuteCommand(object parameter)
			{
				TimeCrunchDataPointViewModel model = parameter as TimeCrunchDataPointViewModel;
				if ((model == null) || model.IsEditing) {
					throw new System.ApplicationException("Unable to determine which time crunch to remove");
				}
				this.TimeCrunch = model;
			}
			protected override void ExecuteCommandCompleted()
			{
				TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if ((viewModel == null) || (viewModel.TimeCrunchDataPointViewModels == null)) {
					return;
				}
				if (this.TimeCrunch == null) {
					return;
				}
				// A saved data point leaves the configuration, and
				// CrunchDataPoints_CollectionChanged then removes its view model. An unsaved view
				// model is removed directly.
				if (this.TimeCrunch.DataPoint != null) {
					if ((UserViewModel.ApplicationManager != null) && (UserViewModel.ApplicationManager.TimelineConfiguration != null) && (UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch != null) && (UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch.CrunchDataPoints != null) && UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch.CrunchDataPoints.Contains(this.TimeCrunch.DataPoint)) {
						UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch.CrunchDataPoints.Remove(this.TimeCrunch.DataPoint);
					}
				} else if (viewModel.TimeCrunchDataPointViewModels.Contains(this.TimeCrunch)) {
					viewModel.TimeCrunchDataPointViewModels.Remove(this.TimeCrunch);
				}
			}
		}
		#endregion
		#region "EditTimeCrunchCommand"
		/// <summary>
		/// Counterpart of the wrinkle edit command for crunch data points. Unlike it, Commit checks
		/// IsValidTimeString on every crunch view model, not just manual ones.
		/// </summary>
		public class EditTimeCrunchViewModelCommand : UserViewModelCommand {
			public EditMode Mode { get; set; }
			public EditTimeCrunchViewModelCommand(UserViewModel viewModel)
				: base(viewModel)
			{
				this.IsManaged = false;
				this.RunAsynchronously = true;
				this.IsSilent = true;
				this.Mode = EditMode.Unknown;
			}
			public override bool CanExecute(object parameter)
			{
				TimeCrunchDataPointViewModel model = parameter as TimeCrunchDataPointViewModel;
				if (model == null) {
					return false;
				}
				TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if (viewModel == null) {
					return false;
				}
				if (this.Mode == EditMode.Unknown) {
					return false;
				}
				if ((this.Mode == EditMode.Commit) || (this.Mode == EditMode.Cancel)) {
					if (!model.IsEditing) {
						return false;
					}
				}
				if ((this.Mode == EditMode.Commit) && !model.IsValidTimeString) {
					return false;
				}
				if (this.Mode == EditMode.Start) {
					if (model.IsEditing || viewModel.IsTimelineFilterEditing) {
						return false;
					}
				}
				return base.CanExecute(parameter);
			}
			public TimeCrunchDataPointViewModel TimeCrunch { get; set; }
			protected override void ExecuteCommand(object parameter)
			{
				TimeCrunchDataPointViewModel model = parameter as TimeCrunchDataPointViewModel;
				if (model == null) {
					throw new System.ApplicationException("Unable to determine which time Crunch to remove");
				}
				this.CrunchViewModel = model;
				TimelineVirtualizedGridViewModel timelineModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if (timelineModel == null) {
					throw new System.ApplicationException("Invalid timeline view model");
				}
				if (this.Mode == EditMode.Start) {
					this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action) delegate { model.IsEditing = true; timelineModel.IsTimelineFilterEditing = true; });
					return;
				} else if (this.Mode == EditMode.Commit) {
					// Commit saves into the DataPoint and adds it to the configuration if it is
					// missing, which runs CrunchDataPoints_CollectionChanged.
					model.SaveToDataPoint();
					if ((UserViewModel.ApplicationManager != null) && (UserViewModel.ApplicationManager.TimelineConfiguration != null) && (UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch != null) && (UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch.CrunchDataPoints != null) && !UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch.CrunchDataPoints.Contains(model.DataPoint)) {
						UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch.CrunchDataPoints.Add(model.DataPoint);
					}
					this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action) delegate { timelineModel.IsTimelineFilterEditing = false; model.IsEditing = false; });
					return;
				} else if (this.Mode == EditMode.Cancel) {
					// Cancel restores the view model from its data point before the dispatcher
					// call, whereas the wrinkle version does this inside it.
					model.RefreshFromDataPoint();
					this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action) delegate { timelineModel.IsTimelineFilterEditing = false; model.IsEditing = false; });
				}
			}
			public TimeCrunchDataPointViewModel CrunchViewModel { get; set; }
			/// <summary>
			/// Commit refreshes the crunch filter, which covers edits to data points already in the
			/// configuration. A cancelled view model without a data point is removed, and Start
			/// raises TimeCrunchDataPointViewModelAdded.
			/// </summary>
			protected override void ExecuteCommandCompleted()
			{
				TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if ((viewModel != null) && (this.Mode == EditMode.Commit)) {
					viewModel.UpdateTimeCrunchFilter();
				}
				if (this.CrunchViewModel == null) {
					return;
				}
				// The calendar is hidden after every step, Start included.
				this.CrunchViewModel.ShowCalendar = false;
				if ((viewModel != null) && (this.Mode == EditMode.Cancel) && (this.CrunchViewModel.DataPoint == null)) {
					viewModel.TimeCrunchDataPointViewModels.Remove(this.CrunchViewModel);
				}
				if (this.Mode == EditMode.Start) {
					viewModel.OnTimeCrunchDataPointViewModelAdded(this.CrunchViewModel);
				}
			}
		}
		#endregion
		#region "NavigateToAlertCommand"
		/// <summary>
		/// Moves the grid to an alert's row. Execute runs the navigation directly, before handing
		/// off to the base Execute.
		/// </summary>
		public class NavigateToAlertViewModelCommand : UserViewModelCommand {
			private string AlertItemId;
			public NavigateToAlertViewModelCommand(UserViewModel viewModel)
				: base(viewModel)
			{
				this.IsManaged = false;
				this.RunAsynchronously = true;
				this.IsSilent = true;
			}
			/// <summary>
			/// Disabled while this command or its worker is busy, or while no database is attached
			/// to the timeline view model.
			/// </summary>
			public override bool CanExecute(object parameter)
			{
				if (this.IsBusy || this.Worker.IsBusy) {
					return false;
				}
				TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
				if ((viewModel == null) || (viewModel.Database == null)) {
					return false;
				}
				return base.CanExecute(parameter);
			}
			/// <summary>
			/// Records the alert's RawId. A parameter that is not an Alert leaves the id from a
			/// previous call in place.
			/// </summary>
			protected override void ExecuteCommand(object parameter)
			{
				Alert alert = parameter as Alert;
				if (alert != null) {
					AlertItemId = alert.RawId;
				}
			}
			/// <summary>
			/// Marks the command busy around NavigateToAlertItem and clears the flag after success
			/// or after a logged failure. An empty id skips navigation.
			/// </summary>
			protected override void ExecuteCommandCompleted()
			{
				try {
					this.IsBusy = true;
					TimelineVirtualizedGridViewModel viewModel = this.ViewModel as TimelineVirtualizedGridViewModel;
					if (viewModel == null) {
						return;
					}
					if (!string.IsNullOrEmpty(AlertItemId)) {
						viewModel.NavigateToAlertItem(AlertItemId);
					}
					this.IsBusy = false;
				} catch (Exception e) {
					log.Error("Error navigating to the alert with Id=" + AlertItemId);
					log.Error(e.Message);
					this.IsBusy = false;
				}
			}
			/// <summary>
			/// Captures the id and navigates synchronously on the calling thread, then calls the
			/// base Execute with the same parameter.
			/// </summary>
			public override void Execute(object parameter)
			{
				Alert alert = parameter as Alert;
				if (alert != null) {
					AlertItemId = alert.RawId;
				}
				this.ExecuteCommandCompleted();
				base.Execute(parameter);
			}
		}
		#endregion
	}
}
