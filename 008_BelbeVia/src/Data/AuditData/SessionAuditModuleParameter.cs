/*
 * A named value for an audit module, and a list of such values that can be looked up by name.
 */
using System.Collections.Generic;

namespace BelbeVia.Data.AuditData
{
    public class SessionAuditModuleParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class SessionAuditModuleParameters : List<SessionAuditModuleParameter>
    {
        public SessionAuditModuleParameter this[string name]
        {
            get
            {
                // The first parameter whose Name matches exactly wins, and null comes back when
                // none matches.
                return this.Find(param => param.Name == name);
            }
        }
    }
}
