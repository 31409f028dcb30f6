using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xceed.Wpf.DataGrid.Settings;
using Xceed.Wpf.DataGrid;
using System.Xml.Serialization;
using BelbeVia.UI.ViewModel.AuditTypeFramework;

namespace BelbeVia.UI.ViewModel
{
	/// <summary>
	/// This is the meat and potatoes.  This tells the data grid which columns/filters are
	/// being used to expose the audit types.
	/// </summary>
	[XmlRoot]
    [XmlInclude(typeof(TagColumnProfile))]
    [XmlInclude(typeof(ByteSizeColumnProfile))]
    [XmlInclude(typeof(HexColumnProfile))]
    [XmlInclude(typeof(NumericColumnProfile))]
    [XmlInclude(typeof(DurationColumnProfile))]
    [XmlInclude(typeof(MD5ColumnProfile))]
    [XmlInclude(typeof(SHA1ColumnProfile))]
    [XmlInclude(typeof(SHA256ColumnProfile))]
    [XmlInclude(typeof(PIDColumnProfile))]
    [XmlInclude(typeof(SIDColumnProfile))]
    [XmlInclude(typeof(FilePathColumnProfile))]
    [XmlInclude(typeof(RegistryPathColumnProfile))]
    [XmlInclude(typeof(URLColumnProfile))]
    [XmlInclude(typeof(UsernameColumnProfile))]
    [XmlInclude(typeof(IPColumnProfile))]
    [XmlInclude(typeof(PortColumnProfile))]
    [XmlInclude(typeof(MACColumnProfile))]
    [XmlInclude(typeof(MRIBadgeColumnProfile))]
    [XmlInclude(typeof(MRIScoreColumnProfile))]
    [XmlInclude(typeof(AlertColumnProfile))]
    [XmlInclude(typeof(CommentColumnProfile))]
    [XmlInclude(typeof(TrustStatusColumnProfile))]
    [XmlInclude(typeof(BooleanColumnProfile))]
    [XmlInclude(typeof(DateTimeColumnProfile))]
    [XmlInclude(typeof(HeterogeneousColumnProfile))]
    public class ColumnProfiles
        : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Private Members
        private ObservableCollection<ColumnProfile> profiles = new ObservableCollection<ColumnProfile>();
        private string sortField;
        private ListSortDirection sortDirection;
        private AuditType auditType;
        private AuditTypeContext auditTypeContext;
        private SettingsRepository gridSettings;

        #endregion

        #region Constructors
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to restore saved profiles, so
        /// this must stay even though it sets nothing.
        /// </summary>
        public ColumnProfiles()
        {
        }

        /// <summary>
        /// Set these before calling AddColumn, which copies the AuditType and AuditTypeContext into
        /// each column as it is added.
        /// </summary>
        public ColumnProfiles(AuditType auditType, AuditTypeContext context)
        {
            this.AuditType = auditType;
            this.AuditTypeContext = context;
        }
        #endregion

        #region Properties

        /// <summary>
        /// List of supported column names
        /// </summary>
        public ObservableCollection<ColumnProfile> Profiles 
        {
            get { return profiles; }
            set 
            { 
                if (value != profiles)
                {
                    this.OnPropertyChanging("Profiles");
                    profiles = value;
                    this.OnPropertyChanged("Profiles");
                }
            }
        }

        /// <summary>
        /// Adds the column and ensures that proper AuditType and AuditTypeContext is set
        /// </summary>
        public virtual void AddColumn(ColumnProfile columnProfile)
        {
            //Set the AuditType
            columnProfile.AuditType = this.AuditType;

            //Set the AuditTypeContext
            columnProfile.AuditTypeContext = this.AuditTypeContext;

            //NOTE:  Strings do not converge well on reflection and deserialization
            //which is why you see us decentralize the advanced filter management
            columnProfile.AdvancedColumnFilter = AdvancedColumnFilterFactory.GetAdvancedFilter(columnProfile);

            //Add the Profile
            this.Profiles.Add(columnProfile);

            //If the position is not specified, it is at the end
            if(!columnProfile.VisiblePosition.HasValue)
                columnProfile.VisiblePosition = this.Profiles.IndexOf(columnProfile);

            // Disabling default sort so that the backend order is returned
            if (this.AuditType == AuditType.Processes || this.AuditType == AuditType.Modules)
            {
                // This runs after the caller has configured the profile, so any AllowSort value
                // the caller set is overridden for these two audit types.
                columnProfile.AllowSort = false;
            }
        }

		/// <summary>
		/// Unlike AddColumn, this adds the profiles exactly as given. It does not set their
		/// AuditType, AuditTypeContext, advanced filter or VisiblePosition, and it does not turn
		/// off sorting.
		/// </summary>
		public virtual void AddColumns(IEnumerable<ColumnProfile> columnProfiles)
		{
			foreach (ColumnProfile cp in columnProfiles)
			{
				this.Profiles.Add(cp);
			}
		}

        public ColumnProfile GetColumn(string columnAlias)
        {
            // The alias match is an exact, case-sensitive string comparison. If several columns
            // share an alias, only the first is returned, and null is returned when none matches.
            ColumnProfile column = Profiles.FirstOrDefault(prof => prof.ColumnAlias == columnAlias);

            return column;
        }

        /// <summary>
        /// Current column being used to sort the table
        /// </summary>
        public string SortField
        {
            get { return sortField; }
            set
            {
                // Strings compare by value here, so assigning an equal string raises no change
                // events.
                if (value != sortField)
                {
                    this.OnPropertyChanging("SortField");
                    sortField = value;
                    this.OnPropertyChanged("SortField");
                }
            }
        }

