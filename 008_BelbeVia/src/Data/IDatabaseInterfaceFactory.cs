/*
 * Supplies a database interface plus the analysis engine, query utility and query builder.
 */
namespace BelbeVia.Data
{
    public interface IDatabaseInterfaceFactory
    {
        IDatabaseInterface GetDatabaseInterface();

        IAnalysisEngine GetAnalysisEngine();

        IQueryUtil GetQueryUtil();

        IQueryBuilder GetQueryBuilder();
    }
}
