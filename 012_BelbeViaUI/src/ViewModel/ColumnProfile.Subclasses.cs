/*
 * Defines ColumnProfile subclasses for specific kinds of column data. Most only set a LogicalType,
 * a DataType and a default Width in their two-argument constructor, and the one-argument form
 * reuses the column name as the display name. A few override export formatting. Hex values pass
 * through HexConverter before the base conversion, counts get digit grouping, and MD5 values
 * combine a whitelist flag with a hash read from another column of the same row. MD5ColumnProfile
 * also searches both of its columns and compares its extra alias in Equals. The file ends with a
 * string-keyed map of ColumnProfiles and a grid column that carries its profile.
 */
using System;
using System.Data;
using System.Text;
using Xceed.Wpf.DataGrid;
using System.Xml.Serialization;
using BelbeVia.Core;
using ElleRia.Converters;
using System.Windows;

namespace BelbeVia.UI.ViewModel
{
    public class HexColumnProfile : ColumnProfile
    {
        /// <summary>
        /// The parameterless constructor sets only DataType, leaving LogicalType and Width at
        /// whatever the base class gives.
        /// </summary>
        public HexColumnProfile()
        {
            DataType = typeof(long);
        }

        public HexColumnProfile(string column)
            : this(column, column)
        {
        }

        public HexColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.Hex;
            DataType = typeof(long);
            Width = 100.0;
        }

