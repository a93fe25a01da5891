/*
 * Reads and deletes rows in the stemplinger, ansatt_status and ansatt_dato tables for the
 * registration data layer. The read methods build SQL text in which optional filter fragments are
 * spliced into placeholders with string.Format, collect the IDataParameter values those fragments
 * need, and run the query through the DataHelper object. A query runs either on its own or inside
 * the caller's transaction, and the rows are then mapped into cargo objects. Results come back as
 * 1-based indexed lists, plain lists or dictionaries keyed by position number. Readers are closed
 * in finally blocks. Depending on the method, database errors are wrapped in
 * CouldNotFetchDataException or CouldNotDeleteDataException, logged and rethrown, or left to
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Datadelen for registreringer
    /// </summary>
    public partial class RegistreringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Henter registreringer.
        /// </summary>
        /// <param name="positionIds">ContainingPosition number og brukerId.</param>
        /// <param name="absenceCodeIds">
        ///     Absence codes to filter by. These will
        ///     only apply to absence, and leave other
        ///     registration types alone.
        /// </param>
        /// <param name="startDate">Startdato.</param>
        /// <param name="endDate">Sluttdato.</param>
        /// <param name="transaction">Eventuell transaksjon</param>
        /// <param name="pastMidnight">Filter on dato if true, otherwise on stempletDato</param>
        /// <param name="registrationTypes">Filter on the given list of registration types if list is not empty</param>
        /// <returns>Liste over registreringer som er mellom startdato og sluttdato.</returns>
        public Dictionary<long, RegistreringsListe> ListRegistreringer(
            List<long> positionIds,
            List<int> absenceCodeIds,
            DateTime startDate,
            DateTime endDate,
            ITransactionHelper transaction,
            bool pastMidnight = false,
            List<string> registrationTypes = null)
        {
            Log.TraceEntry(positionIds, startDate, endDate, pastMidnight, transaction);

            // Maps position number to that position's registrations. A position with no matching
            // rows gets no entry, so a requested id is not guaranteed to be a key.
            var result = new Dictionary<long, RegistreringsListe>();

            // Declared outside the try so the finally block can close it even when ExecuteReader
            // or a Read call fails.
            IDataReader reader = null;

            var dh = DataHelper.GetDataHelperObject();

            // Placeholders: {0} is the position IN fragment, {1} the date range, {2} the optional
            // registration-type filter (which brings its own leading space and AND), and {3} the
            // optional absence filter. Rows are ordered by stemp_dato_tid and then sekvensnummer,
            // so the per-position indices assigned below follow that order.
            var query = @"SELECT * from stemplinger WHERE ({0}) AND {1}{2} {3} ORDER By stemp_dato_tid, sekvensnummer";

            // Builds the ansatt_nr and stemp_fravaerskode IN fragments. As a using declaration it
            // is disposed when the method returns, after the query has been run and read.
            using var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, nameof(ListRegistreringer));

            try
            {
                // Both date bounds are always bound because both variants of the date filter
                // reference them.
                var lstParam = new List<IDataParameter>
                {
                    DataHelper.GetParameter(nameof(startDate), startDate),
                    DataHelper.GetParameter(nameof(endDate), endDate)
                };

                // Fills placeholder {0}; the query text itself puts the parentheses around it.
                var filterOnPositions = sqlInPartHelper.GetInPart<long>(positionIds, "ansatt_nr");

                // The absence filter is appended after the registration type filter and restricts
                // the absence registrations (B3, B4, B5) to the given absence codes when the list is
                // not empty; other registration types are kept.
                string absenceFilter = absenceCodeIds.IsNullOrEmpty()
                    ? null
                    : $"AND (stempling_type NOT IN ({DataHelper.GetParameterName("REGTYPE_FRAVAER")}, {DataHelper.GetParameterName("REGTYPE_FRAVAER_INN")}, {DataHelper.GetParameterName("REGTYPE_FRAVAER_UT")}) OR ({sqlInPartHelper.GetInPart<int>(absenceCodeIds, "stemp_fravaerskode")}))";
                // The three type parameters are bound only when the absence fragment, which names
                // them, is present. A null fragment is formatted by string.Format as an empty
                // string, which leaves {3} blank.
                if (absenceFilter != null)
                {
                    lstParam.Add(DataHelper.GetParameter("REGTYPE_FRAVAER", RegistrationTypes.ABSENCE));
                    lstParam.Add(DataHelper.GetParameter("REGTYPE_FRAVAER_INN", RegistrationTypes.IN_ABSENCE));
                    lstParam.Add(DataHelper.GetParameter("REGTYPE_FRAVAER_UT", RegistrationTypes.OUT_ABSENCE));
                }

                // Both bounds are inclusive. With pastMidnight true the range applies to dato,
                // otherwise to stemplet_dato; a single call never filters on both columns.
                string dateFilter = pastMidnight
                    ? $"dato >= {DataHelper.GetParameterName(nameof(startDate))} AND dato <= {DataHelper.GetParameterName(nameof(endDate))}"
                    : $"stemplet_dato >= {DataHelper.GetParameterName(nameof(startDate))} AND stemplet_dato <= {DataHelper.GetParameterName(nameof(endDate))}";

                var registrationTypeFilter = "";

                // A null or empty list means no type restriction. Otherwise the helper returns the
                // IN fragment together with its parameters, and both are used so that every
                // placeholder in the fragment gets a bound value.
                if (!registrationTypes.IsNullOrEmpty())
                {
                    QueryWithParameters registrationTypeQuery =
                        SQLHelper.ExpandInClauseAndParameterList("stempling_type IN ({0})", registrationTypes);
                    registrationTypeFilter = " AND (" + registrationTypeQuery.Query + ")";
                    lstParam.AddRange(registrationTypeQuery.Parameters.Select(x => x).ToList());
                }

                // Example: with two positions, pastMidnight false, one registration type and no
                // absence codes, the WHERE clause reads (position IN part) AND the stemplet_dato
                // range AND (stempling_type IN (...)), with nothing after it.
                string totalquery = string.Format(query,
                    filterOnPositions,
                    dateFilter,
                    registrationTypeFilter,
                    absenceFilter);

                // A null transaction runs the command on its own; otherwise the command joins the
                // given transaction, which this method neither commits nor rolls back.
                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, totalquery, lstParam.ToArray())
                    : dh.ExecuteReader(transaction, CommandType.Text, totalquery, lstParam.ToArray());

                while (reader.Read())
                {
                    // Wraps the reader positioned on the current row; its properties supply every
                    // constructor argument below.
                    var registrationReader = new RegistreringReader(reader);

                    var registreringCargo = new RegistreringCargo(
                        registrationReader.Sekvensnummer,
                        registrationReader.AnsattNr,
                        registrationReader.Dato,
                        registrationReader.Tid,
                        registrationReader.StempVersjon,
                        registrationReader.Flagg,
                        registrationReader.StemplingErrorKode,
                        registrationReader.BpaMode,
                        registrationReader.StemplingType,
                        registrationReader.BpaCi,
                        registrationReader.BrukerId,
                        registrationReader.Opprettet,
                        registrationReader.StempKode,
                        registrationReader.StempPfelt1,
                        registrationReader.StempPfelt2,
                        registrationReader.StempPfelt3,
                        registrationReader.StempPfelt4,
                        registrationReader.StempPfelt5,
                        registrationReader.StempSkiftNr,
                        registrationReader.StempDelNr,
                        registrationReader.StempDelAntall,
                        registrationReader.StempAntall,
                        registrationReader.StempVrak,
                        registrationReader.Terminal,
                        registrationReader.StempFravaerskode,
                        registrationReader.StempOtKode,
                        registrationReader.StempReturDato,
                        registrationReader.StempReturTid,
                        registrationReader.KjaerneTid,
                        registrationReader.StempletDato,
                        registrationReader.StempTidRegnesSom,
                        registrationReader.StempJobbNr,
                        registrationReader.AlarmIdentifikasjon,
                        registrationReader.StempDatoRegnesSom,
                        registrationReader.StempKstedNr,
                        registrationReader.StempDatoTid,
                        registrationReader.DatoRegnesSom,
                        registrationReader.StemplingBegrunnelse);

                    // The first row read for a position creates that position's list.
                    if (!result.ContainsKey(registrationReader.AnsattNr))
                    {
                        result.Add(registreringCargo.PositionId, new RegistreringsListe());
                    }

                    // Keys within a position's list are 1-based and follow row order. For example,
                    // the third row read for position 42 finds Count 2 and is stored under index
                    // 3.
                    int idx = result.First(x => x.Key == registrationReader.AnsattNr)
                        .Value.Count + 1;
                    result.First(x => x.Key == registrationReader.AnsattNr)
                        .Value.Add(idx, registreringCargo);
                }
            }
            catch (DbException dbex)
            {
                // Only DbException is wrapped. Other exceptions, for instance from row mapping,
                // propagate unchanged, and the finally block closes the reader in both cases.
                throw new CouldNotFetchDataException("Listing registration failed for given positions", dbex);
            }
            finally
            {
                if (reader != null) reader.Close();
            }


            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter ansattstatusliste for alle
        /// </summary>
        /// <param name="userId">UserId</param>
        /// <param name="transaction">Eventuell transaksjon</param>
        /// <returns>Liste over ansattstatus</returns>
        public AnsattStatusListe ListAnsattStatusAlle(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            var ansattStatusCargoListe = new AnsattStatusListe();

            IDataReader reader = null;

            var dh = DataHelper.GetDataHelperObject();

            // Selects status rows for the positions returned by position_assignments_calc for the
            // user. The visible set is therefore decided by that database function and not by this
            // code.
            string query = @"SELECT * from ansatt_status where ansatt_nr in(select position_id from position_assignments_calc(" + DataHelper.GetParameterName("userId0") + "))";

            try
            {
                // The user id is bound with GetUserIdParam instead of GetParameter. Its name has
                // to match the userId0 placeholder in the query.
                IDataParameter[] values = {
                    DataHelper.GetUserIdParam("userId0", userId)
                };

                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, query, values)
                    : dh.ExecuteReader(transaction, CommandType.Text, query, values);

                // There is no ORDER BY, so the 1-based keys follow whatever order the database
                // returns.
                int idx = 1;
                while (reader.Read())
                {
                    var ansattAnsattStatusReader = new AnsattStatusReader(reader);

                    var ansattStatusCargo = new AnsattStatusCargo(
                        ansattAnsattStatusReader.AnsattNr,
                        ansattAnsattStatusReader.Sendt,
                        ansattAnsattStatusReader.StempType,
                        ansattAnsattStatusReader.StempKode,
                        ansattAnsattStatusReader.ReturDato,
                        ansattAnsattStatusReader.ReturTid,
                        ansattAnsattStatusReader.DatoTid);
                    ansattStatusCargoListe.Add(idx++, ansattStatusCargo);
                }
            }
            catch (DbException dbex)
            {
                // The user id is included in the message so a failure can be traced to the scope
                // it was called for.
                throw new CouldNotFetchDataException(@"Hent ansattstatusliste feilet: brukerId=" + userId, dbex);
            }
            finally
            {
                if (reader != null) reader.Close();
            }



            Log.TraceExit(ansattStatusCargoListe);
            return ansattStatusCargoListe;
        }

        /// <summary>
        /// Henter ansattstatusliste for avdeling
        /// </summary>
        /// <param name="userId">Ansattnr / brukerid</param>
        /// <param name="departmentNr">avdelingsNr</param>
        /// <param name="transaction">Eventuell transaksjon</param>
        /// <returns>Liste over ansattstatus</returns>
        public AnsattStatusListe ListAnsattStatusAvdeling(string userId, int departmentNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, departmentNr, transaction);

            var ansattStatusCargoListe = new AnsattStatusListe();

            IDataReader reader = null;

            var dh = DataHelper.GetDataHelperObject();

            // Same as ListAnsattStatusAlle with a second IN condition. A status row is returned
            // only if its position is assigned to the user and also belongs to an ansatt row with
            // the given avdeling_nr.
            string query = @"SELECT * from ansatt_status where ansatt_nr in(select position_id from position_assignments_calc(" + DataHelper.GetParameterName("userId0") + ")) and ansatt_nr in(select ansatt_nr from ansatt where avdeling_nr=" + DataHelper.GetParameterName("departmentNr") + ")";

            try
            {
                IDataParameter[] values = {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter("departmentNr", departmentNr)
                };

                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, query, values)
                    : dh.ExecuteReader(transaction, CommandType.Text, query, values);


                int idx = 1;
                while (reader.Read())
                {
                    var ansattAnsattStatusReader = new AnsattStatusReader(reader);

                    var ansattStatusCargo = new AnsattStatusCargo(
                        ansattAnsattStatusReader.AnsattNr,
                        ansattAnsattStatusReader.Sendt,
                        ansattAnsattStatusReader.StempType,
                        ansattAnsattStatusReader.StempKode,
                        ansattAnsattStatusReader.ReturDato,
                        ansattAnsattStatusReader.ReturTid,
                        ansattAnsattStatusReader.DatoTid);
                    ansattStatusCargoListe.Add(idx++, ansattStatusCargo);
                }
            }
            catch (DbException dbex)
            {
                // The message carries the user id only, not the department number.
                throw new CouldNotFetchDataException(@"Hent ansattstatusliste feilet: brukerId=" + userId, dbex);
            }
            finally
            {
                if (reader != null) reader.Close();
            }



            Log.TraceExit(ansattStatusCargoListe);
            return ansattStatusCargoListe;
        }

        /// <summary>
        /// Lists status rows for positions whose status is an in-registration (status code 1 or the
        /// absence-in type) changed around currentDate, where both the position and the employee
        /// are active on that day. Unlike the two methods above it applies no user scoping. The
        /// result is a plain List in the order the query returns.
        /// </summary>
        public List<AnsattStatusCargo> ListAnsattStatusPresentPositions(DateTime currentDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(currentDate, transaction);

            var ansattStatusCargoList = new List<AnsattStatusCargo>();

            IDataReader reader = null;

            var dh = DataHelper.GetDataHelperObject();

            // Only the date part of currentDate is used. Date, Date1 and Date2 carry the same
            // value, but each placeholder in the query has its own name. Example: for currentDate
            // at 14:30, Date is that day at 00:00, Yesterday is the previous day at 00:00 and
            // Tomorrow is the next day at 00:00.
            IDataParameter[] values = {
                DataHelper.GetParameter("REGTYPE_FRAVAER_INN", "B4"),
                DataHelper.GetParameter("Date", currentDate.Date),
                DataHelper.GetParameter("Date1", currentDate.Date),
                DataHelper.GetParameter("Date2", currentDate.Date),
                DataHelper.GetParameter("Yesterday", currentDate.Date.AddDays(-1)),
                DataHelper.GetParameter("Tomorrow", currentDate.Date.AddDays(1))
            };

            // BETWEEN is inclusive at both ends, so a status stamped exactly at the Tomorrow
            // midnight also matches. Position links with deleted other than 0 are excluded. The
            // trailing SQL comments are sent to the database as part of the text, and each one is
            // ended by its \r\n line break.
            var query = "SELECT s.* FROM ansatt_status s JOIN employee_position ep ON ep.position_id = s.ansatt_nr join employee e on ep.employee_id = e.employee_id\r\n" +
                                      @"                                        WHERE (status_stemp_kode = 1 OR status_stemp_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_INN") + " )          -- in-registrations\r\n" +
                                      @"                                        AND  ep.position_start_date <= " + DataHelper.GetParameterName("Date") + "                                    -- where position has started today or earlier\r\n" +
                                      @"                                        AND (ep.position_end_date is null or ep.position_end_date >= " + DataHelper.GetParameterName("Date1") + ")        -- and ends today or later\r\n" +
                                      @"                                        AND (e.employee_end_date is null or e.employee_end_date >= " + DataHelper.GetParameterName("Date2") + ")      -- and employment has not ended yet (ignoring employee startdate if position is active today)\r\n" +
                                      @"                                        AND (s.status_stemp_datotid between " + DataHelper.GetParameterName("Yesterday") + " and " + DataHelper.GetParameterName("Tomorrow") + ")                       -- and the actual status change happened today or yesterday\r\n" +
                                      @"                                        AND ep.deleted = 0";


            // There is no catch here, so a DbException reaches the caller unwrapped. The finally
            // block still closes the reader.
            try
            {
                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, query, values)
                    : dh.ExecuteReader(transaction, CommandType.Text, query, values);

                while (reader.Read())
                {
                    var ansattAnsattStatusReader = new AnsattStatusReader(reader);

                    var ansattStatusCargo = new AnsattStatusCargo(
                        ansattAnsattStatusReader.AnsattNr,
                        ansattAnsattStatusReader.Sendt,
                        ansattAnsattStatusReader.StempType,
                        ansattAnsattStatusReader.StempKode,
                        ansattAnsattStatusReader.ReturDato,
                        ansattAnsattStatusReader.ReturTid,
                        ansattAnsattStatusReader.DatoTid);

                        ansattStatusCargoList.Add(ansattStatusCargo);

                }
            }
            finally
            {
                reader?.Close();
            }

            Log.TraceExit(ansattStatusCargoList);
            return ansattStatusCargoList;
        }

        /// <summary>
        /// Sletter en submittert stempling.
        /// </summary>
        /// <param name="sekvensnummer">Sekvensnummer</param>
        /// <param name="transaction">Eventuell transaksjon</param>   
        public void SlettRegistrering(long sekvensnummer, ITransactionHelper transaction)
        {
            Log.TraceEntry(sekvensnummer, transaction);

            int rowsAffected;

            // Targets a single registration by its sekvensnummer, which is passed as a parameter.
            var query = @"DELETE FROM stemplinger WHERE sekvensnummer = " +
                        DataHelper.GetParameterName("sekvensnummer") + @" ";

            try
            {
                var dh = DataHelper.GetDataHelperObject();

                IDataParameter[] values = { DataHelper.GetParameter("sekvensnummer", sekvensnummer) };

                // rowsAffected is assigned in both branches, so it is definitely set whenever the
                // catch block does not run.
                rowsAffected = transaction == null
                    ? dh.ExecuteNonQuery(CommandType.Text, query, values)
                    : dh.ExecuteNonQuery(transaction, CommandType.Text, query, values);
            }
            catch (DbException dbex)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette registrering: Sekvensnummer=" +
                    sekvensnummer, dbex);
            }

            // Deleting a sequence number that does not exist is treated as a failure. Zero
            // affected rows throws the same exception type, this time without an inner exception.
            if (rowsAffected == 0)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette registrering: Sekvensnummer=" +
                    sekvensnummer);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes every registration whose sekvensnummer is in seqNrList with one statement.
        /// ExpandInClause writes the values into the SQL text, so no parameters are passed. The
        /// affected row count is not checked, so numbers that match no row are ignored.
        /// </summary>
        public void DeleteRegistrationsWhereSequenceNumberInList(List<long> seqNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(seqNrList, transaction);

            const string baseQuery = "DELETE FROM stemplinger WHERE ({0})";

            try 
            { 
                var dh = DataHelper.GetDataHelperObject();

                var inClause = SQLHelper.ExpandInClause("sekvensnummer IN ({0})", seqNrList);

                var totalQuery = string.Format(baseQuery, inClause);

                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, totalQuery);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, totalQuery);
                }
                
            }
            catch (Exception ex)
            {
                // Any exception is logged and rethrown with a bare throw, so its original type and
                // stack trace reach the caller.
                Log.TraceCatch("Failure deleting registrations where sequence number is in the list", ex);
                throw;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter status til ansatt.
        /// </summary>
        /// <param name="cargo">Nøkkelinformasjon</param>
        /// <param name="transaction">Eventuell transaksjon</param>
        public void SlettAnsattStatus(AnsattStatusCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // Removes every status row for the position in cargo.AnsattNr; the other cargo fields
            // are not used.
            var query = @"DELETE FROM ansatt_status WHERE ansatt_nr = " +
                        DataHelper.GetParameterName("AnsattNr") + @" ";

            try
            {
                var dh = DataHelper.GetDataHelperObject();

                IDataParameter[] values = { DataHelper.GetParameter("AnsattNr", cargo.AnsattNr) };

                // The row count is discarded, so deleting a status that does not exist succeeds
                // silently, unlike in SlettRegistrering.
                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, query, values);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, query, values);
                }

            }
            catch (DbException dbex)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette status til den ansatte: Ansattnr=" +
                    cargo.AnsattNr, dbex);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Lists date-approval-maps based on provided ansatt-ids 
        /// </summary>
        /// <param name="positionsList">
        /// The list of positions to extract AnsattDatoCargo for.
        /// If null/empty, all positions in the date interval will be considered.
        /// </param>
        /// <param name="approvalsToLeaveOut">
        /// AttestStatus to filter out after extracting all AnsattDato within input date interval.
        /// This is done before matching ansatt_dato based on provided list of Position-Ids.
        /// </param>
        /// <param name="fromDate">Period from date</param>
        /// <param name="toDate">Period to date</param>
        /// <param name="transaction">Transaction in use</param>
        /// <returns></returns>
        public Dictionary<long, Dictionary<DateTime, ApprovalStatusEnum>>
            ListApprovalMapInIntervalForPositionsAndApprovals(List<long> positionsList,
            List<ApprovalStatusEnum> approvalsToLeaveOut, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, approvalsToLeaveOut, fromDate, toDate, transaction);

            IDataReader reader = null;

            var dh = DataHelper.GetDataHelperObject();

            // {0} takes the approval exclusion and {1} the position restriction. When both are
            // empty the query returns every ansatt_dato row in the inclusive date range. Ordering
            // by dato means each position's inner dictionary is filled in date order.
            var query = @" SELECT ansatt_nr, dato, ansatt_dato_godkjent
            FROM ansatt_dato WHERE dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " {0} {1} ORDER BY  dato";

            try
            {
                // The dates are converted with DateTime2dbDateTimeFormat before binding, whereas
                // ListAnsattDato and ListUnsubmittedAnsattDatosInInterval bind their DateTime
                // values directly.
                var parameters = new List<IDataParameter>
                {
                    DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                };

                var approvalsToLeaveOutFilter = "";

                if(!approvalsToLeaveOut.IsNullOrEmpty())
                {
                    // The enum values are cast to int and written into the NOT IN list, and no
                    // parameters are added for them. The exclusion is applied in the same SQL
                    // statement as the position filter, so both conditions must hold for a row to
                    // be returned.
                    var ansattDatoGodkjentInPart = SQLHelper.ExpandNotInClause(
                        "ansatt_dato_godkjent NOT IN ({0})",
                        approvalsToLeaveOut.Select(x=>((int)x)));

                    approvalsToLeaveOutFilter = "AND (" + ansattDatoGodkjentInPart + ")";
                }

                var positionIdFilter = "";

                if (!positionsList.IsNullOrEmpty())
                {
                    // Restricts the rows to the given positions; the values go into the SQL text
                    // and are not bound as parameters.
                    var positionIdInPart = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionsList);
                    positionIdFilter = "AND (" + positionIdInPart + ")";
                }

                var totalQuery = string.Format(query,
                    approvalsToLeaveOutFilter,
                    positionIdFilter);

                var result = new Dictionary<long, Dictionary<DateTime, ApprovalStatusEnum>>();

                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, totalQuery, parameters.ToArray())
                    : dh.ExecuteReader(transaction, CommandType.Text, totalQuery, parameters.ToArray());

                while (reader.Read())
                {
                    // Column indexes follow the SELECT list: 0 is ansatt_nr, 1 is dato and 2 is
                    // ansatt_dato_godkjent.
                    long positionId = DataHelper.Null2LongMin(reader[0]);
                    var date = DataHelper.Null2EmptyDateTime(reader[1]);
                    // The status column is parsed from its string form. A numeric string gives the
                    // enum value with that number even if no member is defined for it, while a
                    // database null becomes an empty string and makes Enum.Parse throw.
                    var approvalStatusEnum = (ApprovalStatusEnum)Enum.Parse(typeof(ApprovalStatusEnum), reader[2].ToString());

                    if (!result.ContainsKey(positionId))
                        result.Add(positionId, new Dictionary<DateTime, ApprovalStatusEnum>());

                    // Dictionary.Add throws if one position has two rows with the same date, so
                    // this relies on at most one ansatt_dato row per position and day.
                    result[positionId].Add(date, approvalStatusEnum);
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                // Every exception, including parse and duplicate-key errors, is logged and
                // rethrown unwrapped.
                Log.TraceCatch("Failure fething position approval map", ex);
                throw;
            }
            finally
            {
                reader?.Close();
            }
        }

        /// <summary>
        /// List ansattdato items based on provided filter parameters
        /// </summary>
        /// <param name="positionsList">
        /// The list of positions to extract AnsattDato for.
        /// If null/empty, all positions in the OrgStructure will be considered.
        /// </param>
        /// <param name="fromDate">Period from date</param>
        /// <param name="toDate">Period to date</param>
        /// <param name="transaction">Transaction to use</param>
        /// <param name="calculationCode">if set, filter on BeregningVerdierEnum = calculationCode</param>
        /// <param name="isApproved">if set, filter on AttestStatus: true --> (!=none), false --> ==none</param>
        /// <returns></returns>
        public AnsattDatoListe ListAnsattDato(List<long> positionsList,
            DateTime fromDate,
            DateTime toDate,
            ITransactionHelper transaction,
            BeregningVerdierEnum? calculationCode = null,
            bool? isApproved = null)
        {
            Log.TraceEntry(positionsList, fromDate, toDate, transaction, calculationCode, isApproved);
            AnsattDatoListe ansattDatoCargoListe;

            // WHERE 1=1 lets each optional fragment begin with AND, whether or not any fragment
            // before it is present. The placeholders are {0} for positions, {1} for the
            // calculation code and {2} for the approval status.
            string query = @"
            SELECT ansatt_nr, dato,periode_nr, ansatt_dato_berkode, ansatt_dato_siste_ot_kode, ansatt_dato_siste_frv_kode,
                ansatt_dato_siste_jobb_nr, ansatt_dato_mskjema, ansatt_dato_pskjema, ansatt_dato_korr_mskjema,
                ansatt_dato_korr_pskjema, ansatt_dato_rest_sumtid, ansatt_dato_godkjent, ansatt_dato_godkjent_av,
                ansatt_dato_godkjent_dato, siste_frv_kode_type, ansatt_dato_berfra, ansatt_dato_fordelt_ferdig,
                ansatt_dato_siste_ksted, prod_overfort, lonn_overfort, frav_overfort, overfortav, overfortdato, aml_is_calculated
            FROM ansatt_dato WHERE 1=1 {0} {1} {2} AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " Order by dato";

            // Used only when positionsList has items. As a using declaration it is disposed at
            // method exit, after the reader has been consumed.
            using var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, "ListAnsattDato");

            var filterOnPositionList = "";

            if (!positionsList.IsNullOrEmpty())
            {
                filterOnPositionList = sqlInPartHelper.GetInPart(positionsList, "ansatt_nr");
                filterOnPositionList = "AND (" + filterOnPositionList + ")";
            }

            var filterOnBeregningVerdierEnum = calculationCode.HasValue
                ? @" AND ansatt_dato_berkode = " + DataHelper.GetParameterName("calculationCode") + " "
                : "";

            var filterOnAttestStatus = "";

            // When isApproved is true, rows whose ansatt_dato_godkjent is greater than the bound
            // value are kept; when it is false, rows equal to it are kept. The value bound below
            // is 0, so true means any status above 0 and false means status 0.
            if (isApproved.HasValue)
            {
                if (isApproved.Value)
                {
                    filterOnAttestStatus = " AND ansatt_dato_godkjent > " +
                                            DataHelper.GetParameterName("enumValue") + " ";
                }
                else
                {
                    filterOnAttestStatus = " AND ansatt_dato_godkjent = " +
                                            DataHelper.GetParameterName("enumValue") + " ";
                }
            }

            // Build query string...
            string totalquery = string.Format(query,
                    filterOnPositionList,
                    filterOnBeregningVerdierEnum,
                    filterOnAttestStatus);

            IDataReader reader = null;

            var dh = DataHelper.GetDataHelperObject();

            try
            {
                // Instantiate parameters ...
                var lstParam = new List<IDataParameter>();

                // Parameters are added only when their fragment is in the query, which keeps the
                // placeholders and the bound parameters in step.
                if (calculationCode != null)
                {
                    lstParam.Add(DataHelper.GetParameter("calculationCode", (int)calculationCode));
                }

                if (isApproved != null)
                {
                    // Always 0. The comparison operator chosen above, not this value, decides
                    // between approved and not approved.
                    var attestStatus = 0;
                    lstParam.Add(DataHelper.GetParameter("enumValue", attestStatus));
                }

                lstParam.Add(DataHelper.GetParameter("fromDate", fromDate));
                lstParam.Add(DataHelper.GetParameter("toDate", toDate));
               
                try
                {
                    reader = transaction == null
                        ? dh.ExecuteReader(CommandType.Text, totalquery,
                            lstParam.ToArray())
                        : dh.ExecuteReader(transaction, CommandType.Text, totalquery,
                            lstParam.ToArray());

                    // The wrapper is created once, before the first Read, and reused for every
                    // row.
                    var ansattDatoReader = new AnsattDatoReader(reader);

                    ansattDatoCargoListe = new AnsattDatoListe();
                    int idx = 1;

                    while (reader.Read())
                    {
                        var ansattDatoCargo = new AnsattDatoCargo(
                            ansattDatoReader.AnsattNr,
                            ansattDatoReader.Dato,
                            ansattDatoReader.PeriodeNr,
                            ansattDatoReader.BerKode,
                            ansattDatoReader.SisteOtKode,
                            ansattDatoReader.SisteFravaerKode,
                            ansattDatoReader.SisteJobbNr,
                            ansattDatoReader.MSkjema,
                            ansattDatoReader.PSkjema,
                            ansattDatoReader.KorrMskjema,
                            ansattDatoReader.KorrPskjema,
                            ansattDatoReader.RestSumTid,
                            ansattDatoReader.Godkjent,
                            ansattDatoReader.GodkjentAv,
                            ansattDatoReader.GodkjentDato,
                            ansattDatoReader.BerFra,
                            ansattDatoReader.FordeltFerdig,
                            ansattDatoReader.SisteKsted,
                            ansattDatoReader.ProdOverfort,
                            ansattDatoReader.LonnOverfort,
                            ansattDatoReader.FravOverfort,
                            ansattDatoReader.OverfortAv,
                            ansattDatoReader.OverfortDato,
                            ansattDatoReader.AmlIsCalculated);

                        // Add item to list
                        ansattDatoCargoListe.Add(idx, ansattDatoCargo);
                        // Keys start at 1 and follow the dato order of the query.
                        idx++;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while executing or reading is wrapped, not only a DbException.
                    // Errors while building the parameters happen outside this inner try and
                    // propagate unwrapped.
                    throw new CouldNotFetchDataException("Feil oppsto under henting av ansattdatoliste", ex);
                }
                
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(ansattDatoCargoListe);
            return ansattDatoCargoListe;
        }

        /// <summary>
        /// Returns, for each position, the dates of ansatt_dato rows in the inclusive range whose
        /// ansatt_dato_fordelt_ferdig is 0. The optional filters work as in ListAnsattDato, except
        /// that the position list is expanded into the SQL text by SQLHelper rather than through
        /// SqlInPartHelper. A null or empty positionsList places no restriction on position.
        /// </summary>
        public Dictionary<long, List<DateTime>> 
            ListUnsubmittedAnsattDatosInInterval(
            DateTime fromDate, 
            DateTime toDate,
            ITransactionHelper transaction, 
            List<long> positionsList = null, 
            BeregningVerdierEnum? calculationCode = null, 
            bool? isApproved = null)
        {
            Log.TraceEntry(positionsList, fromDate, toDate, transaction, calculationCode, isApproved);

            IDataReader reader = null;

            var dh = DataHelper.GetDataHelperObject();

            // {0} is the position restriction, {1} the calculation code and {2} the approval
            // status; each fragment starts with AND.
            string query = @"SELECT ansatt_nr, dato FROM ansatt_dato WHERE ansatt_dato_fordelt_ferdig = 0 AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " {0} {1} {2} Order by dato";

            try
            {
                var result = new Dictionary<long, List<DateTime>>();

                var filterOnPositions = positionsList.IsNullOrEmpty()
                    ? ""
                    : "AND (" + SQLHelper.ExpandInClause("ansatt_nr in ({0})", positionsList) + ")";

                var filterOnBeregningVerdierEnum = calculationCode.HasValue
                ? @"AND ansatt_dato_berkode = " + DataHelper.GetParameterName("calculationCode") + " "
                : "";

                var filterOnAttestStatus = "";

                if (isApproved.HasValue)
                {
                    if (isApproved.Value)
                    {
                        filterOnAttestStatus = "AND ansatt_dato_godkjent > " +
                                                DataHelper.GetParameterName("enumValue") + " ";
                    }
                    else
                    {
                        filterOnAttestStatus = "AND ansatt_dato_godkjent = " +
                                                DataHelper.GetParameterName("enumValue") + " ";
                    }
                }

                // Build query string...
                string totalquery = string.Format(query,
                        filterOnPositions,
                        filterOnBeregningVerdierEnum,
                        filterOnAttestStatus);

                // Instantiate parameters ...
                var lstParam = new List<IDataParameter>();

                // Bound only when the calculation-code fragment was put into the query.
                if (calculationCode != null)
                {
                    lstParam.Add(DataHelper.GetParameter("calculationCode", (int)calculationCode));
                }

                if (isApproved != null)
                {
                    var attestStatus = 0;
                    lstParam.Add(DataHelper.GetParameter("enumValue", attestStatus));
                }

                lstParam.Add(DataHelper.GetParameter("fromDate", fromDate));
                lstParam.Add(DataHelper.GetParameter("toDate", toDate));


                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, totalquery,
                        lstParam.ToArray())
                    : dh.ExecuteReader(transaction, CommandType.Text, totalquery,
                        lstParam.ToArray());

                while (reader.Read())
                {
                    // Convert.ToInt64 throws on a database null, whereas the date column goes
                    // through Null2EmptyDateTime.
                    var positionId = Convert.ToInt64(reader[0]);
                    var date = DataHelper.Null2EmptyDateTime(reader[1]);

                    if (!result.ContainsKey(positionId))
                        result.Add(positionId, new List<DateTime>());

                    // Dates are appended in query order, so each list is sorted by dato. A list
                    // can hold the same date twice if a position has two such rows.
                    result[positionId].Add(date);
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                // Any exception is logged and rethrown unwrapped; the finally block closes the
                // reader first.
                Log.TraceCatch("Failure listing position-id unsubmitted-date ansatt dato map", ex);
                throw;
            }
            finally
            {
                reader?.Close();
            }
        }
    }
}
