/*
 * Reads time registrations (stemplinger) and per-day data (ansatt_dato, ansatt_dato_jobb) for
 * positions, as sets of position ids, per-position dictionaries or a single ordered
 * RegistreringsListe. The two id-set queries run through DapperHelper and hand the id list to a
 * SqlInPartHelper join part. The id-set queries differ in whether positions with no day rows in
 * the interval count as matches. The remaining methods build SQL text whose optional filters are
 * placed into {n} slots with String.Format, run it through an IDataHelper reader (inside the
 * transaction when one is given), and wrap each row in a reader object to build a cargo. Each
 * reader-based method closes its reader in a finally block, so a failure mid-read does not leave
 * it open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using System.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess {
    /// <summary>
    /// Datatilgangsklasse for registreringer med SQL mot database
    /// for registreringstabellene.
    /// </summary>
    public partial class RegistreringSqlDB : AbstractDataAccess {

        /// <summary>
        /// Returns the requested position ids whose ansatt_dato rows in fromDate..toDate all have
        /// ansatt_dato_berkode 1 and ansatt_dato_berfra 0, and also every requested id with no row
        /// at all in the interval.
        /// </summary>
        public HashSet<long> ListPositionIdsWhereAllDatesInIntervalAreCalculatedAndDontRequireAbsenceCalculation(
                List<long> positionIdsToUse,
                DateTime fromDate,
                DateTime toDate,
                ITransactionHelper transaction) {
            // The helper is disposed at the end of the using block. While it lives, it supplies
            // the join text that restricts the query to the given ids, instead of an inline IN
            // list.
            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 100, nameof(ListPositionIdsWhereAllDatesInIntervalAreCalculatedAndDontRequireAbsenceCalculation))) {
                // An empty joinPart is chosen for a null or empty list; otherwise the helper's
                // join on ansatt_nr is placed after RIGHT below, so every id on the helper's side
                // is kept even without a matching day row.
                var joinPart = positionIdsToUse.IsNullOrEmpty() ? "" : sqlInPartHelper.GetJoinPart(positionIdsToUse, "ansatt_nr");
                // The date filter in the subquery keeps the right join from matching rows outside
                // the interval. The outer OR dato is null keeps ids that matched nothing. For
                // example, id 5 with three rows all coded 1/0 gives COUNT 3 = SUM 3 and is
                // returned. If one of its rows has berfra 1, SUM is 2 and id 5 is dropped. An id
                // with no rows has a null ansatt_nr and is returned through the first HAVING
                // branch.
                return new HashSet<long>(
                    DapperHelper.Query<long>($@"
                SELECT {SqlInPartHelper.TempTableColumnName}
                FROM ( SELECT * FROM trc.ansatt_dato WHERE dato BETWEEN {DataHelper.GetParameterName("fromDate")} AND {DataHelper.GetParameterName("toDate")} ) ansatt_dato
                RIGHT {joinPart}
                WHERE ( dato BETWEEN {DataHelper.GetParameterName("fromDate")} AND {DataHelper.GetParameterName("toDate")} ) OR dato is null
                GROUP BY {SqlInPartHelper.TempTableColumnName}, ansatt_nr
                HAVING ansatt_nr is null OR COUNT(*) = SUM(
                    CASE
                    WHEN ansatt_dato_berkode = 1
                        AND ansatt_dato_berfra = 0
                    THEN 1
                    ELSE 0
                    END
                )", new {
                        fromDate,
                        toDate,
                        toDate2 = toDate
                    }, transaction
                    )
                );
            }
        }

        /// <summary>
        /// Returns the positions from positionIdsToUse that have ansatt_dato rows in fromDate..toDate
        /// and whose every such row is calculated (ansatt_dato_berkode = DagBeregnet). A position with
        /// no rows in the interval is not returned, and an empty list gives an empty set.
        /// </summary>
        public HashSet<long> ListPositionIdsWhereAllDatesInIntervalAreCalculated(
                List<long> positionIdsToUse,
                DateTime fromDate,
                DateTime toDate,
                ITransactionHelper transaction) {
            // Returns before the helper is created, so no join text is built and no query runs for
            // a missing or empty list.
            if (positionIdsToUse.IsNullOrEmpty()) {
                return new HashSet<long>();
            }

            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 100, nameof(ListPositionIdsWhereAllDatesInIntervalAreCalculated))) {
                // The join part follows FROM trc.ansatt_dato directly, so it acts as a plain join
                // that drops day rows for positions outside the list.
                var joinPart = sqlInPartHelper.GetJoinPart(positionIdsToUse, "ansatt_nr");
                // The HAVING clause compares all rows in the interval with the calculated ones.
                // For example, a position with 4 rows of which 3 have the DagBeregnet code gives 4
                // ≠ 3 and is left out. A position with no rows forms no group and cannot appear.
                return new HashSet<long>(
                    DapperHelper.Query<long>($@"
                SELECT ansatt_nr
                FROM trc.ansatt_dato
                {joinPart}
                WHERE dato BETWEEN {DataHelper.GetParameterName("fromDate")} AND {DataHelper.GetParameterName("toDate")}
                GROUP BY ansatt_nr
                HAVING COUNT(*) = SUM(
                    CASE
                    WHEN ansatt_dato_berkode = {DataHelper.GetParameterName("calculated")}
                    THEN 1
                    ELSE 0
                    END
                )", new {
                        fromDate,
                        toDate,
                        calculated = (int)BeregningVerdierEnum.DagBeregnet
                    }, transaction
                    )
                );
            }
        }

        //CPD-OFF
        public Dictionary<long, List<AnsattDatoJobbCargo>> ListAnsattDatoJobbForPositionsInInterval(
                            List<long> positions,
                            DateTime fromDate,
                            DateTime toDate,
                            List<long> jobNrs,
                            ITransactionHelper transaction) {



            Log.TraceEntry(new object[] {
                                positions,
                                fromDate,
                                toDate,
                                jobNrs,
                                transaction
                            }
                           );
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // The {0} and {1} slots receive the position and job filters below. Only the two dates
            // are bound as parameters, and any other brace in this text would break String.Format.
            var query = @"SELECT * FROM ansatt_dato_jobb WHERE dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                            " AND " + DataHelper.GetParameterName("toDate") +
                            "" +
                            " {0} {1}";



            // There is no catch here, so a database error propagates unwrapped, unlike the
            // single-position methods that convert DbException.
            try {
                var ansattDatoJobbList = new Dictionary<long, List<AnsattDatoJobbCargo>>();


                string positionClause = "";

                // A null or empty positions list adds no filter, so rows for every position in the
                // interval are read.
                if (!positions.IsNullOrEmpty()) {
                    // ExpandInClause fills the IN list from the ids themselves. Its result is
                    // wrapped in AND (...) so it can follow the date condition directly.
                    string expression = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positions);
                    positionClause = "AND (" + expression + ")";
                }



                string jobNrClause = "";
                // Job numbers are filtered the same way. With both lists empty, the query returns
                // every ansatt_dato_jobb row in the date range.
                if (!jobNrs.IsNullOrEmpty()) {
                    string expression = SQLHelper.ExpandInClause("jobb_nr IN ({0})", jobNrs);
                    jobNrClause = "AND (" + expression + ")";
                }

                string replace = String.Format(query, positionClause, jobNrClause);

                // The dates are converted with DateTime2dbDateTimeFormat before binding, whereas
                // the stemplinger methods bind DateTime values directly.
                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                        DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                    };





                // Runs inside the caller's transaction when one is given, so rows written earlier
                // in that transaction are visible; otherwise the helper runs it without one.
                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, replace, parameters) : helper.ExecuteReader(transaction, CommandType.Text, replace, parameters);

                while (reader.Read()) {
                    var ansattDatoJobbReader = new AnsattDatoJobbReader(reader);

                    var ansattDatoJobb = new AnsattDatoJobbCargo(ansattDatoJobbReader.AnsattNr, ansattDatoJobbReader.Dato, ansattDatoJobbReader.JobbNr, ansattDatoJobbReader.Avsluttet, ansattDatoJobbReader.Godkjent, ansattDatoJobbReader.JobbKommerFra);

                    // Groups rows by AnsattNr, creating a list the first time a position appears.
                    // Positions without rows get no key, and the query has no ORDER BY, so list
                    // order is the order the reader returns.
                    if (!ansattDatoJobbList.ContainsKey(ansattDatoJobbReader.AnsattNr)) {
                        ansattDatoJobbList.Add(ansattDatoJobbReader.AnsattNr, new List<AnsattDatoJobbCargo>());
                    }
                    ansattDatoJobbList[ansattDatoJobbReader.AnsattNr].Add(ansattDatoJobb);

                }
                Log.TraceExit(ansattDatoJobbList);
                return ansattDatoJobbList;
            } finally {
                if (reader != null)
                    reader.Close();
            }

        }

        /// <summary>
        /// Returns one position's registrations with stemp_dato_tid strictly after fromDate,
        /// ordered by stemp_dato_tid. A registration exactly at fromDate is excluded.
        /// </summary>
        public RegistreringsListe ListRegistreringerFraDato(
            long positionId,
            DateTime fromDate,
            ITransactionHelper transaction) {
            Log.TraceEntry(new object[] {
                positionId,
                fromDate,
                transaction
            }
            );
            var registreringsListe = new RegistreringsListe();
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();
            var query = @"SELECT * from stemplinger WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND stemp_dato_tid > " + DataHelper.GetParameterName("fromDate") + " ORDER By stemp_dato_tid";
            try {
                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("fromDate", fromDate)
                    };
                //CPD-OFF
                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, query, parameters) : helper.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // Keys in the returned list start at 1 and follow the ORDER BY, so key 1 is the
                // earliest registration after fromDate.
                var ord = 1;
                while (reader.Read()) {
                    var r = new RegistreringReader(reader);
                    var cargo = new RegistreringCargo(r.Sekvensnummer, r.AnsattNr, r.Dato, r.Tid,
                                                      r.StempVersjon,
                                                      r.Flagg, r.StemplingErrorKode, r.BpaMode, r.StemplingType,
                                                      r.BpaCi, r.BrukerId,
                                                      r.Opprettet, r.StempKode, r.StempPfelt1, r.StempPfelt2,
                                                      r.StempPfelt3,
                                                      r.StempPfelt4, r.StempPfelt5, r.StempSkiftNr, r.StempDelNr,
                                                      r.StempDelAntall,
                                                      r.StempAntall, r.StempVrak, r.Terminal, r.StempFravaerskode,
                                                      r.StempOtKode,
                                                      r.StempReturDato, r.StempReturTid, r.KjaerneTid, r.StempletDato,
                                                      r.StempTidRegnesSom, r.StempJobbNr, r.AlarmIdentifikasjon,
                                                      r.StempDatoRegnesSom, r.StempKstedNr,
                                                      r.StempDatoTid, r.DatoRegnesSom, r.StemplingBegrunnelse);
                    registreringsListe.Add(ord++, cargo);
                }
            } catch (System.Data.Common.DbException dbException) {
                // Only DbException is wrapped, with the position id in the message; any other
                // exception passes through unchanged and TraceExit is not reached.
                throw new CouldNotFetchDataException("Hent registreringsliste feilet: Ansattnr=" + positionId.ToString(), dbException);
            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }
            Log.TraceExit(registreringsListe);
            return registreringsListe;
        }
        //CPD-ON

        public RegistreringsListe ListRegistreringerTilDato(
            long positionId,
            DateTime toDate,
            ITransactionHelper transaction) {
            // Counterpart of ListRegistreringerFraDato that returns registrations with
            // stemp_dato_tid strictly before toDate, ordered by stemp_dato_tid with keys from 1.
            Log.TraceEntry(new object[] {
                positionId,
                toDate,
                transaction
            }
            );
            var registreringsListe = new RegistreringsListe();
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // The comparison is strict, so a registration stamped exactly at toDate is not
            // returned.
            var query = @"SELECT * from stemplinger WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND stemp_dato_tid < " + DataHelper.GetParameterName("toDate") + " ORDER By stemp_dato_tid";
            try {
                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("toDate", toDate)
                    };
                //CPD-OFF
                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, query, parameters) : helper.ExecuteReader(transaction, CommandType.Text, query, parameters);

                var ord = 1;
                while (reader.Read()) {
                    var r = new RegistreringReader(reader);
                    var cargo = new RegistreringCargo(r.Sekvensnummer, r.AnsattNr, r.Dato, r.Tid,
                                                      r.StempVersjon,
                                                      r.Flagg, r.StemplingErrorKode, r.BpaMode, r.StemplingType,
                                                      r.BpaCi, r.BrukerId,
                                                      r.Opprettet, r.StempKode, r.StempPfelt1, r.StempPfelt2,
                                                      r.StempPfelt3,
                                                      r.StempPfelt4, r.StempPfelt5, r.StempSkiftNr, r.StempDelNr,
                                                      r.StempDelAntall,
                                                      r.StempAntall, r.StempVrak, r.Terminal, r.StempFravaerskode,
                                                      r.StempOtKode,
                                                      r.StempReturDato, r.StempReturTid, r.KjaerneTid, r.StempletDato,
                                                      r.StempTidRegnesSom, r.StempJobbNr, r.AlarmIdentifikasjon,
                                                      r.StempDatoRegnesSom, r.StempKstedNr,
                                                      r.StempDatoTid, r.DatoRegnesSom, r.StemplingBegrunnelse);
                    registreringsListe.Add(ord++, cargo);
                }
            } catch (System.Data.Common.DbException dbException) {
                throw new CouldNotFetchDataException("Hent registreringsliste feilet: Ansattnr=" + positionId.ToString(), dbException);
            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }
            Log.TraceExit(registreringsListe);
            return registreringsListe;
        }
        //CPD-ON

        //CPD-OFF
        public RegistreringsListe ListRegistreringerFraOgMedDatoTilOgMedDato(
                    long positionId,
                    DateTime fraOgMedDato,
                    DateTime tilOgMedDato,
                    ITransactionHelper transaction) {


            Log.TraceEntry(new object[] {
                                positionId,
                                fraOgMedDato,tilOgMedDato,
                                transaction
                            }
                           );
            var registreringsListe = new RegistreringsListe();
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // Filters on the dato column, inclusive at both ends, but sorts by stemp_dato_tid.
            // With fraOgMedDato equal to tilOgMedDato, the result is the registrations for that
            // single dato.
            var query = @"SELECT * from stemplinger WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND dato >= " + DataHelper.GetParameterName("fraOgMedDato") + " AND dato <= " + DataHelper.GetParameterName("tilOgMedDato") + " ORDER By stemp_dato_tid";
            try {
                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("fraOgMedDato", fraOgMedDato),
                        DataHelper.GetParameter("tilOgMedDato", tilOgMedDato)
                    };
                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, query, parameters) : helper.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // Ordinal keys start at 1, matching the other single-position list methods.
                var ord = 1;
                while (reader.Read()) {
                    var r = new RegistreringReader(reader);
                    var cargo = new RegistreringCargo(r.Sekvensnummer, r.AnsattNr, r.Dato, r.Tid,
                                                      r.StempVersjon,
                                                      r.Flagg, r.StemplingErrorKode, r.BpaMode, r.StemplingType,
                                                      r.BpaCi, r.BrukerId,
                                                      r.Opprettet, r.StempKode, r.StempPfelt1, r.StempPfelt2,
                                                      r.StempPfelt3,
                                                      r.StempPfelt4, r.StempPfelt5, r.StempSkiftNr, r.StempDelNr,
                                                      r.StempDelAntall,
                                                      r.StempAntall, r.StempVrak, r.Terminal, r.StempFravaerskode,
                                                      r.StempOtKode,
                                                      r.StempReturDato, r.StempReturTid, r.KjaerneTid, r.StempletDato,
                                                      r.StempTidRegnesSom, r.StempJobbNr, r.AlarmIdentifikasjon,
                                                      r.StempDatoRegnesSom, r.StempKstedNr,
                                                      r.StempDatoTid, r.DatoRegnesSom, r.StemplingBegrunnelse);
                    registreringsListe.Add(ord++, cargo);
                }
            } catch (System.Data.Common.DbException dbException) {
                throw new CouldNotFetchDataException("Hent registreringsliste feilet: Ansattnr=" + positionId.ToString(), dbException);
            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }
            Log.TraceExit(registreringsListe);
            return registreringsListe;

        }
        //CPD-ON

        /// <summary>
        /// Gets a list of all registrations with matching pfield values within a datetime interval, grouped by position.
        /// </summary>
        //CPD-OFF
        public Dictionary<long, RegistreringsListe> ListRegistrationsWithMatchingPfieldsInIntervalByStempDatoTid(
            string[] pfield1List,
            string[] pfield2List,
            string[] pfield3List,
            string[] pfield4List,
            string[] pfield5List,
            DateTime fromDateTime,
            DateTime toDateTime,
            ITransactionHelper transaction) {
            // Returns registrations for all positions whose stemp_pfelt values match the given
            // arrays, grouped by position. The time window is widened by one day on each side
            // before querying.
            Log.TraceEntry(new object[] {
                pfield1List,
                pfield2List,
                pfield3List,
                pfield4List,
                pfield5List,
                fromDateTime,
                toDateTime,
                transaction
            });
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();

            QueryWithParameters queryWithParameters;

            // The window sent to the database is one day wider than requested on each side. For
            // example, 08:00 on one day to 16:00 the next becomes 08:00 the day before to 16:00
            // the day after. These two parameters must stay first because the pfield parameters
            // are appended after them.
            var parameters = new List<IDataParameter>() {
                DataHelper.GetParameter("0", fromDateTime.AddDays(-1)),
                DataHelper.GetParameter("1", toDateTime.AddDays(1))
            };

            var pfield1Expr = String.Empty;
            var pfield2Expr = String.Empty;
            var pfield3Expr = String.Empty;
            var pfield4Expr = String.Empty;
            var pfield5Expr = String.Empty;

            // The five {n} slots take one optional AND clause per pfield, in pfelt1..pfelt5 order,
            // matching the string.Format call below.
            var query = @"
        SELECT * FROM stemplinger
            WHERE stemp_dato_tid BETWEEN " + DataHelper.GetParameterName("0") + " AND " + DataHelper.GetParameterName("1") + @" {0} {1} {2} {3} {4}
        ORDER BY stemp_dato_tid";
            try {
                var dict = new Dictionary<long, RegistreringsListe>();


                // A null array adds no filter for that field. Each non-null array adds its own IN
                // clause, and all given fields must match together.
                if (pfield1List != null) {
                    queryWithParameters = SQLHelper.ExpandInClauseAndParameterList(" stemp_pfelt1 IN({0})", pfield1List);

                    pfield1Expr = "AND (" + queryWithParameters.Query + ") ";

                    // The parameters generated for the IN list are appended to the shared list, so
                    // the SQL placeholders and bound values grow together.
                    parameters.AddRange(queryWithParameters.Parameters);
                }
                if (pfield2List != null) {
                    queryWithParameters = SQLHelper.ExpandInClauseAndParameterList(" stemp_pfelt2 IN({0})", pfield2List);

                    pfield2Expr = "AND (" + queryWithParameters.Query + ") ";

                    parameters.AddRange(queryWithParameters.Parameters);
                }
                if (pfield3List != null) {
                    queryWithParameters = SQLHelper.ExpandInClauseAndParameterList(" stemp_pfelt3 IN({0})", pfield3List);

                    pfield3Expr = "AND (" + queryWithParameters.Query + ") ";

                    parameters.AddRange(queryWithParameters.Parameters);
                }
                if (pfield4List != null) {
                    queryWithParameters = SQLHelper.ExpandInClauseAndParameterList(" stemp_pfelt4 IN({0})", pfield4List);

                    pfield4Expr = "AND (" + queryWithParameters.Query + ") ";

                    parameters.AddRange(queryWithParameters.Parameters);
                }
                if (pfield5List != null) {
                    queryWithParameters = SQLHelper.ExpandInClauseAndParameterList(" stemp_pfelt5 IN({0})", pfield5List);

                    pfield5Expr = "AND (" + queryWithParameters.Query + ") ";

                    parameters.AddRange(queryWithParameters.Parameters);
                }


                string replace = string.Format(query, pfield1Expr, pfield2Expr, pfield3Expr, pfield4Expr, pfield5Expr);



                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, replace, parameters.ToArray()) : helper.ExecuteReader(transaction, CommandType.Text, replace, parameters.ToArray());

                while (reader.Read()) {
                    var r = new RegistreringReader(reader);

                    var cargo = new RegistreringCargo(r.Sekvensnummer, r.AnsattNr, r.Dato, r.Tid, r.StempVersjon, r.Flagg, r.StemplingErrorKode, r.BpaMode, r.StemplingType, r.BpaCi, r.BrukerId, r.Opprettet, r.StempKode, r.StempPfelt1, r.StempPfelt2, r.StempPfelt3, r.StempPfelt4, r.StempPfelt5, r.StempSkiftNr, r.StempDelNr, r.StempDelAntall, r.StempAntall, r.StempVrak, r.Terminal, r.StempFravaerskode, r.StempOtKode, r.StempReturDato, r.StempReturTid, r.KjaerneTid, r.StempletDato, r.StempTidRegnesSom, r.StempJobbNr, r.AlarmIdentifikasjon, r.StempDatoRegnesSom, r.StempKstedNr, r.StempDatoTid, r.DatoRegnesSom, r.StemplingBegrunnelse);
                    // Each position gets its own list on first sight. Keys within a position start
                    // at 0, since the current Count is taken before adding. The other methods
                    // start their keys at 1.
                    if (!dict.ContainsKey(cargo.PositionId))
                        dict.Add(cargo.PositionId, new RegistreringsListe());

                    var ord = dict.First(x => x.Key == cargo.PositionId).Value.Count;



                    dict.First(x => x.Key == cargo.PositionId).Value.Add(ord, cargo);
                }
                Log.TraceExit(dict);
                return dict;
            } catch (Exception e) {
                // The failure is logged and rethrown as is, without conversion to
                // CouldNotFetchDataException.
                Log.TraceCatch("Failure listing registrations for positions in interval by stempdatotidand date", e);
                throw;
            } finally {
                if (reader != null)
                    reader.Close();
            }
        }
        //CPD-ON

        //CPD-OFF
        public Dictionary<long, RegistreringsListe> ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(
                           List<long> positionList,
                           DateTime fromDateTime,
                           DateTime toDateTime,
                           ITransactionHelper transaction,
                           bool useStempDatoTid = true,
                           bool useOriginalParameters = false) {
            // Reads registrations for the listed positions, filtered on dato and optionally on
            // stemp_dato_tid, grouped by position with keys from 0.
            Log.TraceEntry(new object[] {
                positionList,
                fromDateTime,
                toDateTime,
                transaction,
                useStempDatoTid,
                useOriginalParameters
            });
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();


            // {0} takes the position IN list and {1} the optional stemp_dato_tid condition; the
            // dato window always applies.
            var query = @"
        SELECT * FROM stemplinger
            WHERE ({0}) {1} AND dato BETWEEN " + DataHelper.GetParameterName("useOriginalParameters") + " AND " + DataHelper.GetParameterName("useOriginalParameters1") + @"
        ORDER BY stemp_dato_tid";
            try {
                var dict = new Dictionary<long, RegistreringsListe>();

                // Unless useOriginalParameters is set, the dato window is one day wider on each
                // side. For example, a request covering one day checks dato across three days.
                IDataParameter[] datesparams = new[] {
                    DataHelper.GetParameter("useOriginalParameters", useOriginalParameters ?  fromDateTime : fromDateTime.AddDays(-1)), DataHelper.GetParameter("useOriginalParameters1", useOriginalParameters ?  toDateTime : toDateTime.AddDays(1))
                };



                // Position ids are written into the SQL text. The list is expanded without a null
                // or empty check, unlike ListAnsattDatoJobbForPositionsInInterval.
                string posClause = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionList);
                // With useStempDatoTid, registrations must also fall inside the exact requested
                // interval by stemp_dato_tid. The widened dato window then only allows rows whose
                // dato is up to a day outside the interval, as long as their timestamp lies inside
                // it.
                string sameInterval = useStempDatoTid ? " AND stemp_dato_tid BETWEEN " + DataHelper.GetParameterName("fromDateTime") + " AND " + DataHelper.GetParameterName("toDateTime") : "";

                string replace = string.Format(query, posClause, sameInterval);

                // The parameter array is replaced because the extra condition refers to
                // fromDateTime and toDateTime, which the first array does not bind. Both dato
                // parameters are repeated so they are still bound.
                if (useStempDatoTid) {
                    datesparams = new[] {
                        DataHelper.GetParameter("fromDateTime", fromDateTime), DataHelper.GetParameter("toDateTime", toDateTime),
                      DataHelper.GetParameter("useOriginalParameters", useOriginalParameters ?  fromDateTime : fromDateTime.AddDays(-1)), DataHelper.GetParameter("useOriginalParameters1", useOriginalParameters ?  toDateTime : toDateTime.AddDays(1))
                    };
                }


                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, replace, datesparams) : helper.ExecuteReader(transaction, CommandType.Text, replace, datesparams);

                while (reader.Read()) {
                    var r = new RegistreringReader(reader);

                    var cargo = new RegistreringCargo(r.Sekvensnummer, r.AnsattNr, r.Dato, r.Tid, r.StempVersjon, r.Flagg, r.StemplingErrorKode, r.BpaMode, r.StemplingType, r.BpaCi, r.BrukerId, r.Opprettet, r.StempKode, r.StempPfelt1, r.StempPfelt2, r.StempPfelt3, r.StempPfelt4, r.StempPfelt5, r.StempSkiftNr, r.StempDelNr, r.StempDelAntall, r.StempAntall, r.StempVrak, r.Terminal, r.StempFravaerskode, r.StempOtKode, r.StempReturDato, r.StempReturTid, r.KjaerneTid, r.StempletDato, r.StempTidRegnesSom, r.StempJobbNr, r.AlarmIdentifikasjon, r.StempDatoRegnesSom, r.StempKstedNr, r.StempDatoTid, r.DatoRegnesSom, r.StemplingBegrunnelse);
                    if (!dict.ContainsKey(cargo.PositionId)) {
                        dict.Add(cargo.PositionId, new RegistreringsListe());
                    }

                    // Appending with the list's current Count as key gives consecutive keys 0, 1,
                    // 2 in stemp_dato_tid order for each position.
                    var registreringliste = dict[cargo.PositionId];
                    registreringliste.Add(registreringliste.Count, cargo);


                }
                Log.TraceExit(dict);
                return dict;
            } catch (Exception e) {
                Log.TraceCatch("Failure listing registrations for positions in interval by stempdatotidand date", e);
                throw;
            } finally {
                if (reader != null)
                    reader.Close();
            }
        }
        //CPD-ON

        //CPD-OFF
        /// <summary>
        /// Brukes til dogn-utvidelse. tar med dag før og dag etter i datospennet, igjen for å finne ferier og slikt. registrerer sikkert av natta på tirsdag. de 6-7 siste timene på mandag må høre til mandag, de tre siste timene
        /// man if å høre til søndag, tre første timen på tirsdag må også inn her, for å finne slutt/start på ferie.
        /// </summary>
        public RegistreringsListe ListRegistreringerMedDognUtvidelse(
            long positionId,
            DateTime date,
            DateTime startDatoTid,
            DateTime endDatoTid,
            ITransactionHelper transaction) {
            // The date argument is not passed to the trace entry, although it filters the query
            // below.
            Log.TraceEntry(new object[] {
                positionId,
                startDatoTid,
                endDatoTid,
                transaction
            }
            );
            var registreringsListe = new RegistreringsListe();
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // Both time bounds are inclusive, and dato must equal the given date as well.
            // Registrations inside the time window but recorded under another dato are therefore
            // left out.
            var query = @"SELECT * from stemplinger
            WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND stemp_dato_tid >= " + DataHelper.GetParameterName("startDatoTid") + " AND stemp_dato_tid <= " + DataHelper.GetParameterName("endDatoTid") + " AND dato = " + DataHelper.GetParameterName("date") + @"
            ORDER By stemp_dato_tid";
            try {
                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("startDatoTid", startDatoTid),
                        DataHelper.GetParameter("endDatoTid", endDatoTid),
                        DataHelper.GetParameter("date", date)
                    };
                //CPD-OFF
                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, query, parameters) : helper.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // Keys start at 1 in stemp_dato_tid order, as in the other single-position list
                // methods.
                var ord = 1;
                while (reader.Read()) {
                    var r = new RegistreringReader(reader);
                    var cargo = new RegistreringCargo(r.Sekvensnummer, r.AnsattNr, r.Dato, r.Tid,
                                                      r.StempVersjon,
                                                      r.Flagg, r.StemplingErrorKode, r.BpaMode, r.StemplingType,
                                                      r.BpaCi, r.BrukerId,
                                                      r.Opprettet, r.StempKode, r.StempPfelt1, r.StempPfelt2,
                                                      r.StempPfelt3,
                                                      r.StempPfelt4, r.StempPfelt5, r.StempSkiftNr, r.StempDelNr,
                                                      r.StempDelAntall,
                                                      r.StempAntall, r.StempVrak, r.Terminal, r.StempFravaerskode,
                                                      r.StempOtKode,
                                                      r.StempReturDato, r.StempReturTid, r.KjaerneTid, r.StempletDato,
                                                      r.StempTidRegnesSom, r.StempJobbNr, r.AlarmIdentifikasjon,
                                                      r.StempDatoRegnesSom, r.StempKstedNr,
                                                      r.StempDatoTid, r.DatoRegnesSom, r.StemplingBegrunnelse);
                    registreringsListe.Add(ord++, cargo);
                }
            } catch (System.Data.Common.DbException dbException) {
                throw new CouldNotFetchDataException("Hent registreringsliste feilet: Ansattnr=" + positionId.ToString(), dbException);
            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }
            Log.TraceExit(registreringsListe);
            return registreringsListe;
        }
    }
}
//CPD-ON
