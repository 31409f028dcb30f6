using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Quarizo
{
    /// <summary>
    /// Represents a Search term, optionally with a list of known values.
    /// </summary>
    [XmlRoot("term")]
    public class SearchTerm
    {
        #region Nested Classes
        /// <summary>
        /// Represents a known value for a search term.
        /// </summary>
        public class Value
        {
            private String title;
            /// <summary>
            /// Gets or sets the title.
            /// </summary>
            /// <value>The title.</value>
            [XmlAttribute("title")]
            public String Title
            {
                get { return title; }
                set { title = value; }
            }
            private String text;
            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            [XmlText]
            public String Text
            {
                get { return text; }
                set { text = value; }
            }
        }

        /// <summary>
        /// Represents a collection of known values for a Search Term.
        /// </summary>
        public class ValueList : List<Value>
        {
            /// <summary>
            /// Adds the specified text to the list as a new value.
            /// </summary>
            /// <param name="text">The text.</param>
            /// <param name="title">The title.</param>
            public void Add(String text, String title)
            {
                // Builds a fresh Value for each call, so the same text can be added more than
                // once; duplicates are not checked.
                Value v = new Value();
                v.Text = text;
                v.Title = title;
                // Resolves to the inherited List<Value>.Add, not to this two-argument overload, so
                // it does not recurse.
                this.Add(v);
            }
        }
        #endregion

        #region Members
        private String xsType;
        /// <summary>
        /// Gets or sets the type. (string,bool,int,float,etc)
        /// </summary>
        /// <value>The type.</value>
        [XmlAttribute("type")]
        public String XsType
        {
            get { return xsType; }
            set { xsType = value; }
        }

        private String category;
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        [XmlAttribute("category")]
        public String Category
        {
            get { return category; }
            set { category = value; }
        }

        private String keyword;
        /// <summary>
        /// Gets or sets the keyword.
        /// </summary>
        /// <value>The keyword.</value>
        [XmlAttribute("keyword")]
        public String Keyword
        {
            get { return keyword; }
            set { keyword = value; }
        }

        /// <summary>
        /// Null unless set; a term with no known values leaves this as null rather than an empty
        /// list.
        /// </summary>
        private ValueList values;
        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>The values.</value>
        [XmlArray("values")]
        [XmlArrayItem("value")]
        public ValueList Values
        {
            get { return values; }
            set { values = value; }
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Overrides Object.Equals(),
        /// </summary>
        /// <param name="obj">other obj</param>
        /// <returns>true if equal at type and keyword. otherwise false</returns>
        public override bool Equals(
            object obj)
        {
            SearchTerm item = obj as SearchTerm;
            if (item == null)
                return false;

            // Equality depends only on keyword and type. Category and values are ignored, so terms
            // that differ in those still compare equal.
            return (this.keyword == item.keyword &&
                this.xsType == item.xsType);
        }

        /// <summary>
        /// Overrides Object.GetHashCode()
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // A null keyword hashes to 0; such terms can only equal one another when their types
            // match.
            if (this.keyword == null)
                return 0;

            // Hashes the keyword alone, which stays consistent with Equals because equal terms
            // always share a keyword.
            return this.keyword.GetHashCode();
        }

        /// <summary>
        /// Overrides Object.ToString
        /// </summary>
        /// <returns>a string describing this object</returns>
        public override string ToString()
        {
            // Null parts are written as empty text, e.g. "(string)" when the keyword is null.
            return String.Format("{0}({1})", keyword, xsType);
        }

        #endregion
    }

    /// <summary>
    /// Represents a SearchTermContainer.
    /// </summary>
    [XmlRoot("searchterms")]
    public class SearchTermContainer
    {
        /// <summary>
        /// A container class for a collection of Search Terms.
        /// </summary>
        public class SearchTermList : List<SearchTerm>
        {
            /// <summary>
            /// Gets the search term with the specified keyword.
            /// </summary>
            public SearchTerm this[String keyword]
            {
                get
                {
                    // Uses ordinal, case-sensitive matching and returns the first match, or null
                    // when the keyword is absent. When keywords are duplicated, later entries are
                    // never returned, and the search is linear.
                    return this.Find((SearchTerm st) => st.Keyword == keyword);
                }
            }
        }

        /// <summary>
        /// XmlElement on a list writes each term as a sibling "term" element with no wrapping
        /// element; the field is null until assigned.
        /// </summary>
        private SearchTermList terms;
        /// <summary>
        /// Gets or sets the terms.
        /// </summary>
        /// <value>The terms.</value>
        [XmlElement("term")]
        public SearchTermList Terms
        {
            get { return terms; }
            set { terms = value; }
        }
    }
}
