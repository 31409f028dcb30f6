/*
 * Builds the list of completed acquisitions for a navigation node from the current session's
 * database, and keeps the node's download location in step with the acquisition manager.
 * InitializeContent creates History if it is absent, copies the manager's current location, and
 * subscribes to its change event. It then reads every AcquisitionHistory row, converting the state
 * and type text to enums and keeping only completed entries. The property-change overrides route
 * each replacement of History through hooks that move the CollectionChanged subscription to the
 * new collection and recompute HasAcquisitions.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using BelbeVia.Data;
using System;

namespace BelbeVia.UI.ViewModel
{
    public class AcquisitionHistoryNodeViewModel : NavigationNodeViewModel
    {
        /// <summary>
        /// Detaches the download-location handler that InitializeContent attaches, guarding against
        /// a missing manager or acquisition manager.
        /// </summary>
        ~AcquisitionHistoryNodeViewModel()
        {
            if (Manager != null && Manager.AcquisitionManager != null)
            {
                Manager.AcquisitionManager.DownloadLocationChanged -= AcquisitionManager_DownloadLocationChanged;
            }
        }

        public AcquisitionHistoryNodeViewModel()
        {
            SupportsSessionInfoRequesting = true;
        }


        #region History

        ObservableCollection<AcquisitionEntry> history;
        public ObservableCollection<AcquisitionEntry> History
        {
            get { return history; }
            set
            {
                // Assigning the same reference does nothing. Otherwise OnPropertyChanging runs
                // while the field still holds the old collection, so the override can unsubscribe
                // from it before it is replaced.
                if (value != history)
                {
                    OnPropertyChanging(nameof(History));
                    history = value;
                    OnPropertyChanged(nameof(History));
                }
            }
        }

        /// <summary>
        /// Reached from the OnPropertyChanging override, so History here is still the outgoing
        /// collection.
        /// </summary>
        protected virtual void OnHistoryChanging()
        {
            if (History != null)
            {
                History.CollectionChanged -= History_CollectionChanged;
            }
        }
        /// <summary>
        /// Runs after the new collection is stored. Replacing History with null or an empty
        /// collection therefore sets HasAcquisitions to false.
        /// </summary>
        protected virtual void OnHistoryChanged()
        {
            if (History != null)
            {
                History.CollectionChanged += History_CollectionChanged;
            }

            CheckHistory();
        }

        private void History_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckHistory();
        }

        /// <summary>
        /// Example: a null History gives false, and three entries give true. Removing the last
        /// entry raises CollectionChanged, which sets the flag back to false.
        /// </summary>
        private void CheckHistory()
        {
            HasAcquisitions = (History != null && History.Count > 0);
        }

        #endregion

        #region HasAcquisitions

        bool hasAcquisitions;
        public bool HasAcquisitions
        {
            get { return hasAcquisitions; }
            set
            {
                if (value != hasAcquisitions)
                {
                    OnPropertyChanging(nameof(HasAcquisitions));
                    hasAcquisitions = value;
                    OnPropertyChanged(nameof(HasAcquisitions));
                }
            }
        }

        #endregion

        #region DownloadLocation

        /// <summary>
        /// Starts from MemoryzeDelegator's base directory. InitializeContent replaces it with the
        /// acquisition manager's location when a session database exists.
        /// </summary>
        string downloadLocation = MemoryzeDelegator.GetBaseAcquisitionDirectory();
        public string DownloadLocation
        {
            get { return downloadLocation; }
            set
            {
                if (value != downloadLocation)
                {
                    OnPropertyChanging(nameof(DownloadLocation));
                    downloadLocation = value;
                    OnPropertyChanged(nameof(DownloadLocation));
                }
            }
        }

        #endregion

        protected override void InitializeContent()
        {
            base.InitializeContent();

            // Creating the collection through the property setter attaches the CollectionChanged
            // handler before any rows are added.
            if (History == null)
            {
                History = new ObservableCollection<AcquisitionEntry>();
            }

            // Unless the session has a database, no location is copied, no handler is attached and
            // no rows are loaded.
            if (Manager != null && Manager.CurrentSession != null && Manager.CurrentSession.Database != null)
            {
                var db = Manager.CurrentSession.Database;

                // Copies the manager's current location now rather than waiting for the first
                // change event.
                AcquisitionManager_DownloadLocationChanged(this, EventArgs.Empty);

                if (Manager != null && Manager.AcquisitionManager != null)
                {
                    Manager.AcquisitionManager.DownloadLocationChanged += AcquisitionManager_DownloadLocationChanged;
                }

                string query = "SELECT * FROM AcquisitionHistory;";
                foreach (DataRow row in db.ExecuteQueryEnumerable(query))
                {
                    // The as casts yield null when a column holds DBNull or a different type. For
                    // example, an ID boxed as int rather than long becomes null.
                    long? id = row["ID"] as long?;
                    string name = row["Name"] as string;
                    string acquireValue = row["AcquireValue"] as string;
                    string state = row["State"] as string;
                    string location = row["Location"] as string;
                    string type = row["Type"] as string;
                    DateTime? acquireDate = row["AcquisitionDate"] as DateTime?;
                    string exc = row["Exception"] as string;

                    // Null or unrecognised text falls back to Unknown for the state and to
                    // Physical for the type.
                    ProgressState progressState = ConvertStringToProgressState(state);
                    AcquisitionType acquisitionType = ConvertStringToAcquisitionType(type);

                    AcquisitionEntry entry = new AcquisitionEntry()
                    {
                        ID = id,
                        Name = name,
                        AcquireValue = acquireValue,
                        OutputDirectory = location,
                        State = progressState,
                        Type = acquisitionType,
                        AcquireDate = acquireDate,
                        Exception = exc
                    };

                    // Only completed rows are kept. Inserting each one at index 0 reverses the
                    // query's row order, so the last row read is shown first. Each insert raises
                    // CollectionChanged and refreshes HasAcquisitions.
                    if (entry.State == ProgressState.Completed)
                    {
                        History.Insert(0, entry);
                    }
                }

            }
        }

        /// <summary>
        /// Serves both as the event handler and as a direct call from InitializeContent. Without an
        /// acquisition manager it leaves DownloadLocation unchanged.
        /// </summary>
        private void AcquisitionManager_DownloadLocationChanged(object sender, EventArgs e)
        {
            if (Manager != null && Manager.AcquisitionManager != null)
            {
                DownloadLocation = Manager.AcquisitionManager.DownloadLocation;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "driver", null or any other text maps to
        /// Physical.
        /// </summary>
        private AcquisitionType ConvertStringToAcquisitionType(string type)
        {
            if (type == "Driver")
            {
                return AcquisitionType.Driver;
            }
            else if (type == "ProcessMemory")
            {
                return AcquisitionType.ProcessMemory;
            }
            else
            {
                return AcquisitionType.Physical;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. For example, "completed" in lowercase maps to
        /// Unknown, and so the history loader drops that row.
        /// </summary>
        private ProgressState ConvertStringToProgressState(string state)
        {
            if (state == "Cancelled")
            {
                return ProgressState.Cancelled;
            }
            else if (state == "Completed")
            {
                return ProgressState.Completed;
            }
            else if (state == "Running")
            {
                return ProgressState.Running;
            }
            else if (state == "Queued")
            {
                return ProgressState.Queued;
            }
            else if (state == "Failed")
            {
                return ProgressState.Failed;
            }
            else if (state == "Initialized")
            {
                return ProgressState.Initialized;
            }
            else if (state == "Paused")
            {
                return ProgressState.Paused;
            }
            else
            {
                // default
                return ProgressState.Unknown;
            }
        }


        #region Overrides

        /// <summary>
        /// The History hook runs before the base notification, so the old collection is detached
        /// first.
        /// </summary>
        protected override void OnPropertyChanging(string property)
        {
            switch (property)
            {
                case nameof(History):
                    OnHistoryChanging();
                    break;

            }
            base.OnPropertyChanging(property);
        }

        /// <summary>
        /// OnHistoryChanged updates HasAcquisitions, raising its own notification, before the base
        /// class reports the change to History.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case nameof(History):
                    OnHistoryChanged();
                    break;
            }
            base.OnPropertyChanged(property);
        }
        #endregion
    }
}
