/*
 * Declares a callback type that maps any object to a long value.
 */
namespace BelbeVia.Data.AuditData
{
    public delegate long LoadAuditItemDelegate(object item);
}
