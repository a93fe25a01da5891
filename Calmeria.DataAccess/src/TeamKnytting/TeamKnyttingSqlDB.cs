/*
 * Reads and writes TeamKnytting rows (a date, a shift, a team number stored as pfelt1_nr, a
 * process number stored as pfelt2_nr and a team leader ansatt_nr) and Skift rows (FraKl, TilKl,
 * TilDag, Beskrivelse) through the shared DataHelper. Every method follows the same path: fetch an
 * IDataHelper, build SQL whose placeholders come from DataHelper.GetParameterName, build a
 * matching parameter array, then call the transaction overload when a transaction is given and the
 * plain overload when it is null. Readers are wrapped in TeamKnyttingReader or SkiftReader, mapped
 * into cargo objects and closed in a finally block. The only state shared between calls is the
 * static trace logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.TeamKnytting;
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.TeamKnytting
{
    /// <summary>
    /// Klassen er data adapter for database tabllen TeamKnytting med database kommandoer for oppdatering, henting, sletting og insertering.
    /// </summary>
    public class TeamKnyttingSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One static trace logger shared by all instances; every public method logs its arguments
        /// on entry and its result on exit through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(TeamKnyttingSqlDB));

        /// <summary>
        /// Konstruktør for sql klassen som initierer loggene
        /// </summary>
        public TeamKnyttingSqlDB()
        {
            // The constructor only writes entry and exit traces; an instance holds no connection
            // or other state, so one object can serve any number of calls.
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Metoden henter fra TeamKnytting id basert på TeamKnyttingId
        /// </summary>
        /// <param name="TeamKnyttingId">Parameter er id til database</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer TeamKnyttingCargo</returns>
        public TeamKnyttingCargo HentTeamKnytting(int TeamKnyttingId, ITransactionHelper transaction)
        {
            Log.TraceEntry(TeamKnyttingId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            TeamKnyttingCargo cargo = null;

            // The aliases (ProssesNr, TeamNr, SkiftBeskrivelse, SkiftFraKl, SkiftTilKl,
            // SkiftTilDag, TeamLeaderAnsattNr) are the column names TeamKnyttingReader reads, and
            // the other list queries in this class use the same set. All three joins are inner
            // joins, so a TeamKnytting row whose SkiftId, pfelt1_nr or pfelt2_nr has no match in
            // Skift, pfelt1 or pfelt2 is not returned, and the method then gives null.
            string sqlString = "Select TeamKnyttingId,Dato,Tk.SkiftId,Tk.pfelt2_nr as ProssesNr,Tk.pfelt1_nr as TeamNr,S.Beskrivelse as SkiftBeskrivelse, p2.pfelt2_navn as ProssesNavn,p1.pfelt1_navn as TeamNavn,S.FraKl as SkiftFraKl,S.TilKl as SkiftTilKl, S.TilDag as SkiftTilDag, Tk.ansatt_nr AS TeamLeaderAnsattNr from TeamKnytting Tk join Skift S on Tk.SkiftID=S.SkiftId join pfelt1 p1 on Tk.pfelt1_nr=p1.pfelt1_nr join pfelt2 p2 on Tk.pfelt2_nr=p2.pfelt2_nr where TeamKnyttingId=" + DataHelper.GetParameterName("TeamKnyttingId");

            try
            {

                // The name given to GetParameter must equal the one passed to GetParameterName in
                // the SQL, or the placeholder is left without a value.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("TeamKnyttingId", TeamKnyttingId)
                };

                // A null transaction runs the query through the helper's own command; otherwise it
                // joins the caller's transaction, so it sees that transaction's uncommitted
                // changes.
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                }

                // Only the first row is read. Since the filter is on the id, at most one row is
                // expected, and when none matches cargo stays null and null is returned.
                if (reader.Read())
                {
                    TeamKnyttingReader teamKnyttingReader = new TeamKnyttingReader(reader);
                    cargo = new TeamKnyttingCargo(teamKnyttingReader.TeamKnyttingId, teamKnyttingReader.Dato,
                                                  teamKnyttingReader.SkiftId, teamKnyttingReader.SkiftBeskrivelse,
                                                  teamKnyttingReader.ProssesNr, teamKnyttingReader.ProssesNavn,
                                                  teamKnyttingReader.TeamNr, teamKnyttingReader.TeamNavn,
                                                  teamKnyttingReader.SkiftFraKl, teamKnyttingReader.SkiftTilKl, teamKnyttingReader.SkiftTilDag 
                                                  , teamKnyttingReader.TeamLeaderAnsattNr
                                                  );
                }
            }
            finally
            {
                // The reader is closed whether the mapping succeeded or threw, which frees the
                // command before the exception reaches the caller.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(cargo);
            return cargo;
        }


        /// <summary>
        /// Metoden henter fra Skift id basert på SkiftId
        /// </summary>
        /// <param name="SkiftId">Parameter er id til database</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer SkiftCargo</returns>
        public SkiftCargo HentSkift(int SkiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(SkiftId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            SkiftCargo cargo = null;

            // Select * hands every Skift column to SkiftReader, which picks the fields it needs by
            // name.
            string sqlString = "Select * from Skift where SkiftId=" + DataHelper.GetParameterName("SkiftId");

            try
            {

                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("SkiftId", SkiftId)
                };

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                }

                if (reader.Read())
                {
                    SkiftReader skittReader = new SkiftReader(reader);
                    cargo = new SkiftCargo(skittReader.SkiftId, skittReader.FraKl,
                                           skittReader.TilKl, skittReader.Beskrivelse);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Metoden legger til nye team knytting i databasen.
        /// </summary>
        /// <param name="cargo">eter TeamKnyttingCargo som inneholder attributtene til team knytting.</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer tallet på lagringen database verdiene i databasen.</returns>
        public int NyTeamKnytting(TeamKnyttingCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int Id;

            // Insert and identity lookup run as one batch. SCOPE_IDENTITY() gives the identity
            // created by this insert in this scope, and the SELECT assignment puts it into the
            // output parameter. TeamNr goes to pfelt1_nr and ProssesNr to pfelt2_nr, the same
            // mapping the select aliases undo.
            string sqlString = @"insert into TeamKnytting (SkiftId, dato,pfelt1_nr,pfelt2_nr,ansatt_nr) values (" +
                               DataHelper.GetParameterName("SkiftId") + "," +
                               DataHelper.GetParameterName("Dato") + "," +
                               DataHelper.GetParameterName("TeamNr") + "," +
                               DataHelper.GetParameterName("ProssesNr") + "," +
                               DataHelper.GetParameterName("TeamLeaderAnsattNr")
                               + ") SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            try
            {

                // The position of each parameter matters: the output parameter must stay at index
                // 5 because the new id is read from parameters[5] after the call. Adding a
                // parameter before it would shift that index.
                IDataParameter[] parameters = new IDataParameter[]
                                {
                                    DataHelper.GetParameter("SkiftId", cargo.SkiftId),
                                    DataHelper.GetParameter("Dato", cargo.Dato),
                                    DataHelper.GetParameter("TeamNr", cargo.TeamNr),
                                    DataHelper.GetParameter("ProssesNr", cargo.ProssesNr),
                                    DataHelper.GetParameter("TeamLeaderAnsattNr", cargo.TeamLeaderAnsattNr),
                                    DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)
                                };
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlString, parameters);
                }

                // The output value is only filled in after ExecuteNonQuery returns. The cast to
                // int needs a boxed Int32, which the parameter was declared as (GeneralDbType.Int,
                // size 4).
                Id = (int)parameters[5].Value;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(Id);
            return Id;
        }

        /// <summary>
        /// Metoden legger til nye skift i databasen.
        /// </summary>
        /// <param name="cargo">Parameter er SkiftCargo som inneholder attributten til skift.</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer tallet på lagringen database verdiene i databasen.</returns>
        public int NySkift(SkiftCargo cargo, ITransactionHelper transaction)
        {

            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int Id;

            // Same insert-then-SCOPE_IDENTITY batch as for TeamKnytting. The parameter
            // SkiftBeskrivelse fills the Beskrivelse column.
            string sqlString = @"insert into Skift (FraKl,TilKl,Beskrivelse,TilDag) values (" +
                               DataHelper.GetParameterName("FraKl") + "," +
                               DataHelper.GetParameterName("TilKl") + "," +
                               DataHelper.GetParameterName("SkiftBeskrivelse") + "," +
                               DataHelper.GetParameterName("TilDag")
                               + ") SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";
            try
            {

                // There are four input values, so the output parameter sits at index 4, which is
                // the index read below.
                IDataParameter[] parameters = new IDataParameter[]
                                {
                                    DataHelper.GetParameter("FraKl", cargo.FraKl),
                                    DataHelper.GetParameter("TilKl", cargo.TilKl),
                                    DataHelper.GetParameter("SkiftBeskrivelse", cargo.SkiftBeskrivelse),
                                    DataHelper.GetParameter("TilDag", cargo.TilDag),
                                    DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)
                                };
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlString, parameters);
                }

                // The new SkiftId, read from the output parameter filled by the batch.
                Id = (int)parameters[4].Value;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(Id);
            return Id;
        }


        /// <summary>
        /// Metoden endrer rader i TeamKnytting basert på oppgitt Id i databasen.
        /// </summary>
        /// <param name="cargo">Parameteren er TeamKnyttingCargo som inneholder informasjon som skal endres.</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        public void EndreTeamKnytting(TeamKnyttingCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // The row with the given TeamKnyttingId has all five columns overwritten from the
            // cargo, including ansatt_nr. An id that matches no row changes nothing, and no error
            // is raised, because the affected-row count is never inspected.
            string sqlString = "update TeamKnytting set SkiftId = " + DataHelper.GetParameterName("SkiftId") +
                ", Dato = " + DataHelper.GetParameterName("Dato") + ", pfelt1_nr = " +
                               DataHelper.GetParameterName("TeamNr") +
                               ", pfelt2_nr = " + DataHelper.GetParameterName("ProssesNr") + ", ansatt_nr = " + DataHelper.GetParameterName("TeamLeaderAnsattNr") + " where TeamKnyttingId = " +
                               DataHelper.GetParameterName("TeamKnyttingId");

            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                                                  {
                                                      DataHelper.GetParameter("SkiftId", cargo.SkiftId),
                                                      DataHelper.GetParameter("Dato", cargo.Dato),
                                                      DataHelper.GetParameter("TeamNr", cargo.TeamNr),
                                                      DataHelper.GetParameter("ProssesNr", cargo.ProssesNr),
                                                      DataHelper.GetParameter("TeamLeaderAnsattNr", cargo.TeamLeaderAnsattNr),
                                                      DataHelper.GetParameter("TeamKnyttingId", cargo.TeamKnyttingId)
                                                  };

                // The update returns no rows. The reader is kept only so it can be closed in the
                // finally block, and success is not checked beyond the absence of an exception.
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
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

        /// <summary>
        /// Metoden endrer rader i Skift basert på oppgitt SkiftId i databasen.
        /// </summary>
        /// <param name="cargo">Parameteren er SkiftCargo som inneholder informasjon som skal endres.</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        public void EndreSkift(SkiftCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Overwrites FraKl, TilKl, Beskrivelse and TilDag of one Skift row. Every TeamKnytting
            // row that points to this SkiftId sees the new times, since the list queries join to
            // Skift at read time.
            string sqlString = "update Skift set FraKl = " + DataHelper.GetParameterName("FraKl") +
                               ", TilKl = " + DataHelper.GetParameterName("TilKl") + ", Beskrivelse = " +
                               DataHelper.GetParameterName("SkiftBeskrivelse")
                               + ", TilDag=" + DataHelper.GetParameterName("TilDag") + " where SkiftId = " +
                               DataHelper.GetParameterName("SkiftId");
            try
            {
                // These names match the placeholders above: SkiftBeskrivelse fills Beskrivelse,
                // and SkiftId is used only in the WHERE clause.
                IDataParameter[] parameters = new IDataParameter[]
                                                  {
                                                      DataHelper.GetParameter("FraKl", cargo.FraKl),
                                                      DataHelper.GetParameter("TilKl", cargo.TilKl),
                                                      DataHelper.GetParameter("SkiftBeskrivelse",
                                                                              cargo.SkiftBeskrivelse),
                                                      DataHelper.GetParameter("TilDag", cargo.TilDag),
                                                      DataHelper.GetParameter("SkiftId", cargo.SkiftId)
                                                  };

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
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

        /// <summary>
        /// Slette skift basert på SkiftId
        /// </summary>
        /// <param name="SkiftId">Parameteren er SkiftId id del som skal slettes fra databasen.</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer tallet på raden som er slettet</returns>
        public int SlettSkift(int SkiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(SkiftId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Deletes by id without looking at TeamKnytting. ErSkiftiBruk is the method in this
            // class that reports whether any TeamKnytting rows still reference the shift.
            string sqlString = "Delete from Skift where SkiftId=" + DataHelper.GetParameterName("SkiftId");

            try
            {

                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("SkiftId", SkiftId)
                };

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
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
            // Reached with a null reader only if ExecuteReader returned null, because an exception
            // skips these lines. RecordsAffected is read after Close, as ADO.NET readers report
            // it. For a delete it is the number of rows removed, 0 or 1 for an id.
            if (reader == null)
                return 0;
            return reader.RecordsAffected;
        }

        /// <summary>
        /// Slette TeamKnytting basert på TeamKnyttingId
        /// </summary>
        /// <param name="TeamKnyttingId">Parameteren er Id id del som skal slettes fra databasen.</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer tallet på raden som er slettet</returns>
        public int SlettTeamKnytting(int TeamKnyttingId, ITransactionHelper transaction)
        {
            Log.TraceEntry(TeamKnyttingId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            string sqlString = "Delete from TeamKnytting where TeamKnyttingId=" + DataHelper.GetParameterName("TeamKnyttingId");

            try
            {

                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("TeamKnyttingId", TeamKnyttingId)
                };

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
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
            // Same count logic as SlettSkift: 0 when no row had this id, otherwise the number of
            // rows the delete removed.
            if (reader == null)
                return 0;
            return reader.RecordsAffected;
        }

        /// <summary>
        /// Metoden henter alt fra Skift omkring skift og returnerer som skiftcargo
        /// </summary>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer skiftcargo</returns>
        public GeneriskIdOgCargoListe<int, SkiftCargo> ListSkift(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Keyed by SkiftId, so each shift appears once in the returned list.
            var skiftCargoListe = new Dictionary<int, SkiftCargo>();

            // There is no filter or ORDER BY, so every Skift row is returned in whatever order the
            // database yields.
            string sqlString = "Select * from Skift";

            try
            {
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString);
                }

                // The wrapper is built once around the reader. Each pass advances the underlying
                // reader and then reads the wrapper's properties for the row that is now current.
                SkiftReader skiftReader = new SkiftReader(reader);
                while (reader.Read())
                {
                    SkiftCargo cargo = new SkiftCargo(skiftReader.SkiftId, skiftReader.FraKl, skiftReader.TilKl, skiftReader.Beskrivelse);
                    // Dictionary.Add throws ArgumentException if the same SkiftId were read twice.
                    // That exception goes through the finally block, and the caller gets no list.
                    skiftCargoListe.Add(cargo.SkiftId, cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // The whole dictionary is handed to GeneriskIdOgCargoListe. An empty table gives an
            // empty list, not null.
            var liste =
                new GeneriskIdOgCargoListe<int, SkiftCargo>(skiftCargoListe, false);
            Log.TraceExit(liste);
            return liste;
        }

        /// <summary>
        /// Metoden henter alt fra TeamKnytting etter fra- og til-dato hvor pfelt1 og pfelt2 gruppenr er en del av feltsettet som er entydige for systemet som er implementert. 
        /// F.eks gruppenr for produksjonslinje og produksjonsgruppe er entydige oppsett.  Denne metoden returnerer all fra teamknytting i en generisk
        /// cargoliste.  Normalt returneres cargolisten innenfor en valgt uke i protokoll eller feltplan i et bestemt feltsett.
        /// </summary>
        /// <param name="fraDato">FraDato for hvor databasen skal lete etter team knytting basert på uke</param>
        /// <param name="tilDato">TilDato for hvor databasen skal lete etter team knytting basert på uke</param>
        /// <param name="teamSetupId">Parameteren bestemmer hvilket team oppsett som skal hentes ut.  Eksempel:
        /// Fiskemottak, Produksjonslinje etc.</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer TeamKnyttingCargo</returns>
        public GeneriskIdOgCargoListe<int, TeamKnyttingCargo> ListTeamKnytting(DateTime fraDato, DateTime tilDato, int teamSetupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, teamSetupId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var teamKnytting = new Dictionary<int, TeamKnyttingCargo>();

            // Dates are bounded inclusively on both ends. The IN subquery keeps only team numbers
            // (pfelt1_nr) that appear as verdi for the given oppsettID in GeneriskOppsettVerdier.
            // The WHERE on GeneriskOppsettVerdier.oppsettID discards pfelt1 rows with no such
            // match, so the LEFT join acts like an inner join here.
            string sqlString = "Select TeamKnyttingId,Dato,Tk.SkiftId,Tk.pfelt2_nr as ProssesNr,Tk.pfelt1_nr" +
                               " as TeamNr,S.Beskrivelse as SkiftBeskrivelse, p2.pfelt2_navn as ProssesNavn,p1.pfelt1_navn as TeamNavn,S.FraKl as SkiftFraKl,S.TilKl as SkiftTilKl , S.TilDag as SkiftTilDag, Tk.ansatt_nr AS TeamLeaderAnsattNr from TeamKnytting Tk join Skift S on Tk.SkiftID=S.SkiftId join pfelt1 p1 on Tk.pfelt1_nr=p1.pfelt1_nr join pfelt2 p2 on Tk.pfelt2_nr=p2.pfelt2_nr where dato >= " +
                               DataHelper.GetParameterName("Date") + " and dato<=" + DataHelper.GetParameterName("Date1") +
                               " and Tk.pfelt1_nr in (select pfelt1_nr from pfelt1 LEFT join GeneriskOppsettVerdier  on Pfelt1.Pfelt1_nr = GeneriskOppsettVerdier.verdi where GeneriskOppsettVerdier.oppsettID = "
                               + DataHelper.GetParameterName("teamSetupId") + ") order by dato"; 



            try
            {
                // Both bounds are cut to midnight. For example, fraDato at 14:30 on a Monday
                // becomes Monday 00:00, so rows earlier that Monday are included. tilDato on a
                // Sunday becomes Sunday 00:00, so a dato later than midnight on Sunday would fall
                // outside dato <= Date1.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("Date", fraDato.Date),
                    DataHelper.GetParameter("Date1", tilDato.Date),
                    DataHelper.GetParameter("teamSetupId", teamSetupId)
                };

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                }

                var teamKnyttingReader = new TeamKnyttingReader(reader);
                while (reader.Read())
                {
                    TeamKnyttingCargo cargo = new TeamKnyttingCargo(
                                        teamKnyttingReader.TeamKnyttingId, teamKnyttingReader.Dato, teamKnyttingReader.SkiftId,
                                        teamKnyttingReader.SkiftBeskrivelse, teamKnyttingReader.ProssesNr,
                                       teamKnyttingReader.ProssesNavn, teamKnyttingReader.TeamNr,
                                        teamKnyttingReader.TeamNavn, teamKnyttingReader.SkiftFraKl, teamKnyttingReader.SkiftTilKl, teamKnyttingReader.SkiftTilDag
                                        , teamKnyttingReader.TeamLeaderAnsattNr);

                    // Rows are collected by TeamKnyttingId. The SQL sorts by dato, but the result
                    // is a Dictionary keyed by id.
                    teamKnytting.Add(cargo.TeamKnyttingId, cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            var knytting =
                new GeneriskIdOgCargoListe<int, TeamKnyttingCargo
                    >(teamKnytting, false);
            Log.TraceExit(knytting);
            return knytting;
        }

        /// <summary>
        /// Sjekker om team knytting finnes i databasen basert på dato, skift, team og prosess.
        /// </summary>
        /// <param name="cargo">Parameters er TeamKnyttingCargo som inneholder informasjon som kan finne i database om det finnes.</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer true/false alt etter resultatet av generiske spørring i databasen.</returns>
        public bool FinnesTeamKnyttingiBase(TeamKnyttingCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Stays false unless the count query finds at least one row.
            bool finnes = false;

            // The existence check uses four keys: date, shift, team and process.
            // TeamLeaderAnsattNr is not part of it, so two rows that differ only in team leader
            // count as the same knytting.
            IDataParameter[] parameters = new IDataParameter[]
                                            {
                                                DataHelper.GetParameter("Dato", cargo.Dato),
                                                DataHelper.GetParameter("SkiftId", cargo.SkiftId),
                                                DataHelper.GetParameter("TeamNr", cargo.TeamNr),
                                                DataHelper.GetParameter("ProssesNr", cargo.ProssesNr)
                                            };

            // dato is compared with equality, so a cargo date carrying a time of day matches only
            // rows stored with that exact time.
            string sqlString = "Select count(*) from TeamKnytting " +
                               " where dato = " + DataHelper.GetParameterName("Dato") +
                               " and SkiftId=" + DataHelper.GetParameterName("SkiftId") +
                               " and pfelt1_nr=" + DataHelper.GetParameterName("TeamNr") +
                               " and pfelt2_nr=" + DataHelper.GetParameterName("ProssesNr");
            int f;
            if (transaction == null)
            {
                // The direct (int) cast unboxes the scalar and needs it to be an Int32, which SQL
                // Server's COUNT(*) returns. ErSkiftiBruk uses Convert.ToInt32 instead, which also
                // accepts other numeric types.
                f = (int)dataHelper.ExecuteScalar(CommandType.Text, sqlString, parameters);
            }
            else
            {
                f = (int)dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlString, parameters);
            }

            // Any count above zero means the combination exists, so two duplicate rows also give
            // true.
            if (f > 0)
            {
                finnes = true;
            }
            Log.TraceExit(finnes);
            return finnes;
        }


        /// <summary>
        /// Reports whether any TeamKnytting row references the shift, by counting rows with this
        /// SkiftId. It returns true for any count above zero.
        /// </summary>
        public bool ErSkiftiBruk(int SkiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(SkiftId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            bool finnes = false;

            IDataParameter[] parameters = new IDataParameter[]
                                            {
                                                DataHelper.GetParameter("SkiftId", SkiftId)
                                            };

            string sqlString = "Select count(*) from TeamKnytting" +
                               " where SkiftId=" + DataHelper.GetParameterName("SkiftId");
            int f;
            if (transaction == null)
            {
                // Convert.ToInt32 turns the boxed COUNT result into an int whatever numeric type
                // the provider returns.
                f = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sqlString, parameters));
            }
            else
            {
                f = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlString, parameters));
            }

            if (f > 0)
            {
                finnes = true;
            }
            Log.TraceExit(finnes);
            return finnes;
        }

        /// <summary>
        /// Metoden henter alt fra TeamKnytting omkring team knytting og returnerer som TeamKnyttingCargo
        /// </summary>
        /// <param name="dato">Dato som brukes i spørringen i databasen</param>
        /// <param name="ProssesNr">Prosess nummer som brukes i spørringen i databasen</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer TeamKnyttingCargo</returns>
        public GeneriskIdOgCargoListe<int, TeamKnyttingCargo>
            ListTeamKnyttingFraDatoProssesNr(DateTime dato, string ProssesNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(dato, ProssesNr, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var teamKnytting = new Dictionary<int, TeamKnyttingCargo>();

            // Filters on an exact dato and on the process number (pfelt2_nr). ProssesNr is passed
            // as a string, and the database converts it for the comparison with pfelt2_nr.
            string sqlString = "Select TeamKnyttingId,Dato,Tk.SkiftId,Tk.pfelt2_nr as ProssesNr,Tk.pfelt1_nr" +
                               " as TeamNr,S.Beskrivelse as SkiftBeskrivelse, p2.pfelt2_navn as ProssesNavn,p1.pfelt1_navn as TeamNavn ,S.FraKl as SkiftFraKl,S.TilKl as SkiftTilKl, S.TilDag as SkiftTilDag, ansatt_nr AS TeamLeaderAnsattNr from TeamKnytting Tk join Skift S on Tk.SkiftID=S.SkiftId join pfelt1 p1 on Tk.pfelt1_nr=p1.pfelt1_nr join pfelt2 p2 on Tk.pfelt2_nr=p2.pfelt2_nr where dato=" +
                               DataHelper.GetParameterName("dato") +
                               " and Tk.pfelt2_nr=" + DataHelper.GetParameterName("ProssesNr") + " order by dato";
            try
            {
                // Unlike ListTeamKnytting, dato is passed with its time part. A dato of 06:00
                // matches only rows whose stored dato is exactly 06:00, not midnight of that day.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("dato", dato),
                    DataHelper.GetParameter("ProssesNr", ProssesNr)
                };
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                }
                var teamKnyttingReader = new TeamKnyttingReader(reader);
                while (reader.Read())
                {
                    TeamKnyttingCargo cargo = new TeamKnyttingCargo(
                         teamKnyttingReader.TeamKnyttingId, teamKnyttingReader.Dato, teamKnyttingReader.SkiftId,
                         teamKnyttingReader.SkiftBeskrivelse, teamKnyttingReader.ProssesNr, teamKnyttingReader.ProssesNavn,
                         teamKnyttingReader.TeamNr, teamKnyttingReader.TeamNavn,
                         teamKnyttingReader.SkiftFraKl, teamKnyttingReader.SkiftTilKl, teamKnyttingReader.SkiftTilDag
                         , teamKnyttingReader.TeamLeaderAnsattNr);
                    // Rows are keyed by TeamKnyttingId; a repeated id would make Add throw.
                    teamKnytting.Add(cargo.TeamKnyttingId, cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            var knytting =
                new GeneriskIdOgCargoListe<int, TeamKnyttingCargo
                    >(teamKnytting, false);
            Log.TraceExit(knytting);
            return knytting;
        }

        /// <summary>
        /// Metoden henter alt fra TeamKnytting omkring team knytting og returnerer som TeamKnyttingCargo
        /// </summary>
        /// <param name="dato">Dato som brukes i spørringen i databasen for å finne alle skift som skal starte på gitt minutt</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer TeamKnyttingCargo</returns>
        public GeneriskIdOgCargoListe<int, TeamKnyttingCargo>
            ListTeamKnyttingFraDatoSkiftStart(DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(dato, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var teamKnytting = new Dictionary<int, TeamKnyttingCargo>();
            // A shift's start instant is the row's dato plus the hours and minutes of FraKl;
            // seconds of FraKl are ignored and TilDag plays no part. The query returns every
            // knytting whose start equals the given minute, across all processes and teams.
            string sqlString = "select TeamKnyttingId, Teamknytting.Dato, teamknytting.SkiftId, teamknytting.Pfelt2_nr as ProssesNr, teamknytting.Pfelt1_nr as TeamNr, skift.beskrivelse as SkiftBeskrivelse, pfelt2_navn as ProssesNavn, pfelt1_navn as TeamNavn, FraKl as SkiftFraKl, TilKl as SkiftTilKl, TilDag as SkiftTilDag, ansatt_nr AS TeamLeaderAnsattNr from teamknytting join skift on teamknytting.skiftid = skift.skiftid join pfelt1 on teamknytting.pfelt1_nr = pfelt1.pfelt1_nr join pfelt2 on teamknytting.pfelt2_nr = pfelt2.pfelt2_nr where DateAdd(mi, DatePart(mi, frakl), DateAdd(hh, DatePart(hh, frakl), dato)) = " + DataHelper.GetParameterName("Minute");

            try
            {
                // The call time is cut to whole minutes before comparing. For example, a dato of
                // 06:00:45 becomes that day at 06:00:00. It then matches a row whose dato is that
                // day at 00:00 and whose FraKl is 06:00, because 00:00 + 6 h + 0 min = 06:00.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("Minute", dato.Date.AddHours(dato.Hour).AddMinutes(dato.Minute))
                };

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                }

                var teamKnyttingReader = new TeamKnyttingReader(reader);
                while (reader.Read())
                {
                    TeamKnyttingCargo cargo = new TeamKnyttingCargo(
                        teamKnyttingReader.TeamKnyttingId, teamKnyttingReader.Dato, teamKnyttingReader.SkiftId,
                        teamKnyttingReader.SkiftBeskrivelse, teamKnyttingReader.ProssesNr, teamKnyttingReader.ProssesNavn,
                        teamKnyttingReader.TeamNr, teamKnyttingReader.TeamNavn,
                        teamKnyttingReader.SkiftFraKl, teamKnyttingReader.SkiftTilKl, teamKnyttingReader.SkiftTilDag, teamKnyttingReader.TeamLeaderAnsattNr);
                    teamKnytting.Add(cargo.TeamKnyttingId, cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            var knytting =
                new GeneriskIdOgCargoListe<int, TeamKnyttingCargo
                    >(teamKnytting, false);
            Log.TraceExit(knytting);
            return knytting;
        }

        /// <summary>
        /// Metoden henter den team knyttingen på prosessen som sist sluttet på eller før gitt tidspunkt, som TeamKnyttingCargo
        /// </summary>
        /// <param name="prosessNr">Skift må også være på riktig prosessnr</param>
        /// <param name="nesteSkiftStartDato">Skiftet må være avsluttet på eller før dette tidspunktet</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer TeamKnyttingCargo</returns>
        public TeamKnyttingCargo HentForrigeTeamKnytning(string prosessNr, DateTime nesteSkiftStartDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(prosessNr, nesteSkiftStartDato, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Stays null when the process has no shift ending at or before nesteSkiftStartDato. In
            // that case MAX over no rows is NULL, the equality in the outer query is never true,
            // and no row comes back.
            TeamKnyttingCargo teamKnytning = null;
            // The subquery finds the latest shift end (date + TilKl hour and minute + TilDag days)
            // at or before nesteSkiftStartDato on this process; the outer query then returns every
            // row ending at exactly that instant, on the same process. Example: dato 2024-03-04, TilKl
            // 06:00, TilDag 1 gives an end of 2024-03-05 06:00.
            string sqlString = "select TeamKnyttingId, Teamknytting.Dato, teamknytting.SkiftId, teamknytting.Pfelt2_nr as ProssesNr, teamknytting.Pfelt1_nr as TeamNr, skift.beskrivelse as SkiftBeskrivelse, pfelt2_navn as ProssesNavn, pfelt1_navn as TeamNavn, FraKl as SkiftFraKl, TilKl as SkiftTilKl, TilDag as SkiftTilDag, ansatt_nr AS TeamLeaderAnsattNr from teamknytting join skift on teamknytting.skiftid = skift.skiftid join pfelt1 on teamknytting.pfelt1_nr = pfelt1.pfelt1_nr join pfelt2 on teamknytting.pfelt2_nr = pfelt2.pfelt2_nr where DateAdd(dd, tildag, DateAdd(mi, DatePart(mi, tilkl), DateAdd(hh, DatePart(hh, tilkl), dato))) = (select max(DateAdd(dd, tildag, DateAdd(mi, DatePart(mi, tilkl), DateAdd(hh, DatePart(hh, tilkl), dato)))) from teamknytting join skift on teamknytting.skiftid = skift.skiftid where DateAdd(dd, tildag, DateAdd(mi, DatePart(mi, tilkl), DateAdd(hh, DatePart(hh, tilkl), dato))) <= " + DataHelper.GetParameterName("nesteSkiftStartDato") + " and pfelt2_nr = " + DataHelper.GetParameterName("prosessNr") + ") and teamknytting.pfelt2_nr = " + DataHelper.GetParameterName("prosessNr");

            try
            {
                // prosessNr fills two placeholders, one in the subquery and one in the outer
                // query, through a single parameter.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("nesteSkiftStartDato", nesteSkiftStartDato),
                    DataHelper.GetParameter("prosessNr", prosessNr)
                };

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                }

                var teamKnyttingReader = new TeamKnyttingReader(reader);
                // Only the first returned row becomes the result. If several knyttinger on the
                // process end at the same instant, the query has no ORDER BY, so which one is
                // chosen is not fixed.
                if (teamKnyttingReader.Read())
                {
                    teamKnytning = new TeamKnyttingCargo(
                        teamKnyttingReader.TeamKnyttingId, teamKnyttingReader.Dato, teamKnyttingReader.SkiftId,
                        teamKnyttingReader.SkiftBeskrivelse, teamKnyttingReader.ProssesNr,
                        teamKnyttingReader.ProssesNavn, teamKnyttingReader.TeamNr, teamKnyttingReader.TeamNavn,
                        teamKnyttingReader.SkiftFraKl, teamKnyttingReader.SkiftTilKl
                        , teamKnyttingReader.SkiftTilDag
                        , teamKnyttingReader.TeamLeaderAnsattNr);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(teamKnytning);
            return teamKnytning;
        }

        /// <summary>
        /// Metoden henter all team knytning som TeamKnyttingCargo som er i bruk på gitt tidspunkt som gitt som parameter
        /// </summary>
        /// <param name="stemplingsTidspunkt">Tidspunktet som det skal sjekkes opp mot</param>
        /// <param name="prosessNr">For akutell prosess</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        /// <returns>Returnerer liste med TeamKnyttingCargo</returns>
        public List<TeamKnyttingCargo> HentTeamKnyttingByDate(DateTime stemplingsTidspunkt, string prosessNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(stemplingsTidspunkt, prosessNr, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // A list rather than a dictionary, so every matching row is kept in the order the
            // reader returns it.
            List<TeamKnyttingCargo> teamKnyttingList = new List<TeamKnyttingCargo>();
            // Returns the knyttinger on the process whose span contains the time stamp. The span
            // starts at dato plus FraKl's hours and minutes and ends at dato plus TilKl's hours
            // and minutes plus TilDag days. BETWEEN includes both ends. Example: dato at midnight,
            // FraKl 22:00, TilKl 06:00, TilDag 1 gives a span from 22:00 to 06:00 the next
            // morning, so a stamp at 02:00 that next morning matches.
            string sqlString = @"
        SELECT TeamKnyttingId, Teamknytting.Dato, teamknytting.SkiftId, teamknytting.Pfelt2_nr as ProssesNr, teamknytting.Pfelt1_nr as TeamNr,
            skift.beskrivelse as SkiftBeskrivelse, pfelt2_navn as ProssesNavn, pfelt1_navn as TeamNavn, FraKl as SkiftFraKl, TilKl as SkiftTilKl,
            TilDag as SkiftTilDag, ansatt_nr AS TeamLeaderAnsattNr FROM teamknytting
        JOIN skift ON teamknytting.skiftid = skift.skiftid
        JOIN pfelt1 ON teamknytting.pfelt1_nr = pfelt1.pfelt1_nr
        JOIN pfelt2 ON teamknytting.pfelt2_nr = pfelt2.pfelt2_nr
        WHERE teamknytting.pfelt2_nr = " + DataHelper.GetParameterName("prosessNr") +
                                          " AND " + DataHelper.GetParameterName("stemplingsTidspunkt") +
                                          " BETWEEN" + @"
            DateAdd(mi, DatePart(mi, frakl), DateAdd(hh, DatePart(hh, frakl), dato))
            AND DateAdd(dd, tildag, DateAdd(mi, DatePart(mi, tilkl), DateAdd(hh, DatePart(hh, tilkl), dato)))";

            try
            {
                // Parameters are bound by name, so their order here does not have to follow the
                // order of the placeholders in the SQL.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("prosessNr", prosessNr),
                    DataHelper.GetParameter("stemplingsTidspunkt", stemplingsTidspunkt)
                };

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                }

                TeamKnyttingReader teamKnyttingReader = new TeamKnyttingReader(reader);
                // Several rows can match, for example when one shift ends at 06:00 and the next
                // starts at 06:00 and the stamp is exactly 06:00. BETWEEN is inclusive, so both
                // are returned. A shift with TilDag 0 and TilKl earlier than FraKl has its end
                // before its start and is never matched.
                while (teamKnyttingReader.Read())
                {
                    TeamKnyttingCargo cargo = new TeamKnyttingCargo(
                        teamKnyttingReader.TeamKnyttingId, teamKnyttingReader.Dato, teamKnyttingReader.SkiftId,
                        teamKnyttingReader.SkiftBeskrivelse, teamKnyttingReader.ProssesNr, teamKnyttingReader.ProssesNavn,
                        teamKnyttingReader.TeamNr, teamKnyttingReader.TeamNavn,
                        teamKnyttingReader.SkiftFraKl, teamKnyttingReader.SkiftTilKl, teamKnyttingReader.SkiftTilDag, teamKnyttingReader.TeamLeaderAnsattNr
                        );
                    teamKnyttingList.Add(cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(teamKnyttingList);
            return teamKnyttingList;
        }

        /// <summary>
        /// Metoden sletter team knytning basert på ansattnr (raden som hadde team leader verdien)
        /// </summary>
        /// <param name="ansattNr">Raden med dette ansattnr blir slettet</param>
        /// <param name="transaction">Brukes for å binde spørringer i en transaksjon</param>
        public void SlettAnsattTeamKnytting(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Removes every TeamKnytting row whose ansatt_nr equals the given number, not just
            // one. The count is not returned, so the caller cannot tell whether any row was
            // deleted.
            string sqlString = "Delete from TeamKnytting where ansatt_nr=" + DataHelper.GetParameterName("ansattNr");

            try
            {

                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr)
                };

                if (transaction == null)
                {
                    // The delete returns no rows. The reader is taken only so that the finally
                    // block can close it.
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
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
    }
}
