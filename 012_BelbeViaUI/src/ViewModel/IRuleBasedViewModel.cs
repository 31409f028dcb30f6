/*
 * Contract for a selectable view model that holds one MriRule.
 */
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    public interface IRuleBasedViewModel
    {
        MriRule Rule { get; set; }
        bool IsSelected { get; set; }
    }
}
