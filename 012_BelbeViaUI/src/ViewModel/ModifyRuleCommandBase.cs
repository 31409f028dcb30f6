using System;
using System.Windows;
using System.Linq;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// The base class for all Modify Rule commands
    /// </summary>
    public abstract class ModifyRuleCommandBase : UserViewModelCommand
    {

        #region Fields

        bool delete;
        object new_value;
        bool allowNullValues;

        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyRuleCommandBase"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public ModifyRuleCommandBase(UserViewModel model)
            : base(model)
        {
            // Runs on the calling thread so ExecuteCommandCompleted can change collections bound
            // to the UI.
            RunAsynchronously = false;

            // Silent, so no progress dialog appears for what is only a quick list edit.
            IsSilent = true;
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Gets or sets whether the value should be removed from the rules
        /// </summary>
        public bool Delete
        {
            get { return delete; }
            set
            {
                if (value != delete)
                {
                    this.OnPropertyChanging("Delete");
                    delete = value;
                    this.OnPropertyChanged("Delete");
                }
            }
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// Initializes the progress data properties.
        /// </summary>
        protected override void InitializeProgressData()
        {
            base.InitializeProgressData();

            //Initialize properties for the ProgressDialog
            this.ProgressData.Title = "Modify Rule";
            this.ProgressData.Description = "Modifying a rule to the current configuration";
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be null.</param>
        /// <returns>
        /// <c>true</c> if this command can be executed; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanExecute(object parameter)
        {
            string s = parameter as string;
            // Adding needs a non-empty string. A delete command passes a row object rather than a
            // string, so it is allowed through here.
            if (string.IsNullOrEmpty(s) && !Delete) return false;
            return base.CanExecute(parameter);
        }

        /// <summary>
        /// Actually does the work on the command stored in the parameter
        /// </summary>
        /// <param name="parameter">The command to perform.</param>
        protected override void ExecuteCommand(object parameter)
        {
            // Only stores the value. The real change happens in ExecuteCommandCompleted, after the
            // base command has finished.
            new_value = parameter;
        }

        /// <summary>
        /// Cancels the command.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
        }

        /// <summary>
        /// Gets or sets whether null values are allowed
        /// </summary>
        public bool AllowNullValues
        {
            get { return allowNullValues; }
            set
            {
                if(value != allowNullValues)
                {
                    this.OnPropertyChanging("AllowNullValues");
                    allowNullValues = value;
                    this.OnPropertyChanged("AllowNullValues");
                }
            }
        }

        /// <summary>
        /// Called when [execute command completed].
        /// </summary>
        protected override void ExecuteCommandCompleted()
        {
            //Only modify if there's an actual value (from us or from the one opening the dialog)
            if (new_value != null || AllowNullValues)
            {
                // Exceptions from ModifyRule stop here. This includes the ApplicationException
                // thrown for empty input, so an invalid edit leaves the list unchanged and raises
                // no error.
                try
                {
                    // A null value only reaches this call when AllowNullValues is set.
                    ModifyRule(new_value);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Modifies the rule.  This is called after the ModifyRuleCommand finishes up
        /// </summary>
        /// <param name="new_value">The new_value.</param>
        protected abstract void ModifyRule(object new_value);

        #endregion //Methods
    }
}
