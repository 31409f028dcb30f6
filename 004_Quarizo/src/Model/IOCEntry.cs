using System;

namespace Quarizo.Model
{
    /// <summary>
    /// The identity of an indicator stored somewhere (a file or a controller): its id and last change.
    /// </summary>
    public class IOCEntry
    {
        /// <summary>
        /// Gets or sets the id of the indicator.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the time of the indicator's last change; null when it has none.
        /// </summary>
        public DateTime? LastModified { get; set; }
    }
}
