/*
 * Reads and updates approval and transfer flags for employee days (ansatt_dato), job days, daily
 * results and planned absences in a SQL database. Most methods build SQL text with DataHelper
 * parameter names and run it on the given transaction, or on the data helper's own connection when
 * the transaction is null. Three methods use Dapper instead: two through t.Connection and one
 * through DapperHelper, and these need a non-null transaction. Readers are closed in finally
 * blocks. The static logger is the only state the methods share, so calls can happen in any order
 * and each method depends only on its arguments and the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Godkjenning;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Godkjenning;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using CB = Calmeria.Cargo.Godkjenning.ManagerApprovalAndTransferStatusCargo;
using Dapper;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Stateless data-access class: each call gets a fresh IDataHelper or uses the caller's
    /// transaction, so one instance can be reused across calls.
    /// </summary>
    public class ApprovalSqlDB : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ApprovalSqlDB));

        public ApprovalSqlDB()
        {
            Log.TraceEntry();

            Log.TraceExit();
        }
        
        /// <summary>
        /// Henter liste med ansatte med ukuttede dager til godkjenning.
        /// Dvs. ikke godkjent av ansatt eller godkjent av ansatt, ikke godkjent av leder.
        /// </summary>
        public List<UnapprovedDayCargo> GetListOfEmployeesWithUnapprovedDays(DateTime date, DateTime limitDate, ITransactionHelper transaction = null)
        {
            Log.TraceEntry(new object[] { date, limitDate, transaction });

            // ReSharper disable RedundantAssignment
            IDataReader frModel = null;
            // ReSharper restore RedundantAssignment

            IDataHelper db = DataHelper.GetDataHelperObject();

            var liste = new List<UnapprovedDayCargo>();

            // The upper bound on date is exclusive and the lower bound on limitDate is inclusive.
            // For example, date = 10th 00:00 and limitDate = 1st gives days 1 through 9. Neither
            // argument is truncated to .Date, so a time part on either value shifts its bound.
            var sql =
                "SELECT ansatt.ansatt_nr, ansatt.avdeling_nr, ansatt_dato.ansatt_dato_godkjent, ansatt_dato.dato " +
                "FROM ansatt " +
                "join ansatt_dato on ansatt.ansatt_nr = ansatt_dato.ansatt_nr " +
                "WHERE ansatt_dato_godkjent in (0, 1) " +
                "AND dato<" + DataHelper.GetParameterName("date") +
                " and dato >=" + DataHelper.GetParameterName("limitDate") + 
                " AND ansatt.ansatt_nr <> -999999";

            try
            {
                // The inner try wraps only the query execution. Only a DbException raised while
                // executing is turned into CouldNotFetchDataException; errors while reading rows
                // propagate unchanged.
                try
                {
                    IDataParameter[] newParams = { DataHelper.GetParameter("date", date), DataHelper.GetParameter("limitDate", limitDate) };
                    // A null transaction runs the reader through the data helper itself. Otherwise
                    // the reader joins the caller's transaction.
                    frModel = transaction == null ? db.ExecuteReader(CommandType.Text, sql, newParams) : db.ExecuteReader(transaction, CommandType.Text, sql, newParams);
                }
                catch (DbException dbEx)
                {
                    throw new CouldNotFetchDataException(string.Format("Failed to get unapproved days: Date: {0}, LimitDate: {1}.",
                                                                       date, limitDate), dbEx);
                }

                // The reader wrapper is created once. Its properties are read inside the loop
                // after each Read(), so each cargo is built from the current row.
                var tabell = new UnapprovedDayReader(frModel);
                while (frModel.Read())
                {
                    var row = new UnapprovedDayCargo(tabell.AnsattNr, tabell.DepartmentNr, tabell.ApprovedBy, tabell.Date);
                    liste.Add(row);
                }
            }
            finally
            {
                // frModel stays null when execution threw, so only a reader that was actually
                // opened gets closed.
                if (frModel != null)
                    frModel.Close();
            }

            Log.TraceExit(liste);

            return liste;
        }

        [Log]
        public void SetProjectWeekApprovalLevelForEmployee(long positionId, long jobNr, DateTime startDate,
                                                           DateTime endDate, ApprovalStatusEnum approvalLevelToUse,
                                                           ITransactionHelper t)
        {
            // This fixed condition is appended through the {0} slot. Days already flagged as
            // transferred to production keep their current approval level.
            var sqlpart = "AND prod_overfort = 0"; // Godkjenn bare hvis det ikke er overført

            // Only daily results that have daglig_resultat_kommer_fra = 1 and whose matching
            // ansatt_dato row has ansatt_dato_fordelt_ferdig = 1 are updated. The date range is
            // inclusive at both ends and is matched against stored values without truncation.
            string sql = string.Format(@"UPDATE daglig_resultat
                SET daglig_resultat.daglig_resultat_godkjent = @approvalLevelToUse
                FROM daglig_resultat dr
                INNER JOIN ansatt_dato ad ON ad.dato = dr.dato AND ad.ansatt_nr = dr.ansatt_nr
                WHERE dr.ansatt_nr = @positionId AND dr.jobb_nr = @jobNr
                AND dr.daglig_resultat_kommer_fra = 1 AND ad.ansatt_dato_fordelt_ferdig = 1 AND dr.dato >= @startDate
                AND dr.dato <= @endDate {0}", sqlpart);

            // Dapper binds each @name in the SQL to the anonymous object property with the same
            // name. It sends the enum as its underlying number. t must be non-null because its
            // connection and transaction are dereferenced directly.
            t.Connection.Execute(sql, new { positionId, jobNr, startDate, endDate, approvalLevelToUse }, t.Transaction);
        }

        [Log]
        public void UpdateAnsattDatoOnProjectDecline(long positionId, long jobNr, DateTime startDate, DateTime endDate, ITransactionHelper t)
        {
            var notApprovedStatus = ApprovalStatusEnum.NotApproved;
            var approvedByEmployee = ApprovalStatusEnum.Employee;
            var sqlpart = "AND prod_overfort = 0"; // Fjern bare godkjenningsstatus hvis det ikke er overført

            // Days that are employee-approved and marked fordelt_ferdig = 1 are reset to not
            // approved, and their fordelt_ferdig flag is cleared in the same statement. The reset
            // covers every job on those days and only days not yet transferred to production.
            string sql = string.Format(
                @"UPDATE ansatt_dato
                SET ansatt_dato_fordelt_ferdig = 0, ansatt_dato_godkjent = @notApprovedStatus
                FROM ansatt_dato
                WHERE ansatt_nr = @positionId
                AND ansatt_dato_fordelt_ferdig = 1 AND ansatt_dato_godkjent = @approvedByEmployee
                AND dato >= @startDate AND dato <= @endDate {0}", sqlpart);

            t.Connection.Execute(sql, new { positionId, jobNr, startDate, endDate, notApprovedStatus, approvedByEmployee }, t.Transaction);
        }

        public void UpdateDateResultsAsTransferredForTransferTypeInIntervalForPositions(List<long> positionIds,
                                                                                         DateTime fromDate, DateTime toDate,
                                                                                         List<ApprovalStatusEnum> approvalStatuses,
                                                                                         TypeOfTransferToMark typeOfTransferToMark,
                                                                                         ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIds, fromDate, toDate, approvalStatuses, typeOfTransferToMark, transaction });

            IDataHelper db = DataHelper.GetDataHelperObject();

            // Each of the three transfer types selects the one flag column that is set to 1. The
            // column name goes into the SQL text itself, because a column cannot be a bound
            // parameter.
            string overfortColumnName = "";
            switch (typeOfTransferToMark)
            {
                case TypeOfTransferToMark.Absence:
                    overfortColumnName = "frav_overfort"; break;
                case TypeOfTransferToMark.Mustering:
                    overfortColumnName = "lonn_overfort"; break;
                case TypeOfTransferToMark.Production:
                    overfortColumnName = "prod_overfort"; break;
            }

            // Both IN lists are built by SQLHelper.ExpandInClause. The statuses are cast to int
            // first, so the database compares the enum's numeric values.
            string posStr = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionIds);
            string approvalStatusStr = SQLHelper.ExpandInClause("ansatt_dato_godkjent IN ({0})", approvalStatuses.Select(x => (int)x));

            // BETWEEN includes both ends. Only days that match one of the given approval statuses
            // and one of the given positions get the flag.
            var sql = "UPDATE ansatt_dato SET " + overfortColumnName + " = 1 WHERE dato BETWEEN " +
                DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + 
                " AND (" + approvalStatusStr + ") AND (" + posStr + ")";
            try
            {
                // The two dates are bound after DataHelper.DateTime2dbDateTimeFormat converts
                // them. The other methods here bind dates unconverted.
                IDataParameter[] newParams = { DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)), DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate)) };

                if (transaction == null)
                {
                    db.ExecuteNonQuery(CommandType.Text, sql, newParams);
                }
                else
                {
                    db.ExecuteNonQuery(transaction, CommandType.Text, sql, newParams);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                // Logs the failure, then throw; rethrows the same exception with its stack trace,
                // so callers still see the original database error.
                Log.TraceCatch("Failure updating date results for transfers", e);
                throw;
            }
        }

        public void ResetProductionTransferredFlagForPositionOnDate(long positionId, DateTime date,
                                                                    ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, date, transaction });

            IDataHelper db = DataHelper.GetDataHelperObject();

            IDataParameter[] newParams = { DataHelper.GetParameter("positionId", positionId), DataHelper.GetParameter("date", date) };



            // dato is matched with equality, so the time part of date must equal the stored value
            // for the row to be cleared.
            var sql = "UPDATE ansatt_dato SET prod_overfort = 0 WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + " and dato = " + DataHelper.GetParameterName("date") + " ";
            if (transaction == null)
            {
                db.ExecuteNonQuery(CommandType.Text, sql, newParams);

            }
            else
            {
                db.ExecuteNonQuery(transaction, CommandType.Text, sql, newParams);
            }
            Log.TraceExit();
        }

        public List<CB> ListDaysInRangeWithManagerApprovalOrThatHaveBeenTransferred(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, transaction });

            IDataHelper db = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            var liste = new List<CB>();

            // The LEFT JOIN keeps days that have no daily result, and those days read null in the
            // daglig_resultat columns. A day with several daily result rows comes back once per
            // row, so the list can hold repeated dates. A day qualifies if any approval column is
            // above 1 or any transfer flag is above 0.
            var sql = @"
        SELECT ad.dato, ansatt_dato_godkjent, lonn_overfort, frav_overfort, prod_overfort, daglig_resultat_godkjent, daglig_resultat_overfort
        FROM ansatt_dato ad LEFT JOIN daglig_resultat dr ON ad.ansatt_nr = dr.ansatt_nr and ad.dato = dr.dato
        WHERE ( ansatt_dato_godkjent > 1 OR daglig_resultat_godkjent > 1 or daglig_resultat_overfort > 0 OR lonn_overfort > 0 OR
                frav_overfort > 0 OR prod_overfort > 0 ) AND ad.ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                    " and ad.dato between " + DataHelper.GetParameterName("Date") +
                    " AND " + DataHelper.GetParameterName("Date1");

            try
            {
                // Both bounds are truncated to midnight, and BETWEEN includes both ends. For
                // example, fromDate = 3rd 14:00 and toDate = 5th 09:00 become 3rd 00:00 and 5th
                // 00:00, which covers days stored at midnight on the 3rd through the 5th.
                IDataParameter[] newParams = { DataHelper.GetParameter("positionId", positionId), DataHelper.GetParameter("Date", fromDate.Date), DataHelper.GetParameter("Date1", toDate.Date)};
                reader = transaction == null ? db.ExecuteReader(CommandType.Text, sql, newParams) : db.ExecuteReader(transaction, CommandType.Text, sql, newParams);
                var tabell = new ManagerApprovalAndTransferStatusReader(reader);

                while (reader.Read())
                {
                    // One CB is built per row, with the seven reader columns passed in their
                    // SELECT order.
                    liste.Add(new CB(tabell.Date,tabell.AnsattDatoApproved, tabell.TransferredToSalary,
                                        tabell.TransferredAbsences, tabell.TransferredToProduction, tabell.DagligResultatApproved, tabell.DagligResultatTransferred));
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(liste);
            return liste;
        }

        public void UpdateDateResultsWithApprovalLevelsForPositionOnDates(ApprovalStatusEnum approvalStatus, DateTime approvalDate, DateTime transferDate, string approvedBy, string transferredBy, long positionId, List<DateTime> datesAffected, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { approvalStatus, approvalDate, transferDate, approvedBy, transferredBy, datesAffected, transaction });
            
            // The {0} slot is filled later with the date IN list. The parameter names are already
            // concatenated into the template, so only {0} is left for string.Format.
            var sqlTemplate = @"
        UPDATE ansatt_dato SET ansatt_dato_godkjent = " + DataHelper.GetParameterName("approvalStatus") +
                ", ansatt_dato_godkjent_dato = " + DataHelper.GetParameterName("approvalDate") + ", ansatt_dato_godkjent_av = " + DataHelper.GetParameterName("approvedBy") + @",
            OverfortAv = " + DataHelper.GetParameterName("transferredBy") + ", OverfortDato = " + DataHelper.GetParameterName("transferDate") + @"
        WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + " AND ({0})";

            try
            {
                // The date list is expanded inside the try block, so a failure while building the
                // SQL is also logged and rethrown.
                var sqlpart = SQLHelper.ExpandInClause("dato IN ({0})", datesAffected);
                var sql = string.Format(sqlTemplate,
                    sqlpart);
                IDataHelper db = DataHelper.GetDataHelperObject();
                // Dates and user names pass through DataHelper's EmptyDateTime2Null and
                // EmptyString2Null before binding. The status is bound as its int value.
                IDataParameter[] newParams =
                    {
                        DataHelper.GetParameter("approvalStatus", (int)approvalStatus), 
                        DataHelper.GetParameter("approvalDate", DataHelper.EmptyDateTime2Null(approvalDate)),
                        DataHelper.GetParameter("approvedBy", DataHelper.EmptyString2Null(approvedBy)),
                        DataHelper.GetParameter("transferredBy", DataHelper.EmptyString2Null(transferredBy)),
                        DataHelper.GetParameter("transferDate", DataHelper.EmptyDateTime2Null(transferDate)),
                        DataHelper.GetParameter("positionId", positionId)
                    };

                if(transaction == null)
                {
                    db.ExecuteNonQuery(CommandType.Text, sql, newParams);
                }
                else
                {
                    db.ExecuteNonQuery(transaction, CommandType.Text, sql, newParams);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure updating daglig resultat", e);
                throw;
            }
        }

        public void UpdateDateJobResultsWithApprovalLevelsForPositionOnDates(ApprovalStatusEnum approvalStatus, long jobNr, long positionId, List<DateTime> dateList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { approvalStatus, jobNr, positionId, dateList, transaction });

            // Updates job-level approval rows that match position, job and the given dates. The
            // statement follows the same template-then-format pattern as the ansatt_dato update
            // above.
            var sqlTemplate = "UPDATE ansatt_dato_jobb SET ansatt_dato_jobb_godkjent = " + DataHelper.GetParameterName("approvalStatus") + " WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + " AND jobb_nr = " + DataHelper.GetParameterName("jobNr") + " AND ({0})";
            try
            {
                var sqlpart = SQLHelper.ExpandInClause("dato IN ({0})", dateList);
                var sql = string.Format(sqlTemplate,
                    sqlpart);
                IDataHelper db = DataHelper.GetDataHelperObject();
                IDataParameter[] newParams =
                    {
                        DataHelper.GetParameter("approvalStatus", (int)approvalStatus),
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("jobNr", jobNr)
                    };

                if(transaction == null)
                {
                    db.ExecuteNonQuery(CommandType.Text, sql, newParams);
                }
                else
                {
                    db.ExecuteNonQuery(transaction, CommandType.Text, sql, newParams);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure updating daglig resultat", e);
                throw;
            }
        }

        public void UpdatePlannedAbsencesWithApprovalLevel(List<FravaersPlanCargo> plannedAbsences, string approvingUserId, AbsenceApprovalStatus approvalStatus, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { plannedAbsences, approvingUserId, approvalStatus, transaction });

            // Every absence gets the same status, approver and timestamp. The rows are selected by
            // unikid through one parameter per absence.
            var sqlTemplate = "UPDATE planlagt_fravaer SET planlagt_frav_r_godkjent=" + DataHelper.GetParameterName("approvalStatus") + ",godkjent_av=" + DataHelper.GetParameterName("approvingUserId") + ",godkjent_dato=" + DataHelper.GetParameterName("Now") + " WHERE unikid in({0})";
            try
            {
                // A list is used instead of an array because one unikId parameter is appended per
                // absence before the array is handed to the data helper.
                var newParams = new List<IDataParameter>
                    {
                        DataHelper.GetParameter("approvalStatus", (int)approvalStatus), 
                        DataHelper.GetParameter("approvingUserId", DataHelper.EmptyString2Null(approvingUserId)),
                        DataHelper.GetParameter("Now", DataHelper.EmptyDateTime2Null(DateTime.Now))
                    };
                var unikIds = new List<string>();
                // For three absences, the loop adds parameters unikId_0, unikId_1 and unikId_2 and
                // joins their names with commas into the IN list. Each name is unique within the
                // statement.
                for (int i = 0; i < plannedAbsences.Count; i++)
                {
                    var unikIdParameterName = string.Format("unikId_{0}", i);
                    unikIds.Add(DataHelper.GetParameterName(unikIdParameterName));
                    newParams.Add(DataHelper.GetParameter(unikIdParameterName, plannedAbsences[i].UnikId));
                }
                var sqlpart = string.Join(",", unikIds);
                var sql = string.Format(sqlTemplate, sqlpart);
                IDataHelper db = DataHelper.GetDataHelperObject();

                if(transaction == null)
                {
                    db.ExecuteNonQuery(CommandType.Text, sql, newParams.ToArray());
                }
                else
                {
                    db.ExecuteNonQuery(transaction, CommandType.Text, sql, newParams.ToArray());
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure setting absence plan approved status", e);
                throw;
            }
        }

        public void UpdateDailyResultsWithApprovalLevelsForPositionOnDates(ApprovalStatusEnum approvalStatus, long jobNr, int comingFromFlag, long positionId, List<DateTime> dateList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { approvalStatus, jobNr, comingFromFlag, dateList, transaction });

            try
            {
                string comingFrom = "";
                // Int32.MinValue means "no source" and selects rows where
                // daglig_resultat_kommer_fra IS NULL. Any other value is written into the SQL as a
                // literal. For example, 1 gives "daglig_resultat_kommer_fra = 1".
                if (comingFromFlag != Int32.MinValue)
                {
                    comingFrom = string.Format("= {0}", comingFromFlag);
                }
                else
                {
                    comingFrom = "IS NULL";
                }

                // The dates are expanded the same way as in the other per-date updates. Job and
                // position are bound as parameters.
                var sqlpart = SQLHelper.ExpandInClause("dato IN ({0})", dateList);
                IDataHelper db = DataHelper.GetDataHelperObject();
                var sqlTemplate = @"UPDATE daglig_resultat SET daglig_resultat_godkjent = " + DataHelper.GetParameterName("approvalStatus") + @"
                    WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + " AND jobb_nr = " + DataHelper.GetParameterName("jobNr") + " AND daglig_resultat_kommer_fra " + comingFrom + " AND ({0})";
                
                var sql = string.Format(sqlTemplate, sqlpart);

                IDataParameter[] newParams = { DataHelper.GetParameter("approvalStatus", (int)approvalStatus), DataHelper.GetParameter("positionId", positionId), DataHelper.GetParameter("jobNr", jobNr) };
                if (transaction == null)
                {
                    db.ExecuteNonQuery(CommandType.Text, sql, newParams);
                }
                else
                {
                    db.ExecuteNonQuery(transaction, CommandType.Text, sql, newParams);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure updating daglig resultat", e);
                throw;
            }
        }

        public bool DoPositionsOnDatesHaveApprovedData(List<KeyValuePair<long, List<DateTime>>> positionDates, ITransactionHelper t)
        {
            // The helper gets the transaction along with a batch size and an inline-parameter
            // threshold, and it builds each position's date condition. Returning inside the using
            // block means the helper is disposed only after the query has run.
            using (var inPartHelper = new SqlInPartHelper(t, batchSize: 200, inlineParameterThreshold: 1000, callingMethodName: "DoPositionsOnDatesHaveApprovedData"))
            {
                var unionParts = new List<string>();

                const string approvalLevel = "approvalLevel";
                // Only the DynamicParameters of this object are used. The null SQL slot is never
                // read here.
                var whereParams = new QueryWithParameters(null, new DynamicParameters());
                // The bound approval level is NotApproved, so the count includes any day whose
                // ansatt_dato_godkjent is numerically above it.
                whereParams.DynamicParameters.Add(approvalLevel, ApprovalStatusEnum.NotApproved);

                for (int i = 0; i < positionDates.Count; i++)
                {
                    var positionDateRow = positionDates[i];

                    // GetInPart returns SQL text for this position's dates in the dato column.
                    // That text is embedded directly in the clause built below.
                    var inPart = inPartHelper.GetInPart(positionDateRow.Value, "dato");

                    // The index suffix keeps each position's parameter name unique across the OR
                    // list, for example positionId_0 and positionId_1.
                    var positionIdParameterName = string.Format("positionId_{0}", i);
                    whereParams.DynamicParameters.Add(positionIdParameterName, positionDateRow.Key);

                    // Each entry becomes "(ansatt_nr = <param> AND (<date part>))". Two entries
                    // are joined as "(...) OR (...)", so a day matches when it belongs to any
                    // listed position on one of that position's dates.
                    var unionPart = "(ansatt_nr = " + DataHelper.GetParameterName(positionIdParameterName) + " AND (" + inPart + "))";
                    unionParts.Add(unionPart);
                }

                var sqlPartForPositionsDates = string.Join(" OR ", unionParts);

                // Returns true as soon as at least one matching day is found. The count is
                // compared with 0, so the number of approved days is not returned.
                return DapperHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM ansatt_dato WHERE ansatt_dato_godkjent > " + DataHelper.GetParameterName(approvalLevel) + " AND (" + sqlPartForPositionsDates + ")", whereParams.DynamicParameters, t) > 0;
            }
        }
    }
}
