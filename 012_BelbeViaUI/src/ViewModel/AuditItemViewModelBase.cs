/*
 * Holds the shared bindable state of an audit item: visibility flags, load flag, hash, row
 * identity, audit type, context, name, details template, and a page list. Each setter raises
 * changing and changed notifications only when the new value differs. The constructor calls the
 * virtual InitializeViewModel, which seeds Pages with the item itself and selects it.
 * OnPropertyChanged routes RowID and AuditType changes to virtual hooks for subclasses.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

using BelbeVia.Core;
using BelbeVia.Data;

using log4net;
using System.Windows;
using System.Data.SqlClient;

namespace BelbeVia.UI.ViewModel
{
    public abstract class AuditItemViewModelBase : UserViewModel, IAuditItemViewModel
    {
        #region IAuditItemViewModel Members

        #region AlwaysVisible DependencyProperty

        private bool alwaysVisible;
        public bool AlwaysVisible
        {
            get { return alwaysVisible; }
            set
            {
                if (value != alwaysVisible)
                {
                    OnPropertyChanging("AlwaysVisible");
                    alwaysVisible = value;
                    OnPropertyChanged("AlwaysVisible");
                }
            }
        }
        #endregion

        #region HideInDetails DependencyProperty

        private bool hideInDetails;
        public bool HideInDetails
        {
            get { return hideInDetails; }
            set
            {
                if (value != hideInDetails)
                {
                    OnPropertyChanging("HideInDetails");
                    hideInDetails = value;
                    OnPropertyChanged("HideInDetails");
                }
            }
        }
        #endregion

        #region HideInFullPage DependencyProperty

        private bool hideInFullPage;
        public bool HideInFullPage
        {
            get { return hideInFullPage; }
            set
            {
                if (value != hideInFullPage)
                {
                    OnPropertyChanging("HideInFullPage");
                    hideInFullPage = value;
                    OnPropertyChanged("HideInFullPage");
                }
            }
        }
        #endregion

        #endregion

        #region LoadInProgress DependencyProperty

        private bool loadInProgress;
        /// <summary>
        /// AuditItemViewModel's load command sets this while its query runs and clears it when the
        /// query ends.
        /// </summary>
        public bool LoadInProgress
        {
            get { return loadInProgress; }
            set
            {
                if (value != loadInProgress)
                {
                    OnPropertyChanging("LoadInProgress");
                    loadInProgress = value;
                    OnPropertyChanged("LoadInProgress");
                }
            }
        }
        #endregion        

        #region Hash DependencyProperty

        private string hash;
        /// <summary>
        /// Compared by string value, so a reload that yields the same hash text raises no
        /// notification.
        /// </summary>
        public string Hash
        {
            get { return hash; }
            set
            {
                if (value != hash)
                {
                    OnPropertyChanging("Hash");
                    hash = value;
                    OnPropertyChanged("Hash");
                }
            }
        }

        #endregion

        #region Pages DependencyProperty

        private ObservableCollection<IAuditItemViewModel> pages;
        /// <summary>
        /// The setter only sees a replaced collection. Adding or removing pages goes through the
        /// ObservableCollection's own change events.
        /// </summary>
        public ObservableCollection<IAuditItemViewModel> Pages
        {
            get { return pages; }
            set
            {
                if (value != pages)
                {
                    OnPropertyChanging("Pages");
                    pages = value;
                    OnPropertyChanged("Pages");
                }
            }
        }

        #endregion

        #region SelectedPage DependencyProperty

        private IAuditItemViewModel selectedPage;
        /// <summary>
        /// Starts as the item itself, set by InitializeViewModel.
        /// </summary>
        public IAuditItemViewModel SelectedPage
        {
            get { return selectedPage; }
            set
            {
                if (value != selectedPage)
                {
                    OnPropertyChanging("SelectedPage");
                    selectedPage = value;
                    OnPropertyChanged("SelectedPage");
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Calling the virtual method here makes a subclass override run before the subclass
        /// constructor body, when only its field initializers have run.
        /// </summary>
        public AuditItemViewModelBase()
            : base()
        {
            this.InitializeViewModel();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Pages is filled before SelectedPage is set, so the selected page is already in the list.
        /// Overrides must call this base method, as AuditItemViewModel does after subscribing to
        /// the engine.
        /// </summary>
        protected virtual void InitializeViewModel()
        {
            this.Pages = new ObservableCollection<IAuditItemViewModel>
                {
                    this
                };
            
            this.SelectedPage = this;
        }
        #endregion

        #region Name DependencyProperty

        /// <summary>
        /// Defaults to "Details" until set.
        /// </summary>
        private string name = "Details";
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

        #endregion

        #region Context DependencyProperty

        /// <summary>
        /// Starts as Unknown until set.
        /// </summary>
        private AuditTypeContext context = AuditTypeContext.Unknown;
        public AuditTypeContext Context
        {
            get { return context; }
            set
            {
                if (value != context)
                {
                    OnPropertyChanging("Context");
                    context = value;
                    OnPropertyChanged("Context");
                }
            }
        }
        #endregion

        #region AuditType DependencyProperty

        private AuditType auditType;
        public AuditType AuditType
        {
            get { return auditType; }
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
        /// Empty hook, called after each actual AuditType change.
        /// </summary>
        protected virtual void OnAuditTypeChanged()
        {
        }

        #endregion

        #region RowID DependencyProperty

        private Int64 rowID;
        /// <summary>
        /// Starts at 0. On a fresh item, assigning 0 changes nothing, so OnRowIDChanged does not
        /// run and no load starts.
        /// </summary>
        public Int64 RowID
        {
            get { return rowID; }
            set
            {
                if (value != rowID)
                {
                    OnPropertyChanging("RowID");
                    rowID = value;
                    OnPropertyChanged("RowID");
                }
            }
        }

        /// <summary>
        /// Empty hook, called after each actual RowID change; AuditItemViewModel starts its reload
        /// here.
        /// </summary>
        protected virtual void OnRowIDChanged()
        {
        }

        #endregion

        #region DetailsTemplate DependencyProperty

        private DataTemplate detailsTemplate;
        /// <summary>
        /// Compared by reference; setting the same template instance does nothing.
        /// </summary>
        public DataTemplate DetailsTemplate
        {
            get { return detailsTemplate; }
            set
            {
                if (value != detailsTemplate)
                {
                    OnPropertyChanging("DetailsTemplate");
                    detailsTemplate = value;
                    OnPropertyChanged("DetailsTemplate");
                }
            }
        }

        #endregion

        /// <summary>
        /// Hooks run before base raises the notification, so their effects are in place when
        /// listeners react. Subclass overrides call this one after handling their own cases.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "RowID":
                    this.OnRowIDChanged();
                    break;
                case "AuditType":
                    this.OnAuditTypeChanged();
                    break;
            }
            base.OnPropertyChanged(property);
        }
    }
}
