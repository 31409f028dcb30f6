/*
 * Builds query strings from a base query, an optional filter and a sort order. Filter values come
 * back separately through out parameter arrays, so callers must pass both the query and its
 * parameters to the database.
 */
using System.ComponentModel;

namespace BelbeVia.Data
{
    public interface IQueryUtil
    {
        FilterOpInfoList GetSupportedFilterOperators();

        string BuildCountQuery(string basequery, IFilterSpec filter, out QueryParameter[] queryparams);
        string BuildSelectQuery(string basequery, SortDescriptionCollection sort, IFilterSpec filter, int limit, int offset, out QueryParameter[] queryparams);
        string BuildCacheQuery(string basequery, SortDescriptionCollection sort, IFilterSpec filter, out QueryParameter[] queryparams);
        /// <summary>
        /// Pages over an already built cached table by limit and offset, so it takes no filter and
        /// returns no parameters.
        /// </summary>
        string BuildPageQuery(string basequery, string cachedtablename, string pageid, int limit, int offset);
        string BuildDistinctQuery(string basequery, out QueryParameter[] queryparams);
        string BuildUnPagedQuery(string basequery, string cachedtablename);
        string BuildWhereClause(IFilterSpec filter, out QueryParameter[] queryParams);
        string BuildSortClause(SortDescriptionCollection sort);
    }
}
