/*
 * Names the summary views and the MRI report view.
 */
namespace BelbeVia.UI.ViewModel
{
    public enum Views
    {
        CurrentSummaryView,
        ProcessSummaryView,
        ActivitySummaryView,
        TimelineSummaryView,
        IssuesSummaryView,
        MRIReportView,
    }
}
