/*
 * Records the outcome of checking an indicator. It holds the indicator's path and descriptive
 * metadata, an error message, and three groups of search terms: not supported, not collected and
 * valid. When an exception is assigned to the result or to a term group, its Message is copied
 * into ErrorMessage. The exception property itself is XmlIgnore, so XML serialization keeps only
 * the text. Each term group and each term list is created along with its owner, so callers can add
 * to them without checking for null. This holds unless a setter replaces one with null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelbeVia.Data
{
    [Obsolete]
    public class IndicatorValidationResult
    {
        public string IocPath { get; set; }
        public string MatchingEngine { get; set; }
        public string ShortDescription { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public DateTime? Created { get; set; }

        public string ErrorMessage { get; set; }

        private Exception validationException = null;

        [XmlIgnore]
        public Exception ValidationException
        {
            get { return this.validationException; }
            set
            {
                this.validationException = value;
                // Assigning null leaves the previous ErrorMessage in place rather than clearing
                // it.
                if (this.validationException != null)
                    this.ErrorMessage = this.validationException.Message;
            }
        }

        /// <summary>
        /// Created eagerly so SearchTermsNotSupported is non-null by default. The same pattern is
        /// used for the two groups below.
        /// </summary>
        private IndicatorSearchTerms searchTermsNotSupported = new IndicatorSearchTerms();
        public IndicatorSearchTerms SearchTermsNotSupported
        {
            get { return this.searchTermsNotSupported; }
            set { this.searchTermsNotSupported = value; }
        }

        private IndicatorSearchTerms searchTermsNotCollected = new IndicatorSearchTerms();
        public IndicatorSearchTerms SearchTermsNotCollected
        {
            get { return this.searchTermsNotCollected; }
            set { this.searchTermsNotCollected = value; }
        }

        private IndicatorSearchTerms validSearchTerms = new IndicatorSearchTerms();
        public IndicatorSearchTerms ValidSearchTerms
        {
            get { return this.validSearchTerms; }
            set { this.validSearchTerms = value; }
        }

    }

    [Obsolete]
    public class IndicatorSearchTerms
    {

        public string ErrorMessage { get; set; }

        private Exception error = null;

        [XmlIgnore]
        public Exception Error
        {
            get { return this.error; }
            set
            {
                this.error = value;
                // Reads the message back through the Error property, which returns the field that
                // was just set. Assigning null keeps the old text.
                if (this.error != null)
                    this.ErrorMessage = Error.Message;
            }
        }

        /// <summary>
        /// The list starts empty rather than null, so callers can add terms at once.
        /// </summary>
        private List<string> searchTerms = new List<string>();
        public List<string> SearchTerms
        {
            get { return this.searchTerms; }
            set { this.searchTerms = value; }
        }

    }

    /// <summary>
    /// A plain list of validation results that adds no members of its own.
    /// </summary>
    [Obsolete]
    public class IndicatorValidationResults : List<IndicatorValidationResult>
    {

    }
}
