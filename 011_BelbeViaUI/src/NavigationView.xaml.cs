using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using BelbeVia.UI.ViewModel;
using BelbeVia.Data;
using System.Windows.Controls;
using System.Reflection;
using log4net;

namespace BelbeVia.UI
{
    /// <summary>
    /// Interaction logic for NavigationView.xaml
    /// </summary>
    public partial class NavigationView : UserView
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each node keeps one page, so returning to a node reuses its page rather than building a
        /// new view. Entries are never removed here.
        /// </summary>
        private Dictionary<INavigationNodeViewModel, Page> PageCache = new Dictionary<INavigationNodeViewModel, Page>();
                       
        /// <summary>
        /// Construct a new navigator view
        /// </summary>
        public NavigationView()
        {
            this.InitializeComponent();
            this.NavigatorFrame = this.contentFrame;
        }

        protected override void OnModelChanging()
        {
            base.OnModelChanging();
            NavigationViewModel nvm = this.Model as NavigationViewModel;
            if (nvm != null)
            {
                // Detach from the outgoing model so it no longer drives navigation in this view.
                nvm.SelectedItemChanged -= new EventHandler(navModel_SelectedItemChanged);
            }
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            NavigationViewModel nvm = this.Model as NavigationViewModel;
            if (nvm != null)
            {
                nvm.SelectedItemChanged += new EventHandler(navModel_SelectedItemChanged);

                // Navigate to whatever is already selected, since no change event fires for a
                // selection made before the handler was attached.
                this.navModel_SelectedItemChanged(null, null);

                //Remove any back history entries
                //This is what controls the back history when using 
                //a Frame or NavigationWindow
                while (this.contentFrame.NavigationService.CanGoBack)
                {
                    // Emptying the back stack stops Back from reaching pages of the previous
                    // model.
                    this.contentFrame.NavigationService.RemoveBackEntry();
                }                

                //If this is a history enabled case, find the root table node
                if ((nvm.Manager != null) &&
                    (nvm.Manager.CurrentSession != null) &&
                    (nvm.Manager.CurrentSession.AuditInformation != null) &&
                    (nvm.Manager.CurrentSession.AuditInformation.CollectionType == CollectionType.Historical) &&
                    (nvm.Manager.ShowOnStartUp) == false)
                {
                    // For a historical collection the Timeline node opens first; if no child has
                    // that exact name, nothing is selected here.
                    if ((nvm.RootNode != null) && 
                        (nvm.RootNode.HostRootNode != null) &&
                        (nvm.RootNode.HostRootNode.Children != null))
                    {
                        foreach (INavigationNodeViewModel node in nvm.RootNode.HostRootNode.Children)
                        {
                            if (!string.IsNullOrEmpty(node.DisplayName) && node.DisplayName.Equals("Timeline"))
                            {
                                node.IsSelected = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (nvm.RootNode != null)
                    {
                        // Selecting the root starts navigation through the selection change
                        // handler.
                        nvm.RootNode.IsSelected = true;                        
                    }
                }
            }            
        }
        
        /// <summary>
        /// The frame for navigating around in
        /// </summary>
        public Frame NavigatorFrame
        {
            get { return (Frame)GetValue(NavigatorFrameProperty); }
            set { SetValue(NavigatorFrameProperty, value); }
        }

        /// <summary>
        /// The dependency property for the navigator frame
        /// </summary>
        public static readonly DependencyProperty NavigatorFrameProperty =
            DependencyProperty.Register("NavigatorFrame", typeof(Frame), typeof(NavigationView), new UIPropertyMetadata(null));

        private void navModel_SelectedItemChanged(object sender, EventArgs e)
        {
            NavigationViewModel nvm = this.Model as NavigationViewModel;

            if (nvm == null) 
            { 
                return; 
            }
            
            INavigationNodeViewModel nodeToNavigateTo = nvm.SelectedItem;

            log.DebugFormat("NavigationView: Selected Item Changed to {0} (Selected={1})", nodeToNavigateTo, (nodeToNavigateTo!= null) ? nodeToNavigateTo.IsSelected : false);

            // Deselection raises the same event, so an unselected or null item must not navigate.
            if ((nodeToNavigateTo == null) || (!nodeToNavigateTo.IsSelected))
            {                
                return;
            }

            Page cachedPage;
            //Check out the frame and see if it's already set
            if ((this.contentFrame != null) && (this.contentFrame.Content != null))
            {
                cachedPage = this.contentFrame.Content as Page;
                                
                // Matching on DataContext finds the frame already showing this node; IsLoaded then
                // tells a direct repeat call apart from a page that must be shown again.
                if (cachedPage != null && cachedPage.DataContext == nodeToNavigateTo)
                {
                    //If an object was selected via the history but was already loaded from a drilldown,
                    //the frame would not display the history object.
                    //IsLoaded is also used to determine if the frame is already pointing at the page. This means we are responding
                    //to a direct call from the parent or sibling and do not need to do any additional processing.
                    if (cachedPage.IsLoaded)
                    {
                        return;
                    }
                }
            }

            Page cPage = null;
            // Cache lookup is by model identity, so the same view model always maps to the same
            // page.
            if (PageCache.ContainsKey(nodeToNavigateTo))
            {
                cPage = PageCache[nodeToNavigateTo];
            }
            else
            {
                NavigationNodeView nodeView = new NavigationNodeView();
                nodeView.DataContext = nodeToNavigateTo;

                cPage = new Page();
                cPage.DataContext = nodeToNavigateTo;
                cPage.Title = nodeToNavigateTo.DisplayName;
                cPage.Content = nodeView;

                this.PageCache.Add(nodeToNavigateTo, cPage);
            }

            // Navigating adds the previous page to the back history, which Back and Forward later
            // replay through contentFrame_Navigated.
            this.contentFrame.Navigate(cPage);
        }

        /// <summary>
        /// Have to do this in case the selection calls did not propagate for any reason
        /// This is also used to determine if we need to update the UI in response to the user
        /// navigating backwards and forwards through the history
        /// </summary>
        private void contentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            Page navPage = e.Content as Page;

            if (navPage == null) { return; }

            // A direct cast, so a page whose DataContext is another type would throw here.
            INavigationNodeViewModel item = (INavigationNodeViewModel)navPage.DataContext;

            if (item == null) { return; }

            log.DebugFormat("NavigationView: Navigated to {0} (Selected={1})", item, item.IsSelected);

            // Back and Forward navigation bypasses the tree, so the selection is synced to match
            // the shown page.
            if (!item.IsSelected)
            {
                item.IsSelected = true;
            }        
        }

        private void treeView_GotFocus(object sender, RoutedEventArgs e)
        {
            TreeView tv = sender as TreeView;

            if (tv == null) { return; }

            InvestigativeNodeViewModel item = tv.SelectedItem as InvestigativeNodeViewModel;

            if (item == null || item.BaseNode == null) { return; }

            //If they are synced, skip. The UI will update via binding, but we can't detect
            //the difference between a sync's case and the case when the user selected
            //a node via an external drilldown. So we have to check here and skip.
            if (item.IsSelected || item.BaseNode.IsSelected)
            {                
                return;
            }

            item.IsSelected = true;
        }

        #region IDispose Patern

        public override void Dispose()
        {
            NavigationViewModel nvm = this.Model as NavigationViewModel;
            if (nvm != null)
            {
                // Unsubscribe so the model does not keep this view alive through its event after
                // disposal.
                nvm.SelectedItemChanged -= new EventHandler(navModel_SelectedItemChanged);
            }

            base.Dispose();
        }

        #endregion IDispose Patern

    }
}
