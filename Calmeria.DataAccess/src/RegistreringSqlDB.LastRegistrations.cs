/*
 * Deletes time data for a period and reads the latest registrations from the stemplinger table,
 * all within one part of RegistreringSqlDB. Each method gets a helper from
 * DataHelper.GetDataHelperObject, builds SQL text with parameter names from
 * DataHelper.GetParameterName, and binds values through DataHelper.GetParameter, with dates first
 * passed through DataHelper.DateTime2dbDateTimeFormat. A null ITransactionHelper runs the command
 * on its own; a non-null one runs it inside the caller's transaction, so passing the same
 * transaction to several methods runs them all in it. The read methods map rows to cargo objects
 * through reader classes and close the IDataReader in a finally block. The methods share no state
 * with each other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Registrering;

namespace Calmeria.DataAccess
{
    public partial class RegistreringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Sletter alle stemplinger eller registreringer av type KTR11 på en bestemt ansatt i en angitt periode
        /// </summary>
        /// <param name="positionId">Ansatt det gjelder.</param>
        /// <param name="fromDate">Starttid for perioden.</param>
        /// <param name="toDate">Sluttid for perioden.</param>
        /// <param name="transaction">Databasetransaksjon. Kan være null. Vi beklager.</param>
        public void DeleteEksportStemplinger(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // Entry is traced with every argument, including the possibly null transaction.
            Log.TraceEntry(positionId, fromDate, toDate, transaction);

            // A fresh helper per call; nothing is kept on the instance between calls.
            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            // Starts as null so the finally block can tell whether ExecuteReader ever returned a
            // reader.
            IDataReader reader = null;

            // The employee number is bound under the parameter name "BigInt"; only the match with
            // the name created below matters. BETWEEN includes both ends, so rows stamped exactly
            // at fromDate or toDate are deleted too.
            string sql = "DELETE FROM eksport_stemplinger WHERE ansatt_nr=" +
                DataHelper.GetParameterName("BigInt") + " AND dato_tid BETWEEN " +
                DataHelper.GetParameterName("fromDate") + " AND " +
                DataHelper.GetParameterName("toDate");

            try
            {
                // Each parameter name here must match a placeholder built into sql; renaming only
                // one side leaves that placeholder without a value.
                IDataParameter[] parameters = new IDataParameter[3];

                // Created with its type only; the value is assigned from positionId after the date
                // parameters.
                parameters[0] = DataHelper.GetParameter("BigInt", GeneralDbType.Int);
                parameters[1] = DataHelper.GetParameter("fromDate",
                                                 DataHelper.DateTime2dbDateTimeFormat(fromDate));
                parameters[2] = DataHelper.GetParameter("toDate",
                                                 DataHelper.DateTime2dbDateTimeFormat(toDate));

                parameters[0].Value = positionId;

                // The DELETE is sent through ExecuteReader. With a null transaction it runs on its
                // own; otherwise it runs inside the caller's transaction and is committed or
                // rolled back with it.
                reader = transaction == null ?
                    datahelper.ExecuteReader(System.Data.CommandType.Text,
                                             sql, parameters):
                    datahelper.ExecuteReader(transaction,
                                             System.Data.CommandType.Text, sql, parameters);
            }
            finally
            {
                // The null check covers an exception thrown by ExecuteReader before reader was
                // assigned; closing releases the reader even when the command fails.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // Reached only on a normal return; an exception from the command leaves the method
            // after the finally block, without this trace.
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter alle kolonner i ResultatKorreksjon-tabellen i angitt periode.
        /// </summary>
        /// <param name="fromDate">Starttid for perioden.</param>
        /// <param name="toDate">Sluttid for perioden.</param>
        /// <param name="transaction">Databasetransaksjon. Kan være null. Vi beklager.</param>
        public void SlettAnsattTidsDataResultatKorreksjon(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, toDate, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            // Parameters are built before the SQL text here; only the shared names "fromDate" and
            // "toDate" connect the two.
            IDataParameter[] parameters = new IDataParameter[2];

            parameters[0] = DataHelper.GetParameter("fromDate",
                                                    DataHelper.DateTime2dbDateTimeFormat(fromDate));
            parameters[1] = DataHelper.GetParameter("toDate",
                                                    DataHelper.DateTime2dbDateTimeFormat(toDate));

            // No employee condition: every resultat_korreksjon row whose dato lies between
            // fromDate and toDate, both included, is deleted for all employees.
            string sqlSAQLine =  "DELETE FROM resultat_korreksjon WHERE dato BETWEEN " + DataHelper.GetParameterName("fromDate")
                + " AND " + DataHelper.GetParameterName("toDate");

            // ExecuteNonQuery runs the DELETE directly; with no reader to close, this method needs
            // no try/finally.
            if (transaction == null)
            {
                datahelper.ExecuteNonQuery(System.Data.CommandType.Text, sqlSAQLine, parameters);
            }
            else
            {
                datahelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text,
                                                               sqlSAQLine, parameters);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Sletter stempling_korreksjoner eller registreringer av type KTR3 (GODKJENT KORREKSJSON DATO TID) på en bestemt ansatt i en angitt periode
        /// </summary>
        /// <param name="positionId">Ansatt det gjelder.</param>
        /// <param name="fromDate">Starttid for perioden.</param>
        /// <param name="toDate">Sluttid for perioden.</param>
        /// <param name="transaction">Databasetransaksjon. Kan være null. Vi beklager.</param>
        public void DeletePositionTimeDateRegistrationCorrection(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // Same pattern as DeleteEksportStemplinger, applied to Stempling_korreksjon.
            Log.TraceEntry(positionId, fromDate, toDate, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Restricted to one employee through korr_ansatt_nr, with korr_dato in the inclusive
            // range; SlettAnsattTidsDataStemplingKorreksjon below has no employee condition.
            string sql = "DELETE FROM Stempling_korreksjon WHERE korr_ansatt_nr = " +
                DataHelper.GetParameterName("BigInt") + " AND korr_dato BETWEEN " +
                DataHelper.GetParameterName("fromDate") + " AND " +
                DataHelper.GetParameterName("toDate");

            try
            {
                IDataParameter[] parameters = new IDataParameter[3];

                // As in DeleteEksportStemplinger, the type is fixed here and the value is set from
                // positionId further down.
                parameters[0] = DataHelper.GetParameter("BigInt", GeneralDbType.Int);
                parameters[1] = DataHelper.GetParameter("fromDate",
                                                 DataHelper.DateTime2dbDateTimeFormat(fromDate));
                parameters[2] = DataHelper.GetParameter("toDate",
                                                 DataHelper.DateTime2dbDateTimeFormat(toDate));

                parameters[0].Value = positionId;

                // A null transaction runs the DELETE on its own; otherwise it joins the caller's
                // transaction.
                reader = transaction == null ?
                    datahelper.ExecuteReader(System.Data.CommandType.Text,
                                             sql, parameters):
                    datahelper.ExecuteReader(transaction,
                                             System.Data.CommandType.Text, sql, parameters);
            }
            finally
            {
                // Closes the reader only if ExecuteReader returned one.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all columns of the StemplingKorreksjon-table in the specified period.
        /// </summary>
        /// <param name="fromDate">Starting time for the period.</param>
        /// <param name="toDate">Ending time for the period.</param>
        /// <param name="transaction">Database transaction. Can be null. We're sorry.</param>
        public void SlettAnsattTidsDataStemplingKorreksjon(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, toDate, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[2];

            parameters[0] = DataHelper.GetParameter("fromDate",
                                                    DataHelper.DateTime2dbDateTimeFormat(fromDate));
            parameters[1] = DataHelper.GetParameter("toDate",
                                                    DataHelper.DateTime2dbDateTimeFormat(toDate));

            // Unlike DeletePositionTimeDateRegistrationCorrection, there is no korr_ansatt_nr
            // condition, so corrections for every employee in the period are removed.
            string sqlSAQLine =  "DELETE FROM Stempling_korreksjon WHERE korr_dato BETWEEN " + DataHelper.GetParameterName("fromDate")
                + " AND " + DataHelper.GetParameterName("toDate");

            // The same branching on a null transaction as in the other bulk deletes.
            if (transaction == null)
            {
                datahelper.ExecuteNonQuery(System.Data.CommandType.Text, sqlSAQLine, parameters);
            }
            else
            {
                datahelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text,
                                                               sqlSAQLine, parameters);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all columns of the AnsattDato-table in the specified period.
        /// </summary>
        /// <param name="positionId">The time slaves concerned.</param>
        /// <param name="fromDate">Starting time for the period.</param>
        /// <param name="toDate">Ending time for the period.</param>
        /// <param name="transaction">Database transaction. Can be null. We're sorry.</param>
        public void SlettAnsattTidsDataAnsattDatoByPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Employee-restricted counterpart of SlettAnsattTidsDataAnsattDato: only ansatt_dato
            // rows with this ansatt_nr and a dato in the inclusive range are deleted.
            string sql = "DELETE FROM ansatt_dato WHERE ansatt_nr = " +
                DataHelper.GetParameterName("BigInt") + " AND dato BETWEEN " +
                DataHelper.GetParameterName("fromDate") + " AND " +
                DataHelper.GetParameterName("toDate");

            try
            {
                IDataParameter[] parameters = new IDataParameter[3];

                // Typed parameter first; positionId is assigned to it after the two date
                // parameters are built.
                parameters[0] = DataHelper.GetParameter("BigInt", GeneralDbType.Int);
                parameters[1] = DataHelper.GetParameter("fromDate",
                                                 DataHelper.DateTime2dbDateTimeFormat(fromDate));
                parameters[2] = DataHelper.GetParameter("toDate",
                                                 DataHelper.DateTime2dbDateTimeFormat(toDate));

                parameters[0].Value = positionId;

                // Runs inside the given transaction when there is one, otherwise on its own.
                reader = transaction == null ?
                    datahelper.ExecuteReader(System.Data.CommandType.Text,
                                             sql, parameters):
                    datahelper.ExecuteReader(transaction,
                                             System.Data.CommandType.Text, sql, parameters);
            }
            finally
            {
                // Releases the reader if it was opened, whether the DELETE succeeded or threw.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all columns of the AnsattDato-table in the specified period.
        /// </summary>
        /// <param name="fromDate">Starting time for the period.</param>
        /// <param name="toDate">Ending time for the period.</param>
        /// <param name="transaction">Database transaction. Can be null. We're sorry.</param>
        public void SlettAnsattTidsDataAnsattDato(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, toDate, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[2];

            parameters[0] = DataHelper.GetParameter("fromDate",
                                                    DataHelper.DateTime2dbDateTimeFormat(fromDate));
            parameters[1] = DataHelper.GetParameter("toDate",
                                                    DataHelper.DateTime2dbDateTimeFormat(toDate));

            // Deletes ansatt_dato rows for every employee whose dato lies in the inclusive range.
            string sqlSAQLine =  "DELETE FROM ansatt_dato WHERE dato BETWEEN " + DataHelper.GetParameterName("fromDate")
                + " AND " + DataHelper.GetParameterName("toDate");

            // The transaction decides only where the DELETE runs, not what it deletes.
            if (transaction == null)
            {
                datahelper.ExecuteNonQuery(System.Data.CommandType.Text, sqlSAQLine, parameters);
            }
            else
            {
                datahelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text,
                                                               sqlSAQLine, parameters);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns the last registration of the specified types for the position.
        /// </summary>
        /// <param name="positionId">The employee's ID.</param>
        /// <param name="time">The time of the registration.</param>
        /// <param name="registrationTypesList">The types of the registration.</param>
        /// <param name="excludedRegId">The sekvensnummer of an excluded registration. Used to avoid finding just a just deleted registration.</param>
        /// <param name="transaction">Database transaction. We're sorry.</param>
        /// <returns>A registration cargo or null.</returns>
        public RegistreringCargo GetLastRegistrationOnTypeForPosition(long positionId, DateTime time,
            List<string> registrationTypesList, long? excludedRegId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, time, registrationTypesList, excludedRegId, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Stays null when no row matches, which is the method's result for nothing found.
            RegistreringCargo cargo = null;

            List<IDataParameter> paramList = new List<IDataParameter>();
            List<IDataParameter> inparamList = new List<IDataParameter>();
            // A null registrationTypesList throws NullReferenceException at Count. The loop builds
            // a second parameter set whose names start at the list's count; for two types the
            // names are registrationType_2 and registrationType_3.
            for (int i = 0; i < registrationTypesList.Count; i++)
            {
                string registrationType = registrationTypesList[i];
                inparamList.Add(DataHelper.GetParameter(string.Format("registrationType_{0}", registrationTypesList.Count + i), registrationType));
            }
            // Expands the type list into IN-clause text with matching parameters under the
            // registrationType_ prefix; the text is later placed at both {0} positions in the SQL.
            var inParams = SQLHelper.ExpandInClauseAndParameterList("stempling_type In({0})", registrationTypesList, "registrationType_");

            string stemplingTypesStr = inParams.Query;
            paramList.AddRange(inParams.Parameters);
            // The list follows the order of placeholders in the SQL text: the first IN clause,
            // time, positionId, then the second type set where the subquery repeats the IN clause,
            // then positionId1.
            paramList.Add(DataHelper.GetParameter("time", DataHelper.DateTime2dbDateTimeFormat(time)));
            paramList.Add(DataHelper.GetParameter("positionId", positionId));
            paramList.AddRange(inparamList);
            paramList.Add(DataHelper.GetParameter("positionId1", positionId));

            // The subquery picks the latest dato that has any of the types for the employee, with
            // no time limit. The outer query then takes the newest row of those types on that dato
            // strictly before time. If every such row on that dato is at or after time, the result
            // is null even when earlier dates have matches. {1} comes after the subquery's closing
            // parenthesis, so it affects only the outer query.
            var sql = "SELECT top 1 * FROM stemplinger WHERE  ({0}) AND stemp_dato_tid<" + DataHelper.GetParameterName("time")
                + " AND ansatt_nr=" + DataHelper.GetParameterName("positionId")
                + " AND dato=(SELECT Max(dato) FROM stemplinger WHERE  ({0}) AND ansatt_nr="
                + DataHelper.GetParameterName("positionId1")
                + "){1} ORDER BY stemp_dato_tid DESC";

            try
            {
                // The template is copied so that the text passed to string.Format can differ by
                // branch without changing sql.
                string sql2 = sql;

                // Leaving out one sekvensnummer lets a caller ignore a registration it has just
                // removed. The excluded row still counts when the subquery picks the latest dato.
                if (excludedRegId != null)
                {
                    // Fills both placeholders: {0} with the IN-clause text, used twice, and {1}
                    // with the sekvensnummer condition; its parameter is added last, matching its
                    // place at the end of the WHERE clause.
                    sql2 = string.Format(sql2, stemplingTypesStr, " AND sekvensnummer<>" + DataHelper.GetParameterName("excludedRegId") + " ");
                    paramList.Add(DataHelper.GetParameter("excludedRegId", excludedRegId.Value));
                }
                else
                {
                    // Without an exclusion, {1} becomes empty and the query ends with the ORDER
                    // BY.
                    sql2 = string.Format(sql2, stemplingTypesStr, string.Empty);
                }
                // The parameter list is turned into an array at the call, so the variants with and
                // without exclusion share the same building code.
                reader = transaction == null ?
                    datahelper.ExecuteReader(System.Data.CommandType.Text, sql2, paramList.ToArray()) :
                    datahelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql2, paramList.ToArray());

                // TOP 1 gives at most one row, so the loop runs zero or one time and cargo holds
                // that row.
                while (reader.Read())
                {
                    RegistreringReader registreringReader = new RegistreringReader(reader);

                    // Every column read by RegistreringReader goes into the constructor, in the
                    // order the constructor expects; adding a column means changing both.
                    cargo = new RegistreringCargo(registreringReader.Sekvensnummer, registreringReader.AnsattNr,
                    registreringReader.Dato, registreringReader.Tid, registreringReader.StempVersjon,
                    registreringReader.Flagg, registreringReader.StemplingErrorKode, registreringReader.BpaMode,
                    registreringReader.StemplingType, registreringReader.BpaCi, registreringReader.BrukerId,
                    registreringReader.Opprettet, registreringReader.StempKode, registreringReader.StempPfelt1,
                    registreringReader.StempPfelt2, registreringReader.StempPfelt3, registreringReader.StempPfelt4,
                    registreringReader.StempPfelt5, registreringReader.StempSkiftNr, registreringReader.StempDelNr,
                    registreringReader.StempDelAntall, registreringReader.StempAntall, registreringReader.StempVrak,
                    registreringReader.Terminal, registreringReader.StempFravaerskode, registreringReader.StempOtKode,
                    registreringReader.StempReturDato, registreringReader.StempReturTid, registreringReader.KjaerneTid,
                    registreringReader.StempletDato, registreringReader.StempTidRegnesSom, registreringReader.StempJobbNr,
                    registreringReader.AlarmIdentifikasjon, registreringReader.StempDatoRegnesSom, registreringReader.StempKstedNr,
                    registreringReader.StempDatoTid, registreringReader.DatoRegnesSom, registreringReader.StemplingBegrunnelse);

                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Retrieves a list of employees and their previous job registration (FE, FG, FB, FD) within the last year
        /// before the specified time.
        /// </summary>
        /// <param name="employeeNrs">The employees to include. All employees if null or empty.</param>
        /// <param name="time">The only registrations made before the specified time accounted for.</param>
        /// <returns>A list of MiniJobRegistrationCargo objects with EmployeeNr, RegistrationType and RegistrationJobNr set.</returns>
        public List<MiniJobRegistrationCargo> GetPreviousJobRegistrationCargosForEmployees(List<long> employeeNrs, DateTime time, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeNrs, time, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // For each employee, ROW_NUMBER numbers the job registrations in the date window with
            // the newest stemp_dato_tid first, and the outer WHERE keeps number 1. That leaves one
            // row per employee who has any job registration in the window; employees with none are
            // absent. {0} receives the optional employee filter.
            string query =
        @"
        SELECT ansatt_nr, stempling_type, stemp_jobb_nr FROM
            (SELECT ansatt_nr, stempling_type, stemp_jobb_nr, ROW_NUMBER() OVER (PARTITION BY ansatt_nr ORDER BY stemp_dato_tid DESC) AS RowNr
            FROM stemplinger WHERE stempling_type IN (" + DataHelper.GetParameterName("REGTYPE_BYTT_JOBB") + ", " +
            DataHelper.GetParameterName("REGTYPE_BYTTAVSLUTT_JOBB") + ", " +
            DataHelper.GetParameterName("REGTYPE_AVSLUTT_JOBB") + ", " +
            DataHelper.GetParameterName("REGTYPE_AVBRYT_JOBB") + ") AND dato >= " +
            DataHelper.GetParameterName("minimumDate") + " AND dato < " +
            DataHelper.GetParameterName("time") + " {0}) A" +
        @"
        WHERE A.RowNr = 1";

            try
            {
                // The window starts one calendar year before time (dato >= minimumTime) and ends
                // before time (dato < time), so a registration whose dato equals time is not
                // counted.
                var minimumTime = time.AddYears(-1);
                // The four type codes and both dates are bound as parameters whose names match the
                // placeholders built into query.
                var paramsList = new List<IDataParameter>
                {
                    DataHelper.GetParameter("REGTYPE_BYTT_JOBB", "FE"),
                    DataHelper.GetParameter("REGTYPE_BYTTAVSLUTT_JOBB", "FG"),
                    DataHelper.GetParameter("REGTYPE_AVSLUTT_JOBB", "FB"),
                    DataHelper.GetParameter("REGTYPE_AVBRYT_JOBB", "FD"),
                    DataHelper.GetParameter("minimumDate", DataHelper.DateTime2dbDateTimeFormat(minimumTime)),
                    DataHelper.GetParameter("time", DataHelper.DateTime2dbDateTimeFormat(time))
                };
                // An empty where leaves only a space before the closing parenthesis of the inner
                // query.
                string where = "";
                // A null or empty list keeps where empty, so every employee with a job
                // registration in the window is returned.
                if (employeeNrs != null && employeeNrs.Count > 0)
                {
                    where = "AND (" + SQLHelper.ExpandInClause("ansatt_nr IN ({0})", employeeNrs) + ")";
                }

                // The query is formatted on a copy, so query itself keeps its {0} placeholder.
                string sql3 = query;
                sql3 = string.Format(sql3, where);
                reader = transaction == null ?
                    datahelper.ExecuteReader(System.Data.CommandType.Text, sql3, paramsList.ToArray()) :
                    datahelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql3, paramsList.ToArray());

                // Starts empty, so an empty list, not null, is returned when nothing matches.
                var toReturn = new List<MiniJobRegistrationCargo>();
                while (reader.Read())
                {
                    var registreringReader = new MiniJobRegReader(reader);
                    // Only PositionId, RegistrationJobNr and RegistrationType are filled, from the
                    // three columns the query selects.
                    MiniJobRegistrationCargo miniJobRegToReturn = new MiniJobRegistrationCargo { PositionId = registreringReader.PositionId, RegistrationJobNr = registreringReader.RegistrationJobNr, RegistrationType = registreringReader.RegistrationType };
                    toReturn.Add(miniJobRegToReturn);
                }
                // Exit is traced only on a normal return; an exception is not caught here and
                // skips this trace.
                Log.TraceExit(toReturn);
                return toReturn;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Get all jobs ongoing (not logged out) by an employee.
        /// </summary>
        /// <param name="positionId">The employee in question</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>A list of all ongoing jobs</returns>
        public List<JobRegistrationJobCargo> GetOnGoingJobsForPosition(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            List<JobRegistrationJobCargo> toReturn = new List<JobRegistrationJobCargo>();

            // The derived table s is the employee's newest registration by stemp_dato_tid on the
            // latest dato with any registration, skipping type B6. Its sekvensnummer is joined to
            // registration_jobs.registration_id and then to jobb, giving one row per job linked to
            // that one registration. The MAX(dato) subquery does not skip B6, so if every
            // registration on the latest dato is B6, s is empty and so is the result.
            string sql = @"
            SELECT r.job_nr, jobb.jobb_navn, r.items_succeeded, r.items_failed, jobb.jobb_antall, s.stempling_type
            FROM registration_jobs r
            INNER JOIN (
                SELECT TOP 1 sekvensnummer, stempling_type from stemplinger
                WHERE dato = (SELECT MAX(dato) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + @") AND ansatt_nr = " + DataHelper.GetParameterName("positionId")
                + " AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_OVERTID") +
                " ORDER BY stemp_dato_tid DESC)" +
            @"
            s ON r.registration_id = s.sekvensnummer INNER JOIN jobb ON r.job_nr = jobb.jobb_nr";

            try
            {
                // positionId1 feeds the MAX(dato) subquery and positionId the outer filter; both
                // carry the same value, one per placeholder.
                List<IDataParameter> paramsList = new List<IDataParameter>
                {
                    DataHelper.GetParameter("positionId1", positionId),
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("REGTYPE_OVERTID", "B6")
                };

                reader = transaction == null ?
                    datahelper.ExecuteReader(System.Data.CommandType.Text, sql, paramsList.ToArray()) :
                    datahelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, paramsList.ToArray());

                // Each joined row becomes one entry; if the latest registration has no row in
                // registration_jobs, the inner join yields nothing and the list stays empty.
                while (reader.Read())
                {
                    MultipleJobsRegistrationsReader registreringReader = new MultipleJobsRegistrationsReader(reader);

                    // Fields are taken from MultipleJobsRegistrationsReader in the constructor's
                    // order.
                    JobRegistrationJobCargo jobEntry = new JobRegistrationJobCargo(registreringReader.JobNr, registreringReader.JobName,
                        registreringReader.ItemsSucceeded, registreringReader.ItemsFailed, registreringReader.Planned, registreringReader.RegistrationType);

                    toReturn.Add(jobEntry);
                }
                // Traced before return inside the try; the finally block still closes the reader
                // afterwards.
                Log.TraceExit(toReturn);
                return toReturn;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }


        /// <summary>
        /// Returns the last registered job on employee (if no job has been registered null is returned)
        /// This method handles REGTYPE_BYTT_JOBB, REGTYPE_BYTTAVSLUTT_JOBB, REGTYPE_AVSLUTT_JOBB and REGTYPE_AVBRYT_JOBB.
        /// If none is found, null is returned
        /// </summary>
        /// <param name="positionId">The employee's ID</param>
        /// <param name="time">The time of the change. Only registrations made before this time are accounted for.</param>
        /// <param name="excludedRegId">Id of an excluded registration. null return if excluded registration is the only job regitration</param>
        /// <param name="transaction">Database transaction. We're sorry.</param>
        /// <returns>A registration cargo or null.</returns>
        public RegistreringCargo GetLastRegistreredJobForEmployee(long positionId, DateTime time, long? excludedRegId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, time, excludedRegId, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            RegistreringCargo cargo = null;

            // Same shape as GetLastRegistrationOnTypeForPosition, but with the four job types FE,
            // FG, FB and FD fixed. The subquery picks the latest dato with a job registration
            // regardless of time, and the outer query takes the newest one on that dato strictly
            // before time. The subquery repeats the types under names ending in 1, so each
            // placeholder in the text has its own parameter.
            string sql = "SELECT top 1 * FROM stemplinger WHERE  stempling_type in (" +
                DataHelper.GetParameterName("REGTYPE_BYTT_JOBB") + ", " +
                DataHelper.GetParameterName("REGTYPE_BYTTAVSLUTT_JOBB") + ", " +
                DataHelper.GetParameterName("REGTYPE_AVSLUTT_JOBB") + ", " +
                DataHelper.GetParameterName("REGTYPE_AVBRYT_JOBB") + ") and stemp_dato_tid < " +
                DataHelper.GetParameterName("time") + " and ansatt_nr = " +
                DataHelper.GetParameterName("positionId") + " AND dato = (select max(dato) from stemplinger WHERE  stempling_type in (" +
                DataHelper.GetParameterName("REGTYPE_BYTT_JOBB1") + ", " +
                DataHelper.GetParameterName("REGTYPE_BYTTAVSLUTT_JOBB1") + ", " +
                DataHelper.GetParameterName("REGTYPE_AVSLUTT_JOBB1") + ", " +
                DataHelper.GetParameterName("REGTYPE_AVBRYT_JOBB1") + ") and ansatt_nr = " +
                DataHelper.GetParameterName("positionId1") + " ){0} order by stemp_dato_tid desc ";

            try
            {
                // The list follows the placeholder order in the text: outer types, time,
                // positionId, subquery types, positionId1. The optional excludedRegId is appended
                // last.
                List<IDataParameter> paramsList = new List<IDataParameter>
                {
                    DataHelper.GetParameter("REGTYPE_BYTT_JOBB", "FE"),
                    DataHelper.GetParameter("REGTYPE_BYTTAVSLUTT_JOBB", "FG"),
                    DataHelper.GetParameter("REGTYPE_AVSLUTT_JOBB", "FB"),
                    DataHelper.GetParameter("REGTYPE_AVBRYT_JOBB", "FD"),
                    DataHelper.GetParameter("time", DataHelper.DateTime2dbDateTimeFormat(time)),
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("REGTYPE_BYTT_JOBB1", "FE"),
                    DataHelper.GetParameter("REGTYPE_BYTTAVSLUTT_JOBB1", "FG"),
                    DataHelper.GetParameter("REGTYPE_AVSLUTT_JOBB1", "FB"),
                    DataHelper.GetParameter("REGTYPE_AVBRYT_JOBB1", "FD"),
                    DataHelper.GetParameter("positionId1", positionId)
                };
                string sql2 = sql;
                // The exclusion is added only to the outer query. If the excluded registration is
                // the only job registration on the latest dato, nothing remains and null is
                // returned; an earlier dato is not tried.
                if (excludedRegId != null)
                {
                    sql2 = string.Format(sql2, " AND sekvensnummer != " + DataHelper.GetParameterName("excludedRegId"));
                    paramsList.Add(DataHelper.GetParameter("excludedRegId", excludedRegId.Value));
                }
                else
                {
                    // With no exclusion, {0} is removed and the subquery is followed directly by
                    // the ORDER BY.
                    sql2 = string.Format(sql2, string.Empty);
                }

                reader = transaction == null ?
                    datahelper.ExecuteReader(System.Data.CommandType.Text, sql2, paramsList.ToArray()) :
                    datahelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql2, paramsList.ToArray());

                // TOP 1 limits this to at most one pass, so cargo is either null or the single
                // newest match.
                while (reader.Read())
                {
                    RegistreringReader registreringReader = new RegistreringReader(reader);

                    cargo = new RegistreringCargo(registreringReader.Sekvensnummer, registreringReader.AnsattNr,
                    registreringReader.Dato, registreringReader.Tid, registreringReader.StempVersjon,
                    registreringReader.Flagg, registreringReader.StemplingErrorKode, registreringReader.BpaMode,
                    registreringReader.StemplingType, registreringReader.BpaCi, registreringReader.BrukerId,
                    registreringReader.Opprettet, registreringReader.StempKode, registreringReader.StempPfelt1,
                    registreringReader.StempPfelt2, registreringReader.StempPfelt3, registreringReader.StempPfelt4,
                    registreringReader.StempPfelt5, registreringReader.StempSkiftNr, registreringReader.StempDelNr,
                    registreringReader.StempDelAntall, registreringReader.StempAntall, registreringReader.StempVrak,
                    registreringReader.Terminal, registreringReader.StempFravaerskode, registreringReader.StempOtKode,
                    registreringReader.StempReturDato, registreringReader.StempReturTid, registreringReader.KjaerneTid,
                    registreringReader.StempletDato, registreringReader.StempTidRegnesSom, registreringReader.StempJobbNr,
                    registreringReader.AlarmIdentifikasjon, registreringReader.StempDatoRegnesSom, registreringReader.StempKstedNr,
                    registreringReader.StempDatoTid, registreringReader.DatoRegnesSom, registreringReader.StemplingBegrunnelse);
                    
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // The returned cargo, possibly null, is traced on exit.
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns whether another change job registration exists for the employee at the same time
        /// </summary>
        /// <param name="employeeNr">The employee's ID</param>
        /// <param name="time">The time of the registration</param>
        /// <param name="sequenceNumber">The registration to leave out</param>
        /// <param name="transaction">Database transaction. We're sorry.</param>
        /// <returns>True if exactly one other such registration is found, else false</returns>
        public bool IsThereChangeJobRegistrationOnSameTime(long employeeNr, DateTime time, long sequenceNumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeNr, time, sequenceNumber, transaction);
            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            int noRegistrationsWithSameTime;
            // Counts FE registrations of the employee at exactly this stemp_dato_tid, leaving out
            // the registration with sequenceNumber.
            IDataParameter[] parameters = new IDataParameter[] { 
                        DataHelper.GetParameter("REGTYPE_BYTT_JOBB", "FE"),
                        DataHelper.GetParameter("time", DataHelper.DateTime2dbDateTimeFormat(time)),
                        DataHelper.GetParameter("employeeNr", employeeNr),
                        DataHelper.GetParameter("sequenceNumber", sequenceNumber)
                     };
            string sql = "select count(*) from stemplinger where stempling_type = " + DataHelper.GetParameterName("REGTYPE_BYTT_JOBB") + " and stemp_dato_tid = " + DataHelper.GetParameterName("time") + " and ansatt_nr = " + DataHelper.GetParameterName("employeeNr") + " and sekvensnummer <> " + DataHelper.GetParameterName("sequenceNumber");

            object oNoRegistrationsWithSameTime = transaction == null ?
                datahelper.ExecuteScalar(System.Data.CommandType.Text, sql, parameters) :
                datahelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, parameters);

            // A null scalar becomes -1, which makes the result false.
            if (oNoRegistrationsWithSameTime == null)
            {
                noRegistrationsWithSameTime = -1;
            }
            else
            {
                // Convert.ToInt32 accepts whichever numeric type the provider returns for
                // count(*).
                noRegistrationsWithSameTime = Convert.ToInt32(oNoRegistrationsWithSameTime);
            }

            Log.TraceExit();
            // True only for a count of exactly one. With 0 or 2 other FE registrations at the same
            // time the method returns false.
            return (noRegistrationsWithSameTime == 1);
        }

    /// <summary>
    /// Lists all registration from last "In" or Fravaersregistrering Inn registration.
    /// The last such registration is included in the list, but any preceeding are not. Future registrations are
    /// not included.
    /// </summary>
    /// <param name="employeeNr">The employeeNr for the employee to get registration from last "In".</param>
    /// <param name="date">Only registrations before this date will be taken account for.</param>
    /// <returns>The list with all registration from last "In" or Fravaersregistrering Inn registration to date.
    /// Return an empty list if no valid "In" or Fravaersregistrering Inn registration is found</returns>
    public List<RegistreringCargo> ListAllRegistrationFromLastInOrOvertimeRegistration(long employeeNr, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeNr, date, transaction);
            // Starts empty and is returned as is when no row matches, never null.
            List<RegistreringCargo> returnList = new List<RegistreringCargo>();
            IDataReader reader = null;
            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            

                // The subquery finds the latest B1 or B4 stemp_dato_tid at or before date. The
                // outer query returns every registration of the employee from that moment up to,
                // but not including, date; the In registration itself is included through >=. If
                // none exists, MAX gives NULL, nothing matches and the list is empty. If the
                // latest such registration is exactly at date, the outer < date excludes
                // everything. No ORDER BY is given, so row order is whatever the database returns.
                string sql = "select * from stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("employeeNr") + " and stemp_dato_tid >= (Select max(stemp_dato_tid) from stemplinger where ansatt_nr = " + DataHelper.GetParameterName("employeeNr1") + " and (stempling_type = " + DataHelper.GetParameterName("REGTYPE_INN") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_INN") + ") AND stemp_dato_tid <= " + DataHelper.GetParameterName("date") + ") and stemp_dato_tid < " + DataHelper.GetParameterName("date1");
                try
                {
                    // employeeNr and date are each bound twice under different names, one per
                    // placeholder in the text.
                    IDataParameter[] parameters = new IDataParameter[]{DataHelper.GetParameter("employeeNr", employeeNr), 
                                                                    DataHelper.GetParameter("employeeNr1", employeeNr),
                                                                    DataHelper.GetParameter("REGTYPE_INN", "B1"),
                                                                    DataHelper.GetParameter("REGTYPE_FRAVAER_INN", "B4"),
                                                                    DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                                    DataHelper.GetParameter("date1", DataHelper.DateTime2dbDateTimeFormat(date))};

                    reader = transaction == null ? 
                        datahelper.ExecuteReader(System.Data.CommandType.Text, sql, parameters) :
                        datahelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, parameters);

                    // Every matching row is mapped in full and added, so the list can hold any
                    // number of registrations, including ones of any type after the In.
                    while (reader.Read())
                    {
                        RegistreringReader registreringReader = new RegistreringReader(reader);

                        RegistreringCargo cargo = new RegistreringCargo(registreringReader.Sekvensnummer, registreringReader.AnsattNr,
                        registreringReader.Dato, registreringReader.Tid, registreringReader.StempVersjon,
                        registreringReader.Flagg, registreringReader.StemplingErrorKode, registreringReader.BpaMode,
                        registreringReader.StemplingType, registreringReader.BpaCi, registreringReader.BrukerId,
                        registreringReader.Opprettet, registreringReader.StempKode, registreringReader.StempPfelt1,
                        registreringReader.StempPfelt2, registreringReader.StempPfelt3, registreringReader.StempPfelt4,
                        registreringReader.StempPfelt5, registreringReader.StempSkiftNr, registreringReader.StempDelNr,
                        registreringReader.StempDelAntall, registreringReader.StempAntall, registreringReader.StempVrak,
                        registreringReader.Terminal, registreringReader.StempFravaerskode, registreringReader.StempOtKode,
                        registreringReader.StempReturDato, registreringReader.StempReturTid, registreringReader.KjaerneTid,
                        registreringReader.StempletDato, registreringReader.StempTidRegnesSom, registreringReader.StempJobbNr,
                        registreringReader.AlarmIdentifikasjon, registreringReader.StempDatoRegnesSom, registreringReader.StempKstedNr,
                        registreringReader.StempDatoTid, registreringReader.DatoRegnesSom, registreringReader.StemplingBegrunnelse);

                        returnList.Add(cargo);
                    }
                }
                catch (DbException e)
                {
                    throw new CouldNotFetchDataException("Hent registreringsliste feilet: Ansattnr=" +
                        employeeNr.ToString(), e);
                }
                finally
                {
                    // Closes the reader both after success and after a wrapped or unwrapped
                    // exception.
                    if (reader != null) reader.Close();
                }

            Log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Finner dato for første registrerte stempling for gitt ansatt, etter en angitt dato.
        /// </summary>
        /// <param name="positionId">Ansattnr</param>
        /// <param name="fromThisDate">Dato som det skal letes fram dager fra</param>
        /// <param name="transaction">Database transaksjon. Kan være null. </param>
        /// <returns>Dato i DateTime eller DateTime.MinValue hvis ingen stempling ble funnet etter angitt dato.</returns>
        public DateTime HentDatoForFoersteRegistreringEtterAngittDato(long positionId, DateTime fromThisDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromThisDate, transaction);

            IDataHelper datahelper = DataHelper.GetDataHelperObject();
            // Returned unchanged when no later stempling exists.
            DateTime dato = DateTime.MinValue;

            IDataParameter[] parameters = new IDataParameter[2];

            parameters[0] = DataHelper.GetParameter("positionId",
                                                    DataHelper.LongMin2null(positionId));
            parameters[1] = DataHelper.GetParameter("fromThisDate", DataHelper.DateTime2dbDateTimeFormat(fromThisDate));

            // MIN(dato) over dates strictly after fromThisDate; a stempling on fromThisDate itself
            // is not counted.
            string sql = "select min(dato) from  stemplinger where ansatt_nr = "
                         + DataHelper.GetParameterName("positionId") + " and dato > "
                         + DataHelper.GetParameterName("fromThisDate");


                          

            try
            {

                // A scalar query returns one value, so no reader has to be closed here.
                object res = transaction == null
                    ? datahelper.ExecuteScalar(
                          System.Data.CommandType.Text,
                          sql, parameters)
                    : datahelper.ExecuteScalar( transaction,
                          System.Data.CommandType.Text,
                          sql, parameters);
                // MIN over no rows gives SQL NULL, which arrives as DBNull.Value, so dato stays
                // DateTime.MinValue.
                if (res != System.DBNull.Value)
                {
                    dato = Convert.ToDateTime(res);

                }
            }
            finally
            {
                // Placed in finally, so the exit is traced with the current dato even when the
                // query throws.
                Log.TraceExit(dato);
            }

            return (dato);
        }
    }
}
