using System.Collections.Generic;

namespace BelbeVia
{
    /// <summary>
    /// Serialized issue set from a generator
    /// </summary>
    public class AnalysisIssues : List<AnalysisIssue>
    {
        /// <summary>
        /// This is a plain list of issues tagged with the Generator that produced them.
        /// </summary>
        public AnalysisIssues() : base() {}
        /// <summary>
        /// File name of the Generator that created these issues
        /// </summary>
        public string Generator { get; set; }
    }
}
