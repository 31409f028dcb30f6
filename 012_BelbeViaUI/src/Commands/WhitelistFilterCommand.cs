/*
 * Lets a grid view model turn a whitelist filter on or off for memory sections or devices. The
 * constructor fixes the filter kind and the on/off flag. CanExecute rejects any view model that is
 * not a VirtualizedGridViewModel. ExecuteCommand casts again and passes FilterType and ApplyFilter
 * to UpdateWhiteListFilters.
 */
using BelbeVia.UI.ViewModel;

namespace BelbeVia.UI.Commands
{
    public class WhitelistFilterCommand : UserViewModelCommand
    {
        WhitelistFilterAuditType filterType;
        bool applyFilter;

        public WhitelistFilterCommand(UserViewModel viewModel, WhitelistFilterAuditType auditType, bool filtered)
            : base(viewModel)
        {
            AllowsCancel = false;
            FilterType = auditType;
            IsManaged = true;
            IsSilent = true;
            RunAsynchronously = true;
            ApplyFilter = filtered;
        }

        public WhitelistFilterAuditType FilterType
        {
            get { return filterType; }
            set
            {
                if (value != filterType)
                {
                    OnPropertyChanging("FilterType");
                    filterType = value;
                    OnPropertyChanged("FilterType");
                }
            }
        }

        public bool ApplyFilter
        {
            get { return applyFilter; }
            set
            {
                if (value != applyFilter)
                {
                    OnPropertyChanging("ApplyFilter");
                    applyFilter = value;
                    OnPropertyChanged("ApplyFilter");
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Only a VirtualizedGridViewModel has UpdateWhiteListFilters, so the command is
            // disabled for any other view model.
            if ((this.ViewModel as VirtualizedGridViewModel) == null)
            {
                return false;
            }
            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommand(object parameter)
        {
            VirtualizedGridViewModel viewModel = this.ViewModel as VirtualizedGridViewModel;
            // The check is repeated so that a call which skips CanExecute returns quietly instead
            // of failing on a null reference.
            if (viewModel == null)
            {
                return;
            }
            // Only MemorySections and Devices are forwarded; any other audit type reaches the
            // default branch and the command changes nothing.
            switch (FilterType)
            {
                case WhitelistFilterAuditType.MemorySections:
                    viewModel.UpdateWhiteListFilters(WhitelistFilterAuditType.MemorySections, ApplyFilter);
                    break;
                case WhitelistFilterAuditType.Devices:
                    viewModel.UpdateWhiteListFilters(WhitelistFilterAuditType.Devices, ApplyFilter);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Left empty; there is no follow-up work once ExecuteCommand has run.
        /// </summary>
        protected override void ExecuteCommandCompleted()
        {
        }
    }
}
