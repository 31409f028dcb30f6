/*
 * Supplies the SQLite versions of the database, query utility, analysis engine and query builder
 * interfaces, building a new instance on every call.
 */
namespace BelbeVia.Data.SQLite
{
	public class SQLiteFactory : IDatabaseInterfaceFactory
	{
		public IDatabaseInterface GetDatabaseInterface()
		{
			return new SQLiteDatabase();
		}

		public IQueryUtil GetQueryUtil()
		{
			return new SQLiteQueryUtil();
		}

		public IAnalysisEngine GetAnalysisEngine()
		{
			return new SQLiteAnalysisEngine();
		}

		public IQueryBuilder GetQueryBuilder()
		{
			return new SQLiteQueryBuilder();
		}
	}
}
