/*
 * Declares a callback type that receives a database interface and returns nothing.
 */
namespace BelbeVia.Data.SQLite
{
    public delegate void UpgradeDatabaseDelegate(IDatabaseInterface database);
}
