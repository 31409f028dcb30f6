/*
 * Contract for a node in the navigation tree, with a parent, sortable observable children and the
 * owning navigation view model. It tracks expansion and selection and can expand its ancestors. It
 * also reports loading problems with a title and description, and audit issues, including separate
 * top issues and a count of overflowing ones. InitializeNode takes an optional refresh flag that
 * defaults to false.
 */
using BelbeVia.UI.ViewModel.Commands;

namespace BelbeVia.UI.ViewModel
{
    public interface INavigationNodeViewModel
    {
        string DisplayName { get; set; }
        string TemplateContext { get; set; }
        AuditType AuditType { get; set; }
        AuditTypeContext AuditTypeContext { get; set; }

        int HasNoLoadingProblemsCount { get; set; }

        INavigationNodeViewModel Parent { get; set; }
        NavigationViewModel NavigationModel { get; set; }
        SortableObservableCollection<INavigationNodeViewModel> Children { get; set; }

        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        void ExpandParents(bool isParent);

        bool HasLoadingProblems { get; set; }
        string LoadingProblemsDescription { get; set; }
        string LoadingProblemsTitle { get; set; }

        bool HasIssues { get; set; }
        AuditIssues Issues { get; set; }

        bool HasOverflowIssues { get; set; }
        AuditIssues TopIssues { get; set; }
        int OverflowIssuesCount { get; set; }

        void InitializeNode(bool refresh = false);
    }
}
