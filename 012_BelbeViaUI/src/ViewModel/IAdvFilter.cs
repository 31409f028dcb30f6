/*
 * Contract for a filter that can be switched on or off.
 */
namespace BelbeVia.UI.ViewModel
{
    public interface IAdvFilter
    {
        bool IsEnabled { get; set; }
    }
}
