/*
 * Cached grid for tags whose cache invalidation handler only flags a deferred cache clear.
 */
namespace BelbeVia.UI.ViewModel
{
    public class TagsVirtualizedGridViewModel : CachedVirtualizedGridViewModel
    {
        protected override void CacheManager_CacheInvalidated(object sender, CacheInvalidatedEventArgs args)
        {
            DeferredCacheClearRequested = true;
        }
    }
}
