/*
 * Carries, to handlers, the audit type whose cache was invalidated.
 */
using System;

using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    public class CacheInvalidatedEventArgs : EventArgs
    {
        public AuditType AuditType { get; set; }
        public CacheInvalidatedEventArgs(AuditType auditType)
        {
            this.AuditType = auditType;
        }

    }
}
