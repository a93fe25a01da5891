/*
 * Loads schema data for the calculation: the ber_tider rows of given schemas, grouped by schema
 * number, and the set of schema numbers that given positions use in a date range through
 * calendars, corrected days and deviations. Both methods run on the transaction when one is given,
 * otherwise on their own, and close their reader in a finally block.
 */
using Calmeria.Cargo;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess
{
    public partial class BeregningskjemaSqlDB : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(BeregningskjemaSqlDB));

        /// <summary>
        /// This method returns a list of groups of CalculationTimesCargo
        /// Each group has a unique schema number and the id of the schema is the dictionary key
        /// </summary>
        public Dictionary<int, List<CalculationTimesCargo>> ListCalculationTimesCargosForSchemas(IEnumerable<int> schemas, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemas, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var returnValue = new Dictionary<int, List<CalculationTimesCargo>>();

            // ExpandInClause writes the schema numbers into the SQL text, so the query binds no
            // parameters.
            var inWhereClause = " WHERE " + SQLHelper.ExpandInClause("skjema_nr IN({0})", schemas);
            // Ordering by skjema_nr and then ber_tider_dag_nr keeps each schema's list in
            // ascending day order as rows are appended below.
            var selectSql = string.Format("SELECT * FROM ber_tider {0} ORDER BY skjema_nr, ber_tider_dag_nr asc", inWhereClause);

            try
            {
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, selectSql)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, selectSql);
                // The wrapper reads columns of the current row, so the loop advances the
                // underlying reader and then takes the values through the wrapper.
                var calculationTimesReader = new CalculationTimesReader(reader);
                while (reader.Read())
                {
                    var calculationTimesCargo = new CalculationTimesCargo(calculationTimesReader.CalculationTimeFromTime, 
                        calculationTimesReader.TimeTypeNr, 
                        calculationTimesReader.SchemaNr, 
                        calculationTimesReader.CalculationTimeDayNumber, 
                        calculationTimesReader.CategoryNr, 
                        calculationTimesReader.CalculationTimesName,
                        calculationTimesReader.CalculationRoundingBefore,
                        calculationTimesReader.CalculationRoundingAfter);

                    // A schema with no ber_tider rows never gets a key, so a lookup must handle a
                    // missing key rather than expect an empty list.
                    if (!returnValue.ContainsKey(calculationTimesCargo.SchemaNr))
                    {
                        returnValue.Add(calculationTimesCargo.SchemaNr, new List<CalculationTimesCargo>());
                    }
                    
                    returnValue[calculationTimesCargo.SchemaNr].Add(calculationTimesCargo);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        /// <summary>
        /// Agregates results of multiple queries, which check time data for different properties (calendar, day types and deviations), which are related to employee work schema.
        /// </summary>
        public List<int> ListSchemasUsedByEmployeesInDateRange(List<long> positions, DateTime start, DateTime end, ITransactionHelper transaction)
        {
            Log.TraceEntry(positions, start, end, transaction);

            var returnValue = new List<int>();
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            var whereIn = string.Format(SQLHelper.ExpandInClause("ansatt_nr in ({0})", positions));
            // Six queries are joined by UNION, which also removes duplicates, so each schema
            // number appears at most once. The six give skjema_nr and skjema_nr_prod of calendar
            // days in the range, for calendars assigned on or before end; the corrected m and p
            // schema numbers of ansatt_dato days in the range; and mskjema and pskjema of
            // deviation days in the range. The last four parts exclude null and -1, and all six
            // share one position filter through the {0} slots.
            var sql = string.Format(@"
            SELECT DISTINCT skjema_nr FROM ansatt_kalender ak JOIN kalender_data kd ON
                ak.kalender_nr = kd.kalender_nr AND kd.dato BETWEEN " + DataHelper.GetParameterName("start") + " AND " + DataHelper.GetParameterName("end") + " WHERE ak.ansatt_kalender_fra_dato <= " + DataHelper.GetParameterName("end1") + @" AND ({0})

            UNION
            SELECT DISTINCT ansatt_dato_korr_mskjema FROM ansatt_dato WHERE dato BETWEEN " + DataHelper.GetParameterName("start1") + " AND " + DataHelper.GetParameterName("end2") + @" AND
                ansatt_dato_korr_mskjema IS NOT NULL AND ansatt_dato_korr_mskjema <> -1 AND ({0})

            UNION
            SELECT DISTINCT mskjema FROM ansatt_avvik_kalender WHERE dato BETWEEN " + DataHelper.GetParameterName("start2") + " AND " + DataHelper.GetParameterName("end3") + @" AND mskjema IS NOT NULL AND mskjema <> -1 AND ({0})

            UNION
            SELECT DISTINCT skjema_nr_prod FROM ansatt_kalender ak JOIN kalender_data kd ON
                ak.kalender_nr = kd.kalender_nr AND kd.dato BETWEEN " + DataHelper.GetParameterName("start3") + " AND " + DataHelper.GetParameterName("end4") + " WHERE ak.ansatt_kalender_fra_dato <= " + DataHelper.GetParameterName("end5") + @" AND ({0})

            UNION
            SELECT DISTINCT ansatt_dato_korr_pskjema FROM ansatt_dato WHERE dato BETWEEN " + DataHelper.GetParameterName("start4") + " AND " + DataHelper.GetParameterName("end6") + @" AND
                ansatt_dato_korr_pskjema IS NOT NULL AND ansatt_dato_korr_pskjema <> -1 AND ({0})

            UNION
            SELECT DISTINCT pskjema FROM ansatt_avvik_kalender WHERE dato BETWEEN " + DataHelper.GetParameterName("start5") + " AND " + DataHelper.GetParameterName("end7") + @" AND pskjema IS NOT NULL AND pskjema <> -1 AND ({0})
            ", whereIn);

            try
            {
                // Every placeholder has its own name, so the same start and end values are bound
                // fourteen times; each name must match the one written into the SQL above.
                var parameters = new[]{
                DataHelper.GetParameter("start", start),
                DataHelper.GetParameter("end", end),
                DataHelper.GetParameter("end1", end),
                DataHelper.GetParameter("start1", start),
                DataHelper.GetParameter("end2", end),
                DataHelper.GetParameter("start2", start),
                DataHelper.GetParameter("end3", end),
                DataHelper.GetParameter("start3", start),
                DataHelper.GetParameter("end4", end),
                DataHelper.GetParameter("end5", end),
                DataHelper.GetParameter("start4", start),
                DataHelper.GetParameter("end6", end),
                DataHelper.GetParameter("start5", start),
                DataHelper.GetParameter("end7", end)
                };
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                while (reader.Read())
                {
                    // The two calendar parts do not filter out nulls, so a NULL schema number can
                    // reach the reader and is skipped here.
                    if (reader[0] != DBNull.Value)
                    {
                        returnValue.Add(Convert.ToInt32(reader[0]));
                    }
                }

                Log.TraceExit(returnValue);
                return returnValue;
            }
            catch (Exception e)
            {
                // Failures are logged and rethrown unchanged; the finally block still closes the
                // reader.
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }
    }
}
