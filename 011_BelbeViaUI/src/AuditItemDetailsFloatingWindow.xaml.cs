namespace BelbeVia.UI
{
    using System;
    using System.Windows;
    using BelbeVia.UI.ViewModel;

    /// <summary>
    /// Interaction logic for AuditItemDetailsFloatingWindow.xaml: one window shared by every grid,
    /// showing the details of the grid whose model it was given last.
    /// </summary>
    public partial class AuditItemDetailsFloatingWindow : Window
    {
        #region Fields

        private static AuditItemDetailsFloatingWindow sharedWindow;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditItemDetailsFloatingWindow"/> class.
        /// </summary>
        public AuditItemDetailsFloatingWindow()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The shared window. A closed window cannot be shown again, so a new one is made after
        /// the last one closed.
        /// </summary>
        public static AuditItemDetailsFloatingWindow SharedWindow
        {
            get
            {
                if (sharedWindow == null)
                {
                    sharedWindow = new AuditItemDetailsFloatingWindow();
                    sharedWindow.Closed += SharedWindow_Closed;
                }

                return sharedWindow;
            }
        }

        /// <summary>
        /// The grid model whose details are shown; it is the DataContext.
        /// </summary>
        public CachedVirtualizedGridViewModel Model
        {
            get { return this.DataContext as CachedVirtualizedGridViewModel; }
            set { this.DataContext = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A closed window is not shown again; the details of its grid return to their docked
        /// place.
        /// </summary>
        private static void SharedWindow_Closed(object sender, EventArgs e)
        {
            if (sharedWindow == sender)
            {
                sharedWindow = null;
            }
            AuditItemDetailsFloatingWindow window = sender as AuditItemDetailsFloatingWindow;
            if (window != null && window.Model != null)
            {
                window.Model.IsDocked = true;
            }
        }

        #endregion
    }
}
