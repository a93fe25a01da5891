/*
 * Reads and updates time registrations in the stemplinger table, plus linked rows in
 * registration_jobs and ansatt_dato_jobb, for one position or a list of positions. Each method
 * builds SQL text with DataHelper.GetParameterName placeholders and matching
 * DataHelper.GetParameter values, then gets a fresh IDataHelper. The query runs inside the given
 * ITransactionHelper when it is non-null, and on its own when it is null. Methods that open a
 * reader close it in a finally block and map rows through RegistreringReader,
 * RegistrationJobCargoReader or AnsattDatoJobbReader. Some methods wrap DbException, or any
 * exception, in the library's fetch or delete exceptions; the rest let errors propagate unchanged.
 */
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess.Registrering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupportLibrary.Exceptions;
using Calmeria.DataAccess.Felles;
using Calmeria.Cargo.Kalender;
using System.Data.Common;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess
{
    public partial class RegistreringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Static trace logger shared by all instances of RegistreringSqlDB; every method logs its
        /// arguments on entry and its result on exit through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(RegistreringSqlDB));

        /// <summary>
        /// Returns the latest dato among rows for any of the given positions whose
        /// stemp_fravaerskode is in selfDeclaredCodes, whose stempling_type equals the value bound
        /// as REGTYPE_FRAVAER_UT, and whose dato lies in fromDate..toDate (SQL BETWEEN includes
        /// both ends). When no row matches, MAX yields NULL and DataHelper.Null2EmptyDateTime
        /// converts it, so callers must test for that converted value rather than for null.
        /// </summary>
        public DateTime FindDateOfNewestEgenmeldingInPeriod(List<long> positionsIdList, List<int> selfDeclaredCodes, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, selfDeclaredCodes, fromDate, toDate, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The position ids are written straight into the SQL text rather than bound as
            // parameters; for ids [101, 205] the clause becomes IN(101,205).
            string positionsIdListCsv = string.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));
            // Hjelper.ReturnerListeSomCSV turns the codes into a comma-separated string, which is
            // likewise inlined into the second IN clause.
            string selfDeclaredCodesCsv = Hjelper.ReturnerListeSomCSV(selfDeclaredCodes);

            // string.Format fills {0} and {1} with the two lists, while the type code and the date
            // bounds stay named placeholders that are bound by the array below.
            string tekst = string.Format("SELECT MAX(dato) FROM stemplinger WHERE ansatt_nr IN({0})" +
                                        " AND stemp_fravaerskode in ({1}) AND stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT") + " AND dato BETWEEN " +
                                        DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " ", positionsIdListCsv, selfDeclaredCodesCsv);
            // Only the SQL text is logged; the bound parameter values do not appear in it.
            Log.Debug(tekst);
            // These names must match the GetParameterName calls in the text. The type code is the
            // fixed literal shown here, not a value from the caller.
            IDataParameter[] p = 
            {
                DataHelper.GetParameter("REGTYPE_FRAVAER_UT", "B5"),
                DataHelper.GetParameter("fromDate", fromDate),
                DataHelper.GetParameter("toDate", toDate)
            };

            // The transaction overload runs the scalar query inside the caller's transaction; with
            // null it runs standalone.
            DateTime returnValue =
                DataHelper.Null2EmptyDateTime(transaction == null
                    ? dataHelper.ExecuteScalar(CommandType.Text, tekst, p)
                    : dataHelper.ExecuteScalar(transaction, CommandType.Text, tekst, p));

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Counterpart of FindDateOfNewestEgenmeldingInPeriod that uses MIN(dato). Its parameter
        /// list takes toDate before fromDate, so positional callers must pass the upper bound
        /// first. A null or empty code list drops the code filter entirely, so rows with any
        /// absence code and the matching type count. A no-match NULL is again mapped by
        /// Null2EmptyDateTime.
        /// </summary>
        public DateTime FindDateOfOldestEgenmeldingInPeriod(List<long> positionsIdList, List<int> selfDeclaredSickLeaveCodes, DateTime toDate, DateTime fromDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, selfDeclaredSickLeaveCodes, fromDate, toDate, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            string positionsIdListCsv = string.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));
            // With codes [3, 7] this yields "AND (" plus the ExpandInClause output plus ")", and
            // the parentheses keep that output together as one condition. With no codes it yields
            // an empty string, so {1} disappears from the SQL.
            string selfDeclaredSickLeaveCodesCsv = selfDeclaredSickLeaveCodes.IsNullOrEmpty()?"":"AND (" + SQLHelper.ExpandInClause(@"stemp_fravaerskode IN ({0})", selfDeclaredSickLeaveCodes) + ")";

            // {1} sits between the IN clause and the stempling_type condition, so the text stays
            // well-formed whether or not the code filter is present.
            string tekst = string.Format("SELECT MIN(dato) FROM stemplinger WHERE ansatt_nr IN({0}) {1} AND stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT") + " AND dato BETWEEN " +
                                        DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " ", positionsIdListCsv, selfDeclaredSickLeaveCodesCsv);
            Log.Debug(tekst);
            IDataParameter[] p = 
            {
                DataHelper.GetParameter("REGTYPE_FRAVAER_UT", "B5"),
                DataHelper.GetParameter("fromDate", fromDate),
                DataHelper.GetParameter("toDate", toDate)
            };

            DateTime returnValue =
                DataHelper.Null2EmptyDateTime(transaction == null
                    ? dataHelper.ExecuteScalar(CommandType.Text, tekst, p)
                    : dataHelper.ExecuteScalar(transaction, CommandType.Text, tekst, p));

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Loads the stemplinger row with the given sekvensnummer and maps all its columns into a
        /// RegistreringCargo. Returns null when no row has that number.
        /// </summary>
        public RegistreringCargo RegistreringCargoSequencenumber(long sequenceNumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(sequenceNumber, transaction);

            RegistreringCargo registreringCargo = null;
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string query = "SELECT * from stemplinger WHERE sekvensnummer = " + DataHelper.GetParameterName("sequenceNumber");

            try
            {
                IDataParameter[] p =
                {
                    DataHelper.GetParameter("sequenceNumber", sequenceNumber),
                };

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, p) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, p);

                // Read is called only once, so only the first row, if any, is mapped and any
                // further rows are ignored.
                if (reader.Read())
                {
                    // The wrapper reads its columns from the row the underlying reader is
                    // positioned on, so it is created only after Read succeeds.
                    RegistreringReader reg = new RegistreringReader(reader);
                    // The arguments are positional and must follow RegistreringCargo's constructor
                    // order exactly. The same argument list appears in
                    // ListRegistrationsForPositionBetweenDates and GetLastRegistrationOnDate and
                    // has to be kept in step with it.
                    registreringCargo = new RegistreringCargo(reg.Sekvensnummer, reg.AnsattNr, reg.Dato, reg.Tid,
                                                              reg.StempVersjon,
                                                              reg.Flagg, reg.StemplingErrorKode, reg.BpaMode,
                                                              reg.StemplingType, reg.BpaCi, reg.BrukerId,
                                                              reg.Opprettet, reg.StempKode,
                                                              reg.StempPfelt1, reg.StempPfelt2, reg.StempPfelt3,
                                                              reg.StempPfelt4, reg.StempPfelt5, reg.StempSkiftNr,
                                                              reg.StempDelNr, reg.StempDelAntall, reg.StempAntall,
                                                              reg.StempVrak,
                                                              reg.Terminal, reg.StempFravaerskode, reg.StempOtKode,
                                                              reg.StempReturDato,
                                                              reg.StempReturTid, reg.KjaerneTid, reg.StempletDato,
                                                              reg.StempTidRegnesSom, reg.StempJobbNr,
                                                              reg.AlarmIdentifikasjon, reg.StempDatoRegnesSom,
                                                              reg.StempKstedNr, reg.StempDatoTid,
                                                              reg.DatoRegnesSom, reg.StemplingBegrunnelse);
                }
            }
            catch (DbException e)
            {
                // Only DbException is wrapped, with the sequence number in the message; other
                // exceptions, such as those thrown during mapping, pass through unchanged.
                throw new CouldNotFetchDataException("Getting registration failed: SequenceNumber=" + sequenceNumber.ToString(), e);
            }
            finally
            {
                // reader is still null if ExecuteReader threw, hence the check before Close.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(registreringCargo);
            return registreringCargo;
        }

        /// <summary>
        /// Open-ended variant that passes PublicConstants.DATETIME_MAXVALUE_FOR_WINTID() as the
        /// upper date, so every registration from fromDate onward is returned.
        /// </summary>
        public List<RegistreringCargo> ListRegistrationsForPositionFromDate(long positionId, DateTime fromDate, ITransactionHelper transaction)
        {
            return ListRegistrationsForPositionBetweenDates(positionId, fromDate, PublicConstants.DATETIME_MAXVALUE_FOR_WINTID(), transaction);
        }

        /// <summary>
        /// Returns all registrations for one position with dato in fromDate..toDate, both ends
        /// included, ordered by dato and then tid. The result is a fully built list, empty when
        /// nothing matches. There is no catch block, so database errors reach the caller unwrapped.
        /// </summary>
        public List<RegistreringCargo> ListRegistrationsForPositionBetweenDates(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<RegistreringCargo> registreringer = new List<RegistreringCargo>();
            string tekst = "select * from stemplinger where ansatt_nr = " + DataHelper.GetParameterName("positionId") + " and dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " ORDER BY dato, tid";

            try
            {
                IDataParameter[] p =
                {
                    DataHelper.GetParameter("positionId", positionId), 
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, tekst, p) : dataHelper.ExecuteReader(transaction, CommandType.Text, tekst, p);

                // Created once before the loop and reused for every row; after each Read its
                // properties return the values of the new current row.
                RegistreringReader registreringReader = new RegistreringReader(reader);
                while (reader.Read())
                {
                    RegistreringCargo reg = new RegistreringCargo(
                        registreringReader.Sekvensnummer, registreringReader.AnsattNr,
                        registreringReader.Dato, registreringReader.Tid,
                        registreringReader.StempVersjon, registreringReader.Flagg,
                        registreringReader.StemplingErrorKode, registreringReader.BpaMode,
                        registreringReader.StemplingType, registreringReader.BpaCi,
                        registreringReader.BrukerId, registreringReader.Opprettet,
                        registreringReader.StempKode, registreringReader.StempPfelt1,
                        registreringReader.StempPfelt2, registreringReader.StempPfelt3,
                        registreringReader.StempPfelt4, registreringReader.StempPfelt5,
                        registreringReader.StempSkiftNr, registreringReader.StempDelNr,
                        registreringReader.StempDelAntall, registreringReader.StempAntall,
                        registreringReader.StempVrak, registreringReader.Terminal,
                        registreringReader.StempFravaerskode, registreringReader.StempOtKode,
                        registreringReader.StempReturDato, registreringReader.StempReturTid,
                        registreringReader.KjaerneTid, registreringReader.StempletDato,
                        registreringReader.StempTidRegnesSom, registreringReader.StempJobbNr,
                        registreringReader.AlarmIdentifikasjon, registreringReader.StempDatoRegnesSom,
                        registreringReader.StempKstedNr, registreringReader.StempDatoTid,
                        registreringReader.DatoRegnesSom, registreringReader.StemplingBegrunnelse);
                    registreringer.Add(reg);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(registreringer);
            return registreringer;
        }

        /// <summary>
        /// Returns the registration_jobs rows that belong to a position's registrations dated
        /// fromDate..toDate, grouped by registration id. Because the JOIN is an inner join,
        /// registrations without jobs get no key, so callers need ContainsKey or TryGetValue. For
        /// rows (7, job 1), (7, job 2) and (9, job 1), the result is {7: two jobs, 9: one job}.
        /// </summary>
        public Dictionary<long, List<RegistrationJobCargo>> ListRegistrationJobsForPositionBetweenDates(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {

            Log.TraceEntry(new { positionId, fromDate, toDate, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<long, List<RegistrationJobCargo>> returnValue = new Dictionary<long, List<RegistrationJobCargo>>();
            // Ordering by s.sekvensnummer returns each registration's jobs together, although the
            // grouping below does not depend on row order.
            string tekst = "SELECT rj.* FROM stemplinger s JOIN registration_jobs rj ON s.sekvensnummer = rj.registration_id WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") 
                         + " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") 
                         + " ORDER BY s.sekvensnummer, dato";

            try
            {
                IDataParameter[] p =
                {
                    DataHelper.GetParameter("positionId", positionId), 
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, tekst, p) : dataHelper.ExecuteReader(transaction, CommandType.Text, tekst, p);

                RegistrationJobCargoReader registrationJobCargoReader = new RegistrationJobCargoReader(reader);
                while (reader.Read())
                {
                    // The first row for a registration id creates its list; later rows with the
                    // same id are appended to it.
                    if (!returnValue.ContainsKey(registrationJobCargoReader.RegistrationId))
                    {
                        returnValue.Add(registrationJobCargoReader.RegistrationId, new List<RegistrationJobCargo>());
                    }
                    // Only these four fields are copied from each row into the cargo.
                    returnValue[registrationJobCargoReader.RegistrationId].Add(new RegistrationJobCargo
                    {
                        RegistrationId = registrationJobCargoReader.RegistrationId,
                        JobNr = registrationJobCargoReader.JobNr,
                        ItemsFailed = registrationJobCargoReader.ItemsFailed,
                        ItemsSucceeded = registrationJobCargoReader.ItemsSucceeded
                    });
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Reassigns every stemplinger row of oldPositionId dated on or after fromDate to
        /// newPositionId; rows before fromDate stay where they are. There is no upper date bound,
        /// zero matching rows is not an error, and the affected-row count is discarded. Only
        /// ansatt_nr changes, so sekvensnummer, and with it the registration_jobs link, is kept.
        /// </summary>
        public void MoveRegistrationsToNewPosition(long oldPositionId, long newPositionId, DateTime fromDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldPositionId, newPositionId, fromDate, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters =
            {
                DataHelper.GetParameter("newPositionId", newPositionId),
                DataHelper.GetParameter("oldPositionId", oldPositionId),
                DataHelper.GetParameter("fromDate", fromDate)
            };

            string sqlText = "update stemplinger set ansatt_nr = " + DataHelper.GetParameterName("newPositionId") +
                                   " where ansatt_nr = " + DataHelper.GetParameterName("oldPositionId") + " and dato >= " +
                                   DataHelper.GetParameterName("fromDate");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sqlText, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlText, parameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Returns true when at least one date in fromDate..toDate has registrations for the
        /// position but none with flagg = 10. For example, rows on days 1–5, with flagg 10 rows
        /// only on days 2 and 4, leave days 1, 3 and 5, so the count is 3 and the result is true.
        /// If every day with rows has a flagg 10 row, or there are no rows at all, the count is 0
        /// and the result is false.
        /// </summary>
        public bool CheckIfAnyDaysHaveRegistrationsAndNoAutoInRegistrationOnPositionInDateRange(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The position and dates appear twice in the SQL, once on each side of EXCEPT, so each
            // occurrence gets its own parameter with a suffixed name and the same value.
            IDataParameter[] parameters =
            {
                DataHelper.GetParameter("positionId", positionId),
                DataHelper.GetParameter("fromDate", fromDate),
                DataHelper.GetParameter("toDate", toDate),
                DataHelper.GetParameter("positionId1", positionId),
                DataHelper.GetParameter("fromDate1", fromDate),
                DataHelper.GetParameter("toDate1", toDate)
            };

            // EXCEPT removes the days that have a flagg 10 row from the distinct days that have
            // any registration; count(*) over the derived table counts the days that remain.
            string sqlText = "select count(*) from " +
                                   " (select distinct dato from stemplinger where ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                                   " and dato between " + DataHelper.GetParameterName("fromDate") + " and " +
                                   DataHelper.GetParameterName("toDate") +
                                   " except select distinct dato from stemplinger where ansatt_nr = " +
                                   DataHelper.GetParameterName("positionId1") +
                                   " and flagg = 10 and dato between " + DataHelper.GetParameterName("fromDate1") +
                                   " and " + DataHelper.GetParameterName("toDate1") + ") DaysWithNonAutoInRegistrations";

            // Any nonzero count becomes true.
            bool returnValue = Convert.ToInt32(transaction == null
                ? dataHelper.ExecuteScalar(CommandType.Text, sqlText, parameters)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlText, parameters)) != 0;

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Reads every ansatt_dato_jobb row for the position with dato in fromDate..toDate. Rows
        /// come in whatever order the database returns them, since there is no ORDER BY. They are
        /// copied into a List before the reader closes, so the returned IEnumerable stays usable
        /// after the call. There is no catch block, so errors propagate unchanged.
        /// </summary>
        public IEnumerable<AnsattDatoJobbCargo> ListAnsattDatoJobbForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<AnsattDatoJobbCargo> ansattDatoJobbs = new List<AnsattDatoJobbCargo>();

            string sqlText = "SELECT * FROM ansatt_dato_jobb WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                             " and " + DataHelper.GetParameterName("toDate");
            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("positionId", positionId), 
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters);

                AnsattDatoJobbReader ansattDatoJobbReader = new AnsattDatoJobbReader(reader);
                while (reader.Read())
                {
                    AnsattDatoJobbCargo ansattDatoJobb = new AnsattDatoJobbCargo(ansattDatoJobbReader.AnsattNr, ansattDatoJobbReader.Dato, ansattDatoJobbReader.JobbNr, ansattDatoJobbReader.Avsluttet, ansattDatoJobbReader.Godkjent, ansattDatoJobbReader.JobbKommerFra);
                    ansattDatoJobbs.Add(ansattDatoJobb);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(ansattDatoJobbs);
            return ansattDatoJobbs;

        }

        /// <summary>
        /// Returns the position's registration on the given day with the largest stemp_dato_tid, or
        /// null if it has none that day. date.Date drops the time part, so any time of day selects
        /// the same calendar day. If several rows share the top stemp_dato_tid, only the first one
        /// returned is mapped. Any exception, not only DbException, is wrapped in
        /// CouldNotFetchDataException.
        /// </summary>
        public RegistreringCargo GetLastRegistrationOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, transaction);

            RegistreringCargo registreringCargo = null;
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The subquery repeats the position and day filters, so the maximum is taken within
            // that same day. With no rows, MAX is NULL and the outer equality matches nothing.
            string query = @"SELECT * FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + " AND dato = " + DataHelper.GetParameterName("Date") +
            "\r\n            AND stemp_dato_tid = (SELECT MAX(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND dato = " + DataHelper.GetParameterName("Date1") + ")";
            try
            {
                // The suffixed parameters feed the subquery's copies of the filters, carrying the
                // same position and date values.
                IDataParameter[] p =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("Date", date.Date),
                    DataHelper.GetParameter("positionId1", positionId),
                    DataHelper.GetParameter("Date1", date.Date),
                };

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, p)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, p);

                if (reader.Read())
                {
                    RegistreringReader reg = new RegistreringReader(reader);
                    registreringCargo = new RegistreringCargo(reg.Sekvensnummer, reg.AnsattNr, reg.Dato, reg.Tid,
                                                              reg.StempVersjon,
                                                              reg.Flagg, reg.StemplingErrorKode, reg.BpaMode,
                                                              reg.StemplingType, reg.BpaCi, reg.BrukerId,
                                                              reg.Opprettet, reg.StempKode,
                                                              reg.StempPfelt1, reg.StempPfelt2, reg.StempPfelt3,
                                                              reg.StempPfelt4, reg.StempPfelt5, reg.StempSkiftNr,
                                                              reg.StempDelNr, reg.StempDelAntall, reg.StempAntall,
                                                              reg.StempVrak,
                                                              reg.Terminal, reg.StempFravaerskode, reg.StempOtKode,
                                                              reg.StempReturDato,
                                                              reg.StempReturTid, reg.KjaerneTid, reg.StempletDato,
                                                              reg.StempTidRegnesSom, reg.StempJobbNr,
                                                              reg.AlarmIdentifikasjon, reg.StempDatoRegnesSom,
                                                              reg.StempKstedNr, reg.StempDatoTid,
                                                              reg.DatoRegnesSom, reg.StemplingBegrunnelse);
                }
            }
            catch (Exception exception)
            {
                // This catch covers mapping errors as well as database errors, unlike the
                // DbException-only catch in RegistreringCargoSequencenumber.
                throw new CouldNotFetchDataException("Getting registration failed", exception);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(registreringCargo);
            return registreringCargo;
        }

        /// <summary>
        /// Deletes every registration_jobs row for one registration id and returns the affected-row
        /// count from ExecuteNonQuery, which is 0 when there were none. A DbException becomes
        /// CouldNotDeleteDataException with the id in its message.
        /// </summary>
        public int DeleteRegistrationJobs(long registrationId, ITransactionHelper transaction)
        {
            Log.TraceEntry(registrationId, transaction);

            int returnValue;
            string sqlText = "DELETE FROM registration_jobs WHERE registration_id = " + DataHelper.GetParameterName("registrationId");
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] p =
                    {
                        DataHelper.GetParameter("registrationId", registrationId),
                    };

                returnValue = transaction == null
                            ? dataHelper.ExecuteNonQuery(CommandType.Text, sqlText, p)
                            : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlText, p);
            }
            catch (DbException e)
            {
                throw new CouldNotDeleteDataException(string.Format("Deleting job registration failed for registration id {0}", registrationId), e);
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }
    }
}
