/*
 * Reads one employee's stamp rows from the stemplinger table and returns them as a
 * RegistreringsListe of RegistreringCargo objects, limited to a time window that starts at a given
 * moment. Each public method builds one SQL statement. Its subquery finds the nearest boundary row
 * with certain stempling_type codes, either after the date (forward methods) or before it
 * (backward methods), and the outer query returns every row between the date and that boundary in
 * ascending stemp_dato_tid order. The Untatt variants also leave one sequence number out of both
 * the boundary search and the result. Every method follows the same steps: bind named parameters,
 * run a reader with or without the caller's transaction, map each row through RegistreringReader,
 * wrap failures in CouldNotFetchDataException, and close the reader in finally.
 */
using System;
using System.Data;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Registrering;

namespace Calmeria.DataAccess
{
   /// <summary>
   /// Holds no instance state. Each call gets its own data helper and reader, so one instance can
   /// serve repeated calls.
   /// </summary>
   public class OppmoeteSqlDB : AbstractDataAccess
   {
      #region attributes 
      /// <summary>
      /// Oppsett av Log4Net
      /// </summary>
      private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(OppmoeteSqlDB));
      #endregion

      /// <summary>
      /// Default constructor
      /// </summary>
      public OppmoeteSqlDB()
      {
         // Does nothing but tracing, since the class keeps no fields to set up.
         Log.TraceEntry();

         Log.TraceExit();		// standard exit
      }


