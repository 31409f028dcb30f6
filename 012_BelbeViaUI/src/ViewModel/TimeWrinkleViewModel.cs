using System.Collections.ObjectModel;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// A time wrinkle of the timeline made from a row: its descriptions and one view model per
    /// timestamp of the row, edited as a copy and written back by SaveToTimeWrinkle.
    /// </summary>
    public class TimeWrinkleViewModel : UserViewModel, ITimeWrinkleViewModel
    {
        #region Private Data Members

        private TimeWrinkle timeWrinkle;
        private bool isEditing;
        private string description;
        private string fullDescription;
        private ObservableCollection<TimeWrinkleDataPointViewModel> dataPointViewModels = new ObservableCollection<TimeWrinkleDataPointViewModel>();

        #endregion

        #region Properties

        /// <summary>
        /// The wrinkle shown; setting it loads its values.
        /// </summary>
        public TimeWrinkle TimeWrinkle
        {
            get { return timeWrinkle; }
            set
            {
                if (value != timeWrinkle)
                {
                    OnPropertyChanging("TimeWrinkle");
                    timeWrinkle = value;
                    OnPropertyChanged("TimeWrinkle");
                    RefreshFromTimeWrinkle();
                }
            }
        }

        /// <summary>
        /// Whether the wrinkle is being edited.
        /// </summary>
        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (value != isEditing)
                {
                    OnPropertyChanging("IsEditing");
                    isEditing = value;
                    OnPropertyChanged("IsEditing");
                }
            }
        }

        /// <summary>
        /// The short description.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (value != description)
                {
                    OnPropertyChanging("Description");
                    description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// The full description.
        /// </summary>
        public string FullDescription
        {
            get { return fullDescription; }
            set
            {
                if (value != fullDescription)
                {
                    OnPropertyChanging("FullDescription");
                    fullDescription = value;
                    OnPropertyChanged("FullDescription");
                }
            }
        }

        /// <summary>
        /// One view model per timestamp of the wrinkle.
        /// </summary>
        public ObservableCollection<TimeWrinkleDataPointViewModel> DataPointViewModels
        {
            get { return dataPointViewModels; }
        }

        #endregion

        #region ITimeWrinkleViewModel Members

        /// <summary>
        /// Loads the wrinkle's values, dropping unsaved edits.
        /// </summary>
        public virtual void RefreshFromTimeWrinkle()
        {
            dataPointViewModels.Clear();
            if (TimeWrinkle == null)
            {
                return;
            }
            Description = TimeWrinkle.Description;
            FullDescription = TimeWrinkle.FullDescription;
            if (TimeWrinkle.WrinkleDataPoints != null)
            {
                foreach (TimeWrinkleDataPoint dataPoint in TimeWrinkle.WrinkleDataPoints)
                {
                    TimeWrinkleDataPointViewModel dataPointViewModel = new TimeWrinkleDataPointViewModel() { DataPoint = dataPoint };
                    dataPointViewModel.RefreshFromDataPoint();
                    dataPointViewModels.Add(dataPointViewModel);
                }
            }
        }

        /// <summary>
        /// Writes the edited values into the wrinkle.
        /// </summary>
        public virtual void SaveToTimeWrinkle()
        {
            if (TimeWrinkle == null)
            {
                return;
            }
            TimeWrinkle.Description = Description;
            TimeWrinkle.FullDescription = FullDescription;
            foreach (TimeWrinkleDataPointViewModel dataPointViewModel in dataPointViewModels)
            {
                dataPointViewModel.SaveToDataPoint();
            }
        }

        #endregion
    }
}
