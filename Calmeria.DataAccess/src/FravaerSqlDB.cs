/*
 * Reads and writes absence data for positions (calculated absence, planned absence, checkpoints,
 * handling items, self-declared sick history and recalculation flags) and counts whether an
 * absence code is referenced in given tables. Most methods build SQL text with inlined
 * comma-joined id lists and DataHelper parameter names, pick the data-helper overload by whether a
 * transaction was passed, and map rows through reader wrappers into cargo objects. Some wrap
 * database errors in CouldNotFetch, CouldNotSave or CouldNotDelete exceptions, while others let
 * them pass. The final methods use Dapper, with SqlInPartHelper building the IN conditions. Only
 * the static logger is shared, and checkpoint loading and saving share the IsNew contract.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Fravaer;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Data access for calculated absence (fravaer), planned absence, absence checkpoints and
    /// handling items, plus checks on whether an absence code is referenced elsewhere. Every method
    /// accepts a null transaction and then runs on its own connection; with a transaction it runs
    /// inside it.
    /// </summary>
    public class FravaerSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One static logger serves all instances. Most methods bracket their work with TraceEntry,
        /// given the arguments, and TraceExit, given the result, so traces show both what was asked
        /// and what came back.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(FravaerSqlDB));

        ///<summary>
        /// Databaseklasse for tabellen fravaerstabellen, statusinformasjon om fraværet til en ansatt
        ///</summary>
        public FravaerSqlDB()
        {
            // The constructor sets no fields. Each method gets its own data helper or Dapper call,
            // so nothing from one call carries over to the next.
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Dapper maps each view row by column name onto PositionAbsence. The same transaction t
        /// goes both to the IN-part helper and to the query, so both take part in the caller's
        /// transaction when one is given.
        /// </summary>
        public Dictionary<long, List<PositionAbsence>> ListAbsencesForPositionsInList(List<Int64> positionIds, DateTime from, DateTime to, ITransactionHelper t)
        {
            // SqlInPartHelper builds the IN part for the position ids. The numbers 200 and 1000
            // are passed to it unchanged. It is disposed at the end of the block, so the query
            // must run inside the using.
            using (SqlInPartHelper sqlInPartHelper = new SqlInPartHelper(t, 200, 1000))
            {
                // The returned condition is placed inside parentheses in the WHERE, so whatever
                // form it takes for a long id list stays grouped as one condition before the date
                // tests are ANDed onto it.
                var positionInPart = sqlInPartHelper.GetInPart(positionIds, "position_id");


                // The overlap test is from_date <= to AND to_date >= from, so periods that touch
                // either bound are included. A row with a null to_date fails the second comparison
                // and is left out.
                var sql = @"SELECT position_id, from_date, to_date, absence_type FROM
                    vw_position_absences WHERE (" + positionInPart + ") AND from_date <= " + DataHelper.GetParameterName("to") + " AND to_date >= " + DataHelper.GetParameterName("from");

                // Dapper binds by name, so "to" and "from" here must match the names that
                // DataHelper.GetParameterName put into the SQL text above.
                var dp = new DynamicParameters();
                dp.Add("to", to);
                dp.Add("from", from);

                // Rows are grouped by position, so a position without absence has no key in the
                // dictionary; callers should use TryGetValue rather than the indexer.
                var result = DapperHelper.Query<PositionAbsence>(sql, dp, t)
                    .GroupBy(x => x.PositionId)
                    .ToDictionary(group => group.Key, group => group.ToList());

                // Example: rows (7, Jan 1–Jan 5) and (7, Jan 20–Jan 25) for position 7 and nothing
                // for position 9 give a dictionary with one key, 7, holding two entries in the
                // order the database returned them.
                return result;
            }
        }

        public List<BeregnetFravaerCargo> ListCalculatedAbsences(List<long> positionsList, DateTimeInterval dates, ITransactionHelper t)
        {
            Log.TraceEntry(positionsList, dates, t);
            // The list is created before the query so that an empty result returns an empty list
            // rather than null.
            List<BeregnetFravaerCargo> fravaerListe = new List<BeregnetFravaerCargo>();
            // Example: ids [12, 45] become "12,45" and the WHERE reads ansatt_nr In(12,45). A null
            // list throws when ToArray is called, before any database work.
            string positionsCommaSeparated = string.Join(",", Array.ConvertAll(positionsList.ToArray(), Convert.ToString));
            // A row matches when @End lies inside its period, or when it is open-ended (to-date
            // null) and started on or before @End.
            string sql = string.Format(@"SELECT ansatt_nr,fravaerskode_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,antall_dogn,sum_frav_minutter,
                                sum_frav_tid,frav_jobb_nr,fravaer_godkjent,fravaer_overfort,til_sykedag,fravaer_behandlet,absence_percentage,
                                is_initial_sick_absence FROM fravaer
                                WHERE ansatt_nr In({0}) AND ((@End BETWEEN fravaer_fra_dato AND fravaer_til_dato)
                                OR (fravaer_fra_dato<= @End AND fravaer_til_dato IS NULL)) ORDER BY fravaer_fra_dato", positionsCommaSeparated);

            IDataReader reader = null;
            // The data helper is taken per call and never stored, so the method holds no
            // connection between calls.
            IDataHelper dh = DataHelper.GetDataHelperObject();
            try
            {
                // The parameter names must match the @-names written into the SQL text, because
                // the helper binds them by name.
                IDataParameter[] parameters = {
                                DataHelper.GetParameter("End", dates.End),
                                DataHelper.GetParameter("Start", dates.Start)
                                              };

                // Both branches send the same SQL and parameters. Only the overload changes: with
                // a transaction the command joins it, and without one the helper runs it on its
                // own connection.
                if (t == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(t, CommandType.Text, sql, parameters);
                }

                // The wrapper is created once for the reader and reads the current row on each
                // Read, so it must be created after ExecuteReader and used only inside the loop.
                var positionAbsenceReader = new CalculatedAbsenceReader(reader);

                // Each Read moves to the next row, and the wrapper created above then returns that
                // row's values. An empty result skips the loop and leaves the list empty.
                while (reader.Read())
                {
                    // SumAbsenceMinutes is turned into a double for the constructor. The arguments
                    // are positional, so swapping two of the same type would compile and silently
                    // store values in the wrong fields.
                    fravaerListe.Add(
                        new BeregnetFravaerCargo(
                            positionAbsenceReader.PositionId,
                            positionAbsenceReader.AbsenceCodeId,
                            positionAbsenceReader.AbsenceFromDate,
                            positionAbsenceReader.AbsenceToDate,
                            positionAbsenceReader.NumberOfCalendarDays,
                            positionAbsenceReader.NumberOfDaysCalculated,
                            positionAbsenceReader.NumberOfContinuousDays,
                            Convert.ToDouble(positionAbsenceReader.SumAbsenceMinutes),
                            positionAbsenceReader.SumAbsenceTime,
                            positionAbsenceReader.AbsenceJobId,
                            positionAbsenceReader.AbsenceApproved,
                            positionAbsenceReader.AbsenceTransferred,
                            positionAbsenceReader.SickDaysSoFar,
                            positionAbsenceReader.AbsenceHandled,
                            positionAbsenceReader.AbsencePercentage,
                            positionAbsenceReader.IsInitialSickAbsence));
                }
            }
            catch (DbException ex)
            {
                // Only DbException is wrapped. Other exceptions, such as a conversion failure
                // while building a cargo, reach the caller as they are, and the finally block
                // still runs first.
                throw new CouldNotFetchDataException("Feil oppsto under henting av beregnet fravaer liste til stillinger", ex);
            }
            finally
            {
                // The reader is null when ExecuteReader itself threw. The check keeps the finally
                // block from raising a NullReferenceException that would hide the real error.
                if (reader != null)
                {
                    reader.Dispose();
                }
            }

            // The traced result is the full list, so trace output grows with the number of rows
            // read.
            Log.TraceExit(fravaerListe);
            return fravaerListe;
        }

        /// <summary>
        /// Get fravaer with the same fravaerskode mediately before the current sickleave.
        /// </summary>
        public BeregnetFravaerCargo GetPreviousSickLeaveBeforeCurrentSickLeaveStartDate(List<long> positionsIdList, DateTime startDate, List<int> sickAbsenceCodes, ITransactionHelper transaction)
        {
            // Both lists are inlined into the SQL. Only startDate is bound as a parameter.
            Log.TraceEntry(positionsIdList, startDate, sickAbsenceCodes, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Stays null unless a row is found, and null is what the caller receives when no
            // earlier sick leave exists.
            BeregnetFravaerCargo beregnetFravaerTO = null;
            IDataReader reader = null;
            // Example: positions [3, 8] give "3,8". A null list throws here, before the empty-code
            // check below.
            string posList = String.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));
            string codeList = String.Join(",", Array.ConvertAll(sickAbsenceCodes.ToArray(), Convert.ToString));

            // An empty code list would produce "IN()", which is invalid SQL, so it is rejected
            // before the query is built. The list is joined before this check, but the join cannot
            // fail on an empty list.
            if (sickAbsenceCodes.Count == 0)
            {
                // A plain Exception is thrown, not one of the CouldNot types, so callers that
                // catch only those types will not catch this one.
                throw new Exception("Feil oppsto ved henting av beregnet fravær, finner ingen fraværskoder.");
            }

            // The correlated subquery finds, per position and absence code, the latest to-date
            // strictly before startDate. The result is ordered newest first and only the first row
            // is read, so the most recent earlier sick leave among all the positions and codes is
            // returned, or null when there is none.
            const string sqlbmdcc = @"SELECT ansatt_nr,fravaerskode_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,antall_dogn,sum_frav_minutter,sum_frav_tid,
                            frav_jobb_nr,fravaer_godkjent,fravaer_overfort,til_sykedag,fravaer_behandlet,absence_percentage,is_initial_sick_absence FROM fravaer f
                            WHERE f.fravaer_til_dato=(SELECT Max(fravaer_til_dato) FROM fravaer WHERE ansatt_nr IN({0})
                            AND fravaerskode_nr=f.fravaerskode_nr AND ansatt_nr= f.ansatt_nr AND fravaer_til_dato<@startDate AND fravaerskode_nr IN({1})) ORDER BY fravaer_til_dato DESC";

            // There is no catch block. Database errors and the format step reach the caller
            // unwrapped, and only the reader cleanup in finally runs.
            try
            {
                // Example: positions 1 and 2, code 5, startDate Feb 10. Position 1 has code-5
                // leaves ending Jan 10 and Feb 3, so its subquery gives Feb 3 and matches the
                // second leave. A row of a position outside the list gets a null subquery and
                // never matches.
                string sql = string.Format(sqlbmdcc, posList, codeList);

                // The SQL names @startDate directly, so this name must stay exactly "startDate".
                IDataParameter[] parameters = {
                            DataHelper.GetParameter("startDate",startDate)
                                              };

                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // Only the first row is read. When several positions or codes have earlier leaves,
                // the DESC ordering makes that row the one with the latest to-date. Ties on the
                // same to-date go to whichever row the database returns first.
                if (reader.Read())
                {
                    // The wrapper is created only after Read returned true, so it is never built
                    // over an empty result.
                    var calculatedAbsenceReader = new CalculatedAbsenceReader(reader);
                    beregnetFravaerTO = new BeregnetFravaerCargo(
                        calculatedAbsenceReader.PositionId,
                        calculatedAbsenceReader.AbsenceCodeId,
                        calculatedAbsenceReader.AbsenceFromDate,
                        calculatedAbsenceReader.AbsenceToDate,
                        calculatedAbsenceReader.NumberOfCalendarDays,
                        calculatedAbsenceReader.NumberOfDaysCalculated,
                        calculatedAbsenceReader.NumberOfContinuousDays,
                        Convert.ToDouble(calculatedAbsenceReader.SumAbsenceMinutes),
                        calculatedAbsenceReader.SumAbsenceTime,
                        calculatedAbsenceReader.AbsenceJobId,
                        calculatedAbsenceReader.AbsenceApproved,
                        calculatedAbsenceReader.AbsenceTransferred,
                        calculatedAbsenceReader.SickDaysSoFar,
                        calculatedAbsenceReader.AbsenceHandled,
                        calculatedAbsenceReader.AbsencePercentage,
                        calculatedAbsenceReader.IsInitialSickAbsence
                                                       );
                }
            }
            finally
            {
                if (reader != null)
                {
                    // The reader is closed on both success and failure, so a reader left open
                    // cannot hold the connection after an exception.
                    reader.Close();
                }
            }

            Log.TraceExit(beregnetFravaerTO);
            return beregnetFravaerTO;
        }

        /// <summary>
        /// This method is static and uses only the static logger and DataHelper, so it can be
        /// called without an instance.
        /// </summary>
        public static List<BeregnetFravaerCargo> FindAbsenceEndInDateInterval(List<long> positionsIdList, DateTimeInterval dates, List<int> absenceCodes, ITransactionHelper transaction)
        {
            // Nothing in the method checks the lists for empty values, so the IN text is built
            // from whatever the caller passes.
            Log.TraceEntry(positionsIdList, dates, absenceCodes, transaction);
            List<BeregnetFravaerCargo> fravaerListe = new List<BeregnetFravaerCargo>();
            IDataReader reader = null;
            string posList = String.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));
            // Example: codes [4, 9] give "4,9", so the filter reads fravaerskode_nr IN(4,9).
            string codeList = String.Join(",", Array.ConvertAll(absenceCodes.ToArray(), Convert.ToString));

            // Only absences whose to-date falls within Start..End inclusive are returned. Rows
            // with a null to-date never match BETWEEN.
            string sql = string.Format(@"SELECT ansatt_nr,fravaerskode_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,antall_dogn,sum_frav_minutter,
                                    sum_frav_tid,frav_jobb_nr,fravaer_godkjent,fravaer_overfort,til_sykedag,fravaer_behandlet,absence_percentage,is_initial_sick_absence FROM fravaer
                                    WHERE ansatt_nr IN({0}) AND fravaer_til_dato BETWEEN @Start AND @End AND fravaerskode_nr IN({1}) ORDER BY fravaer_fra_dato", posList, codeList);

            // The data helper is fetched after the SQL is built. Errors in building the SQL text
            // therefore occur before any database object exists.
            IDataHelper dh = DataHelper.GetDataHelperObject();

            try
            {
                // Start and End map to the two BETWEEN bounds. Example: Jan 1 to Jan 31 returns an
                // absence ending Jan 31 and leaves out one ending Feb 1, even if it began in
                // January.
                IDataParameter[] parameters = {
                                DataHelper.GetParameter("Start", dates.Start),
                                DataHelper.GetParameter("End", dates.End)
                                              };
                // There is no catch block here, so DbException reaches the caller unwrapped,
                // unlike ListCalculatedAbsences.
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // One wrapper serves every row. It is created once and then read after each Read
                // call in the loop below.
                var positionAbsenceReader = new CalculatedAbsenceReader(reader);

                while (reader.Read())
                {
                    // Rows come back ordered by from-date, so the list is chronological across all
                    // positions and codes together.
                    fravaerListe.Add(new BeregnetFravaerCargo(
                                         positionAbsenceReader.PositionId,
                                         positionAbsenceReader.AbsenceCodeId,
                                         positionAbsenceReader.AbsenceFromDate,
                                         positionAbsenceReader.AbsenceToDate,
                                         positionAbsenceReader.NumberOfCalendarDays,
                                         positionAbsenceReader.NumberOfDaysCalculated,
                                         positionAbsenceReader.NumberOfContinuousDays,
                                         Convert.ToDouble(positionAbsenceReader.SumAbsenceMinutes),
                                         positionAbsenceReader.SumAbsenceTime,
                                         positionAbsenceReader.AbsenceJobId,
                                         positionAbsenceReader.AbsenceApproved,
                                         positionAbsenceReader.AbsenceTransferred,
                                         positionAbsenceReader.SickDaysSoFar,
                                         positionAbsenceReader.AbsenceHandled,
                                         positionAbsenceReader.AbsencePercentage,
                                         positionAbsenceReader.IsInitialSickAbsence));
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(fravaerListe);
            return fravaerListe;
        }

        /// <summary>
        /// Returns the handling items of one position inside a date window. Each cargo holds only
        /// position, item id, from-date and to-date.
        /// </summary>
        public List<AnsattFravaerBehandlingspunktCargo> ListAnsattFravaerBehandlingspunkt(long ansattNr,
                                                                                          DateTimeInterval dateTimeInterval, ITransactionHelper t)
        {
            Log.TraceEntry(ansattNr, dateTimeInterval, t);
            // The list is created up front so that no match gives an empty list, not null.
            List<AnsattFravaerBehandlingspunktCargo> fravaerBehandlingspunktTOListe
                = new List<AnsattFravaerBehandlingspunktCargo>();

            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The from-date must be on or after Start, and the to-date on or before End or null.
            // Items that started before Start are therefore not returned, even when they overlap
            // the interval.
            string sql = "SELECT * from AnsattFravaerBehandlingspunkt WHERE ansatt_nr= " + DataHelper.GetParameterName("ansattNr") +
                         " AND fradato >= " + DataHelper.GetParameterName("Start") + " AND (tildato <= " + DataHelper.GetParameterName("End") + " OR tildato is null)";


            try
            {
                // Example: Start Mar 1, End Mar 31. An item Feb 20–Mar 5 is left out because it
                // started before Start. Mar 10–open is returned. Mar 10–Apr 2 is left out because
                // it ends after End.
                IDataParameter[] parameters = {
                                DataHelper.GetParameter("ansattNr",ansattNr),
                                DataHelper.GetParameter("Start", dateTimeInterval.Start),
                                DataHelper.GetParameter("End", dateTimeInterval.End)
                                              };
                if (t == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(t, CommandType.Text, sql, parameters);
                }
                // The wrapper is built once over the reader and reads the current row each time
                // the loop advances.
                AbsenceHandlingItemReader absenceHandlingItemReader =
                    new AbsenceHandlingItemReader(reader);

                while (reader.Read())
                {
                    fravaerBehandlingspunktTOListe.Add(
                        new AnsattFravaerBehandlingspunktCargo(
                            absenceHandlingItemReader.PositionId,
                            absenceHandlingItemReader.AbsenceHandlingItemId,
                            absenceHandlingItemReader.FromDate,
                            absenceHandlingItemReader.ToDate)
                                                            );
                }
            }
            catch (DbException ex)
            {
                // The message carries the position id, so a failure can be traced to the position
                // that was queried.
                throw new CouldNotFetchDataException(
                    "Feil oppsto under henting av fravaerbehandlingspunkter liste til ansatt med ansatt ID=" + ansattNr, ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(fravaerBehandlingspunktTOListe);
            return fravaerBehandlingspunktTOListe;
        }

        /// <summary>
        /// One row is inserted per call. There is no existence check, so saving the same item twice
        /// issues two inserts and leaves any duplicate handling to the table's constraints.
        /// </summary>
        public void LagreAnsattFravaerBehandlingspunkt(
            AnsattFravaerBehandlingspunktCargo fravaerBehandlingspunkt, ITransactionHelper t)
        {
            Log.TraceEntry(fravaerBehandlingspunkt, t);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The INSERT has no column list, so the parameter order must follow the table's column
            // order: position, item id, from, to.
            string sql = "INSERT INTO AnsattFravaerBehandlingspunkt VALUES (" + DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("BehandlingspunktId") + "," + DataHelper.GetParameterName("FraDato") + "," + DataHelper.GetParameterName("TilDato") + ")";

            try
            {
                // The item id is passed through IntMin2inull, and both dates through
                // EmptyDateTime2Null, so those fields can be stored as NULL. The position id is
                // passed as given.
                IDataParameter[] parameters = 
                {
                                  DataHelper.GetParameter("AnsattNr", 
                                                            fravaerBehandlingspunkt.AnsattNr),
                                  DataHelper.GetParameter("BehandlingspunktId", 
                                                            DataHelper.IntMin2inull(fravaerBehandlingspunkt.BehandlingspunktId)),
                                  DataHelper.GetParameter("FraDato", 
                                                            DataHelper.EmptyDateTime2Null(fravaerBehandlingspunkt.FraDato)),
                                  DataHelper.GetParameter("TilDato",
                                                            DataHelper.EmptyDateTime2Null(fravaerBehandlingspunkt.TilDato))
                };

                // The same statement runs with or without the transaction, so the caller decides
                // whether the insert commits with other work.
                if (t == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(t, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException ex)
            {
                // The message names the position and from-date, not the item id, so two failing
                // items of one position with the same from-date produce the same text.
                throw new CouldNotSaveDataException(
                    "Lagre AnsattFravaerBehandlingspunkt feilet: Ansattnr=" + fravaerBehandlingspunkt.AnsattNr +
                    " Fravaer fra dato:" + fravaerBehandlingspunkt.FraDato, ex);
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Removes a position's checkpoints for every absence code at once, starting at the given
        /// from-date.
        /// </summary>
        public void SlettAnsattFravaerSjekkpunkter(long ansattNr, DateTime fraDato, ITransactionHelper t)
        {
            Log.TraceEntry(ansattNr, fraDato, t);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // This deletes every checkpoint for the employee from fraDato onward, with no upper
            // bound.
            string sql = "DELETE FROM AnsattFravaerSjekkpunkt WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + " and fravaer_fra_dato >= " + DataHelper.GetParameterName("fraDato");

            try
            {
                // Example: fraDato Apr 1. Checkpoints of absences starting Mar 28 stay. Those
                // starting Apr 1 or later, for any code, are removed.
                IDataParameter[] parameters = 
                {
                                  DataHelper.GetParameter("ansattNr", ansattNr),
                                  DataHelper.GetParameter("fraDato", fraDato)
                };

                if (t == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(t, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException ex)
            {
                // The date in the message is formatted with ConvertToShortDateString. The time
                // part of fraDato is therefore not shown, even though it takes part in the
                // comparison.
                throw new CouldNotDeleteDataException(
                    "Sletting av AnsattFravaerSjekkpunkt feilet: Ansattnr=" + ansattNr +
                    " Fra Dato:" + DataHelper.ConvertToShortDateString(fraDato), ex);
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Removes rows by from-date only. Example: fraDato May 10 removes a row May 12–May 14 but
        /// keeps May 5–May 20, even though that row extends past fraDato.
        /// </summary>
        public void DeleteCalculatedAbsence(List<long> positionsList, DateTime fraDato, ITransactionHelper t)
        {
            Log.TraceEntry(positionsList, fraDato, t);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Example: [101, 102] becomes "101,102" inside In(). A null list throws here.
            string posList = String.Join(",", Array.ConvertAll(positionsList.ToArray(), Convert.ToString));
            // This deletes all calculated absence for the listed positions from fraDato onward. An
            // empty position list gives "In()" and fails in the database, and no exception
            // wrapping is done here.
            string sql = String.Format(@"DELETE FROM fravaer WHERE ansatt_nr In({0}) and fravaer_fra_dato >= " + DataHelper.GetParameterName("fraDato"), posList);

            // Only fraDato is bound. The position ids are already part of the SQL text.
            IDataParameter[] parameters = {
                                          DataHelper.GetParameter("fraDato",fraDato)
                                          };

            // No try block surrounds the call, so a DbException from the delete reaches the caller
            // as it is.
            if (t == null)
            {
                dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
            }
            else
            {
                dh.ExecuteNonQuery(t, CommandType.Text, sql, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one calculated absence row. Unlike most statements in this class, it writes the
        /// @ prefix directly instead of using DataHelper.GetParameterName.
        /// </summary>
        public void LagreBeregning(BeregnetFravaerCargo beregnetFravaer, ITransactionHelper t)
        {
            Log.TraceEntry(beregnetFravaer, t);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The column list is explicit, so each VALUES placeholder pairs with the column in the
            // same position. For example, the third, @AbsenceFromDate, fills fravaer_fra_dato.
            // Names in the VALUES list must match the GetParameter names below, not the cargo's
            // property names.
            string sql = @"INSERT INTO fravaer(fravaerskode_nr,ansatt_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,antall_dogn,sum_frav_minutter,
                    sum_frav_tid,frav_jobb_nr,fravaer_godkjent,fravaer_overfort,til_sykedag,fravaer_behandlet,absence_percentage,is_initial_sick_absence)
                    VALUES (@AbsenceCodeId, @PositionId,@AbsenceFromDate,@AbsenceToDate,@NumberOfCalendarDays,@NumberOfAbsenceDays,
                    @NumberOfTotalDays,@NumberOfAbsenceMinutes,@NumberOfAbsenceHours, @AbsenceJobId,@Approved,@Transferred,
                    @SickDayNumber,@AbsenceHandled,@AbsencePercentage, @IsInitialSickAbsence)";

            try
            {
                // Sentinel minimum values in numeric fields become NULL, and the flag is stored as
                // an int.
                IDataParameter[] parameters = {
                                    DataHelper.GetParameter("AbsenceCodeId",beregnetFravaer.FravaerskodeNr),
                                    DataHelper.GetParameter("PositionId",beregnetFravaer.AnsattNr),
                                    DataHelper.GetParameter("AbsenceFromDate",DataHelper.DateTime2dbDateTimeFormat(beregnetFravaer.FravaerFraDato)),
                                    DataHelper.GetParameter("AbsenceToDate",DataHelper.DateTime2dbDateTimeFormat(beregnetFravaer.FravaerTilDato)),
                                    DataHelper.GetParameter("NumberOfCalendarDays",DataHelper.IntMin2inull(beregnetFravaer.AntallKalDager)),
                                    DataHelper.GetParameter("NumberOfAbsenceDays",DataHelper.DoubleMinToDBNull(beregnetFravaer.AntallFravDager)),
                                    DataHelper.GetParameter("NumberOfTotalDays",DataHelper.IntMin2inull(beregnetFravaer.AntallDogn)),
                                    DataHelper.GetParameter("NumberOfAbsenceMinutes",DataHelper.DoubleMinToDBNull(beregnetFravaer.SumFravMinutter)),
                                    DataHelper.GetParameter("NumberOfAbsenceHours",DataHelper.DoubleMinToDBNull(beregnetFravaer.SumFravTid)),
                                    DataHelper.GetParameter("AbsenceJobId",DataHelper.DecimalMin2dcnull(beregnetFravaer.FravJobbNr)),
                                    DataHelper.GetParameter("Approved",DataHelper.IntMin2inull(beregnetFravaer.FravaerGodkjent)),
                                    DataHelper.GetParameter("Transferred",DataHelper.IntMin2inull(beregnetFravaer.FravaerOverfort)),
                                    DataHelper.GetParameter("SickDayNumber",DataHelper.IntMin2inull(beregnetFravaer.TilSykedag)),
                                    DataHelper.GetParameter("AbsenceHandled",DataHelper.IntMin2inull(beregnetFravaer.FravaerBehandlet)),
                                    DataHelper.GetParameter("AbsencePercentage", DataHelper.DoubleMinToDBNull(beregnetFravaer.AbsencePercentage)),
                                    DataHelper.GetParameter("IsInitialSickAbsence",DataHelper.Bool2Int(beregnetFravaer.IsInitialSickAbsence))
                                              };
                // The choice of overload decides only whether the insert joins the caller's
                // transaction. The statement and parameters do not change.
                if (t == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(t, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException ex)
            {
                // The message holds position, absence code and from-date, which are the fields
                // that identify which calculated row failed to save.
                throw new CouldNotSaveDataException(string.Format("Lagre Beregenet fravaer feilet: Ansattnr = {0} FravaerskodeNr: {1} Fravaer fra dato:{2}",
                                                                  beregnetFravaer.AnsattNr, beregnetFravaer.FravaerskodeNr, beregnetFravaer.FravaerFraDato), ex);
            }
            Log.TraceExit();
        }


        public void LagreAnsattFravaerSjekkpunkt(AnsattFravaerSjekkpunktCargo fsp,
                                                 ITransactionHelper t)
        {
            // Neither branch checks the database first. An update that matches no row changes
            // nothing and raises no error, because the affected-row count is not read.
            Log.TraceEntry(fsp, t);
            // IsNew selects INSERT or UPDATE. Rows loaded by ListAnsattFravaerSjekkpunkter have
            // IsNew set to false, so saving them updates the row instead of duplicating it.
            if (fsp.IsNew)
            {
                NyAnsattFravaerSjekkpunkt(fsp, t);
            }
            else
            {
                RedigerAnsattFravaerSjekkpunkt(fsp, t);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Writes a new checkpoint row with the six fields in table order.
        /// </summary>
        private void NyAnsattFravaerSjekkpunkt(
            AnsattFravaerSjekkpunktCargo fsp, ITransactionHelper t)
        {
            Log.TraceEntry(fsp, t);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The INSERT has no column list, so the parameter order must follow the table's column
            // order.
            string sql = "INSERT INTO AnsattFravaerSjekkpunkt VALUES (" + DataHelper.GetParameterName("FravaerskodeNr") + "," + DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("FravaerFraDato") + "," + DataHelper.GetParameterName("SjekkpunktId") + "," + DataHelper.GetParameterName("IntruffetDato") + "," + DataHelper.GetParameterName("Behandlet") + ")";

            try
            {
                // Code, position, from-date and checkpoint id go in as given. Only the occurred
                // date and Behandlet pass through the null conversions.
                IDataParameter[] parameters = 
                {
                                  DataHelper.GetParameter("FravaerskodeNr",
                                                            fsp.FravaerskodeNr),
                                  DataHelper.GetParameter("AnsattNr",
                                                            fsp.AnsattNr),
                                  DataHelper.GetParameter("FravaerFraDato",
                                                            fsp.FravaerFraDato),
                                  DataHelper.GetParameter("SjekkpunktId",
                                                            fsp.SjekkpunktId),
                                  DataHelper.GetParameter("IntruffetDato",
                                                            DataHelper.EmptyDateTime2Null(fsp.IntruffetDato)),
                                  DataHelper.GetParameter("Behandlet",
                                                            DataHelper.IntMin2inull(fsp.Behandlet))
                };

                // The transaction choice is the same as in the other writers, so the insert
                // commits with the caller's work when t is given.
                if (t == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(t, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException ex)
            {
                // The message names position, code and from-date, which together form the key the
                // update method uses for this row.
                throw new CouldNotSaveDataException(
                    "Lagre AnsattFravaerSjekkpunkt feilet: Ansattnr=" + fsp.AnsattNr +
                    " FravaerskodeNr:" + fsp.FravaerskodeNr +
                    " Fravaer fra dato:" + fsp.FravaerFraDato, ex);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Changes the handled state of one checkpoint row, found by its absence code, position and
        /// from-date.
        /// </summary>
        private void RedigerAnsattFravaerSjekkpunkt(
            AnsattFravaerSjekkpunktCargo fsp, ITransactionHelper t)
        {
            Log.TraceEntry(fsp, t);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Only Behandlet is updated. The key is absence code, position and from-date, so a
            // changed checkpoint id or occurred date is not saved. The "1" suffix on the parameter
            // names keeps them distinct from the insert's names.
            string sql = "UPDATE AnsattFravaerSjekkpunkt SET Behandlet = " + DataHelper.GetParameterName("Behandlet1") + " WHERE fravaerskode_nr = " + DataHelper.GetParameterName("FravaerskodeNr1") + " AND ansatt_nr = " + DataHelper.GetParameterName("AnsattNr1") + " AND fravaer_fra_dato = " + DataHelper.GetParameterName("FravaerFraDato1");

            try
            {
                // The four parameters fill the SET value first and then the three key columns.
                // Names here must match the names with the 1 suffix in the SQL text.
                IDataParameter[] parameters = 
                {
                                  DataHelper.GetParameter("Behandlet1",
                                                            fsp.Behandlet),
                                  DataHelper.GetParameter("FravaerskodeNr1",
                                                            fsp.FravaerskodeNr),
                                  DataHelper.GetParameter("AnsattNr1",
                                                            fsp.AnsattNr),
                                  DataHelper.GetParameter("FravaerFraDato1",
                                                            fsp.FravaerFraDato)
                };

                if (t == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(t, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException ex)
            {
                // This uses the same message text as the insert path, so the message alone does
                // not show whether the insert or the update failed.
                throw new CouldNotSaveDataException(
                    "Lagre AnsattFravaerSjekkpunkt feilet: Ansattnr=" + fsp.AnsattNr +
                    " FravaerskodeNr:" + fsp.FravaerskodeNr +
                    " Fravaer fra dato:" + fsp.FravaerFraDato, ex);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Slett  AnsattFravaerBehandlingspunkt med ansattnr
        /// </summary>
        public void SlettAnsattFravaerBehandlingspunkt(
             AnsattFravaerBehandlingspunktCargo fravaerBehandlingspunktCargo, ITransactionHelper t)
        {
            // The cargo is traced in full, even though only its position id is used below.
            Log.TraceEntry(fravaerBehandlingspunktCargo, t);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // All handling items for the position are deleted. Only AnsattNr is read from the
            // cargo.
            string sql = "DELETE FROM AnsattFravaerBehandlingspunkt WHERE ansatt_nr = " + DataHelper.GetParameterName("AnsattNr");

            try
            {
                // Only AnsattNr is read from the cargo, so dates and item id set on it have no
                // effect on what is removed.
                IDataParameter[] parameters = 
                {
                                  DataHelper.GetParameter("AnsattNr",
                                                            fravaerBehandlingspunktCargo.AnsattNr)
                };

                if (t == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(t, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException ex)
            {
                // Failures are wrapped as CouldNotDeleteDataException, with the position id in the
                // message.
                throw new CouldNotDeleteDataException(
                    "Sletting av AnsattFravaerBehandlingspunkt feilet: Ansattnr=" + fravaerBehandlingspunktCargo.AnsattNr, ex);
            }
            Log.TraceExit();
        }


        /// <summary>
        ///     Hent alle fravaersjekkpunkter for en person på en arbeidsdato.
        ///     Setter IsNew = false, dersom funnet i DB
        /// </summary>
        public List<AnsattFravaerSjekkpunktCargo> ListAnsattFravaerSjekkpunkter(long ansattNr,
                                                                                DateTime dato, int fravaerskodeNr, ITransactionHelper t)
        {
            // The parameters are the key of one absence: position, start date and absence code.
            Log.TraceEntry(ansattNr, dato, fravaerskodeNr, t);
            List<AnsattFravaerSjekkpunktCargo> fravaerSjekkpunktTOListe
                = new List<AnsattFravaerSjekkpunktCargo>();

            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // fravaer_fra_dato must equal dato exactly. The result is therefore the checkpoints of
            // a single absence, found by the same three columns RedigerAnsattFravaerSjekkpunkt
            // uses to update.
            string sql = "SELECT * from AnsattFravaerSjekkpunkt WHERE ansatt_nr= " + DataHelper.GetParameterName("ansattNr") + " AND fravaer_fra_dato = " + DataHelper.GetParameterName("dato") + " AND fravaerskode_nr=" + DataHelper.GetParameterName("fravaerskodeNr");

            try
            {
                IDataParameter[] parameters = {
                                DataHelper.GetParameter("ansattNr",ansattNr),
                                DataHelper.GetParameter("dato",dato),
                                DataHelper.GetParameter("fravaerskodeNr",fravaerskodeNr)
                                              };

                if (t == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(t, CommandType.Text, sql, parameters);
                }

                // The wrapper is created once and reads the current row on each loop pass.
                AbsenceCheckpointReader absenceCheckpointReader = new AbsenceCheckpointReader(reader);

                while (reader.Read())
                {
                    // IsNew is set to false so that a later save of this item updates instead of
                    // inserting.
                    AnsattFravaerSjekkpunktCargo fravaerSjekkpunktTO = new AnsattFravaerSjekkpunktCargo(
                             absenceCheckpointReader.PositionId,
                             absenceCheckpointReader.AbsenceCodeId,
                             absenceCheckpointReader.AbsenceFromDate,
                             absenceCheckpointReader.CheckpointId,
                             absenceCheckpointReader.OccurredDate,
                             absenceCheckpointReader.Handled)
                    { IsNew = false };

                    fravaerSjekkpunktTOListe.Add(fravaerSjekkpunktTO);
                }
            }
            catch (DbException ex)
            {
                // Only DbException is wrapped. The message names the position but not the date or
                // code.
                throw new CouldNotFetchDataException("Feil oppsto under henting av fravaersjekkpunkter liste til ansatt med ansatt ID=" + ansattNr, ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(fravaerSjekkpunktTOListe);
            return fravaerSjekkpunktTOListe;
        }


        /// <summary>
        ///  Hent sjukefraværskoder for sjekkpunkt
        /// </summary>
        public List<SykeFravaerkodeSjekkpunktCargo> ListSykeFravaerkkodeSjekkpunkt(int sjekkpunktId, int fravaerskodeNr, ITransactionHelper t)
        {
            Log.TraceEntry(sjekkpunktId, fravaerskodeNr, t);
            List<SykeFravaerkodeSjekkpunktCargo> SykeFravaerkodeSjekkpunktTOListe
                = new List<SykeFravaerkodeSjekkpunktCargo>();

            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Both filters are equality tests, so the result holds only rows for this exact
            // checkpoint and code pair.
            string sql = "SELECT * FROM SykeFravaerkodeSjekkpunkt WHERE SjekkpunktId= " + DataHelper.GetParameterName("sjekkpunktId") + " AND fravaerskode_nr= " + DataHelper.GetParameterName("fravaerskodeNr");

            try
            {
                IDataParameter[] parameters = {
                                DataHelper.GetParameter("sjekkpunktId",sjekkpunktId),
                                DataHelper.GetParameter("fravaerskodeNr",fravaerskodeNr)
                                              };
                if (t == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(t, CommandType.Text, sql, parameters);
                }
                // The wrapper maps SjekkpunktId, FravaerskodeNr and AntallDager from the current
                // row on each pass.
                SykeFravaerkodeSjekkpunktReader sykeFravaerkodeSjekkpunktReader = new SykeFravaerkodeSjekkpunktReader(reader);
                while (reader.Read())
                {
                    SykeFravaerkodeSjekkpunktCargo sykeFravaerkodeSjekkpunktTO =
                        new SykeFravaerkodeSjekkpunktCargo(
                            sykeFravaerkodeSjekkpunktReader.SjekkpunktId,
                            sykeFravaerkodeSjekkpunktReader.FravaerskodeNr,
                            sykeFravaerkodeSjekkpunktReader.AntallDager);

                    SykeFravaerkodeSjekkpunktTOListe.Add(sykeFravaerkodeSjekkpunktTO);
                }
            }
            catch (DbException ex)
            {
                // The message names the checkpoint id but not the code that was queried.
                throw new CouldNotFetchDataException("Feil oppsto under henting av SykeFravaerkodeSjekkpunkt liste til  sjekkpunktID=" + sjekkpunktId, ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(SykeFravaerkodeSjekkpunktTOListe);
            return SykeFravaerkodeSjekkpunktTOListe;
        }

        /// <summary>
        /// Interessant bare metoden sjekker på dato, ingen tid. For behovet med gruppelederene og
        /// fraværsinnmelding via web.
        /// </summary>
        public List<AnsattFravaerSjekkpunktCargo> ListAlleAnsattFravaerSjekkpunkter(long ansattNr,
                                                        DateTime dato, ITransactionHelper t)
        {
            // The trace records position and date, the only two inputs to the query.
            Log.TraceEntry(ansattNr, dato, t);

            List<AnsattFravaerSjekkpunktCargo> fravaerSjekkpunktTOListeNy
                = new List<AnsattFravaerSjekkpunktCargo>();

            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // This uses a >= on the from-date only, with no code filter, so every checkpoint for
            // the position from that date on is returned.
            string sql = "SELECT * from AnsattFravaerSjekkpunkt WHERE ansatt_nr= " + DataHelper.GetParameterName("ansattNr") + " AND fravaer_fra_dato >= " + DataHelper.GetParameterName("dato");

            try
            {
                // Example: dato Jun 1 returns checkpoints of absences starting Jun 1, Jun 15 and
                // later, for every code. One starting May 31 is left out.
                IDataParameter[] parameters = {
                                DataHelper.GetParameter("ansattNr",ansattNr),
                                DataHelper.GetParameter("dato",dato)
                                              };
                if (t == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(t, CommandType.Text, sql, parameters);
                }

                // The wrapper is shared across rows, as in ListAnsattFravaerSjekkpunkter.
                AbsenceCheckpointReader absenceCheckpointReader = new AbsenceCheckpointReader(reader);

                while (reader.Read())
                {
                    // IsNew is not set here, unlike ListAnsattFravaerSjekkpunkter, so these items
                    // keep the constructor's IsNew value when saved.
                    AnsattFravaerSjekkpunktCargo fravaerSjekkpunktTO = new AnsattFravaerSjekkpunktCargo(
                                     absenceCheckpointReader.PositionId,
                                     absenceCheckpointReader.AbsenceCodeId,
                                     absenceCheckpointReader.AbsenceFromDate,
                                     absenceCheckpointReader.CheckpointId,
                                     absenceCheckpointReader.OccurredDate,
                                     absenceCheckpointReader.Handled);

                    fravaerSjekkpunktTOListeNy.Add(fravaerSjekkpunktTO);
                }
            }
            catch (DbException ex)
            {
                // This uses the same message as ListAnsattFravaerSjekkpunkter, so the text alone
                // does not tell the two apart.
                throw new CouldNotFetchDataException("Feil oppsto under henting av fravaersjekkpunkter liste til ansatt med ansatt ID=" + ansattNr, ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(fravaerSjekkpunktTOListeNy);
            return fravaerSjekkpunktTOListeNy;
        }

        /// <summary>
        /// Slett planlagt fravær for en ansatt innenfor perioden.
        /// </summary>
        public void SlettAnsattTidsDataPlanlagtFravaerByPosition(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // This deletes from planlagt_fravaer, not from fravaer.
            // SlettAnsattTidsDataFravaerByPosition below is the matching method for calculated
            // absence.
            Log.TraceEntry(ansattNr, fraDato, tilDato, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            // Only closed planned absences lying fully inside [fraDato, tilDato] are deleted.
            // Open-ended rows (null to-date) are kept.
            string sql = "DELETE FROM planlagt_fravaer WHERE ansatt_nr = " + DataHelper.GetParameterName("BigInt") + " AND planlagt_fravaer_fra_dato >= " + DataHelper.GetParameterName("fraDato") + " AND planlagt_fravaer_til_dato <= " + DataHelper.GetParameterName("tilDato") + " AND planlagt_fravaer_til_dato IS NOT NULL";

            try
            {
                // Example: fraDato Jun 1, tilDato Jun 30. Jun 5–Jun 10 is deleted. May 28–Jun 3
                // and Jun 25–Jul 2 stay, because each extends past a bound.
                IDataParameter[] parameters = 
                {
                                  DataHelper.GetParameter("BigInt", 
                                                            GeneralDbType.BigInt),
                                  DataHelper.GetParameter("fraDato", 
                                                            DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                                  DataHelper.GetParameter("tilDato", 
                                                            DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                };
                // The parameter is created with a placeholder value and then given the position
                // id, so the first array element must stay the position parameter.
                parameters[0].Value = ansattNr;

                // The statement returns no rows. The reader only serves to run the DELETE, and the
                // finally block closes it.
                if (transaction == null)
                {
                    // The DELETE runs through ExecuteReader, and the reader is closed in finally.
                    // Exceptions are not wrapped here.
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit();
        }

        public void SlettAnsattTidsDataPlanlagtFravaer(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // The same interval rule applies as in the by-position method, but with no ansatt_nr
            // filter, so the delete covers every position.
            Log.TraceEntry(fraDato, tilDato, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = 
            {
                                  DataHelper.GetParameter("fraDato", 
                                                            DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                                  DataHelper.GetParameter("tilDato", 
                                                            DataHelper.DateTime2dbDateTimeFormat(tilDato)),
            };

            // The same closed-interval rule applies, but for all positions at once.
            string sql = "DELETE FROM planlagt_fravaer WHERE planlagt_fravaer_fra_dato >= " + DataHelper.GetParameterName("fraDato") + " AND planlagt_fravaer_til_dato <= " + DataHelper.GetParameterName("tilDato") + " AND planlagt_fravaer_til_dato IS NOT NULL";

            // There is no try block, so database errors reach the caller unwrapped.
            if (transaction == null)
            {
                dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
            }
            else
            {
                dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Slett beregnet fravær for en ansatt innenfor perioden.
        /// </summary>
        public void SlettAnsattTidsDataFravaerByPosition(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // This is the calculated-absence counterpart of
            // SlettAnsattTidsDataPlanlagtFravaerByPosition, with the same parameter layout.
            Log.TraceEntry(ansattNr, fraDato, tilDato, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            // Only calculated absences lying fully inside the interval are deleted. A row with a
            // null to-date fails "<=" and is kept.
            string sql = "DELETE FROM fravaer WHERE ansatt_nr = " + DataHelper.GetParameterName("BigInt") + " AND fravaer_fra_dato >= " + DataHelper.GetParameterName("fraDato") + " AND fravaer_til_dato <= " + DataHelper.GetParameterName("tilDato");

            try
            {
                // Example: fraDato Jun 1, tilDato Jun 30. Jun 3–Jun 7 is removed. May 30–Jun 2
                // stays because it starts before fraDato.
                IDataParameter[] parameters = 
                {
                                  DataHelper.GetParameter("BigInt", 
                                                            GeneralDbType.BigInt),
                                  DataHelper.GetParameter("fraDato", 
                                                            DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                                  DataHelper.GetParameter("tilDato",
                                                            DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                                             };
                // The first parameter carries the position id, so keep it at index 0.
                parameters[0].Value = ansattNr;

                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
            }
            finally
            {
                // The null-conditional call closes the reader when one was opened and does nothing
                // when ExecuteReader threw.
                reader?.Close();
            }
            Log.TraceExit();
        }

        public void SlettAnsattTidsDataFravaer(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // There is no ansatt_nr filter, so this removes calculated absence for all positions
            // within the interval.
            Log.TraceEntry(fraDato, tilDato, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = 
            {
                                  DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                                  DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                                             };

            // This deletes for all positions and has no null to-date filter; rows with a null
            // to-date fail "<=" and stay.
            string sql = "DELETE FROM fravaer WHERE fravaer_fra_dato >= " + DataHelper.GetParameterName("fraDato") + " AND fravaer_til_dato <= " + DataHelper.GetParameterName("tilDato");

            // No wrapping of database errors is done here either.
            if (transaction == null)
            {
                dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
            }
            else
            {
                dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// The CheckIfAbsenceIn* methods share one shape: count the rows in one table that
        /// reference the code, and return true when the count is not zero. Each covers one table or
        /// column set.
        /// </summary>
        public bool CheckIfAbsenceInFravaer(int absenceNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(absenceNr, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            Int32 numRows;
            IDataParameter[] parameters = 
            {
                                  DataHelper.GetParameter("absenceNr", absenceNr),
                                             };

            // COUNT(*) always returns one row, so the scalar is never null and Convert.ToInt32
            // gets a number.
            string sql = "Select count(*) from fravaer where fravaerskode_nr=" + DataHelper.GetParameterName("absenceNr");

            if (transaction == null)
            {

                // ExecuteScalar returns an object, and Convert.ToInt32 turns it into an int
                // whether the provider returns it as int or as a wider integer type.
                numRows = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                numRows = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            // Any count above zero means the code is in use in this table.
            bool exist = numRows != 0;
            Log.TraceExit(exist);
            return exist;
        }

        public DateTime GetOldestDateForSickleaveWithoutAccumulatedDays(List<long> positionsList, List<int> absenceCodesList, ITransactionHelper transaction)
        {
            // Returns the earliest start of an absence for the given positions and codes that has
            // no accumulated sick days.
            Log.TraceEntry(positionsList, absenceCodesList, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // string.Join on the List<long> itself gives the same text as the ConvertAll form used
            // elsewhere, for example "3,8".
            string posList = string.Join(",", positionsList);
            string codeList = string.Join(",", absenceCodesList);
            // til_sykedag=0 marks absences with no accumulated sick days. The function returns an
            // empty DateTime when nothing matches. Empty lists produce "In()".
            string sql = string.Format("SELECT Min(fravaer_fra_dato) FROM fravaer WHERE ansatt_nr In({0}) AND fravaerskode_nr In({1}) AND til_sykedag=0", posList, codeList);
            // MIN over no rows returns NULL, which Null2EmptyDateTime turns into the empty
            // DateTime. Callers therefore test for that value rather than for null.
            DateTime fromDate = (transaction == null)
                                ? DataHelper.Null2EmptyDateTime(dh.ExecuteScalar(CommandType.Text, sql))
                                : DataHelper.Null2EmptyDateTime(dh.ExecuteScalar(transaction, CommandType.Text, sql));
            Log.TraceExit(fromDate);
            return fromDate;
        }

        public bool CheckIfAbsenceInStemplinger(int absenceNr, ITransactionHelper transaction)
        {
            // This checks the registrations table, where the code column is stemp_fravaerskode
            // rather than fravaerskode_nr.
            Log.TraceEntry(absenceNr, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            Int32 numRows;
            IDataParameter[] parameters = 
            {
                                  DataHelper.GetParameter("absenceNr", absenceNr),
                                             };

            // Any registration row with the code counts, whatever its date or position.
            string sql = "select count(*) from stemplinger where stemp_fravaerskode=" + DataHelper.GetParameterName("absenceNr");

            if (transaction == null)
            {

                numRows = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                numRows = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            // Example: a count of 3 gives true, and 0 gives false.
            bool exist = numRows != 0;
            Log.TraceExit(exist);
            return exist;
        }

        public bool CheckIfAbsenceInStempKorreksjon(int absenceNr, ITransactionHelper transaction)
        {
            // Both columns of the correction table are checked in one query.
            Log.TraceEntry(absenceNr, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            Int32 numRows;
            IDataParameter[] parameters = 
            {
                                  DataHelper.GetParameter("absenceNr", absenceNr),
                                  DataHelper.GetParameter("absenceNr1", absenceNr)
                                             };

            // This counts rows where the code appears in either the old or the new correction
            // field. The value is bound twice under two names because each placeholder needs its
            // own parameter.
            string sql = "select count(*) from stempling_korreksjon sk where sk.gm_stemp_fravaerskode=" + DataHelper.GetParameterName("absenceNr") + " or sk.ny_stemp_fravaerskode=" + DataHelper.GetParameterName("absenceNr1");

            if (transaction == null)
            {

                // A correction that has the code in both fields is one row and counts once.
                numRows = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                numRows = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            bool exist = numRows != 0;
            Log.TraceExit(exist);
            return exist;
        }

        public bool CheckIfAbsenceInPlanlagtFravaer(int absenceNr, ITransactionHelper transaction)
        {
            // This looks in planned absence. The other counters look in calculated absence and the
            // remaining tables.
            Log.TraceEntry(absenceNr, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            Int32 numRows;
            IDataParameter[] parameters = 
            {
                                  DataHelper.GetParameter("absenceNr", absenceNr),
                                             };

            // Every planned absence row with the code counts, whatever its dates.
            string sql = "Select count(*) from planlagt_fravaer where fravaerskode_nr=" + DataHelper.GetParameterName("absenceNr");

            if (transaction == null)
            {

                numRows = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                numRows = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            bool exist = numRows != 0;
            Log.TraceExit(exist);
            return exist;
        }

        public bool CheckIfCalculatedDayContainsAbsence(List<long> positionsList, DateTime date, ITransactionHelper transaction)
        {
            // The result tells whether any of the positions has absence in its daily result on one
            // date.
            Log.TraceEntry(positionsList, date, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Example: [5, 6] gives In(5,6). The check is true if either position has a matching
            // row.
            string posList = String.Join(",", positionsList);
            // Categories 1001–1999 with any positive daily, corrected, or day-based result mean
            // that the date holds absence for one of the positions.
            string sql = String.Format(@"SELECT Count(*) FROM daglig_resultat WHERE ansatt_nr In({0}) AND dato=" + DataHelper.GetParameterName("date") + @" AND kategori_nr BETWEEN 1001 AND 1999
                                AND (daglig_resultat_resultat>0 OR korrigert_resultat> 0 OR korrigert_resultat_dager> 0 OR daglig_resultat_dager> 0)", posList);
            // Example: a row on the date with kategori_nr 1042 and korrigert_resultat 2 counts. A
            // row with kategori_nr 2001, or with all four results at 0, does not.
            Int32 numRows;
            IDataParameter[] parameters = 
            {
                                  DataHelper.GetParameter("date", date)
                                             };

            if (transaction == null)
            {

                numRows = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                numRows = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            bool exist = numRows != 0;
            Log.TraceExit(exist);
            return exist;
        }

        public bool CheckIfAbsenceInFrvkodeFravsjekk(int absenceNr, ITransactionHelper transaction)
        {
            // This is the same counting pattern as the other checks, against frvkode_fravsjekk.
            Log.TraceEntry(absenceNr, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            Int32 numRows;
            IDataParameter[] parameters = 
            {
                                  DataHelper.GetParameter("absenceNr", absenceNr),
                                             };

            // Any row for the code makes the method return true.
            string sql = "Select count(*) from frvkode_fravsjekk where fravaerskode_nr=" + DataHelper.GetParameterName("absenceNr");

            if (transaction == null)
            {

                numRows = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                numRows = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            bool exist = numRows != 0;
            Log.TraceExit(exist);
            return exist;
        }

        public bool CheckIfAbsenceInLonnsgruppe(int absenceNr, ITransactionHelper transaction)
        {
            // The two parameters carry the same value, one for each column compared.
            Log.TraceEntry(absenceNr, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            Int32 numRows;
            IDataParameter[] parameters = 
            {
                                  DataHelper.GetParameter("absenceNr", absenceNr),
                                  DataHelper.GetParameter("absenceNr1", absenceNr)
                                             };

            // The code counts as in use if it appears as the holiday code or as the skoft code.
            string sql = "Select count(*) from lonnsgruppe where fravaerskode_nr_helligdag=" + DataHelper.GetParameterName("absenceNr") + " or fravaerskode_nr_skoft=" + DataHelper.GetParameterName("absenceNr1");

            // A wage group row counts once even when the code fills both columns.
            if (transaction == null)
            {

                numRows = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                numRows = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            bool exist = numRows != 0;
            Log.TraceExit(exist);
            return exist;
        }

        /// <summary>
        ///  Gets all the absence for all employees in a given list, for a given period.
        /// </summary>
        /// <param name="absenceCodes">List of filtering codes</param>
        public Dictionary<long, List<AbsenceCodeCargoSimpel>> ListHistoricalAbsenceAndSickLeaveAbsenceForPositionsInList(
            List<long> positionIds, List<int> absenceCodes, DateTimeInterval dates, ITransactionHelper transaction)
        {
            // Returns, per position, the calculated absence overlapping the interval, with the
            // code name and an all-day flag.
            Log.TraceEntry(positionIds, absenceCodes, dates, transaction);
            Dictionary<long, List<AbsenceCodeCargoSimpel>> absencePlannedOverviewPositionDictionary =
                new Dictionary<long, List<AbsenceCodeCargoSimpel>>();
            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // Starts empty so that, without codes, the {1} slot in the SQL adds nothing.
            var AbsenceCriteria = String.Empty;
            // A null or empty code list adds no code filter, so every absence code is returned.
            if (!absenceCodes.IsNullOrEmpty())
                AbsenceCriteria = " AND " + SQLHelper.ExpandInClause("fravaerskode.fravaerskode_nr IN({0})", absenceCodes);
            // Position ids are split into IN groups of 1000, and the result is wrapped in
            // parentheses in the WHERE.
            string positionsListCommaSeparatedEscaped = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionIds, 1000);


            // The LEFT JOIN keeps absence rows whose code has no row in fravaerskode, so
            // AbsenceCodeName can be null. IsAllDayAbsence is 1 only at exactly 100: a value of 50
            // or NULL gives 0.
            string sql = String.Format(@"
                            SELECT  fravaer.fravaerskode_nr AS AbsenceCodeNo, ansatt_nr AS EmployeeNo, fravaer_fra_dato AS FromDate,
                                    fravaer_til_dato AS ToDate, fravaerskode.fravaerskode_navn AS AbsenceCodeName,
                                    CASE WHEN fravaer.absence_percentage = 100 THEN 1 ELSE 0 END AS IsAllDayAbsence
                            FROM fravaer
                            LEFT JOIN fravaerskode
                            ON fravaer.fravaerskode_nr=fravaerskode.fravaerskode_nr
                                WHERE ({0})
                                    {1}
                                    AND (fravaer_fra_dato<=" + DataHelper.GetParameterName("End") + @"
                                    AND (fravaer_til_dato>=" + DataHelper.GetParameterName("Start") + @"
                                    OR fravaer_til_dato IS NULL))
                            ORDER BY fravaer_fra_dato", positionsListCommaSeparatedEscaped, AbsenceCriteria);


            try
            {
                // Example: Start Mar 1, End Mar 31. Feb 20–Mar 2 and Mar 30–open are returned. Feb
                // 1–Feb 28 and Apr 1–Apr 5 are not.
                IDataParameter[] parameters = {
                            DataHelper.GetParameter("End",DataHelper.DateTime2dbDateTimeFormat(dates.End)),
                            DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(dates.Start))
                                              };
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // The wrapper is created once, and reading it inside the loop gives the current
                // row's values.
                var absenceCargoSimpleWithDescriptionReader = new AbsenceCargoSimpleWithDescriptionReader(reader);
                while (reader.Read())
                {
                    AbsenceCodeCargoSimpel absencePlannedOverview = new AbsenceCodeCargoSimpel(
                                            absenceCargoSimpleWithDescriptionReader.EmployeeNo,
                                            absenceCargoSimpleWithDescriptionReader.AbsenceCodeNo,
                                            absenceCargoSimpleWithDescriptionReader.AbsenceCodeName,
                                            absenceCargoSimpleWithDescriptionReader.FromDate,
                                            absenceCargoSimpleWithDescriptionReader.ToDate,
                                            absenceCargoSimpleWithDescriptionReader.IsAllDayAbsence
                                                                                 );
                    // Entries are grouped per position in the order of from-date, so each list is
                    // sorted chronologically.
                    if (!absencePlannedOverviewPositionDictionary.ContainsKey(absenceCargoSimpleWithDescriptionReader.EmployeeNo))
                    {
                        // A position gets a key only when it has at least one row, so positions
                        // without absence are missing from the dictionary.
                        absencePlannedOverviewPositionDictionary.Add(absenceCargoSimpleWithDescriptionReader.EmployeeNo,
                                                                    new List<AbsenceCodeCargoSimpel>());
                    }
                    absencePlannedOverviewPositionDictionary[absenceCargoSimpleWithDescriptionReader.EmployeeNo].Add(absencePlannedOverview);
                }
            }
            catch (DbException ex)
            {
                // The database message is repeated in the outer message as well as kept as the
                // inner exception.
                throw new CouldNotFetchDataException("Could not fetch absence plan for positions in list, Feilmelding: " + ex.Message, ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(absencePlannedOverviewPositionDictionary);
            return absencePlannedOverviewPositionDictionary;
        }

        public BeregnetFravaerCargo GetLatestCalculatedSickAbsence(List<long> positionsList, DateTime initialStartDate, ITransactionHelper transaction)
        {
            // The arguments are traced before the SQL is built, so a null position list is logged
            // before it throws.
            Log.TraceEntry(positionsList, initialStartDate, transaction);
            BeregnetFravaerCargo beregnetFravaer = null;
            // The ids are inlined, and only initialStartDate is bound.
            string posList = String.Join(",", Array.ConvertAll(positionsList.ToArray(), Convert.ToString));
            // The subquery takes, per position, the latest from-date of an initial sick absence on
            // or before initialStartDate. The outer query returns the row with that from-date only
            // when til_sykedag is above 0. Only the first row read is returned, so with several
            // positions the result depends on row order.
            string sql = string.Format(@"SELECT fravaerskode_nr,ansatt_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,antall_dogn,sum_frav_minutter,
                                sum_frav_tid, frav_jobb_nr, fravaer_godkjent, fravaer_overfort, til_sykedag, fravaer_behandlet, absence_percentage,is_initial_sick_absence
                                FROM fravaer WHERE ansatt_nr In({0}) AND til_sykedag>0 AND fravaer_fra_dato=
                                (SELECT Max(fr.fravaer_fra_dato) FROM fravaer fr WHERE fr.ansatt_nr=fravaer.ansatt_nr AND fr.fravaer_fra_dato<=@initialStartDate AND fr.is_initial_sick_absence=1)", posList);

            // Example: position 7 has initial sick absences from Jan 5, with til_sykedag 3, and
            // from Feb 1, with til_sykedag 0. With initialStartDate Feb 10 the subquery picks Feb
            // 1, the outer til_sykedag>0 test rejects that row, and null is returned.
            IDataReader reader = null;
            try
            {
                // If no rows match, null is returned. Any failure, including errors outside the
                // database, is wrapped in CouldNotFetchDataException.
                IDataParameter[] parameters = { DataHelper.GetParameter("initialStartDate", initialStartDate) };
                IDataHelper dh = DataHelper.GetDataHelperObject();
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                // The outer query does not test is_initial_sick_absence. Any row of the position
                // with the chosen from-date and a positive til_sykedag can be the one read.
                if (reader.Read())
                {
                    var calculatedAbsenceReader = new CalculatedAbsenceReader(reader);
                    beregnetFravaer = new BeregnetFravaerCargo(
                        calculatedAbsenceReader.PositionId,
                        calculatedAbsenceReader.AbsenceCodeId,
                        calculatedAbsenceReader.AbsenceFromDate,
                        calculatedAbsenceReader.AbsenceToDate,
                        calculatedAbsenceReader.NumberOfCalendarDays,
                        calculatedAbsenceReader.NumberOfDaysCalculated,
                        calculatedAbsenceReader.NumberOfContinuousDays,
                        Convert.ToDouble(calculatedAbsenceReader.SumAbsenceMinutes),
                        calculatedAbsenceReader.SumAbsenceTime,
                        calculatedAbsenceReader.AbsenceJobId,
                        calculatedAbsenceReader.AbsenceApproved,
                        calculatedAbsenceReader.AbsenceTransferred,
                        calculatedAbsenceReader.SickDaysSoFar,
                        calculatedAbsenceReader.AbsenceHandled,
                        calculatedAbsenceReader.AbsencePercentage,
                        calculatedAbsenceReader.IsInitialSickAbsence);
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving latest calculated sick absence", e);
            }
            finally
            {
                if (reader != null)
                {
                    // Dispose is called on the reader in finally. This runs even when building the
                    // cargo threw and the exception is being wrapped.
                    reader.Dispose();
                }
            }
            Log.TraceExit(beregnetFravaer);
            return beregnetFravaer;
        }

        /// <summary>
        /// Returns the first sick absence registered for the positions.
        /// </summary>
        /// <param name="positionsList">The posisjon.</param>
        /// <param name="absenceCodesList">The fravaerskode.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>The fravaer.</returns>
        public BeregnetFravaerCargo GetFirstSickAbsence(List<long> positionsList, List<int> absenceCodesList, ITransactionHelper transaction)
        {
            // Returns the earliest sick absence row among all given positions and codes, or null.
            Log.TraceEntry(positionsList, absenceCodesList, transaction);
            BeregnetFravaerCargo beregnetFravaer = null;
            IDataReader reader = null;
            string posList = String.Join(",", Array.ConvertAll(positionsList.ToArray(), Convert.ToString));
            // Example: positions [1, 2], codes [5]. If position 1's first code-5 absence starts
            // Jan 3 and position 2's starts Jan 9, the subquery gives Jan 3, and only position 1's
            // row matches.
            string codeList = String.Join(",", Array.ConvertAll(absenceCodesList.ToArray(), Convert.ToString));
            // The position and code lists are each inserted twice, once in the outer query and
            // once in the subquery. The query returns the row or rows with the earliest from-date,
            // and only the first row read is returned.
            string sql = string.Format(@"SELECT fravaerskode_nr,ansatt_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,antall_dogn,sum_frav_minutter,sum_frav_tid,
                                frav_jobb_nr,fravaer_godkjent,fravaer_overfort,til_sykedag,fravaer_behandlet,absence_percentage,is_initial_sick_absence
                                FROM fravaer WHERE ansatt_nr In({0}) AND fravaerskode_nr In({1}) AND fravaer_fra_dato =
                                    (SELECT Min(fravaer_fra_dato) FROM fravaer WHERE ansatt_nr In({0}) AND fravaerskode_nr In({1}))", posList, codeList);
            try
            {
                // The data helper is fetched inside the try, so even a failure to obtain it is
                // wrapped below.
                IDataHelper dh = DataHelper.GetDataHelperObject();

                // The using block disposes the reader even when building the cargo throws. No
                // parameters are bound because the statement holds only inlined ids.
                using (reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql))
                {
                    // With two rows sharing the earliest date, which one is read depends on the
                    // database's row order.
                    if (reader.Read())
                    {
                        var calculatedAbsenceReader = new CalculatedAbsenceReader(reader);

                        beregnetFravaer = new BeregnetFravaerCargo(
                            calculatedAbsenceReader.PositionId,
                            calculatedAbsenceReader.AbsenceCodeId,
                            calculatedAbsenceReader.AbsenceFromDate,
                            calculatedAbsenceReader.AbsenceToDate,
                            calculatedAbsenceReader.NumberOfCalendarDays,
                            calculatedAbsenceReader.NumberOfDaysCalculated,
                            calculatedAbsenceReader.NumberOfContinuousDays,
                            Convert.ToDouble(calculatedAbsenceReader.SumAbsenceMinutes),
                            calculatedAbsenceReader.SumAbsenceTime,
                            calculatedAbsenceReader.AbsenceJobId,
                            calculatedAbsenceReader.AbsenceApproved,
                            calculatedAbsenceReader.AbsenceTransferred,
                            calculatedAbsenceReader.SickDaysSoFar,
                            calculatedAbsenceReader.AbsenceHandled,
                            calculatedAbsenceReader.AbsencePercentage,
                            calculatedAbsenceReader.IsInitialSickAbsence);
                    }
                }
            }
            catch (Exception e)
            {
                // This message text is shared with GetLatestCalculatedSickAbsence, so the inner
                // exception is what tells the two apart.
                throw new CouldNotFetchDataException("Error while retreiving latest calculated sick absence", e);
            }
            Log.TraceExit(beregnetFravaer);
            return beregnetFravaer;
        }

        public DateTime GetSickAbsenceThatIncludesDate(List<long> positionsList, List<int> vacationCodesList, DateTime absenceStartDate, ITransactionHelper transaction)
        {
            // absenceStartDate is not traced, so the log shows only the lists for this call.
            Log.TraceEntry(positionsList, vacationCodesList, transaction);
            string posList = String.Join(",", Array.ConvertAll(positionsList.ToArray(), Convert.ToString));
            string codeList = String.Join(",", Array.ConvertAll(vacationCodesList.ToArray(), Convert.ToString));
            // Despite the method name, this reads the start date of an ansatt_avvik period
            // containing the date, filtered by the given codes. With several matches the scalar is
            // the first row's value. With none, it returns an empty DateTime.
            string sql = string.Format(@"SELECT avvik_fradato FROM ansatt_avvik WHERE ansatt_nr In({0}) AND " + DataHelper.GetParameterName("absenceStartDate") + @" BETWEEN avvik_fradato AND avvik_tildato AND avviks_nr In({1})", posList, codeList);
            try
            {
                // The date is converted with DateTime2dbDateTimeFormat before binding, as in the
                // other interval queries.
                IDataParameter[] parameters = { DataHelper.GetParameter("absenceStartDate", DataHelper.DateTime2dbDateTimeFormat(absenceStartDate)) };
                IDataHelper dh = DataHelper.GetDataHelperObject();
                // Example: a period Mar 1–Mar 20 and the date Mar 10 give Mar 1. With no covering
                // period, NULL becomes the empty DateTime.
                var returnDate = (transaction == null)
                                    ? DataHelper.Null2EmptyDateTime(dh.ExecuteScalar(CommandType.Text, sql, parameters))
                                    : DataHelper.Null2EmptyDateTime(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
                Log.TraceExit(returnDate);
                return returnDate;
            }
            catch (Exception e)
            {
                // Every failure here, including a failed date conversion of the scalar, is wrapped
                // with this message.
                throw new CouldNotFetchDataException("Error while retreiving date for Active SickLeave incidents ", e);
            }
        }

        public DateTime GetPlannedAbsenceThatIncludesDate(List<long> positionsList, List<int> vacationCodesList, DateTime absenceStartDate, ITransactionHelper transaction)
        {
            // The structure is the same as GetSickAbsenceThatIncludesDate, but it reads
            // planlagt_fravaer and its fravaerskode_nr column.
            Log.TraceEntry(positionsList, vacationCodesList, transaction);
            string posList = String.Join(",", Array.ConvertAll(positionsList.ToArray(), Convert.ToString));
            string codeList = String.Join(",", Array.ConvertAll(vacationCodesList.ToArray(), Convert.ToString));
            // This returns the start of a planned absence covering the date, or an empty DateTime
            // when there is none.
            string sql = string.Format(@"SELECT planlagt_fravaer_fra_dato FROM planlagt_fravaer WHERE ansatt_nr In({0}) AND " + DataHelper.GetParameterName("absenceStartDate") + @" BETWEEN planlagt_fravaer_fra_dato AND planlagt_fravaer_til_dato AND fravaerskode_nr In({1})", posList, codeList);
            // A planned absence with a NULL to-date fails BETWEEN, so open-ended planned absence
            // never counts as covering the date.
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("absenceStartDate", DataHelper.DateTime2dbDateTimeFormat(absenceStartDate)) };
                IDataHelper dh = DataHelper.GetDataHelperObject();
                var returnDate = (transaction == null)
                                    ? DataHelper.Null2EmptyDateTime(dh.ExecuteScalar(CommandType.Text, sql, parameters))
                                    : DataHelper.Null2EmptyDateTime(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
                Log.TraceExit(returnDate);
                return returnDate;
            }
            catch (Exception e)
            {
                // This shares the exact message of GetSickAbsenceThatIncludesDate, so the inner
                // exception shows which query failed.
                throw new CouldNotFetchDataException("Error while retreiving date for Active SickLeave incidents ", e);
            }
        }

        public DateTime FindFirstDayNotAbsenceCalculated(List<long> positionsList, ITransactionHelper transaction)
        {
            // Used together with SetAbsenceCalculatedForPositions, this reads the lowest date
            // still flagged for the positions.
            Log.TraceEntry(positionsList, transaction);
            string posList = string.Join(",", positionsList);
            // This returns the earliest date flagged for absence recalculation (berfra=1), or an
            // empty DateTime when no date is flagged.
            string sql = string.Format(@"SELECT Min(dato) FROM ansatt_dato WHERE ansatt_nr In({0}) AND ansatt_dato_berfra=1", posList);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Example: flags on Mar 3 and Mar 9 give Mar 3. With no flag, MIN yields NULL and the
            // empty DateTime is returned.
            DateTime returnDate = DataHelper.Null2EmptyDateTime(transaction == null ? dh.ExecuteScalar(CommandType.Text, sql) : dh.ExecuteScalar(transaction, CommandType.Text, sql));
            Log.TraceExit(returnDate);
            return returnDate;
        }

        public void SetAbsenceCalculatedForPositions(List<long> positionsList, DateTime fromDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, fromDate, transaction);
            // Example: flags on Mar 3 and Mar 9, with fromDate Mar 5, clear only Mar 9.
            // FindFirstDayNotAbsenceCalculated then still returns Mar 3.
            string posList = string.Join(",", positionsList);
            // The recalculation flag is cleared for every date from fromDate onward.
            string sql = string.Format(@"UPDATE ansatt_dato SET ansatt_dato_berfra=0 WHERE ansatt_nr In({0}) AND dato>=" + DataHelper.GetParameterName("fromDate"), posList);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Only fromDate is bound. The position ids are part of the SQL text.
            IDataParameter[] parameters = {
                            DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate))
                                          };
            // There is no try block, so a failed update reaches the caller as a raw database
            // exception.
            if (transaction == null)
            {
                dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
            }
            else
            {
                dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            Log.TraceExit();
        }

        public void AddHistoricalSelfdeclaredAbsence(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            // Adds one self-declared sick date for an employee. There is no duplicate check, so
            // the same date can be stored twice unless the table forbids it.
            Log.TraceEntry(employeeId, date, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = {
                            DataHelper.GetParameter("employeeId",employeeId),
                            DataHelper.GetParameter("date",date)
                                          };
            // Both columns are listed, so the two placeholders fill employee_id and then
            // self_declared_sick_date.
            string sql = "INSERT INTO self_declared_sick_history (employee_id, self_declared_sick_date) VALUES (" + DataHelper.GetParameterName("employeeId") + ", " + DataHelper.GetParameterName("date") + ")";

            // Without a transaction the row is written on its own. With one, it commits or rolls
            // back with the caller's work.
            if (transaction == null)
            {
                dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
            }
            else
            {
                dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            Log.TraceExit();
        }

        public List<SelfDeclaredSickHistoryCargo> ListHistoricalSelfdeclaredAbsencesForEmployees(List<int> employeeIdList, ITransactionHelper transaction)
        {
            // Returns all stored self-declared sick dates for the given employees, with no date
            // filter.
            Log.TraceEntry(employeeIdList, transaction);
            List<SelfDeclaredSickHistoryCargo> selfDeclaredSickHistoryList = new List<SelfDeclaredSickHistoryCargo>();
            // Employee ids are split into IN groups by the helper. The statement binds no
            // parameters.
            string employeeIdSql = SQLHelper.ExpandInClause("employee_id IN({0})", employeeIdList);
            // The expanded clause is wrapped in parentheses, so a clause split into several IN
            // groups stays one condition.
            string sql = string.Format(@"SELECT self_declared_sick_date, employee_id FROM self_declared_sick_history WHERE ({0})", employeeIdSql);
            try
            {
                IDataHelper dh = DataHelper.GetDataHelperObject();

                // The using block disposes the reader when the loop ends or throws, so no finally
                // block is needed here.
                using (IDataReader reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql))
                {
                    while (reader.Read())
                    {
                        // A new wrapper is created per row. This works because it only reads the
                        // current row.
                        var selfDeclaredSickHistoryReader = new SelfDeclaredSickHistoryReader(reader);
                        SelfDeclaredSickHistoryCargo selfDeclaredSickHistoryCargo = new SelfDeclaredSickHistoryCargo(
                                                                              selfDeclaredSickHistoryReader.EmployeeId,
                                                                              selfDeclaredSickHistoryReader.SelfDeclaredSickDate);
                        selfDeclaredSickHistoryList.Add(selfDeclaredSickHistoryCargo);
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception is caught and wrapped, so callers see CouldNotFetchDataException
                // even for non-database errors.
                throw new CouldNotFetchDataException("Error while retreiving historical self declared sickleaves", e);
            }
            Log.TraceExit(selfDeclaredSickHistoryList);
            return selfDeclaredSickHistoryList;
        }

        public List<DagligResultatStemplingsCargo> ListHistoricalAbsence(AnsattNrListe ansatte, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // Returns daily-result absence rows for the employees in the period, leaving out days
            // already backed by a matching registration.
            Log.TraceEntry(ansatte, fromDate, toDate, transaction);
            List<DagligResultatStemplingsCargo> dagligResultatStemplingsCargoList = new List<DagligResultatStemplingsCargo>();
            // The NOT EXISTS drops a daily result when a registration of one of the four given
            // types exists on the same day and employee and its absence code plus 1000 equals the
            // category. Categories 1000–1999 therefore map to absence code = category − 1000; for
            // example, category 1042 matches stemp_fravaerskode 42.
            string sql =
                String.Format(@"
        select d.ansatt_nr, d.dato AS dato_regnes_som ,d.dato AS tid ,d.dato AS stempDato,null as stempling_type , d.korrigert_resultat ,
            d.kategori_nr stemp_fravaerskode from daglig_resultat d where (d.kategori_nr > 999 and d.kategori_nr < 2000) and
            d.korrigert_resultat != 0 and d.jobb_nr = 0 and d.ansatt_nr in {0} and d.dato >= " + DataHelper.GetParameterName("fromDate") + " and d.dato <= " + DataHelper.GetParameterName("toDate") + " and not exists(" +
                @"select * from  stemplinger si  where si.stempling_type in(" + DataHelper.GetParameterName("REGTYPE_INN") + ", " + DataHelper.GetParameterName("REGTYPE_UT") + ", " + DataHelper.GetParameterName("REGTYPE_FRAVAER_INN") + ", " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT") + ") and si.dato_regnes_som = d.dato    and si.ansatt_nr = d.ansatt_nr " +
                @"and si.stemp_fravaerskode+1000 = d.kategori_nr " +
                @") order by ansatt_nr,dato_regnes_som", ansatte.GetStringToSql());
            // The employee list is inserted right after "in" with no parentheses of its own, so
            // GetStringToSql must return text that already has them.
            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            try
            {
                // The four registration types are bound as parameters, not inlined. The names must
                // match the four placeholders in the NOT EXISTS subquery.
                IDataParameter[] parameters = {
                                DataHelper.GetParameter("fromDate",fromDate),
                                DataHelper.GetParameter("toDate",toDate),
                                DataHelper.GetParameter("REGTYPE_INN","B1"),
                                DataHelper.GetParameter("REGTYPE_UT","B2"),
                                DataHelper.GetParameter("REGTYPE_FRAVAER_INN","B4"),
                                DataHelper.GetParameter("REGTYPE_FRAVAER_UT","B5")
                                              };
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                // The wrapper reads the columns by the aliases chosen in the SELECT, so renaming
                // an alias means changing the wrapper too.
                DailyResultsRegistrationReader dailyResultsRegistrationReader = new DailyResultsRegistrationReader(reader);
                while (reader.Read())
                {
                    DagligResultatStemplingsCargo dagligResultatStemplingsCargo =
                        new DagligResultatStemplingsCargo(
                            dailyResultsRegistrationReader.EmployeeId,
                            dailyResultsRegistrationReader.Date,
                            dailyResultsRegistrationReader.Time,
                            dailyResultsRegistrationReader.DateRegistration,
                            dailyResultsRegistrationReader.RegistrationType,
                            dailyResultsRegistrationReader.AbsenceResult,
                            dailyResultsRegistrationReader.AbsenceCode);
                    dagligResultatStemplingsCargoList.Add(dagligResultatStemplingsCargo);
                }
            }
            catch (DbException ex)
            {
                // The database message is appended to the text, and the exception is also given a
                // resource name before it is thrown.
                CouldNotFetchDataException exc = new CouldNotFetchDataException("Error getting Historical absence" + ex.Message, ex);
                exc.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw exc;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(dagligResultatStemplingsCargoList);
            return dagligResultatStemplingsCargoList;
        }

        public List<DagligResultatStemplingsCargo> ListHistoricalAbsenceAllStemplingsTyper(AnsattNrListe ansatte, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // This is the same daily-result part as ListHistoricalAbsence, plus every registration
            // in the period, with no NOT EXISTS filter.
            Log.TraceEntry(ansatte, fromDate, toDate, transaction);
            List<DagligResultatStemplingsCargo> dagligResultatStemplingsCargoList = new List<DagligResultatStemplingsCargo>();
            // Two separate IN clauses are built because each branch of the union filters on a
            // different alias (d and s). Each is split into groups of 1000 ids.
            string logicDay = SQLHelper.ExpandInClause("d.ansatt_nr IN({0})", ansatte.AnsattNrList, 1000);
            // Both clauses come from the same id list, so each branch of the union covers the same
            // employees.
            string inCriteria = SQLHelper.ExpandInClause("s.ansatt_nr IN({0})", ansatte.AnsattNrList, 1000);
            // The UNION joins daily results in categories 1000–1999 with all registrations in the
            // interval. The two branches must keep the same column count and order, because the
            // reader reads both by the first branch's aliases.
            string sql = String.Format(
                @"select d.ansatt_nr, d.dato AS dato_regnes_som, d.dato AS tid, d.dato AS stempDato, null as stempling_type, d.korrigert_resultat, d.kategori_nr as stemp_fravaerskode from daglig_resultat d where (d.kategori_nr > 999 and d.kategori_nr < 2000) and d.korrigert_resultat != 0 and d.jobb_nr = 0 and ({0}) and d.dato >= " + DataHelper.GetParameterName("fromDate") + " and d.dato <= " + DataHelper.GetParameterName("toDate") + " union select s.ansatt_nr, s.dato AS dato_regnes_som, s.tid, s.dato AS stempDato, s.stempling_type, null as korrigert_resultat, s.stemp_fravaerskode from stemplinger s where s.dato_regnes_som >= " + DataHelper.GetParameterName("fromDate1") + " and s.dato_regnes_som <= " + DataHelper.GetParameterName("toDate1") + " and ({1}) order by ansatt_nr,dato_regnes_som", logicDay, inCriteria);
            // UNION removes identical rows. The stemplinger branch filters on s.dato_regnes_som
            // but returns s.dato under that alias, and ORDER BY sorts the combined result by the
            // returned value.
            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            try
            {
                // The date parameters appear twice under separate names because each union branch
                // references its own pair in the SQL text.
                IDataParameter[] parameters = {
                                DataHelper.GetParameter("fromDate",fromDate),
                                DataHelper.GetParameter("toDate",toDate),
                                DataHelper.GetParameter("fromDate1",fromDate),
                                DataHelper.GetParameter("toDate1",toDate)
                                              };
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                // In daily-result rows the registration type is null, and in registration rows
                // korrigert_resultat is null, so the wrapper must accept nulls in both columns.
                DailyResultsRegistrationReader dailyResultsRegistrationReader = new DailyResultsRegistrationReader(reader);
                while (reader.Read())
                {
                    DagligResultatStemplingsCargo dagligResultatStemplingsCargo =
                        new DagligResultatStemplingsCargo(
                            dailyResultsRegistrationReader.EmployeeId,
                            dailyResultsRegistrationReader.Date,
                            dailyResultsRegistrationReader.Time,
                            dailyResultsRegistrationReader.DateRegistration,
                            dailyResultsRegistrationReader.RegistrationType,
                            dailyResultsRegistrationReader.AbsenceResult,
                            dailyResultsRegistrationReader.AbsenceCode);
                    dagligResultatStemplingsCargoList.Add(dagligResultatStemplingsCargo);
                }
            }
            catch (DbException ex)
            {
                // The error handling matches ListHistoricalAbsence, with the same text and
                // resource name, so the inner exception tells the two apart.
                CouldNotFetchDataException exc = new CouldNotFetchDataException("Error getting Historical absence" + ex.Message, ex);
                exc.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw exc;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(dagligResultatStemplingsCargoList);
            return dagligResultatStemplingsCargoList;
        }

        // Dapper overloads

        [LogAttribute]
        public void DeleteHistoricalSelfDeclaredAbsences(int employeeId, ITransactionHelper transaction)
        {
            // This removes all self-declared sick history for the employee, not a single date.
            var sql = @"DELETE FROM self_declared_sick_history WHERE employee_id=" + DataHelper.GetParameterName("employeeId");

            // Dapper binds the anonymous object's employeeId property by name, so it must match
            // the name given to GetParameterName.
            DapperHelper.Execute(sql, new { employeeId }, transaction);
        }

        /// <summary>
        ///     Henter fravær som dekker spesifikk dato.
        /// </summary>
        [LogAttribute]
        public static List<BeregnetFravaerCargo> GetCalculatedAbsenceThatCoversSpecificDate(List<long> positionsIdList, List<int> absenceCodesList, DateTime date, ITransactionHelper t)
        {
            // Both IN parts come from one helper, which is disposed only after the query has run,
            // as the note below requires.
            using (SqlInPartHelper sqlInPartHelper = new SqlInPartHelper(t, 200, 1000))
            {
                var positionInPart = sqlInPartHelper.GetInPart(positionsIdList, "ansatt_nr");
                var absenceCodeInPart = sqlInPartHelper.GetInPart(absenceCodesList, "fravaerskode_nr");

                // This returns absences for the given positions and codes whose closed period
                // contains the date. Open-ended rows are not returned. Dapper maps columns by name
                // onto the cargo.
                const string sql =
                @"SELECT ansatt_nr,fravaerskode_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,
            antall_dogn,sum_frav_minutter,sum_frav_tid,frav_jobb_nr,fravaer_godkjent,fravaer_overfort,til_sykedag,
            fravaer_behandlet,absence_percentage, is_initial_sick_absence FROM fravaer 
            WHERE ({0}) AND ({1}) AND @date BETWEEN fravaer_fra_dato AND fravaer_til_dato ORDER BY fravaer_fra_dato";

                // The query must run before the helper is disposed, because the IN parts depend on
                // it.
                return DapperHelper.Query<BeregnetFravaerCargo>(string.Format(sql, positionInPart, absenceCodeInPart), new { date }, t).AsList();
            }
        }

        /// <summary>
        /// Returns the initial sick absence with the latest from-date among those ending on or
        /// before the date. Example: date Apr 30, with initial absences Mar 1–Mar 10 and Apr 5–Apr
        /// 12, gives Apr 5–Apr 12. One running Apr 25–May 3 is not a candidate, and open-ended rows
        /// fail the "&lt;=" test.
        /// </summary>
        [LogAttribute]
        public static BeregnetFravaerCargo GetPreviosCalculatedAbsenceBasedOnSpecificDate(List<long> positionsIdList, List<int> absenceCodesList, DateTime date, ITransactionHelper t)
        {
            using (SqlInPartHelper sqlInPartHelper = new SqlInPartHelper(t, 200, 1000))
            {
                // The position and code conditions are each wrapped in parentheses in the SQL, so
                // a split IN part cannot bind wrongly with the ANDs around it.
                var positionInPart = sqlInPartHelper.GetInPart(positionsIdList, "ansatt_nr");
                var absenceCodeInPart = sqlInPartHelper.GetInPart(absenceCodesList, "fravaerskode_nr");
                // This takes the initial sick absence with the latest from-date among those ended
                // on or before the date. TOP 1 returns at most one row, and null is returned when
                // there is no match.
                const string sql =
                @"SELECT TOP 1 ansatt_nr,fravaerskode_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,
                    antall_dogn,sum_frav_minutter,sum_frav_tid,frav_jobb_nr,fravaer_godkjent,fravaer_overfort,til_sykedag,
                    fravaer_behandlet,absence_percentage,is_initial_sick_absence FROM fravaer
                    WHERE ({0}) AND ({1}) AND fravaer_til_dato <= @date AND is_initial_sick_absence = 1 ORDER BY fravaer_fra_dato DESC";

                // With TOP 1 the query returns at most one row, so QuerySingleOrDefault gets zero
                // rows, giving null, or exactly one.
                return DapperHelper.QuerySingleOrDefault<BeregnetFravaerCargo>(string.Format(sql, positionInPart, absenceCodeInPart), new { date }, t);
            }
        }
    }
}
