using System;

namespace BelbeVia
{
    public delegate void MRICommentRequestEventHandler(Object obj, MRICommentRequestEventArgs args);

    /// <summary>
    /// Lets a module ask the host for an MRI comment and flag.
    /// </summary>
    public interface IMRICommentRequestor
    {
        Boolean SupportsMRICommentRequesting
        {
            get;
            set;
        }

        event MRICommentRequestEventHandler MRICommentRequested;

        /// <summary>
        /// Returns a Boolean, so callers should check whether the handler was accepted.
        /// </summary>
        Boolean RegisterMRICommentRequestHandler(MRICommentRequestEventHandler handler);
    }
}
