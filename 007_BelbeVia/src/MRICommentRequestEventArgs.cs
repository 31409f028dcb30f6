/*
 * Request event data carrying a comment text and a flagged state.
 */
namespace BelbeVia
{
    public class MRICommentRequestEventArgs : RequestorEventArgs
    {
        public string Comment { get; set; }

        public bool Flagged { get; set; }
    }
}
