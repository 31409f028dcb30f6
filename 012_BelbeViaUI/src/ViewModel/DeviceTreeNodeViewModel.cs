/*
 * A grid node for the Devices audit type that pairs the grid with a device details view model. It
 * keeps that details model pointed at the row the user selects. InitializeContent creates the
 * details model after the base setup. OnSelectedItemChanged reads the ID column of the selected
 * row and passes it on as DeviceTreeId.
 */
using System;
using System.Data;

using log4net;

namespace BelbeVia.UI.ViewModel
{
    public class DeviceTreeNodeViewModel : GridNodeViewModel
    {
        private DeviceFullDetailsViewModel deviceTreeDetailsViewModel;

        public DeviceTreeNodeViewModel(AuditTypeContext context)
            : base(AuditType.Devices, context)
        { }

        protected override void InitializeContent()
        {
            // The base setup runs first; until the details model exists, OnSelectedItemChanged
            // returns at its null check.
            base.InitializeContent();
            this.DeviceTreeDetailsViewModel = new DeviceFullDetailsViewModel();
        }

        public DeviceFullDetailsViewModel DeviceTreeDetailsViewModel
        {
            get { return deviceTreeDetailsViewModel; }
            set
            {
                if (value != deviceTreeDetailsViewModel)
                {
                    OnPropertyChanging("DeviceTreeDetailsViewModel");
                    deviceTreeDetailsViewModel = value;
                    OnPropertyChanged("DeviceTreeDetailsViewModel");
                }
            }
        } // DeviceTreeDetailsViewModel

        protected override void OnSelectedItemChanged(object sender, EventArgs e)
        {
            if (this.DeviceTreeDetailsViewModel == null)
            {
                return;
            }

            // The selection is read as a DataRowView; a null selection or any other item type
            // leaves the details unchanged.
            DataRowView currentItem = this.VirtualizedGridViewModel.SelectedItem as DataRowView;

            if (currentItem == null)
            {
                return;
            }

            // The as cast gives null when the column holds DBNull or a value not boxed as long,
            // such as an int; the previously shown device then stays displayed.
            long? deviceId = currentItem["ID"] as long?;

            if (deviceId.HasValue)
            {
                this.DeviceTreeDetailsViewModel.DeviceTreeId = deviceId;
            }
        } // OnSelectedItemChanged

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    } // class DeviceTreeNodeViewModel
} // namespace BelbeVia.UI.ViewModel
