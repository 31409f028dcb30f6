/*
 * Defines two audit type factories for restore point data. One serves rows of the SystemRestores
 * table and the other their registry hives in SystemRestoreHives, which are linked to their parent
 * by SystemRestoreID. The restore point factory lists a fixed set of columns and uses the base
 * class's generic queries. Its details view adds a Registry Hives grid, obtained from
 * AuditTypeFactory for the hives type under AuditTypeContext.Default. The hives factory writes its
 * own queries, which join each hive to its parent for RestorePointName, and it shows the Restore
 * Point column only outside the Default context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

using BelbeVia.Data;

using BelbeVia.UI.ViewModel;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class SystemRestoreAuditTypeFactory : AuditTypeFactoryBase
    {
        public SystemRestoreAuditTypeFactory()
        {
            AuditType = AuditType.SystemRestore;
            MasterTableName = "SystemRestores";

            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/SystemRestoreAuditTypeTemplates.xaml";

            TimeWrinkleDescriptionField = "RestorePointName";
        }

        /// <summary>
        /// The column set is the same in every context, since the context reaches only the
        /// ColumnProfiles constructor. Twenty-four columns result, with Tag first.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles cols = new ColumnProfiles(AuditType, auditContext);

            cols.AddColumn(new TagColumnProfile("Tag"));
            cols.AddColumn(new ColumnProfile("RestorePointName", "Name"));

            cols.AddColumn(new ColumnProfile("RestorePointDescription", "Description"));
            // Both DateTime columns pass a third, slash-separated path under SystemRestore
            // alongside the field name and header.
            cols.AddColumn(new DateTimeColumnProfile("Created", "Created", "SystemRestore/Created"));
            cols.AddColumn(new FilePathColumnProfile("RestorePointFullPath", "Full Path"));
            cols.AddColumn(new ColumnProfile("FileAttributes", "File Attributes"));
            // RestorePointType and ChangeLogEntryType are the only columns given a fixed width,
            // 100.
            cols.AddColumn(new ColumnProfile("RestorePointType", "Type") { Width = 100 });
            cols.AddColumn(new ColumnProfile("ProcessName", "Process"));
            cols.AddColumn(new ColumnProfile("OriginalFileName", "Original File Name"));
            cols.AddColumn(new ColumnProfile("OriginalShortFileName", "Original Short File Name"));
            cols.AddColumn(new FilePathColumnProfile("OriginalVolumePath", "Original Volume Path"));
            cols.AddColumn(new ColumnProfile("NewFileName", "New File Name"));
            cols.AddColumn(new ColumnProfile("BackupFileName", "Backup File Name"));
            cols.AddColumn(new ColumnProfile("ChangeEvent", "Change Event"));
            cols.AddColumn(new FilePathColumnProfile("ChangeLogFileName", "Change Log File Name"));
            cols.AddColumn(new ColumnProfile("ChangeLogEntryType", "Change Log Entry Type") { Width = 100 });
            cols.AddColumn(new NumericColumnProfile("ChangeLogEntrySequenceNumber", "Change Log Entry Sequence Number"));
            cols.AddColumn(new ColumnProfile("ChangeLogEntryFlags", "Change Log Entry Flags"));
            cols.AddColumn(new UsernameColumnProfile("ACLChangeUsername", "ACL Change Username"));
            cols.AddColumn(new SIDColumnProfile("ACLChangeSID", "ACL Change SID"));
            cols.AddColumn(new ColumnProfile("DebugInfoProcessName", "Debug Info Process Name"));
            cols.AddColumn(new PIDColumnProfile("DebugInfoPID", "Debug Info PID"));
            cols.AddColumn(new PIDColumnProfile("DebugInfoThreadID", "Debug Info Thread ID"));
            cols.AddColumn(new DateTimeColumnProfile("DebugInfoTimestamp", "Debug Info Timestamp", "SystemRestore/DebugInfoTimeStamp"));

            return cols;
        }

        /// <summary>
        /// Keeps the base pages and adds one grid of registry hives, built with
        /// AuditTypeContext.Default.
        /// </summary>
        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // Add is called on this result with no null check, so the base overload must return a
            // list here.
            List<IAuditItemViewModel> addlViewModels = base.GetAdditionalDetailsViewModels(auditContext, true);
            VirtualizedGridAuditItemViewModel vml = new VirtualizedGridAuditItemViewModel
            {
                Name = "Registry Hives",
                AuditType = AuditType.SystemRestoreHives,
            };
            // The hives grid is built under AuditTypeContext.Default, so the hives factory leaves out
            // its Restore Point column, which would only repeat the restore point already open.
            vml.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(vml.AuditType, AuditTypeContext.Default);
            // The hives grid is added after all the base pages.
            addlViewModels.Add(vml);

            return addlViewModels;
        }

        /// <summary>
        /// Unlike the hives factory, this grid keeps the generic queries and sets no details or
        /// tag-menu flags itself.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            CachedVirtualizedGridViewModel vmGrid = new CachedVirtualizedGridViewModel();

            if (auditContext == AuditTypeContext.Tagging)
            {
                vmGrid.IDFilterEnabled = false;
                vmGrid.ConstituentsFiltered = false;
            }

            vmGrid.BaseQuery = GetGenericBaseQuery();
            vmGrid.PageQuery = GetGenericPageQuery();

            // The tooltip key matches the TimeWrinkleDescriptionField set in the constructor.
            vmGrid.ScrollToolTipBindingPath = "[RestorePointName]";

            return vmGrid;
        }
    }

    /// <summary>
    /// Its constructor sets only AuditType and MasterTableName, with no DictionaryLocation or
    /// TimeWrinkleDescriptionField.
    /// </summary>
    public class SystemRestoreHivesAuditTypeFactory : AuditTypeFactoryBase
    {
        public SystemRestoreHivesAuditTypeFactory()
        {
            AuditType = AuditType.SystemRestoreHives;
            MasterTableName = "SystemRestoreHives";
        }

        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles cols = new ColumnProfiles(AuditType, auditContext);

            cols.AddColumn(new RegistryPathColumnProfile("Hive", "Hive") { Width = 400 });

            // Any context other than Default, Tagging included, adds Restore Point after the Hive
            // column.
            if (auditContext != AuditTypeContext.Default)
            {
                cols.AddColumn(new ColumnProfile("RestorePointName", "Restore Point"));
            }

            return cols;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            CachedVirtualizedGridViewModel vmGrid = new CachedVirtualizedGridViewModel();

            if (auditContext == AuditTypeContext.Tagging)
            {
                vmGrid.IDFilterEnabled = false;
                vmGrid.ConstituentsFiltered = false;
            }

            if (auditContext == AuditTypeContext.Default)
            {
                // no parent to filter on, so this isn't valid.
                vmGrid.ConstituentsFiltered = false;
            }

            // After this line ConstituentsFiltered is false in every context, whatever the two
            // checks above set.
            vmGrid.ConstituentsFiltered = false;
            // Details and the tag menu are both off for hive rows in every context.
            vmGrid.IsDetailsEnabled = false;
            vmGrid.IsTagMenuEnabled = false;

            // The LEFT OUTER JOIN gives a hive without a matching restore point a MasterID with a
            // null ParentID. Each concatenated piece carries its own leading or trailing space,
            // which keeps the keywords apart in the joined SQL.
            vmGrid.BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID " +
                @" FROM SystemRestoreHives master" +
                @" LEFT OUTER JOIN SystemRestores parent ON parent.ID = master.SystemRestoreID" +

                @" %WHERE CLAUSE% %SORT CLAUSE%;";


            // Reads c.MasterID, the alias set in BaseQuery. It takes only RestorePointName from
            // the parent, the field behind the Restore Point column.
            vmGrid.PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.RestorePointName " +
                @"FROM %CACHEDTABLENAME% c " +
                @"INNER JOIN SystemRestoreHives master ON master.ID = c.MasterID " +
                @"LEFT OUTER JOIN SystemRestores parent ON parent.ID = master.SystemRestoreID" +

                @" %PAGING CLAUSE%";

            vmGrid.ScrollToolTipBindingPath = "[Hive]";

            return vmGrid;
        }

        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // Passes true to the two-argument base overload and returns its list unchanged.
            List<IAuditItemViewModel> addlViewModels = base.GetAdditionalDetailsViewModels(auditContext, true);

            return addlViewModels;
        }

        /// <summary>
        /// Unlike the DNS factory, this adds no Details query page. The pages are the base's extra
        /// pages, if any, followed by the tag and comment page.
        /// </summary>
        public override IAuditItemViewModel GetDetailsViewModel(AuditTypeContext auditContext)
        {
            PagedAuditItemViewModel vm = new PagedAuditItemViewModel();

            // Calls the two-argument overload directly, not the one-argument override above.
            List<IAuditItemViewModel> addlVMs = GetAdditionalDetailsViewModels(auditContext, true);

            if (addlVMs != null)
            {
                foreach (IAuditItemViewModel addlVM in addlVMs)
                {
                    vm.Pages.Add(addlVM);
                }
            }

            vm.Pages.Add(new TagAndCommentAuditItemViewModel(this.AuditType));

            return vm;
        }
    }
}
