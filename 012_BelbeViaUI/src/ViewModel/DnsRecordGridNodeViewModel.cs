/*
 * Whenever the grid's selected row changes, this node builds a details view model describing that
 * row's DNS record type. The override reads the selected DataRowView, takes its "RecordType"
 * column as a string, uses it as the key into the DnsRecordTypes description collection, and
 * assigns the wrapped result to DnsRecordDetails, whose setter raises change notifications.
 */
using System;
using System.Data;

namespace BelbeVia.UI.ViewModel {
    public class DnsRecordGridNodeViewModel : GridNodeViewModel {
        
        #region Fields

        private DnsRecordDetailsViewModel dnsRecordDetails;
        
        #endregion // Fields

        #region Construction 

        public DnsRecordGridNodeViewModel(AuditType virtualizedGridViewModelType, AuditTypeContext context)
            : base(virtualizedGridViewModelType, context) { 
        
        }

        #endregion // Construction

        #region Properties
        public DnsRecordDetailsViewModel DnsRecordDetails {
            get { return dnsRecordDetails; }
            set {
                // Notifications are raised only when a different reference is assigned, so
                // assigning the current instance again does nothing.
                if (value != dnsRecordDetails) {
                    OnPropertyChanging("DnsRecordDetails");
                    dnsRecordDetails = value;
                    OnPropertyChanged("DnsRecordDetails");
                }
            }
        }

        #endregion // Properties

        #region Event Handlers

        /// <summary>
        /// Shows the description of the selected DNS row's record type, the way the device tree
        /// follows the selected device (from Configuration/DnsRecordTypes.xml, by the stored name).
        /// </summary>
        protected override void OnSelectedItemChanged(object sender, EventArgs e) {
            DataRowView currentItem = this.VirtualizedGridViewModel.SelectedItem as DataRowView;
            // An empty selection, or an item that is not a DataRowView, keeps the previous details
            // rather than clearing them.
            if (currentItem == null) {
                return;
            }
            // A new details instance is built on every selection change, so the setter always
            // raises notifications, even when the record type is unchanged.
            this.DnsRecordDetails = new DnsRecordDetailsViewModel(DnsRecordTypes.GetDnsRecordTypes().DnsRecordTypeDescriptions[currentItem["RecordType"] as string]);
        }

        #endregion // Event Handlers
    }
}
