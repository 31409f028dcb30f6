/*
 * Declares a factory that builds audit information from a location on disk or from an open
 * database, and hands out the data utility and audit data loader.
 */
namespace BelbeVia.Data.AuditData
{
    public interface IAuditDataFactory
    {
        IAuditInformation GetAuditInformationFromAuditLocation(string location);
        IAuditInformation GetAuditInformationFromAuditLocation(string location, string memoryLocation, string acquisitionLocation, string sessionLocation, SourceAuditHandlingMethod auditHandling); 
        IAuditInformation GetAuditInformationFromDatabase(IDatabaseInterface database);
        IDataUtility GetDataUtility();
        IAuditDataLoader GetAuditDataLoader();
    }
}
