/*
 * A dialog that edits an AnalysisSessionInfoViewModel. The constructor makes the model both the
 * DataContext and the Model property, so the XAML bindings and the click handlers share one
 * object. OK sets DialogResult to true, asks the model to UpdateSessionConfig and closes. Cancel
 * sets false and closes without touching the model. Model raises PropertyChanging and
 * PropertyChanged around each real change.
 */
using System.ComponentModel;
using System.Windows;
using BelbeVia.UI.ViewModel;

namespace BelbeVia.UI
{
    public partial class AnalysisSessionInfoDialog
    {
        #region Construction

        public AnalysisSessionInfoDialog(AnalysisSessionInfoViewModel model)
        {
            InitializeComponent();

            DataContext = model;
            this.Model = model;
        }
        #endregion

        #region Public Properties

        #region Model

        /// <summary>
        /// Assigning the same reference raises no events. PropertyChanging fires before the field
        /// is replaced and PropertyChanged after it.
        /// </summary>
        public AnalysisSessionInfoViewModel Model
        {
            get { return model; }
            set
            {
                if (value != model)
                {
                    OnPropertyChanging("Model");
                    model = value;
                    OnPropertyChanged("Model");
                }
            }
        }

        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// The session configuration is only written on this path, so Cancel leaves it as it was.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Model.UpdateSessionConfig();
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion

        #region PropertyChanging Event Implementation

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Copying the delegate to a local first means a handler removed between the null check and
        /// the call cannot cause a null reference.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangingEventArgs(property));
            }
        }
        #endregion

        #region PropertyChanged Event Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Same pattern as OnPropertyChanging, raised after the new value is stored.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Private Members

        private BelbeVia.UI.ViewModel.AnalysisSessionInfoViewModel model;

        #endregion
    }
}
