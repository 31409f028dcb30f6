/*
 * Request event data describing a dialog to show: a mode, an optional exception, message text and
 * WPF message box settings.
 */
using System;
using System.Windows;

namespace BelbeVia
{
    public class DisplayDialogRequestEventArgs : RequestorEventArgs
    {
        public DisplayDialogMode Mode { get; set; }

        public Exception Exception { get; set; }

        public string Message { get; set; }

        public string Title { get; set; }

        public MessageBoxButton Buttons { get; set; }

        public MessageBoxImage Image { get; set; }

        public MessageBoxResult DefaultResult { get; set; }

        public MessageBoxOptions Options { get; set; }
        
        /// <summary>
        /// Kept separate from DefaultResult so the chosen button can be stored here.
        /// </summary>
        public MessageBoxResult DialogResult { get; set; }
    }
}
