/*
 * A column profile for trust-status text with a compact mode. The mode is chosen at construction
 * and picks a 40-unit width instead of the full 200.
 */
namespace BelbeVia.UI.ViewModel
{
    public class TrustStatusColumnProfile : ColumnProfile
    {
        /// <summary>
        /// Sets nothing, so IsCompact is false and no width or logical type is assigned.
        /// </summary>
        public TrustStatusColumnProfile()
        {
        }

        /// <summary>
        /// A single name gives the full-width, non-compact form, with the name also used as the
        /// display name.
        /// </summary>
        public TrustStatusColumnProfile(string column)
            : this(column, column, false)
        {
        }

        public TrustStatusColumnProfile(string column, string displayname, bool compact)
            : base(column, displayname)
        {
            this.LogicalType = LogicalType.TrustStatus;
            this.DataType = typeof(string);
            this.IsCompact = compact;

            // The width is chosen only here; changing IsCompact later leaves Width as it was.
            if (this.IsCompact)
            {
                this.Width = 40;
            }
            else
            {
                this.Width = 200;
            }
        }

        private bool isCompact;
        public bool IsCompact
        {
            get { return this.isCompact; }
            set
            {
                if (value != this.isCompact)
                {
                    this.OnPropertyChanging("IsCompact");
                    this.isCompact = value;
                    this.OnPropertyChanged("IsCompact");
                }
            }
        }
    }
}
