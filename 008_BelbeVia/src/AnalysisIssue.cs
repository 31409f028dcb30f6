namespace BelbeVia
{
    /// <summary>
    /// Records a specific analysis issue detected within the
    /// target operating system.
    /// </summary>
    public class AnalysisIssue
    {
        /// <summary>
        /// new AnalysisIssue
        /// </summary>
        public AnalysisIssue()
        {
        }

        /// <summary>
        /// new AnalysisIssue
        /// </summary>
        public AnalysisIssue(AnalysisIssueLevel level, string summary,
            long number) {
            // The constructor sets Number last. Its setter then fills Code, so a new issue gets a
            // Code equal to the number as a string.
            this.Level = level;
            this.Summary = summary;
            this.Number = number;
        }

        private long number;
        /// <summary>
        /// the issue type determined by the generator
        /// </summary>
        public virtual long Number {
            get { return number; }
            set { number = value;
                // Code only follows Number while Code is null. For example, Number=5 then Number=7
                // leaves Code as "5" unless Code is set directly.
                if (this.Code == null) {
                    this.Code = number.ToString();
                }
            }
        }

        /// <summary>
        /// AnalysisIssueLevel
        /// </summary>
        public virtual AnalysisIssueLevel Level { get; set; }
        /// <summary>
        /// a quick summary of the issue
        /// </summary>
        public virtual string Summary { get; set; }

        /// <summary>
        /// string representation of the type, usually same as Number
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// a url to a backing reference source or additional information
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// optional object representing the context in which the issue
        /// was detected
        /// </summary>
        public object Context { get; set; }
        /// <summary>
        /// optional summary of the context
        /// </summary>
        public string ContextSummary { get; set; }

        public override bool Equals (object obj)
        {
            var other = obj as AnalysisIssue;
            if (other==null)
            {
                return false;
            }

            // Issues are equal when Number, Level, Summary, Context and Code all match. Reference
            // and ContextSummary are ignored. Context uses its own Equals.
            return Equals (this.Number, other.Number) &&
                Equals (this.Level, other.Level) &&
                Equals (this.Summary, other.Summary) &&
                Equals (this.Context, other.Context) &&
                Equals (this.Code, other.Code);
        }

        public override int GetHashCode ()
        {
            // The hash comes from Code whenever Code is non-null. Two equal issues share Code, so
            // their hashes agree. Otherwise the result is 0.
            if (this.Code != null)
            {
                return this.Code.GetHashCode();
            }
            else if (this.Summary != null)
            {
                this.Summary.GetHashCode();
            }

            return 0;
        }

        public override string ToString ()
        {
            // The output has the form "Warning #12: text". The trailing context argument has no
            // placeholder, so it never appears.
            return string.Format ("{0} #{1}: {2}",
                Level, Code, Summary, ContextSummary ?? Context);
        }
    }
}
