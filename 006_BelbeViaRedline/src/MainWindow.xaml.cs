namespace BelbeVia.Redline
{
    using System.ComponentModel;
    using System.Windows;
    using BelbeVia.Redline.ViewModel;
    using BelbeVia.UI;
    using BelbeVia.UI.ViewModel;

    /// <summary>
    /// Interaction logic for MainWindow.xaml: registers the answers to the requests its view models
    /// raise (message boxes, file and folder choices, the configuration wizard, collector
    /// instructions, session information, options, about and acquisition history through
    /// RequestHandlers; the background tasks here) and routes closing through the view model's
    /// close command.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields

        private readonly ApplicationViewModel viewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class for the view model and
        /// registers the request handlers on it and on its load session and progress models.
        /// </summary>
        public MainWindow(ApplicationViewModel viewModel)
        {
            this.InitializeComponent();
            this.viewModel = viewModel;
            this.DataContext = viewModel;

            RequestHandlers.RegisterDefaults(viewModel);
            RequestHandlers.RegisterDefaults(viewModel.LoadSessionViewModel);
            RequestHandlers.RegisterDefaults(viewModel.ProgressViewModel);

            viewModel.RegisterBackgroundProgressRequestHandler(this.BackgroundProgressRequested);
            viewModel.ProgressViewModel.RegisterBackgroundProgressRequestHandler(this.BackgroundProgressRequested);
        }

        #endregion

        #region Request Handlers

        /// <summary>
        /// Shows the background tasks of the program (its one ProgressViewModel).
        /// </summary>
        private void BackgroundProgressRequested(object sender, RequestorEventArgs args)
        {
            new BackgroundProgressDialog(this.viewModel.ProgressViewModel) { Owner = this }.Show();
            args.Handled = true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Closing goes through the close command (which may ask to confirm and shuts the program
        /// down); the window itself closes only once the view model is finalizing.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.viewModel.Finalizing)
            {
                return;
            }

            e.Cancel = true;
            if (this.viewModel.CloseApplicationCommand.CanExecute(null))
            {
                this.viewModel.CloseApplicationCommand.Execute(null);
            }
        }

        #endregion
    }
}
