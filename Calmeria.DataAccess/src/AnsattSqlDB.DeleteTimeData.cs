/*
 * Reads and deletes a position's time and setup data in the database. The reads cover AML setups,
 * wage group periods, cost center periods, supplements (ansatt_tillegg) and deviation calendar
 * history. The deletes cover stampings, deviations, deviation calendar rows and their history,
 * supplements and planned absences, and the methods also clear corrected schemas and flag inbox
 * notices as deleted. Most methods build SQL whose placeholders come from
 * DataHelper.GetParameterName and bind values with DataHelper.GetParameter. They call the
 * transactional overload when a transaction is given and the plain overload when it is null.
 * Readers are closed in finally blocks, so an exception still releases them, and a few methods use
 * DapperHelper instead. The methods share no state, but some read rows that others delete, so
 * callers must order them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.AnsattTilordning;
using Calmeria.DataAccess.Shared;

using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Klassen AnsattSqlDataAccess inneholder SQL for funksjonaliteten for datatilgang mot databasen for Calmeria Admin Service.
    /// </summary>
    public partial class AnsattSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// AMLs setups for position id
        /// </summary>
        /// <param name="employeeId">the employee id</param>
        /// <param name="transaction">trasnaction object</param>
        /// <returns>list of aml setup related to position</returns>
        [Log()]
        public RelationCargoList<EmployeeAMLSetupCargo> ListEmployeeAMLSetups(int employeeId, ITransactionHelper transaction)
        {
            // Column aliases match the EmployeeAMLSetupCargo property names, which is how Dapper
            // fills each cargo; rows come back in from_date order, oldest setup first.
            var query = @"SELECT employee_aml_setup_id AS EmployeeAmlSetupId,employee_id AS EmployeeId,
                                aml_setup_id AS AmlSetupId, from_date AS SetupFromDate, to_date AS SetupToDate
                                FROM employee_aml_setup
                                WHERE employee_id = @employeeId
                                ORDER BY from_date";

            // AsList materialises the whole result at once; an employee with no setups gives an
            // empty list here, not null.
            var result = DapperHelper.Query<EmployeeAMLSetupCargo>(query, new { employeeId }, transaction)
                             .AsList();

            // Items are copied one by one into a RelationCargoList, keeping the from_date order of
            // the query; with no rows the returned list is empty.
            var newRelationCargoList = new RelationCargoList<EmployeeAMLSetupCargo>();
            foreach (var item in result)
            {
                newRelationCargoList.Add(item);
            }

            return newRelationCargoList;
        }


        /// <summary>
        /// Metoden henter ut Ansatt lønnsgruppe gitt ansattnr.
        /// </summary>
        /// <param name="positionId">ansattnr</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public RelationValueList<long, int, DateTime> ListAnsattLonnsgruppe(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            RelationValueList<long, int, DateTime> listeAnsattLonnsgruppeCargo;

            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            // positionId is bound as a parameter, and its placeholder in the SQL text comes from
            // GetParameterName, so the placeholder syntax follows whatever DataHelper uses.
            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("positionId", positionId)
                };

            string sqlSelect = @"
            Select ansatt_nr,lonnsgruppe_nr,ansatt_lonnsgruppe_fra_dato from ansatt_lonnsgruppe
            where ansatt_nr = " + DataHelper.GetParameterName("positionId") +@" ORDER BY ansatt_lonnsgruppe_fra_dato";
            try
            {
                // With a transaction the read runs inside it; with null the overload without a
                // transaction is used.
                dr = (transaction != null)
                      ? dataHelper.ExecuteReader(transaction, CommandType.Text, sqlSelect, sqlParams)
                      : dataHelper.ExecuteReader(CommandType.Text, sqlSelect, sqlParams);

                // The reader wraps dr once, before the loop, and its properties are read after
                // each dr.Read, so they give the current row's ansatt_nr, lonnsgruppe_nr and
                // fra_dato.
                var reader = new PositionWageGroupReader(dr);
                var newList = new List<Triple<long, int, DateTime>>();
                while (dr.Read())
                {
                   // Each row becomes a Triple of position id, wage group id and the date that
                   // group applies from; rows keep fra_dato order, so the last triple has the
                   // latest start date.
                   newList.Add(new Triple<long, int, DateTime>(reader.PositionId, reader.WageGroupId, reader.PositionWageGroupFromDate));
                }

                // listeAnsattLonnsgruppeCargo is only assigned here; if the read throws, finally
                // closes dr and the exception leaves the method before TraceExit.
                listeAnsattLonnsgruppeCargo = new RelationValueList<long, int, DateTime>(newList);
            }
            finally
            {
                // dr stays null when ExecuteReader throws, which is why Close is guarded.
                if (dr != null)
                    dr.Close(); //Lukker DataReader           
            }
            Log.TraceExit(listeAnsattLonnsgruppeCargo);
            return listeAnsattLonnsgruppeCargo;
        }


        /// <summary>
        /// Metoden henter all wage groups historikhk
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns>Dictionary av hisrotisk lønnsområde med periods når dei ble gyldig</returns>
        public Dictionary<long, List<KeyValuePair<int, DateTime>>> ListAllPositionsWageGroups(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // Keys are ansatt_nr; each value lists (lonnsgruppe_nr, fra_dato) pairs for that
            // position.
            var returnDic = new Dictionary<long, List<KeyValuePair<int, DateTime>>>();
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            
            // No WHERE clause: the wage groups of all positions are loaded in one query and sorted
            // once by date.
            string sqlSelect = @"Select ansatt_nr,lonnsgruppe_nr,ansatt_lonnsgruppe_fra_dato from ansatt_lonnsgruppe ORDER BY ansatt_lonnsgruppe_fra_dato";
            try
            {
                dr = (transaction != null)
                      ? dataHelper.ExecuteReader(transaction, CommandType.Text, sqlSelect)
                      : dataHelper.ExecuteReader(CommandType.Text, sqlSelect);

                var reader = new PositionWageGroupReader(dr);
                while (dr.Read())
                {
                    // A list is created the first time a position appears. Example: rows (7,2,d1),
                    // (9,1,d2), (7,3,d3) in date order give {7: [(2,d1),(3,d3)], 9: [(1,d2)]},
                    // each list in from-date order.
                    if (!returnDic.ContainsKey(reader.PositionId))
                    {
                        returnDic.Add(reader.PositionId, new List<KeyValuePair<int, DateTime>>());
                    }
                    returnDic[reader.PositionId].Add(new KeyValuePair<int, DateTime>(reader.WageGroupId, reader.PositionWageGroupFromDate));
                }
                // The return happens inside try, so finally closes dr before control reaches the
                // caller.
                Log.TraceExit(returnDic);
                return returnDic;
            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader           
            }
        }


        /// <summary>
        /// Deletes one position's adgang_stemplinger rows whose dato lies from fraDato to tilDato;
        /// SQL BETWEEN includes both ends.
        /// </summary>
        public void SlettAnsattTidsDataAdgangStemplingerByPosition(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, fraDato, tilDato, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            string sql = "DELETE FROM adgang_stemplinger WHERE ansatt_nr = " + SupportLibrary.Data.DataHelper.GetParameterName("BigInt") + " " +
                                         "AND dato BETWEEN " + SupportLibrary.Data.DataHelper.GetParameterName("fraDato") + " AND " + SupportLibrary.Data.DataHelper.GetParameterName("tilDato");

            // The first parameter is created with GeneralDbType.BigInt and gets ansattNr
            // afterwards through sqlParams[0]; both dates pass through DateTime2dbDateTimeFormat
            // before binding.
            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    SupportLibrary.Data.DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    SupportLibrary.Data.DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                };

            // The value is set by index, so this relies on the BigInt parameter staying first in
            // the array.
            sqlParams[0].Value = ansattNr;
            try
            {
                // The DELETE goes through ExecuteReader; no rows are read, and the returned reader
                // is only closed in finally.
                dr = (transaction != null)
                         ? dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams)
                         : dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams);
            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader    
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Unlike the per-position variant, this runs through ExecuteNonQuery and binds the dates
        /// through EmptyDateTime2Null rather than DateTime2dbDateTimeFormat.
        /// </summary>
        public void SlettAnsattTidsDataAdgangStemplinger(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

                 IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("fraDato",DataHelper.EmptyDateTime2Null(fraDato)),
                    SupportLibrary.Data.DataHelper.GetParameter("tilDato", DataHelper.EmptyDateTime2Null(tilDato))
                 };

            // No ansatt_nr filter: every position's stampings with dato in the range are removed.
            string sql = "DELETE FROM adgang_stemplinger WHERE dato BETWEEN " + SupportLibrary.Data.DataHelper.GetParameterName("fraDato") + " " +
                                         "AND " + SupportLibrary.Data.DataHelper.GetParameterName("tilDato");
            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            Log.TraceExit();
        }
      

        /// <summary>
        /// Deletes only ansatt_avvik rows that lie wholly inside the range, meaning avvik_fradato
        /// on or after fraDato and avvik_tildato on or before tilDato. Rows with NULL avvik_tildato
        /// and rows that only overlap the range are kept.
        /// </summary>
        public void SlettAnsattTidsDataAnsattAvvik(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, fraDato, tilDato, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            string sql = "DELETE FROM ansatt_avvik WHERE ansatt_nr = " + SupportLibrary.Data.DataHelper.GetParameterName("BigInt") + " " +
                                         "AND (avvik_fradato >=" + SupportLibrary.Data.DataHelper.GetParameterName("fraDato") + " AND avvik_tildato<=" + SupportLibrary.Data.DataHelper.GetParameterName("tilDato") + ") AND avvik_tildato IS NOT NULL";

            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    SupportLibrary.Data.DataHelper.GetParameter("fraDato",DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    SupportLibrary.Data.DataHelper.GetParameter("tilDato",DataHelper.DateTime2dbDateTimeFormat(tilDato))
                };
            // Same index-based binding as the stamping delete: sqlParams[0] must stay the BigInt
            // parameter.
            sqlParams[0].Value = ansattNr;
            try
                {
                    dr = (transaction != null)
                         ? dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams)
                         : dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams);
                }
                finally
                {
                    if (dr != null)
                        dr.Close(); //Lukker DataReader    
                }
            Log.TraceExit();
        }


        /// <summary>
        /// Removes every ansatt_avvik row of the position with no date limit, including the NULL
        /// avvik_tildato rows that the date-bounded variant keeps.
        /// </summary>
        public void DeletePositionTimeDataDeviations(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            string sql = "DELETE FROM ansatt_avvik WHERE ansatt_nr = " + SupportLibrary.Data.DataHelper.GetParameterName("ansattNr");

            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("ansattNr", ansattNr)
                };
            try
            {
                dr = (transaction != null)
                     ? dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams)
                     : dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams);
            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader    
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all planlagt_fravaer rows of the position. Once they are gone,
        /// SlettAbsenceAnnonceringer finds no matching notices for this position, since its
        /// subqueries read these rows.
        /// </summary>
        public void SlettAnsattTidsdataPlanlagtFravaer(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            string sql = "DELETE FROM planlagt_fravaer WHERE ansatt_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("ansattNr");

            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("ansattNr", ansattNr)
                };
            try
            {
                 dr = (transaction != null)
                        ? dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams)
                        : dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams);
            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader    
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Marks as deleted the inbox notices the employee got about the position's planned
        /// absences (approved, declined, approval removed). A notice carries the absence's unikid,
        /// or the grouping id of a recurrence, as metadata, so this has to run before the planned
        /// absences themselves are deleted.
        /// </summary>
        public void SlettAbsenceAnnonceringer(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            // Notices are flagged with deleted = 1, not removed. The recipient must be an employee
            // linked to the position in employee_position, and metadata must equal the varchar(36)
            // form of a unikid or a non-null grouping_id of the position's planned absences, with
            // UNION merging both id sets.
            var sql = @"UPDATE notification_inbox SET deleted = 1
                WHERE notification_type IN @notificationTypes
                AND recipient_employee_id IN (SELECT employee_id FROM employee_position WHERE position_id = @ansattNr)
                AND metadata IN (SELECT CAST(unikid AS varchar(36)) FROM planlagt_fravaer WHERE ansatt_nr = @ansattNr
                    UNION SELECT CAST(grouping_id AS varchar(36)) FROM planlagt_fravaer WHERE ansatt_nr = @ansattNr AND grouping_id IS NOT NULL)";
            // Dapper expands this array into a parameter list for IN @notificationTypes;
            // notification_type is compared with the enum names as strings.
            var notificationTypes = new[]
            {
                NotificationTypeEnum.PlannedAbsenceApproved.ToString(),
                NotificationTypeEnum.PlannedAbsenceDeclined.ToString(),
                NotificationTypeEnum.PlannedAbsenceApprovalRemoved.ToString()
            };
            // @ansattNr occurs three times in the SQL and is bound once from the anonymous object.
            DapperHelper.Execute(sql, new { ansattNr, notificationTypes }, transaction);
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes deviations of all positions that lie wholly inside the range. fraDato goes
        /// through EmptyDateTime2DateMinValue1900 and tilDato through EmptyDateTime2DateMax, unlike
        /// the per-position variant.
        /// </summary>
        public void DeletePositionTimeDataDeviationsInDateRange(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("fraDato", DataHelper.EmptyDateTime2DateMinValue1900(fraDato)),
                    SupportLibrary.Data.DataHelper.GetParameter("tilDato", DataHelper.EmptyDateTime2DateMax(tilDato))
                };

            // Same containment test as SlettAnsattTidsDataAnsattAvvik without the ansatt_nr
            // filter: a deviation crossing either boundary survives.
            string sql = "DELETE FROM ansatt_avvik WHERE (avvik_fradato >=" + SupportLibrary.Data.DataHelper.GetParameterName("fraDato") + " AND avvik_tildato<=" + SupportLibrary.Data.DataHelper.GetParameterName("tilDato") + ") AND avvik_tildato IS NOT NULL";
            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }

            Log.TraceExit();
        }


        /// <summary>
        /// Deletes the position's ansatt_avvik_kalender rows with dato in the inclusive range. When
        /// alsoCheckComingFrom is true, only rows whose coming_from equals comingFromToCheck go;
        /// otherwise rows of every origin go. comingFromToCheck defaults to Corrections but is
        /// ignored unless the flag is set.
        /// </summary>
        public void DeletePositionTimeDataDeviationCalendar(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction, bool alsoCheckComingFrom = false, ComingFromTypeEnum comingFromToCheck = ComingFromTypeEnum.Corrections)
        {
            Log.TraceEntry(ansattNr, fraDato, tilDato, transaction, alsoCheckComingFrom, comingFromToCheck);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            string query = @"DELETE FROM ansatt_avvik_kalender WHERE ansatt_nr = " + SupportLibrary.Data.DataHelper.GetParameterName("BigInt") + " AND dato BETWEEN " +
                           SupportLibrary.Data.DataHelper.GetParameterName("fraDato") + " AND " + SupportLibrary.Data.DataHelper.GetParameterName("tilDato");

            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    SupportLibrary.Data.DataHelper.GetParameter("fraDato", DataHelper.EmptyDateTime2DateMinValue1900(fraDato)),
                    SupportLibrary.Data.DataHelper.GetParameter("tilDato", DataHelper.EmptyDateTime2DateMax(tilDato))
                };
            // Index-based binding again: the BigInt parameter must stay first.
            sqlParams[0].Value = ansattNr;

            if (alsoCheckComingFrom)
            {
                // The enum is written into the SQL text as its integer, not bound as a parameter;
                // for example, a value of 2 appends " AND coming_from = 2".
                query += $" AND coming_from = {(int)comingFromToCheck}";
            }
            try
            {
                 dr = (transaction != null)
                       ? dataHelper.ExecuteReader(transaction, CommandType.Text, query, sqlParams)
                       : dataHelper.ExecuteReader(CommandType.Text, query, sqlParams);

            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader    
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sets both corrected schema columns to NULL on the position's ansatt_dato rows whose date
        /// has a calendar row in the range with this coming_from. The subquery reads
        /// ansatt_avvik_kalender, so this must run before DeletePositionTimeDataDeviationCalendar
        /// deletes those rows; in the other order no dates match and nothing is cleared.
        /// </summary>
        public void SetAnsattDatoCorrectedSchemasToNullInIntervalForComingFrom(long ansattNr, DateTime fraDato, DateTime tilDato, ComingFromTypeEnum comingFrom,ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, fraDato, tilDato, comingFrom, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            var updateSqlStatement = @"UPDATE ansatt_dato SET ansatt_dato.ansatt_dato_korr_mskjema = NULL, ansatt_dato.ansatt_dato_korr_pskjema = NULL
                                WHERE ansatt_nr = " + SupportLibrary.Data.DataHelper.GetParameterName("BigInt") + @" AND dato IN (
                                SELECT dato FROM ansatt_avvik_kalender WHERE ansatt_nr = " + SupportLibrary.Data.DataHelper.GetParameterName("BigInt1") + " AND dato BETWEEN " +
                                 SupportLibrary.Data.DataHelper.GetParameterName("fraDato") + " AND " + SupportLibrary.Data.DataHelper.GetParameterName("tilDato") + " AND coming_from = " + SupportLibrary.Data.DataHelper.GetParameterName("comingFrom") + ")";

            // The outer WHERE and the subquery each have their own placeholder, BigInt and
            // BigInt1. The fraDato and tilDato bounds pass through EmptyDateTime2Null, and
            // comingFrom passes through IntMin2inull.
            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    SupportLibrary.Data.DataHelper.GetParameter("BigInt1", GeneralDbType.BigInt),
                    SupportLibrary.Data.DataHelper.GetParameter("fraDato", DataHelper.EmptyDateTime2Null(fraDato)),
                    SupportLibrary.Data.DataHelper.GetParameter("tilDato", DataHelper.EmptyDateTime2Null(tilDato)),
                    SupportLibrary.Data.DataHelper.GetParameter("comingFrom", DataHelper.IntMin2inull((int)comingFrom))
                };
            // Both slots get the same ansattNr, so only dates from the same position's calendar
            // are cleared; the first two array entries must stay BigInt and BigInt1.
            sqlParams[0].Value = ansattNr;
            sqlParams[1].Value = ansattNr;

            try
            {
                dr = (transaction != null) ? dataHelper.ExecuteReader(transaction, CommandType.Text, updateSqlStatement, sqlParams) : dataHelper.ExecuteReader(CommandType.Text, updateSqlStatement, sqlParams);
            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader                
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Clears ansatt_avvik_kalender for every position between the two dates, inclusive; no
        /// position or coming_from filter applies.
        /// </summary>
        public void SlettAnsattTidsDataAnsattAvvikKalender(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("fraDato", DataHelper.EmptyDateTime2DateMinValue1900(fraDato)),
                    SupportLibrary.Data.DataHelper.GetParameter("tilDato", DataHelper.EmptyDateTime2DateMax(tilDato))
                };

            string sql = "DELETE FROM ansatt_avvik_kalender WHERE dato BETWEEN " + SupportLibrary.Data.DataHelper.GetParameterName("fraDato") + " " +
                                         "AND " + SupportLibrary.Data.DataHelper.GetParameterName("tilDato");
            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            
            Log.TraceExit();
        }


        /// <summary>
        /// Reads one position's deviation calendar history rows with dato in the inclusive range,
        /// ordered by dato. The dates are bound as given, without the empty-date helpers other
        /// methods apply.
        /// </summary>
        public List<AnsattAvvikKalenderCargo> ListHistoricDeviationCalendarForPositionInInterval(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            IDataReader dr = null;

            var dataHelper = DataHelper.GetDataHelperObject();

            var sql = "SELECT * FROM ansatt_avvik_kalender_history WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId")
                      + " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " ORDER BY dato";

            IDataParameter[] sqlParams =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };

            try
            {
                dr = transaction != null ?
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams)
                     : dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams);

                var returnList = new List<AnsattAvvikKalenderCargo>();

                while (dr.Read())
                {
                    // A new reader is built for each row, and each cargo takes the position, date,
                    // both schema numbers and coming_from of that row.
                    var reader = new EmployeeDeviationCalendarHistoryReader(dr);
                    var cargo = new AnsattAvvikKalenderCargo(reader.AnsattNr, reader.Dato, reader.MSkjemaNr, reader.PSkjemaNr, reader.ComingFrom);
                    returnList.Add(cargo);
                }

                Log.TraceExit(returnList);
                return returnList;
            }
            catch (Exception e)
            {
                // The failure is logged and rethrown with a bare throw, which keeps the original
                // stack trace; finally still closes dr.
                Log.TraceCatch("Failure getting deviation calendars for positions in list", e);
                throw;
            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader    
            }
        }


        /// <summary>
        /// Klassen Lagrer en liste med Ansatt avvik
        /// </summary>
        /// <param name="deviationEntries">avviks cargo lst objekt</param>
        /// <param name="transaction">transaction object</param>

        [Log()]
        public void SaveEmployeeDeviationCalendarHistory(List<AnsattAvvikKalenderCargo> deviationEntries, ITransactionHelper transaction)
        {
            // BatchInsert gets the insert head, the entries, a mapper from cargo to values and
            // this batchSize; the mapper's values must stay in the same order as the column list.
            const int batchSize = 3;
            BatchInsert<AnsattAvvikKalenderCargo>("INSERT INTO ansatt_avvik_kalender_history (ansatt_nr, dato, mskjema, pskjema, coming_from, created_time)",
                deviationEntries,
                cargo => new List<object>
                {
                    cargo.AnsattNr, cargo.Dato, DataHelper.IntMin2inull(cargo.MSkjemaNr), DataHelper.IntMin2inull(cargo.PSkjemaNr), (int)cargo.ComingFrom, DateTime.Now
                }, batchSize, transaction);
        }


        /// <summary>
        /// Method deletes employee deviation calendar history in date range. User are getting historic version when data is changeable(can be changed)
        /// </summary>
        /// <param name="fraDato"></param>
        /// <param name="tilDato"></param>
        /// <param name="transaction"></param>
        /// <param name="positionId">if call is not from new save or part of task</param>
        /// <param name="comingFromToCheck"></param>
        public void DeleteEmployeeTimeDataFromEmployeeDeviationCalendarHistory(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction, long? positionId = null, ComingFromTypeEnum? comingFromToCheck = null)
        {
            Log.TraceEntry(fraDato, tilDato, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

            // The bounds go through EmptyDateTime2DateMinValue1900 and EmptyDateTime2DateMax, the
            // same helpers the calendar deletes use, so history and calendar deletes for one range
            // bind the same bounds.
            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("fraDato", DataHelper.EmptyDateTime2DateMinValue1900(fraDato)),
                    SupportLibrary.Data.DataHelper.GetParameter("tilDato", DataHelper.EmptyDateTime2DateMax(tilDato))
                };

            string sql = "DELETE FROM ansatt_avvik_kalender_history WHERE dato BETWEEN " + SupportLibrary.Data.DataHelper.GetParameterName("fraDato") + " " +
                                         "AND " + SupportLibrary.Data.DataHelper.GetParameterName("tilDato");
            // Both optional filters are appended to the SQL text, not bound. For example,
            // positionId 42 with a coming-from value of 1 appends " AND ansatt_nr = 42 AND
            // coming_from = 1". With both null, every position's history in the range is deleted.
            if (positionId != null)
            {
                sql += " AND ansatt_nr = " + positionId;
            }

            if (comingFromToCheck != null)
            {
                sql += $" AND coming_from = {(int)comingFromToCheck}";
            }


            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Deletes every ansatt_tillegg row of the position regardless of dates.
        /// </summary>
        public void SlettAnsattTilleggForAnsatt(long ansattNummer, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNummer, transaction);
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataParameter[] sqlParams = new []
                {
                    SupportLibrary.Data.DataHelper.GetParameter("ansattNummer", ansattNummer)
                };
            string sqlStatement = "DELETE FROM ansatt_tillegg WHERE ansatt_nr=" + SupportLibrary.Data.DataHelper.GetParameterName("ansattNummer");

            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, sqlStatement, sqlParams);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlStatement, sqlParams);
            }

            Log.TraceExit();
        }


        /// <summary>
        /// metoden henter ut ansattkstedCargoListe for et ansattnr
        /// </summary>
        /// <param name="ansattNr">ansattNr</param>
        /// <param name="transaction">transaksjon objekt</param>
        /// <returns>ansattkstedCargoliste</returns>
        public RelationCargoList<AnsattKstedCargo> ListAnsattKSted(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            var returnAnsattTilleggCargoList = new List<AnsattKstedCargo>();
            
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("ansattNr", ansattNr)
                };

            // Rows come in ksted_fradato order, so the cost center periods are listed from the
            // earliest start.
            string sqlSelect = "Select * from ansatt_ksted where ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + " ORDER BY ksted_fradato";
            try
            {
                 dr = (transaction != null)
                           ? dataHelper.ExecuteReader(transaction, CommandType.Text, sqlSelect, sqlParams)
                           : dataHelper.ExecuteReader(CommandType.Text, sqlSelect, sqlParams);

                 // One reader is created before the loop and re-read after each dr.Read, as in the
                 // wage group list.
                 var reader = new PositionCostCenterReader(dr);
                 while (dr.Read())
                {
                    var tmp = new AnsattKstedCargo(
                        reader.PositionId,
                        reader.CostCenterid,
                        reader.CostCenterFromDate,
                        reader.CostCenterToDate,
                        reader.CostCenterType
                        );
                   
                returnAnsattTilleggCargoList.Add(tmp);
                        
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader           
            }
            
            
            // The list is wrapped only after the reader is closed; with no rows the result is an
            // empty RelationCargoList, not null.
            var returnValue = new RelationCargoList<AnsattKstedCargo>(returnAnsattTilleggCargoList);
            Log.TraceExit(returnValue);
            return returnValue;
        }


        public Dictionary<long, List<AnsattKstedCargo>> ListAllPositionsDefaultCostCenters(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var returnDic = new Dictionary<long, List<AnsattKstedCargo>>();
            
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // Loads ansatt_ksted for all positions in one query and groups the rows by PositionId
            // the same way ListAllPositionsWageGroups does, so each list keeps ksted_fradato
            // order.
            string sqlSelect = "Select * from ansatt_ksted ORDER BY ksted_fradato";
            try
            {
                dr = (transaction != null)
                    ? dataHelper.ExecuteReader(transaction, CommandType.Text, sqlSelect)
                    : dataHelper.ExecuteReader(CommandType.Text, sqlSelect);

                var reader = new PositionCostCenterReader(dr);
                while (dr.Read())
                {
                    if (!returnDic.ContainsKey(reader.PositionId))
                    {
                        returnDic.Add(reader.PositionId, new List<AnsattKstedCargo>());
                    }
                    var tmp = new AnsattKstedCargo(
                        reader.PositionId,
                        reader.CostCenterid,
                        reader.CostCenterFromDate,
                        reader.CostCenterToDate,
                        reader.CostCenterType
                        );
                   returnDic[reader.PositionId].Add(tmp);
                        
                }
                Log.TraceExit(returnDic);
               return returnDic;
            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader           
            }
        }


        /// <summary>
        /// metoden henter ut ansattTilleggCargoListe for et ansattnr
        /// </summary>
        /// <param name="ansattNr">ansattNr</param>
        /// <param name="transaction">transaksjon objekt</param>
        /// <returns>ansattTilleggCargoliste</returns>
        public RelationCargoList<AnsattTilleggCargo> ListAnsattTillegg(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            var returnAnsattTilleggCargoList = new List<AnsattTilleggCargo>();
            
            var dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            IDataParameter[] sqlParams = new[]
                {
                    SupportLibrary.Data.DataHelper.GetParameter("ansattNr", ansattNr)
                };

            // Supplements come in fra_dato order; each row's reader fields are passed to the
            // AnsattTilleggCargo constructor in the order it expects.
            string sqlSelect = "SELECT * FROM ansatt_tillegg WHERE ansatt_nr=" + DataHelper.GetParameterName("ansattNr") + " ORDER BY fra_dato";
            try
            {
                dr = (transaction != null)
                         ? dataHelper.ExecuteReader(transaction, CommandType.Text, sqlSelect, sqlParams)
                         : dataHelper.ExecuteReader(CommandType.Text, sqlSelect, sqlParams);
                
                var reader = new PositionExtraReader(dr);
                while (dr.Read())
                {
                    var tmp = new AnsattTilleggCargo(
                        reader.SequenceId,
                        reader.PositionId,
                        reader.CategoryId,
                        reader.PercentValue,
                        reader.CalculationCategory,
                        reader.FromDate,
                        reader.ToDate,
                        reader.Mustering,
                        reader.IsCostCenter,
                        reader.IsProduction
                        );
                
                    returnAnsattTilleggCargoList.Add(tmp);
                        
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close(); //Lukker DataReader           
            }
            
            
            // As with cost centers, the wrapper is built after finally has closed dr; no rows
            // gives an empty list.
            var returnValue = new RelationCargoList<AnsattTilleggCargo>(returnAnsattTilleggCargoList);
            Log.TraceExit(returnValue);
            return returnValue;
        }
    }
}
