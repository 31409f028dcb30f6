/*
 * Describes the file stream audit type, whose grid can hide streams with whitelisted MD5 hashes.
 * Both queries expose master.MD5 as streamMD5, the alias read by the MD5 column and by the
 * whitelist filter. The grid is tied to the MD5 whitelisting analysis and refreshes when that
 * analysis completes. Outside the DataGrid context, the owning file's path is added.
 */
using System;
using BelbeVia.Data;
using ElleRia;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
  public class FileStreamsAuditTypeFactory : AuditTypeFactoryBase
  {
    public FileStreamsAuditTypeFactory()
    {
      this.AuditType = BelbeVia.AuditType.FileStreams;
      MasterTableName = "FileStreams";
    }

    public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
    {
      ColumnProfiles returnValue = new ColumnProfiles(this.AuditType, auditContext);

      returnValue.AddColumn(new ColumnProfile("Name", "Name"));
      returnValue.AddColumn(new ByteSizeColumnProfile("Size", "Size") { SortAlias = "master.Size" });
      // The MD5 column sorts by the whitelist flag rather than by the hash text, and reads its
      // value through the streamMD5 alias.
      returnValue.AddColumn(new MD5ColumnProfile("streamMD5", "MD5") { SortAlias = "master.IsMD5InWhitelist", MD5ColumnAlias = "streamMD5" });
      returnValue.AddColumn(new SHA1ColumnProfile("SHA1", "SHA1") { SortAlias = "master.SHA1" });
      returnValue.AddColumn(new SHA256ColumnProfile("SHA256", "SHA256") { SortAlias = "master.SHA256" });

      if (auditContext != AuditTypeContext.DataGrid)
        returnValue.AddColumn(new FilePathColumnProfile("FullPath", "File"));

      return returnValue;
    }

    public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
    {
      WhitelistCachedVirtualizedGridViewModel returnValue = new WhitelistCachedVirtualizedGridViewModel();

      returnValue.IsDetailsEnabled = false;
      returnValue.IsTagMenuEnabled = false;

      // The left outer join keeps streams that have no file row. streamMD5 must appear in both
      // queries, since the filter and the column refer to it by that name.
      returnValue.BaseQuery =
        @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID, master.MD5 as streamMD5 " +
        @"FROM FileStreams master " +
        @"LEFT OUTER JOIN Files parent ON parent.ID = master.FileID " +
        @"%WHERE CLAUSE% " +
        @"%SORT CLAUSE%;";

      returnValue.PageQuery =
        @"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.FullPath, master.MD5 as streamMD5 FROM %CACHEDTABLENAME% c INNER JOIN " +
        @"FileStreams master ON master.ID = c.MasterID " +
        @"LEFT OUTER JOIN Files parent ON parent.ID = master.FileID " +
        @"%PAGING CLAUSE%";

      returnValue.ScrollToolTipBindingPath = "[Name]";

      // The whitelist filter keeps a stream whose MD5 is not flagged as whitelisted and is not
      // null, as the grid's own default filter does, under this grid's names.
      ComplexFilterSpec fs = new ComplexFilterSpec() { FilterCondition = FilterCondition.AND };
      fs.Filters.Add(
        new SimpleFilterSpec()
        {
          FilterField = "master.IsMD5InWhitelist",
          FilterOperator = FilterOperator.NotEqual,
          FilterValue = true
        });

      fs.Filters.Add(
        new SimpleFilterSpec()
        {
          FilterField = "streamMD5",
          FilterOperator = FilterOperator.NotNull
        });

      returnValue.WhitelistFilter = fs;
      // The dependency is added before CheckAnalysisDependencies is called, so the check sees it.
      returnValue.AnalysisDependencies.Add(AnalysisType.MD5Whitelisting);
      returnValue.CheckAnalysisDependencies();
      returnValue.RefreshOnAnalysisCompletion = true;
      returnValue.ConstituentsFiltered = false;

      return returnValue;
    }
  }
}
