/*
 * Describes the file imports audit type. Although its master table name is FileImports, both
 * queries read PEInfoModuleImports and reach the owning file through PEInfos, so the file path can
 * be shown as a column outside the DataGrid context. The grid has details, the tag menu and
 * constituent filtering turned off. It offers web search commands on the module and the imported
 * function.
 */
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
  public class FileImportsAuditTypeFactory : AuditTypeFactoryBase
  {
    public FileImportsAuditTypeFactory()
    {
      this.AuditType = BelbeVia.AuditType.FileImports;
      MasterTableName = "FileImports";
    }

    public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
    {
      ColumnProfiles returnValue = new ColumnProfiles(this.AuditType, auditContext);

      returnValue.AddColumn(new ColumnProfile("ModuleName", "Module"));
      returnValue.AddColumn(new ColumnProfile("Import", "Import") { Width = 200 });

      if (auditContext != AuditTypeContext.DataGrid)
        returnValue.AddColumn(new FilePathColumnProfile("FullPath", "File"));

      return returnValue;
    }

    public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
    {
      CachedVirtualizedGridViewModel cachedReportPageGridViewModel = 
        new CachedVirtualizedGridViewModel();

      cachedReportPageGridViewModel.ConstituentsFiltered = false;
      cachedReportPageGridViewModel.IsDetailsEnabled = false;
      cachedReportPageGridViewModel.IsTagMenuEnabled = false;

      // Inner joins drop any import whose PE info or file row is missing. The base query yields
      // pairs of import ID and file ID.
      cachedReportPageGridViewModel.BaseQuery =
        @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID " +
        @"FROM PEInfoModuleImports master " +
        @"INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID " +
        @"INNER JOIN Files parent on peinfo.FileID = parent.ID " +
        @"%WHERE CLAUSE% " +
        @"%SORT CLAUSE%;";

      cachedReportPageGridViewModel.PageQuery =
        @"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.FullPath FROM %CACHEDTABLENAME% c INNER JOIN " +
        @"PEInfoModuleImports master ON master.ID = c.MasterID " +
        @"INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID " +
        @"INNER JOIN Files parent on peinfo.FileID = parent.ID " +
        @"%PAGING CLAUSE%";

      // Two web search commands are added, one for the ModuleName column and one for the Import
      // column, with Module and Imported Function as their FieldName values.
      cachedReportPageGridViewModel.ContextCommands.Add(
        new WebSearchSelectedItemUserViewModelCommand(cachedReportPageGridViewModel) { Field = "ModuleName", FieldName = "Module" });
      cachedReportPageGridViewModel.ContextCommands.Add(
        new WebSearchSelectedItemUserViewModelCommand(cachedReportPageGridViewModel) { Field = "Import", FieldName = "Imported Function" });
      cachedReportPageGridViewModel.ScrollToolTipBindingPath = "[Import]";

      return cachedReportPageGridViewModel;
    }
  }
}
