/*
 * Base request event data adding a Handled flag beside the inherited Cancel flag, plus a subclass
 * describing a file location request.
 */
using System.ComponentModel;

namespace BelbeVia {
    /// <summary>EvenArgs for Requests made through the IRequestor interface.</summary>
    public class RequestorEventArgs : CancelEventArgs
    {
	    public bool Handled { get; set; }
    }

    public class FileLocationRequestEventArgs : RequestorEventArgs
    {
        public FileLocationRequestType RequestType { get; set; }

        public string FileLocation { get; set; }

        public string DefaultExt { get; set; }

        public string Filter { get; set; }

        public string DefaultFilename { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// DefaultValue is only metadata; the auto-property itself still starts as false.
        /// </summary>
        [DefaultValue(true)]
        public bool OverwritePrompt { get; set; }
    }
}
