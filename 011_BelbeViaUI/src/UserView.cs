namespace BelbeVia.UI
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Base of every view: a UserControl whose Model follows its DataContext, with change
    /// notification and a dispatcher helper, the view-side twin of the UserViewModel.
    /// </summary>
    public class UserView : UserControl, INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private object model;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserView"/> class.
        /// </summary>
        public UserView()
        {
            this.DataContextChanged += this.UserView_DataContextChanged;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised before a property changes.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The view model shown by this view; it is the DataContext.
        /// </summary>
        public object Model
        {
            get
            {
                return this.model;
            }

            set
            {
                if (value != this.model)
                {
                    this.OnPropertyChanging("Model");
                    this.OnModelChanging();
                    this.model = value;

                    // A model without its own message box and file dialog handlers gets the views' ones.
                    RequestHandlers.RegisterDefaults(value);
                    this.OnModelChanged();
                    this.OnPropertyChanged("Model");
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the delegate on the application's dispatcher, or directly when there is none.
        /// </summary>
        public void Invoke(DispatcherPriority priority, Delegate function)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(priority, function);
            }
            else
            {
                function.DynamicInvoke(new object[] { });
            }
        }

        /// <summary>
        /// Lets go of the model.
        /// </summary>
        public virtual void Dispose()
        {
            this.DataContextChanged -= this.UserView_DataContextChanged;
            this.Model = null;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called before the model changes.
        /// </summary>
        protected virtual void OnModelChanging()
        {
        }

        /// <summary>
        /// Called after the model changed.
        /// </summary>
        protected virtual void OnModelChanged()
        {
        }

        /// <summary>
        /// Raises <see cref="PropertyChanging"/>.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangingEventArgs(property));
            }
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Private Methods

        private void UserView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Model = e.NewValue;
        }

        #endregion
    }
}
