/*
 * Contract for the view model of one audit row: its name, audit type and context, row id, hash,
 * details template, and flags hiding it in full-page or details views.
 */
using System.Windows;

namespace BelbeVia.UI.ViewModel
{
    public interface IAuditItemViewModel
    {
        string Name { get; set; }
        AuditType AuditType { get; set; }
        AuditTypeContext Context { get; set; }
        DataTemplate DetailsTemplate { get; set; }
        long RowID { get; set; }
        string Hash { get; set; }
        bool HideInFullPage { get; set; }
        bool HideInDetails { get; set; }
    }
}
