/*
 * Deletes and rewrites time data, one table per method: stemplinger, daglig_resultat,
 * registration_jobs, ansatt_dato_jobb and resultat_korreksjon. Each method builds its SQL text
 * with placeholders from DataHelper.GetParameterName, fills a matching parameter array and runs it
 * through an IDataHelper from DataHelper.GetDataHelperObject. The caller's transaction is used
 * when it is non-null, so several deletes can commit or roll back together. The methods share no
 * state. The two registration_jobs deletes find their rows through stemplinger, so they must run
 * before the matching stemplinger rows are deleted.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    public partial class RegistreringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Overwrites every listed column of one stemplinger row, found by rc.Sekvensnummer, with
        /// the values held in rc. If the update throws a DbException or touches no row, it throws
        /// CouldNotSaveDataException, with the employee number in the message.
        /// </summary>
        private void RedigerRegistrering(RegistreringCargo rc, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { rc, transaction });
            int recordsAffected;

            // Each placeholder name must match a parameter name in the array below. The pfelt
            // columns are offset by one: column stemp_pfelt1 takes parameter StempPfelt2, which
            // carries rc.StempPfelt1, and so on up to stemp_pfelt5 and StempPfelt6. Renaming one
            // side alone would bind a value to the wrong column or leave a placeholder unbound.
            string sql = "UPDATE stemplinger " +
                 " SET ansatt_nr=" + DataHelper.GetParameterName("PositionId1") + "," +
                 " dato=" + DataHelper.GetParameterName("Dato1") + "," +
                 " tid=" + DataHelper.GetParameterName("Time1") + "," +
                 " flagg=" + DataHelper.GetParameterName("Flagg1") + "," +
                 " stempling_error_kode=" + DataHelper.GetParameterName("StemplingErrorKode1") + "," +
                 " bpa_mode=" + DataHelper.GetParameterName("BpaMode1") + "," +
                 " stempling_type=" + DataHelper.GetParameterName("RegistrationType1") + "," +
                 " bpa_ci=" + DataHelper.GetParameterName("BpaCi1") + "," +
                 " alarm_identifikasjon=" + DataHelper.GetParameterName("AlarmIdentifikasjon1") + "," +
                 " bruker_id=" + DataHelper.GetParameterName("UserId1") + "," +
                 " opprettet=" + DataHelper.GetParameterName("CreatedDate") + "," +
                 " stemp_kode=" + DataHelper.GetParameterName("StempKode1") +
                 ", stemp_pfelt1=" + DataHelper.GetParameterName("StempPfelt2") +
                 ", stemp_pfelt2=" + DataHelper.GetParameterName("StempPfelt3") +
                 ", stemp_pfelt3=" + DataHelper.GetParameterName("StempPfelt4") +
                 ", stemp_pfelt4=" + DataHelper.GetParameterName("StempPfelt5") +
                 ", stemp_pfelt5=" + DataHelper.GetParameterName("StempPfelt6") +
                 ", stemp_skift_nr=" + DataHelper.GetParameterName("StempSkiftNr1") +
                 ", stemp_del_nr=" + DataHelper.GetParameterName("StempDelNr1") +
                 ", stemp_del_antall=" + DataHelper.GetParameterName("RegistrationExtraQuantity1") +
                 ", stemp_antall=" + DataHelper.GetParameterName("RegistrationQuantity1") +
                 ", stemp_vrak=" + DataHelper.GetParameterName("RegistrationDefects1") +
                 ", terminal=" + DataHelper.GetParameterName("Terminal1") +
                 ", stemp_fravaerskode=" + DataHelper.GetParameterName("RegistrationAbsenceCode1") +
                 ", stemp_ot_kode=" + DataHelper.GetParameterName("RegistrationOvertimeCode1") +
                 ", stemp_retur_dato=" + DataHelper.GetParameterName("RegistrationReturnDate1") +
                 ", stemp_retur_tid=" + DataHelper.GetParameterName("RegistrationReturnTime1") +
                 ",stemplet_dato=" + DataHelper.GetParameterName("RegistrationDate1") +
                 ", stemp_tid_regnes_som=" + DataHelper.GetParameterName("RegistrationTimeCountedAs1") +
                 ", stemp_jobb_nr=" + DataHelper.GetParameterName("RegistrationJobId1") +
                 ", stemp_ksted_nr=" + DataHelper.GetParameterName("RegistrationCostCenterId1") +
                 ", stemp_dato_tid=" + DataHelper.GetParameterName("RegistrationDateAndTime1") +
                 ", dato_regnes_som=" + DataHelper.GetParameterName("DateCountedAs1") +
                 ", stemp_versjon=" + DataHelper.GetParameterName("StempVersjon1") +
                 ",stemp_kjaernetid=" + DataHelper.GetParameterName("CoreTime1") +
                 ",stemp_dato_regnes_som=" + DataHelper.GetParameterName("RegistrationDateCountedAs1") +
                 ",stempling_begrunnelse=" + DataHelper.GetParameterName("RegistrationReason1") +
                 " WHERE sekvensnummer= " + DataHelper.GetParameterName("Sekvensnummer");

            try
            {
                IDataHelper dh = DataHelper.GetDataHelperObject();
                // Most values pass through a DataHelper conversion chosen by their type (int,
                // double, decimal, string or DateTime) before binding. PositionId, Time and
                // RegistrationTimeCountedAs are bound as they are.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("PositionId1", rc.PositionId),
                    DataHelper.GetParameter("Dato1", DataHelper.EmptyDateTime2Null(rc.Dato)),
                    DataHelper.GetParameter("Time1", rc.Time),
                    DataHelper.GetParameter("Flagg1", DataHelper.IntMin2inull(rc.Flagg)),
                    DataHelper.GetParameter("StemplingErrorKode1", DataHelper.IntMin2inull(rc.StemplingErrorKode)),
                    DataHelper.GetParameter("BpaMode1", DataHelper.EmptyString2Null(rc.BpaMode)),
                    DataHelper.GetParameter("RegistrationType1", DataHelper.EmptyString2Null(rc.RegistrationType)),
                    DataHelper.GetParameter("BpaCi1", DataHelper.EmptyString2Null(rc.BpaCi)),
                    DataHelper.GetParameter("AlarmIdentifikasjon1", DataHelper.EmptyString2Null(rc.AlarmIdentifikasjon)),
                    DataHelper.GetParameter("UserId1", DataHelper.EmptyString2Null(rc.UserId)),
                    DataHelper.GetParameter("CreatedDate", DataHelper.EmptyDateTime2Null(rc.CreatedDate)),
                    DataHelper.GetParameter("StempKode1", DataHelper.IntMin2inull(rc.StempKode)),
                    DataHelper.GetParameter("StempPfelt2", DataHelper.EmptyString2Null(rc.StempPfelt1)),
                    DataHelper.GetParameter("StempPfelt3", DataHelper.EmptyString2Null(rc.StempPfelt2)),
                    DataHelper.GetParameter("StempPfelt4", DataHelper.EmptyString2Null(rc.StempPfelt3)),
                    DataHelper.GetParameter("StempPfelt5", DataHelper.EmptyString2Null(rc.StempPfelt4)),
                    DataHelper.GetParameter("StempPfelt6", DataHelper.EmptyString2Null(rc.StempPfelt5)),
                    DataHelper.GetParameter("StempSkiftNr1", DataHelper.IntMin2inull(rc.StempSkiftNr)),
                    DataHelper.GetParameter("StempDelNr1", DataHelper.EmptyString2Null(rc.StempDelNr)),
                    DataHelper.GetParameter("RegistrationExtraQuantity1", DataHelper.DoubleMinToDBNull(rc.RegistrationExtraQuantity)),
                    DataHelper.GetParameter("RegistrationQuantity1", DataHelper.DoubleMinToDBNull(rc.RegistrationQuantity)),
                    DataHelper.GetParameter("RegistrationDefects1", DataHelper.DoubleMinToDBNull(rc.RegistrationDefects)),
                    DataHelper.GetParameter("Terminal1", DataHelper.EmptyString2Null(rc.Terminal)),
                    DataHelper.GetParameter("RegistrationAbsenceCode1", DataHelper.IntMin2inull(rc.RegistrationAbsenceCode)),
                    DataHelper.GetParameter("RegistrationOvertimeCode1", DataHelper.IntMin2inull(rc.RegistrationOvertimeCode)),
                    DataHelper.GetParameter("RegistrationReturnDate1", DataHelper.EmptyDateTime2Null(rc.RegistrationReturnDate)),
                    DataHelper.GetParameter("RegistrationReturnTime1", DataHelper.EmptyDateTime2Null(rc.RegistrationReturnTime)),
                    DataHelper.GetParameter("RegistrationDate1", DataHelper.EmptyDateTime2Null(rc.RegistrationDate)),
                    DataHelper.GetParameter("RegistrationTimeCountedAs1", rc.RegistrationTimeCountedAs),
                    DataHelper.GetParameter("RegistrationJobId1", DataHelper.DecimalMin2dcnull(rc.RegistrationJobId)),
                    DataHelper.GetParameter("RegistrationCostCenterId1", DataHelper.DecimalMin2dcnull(rc.RegistrationCostCenterId)),
                    DataHelper.GetParameter("RegistrationDateAndTime1", DataHelper.EmptyDateTime2Null(rc.RegistrationDateAndTime)),
                    DataHelper.GetParameter("DateCountedAs1", DataHelper.EmptyDateTime2Null(rc.DateCountedAs)),
                    DataHelper.GetParameter("StempVersjon1", DataHelper.DecimalMin2dcnull(rc.StempVersjon)),
                    DataHelper.GetParameter("CoreTime1", DataHelper.IntMin2inull(rc.CoreTime)),
                    DataHelper.GetParameter("RegistrationDateCountedAs1", DataHelper.EmptyDateTime2Null(rc.RegistrationDateCountedAs)),
                    DataHelper.GetParameter("RegistrationReason1", DataHelper.EmptyString2Null(rc.RegistrationReason)),
                    DataHelper.GetParameter("Sekvensnummer", DataHelper.DecimalMin2dcnull(rc.Sekvensnummer))
                };
                // Without a transaction the update runs through the plain overload. With one, it
                // joins the caller's transaction, so it commits or rolls back together with the
                // caller's other work.
                recordsAffected =
                    transaction == null
                      ? dh.ExecuteNonQuery(CommandType.Text, sql, parameters)
                      : dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (DbException ex)
            {
                // The DbException is kept as the inner exception, so the database error stays
                // available. The method then leaves without reaching TraceExit.
                throw new CouldNotSaveDataException("Lagre (endre) registrering feilet: Ansattnr=" + rc.PositionId, ex);
            }
            // Zero affected rows means no stemplinger row has this sekvensnummer. This is reported
            // as a failed save, not ignored silently.
            if (recordsAffected == 0)
            {
                throw new CouldNotSaveDataException("Lagre (endre) registrering feilet: Ansattnr=" + rc.PositionId);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all <see cref="DailyTimeData"/> for positionId in the specified date range.
        /// If alsoDeleteProjectAllocations=True all  <see cref="DailyTimeData"/> are deleted.
        /// If alsoDeleteProjectAllocations=False all  <see cref="DailyTimeData"/> are deleted except ProjectAllocations
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        /// <param name="alsoDeleteProjectAllocations"></param>
        public void DeletePositionTimeDataDailyResults(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction, bool alsoDeleteProjectAllocations = true)
        {
            // alsoDeleteProjectAllocations is not part of the traced arguments.
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            // BETWEEN includes both ends. fromDate 1 March and toDate 31 March therefore cover
            // every row dated on either of those days and on the days between.
            string sql = "DELETE FROM daglig_resultat WHERE ansatt_nr = " + DataHelper.GetParameterName("BigInt") +
                " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                " AND " + DataHelper.GetParameterName("toDate");
            string sqlNo;
            // When true, the base statement is used as it is, so every matching daily result for
            // the employee and range is removed.
            if (alsoDeleteProjectAllocations)
            {
                sqlNo = sql;
            }
            else
            {
                // Adds a filter so that only rows with a null daglig_resultat_kommer_fra are
                // deleted. Rows that record a source in that column are kept.
                sqlNo = sql + " AND daglig_resultat_kommer_fra IS null";
            }


            // The DELETE runs through ExecuteReader. The returned reader is closed in finally, so
            // it is released even if a later step throws. If ExecuteReader itself throws, dr stays
            // null and nothing is closed.
            IDataReader dr = null;
            try
            {
                // The first parameter is created from a type, not a value, and its Value is set to
                // positionId right after. The name "BigInt" is only a placeholder label and must
                // match the name used in the SQL text.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate)),
                };
                // parameters[0] er en long !
                parameters[0].Value = positionId;
                // Runs on the caller's transaction when one is given. Otherwise it runs on its
                // own.
                dr =
                    transaction == null
                      ? dh.ExecuteReader(CommandType.Text, sqlNo, parameters)
                      : dh.ExecuteReader(transaction, CommandType.Text, sqlNo, parameters);
            }
            finally
            {
                // The null check covers the case where ExecuteReader threw before assigning a
                // reader.
                if (dr != null)
                {
                    dr.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all <see cref="DailyTimeData"/> within the specified date range.
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        public void SlettAnsattTidsDataDagligResultat(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // Has no employee filter, so it removes daily results for every employee in the range.
            Log.TraceEntry(new object[] { fromDate, toDate, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
            };
            // Both ends of the range are inclusive. fromDate equal to toDate deletes exactly one
            // day.
            string sqlDelete = "DELETE FROM daglig_resultat WHERE dato BETWEEN " +
                DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");
            // Uses ExecuteNonQuery, so no reader needs closing. A database error propagates to the
            // caller unwrapped.
            if (transaction == null)
            {
                dh.ExecuteNonQuery(CommandType.Text, sqlDelete, parameters);
            }
            else
            {
                dh.ExecuteNonQuery(transaction, CommandType.Text, sqlDelete, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all <see cref="Registration"/> for positionId within the specified date range.
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        public void SlettAnsattTidsDataStemplingerOnPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction, bool useRegType = false,
                                                             RegistreringsFlaggEnum registrationType = default(RegistreringsFlaggEnum))
        {
            // registrationType only affects the delete when useRegType is true. Otherwise every
            // registration for the employee in the range is deleted, whatever its flagg value.
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, useRegType, registrationType, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The same employee and inclusive date filter as the other position deletes. A flag
            // filter may be appended below.
            string sqlDelete = "DELETE FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("BigInt") +
                " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                " AND " + DataHelper.GetParameterName("toDate");
            IDataReader dr = null;
            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                };
                // When the flag filter is requested, the array is rebuilt with a fourth parameter.
                // This keeps the parameter list and the placeholders in step with the extended
                // SQL.
                if (useRegType)
                {
                    // The enum is bound as its int value. For example, a member with underlying
                    // value 3 produces "flagg = 3" in effect.
                    parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                        DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                        DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate)),
                        DataHelper.GetParameter("registrationType", (int)registrationType)
                    };
                    // This clause is appended only in this branch, which also adds the fourth
                    // parameter. Adding it elsewhere would leave registrationType unbound.
                    sqlDelete += " AND flagg = " + DataHelper.GetParameterName("registrationType");
                }
                // parameters[0] er en long !
                parameters[0].Value = positionId;
                // The first parameter's Value is set after any rebuild, so positionId reaches
                // whichever array is executed.
                dr =
                    transaction == null
                      ? dh.ExecuteReader(CommandType.Text, sqlDelete, parameters)
                      : dh.ExecuteReader(transaction, CommandType.Text, sqlDelete, parameters);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all <see cref="RegistrationJob"/> for positionId within the specified date range.
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        public void DeleteTimeDataRegistrationJobsForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Finds the job rows to delete through a subquery on stemplinger. Only jobs whose
            // registration_id equals the sekvensnummer of one of the employee's registrations in
            // the range are deleted. If those stemplinger rows are already gone, the subquery is
            // empty and the jobs stay.
            string sqlDelete = "DELETE FROM registration_jobs WHERE registration_id In(" +
                               "SELECT sekvensnummer FROM stemplinger WHERE ansatt_nr=" + DataHelper.GetParameterName("BigInt") +
                    " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                    " AND " + DataHelper.GetParameterName("toDate") + ")";
            IDataReader dr = null;
            try
            {
                // The placeholders sit inside the subquery, but they bind the same way as in a
                // top-level WHERE.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                };
                // parameters[0] er en long !
                parameters[0].Value = positionId;
                // The reader returned for this DELETE is closed in finally, like the other
                // position deletes.
                dr =
                    transaction == null
                      ? dh.ExecuteReader(CommandType.Text, sqlDelete, parameters)
                      : dh.ExecuteReader(transaction, CommandType.Text, sqlDelete, parameters);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all <see cref="RegistrationJob"/> within the specified date range.
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        public void DeleteTimeDataRegistrationJobs(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fromDate, toDate, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The subquery has no employee filter. Jobs linked to any employee's registrations in
            // the range are deleted, and this must run before the range-wide stemplinger delete.
            string sqlDelete = "DELETE FROM registration_jobs WHERE registration_id In(" +
                               "SELECT sekvensnummer FROM stemplinger WHERE dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                    " AND " + DataHelper.GetParameterName("toDate") + ")";
            IDataReader dr = null;
            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                };
                // With no transaction the delete commits on its own. It could then leave the
                // stemplinger rows in place if a later step fails.
                dr =
                    transaction == null
                      ? dh.ExecuteReader(CommandType.Text, sqlDelete, parameters)
                      : dh.ExecuteReader(transaction, CommandType.Text, sqlDelete, parameters);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all <see cref="Registration"/> for positionId within the specified date range, with the flag (stemplinger.flagg) type defined in flags
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="flags"></param>
        /// <param name="transaction"></param>
        public void DeleteRegistrationsForPositionRegistrationFlag(long positionId, DateTime fromDate, DateTime toDate, List<int> flags, ITransactionHelper transaction)
        {
            // flags is traced as the list object, not as its contents.
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, flags, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The flag values are written into the SQL text, not bound as parameters. For flags
            // {1, 4}, the tail becomes "flagg In(1,4)". An empty list gives "In()", and a null
            // list makes string.Join throw ArgumentNullException before the try block.
            string sqlDelete = string.Format("DELETE FROM stemplinger WHERE ansatt_nr=" + DataHelper.GetParameterName("BigInt") +
                                             " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                                             " AND " + DataHelper.GetParameterName("toDate") +
                                             " AND flagg In({0})", string.Join(",", flags));
            IDataReader dr = null;
            try
            {
                // Only three parameters are needed, because the flag values are already part of
                // the statement text.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                };
                // parameters[0] er en long !
                parameters[0].Value = positionId;
                // Rows are deleted only when employee, date range and flag list all match.
                dr =
                    transaction == null
                      ? dh.ExecuteReader(CommandType.Text, sqlDelete, parameters)
                      : dh.ExecuteReader(transaction, CommandType.Text, sqlDelete, parameters);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all <see cref="Registration"/> within the specified date range.
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        public void SlettAnsattTidsDataStemplinger(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // No employee filter: every employee's registrations in the range are deleted. Related
            // registration_jobs rows must already have been removed through
            // DeleteTimeDataRegistrationJobs.
            Log.TraceEntry(new object[] { fromDate, toDate, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
            };
            // Both ends of the range are included, as in the other deletes.
            string sqlDelete = "DELETE FROM stemplinger WHERE dato BETWEEN " +
                DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");
            if (transaction == null)
            {
                dh.ExecuteNonQuery(CommandType.Text, sqlDelete, parameters);
            }
            else
            {
                dh.ExecuteNonQuery(transaction, CommandType.Text, sqlDelete, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter alle ratsanaldata for en person for et vist intervall .
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        public void SlettAnsattTidsDataAnsattDatoJobbOnPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Deletes every ansatt_dato_jobb row for the employee in the range, with no filter on
            // approval or on where the row came from.
            string sqlDelete = "DELETE FROM ansatt_dato_jobb WHERE ansatt_nr = " + DataHelper.GetParameterName("BigInt") +
                    " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                    " AND " + DataHelper.GetParameterName("toDate");

            IDataReader dr = null;
            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                };
                // parameters[0] er en long !
                parameters[0].Value = positionId;
                dr =
                    transaction == null
                      ? dh.ExecuteReader(CommandType.Text, sqlDelete, parameters)
                      : dh.ExecuteReader(transaction, CommandType.Text, sqlDelete, parameters);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes non-approved AnsattDatoJobb for a given positionId within the specified date range.
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        public void DeleteAnsattDatoJobbForPositionInRangeOnUnapprovedDays(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Removes a row only when four things hold: it is not approved itself, its kommer_fra
            // is null, it is in the range, and a matching ansatt_dato row for the same employee
            // and date exists with ansatt_dato_godkjent = 0. Jobs on days with no ansatt_dato row
            // are kept, as are jobs on approved days.
            string sqlDelete = "DELETE FROM ansatt_dato_jobb WHERE ansatt_dato_jobb_godkjent = 0 AND ansatt_dato_jobb_kommer_fra IS NULL AND ansatt_nr = " +
                               DataHelper.GetParameterName("BigInt") +
                               " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                               " AND " + DataHelper.GetParameterName("toDate") +
                               " AND EXISTS(SELECT * FROM ansatt_dato ad WHERE ad.ansatt_nr = ansatt_dato_jobb.ansatt_nr AND ad.dato = ansatt_dato_jobb.dato AND ansatt_dato_godkjent=0)";

            IDataReader dr = null;
            try
            {
                // The date parameters apply to the outer rows. The EXISTS subquery is tied to them
                // only through the ansatt_nr and dato columns.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                };
                // parameters[0] er en long !
                parameters[0].Value = positionId;
                // The reader is released in finally even when a later step throws.
                dr =
                    transaction == null
                      ? dh.ExecuteReader(CommandType.Text, sqlDelete, parameters)
                      : dh.ExecuteReader(transaction, CommandType.Text, sqlDelete, parameters);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all <see cref="WorkPlannningAnalysisData"/> within the specified date range.
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        public void SlettAnsattTidsDataAnsattDatoJobb(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // No employee filter, so every employee's ansatt_dato_jobb rows in the range are
            // removed.
            Log.TraceEntry(new object[] { fromDate, toDate, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
            };
            // Both ends of the range are included. A fromDate later than toDate matches no rows.
            string sqlDelete = "DELETE FROM ansatt_dato_jobb WHERE dato BETWEEN " +
                                     DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");
            // Runs on its own when no transaction is given, or within the caller's transaction
            // when one is.
            if (transaction == null)
            {
                dh.ExecuteNonQuery(CommandType.Text, sqlDelete, parameters);
            }
            else
            {
                dh.ExecuteNonQuery(transaction, CommandType.Text, sqlDelete, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter alle PAD-korreksjoner for en person for et vist intervall .
        /// </summary>
        /// <param name="positionId">personen</param>
        /// <param name="fromDate">Fra dato</param>
        /// <param name="toDate">til dato</param>
        /// <param name="transaction">evt transaksjon</param>
        public void SlettAnsattTidsDataResultatKorreksjonOnPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Deletes the employee's resultat_korreksjon rows dated inside the inclusive range.
            // Rows outside the range and other employees' rows are kept.
            string sqlDelete = "DELETE FROM resultat_korreksjon WHERE ansatt_nr = " + DataHelper.GetParameterName("BigInt") +
                    " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                    " AND " + DataHelper.GetParameterName("toDate");

            IDataReader dr = null;
            try
            {
                // The parameter names must match the placeholders in the SQL text above.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                };
                // parameters[0] er en long !
                parameters[0].Value = positionId;
                // The reader is released in finally, as in the other position deletes.
                dr =
                    transaction == null
                      ? dh.ExecuteReader(CommandType.Text, sqlDelete, parameters)
                      : dh.ExecuteReader(transaction, CommandType.Text, sqlDelete, parameters);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            Log.TraceExit();
        }

    }
}
