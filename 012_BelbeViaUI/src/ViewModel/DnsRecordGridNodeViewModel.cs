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
                // Reference comparison: assigning the same instance raises neither notification.
                if (value != dnsRecordDetails) {
                    // Changing fires before the field is updated, so its handlers still read the
                    // old details.
                    OnPropertyChanging("DnsRecordDetails");
                    dnsRecordDetails = value;
                    OnPropertyChanged("DnsRecordDetails");
                }
            }
        }

        #endregion // Properties
    }
}
