/*
 * Supplies grid setup for prefetch entries and the rows linked to them. Each factory sets its
 * audit type, source table and template dictionary in its constructor, then builds column profiles
 * and a cached virtualized grid view model when asked. PrefetchAuditTypeFactory's details list
 * adds two SubDetails grids, one for accessed files and one for volumes; the factories for those
 * types appear further down and join their rows back to the Prefetch table through PrefetchID.
 * PrefetchVolumeAuditTypeFactory keeps the Volumes table and templates that
 * VolumeAuditTypeFactory's constructor sets and replaces only the audit type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelbeVia.Core;
using BelbeVia.Data;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid;
using System.Data;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class PrefetchAuditTypeFactory : AuditTypeFactoryBase
    {
        public PrefetchAuditTypeFactory()
        {
            AuditType = AuditType.Prefetch;
            MasterTableName = "Prefetch";
            // The pack URI points into the BelbeVia.UI assembly. All four factories in this file
            // use this same templates dictionary; PrefetchVolumeAuditTypeFactory gets it through
            // its base constructor.
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PrefetchAuditTypeTemplates.xaml";

            // Both description fields name columns of the Prefetch row: the file name for the
            // short text and the full path for the long one. VolumeAuditTypeFactory overrides
            // GetTimeWrinkleDescription instead of setting these.
            TimeWrinkleDescriptionField = "ApplicationFileName";
            TimeWrinkleFullDescriptionField = "ApplicationFullPath";
        }

        /// <summary>
        /// Columns appear in the order they are added, with Tag first. The DateTime profiles take a
        /// third argument in a Type/Field form, Prefetch/LastRun and Prefetch/Created, matching the
        /// Volume/CreationTime form used further down.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var columns = new ColumnProfiles(AuditType, auditContext);
            columns.AddColumn(new TagColumnProfile("Tag"));

            columns.AddColumn(new ColumnProfile("ApplicationFileName", "Application File Name"));
            columns.AddColumn(new FilePathColumnProfile("ApplicationFullPath", "Application Full Path"));
            columns.AddColumn(new FilePathColumnProfile("FullPath", "Full Path"));
            columns.AddColumn(new DateTimeColumnProfile("LastRun", "Last Run", "Prefetch/LastRun"));
            columns.AddColumn(new DateTimeColumnProfile("Created", "Created", "Prefetch/Created"));
            columns.AddColumn(new NumericColumnProfile("TimesExecuted", "Times Executed"));
            columns.AddColumn(new ByteSizeColumnProfile("Size", "Size"));
            columns.AddColumn(new ByteSizeColumnProfile("ReportedSize", "Reported Size"));
            columns.AddColumn(new ColumnProfile("PrefetchHash", "Prefetch Hash"));
            return columns;
        }

        /// <summary>
        /// Only the Comparison context changes the filter flags; every other context keeps the
        /// defaults of CachedVirtualizedGridViewModel. This grid takes its queries from the base
        /// class's generic builders, while the accessed-file and prefetch-volume grids write their
        /// own joins to Prefetch.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var gridVM = new CachedVirtualizedGridViewModel();

            // disable ID filtering on diffs
            if (auditContext == AuditTypeContext.Comparison)
            {
                gridVM.IDFilterEnabled = false;
                gridVM.ConstituentsFiltered = false;
            }

            gridVM.BaseQuery = GetGenericBaseQuery();
            gridVM.PageQuery = GetGenericPageQuery();
            // The brackets make the binding path an indexer lookup on the row, so the scroll
            // tooltip shows that row's ApplicationFileName. The name must match a column in the
            // page query's results.
            gridVM.ScrollToolTipBindingPath = "[ApplicationFileName]";
            return gridVM;
        }

        /// <summary>
        /// Starts from the base class's details list, passing true, and appends two sub-grids. Both
        /// are requested in the SubDetails context. In that context the accessed-file and
        /// prefetch-volume factories below leave out the ApplicationFileName column, because every
        /// row shares the one parent entry. The prefetch-volume factory also turns off the details
        /// view in that context.
        /// </summary>
        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            List<IAuditItemViewModel> additionalDetails = base.GetAdditionalDetailsViewModels(auditContext, true);

            var fileVM = new VirtualizedGridAuditItemViewModel { Name = "Accessed Files", AuditType = AuditType.PrefetchAccessedFiles };
            fileVM.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(fileVM.AuditType, AuditTypeContext.SubDetails);
            additionalDetails.Add(fileVM);

            // AuditType.PrefetchVolumes is the type set by PrefetchVolumeAuditTypeFactory, whose
            // grid filters on PrefetchID and joins the parent entry. AuditType.Volumes belongs to
            // the plain volume factory.
            var volumeVM = new VirtualizedGridAuditItemViewModel { Name = "Volumes", AuditType = AuditType.PrefetchVolumes };
            volumeVM.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(volumeVM.AuditType, AuditTypeContext.SubDetails);
            additionalDetails.Add(volumeVM);

            return additionalDetails;
        }
    }

    public class PrefetchAccessedFileAuditTypeFactory : AuditTypeFactoryBase
    {
        public PrefetchAccessedFileAuditTypeFactory()
        {
            AuditType = AuditType.PrefetchAccessedFiles;
            MasterTableName = "PrefetchAccessedFiles";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PrefetchAuditTypeTemplates.xaml";
        }

        /// <summary>
        /// AccessedFile is the only column read from the file's own row. ApplicationFileName comes
        /// from the parent Prefetch row through the page query, and it is left out in SubDetails,
        /// where all rows belong to the same entry.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var columns = new ColumnProfiles(AuditType, auditContext);
            columns.AddColumn(new FilePathColumnProfile("AccessedFile", "AccessedFile"));
            
            if (auditContext != AuditTypeContext.SubDetails)
            {
                columns.AddColumn(new ColumnProfile("ApplicationFileName", "Application File Name"));
            }

            return columns;
        }

        /// <summary>
        /// Accessed-file rows get no details view, no tag menu and no constituent filtering. These
        /// three flags are set the same way in every context, and no Comparison branch touches the
        /// ID filter.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var gridVM = new CachedVirtualizedGridViewModel();

            gridVM.ConstituentsFiltered = false;
            gridVM.IsDetailsEnabled = false;
            gridVM.IsTagMenuEnabled = false;

            // string.Format fills only {0}; the percent-delimited tokens stay in the string as
            // written. The left join keeps accessed-file rows whose PrefetchID matches no Prefetch
            // row, giving them a null ParentID instead of dropping them.
            gridVM.BaseQuery = string.Format(
                "SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM {0} master LEFT OUTER JOIN Prefetch parent " +
                "ON parent.ID = master.PrefetchID %WHERE CLAUSE% %SORT CLAUSE%;", 
                MasterTableName);

             // The page query reads full master rows for the cached IDs by joining on c.MasterID,
             // the MasterID alias the base query produces. It adds parent.ApplicationFileName for
             // the optional column.
             gridVM.PageQuery = string.Format(
                "SELECT DISTINCT(c.rowid) as cachID, master.*, parent.ApplicationFileName FROM %CACHEDTABLENAME% c " +
                "INNER JOIN {0} master ON master.ID = c.MasterID LEFT OUTER JOIN Prefetch parent " +
                "ON parent.ID = master.PrefetchID %PAGING CLAUSE%", 
                MasterTableName);

            // AccessedFile is added to the column profiles in every context, unlike
            // ApplicationFileName.
            gridVM.ScrollToolTipBindingPath = "[AccessedFile]";
             return gridVM;
        }
    }

    public class VolumeAuditTypeFactory : AuditTypeFactoryBase
    {
        public VolumeAuditTypeFactory()
        {
            AuditType = AuditType.Volumes;
            MasterTableName = "Volumes";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PrefetchAuditTypeTemplates.xaml";
        }

        /// <summary>
        /// Drive and VolumeType get fixed widths. Outside Comparison the grid sorts by Drive. In
        /// Comparison no sort field is set here, but the direction is still set to Descending.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var columns = new ColumnProfiles(AuditType, auditContext);
            columns.AddColumn(new TagColumnProfile("Tag"));

            columns.AddColumn(new ColumnProfile("Drive", "Drive") { Width = 50 });
            columns.AddColumn(new ColumnProfile("Name", "Name"));
            columns.AddColumn(new ColumnProfile("VolumeName", "Volume Name"));
            columns.AddColumn(new ColumnProfile("VolumeType", "Type") { Width = 100 });
            columns.AddColumn(new FilePathColumnProfile("Device", "Device Path"));
            columns.AddColumn(new ColumnProfile("FileSystemName", "File System Name"));
            columns.AddColumn(new ByteSizeColumnProfile("BytesPerSector", "Bytes per Sector"));
            columns.AddColumn(new NumericColumnProfile("SectorsPerAllocationUnit", "Sectors per Allocation Unit"));
            columns.AddColumn(new NumericColumnProfile("TotalAllocationUnits", "Total Allocation Units"));
            columns.AddColumn(new NumericColumnProfile("ActualAvailableAllocationUnits", "Available Allocation Units"));
            columns.AddColumn(new ColumnProfile("VolumeSerialNumber", "Serial Number"));
            columns.AddColumn(new DateTimeColumnProfile("CreationTime", "Creation Time", "Volume/CreationTime"));
            columns.AddColumn(new BooleanColumnProfile("IsMounted", "Mounted"));
            columns.AddColumn(new ColumnProfile("FileSystemFlags", "File System Flags") { Width = 200 });

            if (auditContext != AuditTypeContext.Comparison)
            {
                columns.SortField = "Drive";
            }

            columns.SortDirection = ListSortDirection.Descending;

            return columns;
        }

        /// <summary>
        /// Starts from a new empty list, not from the base class's details, so the details view
        /// holds only the Duplicates grid. That grid is built for this same AuditType in the
        /// Comparison context, which in GetVirtualizedGridViewModel below turns off the ID filter
        /// and constituent filtering.
        /// </summary>
        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            List<IAuditItemViewModel> additionalDetails = new List<IAuditItemViewModel>();
            var duplicatesVM = new VirtualizedGridAuditItemViewModel { Name = "Duplicates", AuditType = this.AuditType };
            // The as cast leaves GridViewModel null when the returned grid is not a
            // CachedVirtualizedGridViewModel, and the null check below then skips setting the
            // flag.
            duplicatesVM.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(this.AuditType, AuditTypeContext.Comparison) as CachedVirtualizedGridViewModel;
            var duplicatesGridVM = duplicatesVM.GridViewModel as CachedVirtualizedGridViewModel;

            if (duplicatesGridVM != null)
            {
                // Rows in the Duplicates grid do not offer their own details view.
                duplicatesGridVM.IsDetailsEnabled = false;
            }

            additionalDetails.Add(duplicatesVM);
            return additionalDetails;
        }

        /// <summary>
        /// Returns null for a null row. The as cast gives null when Name is DBNull or not a string,
        /// so a missing or empty name falls back to Device. For example, with Name empty and Device
        /// set, Device is returned. Both columns must exist, because DataRow's indexer throws for
        /// an unknown column name.
        /// </summary>
        public override string GetTimeWrinkleDescription(System.Data.DataRow row)
        {
            if (row == null) return null;

            string description = row["Name"] as string;

            if (string.IsNullOrEmpty(description))
            {
                description = row["Device"] as string;
            }

            return description;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var gridVM = new CachedVirtualizedGridViewModel();

            // Constituent filtering starts on here, and the Comparison branch turns it off again
            // along with the ID filter.
            gridVM.ConstituentsFiltered = true;

            // disable ID filtering on diffs
            if (auditContext == AuditTypeContext.Comparison)
            {
                gridVM.IDFilterEnabled = false;
                gridVM.ConstituentsFiltered = false;
            }

            // Enable details if not showing additional details = only sub reports
            gridVM.IsDetailsEnabled = (auditContext != AuditTypeContext.SubDetails);

            gridVM.BaseQuery = GetGenericBaseQuery();
            gridVM.PageQuery = GetGenericPageQuery();
            // VolumeName drives the scroll tooltip, while sorting uses Drive.
            gridVM.ScrollToolTipBindingPath = "[VolumeName]";
            return gridVM;
        }
    }

    public class PrefetchVolumeAuditTypeFactory : VolumeAuditTypeFactory
    {
        /// <summary>
        /// base() runs VolumeAuditTypeFactory's constructor, so MasterTableName stays Volumes and
        /// the dictionary stays the prefetch templates; only the audit type is replaced.
        /// </summary>
        public PrefetchVolumeAuditTypeFactory()
            : base()
        {
            AuditType = AuditType.PrefetchVolumes;
        }

        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // The two-argument overload is not declared in VolumeAuditTypeFactory, so this call
            // resolves to the base class's overload. As a result, the Duplicates grid added by
            // VolumeAuditTypeFactory's override is not included.
            List<IAuditItemViewModel> additionalDetails = base.GetAdditionalDetailsViewModels(auditContext, true);

            return additionalDetails;
        }

        /// <summary>
        /// These are the same columns as the volume grid, but all except Tag, Device,
        /// VolumeSerialNumber and CreationTime are created with Visibility false. Sorting is by
        /// Drive in every context, unlike the parent class. ApplicationFileName is appended last,
        /// outside SubDetails, and comes from the parent Prefetch row.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var columns = new ColumnProfiles(AuditType, auditContext);
            columns.AddColumn(new TagColumnProfile("Tag"));

            columns.AddColumn(new ColumnProfile("Drive", "Drive") { Width = 50, Visibility = false });
            columns.AddColumn(new ColumnProfile("Name", "Name") { Visibility = false });
            columns.AddColumn(new ColumnProfile("VolumeName", "Volume Name") { Visibility = false });
            columns.AddColumn(new ColumnProfile("VolumeType", "Type") { Width = 100, Visibility = false });
            columns.AddColumn(new FilePathColumnProfile("Device", "Device Path"));
            columns.AddColumn(new ColumnProfile("FileSystemName", "File System Name") { Visibility = false });
            columns.AddColumn(new ByteSizeColumnProfile("BytesPerSector", "Bytes per Sector") { Visibility = false });
            columns.AddColumn(new NumericColumnProfile("SectorsPerAllocationUnit", "Sectors per Allocation Unit") { Visibility = false });
            columns.AddColumn(new NumericColumnProfile("TotalAllocationUnits", "Total Allocation Units") { Visibility = false });
            columns.AddColumn(new NumericColumnProfile("ActualAvailableAllocationUnits", "Available Allocation Units") { Visibility = false });
            columns.AddColumn(new ColumnProfile("VolumeSerialNumber", "Serial Number"));
            columns.AddColumn(new DateTimeColumnProfile("CreationTime", "Creation Time", "Volume/CreationTime"));
            columns.AddColumn(new BooleanColumnProfile("IsMounted", "Mounted") { Visibility = false });
            columns.AddColumn(new ColumnProfile("FileSystemFlags", "File System Flags") { Width = 200, Visibility = false });

            columns.SortField = "Drive";
            columns.SortDirection = ListSortDirection.Descending;

            if (auditContext != AuditTypeContext.SubDetails)
            {
                columns.AddColumn(new ColumnProfile("ApplicationFileName", "Application File Name"));
            }

            return columns;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var gridVM = new CachedVirtualizedGridViewModel();

            // disable ID filtering on diffs
            if (auditContext == AuditTypeContext.Comparison)
            {
                gridVM.IDFilterEnabled = false;
                gridVM.ConstituentsFiltered = false;
            }

            gridVM.ConstituentsFiltered = true;

            // Enable details if not showing additional details = only sub reports
            gridVM.IsDetailsEnabled = (auditContext != AuditTypeContext.SubDetails);

            // There are two left joins: ItemSummaries through ItemSummaryID, and Prefetch through
            // PrefetchID. A volume row with no summary, or with no matching prefetch row, still
            // appears, with nulls for the missing side.
            gridVM.BaseQuery = string.Format(
                "SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM {0} master LEFT OUTER JOIN ItemSummaries summary " +
                "ON summary.ID = master.ItemSummaryID LEFT OUTER JOIN Prefetch parent " +
                "ON parent.ID = master.PrefetchID %WHERE CLAUSE% %SORT CLAUSE%;",
                MasterTableName);

            // summary.ID is also returned under the alias Summary, next to summary.*.
            // parent.ApplicationFileName feeds the column added outside SubDetails.
            gridVM.PageQuery = string.Format(
                "SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, summary.ID as Summary, parent.ApplicationFileName FROM %CACHEDTABLENAME% c " +
                "INNER JOIN {0} master ON master.ID = c.MasterID LEFT OUTER JOIN ItemSummaries summary " +
                "ON summary.ID = master.ItemSummaryID LEFT OUTER JOIN Prefetch parent " +
                "ON parent.ID = master.PrefetchID %PAGING CLAUSE%",
                MasterTableName);

            // Only volumes of a prefetch entry (PrefetchID set) are listed; on a prefetch row's
            // details page the ID filter on ParentID keeps that entry's.
            gridVM.PrimaryFilter = new SimpleFilterSpec() { FilterField = "PrefetchID", FilterOperator = FilterOperator.NotNull };
            // VolumeName is a hidden column here, but master.* in the page query still returns it,
            // so the tooltip has a value.
            gridVM.ScrollToolTipBindingPath = "[VolumeName]";

            return gridVM;
        }
    }
}