        /// <summary>
        /// Direction used to sort the current column
        /// </summary>
        public ListSortDirection SortDirection
        {
            get { return sortDirection; }
            set
            {
                if(value != sortDirection)
                {
                    this.OnPropertyChanging("SortDirection");
                    sortDirection = value;
                    this.OnPropertyChanged("SortDirection");
                }
            }
        }

        /// <summary>
        /// Creates a SortDescription collection based on the SortField and SortDirection 
        /// properties
        /// 
        /// If there is no SortField specified this will return NULL
        /// </summary>
        /// <returns></returns>
        public virtual SortDescriptionCollection GetSortDescription()
        {
            SortDescriptionCollection sdc = null;
            // An empty SortField is treated the same as null, so callers must handle a null
            // collection. When a sort is set, the collection holds exactly one description.
            if (!String.IsNullOrEmpty(this.SortField))
            {
                sdc = new SortDescriptionCollection();
                sdc.Add(new SortDescription(this.SortField, this.SortDirection));
            }

            return sdc;
        }

        /// <summary>
        /// Combines the find filter of every column with OR, so a row matching in any one column
        /// is found. Columns that return null are left out. If no column contributes, this returns
        /// an empty spec rather than null.
        /// </summary>
        public virtual IFilterSpec GetFindFilter()
        {
            //Initialize a complex filterspec of OR filters
            ComplexFilterSpec foundFilterSpec = new ComplexFilterSpec()
            {
                FilterCondition = FilterCondition.OR
            };

            IFilterSpec fs;
            foreach (ColumnProfile cp in this.Profiles)
            {
                fs = cp.GetFindFilter();

                //Only add valid filterspecs
                if (fs != null)
                {
                    //Add the filter
                    foundFilterSpec.Filters.Add(fs);
                }
            }

            return foundFilterSpec;
        }

        /// <summary>
        /// Combines each column's advanced find filter with OR, so a row matching any one column
        /// passes.
        /// </summary>
        public virtual IFilterSpec GetAdvancedFindFilter()
        {
            //Initialize a complex filterspec of OR filters
            ComplexFilterSpec foundFilterSpec = new ComplexFilterSpec()
            {
                FilterCondition = FilterCondition.OR
            };

            IFilterSpec baseFindFilter;

            //Loop through all the ColumnProfiles
            foreach (ColumnProfile cp in this.Profiles)
            {
                baseFindFilter = cp.GetAdvancedFindFilter();

                //Only add valid filterspecs
                if (baseFindFilter != null)
                {
                    ComplexFilterSpec colComplexFilter = baseFindFilter as ComplexFilterSpec;
                    SimpleFilterSpec colSimpleFilter = baseFindFilter as SimpleFilterSpec;

                    // A complex filter with no child filters is dropped so it adds no empty group
                    // to the OR. A filter that is neither complex nor simple is also skipped.
                    if (colComplexFilter != null && colComplexFilter.Filters != null && colComplexFilter.Filters.Count > 0)
                    {
                        //Add the filter
                        foundFilterSpec.Filters.Add(colComplexFilter);
                    }
                    else if (colSimpleFilter != null)
                    {
                        //Add the filter
                        foundFilterSpec.Filters.Add(colSimpleFilter);
                    }
                }
            }

            // When no column contributes, this is an empty OR spec, not null.
            return foundFilterSpec;
        }

        /// <summary>
        /// The type of audit being requested
        /// </summary>
        public AuditType AuditType
        {
            get { return auditType; }
            set 
            {
                if(value != auditType)
                {
                    this.OnPropertyChanging("AuditType");
                    auditType = value;
                    this.OnPropertyChanged("AuditType");
                }
            }
        }

        /// <summary>
        /// Context for which this ColumnProfile belongs
        /// </summary>
        public AuditTypeContext AuditTypeContext
        {
            get { return auditTypeContext; }
            set
            {
                if (value != auditTypeContext)
                {
                    this.OnPropertyChanging("AuditTypeContext");
                    auditTypeContext = value;
                    this.OnPropertyChanged("AuditTypeContext");
                }
            }
        }
        #endregion

        /// <summary>
        /// Generates grid settings based on the currently loaded column profiles.
        /// </summary>
        /// <returns></returns>
        public SettingsRepository GenerateGridSettings()
        {
            SettingsRepository repo = new SettingsRepository();

            //Loop through all the columns and generate the column settings for that column
            ColumnSettings cs;
            foreach (ColumnProfile cp in this.Profiles)
            {
                // The profile's VisiblePosition then overwrites whatever position
                // GenerateColumnSettings put in the settings. Settings are keyed by SettingsKey,
                // so each column needs its own key.
                cs = cp.GenerateColumnSettings();

                //Carry over the column position
                cs.VisiblePosition = cp.VisiblePosition;

                //Add to settings repository
                repo.Settings.Add(cs.SettingsKey, cs);
            }
            return repo;
        }

        #region Not Serialized
        /// <summary>
        /// Excluded from XML so the grid settings are not written into the saved profiles.
        /// </summary>
        [XmlIgnore]
        public SettingsRepository GridSettings
        {
            get { return gridSettings; }
            set
            {
                if (value != gridSettings)
                {
                    this.OnPropertyChanging("GridSettings");
                    gridSettings = value;
                    this.OnPropertyChanged("GridSettings");
                }
            }
        }
        #endregion

        #region INotifies
        /// <summary>
        /// Each property setter raises PropertyChanging before it assigns and PropertyChanged
        /// after, and only when the value actually differs.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging == null)
                return;

            PropertyChanging(this, new PropertyChangingEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
