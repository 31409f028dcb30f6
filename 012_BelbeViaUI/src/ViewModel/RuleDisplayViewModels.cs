namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Class that lets us show a rule we're using in a table
    /// </summary>
    public class ValueRuleViewModel : UserViewModel, IRuleBasedViewModel
    {
        #region Fields

        /// <summary>
        /// The backing rule may be null for a row the user has just added. Delete only records
        /// rules that are not null.
        /// </summary>
        private MriRule rule;
        private string value;
        
        private bool isSelected;

        #endregion //Fields

        #region Properties
        /// <summary>
        /// Gets or sets the rule.
        /// </summary>
        public MriRule Rule
        {
            get { return rule; }
            set
            {
                if (value != rule)
                {
                    this.OnPropertyChanging("Rule");
                    rule = value;
                    this.OnPropertyChanged("Rule");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value
        {
            get { return value; }
            set
            {
                // Plain string comparison: a change in case alone still counts as a change and
                // raises the notifications.
                if (value != this.value)
                {
                    this.OnPropertyChanging("Value");
                    this.value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if(value != isSelected)
                {
                    this.OnPropertyChanging("IsSelected");
                    isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueRuleViewModel"/> class.
        /// </summary>
        public ValueRuleViewModel()
        {
        }

        #endregion
    }

    /// <summary>
    /// Does the same as ValueRuleViewModel, except it adds processnames
    /// </summary>
    public class ProcessBasedValueRuleViewModel : ValueRuleViewModel, IProcessBasedViewModel
    {
        /// <summary>
        /// Copied from the owning list's ProcessName when the row is created, so it does not follow
        /// later renames of the list.
        /// </summary>
        private string processName;

        #region Properties

        /// <summary>
        /// Gets or sets the name of process the rule is applicable to.
        /// </summary>
        public string ProcessName
        {
            get { return processName; }
            set
            {
                if (value != processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }
        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessBasedValueRuleViewModel"/> class.
        /// </summary>
        public ProcessBasedValueRuleViewModel()
        {
        }

        #endregion
    }
}
