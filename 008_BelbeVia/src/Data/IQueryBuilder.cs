/*
 * Declares a disposable builder that turns a FilterSpec and sort descriptions into count, select,
 * distinct, where and sort text. The values are handed back as QueryParameter arrays. It also
 * exposes default query strings and the filter operators it supports.
 */
using System;
using System.ComponentModel;
using BelbeVia;

namespace BelbeVia.Data
{
    public interface IQueryBuilder : IDisposable
    {
        string DefaultCountQuery { get; set; }
        string DefaultSortFilterQuery { get; set; }
        string DefaultDistinctQuery { get; set; }
        FilterOpInfoList GetSupportedFilterOperators();
        string BuildCountQuery(string tableName, FilterSpec filterSpec, out QueryParameter[] queryparams);
        string BuildCountQuery(FilterSpec filterSpec, out QueryParameter[] queryparams);
        string BuildSelectQuery(
                int limit, int offset,
                SortDescriptionCollection sortDescriptions,
                FilterSpec filterSpec, out QueryParameter[] queryparams);
        string BuildSelectQuery(
                string tableName, string primaryKey,
                int limt, int offset,
                SortDescriptionCollection sortDescriptions,
                FilterSpec filterSpec, out QueryParameter[] queryparams);
        /// <summary>
        /// Takes the parameter array by ref, unlike the out arrays of the count and select
        /// builders, so the caller passes in an array it already holds.
        /// </summary>
        string BuildWhereClause(FilterSpec filterSpec, ref QueryParameter[] queryparams);
        string BuildSortClause(SortDescriptionCollection sortDescriptions, string primaryKey);
        string BuildDistinctQuery(string tableName, string itemPropertyName);
    }
}
