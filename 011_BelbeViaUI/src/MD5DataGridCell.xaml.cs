/*
 * A cell for an Xceed DataGrid that shows the row value named by MD5Field in a
 * SearchableTextControl. Setting MD5Field runs the static callback, which forwards to the instance
 * method. That method finds md5Text in the content control's template and binds its Text to the
 * enclosing DataRow's DataContext, indexed by the field name. If the element cannot be found yet,
 * the change is dropped.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CSWPFSearchAndHighlightTextBlockControl;
using Xceed.Wpf.DataGrid;

namespace BelbeVia.UI
{
    public partial class MD5DataGridCell
    {
        #region Constructors

        public MD5DataGridCell()
        {
            InitializeComponent();
        }
        #endregion
        
        #region Public Properties

        #region MD5 Field

        /// <summary>
        /// The change callback is what creates the binding, so while MD5Field stays at its null
        /// default the inner control stays unbound.
        /// </summary>
        public static readonly DependencyProperty MD5FieldProperty = DependencyProperty.Register(
            "MD5Field",
            typeof (string),
            typeof (MD5DataGridCell),
            new UIPropertyMetadata(null, MD5FieldChanged));

        public string MD5Field
        {
            get { return (string) GetValue(MD5FieldProperty); }
            set { SetValue(MD5FieldProperty, value); }
        }

        #endregion

        #region Controls

        /// <summary>
        /// ApplyTemplate runs first so the template's elements exist before FindName looks for
        /// md5Text. Returns null if contentControl or its template is missing, or if the element is
        /// not a SearchableTextControl.
        /// </summary>
        private SearchableTextControl GetMD5TextControl()
        {
            SearchableTextControl mdcontrol = null;
            if(contentControl != null && contentControl.ContentTemplate != null)
            {
                contentControl.ApplyTemplate();
                mdcontrol =
                    contentControl.ContentTemplate.FindName("md5Text", contentControl) as SearchableTextControl;
            }

            return mdcontrol;
        }

        #endregion

        #endregion

        #region MD5FieldChanged

        protected static void MD5FieldChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MD5DataGridCell control = (MD5DataGridCell) sender;
            control.MD5FieldChanged(args);
        }

        protected virtual void MD5FieldChanged(DependencyPropertyChangedEventArgs args)
        {
            SearchableTextControl mdcontrol = GetMD5TextControl();
            if (mdcontrol == null)
                return;

            // For example, MD5Field "Md5" gives the path DataContext[Md5], which reads the row
            // item's indexer with that key. AncestorLevel 1 selects the nearest enclosing DataRow.
            Binding binding = new Binding(string.Format("DataContext[{0}]", MD5Field));
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataRow), 1);
            mdcontrol.SetBinding(SearchableTextControl.TextProperty, binding);
        }

        #endregion

    }
}
