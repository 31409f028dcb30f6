/*
 * Shows the exported functions of PE files as a grid. It has one Export column and, outside the
 * Details context, a column for the path of the file each export belongs to. Its queries name
 * PEInfoExports directly, joined through PEInfos to Files, instead of using the MasterTableName
 * set in the constructor.
 */
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI.Commands;


namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class FileExportsAuditTypeFactory : AuditTypeFactoryBase
    {
        public FileExportsAuditTypeFactory()
        {
            AuditType = AuditType.FileExports;

            MasterTableName = "FileExports";
        }

        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles columns = new ColumnProfiles(AuditType, auditContext);

            columns.AddColumn(new ColumnProfile("Export", "Export") { Width = 500 });
            // FilesAuditTypeFactory embeds this grid under a single file in the Details context.
            // There, a File column would repeat that one path on every row.
            if (auditContext != AuditTypeContext.Details)
                columns.AddColumn(new FilePathColumnProfile("FullPath", "File"));

            return columns;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            CachedVirtualizedGridViewModel gridViewModel = new CachedVirtualizedGridViewModel();

            gridViewModel.ConstituentsFiltered = false;
            gridViewModel.IsDetailsEnabled = false;
            gridViewModel.IsTagMenuEnabled = false;
            // The query returns MasterID plus the owning file's ID as ParentID, and DISTINCT keeps
            // one row per export and file pair. The percent-delimited tokens stay in the text as
            // given.
            gridViewModel.BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM PEInfoExports master INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID INNER JOIN Files parent on peinfo.FileID = parent.ID %WHERE CLAUSE% %SORT CLAUSE%;";
            // The joins pull in parent.FullPath so that the FullPath column has data on each page
            // row.
            gridViewModel.PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.FullPath   FROM %CACHEDTABLENAME% c INNER JOIN PEInfoExports master ON master.ID = c.MasterID INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID INNER JOIN Files parent on peinfo.FileID = parent.ID %PAGING CLAUSE%";

            // Adds a right-click web search on the row's Export value, labelled Exported Function.
            gridViewModel.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(gridViewModel) { Field = "Export", FieldName = "Exported Function" });
            gridViewModel.ScrollToolTipBindingPath = "[Export]";
            return gridViewModel;
        }
    }
}
