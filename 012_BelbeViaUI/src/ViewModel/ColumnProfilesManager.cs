using System;
using System.ComponentModel;
using System.Linq;
using BelbeVia.UI.ViewModel.AuditTypeFramework;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Responsible for the management of Profiles for each audit type.
    /// This class leverages the settings to store and persist the profile to disk.
    /// </summary>
    public class ColumnProfilesManager
          : INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region Private Members
        /// <summary>
        /// Loaded from user settings when the manager is constructed. This is null when no layout
        /// has ever been saved; the constructor replaces it with an empty map.
        /// </summary>
        private ColumnProfilesMap columnProfilesMap = Properties.Settings.Default.SavedColumnProfiles;
        #endregion

        #region Constructors
        public ColumnProfilesManager()
            : base()
        {
            if (ColumnProfilesMap == null)
                ColumnProfilesMap = new ColumnProfilesMap();
        }
        #endregion

        #region Properties
        public ColumnProfilesMap ColumnProfilesMap
        {
            get
            {
                return columnProfilesMap;
            }
            set
            {
                if (value != columnProfilesMap)
                {
                    OnPropertyChanging("ColumnProfilesMap");
                    columnProfilesMap = value;
                    OnPropertyChanged("ColumnProfilesMap");
                }
            }
        }
        #endregion
        
        #region Saved Column Profiles
        /// <summary>
        /// Retrieves a previously saved ColumnProfiles from settings.
        /// 
        /// Useful when a user customizes the results UI.
        /// </summary>
        /// <param name="auditType">AuditType requested</param>
        /// <param name="auditTypeContext">Context of AuditType being requested</param>
        /// <returns></returns>
        public ColumnProfiles GetSavedColumnProfiles(AuditType auditType, AuditTypeContext auditTypeContext)
        {
            // A missing key returns null, so callers need their own default profiles. The object
            // returned is the same instance held in the map.
            string key = CreateKey(auditType, auditTypeContext);

            //Verify we have something populated
            if (!this.ColumnProfilesMap.ContainsKey(key))
                return null;

            //Get the column profile
            ColumnProfiles columnProfile = this.ColumnProfilesMap[key];

            //This temporary solution ensures we have AdvancedColumnFilters for all the Column Profiles returned
            if (columnProfile != null)
            {
                foreach (ColumnProfile profile in columnProfile.Profiles)
                {
                    if (profile.AdvancedColumnFilter == null)
                    {
                        //NOTE:  Strings do not converge well on reflection and deserialization
                        //which is why you see us decentralize the advanced filter in the ColumnProfile
                        profile.AdvancedColumnFilter = AdvancedColumnFilterFactory.GetAdvancedFilter(profile);
                    }

                    //Since not all the AdvancedColumnFilters are serialized, need to ensure we
                    //do not waste viewport
                    if (profile.AdvancedColumnFilter != null)
                    {
                        // Every advanced filter is cleared, whether it was restored or just built,
                        // so a restored layout opens with no advanced filter values applied.
                        profile.AdvancedColumnFilter.Clear();
                    }
                }
            }

            //NOTE:  This will parse any column visiblity rules associated with 
            //the column profiles based on the auditTypeRowData that was populated
            //with the columns found within this audit response (vs. what was requested)
            AuditTypeFactory.InitializeColumnProfilesTemplates(
                columnProfile);

            return columnProfile;
        }

        /// <summary>
        /// Save column profiles and persists to settings.
        /// </summary>
        /// <param name="profile">Column profile to save</param>
        public void SaveColumnProfiles(ColumnProfiles profile)
        {
            // Checked before CreateKey, which reads AuditType and AuditTypeContext from the
            // profile.
            if(profile == null) 
                throw new ApplicationException("Cannot save a NULL column profile");

            string key = CreateKey(profile.AuditType, profile.AuditTypeContext);
            // One layout is kept per audit type and context pair, and a later save replaces the
            // earlier one.
            if (!this.ColumnProfilesMap.ContainsKey(key))
            {
                this.ColumnProfilesMap.Add(key, profile);
            }
            else
            {
                this.ColumnProfilesMap[key] = profile;
            }

            //Override the settings and trigger a save
            lock (Core.SettingsUpgradeUtil.SettingsMutex)
            {
                // Writing and saving happen under the shared settings mutex so they do not
                // interleave with other settings writes that take the same lock.
                Properties.Settings.Default.SavedColumnProfiles = this.ColumnProfilesMap;
                Properties.Settings.Default.Save();
            }
        }
        #endregion


        private string CreateKey(AuditType auditType, AuditTypeContext auditTypeContext)
        {
            string key = "";

            // The key is built from the enum member names, e.g. AuditType A with context B gives
            // "A_B". Renaming either enum member orphans layouts that were already saved.
            key = String.Format("{0}_{1}", auditType.ToString(), auditTypeContext.ToString());

            return key;
        }

        #region INotifies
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
