/*
 * Contract for a view model tied to a process by name.
 */
namespace BelbeVia.UI.ViewModel
{
    public interface IProcessBasedViewModel
    {
        string ProcessName { get; set; }
    }
}
