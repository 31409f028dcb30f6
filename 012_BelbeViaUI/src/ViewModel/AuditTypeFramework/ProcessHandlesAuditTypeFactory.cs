/*
 * Configures how process handle records are listed: the columns and default sort for the grid, and
 * a paged grid model with two SQL templates. The first template collects the IDs of matching
 * handles. The second fetches full rows for one page of those IDs. Handle rows are linked to their
 * owning process by ProcessID, and to MRIHandles rows by handle name, which supply the trust
 * status and occurrence count. The grid depends on handle trust status analysis and is set to
 * refresh when that analysis completes.
 */
namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    using System;
    using System.ComponentModel;
    using BelbeVia.Core;
    using BelbeVia.Data;
    using Xceed.Wpf.DataGrid;

    /// <summary>
    /// Factory that defines properties of ProcessHandles audit type
    /// </summary>
    public class ProcessHandlesAuditTypeFactory : AuditTypeFactoryBase
    {
        /// <summary>
        /// Initializes a new instance of the ProcessHandlesAuditTypeFactory class
        /// </summary>
        public ProcessHandlesAuditTypeFactory()
        {
            this.AuditType = AuditType.ProcessHandles;
            this.MasterTableName = "ProcessHandles";
        }

        #region AuditTypeFactory methods

        /// <summary>
        /// Returns a list of column profiles appropriate for this audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);
            profiles.AddColumn(new TrustStatusColumnProfile("TrustStatus", "Trust Status", false));
            profiles.AddColumn(new ColumnProfile("HandleName", "Handle Name") { Width = 350 });
            profiles.AddColumn(new ColumnProfile("HandleType", "Handle Type") { Width = 100 });
            profiles.AddColumn(new NumericColumnProfile("MRIHandleCount", "Occurrence"));
            profiles.AddColumn(new NumericColumnProfile("HandleCount", "Handle Count") { Visibility = false });
            profiles.AddColumn(new NumericColumnProfile("PointerCount", "Pointer Count") { Visibility = false });
            profiles.AddColumn(new HexColumnProfile("HandleIndex", "Handle Index"));
            profiles.AddColumn(new HexColumnProfile("AccessMask", "Access Mask"));
            profiles.AddColumn(new HexColumnProfile("ObjectAddress", "Object Address"));
            // The sort clause is substituted into the base query, which is why that query joins
            // MRIHandles even though it selects none of its columns; without the join, TrustStatus
            // would not be reachable for sorting.
            profiles.SortField = "TrustStatus";
            profiles.SortDirection = ListSortDirection.Ascending;

            // In the Processes context this grid shows the handles of a single process, as the
            // Handles tab built by the processes factory. Process name and PID would repeat the
            // same value on every row there, so they are added only in other contexts.
            if (auditContext != AuditTypeContext.Processes)
            {
                profiles.AddColumn(new ColumnProfile("ProcessName", "ProcessName") { Width = 125 });
                profiles.AddColumn(new PIDColumnProfile("PID", "PID"));
            }

            return profiles;
        }

        /// <summary>
        /// Returns the virtualized grid model for the audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            CachedVirtualizedGridViewModel viewModel = new CachedVirtualizedGridViewModel();
            viewModel.IsDetailsEnabled = false;
            viewModel.IsTagMenuEnabled = false;
            // Yields one row per matching handle ID plus its process ID, with filter and sort text
            // substituted at the placeholders, so every column a filter or sort names must be
            // reachable through these joins. The left joins keep handles that have no owning
            // process or no MRIHandles entry.
            viewModel.BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM ProcessHandles master 
            LEFT OUTER JOIN Processes parent ON parent.ID = master.ProcessID
            LEFT OUTER JOIN MRIHandles mri ON mri.MRIHandleName = master.HandleName
            %WHERE CLAUSE% %SORT CLAUSE%;";
            // Re-reads full rows only for the IDs held in the cached result table, one page at a
            // time, and repeats the base query's joins to add the process name, PID and trust
            // data.
            viewModel.PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*, 
            parent.ProcessName, parent.PID, mri.TrustStatus, MRIHandleCount FROM %CACHEDTABLENAME% c 
            INNER JOIN ProcessHandles master ON master.ID = c.MasterID
            LEFT OUTER JOIN Processes parent ON parent.ID = master.ProcessID
            LEFT OUTER JOIN MRIHandles mri ON mri.MRIHandleName = master.HandleName
            %PAGING CLAUSE%";
            viewModel.ScrollToolTipBindingPath = "[HandleName]";
            // The dependency is added before CheckAnalysisDependencies runs, so the check sees
            // HandleTrustStatus.
            viewModel.AnalysisDependencies.Add(AnalysisType.HandleTrustStatus);
            viewModel.CheckAnalysisDependencies();
            viewModel.RefreshOnAnalysisCompletion = true;
            viewModel.ConstituentsFiltered = false;
            return viewModel;
        }
        #endregion
    }
}