        /// <summary>
        /// The raw value is first turned into a string by HexConverter, with string as the target
        /// type and no parameter or culture. The base class then finishes the export conversion on
        /// that string.
        /// </summary>
        public override object ConvertValueToExportString(object value, object item)
        {
            var result = value;
            var conv = new HexConverter();
            result = conv.Convert(result, typeof(String), null, null);
            return base.ConvertValueToExportString(result, item); 
        }
    }

    public class NumericColumnProfile : ColumnProfile
    {
        public NumericColumnProfile()
        {
            DataType = typeof(long);
        }

        public NumericColumnProfile(string column)
            : this(column, column)
        {
        }

        public NumericColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.Numeric;
            DataType = typeof(long);
            Width = 65.0;
        }
        
        /// <summary>
        /// Skips the base conversion entirely. The "n0" format groups digits with the current
        /// culture's separator and shows no decimals, so 1234567 exports as "1,234,567" under an
        /// en-US culture. A null value formats as an empty string.
        /// </summary>
        public override object ConvertValueToExportString(object value, object item)
        {
            return String.Format("{0:n0}", value);
        }

    }

    public class MergesColumnProfile : ColumnProfile
    {
        public MergesColumnProfile()
        {
            DataType = typeof(long);
        }

        public MergesColumnProfile(string column)
            : this(column, column)
        {
        }

        public MergesColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.Numeric;
            DataType = typeof(long);
            Width = 65.0;
        }

        /// <summary>
        /// Formats exactly like NumericColumnProfile; only the class type differs.
        /// </summary>
        public override object ConvertValueToExportString(object value, object item)
        {
            return string.Format("{0:n0}", value);
        }
    }

    public class DurationColumnProfile : ColumnProfile
    {
        public DurationColumnProfile()
        {
            DataType = typeof(TimeSpan);
        }

        public DurationColumnProfile(string column)
            : this(column, column)
        {
        }

        public DurationColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.Duration;
            DataType = typeof(TimeSpan);
            Width = 70.0;
        }
    }
    
    public class MD5ColumnProfile : ColumnProfile
    {
        /// <summary>
        /// The hash column defaults to "MD5", even for profiles made with the parameterless
        /// constructor.
        /// </summary>
        private string m_MD5ColumnAlias = "MD5";
        public MD5ColumnProfile()
        {
        }
        public MD5ColumnProfile(string column, string displayname) : base(column, displayname)
        {
            LogicalType = LogicalType.MD5;
            DataType = typeof(string);
            Width = 60.0;
        }

        public MD5ColumnProfile(string column) : this(column, column)
        {
        }

        public string MD5ColumnAlias
        {
            get
            {
                return this.m_MD5ColumnAlias;
            }
            set
            {
                // Change notifications are raised only when the alias actually changes, and they
                // wrap the assignment.
                if (value != this.m_MD5ColumnAlias)
                {
                    base.OnPropertyChanging("MD5ColumnAlias");
                    this.m_MD5ColumnAlias = value;
                    base.OnPropertyChanged("MD5ColumnAlias");
                }
            }
        }

        /// <summary>
        /// Only a value whose text parses as a boolean is rewritten. If the item is a DataRowView,
        /// the hash is read from the MD5ColumnAlias column of that row. For example, "True" with a
        /// hash of "abc" exports as "[Whitelisted] abc". A non-boolean value, a null value or a
        /// non-row item is returned unchanged, and the base conversion is not used.
        /// </summary>
        public override object ConvertValueToExportString(object value, object item)
        {
            bool result;
            if (value != null && Boolean.TryParse(value.ToString(), out result))
            {
                var dataRowView = item as DataRowView;
                if (dataRowView != null)
                {
                    if (dataRowView[MD5ColumnAlias] != null)
                    {
                        return string.Format("[{0}] {1}", result ? "Whitelisted" : "Not Whitelisted",
                                             dataRowView[MD5ColumnAlias] as string);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Builds an OR of two Like filters, one on the hash column alias and one on this profile's
        /// own ColumnAlias. A find therefore matches rows where either column matches. The
        /// FilterValue is not set here.
        /// </summary>
        public override BelbeVia.IFilterSpec GetFindFilter()
        {
            var findFilter = new BelbeVia.ComplexFilterSpec
                                 {
                                     FilterCondition = FilterCondition.OR
                                 };
            findFilter.Filters.Add(new SimpleFilterSpec
            {
                FilterField = m_MD5ColumnAlias,
                FilterOperator = FilterOperator.Like
            });
            findFilter.Filters.Add(new SimpleFilterSpec
            {
                FilterField = ColumnAlias,
                FilterOperator = FilterOperator.Like
            });
            
            return findFilter;
        }

        /// <summary>
        /// Equality requires another MD5ColumnProfile, or a subclass of one, with the same
        /// MD5ColumnAlias and base equality. Null and other profile types compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var p = obj as MD5ColumnProfile;
            if (p == null)
                return false;

            return MD5ColumnAlias.Equals(p.MD5ColumnAlias) && base.Equals(p);
        }
    }

    public class SHA1ColumnProfile : ColumnProfile
    {
        public SHA1ColumnProfile()
        {
        }

        public SHA1ColumnProfile(string column) : this(column, column)
        {
        }

        public SHA1ColumnProfile(string column, string displayname) : base(column, displayname)
        {
            LogicalType = LogicalType.SHA1;
            DataType = typeof(string);
            Width = 60.0;
        }
    }

    public class SHA256ColumnProfile : ColumnProfile
    {
        public SHA256ColumnProfile()
        {
        }

        public SHA256ColumnProfile(string column) : this(column, column)
        {
        }

        public SHA256ColumnProfile(string column, string displayname) : base(column, displayname)
        {
            LogicalType = LogicalType.SHA256;
            DataType = typeof(string);
            Width = 100.0;
        }
    }

    public class PIDColumnProfile : ColumnProfile
    {
        public PIDColumnProfile()
        {
            DataType = typeof(long);
        }

        public PIDColumnProfile(string column)
            : this(column, column)
        {
        }

        public PIDColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.PID;
            DataType = typeof(long);
            Width = 40.0;
        }
    }

    public class SIDColumnProfile : ColumnProfile
    {
        public SIDColumnProfile()
        {
        }

        public SIDColumnProfile(string column)
            : this(column, column)
        {
        }

        public SIDColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.SID;
            DataType = typeof(string);
            Width = 60.0;
        }
    }

    public class FilePathColumnProfile : ColumnProfile
    {
        public FilePathColumnProfile()
        {
        }

        public FilePathColumnProfile(string column)
            : this(column, column)
        {
        }

        public FilePathColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.FilePath;
            DataType = typeof (string);
            Width = 350.0;
        }
    }

    public class URLColumnProfile : ColumnProfile
    {
        public URLColumnProfile()
        {
        }

        public URLColumnProfile(string column)
            : this(column, column)
        {
        }

        public URLColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.URL;
            DataType = typeof(string);
            Width = 300.0;
        }
    }

    public class RegistryPathColumnProfile : ColumnProfile
    {
        public RegistryPathColumnProfile()
        {
        }

        public RegistryPathColumnProfile(string column)
            : this(column, column)
        {
        }

        public RegistryPathColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.RegistryPath;
            DataType = typeof(string);
            Width = 350.0;
        }
    }

    public class UsernameColumnProfile : ColumnProfile
    {
        public UsernameColumnProfile()
        {
        }

        public UsernameColumnProfile(string column)
            : this(column, column)
        {
        }

        public UsernameColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.Username;
            DataType = typeof(string);
            Width = 175.0;
        }
    }

    public class IPColumnProfile : ColumnProfile
    {
        public IPColumnProfile()
        {
        }

        public IPColumnProfile(string column)
            : this(column, column)
        {
        }

        public IPColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.IP;
            DataType = typeof(string);
            Width = 100.0;
        }
    }

    public class PortColumnProfile : ColumnProfile
    {
        public PortColumnProfile()
        {
            DataType = typeof(long);
        }

        public PortColumnProfile(string column)
            : this(column, column)
        {
        }

        public PortColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.Port;
            DataType = typeof(long);
            Width = 40.0;
        }
    }

    public class MACColumnProfile : ColumnProfile
    {
        public MACColumnProfile()
        {
        }

        public MACColumnProfile(string column)
            : this(column, column)
        {
        }

        public MACColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.MAC;
            DataType = typeof(string);
            Width = 110.0;
        }
    }

    public class MRIBadgeColumnProfile : ColumnProfile
    {
        public MRIBadgeColumnProfile()
        {
            // Set here as well as in the two-argument constructor, because that constructor chains
            // to the base, not to this one.
            IsSearchable = false;
        }

        public MRIBadgeColumnProfile(string column)
            : this(column, column)
        {
        }

        public MRIBadgeColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            // Badge columns are excluded from search whichever constructor builds them.
            IsSearchable = false;
            LogicalType = LogicalType.MRIBadge;
            DataType = typeof(string);
            Width = 35.0;
        }
    }

    public class AlertColumnProfile : ColumnProfile
    {
        public AlertColumnProfile()
        {
            IsSearchable = false;
        }

        public AlertColumnProfile(string column)
            : this(column, column)
        {
        }

        public AlertColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            // Alert columns are likewise excluded from search for both constructors.
            IsSearchable = false;
            LogicalType = LogicalType.Alert;
            DataType = typeof (string);
            Width = 35.0;
        }
    }

    public class MRIScoreColumnProfile : ColumnProfile
    {
        public MRIScoreColumnProfile()
        {
        }

        public MRIScoreColumnProfile(string column)
            : this(column, column)
        {
        }

        public MRIScoreColumnProfile(string column, string displayname)
            : base(column, displayname)
        {
            LogicalType = LogicalType.MRIScore;
            DataType = typeof(string);
            Width = 65.0;
        }
    }

    /// <summary>
    /// Maps a string key to a ColumnProfiles set; it inherits all of its behaviour from
    /// XmlDictionary.
    /// </summary>
    public class ColumnProfilesMap : XmlDictionary<string, ColumnProfiles>
    {

    }

    /// <summary>
    /// An Xceed grid column that carries the ColumnProfile it was built from, so code holding the
    /// column can reach its profile.
    /// </summary>
    public class ProfiledColumn : Xceed.Wpf.DataGrid.Column
    {
        public ColumnProfile ColumnProfile { get; set; }
    }


}
