/*
 * Reads and clears per-position calculation state in the ansatt_dato, stemp_par and
 * stemp_par_resultater tables. Every method takes an optional transaction: when it is null the
 * statement runs on its own, otherwise it runs inside that transaction, so a caller can group
 * several deletes and reads into one unit. The date finders each return one DateTime from a MIN or
 * MAX scalar. The queries treat ansatt_dato_berkode above zero as a calculated day and zero or
 * below as an uncalculated one, and a missing result comes back as the empty date value of
 * Null2EmptyDateTime. ListAllPositionChains groups positions into ordered lists of ids, the same
 * shape that FindLatestCalculatedDayInChain accepts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using log4net;
using System.Diagnostics;
using System.Linq;

namespace Calmeria.DataAccess
{
    public class BeregningSqlDB : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(BeregningSqlDB));
        /// <summary>
        /// Named performance logger; in this class only ListAllPositionChains writes to it, and
        /// only when its debug level is enabled.
        /// </summary>
        private static readonly ITraceLog PerfLog = LogHelper.GetTraceLogger("CalculationPerformance");
        public BeregningSqlDB()
        {
            Log.TraceEntry();

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the stemp_par_resultater rows of one position whose dato lies between fraDato
        /// and tilDato, both ends included because SQL BETWEEN is inclusive.
        /// </summary>
        public void DeletePositionTimeDataStempParResultaterForPosition(long positionId, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fraDato, tilDato, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            // Each placeholder text comes from GetParameterName with the same name that is later
            // passed to GetParameter, so the two names must be kept identical when either is
            // changed.
            string deleteSql = @"DELETE FROM stemp_par_resultater WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + " AND dato BETWEEN " + DataHelper.GetParameterName("fraDato") + " AND " + DataHelper.GetParameterName("tilDato");
            IDataReader reader = null;

            try
            {
                // Both dates are converted with DateTime2dbDateTimeFormat before binding, as in
                // the other deletes and in FindFirstDayNotCalculated.
                var parameters = new[]
                {
                    DataHelper.GetParameter("ansattNr", positionId),
                    DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                };
                // The DELETE runs through ExecuteReader, and the returned reader is closed in the
                // finally block even if later code throws; if ExecuteReader itself throws, reader
                // stays null and nothing is closed.
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, deleteSql, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, deleteSql, parameters);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes stemp_par_resultater rows of every position in the inclusive date range; it uses
        /// ExecuteNonQuery, so there is no reader to close.
        /// </summary>
        public void DeletePositionTimeDataStempParResultaterForAllPositionsInDateRange(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[]
                {
                    DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                };
            string deleteSql = "DELETE FROM stemp_par_resultater WHERE dato BETWEEN " + DataHelper.GetParameterName("fraDato") + " AND " + DataHelper.GetParameterName("tilDato");
            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, deleteSql, parameters);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, deleteSql, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes one position's stemp_par rows in the inclusive date range, with the same
        /// reader-and-close pattern as the per-position results delete.
        /// </summary>
        public void DeletePositionTimeDataRegistrationPair(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, fraDato, tilDato, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            string deleteSql = @"DELETE FROM stemp_par WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + " AND dato BETWEEN " + DataHelper.GetParameterName("fraDato") + " AND " + DataHelper.GetParameterName("tilDato");
            IDataReader reader = null;

            try
            {
                var parameters = new[]
                {
                    DataHelper.GetParameter("ansattNr",ansattNr),
                    DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))

                };
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, deleteSql, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, deleteSql, parameters);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes stemp_par rows of all positions between the two dates, inclusive; it is the
        /// stemp_par counterpart of
        /// DeletePositionTimeDataStempParResultaterForAllPositionsInDateRange.
        /// </summary>
        public void SlettAnsattTidsDataStempPar(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[]
                {
                    DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                };
            string deleteSql = @"DELETE FROM stemp_par WHERE dato BETWEEN " + DataHelper.GetParameterName("fraDato") + " AND " + DataHelper.GetParameterName("tilDato");
            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, deleteSql, parameters);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, deleteSql, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Returns the earliest ansatt_dato day where ansatt_dato_berkode and ansatt_dato_godkjent
        /// are both zero. Only days inside a non-deleted position's start and end dates count, and
        /// only for employees who have started and not yet ended as of today. A null or empty
        /// positionsList means no position filter.
        /// </summary>
        public DateTime FindFirstDayNotCalculated(ITransactionHelper transaction, List<long> positionsList = null)
        {
            Log.TraceEntry(positionsList, transaction);

            // Removed -999 position from this query
            DateTime today = DateTime.Today;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string selectSql;
            // The employee start and end dates are checked against today, not against the day row.
            // An employee whose end date was yesterday therefore drops out entirely, even if some
            // of their days are still uncalculated.
            string baseQuery = @"SELECT min(ad.dato) earliest_not_calculated_date FROM ansatt_dato ad JOIN employee_position ep ON ad.ansatt_nr = ep.position_id JOIN employee e ON ep.employee_id = e.employee_id WHERE (e.employee_end_date IS NULL OR e.employee_end_date >= " 
                + DataHelper.GetParameterName("today") 
                + ") AND e.employee_start_date <= " 
                + DataHelper.GetParameterName("today1") 
                + @" AND e.employee_id != -999 AND ansatt_dato_berkode = 0 AND ansatt_dato_godkjent = 0 AND ep.deleted = 0 AND ep.position_start_date <= dato AND ( ep.position_end_date is null OR ep.position_end_date >= dato) ";
            if (positionsList == null || positionsList.Count == 0)
            {
                selectSql = baseQuery;
            }
            else
            {
                // The id list is expanded into the SQL text by ExpandInClause and appended to the
                // WHERE clause, so it adds no bound parameters.
                string positionIdsExpanded = SQLHelper.ExpandInClause("position_id IN ({0})", positionsList);
                string additionalWhereClause = " AND (" + positionIdsExpanded + ")";
                selectSql = baseQuery + (additionalWhereClause);
            }
            

            // today and today1 carry the same value; each placeholder in the text is bound under
            // its own name.
            var parameters = new[]
            {
                DataHelper.GetParameter("today", DataHelper.DateTime2dbDateTimeFormat(today)),
                DataHelper.GetParameter("today1", DataHelper.DateTime2dbDateTimeFormat(today))
            };
            // MIN over no matching rows gives NULL, which Null2EmptyDateTime turns into its empty
            // date value.
            DateTime dbDateTimeValue = DataHelper.Null2EmptyDateTime(transaction == null
                ? dataHelper.ExecuteScalar(CommandType.Text, selectSql, parameters)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, selectSql, parameters));

            Log.TraceExit(dbDateTimeValue);
            return dbDateTimeValue;
        }
        
        /// <summary>
        /// Returns the earliest day still needing calculation across the given positions, raised
        /// per position to a cutoff date when it lies before it.
        /// </summary>
        public DateTime FindEarliestUncalculatedDayLimitedByTimeData(IEnumerable<long> positions, ITransactionHelper transaction)
        {
            Log.TraceEntry(positions, transaction);
            // Per position, the inner query takes the earliest day with ansatt_dato_berkode at or
            // below zero and replaces it with the cutoff if it is earlier; the outer MIN picks the
            // smallest. The cutoff is the wt_system value for the time_data_oldest key as a
            // datetime, or, when that is null, today minus prog_param_6 days from the wt_prog row
            // named by deletingTimeData. Example: earliest day 20 days ago with a cutoff 10 days
            // ago yields 10 days ago for that position. The {0} slot receives the position filter.
            string selectSql = @"
            select min (Uberegnet_start) as earliest_uncalculated
            from (
	            select position_id, min(ad.dato) as [Tidligste uberegnede],
	            (coalesce( (select convert(datetime,(select wt_system_verdi from wt_system where wt_system_nokkel = " + DataHelper.GetParameterName("timeDataOldestEnumValue") + @"))), (select DateAdd(day,-prog_param_6,getdate()) from wt_prog where prog_navn = " + DataHelper.GetParameterName("deletingTimeData") + "))) as tidsdata,\r\n\t            case when\r\n\t\t            min(ad.dato) < (coalesce( (select convert(datetime,(select wt_system_verdi from wt_system where wt_system_nokkel = " + DataHelper.GetParameterName("timeDataOldestEnumValue1") + @"))), (select DateAdd(day,-prog_param_6,getdate()) from wt_prog where prog_navn = " + DataHelper.GetParameterName("deletingTimeData1") + @")))
	            then
		            (coalesce( (select convert(datetime,(select wt_system_verdi from wt_system where wt_system_nokkel = " + DataHelper.GetParameterName("timeDataOldestEnumValue2") + @"))), (select DateAdd(day,-prog_param_6,getdate()) from wt_prog where prog_navn = " + DataHelper.GetParameterName("deletingTimeData2") + ")))\r\n\t            else min(ad.dato) end as Uberegnet_Start\r\n\t            from ansatt_dato ad\r\n\t            join employee_position ep on ad.ansatt_nr = ep.position_id AND ad.dato >= ep.position_start_date\r\n\t            where ansatt_dato_berkode <=0\r\n                {0}\r\n                AND ep.deleted = 0\r\n\t            group by position_id\r\n\t            ) data\r\n        ";
            try
            {
                List<long> positionsList = positions.ToList();
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                // An empty list leaves {0} empty, so every non-deleted position is considered; a
                // null sequence throws at ToList and is logged and rethrown by the catch.
                string inPositionClause = positionsList.Count > 0
                    ? string.Format(SQLHelper.ExpandInClause("AND position_id IN ({0})", positionsList))
                    : "";

                string selectSqlToExecute = string.Format(selectSql, inPositionClause);

                // The cutoff expression appears three times in the SQL, so its two values are
                // bound under three suffixed names each, and all six entries must stay in the
                // list.
                var timeDataOldestEnumValue = wtSystemNokkelEnum.time_data_oldest.ToString();
                var deletingTimeData = "Sletting av tidsdata";
                var parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("timeDataOldestEnumValue", timeDataOldestEnumValue),
                    DataHelper.GetParameter("deletingTimeData", deletingTimeData),
                    DataHelper.GetParameter("timeDataOldestEnumValue1", timeDataOldestEnumValue),
                    DataHelper.GetParameter("deletingTimeData1", deletingTimeData),
                    DataHelper.GetParameter("timeDataOldestEnumValue2", timeDataOldestEnumValue),
                    DataHelper.GetParameter("deletingTimeData2", deletingTimeData)
                };


                DateTime dbDateTimeValue = DataHelper.Null2EmptyDateTime(transaction == null
                    ? dataHelper.ExecuteScalar(CommandType.Text, selectSqlToExecute, parameters.ToArray())
                    : dataHelper.ExecuteScalar(transaction, CommandType.Text, selectSqlToExecute, parameters.ToArray()));

                Log.TraceExit(dbDateTimeValue);
                return dbDateTimeValue;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
        }

        /// <summary>
        /// Each position's latest calculated day is taken first (ansatt_dato_berkode above zero, on
        /// or after the position start), and the smallest of those is returned. Example: position A
        /// last calculated on day 10 and B on day 7 gives day 7. A position with no calculated day
        /// forms no group and so does not affect the MIN.
        /// </summary>
        public DateTime FindLatestCalculatedDay(IEnumerable<long> positions, ITransactionHelper transaction)
        {
            List<long> positionsList = positions.ToList();
            Log.TraceEntry(positionsList, transaction);

            // The IN list is written straight into the SQL text, so this query binds no
            // parameters; an empty list means all non-deleted positions.
            string inPositionClause = positionsList.Count > 0
            ? string.Format(SQLHelper.ExpandInClause("AND position_id IN ({0})", positionsList))
            : "";


            var selectSql =
                @"
            SELECT MIN(Seneste_beregnede) AS latest_calculated
            FROM (
	            SELECT position_id, MAX(ad.dato) AS Seneste_beregnede
	            FROM ansatt_dato ad
	            JOIN employee_position ep ON ad.ansatt_nr = ep.position_id AND ad.dato >= ep.position_start_date
	            WHERE ansatt_dato_berkode > 0
                " + inPositionClause + @"
                AND ep.deleted = 0
	            GROUP BY position_id
	            ) data
        ";
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
           
            DateTime dbDateTimeValue = DataHelper.Null2EmptyDateTime(transaction == null
                ? dataHelper.ExecuteScalar(CommandType.Text, selectSql)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, selectSql));

            Log.TraceExit(dbDateTimeValue);
            return dbDateTimeValue;

        }

        /// <summary>
        /// Unlike FindLatestCalculatedDay, this takes one MAX over all calculated days of every
        /// listed position. With A at day 10 and B at day 7 it returns day 10.
        /// </summary>
        public DateTime FindLatestCalculatedDayInChain(IEnumerable<long> positionChain, ITransactionHelper transaction)
        {
            List<long> positionsList = positionChain.ToList();
            Log.TraceEntry(positionsList, transaction);

            string inPositionClause = positionsList.Count > 0
            ? SQLHelper.ExpandInClause("AND position_id IN ({0})", positionsList)
            : "";

            var selectSql = $@"select max(ad.dato)
        FROM ansatt_dato ad
            JOIN employee_position ep ON ad.ansatt_nr = ep.position_id AND ad.dato >= ep.position_start_date
            WHERE ansatt_dato_berkode > 0
        {inPositionClause}
        AND ep.deleted = 0";




            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            DateTime dbDateTimeValue = DataHelper.Null2EmptyDateTime(transaction == null
                ? dataHelper.ExecuteScalar(CommandType.Text, selectSql)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, selectSql));

            Log.TraceExit(dbDateTimeValue);
            return dbDateTimeValue;

        }

        /// <summary>
        /// getting the earliest entry where Calender is found in the database
        /// this is used in list over employees on which month to start 
        /// calculations if calculations not done yet.
        /// </summary>
        public DateTime FindFirstDayWithResults(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            // Reads every ansatt_dato row, calculated or not and of any position; an empty table
            // yields the empty date from Null2EmptyDateTime.
            string selectSql = "SELECT Min(dato) FROM ansatt_dato";
            DateTime dbDateTimeValue = DataHelper.Null2EmptyDateTime(transaction == null
                ? dataHelper.ExecuteScalar(CommandType.Text, selectSql)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, selectSql));

            Log.TraceExit(dbDateTimeValue);
            return dbDateTimeValue;
        }

        // Hvis personer har kalenderdager inne som hører til skjemaer som blir endret, må beregningen starte
        // allerede tidligere slik at skjemaet blir beregnet med kalenderdager i skjemaet og ikke som fritidsdager.
        public DateTime FindEarliestDateToGetGlobalDataForCalculation(IEnumerable<long> positions,
            ITransactionHelper transaction)
        {
            // positions must be non-null, because ToList runs on it before the empty check further
            // down.
            List<long> positionsList = positions.ToList();
            Log.TraceEntry(positionsList, transaction);

            // En kalender må har være hentet da kalender ble lest inn.
            var selectSql = @"
            select
	            min (case when (first_schemadate is not null and first_schemadate > calculationstart) then first_schemadate else calculationstart end) startdate
	            --case when (first_schemadate is not null and first_schemadate > calculationstart) then first_schemadate else calculationstart end startdate,*
            from (
	            select
		            case when (oldest_uncalculated is null and newest_calculated is null) then position_start_date    -- if no ansatt_dato, use position start date
		            else case when (oldest_uncalculated is null) then dateadd(day,1,newest_calculated) else oldest_uncalculated end -- otherwise use day after latest calculated - if any calculated. Otherwise use oldest calculated
		            end calculationstart,
		            case when (oldest_calendar is null or oldest_calendar > oldest_deviation) then oldest_deviation else oldest_calendar end as first_schemadate,
                    position_end_date
		            --,*
	            from (
		            select
			            position_id,
			            position_start_date,
                        position_end_date,
			            (select dato from ansatt_dato ad  where ansatt_nr = position_id and ansatt_dato_berkode <= 0 and dato = (select min(dato) from ansatt_dato ad2 where ansatt_nr = position_id and ansatt_dato_berkode <= 0)) oldest_uncalculated,
			            (select dato from ansatt_dato ad3 where ansatt_nr = position_id and ansatT_dato_berkode  > 0 and dato = (select max(dato) from ansatt_dato ad4 where ansatt_nr = position_id and ad4.ansatt_dato_berkode > 0)) newest_calculated,
			            (select ansatt_kalender_fra_dato from ansatt_kalender where ansatt_nr = position_id and ansatt_kalender_fra_dato = (select min(ansatt_kalender_fra_dato) from ansatt_kalender where ansatt_nr = position_id)) oldest_calendar,
			            (select dato from ansatt_avvik_kalender where ansatt_nr = position_id and dato = (select min(dato) from ansatt_avvik_kalender where ansatt_nr = position_id)) as oldest_deviation
		            from employee_position ep
		            where
			            {0}
			            --and ( position_end_date is null or position_end_date > DATEADD(day,-2,getdate()))
                        AND ep.deleted = 0
		            ) data
	            ) data2
            where
                --filter out positions that should calculate from the day after position ends.
				position_end_date is null
				or (case when (first_schemadate is not null and first_schemadate > calculationstart) then first_schemadate else calculationstart end <= position_end_date)
            --order by case when (first_schemadate is not null and first_schemadate > calculationstart) then first_schemadate else calculationstart end asc
        ";
            DateTime dbDateTimeValue;
            // The later of calculationstart and first_schemadate becomes the position's start;
            // positions whose start falls after their end date are dropped, and MIN returns the
            // earliest remaining start. Example: calculationstart day 5 and first_schemadate day 8
            // give day 8, and if the position ended on day 6 it is left out. The query runs inside
            // this using block, before the helper is disposed.
            using (var inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "FindEarliestDateToGetGlobalDataForCalculation"))
            {
                // With no positions, the predicate position_id > 0 replaces the helper's IN part,
                // so every position with a positive id is included.
                var inPart = positions != null && positions.Any()
                    ? inPartHelper.GetInPart(positions, "position_id")
                    : "position_id > 0";
                // {0} is the only brace pair in the SQL text, so string.Format inserts just the
                // position predicate.
                var sqlToExecute = string.Format(selectSql, inPart);

                var dataHelper = DataHelper.GetDataHelperObject();
                dbDateTimeValue = DataHelper.Null2EmptyDateTime(transaction == null
                    ? dataHelper.ExecuteScalar(CommandType.Text, sqlToExecute)
                    : dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlToExecute));
            }

            Log.TraceExit(dbDateTimeValue);
            return dbDateTimeValue;
        }

        /// <summary>
        /// Splits the non-deleted positions, except id -999999, into chains of position ids.
        /// Consecutive rows with the same employee and the same non-empty correlation id form one
        /// chain, kept in start-date order by the ORDER BY. No rows give an empty list.
        /// </summary>
        public List<List<long>> ListAllPositionChains(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // The stopwatch starts only when performance debug logging is on; the logged values
            // are milliseconds since the method began.
            var stopwatch = new Stopwatch();
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($@"      CalculationSqlDB: ListAllPositionChains started.");
                stopwatch.Start();
            }

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var returnValue = new List<List<long>>();
            // The loop compares each row only with the previous one, so this ORDER BY is what puts
            // all rows of one employee and correlation id next to each other.
            string selectSql = "SELECT position_id, employee_id, position_correlation_id, position_start_date FROM employee_position WHERE deleted = 0 AND position_id <> -999999 ORDER BY employee_id, position_correlation_id, position_start_date";

            try
            {
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, selectSql)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, selectSql);
                var positionChainReader = new PositionChainReader(dataReader);

                if (PerfLog.IsDebugEnabled)
                {
                    PerfLog.Debug($@"      CalculationSqlDB: ListAllPositionChains Query completed at {stopwatch.ElapsedMilliseconds}");
                }

                (int employeeId, long positionId, string correlationId, DateTime startDate) lastChain = new();
                List<long> currentChain = null;

                // Example: rows (E1,c1,P1), (E1,c1,P2), (E1,c2,P3), (E2,c2,P4) give
                // [[P1,P2],[P3],[P4]]. A row with a null or empty correlation id always forms a
                // chain of its own, because it can neither join the previous chain nor match the
                // next row.
                while (positionChainReader.Read())
                {
                    if (currentChain == null)
                    {
                        // Handle first entry
                        currentChain = new List<long> { positionChainReader.PositionId };
                        // The list is stored in the result before it is filled, so later Add calls
                        // on currentChain extend the stored chain in place.
                        returnValue.Add(currentChain);
                    }
                    // 1. Same employee (nb. most chains belong to one employee)
                    // 2. A chain
                    // 3. Chain has same correlation id (chains are often grouped by employee id)
                    else if (lastChain.employeeId == positionChainReader.EmployeeId
                        && lastChain.correlationId == positionChainReader.CorrelationId
                        && !string.IsNullOrEmpty(positionChainReader.CorrelationId))
                    {
                        // Add position to chain
                        currentChain.Add(positionChainReader.PositionId);
                    }
                    else
                    {
                        // Handle chain with correlation id (not previously found) OR position with no correlation id (missing chain)
                        currentChain = new List<long> { positionChainReader.PositionId };
                        returnValue.Add(currentChain);
                    }

                    lastChain = (positionChainReader.EmployeeId, positionChainReader.PositionId, positionChainReader.CorrelationId, positionChainReader.StartDate);
                }
                if (PerfLog.IsDebugEnabled)
                {
                    PerfLog.Debug($@"      CalculationSqlDB: Items Created at {stopwatch.ElapsedMilliseconds}");
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }
    }
}
