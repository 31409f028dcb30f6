namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    using System.ComponentModel;
    using ElleRia;
    using BelbeVia.Core;
    using BelbeVia.Data;
    using BelbeVia.UI.Commands;
    using Xceed.Wpf.DataGrid;

    /// <summary>
    /// Factory that defines properties of Process Tree audit type
    /// </summary>
    public class ProcessTreeAuditTypeFactory : ProcessesAuditTypeFactory
    {
        /// <summary>
        /// Initializes a new instance of the ProcessTreeAuditTypeFactory class
        /// </summary>
        public ProcessTreeAuditTypeFactory()
        {
            // This replaces the AuditType the base constructor set, so all overrides in the base
            // that read this.AuditType now act on the ProcessTree type.
            this.AuditType = AuditType.ProcessTree;
            this.MasterTableName = "Processes";
            this.DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/ProcessAuditTypeTemplates.xaml";
        }

        #region AuditTypeFactory methods

        /// <summary>
        /// Returns a list of column profiles appropriate for this audit type
        /// </summary>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            // Starts from all the Processes columns and changes only the sort, so a column added
            // to the base class also appears in the tree.
            ColumnProfiles profiles = base.GetColumnProfiles(auditContext);

            // No need to have a default sort in this case.
            // The order in which records are inserted into the Process Tree table will be the order
            // in which Apollo determined the process grouping should be displayed.
            profiles.SortField = null;
            // A direction is still set even though SortField is null, so the profile always holds
            // a defined direction value.
            profiles.SortDirection = ListSortDirection.Ascending;
            return profiles;
        }

        /// <summary>
        /// Returns the virtualized grid model for the audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            // Takes its settings from the base method with the ProcessTree context, which has
            // already turned off ID and constituent filtering. The cast assumes the base still
            // returns a WhitelistCachedVirtualizedGridViewModel, otherwise viewModel is null here.
            WhitelistCachedVirtualizedGridViewModel viewModel = base.GetVirtualizedGridViewModel(auditContext) as WhitelistCachedVirtualizedGridViewModel;
            // Turning off apply-as-filter and the whitelist filter options keeps the tree from
            // losing rows that link parents to children.
            viewModel.EnableApplyAsFilterOption = false;
            viewModel.ShowWhitelistFilterOptions = false;
            // MasterID here is the ProcessTree row ID, not the process ID, because the page query
            // joins the tree table on it and the cached order follows the tree rows.
            viewModel.BaseQuery = @"SELECT DISTINCT(tree.ID) as MasterID, file.ID as FilePivotID 
                                FROM ProcessTree tree
                                LEFT OUTER JOIN Processes master ON tree.ProcessID = master.ID
                                LEFT OUTER JOIN Processes parent ON parent.PID = master.ParentPID
                                LEFT OUTER JOIN MRIScores mri ON mri.ProcessID = master.ID
                                LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID
                                LEFT OUTER JOIN 
                                    (SELECT DISTINCT( fileSummary.ID ), fileSummary.NormalizedPath, file.ID as FileID  
                                        FROM ItemSummaries fileSummary
                                        INNER JOIN Files file ON file.ItemSummaryID = fileSummary.ID 
                                        WHERE file.FromPersistence = '0'
                                        GROUP BY fileSummary.NormalizedPath) pivot
                                    ON pivot.NormalizedPath = summary.NormalizedPath
                                LEFT OUTER JOIN Files file ON file.ID = pivot.FileID
                                LEFT OUTER JOIN PEInfos peinfo ON peinfo.FileId = file.ID
                                %WHERE CLAUSE% %SORT CLAUSE%;";
            // tree.* comes after master.*, so where the two tables share a column name the result
            // holds both and the tree value can hide the process value.
            viewModel.PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*, tree.*, 
                                file.MD5, file.IsMD5InWhitelist, parent.ProcessName as ParentName, mri.Score, mri.Score as MRI, summary.*, summary.ID as Summary, 
                                peinfo.SignatureExists, peinfo.SignatureVerified, peinfo.SignatureDescription, peinfo.CertificateIssuer, peinfo.CertificateSubject
                                FROM %CACHEDTABLENAME% c 
                                INNER JOIN ProcessTree tree ON tree.ID = c.MasterID
                                LEFT OUTER JOIN Processes master ON tree.ProcessID = master.ID
                                LEFT OUTER JOIN Processes parent ON parent.PID = master.ParentPID
                                LEFT OUTER JOIN MRIScores mri ON mri.ProcessID = master.ID 
                                LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID
                                LEFT OUTER JOIN Files file ON file.ID = c.FilePivotID
                                LEFT OUTER JOIN PEInfos peinfo ON peinfo.FileID = file.ID
                                %PAGING CLAUSE%";
            // Adding items to the dependency list keeps the QuarizoReputation entry the base
            // already added, so that type appears twice in the list.
            viewModel.AnalysisDependencies.Add(AnalysisType.ProcessTree);
            viewModel.AnalysisDependencies.Add(AnalysisType.MRIScoring);
            viewModel.CheckAnalysisDependencies();
            viewModel.RefreshOnAnalysisCompletion = true;
            return viewModel;
        }
        #endregion
    }
}