      /// <summary>
      /// Return "Registreringsliste" which includes all Registreringer for the Ansatte WITH ansattNr
      /// starting on date and until next "registrering" type= "register ut". 
      /// </summary>
      /// <param name="positionId">ID som skal returneres.</param>
      /// <param name="date">Date from when Registreringer should be collected.</param>
      /// <param name="transaction">Transaction to perform query within, if pressent.</param>
      public RegistreringsListe ListRegistreringerFremoverTilOgMedUt_FravaerUt(long positionId, DateTime date, ITransactionHelper transaction)
      {
         // Logs the arguments, including the transaction, which may be null.
         Log.TraceEntry(new object[] { positionId, date, transaction });

         // Created before the query runs, so a query that matches nothing returns an empty list
         // rather than null.
         RegistreringsListe registreringsliste = new RegistreringsListe();

         IDataReader reader = null;
         // A fresh helper is taken on each call, and nothing from it is kept between calls.
         IDataHelper dataHelper = DataHelper.GetDataHelperObject();

         // Example: date = 08:00, and the employee has rows at 08:00, 09:00, 10:00 with the type
         // bound as REGTYPE_UT, 11:00, and 12:00 with the type bound as REGTYPE_FRAVAER_UT. The
         // subquery gives min = 10:00, so the result is the 09:00 and 10:00 rows. The 08:00 row is
         // left out because the comparison is strictly greater. If no boundary row exists after
         // the date, the subquery yields NULL, the <= test is never true, and the list comes back
         // empty. Rows that share the boundary timestamp are all included.
         string sql = "SELECT * From stemplinger WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND stemp_dato_tid > " + DataHelper.GetParameterName("date") +
                      " AND stemp_dato_tid <= (SELECT min(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND stemp_dato_tid > " + DataHelper.GetParameterName("date1") +
                      " AND (stempling_type = " + DataHelper.GetParameterName("REGTYPE_UT") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT") + " )) ORDER By stemp_dato_tid";

         try
         {
            // The subquery gets its own copies of the employee number and date (positionId1,
            // date1), so every placeholder in the SQL text has exactly one entry here. Names and
            // count must stay in step with the string above. Both date copies go through
            // DateTime2dbDateTimeFormat, so the outer filter and the subquery compare against the
            // same formatted value.
            IDataParameter[] parameters = new IDataParameter[] {
                                                   DataHelper.GetParameter("positionId", positionId), 
                                                   DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("positionId1", positionId), 
                                                   DataHelper.GetParameter("date1", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("REGTYPE_UT", "B2"),
                                                   DataHelper.GetParameter("REGTYPE_FRAVAER_UT", "B5")
                                                };
            // With no transaction, the query runs on its own. Otherwise it runs inside the
            // caller's transaction, which lets it see that transaction's uncommitted changes.
            if (transaction == null)
            {
               reader = dataHelper.ExecuteReader(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
               reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            // Rows are numbered from 1 in the order the query returns them, which is ascending
            // stemp_dato_tid. Here that puts the boundary row last.
            int index = 1;

            while (reader.Read())
            {
               // Wraps the reader's current row, so it must be created inside the loop after each
               // successful Read.
               RegistreringReader reg = new RegistreringReader(reader);

               // The arguments are positional. Their order must match the RegistreringCargo
               // constructor's parameter list exactly, and the same list is repeated in every
               // method of this class.
               RegistreringCargo registrering = new RegistreringCargo(
                  reg.Sekvensnummer, reg.AnsattNr, reg.Dato,
                  reg.Tid, reg.StempVersjon, reg.Flagg, reg.StemplingErrorKode,
                  reg.BpaMode, reg.StemplingType, reg.BpaCi, reg.BrukerId, reg.Opprettet,
                  reg.StempKode, reg.StempPfelt1, reg.StempPfelt2, reg.StempPfelt3,
                  reg.StempPfelt4, reg.StempPfelt5, reg.StempSkiftNr, reg.StempDelNr, reg.StempDelAntall,
                  reg.StempAntall, reg.StempVrak, reg.Terminal, reg.StempFravaerskode,
                  reg.StempOtKode, reg.StempReturDato, reg.StempReturTid, reg.KjaerneTid,
                  reg.StempletDato, reg.StempTidRegnesSom, reg.StempJobbNr, reg.AlarmIdentifikasjon,
                  reg.StempDatoRegnesSom, reg.StempKstedNr, reg.StempDatoTid, reg.DatoRegnesSom,
                  reg.StemplingBegrunnelse
               );

               // With the example above, the result is 1 → 09:00 and 2 → 10:00.
               registreringsliste.Add(index++, registrering);
            }
         }
         catch (System.Data.Common.DbException dbe)
         {
            // Only the database message and the employee number are kept. The original DbException
            // is not passed on as the inner exception.
            throw new CouldNotFetchDataException("List registreringsliste (ListRegistreringerFremoverTilOgMedUt_FravaerUt) feilet: Ansattnr=" + positionId + "Feilmelding:" + dbe.Message);
         }
         catch (Exception e)
         {
            // Any other failure, such as one while mapping a row, is wrapped with the original
            // exception kept as inner, so its stack trace survives.
            throw new CouldNotFetchDataException("Feil oppsto under henting av registreringliste(ListRegistreringerFremoverTilOgMedUt_FravaerUt), for ansatt med ID=" + positionId, e);
         }
         finally
         {
            // Reader is still null if parameter building or ExecuteReader threw, so the close is
            // skipped in that case. Otherwise it is closed whether the loop finished or failed.
            if (reader != null)
            {
               reader.Close();
            }
         }

         // Reached only on success. An exception leaves the method before this trace.
         Log.TraceExit(registreringsliste);

         return registreringsliste;
      }


      /// <summary>
      /// Return "Registreringsliste" which includes all Registreringer for the Ansatte WITH ansattNr
      /// starting on date and until next "registrering" type= "register ut". BUT UNTATT THE Sekvensnummer.
      /// </summary>
      /// <param name="positionId">ID som skal returneres.</param>
      /// <param name="date">Date from when Registreringer should be collected.</param>
      /// <param name="transaction">Transaction to perform query within, if pressent.</param>
      public RegistreringsListe ListRegistreringerFremoverTilOgMedUt_FravaerUtUntattSekvensnummer(long positionId, DateTime date, long sekvensNummer, ITransactionHelper transaction)
      {
         // sekvensNummer is the one row to leave out, matched against the sekvensnummer column.
         Log.TraceEntry(new object[] { positionId, date, sekvensNummer, transaction });

         // Empty list on no match, as in the method above.
         RegistreringsListe registreringsliste = new RegistreringsListe();

         IDataReader reader = null;
         IDataHelper dataHelper = DataHelper.GetDataHelperObject();

         // The excluded sequence number is tested twice. Inside the subquery, it stops that row
         // from acting as the boundary. In the outer query, it stops the row from being returned.
         // Example: date = 08:00, rows at 09:00, 10:00 (type REGTYPE_UT, sekvensnummer 42) and
         // 12:00 (type REGTYPE_UT). With sekvensNummer = 42, the boundary moves to 12:00, and the
         // result is the 09:00 and 12:00 rows, with the 10:00 row dropped.
         string sql = "SELECT * From stemplinger WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND stemp_dato_tid > " + DataHelper.GetParameterName("date") +
                      " AND stemp_dato_tid <= (SELECT min(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND stemp_dato_tid > " + DataHelper.GetParameterName("date1") +
                      " AND (stempling_type = " + DataHelper.GetParameterName("REGTYPE_UT") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT") + " ) AND sekvensnummer <> " + DataHelper.GetParameterName("sekvensNummer") + ") AND sekvensnummer <> " 
                                    + DataHelper.GetParameterName("sekvensNummer1") + " ORDER By stemp_dato_tid";

         try
         {
            // The two sekvensNummer entries carry the same value, one for each placeholder in the
            // text. Removing either would leave a placeholder unbound.
            IDataParameter[] parameters = new IDataParameter[] {
                                                   DataHelper.GetParameter("positionId", positionId), 
                                                   DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("positionId1", positionId), 
                                                   DataHelper.GetParameter("date1", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("REGTYPE_UT", "B2"),
                                                   DataHelper.GetParameter("REGTYPE_FRAVAER_UT", "B5"),
                                                   DataHelper.GetParameter("sekvensNummer", sekvensNummer),
                                                   DataHelper.GetParameter("sekvensNummer1", sekvensNummer)
                                                };
            // Same transaction choice as in the other methods: run standalone when null, otherwise
            // inside the caller's transaction.
            if (transaction == null)
            {
               reader = dataHelper.ExecuteReader(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
               reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            // Numbered from 1 in ascending time, skipping the excluded row, so the numbers have no
            // gap where it was.
            int index = 1;

            while (reader.Read())
            {
               RegistreringReader reg = new RegistreringReader(reader);

               // Same positional mapping as in every method here, and it must follow the cargo
               // constructor's order.
               RegistreringCargo registrering = new RegistreringCargo(
                  reg.Sekvensnummer, reg.AnsattNr, reg.Dato,
                  reg.Tid, reg.StempVersjon, reg.Flagg, reg.StemplingErrorKode,
                  reg.BpaMode, reg.StemplingType, reg.BpaCi, reg.BrukerId, reg.Opprettet,
                  reg.StempKode, reg.StempPfelt1, reg.StempPfelt2, reg.StempPfelt3,
                  reg.StempPfelt4, reg.StempPfelt5, reg.StempSkiftNr, reg.StempDelNr, reg.StempDelAntall,
                  reg.StempAntall, reg.StempVrak, reg.Terminal, reg.StempFravaerskode,
                  reg.StempOtKode, reg.StempReturDato, reg.StempReturTid, reg.KjaerneTid,
                  reg.StempletDato, reg.StempTidRegnesSom, reg.StempJobbNr, reg.AlarmIdentifikasjon,
                  reg.StempDatoRegnesSom, reg.StempKstedNr, reg.StempDatoTid, reg.DatoRegnesSom,
                  reg.StemplingBegrunnelse
               );

               registreringsliste.Add(index++, registrering);
            }
         }
         catch (System.Data.Common.DbException dbe)
         {
            // The message names the method without the Untatt suffix, so it reads the same as the
            // first method's message.
            throw new CouldNotFetchDataException("List registreringsliste (ListRegistreringerFremoverTilOgMedUt_FravaerUt) feilet: Ansattnr=" + positionId + "Feilmelding:" + dbe.Message);
         }
         catch (Exception e)
         {
            // Wraps non-database failures and keeps the original exception as inner.
            throw new CouldNotFetchDataException("Feil oppsto under henting av registreringliste(ListRegistreringerFremoverTilOgMedUt_FravaerUt), for ansatt med ID=" + positionId, e);
         }
         finally
         {
            // Closes the reader only if ExecuteReader returned one.
            if (reader != null)
            {
               reader.Close();
            }
         }

         Log.TraceExit(registreringsliste);

         return registreringsliste;
      }

      
      /// <summary>
      /// Return "Registreringsliste" which includes all Registreringer for the Ansatte WITH ansattNr
      /// starting on date and until next "registrering" type= "register inn" or "register ut".
      /// </summary>
      /// <param name="positionId">ID som skal returneres.</param>
      /// <param name="date">Date from when Registreringer should be collected.</param>
      /// <param name="transaction">Transaction to perform query within, if pressent.</param>
      public RegistreringsListe ListRegistreringerFremoverTilOgMedInn_Ut_FravaerInnUt(long positionId, DateTime date, ITransactionHelper transaction)
      {
         // Logs the arguments on entry.
         Log.TraceEntry(new object[] { positionId, date, transaction });

         RegistreringsListe registreringsliste = new RegistreringsListe();

         IDataReader reader = null;
         IDataHelper dataHelper = DataHelper.GetDataHelperObject();

         // The boundary is the first row after the date whose type is any of the four bound codes:
         // inn, fravaer inn, ut or fravaer ut. Example: date = 08:00, rows at 09:00 (other type),
         // 10:00 (REGTYPE_INN) and 11:00 (REGTYPE_UT). The result is 09:00 and 10:00, because the
         // earlier of the two kinds ends the window.
         string sql = "SELECT * From stemplinger WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND stemp_dato_tid > " + DataHelper.GetParameterName("date") +
                      " AND stemp_dato_tid <= (SELECT min(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND stemp_dato_tid > " + DataHelper.GetParameterName("date1") +
                      " AND (stempling_type = " + DataHelper.GetParameterName("REGTYPE_INN") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_INN") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_UT") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT") + " )) ORDER By stemp_dato_tid";


         try
         {
            // Four type codes are bound here. Each needs its own entry to match a placeholder in
            // the OR list of the subquery.
            IDataParameter[] parameters = new IDataParameter[] {
                                                   DataHelper.GetParameter("positionId", positionId), 
                                                   DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("positionId1", positionId), 
                                                   DataHelper.GetParameter("date1", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("REGTYPE_INN", "B1"),
                                                   DataHelper.GetParameter("REGTYPE_FRAVAER_INN", "B4"),
                                                   DataHelper.GetParameter("REGTYPE_UT", "B2"),
                                                   DataHelper.GetParameter("REGTYPE_FRAVAER_UT", "B5")
                                                };
            // The transaction, if given, is passed through to the reader.
            if (transaction == null)
            {
               reader = dataHelper.ExecuteReader(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
               reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            // Numbering starts at 1, and the last entry is the boundary row when one exists.
            int index = 1;

            while (reader.Read())
            {
               RegistreringReader reg = new RegistreringReader(reader);

               // Same column-to-constructor mapping as in the other methods.
               RegistreringCargo registrering = new RegistreringCargo(
                  reg.Sekvensnummer, reg.AnsattNr, reg.Dato,
                  reg.Tid, reg.StempVersjon, reg.Flagg, reg.StemplingErrorKode,
                  reg.BpaMode, reg.StemplingType, reg.BpaCi, reg.BrukerId, reg.Opprettet,
                  reg.StempKode, reg.StempPfelt1, reg.StempPfelt2, reg.StempPfelt3,
                  reg.StempPfelt4, reg.StempPfelt5, reg.StempSkiftNr, reg.StempDelNr, reg.StempDelAntall,
                  reg.StempAntall, reg.StempVrak, reg.Terminal, reg.StempFravaerskode,
                  reg.StempOtKode, reg.StempReturDato, reg.StempReturTid, reg.KjaerneTid,
                  reg.StempletDato, reg.StempTidRegnesSom, reg.StempJobbNr, reg.AlarmIdentifikasjon,
                  reg.StempDatoRegnesSom, reg.StempKstedNr, reg.StempDatoTid, reg.DatoRegnesSom,
                  reg.StemplingBegrunnelse
               );

               registreringsliste.Add(index++, registrering);
            }
         }
         catch (System.Data.Common.DbException dbe)
         {
            // Keeps only the database message. No inner exception is attached.
            throw new CouldNotFetchDataException("List registreringsliste (ListRegistreringerFremoverTilOgMedInn_Ut_FravaerInnUt) feilet: Ansattnr=" + positionId + "Feilmelding:" + dbe.Message);
         }
         catch (Exception e)
         {
            // Other failures are wrapped with their cause.
            throw new CouldNotFetchDataException("Feil oppsto under henting av registreringliste(ListRegistreringerFremoverTilOgMedInn_Ut_FravaerInnUt), for ansatt med ID=" + positionId, e);
         }
         finally
         {
            // Skipped when the reader was never created.
            if (reader != null)
            {
               reader.Close();
            }
         }

         Log.TraceExit(registreringsliste);

         return registreringsliste;
      }

      
      /// <summary>
      /// Return "Registreringsliste" which includes all Registreringer for the Ansatte WITH ansattNr
      /// starting on date and goign BACKWARDS until "registrering" type= "registrer inn" is found
      /// "Registreringsliste" SHOULD NOT include the "registrering" where we are starting from.
      /// </summary>    
      /// <param name="positionId">ID som skal returneres.</param>
      /// <param name="date">Date from when Registreringer should be collected and going backwards in time.</param>
      /// <param name="transaction">Transaction to perform query within, if pressent.</param>
      public RegistreringsListe ListRegistreringerBakoverTilOgMedInn_FravaerInn(long positionId, DateTime date, ITransactionHelper transaction)
      {
         // Logs the arguments on entry.
         Log.TraceEntry(new object[] { positionId, date, transaction });

         RegistreringsListe registreringsliste = new RegistreringsListe();

         IDataReader reader = null;
         IDataHelper dataHelper = DataHelper.GetDataHelperObject();

         // This mirrors the forward query: only rows before the date are taken, and the subquery
         // uses max to find the latest inn or fravaer inn row before it. Example: date = 17:00,
         // rows at 08:00 (REGTYPE_INN), 12:00 (other type), 13:00 (REGTYPE_FRAVAER_INN) and 15:00
         // (other type). The boundary is 13:00, so the result is the 13:00 and 15:00 rows. A row
         // stamped exactly at the date is excluded, and with no inn row before the date the list
         // is empty.
         string sql = "SELECT * From stemplinger WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND stemp_dato_tid < " + DataHelper.GetParameterName("date") +
                      " AND stemp_dato_tid >= (SELECT max(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND stemp_dato_tid < " + DataHelper.GetParameterName("date1") +
                      " AND (stempling_type = " + DataHelper.GetParameterName("REGTYPE_INN") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_INN") + " ))  ORDER By stemp_dato_tid";
                      

         try
         {
            // Only the two inn codes are bound, matching the two placeholders in the subquery.
            IDataParameter[] parameters = new IDataParameter[] {
                                                   DataHelper.GetParameter("positionId", positionId), 
                                                   DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("positionId1", positionId), 
                                                   DataHelper.GetParameter("date1", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("REGTYPE_INN", "B1"),
                                                   DataHelper.GetParameter("REGTYPE_FRAVAER_INN", "B4")                                                   
                                                };
            // Runs standalone or inside the given transaction.
            if (transaction == null)
            {
               reader = dataHelper.ExecuteReader(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
               reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            // Ordering is still ascending, so in this backward method index 1 is the boundary inn
            // row and the last index is the row nearest the date.
            int index = 1;

            while (reader.Read())
            {
               RegistreringReader reg = new RegistreringReader(reader);

               // Same positional mapping as the other methods.
               RegistreringCargo registrering = new RegistreringCargo(
                  reg.Sekvensnummer, reg.AnsattNr, reg.Dato,
                  reg.Tid, reg.StempVersjon, reg.Flagg, reg.StemplingErrorKode,
                  reg.BpaMode, reg.StemplingType, reg.BpaCi, reg.BrukerId, reg.Opprettet,
                  reg.StempKode, reg.StempPfelt1, reg.StempPfelt2, reg.StempPfelt3,
                  reg.StempPfelt4, reg.StempPfelt5, reg.StempSkiftNr, reg.StempDelNr, reg.StempDelAntall,
                  reg.StempAntall, reg.StempVrak, reg.Terminal, reg.StempFravaerskode,
                  reg.StempOtKode, reg.StempReturDato, reg.StempReturTid, reg.KjaerneTid,
                  reg.StempletDato, reg.StempTidRegnesSom, reg.StempJobbNr, reg.AlarmIdentifikasjon,
                  reg.StempDatoRegnesSom, reg.StempKstedNr, reg.StempDatoTid, reg.DatoRegnesSom,
                  reg.StemplingBegrunnelse
               );

               registreringsliste.Add(index++, registrering);
            }
         }
         catch (System.Data.Common.DbException dbe)
         {
            // Database failures keep only their message.
            throw new CouldNotFetchDataException("List registreringsliste (ListRegistreringerBakoverTilOgMedInn_FravaerInn) feilet: Ansattnr=" + positionId + "Feilmelding:" + dbe.Message);
         }
         catch (Exception e)
         {
            // Other failures keep their cause as inner.
            throw new CouldNotFetchDataException("Feil oppsto under henting av registreringliste(ListRegistreringerBakoverTilOgMedInn_FravaerInn), for ansatt med ID=" + positionId, e);
         }
         finally
         {
            // Closes the reader if one was opened.
            if (reader != null)
            {
               reader.Close();
            }
         }

         Log.TraceExit(registreringsliste);

         return registreringsliste;
      }


      /// <summary>
      /// Return "Registreringsliste" which includes all Registreringer for the Ansatte WITH ansattNr
      /// starting on date and going BACKWARDS until "registrering" type= "registrer inn" is found, BUT Untatt Sekvensnummer
      /// "Registreringsliste" SHOULD NOT include the "registrering" where we are starting from (date).
      /// </summary>
      /// <param name="positionId">ID som skal returneres.</param>
      /// <param name="date">Date from when Registreringer should be collected and going backwards in time.</param>
      /// <param name="transaction">Transaction to perform query within, if pressent.</param>
      public RegistreringsListe ListRegistreringerBakoverTilOgMedInn_FravaerInnUntattSekvensnummer(long positionId, DateTime date, long sekvensNummer, ITransactionHelper transaction)
      {
         // Logs the arguments, including the sequence number to exclude.
         Log.TraceEntry(new object[] { positionId, date, sekvensNummer, transaction });

         RegistreringsListe registreringsliste = new RegistreringsListe();

         IDataReader reader = null;
         IDataHelper dataHelper = DataHelper.GetDataHelperObject();

         // Backward search with one row excluded from both the boundary search and the result.
         // Example: date = 17:00, rows at 08:00 (REGTYPE_INN, sekvensnummer 7), 13:00
         // (REGTYPE_INN, sekvensnummer 9) and 15:00 (other type). With sekvensNummer = 9, the
         // boundary falls back to 08:00, and the result is 08:00 and 15:00.
         string sql = "SELECT * From stemplinger WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND stemp_dato_tid < " + DataHelper.GetParameterName("date") +
                      " AND stemp_dato_tid >= (SELECT max(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND stemp_dato_tid < " + DataHelper.GetParameterName("date1") +
                      " AND (stempling_type = " + DataHelper.GetParameterName("REGTYPE_INN") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_INN") + " ) AND sekvensnummer <> " + DataHelper.GetParameterName("sekvensNummer") + ") AND sekvensnummer <> " + DataHelper.GetParameterName("sekvensNummer1") + " ORDER By stemp_dato_tid";


         try
         {
            // Six values fill six placeholders. The sequence number is bound once for the subquery
            // and once for the outer filter.
            IDataParameter[] parameters = new IDataParameter[] {
                                                   DataHelper.GetParameter("positionId", positionId), 
                                                   DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("positionId1", positionId), 
                                                   DataHelper.GetParameter("date1", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("REGTYPE_INN", "B1"),
                                                   DataHelper.GetParameter("REGTYPE_FRAVAER_INN", "B4"),
                                                   DataHelper.GetParameter("sekvensNummer", sekvensNummer),
                                                   DataHelper.GetParameter("sekvensNummer1", sekvensNummer)
                                                };
            // Same transaction handling as elsewhere.
            if (transaction == null)
            {
               reader = dataHelper.ExecuteReader(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
               reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            // Numbered from 1 in ascending time, with the excluded row never counted.
            int index = 1;

            while (reader.Read())
            {
               RegistreringReader reg = new RegistreringReader(reader);

               // Same positional mapping as the other methods.
               RegistreringCargo registrering = new RegistreringCargo(
                  reg.Sekvensnummer, reg.AnsattNr, reg.Dato,
                  reg.Tid, reg.StempVersjon, reg.Flagg, reg.StemplingErrorKode,
                  reg.BpaMode, reg.StemplingType, reg.BpaCi, reg.BrukerId, reg.Opprettet,
                  reg.StempKode, reg.StempPfelt1, reg.StempPfelt2, reg.StempPfelt3,
                  reg.StempPfelt4, reg.StempPfelt5, reg.StempSkiftNr, reg.StempDelNr, reg.StempDelAntall,
                  reg.StempAntall, reg.StempVrak, reg.Terminal, reg.StempFravaerskode,
                  reg.StempOtKode, reg.StempReturDato, reg.StempReturTid, reg.KjaerneTid,
                  reg.StempletDato, reg.StempTidRegnesSom, reg.StempJobbNr, reg.AlarmIdentifikasjon,
                  reg.StempDatoRegnesSom, reg.StempKstedNr, reg.StempDatoTid, reg.DatoRegnesSom,
                  reg.StemplingBegrunnelse
               );

               registreringsliste.Add(index++, registrering);
            }
         }
         catch (System.Data.Common.DbException dbe)
         {
            // The message carries the name of the method without the Untatt suffix.
            throw new CouldNotFetchDataException("List registreringsliste (ListRegistreringerBakoverTilOgMedInn_FravaerInn) feilet: Ansattnr=" + positionId + "Feilmelding:" + dbe.Message);
         }
         catch (Exception e)
         {
            // Non-database failures are wrapped with their cause.
            throw new CouldNotFetchDataException("Feil oppsto under henting av registreringliste(ListRegistreringerBakoverTilOgMedInn_FravaerInn), for ansatt med ID=" + positionId, e);
         }
         finally
         {
            // Reader is closed only when it was opened.
            if (reader != null)
            {
               reader.Close();
            }
         }

         Log.TraceExit(registreringsliste);

         return registreringsliste;
      }


      /// <summary>
      /// Return "Registreringsliste" which includes all Registreringer for the Ansatte WITH ansattNr
      /// starting on date and going BACKWARDS until "registrering" type= "registrer inn" or "registrer ut" is found.
      /// "Registreringsliste" SHOULD NOT include the "registrering" where we are starting from.
      /// </summary>
      /// <param name="positionId">ID som skal returneres.</param>
      /// <param name="date">Date from when Registreringer should be collected and going backwards in time.</param>
      /// <param name="transaction">Transaction to perform query within, if pressent.</param>
      public RegistreringsListe ListRegistreringerBakoverTilOgMedInnUt_FravaerInnUt(long positionId, DateTime date, ITransactionHelper transaction)
      {
         // Logs the arguments on entry.
         Log.TraceEntry(new object[] { positionId, date, transaction });

         RegistreringsListe registreringsliste = new RegistreringsListe();

         IDataReader reader = null;
         IDataHelper dataHelper = DataHelper.GetDataHelperObject();

         // Backward search whose boundary is the latest row before the date with any of the four
         // bound types. Example: date = 17:00, rows at 12:00 (REGTYPE_INN), 14:00 (REGTYPE_UT) and
         // 16:00 (other type). The boundary is 14:00, so only the 14:00 and 16:00 rows come back.
         string sql = "SELECT * From stemplinger WHERE ansatt_nr= " + DataHelper.GetParameterName("positionId") + " AND stemp_dato_tid < " + DataHelper.GetParameterName("date") +
                      " AND stemp_dato_tid >= (SELECT max(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND stemp_dato_tid < " + DataHelper.GetParameterName("date1") +
                      " AND (stempling_type = " + DataHelper.GetParameterName("REGTYPE_INN") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_INN") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_UT") + " OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT") + ")) ORDER By stemp_dato_tid";
                      

         try
         {
            // All four type codes are bound, matching the four placeholders in the OR list.
            IDataParameter[] parameters = new IDataParameter[] {
                                                   DataHelper.GetParameter("positionId", positionId), 
                                                   DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("positionId1", positionId), 
                                                   DataHelper.GetParameter("date1", DataHelper.DateTime2dbDateTimeFormat(date)),
                                                   DataHelper.GetParameter("REGTYPE_INN", "B1"),
                                                   DataHelper.GetParameter("REGTYPE_FRAVAER_INN", "B4"),
                                                   DataHelper.GetParameter("REGTYPE_UT", "B2"),
                                                   DataHelper.GetParameter("REGTYPE_FRAVAER_UT", "B5")
                                                };
            // Runs standalone when no transaction is given, otherwise inside it.
            if (transaction == null)
            {
               reader = dataHelper.ExecuteReader(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
               reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            // Index 1 is the boundary row, since rows come back in ascending time.
            int index = 1;

            while (reader.Read())
            {
               RegistreringReader reg = new RegistreringReader(reader);

               // Same positional mapping as the other methods.
               RegistreringCargo registrering = new RegistreringCargo(
                  reg.Sekvensnummer, reg.AnsattNr, reg.Dato,
                  reg.Tid, reg.StempVersjon, reg.Flagg, reg.StemplingErrorKode,
                  reg.BpaMode, reg.StemplingType, reg.BpaCi, reg.BrukerId, reg.Opprettet,
                  reg.StempKode, reg.StempPfelt1, reg.StempPfelt2, reg.StempPfelt3,
                  reg.StempPfelt4, reg.StempPfelt5, reg.StempSkiftNr, reg.StempDelNr, reg.StempDelAntall,
                  reg.StempAntall, reg.StempVrak, reg.Terminal, reg.StempFravaerskode,
                  reg.StempOtKode, reg.StempReturDato, reg.StempReturTid, reg.KjaerneTid,
                  reg.StempletDato, reg.StempTidRegnesSom, reg.StempJobbNr, reg.AlarmIdentifikasjon,
                  reg.StempDatoRegnesSom, reg.StempKstedNr, reg.StempDatoTid, reg.DatoRegnesSom,
                  reg.StemplingBegrunnelse
               );

               registreringsliste.Add(index++, registrering);
            }
         }
         catch (System.Data.Common.DbException dbe)
         {
            // Only the database message and the employee number are kept.
            throw new CouldNotFetchDataException("List registreringsliste (ListRegistreringerBakoverTilOgMedInnUt_FravaerInnUt) feilet: Ansattnr=" + positionId + "Feilmelding:" + dbe.Message);
         }
         catch (Exception e)
         {
            // Other failures are wrapped with the original as inner.
            throw new CouldNotFetchDataException("Feil oppsto under henting av registreringliste(ListRegistreringerBakoverTilOgMedInnUt_FravaerInnUt), for ansatt med ID=" + positionId, e);
         }
         finally
         {
            // Closes the reader whether the read loop finished or threw.
            if (reader != null)
            {
               reader.Close();
            }
         }

         // Traced only when the query and mapping succeeded.
         Log.TraceExit(registreringsliste);

         return registreringsliste;
      }
   }
}
