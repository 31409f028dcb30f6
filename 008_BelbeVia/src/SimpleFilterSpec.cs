/*
 * Describes one filter test that compares a named field with a value using an operator. The
 * operator defaults to Equal.
 */
namespace BelbeVia
{
    public class SimpleFilterSpec : IFilterSpec
    {
       public SimpleFilterSpec()
		{
            FilterOperator = FilterOperator.Equal;
		}

		public string FilterName
		{
			get; set;
		}

		public string FilterField
		{
			get; set;
		}

		public FilterOperator FilterOperator
		{
			get; set;
		}

		public object FilterValue
		{
			get; set;
		}
    }
}
