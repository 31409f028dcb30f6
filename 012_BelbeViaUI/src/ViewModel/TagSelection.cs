using System.ComponentModel;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// One tag offered for an item (a row of an audit type). Selecting it tags the item.
    /// </summary>
    public class TagSelection : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Private Data Members

        private readonly TagManager manager;
        private readonly long rowID;
        private readonly AuditType auditType;
        private bool isSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// The tag with the given index, offered for the item.
        /// </summary>
        public TagSelection(int index, TagManager manager, long rowID, AuditType auditType)
        {
            this.Index = index;
            this.manager = manager;
            this.rowID = rowID;
            this.auditType = auditType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The tag index.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The tag name.
        /// </summary>
        public string Name
        {
            get { return (manager != null && manager.Tags != null && Index >= 0 && Index < manager.Tags.Count) ? manager.Tags[Index] : null; }
        }

        /// <summary>
        /// Whether this is the item's tag; selecting it tags the item.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetSelected(value, false); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Marks the tag (un)selected; a selection that is not suppressed is saved as the item's
        /// tag.
        /// </summary>
        public void SetSelected(bool selected, bool suppressUpdate)
        {
            if (selected == isSelected)
            {
                return;
            }
            OnPropertyChanging("IsSelected");
            isSelected = selected;
            OnPropertyChanged("IsSelected");
            if (selected && !suppressUpdate && manager != null)
            {
                manager.CreateOrUpdateTagRelation(rowID, auditType, Index, null, null);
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
