/*
 * Builds a filter from the profile's find filter: when that filter is a ComplexFilterSpec, this
 * view model's operator and Value are written into each of its direct SimpleFilterSpec children.
 * Any other result comes back as null.
 */
namespace BelbeVia.UI.ViewModel
{
    public class HeterogeneousFilterViewModel : StringFilterViewModel
    {
        public HeterogeneousFilterViewModel()
            : base()
        {
        }

        public HeterogeneousFilterViewModel(string alias, AdvancedColumnFilterViewModel parent)
            : base(alias, parent)
        {
        }

        public override IFilterSpec GetFilter()
        {
            ComplexFilterSpec root = ParentViewModel.Profile.GetFindFilter() as ComplexFilterSpec;
            if (root != null)
            {
                FilterOperator oper = FilterAs;

                // Negative operators become their positive form, and Negate is set on the whole
                // group instead; for example, NotLike becomes Like under a negated root.
                if (oper == FilterOperator.NotEqual)
                {
                    oper = FilterOperator.Equal;
                    root.Negate = true;
                }
                else if (oper == FilterOperator.NotLike)
                {
                    oper = FilterOperator.Like;
                    root.Negate = true;
                }
                else if( oper == FilterOperator.DoesNotStartWith)
                {
                    oper = FilterOperator.StartsWith;
                    root.Negate = true;
                }
                else if (oper == FilterOperator.DoesNotEndWith)
                {
                    oper = FilterOperator.EndsWith;
                    root.Negate = true;
                }
                
                foreach(IFilterSpec filter in root.Filters)
                {
                    SimpleFilterSpec spec = filter as SimpleFilterSpec;
                    if (spec != null)
                    {
                        spec.FilterOperator = oper;
                        spec.FilterValue = Value;
                        if (root.Negate)
                        {
                            // COALESCE turns a NULL column into an empty string, so rows with no
                            // value still compare and can pass the negated test.
                            spec.FilterField = string.Format("COALESCE({0}, '')", spec.FilterField);
                        }
                    }
                }
            }
            
            return root;
        }
    }
}
