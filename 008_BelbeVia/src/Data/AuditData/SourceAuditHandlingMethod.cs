/*
 * Chooses whether source audit files are moved, copied or left in place.
 */
namespace BelbeVia.Data.AuditData
{
    public enum SourceAuditHandlingMethod
    {
        Move,
        Copy,
        UseOriginalLocation
    }
}
