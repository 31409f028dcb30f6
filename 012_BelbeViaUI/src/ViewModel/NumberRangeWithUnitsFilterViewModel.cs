/*
 * A from/to number filter whose two values are entered in a chosen unit and converted to bytes
 * before being compared with the field. GetFilter always includes a lower bound and adds an upper
 * bound only when ValueTo is not blank, joining them with AND. ToString appends the unit name to
 * the base text.
 */
using BelbeVia.Data;
using System.Collections.ObjectModel;

namespace BelbeVia.UI.ViewModel
{
    public class NumberRangeWithUnitsFilterViewModel : NumberRangeFilterViewModel
    {
        /// <summary>
        /// Conversion uses powers of 1024, so one kilobyte means 1024 bytes.
        /// </summary>
        public enum RangeUnits
        {
            Bytes,
            Kilobytes,
            Megabytes,
            Gigabytes
        }

        private ObservableCollection<RangeUnits> availableUnits;
        private RangeUnits unit;

        public NumberRangeWithUnitsFilterViewModel(string alias, AdvancedColumnFilterViewModel parent) : base(alias, parent)
        {
            // The four units are offered in ascending size; Unit starts at Bytes, the enum's
            // default value.
            AvailableUnits = new ObservableCollection<RangeUnits>();
            AvailableUnits.Add(RangeUnits.Bytes);
            AvailableUnits.Add(RangeUnits.Kilobytes);
            AvailableUnits.Add(RangeUnits.Megabytes);
            AvailableUnits.Add(RangeUnits.Gigabytes);
        }

        public ObservableCollection<RangeUnits> AvailableUnits
        {
            get { return availableUnits; }
            set
            {
                if (value != availableUnits)
                {
                    OnPropertyChanging("AvailableUnits");
                    availableUnits = value;
                    OnPropertyChanged("AvailableUnits");
                }
            }
        }

        public RangeUnits Unit
        {
            get { return unit; }
            set
            {
                if (value != unit)
                {
                    OnPropertyChanging("Unit");
                    unit = value;
                    OnPropertyChanged("Unit");
                }
            }
        }

        public override IFilterSpec GetFilter()
        {
            ComplexFilterSpec filter = new ComplexFilterSpec { FilterCondition = FilterCondition.AND };

            // the values are entered in the selected unit, but compared in bytes

            SimpleFilterSpec fromFilter = new SimpleFilterSpec { FilterField = Field, FilterValue = ConvertToBytes(Value, Unit), FilterOperator = FilterOperator.GreaterThanOrEqual };
            // The upper spec is built even when ValueTo is blank but is only added when it holds
            // text. Example: Value "2" and an empty ValueTo with Megabytes gives the single test
            // field >= 2097152.
            SimpleFilterSpec toFilter =
                new SimpleFilterSpec { FilterField = Field, FilterValue = ConvertToBytes(ValueTo, Unit), FilterOperator = FilterOperator.LessThanOrEqual };

            filter.Filters.Add(fromFilter);
            if (!string.IsNullOrWhiteSpace(ValueTo))
            {
                filter.Filters.Add(toFilter);
            }

            return filter;
        }

        /// <summary>
        /// Unparseable or empty input becomes 0; a blank upper bound is left out of the filter
        /// so that it imposes no limit.
        /// </summary>
        private float ConvertToBytes(string value, RangeUnits unit)
        {
            float result = 0;

            int intValue;
            if (!int.TryParse(value, out intValue))
            {
                return result;
            }

            switch (unit)
            {
                case RangeUnits.Bytes:
                    result = intValue;
                    break;
                case RangeUnits.Kilobytes:
                    // The int is converted to float for the multiplication; for example, 3
                    // kilobytes gives 3072.
                    result = 1024f * intValue;
                    break;
                case RangeUnits.Megabytes:
                    result = 1048576f * intValue;
                    break;
                case RangeUnits.Gigabytes:
                    // Example: 2 gigabytes gives 2147483648, which would not fit in an int but is
                    // held by the float result.
                    result = 1073741824f * intValue;
                    break;
            }

            return result;
        }

        public override string ToString()
        {
            // Yields the base text followed by a space and the unit name, for example ending in "
            // Megabytes".
            return base.ToString() + " " + Unit;
        }
    }
}
