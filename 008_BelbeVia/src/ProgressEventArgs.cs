/*
 * Event data that carries a ProgressData payload, and because it derives from CancelEventArgs a
 * handler can set Cancel to signal the code that raised the event.
 */
using System;
using System.ComponentModel;

namespace BelbeVia
{
    public class ProgressEventArgs : CancelEventArgs
    {
        public ProgressData Progress { get; set; }
        
        public ProgressEventArgs(ProgressData progress)
        {
            Progress = progress;
        }

        public ProgressEventArgs()
        {
        }

    }
}
