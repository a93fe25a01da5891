/*
 * Stores and reads rows of stempling_korreksjon, answers read-only questions about neighbouring
 * rows in stemplinger, and builds a merged list of reason texts drawn from four tables. Each
 * public method builds SQL text whose placeholders come from DataHelper.GetParameterName and a
 * parameter set with matching names. It runs the query through an IDataHelper, either on the
 * helper's own connection or inside the caller's ITransactionHelper, and maps rows into cargo
 * objects while a finally block closes the reader. LagreKorreksjon is the single write entry and
 * routes to NyKorreksjon or RedigerKorreksjon by the cargo's IsNew flag. Apart from the static
 * trace logger, no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Registrering;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Data access for stempling_korreksjon, plus read-only lookups in stemplinger. Every public
    /// method accepts a null transaction to run outside a transaction.
    /// </summary>
    public class KorreksjonSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Static and shared by all instances. Most methods log their arguments on entry and their
        /// result on exit through it. The two single-exclusion wrapper methods log nothing
        /// themselves and rely on the overloads they call.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(KorreksjonSqlDB));

        /// <summary>
        /// Holds no state of its own. Each method fetches a helper from
        /// DataHelper.GetDataHelperObject when it is called, so an instance carries nothing from
        /// one call to the next.
        /// </summary>
        public KorreksjonSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Lagrer/Oppdaterer inforamsjonen knyttet til en korreksjon i databasen.
        /// Retunrerer sekvensnummer-et for den lagde korreksjonen
        /// </summary>
        /// <param name="cargo">Cargo med data som skal lagres i databasen</param>
        /// <param name="transaction">Transaksjonsobjektet som denne metoden skal benytte. null om oppdateringen ikke er del av en transaksjon</param>
        /// <returns>Returnerer sekvennummer for korreksjonen som ble lagret</returns>
        public long LagreKorreksjon(KorreksjonCargo cargo, ITransactionHelper transaction)
        {
            // A null cargo is logged and then fails at the IsNew check below, before any SQL is
            // built. The transaction is not opened or committed here; it is passed unchanged to
            // whichever save method runs.
            Log.TraceEntry(new object[] { cargo, transaction });
            long sekvensNummer;

            // IsNew decides between INSERT and UPDATE. An update returns the cargo's existing
            // sequence number, while an insert returns the one read back after the insert.
            if (cargo.IsNew)
            {
                //Ny korreksjon lagres til databasen
                sekvensNummer = NyKorreksjon(cargo, transaction);
            }
            else
            {
                // Eksisterende korreksjon oppdateres
                sekvensNummer = RedigerKorreksjon(cargo, transaction);
            }
            // Both branches assign sekvensNummer. The value logged and returned is the new key
            // after an insert, or the cargo's own key after an update, and either one can be
            // passed to HentKorreksjon to load the row again.
            Log.TraceExit(sekvensNummer);
            return sekvensNummer;
        }

        /// <summary>
        /// Henter opp alle korreksjoner for en gitt periode og gitt ansatt
        /// </summary>
        /// <param name="positionId">Ansattnr som registreringene hentes for</param>
        /// <param name="date">Datoen det skal hentes korreksjoner for</param>
        /// <param name="transaction">Transaksjonsobjektet som denne metoden skal benytte. null om oppdateringen ikke er del av en transaksjon</param>
        /// <returns>Returnerer alle korreksjonene knyttet til den angitte ansatte den angitte dat</returns>
        public List<KorreksjonCargo> GetKorreksjons(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // The entry trace records the employee number, date and transaction as given. Rows are
            // matched by equality on both korr_ansatt_nr and korr_dato, and the full DateTime
            // passed in is the value compared against korr_dato.
            Log.TraceEntry(new object[] { positionId, date, transaction });

            // The list is created before any query runs and returned as is. No match therefore
            // gives an empty list rather than null, and the only other outcome is an exception.
            List<KorreksjonCargo> korreksjonCargoList = new List<KorreksjonCargo>();

            // Declared outside both try blocks so the second block's finally can close it. It
            // stays null only when execution threw, and in that case the method has already left
            // through one of the catch clauses.
            IDataReader reader = null;

            // Obtained before the first try, so an exception from GetDataHelperObject itself
            // reaches the caller unwrapped, not as CouldNotFetchDataException.
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // Only corrections with a non-null aarsak are returned. Corrections without a reason
            // are left out of the list.
            string sqlCommandText = "SELECT * from stempling_korreksjon WHERE korr_ansatt_nr= " + DataHelper.GetParameterName("positionId") + " and korr_dato=" + DataHelper.GetParameterName("date") + " and aarsak is not null";
            // This first try covers only parameter building and execution. Row mapping happens in
            // the second try, which has no catch clauses, so an exception during mapping reaches
            // the caller with its own type after the finally has closed the reader.
            try
            {
                // These names must match the names given to GetParameterName in the SQL text. A
                // placeholder with no entry of the same name is left without a value when the
                // command runs.
                IDataParameter[] parameters = new IDataParameter[]
                                             {
                                                 DataHelper.GetParameter("positionId", positionId),
                                                 DataHelper.GetParameter("date", date)
                                             };

                // A null transaction runs the query on the helper's own connection. Otherwise it
                // runs inside the caller's transaction and sees its uncommitted rows.
                if (transaction == null)
                {
                    reader = helper.ExecuteReader(CommandType.Text, sqlCommandText, parameters);
                }
                else
                {
                    reader = helper.ExecuteReader(transaction, CommandType.Text, sqlCommandText, parameters);
                }
            }
            catch (DbException ex)
            {
                // The original exception is kept as the inner exception, so the database error
                // travels with the wrapper. The message puts the employee number after ID=, so
                // positionId 4711 gives ID=4711.
                throw new CouldNotFetchDataException("Feil oppsto under henting av en korreksjon med ID=" + positionId, ex);
            }
            catch (Exception ex)
            {
                // Any other exception thrown while building parameters or executing, including one
                // raised inside the helper, is wrapped in the same type with the same message.
                // Callers therefore see CouldNotFetchDataException for every execution failure in
                // this method.
                throw new CouldNotFetchDataException("Feil oppsto under henting av en korreksjon med ID=" + positionId, ex);
            }

            // The reader is closed in finally so the connection is released even when row mapping
            // throws.
            try
            {
                // Read returns false once the rows are used up. With no matching rows the body
                // never runs, and the empty list created above is returned.
                while (reader.Read())
                {
                    // A new KorreksjonReader wraps the current row on each pass. All its
                    // properties are read straight into the cargo constructor below, before the
                    // next Read moves the underlying reader on to another row.
                    KorreksjonReader korreksjonReader = new KorreksjonReader(reader);
                    // The arguments are positional: identity and key fields first, then the gm_
                    // values, then the ny_ values, then the creation time and aarsak.
                    // HentKorreksjon passes the same list in the same order, so a change to the
                    // KorreksjonCargo constructor has to be made in both places.
                    korreksjonCargoList.Add(new KorreksjonCargo(
                                            korreksjonReader.Sekvensnummer,
                                            korreksjonReader.BrukerId,
                                            korreksjonReader.ForrigeSekvensnummer,
                                            korreksjonReader.KorreksjonsType,
                                            korreksjonReader.AnsattNr,
                                            korreksjonReader.KorreksjonsDato,
                                            korreksjonReader.GmTid,
                                            korreksjonReader.GmStemplingType,
                                            korreksjonReader.GmStempKode,
                                            korreksjonReader.GmStempFravaerskode,
                                            korreksjonReader.GmStempOtKode,
                                            korreksjonReader.GmStempJobbNr,
                                            korreksjonReader.GmStempPfelt1,
                                            korreksjonReader.GmStempPfelt2,
                                            korreksjonReader.GmStempPfelt3,
                                            korreksjonReader.GmStempPfelt4,
                                            korreksjonReader.GmStempPfelt5,
                                            korreksjonReader.GmStempAntall,
                                            korreksjonReader.GmStempVrak,
                                            korreksjonReader.GmStempSkiftNr,
                                            korreksjonReader.GmStempReturDato,
                                            korreksjonReader.GmStempReturTid,
                                            korreksjonReader.GmVarTillegg,
                                            korreksjonReader.GmVarTilleggAntall,
                                            korreksjonReader.NyTid,
                                            korreksjonReader.NyStemplingType,
                                            korreksjonReader.NyStempKode,
                                            korreksjonReader.NyStempFravaerskode,
                                            korreksjonReader.NyStempOtKode,
                                            korreksjonReader.NyStempJobbNr,
                                            korreksjonReader.NyStempPfelt1,
                                            korreksjonReader.NyStempPfelt2,
                                            korreksjonReader.NyStempPfelt3,
                                            korreksjonReader.NyStempPfelt4,
                                            korreksjonReader.NyStempPfelt5,
                                            korreksjonReader.NyStempAntall,
                                            korreksjonReader.NyStempVrak,
                                            korreksjonReader.NyStempSkiftNr,
                                            korreksjonReader.NyStempReturDato,
                                            korreksjonReader.NyStempReturTid,
                                            korreksjonReader.NyVarTillegg,
                                            korreksjonReader.NyVarTilleggAntall,
                                            korreksjonReader.KorreksjonOpprettet,
                                            korreksjonReader.Aarsak)
                   );
                }
            }
            finally
            {
                // Runs whether the loop finished or a constructor call threw partway through. The
                // null check keeps Close from being called when ExecuteReader supplied no reader.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // The list is logged whole, including when it is empty.
            Log.TraceExit(korreksjonCargoList);
            return korreksjonCargoList;
        }

        /// <summary>
        /// Henter en korreksjon fra databasen
        /// </summary>
        /// <param name="sekvensnummer">Løpenr knyttet til korreksjonen</param>
        /// <param name="transaction">Transaksjonsobjektet som denne metoden skal benytte. null om oppdateringen ikke er del av en transaksjon</param>
        /// <returns>Korreksjon-et som matcher søkekriterie</returns>
        public KorreksjonCargo HentKorreksjon(long sekvensnummer, ITransactionHelper transaction)
        {
            // Looks up one row by korr_sekvensnummer. That is the key NyKorreksjon reads back
            // through SCOPE_IDENTITY() and the key RedigerKorreksjon uses in its WHERE clause.
            Log.TraceEntry(new object[] { sekvensnummer, transaction });

            // Left unassigned until a row is mapped. An empty result throws inside the try, so
            // every path that reaches the return below has assigned it.
            KorreksjonCargo korreksjonCargo;

            IDataReader reader = null;

            // As in GetKorreksjons, the helper is fetched outside the try, so a failure to obtain
            // it is not wrapped.
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // Unlike GetKorreksjons, this query has no aarsak filter. A row without a reason is
            // still returned when it is asked for by its sequence number.
            string sqlCommandText = "SELECT * from stempling_korreksjon WHERE korr_sekvensnummer= " + DataHelper.GetParameterName("sekvensnummer");
            try
            {
                // A single parameter, named to match the only placeholder in the WHERE clause.
                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("sekvensnummer", sekvensnummer) };

                if (transaction == null)
                {
                    reader = helper.ExecuteReader(CommandType.Text, sqlCommandText, parameters);
                }
                else
                {
                    reader = helper.ExecuteReader(transaction, CommandType.Text, sqlCommandText, parameters);
                }
            }
            catch (DbException ex)
            {
                // The message carries the requested sequence number, so sekvensnummer 512 gives
                // ID=512. The original exception is kept as the inner exception.
                throw new
                    CouldNotFetchDataException("Feil oppsto under henting av en korreksjon med ID=" + sekvensnummer,
                    ex);
            }
            catch (Exception ex)
            {
                throw new
                    CouldNotFetchDataException("Feil oppsto under henting av en korreksjon med ID=" + sekvensnummer,
                    ex);
            }

            try
            {
                // Exactly one row is expected for a sequence number. No row throws
                // DataNotFoundException, and any extra rows are ignored.
                if (!reader.Read())
                {
                    // Thrown inside the second try, so the finally below still closes the reader.
                    // Only the first try has catch clauses, so this propagates as
                    // DataNotFoundException instead of being wrapped.
                    throw new
                        DataNotFoundException
                        ("Angitt korreksjon finnes ikke i databasen. Henting feilet. Sekvensnummer = " + sekvensnummer);
                }

                // Same positional mapping as in GetKorreksjons. The Read above has already placed
                // the reader on the first row.
                KorreksjonReader korreksjonReader = new KorreksjonReader(reader);
                korreksjonCargo = new KorreksjonCargo(
                                            korreksjonReader.Sekvensnummer,
                                            korreksjonReader.BrukerId,
                                            korreksjonReader.ForrigeSekvensnummer,
                                            korreksjonReader.KorreksjonsType,
                                            korreksjonReader.AnsattNr,
                                            korreksjonReader.KorreksjonsDato,
                                            korreksjonReader.GmTid,
                                            korreksjonReader.GmStemplingType,
                                            korreksjonReader.GmStempKode,
                                            korreksjonReader.GmStempFravaerskode,
                                            korreksjonReader.GmStempOtKode,
                                            korreksjonReader.GmStempJobbNr,
                                            korreksjonReader.GmStempPfelt1,
                                            korreksjonReader.GmStempPfelt2,
                                            korreksjonReader.GmStempPfelt3,
                                            korreksjonReader.GmStempPfelt4,
                                            korreksjonReader.GmStempPfelt5,
                                            korreksjonReader.GmStempAntall,
                                            korreksjonReader.GmStempVrak,
                                            korreksjonReader.GmStempSkiftNr,
                                            korreksjonReader.GmStempReturDato,
                                            korreksjonReader.GmStempReturTid,
                                            korreksjonReader.GmVarTillegg,
                                            korreksjonReader.GmVarTilleggAntall,
                                            korreksjonReader.NyTid,
                                            korreksjonReader.NyStemplingType,
                                            korreksjonReader.NyStempKode,
                                            korreksjonReader.NyStempFravaerskode,
                                            korreksjonReader.NyStempOtKode,
                                            korreksjonReader.NyStempJobbNr,
                                            korreksjonReader.NyStempPfelt1,
                                            korreksjonReader.NyStempPfelt2,
                                            korreksjonReader.NyStempPfelt3,
                                            korreksjonReader.NyStempPfelt4,
                                            korreksjonReader.NyStempPfelt5,
                                            korreksjonReader.NyStempAntall,
                                            korreksjonReader.NyStempVrak,
                                            korreksjonReader.NyStempSkiftNr,
                                            korreksjonReader.NyStempReturDato,
                                            korreksjonReader.NyStempReturTid,
                                            korreksjonReader.NyVarTillegg,
                                            korreksjonReader.NyVarTilleggAntall,
                                            korreksjonReader.KorreksjonOpprettet,
                                            korreksjonReader.Aarsak);
            }
            finally
            {
                // Closes the reader on success and also while the not-found exception is in
                // flight.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(korreksjonCargo);
            return korreksjonCargo;
        }


        /// <summary>
        /// Collects reason texts for an employee and date from corrections, registrations, planned
        /// absences and absences. correction_type is set to "correction", "registration" or
        /// "planned_absence" so callers can tell the sources apart.
        /// </summary>
        public List<CorrectionCommentCargo> GetCorrectionComments(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // The entry trace logs the arguments once. Below, positionId is bound four times and
            // date eight times, each occurrence under a different name.
            Log.TraceEntry(new object[] { positionId, date, transaction });

            // Returned even when no part of the UNION yields a row, so the empty case gives an
            // empty list.
            List<CorrectionCommentCargo> correctionCommentCargos = new List<CorrectionCommentCargo>();

            IDataReader reader = null;

            // In the first UNION part, all corrections that share one aarsak text collapse into
            // one row. korr_dato is filtered to date, so min(korr_dato) always equals date, while
            // max(korr_opprettet) gives the newest creation time. For example, three corrections
            // with one reason created at 08:00, 09:30 and 11:15 yield one row whose date_updated
            // is 11:15. The min over joined names picks one name when several rows match.
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // This derived table, aliased s, holds at most one row: the latest B5 registration
            // with a reason for the employee before date. It is joined to fravaer on employee and
            // start date.
            string stempFravaerQuery =
                " (SELECT top 1 * FROM stemplinger WHERE stemplinger.ansatt_nr = " + DataHelper.GetParameterName("positionId3") +
                " AND stemplinger.dato < " + DataHelper.GetParameterName("date4") +
                " AND stemplinger.stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT1") +
                " AND stemplinger.stempling_begrunnelse is not null ORDER BY stemplinger.dato DESC, stemplinger.Tid DESC) s ";
            // Four sources are merged: correction reasons grouped per reason text, B4/B5
            // registration reasons on the date, planned absences covering the date (an open end
            // date counts as ongoing), and reasons from absences that started earlier. UNION
            // removes identical rows across the parts. user_name falls back from employee name to
            // user name to the literal "Terminal".
            StringBuilder sqlCommandText = new StringBuilder("SELECT sk.aarsak as reason_text, min(sk.korr_dato) as date_added, max(sk.korr_opprettet) as date_updated, " +
	                                "coalesce(min(a.ansatt_navn), coalesce(min(b.bruker_navn), " + DataHelper.GetParameterName("Terminal") + ")) as user_name, " + DataHelper.GetParameterName("correction") + " as correction_type\r\n" +
	                                "FROM stempling_korreksjon sk\r\n" +
                                    "LEFT JOIN ansatt a ON lower(a.logginn_brukernavn) = lower(sk.bruker_id)\r\n" +
                                    "LEFT JOIN bruker b ON lower(b.bruker_id) = lower(sk.bruker_id)\r\n" +
	                                "WHERE sk.korr_ansatt_nr = " + DataHelper.GetParameterName("positionId") + " AND sk.korr_dato = " + DataHelper.GetParameterName("date") +
	                                " AND sk.aarsak is not null GROUP BY sk.aarsak\r\n" +
	                                "UNION\r\n" +
	                                "SELECT s.stempling_begrunnelse as reason_text, s.dato as date_added, s.dato as date_updated, '' as user_name, " + DataHelper.GetParameterName("registration") + " as correction_type\r\n" +
	                                "FROM stemplinger s WHERE s.ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND s.dato = " + DataHelper.GetParameterName("date1") +
	                                " AND s.stempling_begrunnelse is not null AND s.stempling_type in (" + DataHelper.GetParameterName("REGTYPE_FRAVAER_INN") +
	                                ", " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT") + ")\r\n" +
	                                "UNION\r\n" +
	                                "SELECT pf.FravaerAarsak as reason_text, pf.planlagt_fravaer_fra_dato as date_added, pf.planlagt_fravaer_fra_dato as date_updated, '' as user_name, " + DataHelper.GetParameterName("planned_absence") + " as correction_type\r\n" +
	                                "FROM planlagt_fravaer pf WHERE pf.ansatt_nr = " + DataHelper.GetParameterName("positionId2") + " AND pf.planlagt_fravaer_fra_dato <= " + DataHelper.GetParameterName("date2") +
	                                " AND (pf.planlagt_fravaer_til_dato >= " + DataHelper.GetParameterName("date3") + " OR pf.planlagt_fravaer_til_dato is null) AND pf.FravaerAarsak is not null\r\n" +
                                    "UNION\r\n" +
                                    "SELECT s.stempling_begrunnelse as reason_text, s.dato as date_added, s.dato as date_updated, '' as user_name, " + DataHelper.GetParameterName("registration1") + " as correction_type\r\n" +
                                    "FROM fravaer f\r\n" +
                                    "JOIN ");
            // The derived table text from stempFravaerQuery lands right after the trailing JOIN in
            // the builder, so the fourth UNION part reads FROM fravaer f JOIN (SELECT top 1 ...)
            // s. The top 1 form, like SCOPE_IDENTITY() in NyKorreksjon, is SQL Server syntax.
            sqlCommandText.Append(stempFravaerQuery);
            // This is appended after stempFravaerQuery, so the JOIN text ends with the derived
            // table and then its ON clause.
            sqlCommandText.Append(" ON s.ansatt_nr = f.ansatt_nr AND s.dato = f.fravaer_fra_dato WHERE f.fravaer_fra_dato < " + DataHelper.GetParameterName("date5") +
                                    " AND (" + DataHelper.GetParameterName("date6") + " BETWEEN f.fravaer_fra_dato AND f.fravaer_til_dato) OR (f.fravaer_fra_dato < " + DataHelper.GetParameterName("date7") + " AND f.fravaer_til_dato IS NULL)");
            // Worked example for the fourth part, with D as the requested date. The employee's
            // latest B5 row with a reason before D is on D-3, and a fravaer row for that employee
            // starts on D-3 and either ends on or after D or has no end date. That reason is then
            // returned with dato D-3 and correction_type registration. AND binds tighter than OR
            // in that WHERE, so both alternatives still require fravaer_fra_dato before D.
            try
            {
                // Every placeholder has its own name, even when the value repeats (positionId to
                // positionId3, date to date7). Each occurrence in the SQL needs its own entry
                // here, so adding an occurrence means adding a parameter.
                var parameters = new[]
                                            {
                                                DataHelper.GetParameter("Terminal", "Terminal"),
                                                DataHelper.GetParameter("correction", "correction"),
                                                DataHelper.GetParameter("positionId", positionId),
                                                DataHelper.GetParameter("date", date),
                                                DataHelper.GetParameter("registration", "registration"),
                                                DataHelper.GetParameter("positionId1", positionId),
                                                DataHelper.GetParameter("date1", date),
                                                DataHelper.GetParameter("REGTYPE_FRAVAER_INN", "B4"),
                                                DataHelper.GetParameter("REGTYPE_FRAVAER_UT", "B5"),
                                                DataHelper.GetParameter("planned_absence", "planned_absence"),
                                                DataHelper.GetParameter("positionId2", positionId),
                                                DataHelper.GetParameter("date2", date),
                                                DataHelper.GetParameter("date3", date),
                                                DataHelper.GetParameter("registration1", "registration"),
                                                DataHelper.GetParameter("positionId3", positionId),
                                                DataHelper.GetParameter("date4", date),
                                                DataHelper.GetParameter("REGTYPE_FRAVAER_UT1", "B5"),
                                                DataHelper.GetParameter("date5", date),
                                                DataHelper.GetParameter("date6", date),
                                                DataHelper.GetParameter("date7", date)
                                            };

                // Parts two and four both label rows registration. Part two takes rows dated
                // exactly date and part four only rows dated before it, so their date_added values
                // differ and UNION keeps both rows even when the reason text is the same.
                if (transaction == null)
                {
                    reader = helper.ExecuteReader(CommandType.Text, sqlCommandText.ToString(), parameters);
                }
                else
                {
                    reader = helper.ExecuteReader(transaction, CommandType.Text, sqlCommandText.ToString(), parameters);
                }
            }
            catch (DbException ex)
            {
                // Uses the same wording as the korreksjon fetch, with the employee number after
                // ID=. The inner exception holds the database error from the UNION query.
                throw new CouldNotFetchDataException("Feil oppsto under henting av en korreksjon med ID=" + positionId, ex);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av en korreksjon med ID=" + positionId, ex);
            }

            try
            {
                // Rows come back in whatever order the UNION yields, because no ORDER BY is given.
                while (reader.Read())
                {
                    // A CorrectionCommentReader wraps the current row. Its five values correspond
                    // to the five aliased columns that each UNION part selects, passed in the
                    // order the CorrectionCommentCargo constructor takes them.
                    CorrectionCommentReader correctionCommentReader = new CorrectionCommentReader(reader);
                    correctionCommentCargos.Add(
                                                new CorrectionCommentCargo(
                                                        correctionCommentReader.ReasonText,
                                                        correctionCommentReader.DateAdded,
                                                        correctionCommentReader.DateUpdated,
                                                        correctionCommentReader.UserName,
                                                        correctionCommentReader.CorrectionType)
                                               );
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // Logged and returned in the order the reader produced the rows.
            Log.TraceExit(correctionCommentCargos);
            return correctionCommentCargos;
        }

        /// <summary>
        /// Henter antall regstreringer som har samme stempdatotid
        /// </summary>
        /// <param name="positionId">Ansattnr som registreringene hentes for</param>
        /// <param name="date">Stempdatotiden det skal hentes antall for</param>
        /// <param name="transaction">Transaksjonsobjektet som denne metoden skal benytte. null om oppdateringen ikke er del av en transaksjon</param>
        /// <returns>Returnerer et int med antall regstreringer som har samme stempdatotid</returns>
        public int HentAntallRegistreringerMedLikStempDatoTid(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Counts the employee's stemplinger rows at exactly the given stemp_dato_tid. Rows
            // whose stempling_type is CA or CB are left out of the count.
            Log.TraceEntry(new object[] { positionId, date, transaction });
            // Typed object because ExecuteScalar hands back the first column of the first row
            // without a type.
            object result;

            IDataHelper helper = DataHelper.GetDataHelperObject();
            // Registrations of types CA and CB are not counted as clock-ins sharing the timestamp.
            string sqlCommandText = "SELECT count(*) FROM stemplinger " +
                                    "WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                                    " AND stemp_dato_tid = " + DataHelper.GetParameterName("date") +
                                    " AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON") +
                                    " AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_MONSTRING");

            try
            {
                // CA and CB are bound as parameter values, so the SQL text holds only placeholder
                // names for them.
                IDataParameter[] parameters = new IDataParameter[]
                                             {
                                                 DataHelper.GetParameter("positionId", positionId),
                                                 DataHelper.GetParameter("date", date),
                                                 DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON", "CA"),
                                                 DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_MONSTRING", "CB")
                                             };

                // Same transaction branch as the reader methods. ExecuteScalar is used because the
                // query returns a single value.
                if (transaction == null)
                {
                    // count(*) without GROUP BY returns exactly one row, so in normal execution
                    // the scalar is a number, and it is zero when nothing matches.
                    result = helper.ExecuteScalar(CommandType.Text, sqlCommandText, parameters);
                }
                else
                {
                    result = helper.ExecuteScalar(transaction, CommandType.Text, sqlCommandText, parameters);
                }
            }
            catch (DbException ex)
            {
                // Only ex.Message is copied into the text, and no inner exception is attached. The
                // fields run together without separators, giving text such as Ansattnr=42Dato:
                // followed by the date and then Feilmelding:.
                throw new CouldNotFetchDataException("Feil oppsto under henting av antall registreringer med gitt stemp_dato_tid: Ansattnr=" + positionId + "Dato: " + date + "Feilmelding:" + ex.Message);
            }
            catch (Exception ex)
            {
                // Here the whole exception is concatenated, which uses its ToString. The type name
                // and stack trace therefore end up in the message, again with no inner exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av antall registreringer med gitt stemp_dato_tid: Ansattnr=" + positionId + "Dato: " + date + "Feilmelding:" + ex);
            }

            // A null scalar is treated as zero.
            if (result == null)
            {
                // Assigns a boxed int 0, so ToString and Null2IntMin below both receive an object
                // instead of null.
                result = 0;
            }

            // Logs the raw scalar as text before it is converted.
            Log.TraceExit(result.ToString());
            // Null2IntMin converts the scalar, so a DBNull result becomes whatever that helper
            // maps it to, not 0 from the check above.
            return DataHelper.Null2IntMin(result);
        }

        /// <summary>
        /// Henter antall regstreringer som har samme stempdatotid
        /// </summary>
        /// <param name="positionId">Ansattnr som registreringene hentes for</param>
        /// <param name="date">Stempdatotiden det skal hentes antall for</param>
        /// <param name="sekvensnummer">Skal ikke ha med registreringer på stemplinger med samme sekvensnummer som parameter</param>
        /// <param name="transaction">Transaksjonsobjektet som denne metoden skal benytte. null om oppdateringen ikke er del av en transaksjon</param>
        /// <returns>Returnerer et int med antall regstreringer som har samme stempdatotid</returns>
        public int HentAntallRegistreringerMedLikStempDatoTidEksSekvensnummer(long positionId, DateTime date, long sekvensnummer, ITransactionHelper transaction)
        {
            // The same count with one more filter. For example, rows 101 and 102 at the same
            // stemp_dato_tid, neither CA nor CB, give 2 from
            // HentAntallRegistreringerMedLikStempDatoTid and 1 here when sekvensnummer is 101.
            Log.TraceEntry(new object[] { positionId, date, sekvensnummer, transaction });
            object result;

            IDataHelper helper = DataHelper.GetDataHelperObject();
            // This is the same count as HentAntallRegistreringerMedLikStempDatoTid, except the
            // registration with the given sequence number is excluded. That lets a registration
            // being edited skip counting itself.
            string sqlCommandText = "SELECT count(*) FROM stemplinger " +
                                    "WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                                    " AND stemp_dato_tid = " + DataHelper.GetParameterName("date") +
                                    " AND sekvensnummer <> " + DataHelper.GetParameterName("sekvensnummer") +
                                    " AND  stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON") +
                                    " AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_MONSTRING");

            try
            {
                // Five parameters, one per placeholder. sekvensnummer is bound as a long next to
                // the two excluded type codes.
                IDataParameter[] parameters = new IDataParameter[]
                                             {
                                                 DataHelper.GetParameter("positionId", positionId),
                                                 DataHelper.GetParameter("date", date),
                                                 DataHelper.GetParameter("sekvensnummer", sekvensnummer),
                                                 DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON", "CA"),
                                                 DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_MONSTRING", "CB")
                                             };

                if (transaction == null)
                {
                    result = helper.ExecuteScalar(CommandType.Text, sqlCommandText, parameters);
                }
                else
                {
                    result = helper.ExecuteScalar(transaction, CommandType.Text, sqlCommandText, parameters);
                }
            }
            catch (DbException ex)
            {
                // As in the method above, only the database message text is kept, with no inner
                // exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av antall registreringer med gitt stemp_dato_tid: Ansattnr=" + positionId + "Dato: " + date + "Feilmelding:" + ex.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av antall registreringer med gitt stemp_dato_tid: Ansattnr=" + positionId + "Dato: " + date + "Feilmelding:" + ex);
            }

            // Same null handling as the method above.
            if (result == null)
            {
                result = 0;
            }

            Log.TraceExit(result.ToString());
            // Converted through Null2IntMin exactly as in the method above.
            return DataHelper.Null2IntMin(result);
        }

        /// <summary>
        /// Henter neste registrering rapportert som er i forhold til angitt dato
        /// </summary>
        /// <param name="positionsIdList">PositionIden (ansattnr) som denne registreringen gjelder</param>
        /// <param name="date">START datoen du vil hente mhp</param>
        /// <param name="transaction">Transaksjonsobjektet som denne metoden skal benytte. null om oppdateringen ikke er del av en transaksjon</param>
        /// <returns>Returnerer registreringen som matcher søkekriterie</returns>
        public RegistreringCargo HentNesteGjeldendeRegistreringIForholdtilDato(List<long> positionsIdList, DateTime date, ITransactionHelper transaction)
        {
            // positionsIdList is used at the ToArray call below, which sits outside any try. A
            // null list therefore causes an exception that is not wrapped in
            // CouldNotFetchDataException.
            Log.TraceEntry(new object[] { positionsIdList, date, transaction });

            // Assigned only after a row is read. The not-found throw covers the other path, so the
            // return always has a value.
            RegistreringCargo registreringCargo;

            IDataReader reader = null;

            IDataHelper helper = DataHelper.GetDataHelperObject();
            // The employee numbers are expanded by SQLHelper and take no entries in the parameter
            // array below. The array holds only the type codes and the two dates.
            string positionsIdInClause = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionsIdList.ToArray());
            // The IN clause is placed twice, for the outer query and the subquery. The subquery
            // picks the earliest timestamp at or after date without filtering on stempling_type.
            // If that earliest row is a CA or CB type, the outer query matches nothing and
            // DataNotFoundException is thrown.
            string sqlCommandText = string.Format("SELECT * FROM stemplinger WHERE ({0}) AND stempling_type <> " +
                                  DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON") +
                                  " AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_MONSTRING") +
                                  " AND stemp_dato_tid>=" + DataHelper.GetParameterName("date") +
                                  " AND stemp_dato_tid=(SELECT min(stemp_dato_tid) FROM stemplinger WHERE ({1}) AND stemp_dato_tid>=" + DataHelper.GetParameterName("date1") + ") ORDER BY sekvensnummer DESC", positionsIdInClause, positionsIdInClause);
            // This try wraps failures from parameter creation and execution only. Mapping errors
            // in the second try keep their own type.
            try
            {
                // The employee numbers are absent here because ExpandInClause writes them into the
                // SQL. The two dates get the separate names date and date1, since each placeholder
                // needs its own entry.
                IDataParameter[] parameters = new[]
                                             {
                                                    DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON", "CA"),
                                                    DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_MONSTRING", "CB"),
                                                    DataHelper.GetParameter("date", date),
                                                    DataHelper.GetParameter("date1", date)
                                             };

                if (transaction == null)
                {
                    reader = helper.ExecuteReader(CommandType.Text, sqlCommandText, parameters);
                }
                else
                {
                    reader = helper.ExecuteReader(transaction, CommandType.Text, sqlCommandText, parameters);
                }
            }
            catch (DbException ex)
            {
                // Wraps with the inner exception kept. These messages do not include the employee
                // numbers.
                throw new CouldNotFetchDataException("Feil oppsto under henting av neste gjeldende registrering mhp dato for ansatt", ex);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av neste gjeldende registrering  mhp dato for ansatt", ex);
            }

            try
            {
                // Only the first row is read. ORDER BY sekvensnummer DESC makes it the highest
                // sequence number among the rows at the earliest timestamp, so rows 310 and 315
                // sharing that timestamp give 315.
                if (!reader.Read())
                {
                    // Thrown inside the try, so the finally closes the reader and the exception
                    // leaves unwrapped.
                    throw new DataNotFoundException("Registrering fantes ikke for ansatt");
                }

                RegistreringReader registreringReader = new RegistreringReader(reader);

                // This positional RegistreringCargo argument list is repeated in all five
                // registration lookups in this class. A change to that constructor has to be made
                // in every copy, in the same order.
                registreringCargo = new RegistreringCargo(
                                                   registreringReader.Sekvensnummer,
                                                   registreringReader.AnsattNr,
                                                   registreringReader.Dato,
                                                   registreringReader.Tid,
                                                   registreringReader.StempVersjon,
                                                   registreringReader.Flagg,
                                                   registreringReader.StemplingErrorKode,
                                                   registreringReader.BpaMode,
                                                   registreringReader.StemplingType,
                                                   registreringReader.BpaCi,
                                                   registreringReader.BrukerId,
                                                   registreringReader.Opprettet,
                                                   registreringReader.StempKode,
                                                   registreringReader.StempPfelt1,
                                                   registreringReader.StempPfelt2,
                                                   registreringReader.StempPfelt3,
                                                   registreringReader.StempPfelt4,
                                                   registreringReader.StempPfelt5,
                                                   registreringReader.StempSkiftNr,
                                                   registreringReader.StempDelNr,
                                                   registreringReader.StempDelAntall,
                                                   registreringReader.StempAntall,
                                                   registreringReader.StempVrak,
                                                   registreringReader.Terminal,
                                                   registreringReader.StempFravaerskode,
                                                   registreringReader.StempOtKode,
                                                   registreringReader.StempReturDato,
                                                   registreringReader.StempReturTid,
                                                   registreringReader.KjaerneTid,
                                                   registreringReader.StempletDato,
                                                   registreringReader.StempTidRegnesSom,
                                                   registreringReader.StempJobbNr,
                                                   registreringReader.AlarmIdentifikasjon,
                                                   registreringReader.StempDatoRegnesSom,
                                                   registreringReader.StempKstedNr,
                                                   registreringReader.StempDatoTid,
                                                   registreringReader.DatoRegnesSom,
                                                   registreringReader.StemplingBegrunnelse);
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
        /// Finds the registration on the earliest dato on or after startDate that matches one of
        /// the given registration types and absence codes, across the given employees. Ties are
        /// broken by the highest sequence number. Unlike the sibling methods, this returns null
        /// instead of throwing when nothing matches.
        /// </summary>
        public RegistreringCargo HentNesteGjeldendeRegistreringIForholdtilDatoStemplingTypeOgFravaerskoder(List<long> positionsIdList, DateTime startDate, List<string> stemplingstyper, List<int> fravaerskoder, ITransactionHelper transaction)
        {
            // The try below has a finally but no catch, so any exception in this method, including
            // a database error during execution, propagates with its own type.
            Log.TraceEntry(new object[] { positionsIdList, startDate, stemplingstyper, fravaerskoder, transaction });

            // Starts as null, which is also the value returned when the query yields no row.
            RegistreringCargo registreringCargo = null;

            IDataReader reader = null;

            IDataHelper helper = DataHelper.GetDataHelperObject();
            // Employee numbers are joined into the SQL as a comma list, so an empty list yields
            // "IN()".
            string ansattnrInClause = string.Join(",", (Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString)));
            // Returns both the text that replaces {1} and the parameters that text refers to. The
            // text is read from Query and the parameters from Parameters further down.
            QueryWithParameters sqlInClauseStemplingstyper = SQLHelper.ExpandInClauseAndParameterList("stempling_type In({0})", stemplingstyper, null);
            // A null stemplingstyper cannot get past the Count in the loop below, which runs
            // outside the try.
            List<IDataParameter> stemplingTypeParameters = new List<IDataParameter>();
            // These parameters are named registrationType0, registrationType1 and so on. They are
            // added to the command next to the ones from ExpandInClauseAndParameterList.
            for (int i = 0; i < stemplingstyper.Count; i++)
            {
                // Each type code becomes a separate string parameter. For a list of two types the
                // names are registrationType0 and registrationType1.
                string paramType = stemplingstyper[i];
                stemplingTypeParameters.Add(DataHelper.GetParameter(string.Format("registrationType{0}", i), paramType));
            }

            string stemplingTypeInClause = sqlInClauseStemplingstyper.Query;
            // The absence codes are turned into a comma list by Hjelper.ReturnerListeSomCSV and
            // written into the SQL text. Like the employee numbers, they are not bound as
            // parameters.
            string fravaerskoderCSV = Calmeria.Cargo.Kalender.Hjelper.ReturnerListeSomCSV(fravaerskoder);
            // {0}, {1} and {2} are each used in both the outer query and the subquery, so both
            // apply the same employee, type and absence-code filter. Both startDate placeholders
            // take the same value.
            string sqlCommandText = string.Format("SELECT * FROM stemplinger WHERE ansatt_nr IN({0}) AND dato >= " + DataHelper.GetParameterName("startDate") + " AND ({1}) AND stemp_fravaerskode in ({2}) AND dato = (SELECT min(dato) FROM stemplinger WHERE ansatt_nr IN({0}) AND dato >= " + DataHelper.GetParameterName("startDate1") + " AND ({1}) AND stemp_fravaerskode in ({2})) ORDER BY sekvensnummer desc", ansattnrInClause, stemplingTypeInClause, fravaerskoderCSV);
            try
            {
                // The parameter order follows placeholder order: startDate, the type IN
                // parameters, then startDate1.
                List<IDataParameter> parameterList = new List<IDataParameter> { DataHelper.GetParameter("startDate", startDate) };
                parameterList.AddRange(sqlInClauseStemplingstyper.Parameters);
                parameterList.Add(DataHelper.GetParameter("startDate1", startDate));
                parameterList.AddRange(stemplingTypeParameters);
                // Logs the SQL text with its placeholder names plus the inlined employee numbers
                // and absence codes. Parameter values are not part of this text.
                Log.Debug("Sql query: " + sqlCommandText);
                // A null transaction runs the query on the helper's connection; otherwise the call
                // joins the caller's transaction. Both calls receive the same array built from
                // parameterList.
                reader = transaction == null
                             ? helper.ExecuteReader(CommandType.Text, sqlCommandText, parameterList.ToArray())
                             : helper.ExecuteReader(transaction, CommandType.Text, sqlCommandText, parameterList.ToArray());
                // Only the first row is read. With the descending order, that is the highest
                // sequence number on the earliest matching date.
                if (reader.Read())
                {
                    // Mapped with the same positional argument list as the other registration
                    // lookups.
                    RegistreringReader registreringReader = new RegistreringReader(reader);

                    registreringCargo = new RegistreringCargo(
                                                       registreringReader.Sekvensnummer,
                                                       registreringReader.AnsattNr,
                                                       registreringReader.Dato,
                                                       registreringReader.Tid,
                                                       registreringReader.StempVersjon,
                                                       registreringReader.Flagg,
                                                       registreringReader.StemplingErrorKode,
                                                       registreringReader.BpaMode,
                                                       registreringReader.StemplingType,
                                                       registreringReader.BpaCi,
                                                       registreringReader.BrukerId,
                                                       registreringReader.Opprettet,
                                                       registreringReader.StempKode,
                                                       registreringReader.StempPfelt1,
                                                       registreringReader.StempPfelt2,
                                                       registreringReader.StempPfelt3,
                                                       registreringReader.StempPfelt4,
                                                       registreringReader.StempPfelt5,
                                                       registreringReader.StempSkiftNr,
                                                       registreringReader.StempDelNr,
                                                       registreringReader.StempDelAntall,
                                                       registreringReader.StempAntall,
                                                       registreringReader.StempVrak,
                                                       registreringReader.Terminal,
                                                       registreringReader.StempFravaerskode,
                                                       registreringReader.StempOtKode,
                                                       registreringReader.StempReturDato,
                                                       registreringReader.StempReturTid,
                                                       registreringReader.KjaerneTid,
                                                       registreringReader.StempletDato,
                                                       registreringReader.StempTidRegnesSom,
                                                       registreringReader.StempJobbNr,
                                                       registreringReader.AlarmIdentifikasjon,
                                                       registreringReader.StempDatoRegnesSom,
                                                       registreringReader.StempKstedNr,
                                                       registreringReader.StempDatoTid,
                                                       registreringReader.DatoRegnesSom,
                                                       registreringReader.StemplingBegrunnelse);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // May log and return null when no row matched.
            Log.TraceExit(registreringCargo);
            return registreringCargo;
        }

        /// <summary>
        /// Logs nothing itself. The overload it calls logs the one-element list as its exclusions.
        /// </summary>
        public RegistreringCargo GetEarliestRegistrationAfterDateTimeExceptRegistrationWithSequenceNr(long positionId, DateTime date, long sequenceNumberToExclude, ITransactionHelper transaction)
        {
            // This wraps the multi-exclusion overload with a one-element list, so the query always
            // carries a NOT IN with a single value.
            return GetEarliestRegistrationAfterDateTimeExceptRegistrationsWithSequenceNrs(positionId, date, new List<long>() { sequenceNumberToExclude }, transaction);
        }

        /// <summary>
        /// Returns the earliest registration strictly after date, skipping the given sequence
        /// numbers and CA and CB types. Throws DataNotFoundException when none remains.
        /// </summary>
        public RegistreringCargo GetEarliestRegistrationAfterDateTimeExceptRegistrationsWithSequenceNrs(long positionId, DateTime date, IEnumerable<long> sequenceNumbersToExclude, ITransactionHelper transaction)
        {
            // The sequence is passed to Any and to ExpandNotInClause. A lazily evaluated sequence
            // is evaluated by each of them, so it has to yield the same numbers each time.
            Log.TraceEntry(new object[] { positionId, date, sequenceNumbersToExclude, transaction });

            // Assigned only when a row is read. The not-found throw covers the empty path.
            RegistreringCargo registreringCargo;

            IDataReader reader = null;

            IDataHelper helper = DataHelper.GetDataHelperObject();
            // {0} appears in both the outer query and the subquery, so excluded sequence numbers
            // are removed both when choosing the minimum timestamp and when returning rows. The
            // comparison is strict (>), so a registration exactly at date is never returned.
            string sqlCommandText = @"SELECT * FROM stemplinger 
        WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + @" AND stemp_dato_tid > " + DataHelper.GetParameterName("date") +
    @" AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON") +
    @" AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_MONSTRING") + @"  
        {0} AND stemp_dato_tid = (SELECT min(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + @" AND stemp_dato_tid > " + DataHelper.GetParameterName("date1") + @"  
        {0}
        ) ORDER BY sekvensnummer asc";
            // This try covers building the exclusion text, formatting the SQL and execution. A
            // failure in any of these becomes CouldNotFetchDataException.
            try
            {
                // Empty by default, so string.Format below removes both {0} markers.
                string sequenceNumberExpandedAndClause = "";
                // With no exclusions the placeholder is replaced by an empty string, which gives a
                // plain "earliest after date" query.
                if (sequenceNumbersToExclude != null && sequenceNumbersToExclude.Any())
                {
                    // ExpandNotInClause returns only text. The parameter array below has no
                    // entries for the excluded numbers, so they are written into the SQL itself.
                    string sequenceNumberNotInClause = SQLHelper.ExpandNotInClause("sekvensnummer NOT IN ({0})", sequenceNumbersToExclude);
                    // The AND prefix and the parentheses let the same text follow the CB filter in
                    // the outer WHERE and the date test inside the subquery.
                    sequenceNumberExpandedAndClause = "AND (" + sequenceNumberNotInClause + ")";
                }
                // The SQL text is formatted after the exclusion clause is built. Literal braces in
                // the query would have to be doubled.
                sqlCommandText = string.Format(sqlCommandText, sequenceNumberExpandedAndClause);
                // positionId1 and date1 feed the subquery. They repeat positionId and date because
                // every placeholder occurrence needs its own name.
                IDataParameter[] parameters =
                    new[] { DataHelper.GetParameter("positionId", positionId),
                                                 DataHelper.GetParameter("date", date),
                                                 DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON", "CA"),
                                                 DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_MONSTRING", "CB"),
                                                 DataHelper.GetParameter("positionId1", positionId),
                                                 DataHelper.GetParameter("date1", date) };
                if (transaction == null)
                {
                    reader = helper.ExecuteReader(CommandType.Text, sqlCommandText, parameters);
                }
                else
                {
                    reader = helper.ExecuteReader(transaction, CommandType.Text, sqlCommandText, parameters);
                }
            }
            catch (DbException ex)
            {
                // The message names the employee number after ID=, and the original exception is
                // kept as the inner exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av neste gjeldende registrering mhp dato for ansatt med ID=" + positionId, ex);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av neste gjeldende registrering  mhp dato for ansatt med ID=" + positionId, ex);
            }

            try
            {
                // ORDER BY sekvensnummer asc returns the lowest sequence number at the earliest
                // timestamp after date, so rows 40 and 42 at that timestamp give 40. The Before
                // methods sort descending and return the highest instead.
                if (!reader.Read())
                {
                    // The subquery does not filter on stempling_type. When the earliest remaining
                    // row after date is CA or CB, the outer query is empty and this exception is
                    // thrown, even if later rows of other types exist.
                    throw new DataNotFoundException("Registrering fantes ikke for ansatt med ID=" + positionId);
                }

                RegistreringReader registreringReader = new RegistreringReader(reader);

                registreringCargo = new RegistreringCargo(
                                                   registreringReader.Sekvensnummer,
                                                   registreringReader.AnsattNr,
                                                   registreringReader.Dato,
                                                   registreringReader.Tid,
                                                   registreringReader.StempVersjon,
                                                   registreringReader.Flagg,
                                                   registreringReader.StemplingErrorKode,
                                                   registreringReader.BpaMode,
                                                   registreringReader.StemplingType,
                                                   registreringReader.BpaCi,
                                                   registreringReader.BrukerId,
                                                   registreringReader.Opprettet,
                                                   registreringReader.StempKode,
                                                   registreringReader.StempPfelt1,
                                                   registreringReader.StempPfelt2,
                                                   registreringReader.StempPfelt3,
                                                   registreringReader.StempPfelt4,
                                                   registreringReader.StempPfelt5,
                                                   registreringReader.StempSkiftNr,
                                                   registreringReader.StempDelNr,
                                                   registreringReader.StempDelAntall,
                                                   registreringReader.StempAntall,
                                                   registreringReader.StempVrak,
                                                   registreringReader.Terminal,
                                                   registreringReader.StempFravaerskode,
                                            registreringReader.StempOtKode,
                                                   registreringReader.StempReturDato,
                                                   registreringReader.StempReturTid,
                                                   registreringReader.KjaerneTid,
                                                   registreringReader.StempletDato,
                                                   registreringReader.StempTidRegnesSom,
                                                   registreringReader.StempJobbNr,
                                                   registreringReader.AlarmIdentifikasjon,
                                                   registreringReader.StempDatoRegnesSom,
                                                   registreringReader.StempKstedNr,
                                                   registreringReader.StempDatoTid,
                                                   registreringReader.DatoRegnesSom,
                                                   registreringReader.StemplingBegrunnelse);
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
        /// Returns the registration with the latest timestamp strictly before date, excluding CA
        /// and CB types. Throws DataNotFoundException when none exists.
        /// </summary>
        public RegistreringCargo GetLatestRegistrationBeforeDateTime(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // The cutoff is strict (<), so a registration at exactly date is not a candidate. The
            // ExceptRegistrations overloads use <= instead.
            Log.TraceEntry(new object[] { positionId, date, transaction });

            RegistreringCargo registreringCargo;

            IDataReader reader = null;

            IDataHelper helper = DataHelper.GetDataHelperObject();
            // The subquery takes the latest timestamp strictly before date for the employee
            // without filtering on stempling_type. If that row is a CA or CB type, nothing matches
            // and DataNotFoundException is thrown.
            string sqlCommandText = "SELECT * FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                                  " AND stemp_dato_tid < " + DataHelper.GetParameterName("date") +
                                  " AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON") +
                                  " AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_MONSTRING") +
                                  " AND stemp_dato_tid = (SELECT max(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND stemp_dato_tid < " + DataHelper.GetParameterName("date1") + "  ) ORDER BY sekvensnummer desc";
            try
            {
                // positionId1 and date1 repeat positionId and date for the placeholders in the
                // subquery.
                IDataParameter[] parameters = new[]
                                             {
                                                 DataHelper.GetParameter("positionId", positionId),
                                                 DataHelper.GetParameter("date", date),
                                                    DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON", "CA"),
                                                    DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_MONSTRING", "CB"),
                                                    DataHelper.GetParameter("positionId1", positionId),
                                                    DataHelper.GetParameter("date1", date)
                                             };

                if (transaction == null)
                {
                    reader = helper.ExecuteReader(CommandType.Text, sqlCommandText, parameters);
                }
                else
                {
                    reader = helper.ExecuteReader(transaction, CommandType.Text, sqlCommandText, parameters);
                }
            }
            catch (DbException ex)
            {
                // The inner exception is kept, and the message names the employee number after
                // ID=.
                throw new CouldNotFetchDataException("Feil oppsto under henting av siste gjeldende registrering mhp dato for ansatt med ID=" + positionId, ex);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av siste gjeldende registrering  mhp dato for ansatt med ID=" + positionId, ex);
            }
            try
            {
                // Only the first row is read. ORDER BY sekvensnummer desc returns the highest
                // sequence number among the rows at the latest earlier timestamp, so rows 75 and
                // 77 there give 77.
                if (!reader.Read())
                {
                    // Thrown inside the try, so the finally closes the reader and the exception
                    // leaves unwrapped.
                    throw new DataNotFoundException("Registrering fantes ikke for ansatt med ID=" + positionId);
                }

                RegistreringReader registreringReader = new RegistreringReader(reader);

                registreringCargo = new RegistreringCargo(
                                                   registreringReader.Sekvensnummer,
                                                   registreringReader.AnsattNr,
                                                   registreringReader.Dato,
                                                   registreringReader.Tid,
                                                   registreringReader.StempVersjon,
                                                   registreringReader.Flagg,
                                                   registreringReader.StemplingErrorKode,
                                                   registreringReader.BpaMode,
                                                   registreringReader.StemplingType,
                                                   registreringReader.BpaCi,
                                                   registreringReader.BrukerId,
                                                   registreringReader.Opprettet,
                                                   registreringReader.StempKode,
                                                   registreringReader.StempPfelt1,
                                                   registreringReader.StempPfelt2,
                                                   registreringReader.StempPfelt3,
                                                   registreringReader.StempPfelt4,
                                                   registreringReader.StempPfelt5,
                                                   registreringReader.StempSkiftNr,
                                                   registreringReader.StempDelNr,
                                                   registreringReader.StempDelAntall,
                                                   registreringReader.StempAntall,
                                                   registreringReader.StempVrak,
                                                   registreringReader.Terminal,
                                                   registreringReader.StempFravaerskode,
                                                   registreringReader.StempOtKode,
                                                   registreringReader.StempReturDato,
                                                   registreringReader.StempReturTid,
                                                   registreringReader.KjaerneTid,
                                                   registreringReader.StempletDato,
                                                   registreringReader.StempTidRegnesSom,
                                                   registreringReader.StempJobbNr,
                                                   registreringReader.AlarmIdentifikasjon,
                                                   registreringReader.StempDatoRegnesSom,
                                                   registreringReader.StempKstedNr,
                                                   registreringReader.StempDatoTid,
                                                   registreringReader.DatoRegnesSom,
                                                   registreringReader.StemplingBegrunnelse);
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
        /// Logs nothing itself; the tracing happens in the overload it calls.
        /// </summary>
        public RegistreringCargo GetLatestRegistrationBeforeDateTimeExceptRegistrationWithSequenceNr(long positionId, DateTime date, long sequenceNumberToExclude, ITransactionHelper transaction)
        {
            // This wraps the multi-exclusion overload with a one-element list. That single number
            // is also the cutoff for rows at the exact timestamp.
            return GetLatestRegistrationBeforeDateTimeExceptRegistrationsWithSequenceNrs(positionId, date, new List<long>() { sequenceNumberToExclude }, transaction);
        }

        /// <summary>
        /// Returns the latest registration at or before date, skipping the given sequence numbers.
        /// At exactly date, only registrations numbered below the smallest excluded number qualify.
        /// </summary>
        public RegistreringCargo GetLatestRegistrationBeforeDateTimeExceptRegistrationsWithSequenceNrs(long positionId, DateTime date, IEnumerable<long> sequenceNumbersToExclude, ITransactionHelper transaction)
        {
            // Unlike GetLatestRegistrationBeforeDateTime, the outer filter here is <= date. A row
            // exactly at date can therefore be returned when the sequence-number cutoff allows it.
            Log.TraceEntry(new object[] { positionId, date, sequenceNumbersToExclude, transaction });

            RegistreringCargo registreringCargo;

            IDataReader reader = null;

            IDataHelper helper = DataHelper.GetDataHelperObject();
            // {0} is filled in twice, once in the outer filter and once in the "earlier than date"
            // branch of the subquery. {1} is filled in only in the "exactly at date" branch, so at
            // the boundary timestamp only sequence numbers below the smallest excluded one count.
            // Example: excluding {120, 125} with rows at date numbered 110, 118 and 130 leaves 110
            // and 118 in the subquery.
            string sqlCommandText = @"SELECT * FROM stemplinger 
        WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + @" AND stemp_dato_tid <= " + DataHelper.GetParameterName("date") +
    @" AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON") +
    @" AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_TILLEGG_MOT_MONSTRING") + @" {0}
        AND stemp_dato_tid = (SELECT max(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + @" 
        AND ((stemp_dato_tid < " + DataHelper.GetParameterName("date1") + @" {0}) OR (stemp_dato_tid = " + DataHelper.GetParameterName("date2") + " {1}))) {2}  \r\n        ORDER BY sekvensnummer desc";
            // The try also covers Min, the NOT IN expansion and string.Format, so failures in them
            // are wrapped as CouldNotFetchDataException.
            try
            {
                // Int64.MinValue is never sent to the database. The minSequenceNr parameter is
                // added only when the exclusion list is non-empty, and only then does the SQL
                // contain its placeholder.
                long minSequenceNr = Int64.MinValue;
                // Empty unless exclusions are given. It fills both {0} markers.
                string sequenceNumberExpandedAndClause = "";
                // Fills {1}, inside the exact-date branch of the subquery.
                string minSequenceNumberFilteringClause = "";
                // Fills {2}, placed after the subquery in the outer WHERE. With exclusions it
                // stops the outer query from returning a row at exactly date whose number is at or
                // above the cutoff, matching the subquery's {1} test.
                string boundaryFilteringClause = "";
                // A null or empty exclusion list leaves {0} and {1} as empty strings. The query
                // then becomes a plain "latest at or before date".
                if (sequenceNumbersToExclude != null && sequenceNumbersToExclude.Any())
                {
                    // The smallest excluded sequence number becomes the cutoff for rows that share
                    // the exact timestamp. For example, excluding {120, 125} gives a cutoff of
                    // 120.
                    minSequenceNr = sequenceNumbersToExclude.Min();
                    // minSequenceNr and minSequenceNr1 hold the same value under two names,
                    // because {1} and {2} each need their own placeholder. date3 likewise repeats
                    // date for the boundary test.
                    minSequenceNumberFilteringClause = @"AND sekvensnummer < " + DataHelper.GetParameterName("minSequenceNr");
                    boundaryFilteringClause = "AND (stemp_dato_tid < " + DataHelper.GetParameterName("date3") + " OR sekvensnummer < " + DataHelper.GetParameterName("minSequenceNr1") + ")";

                    // As in the earliest-after method, the NOT IN text carries the numbers itself
                    // and adds no parameters.
                    string sequenceNumberNotInClause = SQLHelper.ExpandNotInClause("sekvensnummer NOT IN ({0})", sequenceNumbersToExclude);
                    sequenceNumberExpandedAndClause = "AND (" + sequenceNumberNotInClause + ")";
                }
                // The SQL text is run through string.Format. Any literal brace added to the query
                // must be doubled, or Format throws.
                sqlCommandText = string.Format(sqlCommandText, sequenceNumberExpandedAndClause, minSequenceNumberFilteringClause, boundaryFilteringClause);
                // These seven parameters match the placeholders present in every form of the
                // query. The three extra ones are added below only when there are exclusions.
                List<IDataParameter> parameterList = new List <IDataParameter>{ DataHelper.GetParameter("positionId", positionId),
                                                 DataHelper.GetParameter("date", date),
                                                 DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_JOBB_PRODUKSJON", "CA"),
                                                 DataHelper.GetParameter("REGTYPE_TILLEGG_MOT_MONSTRING", "CB"),
                                                 DataHelper.GetParameter("positionId1", positionId),
                                                 DataHelper.GetParameter("date1", date),
                                                 DataHelper.GetParameter("date2", date) };
                // The parameter is added only when its placeholder is present in the SQL, so the
                // parameters always match the command text.
                if (minSequenceNumberFilteringClause.Length > 0)
                {
                    // Added in the order minSequenceNr, date3, minSequenceNr1, which is the order
                    // their placeholders appear in the formatted text.
                    parameterList.Add(DataHelper.GetParameter("minSequenceNr", minSequenceNr));
                    parameterList.Add(DataHelper.GetParameter("date3", date));
                    parameterList.Add(DataHelper.GetParameter("minSequenceNr1", minSequenceNr));
                }
                IDataParameter[] parameters = parameterList.ToArray();
                if (transaction == null)
                {
                    reader = helper.ExecuteReader(CommandType.Text, sqlCommandText, parameters);
                }
                else
                {
                    reader = helper.ExecuteReader(transaction, CommandType.Text, sqlCommandText, parameters);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av siste gjeldende registrering mhp dato for ansatt med ID=" + positionId, ex);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av siste gjeldende registrering  mhp dato for ansatt med ID=" + positionId, ex);
            }
            try
            {
                // Continuing the example above: excluding {120, 125} with rows at date numbered
                // 110, 118 and 130, the subquery max is date and the boundary clause keeps only
                // 110 and 118, so ORDER BY desc returns 118. With no exclusions, 130 would be
                // returned.
                if (!reader.Read())
                {
                    // Also raised when the latest qualifying timestamp belongs only to CA or CB
                    // rows, since the subquery does not filter on stempling_type.
                    throw new DataNotFoundException("Registrering fantes ikke for ansatt med ID=" + positionId);
                }

                RegistreringReader registreringReader = new RegistreringReader(reader);

                registreringCargo = new RegistreringCargo(
                                                   registreringReader.Sekvensnummer,
                                                   registreringReader.AnsattNr,
                                                   registreringReader.Dato,
                                                   registreringReader.Tid,
                                                   registreringReader.StempVersjon,
                                                   registreringReader.Flagg,
                                                   registreringReader.StemplingErrorKode,
                                                   registreringReader.BpaMode,
                                                   registreringReader.StemplingType,
                                                   registreringReader.BpaCi,
                                                   registreringReader.BrukerId,
                                                   registreringReader.Opprettet,
                                                   registreringReader.StempKode,
                                                   registreringReader.StempPfelt1,
                                                   registreringReader.StempPfelt2,
                                                   registreringReader.StempPfelt3,
                                                   registreringReader.StempPfelt4,
                                                   registreringReader.StempPfelt5,
                                                   registreringReader.StempSkiftNr,
                                                   registreringReader.StempDelNr,
                                                   registreringReader.StempDelAntall,
                                                   registreringReader.StempAntall,
                                                   registreringReader.StempVrak,
                                                   registreringReader.Terminal,
                                                   registreringReader.StempFravaerskode,
                                                   registreringReader.StempOtKode,
                                                   registreringReader.StempReturDato,
                                                   registreringReader.StempReturTid,
                                                   registreringReader.KjaerneTid,
                                                   registreringReader.StempletDato,
                                                   registreringReader.StempTidRegnesSom,
                                                   registreringReader.StempJobbNr,
                                                   registreringReader.AlarmIdentifikasjon,
                                                   registreringReader.StempDatoRegnesSom,
                                                   registreringReader.StempKstedNr,
                                                   registreringReader.StempDatoTid,
                                                   registreringReader.DatoRegnesSom,
                                                   registreringReader.StemplingBegrunnelse);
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
        /// For å lagre en ny korreksjon til databasen
        /// </summary>
        /// <param name="cargo">Cargo med data som skal lagres i databasen</param>
        /// <param name="transaction">Transaksjonsobjektet som denne metoden skal benytte. null om oppdateringen ikke er del av en transaksjon</param>
        /// <returns>Returnerer sekvennummer for korreksjonen som ble lagret</returns>
        private long NyKorreksjon(KorreksjonCargo cargo, ITransactionHelper transaction)
        {
            // Private, and called in this class only by LagreKorreksjon when cargo.IsNew is true.
            Log.TraceEntry(new object[] { cargo, transaction });
            long sekvensNummer;
            // Holds the count that ExecuteNonQuery returns for the INSERT batch. It is checked
            // against zero after the try.
            int rowsAffected;

            // The 43 columns pair positionally with the 43 placeholders in VALUES, so a column
            // added to one list must go into the other at the same position. korr_sekvensnummer is
            // left out and is read back through the output parameter that SCOPE_IDENTITY() sets in
            // the trailing SELECT.
            string sqlCommandText = "INSERT INTO stempling_korreksjon (bruker_id,forrige_korr_nr,korr_type,korr_ansatt_nr,korr_dato,gm_tid,gm_stempling_type,gm_stemp_kode,gm_stemp_fravaerskode,gm_stemp_ot_kode,gm_stemp_jobb_nr,gm_stemp_pfelt1,gm_stemp_pfelt2,gm_stemp_pfelt3,gm_stemp_pfelt4,gm_stemp_pfelt5,gm_stemp_antall,gm_stemp_vrak,gm_stemp_skift_nr,gm_stemp_retur_dato,gm_stemp_retur_tid,ny_tid,ny_stempling_type,ny_stemp_kode,ny_stemp_fravaerskode,ny_stemp_ot_kode,ny_stemp_jobb_nr,ny_stemp_pfelt1,ny_stemp_pfelt2,ny_stemp_pfelt3,ny_stemp_pfelt4,ny_stemp_pfelt5,ny_stemp_antall,ny_stemp_vrak,ny_stemp_skift_nr,ny_stemp_retur_dato,ny_stemp_retur_tid,korr_opprettet,aarsak,gm_var_tillegg,ny_var_tillegg,gm_vt_antall,ny_vt_antall) VALUES (" + DataHelper.GetParameterName("BrukerId") + "," +
                                                    DataHelper.GetParameterName("ForrigeSekvensnummer") + "," + DataHelper.GetParameterName("KorreksjonsType") + "," +
                                                    DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("KorreksjonsDato") + "," +
                                                    DataHelper.GetParameterName("GmTid") + "," + DataHelper.GetParameterName("GmStemplingType") + "," +
                                                    DataHelper.GetParameterName("GmStempKode") + "," + DataHelper.GetParameterName("GmStempFravaerskode") + "," + DataHelper.GetParameterName("GmStempOtKode") + "," +
                                                    DataHelper.GetParameterName("GmStempJobbNr") + "," + DataHelper.GetParameterName("GmStempPfelt1") + "," + DataHelper.GetParameterName("GmStempPfelt2") + "," +
                                                    DataHelper.GetParameterName("GmStempPfelt3") + "," + DataHelper.GetParameterName("GmStempPfelt4") + "," + DataHelper.GetParameterName("GmStempPfelt5") + "," +
                                                    DataHelper.GetParameterName("GmStempAntall") + "," + DataHelper.GetParameterName("GmStempVrak") + "," + DataHelper.GetParameterName("GmStempSkiftNr") + "," +
                                                    DataHelper.GetParameterName("GmStempReturDato") + "," + DataHelper.GetParameterName("GmStempReturTid") + "," +
                                                    DataHelper.GetParameterName("NyTid") + "," + DataHelper.GetParameterName("NyStemplingType") + "," +
                                                    DataHelper.GetParameterName("NyStempKode") + "," + DataHelper.GetParameterName("NyStempFravaerskode") + "," + DataHelper.GetParameterName("NyStempOtKode") + "," +
                                                    DataHelper.GetParameterName("NyStempJobbNr") + "," + DataHelper.GetParameterName("NyStempPfelt1") + "," + DataHelper.GetParameterName("NyStempPfelt2") + "," +
                                                    DataHelper.GetParameterName("NyStempPfelt3") + "," + DataHelper.GetParameterName("NyStempPfelt4") + "," + DataHelper.GetParameterName("NyStempPfelt5") + "," +
                                                    DataHelper.GetParameterName("NyStempAntall") + "," + DataHelper.GetParameterName("NyStempVrak") + "," + DataHelper.GetParameterName("NyStempSkiftNr") + "," +
                                                    DataHelper.GetParameterName("NyStempReturDato") + "," + DataHelper.GetParameterName("NyStempReturTid") + "," +
                                                    DataHelper.GetParameterName("KorreksjonOpprettet") + "," +
                                                    DataHelper.GetParameterName("Aarsak") + "," + DataHelper.GetParameterName("GmVarTillegg") + "," +
                                                    DataHelper.GetParameterName("NyVarTillegg") + "," + DataHelper.GetParameterName("GmVarTilleggAntall") + "," + DataHelper.GetParameterName("NyVarTilleggAntall") + ") SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";
            // Only DbException is caught here. Other failures, such as converting the output
            // value, leave this method with their own type.
            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();
                // Min or empty cargo values are turned into database NULL by the DataHelper
                // converters. GmTid and NyTid are passed as they are.
                IDataParameter[] parameters = new[] {                                           DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(cargo.BrukerId)),
                                                                DataHelper.GetParameter("ForrigeSekvensnummer", DataHelper.DecimalMin2dcnull(cargo.ForrigeSekvensnummer)),
                                                                DataHelper.GetParameter("KorreksjonsType", DataHelper.IntMin2inull(cargo.KorreksjonsType)),
                                                                DataHelper.GetParameter("AnsattNr", DataHelper.DecimalMin2dcnull(cargo.AnsattNr)),
                                                                DataHelper.GetParameter("KorreksjonsDato", DataHelper.EmptyDateTime2Null(cargo.KorreksjonsDato)),
                                                                DataHelper.GetParameter("GmTid", cargo.GmTid),
                                                                DataHelper.GetParameter("GmStemplingType", DataHelper.EmptyString2Null(cargo.GmStemplingType)),
                                                                DataHelper.GetParameter("GmStempKode", DataHelper.IntMin2inull(cargo.GmStempKode)),
                                                                DataHelper.GetParameter("GmStempFravaerskode", DataHelper.IntMin2inull(cargo.GmStempFravaerskode)),
                                                                DataHelper.GetParameter("GmStempOtKode", DataHelper.IntMin2inull(cargo.GmStempOtKode)),
                                                                DataHelper.GetParameter("GmStempJobbNr", DataHelper.DecimalMin2dcnull(cargo.GmStempJobbNr)),
                                                                DataHelper.GetParameter("GmStempPfelt1", DataHelper.EmptyString2Null(cargo.GmStempPfelt1)),
                                                                DataHelper.GetParameter("GmStempPfelt2", DataHelper.EmptyString2Null(cargo.GmStempPfelt2)),
                                                                DataHelper.GetParameter("GmStempPfelt3", DataHelper.EmptyString2Null(cargo.GmStempPfelt3)),
                                                                DataHelper.GetParameter("GmStempPfelt4", DataHelper.EmptyString2Null(cargo.GmStempPfelt4)),
                                                                DataHelper.GetParameter("GmStempPfelt5", DataHelper.EmptyString2Null(cargo.GmStempPfelt5)),
                                                                DataHelper.GetParameter("GmStempAntall", DataHelper.DoubleMinToDBNull(cargo.GmStempAntall)),
                                                                DataHelper.GetParameter("GmStempVrak", DataHelper.DoubleMinToDBNull(cargo.GmStempVrak)),
                                                                DataHelper.GetParameter("GmStempSkiftNr", DataHelper.IntMin2inull(cargo.GmStempSkiftNr)),
                                                                DataHelper.GetParameter("GmStempReturDato", DataHelper.EmptyDateTime2Null(cargo.GmStempReturDato)),
                                                                DataHelper.GetParameter("GmStempReturTid", DataHelper.EmptyDateTime2Null(cargo.GmStempReturTid)),
                                                                DataHelper.GetParameter("NyTid", cargo.NyTid),
                                                                DataHelper.GetParameter("NyStemplingType", DataHelper.EmptyString2Null(cargo.NyStemplingType)),
                                                                DataHelper.GetParameter("NyStempKode", DataHelper.IntMin2inull(cargo.NyStempKode)),
                                                                DataHelper.GetParameter("NyStempFravaerskode", DataHelper.IntMin2inull(cargo.NyStempFravaerskode)),
                                                                DataHelper.GetParameter("NyStempOtKode", DataHelper.IntMin2inull(cargo.NyStempOtKode)),
                                                                DataHelper.GetParameter("NyStempJobbNr", DataHelper.DecimalMin2dcnull(cargo.NyStempJobbNr)),
                                                                DataHelper.GetParameter("NyStempPfelt1", DataHelper.EmptyString2Null(cargo.NyStempPfelt1)),
                                                                DataHelper.GetParameter("NyStempPfelt2", DataHelper.EmptyString2Null(cargo.NyStempPfelt2)),
                                                                DataHelper.GetParameter("NyStempPfelt3", DataHelper.EmptyString2Null(cargo.NyStempPfelt3)),
                                                                DataHelper.GetParameter("NyStempPfelt4", DataHelper.EmptyString2Null(cargo.NyStempPfelt4)),
                                                                DataHelper.GetParameter("NyStempPfelt5", DataHelper.EmptyString2Null(cargo.NyStempPfelt5)),
                                                                DataHelper.GetParameter("NyStempAntall", DataHelper.DoubleMinToDBNull(cargo.NyStempAntall)),
                                                                DataHelper.GetParameter("NyStempVrak", DataHelper.DoubleMinToDBNull(cargo.NyStempVrak)),
                                                                DataHelper.GetParameter("NyStempSkiftNr", DataHelper.IntMin2inull(cargo.NyStempSkiftNr)),
                                                                DataHelper.GetParameter("NyStempReturDato", DataHelper.EmptyDateTime2Null(cargo.NyStempReturDato)),
                                                                DataHelper.GetParameter("NyStempReturTid", DataHelper.EmptyDateTime2Null(cargo.NyStempReturTid)),
                                                                DataHelper.GetParameter("KorreksjonOpprettet", DataHelper.EmptyDateTime2Null(cargo.KorreksjonOpprettet)),
                                                                DataHelper.GetParameter("Aarsak", DataHelper.EmptyString2Null(cargo.Aarsak)),
                                                                DataHelper.GetParameter("GmVarTillegg", DataHelper.EmptyString2Null(cargo.GmVarTillegg)),
                                                                DataHelper.GetParameter("NyVarTillegg", DataHelper.EmptyString2Null(cargo.NyVarTillegg)),
                                                                DataHelper.GetParameter("GmVarTilleggAntall", DataHelper.DoubleMinToDBNull(cargo.GmVarTilleggAntall)),
                                                                DataHelper.GetParameter("NyVarTilleggAntall", DataHelper.DoubleMinToDBNull(cargo.NyVarTilleggAntall)),
                                                                DataHelper.GetParameter("output", GeneralDbType.BigInt, 8, ParameterDirection.Output)
                                };
                // The insert and the SCOPE_IDENTITY() that gives the new sequence number run as
                // one batch, in the transaction when one is given.
                rowsAffected = transaction == null
                                       ? helper.ExecuteNonQuery(CommandType.Text, sqlCommandText, parameters)
                                       : helper.ExecuteNonQuery(transaction, CommandType.Text, sqlCommandText, parameters);
                // The output parameter must stay the last array element, because its value is read
                // by index Length - 1. A parameter added after it would be the one converted here
                // instead.
                sekvensNummer = Convert.ToInt64(parameters[parameters.Length - 1].Value);
            }
            catch (DbException ex)
            {
                // Only the database message text is kept; no inner exception is attached.
                throw new CouldNotSaveDataException("Lagre korreksjon feilet: Ansattnr=" + cargo.AnsattNr + "Feilmelding:" + ex.Message);
            }

            // A zero row count is reported as a save failure, not as silent success.
            if (rowsAffected == 0)
            {
                // Reached after a batch that reported no affected rows. The sequence number read
                // above is then discarded.
                throw new CouldNotSaveDataException("Lagre korreksjon feilet: Ansattnr=" + cargo.AnsattNr);
            }

            Log.TraceExit(sekvensNummer);
            return sekvensNummer;
        }

        /// <summary>
        /// For å lagre endringer på en existerende korreksjon til databasen
        /// </summary>
        /// <param name="cargo">Cargo med data som skal lagres i databasen</param>
        /// <param name="transaction">Transaksjonsobjektet som denne metoden skal benytte. null om oppdateringen ikke er del av en transaksjon</param>
        /// <returns>Returnerer sekvennummer for korreksjonen som ble lagret</returns>
        private long RedigerKorreksjon(KorreksjonCargo cargo, ITransactionHelper transaction)
        {
            // Private, and called in this class only by LagreKorreksjon when cargo.IsNew is false.
            // The cargo must already carry the korr_sekvensnummer of an existing row.
            Log.TraceEntry(new object[] { cargo, transaction });

            long sekvensNummer;
            int rowsAffected;

            // The placeholder names for the pfelt columns are shifted by one (gm_stemp_pfelt1
            // takes GmStempPfelt2, and so on up to Pfelt6), and the parameter list below uses the
            // same shift. The column-to-placeholder pairing here and the name-to-cargo-field
            // pairing in the array must be changed together, or values land in the wrong column.
            string sqlCommandText = "UPDATE stempling_korreksjon SET bruker_id=" + DataHelper.GetParameterName("BrukerId1")
                + ",forrige_korr_nr=" + DataHelper.GetParameterName("ForrigeSekvensnummer1") + ",korr_type=" + DataHelper.GetParameterName("KorreksjonsType1")
                + ",korr_ansatt_nr=" + DataHelper.GetParameterName("AnsattNr1") + ",korr_dato=" + DataHelper.GetParameterName("KorreksjonsDato1")
                + ",gm_tid=" + DataHelper.GetParameterName("GmTid1") + ",gm_stempling_type=" + DataHelper.GetParameterName("GmStemplingType1") + ",gm_stemp_kode=" + DataHelper.GetParameterName("GmStempKode1")
                + ",gm_stemp_fravaerskode=" + DataHelper.GetParameterName("GmStempFravaerskode1") + ",gm_stemp_ot_kode=" + DataHelper.GetParameterName("GmStempOtKode1")
                + ",gm_stemp_jobb_nr=" + DataHelper.GetParameterName("GmStempJobbNr1") + ",gm_stemp_pfelt1=" + DataHelper.GetParameterName("GmStempPfelt2")
                + ",gm_stemp_pfelt2=" + DataHelper.GetParameterName("GmStempPfelt3") + ",gm_stemp_pfelt3=" + DataHelper.GetParameterName("GmStempPfelt4")
                + ",gm_stemp_pfelt4=" + DataHelper.GetParameterName("GmStempPfelt5") + ",gm_stemp_pfelt5=" + DataHelper.GetParameterName("GmStempPfelt6")
                + ",gm_stemp_antall=" + DataHelper.GetParameterName("GmStempAntall1") + ",gm_stemp_vrak=" + DataHelper.GetParameterName("GmStempVrak1")
                + ",gm_stemp_skift_nr=" + DataHelper.GetParameterName("GmStempSkiftNr1") + ",gm_stemp_retur_dato=" + DataHelper.GetParameterName("GmStempReturDato1")
                + ",gm_stemp_retur_tid=" + DataHelper.GetParameterName("GmStempReturTid1") + ",ny_tid=" + DataHelper.GetParameterName("NyTid1")
                + ",ny_stempling_type=" + DataHelper.GetParameterName("NyStemplingType1") + ",ny_stemp_kode=" + DataHelper.GetParameterName("NyStempKode1")
                + ",ny_stemp_fravaerskode=" + DataHelper.GetParameterName("NyStempFravaerskode1") + ",ny_stemp_ot_kode=" + DataHelper.GetParameterName("NyStempOtKode1")
                + ",ny_stemp_jobb_nr=" + DataHelper.GetParameterName("NyStempJobbNr1") + ",ny_stemp_pfelt1=" + DataHelper.GetParameterName("NyStempPfelt2")
                + ",ny_stemp_pfelt2=" + DataHelper.GetParameterName("NyStempPfelt3") + ",ny_stemp_pfelt3=" + DataHelper.GetParameterName("NyStempPfelt4")
                + ",ny_stemp_pfelt4=" + DataHelper.GetParameterName("NyStempPfelt5") + ",ny_stemp_pfelt5=" + DataHelper.GetParameterName("NyStempPfelt6")
                + ",ny_stemp_antall=" + DataHelper.GetParameterName("NyStempAntall1") + ",ny_stemp_vrak=" + DataHelper.GetParameterName("NyStempVrak1")
                + ",ny_stemp_skift_nr=" + DataHelper.GetParameterName("NyStempSkiftNr1") + ",ny_stemp_retur_dato=" + DataHelper.GetParameterName("NyStempReturDato1")
                + ",ny_stemp_retur_tid=" + DataHelper.GetParameterName("NyStempReturTid1") + ",korr_opprettet=" + DataHelper.GetParameterName("KorreksjonOpprettet1")
                + ",aarsak=" + DataHelper.GetParameterName("Aarsak1") + ",gm_var_tillegg=" + DataHelper.GetParameterName("GmVarTillegg1")
                + ",ny_var_tillegg=" + DataHelper.GetParameterName("NyVarTillegg1") + ",gm_vt_antall=" + DataHelper.GetParameterName("GmVarTilleggAntall1")
                + ",ny_vt_antall=" + DataHelper.GetParameterName("NyVarTilleggAntall1") + " WHERE korr_sekvensnummer= " + DataHelper.GetParameterName("Sekvensnummer");
            // As in NyKorreksjon, only DbException is wrapped.
            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();
                // Sekvensnummer, the last entry, binds the WHERE key, and every other entry sets a
                // column. The whole row is therefore rewritten from the cargo, including
                // bruker_id, korr_opprettet and aarsak, and a cargo field that the converters turn
                // into NULL overwrites what was stored.
                IDataParameter[] parameters = new[] {                                                                DataHelper.GetParameter("BrukerId1", DataHelper.EmptyString2Null(cargo.BrukerId)),
                                                                DataHelper.GetParameter("ForrigeSekvensnummer1", DataHelper.DecimalMin2dcnull(cargo.ForrigeSekvensnummer)),
                                                                DataHelper.GetParameter("KorreksjonsType1", DataHelper.IntMin2inull(cargo.KorreksjonsType)),
                                                                DataHelper.GetParameter("AnsattNr1", DataHelper.DecimalMin2dcnull(cargo.AnsattNr)),
                                                                DataHelper.GetParameter("KorreksjonsDato1", DataHelper.EmptyDateTime2Null(cargo.KorreksjonsDato)),
                                                                DataHelper.GetParameter("GmTid1", cargo.GmTid),
                                                                DataHelper.GetParameter("GmStemplingType1", DataHelper.EmptyString2Null(cargo.GmStemplingType)),
                                                                DataHelper.GetParameter("GmStempKode1", DataHelper.IntMin2inull(cargo.GmStempKode)),
                                                                DataHelper.GetParameter("GmStempFravaerskode1", DataHelper.IntMin2inull(cargo.GmStempFravaerskode)),
                                                                DataHelper.GetParameter("GmStempOtKode1", DataHelper.IntMin2inull(cargo.GmStempOtKode)),
                                                                DataHelper.GetParameter("GmStempJobbNr1", DataHelper.DecimalMin2dcnull(cargo.GmStempJobbNr)),
                                                                DataHelper.GetParameter("GmStempPfelt2", DataHelper.EmptyString2Null(cargo.GmStempPfelt1)),
                                                                DataHelper.GetParameter("GmStempPfelt3", DataHelper.EmptyString2Null(cargo.GmStempPfelt2)),
                                                                DataHelper.GetParameter("GmStempPfelt4", DataHelper.EmptyString2Null(cargo.GmStempPfelt3)),
                                                                DataHelper.GetParameter("GmStempPfelt5", DataHelper.EmptyString2Null(cargo.GmStempPfelt4)),
                                                                DataHelper.GetParameter("GmStempPfelt6", DataHelper.EmptyString2Null(cargo.GmStempPfelt5)),
                                                                DataHelper.GetParameter("GmStempAntall1", DataHelper.DoubleMinToDBNull(cargo.GmStempAntall)),
                                                                DataHelper.GetParameter("GmStempVrak1", DataHelper.DoubleMinToDBNull(cargo.GmStempVrak)),
                                                                DataHelper.GetParameter("GmStempSkiftNr1", DataHelper.IntMin2inull(cargo.GmStempSkiftNr)),
                                                                DataHelper.GetParameter("GmStempReturDato1", DataHelper.EmptyDateTime2Null(cargo.GmStempReturDato)),
                                                                DataHelper.GetParameter("GmStempReturTid1", DataHelper.EmptyDateTime2Null(cargo.GmStempReturTid)),
                                                                DataHelper.GetParameter("NyTid1", cargo.NyTid),
                                                                DataHelper.GetParameter("NyStemplingType1", DataHelper.EmptyString2Null(cargo.NyStemplingType)),
                                                                DataHelper.GetParameter("NyStempKode1", DataHelper.IntMin2inull(cargo.NyStempKode)),
                                                                DataHelper.GetParameter("NyStempFravaerskode1", DataHelper.IntMin2inull(cargo.NyStempFravaerskode)),
                                                                DataHelper.GetParameter("NyStempOtKode1", DataHelper.IntMin2inull(cargo.NyStempOtKode)),
                                                                DataHelper.GetParameter("NyStempJobbNr1", DataHelper.DecimalMin2dcnull(cargo.NyStempJobbNr)),
                                                                DataHelper.GetParameter("NyStempPfelt2", DataHelper.EmptyString2Null(cargo.NyStempPfelt1)),
                                                                DataHelper.GetParameter("NyStempPfelt3", DataHelper.EmptyString2Null(cargo.NyStempPfelt2)),
                                                                DataHelper.GetParameter("NyStempPfelt4", DataHelper.EmptyString2Null(cargo.NyStempPfelt3)),
                                                                DataHelper.GetParameter("NyStempPfelt5", DataHelper.EmptyString2Null(cargo.NyStempPfelt4)),
                                                                DataHelper.GetParameter("NyStempPfelt6", DataHelper.EmptyString2Null(cargo.NyStempPfelt5)),
                                                                DataHelper.GetParameter("NyStempAntall1", DataHelper.DoubleMinToDBNull(cargo.NyStempAntall)),
                                                                DataHelper.GetParameter("NyStempVrak1", DataHelper.DoubleMinToDBNull(cargo.NyStempVrak)),
                                                                DataHelper.GetParameter("NyStempSkiftNr1", DataHelper.IntMin2inull(cargo.NyStempSkiftNr)),
                                                                DataHelper.GetParameter("NyStempReturDato1", DataHelper.EmptyDateTime2Null(cargo.NyStempReturDato)),
                                                                DataHelper.GetParameter("NyStempReturTid1", DataHelper.EmptyDateTime2Null(cargo.NyStempReturTid)),
                                                                DataHelper.GetParameter("KorreksjonOpprettet1", DataHelper.EmptyDateTime2Null(cargo.KorreksjonOpprettet)),
                                                                DataHelper.GetParameter("Aarsak1", DataHelper.EmptyString2Null(cargo.Aarsak)),
                                                                DataHelper.GetParameter("GmVarTillegg1", DataHelper.EmptyString2Null(cargo.GmVarTillegg)),
                                                                DataHelper.GetParameter("NyVarTillegg1", DataHelper.EmptyString2Null(cargo.NyVarTillegg)),
                                                                DataHelper.GetParameter("GmVarTilleggAntall1", DataHelper.DoubleMinToDBNull(cargo.GmVarTilleggAntall)),
                                                                DataHelper.GetParameter("NyVarTilleggAntall1", DataHelper.DoubleMinToDBNull(cargo.NyVarTilleggAntall)),
                                                                DataHelper.GetParameter("Sekvensnummer", DataHelper.DoubleMinToDBNull(cargo.Sekvensnummer))};
                // An UPDATE that matches no korr_sekvensnummer affects zero rows and is reported
                // as a failure below.
                rowsAffected = transaction == null
                                       ? helper.ExecuteNonQuery(CommandType.Text, sqlCommandText, parameters)
                                       : helper.ExecuteNonQuery(transaction, CommandType.Text, sqlCommandText, parameters);
                // The returned number is the cargo's own. It is not read back from the database.
                sekvensNummer = cargo.Sekvensnummer;
            }
            catch (DbException ex)
            {
                // Only the database message text is kept, with no inner exception.
                throw new CouldNotSaveDataException("Lagre (endre) korreksjon feilet: Ansattnr=" + cargo.AnsattNr + "Feilmelding:" + ex.Message);
            }

            if (rowsAffected == 0)
            {
                throw new CouldNotSaveDataException("Lagre (endre) korreksjon feilet: Ansattnr=" + cargo.AnsattNr);
            }

            Log.TraceExit(sekvensNummer);
            return sekvensNummer;
        }
    }
}
