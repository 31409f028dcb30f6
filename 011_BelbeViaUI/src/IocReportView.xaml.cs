/*
 * Hosts a Gecko web browser that shows the page at ReportURL. The constructor initializes XPCOM
 * from the XulRunner folder before building the XAML content, which includes the browser. When the
 * URL changes, the view navigates at once if the browser's window handle exists; otherwise it
 * waits for HandleCreated, which navigates to the URL current at that moment. When the model is an
 * IocReportNodeViewModel, the view subscribes to its BrowserOccludedChanging event.
 */
using System.Windows;
using System.Windows.Controls;
using BelbeVia.UI.ViewModel;
using System;
using Skybound.Gecko;
using ElleRia.Utils;
using System.Windows.Media;
namespace BelbeVia.UI
{
  /// <summary>
  /// A view for an IocReportNodeViewModel.
  /// </summary>
  public partial class IocReportView : UserView
  {
        #region Dependency Properties

      public static readonly DependencyProperty ReportURLProperty = DependencyProperty.Register("ReportURL", typeof(string),
    typeof(IocReportView),
    new UIPropertyMetadata(null, ReportURLChanged));

      public string ReportURL {
        get { return ((string)GetValue(ReportURLProperty)); }
        set { SetValue(ReportURLProperty, value); }
      }

      /// <summary>
      /// Static change callback that forwards to the virtual instance method, so subclasses can
      /// override how the view reacts.
      /// </summary>
      protected static void ReportURLChanged(DependencyObject sender,
    DependencyPropertyChangedEventArgs args) {
        IocReportView control = ((IocReportView)sender);
        control.ReportURLChanged(args);
      }

      protected virtual void ReportURLChanged(DependencyPropertyChangedEventArgs args)
      {

        if (this.geckoWebBrowser.IsHandleCreated == true)
        {
            this.geckoWebBrowser.Navigate(this.ReportURL);
        }
        else
        {
            this.geckoWebBrowser.HandleCreated += this.geckoWebBrowser_HandleCreated; 
        }
        
      }

      private void geckoWebBrowser_HandleCreated(object sender, EventArgs e)
      {
        // Unsubscribing first makes the handler run once per subscription; reading ReportURL here
        // picks up the latest value even if it changed several times before the handle appeared.
        this.geckoWebBrowser.HandleCreated -= this.geckoWebBrowser_HandleCreated;
        this.geckoWebBrowser.Navigate(this.ReportURL);
        // The default context menu is turned off at this point, after the native control exists.
        this.geckoWebBrowser.NoDefaultContextMenu = true;
    }
        #endregion

      #region Fields

      private DrawingGroup dg;

      #endregion Fields

      #region Constructors
      public IocReportView()
      {
          Xpcom.Initialize(PathUtils.MakeApplicationRelative(".\\XulRunner"));
          this.InitializeComponent();		
      }

      protected override void OnModelChanged()
      {
            base.OnModelChanged();
            var thismodel = this.Model as IocReportNodeViewModel;
            if (thismodel != null)
            {
          thismodel.BrowserOccludedChanging += thismodel_BrowserOccludedChanging;
            }

      }

      void thismodel_BrowserOccludedChanging(object sender, EventArgs e)
      {
      }

      #endregion Constructors

      #region Methods

        private void iocReportView_Loaded(object sender, RoutedEventArgs e)
        {

        }

      #endregion Methods


    }
}
