/*
 * Decides how DNS entry audit data is shown: which grid columns appear, what SQL loads the grid
 * and the details pane, and which rows are kept, all chosen by the AuditTypeContext the caller
 * passes. The constructor fixes the master table name, and both query builders put it into their
 * SQL with string.Format, joining each DNSEntries row to its DNSEntryRecordData rows on
 * DNSEntryID. Columns and filters switch on the same context values. Seven columns are shared by
 * every context, a record-type context adds its own fields, and the grid gets a primary filter on
 * RecordType for that type. A context that neither switch matches gets only the shared columns and
 * no filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using BelbeVia.Data;

using BelbeVia.UI.ViewModel;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Overrides three builders of AuditTypeFactoryBase and relies on the base's two-argument
    /// GetAdditionalDetailsViewModels for the extra detail pages.
    /// </summary>
    public class DNSEntryAuditTypeFactory : AuditTypeFactoryBase
    {
        public DNSEntryAuditTypeFactory()
        {
            // AuditType is read again by GetColumnProfiles, the Details page and the tag and
            // comment page, so every view built here carries the DNSEntries type.
            AuditType = AuditType.DNSEntries;
            // MasterTableName fills the {0} in every query below. The DNSEntryRecordData join is
            // written out in each query, so changing this name does not change the record-data
            // table.
            MasterTableName = "DNSEntries";

            // WPF pack URI path into the BelbeVia.UI assembly's resources, naming the XAML
            // resource dictionary of templates for this audit type.
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/DNSEntryAuditTypeTemplates.xaml";

            // Names Host as the TimeWrinkleDescriptionField; the grid's scroll tooltip further
            // down binds to the same Host key.
            TimeWrinkleDescriptionField = "Host";
        }

        /// <summary>
        /// Builds the grid columns in display order, with the shared columns first and any
        /// record-specific ones appended after Flags. For example, DNS_MX yields Tag, Record Name,
        /// a hidden Hostname, Record Type, Data Length, Time To Live, Flags, MXHost and Preference,
        /// nine columns in all.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            // A new collection is made on every call, so two grids built from this factory never
            // share one profile set.
            ColumnProfiles cols = new ColumnProfiles(AuditType, auditContext);

            // The Tag column comes first in every context, including Tagging and Default.
            cols.AddColumn(new TagColumnProfile("Tag"));

            cols.AddColumn(new ColumnProfile("RecordName", "Record Name"));
            // Hostname is added but starts hidden, so it belongs to the profile set in every
            // context without taking grid width until shown.
            cols.AddColumn(new ColumnProfile("Hostname", "Hostname") {  Visibility = false });
            cols.AddColumn(new ColumnProfile("RecordType", "Record Type"));
            // Typed profiles mark DataLength as a byte size and TimeToLive as a duration rather
            // than plain text.
            cols.AddColumn(new ByteSizeColumnProfile("DataLength", "Data Length"));
            cols.AddColumn(new DurationColumnProfile("TimeToLive", "Time To Live"));
            cols.AddColumn(new ColumnProfile("Flags", "Flags"));

            // Appends the fields of the record type named by the context. Contexts with no case
            // here keep just the seven shared columns; these include Tagging, Default, and the
            // filter-only types such as DNS_TEXT and DNS_OPT.
            switch (auditContext)
            {
                // A and AAAA each add a single address column through IPColumnProfile, under
                // different field names.
                case AuditTypeContext.DNS_A:
                    cols.AddColumn(new IPColumnProfile("IPv4Address", "IPv4 Address"));
                    break;
                case AuditTypeContext.DNS_AAAA:
                    cols.AddColumn(new IPColumnProfile("IPv6Address", "IPv6 Address"));
                    break;
                // AFSDB, MX and RT all add the same MXHost and Preference pair, so a change to one
                // of these three cases may also be wanted in the other two.
                case AuditTypeContext.DNS_AFSDB:
                    cols.AddColumn(new ColumnProfile("MXHost", "MXHost"));
                    cols.AddColumn(new ColumnProfile("Preference", "Preference"));
                    break;
                case AuditTypeContext.DNS_ATMA:
                    cols.AddColumn(new ColumnProfile("AddressType", "Address Type"));
                    break;
                // CNAME, DNAME, HINFO, MB, MD, MF, MG, MR, NS and PTR each add only the Host
                // column.
                case AuditTypeContext.DNS_CNAME:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_DNAME:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_DNSKEY:
                    // Profiles built with a single argument pass the field name and no header
                    // text, unlike most columns here.
                    cols.AddColumn(new ColumnProfile("Algorithm"));
                    cols.AddColumn(new ColumnProfile("Protocol"));
                    cols.AddColumn(new DurationColumnProfile("DefaultTimeToLive"));
                    break;
                case AuditTypeContext.DNS_DS:
                    // DS and KEY both begin with Algorithm. DS then adds digest and key-tag
                    // fields, while KEY adds Protocol and Key Flags.
                    cols.AddColumn(new ColumnProfile("Algorithm"));
                    cols.AddColumn(new ColumnProfile("DigestType", "Digest Type"));
                    cols.AddColumn(new ByteSizeColumnProfile("DigestLength", "Digest Length"));
                    cols.AddColumn(new ColumnProfile("KeyTag", "Key Tag"));
                    break;
                case AuditTypeContext.DNS_KEY:
                    cols.AddColumn(new ColumnProfile("Algorithm"));
                    cols.AddColumn(new ColumnProfile("Protocol"));
                    cols.AddColumn(new ColumnProfile("KeyFlags", "Key Flags"));
                    break;
                case AuditTypeContext.DNS_HINFO:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_MB:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_MD:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_MF:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_MG:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_MINFO:
                    // MINFO and RP add the same two mailbox columns.
                    cols.AddColumn(new ColumnProfile("MailboxName", "Mailbox"));
                    cols.AddColumn(new ColumnProfile("MailboxErrorsName", "Mailbox Errors"));
                    break;
                case AuditTypeContext.DNS_MR:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_MX:
                    cols.AddColumn(new ColumnProfile("MXHost", "MXHost"));
                    cols.AddColumn(new ColumnProfile("Preference", "Preference"));
                    break;
                case AuditTypeContext.DNS_NAPTR:
                    // The field RecordDataOrder is shown under the shorter header Order, so the
                    // field and header names differ here.
                    cols.AddColumn(new ColumnProfile("RecordDataOrder", "Order"));
                    cols.AddColumn(new ColumnProfile("Services"));
                    cols.AddColumn(new ColumnProfile("RegularExpression", "Regular Expression"));
                    cols.AddColumn(new ColumnProfile("Replacement"));
                    break;
                case AuditTypeContext.DNS_NS:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_NSEC:
                    cols.AddColumn(new ColumnProfile("NextHost", "Next Host"));
                    break;
                case AuditTypeContext.DNS_NXT:
                    cols.AddColumn(new ColumnProfile("NextHost", "Next Host"));
                    break;
                case AuditTypeContext.DNS_PTR:
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    break;
                case AuditTypeContext.DNS_RP:
                    cols.AddColumn(new ColumnProfile("MailboxName", "Mailbox"));
                    cols.AddColumn(new ColumnProfile("MailboxErrorsName", "Mailbox Errors"));
                    break;
                case AuditTypeContext.DNS_RRSIG:
                    // RRSIG adds only Algorithm. Its grid filter further down is the one case that
                    // matches two RecordType texts.
                    cols.AddColumn(new ColumnProfile("Algorithm", "Algorithm"));
                    break;
                case AuditTypeContext.DNS_RT:
                    cols.AddColumn(new ColumnProfile("MXHost", "MXHost"));
                    cols.AddColumn(new ColumnProfile("Preference", "Preference"));
                    break;
                case AuditTypeContext.DNS_SIG:
                    cols.AddColumn(new ColumnProfile("Algorithm", "Algorithm"));
                    cols.AddColumn(new ColumnProfile("Signer", "Signer"));
                    // DateTimeColumnProfile takes a third, slash-separated path besides the field
                    // name and header. Both SIG date columns use paths under DnsEntry/RecordData.
                    cols.AddColumn(new DateTimeColumnProfile("DateSigned", "Date Signed", "DnsEntry/RecordData/DateSigned"));
                    cols.AddColumn(new ColumnProfile("TypeCovered", "Type Covered"));
                    cols.AddColumn(new DurationColumnProfile("OriginalTimeToLive", "Original Time To Live"));
                    cols.AddColumn(new DateTimeColumnProfile("ExpirationDate", "Expiration Date", "DnsEntry/RecordData/ExpirationDate"));
                    cols.AddColumn(new ColumnProfile("KeyTag", "Key Tag"));

                    break;
                case AuditTypeContext.DNS_SOA:
                    cols.AddColumn(new ColumnProfile("PrimaryServerName", "Primary Server Name"));
                    cols.AddColumn(new ColumnProfile("AdministratorName", "Administrator Tag"));
                    cols.AddColumn(new ColumnProfile("SerialNumber", "Serial Number"));
                    cols.AddColumn(new ColumnProfile("Refresh", "Refresh"));
                    cols.AddColumn(new ColumnProfile("Retry", "Retry"));
                    cols.AddColumn(new ColumnProfile("Expire", "Expire"));
                    cols.AddColumn(new DurationColumnProfile("DefaultTimeToLive", "Default Time To Live"));
                    break;
                case AuditTypeContext.DNS_SRV:
                    cols.AddColumn(new ColumnProfile("TargetHost", "Target Host"));
                    cols.AddColumn(new ColumnProfile("Priority", "Priority"));
                    // Weight and Port use NumericColumnProfile, while Priority and Preference stay
                    // plain ColumnProfile.
                    cols.AddColumn(new NumericColumnProfile("Weight", "Weight"));
                    cols.AddColumn(new NumericColumnProfile("Port", "Port"));
                    cols.AddColumn(new ColumnProfile("Preference", "Preference"));
                    break;
                case AuditTypeContext.DNS_TKEY:
                    cols.AddColumn(new ColumnProfile("KeyName", "KeyName"));
                    cols.AddColumn(new ByteSizeColumnProfile("KeyLength", "Serial KeyLength"));
                    cols.AddColumn(new DateTimeColumnProfile("ExpirationDate", "Expiration Date", "DnsEntry/RecordData/ExpirationDate"));
                    cols.AddColumn(new DateTimeColumnProfile("CreationDate", "Creation Date", "DnsEntry/RecordData/CreationDate"));
                    cols.AddColumn(new ColumnProfile("Error", "Error"));
                    cols.AddColumn(new ColumnProfile("Mode", "Mode"));
                    break;
                case AuditTypeContext.DNS_TSIG:
                    // TSIG repeats the six TKEY columns, with Algorithm before them and
                    // SignatureLength, FudgeTime and OriginalXID after them.
                    cols.AddColumn(new ColumnProfile("Algorithm", "Algorithm"));
                    cols.AddColumn(new ColumnProfile("KeyName", "KeyName"));
                    cols.AddColumn(new ByteSizeColumnProfile("KeyLength", "Serial KeyLength"));
                    cols.AddColumn(new DateTimeColumnProfile("ExpirationDate", "Expiration Date", "DnsEntry/RecordData/ExpirationDate"));
                    cols.AddColumn(new DateTimeColumnProfile("CreationDate", "Creation Date", "DnsEntry/RecordData/CreationDate"));
                    cols.AddColumn(new ColumnProfile("Error", "Error"));
                    cols.AddColumn(new ColumnProfile("Mode", "Mode"));
                    cols.AddColumn(new ByteSizeColumnProfile("SignatureLength", "Signature Length"));
                    cols.AddColumn(new ColumnProfile("FudgeTime", "FudgeTime"));
                    cols.AddColumn(new ColumnProfile("OriginalXID", "Original XID"));

                    break;
                case AuditTypeContext.DNS_WINS:
                    cols.AddColumn(new ColumnProfile("MappingFlag", "Mapping Flag"));
                    cols.AddColumn(new DurationColumnProfile("LookupTimeout", "Lookup Timeout"));
                    cols.AddColumn(new DurationColumnProfile("CacheTimeout", "Cache Timeout"));
                    break;
                case AuditTypeContext.DNS_WINSR:
                    // WINSR adds Host ahead of the same three columns that WINS uses.
                    cols.AddColumn(new ColumnProfile("Host", "Host"));
                    cols.AddColumn(new ColumnProfile("MappingFlag", "Mapping Flag"));
                    cols.AddColumn(new DurationColumnProfile("LookupTimeout", "Lookup Timeout"));
                    cols.AddColumn(new DurationColumnProfile("CacheTimeout", "Cache Timeout"));
                    break;
                case AuditTypeContext.DNS_WKS:
                    // WKS reuses the IPv4Address field and IP profile that the A case uses.
                    cols.AddColumn(new IPColumnProfile("IPv4Address", "IPv4 Address"));
                    cols.AddColumn(new ColumnProfile("Bitmask", "Bitmask"));
                    cols.AddColumn(new ColumnProfile("Protocol", "Protocol"));
                    break;

            }

            // Returned even when the switch added nothing, so callers get at least the seven
            // shared columns.
            return cols;
        }

        /// <summary>
        /// Assembles the paged details view in a fixed order: a Details page that loads one master
        /// row with its record data, then any extra pages from the base, then the tag and comment
        /// page last. The context is used only for the extra pages.
        /// </summary>
        public override IAuditItemViewModel GetDetailsViewModel(AuditTypeContext auditContext)
        {
            PagedAuditItemViewModel vm = new PagedAuditItemViewModel();

            // LEFT OUTER JOIN lets an entry without record data still load, with its record
            // columns null. @RowID selects the single master ID whose details are being opened.
            vm.Pages.Add(new AuditItemViewModel
            {
                Name = "Details",
                UpdateQuery = string.Format(@"SELECT 
					master.*, record.*
					FROM {0} master
					LEFT OUTER JOIN DNSEntryRecordData record ON record.DNSEntryID = master.ID
					WHERE master.ID = @RowID", MasterTableName),
                AuditType = this.AuditType
            });

            // Calls the base's two-argument overload with true. Its result may be null, which the
            // check below handles by adding no extra pages.
            List<IAuditItemViewModel> addlVMs = GetAdditionalDetailsViewModels(auditContext, true);

            // When the result is null, the view has just two pages: Details and the tag and
            // comment page.
            if (addlVMs != null)
            {
                foreach (IAuditItemViewModel addlVM in addlVMs)
                {
                    vm.Pages.Add(addlVM);
                }
            }

            // Added after all other pages, so the tag and comment page is always last.
            vm.Pages.Add(new TagAndCommentAuditItemViewModel(this.AuditType));

            return vm;
        }


        /// <summary>
        /// Builds the grid model around two queries. BaseQuery collects the distinct master IDs
        /// that pass the filter and sort, and PageQuery reads one page of full rows back through
        /// the cached ID table. The percent-sign tokens pass through string.Format unchanged,
        /// because {0} is its only format item.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            CachedVirtualizedGridViewModel vmGrid = new CachedVirtualizedGridViewModel();

            // In the Tagging context the ID filter and constituent filtering are switched off.
            // Other contexts keep whatever values the new model starts with.
            if (auditContext == AuditTypeContext.Tagging)
            {
                vmGrid.IDFilterEnabled = false;
                vmGrid.ConstituentsFiltered = false;
            }

            // Details stay enabled in every context, Tagging included.
            vmGrid.IsDetailsEnabled = true;

            // The record and summary joins are LEFT OUTER, so entries lacking either still produce
            // an ID, while the WHERE and SORT clauses can still use those tables' columns.
            // DISTINCT keeps one MasterID per entry even when the record join repeats a master
            // row.
            vmGrid.BaseQuery = string.Format(@"SELECT DISTINCT(master.ID) as MasterID FROM {0} master LEFT OUTER JOIN DNSEntryRecordData record ON record.DNSEntryID = master.ID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %WHERE CLAUSE% %SORT CLAUSE%;", MasterTableName);

            // This join reads c.MasterID, so the cached table's column must keep the alias given
            // in BaseQuery. Renaming one without the other breaks every page load.
            vmGrid.PageQuery = string.Format(@"SELECT DISTINCT(c.rowid) as cachID, master.*, record.*, summary.* FROM %CACHEDTABLENAME% c INNER JOIN {0} master on master.ID = c.MasterID LEFT OUTER JOIN DNSEntryRecordData record ON record.DNSEntryID = master.ID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %PAGING CLAUSE%", MasterTableName);

            // Indexer-style binding path into each row, keyed by the column name Host.
            vmGrid.ScrollToolTipBindingPath = "[Host]";

            // Each record-type context narrows the grid to rows whose RecordType equals that
            // type's text. For DNS_MX, only rows with RecordType "MX" are kept. A context with no
            // case here, such as Default or Tagging, leaves PrimaryFilter unset by this method, so
            // no record-type filter applies.
            switch (auditContext)
            {
                case AuditTypeContext.DNS_A:
                    // Every simple filter in this switch uses the same shape, an Equal test on
                    // RecordType, and only FilterValue differs between cases.
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "A"
                    };
                    break;
                case AuditTypeContext.DNS_AAAA:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "AAAA"
                    };
                    break;
                case AuditTypeContext.DNS_PTR:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "PTR"
                    };
                    break;
                case AuditTypeContext.DNS_NS:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "NS"
                    };
                    break;
                case AuditTypeContext.DNS_CNAME:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "CNAME"
                    };
                    break;
                case AuditTypeContext.DNS_DNAME:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "DNAME"
                    };
                    break;
                case AuditTypeContext.DNS_MB:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "MB"
                    };
                    break;
                case AuditTypeContext.DNS_MD:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "MD"
                    };
                    break;
                case AuditTypeContext.DNS_MF:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "MF"
                    };
                    break;
                case AuditTypeContext.DNS_MG:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "MG"
                    };
                    break;
                case AuditTypeContext.DNS_MR:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "MR"
                    };
                    break;
                case AuditTypeContext.DNS_MX:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "MX"
                    };
                    break;
                case AuditTypeContext.DNS_AFSDB:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "AFSDB"
                    };
                    break;
                case AuditTypeContext.DNS_WINSR:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "WINSR"
                    };

                    break;
                case AuditTypeContext.DNS_WINS:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "WINS"
                    };
                    break;
                case AuditTypeContext.DNS_WKS:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "WKS"
                    };
                    break;
                case AuditTypeContext.DNS_SOA:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "SOA"
                    };
                    break;
                case AuditTypeContext.DNS_MINFO:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "MINFO"
                    };
                    break;
                case AuditTypeContext.DNS_RP:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "RP"
                    };
                    break;
                case AuditTypeContext.DNS_RT:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "RT"
                    };
                    break;
                case AuditTypeContext.DNS_HINFO:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "HINFO"
                    };
                    break;
                // ISDN, TEXT, X25, NULL, DHCID and OPT get a filter here but no cases in
                // GetColumnProfiles, so their grids show only the shared columns.
                case AuditTypeContext.DNS_ISDN:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "ISDN"
                    };
                    break;
                case AuditTypeContext.DNS_TEXT:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "TEXT"
                    };
                    break;
                case AuditTypeContext.DNS_X25:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "X25"
                    };
                    break;
                case AuditTypeContext.DNS_NULL:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "NULL"
                    };
                    break;
                case AuditTypeContext.DNS_DHCID:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "DHCID"
                    };
                    break;
                case AuditTypeContext.DNS_OPT:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "OPT"
                    };
                    break;
                case AuditTypeContext.DNS_KEY:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "KEY"
                    };

                    break;
                case AuditTypeContext.DNS_SIG:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "SIG"
                    };
                    break;
                case AuditTypeContext.DNS_RRSIG:
                    // RRSIG is the only context whose filter is a ComplexFilterSpec. Its two
                    // equality tests are joined by OR, so rows whose RecordType is either RRSIG or
                    // RSIG appear.
                    ComplexFilterSpec compositeFilter = new ComplexFilterSpec
                    {
                        FilterCondition = FilterCondition.OR
                    };
                    compositeFilter.Filters.Add(new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "RRSIG"
                    });
                    compositeFilter.Filters.Add(new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "RSIG"
                    });

                    // The composite filter is assigned only after both conditions are added to it.
                    vmGrid.PrimaryFilter = compositeFilter;
                    break;
                case AuditTypeContext.DNS_DS:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "DS"
                    };
                    break;
                case AuditTypeContext.DNS_DNSKEY:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "DNSKEY"
                    };
                    break;
                case AuditTypeContext.DNS_TSIG:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "TSIG"
                    };
                    break;
                case AuditTypeContext.DNS_TKEY:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "TKEY"
                    };
                    break;
                case AuditTypeContext.DNS_ATMA:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "ATMA"
                    };
                    break;
                case AuditTypeContext.DNS_NXT:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "NXT"
                    };
                    break;
                case AuditTypeContext.DNS_NSEC:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "NSEC"
                    };
                    break;
                case AuditTypeContext.DNS_SRV:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "SRV"
                    };
                    break;
                case AuditTypeContext.DNS_NAPTR:
                    vmGrid.PrimaryFilter = new SimpleFilterSpec
                    {
                        FilterField = "RecordType",
                        FilterOperator = FilterOperator.Equal,
                        FilterValue = "NAPTR"
                    };
                    break;
            }

            // Every context, matched or not, gets back the same two queries and the same tooltip
            // path. Only PrimaryFilter and the Tagging flags vary.
            return vmGrid;
        }
    }
}
