/*
 * Configures the timeline audit type: its master table and templates, a five-column grid sorted by
 * event timestamp in ascending order, and a timeline grid view model that depends on agent event
 * boundary analysis. Unlike the persistence factory, it turns off constituent filtering for every
 * context. It also refreshes its analysis dependencies once, at creation, and only if the analysis
 * has already completed, not again when the analysis completes.
 */
using System.Windows;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework 
{
    public class TimelineAuditTypeFactory : AuditTypeFactoryBase
    {
        #region Constructors

        #region Public Constructors

        public TimelineAuditTypeFactory()
        {
            //Initialize
            this.AuditType = BelbeVia.AuditType.Timeline;
            this.MasterTableName = "TimelineItems";
            this.DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/TimelineAuditTypeTemplates.xaml";
        }

        #endregion Public Constructors

        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Gets column profiles for audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            //Build default column profiles
            ColumnProfiles profiles = new ColumnProfiles(AuditType, auditContext);
            profiles.AddColumn(new AlertColumnProfile("AlertType", "Alert"));
            // Only the field name is passed here, whereas the persistence factory also gives the
            // tag column a header label.
            profiles.AddColumn(new TagColumnProfile("Tag"));
            profiles.AddColumn(new DateTimeColumnProfile("EventTimestamp", "Timestamp"));
            profiles.AddColumn(new ColumnProfile("EventType", "Field"));
            // Summary holds heterogeneous content and gets a width of 1500, far wider than any
            // other width set in these factories.
            profiles.AddColumn(new HeterogeneousColumnProfile("Summary", "Summary") { Width = 1500 });
            // The sort field is the same EventTimestamp field used by the Timestamp column and the
            // scroll tooltip, so rows appear oldest first.
            profiles.SortField = "EventTimestamp";
            profiles.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
            return profiles;
        }

        /// <summary>
        /// Gets the instance to paginated grid view model.
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            TimelineVirtualizedGridViewModel viewModel = new TimelineVirtualizedGridViewModel();
            viewModel.BaseQuery = GetGenericBaseQuery();
            viewModel.PageQuery = GetGenericPageQuery();
            viewModel.ConstituentsFiltered = false;
            viewModel.ScrollToolTipBindingPath = "[EventTimestamp]";
            viewModel.AnalysisDependencies.Add(Data.AnalysisType.AgentEventBoundaries);
            viewModel.CheckAnalysisDependencies();
            // AnalysisCompleted is read after CheckAnalysisDependencies. Because
            // RefreshOnAnalysisCompletion is false, this is the only point where the view model
            // refreshes its dependencies.
            if (viewModel.AnalysisCompleted)
            {
                viewModel.RefreshAnalysisDependencies();
            }
            viewModel.RefreshOnAnalysisCompletion = false;
            return viewModel;
        }

        #endregion Public Methods
    }
}
