/*
 * Describes the file resource information audit type: resource name, type, size, language and,
 * outside the DataGrid context, the owning file's path. Queries read PEInfoResourceInformations
 * joined through PEInfos to Files. Details, the tag menu and constituent filtering are turned off.
 */
using System;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
  public class FileResourceInformationsAuditTypeFactory : AuditTypeFactoryBase
  {
    public FileResourceInformationsAuditTypeFactory()
    {
      this.AuditType = BelbeVia.AuditType.FileResourceInformations;
      MasterTableName = "FileResourceInformations";
    }

    public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
    {
      ColumnProfiles returnValue = new ColumnProfiles(this.AuditType, auditContext);

      returnValue.AddColumn(new ColumnProfile("ResourceName", "Resource Name") { Width = 70 });
      returnValue.AddColumn(new ColumnProfile("ResourceType", "Resource Type") { Width = 100 });
      // Sorting on size uses the master alias from the queries, so the order comes from the
      // resource row's own Size column.
      returnValue.AddColumn(new ByteSizeColumnProfile("Size", "Size") { SortAlias = "master.Size" });
      returnValue.AddColumn(new ColumnProfile("Language", "Language"));
      if (auditContext != AuditTypeContext.DataGrid)
        returnValue.AddColumn(new FilePathColumnProfile("FullPath", "File"));

      return returnValue;
    }

    public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
    {
      return new CachedVirtualizedGridViewModel()
      {
        ConstituentsFiltered = false,
        IsDetailsEnabled = false,
        IsTagMenuEnabled = false,
        BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID " +
                    @"FROM PEInfoResourceInformations master " +
                    @"INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID " +
                    @"INNER JOIN Files parent on peinfo.FileID = parent.ID " +
                    @"%WHERE CLAUSE% " +
                    @"%SORT CLAUSE%;",
        PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.FullPath " +
                    @" FROM %CACHEDTABLENAME% c INNER JOIN " +
                    @"PEInfoResourceInformations master ON master.ID = c.MasterID " +
                    @"INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID " +
                    @"INNER JOIN Files parent on peinfo.FileID = parent.ID " +
                    @"%PAGING CLAUSE%",
        ScrollToolTipBindingPath = "[ResourceName]"
      };
    }
  }
}
