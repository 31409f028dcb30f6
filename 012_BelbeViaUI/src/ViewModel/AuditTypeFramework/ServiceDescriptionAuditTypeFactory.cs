using System.ComponentModel;
using System.Windows;
using BelbeVia.UI.Commands;
using BelbeVia.Data;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Represents the factory that manages all components of the ServiceDescriptions audit type
    /// </summary>
    public class ServiceDescriptionAuditTypeFactory : AuditTypeFactoryBase
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceDescriptionAuditTypeFactory() : base()
        {
            // Descriptions are the master table here; the owning service is reached through
            // ServiceID.
            this.AuditType = AuditType.ServiceDescriptions;
            this.MasterTableName = "ServiceDescriptions";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PersistenceAuditTypeTemplates.xaml";
        }
        #endregion

        #region AuditType Definition
        /// <summary>
        /// Returns the ColumnProfiles associated with this AuditType
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            // setup the profile
            ColumnProfiles result = new ColumnProfiles(this.AuditType, auditContext);
            // The description column leads and is given the widest fixed width.
            result.AddColumn(new ColumnProfile("Description", "Description") { Width = 400.0 });

            // if we're not looking at the detailed columns for this object, show the associated name
            if (auditContext != AuditTypeContext.Details)
            {
                result.AddColumn(new ColumnProfile("Name", "Service Name"));
            }

            // done
            return result;
        }

        /// <summary>
        /// Returns the WPF/Avalon VirtualizedGridViewModel that represents the top-level DataGrid associated with this AuditType
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            // This grid keeps constituent filtering, details and the tag menu switched off.
            return new CachedVirtualizedGridViewModel()
            {
                ConstituentsFiltered = false,
                IsDetailsEnabled = false,
                IsTagMenuEnabled = false,
                BaseQuery = "SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM ServiceDescriptions master LEFT OUTER JOIN Services parent ON parent.ID = master.ServiceID %WHERE CLAUSE% %SORT CLAUSE%;",
                PageQuery = "SELECT DISTINCT(c.rowid) as cachID, master.*, parent.Name FROM %CACHEDTABLENAME% c INNER JOIN ServiceDescriptions master ON master.ID = c.MasterID LEFT OUTER JOIN Services parent ON parent.ID = master.ServiceID %PAGING CLAUSE%",
                ScrollToolTipBindingPath = "[Description]"
            };
        }
        #endregion
    }
}
