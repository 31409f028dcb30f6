/*
 * Describes the registry hive audit type: tag, name and key columns; a grid built from the generic
 * queries, with ID and constituent filtering turned off on the comparison page; and details drawn
 * entirely from the base class.
 */
using System.Collections.Generic;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
  public class HiveAuditTypeFactory : AuditTypeFactoryBase
  {
    public HiveAuditTypeFactory()
    {
      this.AuditType = BelbeVia.AuditType.Hives;
      MasterTableName = "Hives";
      DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/HiveAuditTypeTemplates.xaml";
    }

    public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
    {
      ColumnProfiles returnValue = new ColumnProfiles(this.AuditType, auditContext);

      returnValue.AddColumn(new TagColumnProfile("Tag"));
      returnValue.AddColumn(new ColumnProfile("HiveName", "Name"));
      returnValue.AddColumn(new RegistryPathColumnProfile("HiveKey", "Key"));

      return returnValue;
    }

    public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
    {
      CachedVirtualizedGridViewModel viewModel = new CachedVirtualizedGridViewModel();

      if (auditContext == AuditTypeContext.ComparisonPage)
      {
        viewModel.IDFilterEnabled = false;
        viewModel.ConstituentsFiltered = false;
      }

      viewModel.BaseQuery = GetGenericBaseQuery();
      viewModel.PageQuery = GetGenericPageQuery();

      viewModel.ScrollToolTipBindingPath = "[HiveName]";

      return viewModel;
    }

    /// <summary>
    /// Adds nothing of its own. It only passes true as the base method's second argument, as the
    /// event log factory does before it appends its message grid.
    /// </summary>
    public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
    {
      List<IAuditItemViewModel> detailsViewModels = base.GetAdditionalDetailsViewModels(auditContext, true);
      return detailsViewModels;
    }
  }
}
