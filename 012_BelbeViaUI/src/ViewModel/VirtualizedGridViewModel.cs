/*
 * Backs a virtualized Xceed data grid. The grid asks for a row total through QueryItemCount and
 * for pages through QueryItems, and both paths build SQL from the shared Filter tree with
 * QueryBuilder and run it against Database. Changes to the id, find and whitelist properties edit
 * that Filter tree in place and then call Refresh, which clears CountLoaded and raises
 * RefreshRequested. The total is counted on a BackgroundWorker that restarts itself when
 * cancelled. Pages go through the nested VirtualizedQueryItemsCommand, which stacks requests that
 * arrive while it is busy. Whitelist hiding only acts when IsMD5 is set, and it adds or removes a
 * top-level spec named "Whitelist".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Data;
using Xceed.Wpf.DataGrid;
using BelbeVia.UI.Commands;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel.Properties;
using System.Linq;
using System.Collections;

namespace BelbeVia.UI.ViewModel
{
    public class VirtualizedGridViewModel : UserViewModel
    {
        #region Queries
        /// <summary>
        /// Builds the count and select SQL from Filter; the constructor sets it from the manager's
        /// database factory when one exists.
        /// </summary>
        private IQueryBuilder queryBuilder;
        public IQueryBuilder QueryBuilder
        {
            get
            {
                return queryBuilder;
            }
            set
            {
                if (value != queryBuilder)
                {
                    OnPropertyChanging("QueryBuilder");
                    queryBuilder = value;
                    OnPropertyChanged("QueryBuilder");
                }
            }
        }

        /// <summary>
        /// Target of every query. Both query paths check IsOpen first: the count path yields 0 and
        /// the page path reports an error.
        /// </summary>
        private IDatabaseInterface database;
        public IDatabaseInterface Database
        {
            get
            {
                return database;
            }
            set
            {
                if (value != database)
                {
                    OnPropertyChanging("Database");
                    database = value;
                    OnPropertyChanged("Database");
                }
            }
        }

        /// <summary>
        /// Root of the filter tree shared by the count and page queries. Replacing the whole object
        /// runs OnFilterSpecsChanged; the id, find, dynamic and whitelist code instead adds and
        /// removes child specs in its FilterSpecs.
        /// </summary>
        private FilterSpec filter = new FilterSpec();
        public FilterSpec Filter
        {
            get
            {
                return filter;
            }
            set
            {
                if (value != filter)
                {
                    OnPropertyChanging("Filter");
                    filter = value;
                    OnPropertyChanged("Filter");
                }
            }
        }

        /// <summary>
        /// While a count is running, cancelling it is enough: worker_RunWorkerCompleted restarts
        /// the count on cancellation and then calls Refresh(true), so no refresh is issued here.
        /// </summary>
        protected virtual void OnFilterSpecsChanged()
        {
            if (worker != null && worker.IsBusy)
            {
                worker.CancelAsync();
                return;
            }

            Refresh();
        }
        #endregion

        #region View Specifics
        /// <summary>
        /// Binding path for the tooltip shown while scrolling; the default indexes the row's Name
        /// column.
        /// </summary>
        private String scrollToolTipBindingPath = "[Name]";
        public String ScrollToolTipBindingPath
        {
            get
            {
                return scrollToolTipBindingPath;
            }
            set
            {
                if (value != scrollToolTipBindingPath)
                {
                    OnPropertyChanging("ScrollToolTipBindingPath");
                    scrollToolTipBindingPath = value;
                    OnPropertyChanged("ScrollToolTipBindingPath");
                }
            }
        }
        #endregion

        #region Id Filter
        // Id Filter
        private String idFilterField = Settings.Default.DefaultIdFilterField;
        /// <summary>
        /// Column compared against IdFilter. Changing it reruns OnIdFilterChanged, and an empty
        /// value detaches the id spec just as a null IdFilter does.
        /// </summary>
        public String IdFilterField
        {
            get
            {
                return idFilterField;
            }
            set
            {
                if (value != idFilterField)
                {
                    OnPropertyChanging("IdFilterField");
                    idFilterField = value;
                    OnPropertyChanged("IdFilterField");
                }
            }
        }

        /// <summary>
        /// Setting this, or IdFilterField, runs OnIdFilterChanged through the OnPropertyChanged
        /// override.
        /// </summary>
        private long? idFilter;
        public long? IdFilter
        {
            get
            {
                return idFilter;
            }
            set
            {
                if (value != idFilter)
                {
                    OnPropertyChanging("IdFilter");
                    idFilter = value;
                    OnPropertyChanged("IdFilter");
                }
            }
        }

        private bool isIdFilterAProcess = true;
        public bool IsIdFilterAProcess
        {
            get
            {
                return isIdFilterAProcess;
            }
            set
            {
                if (value != isIdFilterAProcess)
                {
                    OnPropertyChanging("IsIdFilterAProcess");
                    isIdFilterAProcess = value;
                    OnPropertyChanged("IsIdFilterAProcess");
                }
            }
        }

        // Id Filter
        private String idFilterAsField = Settings.Default.DefaultIdFilterField;
        public String IdFilterAsField
        {
            get
            {
                return idFilterAsField;
            }
            set
            {
                if (value != idFilterAsField)
                {
                    OnPropertyChanging("IdFilterAsField");
                    idFilterAsField = value;
                    OnPropertyChanged("IdFilterAsField");
                }
            }
        }

        /// <summary>
        /// Created once and kept as the same instance, so Contains and Remove on Filter.FilterSpecs
        /// find it again on later changes.
        /// </summary>
        private FilterSpec idFilterSpec;
        public FilterSpec IdFilterSpec
        {
            get
            {
                return idFilterSpec;
            }
            set
            {
                if (value != idFilterSpec)
                {
                    OnPropertyChanging("IdFilterSpec");
                    idFilterSpec = value;
                    OnPropertyChanged("IdFilterSpec");
                }
            }
        }

        /// <summary>
        /// Keeps one equality spec, ANDed with the other root specs, in sync with IdFilter and
        /// IdFilterField, then refreshes. For example, IdFilter 4 yields a clause that the chosen
        /// field equals 4.
        /// </summary>
        protected virtual void OnIdFilterChanged()
        {
            // create the filter spec if necessary
            if (IdFilterSpec == null)
            {
                IdFilterSpec = new FilterSpec();
                IdFilterSpec.FilterOperator = FilterOperator.Equal;
                IdFilterSpec.FilterCondition = FilterCondition.AND;
            }

            // update the filter
            if (IdFilter != null && !String.IsNullOrEmpty(IdFilterField))
            {
                // The field and value are copied only when both are present, so a detached spec
                // keeps its last values.
                IdFilterSpec.FilterField = IdFilterField;
                IdFilterSpec.FilterValue = IdFilter.Value;

                // add the view only filter to the main filters 
                if (!Filter.FilterSpecs.Contains(IdFilterSpec))
                {
                    // Contains keeps the spec from being added twice when only the value changes.
                    Filter.FilterSpecs.Add(IdFilterSpec);
                }
            }
            else if (Filter.FilterSpecs.Contains(IdFilterSpec))
            {
                // Reached when IdFilter is null or the field is empty; the spec object is kept for
                // reuse rather than discarded.
                Filter.FilterSpecs.Remove(IdFilterSpec);
            }

            // refresh 
            Refresh();
        }
        #endregion

        #region Find Filter
        // Find Filter
        private bool findEnabled;
        public bool FindEnabled
        {
            get
            {
                return findEnabled;
            }
            set
            {
                if (value != findEnabled)
                {
                    OnPropertyChanging("FindEnabled");
                    findEnabled = value;
                    OnPropertyChanged("FindEnabled");
                }
            }
        }

        // Find Filter
        private String findFilter;
        /// <summary>
        /// Text compared with a Like operator against FindFilterField; a null or empty value
        /// removes the find clause.
        /// </summary>
        public String FindFilter
        {
            get
            {
                return findFilter;
            }
            set
            {
                if (value != findFilter)
                {
                    OnPropertyChanging("FindFilter");
                    findFilter = value;
                    OnPropertyChanged("FindFilter");
                }
            }
        }

        // Find Filter
        private String findFilterField = Settings.Default.DefaultFindFilterField;
        public String FindFilterField
        {
            get
            {
                return findFilterField;
            }
            set
            {
                if (value != findFilterField)
                {
                    OnPropertyChanging("FindFilterField");
                    findFilterField = value;
                    OnPropertyChanged("FindFilterField");
                }
            }
        }

        private FilterSpec findFilterSpec;
        public FilterSpec FindFilterSpec
        {
            get
            {
                return findFilterSpec;
            }
            set
            {
                if (value != findFilterSpec)
                {
                    OnPropertyChanging("FindFilterSpec");
                    findFilterSpec = value;
                    OnPropertyChanged("FindFilterSpec");
                }
            }
        }

        /// <summary>
        /// Mirrors the id filter with a Like spec. Here the field and value are copied before the
        /// empty check, so a cleared search leaves the detached spec holding the empty text. No
        /// wildcard characters are added in this method.
        /// </summary>
        protected virtual void OnFindFilterChanged()
        {
            // create the filter spec if necessary
            if (FindFilterSpec == null)
            {
                FindFilterSpec = new FilterSpec();
                FindFilterSpec.FilterOperator = FilterOperator.Like;
                FindFilterSpec.FilterCondition = FilterCondition.AND;
            }

            // update the filter
            FindFilterSpec.FilterField = FindFilterField;
            // The value is stored exactly as typed.
            FindFilterSpec.FilterValue = FindFilter;

            if (!String.IsNullOrEmpty(FindFilter))
            {
                // add the view only filter to the main filters 
                if (!Filter.FilterSpecs.Contains(FindFilterSpec))
                {
                    // Added only once, however often the search text changes.
                    Filter.FilterSpecs.Add(FindFilterSpec);
                }
            }
            else if (Filter.FilterSpecs.Contains(FindFilterSpec))
            {
                // Empty search text detaches the spec and widens the results back to the other
                // filters.
                Filter.FilterSpecs.Remove(FindFilterSpec);
            }
                   
            // refresh 
            Refresh();
        }
        #endregion

        #region DynamicFilter
        /// <summary>
        /// Appends a caller-built spec to the root filter once, with a NullReferenceException for
        /// null. It does not refresh, so the caller must call Refresh to requery.
        /// </summary>
        public virtual void AddDynamicFilter(FilterSpec filter)
        {
            if (filter == null)
            {
                throw new NullReferenceException("filter");
            }

            if (!Filter.FilterSpecs.Contains(filter))
            {
                Filter.FilterSpecs.Add(filter);
            }
        }
        #endregion

        #region Layout
        private DataGridViewLayoutManager layoutManager = new DataGridViewLayoutManager();
        public DataGridViewLayoutManager LayoutManager
        {
            get
            {
                return layoutManager;
            }
            set
            {
                if (value != layoutManager)
                {
                    OnPropertyChanging("LayoutManager");
                    layoutManager = value;
                    OnPropertyChanged("LayoutManager");
                }
            }
        }
        #endregion

        #region Filter Events
        // called when a property on this instance has been changed
        protected override void OnPropertyChanged(String property)
        {
            // Routes changes to the filter handlers before base notification, so the filter tree
            // is already updated and a refresh requested by the time other listeners see the
            // change.
            switch (property)
            {
                case "Filter":
                    OnFilterSpecsChanged();
                    break;

                case "IdFilter":
                case "IdFilterField":
                    OnIdFilterChanged();
                    break;

                case "FindFilter":
                case "FindFilterField":
                    OnFindFilterChanged();
                    break;

                // The event is raised before base property notification.
                case "SelectedItem":
                    OnSelectedItemChanged();
                    break;
                // Whitelist changes go through the apply and remove commands instead of editing
                // the filter here.
                case "HideWhitelistedItems":
                    ApplyWhitelistFilter();
                    break;

            }

            base.OnPropertyChanged(property);
        }
        #endregion

        #region Whitelist Filtering constructor
        /// <summary>
        /// Depends on Manager from the base class. Without a current session, Database stays null
        /// and no whitelist events are wired, so both query paths treat the database as closed.
        /// </summary>
        public VirtualizedGridViewModel()
        {
            if (Manager != null && Manager.DatabaseFactory != null)
            {
                QueryBuilder = Manager.DatabaseFactory.GetQueryBuilder();
            }
            
            if( Manager != null && Manager.CurrentSession != null)
            {
                Database = Manager.CurrentSession.Database;
                Manager.WhitelistingAnalysisEngine.WhitelistUpdated += new EventHandler(WhitelistingAnalysisEngine_WhitelistUpdated);
                // The whitelist must be a BloomFilterWhitelistingEngine here, because its
                // PropertyChanged event and HideByDefault are used directly.
                BloomFilterWhitelistingEngine whitelistingEngine = Manager.WhitelistingAnalysisEngine.Whitelist as BloomFilterWhitelistingEngine;
                whitelistingEngine.PropertyChanged += new PropertyChangedEventHandler(WhitelistingAnalysisEngine_PropertyChanged);
                // Assigning this runs ApplyWhitelistFilter, but IsMD5 is still false at this
                // point, so that call returns without effect.
                HideWhitelistedItems = whitelistingEngine.HideByDefault;
            }

            SupportsAcquisitionHistoryRequesting = true;

        }

        /// <summary>
        /// Keeps HideWhitelistedItems in step with the engine's HideByDefault; other property names
        /// are ignored.
        /// </summary>
        void WhitelistingAnalysisEngine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HideByDefault":
                    BloomFilterWhitelistingEngine whitelistingEngine = sender as BloomFilterWhitelistingEngine;
                    if (whitelistingEngine != null)
                    {
                        HideWhitelistedItems = whitelistingEngine.HideByDefault;
                    }
                    break;
                default:
                    break;
            }

        }
        #endregion
        #region Whitelisting Event Handlers
        /// <summary>
        /// A changed whitelist only alters the results of MD5 views, so other views skip the
        /// requery.
        /// </summary>
        void WhitelistingAnalysisEngine_WhitelistUpdated(object sender, EventArgs e)
        {
            if (IsMD5)
            {
                Refresh();
            }
        }
        #endregion
        #region Fields
        /// <summary>
        /// Supplied by whoever configures the view; ApplyWhitelistFilter skips hiding or showing
        /// while the matching command is null.
        /// </summary>
        private WhitelistFilterCommand applyWhitelistFilterCommand;
        private WhitelistFilterCommand removeWhitelistFilterCommand;

        #endregion Fields
        #region Whitelist Filtering
        public WhitelistFilterCommand ApplyWhitelistFilterCommand
        {
            get
            {
                return applyWhitelistFilterCommand;
            }
            set
            {
                if (value != applyWhitelistFilterCommand)
                {
                    OnPropertyChanging("ApplyWhitelistFilterCommand");
                    applyWhitelistFilterCommand = value;
                    OnPropertyChanged("ApplyWhitelistFilterCommand");
                }
            }
        }
        public WhitelistFilterCommand RemoveWhitelistFilterCommand
        {
            get
            {
                return removeWhitelistFilterCommand;
            }
            set
            {
                if (value != removeWhitelistFilterCommand)
                {
                    OnPropertyChanging("RemoveWhitelistFilterCommand");
                    removeWhitelistFilterCommand = value;
                    OnPropertyChanged("RemoveWhitelistFilterCommand");
                }
            }
        }
        #endregion Whitelist Filtering
        #region MD5
        private bool hideWhitelistedItems = false;
        /// <summary>
        /// No equality check, so every assignment, even of the current value, reruns
        /// ApplyWhitelistFilter through OnPropertyChanged.
        /// </summary>
        public bool HideWhitelistedItems
        {
            get
            {
                return hideWhitelistedItems;
            }
            set
            {
                OnPropertyChanging("HideWhitelistedItems");
                hideWhitelistedItems = value;
                OnPropertyChanged("HideWhitelistedItems");
            }
        }

        private bool isMD5 = false;
        /// <summary>
        /// Gates all whitelist work in this class. While it is false, both UpdateWhiteListFilters
        /// overloads, InitializeWhitelistFilterSpec, ApplyWhitelistFilter and the WhitelistUpdated
        /// refresh do nothing. Setting it does not apply the filter by itself.
        /// </summary>
        public bool IsMD5
        {
            get
            {
                return isMD5;
            }
            set
            {
                if (value != isMD5)
                {
                    OnPropertyChanging("IsMD5");
                    isMD5 = value;
                    OnPropertyChanged("IsMD5");
                }
            }
        }
        #endregion MD5
        #region Whitelist Filtering
        /// <summary>
        /// Rebuilds the whitelist spec from the engine's current HideByDefault, taking the audit
        /// type from the apply command. It requires both commands, edits the filter only and does
        /// not refresh.
        /// </summary>
        public void UpdateWhiteListFilters()
        {
            if(ApplyWhitelistFilterCommand == null || RemoveWhitelistFilterCommand == null || !IsMD5)
            {
                return;
            }
            BloomFilterWhitelistingEngine whitelistingEngine = Manager.WhitelistingAnalysisEngine.Whitelist as BloomFilterWhitelistingEngine;
            this.UpdateWhiteListFilters(ApplyWhitelistFilterCommand.FilterType, whitelistingEngine.HideByDefault);
        }
        /// <summary>
        /// Both audit types lead to the same call; the type only matters inside
        /// InitializeWhitelistFilterSpec. Values outside the enum fall through with no change.
        /// </summary>
        public void UpdateWhiteListFilters(WhitelistFilterAuditType auditType, bool hideWhitelistItems)
        {
            if(!IsMD5)
            {
                return;
            }
            switch (auditType)
            {
                case WhitelistFilterAuditType.MemorySections:
                    {
                        InitializeWhitelistFilterSpec(auditType, hideWhitelistItems);
                        return;
                    }
                case WhitelistFilterAuditType.Devices:
                    {
                        InitializeWhitelistFilterSpec(auditType, hideWhitelistItems);
                        return;
                    }   
            }
        }
        /// <summary>
        /// When hiding, builds a top spec named "Whitelist" that is ANDed with the root filter. It
        /// holds an OR group on IsMD5InWhitelist, either equal to 0 or NotEqual with FilterValue
        /// left unset. For MemorySections it adds an AND group requiring Hashes_Md5Sum not equal to
        /// 0, together with a matching IsMemD5InWhitelist pair. When showing, it removes that spec.
        /// </summary>
        private void InitializeWhitelistFilterSpec(WhitelistFilterAuditType auditType, bool hideWhitelistItems)
        {
            if(IsMD5)
            {
                // A missing FilterSpecs collection is created so the Add and Remove calls below
                // have a target.
                if(this.Filter.FilterSpecs == null)
                {
                    this.Filter.FilterSpecs = new FilterSpecs();
                }

                if (hideWhitelistItems)
                {
                    FilterSpec topFilter = new FilterSpec { FilterCondition = FilterCondition.AND };
                    topFilter.FilterName = "Whitelist";
                    FilterSpec whiteLstExistFilter = new FilterSpec();
                    whiteLstExistFilter.FilterField = "IsMD5InWhitelist";
                    whiteLstExistFilter.FilterOperator = FilterOperator.Equal;
                    whiteLstExistFilter.FilterValue = 0;
                    whiteLstExistFilter.FilterCondition = FilterCondition.OR;
                    FilterSpec whitelistFilter = new FilterSpec();
                    whitelistFilter.FilterField = "IsMD5InWhitelist";
                    whitelistFilter.FilterOperator = FilterOperator.NotEqual;
                    whitelistFilter.FilterCondition = FilterCondition.OR;
                    FilterSpec whitelistFilterSet = new FilterSpec { FilterCondition = FilterCondition.OR };
                    whitelistFilterSet.FilterSpecs.Add(whiteLstExistFilter);
                    whitelistFilterSet.FilterSpecs.Add(whitelistFilter);


                    // Stays null except for MemorySections, so Devices gets only the
                    // IsMD5InWhitelist group.
                    FilterSpec whitelistMemoryFilter = null;


                    if (auditType == WhitelistFilterAuditType.MemorySections)
                    {
                        FilterSpec memoryValueFilter = new FilterSpec();
                        memoryValueFilter.FilterField = "Hashes_Md5Sum";
                        memoryValueFilter.FilterOperator = FilterOperator.NotEqual;
                        memoryValueFilter.FilterValue = 0;  
                        memoryValueFilter.FilterCondition = FilterCondition.AND;

                        FilterSpec memWhiteListFilterExists = new FilterSpec();
                        memWhiteListFilterExists.FilterField = "IsMemD5InWhitelist";
                        memWhiteListFilterExists.FilterOperator = FilterOperator.Equal;                        
                        memWhiteListFilterExists.FilterValue = 0;
                        memWhiteListFilterExists.FilterCondition = FilterCondition.OR;
                        FilterSpec memWhitelistFilter = new FilterSpec();
                        memWhitelistFilter.FilterField = "IsMemD5InWhitelist";
                        memWhitelistFilter.FilterOperator = FilterOperator.NotEqual;
                        memWhitelistFilter.FilterCondition = FilterCondition.OR;
                        FilterSpec memFilterSpec = new FilterSpec {FilterCondition = FilterCondition.AND};
                        memFilterSpec.FilterSpecs.Add(memWhiteListFilterExists);
                        memFilterSpec.FilterSpecs.Add(memWhitelistFilter);
                        whitelistMemoryFilter = new FilterSpec { FilterCondition = FilterCondition.AND };
                        whitelistMemoryFilter.FilterSpecs.Add(memoryValueFilter);
                        whitelistMemoryFilter.FilterSpecs.Add(memFilterSpec);
                    }
                    // Order inside the top spec: the IsMD5InWhitelist group first, then the memory
                    // group when present.
                    topFilter.FilterSpecs.Add(whitelistFilterSet);
                    if (whitelistMemoryFilter != null)
                    {
                        topFilter.FilterSpecs.Add(whitelistMemoryFilter);
                    }
                    // Any earlier top node with this name is removed before the new one is appended. The
                    // show branch removes only the first node it finds with this name.
                    foreach (FilterSpec existing in this.Filter.FilterSpecs.Cast<FilterSpec>().Where(f => "Whitelist".Equals(f.FilterName)).ToList())
                    {
                        this.Filter.FilterSpecs.Remove(existing);
                    }
                    // Appending places the whitelist spec after any id, find or dynamic specs
                    // already in the root.
                    this.Filter.FilterSpecs.Add(topFilter);
                }
                else
                {
                    FilterSpec filterToRemove = null;

                    if (this.Filter != null && this.Filter.FilterSpecs.Count > 0)
                    {
                        // The match is remembered and removed after the loop, so the collection is
                        // not changed while foreach enumerates it; specs with a null or empty
                        // FilterName are skipped.
                        foreach (FilterSpec filter in this.Filter.FilterSpecs)
                        {
                            if(!String.IsNullOrEmpty(filter.FilterName) &&  filter.FilterName.Equals("Whitelist"))
                            {
                                filterToRemove = filter;
                                break;
                            }
                        }
                        if (filterToRemove != null)
                        {
                            this.Filter.FilterSpecs.Remove(filterToRemove);
                        }
                    }
                }
            }            
        }
        /// <summary>
        /// Runs the apply or remove command according to HideWhitelistedItems, only for MD5 views
        /// with an open database. The refresh happens in the completion handlers, not here.
        /// </summary>
        public void ApplyWhitelistFilter()
        {
            if(!IsMD5 || Database == null || !Database.IsOpen)
            {
                return;
            }
            if (HideWhitelistedItems)
            {
                if (ApplyWhitelistFilterCommand != null && ApplyWhitelistFilterCommand.CanExecute(null))
                {
                    // The completion handler is attached for this run only and detaches itself
                    // when it fires.
                    ApplyWhitelistFilterCommand.ExecuteCompleted += new EventHandler(HideWhitelistFilterCommand_ExecuteCompleted);
                    ApplyWhitelistFilterCommand.Execute(null);
                }
            }
            else if (RemoveWhitelistFilterCommand != null && RemoveWhitelistFilterCommand.CanExecute(null))
            {
                RemoveWhitelistFilterCommand.ExecuteCompleted += new EventHandler(ShowWhitelistFilterCommand_ExecuteCompleted);
                RemoveWhitelistFilterCommand.Execute(null);
            }
        }
        #endregion Whitelist Filtering
        #region Completion Events for Whitelist Filtering
        void HideWhitelistFilterCommand_ExecuteCompleted(object sender, EventArgs e)
        {
            // Removing a newly created delegate works because delegate removal matches by target
            // and method, so this detaches the handler added in ApplyWhitelistFilter before
            // requerying.
            ApplyWhitelistFilterCommand.ExecuteCompleted -= new EventHandler(HideWhitelistFilterCommand_ExecuteCompleted);
            Refresh();
        }
        void ShowWhitelistFilterCommand_ExecuteCompleted(object sender, EventArgs e)
        {
            // Same self-detaching pattern as the hide handler, followed by a refresh so the
            // whitelisted rows reappear.
            RemoveWhitelistFilterCommand.ExecuteCompleted -= new EventHandler(ShowWhitelistFilterCommand_ExecuteCompleted);
            Refresh();
        }
        #endregion Completion Events for Whitelist Filtering
        #region Query Items
        // QueryItems is called by the datagrid to obtain data, the asyncqueryinfo contains the start index and
        // the number of items requested.
        // Implementations must set asyncQueryInfo.AsyncState to the current state prior to calling
        // asyncQueryInfo.EndQuery or use the QueryItemsCommand to handle session checking, querying,
        // and gridview marshalling.
        public virtual void QueryItems(Object sender, QueryItemsEventArgs e)
        {
            // Every page request goes through the one shared command, which stacks the request
            // when a query is already running.
            QueryItemsCommand.Execute(e);
        }

        /// <summary>
        /// Created on first use, one per view model, so all page requests share one queue and one
        /// busy state.
        /// </summary>
        public VirtualizedQueryItemsCommand QueryItemsCommand
        {
            get
            {
                if (queryItemsCommand == null)
                {
                    queryItemsCommand = new VirtualizedQueryItemsCommand(this);
                }
                return queryItemsCommand;
            }
        }

        /// <summary>
        /// Total from the last completed count query; it reaches the grid only while CountLoaded is
        /// true.
        /// </summary>
        private int count;
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                if (value != count)
                {
                    OnPropertyChanging("Count");
                    count = value;
                    OnPropertyChanged("Count");
                }
            }
        }

        /// <summary>
        /// Refresh() clears it so the next QueryItemCount queries again; the count completion sets
        /// it through Refresh(true) after storing Count.
        /// </summary>
        private bool countLoaded;
        public bool CountLoaded
        {
            get
            {
                return countLoaded;
            }
            set
            {
                if (value != countLoaded)
                {
                    OnPropertyChanging("CountLoaded");
                    countLoaded = value;
                    OnPropertyChanged("CountLoaded");
                }
            }
        }

        /// <summary>
        /// Created on the first uncached count request and reused afterwards. OnFilterSpecsChanged
        /// cancels it instead of refreshing.
        /// </summary>
        BackgroundWorker worker;
        /// <summary>
        /// Answers the grid at once: the cached Count when loaded, otherwise 0 while a background
        /// count starts. If a count is already running, it is cancelled, and the completion handler
        /// starts a fresh one. For example, two requests while the count is stale: the first starts
        /// the worker, the second cancels it, and the restarted run supplies Count.
        /// </summary>
        public virtual void QueryItemCount(object sender, QueryItemCountEventArgs e)
        {
            // if we already have the count, use it
            if (CountLoaded)
            {
                if (e != null)
                {
                    e.Count = Count;
                }
            }
            else
            {
                // otherwise, query for it.
                if (worker == null)
                {
                    worker = new BackgroundWorker();
                    worker.WorkerSupportsCancellation = true;
                    worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                }

                if (!worker.IsBusy)
                {
                    // Starts only when idle, because BackgroundWorker throws if RunWorkerAsync is
                    // called while it is busy.
                    worker.RunWorkerAsync();
                }
                else
                {
                    worker.CancelAsync();
                }

                if (e != null)
                {
                    // The 0 stands until the count arrives. Refresh(true) then raises
                    // RefreshRequested with CountLoaded set, so the next call returns the real
                    // Count.
                    e.Count = 0;
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and reads Filter, QueryBuilder and Database from there.
        /// Exceptions are handed back as the Result instead of being thrown, and a cancellation
        /// flagged during the query discards the result.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // if the database is not open, don't do anything.
                if (Database == null || !Database.IsOpen)
                {
                    // A closed or missing database counts as 0 rows, which the completion handler
                    // parses and stores like any other total.
                    e.Result = 0;
                    return;
                }

                // query using the base that doesn't have sorting
                QueryParameter[] parameters = null;
                // Builds the count query from the filter alone, without paging or sort
                // descriptions.
                String sql = QueryBuilder.BuildCountQuery(Filter, out parameters);
                Object result = Database.ExecuteScalar(sql, parameters);

                // Cancellation is checked only after ExecuteScalar returns, so a cancelled count
                // still runs its query to the end before being dropped.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                }
                else
                {
                    e.Result = result;
                }
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// On cancellation it starts the worker again, which is how a cancel elsewhere turns into a
        /// recount with the current filter.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    worker.RunWorkerAsync();
                    return;
                }

                // An exception captured in DoWork is rethrown here on the completion side, leaving
                // Count and CountLoaded unchanged.
                Exception resultException = e.Result as Exception;
                if (resultException != null)
                {
                    throw resultException;
                }

                // The scalar is parsed through its string form, so any numeric type whose text is
                // an integer works; for example, a long 1500 gives Count 1500.
                Count = Int32.Parse(e.Result.ToString());
                Refresh(true);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Marks the count stale and raises RefreshRequested; the next QueryItemCount then starts a
        /// new count.
        /// </summary>
        public virtual void Refresh()
        {
            Refresh(false);
        }

        /// <summary>
        /// Only the count completion passes true, after Count holds the new total.
        /// </summary>
        protected void Refresh(Boolean countLoaded)
        {
            this.CountLoaded = countLoaded;
            OnRefreshRequested();
        }

        public event EventHandler RefreshRequested;
        protected virtual void OnRefreshRequested()
        {
            if (RefreshRequested != null)
            {
                // Handlers run synchronously on whichever thread called Refresh.
                RefreshRequested(this, EventArgs.Empty);
            }
        }

        private Object selectedItem;
        public Object SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                if (value != selectedItem)
                {
                    OnPropertyChanging("SelectedItem");
                    selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public event EventHandler SelectedItemChanged;
        protected virtual void OnSelectedItemChanged()
        {
            if (SelectedItemChanged != null)
            {
                SelectedItemChanged(this, EventArgs.Empty);
            }
        }

        // commands

        private List<ContextMenuUserViewModelCommand> contextCommands;
        /// <summary>
        /// Built on first access through the virtual InitializeContextCommands, so subclasses can
        /// supply their own list; later calls return the same list instance.
        /// </summary>
        public List<ContextMenuUserViewModelCommand> ContextCommands
        {
            get
            {
                if (contextCommands == null)
                {
                    contextCommands = InitializeContextCommands();
                }
                return contextCommands;
            }
        }

        protected virtual List<ContextMenuUserViewModelCommand> InitializeContextCommands()
        {
            // Default menu of two copy commands; the first includes column headers.
            return new List<ContextMenuUserViewModelCommand>()
            {
                new CopyViewModelCommand(this)
                {
                    Title = "Copy with headers",
                    IncludeColumnHeaders = true,
                },
                new CopyViewModelCommand(this)
                {
                    Title = "Copy",
                }
            };
        }
        public virtual List<ContextMenuUserViewModelCommand> GetContextCommands()
        {
            return ContextCommands;
        }
        #endregion

        #region logging
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Runs page queries for its view model one at a time. Requests that arrive while Worker is
        /// busy are stacked, and completion starts the newest one.
        /// </summary>
        public class VirtualizedQueryItemsCommand : UserViewModelCommand
        {
            public VirtualizedQueryItemsCommand(UserViewModel model)
                : base(model)
            {
                IsManaged = false;
            }
            /// <summary>
            /// A stack, so waiting requests run newest first; each completion pops at most one.
            /// </summary>
            private Stack<QueryItemsEventArgs> queuedQueries = new Stack<QueryItemsEventArgs>();
            public Stack<QueryItemsEventArgs> QueuedQueries
            {
                get
                {
                    return queuedQueries;
                }
                set
                {
                    if (value != queuedQueries)
                    {
                        OnPropertyChanging("QueuedQueries");
                        queuedQueries = value;
                        OnPropertyChanged("QueuedQueries");
                    }
                }
            }

            /// <summary>
            /// Checks the parameter type, then either stacks the request while the base worker is
            /// busy or passes it on to base.Execute.
            /// </summary>
            public override void Execute(object parameter)
            {
                QueryItemsEventArgs eventArgs = parameter as QueryItemsEventArgs;
                if (eventArgs == null)
                {
                    // Any parameter that is not QueryItemsEventArgs is rejected here and again in
                    // ExecuteCommand.
                    throw new ApplicationException("Invalid parameter for query item count");
                }

                if (Worker != null && Worker.IsBusy)
                {
                    QueuedQueries.Push(eventArgs);
                    return;
                }

                base.Execute(parameter);
            }

            /// <summary>
            /// Shared between ExecuteCommand and ExecuteCommandCompleted; true when the last
            /// successful page came back shorter than requested.
            /// </summary>
            bool refreshneeded = false;
            /// <summary>
            /// Builds a paged select from the model's Filter and the grid's sort order, loads every
            /// row into a DataTable, and ends the async query with the rows only when the page is
            /// full.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                QueryItemsEventArgs eventArgs = parameter as QueryItemsEventArgs;
                if (eventArgs == null)
                {
                    throw new ApplicationException("Invalid parameter for query item count");
                }

                try
                {
                    // get the model
                    VirtualizedGridViewModel model = ViewModel as VirtualizedGridViewModel;
                    if (model == null)
                    {
                        throw new ApplicationException("Invalid model or table name");
                    }

                    // A closed database becomes an error on the query info through the catch
                    // below.
                    if (model.Database == null || !model.Database.IsOpen)
                    {
                        throw new ApplicationException("Can not execute query, database is not open");
                    }

                    int startIndex = eventArgs.AsyncQueryInfo.StartIndex;
                    int queryCount = eventArgs.AsyncQueryInfo.RequestedItemCount;

                    //query the db
                    QueryParameter[] parameters = null;
                    // Sort descriptions come from the collection view when there is one; otherwise
                    // null is passed.
                    String sql = model.QueryBuilder.BuildSelectQuery(queryCount, startIndex, (eventArgs.CollectionView == null) ? null : eventArgs.CollectionView.SortDescriptions, model.Filter, out parameters);
                    IDataReader reader = model.Database.ExecuteReader(sql, parameters);
                    Object[] items = null;

                    // load the records into a datatable
                    DataTable table = new DataTable();
                    // Load consumes the whole reader; CopyTo below then fills the array with
                    // DataRowView objects from the default view.
                    table.Load(reader);

                    // get the data from the data table...
                    items = new Object[table.Rows.Count];
                    table.DefaultView.CopyTo(items, 0);

                    // reflect the new totals
                    if (eventArgs.AsyncQueryInfo.RequestedItemCount > items.Length)
                    {
                        // A short page means the cached total is stale; for example, 100 rows
                        // requested but 60 returned. The query is left open, and completion calls
                        // Refresh so the count is fetched again.
                        refreshneeded = true;
                    }
                    else
                    {
                        refreshneeded = false;
                        // AsyncState is cleared before EndQuery, as QueryItems requires.
                        eventArgs.AsyncQueryInfo.AsyncState = null;
                        eventArgs.AsyncQueryInfo.EndQuery(items);
                    }
                }
                catch (Exception ex)
                {
                    // Errors go to the query info instead of propagating, and refreshneeded keeps
                    // the value from the previous successful page.
                    eventArgs.AsyncQueryInfo.Error = ex;
                }
            }

            /// <summary>
            /// Starts the newest stacked request, if any, under a lock on the command, then
            /// refreshes the model when the finished page was short.
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
                lock (this)
                {
                    if (QueuedQueries.Count > 0)
                    {
                        Execute(QueuedQueries.Pop());
                    }
                }

                if (!refreshneeded)
                {
                    return;
                }

                VirtualizedGridViewModel model = ViewModel as VirtualizedGridViewModel;
                if (model == null)
                {
                    throw new ApplicationException("Invalid model");
                }

                model.Refresh();
            }
        }

        /// <summary>
        /// Backing field for the lazily created QueryItemsCommand.
        /// </summary>
        private VirtualizedQueryItemsCommand queryItemsCommand;
    }
}
