/*
 * Holds the alert details for one selected row. A change of row ID runs PopulateCommand
 * asynchronously. The command looks up the alert whose RawId equals AlertId, first in the
 * session's IocAlerts and then in its ExdAlerts. It then fills Alerts with every alert in both
 * lists that shares that alert's event id. A row change that arrives while a load is busy sets
 * populateRequested, and the ExecuteCompleted handler starts one more load with the latest
 * AlertId. Two OpenHXViewModelCommand instances open a browser at the session's appliance URI. One
 * targets an indicator page and the other an alert page for an alert picked from Alerts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Reflection;
using log4net;
using Xceed.Wpf.DataGrid;

//app includes
using BelbeVia.Core;
using BelbeVia.Data;
using System.Windows;


namespace BelbeVia.UI.ViewModel
{
    internal class AlertItemViewModel : AuditItemViewModelBase
    {
        /// <summary>
        /// Shared with the nested OpenHXViewModelCommand, which logs URI strings that cannot be
        /// turned into an absolute Uri.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AlertItemViewModel()
            : base()
        {
            AlwaysVisible = true;
            Name = "Alert";
        }

        private string alertId;
        /// <summary>
        /// RawId of the alert to show; PopulateCommand reads it when it runs, not when it is
        /// queued.
        /// </summary>
        public string AlertId
        {
            get
            {
                return alertId;
            }
            set
            {
                if (value != alertId)
                {
                    OnPropertyChanging("AlertId");
                    alertId = value;
                    OnPropertyChanged("AlertId");
                }
            }
        }

        private ObservableCollection<Alert> alerts;
        /// <summary>
        /// Replaced as a whole collection by PopulateCommand on every load. OpenHXViewModelCommand
        /// searches it for the alert named by its command parameter.
        /// </summary>
        public ObservableCollection<Alert> Alerts
        {
            get
            {
                return alerts;
            }
            set
            {
                if (value != alerts)
                {
                    OnPropertyChanging("Alerts");
                    alerts = value;
                    OnPropertyChanged("Alerts");
                }
            }
        }

        private Dictionary<string, string> details;
        public Dictionary<string, string> Details
        {
            get
            {
                return details;
            }
            set
            {
                if (value != details)
                {
                    OnPropertyChanging("Details");
                    details = value;
                    OnPropertyChanged("Details");
                }
            }
        }

        private string analysisDetails;
        public string AnalysisDetails
        {
            get
            {
                return analysisDetails;
            }
            set
            {
                if (value != analysisDetails)
                {
                    OnPropertyChanging("AnalysisDetails");
                    analysisDetails = value;
                    OnPropertyChanged("AnalysisDetails");
                }
            }
        }

        /// <summary>
        /// Every row change triggers a reload; UpdateContent decides whether it runs now or after
        /// the current load.
        /// </summary>
        protected override void OnRowIDChanged()
        {
            UpdateContent();
        }

        /// <summary>
        /// True when a reload was asked for while PopulateCommand could not execute; checked once
        /// that command completes.
        /// </summary>
        private bool populateRequested;

        /// <summary>
        /// A row change while a previous load is still running is loaded once that load completes.
        /// </summary>
        public void UpdateContent()
        {
            // The flag is cleared before executing, so the completion handler reloads only if
            // another request arrives during this run. For example, rows change from A to B to C
            // during A's load: the flag is set twice, and one reload runs afterwards with AlertId
            // C.
            if (PopulateCommand.CanExecute(null))
            {
                populateRequested = false;
                PopulateCommand.Execute(null);
            }
            else
            {
                populateRequested = true;
            }
        }

        /// <summary>
        /// Subscribed once in the PopulateCommand getter; repeats the load when a request was
        /// queued during the run that just finished.
        /// </summary>
        void populateCommand_ExecuteCompleted(object sender, EventArgs e)
        {
            if (populateRequested)
            {
                UpdateContent();
            }
        }

        #region PopulateViewModelCommand
        private PopulateViewModelCommand populateCommand;

        public PopulateViewModelCommand PopulateCommand
        {
            get
            {
                // Lazy creation ties the completion handler to the single command instance, so it
                // is attached only once.
                if (populateCommand == null)
                {
                    populateCommand = new PopulateViewModelCommand(this);
                    populateCommand.ExecuteCompleted += new EventHandler(populateCommand_ExecuteCompleted);
                }
                return populateCommand;
            }
        }

        public class PopulateViewModelCommand : UserViewModelCommand
        {
            public PopulateViewModelCommand(UserViewModel viewModel)
                : base(viewModel)
            {
                IsManaged = false;
                RunAsynchronously = true;
                IsSilent = true;
            }

            /// <summary>
            /// Refuses while the command or its worker is busy; UpdateContent relies on this false
            /// result to queue the request instead.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                if (IsBusy || Worker.IsBusy)
                {
                    return false;
                }

                return base.CanExecute(parameter);
            }

            protected override void ExecuteCommand(object parameter)
            {
                AlertItemViewModel viewModel = ViewModel as AlertItemViewModel;

                // A missing manager or session aborts the load with an exception before
                // LoadInProgress is touched.
                if ((viewModel.Manager == null) || (viewModel.Manager.CurrentSession == null))
                {
                    throw new ApplicationException("Manager not available");
                }

                Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    viewModel.LoadInProgress = true;
                }));

                // LoadInProgress is reset in finally, so the busy state clears even when the
                // lookup throws.
                try
                {
                    Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        // The first alert whose RawId matches wins. ExdAlerts is searched only
                        // when IocAlerts gave no match.
                        bool found = false;
                        Alert foundAlert = null;
                        if ((viewModel.Manager.CurrentSession.AuditInformation.IocAlerts != null) 
                        && (viewModel.Manager.CurrentSession.AuditInformation.IocAlerts.Count > 0))
                        {
                            foreach (Alert alert in viewModel.Manager.CurrentSession.AuditInformation.IocAlerts)
                            {
                                if (alert.RawId == viewModel.AlertId)
                                {
                                    foundAlert = alert;
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (!found 
                        && (viewModel.Manager.CurrentSession.AuditInformation.ExdAlerts != null) 
                        && (viewModel.Manager.CurrentSession.AuditInformation.ExdAlerts.Count > 0))
                        {
                            foreach (Alert alert in viewModel.Manager.CurrentSession.AuditInformation.ExdAlerts)
                            {
                                if (alert.RawId == viewModel.AlertId)
                                {
                                    foundAlert = alert;
                                    break;
                                }
                            }
                        }

                        // Stays empty when no alert matched or the matched alert has no event id;
                        // then no grouping takes place.
                        string eventId = string.Empty;
                        if (foundAlert != null)
                        {
                            eventId = foundAlert.GetEventId();
                        }

                        ObservableCollection<Alert> resultAlerts = new ObservableCollection<Alert>();

                        // Gathers every alert from both lists with the same event id, IocAlerts
                        // first, including the matched alert itself. Example: the matched alert
                        // has event id E, two IocAlerts and one ExdAlert carry E, so Alerts gets
                        // those three in that order.
                        if (!string.IsNullOrEmpty(eventId))
                        {
                            if (viewModel.Manager.CurrentSession.AuditInformation.IocAlerts != null)
                            {
                                foreach (Alert alert in viewModel.Manager.CurrentSession.AuditInformation.IocAlerts)
                                {
                                    if (alert.GetEventId() == eventId)
                                    {
                                        resultAlerts.Add(alert);
                                    }
                                }
                            }

                            if (viewModel.Manager.CurrentSession.AuditInformation.ExdAlerts != null)
                            {
                                foreach (Alert alert in viewModel.Manager.CurrentSession.AuditInformation.ExdAlerts)
                                {
                                    if (alert.GetEventId() == eventId)
                                    {
                                        resultAlerts.Add(alert);
                                    }
                                }
                            }
                        }

                        // Always assigned, so a row with no matching alert ends with an empty
                        // Alerts collection rather than the previous row's alerts.
                        viewModel.Alerts = resultAlerts;

                        // When the matched alert has no event id, Alerts shows that single alert.
                        if (resultAlerts.Count == 0 && foundAlert != null)
                        {
                            viewModel.Alerts.Add(foundAlert);
                        }
                    }));
                }
                catch (Exception error)
                {
                    throw error;
                }
                finally
                {
                    Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        viewModel.LoadInProgress = false;
                    }));
                }
            }

            protected override void ExecuteCommandCompleted()
            {
            }
        }
        #endregion

        #region OpenHXViewModelCommand
        private OpenHXViewModelCommand viewAlertInHXCommand;

        /// <summary>
        /// Both commands share one class; the mode string given here picks which appliance page is
        /// opened.
        /// </summary>
        public OpenHXViewModelCommand ViewAlertInHXCommand
        {
            get
            {
                if (viewAlertInHXCommand == null)
                {
                    viewAlertInHXCommand = new OpenHXViewModelCommand(this, "AlertedOn");
                }
                return viewAlertInHXCommand;
            }
        }

        private OpenHXViewModelCommand viewIndicatorInHXCommand;

        public OpenHXViewModelCommand ViewIndicatorInHXCommand
        {
            get
            {
                if (viewIndicatorInHXCommand == null)
                {
                    viewIndicatorInHXCommand = new OpenHXViewModelCommand(this, "Indicator");
                }
                return viewIndicatorInHXCommand;
            }
        }

        /// <summary>
        /// ExecuteCommand records the parameter and picks CurrentAlert from the view model's Alerts
        /// by RawId. ExecuteCommandCompleted then builds the page address from the appliance URI
        /// and opens it with Process.Start.
        /// </summary>
        public class OpenHXViewModelCommand : UserViewModelCommand
        {
            private string mode;
            private Alert currentAlert;

            public OpenHXViewModelCommand(UserViewModel viewModel, string mode) : base(viewModel)
            {
                IsManaged = false;
                RunAsynchronously = true;
                IsSilent = true;

                Mode = mode;
            }
        
        	public string Mode
        	{
        		get
        		{
        			return mode;
        		}
        		set
        		{
        			if (value != mode)
        			{
        				OnPropertyChanging("Mode");
        				mode = value;
        				OnPropertyChanged("Mode");
        			}
        		}
        	}
        	public Alert CurrentAlert
        	{
        		get
        		{
        			return currentAlert;
        		}
        		set
        		{
        			if (value != currentAlert)
        			{
        				OnPropertyChanging("CurrentAlert");
        				currentAlert = value;
        				OnPropertyChanged("CurrentAlert");
        			}
        		}
        	}

            /// <summary>
            /// Requires a non-empty string parameter and a non-empty appliance URI before anything
            /// else is checked. The mode checks look at CurrentAlert, which only ExecuteCommand
            /// sets. Before the first run CurrentAlert is null, so only the parameter, URI and base
            /// checks apply. Afterwards they test the last alert chosen. Modes other than the two
            /// named strings skip the mode checks.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                bool result = true;

                string baseuri = ((ViewModel.Manager == null) || (ViewModel.Manager.CurrentSession == null))
                    ? null
                    : ViewModel.Manager.CurrentSession.AuditInformation.ApplianceUri;
                string param = parameter as string;
                if (!string.IsNullOrEmpty(param) && !string.IsNullOrEmpty(baseuri))
                {
                    AlertItemViewModel viewModel = ViewModel as AlertItemViewModel;
                    if (viewModel != null && CurrentAlert != null)
                    {
                        if (Mode == "Indicator")
                        {
                            string indicator_id = string.Empty;
                            if (
                                !CurrentAlert.Keys.TryGetValue("indicator_id", out indicator_id))
                            {
                                result = false;
                            }
                        }
                        else if (Mode == "AlertedOn")
                        {
                            string alert_id = CurrentAlert.AgentId;
                            if (string.IsNullOrEmpty(alert_id))
                            {
                                result = false;
                            }
                        }

                    }
                    if (result)
                    {
                        result = base.CanExecute(parameter);
                    }
                }
                else
                {
                    result = false;
                }

                return result;
            }

            /// <summary>
            /// Last non-empty parameter passed to ExecuteCommand; ExecuteCommandCompleted opens
            /// nothing while it is empty.
            /// </summary>
            public string Param { get; set; }
            protected override void ExecuteCommand(object parameter)
            {
                string param = parameter as string;
                AlertItemViewModel viewModel = ViewModel as AlertItemViewModel;
                if (!string.IsNullOrEmpty(param) && viewModel != null)
                {
                    Param = param;

                    // There is no break, so when several alerts share the RawId the last one
                    // becomes CurrentAlert. When none match, the previous CurrentAlert is kept.
                    foreach (Alert alert in viewModel.Alerts)
                    {
                        if (alert.RawId == param)
                        {
                            CurrentAlert = alert;
                        }
                    }
                }
            }

            /// <summary>
            /// The address is the appliance URI, then "/hx/indicators/" or "/hx/alerts/", then the
            /// id. For example, base B with indicator_id 7 gives "B/hx/indicators/7". Text that
            /// does not parse as an absolute URI is logged and nothing is opened.
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
                AlertItemViewModel viewModel = ViewModel as AlertItemViewModel;
                if (viewModel != null && !string.IsNullOrEmpty(Param))
                {
                    string baseuri = ViewModel.Manager.CurrentSession.AuditInformation.ApplianceUri;
                    if (!string.IsNullOrEmpty(baseuri))
                    {
                        string uriString = string.Empty;

                        Uri uri = null;
                        if (Mode == "Indicator")
                        {
                            string indicator_id = string.Empty;
                            // With no indicator_id key on the alert, Indicator mode opens nothing
                            // and logs nothing.
                            if (
                                CurrentAlert.Keys.TryGetValue("indicator_id", out indicator_id))
                            {
                                uriString = baseuri + @"/hx/indicators/" + indicator_id;
                                if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
                                {
                                    System.Diagnostics.Process.Start(uri.AbsoluteUri);
                                }
                                else
                                {
                                    AlertItemViewModel.log.Error("Cannot create URI from string URL" + uriString);
                                }
                            }
                        }
                        else if (Mode == "AlertedOn")
                        {
                            // AlertedOn mode takes AgentId as the id in the alert page path.
                            string alert_id = CurrentAlert.AgentId;
                            uriString = baseuri + @"/hx/alerts/" + alert_id;
                            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
                            {
                                System.Diagnostics.Process.Start(uri.AbsoluteUri);
                            }
                            else
                            {
                                AlertItemViewModel.log.Error("Cannot create URI from string URL" + uriString);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
