/*
 * Filters a grid by a folder tree that is stored in the database table named by TreeTableName.
 * ReconstructTree loads every row whose HasChildren column is true and links the rows by parent ID
 * under an unstored root. It sorts them by name and publishes Root on the UI thread. The
 * ApplySelection commands toggle a node, may cascade the change through its descendants, and write
 * Selected and Displayed back to the table in one transaction. They then rebuild
 * TreeItemSelectionFilter, a Displayed = true condition that exists only while some row is
 * selected; GetFilters appends it to the base filters. Pinning, dock width and the
 * recursive-selection preference are saved to ViewSettings whenever they change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Xceed.Wpf.DataGrid;
using System.Reflection;
using log4net;
using BelbeVia.Data;
using BelbeVia.Core;
using BelbeVia.UI.ViewModel.Properties;
using Xceed.Wpf.DataGrid.Settings;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// This grid has a tree submodel and performs tree-related filtering operations in addition to the generic grid filtering operations.
    /// </summary>
    public class TreeFilteredVirtualizedGridViewModel : WhitelistCachedVirtualizedGridViewModel
    {
        #region "Private Members"
        /// <summary>
        /// Used only to record failures of ReconstructTree at debug level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string treeHeader = "Hierarchical Tree";
        /// <summary>
        /// These three start from the saved ViewSettings values and are written back by
        /// OnTreeSettingChanged whenever they change.
        /// </summary>
        private bool isTreePinned = ViewSettings.Default.TreePinned;
        private GridLength treeDockWidth = ViewSettings.Default.TreeDockWidth;
        /// <summary>
        /// These column names are formatted straight into SQL text, not passed as parameters, so
        /// they must name real columns of the tree table.
        /// </summary>
        private string parentIdField = "ParentID";
        private string hasChildrenField = "HasChildren";
        private bool applySelectionRecursively = ViewSettings.Default.TreeApplyRecursively;
        #endregion

        #region "Getters and Setters"
        public string TreeHeader
        {
            get { return treeHeader; }
            set
            {
                if (value != treeHeader)
                {
                    OnPropertyChanging("TreeHeader");
                    treeHeader = value;
                    OnPropertyChanged("TreeHeader");
                }
            }
        }

        public bool IsTreePinned
        {
            get { return isTreePinned; }
            set
            {
                if (value != isTreePinned)
                {
                    OnPropertyChanging("IsTreePinned");
                    isTreePinned = value;
                    OnPropertyChanged("IsTreePinned");
                }
            }
        }
        public GridLength TreeDockWidth
        {
            get { return treeDockWidth; }
            set
            {
                if (value != treeDockWidth)
                {
                    OnPropertyChanging("TreeDockWidth");
                    treeDockWidth = value;
                    OnPropertyChanged("TreeDockWidth");
                }
            }
        }

        /// <summary>
        /// Reached from OnPropertyChanged for any of the three tree settings. It saves all three
        /// together, under the shared SettingsMutex, so that a save cannot interleave with other
        /// code holding that lock.
        /// </summary>
        protected virtual void OnTreeSettingChanged()
        {
            lock (SettingsUpgradeUtil.SettingsMutex)
            {
                ViewSettings.Default.TreeDockWidth = TreeDockWidth;
                ViewSettings.Default.TreePinned = IsTreePinned;
                ViewSettings.Default.TreeApplyRecursively = ApplySelectionRecursively;
                ViewSettings.Default.Save();
            }
        }
        /// <summary>
        /// Example: Count 1234 and SelectedCount 3 give "3 Folders Selected Showing 1,234 Items"
        /// under en-US formatting. With nothing selected, only the item count appears.
        /// </summary>
        protected override string GetItemsLabel()
        {
            string lblText;
            if (Count == 1)
                lblText = "1 Item";
            else
                lblText = String.Format("{0:n0} Items", Count);

            if (SelectedCount > 0)
            {
                if (SelectedCount == 1)
                    lblText = String.Format("1 Folder Selected Showing {0}", lblText);
                else
                    lblText = String.Format("{0:n0} Folders Selected Showing {1}", SelectedCount, lblText);
            }
            return lblText;
        }
        public string ParentIdField
        {
            get { return parentIdField; }
            set
            {
                if (parentIdField != value)
                {
                    OnPropertyChanging("ParentIdField");
                    parentIdField = value;
                    OnPropertyChanged("ParentIdField");
                }
            }
        }

        public string HasChildrenField
        {
            get { return hasChildrenField; }
            set
            {
                if (hasChildrenField != value)
                {
                    OnPropertyChanging("HasChildrenField");
                    hasChildrenField = value;
                    OnPropertyChanged("HasChildrenField");
                }
            }
        }

        /// <summary>
        /// Also formatted unquoted into SQL. ReconstructTree throws when this is null or empty,
        /// before its try block, so that exception reaches the caller instead of being logged.
        /// </summary>
        private string treeTableName;
        /// <summary>
        /// TreeTableName is required and must adhere to the standard tree table format to work with the grid
        /// </summary>
        public string TreeTableName
        {
            get { return treeTableName; }
            set
            {
                if (treeTableName != value)
                {
                    OnPropertyChanging("TreeTableName");
                    treeTableName = value;
                    OnPropertyChanged("TreeTableName");
                }
            }
        }
        private TreeItemViewModel root;
        public TreeItemViewModel Root
        {
            get { return root; }
            set
            {
                if (value != root)
                {
                    OnPropertyChanging("Root");
                    root = value;
                    OnPropertyChanged("Root");
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds a complete new tree in locals and assigns Root only once the tree is finished.
        /// Any failure after the table-name check therefore leaves the previous tree in place.
        /// </summary>
        public virtual void ReconstructTree()
        {
            // Don't do anything without a valid database
            if (Database == null || !Database.IsOpen)
                return;

            if (String.IsNullOrEmpty(TreeTableName))
                throw new ApplicationException(String.Format("Improperly configured tree table name: {0}", TreeTableName));

            try
            {
                // This local shadows the root field, so nothing is shown until the dispatcher
                // assignment below.
                TreeItemViewModel root = new TreeItemViewModel();
                // Keyed by ID. A duplicate ID makes Add throw, which the catch below logs, and the
                // rebuild is abandoned.
                Dictionary<Int64, TreeItemViewModel> nodes = new Dictionary<Int64, TreeItemViewModel>();

                // First we load all of the nodes but don't establish the tree structure
                string sqlQry = String.Format("SELECT * FROM {0} WHERE ( {1} == @hasChildren );", TreeTableName, HasChildrenField);
                foreach (System.Data.DataRow row in Database.ExecuteQueryEnumerable(sqlQry, new QueryParameter("@hasChildren", true)))
                {
                    // ID and the HasChildren column are cast directly and throw if they are null
                    // or of another type. The other columns use as, so DBNull becomes null, and a
                    // null Selected or Expanded becomes false.
                    Int64 nodeID = (Int64)row["ID"];
                    Int64? parentID = row[ParentIdField] as Int64?;
                    string name = row["Name"] as string;
                    string path = row["TreePath"] as string;
                    bool haschildren = (Boolean)row[HasChildrenField];
                    bool? selected = row["Selected"] as bool?;
                    bool? expanded = row["Expanded"] as bool?;
                    TreeItemViewModel item = new TreeItemViewModel()
                    {
                        NodeID = nodeID,
                        ParentID = parentID,
                        Name = name,
                        Path = path,
                        Expanded = expanded.HasValue && expanded.Value,
                        Selected = selected.HasValue && selected.Value
                    };
                    item.Model = this;
                    nodes.Add(nodeID, item);
                }
                // All of the nodes are loaded, now lets reconstruct the tree structure

                TreeItemViewModel unableToParseNode = null;
                TreeItemViewModel deletedItemsNode = null;
                // Place the root nodes in the root
                foreach (TreeItemViewModel treenode in nodes.Values)
                {
                    // Linking happens in a second pass over the dictionary, so a child can appear
                    // before its parent in the query results. A parent ID that matches no loaded
                    // folder aborts the whole rebuild.
                    if (treenode.ParentID.HasValue)
                    {
                        if (!nodes.ContainsKey(treenode.ParentID.Value))
                            throw new ApplicationException("Uknown parent reference encountered.");
                        TreeItemViewModel parentNode = nodes[treenode.ParentID.Value];
                        treenode.Parent = parentNode;
                        parentNode.Children.Add(treenode);
                    }
                    else
                    {
                        // Since the [Unable to Parse] node ID's are the foreign key of the disk file table, we must examine the names of the folders
                        if (treenode.Name == "[Unable to Parse]")
                        {
                            // Both special nodes are held back from root here and are appended
                            // after sorting.
                            unableToParseNode = treenode;
                            continue;
                        }
                        else if (treenode.Name == "[Deleted Files]")
                        {
                            deletedItemsNode = treenode;
                            continue;
                        }
                        // Top-level nodes whose parent ID is null hang off the unstored root.
                        treenode.Parent = root;
                        root.Children.Add(treenode);
                    }
                }

                // Sorts by Name at every level. Because the two special nodes are attached
                // afterwards, they end up last, with [Deleted Files] before [Unable to Parse], and
                // their own children are left in load order.
                SortChildren(root);

                // Save deleted items until last
                if (deletedItemsNode != null)
                {
                    deletedItemsNode.Parent = root;
                    root.Children.Add(deletedItemsNode);
                }

                if (unableToParseNode != null)
                {
                    unableToParseNode.Parent = root;
                    root.Children.Add(unableToParseNode);
                }

                // Root is bound by the view, so it is assigned through the application dispatcher.
                // Invoke blocks until the assignment is done.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        Root = root;
                    }));

                // Runs after Root is set, so the count and the filter reflect the selection flags
                // just loaded from the table.
                UpdateTreeItemSelectionFilter();
            }
            catch (Exception ex)
            {
                // Any failure in the rebuild is only logged, and the previously published tree
                // stays in place.
                log.DebugFormat("Unable to reconstruct tree: {0}\n{1}", ex.Message, ex.StackTrace);
            }
            
        }

        /// <summary>
        /// Replaces each Children list with a new list ordered by Name, using the default string
        /// comparer, and then recurses. Nodes without children return at once, and the recursion
        /// depth equals the tree depth.
        /// </summary>
        private void SortChildren(TreeItemViewModel child)
        {
            if (child == null || child.Children == null || child.Children.Count <= 0)
                return;

            if (child.Children.Count > 0)
                child.Children = child.Children.OrderBy((children) => children.Name).ToList();

            foreach (TreeItemViewModel c in child.Children)
            {
                SortChildren(c);
            }
                

        }

        public override void RefreshAnalysisDependencies()
        {
            // Refreshing analysis dependencies rebuilds the tree from the table.
            ReconstructTree();
        }

        #region "View Setting Commands"
        #region "ApplySelectionCommand"
        /// <summary>
        /// This command toggles the selected status
        /// </summary>
        public class ApplySelectionViewModelCommand : UserViewModelCommand
        {
            /// <summary>
            /// When Override is false, the model's ApplySelectionRecursively decides whether to
            /// cascade; when it is true, ApplyRecursively decides. ApplySelectionCommand uses
            /// false, ApplySingleSelectionCommand uses true/false, and
            /// ApplyRecursiveSelectionCommand uses true/true.
            /// </summary>
            public bool Override { get; set; }
            public bool ApplyRecursively { get; set; }
            public ApplySelectionViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                // ExecuteCommand routes every change to view-model and node state through
                // Dispatcher.Invoke, while the database work runs on the calling thread.
                IsManaged = false;
                IsSilent = true;
                RunAsynchronously = true;
            }
            /// <summary>
            /// Enabled only for a tree grid model, a TreeItemViewModel parameter and an open
            /// database; after that, the base decides.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                TreeFilteredVirtualizedGridViewModel viewModelCast = (this.ViewModel as TreeFilteredVirtualizedGridViewModel);
                if (viewModelCast == null)
                    return false;

                TreeItemViewModel nodeCast = parameter as TreeItemViewModel;
                if (nodeCast == null)
                    return false;

                if (viewModelCast.Database == null || !viewModelCast.Database.IsOpen)
                    return false;
                
                return base.CanExecute(parameter);
            }
            protected override void ExecuteCommand(object parameter)
            {
                TreeFilteredVirtualizedGridViewModel model = (this.ViewModel as TreeFilteredVirtualizedGridViewModel);
                TreeItemViewModel node = parameter as TreeItemViewModel;
                // These checks repeat CanExecute at execution time. An exception thrown inside the
                // delegate comes back out of Invoke, and since this block is before the try,
                // SelectInProgress is never set in that case.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (model == null)
                        throw new ApplicationException("Invalid ViewModel type");

                    if (model.Database == null || !model.Database.IsOpen)
                        throw new ApplicationException("Database is not Open");

                    if (node == null)
                        throw new ApplicationException("TreeItemViewModel Required");
                }));

                
                try
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Stays true for the whole operation, and the finally block clears it even
                        // when the commit fails.
                        model.SelectInProgress = true;
                    }));

                    bool applyRecursively = model.ApplySelectionRecursively;

                    // Override applyRecursively if this is a single or recursive-only selection
                    if (Override)
                        applyRecursively = ApplyRecursively;

                    // Toggle selection so the UI will catch up to the execution
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // After the toggle, node.Selected is the value written to the database.
                        // Example: an unselected folder becomes true, so its row, its direct files
                        // and, when cascading, its whole subtree get Displayed = true.
                        node.Selected = !node.Selected;
                    }));

                    // Perform recursive selection changes
                    if (applyRecursively)
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // Only loaded tree nodes are changed here, so only folders change;
                            // file rows are updated by CommitSelection.
                            RecursivelySelectNodes(node, node.Selected);
                        }));
                    }
                    
                    // Commit setting changes
                    CommitSelection(node, applyRecursively);

                    // IMPORTANT: This must come AFTER the node selection has been updated in the database
                    model.UpdateTreeItemSelectionFilter();

                }
                finally
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        model.SelectInProgress = false;
                    }));
                }
            }

            /// <summary>
            /// Perform changes in the database based on the user's new hierarchical selections
            /// </summary>
            /// <param name="node"></param>
            /// <param name="applyRecursively"></param>
            private void CommitSelection(TreeItemViewModel node, bool applyRecursively)
            {
                // Returns without writing if the model or the database is unavailable, which
                // leaves the toggled in-memory state unsaved.
                TreeFilteredVirtualizedGridViewModel model = (this.ViewModel as TreeFilteredVirtualizedGridViewModel);
                if (model == null || model.Database == null || !model.Database.IsOpen)
                    return;

                try
                {
                    // Start transaction
                    model.Database.BeginTransaction(false);

                    // Commit node to selected
                    string sqlUpdateNode = String.Format("UPDATE {0} SET Displayed = @displayed, Selected = @selected  WHERE ID = @id", model.TreeTableName);
                    // The node's own row gets both Displayed and Selected equal to its new
                    // selection.
                    model.Database.ExecuteNonQuery(sqlUpdateNode,
                        new QueryParameter("@displayed", node.Selected),
                        new QueryParameter("@selected", node.Selected),
                        new QueryParameter("@id", node.NodeID)
                    );

                    // Update immediate file children to be shown or hidden
                    string sqlUpdateFiles = String.Format("UPDATE {0} SET Displayed = @displayed  WHERE ParentID = @id AND HasChildren = @haschildren", model.TreeTableName);
                    // Shows or hides the direct file rows of the node, meaning rows with the node
                    // as parent and HasChildren false.
                    model.Database.ExecuteNonQuery(sqlUpdateFiles,
                        new QueryParameter("@displayed", node.Selected),
                        new QueryParameter("@id", node.NodeID),
                        new QueryParameter("@haschildren", false)
                    );

                    if (applyRecursively)
                    {

                        // Update recursive descendent folders to have the same selection status
                        QueryParameter[] foldersWhereClause;
                        // Matches folder rows whose TreePath starts with the node's path, which
                        // includes the node itself. Example: for node.Path "C:\Windows", the
                        // folder "C:\Windows\System32" gets the same Selected value.
                        ComplexFilterSpec folderFilter = new ComplexFilterSpec()
                        {
                            FilterCondition = FilterCondition.AND
                        };
                        folderFilter.Filters.Add(new SimpleFilterSpec()
                        {
                            FilterField = model.HasChildrenField,
                            FilterOperator = FilterOperator.Equal,
                            FilterValue = true
                        });
                        folderFilter.Filters.Add(new SimpleFilterSpec()
                        {
                            FilterField = "TreePath",
                            FilterOperator = FilterOperator.StartsWith,
                            FilterValue = node.Path
                        });
                        // The %WHERE CLAUSE% token marks where BuildCountQuery places the
                        // condition built from the filter. That condition's parameters come back
                        // through the out array.
                        string sqlFoldersBase = String.Format("UPDATE {0} SET Selected = @selected %WHERE CLAUSE%", model.TreeTableName);
                        string sqlFolders = model.QueryUtil.BuildCountQuery(sqlFoldersBase, folderFilter, out foldersWhereClause);

                        // @selected goes first and the where-clause parameters are copied in from
                        // index 1. Example: two filter parameters give an array of three.
                        QueryParameter[] foldersParam = new QueryParameter[foldersWhereClause.Length + 1];
                        foldersParam[0] = new QueryParameter("@selected", node.Selected);
                        foldersWhereClause.CopyTo(foldersParam, 1);
                        model.Database.ExecuteNonQuery(sqlFolders, foldersParam);


                        // Update recursive descendent files to be shown or hidden
                        QueryParameter[] filesWhereClause;
                        // Unlike the folder update, this has no HasChildren condition, so every
                        // row under the path, folders included, gets Displayed set.
                        SimpleFilterSpec fileFilter = new SimpleFilterSpec()
                        {
                            FilterField = "TreePath",
                            FilterOperator = FilterOperator.StartsWith,
                            FilterValue = node.Path
                        };

                        string sqlFilesBase = String.Format("UPDATE {0} SET Displayed = @displayed %WHERE CLAUSE%", model.TreeTableName);
                        string sqlFiles = model.QueryUtil.BuildCountQuery(sqlFilesBase, fileFilter, out filesWhereClause);

                        QueryParameter[] filesParam = new QueryParameter[filesWhereClause.Length + 1];
                        filesParam[0] = new QueryParameter("@displayed", node.Selected);
                        filesWhereClause.CopyTo(filesParam, 1);
                        model.Database.ExecuteNonQuery(sqlFiles, filesParam);


                    }

                    // Successfully commit transaction
                    model.Database.CommitTransaction();
                }
                catch (Exception)
                {
                    // Both UPDATE batches are undone together, so a partial cascade never stays in
                    // the table.
                    model.Database.RollBackTransaction();
                    // Reload the tree so the shown selection matches the rolled back database
                    model.ReconstructTree();
                    // Rethrown so that ExecuteCommand does not rebuild the filter after a failed
                    // commit.
                    throw;
                }


            }
            protected override void ExecuteCommandCompleted()
            {
            }

            /// <summary>
            /// Recursively select all of the children nodes without issuing a db query
            /// </summary>
            /// <param name="node"></param>
            /// <param name="selected"></param>
            private void RecursivelySelectNodes(TreeItemViewModel node, bool selected)
            {
                // Sets only the descendants; the node itself was toggled by the caller. It
                // recurses through each loaded child.
                if (node == null)
                    return;

                foreach (TreeItemViewModel child in node.Children)
                {
                    child.Selected = selected;
                    RecursivelySelectNodes(child, selected);
                }
 
            }
        }
        #endregion
        #region "ApplySelectionRecursively"
        /// <summary>
        /// A change is saved to ViewSettings through OnPropertyChanged and OnTreeSettingChanged.
        /// </summary>
        public bool ApplySelectionRecursively
        {
            get { return applySelectionRecursively; }
            set
            {
                if (value != applySelectionRecursively)
                {
                    OnPropertyChanging("ApplySelectionRecursively");
                    applySelectionRecursively = value;
                    OnPropertyChanged("ApplySelectionRecursively");
                }
            }
        }
        #endregion

        #region "ApplySelectionCommand"
        private ApplySelectionViewModelCommand applySelectionCommand;
        public ApplySelectionViewModelCommand ApplySelectionCommand
        {
            get
            {
                // Created on first read; after that, the same instance is returned, so its
                // Override settings are fixed.
                if (applySelectionCommand == null)
                {
                    applySelectionCommand = new ApplySelectionViewModelCommand(this)
                    {
                        Override = false
                    };
                }
                return applySelectionCommand;
            }
        }
        #endregion
        #region "SelectInProgress"
        private bool selectInProgress = false;
        /// <summary>
        /// Set by ApplySelectionViewModelCommand for the duration of a selection change.
        /// </summary>
        public bool SelectInProgress
        {
            get { return selectInProgress; }
            set
            {
                if (value != selectInProgress)
                {
                    OnPropertyChanging("SelectInProgress");
                    selectInProgress = value;
                    OnPropertyChanged("SelectInProgress");
                }
            }
        }
        #endregion
        #endregion

        #region "Filtering"
        #region "ApplySingleSelectionCommand"
        private ApplySelectionViewModelCommand applySingleSelectionCommand;
        public ApplySelectionViewModelCommand ApplySingleSelectionCommand
        {
            get
            {
                if (applySingleSelectionCommand == null)
                {
                    applySingleSelectionCommand = new ApplySelectionViewModelCommand(this)
                    {
                        Override = true,
                        ApplyRecursively = false
                    };
                }
                return applySingleSelectionCommand;
            }
        }
        #endregion
        #region "ApplyRecursiveSelectionCommand"
        private ApplySelectionViewModelCommand applyRecursiveSelectionCommand;
        public ApplySelectionViewModelCommand ApplyRecursiveSelectionCommand
        {
            get
            {
                if (applyRecursiveSelectionCommand == null)
                {
                    applyRecursiveSelectionCommand = new ApplySelectionViewModelCommand(this)
                    {
                        Override = true,
                        ApplyRecursively = true
                    };
                }
                return applyRecursiveSelectionCommand;
            }
        }
        #endregion
        #region "GetFilters"
        /// <summary>
        /// The tree filter is applied only when the base filter is a ComplexFilterSpec with a
        /// Filters list. Otherwise, the first base result is returned without the tree restriction.
        /// </summary>
        public override IFilterSpec GetFilters()
        {
            IFilterSpec baseFilters = base.GetFilters();

            ComplexFilterSpec cfsBase = base.GetFilters() as ComplexFilterSpec;

            if (cfsBase == null || cfsBase.Filters == null)
                return baseFilters;

            if (TreeItemSelectionFilter != null)
            {
                // Add additional filter
                cfsBase.Filters.Add(TreeItemSelectionFilter);
            }

            return cfsBase;
        }
        #endregion
        #region "TreeFilter"
        /// <summary>
        /// Null means the tree does not restrict the grid.
        /// </summary>
        private IFilterSpec treeItemSelectionFilter;
        public IFilterSpec TreeItemSelectionFilter
        {
            get { return treeItemSelectionFilter; }
            set
            {
                if (value != treeItemSelectionFilter)
                {
                    OnPropertyChanging("TreeItemSelectionFilter");
                    treeItemSelectionFilter = value;
                    OnPropertyChanged("TreeItemSelectionFilter");
                }
            }
        }
        #endregion
        #region "UpdateTreeItemSelectionFilter"
        /// <summary>
        /// Counts selected rows in the table, publishes the count on the UI thread and then
        /// rebuilds the filter. Callers reach it only after confirming the database is open.
        /// </summary>
        protected virtual void UpdateTreeItemSelectionFilter()
        {
            string selQuery = string.Format("SELECT COUNT(*) FROM {0} WHERE Selected = @selected", TreeTableName);
            // Cast directly to Int64, so a scalar of another type throws here.
            long selcountTemp = (Int64)Database.ExecuteScalar(selQuery, new QueryParameter("@selected", true));
             Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SelectedCount = selcountTemp;
                        }));

            // Example: clearing the last selected folder gives a count of 0, the filter becomes
            // null, and the grid shows every row again through the OnFiltersChanged call made by
            // the setter.
            if (SelectedCount <= 0)
            {
                TreeItemSelectionFilter = null;
                return;
            }

            // supress refreshes since wiping the cache is going to do this for us
            SupressRefresh = true;

            // Create a new tree item filter based on the current count
            IFilterSpec treeFilter = new SimpleFilterSpec()
            {
                FilterField = "Displayed",
                FilterOperator = FilterOperator.Equal,
                FilterValue = true
            };
            // A new instance is made on each call, and != on an interface type compares
            // references, so the setter always raises its notifications here.
            TreeItemSelectionFilter = treeFilter;

            SupressRefresh = false;

            // Update the grids view to reflect this filter change
            ClearCache();
        }
        #endregion
        #endregion

        #region "Selection"
        private long selectedCount;
        /// <summary>
        /// Each change refreshes the items label, where GetItemsLabel reports it as the number of
        /// selected folders.
        /// </summary>
        public long SelectedCount
        {
            get { return selectedCount; }
            set
            {
                if (value != selectedCount)
                {
                    OnPropertyChanging("SelectedCount");
                    selectedCount = value;
                    OnPropertyChanged("SelectedCount");
                }
            }
        }
        #endregion
        #region "UnpinCommand"
        private UnpinTreePaneViewModelCommand unpinTreeCommand;
        public UnpinTreePaneViewModelCommand UnpinTreePaneCommand
        {
            get
            {
                if (unpinTreeCommand == null)
                {
                    // Created on first read, and the same instance is reused afterwards.
                    unpinTreeCommand = new UnpinTreePaneViewModelCommand(this);
                }
                return unpinTreeCommand;
            }
        }
        public class UnpinTreePaneViewModelCommand : UserViewModelCommand
        {
            public UnpinTreePaneViewModelCommand(UserViewModel viewModel) : base(viewModel)
            {
                IsManaged = false;
                IsSilent = true;
                // Runs synchronously, since it only flips a bound property.
                RunAsynchronously = false;
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
                TreeFilteredVirtualizedGridViewModel model = (this.ViewModel as TreeFilteredVirtualizedGridViewModel);
                if (model == null)
                    return;

                // Toggles in both directions. The change is saved to ViewSettings through
                // OnTreeSettingChanged.
                model.IsTreePinned = !model.IsTreePinned;
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }
        #endregion

        /// <summary>
        /// Side effects run before base.OnPropertyChanged. A filter change triggers
        /// OnFiltersChanged, a count change refreshes the label, and any of the three tree settings
        /// triggers a save.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "TreeItemSelectionFilter":
                    OnFiltersChanged();
                    break;

                case "SelectedCount":
                    RefreshItemsLabel();
                    break;
                case "ApplySelectionRecursively":
                case "IsTreePinned":
                case "TreeDockWidth":
                    OnTreeSettingChanged();
                    break;
            }
            base.OnPropertyChanged(property);
        }


        

    }
}
