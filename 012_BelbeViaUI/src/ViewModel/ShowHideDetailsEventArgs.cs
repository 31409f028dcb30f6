/*
 * Tells handlers whether the details area should be hidden (true) or shown (false).
 */
using System;

namespace BelbeVia.UI.ViewModel
{
    public class ShowHideDetailsEventArgs : EventArgs
    {
        public Boolean Hide { get; set; }

        public ShowHideDetailsEventArgs(Boolean hide)
        {
            this.Hide = hide;
        }
    }
}
