/*
 * Displays the text values stored under registry keys: a single wide TextValue column and a cached
 * grid over RegistryKeyTextValues. The base query pairs each text value's ID with the ID of its
 * parent RegistryKeys row, and the page query reads full text-value rows back from the cached
 * table through the same join. The same grid setup is returned whatever the context.
 */
using System.Windows;
using log4net;

using Xceed.Wpf.DataGrid;
using System.Windows.Media.Animation;
using BelbeVia.Data;

using BelbeVia.UI.Commands;
using BelbeVia.UI.ViewModel;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class RegistryTextValuesAuditTypeFactory : AuditTypeFactoryBase
    {
        public RegistryTextValuesAuditTypeFactory()
        {
            this.AuditType = AuditType.RegistryKeyTextValues;
            this.MasterTableName = "RegistryKeyTextValues";
            this.DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PersistenceAuditTypeTemplates.xaml";
        }

        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles cp = new ColumnProfiles(this.AuditType, auditContext);
            cp.AddColumn(new ColumnProfile("TextValue", "Text Value") { Width = 400d });

            return cp;
        }

        /// <summary>
        /// auditContext is not consulted; every call builds an identical new model.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            CachedVirtualizedGridViewModel model = new CachedVirtualizedGridViewModel();
            // Details are disabled, so selecting a text value opens no further detail panels.
            model.IsDetailsEnabled = false;
            model.BaseQuery = "SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM RegistryKeyTextValues master " +
                              "LEFT OUTER JOIN RegistryKeys parent ON parent.ID = master.RegistryKeyID " +
                              "%WHERE CLAUSE% %SORT CLAUSE%;";
            model.PageQuery = "SELECT DISTINCT(c.rowid) as cachID, master.* FROM %CACHEDTABLENAME% c " +
                              "INNER JOIN RegistryKeyTextValues master ON master.ID = c.MasterID " +
                              "LEFT OUTER JOIN RegistryKeys parent ON parent.ID = master.RegistryKeyID " +
                              "%PAGING CLAUSE%";
            // The scroll tooltip shows the TextValue of the row being scrolled to, which is the
            // only column this factory defines.
            model.ScrollToolTipBindingPath = "[TextValue]";

            model.ConstituentsFiltered = false; // Filtering occurs automatically through join
            // This command searches the TextValue field, which is the only column shown.
            model.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(model) { Field = "TextValue", FieldName = "Text Value" });

            return model;
        }
    }
}
