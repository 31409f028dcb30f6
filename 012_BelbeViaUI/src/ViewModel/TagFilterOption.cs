using System.ComponentModel;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// One tag of the tag column filter; OptionValue is the tag index (0 is no tag).
    /// </summary>
    public class TagFilterOption : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Private Data Members

        private bool isChecked;

        #endregion

        #region Constructors

        /// <summary>
        /// The option for the tag with the given index.
        /// </summary>
        public TagFilterOption(int optionValue, bool isChecked)
        {
            this.OptionValue = optionValue;
            this.isChecked = isChecked;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The tag index.
        /// </summary>
        public int OptionValue { get; private set; }

        /// <summary>
        /// The tag name.
        /// </summary>
        public string Name
        {
            get
            {
                TagManager manager = TagManager.Manager;
                return (manager.Tags != null && OptionValue >= 0 && OptionValue < manager.Tags.Count) ? manager.Tags[OptionValue] : null;
            }
        }

        /// <summary>
        /// Whether rows with this tag are shown.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (value != isChecked)
                {
                    OnPropertyChanging("IsChecked");
                    isChecked = value;
                    OnPropertyChanged("IsChecked");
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
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
