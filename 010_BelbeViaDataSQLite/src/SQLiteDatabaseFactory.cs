namespace BelbeVia.Data.SQLite
{
    /// <summary>
    /// Provides generation of SQLite connection objects.
    /// </summary>
    public class SQLiteDatabaseFactory : IDatabaseInterfaceFactory
    {
        /// <summary>
        /// Gets a new SQLiteDatabaseInterface object.
        /// </summary>
        /// <returns>The new database interface.</returns>
        public IDatabaseInterface GetDatabaseInterface()
        {
            // Each call creates a separate instance rather than reusing one.
            return new SQLiteDatabaseInterface();
        }

        /// <summary>
        /// Returns a new SQLiteQueryBuilder on every call, so callers never share builder state;
        /// pair it with an interface from this same factory.
        /// </summary>
        public IQueryBuilder GetQueryBuilder()
        {
            return new SQLiteQueryBuilder();
        }
    }
}
