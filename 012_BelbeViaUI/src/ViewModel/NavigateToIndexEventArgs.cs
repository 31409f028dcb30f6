/*
 * Carries either a target row index or a navigation state; each constructor sets one and leaves
 * the other at its default.
 */
using System;

namespace BelbeVia.UI.ViewModel
{
    public class NavigateToIndexEventArgs : EventArgs
    {
        public long Index { get; set; }
        public NavigationState State { get; set; }
        public NavigateToIndexEventArgs(long index)
        {
            this.Index = index;
        }

        public NavigateToIndexEventArgs(NavigationState state)
        {
            this.State = state;
        }
    }
}
