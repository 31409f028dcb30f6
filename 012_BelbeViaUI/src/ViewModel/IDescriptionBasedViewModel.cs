/*
 * Extends the rule-based view model contract with an editable text description.
 */
namespace BelbeVia.UI.ViewModel
{
    public interface IDescriptionBasedViewModel : IRuleBasedViewModel
    {
        string Description { get; set; }
    }
}
