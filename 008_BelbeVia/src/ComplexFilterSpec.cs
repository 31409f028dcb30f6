/*
 * Describes a composite filter that groups child filter specs under one combining condition, with
 * a flag to negate it.
 */
using System.Collections.Generic;

namespace BelbeVia
{
	public class ComplexFilterSpec : IFilterSpec
	{
		public ComplexFilterSpec()
		{
            // A new spec starts with an empty, non-null child list and OR as its condition.
            Filters = new List<IFilterSpec>();
            FilterCondition = FilterCondition.OR;
		}

		public string FilterName
		{
			get; set;
		}

		public bool Negate
		{
			get; set;
		}

		public List<IFilterSpec> Filters
		{
			get; set;
		}

		public FilterCondition FilterCondition
		{
			get; set;
		}
	}
}
