using System;

namespace Quarizo
{
    /// <summary>
    /// Represents a single valued search term.
    /// </summary>
    public class ValuedSearchTerm
    {
        /// <summary>
        /// May be null, in which case ToString returns an empty string.
        /// </summary>
        private SearchTerm term;
        /// <summary>
        /// Gets or sets the Search Term.
        /// </summary>
        /// <value>The Search Term.</value>
        public SearchTerm Term
        {
            get { return term; }
            set { term = value; }
        }

        /// <summary>
        /// May be null; ToString then emits the keyword with a trailing colon.
        /// </summary>
        private SearchTerm.Value searchTermValue;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public SearchTerm.Value Value
        {
            get { return searchTermValue; }
            set { searchTermValue = value; }
        }
        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        /// <returns>A String that represents the current Object.</returns>
        public override string ToString()
        {
            // A missing term or keyword gives an empty string rather than throwing, so output from
            // an incomplete object stays blank.
            if ((Term != null) && (Term.Keyword != null))
            {
                if ((Value != null) && (Value.Text != null))
                {
                    // Formats as "keyword:text", e.g. "md5sum:abc" for keyword "md5sum" and text
                    // "abc".
                    return String.Format("{0}:{1}", Term.Keyword, Value.Text);
                }
                else
                {
                    // When the value or its text is missing, the colon is still written, e.g.
                    // "md5sum:", to show the keyword with no value.
                    return String.Format("{0}:", Term.Keyword);
                }
            }
            else
                return String.Empty;
        }
    }
}
