namespace BelbeVia.UI
{
    using System.ComponentModel;
    using System.Windows;
    using BelbeVia.UI.ViewModel;

    /// <summary>
    /// Interaction logic for OptionsDialog.xaml: the window around the options view.
    /// </summary>
    public partial class OptionsDialog : Window
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsDialog"/> class showing the model
        /// at the given page.
        /// </summary>
        public OptionsDialog(RedlineConfigViewModel model, OptionsPage page)
        {
            this.InitializeComponent();

            // The options show the saved configuration (its first load also makes the whitelist
            // and timeline models); the whitelist page asks for its files and messages itself.
            model.RevertConfiguration();
            RequestHandlers.RegisterDefaults(model.WhitelistConfig);
            model.SetPage(page);
            this.DataContext = model;
        }

        #endregion

        #region Event Handlers

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as RedlineConfigViewModel;
            if (model != null && model.ApplyChangesCommand.CanExecute(null))
            {
                model.ApplyChangesCommand.Execute(null);
            }

            this.DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Any close other than OK (Cancel, Esc, the window's close box) reverts the changes.
            var model = this.DataContext as RedlineConfigViewModel;
            if (this.DialogResult != true && model != null && model.AbortChangesCommand.CanExecute(null))
            {
                model.AbortChangesCommand.Execute(null);
            }
        }

        #endregion
    }
}
