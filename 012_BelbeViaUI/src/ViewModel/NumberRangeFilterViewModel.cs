/*
 * Adds a second bound, ValueTo, with its own error text to the single number filter, so a range of
 * non-negative whole numbers can be checked and sent as a two-value filter. HasValue fills
 * ErrorText and ErrorToText, and the OnPropertyChanged override keeps HasToError in step whenever
 * ErrorToText changes. InitInstance clears both bounds, while GetFilter and ToString pass the raw
 * strings on without parsing.
 */
namespace BelbeVia.UI.ViewModel
{
    public class NumberRangeFilterViewModel : SingleNumberFilterViewModel
    {
        #region Fields
        /// <summary>
        /// Shared with DurationFilterViewModel, and placed on both error fields when To is below
        /// From.
        /// </summary>
        protected const string fromLessThanTo = "From value cannot be less than To value";
        private string valueTo;
        private string errorToText;
        private bool hasToError;
        #endregion

        #region Constructors
        public NumberRangeFilterViewModel(string alias, AdvancedColumnFilterViewModel parent)
            : base(alias, parent)
        {
        }
        #endregion

        #region Properties
        public string ValueTo
        {
            get { return valueTo; }
            set
            {
                if (value != valueTo)
                {
                    OnPropertyChanging("ValueTo");
                    valueTo = value;
                    OnPropertyChanged("ValueTo");
                }
            }
        }

        public string ErrorToText
        {
            get { return errorToText; }
            set
            {
                if (value != errorToText)
                {
                    OnPropertyChanging("ErrorToText");
                    errorToText = value;
                    OnPropertyChanged("ErrorToText");
                }
            }
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Virtual method to be handled based on the specific implementing class. It validates
        /// values of individual fields
        /// </summary>
        /// <returns>True if it passes validation, False if value is not valid</returns>
        public override bool HasValue()
        {
            // Empty From or To gives no error. The result follows whether From is a valid
            // non-negative whole number, except when both values parse or To shows an error.
            bool hasFirst = false;

            int valFrom = 0;
            int valTo = 0;
            bool intArg = false;
            // Errors are cleared first so that text from an earlier check does not linger when the
            // input is now empty or valid.
            ErrorText = ErrorToText = null;

            if (!string.IsNullOrEmpty(Value))
            {
                intArg = int.TryParse(Value, out valFrom);
                if (!intArg)
                    ErrorText = string.Format(notValidNumber, Value);
                else if (valFrom < 0)
                {
                    intArg = false;
                    ErrorText = negativeNumber;
                }
            }

            hasFirst = intArg;
            bool hasToValue = false;

            if (!string.IsNullOrEmpty(ValueTo))
            {
                hasToValue = int.TryParse(ValueTo, out valTo);
                if (!hasToValue)
                    ErrorToText = string.Format(notValidNumber, ValueTo);
                else if (valTo < 0)
                {
                    hasToValue = false;
                    ErrorToText = negativeNumber;
                }
            }

            // Example: From "5" and To "3" give both fields the range error and return false,
            // while From "5" with To empty skips this block and stays true.
            if (intArg && hasToValue)
            {
                if (valTo < valFrom)
                {
                    ErrorText = ErrorToText = fromLessThanTo;
                    hasToValue = false;
                }

                hasFirst = (intArg) ? hasToValue : false;
            }

            // The ErrorToText test rejects a valid From paired with an unparseable or negative To,
            // such as From "5" with To "x".
            return hasFirst && ErrorToText == null;
        }

        private void OnErrorToTextChanged()
        {
            HasToError = !string.IsNullOrEmpty(ErrorToText);
        }

        public bool HasToError
        {
            get { return hasToError; }
            set
            {
                if (value != hasToError)
                {
                    OnPropertyChanging("HasToError");
                    hasToError = value;
                    OnPropertyChanged("HasToError");
                }
            }
        }
                        
        /// <summary>
        /// HasToError is updated before the base raises the ErrorToText notification, so listeners
        /// see both changes by the time that event arrives. The nested HasToError notification also
        /// passes through here without matching a case.
        /// </summary>
        protected override void  OnPropertyChanged(string property)
        {
 	            switch (property)
            {
                case "ErrorToText":
                    OnErrorToTextChanged();
                    break;
            }
            base.OnPropertyChanged(property);
        }

        public override IFilterSpec GetFilter()
        {
            // Values go out as typed and unparsed, so they are numbers only when HasValue has
            // accepted them, and an empty To is passed on as empty.
            return new TwoValueFilterSpec{ FilterField = Field, FilterFirstValue = Value, FilterSecondValue = ValueTo};
        }

        /// <summary>
        /// use particular to initiate branchviewmodel instance
        /// </summary>
        public override void InitInstance()
        {
            // Setting through the properties raises change notifications only when a bound was not
            // already empty.
            Value = "";
            ValueTo = "";
        }

        /// <summary>
        /// Provide notation on what the filter will be
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Value + " - " + ValueTo;
        } 
        #endregion
    }
}
