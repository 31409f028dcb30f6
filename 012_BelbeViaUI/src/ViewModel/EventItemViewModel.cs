/*
 * Holds one event log row for display and adds a change-notifying Category. Its constructor points
 * UpdateQuery at the EventLogItems row whose ID equals @RowID.
 */
using System.ComponentModel;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// We overwrite update query because we want to populate category, if necessary.
    /// </summary>
    public class EventItemViewModel : AuditItemViewModel
    {

        #region "Public Properties"
        private string category;
        public string Category
        {
            get { return category;  }
            set
            {
                if (value != category)
                {
                    OnPropertyChanging("Category");
                    category = value;
                    OnPropertyChanged("Category");
                }
            }
        }
        #endregion

        public EventItemViewModel() : base()
        {
            UpdateQuery = "SELECT * FROM EventLogItems WHERE ID = @RowID";
        }

    }
}
