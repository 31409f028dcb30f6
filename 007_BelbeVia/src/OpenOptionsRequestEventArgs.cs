/*
 * Request event data naming the options page to open, settable after construction.
 */
using BelbeVia.UI.ViewModel;

namespace BelbeVia
{
    public class OpenOptionsRequestEventArgs : RequestorEventArgs
    {
        public OpenOptionsRequestEventArgs(OptionsPage page) { Page = page; }

        public OptionsPage Page { get; set; }
    }
}
