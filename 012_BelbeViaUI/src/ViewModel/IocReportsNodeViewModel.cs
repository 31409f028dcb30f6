/*
 * Navigation node for IOC reports that keeps HasReports in step with whether it has any children
 * and lazily supplies a command to run a new IOC report. It subscribes to CollectionChanged on
 * each Children collection when one is attached and unsubscribes when it is about to change, so
 * later adds and removes also recompute the flag.
 */
using BelbeVia.UI.ViewModel.Commands;
using System.Collections.Specialized;

namespace BelbeVia.UI.ViewModel
{
    public class IocReportsNodeViewModel : NavigationNodeViewModel
    {
        private bool hasReports;
        private RunIOCReportViewModelCommand newIocReportCommand;

        public IocReportsNodeViewModel()
        {
            SupportsLoadConfigurationRequesting = true;
        }

        /// <summary>
        /// Subscribes first, then recomputes HasReports so the flag matches the new collection
        /// before any change event fires.
        /// </summary>
        protected override void OnChildrenChanged()
        {
            base.OnChildrenChanged();

            if (Children != null)
            {
                Children.CollectionChanged += new NotifyCollectionChangedEventHandler(Children_CollectionChanged);
            }

            CheckHasReports();
        }

        /// <summary>
        /// A freshly created delegate still removes the earlier subscription because delegates
        /// compare by target and method.
        /// </summary>
        protected override void OnChildrenChanging()
        {
            if (Children != null)
            {
                Children.CollectionChanged -= new NotifyCollectionChangedEventHandler(Children_CollectionChanged);
            }

            base.OnChildrenChanging();
        }

        void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckHasReports();
        }

        public bool HasReports
        {
            get
            {
                return hasReports;
            }
            set
            {
                if (value != hasReports)
                {
                    OnPropertyChanging("HasReports");
                    hasReports = value;
                    OnPropertyChanged("HasReports");
                }
            }
        }

        private void CheckHasReports()
        {
            // False when Children is null or empty; a collection with one child gives true, and
            // the setter raises notifications only when the value flips.
            this.HasReports = Children != null && Children.Count > 0;
        }

        public RunIOCReportViewModelCommand NewIocReportCommand
        {
            get
            {
                // Created on first access and reused afterwards, with this node passed to the
                // command.
                if (newIocReportCommand == null)
                {
                    newIocReportCommand = new RunIOCReportViewModelCommand(this);
                }
                return newIocReportCommand;
            }
        }
    }
}
