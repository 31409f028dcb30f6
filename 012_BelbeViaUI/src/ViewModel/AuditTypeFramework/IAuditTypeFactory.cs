/*
 * Contract for a factory that exposes the audit type it serves and, for a given audit context,
 * builds the grid view model, column profiles, details view model and time wrinkle, plus WPF
 * templates for column cells, titles and details.
 */
using System.Windows;
using BelbeVia.Data;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public interface IAuditTypeFactory
    {
        AuditType AuditType { get; set; }

        IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext);
        ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext);

        TimeWrinkle GetTimeWrinkle(AuditTypeContext auditTypeContext, long? id, bool showAll);

        IAuditItemViewModel GetDetailsViewModel(AuditTypeContext auditContext);

        DataTemplate GetColumnCellTemplate(ColumnProfile profile);
        DataTemplate GetColumnTitleTemplate(ColumnProfile profile);

        DataTemplate GetDetailsTemplate(IAuditItemViewModel model);
    }
}
