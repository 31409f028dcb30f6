/*
 * Models one audit finding: a level, a summary, a numeric number and a string code, plus optional
 * context and reference. It also defines a list type that tags a batch of findings with the
 * generator that produced it. The code comes from the number the first time the number is set
 * while no code exists, so the three-argument constructor gives a Code equal to the number's text.
 * Equality compares several fields, and the hash is taken from one of them.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia
{
    public class AuditIssue
    {
        public AuditIssue()
        {
        }

        public AuditIssue(AuditIssueLevel level, string summary, long number)
        {
            Level = level;
            Summary = summary;
            Number = number;
        }

        private long number;
        public virtual long Number 
        {
            get { return number; }
            set
            {
                number = value;
                // Code is filled only while it is still null, so a code assigned earlier is kept
                // and a later Number does not refresh it; e.g. new AuditIssue(level, text, 42)
                // gives Code "42", and a later Number = 7 leaves Code "42".
                if (this.Code == null)
                {
                    Code = number.ToString();
                }
            }
        }
        public virtual AuditIssueLevel Level { get; set; }
        public virtual string Summary { get; set; }
        public string Code { get; set; }

        public string Reference { get; set; }

        public object Context { get; set; }

        public string ContextSummary { get; set; }

        public override bool Equals(object obj)
        {
            AuditIssue issue = obj as AuditIssue;

            if (issue == null)
            {
                return false;
            }

            // Reference and ContextSummary play no part in equality, and Context is compared
            // through its own Equals via Object.Equals.
            return Object.Equals(this.Number, issue.Number) &&
                   Object.Equals(this.Level, issue.Level) &&
                   Object.Equals(this.Summary, issue.Summary) &&
                   Object.Equals(this.Context, issue.Context) &&
                   Object.Equals(this.Code, issue.Code);
        }

        public override int GetHashCode()
        {
            // Code is one of the fields Equals checks, so two equal issues with a Code get the
            // same hash from it.
            if (this.Code != null)
                return this.Code.GetHashCode();

            if (this.Summary != null)
                this.Summary.GetHashCode();

            return 0;
        }

        public override string ToString()
        {
            // Yields text in the shape "Level #Code: Summary", e.g. a Code of "42" appears as
            // "#42".
            return string.Format("{0} #{1}: {2}", this.Level, this.Code, this.Summary, this.ContextSummary ?? this.Context);
        }

    }

    public class AuditIssues : List<AuditIssue>
    {
        public string Generator { get; set; }
    }
}
