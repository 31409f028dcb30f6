/*
 * Holds the settings for one grid column (alias, names, sort alias, templates, width, visibility,
 * audit and logical types) and raises PropertyChanging before and PropertyChanged after every real
 * change, since each setter skips values equal to the current one. It turns those settings into
 * Xceed DataGrid objects: a DataGridItemProperty for the data source, a ProfiledColumn that keeps
 * a reference back to this profile, and ColumnSettings keyed on the alias. It also builds find
 * filters, a Like filter on the sort alias or column alias, or one taken from an attached
 * AdvancedColumnFilter. Changing LogicalType runs the OnLogicalTypeChanged hook before
 * PropertyChanged listeners are told.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Xceed.Wpf.DataGrid;
using System.Xml.Serialization;
using Xceed.Wpf.DataGrid.Settings;

namespace BelbeVia.UI.ViewModel
{
    public class ColumnProfile : INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region members

        /// <summary>
        /// The alias is the field name, value path and settings key of every generated grid object,
        /// and with LogicalType it decides equality.
        /// </summary>
        private string columnAlias = null;
        private string columnName = null;
        /// <summary>
        /// When non-empty, the sort alias replaces the column alias as the field GetFindFilter
        /// searches on.
        /// </summary>
        private string sortAlias = null;
        /// <summary>
        /// A virtual column gets no simple find filter, so GetFindFilter returns null for it.
        /// </summary>
        private bool isVirtual = false;
        private int? visiblePosition = null;
        /// <summary>
        /// Mapped to ShowInColumnChooser by GenerateColumn.
        /// </summary>
        private bool canHide = true;
        private string displayName = null;        
        private AuditType auditType;
        private AuditTypeContext auditTypeContext;
        private LogicalType logicalType;
        private bool isSearchable = true;
        private AdvancedColumnFilterViewModel advancedColumnFilter = null;
        /// <summary>
        /// Defaults to string, and since DataType is not serialized, a profile built by the XML
        /// serializer keeps this default unless code sets it.
        /// </summary>
        private Type dataType = typeof(string);
        private bool allowSort = true;
        // Held as object: a field's type loads with its class, and the view-model tests load column
        // profiles under Mono, which has no WPF. The properties below give them as DataTemplate.
        private object titleTemplate =null;
        private object cellTemplate = null;
        /// <summary>
        /// Read in the unit held by widthType, which starts at that enum's default value; both go
        /// into ColumnSettings.
        /// </summary>
        private double width = 150;
        private ColumnWidthUnitType widthType;
        private bool visibility = true;

        #endregion
        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Logger named after the declaring type, which reflection resolves when the class is
        /// initialized.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region constructors

        public ColumnProfile()
        {
        }

        /// <summary>
        /// Goes through the setters, but a new object has no subscribers yet, so no change events
        /// reach anyone.
        /// </summary>
        public ColumnProfile(string column, string displayname)
        {
            this.ColumnName = column;
            this.ColumnAlias = column;
            this.DisplayName = displayname;
        }

        /// <summary>
        /// One name fills alias, column name and display name: "Amount" sets all three to "Amount".
        /// </summary>
        public ColumnProfile(string column)
            : this(column, column)
        {
        }

        #endregion

        #region public properties

        public string ColumnAlias
        {
            get { return this.columnAlias; }
            set 
            {
                // Strings compare by value, so assigning an equal alias raises no events; this
                // guard is repeated in every setter.
                if (value != this.columnAlias)
                {
                    this.OnPropertyChanging("ColumnAlias");
                    this.columnAlias = value;
                    this.OnPropertyChanged("ColumnAlias");
                }
            }
        }

        public string ColumnName
        {
            get { return this.columnName; }
            set 
            {
                if (value != this.columnName)
                {
                    this.OnPropertyChanging("ColumnName");
                    this.columnName = value;
                    this.OnPropertyChanged("ColumnName");
                }
            }
        }

        public string SortAlias
        {
            get { return this.sortAlias; }
            set 
            {
                if (value != this.sortAlias)
                {
                    this.OnPropertyChanging("SortAlias");
                    this.sortAlias = value;
                    this.OnPropertyChanged("SortAlias");
                }
            }
        }

        public bool IsVirtual
        {
            get { return this.isVirtual; }
            set 
            {
                if (value != this.isVirtual)
                {
                    this.OnPropertyChanging("IsVirtual");
                    this.isVirtual = value;
                    this.OnPropertyChanged("IsVirtual");
                }
            }
        }

        public int? VisiblePosition
        {
            get { return this.visiblePosition; }
            set
            {
                // Nullable comparison counts null to 0 as a change, so clearing a position
                // notifies listeners.
                if (value != this.visiblePosition)
                {
                    this.OnPropertyChanging("VisiblePosition");
                    this.visiblePosition = value;
                    this.OnPropertyChanged("VisiblePosition");
                }
            }
        }

        public bool CanHide
        {
            get { return this.canHide; }
            set {
                if (value != this.canHide)
                {
                    this.OnPropertyChanging("CanHide");
                    this.canHide = value;
                    this.OnPropertyChanged("CanHide");
                }
            }
        }

        public string DisplayName
        {
            get { return this.displayName; }
            set
            {
                if (value != this.displayName)
                {
                    this.OnPropertyChanging("DisplayName");
                    this.displayName = value;
                    this.OnPropertyChanged("DisplayName");
                }
            }
        }

        public AuditType AuditType
        {
            get { return this.auditType; }
            set
            {
                if (value != this.auditType)
                {
                    this.OnPropertyChanging("AuditType");
                    this.auditType = value;
                    this.OnPropertyChanged("AuditType");
                }
            }
        }

        public AuditTypeContext AuditTypeContext
        {
            get { return this.auditTypeContext; }
            set
            {
                if (value != this.auditTypeContext)
                {
                    this.OnPropertyChanging("AuditTypeContext");
                    this.auditTypeContext = value;
                    this.OnPropertyChanged("AuditTypeContext");
                }
            }
        }

        public LogicalType LogicalType
        {
            get { return this.logicalType; }
            set
            {
                // A real change here also triggers OnLogicalTypeChanged through OnPropertyChanged.
                if (value != this.logicalType)
                {
                    this.OnPropertyChanging("LogicalType");
                    this.logicalType = value;
                    this.OnPropertyChanged("LogicalType");
                }
            }
        } 

        /// <summary>
        /// Empty hook for subclasses; it runs after the new logical type is stored and before
        /// PropertyChanged is raised.
        /// </summary>
        protected virtual void OnLogicalTypeChanged()
        {
        }

        public bool IsSearchable
        {
            get
            {
                return this.isSearchable;
            }
            set
            {
                if (value != this.isSearchable)
                {
                    this.OnPropertyChanging("IsSearchable");
                    this.isSearchable = value;
                    this.OnPropertyChanged("IsSearchable");
                }
            }
        }

        #region Advanced Filter

        /// <summary>
        /// Left out of XML serialization, so a deserialized profile has no advanced filter until
        /// one is assigned.
        /// </summary>
        [XmlIgnore]
        public AdvancedColumnFilterViewModel AdvancedColumnFilter
        {
            get { return this.advancedColumnFilter; }
            set
            {
                if (value != this.advancedColumnFilter)
                {
                    this.OnPropertyChanging("AdvancedColumnFilter");
                    this.advancedColumnFilter = value;
                    this.OnPropertyChanged("AdvancedColumnFilter");
                }
            }
        }

        #endregion

        /// <summary>
        /// Default export passes the value through unchanged and ignores the row item; subclasses
        /// override to format it.
        /// </summary>
        public virtual Object ConvertValueToExportString(Object value, Object item)
        {
            Object ExportString = value;

            return ExportString;
        }

        public virtual IFilterSpec GetFindFilter()
        {
            IFilterSpec filterSpec = null;

            // Example: alias "Cust" with sort alias "CustName" filters on "CustName"; a null or
            // empty sort alias keeps "Cust".
            string filterField = this.ColumnAlias;
            if (!string.IsNullOrEmpty(this.SortAlias))
            {
                filterField = this.SortAlias;
            }

            // Callers must handle a null result, which is what a virtual column yields.
            if (!this.IsVirtual)
            {
                filterSpec = new SimpleFilterSpec()
                {
                    FilterField = filterField,
                    FilterOperator = FilterOperator.Like
                };
            }

            return filterSpec;
        }

        public virtual IFilterSpec GetAdvancedFindFilter()
        {
            // No advanced filter attached means no filter spec; otherwise the filter view model
            // builds it.
            IFilterSpec filterSpec = this.AdvancedColumnFilter == null ? null : this.AdvancedColumnFilter.GetFindFilter();
            return filterSpec;
        }


        /// <summary>
        /// Not serialized; after deserialization the type falls back to the string default.
        /// </summary>
        [XmlIgnore()]
        public System.Type DataType
        {
            get { return this.dataType; }
            set 
            {
                if (value != this.dataType)
                {
                    this.OnPropertyChanging("DataType");
                    this.dataType = value;
                    this.OnPropertyChanged("DataType");
                }
            }
        }

        public bool AllowSort
        {
            get { return this.allowSort; }
            set 
            {
                if (value != this.allowSort)
                {
                    this.OnPropertyChanging("AllowSort");
                    this.allowSort = value;
                    this.OnPropertyChanged("AllowSort");
                }
            }
        }

        #region used by consumer

        [XmlIgnore]
        public DataTemplate TitleTemplate
        {
            // The field can only be set through this DataTemplate setter, so the cast gets either
            // null or a DataTemplate.
            get { return (DataTemplate)this.titleTemplate; }
            set 
            {
                // Compares references, since the field is typed as object.
                if (value != this.titleTemplate)
                {
                    this.OnPropertyChanging("TitleTemplate");
                    this.titleTemplate = value;
                    this.OnPropertyChanged("TitleTemplate");
                }
            }
        }

        [XmlIgnore]
        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)this.cellTemplate; }
            set 
            {
                if (value != this.cellTemplate)
                {
                    this.OnPropertyChanging("CellTemplate");
                    this.cellTemplate = value;
                    this.OnPropertyChanged("CellTemplate");
                }
            }
        }

        /// <summary>
        /// The alias serves as both the item property name and its value path; the property is
        /// read-only, skips distinct-value calculation and takes the display name as title.
        /// </summary>
        public DataGridItemProperty GenerateColumnSpecification()
        {
            DataGridItemProperty prop = new DataGridItemProperty();
            prop.Name = this.ColumnAlias;
            prop.ValuePath = this.ColumnAlias;
            prop.DataType = this.DataType;
            prop.IsReadOnly = true;
            prop.CalculateDistinctValues = false;
            prop.Title = this.DisplayName;

            return prop;
        }

        public Column GenerateColumn()
        {
            // ProfiledColumn keeps a reference to this profile, so the grid column can reach the
            // profile's settings and filters later.
            ProfiledColumn dgColumn = new ProfiledColumn();

            dgColumn.FieldName = this.ColumnAlias;
            dgColumn.AllowSort = this.AllowSort;
            dgColumn.Title = this.DisplayName;
            dgColumn.ColumnProfile = this;
            dgColumn.ShowInColumnChooser = this.CanHide;
            // Templates are only copied when set, so a column without them keeps the grid's
            // default templates.
            if (this.CellTemplate != null)
            {
                dgColumn.CellContentTemplate = this.CellTemplate;
            }
            if (this.TitleTemplate != null)
            {
                dgColumn.TitleTemplate = this.TitleTemplate;
            }

            return dgColumn;
        }

        /// <summary>
        /// Two profiles are equal when both ColumnAlias and LogicalType match. ColumnAlias may be
        /// null (the parameterless constructor leaves it unset), and two null values match.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null argument or any non-profile object fails the cast and compares unequal;
            // display name, width and the other settings play no part.
            ColumnProfile cp = obj as ColumnProfile;
            if (cp == null)
                return false;
            else
                return string.Equals(this.ColumnAlias, cp.ColumnAlias) && this.LogicalType.Equals(cp.LogicalType);


        }


        /// <summary>
        /// Together with WidthType, written into ColumnSettings as an XmlColumnWidth.
        /// </summary>
        public double Width
        {
            get { return this.width; }
            set
            {
                if (value != this.width)
                {
                    this.OnPropertyChanging("Width");
                    this.width = value;
                    this.OnPropertyChanged("Width");
                }
            }
        }

        public ColumnWidthUnitType WidthType
        {
            get { return this.widthType; }
            set
            {
                if (value != this.widthType)
                {
                    this.OnPropertyChanging("WidthType");
                    this.widthType = value;
                    this.OnPropertyChanged("WidthType");
                }
            }
        }

        public bool Visibility
        {
            get { return this.visibility; }
            set
            {
                if (value != this.visibility)
                {
                    this.OnPropertyChanging("Visibility");
                    this.visibility = value;
                    OnPropertyChanged("Visibility");
                }
            }
        }

        public ColumnSettings GenerateColumnSettings()
        {
            ColumnSettings cs = new ColumnSettings();
            // The settings key is the alias behind a slash: alias "Amount" gives "/Amount", and a
            // null alias gives "/".
            cs.SettingsKey = String.Format("/{0}", this.ColumnAlias);
            cs.Visible = this.Visibility;
            // Width value and unit type travel together so the grid can read 150 as pixels, stars
            // or another unit.
            cs.Width = new XmlColumnWidth() { Value = this.Width, UnitType = this.WidthType};
            return cs;
        }
        #endregion

        #endregion

        #region internal methods

        /// <summary>
        /// Raised before the field changes, so handlers still read the old value from the profile.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        protected virtual void OnPropertyChanged(string property)
        {
            // Only LogicalType has extra work; every other property name falls straight through to
            // the event.
            switch (property)
            {
                case ("LogicalType"):
                    OnLogicalTypeChanged();
                    break;
            }

            // Subclasses overriding this should keep the hook-then-event order so listeners see
            // any state the hook updates.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
