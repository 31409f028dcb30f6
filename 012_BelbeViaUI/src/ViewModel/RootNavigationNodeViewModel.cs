/*
 * Models the Home node at the top of the navigation tree. It holds the investigative, processes,
 * IOC reports, host and failed root nodes. The overridden OnPropertyChanging and OnPropertyChanged
 * route each node property's change to a pair of hooks. The Changing hook removes the old node
 * from Children while the field still holds it, and the Changed hook adds the new node, so
 * swapping a node keeps Children in step. Setting SystemDetails toggles ShowSystemInfo and works
 * out PrimaryIPAddress. The nested command finds the host's System Information child during
 * execution and selects it once execution completes.
 */
using log4net;
using BelbeVia.Core;
using BelbeVia.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using BelbeVia.UI.Commands;
namespace BelbeVia.UI.ViewModel
{
    public class RootNavigationNodeViewModel : NavigationNodeViewModel
    {
        /// <summary>
        /// The node found in ExecuteCommand is kept in the Node field and only selected in
        /// ExecuteCommandCompleted. The command runs synchronously and silently.
        /// </summary>
        public class ShowSystemInfoViewModelCommand : UserViewModelCommand
        {
            public ShowSystemInfoViewModelCommand(UserViewModel viewModel) : base (viewModel)
            {
                IsSilent = true;
                RunAsynchronously = false;
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter);
            }

            INavigationNodeViewModel Node = null;
            protected override void ExecuteCommand(object parameter)
            {
                // The lookup walks from the command's view model, taken as a navigation node, to
                // NavigationModel.RootNode.HostRootNode.Children. A null at any link ends the
                // command without a lookup.
                INavigationNodeViewModel node = ViewModel as INavigationNodeViewModel;
                if (node == null || node.NavigationModel == null || node.NavigationModel.RootNode == null || node.NavigationModel.RootNode.HostRootNode == null || node.NavigationModel.RootNode.HostRootNode.Children == null)
                    return;

                SortableObservableCollection<INavigationNodeViewModel> children = node.NavigationModel.RootNode.HostRootNode.Children;
                // FirstOrDefault yields null if no child is named exactly "System Information", so the display
                // name must match this literal.
                Node = children.FirstOrDefault(node2 => node2.DisplayName == "System Information");
            }

            protected override void ExecuteCommandCompleted()
            {
                if( Node != null)
                    Node.IsSelected = true;
            }
        }

        #region Fields
        /// <summary>
        /// These are the backing fields for the change-notifying properties. Every setter compares
        /// first, so assigning the current value raises no events and runs no hooks.
        /// </summary>
        bool showSystemInfo = false;
        AuditItemViewModel systemDetails;
        string primaryIPAddress;

        /// <summary>
        /// The logger is named after the declaring type.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        ShowSystemInfoViewModelCommand showSystemInfoCommand;

        #region Root Nodes
        INavigationNodeViewModel investigativeRootNode;
        INavigationNodeViewModel processesRootNode;
        bool hasProcessNodes = false;
        INavigationNodeViewModel iocReportsRootNode;
        INavigationNodeViewModel hostRootNode;
        INavigationNodeViewModel failedNode;
        bool hasFailedNodes = false;
        #endregion
        #endregion

        #region Constructors
        public RootNavigationNodeViewModel()
            : base()
        {
            // The Home node starts expanded.
            IsExpanded = true;
            DisplayName = "Home";
        }
        #endregion

        #region Properties

        public bool ShowSystemInfo
        {
            get
            {
                return showSystemInfo;
            }
            set
            {
                if (value != showSystemInfo)
                {
                    OnPropertyChanging("ShowSystemInfo");
                    showSystemInfo = value;
                    OnPropertyChanged("ShowSystemInfo");
                }
            }
        }

        public AuditItemViewModel SystemDetails
        {
            get
            {
                return systemDetails;
            }
            set
            {
                if (value != systemDetails)
                {
                    OnPropertyChanging("SystemDetails");
                    systemDetails = value;
                    OnPropertyChanged("SystemDetails");
                }
            }
        }

