using BelbeVia;
using BelbeVia.Data;
using ElleRia.Utils;
using Xunit;

namespace Security.Tests.BelbeVia
{
    /// <summary>Query filters: the SQL text of operators and conditions as the query layer reads it, and
    /// filter lists that combine their builders' filters.</summary>
    public class FilterTests
    {
        [Fact]
        public void OperatorText_IsFoundUnderEveryName()
        {
            Assert.Equal("= {value}", EnumUtils.GetEnumStringValue(FilterOperator.Equal));
            Assert.Equal("= {value}", EnumUtils.GetEnumStringValue(FilterOperator.Equal));
            Assert.Equal("like %{value}%", EnumUtils.GetEnumStringValue(FilterOperator.Like));
            Assert.Equal("not like {value}%", EnumUtils.GetEnumStringValue(FilterOperator.DoesNotStartWith));
            Assert.Equal("between {value}", EnumUtils.GetEnumStringValue(FilterOperator.Between));
            Assert.Equal("is not null", EnumUtils.GetEnumStringValue(FilterOperator.NotNull));
            Assert.Equal("AND", EnumUtils.GetEnumStringValue(FilterCondition.AND));
            Assert.Equal("OR", EnumStringValue.GetEnumStringValue(FilterCondition.OR));
            Assert.Equal("Digitally Signed and Verified", EnumUtils.GetEnumStringValue(TrustStatus.DigitallySignedAndVerified));
        }

        private class Builder : IFilterBuilder
        {
            public IFilterSpec Filter { get; set; }
            public event FilterChangeEventHandler FilterChanged;
        }

        [Fact]
        public void FilterBuilderList_AndsItsBuildersFilters()
        {
            FilterBuilderList list = new FilterBuilderList();
            Assert.Null(list.Filter);
            SimpleFilterSpec name = new SimpleFilterSpec { FilterField = "Name", FilterOperator = FilterOperator.Like, FilterValue = "svc" };
            list.Add(new Builder { Filter = name });
            list.Add(new Builder());
            list.Add(new Builder { Filter = new SimpleFilterSpec { FilterField = "Pid", FilterOperator = FilterOperator.Equal, FilterValue = 4 } });

            ComplexFilterSpec all = Assert.IsType<ComplexFilterSpec>(list.Filter);
            Assert.Equal(FilterCondition.AND, all.FilterCondition);
            Assert.Equal(2, all.Filters.Count);
            Assert.Same(name, all.Filters[0]);

            list.Clear();
            Assert.Null(list.Filter);
        }
    }
}
