/*
 * Describes the file version information audit type: thirteen version resource fields and, outside
 * the DataGrid context, the owning file's path. Queries read PEInfoVersionInformations rather than
 * a table named after the master table name, and they reach Files through PEInfos. The grid has
 * details, the tag menu and constituent filtering turned off.
 */
using System;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
  public class FileVersionInformationsAuditTypeFactory : AuditTypeFactoryBase
  {
    public FileVersionInformationsAuditTypeFactory()
    {
      this.AuditType = BelbeVia.AuditType.FileVersionInformations;
      MasterTableName = "FileVersionInformations";
    }

    public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
    {
      ColumnProfiles returnValue = new ColumnProfiles(this.AuditType, auditContext);

      // Apart from FullPath, which the page query takes from the joined Files row, these fields
      // are read from the master.* columns of the page query.
      returnValue.AddColumn(new ColumnProfile("OriginalFilename", "Original Filename"));
      returnValue.AddColumn(new ColumnProfile("FileDescription", "File Description") { Width = 200 });
      returnValue.AddColumn(new ColumnProfile("FileVersion", "File Version") { Width = 80 });
      returnValue.AddColumn(new ColumnProfile("InternalName", "Internal Name"));
      returnValue.AddColumn(new ColumnProfile("Language", "Language"));
      returnValue.AddColumn(new ColumnProfile("Comments", "Comments"));
      returnValue.AddColumn(new ColumnProfile("ProductName", "Product Name") { Width = 130 });
      returnValue.AddColumn(new ColumnProfile("ProductVersion", "Product Version") { Width = 80 });
      returnValue.AddColumn(new ColumnProfile("CompanyName", "Company Name"));
      returnValue.AddColumn(new ColumnProfile("LegalCopyright", "Legal Copyright") { Width = 200 });
      returnValue.AddColumn(new ColumnProfile("LegalTrademarks", "Legal Trademarks") { Width = 200 });
      returnValue.AddColumn(new ColumnProfile("PrivateBuild", "Private Build"));
      returnValue.AddColumn(new ColumnProfile("SpecialBuild", "Special Bulid"));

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
                    @"FROM PEInfoVersionInformations master " +
                    @"INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID " +
                    @"INNER JOIN Files parent on peinfo.FileID = parent.ID " +
                    @"%WHERE CLAUSE% " +
                    @"%SORT CLAUSE%;",
        PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.FullPath FROM %CACHEDTABLENAME% c INNER JOIN " +
                    @"PEInfoVersionInformations master ON master.ID = c.MasterID " +
                    @"INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID " +
                    @"INNER JOIN Files parent on peinfo.FileID = parent.ID " +
                    @"%PAGING CLAUSE%",
        ScrollToolTipBindingPath = "[OriginalFilename]"
      };
    }
  }
}
