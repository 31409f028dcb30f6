using System;

namespace Quarizo
{
    /// <summary>
    /// Class to describe a SearchTerm Attribute
    /// </summary>
    public class SearchTermAttribute : Attribute
    {
        /// <summary>
        /// No constructor sets this, so it stays null unless the attribute usage assigns Keyword by
        /// name.
        /// </summary>
        private String keyword;
        /// <summary>
        /// Gets or sets the keyword string.
        /// </summary>
        /// <value>The keyword string.</value>
        public String Keyword
        {
            get { return keyword; }
            set { keyword = value; }
        }

        /// <summary>
        /// Null unless assigned as a named argument; consumers must check for null before use.
        /// </summary>
        private System.Type type;
        /// <summary>
        /// Gets or sets the type representing the Search Term.
        /// </summary>
        /// <value>The type.</value>
        public System.Type Type
        {
            // Returns the Type instance as stored; no validation is done.
            get { return type; }
            set { type = value; }
        }
    }
}
