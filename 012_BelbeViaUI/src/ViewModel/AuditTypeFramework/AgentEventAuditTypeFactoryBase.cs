using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Base of the factories of one kind of agent event. The events of every kind share the
    /// AgentEvents table; a kind is told apart by the AuditType of the event's item summary, so
    /// the grid keeps only the rows of this factory's AuditType.
    /// </summary>
    public abstract class AgentEventAuditTypeFactoryBase : AuditTypeFactoryBase
    {
        #region Constructor

        /// <summary>
        /// Agent events live in AgentEvents and share the agent event templates.
        /// </summary>
        protected AgentEventAuditTypeFactoryBase()
        {
            MasterTableName = "AgentEvents";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/AgentEventAuditTypeTemplates.xaml";
        }

        #endregion

        #region AuditType Definition

        /// <summary>
        /// The grid of this kind of event: the generic agent event queries, limited to the item
        /// summaries of this AuditType.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            return new AgentEventsVirtualizedGridViewModel()
            {
                AuditType = this.AuditType,
                Context = auditContext,
                BaseQuery = GetGenericBaseQuery(),
                PageQuery = GetGenericPageQuery(),
                ScrollToolTipBindingPath = "[EventTimestamp]",
                SecondaryFilter = new SimpleFilterSpec
                {
                    FilterField = "summary.AuditType",
                    FilterOperator = FilterOperator.Equal,
                    FilterValue = this.AuditType.ToString()
                }
            };
        }

        #endregion
    }
}
