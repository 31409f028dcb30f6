/*
 * Describes the agent events audit type. It names its master table and template dictionary and
 * lists alert, tag, generated time, type and a wide summary column, sorted oldest first. It builds
 * a grid view model from the base class's generic queries. Neither method varies with the audit
 * context.
 */
using System;
using BelbeVia.Data;
using System.ComponentModel;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
  public class AgentEventsAuditTypeFactory : AuditTypeFactoryBase
  {
    public AgentEventsAuditTypeFactory()
    {
      this.AuditType = BelbeVia.AuditType.AgentEvents;
      MasterTableName = "AgentEvents";
      DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/AgentEventAuditTypeTemplates.xaml";
    }

    public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
    {
      ColumnProfiles returnValue = new ColumnProfiles(this.AuditType, auditContext);

      returnValue.AddColumn(new AlertColumnProfile("AlertType", "Alert"));
      returnValue.AddColumn(new TagColumnProfile("Tag"));
      returnValue.AddColumn(new DateTimeColumnProfile("EventTimestamp", "Generated"));
      returnValue.AddColumn(new ColumnProfile("EventType", "Type"));
      returnValue.AddColumn(new HeterogeneousColumnProfile("Summary", "Summary"){Width=1500});
      returnValue.SortField = "EventTimestamp";
      returnValue.SortDirection = ListSortDirection.Ascending;

      return returnValue;
    }

    public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
    {
      return new CachedVirtualizedGridViewModel()
      {
        BaseQuery = GetGenericBaseQuery(),
        PageQuery = GetGenericPageQuery(),
        ScrollToolTipBindingPath = "[EventTimestamp]"
      };
    }
  }
}
