using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Raised when cached grid data becomes stale.
    /// </summary>
    public delegate void CacheInvalidatedEventHandler(object sender, CacheInvalidatedEventArgs args);

    /// <summary>
    /// Tells the cached grids that the rows of an audit type changed (for example after the
    /// whitelist changed), so their cache tables no longer hold the current rows.
    /// </summary>
    public class CacheManager
    {
        /// <summary>
        /// Raised for every audit type whose cached rows became stale.
        /// </summary>
        public event CacheInvalidatedEventHandler CacheInvalidated;

        /// <summary>
        /// Tells every listener that the cached rows of the audit type are stale.
        /// </summary>
        public void NotifyCacheInvalidated(object sender, AuditType auditType)
        {
            CacheInvalidatedEventHandler handler = CacheInvalidated;
            if (handler != null)
            {
                handler(sender, new CacheInvalidatedEventArgs(auditType));
            }
        }
    }
}
