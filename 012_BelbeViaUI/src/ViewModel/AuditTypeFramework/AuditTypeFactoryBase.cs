/*
 * Abstract base for per-audit-type factories that give a WPF grid its view models, column
 * profiles, detail pages, time-wrinkle data and cell, title and detail DataTemplates. A subclass
 * supplies the grid view model and column profiles and sets MasterTableName and AuditType; the
 * base methods insert that table name into every SQL text they build. Templates come from one
 * ResourceDictionary, loaded lazily from the common templates and replaced whenever
 * DictionaryLocation changes. Every property setter raises Changing and then Changed, and only
 * when the value differs. OnPropertyChanged runs the AuditType and DictionaryLocation hooks before
 * outside listeners are told.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using log4net;
using BelbeVia.Data;
using System.Data;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public abstract class AuditTypeFactoryBase: IAuditTypeFactory, INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region Properties

        /// <summary>
        /// Backing field for Dictionary; stays null until Dictionary is first read or set.
        /// </summary>
        private ResourceDictionary dictionary;

        private string dictionaryLocation;

        /// <summary>
        /// Name of the master-row column whose text becomes a time wrinkle's short description;
        /// empty or null means no description.
        /// </summary>
        private string timeWrinkleDescriptionField;

        private string timeWrinkleFullDescriptionField;

        private AuditType auditType;

        /// <summary>
        /// Table substituted for {0} in every query built here; it must be set before any details,
        /// time-wrinkle or merge query is built.
        /// </summary>
        private string masterTableName;

        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Properties

        #region Abstract Methods

        /// <summary>
        /// Each concrete factory returns the grid view model to show for the given context.
        /// </summary>
        public abstract IVirtualizedGridViewModel
            GetVirtualizedGridViewModel(AuditTypeContext auditContext);

        /// <summary>
        /// Column profiles for a context; GetTimeWrinkle accepts null here and then adds no data
        /// points.
        /// </summary>
        public abstract ColumnProfiles
            GetColumnProfiles(AuditTypeContext auditContext);

        #endregion Abstract Methods

        #region Support Methods

        /// <summary>
        /// Builds a new dictionary on each call from the BelbeVia.UI assembly resource.
        /// </summary>
        private static ResourceDictionary GetCommonDictionary()
        {
            // The component URI points into the BelbeVia.UI assembly, and the XAML is loaded when
            // Source is assigned. Every call therefore parses the file again, so callers cache the
            // result in the dictionary field.
            return new ResourceDictionary
                       {
                           Source = new Uri("/BelbeVia.UI;component/AuditTypeFramework/CommonAuditTypeTemplates.xaml",
                                            UriKind.RelativeOrAbsolute)
                       };
        }

        #endregion Support Methods

        #region General Resource Info

        /// <summary>
        /// Lazily loads the common templates on first read. Setting null makes the next read load
        /// the common templates again, so reads never return null.
        /// </summary>
        public ResourceDictionary Dictionary
        {
            get
            {
                if (dictionary == null)
                {
                    dictionary = GetCommonDictionary();
                }
                return dictionary;
            }
            set
            {
                // Reference comparison, so assigning a different instance with the same content
                // still notifies.
                if (value != dictionary)
                {
                    OnPropertyChanging("Dictionary");
                    dictionary = value;
                    OnPropertyChanged("Dictionary");
                }
            }
        }

        /// <summary>
        /// Setting a new value makes OnPropertyChanged call OnDictionaryLocationChanged. That
        /// replaces Dictionary, so Dictionary's own Changing and Changed events fire before
        /// listeners get the DictionaryLocation change.
        /// </summary>
        public string DictionaryLocation
        {
            get
            {
                return dictionaryLocation;
            }
            set
            {
                if (value != dictionaryLocation)
                {
                    OnPropertyChanging("DictionaryLocation");
                    dictionaryLocation = value;
                    OnPropertyChanged("DictionaryLocation");
                }
            }
        }

        /// <summary>
        /// Loads the new location through the Dictionary setter, so Dictionary change notifications
        /// are raised too. Overrides that skip this keep the previous templates.
        /// </summary>
        protected virtual void OnDictionaryLocationChanged()
        {
            Dictionary = new ResourceDictionary{ Source = new Uri(DictionaryLocation, UriKind.RelativeOrAbsolute)};
        }

        #endregion General Resource Info

        #region Details

        public virtual IAuditItemViewModel GetDetailsViewModel(AuditTypeContext auditContext)
        {
            PagedAuditItemViewModel model = new PagedAuditItemViewModel();

            model.Pages.Add(new AuditItemViewModel
                       {
                           Name = "Details",
                           UpdateQuery =
                               string.Format("SELECT * FROM {0} WHERE ID = @RowID", MasterTableName),
                           AuditType = AuditType
                       });

            //Additional Details
            List<IAuditItemViewModel> additionalDetailsViewModels = GetAdditionalDetailsViewModels(auditContext);
            // Overrides of GetAdditionalDetailsViewModels may return null, which simply adds no
            // extra pages.
            if (additionalDetailsViewModels != null)
            {
                foreach (IAuditItemViewModel detailsViewModel in additionalDetailsViewModels)
                {
                    model.Pages.Add(detailsViewModel);
                }
            }

            //Tags and Comments
            model.Pages.Add(new TagAndCommentAuditItemViewModel(AuditType));

            return model;
        }

        /// <summary>
        /// Without isMerged this returns an empty list, never null. With isMerged it adds one
        /// "Duplicates" page whose grid is the Merge-context grid for this factory's AuditType.
        /// </summary>
        public virtual List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext, bool isMerged)
        {
            List<IAuditItemViewModel> result = new List<IAuditItemViewModel>();
            if (isMerged)
            {
                VirtualizedGridAuditItemViewModel duplicateGridViewModel = new VirtualizedGridAuditItemViewModel
                                                                            {
                                                                                Name = "Duplicates",
                                                                                AuditType = AuditType
                                                                            };
                // The as cast yields null when the returned grid is not a
                // CachedVirtualizedGridViewModel, which is why the lines below check for null
                // before touching it.
                duplicateGridViewModel.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(AuditType, AuditTypeContext.Merge) as CachedVirtualizedGridViewModel; 
                CachedVirtualizedGridViewModel cachedGridViewModel = duplicateGridViewModel.GridViewModel as CachedVirtualizedGridViewModel;
                // Details are switched off for the grid nested inside a details view. Its rows are
                // the selected item, so it keeps no default sort (the type's sort column, such as
                // the processes' MRI Score, is not in the merge query).
                if (cachedGridViewModel != null) cachedGridViewModel.IsDetailsEnabled = false;
                if (cachedGridViewModel != null && cachedGridViewModel.ColumnProfiles != null) cachedGridViewModel.ColumnProfiles.SortField = null;
                result.Add(duplicateGridViewModel);
            }

            return result;
        }

        /// <summary>
        /// Subclasses override this overload to add pages; the base version passes false, so it
        /// returns an empty list.
        /// </summary>
        public virtual List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            return GetAdditionalDetailsViewModels(auditContext, false);
        }
        #endregion Details

        #region Time Wrinkles

        public string TimeWrinkleDescriptionField
        {
            get
            {
                return timeWrinkleDescriptionField;
            }
            set
            {
                if (value != timeWrinkleDescriptionField)
                {
                    OnPropertyChanging("TimeWrinkleDescriptionField");
                    timeWrinkleDescriptionField = value;
                    OnPropertyChanged("TimeWrinkleDescriptionField");
                }

            }
        }

        public string TimeWrinkleFullDescriptionField
        {
            get
            {
                return timeWrinkleFullDescriptionField;
            }
            set
            {
                if (value != timeWrinkleFullDescriptionField)
                {
                    OnPropertyChanging("TimeWrinkleFullDescriptionField");
                    timeWrinkleFullDescriptionField = value;
                    OnPropertyChanged("TimeWrinkleFullDescriptionField");
                }
            }
        }

        private string timeWrinkleQueryFormat = "SELECT * FROM {0} WHERE ID = @RowID";

        public string TimeWrinkleQueryFormat
        {
            get
            {
                return timeWrinkleQueryFormat;
            }
            set
            {
                if (value != timeWrinkleQueryFormat)
                {
                    OnPropertyChanging("TimeWrinkleQueryFormat");
                    timeWrinkleQueryFormat = value;
                    OnPropertyChanged("TimeWrinkleQueryFormat");
                }
            }
        }

        /// <summary>
        /// Reads the master row by ID, fills both descriptions from it, then adds one data point
        /// for each DateTime column profile that has a TimelineField and a non-null value in that
        /// row. With showAll false, a point is enabled only when the timeline configuration's
        /// setting for its field is true.
        /// </summary>
        public virtual TimeWrinkle GetTimeWrinkle(AuditTypeContext auditTypeContext, long? id, bool showAll)
        {
            // A null ID throws at once instead of running a query that cannot match.
            if (!id.HasValue) throw new ApplicationException("TimeWrinkle can not be created without a row ID");

            TimeWrinkle timeWrinkle = new TimeWrinkle();

            string query = string.Format(TimeWrinkleQueryFormat, MasterTableName);

            DataRow row = UserViewModel.ApplicationManager.Database.ExecuteQueryFirstRowOnly(query, 
                              new QueryParameter("@RowID", id.Value));

            // No matching row also throws, so callers get either a filled wrinkle or an exception,
            // never a partial one.
            if (row == null)
            {
                throw new ApplicationException("Unable to retrieve row info for TimeWrinkle generation");
            }

            timeWrinkle.Description = GetTimeWrinkleDescription(row);

            timeWrinkle.FullDescription = GetTimeWrinkleFullDescription(row);

            ColumnProfiles profiles = GetColumnProfiles(auditTypeContext);

            if (profiles != null)
            {
                foreach (ColumnProfile profile in profiles.Profiles)
                {
                    DateTimeColumnProfile dateTimeColumnProfile = profile as DateTimeColumnProfile;
                    if (dateTimeColumnProfile != null)
                    {
                        // DataRow returns DBNull for SQL NULL, and as DateTime? turns that into
                        // null, so empty timestamps are skipped. The indexer throws if ColumnAlias
                        // is not a column of the row.
                        DateTime? timestamp = row[dateTimeColumnProfile.ColumnAlias] as DateTime?;
                        if (timestamp.HasValue && !string.IsNullOrEmpty(dateTimeColumnProfile.TimelineField))
                        {
                            // Each point records the fixed column name "EventTimeStamp", whichever
                            // profile it came from.
                            timeWrinkle.WrinkleDataPoints.Add(new TimeWrinkleDataPoint
                                                                  {
                                                                      TimeStamp = timestamp.Value,
                                                                      FieldName = dateTimeColumnProfile.TimelineField,
                                                                      Enabled =
                                                                          showAll ||
                                                                          UserViewModel.ApplicationManager.TimelineConfiguration.FieldSettings[dateTimeColumnProfile.TimelineField].FieldValue,
                                                                      TimestampColumnName = "EventTimeStamp"
                                                                  });
                        }
                    }
                }
            }
            return timeWrinkle;
        }

        /// <summary>
        /// Returns null when there is no row or no configured field. The as cast also gives null
        /// for DBNull or non-string values.
        /// </summary>
        public virtual string GetTimeWrinkleDescription(DataRow row)
        {
            if (row == null || string.IsNullOrEmpty(TimeWrinkleDescriptionField)) return null;
            return row[TimeWrinkleDescriptionField] as string;
        }

        /// <summary>
        /// Falls back to the short description when no full-description field is set. A factory
        /// with only TimeWrinkleDescriptionField therefore gets the same text for both.
        /// </summary>
        public virtual string GetTimeWrinkleFullDescription(DataRow row)
        {
            if (row == null || string.IsNullOrEmpty(TimeWrinkleFullDescriptionField))
            {
                return GetTimeWrinkleDescription(row);
            }
            return row[TimeWrinkleFullDescriptionField] as string;
        }

        #endregion Time Wrinkles

        #region Template Members

        /// <summary>
        /// Looks first for a key specific to the column, then for one shared by its logical type.
        /// For example, AuditType X, context Y and alias Z try "X_Y_Z" and then the LogicalType
        /// name. The ResourceDictionary indexer yields null for a missing key, so null means
        /// neither key exists.
        /// </summary>
        public DataTemplate GetColumnCellTemplate(ColumnProfile profile)
        {
            if (profile == null)
            {
                return null;
            }

            DataTemplate dataTemplate = null;

            // Enum values format as their member names, so the key matches the names used in the
            // XAML.
            string type =  string.Format("{0}_{1}_{2}",profile.AuditType, profile.AuditTypeContext, profile.ColumnAlias);

            dataTemplate = Dictionary[type] as DataTemplate;

            if(dataTemplate == null )
            {
                dataTemplate = Dictionary[profile.LogicalType.ToString()] as DataTemplate;
            }

            return dataTemplate;
        }

        /// <summary>
        /// Tries up to four keys in turn: the column-specific "_Title" key;
        /// "{LogicalType}_Title_Simple" for columns that cannot be sorted; "{FilterType}_Title" for
        /// sortable columns that have an advanced filter; and, for ProcessName columns outside the
        /// merge audit types, that filter key again.
        /// </summary>
        public DataTemplate GetColumnTitleTemplate(ColumnProfile profile)
        {
            if (profile == null)
            {
                return null;
            }

            DataTemplate dataTemplate = null;

            string type = string.Format("{0}_{1}_{2}_Title", profile.AuditType, profile.AuditTypeContext, profile.ColumnAlias);

            dataTemplate = Dictionary[type] as DataTemplate;

            if (dataTemplate == null && !profile.AllowSort)
            {
                //Check for simple title
                dataTemplate = Dictionary[profile.LogicalType + "_Title_Simple"] as DataTemplate;
            }

            if (dataTemplate == null && profile.AdvancedColumnFilter != null && profile.AllowSort)
            {
                dataTemplate = Dictionary[profile.AdvancedColumnFilter.FilterType.ToString("G") + "_Title"] as DataTemplate;
            }

            // For a sortable column this repeats the lookup above and still finds nothing. So this
            // branch only changes the result for a non-sortable ProcessName column with an
            // advanced filter and no simple title.
            if (dataTemplate == null && profile.LogicalType == LogicalType.ProcessName && AuditType != AuditType.MergeData
                && AuditType != AuditType.MergedAuditItems && profile.AdvancedColumnFilter != null)
            {
                dataTemplate = Dictionary[profile.AdvancedColumnFilter.FilterType.ToString("G") + "_Title"] as DataTemplate;
            }
            return dataTemplate;
        }

        /// <summary>
        /// The key is the model's runtime type name plus "_Details", e.g.
        /// "TagAndCommentAuditItemViewModel_Details". AuditItemViewModel instances, including
        /// subclasses, use "{AuditType}_{Context}_Details" instead when the dictionary has that
        /// key.
        /// </summary>
        public DataTemplate GetDetailsTemplate(IAuditItemViewModel model)
        {
            if (model == null)
            {
                return null;
            }
            string type = string.Format("{0}_Details", model.GetType().Name.ToString());
            string updatedType = string.Format("{0}_{1}_Details", model.AuditType, model.Context);

            if (model is AuditItemViewModel && Dictionary.Contains(updatedType))
            {
                type = updatedType;
            }

            DataTemplate dataTemplate = Dictionary[type] as DataTemplate;

            return dataTemplate;
        }

        #endregion Template Members

        #region Merge Methods

        /// <summary>
        /// The BaseQuery picks the IDs of rows that have duplicates by summary hash, and the
        /// PageQuery reads a page of the cached rows joined back to the master table. string.Format
        /// fills only {0}, so the %...% tokens stay as literal text in the SQL.
        /// </summary>
        protected internal IVirtualizedGridViewModel GetGenericMergeVirtualizedGridViewModel(AuditType _at, bool analysisCompleted = true, string additionalTableJoin = null, string additionalValues = null)
        {
            return new CachedVirtualizedGridViewModel
                       {
                           IsDetailsEnabled = true,
                           BaseQuery =
                               String.Format(
                                   "SELECT DISTINCT(master.ID) as ParentID, summary.Hash as targetHash, parent.ID  as TARGETPARENTID " + additionalValues + " FROM {0} master " +
                                   "INNER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID INNER JOIN {0} parent ON parent.ItemSummaryID = dupesums.ID " + additionalTableJoin + "INNER JOIN ItemSummaries dupesums ON dupesums.Hash = summary.Hash " +
                                   " %WHERE CLAUSE% %SORT CLAUSE%;", MasterTableName),
                           PageQuery =
                               String.Format(
                                   "SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, summary.ID as Summary " + additionalValues + " FROM %CACHEDTABLENAME% c " +
                                   "INNER JOIN {0} master ON master.ID = c.ParentID INNER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID " +
                                   "  %PAGING CLAUSE%",
                                   MasterTableName),
                           Context = AuditTypeContext.Merge,
                           AuditType = _at,
                           AnalysisCompleted = analysisCompleted,
                           ConstituentsFiltered = false
                       };
        }

        // For MergeAuditItems Grid
        protected IVirtualizedGridViewModel SetGenericMergeVirtualizedGridViewModel(CachedVirtualizedGridViewModel smallmodel, AuditType _at, bool analysisCompleted = true, string additionalTableJoin = null, string additionalValues = null)
        {
            // Reconfigures the caller's model in place instead of creating one, using outer joins
            // so master rows without a summary or duplicate are kept. Details are switched off for
            // this grid.
            smallmodel.IsDetailsEnabled = false;
            smallmodel.BaseQuery = String.Format(
                                                    "SELECT DISTINCT(master.ID) as MasterID, summary.ID as Hash " + additionalValues + " FROM {0} master " +
                                                    "LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID LEFT OUTER JOIN ItemSummaries dupesums ON dupesums.Hash = summary.Hash LEFT OUTER JOIN {0} parent ON parent.ItemSummaryID = dupesums.ID " + additionalTableJoin + " " +
                                                    "%WHERE CLAUSE% %SORT CLAUSE%;", MasterTableName);
            // The page query joins the cache through c.MasterID, matching the MasterID alias in
            // the base query above; renaming one alias requires renaming the other.
            smallmodel.PageQuery = String.Format(
                                                    "SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, summary.ID as Summary " + additionalValues + " FROM %CACHEDTABLENAME% c " +
                                                    "INNER JOIN {0} oldmaster ON oldmaster.ID = c.MasterID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = oldmaster.ItemSummaryID " +
                                                    "LEFT OUTER JOIN ItemSummaries dupesums ON dupesums.Hash = summary.Hash LEFT OUTER JOIN " +
                                                    "{0} master ON master.ItemSummaryID = dupesums.ID " + additionalTableJoin + " %PAGING CLAUSE%", MasterTableName);
            smallmodel.CheckAnalysisDependencies();
            smallmodel.Context = AuditTypeContext.Merge;
            smallmodel.AuditType = _at;
            smallmodel.AnalysisCompleted = true;
            smallmodel.AnalysisCompleted = analysisCompleted;
            smallmodel.ConstituentsFiltered = false;

            return smallmodel;
        }

        /// <summary>
        /// Builds a Merge-context grid from the overridable generic queries. It is not refreshed
        /// when analysis completes, and details are switched off.
        /// </summary>
        protected IVirtualizedGridViewModel GetGenericQueryMergeVirtualizedGridViewModel(AuditType _at)
        {
            CachedVirtualizedGridViewModel gridVM = new CachedVirtualizedGridViewModel();
            gridVM.IsDetailsEnabled = false;
            gridVM.BaseQuery = GetGenericBaseQuery();
            gridVM.PageQuery = GetGenericPageQuery();
            gridVM.RefreshOnAnalysisCompletion = false;
            gridVM.Context = AuditTypeContext.Merge;
            gridVM.AuditType = _at;

            
            ComplexFilterSpec fspec = new ComplexFilterSpec
                                          {
                                              FilterCondition = FilterCondition.AND,
                                          };

            fspec.Filters.Add(new SimpleFilterSpec
                                  {
                                      FilterField = gridVM.ItemSummaryIDField,
                                      FilterOperator = FilterOperator.Equal,
                                      FilterValue = "master.ItemSummaryID"
                                  });

            fspec.Filters.Add(new SimpleFilterSpec
            {
                FilterField = gridVM.ItemSummaryIDField,
                FilterOperator = FilterOperator.Equal,
                FilterValue = "master.ItemSummaryID"
            });
            return gridVM;
        }

        /// <summary>
        /// The MasterID alias is what GetGenericPageQuery joins on (c.MasterID), so an override of
        /// either query must keep that name.
        /// </summary>
        protected virtual string GetGenericBaseQuery()
        {
            // GROUP BY keeps one row per item, also when the item links to several alerts; its
            // AlertType is then one of theirs. coalesce prefers the IOC alert type over the EXD
            // one, and the outer joins keep items with no alert, whose AlertType is null.
            return string.Format(@"SELECT DISTINCT(master.ID) as MasterID, summary.Hash as Hash, coalesce(a.Type, e.Type) as AlertType FROM {0} master LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID " +
                                    "LEFT OUTER JOIN IOCAlerts h ON h.EventId = summary.RowGUID LEFT OUTER JOIN Alerts a ON a.ID = h.Id " +
                                    "LEFT OUTER JOIN EXDAlertAgentEvents exd ON exd.ItemSummaryID = summary.ID LEFT OUTER JOIN Alerts e ON e.ID = exd.ID %WHERE CLAUSE% GROUP BY master.ID %SORT CLAUSE%;", MasterTableName);
        }

        /// <summary>
        /// %PAGING CLAUSE% comes before GROUP BY here, so whatever replaces that token must still
        /// leave valid SQL ahead of the GROUP BY.
        /// </summary>
        protected virtual string GetGenericPageQuery()
        {
            // AlertId falls back to '' rather than null when neither alert join matches. GROUP BY
            // gives one row per cached row, whose AlertId and AlertType come from one alert.
            return string.Format(@"SELECT DISTINCT(c.rowid) as cachID, coalesce(a.RawId, e.RawId, '') as AlertId, coalesce(a.Type, e.Type) as AlertType, master.*, summary.*, summary.ID " +
                                 "as Summary FROM %CACHEDTABLENAME% c INNER JOIN " + "{0} master ON master.ID = c.MasterID LEFT OUTER JOIN ItemSummaries summary " +
                                 "ON summary.ID = master.ItemSummaryID " +
                                 "LEFT OUTER JOIN IOCAlerts h ON h.EventId = summary.RowGUID LEFT OUTER JOIN Alerts a ON a.ID = h.Id " +
                                 "LEFT OUTER JOIN EXDAlertAgentEvents exd ON exd.ItemSummaryID = summary.ID LEFT OUTER JOIN Alerts e ON e.ID = exd.ID %PAGING CLAUSE% GROUP BY c.rowid", MasterTableName);
        }
        #endregion Merge Methods

        #region Properties

        /// <summary>
        /// A changed value reaches OnAuditTypeChanged through OnPropertyChanged before listeners
        /// are notified. The merge and details models copy this value when they are built, so a
        /// later change does not reach them.
        /// </summary>
        public AuditType AuditType
        {
            get
            {
                return auditType;
            }
            set
            {
                if (value != auditType)
                {
                    OnPropertyChanging("AuditType");
                    auditType = value;
                    OnPropertyChanged("AuditType");
                }
            }
        }

        /// <summary>
        /// Empty in the base class; subclasses override it to react to a new AuditType.
        /// </summary>
        protected virtual void OnAuditTypeChanged()
        {
        }

        /// <summary>
        /// The value is inserted unescaped into the SQL text, so it must be a plain table name.
        /// </summary>
        public string MasterTableName
        {
            get
            {
                return masterTableName;
            }
            set
            {
                if (value != masterTableName)
                {
                    OnPropertyChanging("MasterTableName");
                    masterTableName = value;
                    OnPropertyChanged("MasterTableName");
                }
            }
        }

        #endregion Properties

        #region INotifyPropertyChanged/Changing Members

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Copies the handler to a local first, so an unsubscribe on another thread between the
        /// check and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler temp = PropertyChanging;
            if (temp == null) return;
            temp.Invoke(this, new PropertyChangingEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs the internal hooks first, so by the time listeners hear of a DictionaryLocation
        /// change, Dictionary already holds the new templates. An override that does not call the
        /// base loses both hooks.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "AuditType":
                    OnAuditTypeChanged();
                    break;
                case "DictionaryLocation":
                    OnDictionaryLocationChanged();
                    break;
            }

            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp == null) return;
            temp.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
