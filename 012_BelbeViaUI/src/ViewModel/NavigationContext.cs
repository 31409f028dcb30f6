/*
 * Enumerates navigation contexts, each tagged with a StringValue attribute whose text matches its
 * member name.
 */
namespace BelbeVia.UI.ViewModel
{
    public enum NavigationContext
    {
        [StringValue("Default")]
        Default,
        [StringValue("AllProcess")]
        AllProcess,
        [StringValue("DefaultHandles")]
        DefaultHandles,
        [StringValue("AllProcessHandles")]
        AllProcessHandles,
        [StringValue("NamedMemorySection")]
        NamedMemorySection
    }
}
