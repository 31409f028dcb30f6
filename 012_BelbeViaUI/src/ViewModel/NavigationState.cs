namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Show and Hide toggle visibility; Navigate (the default) moves to the target, Detail focuses
    /// the grid and Search the search box.
    /// </summary>
    public enum NavigationState
    {
        Navigate,
        Show,
        Hide,
        Detail,
        Search
    }
}
