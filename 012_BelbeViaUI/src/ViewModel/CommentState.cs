/*
 * Three comment states: commented, not commented, or both together.
 */
namespace BelbeVia.UI.ViewModel
{
    public enum CommentState
    {
        Commented,
        NotCommented,
        Both,
    }
}
