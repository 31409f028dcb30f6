/*
 * Keeps a list of ParameterDefinition entries with lookup by parameter name. Equality is delegated
 * to CollectionUtils.CollectionsEqual, and ToString joins the entries with commas.
 */
using System;
using System.Collections.Generic;

namespace Quarizo.Model
{
	[Serializable]
	public class ParameterDefinitionList : List<ParameterDefinition>
	{
        public ParameterDefinitionList() { }
		public ParameterDefinitionList(IEnumerable<ParameterDefinition> collection) : base(collection) { }
		public ParameterDefinitionList(params ParameterDefinition[] parameters) : base(parameters) { }

		/// <summary>
		/// Find returns the first entry whose ParameterName equals name, skipping null entries.
		/// With no match the result is null, and with duplicates only the first is ever returned.
		/// </summary>
		public ParameterDefinition this[string name]
		{
            get { return Find(pd => pd == null ? false : pd.ParameterName == name); }
		}


        public override bool Equals(object obj)
        {
            var pdl = obj as ParameterDefinitionList;
            if (pdl == null) { return false; }

            return CollectionUtils.CollectionsEqual(this, pdl);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

		public override string ToString()
		{
			return CollectionUtils.Join(this, ", ");
		}
	}
}
