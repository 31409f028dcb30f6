/*
 * Code-behind for a DNS record details view whose hyperlink handler opens the clicked address
 * through Process.Start.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace BelbeVia.UI
{
    public partial class DnsRecordDetailsView
    {
        #region Construction

        public DnsRecordDetailsView()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Events that are not RequestNavigateEventArgs are ignored and stay unhandled. A
        /// navigation request has its absolute URI started and is then marked handled.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            RequestNavigateEventArgs args = e as RequestNavigateEventArgs;
            if (args == null)
                return;

            Process.Start(new ProcessStartInfo(args.Uri.AbsoluteUri));
            e.Handled = true;
        }

        #endregion

    }
}
