/*
 * Extends the column filter base with a comparison operator, a text value and a single error
 * message. Changes are routed through the OnPropertyChanged override. An ErrorText change
 * recomputes HasError. A FilterAs change swaps Value between the user's text and the '<null>' or
 * '<not null>' markers, keeping the user's text in PreviousValue so it can be restored.
 */
using System.Collections.Generic;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{

    public abstract class AdvancedFilterWithOperatorAndErrorViewModel : AdvancedFilterViewModel
    {
        private FilterOperator filterAs;
        private string value;
        private string previousValue;
        private string errorText;
        private bool hasError;

        /// <summary>
        /// Starts empty and is not filled here; the getter hands out this same list instance, so
        /// any holder of it can change the operators offered.
        /// </summary>
        protected List<FilterOperator> allowedOperators = new List<FilterOperator>();

        #region Constructor
        /// <summary>
        /// Constructs a new instance of the AdvancedFilterWithOperatorAndErrorViewModel class.
        /// </summary>
        public AdvancedFilterWithOperatorAndErrorViewModel()
            : base()
        {
        }

        public AdvancedFilterWithOperatorAndErrorViewModel(string alias, AdvancedColumnFilterViewModel parent)
            : base(alias, parent)
        {
        }
        #endregion

        #region Properties

        public List<FilterOperator> AllowedOperators
        {
            get { return this.allowedOperators; }
        }

        public FilterOperator FilterAs
        {
            get { return this.filterAs; }
            set
            {
                if (value != this.filterAs)
                {
                    this.OnPropertyChanging("FilterAs");
                    this.filterAs = value;
                    this.OnPropertyChanged("FilterAs");
                }
            }
        }

        public string Value
        {
            get { return this.value; }
            set
            {
                if (value != this.value)
                {
                    this.OnPropertyChanging("Value");
                    this.value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        public string PreviousValue
        {
            get { return this.previousValue; }
            set
            {
                if (value != this.previousValue)
                {
                    this.OnPropertyChanging("PreviousValue");
                    this.previousValue = value;
                    this.OnPropertyChanged("PreviousValue");
                }
            }
        }

        public string ErrorText
        {
            get
            {
                return this.errorText;
            }

            set
            {
                if (value != this.errorText)
                {
                    this.OnPropertyChanging("ErrorText");
                    this.errorText = value;
                    this.OnPropertyChanged("ErrorText");
                }
            }
        }

        /// <summary>
        /// HasError is derived: any non-empty ErrorText sets it and null or empty clears it, so
        /// callers set ErrorText rather than HasError.
        /// </summary>
        protected virtual void OnErrorTextChanged()
        {
            this.HasError = !string.IsNullOrEmpty(this.ErrorText);
        }

        #endregion

        /// <summary>
        /// Worked case: with Value 'abc', switching FilterAs to IsNull stores 'abc' in
        /// PreviousValue and shows '&lt;null&gt;'. Switching then to NotNull keeps PreviousValue,
        /// because the current value is a marker, and shows '&lt;not null&gt;'. Switching to any
        /// other operator puts 'abc' back.
        /// </summary>
        protected virtual void OnFilterAsChanged()
        {
            if (this.Value != "<null>" &&
                this.Value != "<not null>")
            {
                this.PreviousValue = this.Value;
            }

            if (this.FilterAs == FilterOperator.IsNull)
            {
                this.Value = "<null>";
            }
            else if (this.FilterAs == FilterOperator.NotNull)
            {
                this.Value = "<not null>";
            }
            else
            {
                // If nothing was typed before, PreviousValue holds null, so Value becomes null
                // here.
                this.Value = this.PreviousValue;
            }
        }

        public bool HasError
        {
            get
            {
                return this.hasError;
            }

            set
            {
                if (value != this.hasError)
                {
                    this.OnPropertyChanging("HasError");
                    this.hasError = value;
                    this.OnPropertyChanged("HasError");
                }
            }
        }

        /// <summary>
        /// The hooks run before the base call, so listeners receive the follow-up Value or HasError
        /// notification before the ErrorText or FilterAs notification that caused it.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "ErrorText":
                    {
                        this.OnErrorTextChanged();
                        break;
                    }
                case "FilterAs":
                    {
                        this.OnFilterAsChanged();
                        break;
                    }
            }
            base.OnPropertyChanged(property);
        }
    }
}
