/*
 * Describes unformatted event log messages, which share the event log template dictionary. The
 * grid lists each message and, outside the DataGrid context, its parent event's index and EID.
 * Details and the tag menu are turned off, and constituent filtering is not applied.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
  public class EventLogMessageAuditTypeFactory : AuditTypeFactoryBase
  {
    public EventLogMessageAuditTypeFactory()
    {
      this.AuditType = BelbeVia.AuditType.EventLogMessages;
      MasterTableName = "EventLogMessages";
      DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/EventLogAuditTypeTemplates.xaml";
    }

    public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
    {
      ColumnProfiles returnValue = new ColumnProfiles(this.AuditType, auditContext);

      returnValue.AddColumn(new ColumnProfile("Message", "Message") { Width = 400 });

      if (auditContext != AuditTypeContext.DataGrid)
      {
        returnValue.AddColumn(new NumericColumnProfile("EventLogIndex", "Event Log Index"));
        returnValue.AddColumn(new NumericColumnProfile("EID", "EID"));
      }

      return returnValue;
    }

    public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
    {
      // The left outer join to EventLogs keeps messages whose parent row is missing, with a null
      // index and EID. The page query joins the cached table on c.MasterID, the name the base
      // query gives master.ID, so the two aliases must stay in step.
      return new CachedVirtualizedGridViewModel()
      {
        ConstituentsFiltered = false,
        IsDetailsEnabled = false,
        IsTagMenuEnabled = false,
        BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID " +
          @"FROM EventLogMessages master " +
          @"LEFT OUTER JOIN EventLogs parent ON parent.ID = master.EventLogID " +
          @"%WHERE CLAUSE% " +
          @"%SORT CLAUSE%;",
        PageQuery =
          @"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.EventLogIndex, parent.EID FROM %CACHEDTABLENAME% c INNER JOIN " +
          @"EventLogMessages master ON master.ID = c.MasterID " +
          @"LEFT OUTER JOIN EventLogs parent ON parent.ID = master.EventLogID " +
          @"%PAGING CLAUSE%",
        ScrollToolTipBindingPath = "[Message]"
      };
    }
  }
}
