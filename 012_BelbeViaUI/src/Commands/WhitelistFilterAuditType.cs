/*
 * Names the two kinds of audit data the whitelist filter can target.
 */
using BelbeVia.Data;

namespace BelbeVia.UI.Commands
{
    public enum WhitelistFilterAuditType
    {
        MemorySections = 0,
        Devices = 1,
    }
}
