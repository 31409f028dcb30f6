namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Show and Hide toggle visibility; Navigate moves to the target.
    /// </summary>
    public enum NavigationState
    {
        Navigate,
        Show,
        Hide,
    }
}
