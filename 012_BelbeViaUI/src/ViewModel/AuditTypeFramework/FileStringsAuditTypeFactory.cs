/*
 * Describes the file strings audit type: a wide String column plus, outside the DataGrid context,
 * the owning file's path. That path comes through a left outer join, so strings without a file row
 * still appear. Details, the tag menu and constituent filtering are turned off.
 */
using System;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
  public class FileStringsAuditTypeFactory : AuditTypeFactoryBase
  {
    public FileStringsAuditTypeFactory()
    {
      this.AuditType = BelbeVia.AuditType.FileStrings;
      MasterTableName = "FileStrings";
    }

    public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
    {
      ColumnProfiles returnValue = new ColumnProfiles(this.AuditType, auditContext);

      returnValue.AddColumn(new ColumnProfile("String", "String") { Width = 500 });

      if (auditContext != AuditTypeContext.DataGrid)    
        returnValue.AddColumn(new FilePathColumnProfile("FullPath", "File"));

      return returnValue;
    }

    public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
    {
      return new CachedVirtualizedGridViewModel() 
      {
        IsDetailsEnabled = false,
        IsTagMenuEnabled = false,
        BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID " +
          @"FROM FileStrings master " +
          @"LEFT OUTER JOIN Files parent ON parent.ID = master.FileID " +
          @"%WHERE CLAUSE% " +
          @"%SORT CLAUSE%;",
        PageQuery = 
          @"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.FullPath FROM %CACHEDTABLENAME% c INNER JOIN " +
          @"FileStrings master ON master.ID = c.MasterID " +
          @"LEFT OUTER JOIN Files parent ON parent.ID = master.FileID " +
          @"%PAGING CLAUSE%",
        ConstituentsFiltered = false,
        ScrollToolTipBindingPath = "[String]"
      };
    }
  }
}
