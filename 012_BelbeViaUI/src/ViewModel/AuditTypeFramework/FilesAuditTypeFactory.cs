/*
 * Defines how file records are displayed: a column set over the Files table, a paged details view
 * and a grid filtered by directory tree. GetDetailsViewModel assembles its pages in a fixed order:
 * a Details page, then the pages from GetAdditionalDetailsViewModels, then tags and comments. The
 * additional pages embed grids for streams, strings, imports, exports, version data, resources and
 * registry usage, each requested from AuditTypeFactory for that other audit type. The grid's
 * queries join DirectoryTree, PEInfos and ItemSummaries under the aliases tree, peinfo and
 * summary, which the SortAlias values in the column profiles refer to. The grid also registers MD5
 * whitelisting as an analysis dependency.
 */
using System;
using System.Collections.Generic;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI;
namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class FilesAuditTypeFactory : AuditTypeFactoryBase
    {
        public FilesAuditTypeFactory()
        {
            AuditType = AuditType.Files;

            MasterTableName = "Files";
            // Files use the persistence templates dictionary. FileName gives the short timeline
            // label and FullPath the full one.
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PersistenceAuditTypeTemplates.xaml";
            TimeWrinkleDescriptionField = "FileName";
            TimeWrinkleFullDescriptionField = "FullPath";
        }

        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles columns = new ColumnProfiles(AuditType, auditContext);

            // SortAlias is qualified with an alias from the grid's queries. Tag comes through the
            // ItemSummaries join (summary.*), so it sorts as summary.Tag.
            columns.AddColumn(new TagColumnProfile("Tag") { SortAlias = "summary.Tag" });
            columns.AddColumn(new FilePathColumnProfile("FullPath", "Full Path") { SortAlias = "FullPath" });
            // Columns built with Visibility = false are registered but start hidden.
            columns.AddColumn(new FilePathColumnProfile("Device", "Device Path") { Visibility = false, SortAlias = "Device" });
            columns.AddColumn(new ColumnProfile("Drive", "Drive") { Visibility = false });
            columns.AddColumn(new FilePathColumnProfile("FilePath", "File Path") { Visibility = false });
            columns.AddColumn(new ColumnProfile("FileName", "File Name"));
            columns.AddColumn(new ColumnProfile("FileExt", "Extension") { Visibility = false });
            columns.AddColumn(new ByteSizeColumnProfile("Size", "Size"));
            columns.AddColumn(new BooleanColumnProfile("FromPersistence", "Persistence"));
            columns.AddColumn(new DateTimeColumnProfile("Created", "Created", "File/Created"));
            columns.AddColumn(new DateTimeColumnProfile("Modified", "Modified", "File/Modified"));
            columns.AddColumn(new DateTimeColumnProfile("Accessed", "Accessed", "File/Accessed"));
            columns.AddColumn(new DateTimeColumnProfile("Changed", "Changed", "File/Changed"));
            // The four Filename dates are a second timestamp set alongside Created, Modified,
            // Accessed and Changed, and all four start hidden.
            columns.AddColumn(new DateTimeColumnProfile("FilenameCreated", "Filename Created", "File/FilenameCreated") { Visibility = false });
            columns.AddColumn(new DateTimeColumnProfile("FilenameModified", "Filename Modified", "File/FilenameModified") { Visibility = false });
            columns.AddColumn(new DateTimeColumnProfile("FilenameAccessed", "Filename Accessed", "File/FilenameAccessed") { Visibility = false });
            columns.AddColumn(new DateTimeColumnProfile("FilenameChanged", "Filename Changed", "File/FilenameChanged") { Visibility = false });
            columns.AddColumn(new ColumnProfile("FileAttributes", "Attributes"));
            columns.AddColumn(new NumericColumnProfile("PeakEntropy", "Peak Entropy") { Visibility = false });
            columns.AddColumn(new NumericColumnProfile("PeakCodeEntropy", "Peak Code Entropy") { Visibility = false });
            columns.AddColumn(new UsernameColumnProfile("Username", "Username"));
            columns.AddColumn(new SIDColumnProfile("SID", "Security ID"));
            columns.AddColumn(new ColumnProfile("SIDType", "SID Type") { Width = 100 });
            // The MD5 column reads IsMD5InWhitelist and sorts on master.IsMD5InWhitelist. The name
            // is qualified because several joined tables share the query.
            columns.AddColumn(new MD5ColumnProfile("IsMD5InWhitelist", "MD5") { SortAlias = "master.IsMD5InWhitelist" });
            columns.AddColumn(new SHA1ColumnProfile("SHA1", "SHA1"));
            columns.AddColumn(new SHA256ColumnProfile("SHA256", "SHA256"));
            columns.AddColumn(new HexColumnProfile("INode", "INode"));
            // The signature and certificate columns come from PEInfos. The PageQuery selects
            // exactly these five peinfo fields, so another PE column shown here would also need
            // adding there.
            columns.AddColumn(new BooleanColumnProfile("SignatureExists", "Signature Exists"));
            columns.AddColumn(new BooleanColumnProfile("SignatureVerified", "Signature Verified"));
            columns.AddColumn(new ColumnProfile("SignatureDescription", "Signature Description"));
            columns.AddColumn(new ColumnProfile("CertificateIssuer", "Certificate Issuer"));
            columns.AddColumn(new ColumnProfile("CertificateSubject", "Certificate Subject"));
            // These PE timestamp paths nest under File/PEInfo, unlike the flat File/field paths
            // above.
            columns.AddColumn(new DateTimeColumnProfile("PEInfoTimestamp", "PE Timestamp", "File/PEInfo/PETimestamp") { Visibility = false });
            columns.AddColumn(new DateTimeColumnProfile("PEInfoExportsTimestamp", "Exports Timestamp", "File/PEInfo/Exports/ExportsTimestamp") { Visibility = false });
            return columns;
        }

        public override IAuditItemViewModel GetDetailsViewModel(AuditTypeContext auditContext)
        {
            // The pages go in this order: Details first, then the additional pages, then tags and
            // comments last.
            PagedAuditItemViewModel paging = new PagedAuditItemViewModel();
            // This selects the file row and, through a LEFT OUTER JOIN, its PEInfos row, so a file
            // with no PE data still returns with null PE fields. @RowID stands for the selected
            // file's ID, and String.Format puts Files in as the table.
            paging.Pages.Add(new AuditItemViewModel() { Name = "Details", UpdateQuery = String.Format("SELECT \r\n\t\t\t\t\tmaster.*, peinfo.*\r\n\t\t\t\t\tFROM {0} master\r\n\t\t\t\t\tLEFT OUTER JOIN PEInfos peinfo on peinfo.FileID = master.ID\r\n\t\t\t\t\tWHERE master.ID = @RowID", MasterTableName), AuditType = AuditType});

            // This calls the virtual method, so an override in a subclass changes these pages. A
            // null result simply adds no pages.
            List<IAuditItemViewModel> additional = GetAdditionalDetailsViewModels(auditContext);
            if (additional != null)
            {
                foreach (IAuditItemViewModel item in additional)
                {
                    paging.Pages.Add(item);
                }
            }

            paging.Pages.Add(new TagAndCommentAuditItemViewModel(AuditType));

            return paging;    
        }

        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // The base pages come first. The list the base returns is appended to directly, so it
            // has to be non-null here.
            List<IAuditItemViewModel> additional = base.GetAdditionalDetailsViewModels(auditContext, true);

            // Each embedded grid gets its view model from AuditTypeFactory for its own audit type,
            // so that type's factory decides the columns and queries. For example, FileExports in
            // the Details context drops its File column.
            VirtualizedGridAuditItemViewModel streamItems = new VirtualizedGridAuditItemViewModel();
            streamItems.Name = "Alternate Data Streams";
            streamItems.AuditType = AuditType.FileStreams;
            streamItems.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(streamItems.AuditType, AuditTypeContext.Details);
            additional.Add(streamItems);

            VirtualizedGridAuditItemViewModel stringItems = new VirtualizedGridAuditItemViewModel();
            stringItems.Name = "Strings";
            stringItems.AuditType = AuditType.FileStrings;
            stringItems.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(stringItems.AuditType, AuditTypeContext.Details);
            additional.Add(stringItems);

            VirtualizedGridAuditItemViewModel importItems = new VirtualizedGridAuditItemViewModel();
            importItems.Name = "Imports";
            importItems.AuditType = AuditType.FileImports;
            importItems.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(importItems.AuditType, AuditTypeContext.Details);
            additional.Add(importItems);

            VirtualizedGridAuditItemViewModel exportItems = new VirtualizedGridAuditItemViewModel();
            exportItems.Name = "Exports";
            exportItems.AuditType = AuditType.FileExports;
            exportItems.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(exportItems.AuditType, AuditTypeContext.Details);
            additional.Add(exportItems);

            VirtualizedGridAuditItemViewModel versionItems = new VirtualizedGridAuditItemViewModel();
            versionItems.Name = "PEInfo Version Information";
            versionItems.AuditType = AuditType.FileVersionInformations;
            versionItems.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(versionItems.AuditType, AuditTypeContext.Details);
            additional.Add(versionItems);

            VirtualizedGridAuditItemViewModel resourceItems = new VirtualizedGridAuditItemViewModel();
            resourceItems.Name = "Resource Data";
            resourceItems.AuditType = AuditType.FileResourceInformations;
            resourceItems.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(resourceItems.AuditType, AuditTypeContext.Details);
            additional.Add(resourceItems);

            VirtualizedGridAuditItemViewModel registryUsageItems = new VirtualizedGridAuditItemViewModel();
            registryUsageItems.Name = "Registry Data";
            registryUsageItems.AuditType = AuditType.RegistryFileUsage;
            // Registry usage is the only embedded grid requested in the RelatedData context rather
            // than Details.
            registryUsageItems.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(registryUsageItems.AuditType, AuditTypeContext.RelatedData);
            additional.Add(registryUsageItems);

            AuditItemViewModel persistenceItems = new AuditItemViewModel();
            persistenceItems.Name = "Persistence";
            // Persistence is a plain page rather than a grid. It selects the persistence items
            // linked to this file through PersistenceRelations, with @RowID as the file ID.
            persistenceItems.UpdateQuery = @"SELECT persist.* FROM PersistenceItems persist INNER JOIN PersistenceRelations relation ON relation.PersistenceID = persist.ID WHERE relation.FileID = @RowID";
            persistenceItems.AuditType = AuditType.Persistence;
            additional.Add(persistenceItems);

            return additional;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            TreeFilteredVirtualizedGridViewModel gridViewModel = new TreeFilteredVirtualizedGridViewModel();

            // Only IDFilterEnabled keeps the value set in this block. ConstituentsFiltered is set
            // to true further down and then set false again at the end for DataSelection.
            if (auditContext == AuditTypeContext.DataSelection)
            {
                gridViewModel.IDFilterEnabled = false;
                gridViewModel.ConstituentsFiltered = false;
            }

            // DISTINCT(master.ID) collapses the repeated rows that the tree and PE joins can give
            // for one file. The LEFT JOINs keep files that have no tree, PE or summary row, and
            // they expose the aliases used by the WHERE and SORT clauses and by the SortAlias
            // values.
            gridViewModel.BaseQuery = String.Format(@"SELECT DISTINCT(master.ID) as MasterID FROM {0} master LEFT OUTER JOIN DirectoryTree tree ON tree.FileID = master.ID LEFT OUTER JOIN PEInfos peinfo ON peinfo.FileID = master.ID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %WHERE CLAUSE% %SORT CLAUSE%;", MasterTableName);
            // Each page row carries the master and summary columns plus the five peinfo signature
            // fields, and summary.ID is also returned under the name Summary.
            gridViewModel.PageQuery = String.Format(@"SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, summary.ID as Summary, peinfo.SignatureExists, peinfo.SignatureVerified, peinfo.SignatureDescription, peinfo.CertificateIssuer, peinfo.CertificateSubject FROM %CACHEDTABLENAME% c INNER JOIN {0} master ON master.ID = c.MasterID LEFT OUTER JOIN PEInfos peinfo ON peinfo.FileID = master.ID LEFT OUTER JOIN DirectoryTree tree ON tree.FileID = master.ID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %PAGING CLAUSE%", MasterTableName);
            gridViewModel.ScrollToolTipBindingPath = "[FileName]";
            // The tree filter is given the DirectoryTree table, the same one joined as tree in
            // both queries, with HasChildren as its has-children field.
            gridViewModel.TreeTableName = "DirectoryTree";
            gridViewModel.TreeHeader = "Directory Tree";
            gridViewModel.HasChildrenField = "HasChildren";
            gridViewModel.ConstituentsFiltered = true;
            // CheckAnalysisDependencies is called before AnalysisCompleted is read. The refresh
            // runs only when that flag is true after the check.
            gridViewModel.AnalysisDependencies.Add(AnalysisType.MD5Whitelisting);
            gridViewModel.CheckAnalysisDependencies();
            if(gridViewModel.AnalysisCompleted)
                gridViewModel.RefreshAnalysisDependencies();
            gridViewModel.RefreshOnAnalysisCompletion = true;
            gridViewModel.RefreshOnAnalysisCompletion = true;
            // The DataSelection override is repeated here because ConstituentsFiltered was set to
            // true above. Without it, constituent filtering would stay on in DataSelection.
            if (auditContext == AuditTypeContext.DataSelection)
            {
                gridViewModel.ConstituentsFiltered = false;
            }
            return gridViewModel;
        }
    }
}
