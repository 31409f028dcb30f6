/*
 * Holds a command string and its list of inputs for a module. XmlSerializer writes them as a
 * command element and an inputs wrapper of input elements. The nested Parameters class separately
 * describes input and output type lists and parameter fields.
 */
#region

using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace Quarizo.Model
{
    /// <summary>
    /// augmented parameter config for a module that supports commands.
    /// </summary>
    public class AnalysisConfig
    {
        private string command;

        #region Public Properties

        [XmlElement("command")]
        public string Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
            }
        }

        /// <summary>
        /// Not initialized, so Inputs is null until it is assigned or an inputs element is
        /// deserialized.
        /// </summary>
        [XmlArray("inputs")]
        [XmlArrayItem("input")]
        public InputList Inputs
        {
            get;
            set;
        }


        #endregion

        #region Nested type: InputList

        /// <summary>
        /// A named subclass of List&lt;string&gt;, so the XML mapping and its users get a distinct
        /// collection type.
        /// </summary>
        public class InputList : List<string>
        {
        }

        #endregion

        #region Nested type: Parameters

        public class Parameters
        {
            #region Nested type: ParamFieldList

            public class ParamFieldList : List<string>
            {
            }

            #endregion

            #region Public Properties

            [XmlArray("input")]
            [XmlArrayItem("type")]
            public MimeTypeList InputTypes
            {
                get;
                set;
            }

            [XmlArray("output")]
            [XmlArrayItem("type")]
            public MimeTypeList OutputTypes
            {
                get;
                set;
            }

            /// <summary>
            /// XmlElement on a collection writes each entry as a repeated field element with no
            /// wrapper, unlike InputTypes and OutputTypes.
            /// </summary>
            [XmlElement("field")]
            public ParamFieldList Fields
            {
                get;
                set;
            }

            #endregion
        }

        #endregion
    }
}
