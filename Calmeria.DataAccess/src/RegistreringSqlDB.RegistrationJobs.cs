/*
 * Writes and reads rows in the SQL tables stemplinger and registration_jobs for RegistreringSqlDB.
 * Each method builds parameterised SQL text with names from DataHelper.GetParameterName and binds
 * values with DataHelper.GetParameter. It runs the SQL through a helper from
 * DataHelper.GetDataHelperObject, inside the given transaction when one is passed and on its own
 * otherwise. The insert into stemplinger returns the new row's identity through an output
 * parameter, and the registration_jobs methods add, list, update and delete the job rows tied to a
 * registration id. Each method wraps a DbException in CouldNotSaveDataException with the original
 * as inner exception, and brackets its work with Log.TraceEntry and Log.TraceExit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SupportLibrary.Logging;
using SupportLibrary.Exceptions;
using SupportLibrary.Data;
using System.Text;
using Calmeria.Cargo;
using System.Linq;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess.Registrering;

namespace Calmeria.DataAccess
{
    public partial class RegistreringSqlDB : AbstractDataAccess
    {
        private long NyRegistrering(RegistreringCargo rc, ITransactionHelper transaction)
        {
            // The matching TraceExit further down logs the new identity, and is not reached when
            // an exception is thrown.
            Log.TraceEntry(rc, transaction);
            int rows;
            long identity;
            // The column list and the VALUES list pair up only by position, so a column added or
            // moved here needs its parameter name at the same position below and the same name
            // bound in the parameter array. The trailing SELECT assigns SCOPE_IDENTITY(), the
            // identity generated by this INSERT in the current scope, to the output parameter, so
            // identities produced by triggers in another scope are not returned.
            string sql = "INSERT INTO stemplinger (ansatt_nr, dato, tid, flagg, stempling_error_kode, bpa_mode, stempling_type, bpa_ci, alarm_identifikasjon, bruker_id, opprettet, stemp_kode, stemp_pfelt1, stemp_pfelt2, stemp_pfelt3, stemp_pfelt4, stemp_pfelt5, stemp_skift_nr, stemp_del_nr, stemp_del_antall, stemp_antall, stemp_vrak, terminal, stemp_fravaerskode, stemp_ot_kode, stemp_retur_dato, stemp_retur_tid,stemplet_dato, stemp_tid_regnes_som, stemp_jobb_nr, stemp_ksted_nr, stemp_dato_tid, dato_regnes_som, stemp_versjon, stemp_kjaernetid,stemp_dato_regnes_som,stempling_begrunnelse " +
                ") VALUES (" +
                DataHelper.GetParameterName("PositionId") + "," +
                DataHelper.GetParameterName("Dato") + "," +
                DataHelper.GetParameterName("Time") + "," +
                DataHelper.GetParameterName("Flagg") + "," +
                DataHelper.GetParameterName("StemplingErrorKode") + "," +
                DataHelper.GetParameterName("BpaMode") + "," +
                DataHelper.GetParameterName("RegistrationType") + "," +
                DataHelper.GetParameterName("BpaCi") + "," +
                DataHelper.GetParameterName("AlarmIdentifikasjon") + "," +
                DataHelper.GetParameterName("UserId") + "," +
                DataHelper.GetParameterName("Now") + "," +
                DataHelper.GetParameterName("StempKode") + "," +
                DataHelper.GetParameterName("StempPfelt1") + "," +
                DataHelper.GetParameterName("StempPfelt2") + "," +
                DataHelper.GetParameterName("StempPfelt3") + "," +
                DataHelper.GetParameterName("StempPfelt4") + "," +
                DataHelper.GetParameterName("StempPfelt5") + "," +
                DataHelper.GetParameterName("StempSkiftNr") + "," +
                DataHelper.GetParameterName("StempDelNr") + "," +
                DataHelper.GetParameterName("RegistrationExtraQuantity") + "," +
                DataHelper.GetParameterName("RegistrationQuantity") + "," +
                DataHelper.GetParameterName("RegistrationDefects") + "," +
                DataHelper.GetParameterName("Terminal") + "," +
                DataHelper.GetParameterName("RegistrationAbsenceCode") + "," +
                DataHelper.GetParameterName("RegistrationOvertimeCode") + "," +
                DataHelper.GetParameterName("RegistrationReturnDate") + "," +
                DataHelper.GetParameterName("RegistrationReturnTime") + "," +
                DataHelper.GetParameterName("RegistrationDate") + "," +
                DataHelper.GetParameterName("RegistrationTimeCountedAs") + "," +
                DataHelper.GetParameterName("RegistrationJobId") + "," +
                DataHelper.GetParameterName("RegistrationCostCenterId") + "," +
                DataHelper.GetParameterName("RegistrationDateAndTime") + "," +
                DataHelper.GetParameterName("DateCountedAs") + "," +
                DataHelper.GetParameterName("StempVersjon") + "," +
                DataHelper.GetParameterName("CoreTime") + "," +
                DataHelper.GetParameterName("RegistrationDateCountedAs") + "," +
                DataHelper.GetParameterName("RegistrationReason") +
                ") " +
                " SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                // Most values pass through DataHelper conversion helpers before binding, while
                // PositionId, Time and RegistrationTimeCountedAs are bound as they are. The Now
                // value is taken from the application's clock when this array is built, not from
                // the database server. The output parameter has to stay the last entry, because
                // the identity is read back by index.
                IDataParameter [] par = new IDataParameter[]{
				DataHelper.GetParameter("PositionId", rc.PositionId),
				DataHelper.GetParameter("Dato", DataHelper.EmptyDateTime2Null(rc.Dato)),
				DataHelper.GetParameter("Time", rc.Time),
				DataHelper.GetParameter("Flagg", DataHelper.IntMin2inull(rc.Flagg)),
				DataHelper.GetParameter("StemplingErrorKode", DataHelper.IntMin2inull(rc.StemplingErrorKode)),
				DataHelper.GetParameter("BpaMode", DataHelper.EmptyString2Null(rc.BpaMode)),
				DataHelper.GetParameter("RegistrationType", DataHelper.EmptyString2Null(rc.RegistrationType)),
				DataHelper.GetParameter("BpaCi", DataHelper.EmptyString2Null(rc.BpaCi)),
				DataHelper.GetParameter("AlarmIdentifikasjon", DataHelper.EmptyString2Null(rc.AlarmIdentifikasjon)),
				DataHelper.GetParameter("UserId", DataHelper.EmptyString2Null(rc.UserId)),
				DataHelper.GetParameter("Now",DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
				DataHelper.GetParameter("StempKode", DataHelper.IntMin2inull(rc.StempKode)),
				DataHelper.GetParameter("StempPfelt1", DataHelper.EmptyString2Null(rc.StempPfelt1)),
				DataHelper.GetParameter("StempPfelt2", DataHelper.EmptyString2Null(rc.StempPfelt2)),
				DataHelper.GetParameter("StempPfelt3", DataHelper.EmptyString2Null(rc.StempPfelt3)),
				DataHelper.GetParameter("StempPfelt4", DataHelper.EmptyString2Null(rc.StempPfelt4)),
				DataHelper.GetParameter("StempPfelt5", DataHelper.EmptyString2Null(rc.StempPfelt5)),
				DataHelper.GetParameter("StempSkiftNr", DataHelper.IntMin2inull(rc.StempSkiftNr)),
				DataHelper.GetParameter("StempDelNr", DataHelper.EmptyString2Null(rc.StempDelNr)),
				DataHelper.GetParameter("RegistrationExtraQuantity", DataHelper.DoubleMinToDBNull(rc.RegistrationExtraQuantity)),
				DataHelper.GetParameter("RegistrationQuantity", DataHelper.DoubleMinToDBNull(rc.RegistrationQuantity)),
				DataHelper.GetParameter("RegistrationDefects", DataHelper.DoubleMinToDBNull(rc.RegistrationDefects)),
				DataHelper.GetParameter("Terminal", DataHelper.EmptyString2Null(rc.Terminal)),
				DataHelper.GetParameter("RegistrationAbsenceCode", DataHelper.IntMin2inull(rc.RegistrationAbsenceCode)),
				DataHelper.GetParameter("RegistrationOvertimeCode", DataHelper.IntMin2inull(rc.RegistrationOvertimeCode)),
				DataHelper.GetParameter("RegistrationReturnDate", DataHelper.EmptyDateTime2Null(rc.RegistrationReturnDate)),
				DataHelper.GetParameter("RegistrationReturnTime", DataHelper.EmptyDateTime2Null(rc.RegistrationReturnTime)),
				DataHelper.GetParameter("RegistrationDate", DataHelper.EmptyDateTime2Null(rc.RegistrationDate)),
				DataHelper.GetParameter("RegistrationTimeCountedAs", rc.RegistrationTimeCountedAs),
				DataHelper.GetParameter("RegistrationJobId", DataHelper.DecimalMin2dcnull(rc.RegistrationJobId)),
				DataHelper.GetParameter("RegistrationCostCenterId", DataHelper.DecimalMin2dcnull(rc.RegistrationCostCenterId)),
				DataHelper.GetParameter("RegistrationDateAndTime", DataHelper.EmptyDateTime2Null(rc.RegistrationDateAndTime)),
				DataHelper.GetParameter("DateCountedAs", DataHelper.EmptyDateTime2Null(rc.DateCountedAs)),
				DataHelper.GetParameter("StempVersjon", DataHelper.DecimalMin2dcnull(rc.StempVersjon)),
				DataHelper.GetParameter("CoreTime", DataHelper.IntMin2inull(rc.CoreTime)),
				DataHelper.GetParameter("RegistrationDateCountedAs", DataHelper.EmptyDateTime2Null(rc.RegistrationDateCountedAs)),
				DataHelper.GetParameter("RegistrationReason", DataHelper.EmptyString2Null(rc.RegistrationReason)),
                DataHelper.GetParameter("output", GeneralDbType.BigInt, 18, ParameterDirection.Output) };

                // Without a transaction the helper runs the statement by itself. With one, the
                // insert joins it, so a rollback by the caller also removes this row.
                if (transaction == null)
                    rows = dataHelper.ExecuteNonQuery(CommandType.Text, sql, par);
                else
                    rows = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, par);

                // Reads the output parameter through par.Length - 1 and unboxes it straight to
                // long, matching the BigInt type declared for it.
                identity = (long)par[par.Length - 1].Value;
            }
            catch (DbException ex)
            {
                // Only DbException is wrapped here, with the position id in the message. Other
                // exception types pass through unchanged.
                throw new CouldNotSaveDataException("Lagre registrering feilet: Ansattnr=" + rc.PositionId, ex);
            }
            // A statement that ran but affected no rows also counts as a failed save. This check
            // sits outside the try, so its exception is thrown as is and not wrapped again.
            if (rows == 0)
            {
                throw new CouldNotSaveDataException("Lagre registrering feilet: Ansattnr=" + rc.PositionId);
            }

            Log.TraceExit(identity);
            return identity;
        }

        public List<JobRegistrationJobCargo> GetRegistrationJobs(long registrationId, ITransactionHelper transaction)
        {
            Log.TraceEntry(registrationId, transaction);

            // Starts as null so the finally block can tell whether ExecuteReader returned a reader
            // before anything failed.
            IDataReader reader = null;
            // A query with no matching rows returns this empty list, never null.
            List<JobRegistrationJobCargo> list = new List<JobRegistrationJobCargo>();
            // The inner JOIN on jobb drops any registration_jobs row whose job_nr has no matching
            // jobb.jobb_nr. The aliases rename the pfelt and jobb columns in the result set. There
            // is no ORDER BY, so the list comes back in whatever order the database returns rows.
            string sql = @"SELECT job_nr, items_succeeded, items_failed,
            pfelt1_nr AS pfield1_nr, pfelt2_nr AS pfield2_nr, pfelt3_nr AS pfield3_nr, pfelt4_nr AS pfield4_nr, pfelt5_nr AS pfield5_nr,
            jobb_navn AS job_name, jobb_status AS job_status
            FROM registration_jobs
            JOIN jobb ON registration_jobs.job_nr = jobb.jobb_nr
            WHERE registration_id = " + DataHelper.GetParameterName("registrationId");

            try
            {
                StringBuilder sb = new StringBuilder(sql);
                // The registration id is the only value bound, and it fills the single named
                // placeholder in the WHERE clause.
                List<IDataParameter> parameter = new List<IDataParameter>() { DataHelper.GetParameter("registrationId", registrationId) };

                var dataHelper = DataHelper.GetDataHelperObject();
                reader = (transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sb.ToString(), parameter.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, sb.ToString(), parameter.ToArray()));
                // The wrapper is built once around the reader. Each reader.Read() in the loop
                // advances that same reader, and the wrapper's properties are then read for the
                // current row.
                var registrationJobReader = new RegistrationJobReader(reader);

                while (reader.Read())
                {
                    // JobStatus is cast to JobbStatusEnum without any check, so a stored number
                    // with no named member still yields an enum holding that number.
                    list.Add(new JobRegistrationJobCargo
                    {
                        JobNr = registrationJobReader.JobNr,
                        JobName = registrationJobReader.JobName,
                        ItemsSucceeded = registrationJobReader.ItemsSucceeded,
                        ItemsFailed = registrationJobReader.ItemsFailed,
                        JobStatus = (JobbStatusEnum)registrationJobReader.JobStatus,
                        Pfield1 = registrationJobReader.Pfield1,
                        Pfield2 = registrationJobReader.Pfield2,
                        Pfield3 = registrationJobReader.Pfield3,
                        Pfield4 = registrationJobReader.Pfield4,
                        Pfield5 = registrationJobReader.Pfield5
                    });
                }

            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Saving job registration failed", ex);
            }
            finally
            {
                // Runs on success and on any exception, so the reader is closed in both cases. It
                // is still null only when ExecuteReader did not return.
                if (reader != null)
                    reader.Close();
            };

            Log.TraceExit(list);

            return list;
        }

        public int AddNewRegistrationJobs(List<RegistrationJobCargo> registrationJobs, ITransactionHelper transaction)
        {
            Log.TraceEntry(registrationJobs, transaction);

            int rows;
            // The {0} placeholder is filled later with all VALUES tuples, so every job row is
            // inserted by one statement.
            string sql = "INSERT INTO registration_jobs (registration_id, job_nr, items_succeeded, items_failed) VALUES {0} ";

            try
            {
                StringBuilder sb = new StringBuilder();
                List<IDataParameter> parameter = new List<IDataParameter>();

                string delimiter = "";
                // Each item adds one tuple and four parameters whose names end in the index i,
                // which keeps the names unique within the statement. For two jobs the text becomes
                // (a0, b0, c0, d0),(a1, b1, c1, d1), where each name is GetParameterName of
                // RegistrationId0, JobNr0 and so on, and eight parameters are bound.
                for (int i = 0; i < registrationJobs.Count; i++)
                {
                    sb.AppendFormat("{0}({1}, {2}, {3}, {4})", delimiter,
                        DataHelper.GetParameterName($"RegistrationId{i}"),
                        DataHelper.GetParameterName($"JobNr{i}"),
                        DataHelper.GetParameterName($"ItemsSucceeded{i}"),
                        DataHelper.GetParameterName($"ItemsFailed{i}")
                   );
                    // The delimiter is empty for the first tuple and a comma for every later one,
                    // so no tuple starts with a stray comma.
                    delimiter = ",";
                    parameter.AddRange(new List<IDataParameter>() {
                        DataHelper.GetParameter($"RegistrationId{i}", registrationJobs[i].RegistrationId),
                        DataHelper.GetParameter($"JobNr{i}", DataHelper.DecimalMin2dcnull(registrationJobs[i].JobNr)),
                        DataHelper.GetParameter($"ItemsSucceeded{i}", DataHelper.DoubleMinToDBNull(registrationJobs[i].ItemsSucceeded)),
                        DataHelper.GetParameter($"ItemsFailed{i}", DataHelper.DoubleMinToDBNull(registrationJobs[i].ItemsFailed))
                    });
                }

                // With an empty list sb stays empty and nothing follows VALUES in the text sent. A
                // null list throws NullReferenceException at registrationJobs.Count before any SQL
                // runs, and because that is not a DbException it is not wrapped.
                string sqlString = string.Format(sql, sb.ToString());

                var dataHelper = DataHelper.GetDataHelperObject();
                // The count returned is the number of rows this single INSERT added, which is one
                // per list item when it succeeds.
                rows = (transaction == null ? dataHelper.ExecuteNonQuery(CommandType.Text, sqlString, parameter.ToArray()) : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlString, parameter.ToArray()));
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Saving job registration failed", ex);
            };

            Log.TraceExit(rows);

            return rows;
        }

        /// <summary>
        /// Sets job_nr and the item counts. A registration with several jobs has only the row of
        /// that job updated; one with a single job has that row updated, so its job can change.
        /// The return value is the number of rows changed.
        /// </summary>
        public int UpdateRegistrationJob(RegistrationJobCargo registrationJob, ITransactionHelper transaction)
        {
            Log.TraceEntry(registrationJob, transaction);

            int rows;
            // JobNr and RegistrationId each appear twice in the text but are bound once, because
            // both uses refer to the same named parameter. The subquery counts every
            // registration_jobs row of the registration before the update.
            string sql = "UPDATE registration_jobs SET job_nr = " + DataHelper.GetParameterName("JobNr") + ", items_succeeded = " + DataHelper.GetParameterName("ItemsSucceeded") + ", items_failed = " + DataHelper.GetParameterName("ItemsFailed") +
                        " WHERE registration_id = " + DataHelper.GetParameterName("RegistrationId") + " AND (job_nr = " + DataHelper.GetParameterName("JobNr") +
                        " OR (SELECT COUNT(*) FROM registration_jobs WHERE registration_id = " + DataHelper.GetParameterName("RegistrationId") + ") = 1)";

            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // Worked case: registration 5 has jobs 10 and 20, so an update with JobNr 20
                // changes only the job 20 row because the count is 2. Registration 7 has only job
                // 10, so an update with JobNr 30 matches no job_nr, but the count is 1 and that
                // row's job_nr becomes 30. The same JobNr 30 on registration 5 changes nothing and
                // returns 0.
                var parameters = new IDataParameter[] {
                    DataHelper.GetParameter("JobNr", DataHelper.DecimalMin2dcnull(registrationJob.JobNr)),
                    DataHelper.GetParameter("ItemsSucceeded", DataHelper.DoubleMinToDBNull(registrationJob.ItemsSucceeded)),
                    DataHelper.GetParameter("ItemsFailed", DataHelper.DoubleMinToDBNull(registrationJob.ItemsFailed)),
                    DataHelper.GetParameter("RegistrationId", registrationJob.RegistrationId)
                };

                // As in the other methods, a passed transaction makes the update part of the
                // caller's unit of work.
                rows = (transaction == null ?
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters));
            }
            catch (DbException ex)
            {
                // The message carries the registration id, and the DbException is kept as the
                // inner exception.
                throw new CouldNotSaveDataException("Job registration updating failed for registration id:" + registrationJob.RegistrationId.ToString(), ex);
            };

            Log.TraceExit(rows);

            return rows;
        }

        public int DeleteRegistrationJob(long registrationId, long jobId, ITransactionHelper transaction)
        {
            Log.TraceEntry(registrationId, jobId, transaction);

            int rows;
            // The registration id and the job number must both match, so only rows of that one
            // pair are removed. A pair that does not exist returns 0 rather than raising an error.
            string sql = "DELETE FROM registration_jobs WHERE registration_id = " + DataHelper.GetParameterName("registrationId") + " and job_nr = " + DataHelper.GetParameterName("jobId");

            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // jobId is converted implicitly from long to decimal and goes through the same
                // DecimalMin2dcnull helper used for JobNr when rows are inserted and updated.
                var parameters = new IDataParameter[] {
                    DataHelper.GetParameter("registrationId", registrationId),
                    DataHelper.GetParameter("jobId", DataHelper.DecimalMin2dcnull(jobId))
                };

                rows = (transaction == null ?
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters));
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Deleting job registration failed for job id:" + jobId.ToString(), ex);
            };

            // The logged and returned count tells the caller whether any row was actually removed.
            Log.TraceExit(rows);

            return rows;
        }
    }
}
