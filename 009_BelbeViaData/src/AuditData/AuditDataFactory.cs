/*
 * Creates the audit data objects callers work with. Each call returns a new instance; the
 * information methods build a fresh AuditDataInformation, fill it from a result location or a
 * database, and then return it.
 */
using BelbeVia.Data.FentaLio;

namespace BelbeVia.Data.AuditData
{
    public class AuditDataFactory : IAuditDataFactory
    {
        public IAuditDataLoader GetAuditDataLoader()
        {
            return new AuditDataLoader();
        }

        public virtual IAuditInformation GetAuditInformationFromAuditLocation(string location)
        {
            AuditDataInformation information = new AuditDataInformation();
            information.UpdateFromAuditResultLocation(location);

            return information;
        }

        /// <summary>
        /// Works like the one-argument form, but it also passes the memory, acquisition and session
        /// locations and the handling method through to the update call.
        /// </summary>
        public virtual IAuditInformation GetAuditInformationFromAuditLocation(string location, string memoryLocation, string acquisitionLocation, string sessionLocation, SourceAuditHandlingMethod auditHandling)
        {
            AuditDataInformation information = new AuditDataInformation();
            information.UpdateFromAuditResultLocation(location, memoryLocation, acquisitionLocation, sessionLocation, auditHandling);

            return information;
        }

        public virtual IAuditInformation GetAuditInformationFromDatabase(IDatabaseInterface database)
        {
            AuditDataInformation information = new AuditDataInformation();
            information.UpdateFromDatabase(database);

            return information;
        }
        /// <summary>
        /// Returns the FentaLio implementation, which is why the FentaLio namespace is imported
        /// above.
        /// </summary>
        public IDataUtility GetDataUtility()
        {
            return new FentaLioUtility();
        }
    }
}
