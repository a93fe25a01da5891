/*
 * Builds and runs one paged SQL Server query that lists calculation schemes for a selection list.
 * BuildListingQueryWithParams collects optional fragments from BuildOrderQuery,
 * GetSchemeMiniFilterQuery and GetWorkHoursFilterPart, splices their SQL into a fixed template and
 * merges their Dapper parameters into one set. Each row carries the id, the names, the work length
 * as decimal hours, and the scheme's first start time and last end time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using log4net;
using Calmeria.Cargo.Beregning.SchemeListing;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess.Beregning
{
	[Log]
	public class CalculationSchemeListingSqlDb : AbstractDataAccess
	{
		/// <summary>
		/// Turns the work length time column into decimal hours rounded to two places; 07:45:36
		/// gives 7 + 0.75 + 0.01 = 7.76. The same expression is selected as WorkHours and searched
		/// by the text filter.
		/// </summary>
		private static readonly string _workLengthAsTime = $@"ROUND(
            (DATEPART(hour, {CalculationSchemeTableColumns.WorkLength}))
                + (CAST(DATEPART(minute, {CalculationSchemeTableColumns.WorkLength}) AS FLOAT) / 60)
                + (CAST(DATEPART(second, {CalculationSchemeTableColumns.WorkLength}) AS FLOAT) / 60 / 60)
            , 2)";

		public static List<CalculationSchemeSelectionItem> ListCalculationSchemeSelectionsForUser(
			string userId,
			CalculationSchemeLoadingOptions options,
			ITransactionHelper transaction)
		{
			var query = BuildListingQueryWithParams(userId, options);

			return DapperHelper.Query<CalculationSchemeSelectionItem>(query.Query, query.DynamicParameters, transaction)
				.AsList();
		}

		private static QueryWithParameters BuildListingQueryWithParams(
			string userId,
			CalculationSchemeLoadingOptions options)
		{
			var (orderSql, orderJoinQuery, orderJoinJoinQuery) = BuildOrderQuery(options);

			var miniFilterWithParams = GetSchemeMiniFilterQuery(options.Filter, options.FilterByColumn);
			var miniFilter = miniFilterWithParams?.Query;

			var dbParameters = new DynamicParameters();
			var userFilterJoinPart = "";
			var userFilterWherePart = "";
			// With a user id, schemes are limited to the number ranges of the user's linked schema
			// series. A user with no linked series keeps every scheme because ss stays null. With
			// a series 100–199, scheme 150 passes and scheme 250 is dropped.
			if (userId != null)
			{
				dbParameters.Add("userId", DataHelper.EmptyString2Null(userId).ToString());

				userFilterJoinPart = $@"LEFT JOIN BrukerSchemaSeries bss ON bss.BrukerId = {DataHelper.GetParameterName("userId")}
                        LEFT JOIN SchemaSeries ss ON ss.SchemaSeriesID = bss.SchemaSeriesID
                    ";

				userFilterWherePart = $@" AND (ss.SchemaSeriesID IS NULL OR {CalculationSchemeTableColumns.SchemeId} BETWEEN ss.FromNr AND ss.ToNr)";
			}

			var workHoursMiniFilter = GetWorkHoursFilterPart(options);
			var workHoursFilterWhere = workHoursMiniFilter?.Query ?? "";

			// Every optional fragment starts with AND, hence WHERE 1=1. For each scheme, btStart
			// and btEnd use ROW_NUMBER to pick the earliest row of time type 100 and the latest
			// row of type 101. The LEFT JOINs keep schemes that have no such rows, with null
			// times. FETCH is added only for a non-zero take, so a take of 0 returns every row
			// after the skipped ones. Skip 20 with take 10 gives rows 21 to 30.
			var sql = $@"
                    {orderJoinQuery?.Query}

                    WITH btStart AS (
                        SELECT
                            skjema_nr,
                            ber_tider_fra_klokke AS {CalculationSchemeTableColumns.StartTime},
                            ber_tider_dag_nr AS {CalculationSchemeTableColumns.StartDay},
                            ROW_NUMBER() OVER (PARTITION BY skjema_nr ORDER BY ber_tider_dag_nr ASC, ber_tider_fra_klokke ASC) AS rn
                        FROM ber_tider
                        WHERE ber_tids_typer_nr = 100
                    ),
                    btEnd AS (
                        SELECT
                            skjema_nr,
                            ber_tider_fra_klokke AS {CalculationSchemeTableColumns.EndTime},
                            ber_tider_dag_nr AS {CalculationSchemeTableColumns.EndDay},
                            ROW_NUMBER() OVER (PARTITION BY skjema_nr ORDER BY ber_tider_dag_nr DESC, ber_tider_fra_klokke DESC) AS rn
                        FROM ber_tider
                        WHERE ber_tids_typer_nr = 101
                    )
                    SELECT {CalculationSchemeTableColumns.SchemeId} as Id,
                           {CalculationSchemeTableColumns.Name} as Name,
                           {CalculationSchemeTableColumns.ShortName} as ShortName,
                           {_workLengthAsTime} as WorkHours,
                           btStart.{CalculationSchemeTableColumns.StartTime},
                           btStart.{CalculationSchemeTableColumns.StartDay},
                           btEnd.{CalculationSchemeTableColumns.EndTime},
                           btEnd.{CalculationSchemeTableColumns.EndDay}
                    FROM beregningsskjema bs
                    LEFT JOIN btStart ON bs.skjema_nr = btStart.skjema_nr AND btStart.rn = 1
                    LEFT JOIN btEnd ON bs.skjema_nr = btEnd.skjema_nr AND btEnd.rn = 1
                    {orderJoinJoinQuery?.Query}
                    {userFilterJoinPart}
                    WHERE 1=1 {miniFilter} {workHoursFilterWhere} {userFilterWherePart}
                    ORDER BY {orderSql}
                    OFFSET ({options.NrOfItemsToSkip}) ROWS {(options.NrOfItemsToTake != 0 ? $"FETCH NEXT ({options.NrOfItemsToTake}) ROWS ONLY" : null)}
                ";

			// The fragments refer to their parameters by name in the final SQL, so every
			// fragment's parameters must be merged here.
			if (miniFilterWithParams != null)
			{
				dbParameters.AddDynamicParams(miniFilterWithParams.DynamicParameters);
			}

			if (workHoursMiniFilter != null)
			{
				dbParameters.AddDynamicParams(workHoursMiniFilter.DynamicParameters);
			}

			if (orderJoinQuery != null)
			{
				dbParameters.AddDynamicParams(orderJoinQuery.DynamicParameters);
			}

			if (orderJoinJoinQuery != null)
			{
				dbParameters.AddDynamicParams(orderJoinJoinQuery.DynamicParameters);
			}

			return new QueryWithParameters(sql, dbParameters);
		}

		private static QueryWithParameters GetWorkHoursFilterPart(CalculationSchemeLoadingOptions options)
		{
			// Applies only when the option asks for schemes without work hours. It then matches a
			// work length equal to the DATETIME_MINVALUE_FOR_WINTID value.
			if (!options.OnlyFetchSchemesWithoutWorkHours)
			{
				return null;
			}

			var dbParameters = new DynamicParameters();
			dbParameters.Add("noWorkHours", PublicConstants.DATETIME_MINVALUE_FOR_WINTID());

			return new QueryWithParameters(
				$"AND bs.skjema_arb_lengde = {DataHelper.GetParameterName("noWorkHours")}",
				dbParameters);
		}

		/// <summary>
		/// Returns the ORDER BY text plus two optional join fragments. The template places the
		/// first fragment before the WITH clause and the second after the scheme joins.
		/// </summary>
		private static (string Order, QueryWithParameters Temp, QueryWithParameters Temp2) BuildOrderQuery(
			CalculationSchemeLoadingOptions options)
		{
			QueryWithParameters orderJoinQuery = null;
			QueryWithParameters orderJoinJoinQuery = null;

			var orderSql = "";
			var orderDirection = options.OrderAscending ? "ASC" : "DESC";
			// Any order other than Selected comes straight from the options. Selected builds the
			// join fragments and the order only when scheme ids were given; otherwise the order
			// stays empty.
			if (options.SchemeOrder != SchemeOrderType.Selected)
			{
				orderSql = options.GetOrderFromSchemeOrderType(orderDirection);
			}
			else if (options.SelectedSchemeIds?.Any() == true)
			{
				using (var inPartHelper = new SqlInPartHelper(null))
				{
					(orderJoinQuery, orderJoinJoinQuery) = inPartHelper.GetJoinIdsWithListPart(
						options.SelectedSchemeIds,
						CalculationSchemeTableColumns.SchemeId, shouldAddLeft: true);
				}

				orderSql = options.GetOrderFromSchemeOrderType(orderDirection);
			}

			// Add Scheme Id order by default
			if (!orderSql.Contains("skjema_nr"))
			{
				if (orderSql.Length > 0)
				{
					orderSql += ", ";
				}

				// The scheme id tiebreak gives paging a stable order and keeps ORDER BY non-empty,
				// which OFFSET requires. An empty order becomes just the id ascending.
				orderSql += $"{CalculationSchemeTableColumns.SchemeId} ASC";
			}

			return (orderSql, orderJoinQuery, orderJoinJoinQuery);
		}

		private static QueryWithParameters GetSchemeMiniFilterQuery(string filter, string filterByColumn)
		{
			if (string.IsNullOrWhiteSpace(filter))
			{
				return null;
			}

			// The filter is trimmed and lower-cased, and each % becomes [%], so SQL Server LIKE
			// treats it as a literal character.
			var filterSql = filter.Trim().ToLowerInvariant().Replace("%", "[%]");
			var dbParameters = new DynamicParameters();

			List<string> columnList;
			var andOrSql = new List<string>();
			var searchableColumns = new List<string>
			{
				CalculationSchemeTableColumns.SchemeId,
				CalculationSchemeTableColumns.Name,
				CalculationSchemeTableColumns.ShortName,
				_workLengthAsTime,
			};
			if (string.IsNullOrEmpty(filterByColumn))
			{
				columnList = searchableColumns;
			}
			else
			{
				// An explicit column must match a searchable entry, ignoring case, or
				// ArgumentException is thrown. The text spliced into the SQL is the list entry,
				// not the caller's string.
				var matchedColumn = searchableColumns.FirstOrDefault(
					c => string.Equals(c, filterByColumn.Trim(), StringComparison.OrdinalIgnoreCase));
				if (matchedColumn == null)
				{
					throw new ArgumentException("Unknown filter column.", nameof(filterByColumn));
				}

				columnList = new List<string> { matchedColumn };
			}

			foreach (var column in columnList)
			{
				// The scheme id gets only a trailing wildcard, which makes it a prefix match,
				// while the other columns match anywhere. A filter of 12 finds scheme 120 but not
				// 312, and any name containing 12.
				var colJoker = column != CalculationSchemeTableColumns.SchemeId ? "'%' + " : "";
				var parameterQuery = "(" + colJoker + " " + DataHelper.GetParameterName("col") + " + '%')";

				andOrSql.Add($"{column} LIKE ({parameterQuery})");
				// All columns share one col parameter; re-adding the name replaces the value,
				// which is the same each time. The tests are joined with OR, so a row passes when
				// any column matches.
				dbParameters.Add("col", filterSql);
			}

			var andOrCombined = string.Join(" OR ", andOrSql);

			return new QueryWithParameters(
				$" AND ({andOrCombined})",
				dbParameters);
		}
	}
}
