using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Raised when cached grid data becomes stale.
    /// </summary>
    public delegate void CacheInvalidatedEventHandler(object sender, CacheInvalidatedEventArgs args);
}
