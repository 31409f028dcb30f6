/*
 * Configures the grid that lists exported function names of process sections, with a single wide
 * Export column. Rows come from PEInfoExports, reached through PEInfos to ProcessSections. A
 * context command runs a web search on the selected export. The sections factory places this grid
 * in its Exports details tab.
 */
namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    using BelbeVia.Core;
    using BelbeVia.Data;
    using BelbeVia.UI.Commands;
    using Xceed.Wpf.DataGrid;

    /// <summary>
    /// Factory that defines properties of ProcessSectionExports audit type
    /// </summary>
    public class ProcessSectionExportsAuditTypeFactory : AuditTypeFactoryBase
    {
        /// <summary>
        /// Initializes a new instance of the ProcessSectionExportsAuditTypeFactory class
        /// </summary>
        public ProcessSectionExportsAuditTypeFactory()
        {
            this.AuditType = AuditType.ProcessSectionExports;
            this.MasterTableName = "ProcessSectionExports";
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
            profiles.AddColumn(new ColumnProfile("Export", "Export") { Width = 500 });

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
            viewModel.ConstituentsFiltered = false;
            viewModel.IsDetailsEnabled = false;
            viewModel.IsTagMenuEnabled = false;
            // The inner joins drop any export whose PE info or section row is missing, and the
            // section ID becomes ParentID. Both queries name their tables directly rather than
            // using MasterTableName, so changing that property does not change what is read.
            viewModel.BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM PEInfoExports master 
            INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID
            INNER JOIN ProcessSections parent on peinfo.ProcessSectionID = parent.ID
            %WHERE CLAUSE% %SORT CLAUSE%;";
            // Uses the same joins as the base query, so each cached ID resolves again to its
            // export row. The auditContext argument is not consulted anywhere in this method.
            viewModel.PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*  FROM %CACHEDTABLENAME% c 
            INNER JOIN PEInfoExports master ON master.ID = c.MasterID            
            INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID
            INNER JOIN ProcessSections parent on peinfo.ProcessSectionID = parent.ID
            %PAGING CLAUSE%";
            // The search runs on the Export value of the selected row.
            viewModel.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(viewModel) { Field = "Export", FieldName = "Exported Function" });
            viewModel.ScrollToolTipBindingPath = "[Export]";

            return viewModel;
        }
        #endregion
    }
}
