/*
 * List of ParameterValue entries, optionally tied to a ParameterDefinitionList so that values can
 * be added by parameter name. The string indexer returns the first entry whose ParamDefName
 * matches, and GetAllParameterValues gathers every match. Add(name, value) finds the definition
 * with that ParameterName and lets it build the ParameterValue. Equality compares contents through
 * CollectionUtils.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quarizo.Model
{
    /// <summary>
    /// Represents a list of Parameters. 
    /// </summary>
    [Serializable]
    public class ParameterList : List<ParameterValue>
    {
        #region Members
        ParameterDefinitionList definitions;
        #endregion

        #region Properties

        /// <summary>
        /// XML serialization skips this, so the definitions must be assigned before Add(string,
        /// object) is called, because that overload searches them.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ParameterDefinitionList Definitions
        {
            get { return definitions; }
            set { definitions = value; }
        }
  
        #endregion

        #region Indexers
        public Quarizo.Model.ParameterValue this[string name]
        {
            get
            {                
                // Find returns the first match, or null if no entry has that name.
                return this.Find(
                    delegate(ParameterValue pv) {
                        return pv.ParamDefName == name;
                    }
                );
            }
        }

      
        #endregion

        #region Methods
        /// <summary>
        /// Gets all ParameterValues with this same ParamDefName (typically there's only
        /// one).  If no instance exists, this return null.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ParameterList GetAllParameterValues(string name)
        {
            // A null or empty name gives null rather than an empty list.
            if (string.IsNullOrEmpty(name))
                return null;

            ParameterList pvs = new ParameterList();
            foreach (ParameterValue pv in this)
                if (pv.ParamDefName == name)
                    pvs.Add(pv);

            // The result is null when nothing matches. For example, two entries named "x" give a
            // new two-item list that holds those same ParameterValue objects.
            return pvs.Count > 0
                ? pvs
                : null;
        }

        public void Add(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (value == null)
                throw new ArgumentNullException("value");

            // get the corresponding pd
            ParameterDefinition pd = definitions.Find(delegate(ParameterDefinition findPd) {
                return findPd.ParameterName == name;
            });

            // The message appends the Definitions list in its string form, so the caller sees
            // which names were available.
            if (pd == null)
                throw new ArgumentException(
                    string.Format("No parameter named {0} found in Definitions.  Available parameters are:\n{1}", name, Definitions));

            this.Add(pd, value);
        }

        public void Add(ParameterDefinition pd, object value)
        {
            // The definition turns the raw value into a ParameterValue, which is then appended.
            ParameterValue pv = pd.CreateValue(value);
            this.Add(pv);
        }

        public override bool Equals(object obj)
        {
            ParameterList paramList = obj as ParameterList;
            if (paramList == null)
                return false;

            // test for collection equality
            return CollectionUtils.CollectionsEqual(this, paramList);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Constructors
        public ParameterList()
        {
        }

        public ParameterList(IEnumerable<ParameterValue> collection)
            : base(collection)
        {

        }

        /// <summary>
        /// The cast selects the IEnumerable constructor. Without it, the call would resolve to this
        /// constructor itself.
        /// </summary>
        public ParameterList(params ParameterValue[] parameters)
            : this((IEnumerable<ParameterValue>)parameters)
        {            
        }
        #endregion
    }
}
