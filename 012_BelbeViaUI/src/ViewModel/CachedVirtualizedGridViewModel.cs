using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Xceed.Wpf.DataGrid;
using BelbeVia.Data;
using BelbeVia.UI.Commands;
using BelbeVia.UI.ViewModel.Properties;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Grid view model paging through a cache table. BaseQuery (with %WHERE CLAUSE% and
    /// %SORT CLAUSE%) selects the MasterID of every row that passes the filters, in sort order;
    /// the database keeps that result as a cache table (one per query, sort and parameters).
    /// PageQuery (with %CACHEDTABLENAME% and %PAGING CLAUSE%) then reads one page of full rows by
    /// the cache table's rowid, which is the 1-based position of the row in the grid.
    /// </summary>
    public class CachedVirtualizedGridViewModel : UserViewModel, IVirtualizedGridViewModel
    {
        #region Logging

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Cache Manager

        private static CacheManager cacheManager = new CacheManager();

        /// <summary>
        /// Tells every cached grid which audit type's cached rows have become stale.
        /// </summary>
        public static CacheManager CacheManager
        {
            get { return cacheManager; }
            set { cacheManager = value; }
        }

        /// <summary>
        /// A change of the rows of this grid's audit type clears the cache at once; derived grids
        /// may defer the clear until they are shown again.
        /// </summary>
        protected virtual void CacheManager_CacheInvalidated(object sender, CacheInvalidatedEventArgs args)
        {
            if (args == null || args.AuditType == this.AuditType)
            {
                this.ClearCache();
            }
        }

        /// <summary>
        /// Set when the cache should be cleared the next time the grid is shown.
        /// </summary>
        public bool DeferredCacheClearRequested
        {
            get { return deferredCacheClearRequested; }
            set
            {
                if (value != deferredCacheClearRequested)
                {
                    OnPropertyChanging("DeferredCacheClearRequested");
                    deferredCacheClearRequested = value;
                    OnPropertyChanged("DeferredCacheClearRequested");
                }
            }
        }
        private bool deferredCacheClearRequested;

        /// <summary>
        /// Drops the session's cache tables of this grid's query (they hold the rows as they were
        /// when cached) and refreshes, so the rows are selected again.
        /// </summary>
        public virtual void ClearCache()
        {
            this.DeferredCacheClearRequested = false;
            IDatabaseInterface database = Database;
            if (database != null && database.IsOpen && !string.IsNullOrEmpty(BaseQuery))
            {
                foreach (System.Data.DataRow row in database.ExecuteQueryEnumerable("SELECT Name FROM CacheLookup WHERE BaseQuery = @base;", new QueryParameter("@base", BaseQuery)).ToList())
                {
                    // The name is a table name made by the database (Cache_ and a GUID); anything
                    // else is not spliced into the statement.
                    string name = row["Name"] as string;
                    if (name != null && System.Text.RegularExpressions.Regex.IsMatch(name, @"^\w+$"))
                    {
                        database.ExecuteNonQuery(string.Format("DROP TABLE IF EXISTS Cache.{0};", name));
                    }
                }
                database.ExecuteNonQuery("DELETE FROM CacheLookup WHERE BaseQuery = @base;", new QueryParameter("@base", BaseQuery));
            }
            this.Refresh();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a grid with details, tag menu, id and constituent filtering enabled.
        /// </summary>
        public CachedVirtualizedGridViewModel()
            : base()
        {
            CacheManager.CacheInvalidated += this.CacheManager_CacheInvalidated;
        }

        #endregion

        #region Identification

        private string name;
        private AuditTypeContext context;
        private AuditType auditType;
        private ColumnProfiles columnProfiles;

        /// <summary>
        /// The grid's name, used for its layout.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    OnPropertyChanging("Name");
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// The context the grid is shown in.
        /// </summary>
        public AuditTypeContext Context
        {
            get { return context; }
            set
            {
                if (value != context)
                {
                    OnPropertyChanging("Context");
                    context = value;
                    OnPropertyChanged("Context");
                }
            }
        }

        /// <summary>
        /// The audit type of the rows.
        /// </summary>
        public AuditType AuditType
        {
            get { return auditType; }
            set
            {
                if (value != auditType)
                {
                    OnPropertyChanging("AuditType");
                    auditType = value;
                    OnPropertyChanged("AuditType");
                }
            }
        }

        /// <summary>
        /// Runs after AuditType changed.
        /// </summary>
        protected virtual void OnAuditTypeChanged()
        {
        }

        /// <summary>
        /// The columns of the grid; setting them hands each column's filter this grid.
        /// </summary>
        public ColumnProfiles ColumnProfiles
        {
            get { return columnProfiles; }
            set
            {
                if (value != columnProfiles)
                {
                    OnPropertyChanging("ColumnProfiles");
                    columnProfiles = value;
                    OnPropertyChanged("ColumnProfiles");
                    // Each column's filter popup applies its filter to this grid.
                    if (value != null && value.Profiles != null)
                    {
                        foreach (ColumnProfile profile in value.Profiles.Where(p => p.AdvancedColumnFilter != null))
                        {
                            profile.AdvancedColumnFilter.VirtualizedGridViewModel = this;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True once the view has applied the column layout.
        /// </summary>
        public bool LayoutInitialized { get; set; }

        /// <summary>
        /// Binding path of the value shown while scrolling.
        /// </summary>
        public string ScrollToolTipBindingPath { get; set; }

        /// <summary>
        /// Whether rows of the grid lead on to other views.
        /// </summary>
        public bool SupportsNavigation { get; set; }

        #endregion

        #region Queries

        /// <summary>
        /// The query that selects the MasterID (and the fields the filters use) of every row.
        /// </summary>
        public string BaseQuery { get; set; }

        /// <summary>
        /// The query that reads one page of full rows from the cache table.
        /// </summary>
        public string PageQuery { get; set; }

        /// <summary>
        /// The session database.
        /// </summary>
        public IDatabaseInterface Database
        {
            get { return Manager != null ? Manager.Database : null; }
        }

        /// <summary>
        /// Builds the SQL of the session database.
        /// </summary>
        public IQueryUtil QueryUtil
        {
            get { return (Manager != null && Manager.DatabaseFactory != null) ? Manager.DatabaseFactory.GetQueryUtil() : null; }
        }

        /// <summary>
        /// The current sort; the grid's sort while it has one, else the column profiles' default.
        /// </summary>
        public SortDescriptionCollection Sort
        {
            get
            {
                if (sort == null && ColumnProfiles != null)
                {
                    return ColumnProfiles.GetSortDescription();
                }
                return sort;
            }
            set
            {
                if (value != sort)
                {
                    OnPropertyChanging("Sort");
                    sort = value;
                    OnPropertyChanged("Sort");
                }
            }
        }
        private SortDescriptionCollection sort;

        /// <summary>
        /// Whether the analyses this grid depends on finishing refresh it.
        /// </summary>
        public bool RefreshOnAnalysisCompletion { get; set; } = true;

        /// <summary>
        /// Reloads the rows once the analyses the grid depends on have completed.
        /// </summary>
        public override void RefreshAnalysisDependencies()
        {
            base.RefreshAnalysisDependencies();
            if (RefreshOnAnalysisCompletion && AnalysisCompleted)
            {
                this.Refresh();
            }
        }

        #endregion

        #region Filters

        private IFilterSpec filter;
        private IFilterSpec primaryFilter;
        private IFilterSpec secondaryFilter;
        private IFilterSpec constituentFilter;
        private long? idFilter;
        private string hashFilter;
        private string idFilterField = "ParentID";
        private string hashFilterField = "Hash";
        private bool idFilterEnabled = true;
        private bool constituentsFiltered = true;

        /// <summary>
        /// The filter the rows are counted and paged with: GetFilters() as it stood at the last
        /// filter change (a column filter applied, a fixed filter set). Setting it refreshes the grid.
        /// </summary>
        public IFilterSpec Filter
        {
            get { return filter; }
            set
            {
                if (value != filter)
                {
                    OnPropertyChanging("Filter");
                    filter = value;
                    OnPropertyChanged("Filter");
                    if (!SupressRefresh)
                    {
                        this.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// A fixed filter of the grid (for example the record type of a DNS grid).
        /// </summary>
        public IFilterSpec PrimaryFilter
        {
            get { return primaryFilter; }
            set { SetFilterProperty(ref primaryFilter, value, "PrimaryFilter"); }
        }

        /// <summary>
        /// A further filter applied alongside Filter.
        /// </summary>
        public IFilterSpec SecondaryFilter
        {
            get { return secondaryFilter; }
            set { SetFilterProperty(ref secondaryFilter, value, "SecondaryFilter"); }
        }

        /// <summary>
        /// The filter that keeps only the constituent rows, applied while ConstituentsFiltered.
        /// </summary>
        public IFilterSpec ConstituentFilter
        {
            get { return constituentFilter; }
            set { SetFilterProperty(ref constituentFilter, value, "ConstituentFilter"); }
        }

        /// <summary>
        /// Whether ConstituentFilter applies.
        /// </summary>
        public bool ConstituentsFiltered
        {
            get { return constituentsFiltered; }
            set
            {
                if (value != constituentsFiltered)
                {
                    OnPropertyChanging("ConstituentsFiltered");
                    constituentsFiltered = value;
                    OnPropertyChanged("ConstituentsFiltered");
                    OnFiltersChanged();
                }
            }
        }

        /// <summary>
        /// Limits the rows to those whose IdFilterField equals this id (the rows of one parent).
        /// </summary>
        public long? IdFilter
        {
            get { return idFilter; }
            set
            {
                if (value != idFilter)
                {
                    OnPropertyChanging("IdFilter");
                    idFilter = value;
                    OnPropertyChanged("IdFilter");
                    OnFiltersChanged();
                }
            }
        }

        /// <summary>
        /// Whether IdFilter applies.
        /// </summary>
        public bool IDFilterEnabled
        {
            get { return idFilterEnabled; }
            set
            {
                if (value != idFilterEnabled)
                {
                    OnPropertyChanging("IDFilterEnabled");
                    idFilterEnabled = value;
                    OnPropertyChanged("IDFilterEnabled");
                    OnFiltersChanged();
                }
            }
        }

        /// <summary>
        /// Limits the rows to those whose HashFilterField equals this hash.
        /// </summary>
        public string HashFilter
        {
            get { return hashFilter; }
            set
            {
                if (value != hashFilter)
                {
                    OnPropertyChanging("HashFilter");
                    hashFilter = value;
                    OnPropertyChanged("HashFilter");
                    OnFiltersChanged();
                }
            }
        }

        /// <summary>
        /// The field IdFilter compares.
        /// </summary>
        public string IdFilterField
        {
            get { return idFilterField; }
            set { idFilterField = value; }
        }

        /// <summary>
        /// The field HashFilter compares.
        /// </summary>
        public string HashFilterField
        {
            get { return hashFilterField; }
            set { hashFilterField = value; }
        }

        /// <summary>
        /// The field holding a row's item summary id.
        /// </summary>
        public string ItemSummaryIDField { get; set; } = "ItemSummaryID";

        /// <summary>
        /// Whether the grid offers to apply a selection as a filter.
        /// </summary>
        public bool EnableApplyAsFilterOption { get; set; } = true;

        /// <summary>
        /// All filters of the grid, ANDed: the column filters of the column profiles, the fixed,
        /// secondary and constituent filters, and the id and hash filters.
        /// </summary>
        public virtual IFilterSpec GetFilters()
        {
            ComplexFilterSpec filters = new ComplexFilterSpec { FilterCondition = FilterCondition.AND };
            if (ColumnProfiles != null)
            {
                AddColumnFilters(filters);
            }
            AddFilter(filters, PrimaryFilter);
            AddFilter(filters, SecondaryFilter);
            if (ConstituentsFiltered)
            {
                AddFilter(filters, ConstituentFilter);
            }
            if (IDFilterEnabled && IdFilter.HasValue && !string.IsNullOrEmpty(IdFilterField))
            {
                filters.Filters.Add(new SimpleFilterSpec { FilterField = IdFilterField, FilterOperator = FilterOperator.Equal, FilterValue = IdFilter.Value });
            }
            if (!string.IsNullOrEmpty(HashFilter) && !string.IsNullOrEmpty(HashFilterField))
            {
                filters.Filters.Add(new SimpleFilterSpec { FilterField = HashFilterField, FilterOperator = FilterOperator.Equal, FilterValue = HashFilter });
            }
            return filters;
        }

        /// <summary>
        /// Adds the filter each column has (its advanced column filter).
        /// </summary>
        private void AddColumnFilters(ComplexFilterSpec filters)
        {
            if (ColumnProfiles.Profiles == null)
            {
                return;
            }
            foreach (ColumnProfile profile in ColumnProfiles.Profiles)
            {
                AddFilter(filters, profile.GetAdvancedFindFilter());
            }
        }

        private static void AddFilter(ComplexFilterSpec filters, IFilterSpec spec)
        {
            if (spec == null)
            {
                return;
            }
            ComplexFilterSpec complex = spec as ComplexFilterSpec;
            if (complex != null && complex.Filters.Count == 0)
            {
                return;
            }
            filters.Filters.Add(spec);
        }

        /// <summary>
        /// A filter changed: Filter is made again from all filters, and (unless refreshes are
        /// suppressed) the rows are counted and paged again.
        /// </summary>
        public virtual void OnFiltersChanged()
        {
            this.Filter = GetFilters();
        }

        /// <summary>
        /// The filter of the current rows (Filter, or all filters before any filter change).
        /// </summary>
        private IFilterSpec CurrentFilter
        {
            get
            {
                if (filter == null)
                {
                    filter = GetFilters();
                }
                return filter;
            }
        }

        /// <summary>
        /// While set, filter changes do not refresh the grid (the caller refreshes once at the
        /// end).
        /// </summary>
        public bool SupressRefresh { get; set; }

        private void SetFilterProperty(ref IFilterSpec field, IFilterSpec value, string property)
        {
            if (value != field)
            {
                OnPropertyChanging(property);
                field = value;
                OnPropertyChanged(property);
                OnFiltersChanged();
            }
        }

        #endregion

        #region Find

        private bool findEnabled = true;
        private string findValue;
        private List<long> findResults;
        private bool hasFindResults;
        private string findStatusText;
        private int selectedIndex;

        /// <summary>
        /// Whether find is offered.
        /// </summary>
        public bool FindEnabled
        {
            get { return findEnabled; }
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

        /// <summary>
        /// The text to find.
        /// </summary>
        public string FindValue
        {
            get { return findValue; }
            set
            {
                if (value != findValue)
                {
                    OnPropertyChanging("FindValue");
                    findValue = value;
                    OnPropertyChanged("FindValue");
                }
            }
        }

        /// <summary>
        /// Template of the find filter; the columns' find filter when not set.
        /// </summary>
        public IFilterSpec FindFilterTemplate { get; set; }

        /// <summary>
        /// The value of the last find run.
        /// </summary>
        public string PreviousFindValue { get; set; }

        /// <summary>
        /// The rows (cache rowids) that matched the last find.
        /// </summary>
        public List<long> FindResults
        {
            get { return findResults; }
            set
            {
                if (value != findResults)
                {
                    OnPropertyChanging("FindResults");
                    findResults = value;
                    OnPropertyChanged("FindResults");
                }
            }
        }

        /// <summary>
        /// Whether the last find matched.
        /// </summary>
        public bool HasFindResults
        {
            get { return hasFindResults; }
            set
            {
                if (value != hasFindResults)
                {
                    OnPropertyChanging("HasFindResults");
                    hasFindResults = value;
                    OnPropertyChanged("HasFindResults");
                }
            }
        }

        /// <summary>
        /// Status of the last find ("3 of 12").
        /// </summary>
        public string FindStatusText
        {
            get { return findStatusText; }
            set
            {
                if (value != findStatusText)
                {
                    OnPropertyChanging("FindStatusText");
                    findStatusText = value;
                    OnPropertyChanged("FindStatusText");
                }
            }
        }

        /// <summary>
        /// The selected row position.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value != selectedIndex)
                {
                    OnPropertyChanging("SelectedIndex");
                    selectedIndex = value;
                    OnPropertyChanged("SelectedIndex");
                }
            }
        }

        /// <summary>
        /// Finds the rows matching FindValue among the grid's rows and moves to the next one
        /// after the current find position (the first one for a new value).
        /// </summary>
        public virtual void Find()
        {
            if (!FindEnabled || string.IsNullOrEmpty(FindValue) || Database == null || !Database.IsOpen)
            {
                return;
            }

            if (FindValue != PreviousFindValue || FindResults == null)
            {
                IFilterSpec template = FindFilterTemplate ?? (ColumnProfiles != null ? ColumnProfiles.GetFindFilter() : null);
                if (template == null)
                {
                    return;
                }
                SetFilterValues(template, FindValue);

                ComplexFilterSpec findFilter = new ComplexFilterSpec { FilterCondition = FilterCondition.AND };
                findFilter.Filters.Add(template);
                QueryParameter[] findParameters;
                string whereClause = QueryUtil.BuildWhereClause(findFilter, out findParameters);
                string query = PageQuery.Replace("%CACHEDTABLENAME%", GetCacheTableName()).Replace("%PAGING CLAUSE%", whereClause);

                List<long> results = new List<long>();
                foreach (System.Data.DataRow row in Database.ExecuteQueryEnumerable(query, findParameters))
                {
                    results.Add(Convert.ToInt64(row["cachID"]));
                }
                results.Sort();
                FindResults = results;
                PreviousFindValue = FindValue;
                findPosition = -1;
            }

            HasFindResults = FindResults.Count > 0;
            if (!HasFindResults)
            {
                FindStatusText = "No matches";
                return;
            }

            findPosition = (findPosition + 1) % FindResults.Count;
            long cachID = FindResults[findPosition];
            FindStatusText = string.Format("{0} of {1}", findPosition + 1, FindResults.Count);
            SelectedIndex = (int)cachID + 1;
            OnNavigateToIndex(cachID - 1);
        }
        private int findPosition = -1;

        /// <summary>
        /// Runs Find (bound to the grid's find box).
        /// </summary>
        public FindViewModelCommand FindCommand
        {
            get
            {
                if (findCommand == null)
                {
                    findCommand = new FindViewModelCommand(this);
                }
                return findCommand;
            }
        }
        private FindViewModelCommand findCommand;

        /// <summary>
        /// Moves to the next row matching FindValue (or the text given as parameter).
        /// </summary>
        public class FindViewModelCommand : UserViewModelCommand
        {
            /// <summary>
            /// Runs at once, unmanaged.
            /// </summary>
            public FindViewModelCommand(CachedVirtualizedGridViewModel model)
                : base(model)
            {
                IsManaged = false;
                RunAsynchronously = false;
                IsSilent = true;
            }

            public override bool CanExecute(object parameter)
            {
                CachedVirtualizedGridViewModel model = ViewModel as CachedVirtualizedGridViewModel;
                return model != null && model.FindEnabled && base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
                CachedVirtualizedGridViewModel model = ViewModel as CachedVirtualizedGridViewModel;
                string value = parameter as string;
                if (!string.IsNullOrEmpty(value))
                {
                    model.FindValue = value;
                }
                model.Find();
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }

        private static void SetFilterValues(IFilterSpec spec, object value)
        {
            SimpleFilterSpec simple = spec as SimpleFilterSpec;
            if (simple != null)
            {
                simple.FilterValue = value;
                return;
            }
            ComplexFilterSpec complex = spec as ComplexFilterSpec;
            if (complex != null)
            {
                foreach (IFilterSpec child in complex.Filters)
                {
                    SetFilterValues(child, value);
                }
            }
        }

        /// <summary>
        /// Raised to move the grid to a row.
        /// </summary>
        public event NavigateToIndexEventHandler NavigateToIndex;

        /// <summary>
        /// Asks the view to move to the row at the (0-based) index.
        /// </summary>
        public void OnNavigateToIndex(long index)
        {
            NavigateToIndexEventHandler handler = NavigateToIndex;
            if (handler != null)
            {
                handler(this, new NavigateToIndexEventArgs(index));
            }
        }

        #endregion

        #region Count and Paging

        private int count;
        private bool countLoaded;
        private string cacheTableName;
        private string cacheTableKey;
        private readonly object cacheLock = new object();

        /// <summary>
        /// The number of rows.
        /// </summary>
        public int Count
        {
            get { return count; }
            set
            {
                if (value != count)
                {
                    OnPropertyChanging("Count");
                    count = value;
                    OnPropertyChanged("Count");
                    RefreshItemsLabel();
                }
            }
        }

        /// <summary>
        /// Whether Count holds the count of the current filters and sort.
        /// </summary>
        public bool CountLoaded
        {
            get { return countLoaded; }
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
        /// The name of the cache table holding the rows of the current filters and sort; it is
        /// made the first time these are queried.
        /// </summary>
        public string GetCacheTableName()
        {
            return GetCacheTableName(Sort, CurrentFilter);
        }

        /// <summary>
        /// The name of the cache table for the given sort and filter.
        /// </summary>
        public string GetCacheTableName(SortDescriptionCollection sortDescriptions, IFilterSpec filterSpec)
        {
            if (Database == null || !Database.IsOpen)
            {
                throw new ApplicationException("Can not execute query, database is not open");
            }
            QueryParameter[] parameters;
            string cacheQuery = QueryUtil.BuildCacheQuery(BaseQuery, sortDescriptions, filterSpec, out parameters);
            string key = Database.CreateCacheKey(cacheQuery, sortDescriptions, parameters != null && parameters.Length > 0 ? parameters : null);
            lock (cacheLock)
            {
                if (key == cacheTableKey && cacheTableName != null)
                {
                    return cacheTableName;
                }
            }
            string name = Database.FindOrCreateCachedQueryTable(cacheQuery, BaseQuery, sortDescriptions, parameters);
            lock (cacheLock)
            {
                cacheTableKey = key;
                cacheTableName = name;
            }
            return name;
        }

        /// <summary>
        /// Counts the rows of the query (its cache table).
        /// </summary>
        public int QueryCount(QueryInfo query)
        {
            string table = GetCacheTableName(query.Sort, query.Filter);
            object result = Database.ExecuteScalar(string.Format("SELECT COUNT(*) FROM {0}", table));
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Reads the page of rows the query asks for (Offset is 0-based) into its Rows.
        /// </summary>
        public void QueryPage(QueryInfo query)
        {
            string table = GetCacheTableName(query.Sort, query.Filter);
            string pageQuery = QueryUtil.BuildPageQuery(PageQuery, table, "c.rowid", query.Limit, query.Offset + 1);
            // An outer-joined table's columns are null in rows without a match, though the reader calls them NOT NULL.
            DataTable rows = new DataSet { EnforceConstraints = false }.Tables.Add();
            using (IDataReader reader = Database.ExecuteReader(pageQuery))
            {
                rows.Load(reader);
            }
            // DISTINCT may reorder the rows; the cache rowid gives the grid order.
            if (rows.Columns.Contains("cachID"))
            {
                rows.DefaultView.Sort = "cachID ASC";
            }
            query.Rows = rows.DefaultView.Cast<DataRowView>().ToList();
        }

        /// <summary>
        /// Answers the grid's count request: the count when it is known, else 0 while it is
        /// counted in the background (the grid is then refreshed with it).
        /// </summary>
        public virtual void QueryItemCount(object sender, QueryItemCountEventArgs e)
        {
            if (CountLoaded)
            {
                if (e != null)
                {
                    e.Count = Count;
                }
                return;
            }
            if (e != null)
            {
                e.Count = 0;
            }
            if (Database == null || !Database.IsOpen || string.IsNullOrEmpty(BaseQuery))
            {
                return;
            }
            // The grid asks again until the count is loaded; one count runs at a time.
            if (!QueryItemCountCommand.Worker.IsBusy)
            {
                QueryItemCountCommand.Execute(new QueryInfo() { Sort = Sort, Filter = CurrentFilter });
            }
        }

        /// <summary>
        /// Answers the grid's request for a page of rows, in the background.
        /// </summary>
        public virtual void QueryItems(object sender, QueryItemsEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            if (e.CollectionView != null && e.CollectionView.SortDescriptions != null && e.CollectionView.SortDescriptions.Count > 0)
            {
                sort = e.CollectionView.SortDescriptions;
            }
            QueryItemsCommand.Execute(e);
        }

        private QueryItemCountViewModelCommand queryItemCountCommand;
        private QueryItemsViewModelCommand queryItemsCommand;

        /// <summary>
        /// Counts the rows of a QueryInfo and makes it the grid's count.
        /// </summary>
        public QueryItemCountViewModelCommand QueryItemCountCommand
        {
            get
            {
                if (queryItemCountCommand == null)
                {
                    queryItemCountCommand = new QueryItemCountViewModelCommand(this);
                }
                return queryItemCountCommand;
            }
        }

        /// <summary>
        /// Reads the pages the grid asks for.
        /// </summary>
        public QueryItemsViewModelCommand QueryItemsCommand
        {
            get
            {
                if (queryItemsCommand == null)
                {
                    queryItemsCommand = new QueryItemsViewModelCommand(this);
                }
                return queryItemsCommand;
            }
        }

        /// <summary>
        /// Forgets the count and the cache table, and asks the view to query again.
        /// </summary>
        public virtual void Refresh()
        {
            lock (cacheLock)
            {
                cacheTableKey = null;
                cacheTableName = null;
            }
            FindResults = null;
            CountLoaded = false;
            OnRefreshRequested();
        }

        /// <summary>
        /// Raised when the view should query the grid again.
        /// </summary>
        public event EventHandler RefreshRequested;

        /// <summary>
        /// Raises RefreshRequested.
        /// </summary>
        protected virtual void OnRefreshRequested()
        {
            EventHandler handler = RefreshRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Items Label

        private string itemsLabel;

        /// <summary>
        /// The text that tells how many rows the grid has.
        /// </summary>
        public string ItemsLabel
        {
            get { return itemsLabel; }
            set
            {
                if (value != itemsLabel)
                {
                    OnPropertyChanging("ItemsLabel");
                    itemsLabel = value;
                    OnPropertyChanged("ItemsLabel");
                }
            }
        }

        /// <summary>
        /// The row count as text, e.g. "1,234 Items".
        /// </summary>
        protected virtual string GetItemsLabel()
        {
            return Count == 1 ? "1 Item" : string.Format("{0:n0} Items", Count);
        }

        /// <summary>
        /// Updates ItemsLabel.
        /// </summary>
        protected void RefreshItemsLabel()
        {
            ItemsLabel = GetItemsLabel();
        }

        #endregion

        #region Selection and Details

        private object selectedItem;
        private ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        private IAuditItemViewModel detailsViewModel;
        private bool isDetailsEnabled = true;
        private bool isTagMenuEnabled = true;
        private bool isDocked;
        private bool showDocked;
        private bool showFloat;

        /// <summary>
        /// The current row.
        /// </summary>
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value != selectedItem)
                {
                    OnPropertyChanging("SelectedItem");
                    selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                    OnSelectedItemChanged();
                }
            }
        }

        /// <summary>
        /// The selected rows.
        /// </summary>
        public ObservableCollection<object> SelectedItems
        {
            get { return selectedItems; }
        }

        /// <summary>
        /// Raised after SelectedItem changed.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Points the details at the new row and raises SelectedItemChanged.
        /// </summary>
        protected virtual void OnSelectedItemChanged()
        {
            DataRowView row = SelectedItem as DataRowView;
            if (row != null && IsDetailsEnabled && DetailsViewModel != null)
            {
                long? rowID = GetRowIDFromRow(row);
                if (rowID.HasValue)
                {
                    DetailsViewModel.Hash = row.Row.Table.Columns.Contains("Hash") ? row["Hash"] as string : null;
                    SetPagesAuditType(GetAuditTypeFromRow(row), rowID.Value);
                    DetailsViewModel.RowID = rowID.Value;
                }
            }
            EventHandler handler = SelectedItemChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gives the details' Tags and Comments pages the audit type of the selected row, as the tag
        /// command takes it (a Timeline or Tags row stands for an item of another audit type); the
        /// Details page of such a row reads the item by its ID from the master table of its type's
        /// factory, or, for an agent event or a type without a factory, through its item summary
        /// (ItemID and AuditType). A page whose item ID stays the same reloads for the new type.
        /// </summary>
        private void SetPagesAuditType(AuditType auditType, long rowID)
        {
            AuditItemViewModelBase details = DetailsViewModel as AuditItemViewModelBase;
            if (details == null || details.Pages == null)
            {
                return;
            }
            AuditItemViewModel detailsPage = details.Pages.FirstOrDefault() as AuditItemViewModel;
            AuditTypeFramework.AuditTypeFactoryBase factory = AuditTypeFramework.AuditTypeFactory.GetFactory(auditType) as AuditTypeFramework.AuditTypeFactoryBase;
            if ((AuditType == AuditType.Timeline || AuditType == AuditType.Tags) && auditType != AuditType && detailsPage != null && detailsPage.AuditType != auditType)
            {
                detailsPage.AuditType = auditType;
                // The item ID of an agent event counts the events of its kind, not the AgentEvents rows.
                detailsPage.UpdateQuery = factory == null || factory is AuditTypeFramework.AgentEventAuditTypeFactoryBase
                    ? "SELECT * FROM ItemSummaries summary LEFT OUTER JOIN AgentEvents ae ON ae.ItemSummaryID = summary.ID WHERE summary.ItemID = @RowID AND summary.AuditType = @AuditType"
                    : string.Format("SELECT * FROM {0} WHERE ID = @RowID", factory.MasterTableName);
                if (detailsPage.RowID == rowID)
                {
                    detailsPage.UpdateContent();
                }
            }
            foreach (TagAndCommentAuditItemViewModel page in details.Pages.OfType<TagAndCommentAuditItemViewModel>())
            {
                bool reload = page.AuditType != auditType && page.RowID == rowID;
                page.AuditType = auditType;
                if (reload)
                {
                    page.UpdateContent();
                }
            }
        }

        /// <summary>
        /// The details shown for the current row.
        /// </summary>
        public IAuditItemViewModel DetailsViewModel
        {
            get { return detailsViewModel; }
            set
            {
                if (value != detailsViewModel)
                {
                    OnPropertyChanging("DetailsViewModel");
                    detailsViewModel = value;
                    OnPropertyChanged("DetailsViewModel");
                }
            }
        }

        /// <summary>
        /// Whether the grid shows details.
        /// </summary>
        public bool IsDetailsEnabled
        {
            get { return isDetailsEnabled; }
            set
            {
                if (value != isDetailsEnabled)
                {
                    OnPropertyChanging("IsDetailsEnabled");
                    isDetailsEnabled = value;
                    OnPropertyChanged("IsDetailsEnabled");
                }
            }
        }

        /// <summary>
        /// Whether the context menu offers tags.
        /// </summary>
        public bool IsTagMenuEnabled
        {
            get { return isTagMenuEnabled; }
            set
            {
                if (value != isTagMenuEnabled)
                {
                    OnPropertyChanging("IsTagMenuEnabled");
                    isTagMenuEnabled = value;
                    OnPropertyChanged("IsTagMenuEnabled");
                }
            }
        }

        /// <summary>
        /// Raised to show or hide the details window.
        /// </summary>
        public event ShowHideDetailsEventHandler ShowHideDetails;

        /// <summary>
        /// Shows or hides the details window.
        /// </summary>
        public void OnShowHideDetails(bool hide)
        {
            ShowHideDetailsEventHandler handler = ShowHideDetails;
            if (handler != null)
            {
                handler(this, new ShowHideDetailsEventArgs(hide));
            }
        }

        /// <summary>
        /// Whether the details are docked beside the grid (else in the floating details window);
        /// a change moves them there.
        /// </summary>
        public bool IsDocked
        {
            get { return isDocked; }
            set
            {
                if (value != isDocked)
                {
                    OnPropertyChanging("IsDocked");
                    isDocked = value;
                    OnPropertyChanged("IsDocked");
                    ViewSettings.Default.DetailsIsDocked = value;
                    UpdateDetailsWindowSettings();
                }
            }
        }

        /// <summary>
        /// Whether the docked details pane shows.
        /// </summary>
        public bool ShowDocked
        {
            get { return showDocked; }
            set
            {
                if (value != showDocked)
                {
                    OnPropertyChanging("ShowDocked");
                    showDocked = value;
                    OnPropertyChanged("ShowDocked");
                }
            }
        }

        /// <summary>
        /// Whether the floating details window shows.
        /// </summary>
        public bool ShowFloat
        {
            get { return showFloat; }
            set
            {
                if (value != showFloat)
                {
                    OnPropertyChanging("ShowFloat");
                    showFloat = value;
                    OnPropertyChanged("ShowFloat");
                }
            }
        }

        /// <summary>
        /// Takes the docked or floating placement of the details from the saved view settings; the
        /// floating details window is shown or closed when that placement changes.
        /// </summary>
        public void UpdateDetailsWindowSettings()
        {
            bool docked = ViewSettings.Default.DetailsIsDocked;
            IsDocked = docked;
            bool wasFloating = ShowFloat;
            ShowDocked = IsDetailsEnabled && docked;
            ShowFloat = IsDetailsEnabled && !docked;
            if (ShowFloat != wasFloating)
            {
                OnShowHideDetails(!ShowFloat);
            }
        }

        /// <summary>
        /// The ID of a row's item: the ItemID of its item summary when the row has one (timeline,
        /// tag and agent event rows stand for items of other tables), else the master row's ID.
        /// </summary>
        public virtual long? GetRowIDFromRow(DataRowView row)
        {
            long? itemID = GetLong(row, "ItemID");
            return itemID.HasValue ? itemID : GetLong(row, "ID");
        }

        /// <summary>
        /// The audit type of a row: its AuditType column when it has one, else the grid's.
        /// </summary>
        public virtual AuditType GetAuditTypeFromRow(DataRowView row)
        {
            if (row != null && row.Row.Table.Columns.Contains("AuditType"))
            {
                string value = row["AuditType"] as string;
                AuditType result;
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out result))
                {
                    return result;
                }
            }
            return AuditType;
        }

        /// <summary>
        /// The item summary ID of a row.
        /// </summary>
        public virtual long? GetRowItemSummaryIDFromRow(DataRowView row)
        {
            long? result = GetLong(row, "Summary");
            return result.HasValue ? result : GetLong(row, "ItemSummaryID");
        }

        /// <summary>
        /// The IDs of the rows a tag given to this row applies to: the row itself.
        /// </summary>
        public virtual List<long> GetDuplicateRowIDsFromRow(DataRowView row)
        {
            List<long> result = new List<long>();
            long? id = GetRowIDFromRow(row);
            if (id.HasValue)
            {
                result.Add(id.Value);
            }
            return result;
        }

        private static long? GetLong(DataRowView row, string column)
        {
            if (row == null || !row.Row.Table.Columns.Contains(column) || row[column] == null || row[column] == DBNull.Value)
            {
                return null;
            }
            return Convert.ToInt64(row[column]);
        }

        #endregion

        #region Context Commands

        private List<ContextMenuUserViewModelCommand> contextCommands;

        /// <summary>
        /// The commands of the grid's context menu.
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
            set { contextCommands = value; }
        }

        /// <summary>
        /// Copy (with and without headers), select all, export and, when enabled, the tags.
        /// </summary>
        protected virtual List<ContextMenuUserViewModelCommand> InitializeContextCommands()
        {
            List<ContextMenuUserViewModelCommand> commands = new List<ContextMenuUserViewModelCommand>()
            {
                new CopyViewModelCommand(this) { Title = "Copy with headers", IncludeColumnHeaders = true },
                new CopyViewModelCommand(this) { Title = "Copy" },
                new SelectAllViewModelCommand(this) { Title = "Select All" },
                new ExportViewModelCommand(this) { Title = "Export..." }
            };
            if (IsTagMenuEnabled)
            {
                // One sub-command per tag; the view shows them under "Tags" with the tag's icon, and
                // finds that menu by this title to rename the tags.
                TagSelectionContextMenuCommand tagMenu = new TagSelectionContextMenuCommand(this) { Title = "Tags" };
                TagManager tags = (Manager != null && Manager.TagManager != null) ? Manager.TagManager : TagManager.Manager;
                for (int index = 0; tags.Tags != null && index < tags.Tags.Count; index++)
                {
                    tagMenu.SubMenus.Add(new TagSelectionContextMenuCommand(this) { TagIndex = index, Title = tags.Tags[index] });
                }
                commands.Add(tagMenu);
            }
            return commands;
        }

        /// <summary>
        /// The commands of the grid's context menu.
        /// </summary>
        public virtual List<ContextMenuUserViewModelCommand> GetContextCommands()
        {
            return ContextCommands;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// One query of the grid: sort, filter, a page (Offset is 0-based) and its result.
        /// </summary>
        public class QueryInfo
        {
            /// <summary>The sort.</summary>
            public SortDescriptionCollection Sort { get; set; }
            /// <summary>The filter.</summary>
            public IFilterSpec Filter { get; set; }
            /// <summary>The 0-based position of the first row.</summary>
            public int Offset { get; set; }
            /// <summary>The number of rows.</summary>
            public int Limit { get; set; }
            /// <summary>The rows read.</summary>
            public List<DataRowView> Rows { get; set; }
            /// <summary>The number of rows counted.</summary>
            public int Count { get; set; }
        }

        /// <summary>
        /// Counts the rows of a QueryInfo and makes the result the grid's Count.
        /// </summary>
        public class QueryItemCountViewModelCommand : UserViewModelCommand
        {
            private int result;

            /// <summary>
            /// Runs unmanaged, in the background.
            /// </summary>
            public QueryItemCountViewModelCommand(CachedVirtualizedGridViewModel model)
                : base(model)
            {
                IsManaged = false;
                IsSilent = true;
            }

            protected override void ExecuteCommand(object parameter)
            {
                CachedVirtualizedGridViewModel model = ViewModel as CachedVirtualizedGridViewModel;
                QueryInfo query = parameter as QueryInfo;
                if (model == null || query == null)
                {
                    throw new ApplicationException("Invalid parameter for query item count");
                }
                result = model.QueryCount(query);
                query.Count = result;
            }

            protected override void ExecuteCommandCompleted()
            {
                CachedVirtualizedGridViewModel model = ViewModel as CachedVirtualizedGridViewModel;
                if (model == null || ProgressData == null || ProgressData.State != ProgressState.Completed)
                {
                    return;
                }
                model.Count = result;
                model.CountLoaded = true;
                model.OnRefreshRequested();
            }
        }

        /// <summary>
        /// Reads pages: a QueryItemsEventArgs of the grid (answered with EndQuery) or a QueryInfo
        /// (rows put in its Rows). A grid request arriving while one is read waits; the newest
        /// waiting one runs next.
        /// </summary>
        public class QueryItemsViewModelCommand : UserViewModelCommand
        {
            private readonly Stack<QueryItemsEventArgs> queuedQueries = new Stack<QueryItemsEventArgs>();

            /// <summary>
            /// Runs unmanaged, in the background.
            /// </summary>
            public QueryItemsViewModelCommand(CachedVirtualizedGridViewModel model)
                : base(model)
            {
                IsManaged = false;
                IsSilent = true;
            }

            /// <summary>
            /// When set, reading pages does not refresh the grid (used while exporting).
            /// </summary>
            public bool SuppressRefresh { get; set; }

            public override void Execute(object parameter)
            {
                QueryItemsEventArgs eventArgs = parameter as QueryItemsEventArgs;
                if (eventArgs != null && Worker.IsBusy)
                {
                    lock (queuedQueries)
                    {
                        queuedQueries.Push(eventArgs);
                    }
                    return;
                }
                base.Execute(parameter);
            }

            public override bool CanExecute(object parameter)
            {
                return (parameter is QueryItemsEventArgs || parameter is QueryInfo) && ViewModel is CachedVirtualizedGridViewModel;
            }

            protected override void ExecuteCommand(object parameter)
            {
                CachedVirtualizedGridViewModel model = ViewModel as CachedVirtualizedGridViewModel;
                QueryInfo query = parameter as QueryInfo;
                if (query != null)
                {
                    model.QueryPage(query);
                    return;
                }

                QueryItemsEventArgs eventArgs = parameter as QueryItemsEventArgs;
                try
                {
                    query = new QueryInfo()
                    {
                        Sort = model.Sort,
                        Filter = model.CurrentFilter,
                        Offset = eventArgs.AsyncQueryInfo.StartIndex,
                        Limit = eventArgs.AsyncQueryInfo.RequestedItemCount
                    };
                    model.QueryPage(query);
                    eventArgs.AsyncQueryInfo.AsyncState = null;
                    eventArgs.AsyncQueryInfo.EndQuery(query.Rows.Cast<object>().ToArray());
                }
                catch (Exception ex)
                {
                    log.Error("Query of grid rows failed", ex);
                    eventArgs.AsyncQueryInfo.Error = ex;
                }
            }

            protected override void ExecuteCommandCompleted()
            {
                QueryItemsEventArgs next = null;
                lock (queuedQueries)
                {
                    if (queuedQueries.Count > 0)
                    {
                        next = queuedQueries.Pop();
                    }
                }
                if (next != null)
                {
                    Execute(next);
                }
            }
        }

        #endregion
    }
}
