/*
 * Describes the event log audit type. Column profiles and the grid view model both branch on the
 * audit context. The comparison page gets a trimmed column set with no tag, index, log, type or
 * process columns and no sort order, and a grid with ID filtering and constituent filtering turned
 * off. Other contexts get the full column set, sorted by event log index. The details list adds a
 * grid of unformatted messages, built through the audit type factory for the message type, and a
 * row's time wrinkle text comes from its message or EID.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BelbeVia.Data;
using System.ComponentModel;
using System.Data;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
  public class EventLogAuditTypeFactory : AuditTypeFactoryBase
  {
    public EventLogAuditTypeFactory()
    {
      this.AuditType = BelbeVia.AuditType.EventLogs;
      MasterTableName = "EventLogs";
      DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/EventLogAuditTypeTemplates.xaml";
    }

    public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
    {
      ColumnProfiles returnValue = new ColumnProfiles(this.AuditType, auditContext);

      // Here Category Number and Reserved are plain columns, while outside the comparison page
      // they use numeric profiles. Returning early skips the sort settings.
      if (auditContext == AuditTypeContext.ComparisonPage)
      {
        returnValue.AddColumn(new ColumnProfile("EID", "EID") { Width = 40 });
        returnValue.AddColumn(new ColumnProfile("Message", "Message") { Width = 300 });
        returnValue.AddColumn(new ColumnProfile("EventLogSource", "Source"));
        returnValue.AddColumn(new DateTimeColumnProfile("GenTime", "Generated", "EventLog/GenTime"));
        returnValue.AddColumn(new DateTimeColumnProfile("WriteTime", "Written", "EventLog/WriteTime"));
        returnValue.AddColumn(new ColumnProfile("Category", "Category") { Width = 50 });
        returnValue.AddColumn(new ColumnProfile("CategoryNumber", "Category Number") { Width = 40 });
        returnValue.AddColumn(new ColumnProfile("Reserved", "Reserved") { Width = 40 });
        returnValue.AddColumn(new UsernameColumnProfile("Username", "Username"));
        returnValue.AddColumn(new ColumnProfile("Machine", "Machine"));
        returnValue.AddColumn(new ColumnProfile("CorrelationActivityID", "Correlation Activity ID") { Width = 40 });
        returnValue.AddColumn(new ColumnProfile("CorrelationRelatedActivityID", "Correlation Related Activity ID") { Width = 40 });

        return returnValue;
      }

      returnValue.AddColumn(new TagColumnProfile("Tag"));
      returnValue.AddColumn(new NumericColumnProfile("EventLogIndex", "Event Log Index"){Width=40});
      returnValue.AddColumn(new NumericColumnProfile("EID", "EID") { Width = 40 });
      returnValue.AddColumn(new ColumnProfile("SystemLog", "Log") { Width = 100 });
      returnValue.AddColumn(new ColumnProfile("EventLogType", "Type") { Width = 100 });
      returnValue.AddColumn(new ColumnProfile("Message", "Message") { Width = 300 });
      returnValue.AddColumn(new ColumnProfile("EventLogSource", "Source"));
      returnValue.AddColumn(new DateTimeColumnProfile("GenTime", "Generated", "EventLog/GenTime"));
      returnValue.AddColumn(new DateTimeColumnProfile("WriteTime", "Written", "EventLog/WriteTime"));
      returnValue.AddColumn(new ColumnProfile("Category", "Category") { Width = 50 });
      returnValue.AddColumn(new NumericColumnProfile("CategoryNumber", "Category Number") { Width = 40 });
      returnValue.AddColumn(new NumericColumnProfile("Reserved", "Reserved") { Width = 40 });
      returnValue.AddColumn(new UsernameColumnProfile("Username", "Username"));
      returnValue.AddColumn(new ColumnProfile("Machine", "Machine"));
      returnValue.AddColumn(new ColumnProfile("CorrelationActivityID", "Correlation Activity ID") { Width = 40 });
      returnValue.AddColumn(new ColumnProfile("CorrelationRelatedActivityID", "Correlation Related Activity ID") { Width = 40 });
      returnValue.AddColumn(new PIDColumnProfile("ExecutionPID", "Execution PID"));
      returnValue.AddColumn(new ColumnProfile("ExecutionThreadID", "Execution Thread ID") { Width = 40 });
      returnValue.SortField = "EventLogIndex";
      returnValue.SortDirection =ListSortDirection.Ascending;


      return returnValue;
    }

    public override string GetTimeWrinkleDescription(DataRow row)
    {
      // Returns the Message cell. When that cell is null or empty and EID holds a long, it returns
      // text such as "Event Log EID: 42" for EID 42. The as long? cast gives null for a cell of
      // any other type, including DBNull, and the empty or null message is then returned as it is.
      if (row == null)
        return null;

      string message = row["Message"] as string;
      long? eid = row["EID"] as long?;

      if (string.IsNullOrEmpty(message) && eid.HasValue)
        message = string.Format("Event Log EID: {0}", eid.Value);

      return message;
    }

    public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
    {
      // The base call's second argument is true, as it is in the hive factory.
      List<IAuditItemViewModel> detailsViewModels = base.GetAdditionalDetailsViewModels(auditContext, true);

      VirtualizedGridAuditItemViewModel messageViewModel = new VirtualizedGridAuditItemViewModel()
      {
        Name = "Unformatted Messages",
        AuditType = AuditType.EventLogMessages
      };

      // The message grid is requested in the DataGrid context, so the message factory's column
      // list holds only the Message column.
      messageViewModel.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(messageViewModel.AuditType, AuditTypeContext.DataGrid);
      detailsViewModels.Add(messageViewModel);

      return detailsViewModels;
    }

    public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
    {
      CachedVirtualizedGridViewModel viewModel = new CachedVirtualizedGridViewModel();

      // On the comparison page, ID filtering and constituent filtering are switched off; other
      // contexts keep the view model's own settings.
      if (auditContext == AuditTypeContext.ComparisonPage)
      {
        viewModel.IDFilterEnabled = false;
        viewModel.ConstituentsFiltered = false;
      }

      viewModel.BaseQuery = GetGenericBaseQuery();
      viewModel.PageQuery = GetGenericPageQuery();

      viewModel.ScrollToolTipBindingPath = "[EID]";

      return viewModel;
    }
  }
}
