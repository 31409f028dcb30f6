using System.ComponentModel;
using System.Windows;
using BelbeVia.UI.Commands;
using BelbeVia.Data;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Represents the factory that manages all components of the UnknownAgentEvents audit type
    /// </summary>
    public class UnknownAgentEventsAuditTypeFactory : AgentEventAuditTypeFactoryBase
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public UnknownAgentEventsAuditTypeFactory() : base()
        {
            // The grid, details and column profiles of this factory are all keyed off this audit
            // type, so it is set before any of the Get methods run.
            this.AuditType = AuditType.UnknownAgentEvents;            
            // Pack URI of the resource dictionary that holds the templates shared by the agent
            // event audit types.
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/AgentEventAuditTypeTemplates.xaml";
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
            // Columns appear in the grid in the order they are added here.
            result.AddColumn(new AlertColumnProfile("AlertType", "Alert"));
            result.AddColumn(new TagColumnProfile("Tag"));
            // The third argument names the field path used for this timestamp column, beside the
            // grid field and the header.
            result.AddColumn(new DateTimeColumnProfile("EventTimestamp", "Generated", "OtherAgentEvent/Generated"));
            result.AddColumn(new ColumnProfile("EventType", "Type"));
            result.AddColumn(new PIDColumnProfile("PID", "PID"));
            result.AddColumn(new ColumnProfile("ProcessName", "Process"));

            // manually adjust some items
            result.SortField = "EventTimestamp";
            result.SortDirection = ListSortDirection.Ascending;

            // done
            return result;
        }

        /// <summary>
        /// Returns the root/details ViewModels for this AuditType
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IAuditItemViewModel GetDetailsViewModel(AuditTypeContext auditContext)
        {
            // define the details view model
            PagedAuditItemViewModel auditItem = new PagedAuditItemViewModel()
            {
                Pages =
                {
                    new AuditItemViewModel()
                    {
                        // The update query is parameterised by @RowID, the ID of the selected grid
                        // row, and is limited to rows whose audit type is UnknownAgentEvents so
                        // items of other event types never show here.
                        Name = "Details",
                        UpdateQuery = "SELECT EventTimeStamp, Tag, Summary1 AS 'EventType' from AgentEvents ae INNER JOIN ItemSummaries itsm ON ItemSummaryID = itsm.ID WHERE AuditType = 'UnknownAgentEvents' AND ItemID = @RowID",
                        AuditType = AuditType
                    },
                    new TagAndCommentAuditItemViewModel(this.AuditType)
                }
            };

            // done
            return auditItem;
        }

        /// <summary>
        /// Returns the WPF/Avalon VirtualizedGridViewModel that represents the top-level DataGrid associated with this AuditType
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            // The base factory builds the grid and its queries; this override only adjusts the
            // labels shown above it.
            IVirtualizedGridViewModel result = base.GetVirtualizedGridViewModel(auditContext);

            AgentEventsVirtualizedGridViewModel gridViewModel;
            // The labels are set only when the base grid is of the agent events type; any other
            // grid type is returned without them.
            if ((gridViewModel = result as AgentEventsVirtualizedGridViewModel) != null)
            {
                gridViewModel.EventName = "Unknown Events";
                gridViewModel.EventDescription = "These are unknown events.  These are most likely the result of the event data coming from a version of agent that is newer than that of Redline.";
            }                     
            // Whitelist filter options are switched off for this audit type.
            gridViewModel.ShowWhitelistFilterOptions = false;
            return result;
        }
        #endregion
    }
}
