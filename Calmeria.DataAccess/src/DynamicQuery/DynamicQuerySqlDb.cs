using Dapper;
using Calmeria.Cargo.DynamicQuery;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Calmeria.DataAccess.DynamicQuery
{
    [Log]
    public class DynamicQuerySqlDb : AbstractDataAccess
    {
        public static IEnumerable<TResult> ListDynamicResults<TFilter, TResult>(TFilter filter, string viewName, ITransactionHelper transaction)
            where TFilter : IDynamicQueryFilter
            where TResult : IDynamicQueryResult
        {
            // Builds the SQL text and fills the parameters in one pass, so every placeholder in
            // the query has a matching entry in parameters.
            string query = ConstructQuery(filter, viewName, out DynamicParameters parameters);

            return DapperHelper.Query<TResult>(query, parameters, transaction);
        }

        /// <summary>
        /// Handles construction of an SqlQuery from filtering values in the supplied object that is input
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter"></param>
        /// <param name="viewName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static string ConstructQuery<T>(T filter, string viewName, out DynamicParameters parameters)
            where T : IDynamicQueryFilter
        {
            List<string> whereConditions = new List<string>();
            parameters = new DynamicParameters();

            // Read before the loop so the ORDER BY check sees every column of the filter type,
            // including those whose value is null in this call.
            HashSet<string> allowedColumns = GetAllowedColumnNames<T>();
            // MaxRows and OrderByClause shape the query itself rather than filtering rows, so they
            // never become WHERE conditions.
            foreach (var property in typeof(T).GetProperties().Where(x => x.Name != "MaxRows" && x.Name != "OrderByClause"))
            {
                var value = property.GetValue(filter);
                // A null property means "no filter" for that field, so only set values narrow the
                // result; with every property null no WHERE clause is emitted.
                if (value != null)
                {
                    string name = property.Name;

                    // DateFrom and DateTo both bind to the single Date column as a range,
                    // inclusive at both ends.
                    if (name == "DateFrom")
                    {
                        whereConditions.Add($"Date >= {DataHelper.GetParameterName(name)}");
                    }
                    else if (name == "DateTo")
                    {
                        whereConditions.Add($"Date <= {DataHelper.GetParameterName(name)}");
                    }
                    else
                    {
                        var attr = property.GetCustomAttribute<DbColumnAttribute>();
                        // The parameter is named after the column when a DbColumnAttribute is
                        // present, so the name added to parameters below matches the placeholder
                        // used here.
                        name = attr?.ColumnName ?? PascalToSnakeCase(name);

                        whereConditions.Add($"{name} = {DataHelper.GetParameterName(name)}");
                    }

                    // Note that we do not need to construct the DataHelper.GetParameterName(parameter) in the SQL-strings. (Dapper
                    // matches each property on filter that is also there in the DB query)
                    parameters.Add(name, value);
                }
            }

            // MaxRows and viewName are placed into the text directly, not as parameters; only the
            // filter values are bound.
            StringBuilder queryBuilder = new StringBuilder($"SELECT TOP {filter.MaxRows} * FROM {viewName}");

            if (whereConditions.Any())
            {
                // "1 = 1" lets every real condition be joined with AND in the same way.
                queryBuilder.Append(" WHERE 1 = 1 AND ");
                queryBuilder.Append(string.Join(" AND ", whereConditions));
            }

            // Sanitize and validate ORDER BY clause
            string sanitizedOrderBy = SanitizeOrderByClause(filter.OrderByClause, allowedColumns);
            // The sanitizer throws on a missing or invalid clause, so every query built here must
            // carry an ORDER BY.
            queryBuilder.Append($" {sanitizedOrderBy}");

            return queryBuilder.ToString();
        }

        /// <summary>
        /// Extracts allowed column names from the filter type properties
        /// </summary>
        private static HashSet<string> GetAllowedColumnNames<T>()
            where T : IDynamicQueryFilter
        {
            var allowedColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var property in typeof(T).GetProperties())
            {
                // Skip non-column properties
                if (property.Name == "MaxRows" || property.Name == "OrderByClause")
                    continue;

                var attr = property.GetCustomAttribute<DbColumnAttribute>();
                if (attr != null)
                {
                    // Attribute column names are used exactly as written; the set is
                    // case-insensitive, so "Date" and "date" count as one entry.
                    allowedColumns.Add(attr.ColumnName);
                }
                else
                {
                    // Use the property name directly, converting from PascalCase to snake_case
                    // if needed (the DataModel uses C# properties, DB uses snake_case columns)
                    allowedColumns.Add(PascalToSnakeCase(property.Name));
                }
            }

            // Always allow "date" column as it's commonly used
            allowedColumns.Add("date");

            return allowedColumns;
        }

        /// <summary>
        /// Converts PascalCase to snake_case for column name matching
        /// </summary>
        private static string PascalToSnakeCase(string pascalCase)
        {
            // Null or empty input is returned unchanged rather than throwing.
            if (string.IsNullOrEmpty(pascalCase))
                return pascalCase;

            StringBuilder result = new StringBuilder();
            for (int i = 0; i < pascalCase.Length; i++)
            {
                char c = pascalCase[i];
                if (char.IsUpper(c))
                {
                    // No underscore before the first letter, so "DateFrom" becomes "date_from",
                    // not "_date_from". Consecutive capitals each get one, so "ID" becomes "i_d".
                    if (i > 0)
                        result.Append('_');
                    result.Append(char.ToLowerInvariant(c));
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Validates and sanitizes ORDER BY clause to prevent SQL injection
        /// </summary>
        /// <param name="orderByClause">The ORDER BY clause (e.g., "ORDER BY column1 ASC, column2 DESC")</param>
        /// <param name="allowedColumns">Set of allowed column names</param>
        /// <returns>Sanitized ORDER BY clause</returns>
        /// <exception cref="ArgumentException">Thrown when ORDER BY clause is invalid or contains disallowed patterns</exception>
        private static string SanitizeOrderByClause(string orderByClause, HashSet<string> allowedColumns)
        {
            // An empty clause is rejected, not treated as "no ordering", which makes OrderByClause
            // required on every filter.
            if (string.IsNullOrWhiteSpace(orderByClause))
                throw new ArgumentException("ORDER BY clause cannot be empty.");

            // List of forbidden patterns that indicate potential SQL injection
            string[] forbiddenPatterns = {
                ";", "--", "/*", "*/", "xp_", "sp_", "exec", "execute",
                "insert", "update", "delete", "drop", "truncate", "union",
                "select", "waitfor", "delay", "benchmark", "sleep",
                "case", "when", "then", "else", "end", "(", ")", "'", "\"",
                "@@", "char(", "nchar(", "varchar(", "nvarchar("
            };

            string lowerOrderBy = orderByClause.ToLowerInvariant();
            foreach (var pattern in forbiddenPatterns)
            {
                // Patterns that begin or end with a letter must sit at a word boundary there, so a
                // column such as "end_date" or "updated" is not taken for "end" or "update".
                string patternRegex = (char.IsLetter(pattern[0]) ? @"\b" : "") + Regex.Escape(pattern) + (char.IsLetter(pattern[pattern.Length - 1]) ? @"\b" : "");
                if (Regex.IsMatch(lowerOrderBy, patternRegex))
                    throw new ArgumentException($"ORDER BY clause contains forbidden pattern: {pattern}");
            }

            // Regex to match ORDER BY clause: ORDER BY column1 [ASC|DESC], column2 [ASC|DESC] ...
            var pattern2 = @"^\s*ORDER\s+BY\s+(.+)$";
            var match = Regex.Match(orderByClause, pattern2, RegexOptions.IgnoreCase);

            if (!match.Success)
                throw new ArgumentException("ORDER BY clause must start with 'ORDER BY'.");

            // Extract the part after ORDER BY
            string orderByPart = match.Groups[1].Value;

            // Split by commas, but be careful with potential commas inside function calls (none allowed due to forbidden patterns)
            string[] components = orderByPart.Split(',');

            var sanitizedComponents = new List<string>();
            foreach (var component in components)
            {
                string trimmed = component.Trim();
                if (string.IsNullOrWhiteSpace(trimmed))
                    throw new ArgumentException("ORDER BY clause contains empty column specification.");

                // Each part must be one bare identifier with an optional direction, so qualified
                // names like "t.col", brackets and expressions do not match.
                var componentMatch = Regex.Match(trimmed, @"^([a-zA-Z_][a-zA-Z0-9_]*)(\s+(ASC|DESC))?$", RegexOptions.IgnoreCase);
                if (!componentMatch.Success)
                    throw new ArgumentException($"Invalid ORDER BY component: '{trimmed}'. Only column names with optional ASC/DESC are allowed.");

                string columnName = componentMatch.Groups[1].Value;
                // With no direction given, ASC is written out explicitly, so "ORDER BY name"
                // returns as "ORDER BY name ASC".
                string direction = componentMatch.Groups[3].Success ? componentMatch.Groups[3].Value.ToUpperInvariant() : "ASC";

                // Validate column name against allowed columns
                if (!allowedColumns.Contains(columnName))
                {
                    throw new ArgumentException($"Column '{columnName}' is not allowed in ORDER BY clause.");
                }

                sanitizedComponents.Add($"{columnName} {direction}");
            }

            // The split always yields at least one part and empty parts throw above, so this count
            // is never zero in practice.
            if (sanitizedComponents.Count == 0)
                throw new ArgumentException("ORDER BY clause must specify at least one column.");

            return $"ORDER BY {string.Join(", ", sanitizedComponents)}";
        }
    }
}
