/*
 * Extends the cached virtualized grid with optional exclusion of whitelisted rows. The constructor
 * subscribes to whitelist updates, seeds FilterByWhitelist from a bloom-filter engine's
 * HideByDefault, and builds an AND filter that keeps only rows whose IsMD5InWhitelist is not true
 * and whose MD5 is not null. GetFilters appends that filter to the base spec while
 * FilterByWhitelist is false. Changes to FilterByWhitelist or WhitelistFilter raise
 * OnFiltersChanged so the grid reloads.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace BelbeVia.UI.ViewModel
{
    public class WhitelistCachedVirtualizedGridViewModel : CachedVirtualizedGridViewModel
    {
        private bool filterByWhitelist;
        private IFilterSpec whitelistFilter;

        private bool showWhitelistFilterOptions = true;

        #region Constructors

        public WhitelistCachedVirtualizedGridViewModel()
            : base()
        {
            // The subscription happens only when both the manager and its whitelisting engine
            // exist; otherwise whitelist updates never refresh this grid.
            if (Manager != null && Manager.WhitelistingAnalysisEngine != null)
            {
                Manager.WhitelistingAnalysisEngine.WhitelistUpdated += WhitelistingAnalysisEngine_WhitelistUpdated;
            }

            // figure out if by default, we hide whitelisted items
            BloomFilterWhitelistingEngine engine = (Manager != null && Manager.WhitelistingAnalysisEngine != null) ? Manager.WhitelistingAnalysisEngine.Whitelist as BloomFilterWhitelistingEngine : null;
            if (engine != null)
            {
                // This is inverted: HideByDefault true sets FilterByWhitelist to false, which is
                // the state in which GetFilters adds the exclusion. Without a bloom-filter engine,
                // the field keeps its default of false, so exclusion applies.
                FilterByWhitelist = !engine.HideByDefault;
            }

            SupportsConfigurationRequesting = true;
            this.OpenConfigurationCommand.Page = OptionsPage.WhitelistPage;

            // setup our whitelist filter
            ComplexFilterSpec whitelistFilter =  new ComplexFilterSpec
            {
                FilterCondition = FilterCondition.AND
            };
            // Both conditions sit under AND, so a row passes only if its MD5 is not flagged as
            // whitelisted and it has an MD5 at all.
            whitelistFilter.Filters.Add(new SimpleFilterSpec
            {
                FilterField = "IsMD5InWhitelist",
                FilterOperator = FilterOperator.NotEqual,
                FilterValue = true
            });
            whitelistFilter.Filters.Add(new SimpleFilterSpec
            {
                FilterField = "MD5",
                FilterOperator = FilterOperator.NotNull
            });
            // Assigning through the property rather than the field raises the change notifications
            // and so OnFiltersChanged.
            this.WhitelistFilter = whitelistFilter;
        }

        #endregion

        #region Event Handlers

        private void WhitelistingAnalysisEngine_WhitelistUpdated(object sender, EventArgs e)
        {
            // refresh on changes to our whitelist
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.Refresh(); }));
        }

        #endregion

        

        #region Public Properties

        public override IFilterSpec GetFilters()
        {
            // The exclusion is added only when the base returns a ComplexFilterSpec; any other
            // spec is returned unchanged.
            IFilterSpec baseSpec = base.GetFilters();

            // if we have a complex filter spec and exclusion of the whitelist
            // is enabled, add our whitelist exclusion filter
            if ((baseSpec is ComplexFilterSpec) && (!this.FilterByWhitelist) && (this.WhitelistFilter != null))
            {
                (baseSpec as ComplexFilterSpec).Filters.Add(this.WhitelistFilter);
            }

            return baseSpec;
        }

        public bool FilterByWhitelist
        {
            get { return filterByWhitelist; }

            set
            {   
                // Notifications fire only on an actual change, so setting the same value does not
                // trigger a filter reload.
                if (value != filterByWhitelist)
                {
                    OnPropertyChanging("FilterByWhitelist");
                    filterByWhitelist = value;
                    OnPropertyChanged("FilterByWhitelist");

                }
            }
        }

        public bool ShowWhitelistFilterOptions
        {
            get { return showWhitelistFilterOptions; }

            set
            {
                if (value != showWhitelistFilterOptions)
                {
                    OnPropertyChanging("ShowWhitelistFilterOptions");
                    showWhitelistFilterOptions = value;
                    OnPropertyChanged("ShowWhitelistFilterOptions");

                    
                }
            }
        }

        public IFilterSpec WhitelistFilter
        {
            get { return whitelistFilter; }

            set
            {
                if (value != whitelistFilter)
                {
                    OnPropertyChanging("WhitelistFilter");
                    whitelistFilter = value;
                    OnPropertyChanged("WhitelistFilter");
                }
            }
        }

        /// <summary>
        /// Filter-affecting properties call OnFiltersChanged before the base notification runs;
        /// ShowWhitelistFilterOptions does not trigger a reload.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "FilterByWhitelist":
                case "WhitelistFilter":
                    {
                        this.OnFiltersChanged();
                        break;
                    }
            }

            base.OnPropertyChanged(property);
        }

        #endregion



    }
}
