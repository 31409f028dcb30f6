namespace BelbeVia.UI.ViewModel
{
    using System.ComponentModel;

    /// <summary>
    /// A command waiting in (or taken from) a queue, with the parameter it runs with and the
    /// state shown in the background task list.
    /// </summary>
    public class QueuedCommand : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Private Data Members

        private IManagedCommand command;
        private object parameter;
        private ProgressState state;

        #endregion

        #region Public Properties

        /// <summary>
        /// The queued command.
        /// </summary>
        public IManagedCommand Command
        {
            get { return this.command; }
            set
            {
                if (value != this.command)
                {
                    OnPropertyChanging("Command");
                    this.command = value;
                    OnPropertyChanged("Command");
                }
            }
        }

        /// <summary>
        /// The parameter the command runs with.
        /// </summary>
        public object Parameter
        {
            get { return this.parameter; }
            set
            {
                if (value != this.parameter)
                {
                    OnPropertyChanging("Parameter");
                    this.parameter = value;
                    OnPropertyChanged("Parameter");
                }
            }
        }

        /// <summary>
        /// Where the queued run stands.
        /// </summary>
        public ProgressState State
        {
            get { return this.state; }
            set
            {
                if (value != this.state)
                {
                    OnPropertyChanging("State");
                    this.state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanging / INotifyPropertyChanged Members

        /// <summary>
        /// Raised before a property changes.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
