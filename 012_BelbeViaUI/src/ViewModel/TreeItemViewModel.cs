using System.Collections.Generic;
using System.ComponentModel;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// A folder (registry key, directory, device) of a grid's filter tree, read from the tree
    /// table of the session. Selected folders are the ones whose items the grid shows.
    /// </summary>
    public class TreeItemViewModel : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Private Data Members

        private string name;
        private bool selected;
        private bool expanded;
        private List<TreeItemViewModel> children = new List<TreeItemViewModel>();

        #endregion

        #region Properties

        /// <summary>
        /// The ID of the node in the tree table.
        /// </summary>
        public long NodeID { get; set; }

        /// <summary>
        /// The ID of the parent node; null for a top-level node.
        /// </summary>
        public long? ParentID { get; set; }

        /// <summary>
        /// The parent node.
        /// </summary>
        public TreeItemViewModel Parent { get; set; }

        /// <summary>
        /// The path of the folder.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The grid the tree filters.
        /// </summary>
        public TreeFilteredVirtualizedGridViewModel Model { get; set; }

        /// <summary>
        /// The folder name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    OnPropertyChanging("Name");
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Whether the folder's items are shown.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (value != selected)
                {
                    OnPropertyChanging("Selected");
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }

        /// <summary>
        /// Whether the node is expanded in the tree.
        /// </summary>
        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if (value != expanded)
                {
                    OnPropertyChanging("Expanded");
                    expanded = value;
                    OnPropertyChanged("Expanded");
                }
            }
        }

        /// <summary>
        /// The sub-folders.
        /// </summary>
        public List<TreeItemViewModel> Children
        {
            get { return children; }
            set
            {
                if (value != children)
                {
                    OnPropertyChanging("Children");
                    children = value;
                    OnPropertyChanged("Children");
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
