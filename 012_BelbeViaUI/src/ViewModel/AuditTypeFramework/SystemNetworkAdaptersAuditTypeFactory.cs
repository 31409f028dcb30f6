/*
 * Describes how network adapter audit records are shown: five columns, two of them dates and one a
 * MAC address, and a cached grid whose queries read directly from the SystemNetworkAdapters table.
 * Details and the tag menu are turned off for this grid.
 */
using BelbeVia.Core;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class SystemNetworkAdaptersAuditTypeFactory : AuditTypeFactoryBase
    {
        public SystemNetworkAdaptersAuditTypeFactory()
        {
            this.AuditType = AuditType.SystemNetworkAdapters;
        }

        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles returnProfiles = new ColumnProfiles(this.AuditType, auditContext);

            returnProfiles.AddColumn(new ColumnProfile("Adapter", "Adapter"));
            returnProfiles.AddColumn(new ColumnProfile("Description", "Description"));
            returnProfiles.AddColumn(new DateTimeColumnProfile("DHCPLeaseObtained", "DHCP Lease Obtained"));
            returnProfiles.AddColumn(new DateTimeColumnProfile("DHCLeaseExpires", "DHCP Lease Expires"));
            returnProfiles.AddColumn(new MACColumnProfile("MACAddress", "MAC Address"));
            return returnProfiles;
        }


        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            return new CachedVirtualizedGridViewModel()
            {
                IsDetailsEnabled = false,
                IsTagMenuEnabled = false,
                BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID FROM SystemNetworkAdapters master %WHERE CLAUSE% %SORT CLAUSE%;",
                PageQuery =
                    @"SELECT DISTINCT(c.rowid) as cachID, master.* FROM %CACHEDTABLENAME% c INNER JOIN SystemNetworkAdapters master ON master.ID = c.MasterID %PAGING CLAUSE%",
                ScrollToolTipBindingPath = "[Adapter]"
            };
        }
    }
}
