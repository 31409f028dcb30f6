/*
 * Configures how registry-key audit data is displayed: its master table and template dictionary,
 * its grid columns, the detail panels for a selected key, and the grid model with its SQL. The
 * grid model depends on the context. The audit-data context uses the base class's generic queries
 * and returns at once. The registry-tree context uses a cached grid that pairs each key with files
 * sharing its normalized path. Every other context gets a tree-filtered grid joined to the
 * RegistryTree table. In each pair of queries, the base query selects MasterID values and the page
 * query reads full rows from %CACHEDTABLENAME% by c.MasterID. The %...% placeholders are left in
 * the text, not filled in here.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Xceed.Wpf.DataGrid;

using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class RegistryAuditTypeFactory : AuditTypeFactoryBase 
    {
        public RegistryAuditTypeFactory()
        {
            this.AuditType = AuditType.Registry;
            this.MasterTableName = "RegistryKeys";
            this.DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PersistenceAuditTypeTemplates.xaml";
            // Both the short and the full time-wrinkle descriptions read the same Path column.
            this.TimeWrinkleDescriptionField = "Path";
            this.TimeWrinkleFullDescriptionField = "Path";
        }

        /// <summary>
        /// Columns are added in display order. Each SortAlias prefix ("summary." or "master.")
        /// matches a table alias used in this factory's queries, so sorting by those columns
        /// resolves against the joined tables.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles cp = new ColumnProfiles(this.AuditType, auditContext);
            cp.AddColumn(new TagColumnProfile("Tag", "Tag") { SortAlias = "summary.Tag" });
            cp.AddColumn(new RegistryPathColumnProfile("Path", "Path"));
            cp.AddColumn(new ColumnProfile("RegistryType", "Type") {Width = 100d });
            cp.AddColumn(new ColumnProfile("TextValue", "Text Value"));
            cp.AddColumn(new UsernameColumnProfile("Username", "Username") { SortAlias="master.Username"});
            cp.AddColumn(new DateTimeColumnProfile("Modified", "Modified", "Registry/Modified") { SortAlias = "master.Modified" });
            cp.AddColumn(new ByteSizeColumnProfile("ReportedLength", "Reported Length"));
            cp.AddColumn(new BooleanColumnProfile("FromPersistence", "Persistence") {SortAlias = "master.FromPersistence" });
            cp.AddColumn(new ColumnProfile("ValueName", "Value Name"));
            cp.AddColumn(new ColumnProfile("Hive") {Width = 200d });
            cp.AddColumn(new ColumnProfile("KeyPath", "Key Path") {Width = 250d });
            cp.AddColumn(new NumericColumnProfile("SubKeyCount", "# of Sub Keys"));
            cp.AddColumn(new NumericColumnProfile("ValuesCount", "# of Values"));

            return cp;
        }

        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // Starts from the base class's detail panels and then appends the registry-specific
            // ones. In the registry-tree context, only the base panels are returned.
            List<IAuditItemViewModel> models = base.GetAdditionalDetailsViewModels(auditContext, true);

            // Not supported when dealing with the registry tree
            if (auditContext == AuditTypeContext.RegistryTree)
            {
                return models;
            }

            AuditItemViewModel file = new AuditItemViewModel();
            file.Name = "File";
            // Finds files whose item summary has the same NormalizedPath as the summary of the
            // selected registry key (@RowID is that key's RegistryKeys ID). PEInfos is
            // LEFT-joined, so a matching file without PE data still appears, with null PE columns.
            file.UpdateQuery = "SELECT file.*, peinfo.* FROM Files file " +
                               "LEFT OUTER JOIN ItemSummaries summary ON summary.ID = file.ItemSummaryID " +
                               "INNER JOIN ItemSummaries registrysummary ON summary.NormalizedPath = registrysummary.NormalizedPath " +
                               "INNER JOIN RegistryKeys parent ON registrysummary.ID = parent.ItemSummaryID " +
                               "LEFT OUTER JOIN PEInfos peinfo on file.ID = peinfo.FileID " +
                               "WHERE parent.ID = @RowID";
            file.AuditType = AuditType.Files;
            models.Add(file);

            AuditItemViewModel persistence = new AuditItemViewModel();
            persistence.Name = "Persistence";
            // Persistence items are linked to the selected key through PersistenceRelations rows
            // whose RegistryID equals the key's ID.
            persistence.UpdateQuery = "SELECT persist.* FROM PersistenceItems persist " +
                                      "INNER JOIN PersistenceRelations relation ON relation.PersistenceID = persist.ID " +
                                      "WHERE relation.RegistryID = @RowID";
            persistence.AuditType = AuditType.Persistence;
            models.Add(persistence);

            VirtualizedGridAuditItemViewModel textValues = new VirtualizedGridAuditItemViewModel();
            textValues.Name = "Text Values";
            textValues.AuditType = AuditType.RegistryKeyTextValues;
            // The Text Values panel asks AuditTypeFactory for the grid model of
            // RegistryKeyTextValues, in the SpecificRegistry context rather than the incoming one.
            textValues.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(textValues.AuditType, AuditTypeContext.SpecificRegistry);
            models.Add(textValues);

            return models;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            // Declared as the cached base type so both later branches can share the context
            // command and tooltip setup at the end. The tree-filtered model is assigned into it.
            CachedVirtualizedGridViewModel model = null;

            // The audit-data branch returns here, so its model gets neither the TextValue
            // web-search command nor the KeyPath tooltip added below.
            if (auditContext == AuditTypeContext.AuditData)
            {
                model = new CachedVirtualizedGridViewModel();
                model.IDFilterEnabled = false;     // constituents handled through cache
                model.ConstituentsFiltered = false;
                model.BaseQuery = this.GetGenericBaseQuery();
                model.PageQuery = this.GetGenericPageQuery();
                return model;
            }
            if (auditContext == AuditTypeContext.RegistryTree)
            {
                model = new CachedVirtualizedGridViewModel();
                model.IsDetailsEnabled = false;
                // Pairs each registry key with the ID of any file whose summary has the same
                // NormalizedPath, as ParentID. The LEFT joins keep keys that match no file, with a
                // null ParentID. DISTINCT applies to the whole (MasterID, ParentID) pair, so a key
                // matching two files yields two rows.
                model.BaseQuery = String.Format("SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM {0} master " +
                                                "LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID " +
                                                "LEFT OUTER JOIN ItemSummaries filesummary ON summary.NormalizedPath = filesummary.NormalizedPath " + 
                                                "LEFT OUTER JOIN Files parent ON filesummary.ID = parent.ItemSummaryID " +
                                                "%WHERE CLAUSE% %SORT CLAUSE%;", this.MasterTableName);
                // Repeats the base query's joins so that the page rows carry the same file
                // pairing. summary.ID is exposed again under the name Summary.
                model.PageQuery = String.Format("SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, summary.ID as Summary FROM %CACHEDTABLENAME% c " +
                                                "INNER JOIN {0} master ON master.ID = c.MasterID " +
                                                "LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID " +
                                                "LEFT OUTER JOIN ItemSummaries filesummary ON summary.NormalizedPath = filesummary.NormalizedPath " +
                                                "LEFT OUTER JOIN Files parent ON filesummary.ID = parent.ItemSummaryID " +
                                                "%PAGING CLAUSE%", this.MasterTableName);
            }
            // Check the remaining auditContexts last
            else
            {
                // All remaining contexts use a grid filtered by the registry tree. The LEFT join
                // on RegistryTree.RegistryKeyID exposes tree columns to the where clause while
                // keeping keys that have no tree row.
                model = new TreeFilteredVirtualizedGridViewModel();
                model.BaseQuery = String.Format("SELECT DISTINCT(master.ID) as MasterID FROM {0} master " +
                                                "LEFT OUTER JOIN RegistryTree tree ON tree.RegistryKeyID = master.ID " +
                                                "LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID " +
                                                "%WHERE CLAUSE% %SORT CLAUSE%;", this.MasterTableName);
                model.PageQuery = String.Format("SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, summary.ID as Summary FROM %CACHEDTABLENAME% c " +
                                                "INNER JOIN {0} master ON master.ID = c.MasterID " +
                                                "LEFT OUTER JOIN RegistryTree tree ON tree.RegistryKeyID = master.ID " +
                                                "LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID " +
                                                "%PAGING CLAUSE%", this.MasterTableName);
                // The cast reaches the tree-specific settings. It cannot yield null, because model
                // was just built as this type.
                TreeFilteredVirtualizedGridViewModel treeFilteredModel = model as TreeFilteredVirtualizedGridViewModel;
                treeFilteredModel.ShowWhitelistFilterOptions = false;
                treeFilteredModel.TreeTableName = "RegistryTree";
                treeFilteredModel.TreeHeader = "Registry Tree";
                treeFilteredModel.HasChildrenField = "HasChildren";

                // Set up the drillin UI
                model.ConstituentsFiltered = true;
                // The MD5 whitelisting dependency is added before CheckAnalysisDependencies runs,
                // so the check can include it. A refresh happens only if that analysis has already
                // completed. RefreshOnAnalysisCompletion is then turned off.
                model.AnalysisDependencies.Add(AnalysisType.MD5Whitelisting);
                model.CheckAnalysisDependencies();
                if (model.AnalysisCompleted)
                {
                    model.RefreshAnalysisDependencies();
                }
                model.RefreshOnAnalysisCompletion = false;
            }

            // Reached only by the registry-tree and tree-filtered branches. The web search uses
            // the TextValue column, and the scroll tooltip shows the row's KeyPath.
            model.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(model) { Field = "TextValue", FieldName = "Text Value" });
            model.ScrollToolTipBindingPath = "[KeyPath]";

            return model;
        }
    }
}
