/*
 * Configures the grid that lists the functions a process section imports, showing each function
 * with the module it comes from. Rows come from PEInfoModuleImports, reached through PEInfos to
 * ProcessSections. Two context commands run web searches, one on the module and one on the
 * function. The sections factory places this grid in its Imports details tab.
 */
namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    using BelbeVia.Core;
    using BelbeVia.Data;
    using BelbeVia.UI.Commands;
    using Xceed.Wpf.DataGrid;

    /// <summary>
    /// Factory that defines properties of ProcessSectionImports audit type
    /// </summary>
    public class ProcessSectionImportsAuditTypeFactory : AuditTypeFactoryBase
    {
        /// <summary>
        /// Initializes a new instance of the ProcessSectionImportsAuditTypeFactory class
        /// </summary>
        public ProcessSectionImportsAuditTypeFactory()
        {
            this.AuditType = AuditType.ProcessSectionImports;
            this.MasterTableName = "ProcessSectionImports";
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
            // Both columns are filled from master.* in the page query.
            profiles.AddColumn(new ColumnProfile("ModuleName", "Module"));
            profiles.AddColumn(new ColumnProfile("Import", "Import") { Width = 500 });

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
            // The inner joins exclude imports whose PE info or section row is missing. The section
            // ID becomes ParentID, and the auditContext argument plays no part in either query.
            viewModel.BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM PEInfoModuleImports master  
            INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID
            INNER JOIN ProcessSections parent on peinfo.ProcessSectionID = parent.ID
            %WHERE CLAUSE% %SORT CLAUSE%;";
            // Repeats the base query's joins, so every cached ID maps back to the same import row.
            viewModel.PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*  FROM 
            %CACHEDTABLENAME% c 
            INNER JOIN PEInfoModuleImports master ON master.ID = c.MasterID
            INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID
            INNER JOIN ProcessSections parent on peinfo.ProcessSectionID = parent.ID
            %PAGING CLAUSE%";
            viewModel.ScrollToolTipBindingPath = "[Import]";
            viewModel.ConstituentsFiltered = false;
            // Each command searches on a different column of the selected row: ModuleName here,
            // Import on the next line.
            viewModel.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(viewModel) { Field = "ModuleName", FieldName = "Module" });
            viewModel.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(viewModel) { Field = "Import", FieldName = "Imported Function" });
            return viewModel;
        }
        #endregion
    }
}
