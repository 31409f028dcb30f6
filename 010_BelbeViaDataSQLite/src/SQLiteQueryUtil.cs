/*
 * Builds SQLite query text and the matching parameter arrays from a base query holding placeholder
 * tokens, a filter tree and sort descriptions. The public builders check the base query, turn the
 * filter into a WHERE clause through BuildWhereClause and the sort into an ORDER BY clause, then
 * substitute tokens such as %WHERE CLAUSE%, %SORT CLAUSE%, %LIMIT%, %OFFSET%, %PAGING CLAUSE% and
 * %CACHEDTABLENAME%. BuildWhereClause first sizes a parameter array by counting the values in the
 * filter tree, then walks the tree recursively, filling free slots with named parameters while it
 * writes the clause text. The text for each operator is its FilterOperator enum string, used as a
 * template whose {value} marker is swapped for a parameter name. LIKE values are escaped with the
 * escape character from the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using ElleRia.Utils;
using BelbeVia.Data;
using BelbeVia.Data.SQLite.Properties;

namespace BelbeVia.Data.SQLite
{
    public class SQLiteQueryUtil : IQueryUtil
    {
        /// <summary>
        /// Cached operator list shared by all instances; it stays null until the property is first
        /// read.
        /// </summary>
        private static FilterOpInfoList supportedFilterOperators = null;
        /// <summary>
        /// The first read builds the list through InitializeSupportedFilterOperators, and every
        /// later read returns that same list object, so a change one caller makes to it is seen by
        /// all callers.
        /// </summary>
        public static FilterOpInfoList SupportedFilterOperators
        {
            get
            {
                if (supportedFilterOperators == null)
                {
                    supportedFilterOperators = InitializeSupportedFilterOperators();
                }

                return supportedFilterOperators;
            }
        }

        /// <summary>
        /// Pairs a display text with each offered FilterOperator, seventeen entries in this order.
        /// Operators left out here, such as PathEquals, are not offered through this list, but the
        /// builders can still receive them.
        /// </summary>
        private static FilterOpInfoList InitializeSupportedFilterOperators()
        {
            FilterOpInfoList filterOps = new FilterOpInfoList();
            filterOps.Add(new FilterOpInfo("equals", FilterOperator.Equal));
            filterOps.Add(new FilterOpInfo("does not equal", FilterOperator.NotEqual));
            filterOps.Add(new FilterOpInfo("less than", FilterOperator.LessThan));
            filterOps.Add(new FilterOpInfo("greater than", FilterOperator.GreaterThan));
            filterOps.Add(new FilterOpInfo("less than or equal", FilterOperator.LessThanOrEqual));
            filterOps.Add(new FilterOpInfo("greater than or equal", FilterOperator.GreaterThanOrEqual));
            filterOps.Add(new FilterOpInfo("starts with", FilterOperator.StartsWith));
            filterOps.Add(new FilterOpInfo("does not start with", FilterOperator.DoesNotStartWith));
            filterOps.Add(new FilterOpInfo("ends with", FilterOperator.EndsWith));
            filterOps.Add(new FilterOpInfo("does not end with", FilterOperator.DoesNotEndWith));
            filterOps.Add(new FilterOpInfo("like", FilterOperator.Like));
            filterOps.Add(new FilterOpInfo("not like", FilterOperator.NotLike));
            filterOps.Add(new FilterOpInfo("between", FilterOperator.Between));
            filterOps.Add(new FilterOpInfo("not between", FilterOperator.NotBetween));
            filterOps.Add(new FilterOpInfo("is null", FilterOperator.IsNull));
            filterOps.Add(new FilterOpInfo("is not null", FilterOperator.NotNull));
            filterOps.Add(new FilterOpInfo("path starts with", FilterOperator.PathStartsWith));
            return filterOps;
        }

        #region IQueryUtil Members

        /// <summary>
        /// Returns the shared static list itself, not a copy.
        /// </summary>
        public FilterOpInfoList GetSupportedFilterOperators()
        {
            return SupportedFilterOperators;
        }

        /// <summary>
        /// Only %WHERE CLAUSE% is replaced. With a null filter it becomes an empty string and
        /// queryparams comes back null, so callers must accept a null parameter array.
        /// </summary>
        public string BuildCountQuery(string basequery, IFilterSpec filter, out QueryParameter[] queryparams)
        {
            if (String.IsNullOrEmpty(basequery))
            {
                throw new ApplicationException("Base Query not provided");
            }

            //build the where clause
            QueryParameter[] parameters = null;
            string whereclause = String.Empty;
            if (filter != null)
            {
                whereclause = BuildWhereClause(filter, out parameters);
            }
            
            //replace all macros
            string query = basequery;
            // String.Replace changes every occurrence and leaves the query unchanged when the
            // token is absent.
            query = query.Replace("%WHERE CLAUSE%", whereclause);

            queryparams = parameters;
            return query;
        }

        /// <summary>
        /// Example: basequery "SELECT * FROM t %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET
        /// %OFFSET%" with a null filter, no sort, limit 50 and offset 100 yields "SELECT * FROM t
        /// LIMIT 50 OFFSET 100", with queryparams null.
        /// </summary>
        public string BuildSelectQuery(string basequery, SortDescriptionCollection sort, IFilterSpec filter, int limit, int offset, out QueryParameter[] queryparams)
        {
            if (String.IsNullOrEmpty(basequery))
            {
                throw new ApplicationException("Base Query not provided");
            }

            //build the where clause
            QueryParameter[] parameters = null;
            string whereclause = String.Empty;
            if (filter != null)
            {
                whereclause = BuildWhereClause(filter, out parameters);
            }

            //build the sort clause
            string sortclause = String.Empty;
            // An empty sort collection is skipped here, because BuildSortClause throws on it.
            if (sort != null && sort.Count > 0)
            {
                sortclause = BuildSortClause(sort);
            }

            //replace all macros
            string query = basequery;
            query = query.Replace("%SORT CLAUSE%", sortclause);
            query = query.Replace("%WHERE CLAUSE%", whereclause);
            // Limit and offset are written into the text as plain integers, not as parameters.
            query = query.Replace("%LIMIT%", limit.ToString());
            query = query.Replace("%OFFSET%", offset.ToString());

            queryparams = parameters;
            return query;
        }

        /// <summary>
        /// Always throws NotSupportedException; this class builds no distinct query.
        /// </summary>
        public string BuildDistinctQuery(string basequery, out QueryParameter[] queryparams)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the query that fills the cache table, replacing the where and sort clause macros of the base query.
        /// </summary>
        /// <param name="basequery"></param>
        /// <param name="sort"></param>
        /// <param name="filter"></param>
        /// <param name="queryparams"></param>
        /// <returns></returns>
        public string BuildCacheQuery(string basequery, SortDescriptionCollection sort, IFilterSpec filter, out QueryParameter[] queryparams)
        {
            if (String.IsNullOrEmpty(basequery))
            {
                throw new ApplicationException("Base Query not provided");
            }

            //build the where clause
            QueryParameter[] parameters = null;
            string whereclause = String.Empty;
            if (filter != null)
            {
                whereclause = BuildWhereClause(filter, out parameters);
            }

            //build the sort clause
            string sortclause = String.Empty;
            if (sort != null && sort.Count > 0)
            {
                sortclause = BuildSortClause(sort);
            }

            //replace all macros
            string query = basequery;
            //Need to fill in the where clause filters here in the query
            query = query.Replace("%SORT CLAUSE%", sortclause);
            query = query.Replace("%WHERE CLAUSE%", whereclause);
            // Unlike BuildSelectQuery, this leaves %LIMIT% and %OFFSET% untouched. BuildPageQuery
            // and BuildUnPagedQuery fill %PAGING CLAUSE% and %CACHEDTABLENAME% instead.
            queryparams = parameters;
            return query;
        }

        public string BuildPageQuery(string basequery, string cachedtablename, string pageid, int limit, int offset)
        {
            if (String.IsNullOrEmpty(basequery))
            {
                throw new ApplicationException("Base Query not provided");
            }

            //replace all macros
            string query = basequery;
            // Selects a half-open range of the page id column. Example: pageid "RowIndex", offset
            // 100 and limit 50 give "WHERE RowIndex >= 100 AND RowIndex < 150", which is the 50
            // rows with ids 100 through 149. The column name and both numbers go straight into the
            // text.
            string pagingclause = String.Format("WHERE {2} >= {0} AND {2} < {1}", offset.ToString(), (offset + limit).ToString(), pageid);
              
            query = query.Replace("%PAGING CLAUSE%", pagingclause.ToString());
            query = query.Replace("%CACHEDTABLENAME%", cachedtablename);

            return query;
        }

        public string BuildUnPagedQuery(string basequery, string cachedtablename)
        {
            if (String.IsNullOrEmpty(basequery))
            {
                throw new ApplicationException("Base Query not provided");
            }

            //replace all macros
            string query = basequery;

            query = query.Replace("%CACHEDTABLENAME%", cachedtablename);
            // Removing the paging token entirely makes the query read the whole cache table.
            query = query.Replace("%PAGING CLAUSE%", String.Empty);

            return query;
        }

        /// <summary>
        /// Turns each SortDescription into a column term, in collection order, with the terms
        /// separated by commas.
        /// </summary>
        public string BuildSortClause(SortDescriptionCollection sort)
        {
            if (sort == null || sort.Count <= 0)
            {
                throw new ApplicationException("Cannot create a where sort when the sort description is null");
            }

            StringBuilder query = new StringBuilder();
            query.Append("ORDER BY ");
            //as the query is being built append sort
            int sortindex = 0;
            foreach (SortDescription order in sort)
            {
                // Every term except the first is preceded by a comma.
                if (sortindex > 0)
                {
                    query.Append(", ");
                }
                
                //we don't want to sanitize the string, because we know that the sort/datasource will contain valid contracts - no sql escape keywords or 
                // parameters to prevent injection like attacks
                query.Append(order.PropertyName);
                // Example with IncludeNoCase set and sorts Name ascending then Size descending:
                // "ORDER BY Name COLLATE NOCASE ASC, Size COLLATE NOCASE DESC". NOCASE makes
                // SQLite compare ASCII letters without regard to case.
                if (global::BelbeVia.Data.SQLite.Properties.Settings.Default.IncludeNoCase == true)
                {
                    query.Append(" COLLATE NOCASE ");
                }
                query.Append(order.Direction == ListSortDirection.Ascending ? "ASC" : "DESC");
                sortindex++;
            }
            
            return query.ToString();
        }


        /// <summary>
        /// Counts the needed parameters first, allocates an array of exactly that size, then fills
        /// it while building the text. The same array is returned through queryParams.
        /// </summary>
        public string BuildWhereClause(IFilterSpec filter, out QueryParameter[] queryParams)
        {
            if (filter == null)
            {
                throw new ApplicationException("Cannot create a where filter when the filter is null");
            }

            StringBuilder whereClause = new StringBuilder();

            //determine the number of parameters that we need to handle
            List<object> parameterValues = new List<object>();
            // The values list handed to the count starts out empty.
            QueryParameter[] parameters = new QueryParameter[GetQueryParameterCount(filter, parameterValues)];

            //build the recursive filter statments
            ComplexFilterSpec complexFilter = filter as ComplexFilterSpec;
            // A complex filter with no children yields an empty string instead of "WHERE ( )". It
            // also counts zero, so the returned parameter array then has length zero.
            if (complexFilter == null || complexFilter.Filters.Count > 0)
            {
                whereClause.Append(String.Format("WHERE {0}", BuildQueryFilter(filter, ref parameters)));
            }
            queryParams = parameters;
            return whereClause.ToString();
        }

        #endregion


        /// <summary>
        /// Returns how many slots BuildQueryFilter may fill for this tree. The two must agree,
        /// because BuildQueryFilter throws "No free query parameters available" when it runs out.
        /// Example: a complex filter holding an Equal simple filter, a two-value filter and a
        /// many-value filter with three values counts 1 + 2 + 3 = 6.
        /// </summary>
        private int GetQueryParameterCount(IFilterSpec filter, List<object> values)
        {
            ComplexFilterSpec complexFilter = filter as ComplexFilterSpec;
            SimpleFilterSpec simpleFilter = filter as SimpleFilterSpec;
            TwoValueFilterSpec twoValueFilter = filter as TwoValueFilterSpec;
            ManyValueFilterSpec manyValueFilter = filter as ManyValueFilterSpec;

            if (complexFilter != null && complexFilter.Filters != null)
            {
                int count = 0;
                foreach (IFilterSpec nestedFilter in complexFilter.Filters)
                {
                    count += GetQueryParameterCount(nestedFilter, values);
                }
                return count;
            }
            else if (simpleFilter != null)
            {
                // IsNull and NotNull take no value, so they need no slot.
                if (!String.IsNullOrEmpty(simpleFilter.FilterField) && simpleFilter.FilterOperator != FilterOperator.IsNull && simpleFilter.FilterOperator != FilterOperator.NotNull)
                {
                    // A value already present in the list costs no extra slot.
                    if (values.Contains(simpleFilter.FilterValue))
                    {
                        return 0;
                    }
                    return 1;
                }
                return 0;
            }
            else if (twoValueFilter != null)
            {
                // Once its field is set, a two-value filter always needs exactly two slots.
                if (String.IsNullOrEmpty(twoValueFilter.FilterField))
                {
                    return 0;
                }
                return 2;
            }
            else if (manyValueFilter != null)
            {
                // A many-value filter needs one slot per value, and none when its array is null.
                if (String.IsNullOrEmpty(manyValueFilter.FilterField) || manyValueFilter.FilterValues == null)
                {
                    return 0;
                }
                return manyValueFilter.FilterValues.Length;
            }
            // Any other filter type needs no slot.
            return 0;
        }

        //Locates the first free query parameter
        private int FindQueryParameter(QueryParameter[] queryParams)
        {
            // Returns the index of the first null slot, or -1 when the array is empty or full. The
            // two-value and many-value filters use it, so they never share a slot.
            if (queryParams == null || queryParams.Length == 0)
            {
                return -1;
            }

            for (int paramIndex = 0; paramIndex < queryParams.Length; paramIndex++)
            {
                if (queryParams[paramIndex] == null)
                {
                    return paramIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Simple filters use this overload. Values are matched by their ToString text, so an
        /// integer 5 and the string "5" share one slot and one parameter name.
        /// </summary>
        private int FindQueryParameter(QueryParameter[] queryParams, object value)
        {
            if (queryParams == null || queryParams.Length == 0)
            {
                return -1;
            }

            for (int paramIndex = 0; paramIndex < queryParams.Length; paramIndex++)
            {
                // Returns either the first empty slot or a slot whose value has the same text,
                // letting equal values share one parameter. A null value or slot value only takes
                // an empty slot.
                if (queryParams[paramIndex] == null || (value != null && queryParams[paramIndex].ParamValue != null && queryParams[paramIndex].ParamValue.ToString() == value.ToString()))
                {
                    return paramIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Sanitizes a string with our default characters for security purposes. 
        /// </summary>
        /// <param name="presanitized">A Sqlite string that the user wants to be able to reliably perform a match on</param>
        /// <returns></returns>
        public static string SanitizeSQLiteString(string presanitized)
        {
            return SanitizeSQLiteString(presanitized, null);
        }
        /// <summary>
        /// Sanitizes an SQLite string for security purposes that we won't want to allow. Takes arguments in a string array to permit unique security purposes. 
        /// </summary>
        /// <param name="presanitized">A Sqlite string that the user wants to be able to reliably perform a match on</param>
        /// <param name="RESERVEDSTRINGS">A list of unsafe characters.</param>
        /// <returns></returns>
        public static string SanitizeSQLiteString(string presanitized, string[] RESERVEDSTRINGS)
        {
            return SanitizeSQLiteString(presanitized, RESERVEDSTRINGS, Settings.Default.EscapeCharacter.ToString());
        }

        public static string SanitizeSQLiteString(string presanitized, string[] RESERVEDSTRINGS, string EscapeChar)
        {
            // The default list puts the escape character first, so escape characters already in
            // the input are doubled before new ones are added. Escaping it last would also double
            // the escapes just inserted. Example with escape character E: "50%_x" becomes
            // "50E%E_x".
            if (RESERVEDSTRINGS == null)
            {
                RESERVEDSTRINGS = new string[] { Settings.Default.EscapeCharacter.ToString(), "%", "_" };
            }
            string output = presanitized;
            foreach (string str in RESERVEDSTRINGS)
            {
                output = output.Replace(str, Settings.Default.EscapeCharacter.ToString() + str);
            }
            return output;
        }

        /// <summary>
        /// Recursive worker that writes the text for one filter node and fills free slots of the
        /// shared array passed by ref. It throws when the array is null. A filter of an unknown
        /// type, or one with an empty field, produces an empty string.
        /// </summary>
        private string BuildQueryFilter(IFilterSpec filter, ref QueryParameter[] queryParams)
        {
            if (filter == null || queryParams == null)
            {
                throw new ApplicationException("Cannot create a where filter when the filter is null");
            }

            StringBuilder whereClause = new StringBuilder();

            //determine what type of filter this is
            ComplexFilterSpec complexFilter = filter as ComplexFilterSpec;
            SimpleFilterSpec simpleFilter = filter as SimpleFilterSpec;
            TwoValueFilterSpec twoValueFilter = filter as TwoValueFilterSpec;
            ManyValueFilterSpec manyValueFilter = filter as ManyValueFilterSpec;

            //handle complex filters based on simple filters, create a recursice type statment based on this
            if (complexFilter != null && complexFilter.Filters != null)
            {
                int filterIndex = 0;
                // Example: a negated complex filter with two children and condition AND yields
                // "NOT ( a AND b )", where a and b are the children's own text. The condition is
                // written as its ToString text.
                if (complexFilter.Negate == true )
                {
                    whereClause.Append("NOT ");
                }
                
                whereClause.Append("( ");
                foreach (IFilterSpec subFilter in complexFilter.Filters)
                {
                    if (filterIndex > 0)
                    {
                        whereClause.Append(String.Format(" {0} ", complexFilter.FilterCondition));
                    }

                    //recursive call for nested filters
                    whereClause.Append(BuildQueryFilter(subFilter, ref queryParams));

                    filterIndex++;
                }
                whereClause.Append(" )");
            }
            else if (simpleFilter != null && !String.IsNullOrEmpty(simpleFilter.FilterField))
            {
                // do some preprocessing to filters that we suspect were incorrectly specified
                simpleFilter = PreProcessFilter(simpleFilter);

                string operatorString = EnumUtils.GetEnumStringValue(simpleFilter.FilterOperator);
                // When a column is NULL, NOT LIKE evaluates to NULL and the WHERE clause drops the
                // row. Wrapping the column in COALESCE(field, '') compares an empty string
                // instead, so those rows can match. A field that already contains COALESCE is left
                // as it is.
                if (operatorString.Contains("not like") && !(simpleFilter.FilterField.Contains("COALESCE")))
                {
                    whereClause.Append(String.Format("COALESCE({0}, '')", simpleFilter.FilterField));
                }
                else
                {
                    whereClause.Append(simpleFilter.FilterField);
                }
                whereClause.Append(" ");

                //if we need a value then append it
                if (operatorString.Contains("{value}"))
                {
                    // A null value becomes an empty string here, but for non-LIKE operators the
                    // bound value below is still the raw FilterValue.
                    string filterValue = simpleFilter.FilterValue == null ? String.Empty : simpleFilter.FilterValue.ToString();
                    string originalFilterValue = filterValue;
                    // A value ending in a drive root such as "C:\" loses its trailing backslash
                    // and becomes "C:" before it is escaped. filterValue keeps the original for
                    // the later escape check.
                    if (originalFilterValue.EndsWith(":\\"))
                    {
                        originalFilterValue = originalFilterValue.Substring(0, originalFilterValue.Length - 1);
                    }
                    if (!String.IsNullOrEmpty(originalFilterValue))
                    {
                        originalFilterValue = SanitizeSQLiteString(originalFilterValue.ToString());
                    }

                    // For LIKE operators the bound value is the template with "like" and "not"
                    // stripped and the escaped value in place of {value}, so any % around {value}
                    // becomes part of the value itself.
                    string whereValue = operatorString.Replace("like", "").Replace("not", "").Replace("{value}", originalFilterValue).Trim();

                    //get a free parameter to use
                    object valueToMatch = operatorString.Contains("like") ? whereValue : simpleFilter.FilterValue;
                    // Reuses a slot that already holds the same value text, and otherwise takes
                    // the first empty slot.
                    int paramIndex = FindQueryParameter(queryParams, valueToMatch);
                    if (paramIndex == -1)
                    {
                        throw new ApplicationException("No free query parameters available");
                    }
                    // The name is the field with dots, brackets, COALESCE, commas, quotes and
                    // spaces removed, followed by the slot index. Example: field "COALESCE(t.Path,
                    // '')" in slot 3 gives "@tPath3".
                    string paramName = String.Format("@{0}{1}", simpleFilter.FilterField.Replace(".", "").Replace("(", "").Replace(")", "").Replace("COALESCE", "").Replace(",", "").Replace("'","").Replace(" ",""), paramIndex);

                    QueryParameter qp = queryParams[paramIndex];
                    if (qp == null)
                    {
                        queryParams[paramIndex] = new QueryParameter(paramName, valueToMatch);
                    }
                    else
                    {
                        // A reused slot keeps the name it was first given, so two filters with the
                        // same value both refer to one parameter.
                        paramName = queryParams[paramIndex].ParamName;
                    }

                    // Markers wrapped in wildcards are replaced whole, so the % characters stay
                    // only in the bound value and the SQL holds just the operator and the
                    // parameter name. The next step then handles a bare {value}.
                    whereValue = operatorString.Replace("%{value}%", paramName).Replace("{value}%", paramName).Replace("%{value}", paramName).Replace(@"{value}\\%",paramName).Trim();

                    whereValue = whereValue.Replace("{value}", paramName).Trim();
                    
                    // Passes the original filterValue, so a % or _ typed by the user, now escaped,
                    // adds an ESCAPE clause.
                    whereValue = UpdateForEscapeCharacter(filterValue, whereValue, simpleFilter.FilterOperator);
                    
                    whereClause.Append(whereValue);
                }
                else
                {
                    // An operator without a {value} marker is written as its text alone and uses
                    // no slot.
                    whereClause.Append(operatorString);
                    whereClause.Append(" ");
                }
            }
            else if (twoValueFilter != null && !String.IsNullOrEmpty(twoValueFilter.FilterField))
            {
                whereClause.Append(twoValueFilter.FilterField);
                whereClause.Append(" ");

                string operatorString = EnumUtils.GetEnumStringValue(twoValueFilter.FilterOperator);
                if (operatorString.Contains("{value}"))
                {
                    //get a free parameter #1 to use
                    int firstParamIndex = FindQueryParameter(queryParams);
                    if (firstParamIndex == -1)
                    {
                        throw new ApplicationException("No free query parameters available");
                    }
                    string firstParamName = String.Format("@{0}{1}", twoValueFilter.FilterField.Replace(".", "").Replace("(", "").Replace(")", ""), firstParamIndex);

                    // For LIKE templates the bound value carries the template's wildcards around
                    // the value text. Values on this path are bound as given, without
                    // SanitizeSQLiteString.
                    string wherefirstvalue = operatorString.Replace("like", "").Replace("not", "").Replace("{value}", twoValueFilter.FilterFirstValue.ToString()).Trim();
                    queryParams[firstParamIndex] = new QueryParameter(firstParamName, operatorString.Contains("like") ? wherefirstvalue : twoValueFilter.FilterFirstValue);

                    //get a free parameter #2 to use
                    int secondParamIndex = FindQueryParameter(queryParams);
                    if (secondParamIndex == -1)
                    {
                        throw new ApplicationException("No free query parameters available");
                    }
                    string secondParamName = String.Format("@{0}{1}", twoValueFilter.FilterField.Replace(".", "").Replace("(", "").Replace(")", ""), secondParamIndex);

                    string whereSecondPara = operatorString.Replace("like", "").Replace("not", "").Replace("{value}", twoValueFilter.FilterSecondValue.ToString()).Trim();
                    queryParams[secondParamIndex] = new QueryParameter(secondParamName, operatorString.Contains("like") ? whereSecondPara : twoValueFilter.FilterSecondValue);

                    //create the where clause with the inject parameters
                    string whereValue = operatorString.Replace("%", "").Replace("_", "").Replace("{value}", String.Format("{0} AND {1}", firstParamName, secondParamName)).Trim();
                    whereClause.Append(whereValue);
                }
            }
            else if (manyValueFilter != null && !String.IsNullOrEmpty(manyValueFilter.FilterField))
            {
                whereClause.Append(manyValueFilter.FilterField);
                whereClause.Append(" ");

                string operatorString = EnumUtils.GetEnumStringValue(manyValueFilter.FilterOperator);
                // With a null or empty values array the operator text is written alone, which
                // matches the zero slots counted for it.
                if (operatorString.Contains("{value}") && manyValueFilter.FilterValues != null && manyValueFilter.FilterValues.Length > 0)
                {
                    StringBuilder sbvalues = new StringBuilder();
                    bool first = true;

                    //add the ( to the where clause
                    sbvalues.Append("(");

                    foreach (object value in manyValueFilter.FilterValues)
                    {
                        //get a free parameter #1 to use
                        int paramIndex = FindQueryParameter(queryParams);
                        if (paramIndex == -1)
                        {
                            throw new ApplicationException("No free query parameters available");
                        }
                        // The names differ only by slot index. Example: field "t.Type" with three
                        // values in slots 0, 1 and 2 gives the list "(@tType0, @tType1, @tType2)".
                        string paramName = String.Format("@{0}{1}", manyValueFilter.FilterField.Replace(".", "").Replace("(", "").Replace(")", ""), paramIndex);

                        string valueMatch = operatorString.Replace("like", "").Replace("not", "").Replace("{value}", value.ToString()).Trim();

                        if (!first) sbvalues.Append(", ");

                        // Each value gets its own slot even when it repeats, which matches the one
                        // slot per value that was counted.
                        queryParams[paramIndex] = new QueryParameter(paramName, operatorString.Contains("like") ? valueMatch : value);
                        sbvalues.Append(paramName);
                        first = false;
                    }

                    //add the ) to the where clause
                    sbvalues.Append(")");

                    //create the where clause with the inject parameters
                    string whereValue = operatorString.Replace("%", "").Replace("_", "").Replace("{value}", sbvalues.ToString()).Trim();
                    whereClause.Append(whereValue);
                }
                else
                {
                    whereClause.Append(operatorString);
                    whereClause.Append(" ");
                }
            }

            return whereClause.ToString();
        }

        /// <summary>
        /// Rewrites a null-valued Equal as IsNull and a null-valued NotEqual as NotNull, because an
        /// SQL comparison with NULL never matches. It changes the passed object in place and
        /// returns that same object.
        /// </summary>
        private SimpleFilterSpec PreProcessFilter(SimpleFilterSpec simpleFilter)
        {
            if (simpleFilter != null)
            {
                //if the filter value is null set to is null, if set to not equal, set it to is null

                if (simpleFilter.FilterValue == null && simpleFilter.FilterOperator == FilterOperator.Equal)
                {
                    simpleFilter.FilterOperator = FilterOperator.IsNull;
                }
                else if (simpleFilter.FilterValue == null && simpleFilter.FilterOperator == FilterOperator.NotEqual)
                {
                    simpleFilter.FilterOperator = FilterOperator.NotNull;
                }
            }

            return simpleFilter;
        }


        private string UpdateForEscapeCharacter(string filterValue, string whereValue, FilterOperator filterOperator)
        {
            string whereClause = whereValue;

            //Since the where values (path) could contain a single quote, we make sure to use escapt characters on this
            // ESCAPE belongs to LIKE only; after a comparison such as "= @value" it is a syntax error.
            if (!String.IsNullOrEmpty(filterValue) && filterOperator != FilterOperator.PathEquals && EnumUtils.GetEnumStringValue(filterOperator).Contains("like"))
            {
                if (filterValue.Contains("%") || filterValue.Contains("_") || EnumUtils.GetEnumStringValue(filterOperator).Contains("%"))
                {
                    whereClause = String.Format("{0} ESCAPE '{1}'", whereValue, Settings.Default.EscapeCharacter);
                }
            }

            return whereClause;
        }
    }
}
