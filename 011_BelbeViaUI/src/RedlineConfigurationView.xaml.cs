#pragma warning disable 1591

namespace BelbeVia.UI {
    
    
    /// <summary>
    /// RedlineConfigurationView: the Options dialog's content. Its elements and their fields come
    /// from RedlineConfigurationView.xaml; this part holds the hand-written members.
    /// </summary>
    public partial class RedlineConfigurationView : BelbeVia.UI.UserView {
        
        /// <summary>
        /// RedlineConfigurationView constructor
        /// </summary>
        public RedlineConfigurationView() 
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Model associated with the View
        /// </summary>
        public BelbeVia.UI.ViewModel.RedlineConfigViewModel RedlineConfigurationModel
        {
            get
            {
                
                return this.DataContext as BelbeVia.UI.ViewModel.RedlineConfigViewModel;
            }
        }
        
        private void browseUnsafeAcquisitionLocationButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            if (dialog.ShowDialog() == true)
            {
                if (RedlineConfigurationModel != null)
                {
                    RedlineConfigurationModel.DefaultUnsafeAcquisitionLocation = dialog.SelectedPath;
                }
            }
        }
        
        private void ruleValuesPanel_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The selected process (or import rule) is a list item, not a view's model: its own
            // commands warn of a duplicate value through its message requests, so it gets the views' handlers.
            RequestHandlers.RegisterDefaults(e.NewValue);
        }
    }
}
