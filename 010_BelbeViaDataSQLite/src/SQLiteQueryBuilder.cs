/*
 * Turns a FilterSpec tree, sort descriptions and paging values into SQLite SELECT, COUNT and
 * DISTINCT text by swapping placeholders in three template strings that the constructor sets.
 * Filter values are not written into the SQL text. The builder first walks the tree to count the
 * nodes that need a value and allocates a QueryParameter array of that size. It then walks the
 * tree again in the same order, writing parameter names into the WHERE clause and filling the
 * array slot by slot. Callers get the SQL and the array back together and must bind both. The
 * operator list is static, built on first use and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using BelbeVia;

namespace BelbeVia.Data.SQLite
{
    /// <summary>
    /// Query Builder for SQLite
    /// </summary>
    public class SQLiteQueryBuilder : IQueryBuilder, IDisposable
    {
        /// <summary>
        /// Supported Filter Operators for this query builder
        /// </summary>
        private static FilterOpInfoList supportedFilterOperators;

        /// <summary>
        /// Supported Filter Operators of this query builder
        /// </summary>
        public static FilterOpInfoList SupportedFilterOperators
        {
            get
            {
                // Built on the first read and then kept in the static field, so every instance and
                // every later call gets the same list.
                if (supportedFilterOperators == null)
                    supportedFilterOperators = InitializeSupportedFilterOperators();

                return supportedFilterOperators;
            }
        }

        /// <summary>
        /// List of supported filter operators for this query builder
        /// </summary>
        private static FilterOpInfoList InitializeSupportedFilterOperators()
        {
            // Pairs a display text with each FilterOperator value, 18 entries, kept in the order
            // they are added here.
            FilterOpInfoList opInfoList = new FilterOpInfoList();
            opInfoList.Add(new FilterOpInfo("equals",FilterOperator.Equal));
            opInfoList.Add(new FilterOpInfo("does not equal", FilterOperator.NotEqual));
            opInfoList.Add(new FilterOpInfo("less than", FilterOperator.LessThan));
            opInfoList.Add(new FilterOpInfo("greater than",FilterOperator.GreaterThan));
            opInfoList.Add(new FilterOpInfo("less than or equal",FilterOperator.LessThanOrEqual));
            opInfoList.Add(new FilterOpInfo("greater than or equal",FilterOperator.GreaterThanOrEqual));
            opInfoList.Add(new FilterOpInfo("starts with", FilterOperator.StartsWith));
            opInfoList.Add(new FilterOpInfo("does not start with", FilterOperator.DoesNotStartWith));
            opInfoList.Add(new FilterOpInfo("ends with", FilterOperator.EndsWith));
            opInfoList.Add(new FilterOpInfo("does not end with", FilterOperator.DoesNotEndWith));
            opInfoList.Add(new FilterOpInfo("like", FilterOperator.Like));
            opInfoList.Add(new FilterOpInfo("not like", FilterOperator.NotLike));
            opInfoList.Add(new FilterOpInfo("between", FilterOperator.Between));
            opInfoList.Add(new FilterOpInfo("not between", FilterOperator.NotBetween));
            opInfoList.Add(new FilterOpInfo("in", FilterOperator.In));
            opInfoList.Add(new FilterOpInfo("not in", FilterOperator.NotIn));
            opInfoList.Add(new FilterOpInfo("is null", FilterOperator.IsNull));
            opInfoList.Add(new FilterOpInfo("is not null", FilterOperator.NotNull));

            return opInfoList;
        }

        /// <summary>
        /// Get SQLite supported filter operators
        /// </summary>
        public FilterOpInfoList GetSupportedFilterOperators()
        {
            // Lets code holding an instance read the shared static list.
            return SupportedFilterOperators;
        }

        /// <summary>
        /// The default query for counting number of records
        /// </summary>
        public string DefaultCountQuery { get; set; }

        /// <summary>
        /// The default query to get filterd sorted list
        /// </summary>
        public string DefaultSortFilterQuery { get; set; }

        /// <summary>
        /// The default query to get distinct list
        /// </summary>
        public string DefaultDistinctQuery { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SQLiteQueryBuilder()
        {
            // The Build methods swap these %NAME% placeholders with String.Replace, which is
            // case-sensitive, so a replacement template must spell them exactly as written here.
            DefaultCountQuery = "SELECT COUNT( * ) FROM %TABLE% %WHERE CLAUSE%";
            DefaultSortFilterQuery = "SELECT * FROM %TABLE% %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
            DefaultDistinctQuery = "SELECT DISTINCT( %FIELD% ) FROM %TABLE%";
        }

        /// <summary>
        /// Get total filter count expected
        /// </summary>
        private void GetQueryParameterCount(FilterSpec filterSpec,
            ref int count)
        {
            // Reserves one slot for each node that has a field and an operator needing a value;
            // IsNull and NotNull take none. E.g. a root with no field and children 'Age greater
            // than 30' and 'Name is null' gives a count of 1.
            if (!string.IsNullOrEmpty(filterSpec.FilterField) &&
                filterSpec.FilterOperator != FilterOperator.IsNull &&
                filterSpec.FilterOperator != FilterOperator.NotNull)
                count++;

            if (filterSpec.FilterSpecs != null && filterSpec.FilterSpecs.Count > 0)
            {
                foreach (FilterSpec f in filterSpec.FilterSpecs)
                {
                    // Recurses depth-first in list order, the same order BuildWhereClause walks,
                    // so the slots line up with the nodes that later fill them.
                    GetQueryParameterCount(f, ref count);
                }
            }
        }

        /// <summary>
        /// Initialize query parameters
        /// </summary>
        private QueryParameter[] InitializeQueryParameters(FilterSpec filterSpec)
        {
            QueryParameter[] queryParams = null;

            if (filterSpec != null)
            {
                int count = 0;
                GetQueryParameterCount(filterSpec, ref count);
                // Every element starts null; GetEmptyQueryParameterSlot treats null as free, which
                // is how the WHERE builder claims the slots in turn.
                queryParams = new QueryParameter[count];
            }

            // Null when there is no filter spec, and a zero-length array when no node in the spec
            // needs a value.
            return queryParams;
        }

        /// <summary>
        /// Does the filter spec contain null filters
        /// </summary>
        private bool ContainsNullFilters(FilterSpec filterSpec)
        {
            if (filterSpec != null)
            {
                // A filter made only of IsNull or NotNull yields a zero-length parameter array, so
                // the callers use this check to still build a WHERE clause for it.
                if (filterSpec.FilterOperator == FilterOperator.IsNull ||
                    filterSpec.FilterOperator == FilterOperator.NotNull)
                    return true;
                else if (filterSpec.FilterSpecs != null && filterSpec.FilterSpecs.Count > 0)
                {
                    foreach (FilterSpec f in filterSpec.FilterSpecs)
                        return ContainsNullFilters(f);
                }
            }
            else
                return false;

            return false;
        }

        #region IQueryBuilder Members

        /// <summary>
        /// Build the count query
        /// </summary>
        public string BuildCountQuery(FilterSpec filterSpec,
            out QueryParameter[] queryparams)
        {
            return BuildCountQuery(string.Empty, filterSpec, out queryparams);
        }

        /// <summary>
        /// Build the count query
        /// </summary>
        public string BuildCountQuery(string tableName, 
            FilterSpec filterSpec,
            out QueryParameter[] queryparams)
        {
            if(string.IsNullOrEmpty(tableName) && DefaultCountQuery.Contains("%Table%"))
                throw new ApplicationException("Default Count Query requires a Table name to create the query");

            string whereClause = string.Empty;
            QueryParameter[] queryParams = InitializeQueryParameters(filterSpec);

            // A WHERE clause is built only when some node needs a value or a null check is
            // present; otherwise the placeholder becomes empty.
            if((queryParams != null && queryParams.Length > 0) ||
                ContainsNullFilters(filterSpec))
                whereClause = BuildWhereClause(filterSpec, ref queryParams);

            // Worked case: table 'Items' with no filter gives 'SELECT COUNT( * ) FROM Items '
            // before the trim, because the empty where placeholder leaves a trailing space.
            string query = DefaultCountQuery.Replace("%TABLE%", tableName).Replace("%WHERE CLAUSE%", whereClause);
            query = query.TrimEnd(' ');

            // The out array is null when filterSpec was null; otherwise its slots hold the
            // parameters named in the WHERE text.
            queryparams = queryParams;

            return query;
        }

        /// <summary>
        /// Build the select query
        /// </summary>
        public string BuildSelectQuery(int limit,
            int offset,
            SortDescriptionCollection sortDescriptions, 
            FilterSpec filterSpec,
            out QueryParameter[] queryparams)
        {
            // Passes an empty table name and primary key, so %TABLE% becomes empty and, without
            // sort descriptions, no default ORDER BY is added.
            return BuildSelectQuery(string.Empty, string.Empty, limit, offset, sortDescriptions, filterSpec, out queryparams);
        }

        /// <summary>
        /// Build the select query
        /// </summary>
        public string BuildSelectQuery(string tableName,
            string primaryKey,
            int limt,
            int offset,
            SortDescriptionCollection sortDescriptions,
            FilterSpec filterSpec,
            out QueryParameter[] queryparams)
        {
            if (string.IsNullOrEmpty(tableName) && DefaultSortFilterQuery.Contains("%Table%"))
                throw new ApplicationException("Table name not available to create the query");

            string whereClause = string.Empty;
            string sortClause = string.Empty;

            // Limit and offset go into the text as plain integers, e.g. limit 50 and offset 100
            // give 'LIMIT 50 OFFSET 100'.
            string query = DefaultSortFilterQuery.Replace("%TABLE%", tableName);
            query = query.Replace("%LIMIT%", limt.ToString());
            query = query.Replace("%OFFSET%", offset.ToString());

            QueryParameter[] queryParams = InitializeQueryParameters(filterSpec);
            
            if((queryParams != null && queryParams.Length > 0) ||
                ContainsNullFilters(filterSpec))
                whereClause = BuildWhereClause(filterSpec, ref queryParams);

            // When sortDescriptions is empty, BuildSortClause orders by primaryKey, which gives
            // the LIMIT/OFFSET pages a defined row order.
            sortClause = BuildSortClause(sortDescriptions, primaryKey);
            query = query.Replace("%SORT CLAUSE%", sortClause);
            // With no filter and no sort the empty placeholders leave extra spaces, e.g. 'SELECT *
            // FROM Items   LIMIT 50 OFFSET 0'; SQLite ignores whitespace, so no trim is needed
            // here.
            query = query.Replace("%WHERE CLAUSE%", whereClause);

            queryparams = queryParams;

            return query;
        }

        /// <summary>
        /// Build the where clause
        /// </summary>
        public void BuildWhereClause(FilterSpec filterSpec, 
            ref StringBuilder whereclausebuilder,
            ref QueryParameter[] queryparams)
        {
            // The null checks return silently and leave the builder unchanged; the string overload
            // passes a fresh builder and a non-null array.
            if (filterSpec == null)
                return;

            if (whereclausebuilder == null || queryparams == null)
                return;

            if (!string.IsNullOrEmpty(filterSpec.FilterField))
            {
                whereclausebuilder.Append("(");
                whereclausebuilder.Append(filterSpec.FilterField);
                whereclausebuilder.Append(" ");

                // GetEnumStringValue supplies the SQL text for the operator. Texts holding a
                // {value} placeholder get the parameter name put in its place; other texts get the
                // name appended after them.
                string op = filterSpec.FilterOperator.GetEnumStringValue();
                string condition = filterSpec.FilterCondition.GetEnumStringValue();

                // Claims the first free slot. Counting and this walk visit nodes in the same
                // order, so each node that needs a value finds its slot. The slot index is also
                // part of the parameter name: field 't.Name' in slot 2 gives '@tName2', with dots
                // removed so the name stays one identifier.
                int queryParamSlot = GetEmptyQueryParameterSlot(queryparams);

                if (op.Contains("{value}"))
                {
                    if (-1 != queryParamSlot)
                    {
                        string sqlQuery = op.Replace("{value}", string.Format("@{0}{1}", filterSpec.FilterField.Replace(".", ""), queryParamSlot));
                        string field = op.Replace("{value}", string.Format("{0}", filterSpec.FilterValue));

                        // For like-style operators the % and _ wildcards are removed from the SQL
                        // text and kept in the bound value instead, e.g. a pattern "like {value}%"
                        // with value "ab" binds "ab%". Comparisons such as "= {value}" bind the
                        // value itself.
                        if (sqlQuery.Contains("like"))
                        {
                            // Rebuilds the SQL from the raw operator text with % and _ stripped,
                            // so only the operator words and the parameter name stay in the
                            // statement.
                            sqlQuery = op.Replace("%", "");
                            sqlQuery = sqlQuery.Replace("_", "");
                            sqlQuery = sqlQuery.Replace("{value}", string.Format("@{0}{1}", filterSpec.FilterField.Replace(".", ""), queryParamSlot));

                            // Also stripping 'like' and 'not' leaves only the wildcard pattern
                            // around the value, so the negated form binds the same value, e.g. a
                            // pattern 'not like %{value}' with value 'ab' binds '%ab'.
                            field = op.Replace("like", "");
                            field = field.Replace("not", "");
                            field = field.Replace("{value}", string.Format("{0}", filterSpec.FilterValue));
                            field = field.Trim();
                            
                            whereclausebuilder.Append(sqlQuery);
                            queryparams[queryParamSlot] = new QueryParameter(string.Format("@{0}{1}", filterSpec.FilterField.Replace(".", ""), queryParamSlot), 
                                field);
                        }
                        else
                        {
                            // Other placeholder operators bind FilterValue unchanged, keeping its
                            // own type, rather than a formatted string.
                            whereclausebuilder.Append(sqlQuery);
                            queryparams[queryParamSlot] = new QueryParameter(string.Format("@{0}{1}", filterSpec.FilterField.Replace(".", ""), queryParamSlot),
                                filterSpec.FilterValue);
                        }
                    }
                }
                else
                {
                    // Worked case with an operator text '>' (no placeholder), field 'Age', value
                    // 30 and slot 0: the node renders as '(Age > @Age0)' and slot 0 holds @Age0 =
                    // 30.
                    whereclausebuilder.Append(op);
                    whereclausebuilder.Append(" ");

                    // IsNull and NotNull add only the operator text, matching
                    // GetQueryParameterCount, which reserved no slot for them.
                    if (-1 != queryParamSlot &&
                        filterSpec.FilterOperator != FilterOperator.IsNull &&
                        filterSpec.FilterOperator != FilterOperator.NotNull)
                    {
                        string paramName = string.Format("@{0}{1}", filterSpec.FilterField.Replace(".", ""), queryParamSlot);
                        whereclausebuilder.Append(paramName);
                        queryparams[queryParamSlot] = new QueryParameter(paramName, filterSpec.FilterValue);
                    }
                }

                whereclausebuilder.Append(")");
            }

            // Children are wrapped in their own parentheses and rendered recursively, sharing the
            // same builder and parameter array.
            if (filterSpec.FilterSpecs != null && filterSpec.FilterSpecs.Count > 0)
            {
                int i = 0;

                whereclausebuilder.Append(" ( ");

                foreach (FilterSpec f in filterSpec.FilterSpecs)
                {
                    i++;
                    BuildWhereClause(f, ref whereclausebuilder, ref queryparams);

                    // A connector goes only between children and never after the last one, which
                    // is why the counter i is kept.
                    if (filterSpec.FilterSpecs.Count > i)
                    {
                        // The connector is the FilterCondition of the child just written,
                        // formatted as its enum member name. So that child's condition decides how
                        // it joins the next, e.g. if A's condition were named And, children A and
                        // B render as '(A ...) And (B ...)'.
                        whereclausebuilder.Append(string.Format(" {0} ",f.FilterCondition));
                    }
                }

                whereclausebuilder.Append(" ) ");
            }
        }

        /// <summary>
        /// Build WHERE clause
        /// </summary>
        public string BuildWhereClause(FilterSpec filterSpec,
            ref QueryParameter[] queryparams)
        {
            StringBuilder whereclause = null;

            if (filterSpec != null)
            {
                // A null array leaves nothing to bind into, so no clause is produced even for a
                // non-null spec.
                if (queryparams == null)
                    return string.Empty;

                whereclause = new StringBuilder();
                // The whole tree gets one more pair of parentheses after WHERE; the trailing space
                // keeps the text that follows the placeholder separated.
                whereclause.Append("WHERE ( ");
                BuildWhereClause(filterSpec, ref whereclause, ref queryparams);
                whereclause.Append(" ) ");

                return whereclause.ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Build Distinct Query
        /// </summary>
        public string BuildDistinctQuery(string tableName, string itemPropertyName)
        {
            // Table and field names are inserted as text, not as parameters, e.g. ('Items',
            // 'Category') gives 'SELECT DISTINCT( Category ) FROM Items'.
            string distinctQuery = DefaultDistinctQuery.Replace("%TABLE%", tableName).Replace("%FIELD%", itemPropertyName);
            return distinctQuery;
        }

        #endregion

        /// <summary>
        /// Build Sort Clause for SQLite query
        /// </summary>
        public string BuildSortClause(SortDescriptionCollection sortDescriptions,
             string primaryKey)
        {
            // A null collection yields no clause at all, whereas an empty one still gets the
            // primary-key fallback below.
            if (sortDescriptions == null)
                return string.Empty;

            string sortClause = "ORDER BY ";
            bool bAppend = false;

            foreach (SortDescription s in sortDescriptions)
            {
                if(bAppend)
                    sortClause += ", ";

                bAppend = true;

                // With IncludeNoCase set, each column gets its own collation, e.g. Name ascending
                // and Date descending give 'ORDER BY Name COLLATE NOCASE  ASC, Date COLLATE NOCASE
                // DESC'.
                sortClause += s.PropertyName;

                // Add case-insensitive collation when enabled in the settings
                if (Properties.Settings.Default.IncludeNoCase)
                    sortClause += " COLLATE NOCASE ";

                sortClause += (s.Direction == ListSortDirection.Ascending) ? " ASC" : " DESC";
            }

            // bAppend is still false only when the collection was empty. The fallback orders by
            // the key without NOCASE, e.g. 'ORDER BY Id ASC'.
            if (!bAppend)
            {
                // If no sort descriptions has been defined, we need to have a default one based on
                // whats provided being stored. 
                if (!string.IsNullOrEmpty(primaryKey))
                    sortClause = sortClause + primaryKey + " ASC";
                else
                    sortClause = string.Empty;
            }

            return sortClause;
        }

        /// <summary>
        /// Get an empty query parameter slot
        /// </summary>
        private int GetEmptyQueryParameterSlot(QueryParameter[] queryparams)
        {
            // Returns the index of the first null entry, or -1 when the array is null, empty or
            // full; on -1 the WHERE builder writes no parameter.
            if (queryparams == null || queryparams.Length == 0)
                return -1;

            for (int i = 0; i < queryparams.Length; i++)
            {
                if (queryparams[i] == null)
                    return i;
            }

            return -1;
        }

        #region IDisposable Members

        /// <summary>
        /// Holds nothing to release; it is virtual so a derived builder can add its own cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            
        }

        #endregion
    }
}
