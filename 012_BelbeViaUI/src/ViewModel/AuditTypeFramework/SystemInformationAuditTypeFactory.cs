/*
 * Configures how system information audit records are shown. The constructor sets the audit type,
 * the master table, the template dictionary and the field used for time descriptions. The
 * overrides supply the details models, two date columns and a cached virtualized grid built from
 * the generic base and page queries.
 */
using BelbeVia.Core;
using BelbeVia.Data;
using System.Collections.Generic;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class SystemInformationAuditTypeFactory : AuditTypeFactoryBase
    {
        public SystemInformationAuditTypeFactory()
        {
            this.AuditType = AuditType.SystemInformation;
            MasterTableName = "SystemInformation";
            // A WPF pack-style path to a resource dictionary in the BelbeVia.UI assembly that
            // holds the templates for this audit type.
            DictionaryLocation =
                "/BelbeVia.UI;component/AuditTypeFramework/SystemInformationAuditTypeTemplates.xaml";
            TimeWrinkleDescriptionField = "MachineName";
        }

        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // Delegates entirely to the base overload that takes a flag, passing true, and adds no
            // models of its own.
            List<IAuditItemViewModel> models = base.GetAdditionalDetailsViewModels(auditContext,true);

            
            return models;
        }

        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles returnProfiles = new ColumnProfiles(this.AuditType, auditContext);
            returnProfiles.AddColumn(new DateTimeColumnProfile("SystemDate", "System Date", "System/SystemDate"));
            returnProfiles.AddColumn(new DateTimeColumnProfile("InstallDate", "Install Date", "System/InstallDate"));
            return returnProfiles;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            // Scroll tool tips bind to each row's MachineName entry.
            return new CachedVirtualizedGridViewModel()
            {
                BaseQuery = GetGenericBaseQuery(),
                PageQuery = GetGenericPageQuery(),
                IsTagMenuEnabled = false,
                ScrollToolTipBindingPath = "[MachineName]"
            };
        }
    }
}