        protected virtual void OnSystemDetailsChanged()
        {
            // This runs after the SystemDetails field is assigned, and ShowSystemInfo follows
            // whether details exist. With null details the method returns early and
            // PrimaryIPAddress keeps whatever it held before.
            ShowSystemInfo = SystemDetails != null;
            if (SystemDetails == null)
                return;

            // The 'as' cast gives null for a missing or non-string value, and an empty result
            // sends control to the database fallback.
            this.PrimaryIPAddress = SystemDetails.RowInfo["PrimaryIPAddress"] as string;
            if (String.IsNullOrEmpty(this.PrimaryIPAddress))
            {
                // Without ORDER BY, the row taken is whichever the database returns first, so with
                // several adapter addresses this query does not fix which one is used.
                DataRow row = UserViewModel.ApplicationManager.Database.ExecuteQueryFirstRowOnly("SELECT * FROM NetworkAdapterIPAddresses");
                if (row != null)
                {
                    String ip = row["IPAddress"] as String;
                    String subnetMask = row["SubnetMask"] as String;

                    PrimaryIPAddress = String.Format("{0} ({1})", String.IsNullOrEmpty(ip) ? "0.0.0.0" : ip, String.IsNullOrEmpty(subnetMask) ? "0.0.0.0" : subnetMask);
                }
                else
                    PrimaryIPAddress = "[Not Available]";
            }
        }

        public string PrimaryIPAddress
        {
            get
            {
                return primaryIPAddress;
            }
            set
            {
                if (value != primaryIPAddress)
                {
                    OnPropertyChanging("PrimaryIPAddress");
                    primaryIPAddress = value;
                    OnPropertyChanged("PrimaryIPAddress");
                }
            }
        }

        public ShowSystemInfoViewModelCommand ShowSystemInfoCommand
        {
            get
            {
                if (showSystemInfoCommand == null)
                    showSystemInfoCommand = new ShowSystemInfoViewModelCommand(this);
                return showSystemInfoCommand;
            }
        }
        #endregion

        #region Node Properties
        public INavigationNodeViewModel InvestigativeRootNode
        {
            get { return investigativeRootNode; }
            set 
            {
                // The order of steps in the setter matters. OnPropertyChanging runs while the
                // field still holds the old node, so the Changing hook removes that node.
                // OnPropertyChanged runs after assignment, so the Changed hook sees the new node.
                if (value != investigativeRootNode)
                {
                    OnPropertyChanging("InvestigativeRootNode");
                    investigativeRootNode = value;
                    OnPropertyChanged("InvestigativeRootNode");
                }
            }
        }

        /// <summary>
        /// Both hooks are empty, so unlike the other root nodes, changing InvestigativeRootNode
        /// neither adds it to nor removes it from Children. A subclass can override them.
        /// </summary>
        public virtual void OnInvestigativeRootNodeChanging()
        {
        }

        public virtual void OnInvestigativeRootNodeChanged()
        {
        }

        public INavigationNodeViewModel ProcessesRootNode
        {
            get 
            {
                return processesRootNode;
            }
            set
            {
                if(value != processesRootNode)
                {
                    OnPropertyChanging("ProcessesRootNode");
                    processesRootNode = value;
                    OnPropertyChanged("ProcessesRootNode");
                }
            }
        }

        public bool HasProcessNodes
        {
            get
            {
                return hasProcessNodes;
            }
            set
            {
                if (value != hasProcessNodes)
                {
                    OnPropertyChanging("HasProcessNodes");
                    hasProcessNodes = value;
                    OnPropertyChanged("HasProcessNodes");
                }
            }
        }

        public virtual void OnProcessesRootNodeChanging()
        {
            // The Contains check makes removal a no-op when the old node was never added, as on
            // the first assignment from null.
            if (this.Children != null && this.Children.Contains(ProcessesRootNode))
                this.Children.Remove(ProcessesRootNode);
        }

        public virtual void OnProcessesRootNodeChanged()
        {
            // HasProcessNodes is computed only at assignment, so children added to the node later
            // do not update it. A node with 3 children gives true; a null node or one with 0
            // children gives false.
            HasProcessNodes = ProcessesRootNode != null && ProcessesRootNode.Children != null && ProcessesRootNode.Children.Count > 0;
            // The node is appended at the end of Children, so a replaced node moves after any
            // siblings that were added since.
            if(this.Children != null)
                this.Children.Add(ProcessesRootNode);
        }

