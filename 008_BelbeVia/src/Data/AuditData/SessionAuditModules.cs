/*
 * Groups audit sessions by their Generator string, and each key holds every session added for that
 * generator.
 */
using System.Collections.Generic;

namespace BelbeVia.Data.AuditData
{
    public class SessionAuditModules : Dictionary<string, List<SessionAuditModule>>
    {
        #region Properties

        private List<SessionAuditModule> duplicateAudits = new List<SessionAuditModule>();

        public List<SessionAuditModule> DuplicateAudits
        {
            get { return duplicateAudits; }
            set { duplicateAudits = value; }
        }

        #endregion

        public void Add(SessionAuditModule session)
        {
            // The first session for a generator starts its list, and each later one is appended to
            // that list and also added to DuplicateAudits, so DuplicateAudits never holds the
            // first session of a group; a null Generator throws from the dictionary lookup.
            if (this.ContainsKey(session.Generator))
            {
                this[session.Generator].Add(session);

                this.DuplicateAudits.Add(session);
            }
            else
            {
                List<SessionAuditModule> sessionList = new List<SessionAuditModule>();
                sessionList.Add(session);

                this.Add(session.Generator, sessionList);
            }
        }
    }
}
