/*
 * Holds a date/time column filter with two modes picked by FilterType. In a From/To range, Value
 * and RangeTo are both parsed with one fixed invariant-culture pattern. In a time wrinkle, Value
 * is a centre time widened by lower and upper counts of seconds, minutes or hours. HasValue
 * validates the text and reports through ErrorText and ErrorToText, whose hooks set HasError and
 * HasToError. GetFilter turns valid input into an IFilterSpec or returns null. The GoTo command
 * runs this filter over the parent grid's cached query table, keeps the first matching row id in
 * FirstResultItem and moves the grid there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using BelbeVia.Data;
using System.Collections.ObjectModel;
using System.Globalization;

namespace BelbeVia.UI.ViewModel
{
    public class DateTimeFilterViewModel : AdvancedFilterWithOperatorAndErrorViewModel
    {
        // Fields
        private ObservableCollection<DateFilterType> availableFilterTypes;
        private ObservableCollection<TimeUnit> availableTimeUnits;
        private DateFilterType filterType;
        private string rangeTo;
        private TimeSpan upperTimeSpan;
        private TimeSpan lowerTimeSpan;
        private TimeUnit filterUnit;
        private string errorToText;
        private bool hasToError;
        /// <summary>
        /// Null means the first match has not been looked up yet, -1 means the lookup found
        /// nothing, and a positive number is a cachID from the cached table.
        /// </summary>
        private long? firstResultItem;
        /// <summary>
        /// Every parse in this class uses this pattern with the invariant culture, and the error
        /// texts in HasValue repeat it literally, so a change here must be made there too.
        /// </summary>
        private const string dateFormat = "M/d/yyyy h:mm:ss tt";
        private GoToViewModelCommand goToCommand;

        // Methods
        public DateTimeFilterViewModel() : base()
        {
        }

        /// <summary>
        /// Only this constructor fills the choice lists, with two filter types and three time
        /// units; the parameterless one leaves AvailableFilterTypes and AvailableTimeUnits null.
        /// </summary>
        public DateTimeFilterViewModel(string alias, AdvancedColumnFilterViewModel parent) : base(alias, parent)
        {
            this.AvailableFilterTypes = new ObservableCollection<DateFilterType>();
            this.AvailableFilterTypes.Add(DateFilterType.DateTimeRange);
            this.AvailableFilterTypes.Add(DateFilterType.TimeWrinkle);
            this.AvailableTimeUnits = new ObservableCollection<TimeUnit>();
            // Adding through the field reaches the same collection that was just assigned through
            // the property.
            this.availableTimeUnits.Add(TimeUnit.Seconds);
            this.availableTimeUnits.Add(TimeUnit.Minutes);
            this.availableTimeUnits.Add(TimeUnit.Hours);
        }

        public ObservableCollection<DateFilterType> AvailableFilterTypes
        {
            get { return this.availableFilterTypes; }
            set
            {
                if (value != this.availableFilterTypes)
                {
                    this.OnPropertyChanging("AvailableFilterTypes");
                    this.availableFilterTypes = value;
                    this.OnPropertyChanged("AvailableFilterTypes");
                }
            }
        }

        public ObservableCollection<TimeUnit> AvailableTimeUnits
        {
            get { return this.availableTimeUnits; }
            set
            {
                if (value != this.availableTimeUnits)
                {
                    this.OnPropertyChanging("AvailableTimeUnits");
                    this.availableTimeUnits = value;
                    this.OnPropertyChanged("AvailableTimeUnits");
                }
            }
        }

        public DateFilterType FilterType
        {
            get
            {
                return this.filterType;
            }

            set
            {
                if (value != this.filterType)
                {
                    this.OnPropertyChanging("FilterType");
                    this.filterType = value;
                    this.OnPropertyChanged("FilterType");
                }
            }
        }

        public string RangeTo
        {
            get { return this.rangeTo; }
            set
            {
                if (value != this.rangeTo)
                {
                    this.OnPropertyChanging("RangeTo");
                    this.rangeTo = value;
                    this.OnPropertyChanged("RangeTo");
                }

            }
        }

        /// <summary>
        /// Only the Minutes component of this span and of LowerTimeSpan is read, in GetFilter and
        /// ToString, and it is taken as a count in FilterUnit, not as minutes.
        /// </summary>
        public TimeSpan UpperTimeSpan
        {
            get { return this.upperTimeSpan; }
            set
            {
                if (value != this.upperTimeSpan)
                {
                    this.OnPropertyChanging("UpperTimeSpan");
                    this.upperTimeSpan = value;
                    this.OnPropertyChanged("UpperTimeSpan");
                }
            }
        }

        public TimeSpan LowerTimeSpan
        {
            get { return this.lowerTimeSpan; }
            set
            {
                if (value != this.lowerTimeSpan)
                {
                    this.OnPropertyChanging("LowerTimeSpan");
                    this.lowerTimeSpan = value;
                    this.OnPropertyChanged("LowerTimeSpan");
                }
            }
        }

        public TimeUnit FilterUnit
        {
            get
            {
                return this.filterUnit;
            }

            set
            {
                if (value != this.filterUnit)
                {
                    this.OnPropertyChanging("FilterUnit");
                    this.filterUnit = value;
                    this.OnPropertyChanged("FilterUnit");
                }
            }
        }

        public string ErrorToText
        {
            get
            {
                return this.errorToText;
            }

            set
            {
                if (value != this.errorToText)
                {
                    this.OnPropertyChanging("ErrorToText");
                    this.errorToText = value;
                    this.OnPropertyChanged("ErrorToText");
                }
            }
        }

        public bool HasToError
        {
            get
            {
                return this.hasToError;
            }

            set
            {
                if (value != this.hasToError)
                {
                    this.OnPropertyChanging("HasToError");
                    this.hasToError = value;
                    this.OnPropertyChanged("HasToError");
                }
            }
        }

        public long? FirstResultItem
        {
            get { return this.firstResultItem; }
            set
            {
                if (value != this.firstResultItem)
                {
                    this.OnPropertyChanging("FirstResultItem");
                    this.firstResultItem = value;
                    this.OnPropertyChanged("FirstResultItem");
                }
            }
        }

        /// <summary>
        /// Returns the filter for the current filter type, or null if the entered values are not valid.
        /// </summary>
        /// <returns></returns>
        public override IFilterSpec GetFilter()
        {
            IFilterSpec filterSpec = null;

            // Input that does not parse leaves filterSpec null in either mode.
            switch (this.FilterType)
            {
                case DateFilterType.DateTimeRange:
                    TwoValueFilterSpec dtRange = null;
                    DateTime dt1, dt2;

                    // Both ends must parse with the exact pattern; the order of the two dates is
                    // not checked here, only in HasValue.
                    if (DateTime.TryParseExact(this.Value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt1) &&
                        DateTime.TryParseExact(this.RangeTo, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt2))
                    {
                        dtRange = new TwoValueFilterSpec();
                        // Each end is passed through DateTimeUtil.ConvertDateTimeToTimeZoneFormat
                        // before it goes into the spec.
                        dtRange.FilterFirstValue = DateTimeUtil.ConvertDateTimeToTimeZoneFormat(dt1);
                        dtRange.FilterSecondValue = DateTimeUtil.ConvertDateTimeToTimeZoneFormat(dt2);
                        dtRange.FilterField = this.Field;
                    }
                    
                    filterSpec = dtRange;
                    break;

                case DateFilterType.TimeWrinkle:
                    DateTime parsedValue;
                    if (DateTime.TryParseExact(this.Value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedValue))
                    {
                        TimeSpan lowerValue = new TimeSpan();
                        TimeSpan upperValue = new TimeSpan();
                        
                        // The Minutes component (0 to 59) of each span is reused as the count in
                        // the chosen unit. A LowerTimeSpan of 0:05:00 and an UpperTimeSpan of
                        // 0:10:00 give 5 and 10 hours under Hours, or 5 and 10 seconds under
                        // Seconds. Hours or seconds set in the spans themselves are ignored.
                        switch (FilterUnit)
                        {
                            case TimeUnit.Hours:
                                lowerValue = new TimeSpan(LowerTimeSpan.Minutes, 0, 0);
                                upperValue = new TimeSpan(UpperTimeSpan.Minutes, 0, 0);
                                break;
                            case TimeUnit.Minutes:
                                lowerValue = new TimeSpan(0, LowerTimeSpan.Minutes, 0);
                                upperValue = new TimeSpan(0, UpperTimeSpan.Minutes, 0);
                                break;
                            case TimeUnit.Seconds:
                                lowerValue = new TimeSpan(0, 0, LowerTimeSpan.Minutes);
                                upperValue = new TimeSpan(0, 0, UpperTimeSpan.Minutes);
                                break;
                        }

                        // The constructor takes the upper span before the lower one; the spec
                        // itself comes from GetTimeWrinkleDataPointFilter on this object.
                        TimeWrinkleDataPoint timeWrinkleDataPoint = new TimeWrinkleDataPoint(upperValue, lowerValue, parsedValue, this.Field);

                        filterSpec = timeWrinkleDataPoint.GetTimeWrinkleDataPointFilter();
                    }
                    break;
            }

            return filterSpec;
        }
        
        /// <summary>
        /// Resets only the entry fields and the unit; FilterType, FilterAs, PreviousValue and any
        /// error texts keep their values.
        /// </summary>
        public override void InitInstance()
        {
            FilterUnit = TimeUnit.Seconds;
            Value = string.Empty;
            RangeTo = string.Empty;
            LowerTimeSpan = new TimeSpan();
            UpperTimeSpan = new TimeSpan();
        }

        public override bool HasValue()
        {
            bool isValueSet = false;

            DateTime dtFrom = default(DateTime);
            DateTime dtTo = default(DateTime);
            bool isValid = false;

            // Both messages are cleared first, so each call reflects only the current input, and
            // the change hooks reset HasError and HasToError.
            this.ErrorText = null;
            this.ErrorToText = null;

            // An empty Value is not an error, just no value; only a non-empty value that fails to
            // parse gets a message.
            if (!string.IsNullOrEmpty(this.Value))
            {
                isValid = DateTime.TryParseExact(this.Value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtFrom);

                if (!isValid)
                {
                    this.ErrorText = "'" + this.Value + "' is not a valid date. Use format 'M/d/yyyy h:mm:ss tt'";
                }
            }

            isValueSet = isValid;

            // In range mode the result also needs a parsable RangeTo and a From that is not later
            // than To; in time-wrinkle mode RangeTo is not checked at all.
            if (this.FilterType == DateFilterType.DateTimeRange)
            {
                isValid = false;
                if (!string.IsNullOrEmpty(this.RangeTo))
                {
                    isValid = DateTime.TryParseExact(this.RangeTo, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtTo);
                    if (!isValid)
                    {
                        this.ErrorToText = "'" + this.RangeTo + "' is not a valid date. Use format 'M/d/yyyy h:mm:ss tt'";
                    }
                }

                // When both parse but From is later than To, both fields get the same message and
                // the result is false; equal dates are accepted.
                if (isValueSet && isValid && dtFrom.CompareTo(dtTo) > 0)
                {
                    this.ErrorText = this.ErrorToText = "From date cannot be after To date";
                    isValid = false;
                }
                isValueSet = isValueSet && isValid;
            }
            return isValueSet;
        }

        /// <summary>
        /// Same rule as HasError: a non-empty ErrorToText sets HasToError, and null or empty clears
        /// it.
        /// </summary>
        private void OnErrorToTextChanged()
        {
            this.HasToError = !string.IsNullOrEmpty(this.ErrorToText);
        }

        /// <summary>
        /// Overridden to display a more object definative text value.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            DateTime dtFrom;
            string actFilter = string.Empty;

            // Returns an empty string whenever the needed values do not parse, so an unfinished
            // filter shows no text.
            if (this.FilterType == DateFilterType.DateTimeRange)
            {
                DateTime dtTo;

                if (DateTime.TryParseExact(this.Value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtFrom) && 
                    DateTime.TryParseExact(this.RangeTo, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtTo))
                {
                    actFilter = dtFrom.ToString("yyyy-MM-dd HH:mm:ssZ") + " - " + dtTo.ToString("yyyy-MM-dd HH:mm:ssZ");
                }
            }
            else if (DateTime.TryParseExact(this.Value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtFrom))
            {
                // Example: a lower span holding 5 minutes, an upper span holding 10 and FilterUnit
                // Minutes give the formatted date followed by ' -5 +10 minutes'.
                actFilter = dtFrom.ToString("yyyy-MM-dd HH:mm:ssZ") + " -" + this.LowerTimeSpan.Minutes + " +" + this.UpperTimeSpan.Minutes + " " + FilterUnit.ToString().ToLower();
            }

            return actFilter;
        }

        #region Events

        /// <summary>
        /// Only ErrorToText is handled here; ErrorText, FilterAs and IsEnabled are handled by the
        /// base classes' overrides that this call reaches.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "ErrorToText":
                    {
                        this.OnErrorToTextChanged();
                        break;
                    }
            }

            base.OnPropertyChanged(property);
        }

        #endregion

        #region Commands
        private void NavigateToFirstResultItem()
        {
            // ParentViewModel must be set and its grid must be a CachedVirtualizedGridViewModel;
            // any other grid type makes aViewModel null, and the uses below dereference it.
            CachedVirtualizedGridViewModel aViewModel = this.ParentViewModel.VirtualizedGridViewModel as CachedVirtualizedGridViewModel;
            // The database is queried only while no result is cached; after that, repeated GoTo
            // calls reuse FirstResultItem until ClearCachedValues resets it.
            if (this.FirstResultItem == null)
            {
                // The grid's own filters and sort decide which cached table is found or created;
                // this filter is applied on top of it only through the page clause.
                IFilterSpec filter = aViewModel.GetFilters();
                IFilterSpec advFilter = this.GetFilter();

                QueryParameter[] qryKeyParameters;
                QueryParameter[] advFilterParameters = null;

                //Retrieve cachedTableName
                string cachedSelectQuery = aViewModel.QueryUtil.BuildCacheQuery(aViewModel.BaseQuery, aViewModel.Sort, filter, out qryKeyParameters);
                string cachedTableName = aViewModel.Database.FindOrCreateCachedQueryTable(cachedSelectQuery, aViewModel.BaseQuery, aViewModel.Sort, qryKeyParameters);
                string pageClause = null;

                // When this filter's input is invalid, GetFilter returns null and pageClause stays
                // null; String.Replace with a null replacement then removes the paging
                // placeholder, so the query runs without that clause.
                if (advFilter != null)
                {
                    //Apply advFilter
                    ComplexFilterSpec newFilter = new ComplexFilterSpec() { FilterCondition = FilterCondition.AND };
                    newFilter.Filters.Add(advFilter);

                    pageClause = aViewModel.QueryUtil.BuildWhereClause(newFilter, out advFilterParameters);
                }

                string query = aViewModel.PageQuery.Replace("%CACHEDTABLENAME%", cachedTableName).Replace("%PAGING CLAUSE%", pageClause);

                IEnumerable<DataRow> dr = aViewModel.Database.ExecuteQueryEnumerable(query, advFilterParameters);
                // Only the first returned row is used; its cachID column must hold a long, since
                // the unboxing cast accepts no other type.
                if (dr.LongCount() > 0)
                {
                    DataRow findRecord = dr.First();
                    if (findRecord != null)
                    {
                        this.FirstResultItem = (long)findRecord["cachID"];

                        List<long> findResults = new List<long>();
                        findResults.Add((long)this.FirstResultItem);
                        aViewModel.FindResults = findResults;
                    }
                }
                else
                {
                    // Records that nothing matched, so later calls skip both the query and the
                    // navigation block below.
                    FirstResultItem = -1;
                    aViewModel.FindResults = null;
                }
            }

            // Navigation happens only for a positive id, which excludes the -1 no-match marker; it
            // is also skipped when the grid's SelectedIndex already equals the id.
            if (FirstResultItem != null && FirstResultItem > 0)
            {
                if (aViewModel.SelectedIndex != this.FirstResultItem)
                {
                    // Marks the match as the grid's find result, moves to it, then clears the
                    // grid's find status text, flag and previous find value.
                    List<long> findResults = new List<long>();
                    findResults.Add((long)this.FirstResultItem);
                    aViewModel.FindResults = findResults;
                    aViewModel.SelectedIndex = (int)this.FirstResultItem + 1;
                    aViewModel.OnNavigateToIndex((long)this.FirstResultItem - 1);
                    aViewModel.FindStatusText = string.Empty;
                    aViewModel.HasFindResults = false;
                    aViewModel.PreviousFindValue = null;
                }
            }
        }
        #endregion

        public override void ClearCachedValues()
        {
            // Forgets the cached match, so the next GoTo runs the query again instead of reusing
            // the old id.
            this.FirstResultItem = null;
        }

        /// <summary>
        /// The copy builds its own GoToCommand, so going to the first match uses the copy's value.
        /// </summary>
        public override AdvancedFilterViewModel ShallowCopy()
        {
            DateTimeFilterViewModel copy = (DateTimeFilterViewModel)base.ShallowCopy();
            copy.goToCommand = null;
            return copy;
        }

        public GoToViewModelCommand GoToCommand
        {
            get
            {
                if (this.goToCommand == null)
                {
                    this.goToCommand = new GoToViewModelCommand(this);
                }
                return this.goToCommand;
            }
        }

        public class GoToViewModelCommand : UserViewModelCommand
        {
            /// <summary>
            /// Constructs a new instance of the GoToViewModelCommand class.
            /// </summary>
            /// <param name="viewModel">The view model that exposed the command.</param>
            public GoToViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                this.IsManaged = false;
                this.RunAsynchronously = true;
                this.IsSilent = true;
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
            }

            protected override void ExecuteCommandCompleted()
            {
                // All work happens here, not in ExecuteCommand; a command bound to a view model of
                // another type does nothing.
                DateTimeFilterViewModel aCol = this.ViewModel as DateTimeFilterViewModel;

                if (aCol == null)
                {
                    return;
                }

                aCol.NavigateToFirstResultItem();
            }
        }

        // Nested Types
        public enum DateFilterType
        {
            /// <summary>
            /// DateTimeRange is the first member and so the default FilterType of a new instance;
            /// the Description text is the label for this choice.
            /// </summary>
            [System.ComponentModel.Description("Date/Time Range")]
            DateTimeRange,
            [System.ComponentModel.Description("Time Wrinkle")]
            TimeWrinkle
        }

        public enum TimeUnit
        {
            /// <summary>
            /// Seconds is the default value of FilterUnit, and InitInstance also sets it
            /// explicitly.
            /// </summary>
            Seconds,
            Minutes,
            Hours
        }
    }
}