        public INavigationNodeViewModel IocReportsRootNode
        {
            get
            {
                return iocReportsRootNode;
            }
            set
            {
                if (value != iocReportsRootNode)
                {
                    OnPropertyChanging("IocReportsRootNode");
                    iocReportsRootNode = value;
                    OnPropertyChanged("IocReportsRootNode");
                }
            }
        }

        public virtual void OnIocReportsRootNodeChanging()
        {
            if (this.Children != null && this.Children.Contains(IocReportsRootNode))
                this.Children.Remove(IocReportsRootNode);
        }

        public virtual void OnIocReportsRootNodeChanged()
        {
            if (this.Children != null)
                this.Children.Add(IocReportsRootNode);
        }

        public INavigationNodeViewModel HostRootNode
        {
            get
            {
                return hostRootNode;
            }
            set
            {
                if (value != hostRootNode)
                {
                    OnPropertyChanging("HostRootNode");
                    hostRootNode = value;
                    OnPropertyChanged("HostRootNode");
                }
            }
        }

        public virtual void OnHostRootNodeChanging()
        {
            if (this.Children != null && this.Children.Contains(HostRootNode))
                this.Children.Remove(HostRootNode);
        }

        public virtual void OnHostRootNodeChanged()
        {
            if (this.Children != null)
                this.Children.Add(HostRootNode);
        }

        public INavigationNodeViewModel FailedNode
        {
            get
            {
                return failedNode;
            }
            set
            {
                if (value != failedNode)
                {
                    OnPropertyChanging("FailedNode");
                    failedNode = value;
                    OnPropertyChanged("FailedNode");
                }
            }
        }

        public bool HasFailedNodes
        {
            get
            {
                return hasFailedNodes;
            }
            set
            {
                if (value != hasFailedNodes)
                {
                    OnPropertyChanging("HasFailedNodes");
                    hasFailedNodes = value;
                    OnPropertyChanged("HasFailedNodes");
                }
            }
        }

        public virtual void OnFailedNodeChanging()
        {
            if (this.Children != null && this.Children.Contains(FailedNode))
                this.Children.Remove(FailedNode);
        }

        public virtual void OnFailedNodeChanged()
        {
            // The same rule as HasProcessNodes applies: the flag is true only if the failed node
            // has at least one child when it is assigned.
            HasFailedNodes = FailedNode != null && FailedNode.Children != null && FailedNode.Children.Count > 0;
            if (this.Children != null)
                this.Children.Add(FailedNode);
        }
        #endregion

        #region Property Events
        protected override void OnPropertyChanging(string property)
        {
            // This dispatches to the matching Changing hook before the base method runs, so the
            // removal from Children happens first.
            switch (property)
            {
                case "InvestigativeRootNode":
                    OnInvestigativeRootNodeChanging();
                    break;
                case "ProcessesRootNode":
                    OnProcessesRootNodeChanging();
                    break;
                case "HostRootNode":
                    OnHostRootNodeChanging();
                    break;
                case "IocReportsRootNode":
                    OnIocReportsRootNodeChanging();
                    break;
                case "FailedNode":
                    OnFailedNodeChanging();
                    break;
            }
            base.OnPropertyChanging(property);
        }

        protected override void OnPropertyChanged(string property)
        {
            // These hooks run after the field is assigned. SystemDetails has only a Changed hook,
            // which refreshes ShowSystemInfo and PrimaryIPAddress.
            switch (property)
            {
                case "InvestigativeRootNode":
                    OnInvestigativeRootNodeChanged();
                    break;
                case "ProcessesRootNode":
                    OnProcessesRootNodeChanged();
                    break;
                case "HostRootNode":
                    OnHostRootNodeChanged();
                    break;
                case "IocReportsRootNode":
                    OnIocReportsRootNodeChanged();
                    break;
                case "FailedNode":
                    OnFailedNodeChanged();
                    break;
                case "SystemDetails":
                    OnSystemDetailsChanged();
                    break;
            }
            base.OnPropertyChanged(property);
        }
        #endregion
    }
}
