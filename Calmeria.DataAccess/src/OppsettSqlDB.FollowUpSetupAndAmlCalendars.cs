/*
 * Reads and writes follow-up setups, approval setups and project setups, and manages the link rows
 * that attach AML shift setups to calendars. Every method gets a data helper from DataHelper,
 * builds SQL text with named parameter placeholders, and runs it either on its own connection or
 * inside the caller's transaction when one is passed. Result rows are wrapped in reader classes
 * and copied into cargo objects. Database exceptions are rethrown as the library's save, fetch,
 * delete or system exceptions, with the setup or calendar number in the message. Readers are
 * closed in finally blocks so they are released on both success and failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess.Kalender;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.Exceptions;
using Calmeria.Cargo.Kalender;
using SystemException = SupportLibrary.Exceptions.SystemException;

namespace Calmeria.DataAccess
{
    public partial class OppsettSqlDB: AbstractDataAccess
    {
        /// <summary>
        /// Lagrer en OppfolgingOppsettCargo i databasen og returnerer dens ID...
        /// </summary>
        private int LagreNyttOppfolgingOppsett(OppfolgingOppsettCargo ooc, ITransactionHelper transaction)
        {
            // Entry is traced, but TraceExit is only reached on success, because the catch below
            // rethrows before the exit trace.
            Log.TraceEntry(ooc, transaction);
            object id;

            // The INSERT and "Select @@identity" are sent as one batch, so ExecuteScalar returns
            // the identity value generated by the insert. Columns and placeholders pair up by
            // position, not by name. The column AntallDagerUtOgInn is therefore filled from the
            // parameter named AntallDagerUtInn, and SistEndret from the parameter named Now.
            string sql = "INSERT into OppfolgingOppsett (" +
                "Navn,BrukerId,KanBrukesAvAndre,FravaerVarsling,GlemtUtOgInn,AntallDagerUtOgInn,GlemtUt,AntallDagerGlemtUt,"+
                "KorreksjonVarsling,KorreksjonVerdi,AntallDagerKorreksjon,SistEndret,Godkjenning,AntallDagerGodkjenning,SistEndretAv) " +
                "values (" + 
                DataHelper.GetParameterName("Navn") + "," +
                DataHelper.GetParameterName("BrukerId") + "," +
                DataHelper.GetParameterName("KanBrukesAvAndre") + "," + 
                DataHelper.GetParameterName("FravaerVarsling") + "," +
                DataHelper.GetParameterName("GlemtUtOgInn") + "," +
                DataHelper.GetParameterName("AntallDagerUtInn") + "," +
                DataHelper.GetParameterName("GlemtUt") + "," +
                DataHelper.GetParameterName("AntallDagerGlemtUt") + "," +
                DataHelper.GetParameterName("KorreksjonVarsling") + "," +
                DataHelper.GetParameterName("KorreksjonVerdi")  + "," +
                DataHelper.GetParameterName("AntallDagerKorreksjon")  + "," +
                DataHelper.GetParameterName("Now")  + "," +
                DataHelper.GetParameterName("Godkjenning")  + "," +
                DataHelper.GetParameterName("AntallDagerGodkjenning")  + "," +
                DataHelper.GetParameterName("LastModifiedBy") + ") " +
                "Select @@identity";
            try
            {
                IDataHelper dh = DataHelper.GetDataHelperObject();
                // Placeholder names here must match those used in the SQL text above. Strings go
                // through EmptyString2Null, so an empty Navn is stored as NULL. Booleans are
                // stored as integers via Bool2Int, and the count fields go through IntMin2inull.
                // SistEndret is not taken from the cargo; it is set to the current local time,
                // formatted by DateTime2dbDateTimeFormat.
                IDataParameter[] par = new IDataParameter[] 
				{
					DataHelper.GetParameter("Navn",DataHelper.EmptyString2Null(ooc.Navn)),
					DataHelper.GetParameter("BrukerId",DataHelper.EmptyString2Null(ooc.BrukerId)),
					DataHelper.GetParameter("KanBrukesAvAndre",DataHelper.Bool2Int(ooc.KanBrukesAvAndre)),
					DataHelper.GetParameter("FravaerVarsling",DataHelper.Bool2Int(ooc.FravaerVarsling)),
					DataHelper.GetParameter("GlemtUtOgInn",DataHelper.Bool2Int(ooc.GlemtUtOgInn)),
					DataHelper.GetParameter("AntallDagerUtInn",DataHelper.IntMin2inull(ooc.AntallDagerUtInn)),
					DataHelper.GetParameter("GlemtUt",DataHelper.Bool2Int(ooc.GlemtUt)),
					DataHelper.GetParameter("AntallDagerGlemtUt",DataHelper.IntMin2inull(ooc.AntallDagerGlemtUt)),
					DataHelper.GetParameter("KorreksjonVarsling",DataHelper.Bool2Int(ooc.KorreksjonVarsling)),
					DataHelper.GetParameter("KorreksjonVerdi",DataHelper.IntMin2inull(ooc.KorreksjonVerdi)),
					DataHelper.GetParameter("AntallDagerKorreksjon",DataHelper.IntMin2inull(ooc.AntallDagerKorreksjon)),
					DataHelper.GetParameter("Now",DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
					DataHelper.GetParameter("Godkjenning",DataHelper.Bool2Int(ooc.Godkjenning)),
					DataHelper.GetParameter("AntallDagerGodkjenning",DataHelper.IntMin2inull(ooc.AntallDagerGodkjenning)),
					DataHelper.GetParameter("LastModifiedBy",DataHelper.EmptyString2Null(ooc.LastModifiedBy))
				};

                // A null transaction runs the batch on its own. Otherwise it joins the caller's
                // transaction, so the new row and its id are committed or rolled back with the
                // caller's other work.
                if (transaction == null)
                    id = dh.ExecuteScalar(CommandType.Text, sql, par);
                else
                    id = dh.ExecuteScalar(transaction, CommandType.Text, sql, par);
            }

            catch (DbException dbEx)
            {
                // Only DbException is translated; other exceptions propagate unchanged. The
                // message uses ooc.OppsettId, the id already held by the cargo, because the new id
                // is not known when the insert fails.
                throw new CouldNotSaveDataException("Lagre OppfolgingOppsett feilet: OppsettId=" + ooc.OppsettId + " Feilmelding:" + dbEx.Message);
            }

            Log.TraceExit();
            // ExecuteScalar returns an object whose type depends on the provider, so it is
            // converted via its text form. For example, an identity value of 42 is returned as 42.
            return Int32.Parse(id.ToString());
        }

        /// <summary>
        /// Henter ut Godkjenningsdata for et gitt oppsett
        /// </summary>
        private GodkjenningOppsettCargo HentGodkjenningOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Loads one row of GodkjenningOppsett by setup id and turns it into a
            // GodkjenningOppsettCargo.
            Log.TraceEntry(oppsettId, transaction);
            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            GodkjenningOppsettCargo goc;


            string sql = "Select * From GodkjenningOppsett Where OppsettID = " + DataHelper.GetParameterName("oppsettId");

            try
            {
                // The inner try only covers running the query. A DbException is wrapped with its
                // message appended, and any other exception is wrapped too. Both become the
                // library SystemException (aliased in the usings) with the original as the inner
                // exception.
                try
                {
                    IDataParameter[] par = new IDataParameter[]
				    {
					    DataHelper.GetParameter("oppsettId",oppsettId)
				    };

                    if (transaction == null)
                        dr = dh.ExecuteReader(CommandType.Text, sql, par);
                    else
                        dr = dh.ExecuteReader(transaction, CommandType.Text, sql, par);
                }
                catch (DbException dbEx)
                {
                    throw new SystemException("Feil oppsto under henting av oppsettdata med ID=" + oppsettId + "Feilmelding:" + dbEx.Message, dbEx);
                }
                catch (Exception ex)
                {
                    throw new SystemException("Feil oppsto under henting av oppsettdata med ID=" + oppsettId, ex);
                }

                // Only the first row is read; any further rows with the same OppsettID are
                // ignored. When there are no rows, CouldNotFindSetupException is thrown and the
                // outer finally still closes the reader.
                if (!dr.Read())
                {
                    throw new CouldNotFindSetupException(string.Format("Angitt Godkjenningoppsett finnes ikke i databasen. Henting feilet. oppsettId={0}", oppsettId));
                }

                // The reader exposes the current row's columns as properties. The cargo's id comes
                // from the oppsettId argument rather than from the row.
                GodkjenningOppsettReader godkjenningOppsettReader = new GodkjenningOppsettReader(dr);

                goc = new GodkjenningOppsettCargo(
                    oppsettId,
                    godkjenningOppsettReader.Navn,
                    godkjenningOppsettReader.BrukerId,
                    godkjenningOppsettReader.KostnadstedSomDefault,
                    godkjenningOppsettReader.KanBrukesAvAndre,
                    godkjenningOppsettReader.HideApprovePeriod,
                    godkjenningOppsettReader.SistEndret,
                    godkjenningOppsettReader.SistEndretAv
                );
            }
            finally
            {
                // dr is still null if ExecuteReader threw, so the check keeps Close from being
                // called on null.
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit(goc);
            return goc;
        }

        /// <summary>
        /// Henter oppfølgingoppsettcargoen fra databasen og fyller den ut...
        /// </summary>
        private OppfolgingOppsettCargo HentOppfolgingOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Same flow as the approval setup lookup, but for OppfolgingOppsett, mapping the row
            // through OppfolgingOppsettReader into an OppfolgingOppsettCargo.
            Log.TraceEntry(oppsettId, transaction);
            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            OppfolgingOppsettCargo ooc = null;


            string sql = "Select * From OppfolgingOppsett Where OppsettID=" + DataHelper.GetParameterName("oppsettId");

            try
            {
                // Execution errors are wrapped in the library SystemException. A DbException also
                // has its message appended to the text.
                try
                {
                    IDataParameter[] par = new IDataParameter[]
				    {
					    DataHelper.GetParameter("oppsettId", oppsettId)
				    };

                    if (transaction == null)
                        dr = dh.ExecuteReader(CommandType.Text, sql, par);
                    else
                        dr = dh.ExecuteReader(transaction, CommandType.Text, sql, par);
                }
                catch (DbException dbEx)
                {
                    throw new SystemException("Feil oppsto under henting av oppsettdata med ID=" + oppsettId + " Feilmelding:" + dbEx.Message, dbEx);
                }
                catch (Exception ex)
                {
                    throw new SystemException("Feil oppsto under henting av oppsettdata med ID=" + oppsettId, ex);
                }

                // No matching row means the setup does not exist. The reader is closed here before
                // CouldNotFindSetupException is thrown, and the finally block below also runs.
                if (!dr.Read())
                {
                    CouldNotFindSetupException ex = new CouldNotFindSetupException("Angitt Oppfølgingsoppsett finnes ikke i databasen. Henting feilet. oppsettId = " + oppsettId);
                    if (dr != null)
                        dr.Close();
                    throw ex;
                }

                OppfolgingOppsettReader ooReader = new OppfolgingOppsettReader(dr);

                // Arguments are positional, so their order must follow the OppfolgingOppsettCargo
                // constructor. The id again comes from the argument, not from the row.
                ooc = new OppfolgingOppsettCargo(
                        oppsettId,
                        ooReader.Navn,
                        ooReader.BrukerId,
                        ooReader.KanBrukesAvAndre,
                        ooReader.FravaerVarsling,
                        ooReader.GlemtUtOgInn,
                        ooReader.AntallDagerUtOgInn,
                        ooReader.GlemtUt,
                        ooReader.AntallDagerGlemtUt,
                        ooReader.KorreksjonVarsling,
                        ooReader.KorreksjonVerdi,
                        ooReader.AntallDagerKorreksjon,
                        ooReader.SistEndret,
                        ooReader.Godkjenning,
                        ooReader.AntallDagerGodkjenning,
                        ooReader.SistEndretAv);
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit(ooc);
            return ooc;
        }

        /// <summary>
        /// Henter alle prosjektoppsett
        /// </summary>
        public ProsjektOppsettListe ListProsjektOppsett(string brukerId, ITransactionHelper transaction)
        {
            // Lists project setups, filtered by user when a user id is given, and returns them
            // keyed by setup id.
            Log.TraceEntry(brukerId, transaction);

            ProsjektOppsettListe mck = new ProsjektOppsettListe();

            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // With a user filter, a setup is returned when the user owns it or when it is shared
            // (KanBrukesAvAndre = 1).
            string where = " WHERE BrukerID = " + DataHelper.GetParameterName("brukerId") + " OR KanBrukesAvAndre = 1 ";
            string orderBy = " ORDER BY Navn";

            string sql = "SELECT * FROM ProsjektOppsett ";
            // haveArgs stays true only when brukerId is null or empty. In that case no WHERE
            // clause is added, every row of ProsjektOppsett is listed, and the command is run
            // without the parameter array. For example, brukerId "" gives "SELECT * FROM
            // ProsjektOppsett  ORDER BY Navn" with no parameters. A non-empty brukerId appends the
            // filter and sets haveArgs to false, which sends the parameter.
            bool haveArgs = true;

            if (!string.IsNullOrEmpty(brukerId))
            {
                sql += where;
                haveArgs = false;
            }

            sql += orderBy;

            try
            {
                // The parameter array is always built, but it is only passed in the branches where
                // haveArgs is false.
                var par = new[]
				{
					DataHelper.GetParameter("brukerId", brukerId)
				};

                // The four branches cover both combinations of "own connection or caller's
                // transaction" and "with or without the brukerId parameter".
                if (transaction == null)
                {
                    if (haveArgs)
                        dr = dh.ExecuteReader(CommandType.Text, sql);
                    else
                        dr = dh.ExecuteReader(CommandType.Text, sql, par);
                }
                else
                {
                    if (haveArgs)
                        dr = dh.ExecuteReader(transaction, CommandType.Text, sql);
                    else
                        dr = dh.ExecuteReader(transaction, CommandType.Text, sql, par);
                }

                // Each row is copied into a ProsjektOppsettCargo. The last constructor argument is
                // always passed as null here.
                while (dr.Read())
                {
                    ProsjektOppsettReader pcr = new ProsjektOppsettReader(dr);

                    var pc = new ProsjektOppsettCargo(
                        pcr.OppsettID,
                        pcr.Navn,
                        pcr.BrukerID,
                        pcr.SistEndret,
                        pcr.KanBrukesAvAndre,
                        pcr.MaksTimerPrDag,
                        pcr.FriFordeling,
                        pcr.HaandtereMaanedSlutt,
                        pcr.SeleksjonsModus,
                        pcr.MandatoryPFieldCount,
                        pcr.KanAngiTimetype,
                        pcr.KanAngiFakturaTekst,
                        pcr.KanGodkjenneFoerFordelt,
                        pcr.KategoriNr,
                        pcr.ProjektNrSok,
                        pcr.ProjektNavnSok,
                        pcr.Pfelt1NrSok,
                        pcr.Pfelt1NavnSok,
                        pcr.Pfelt2NrSok,
                        pcr.Pfelt2NavnSok,
                        pcr.Pfelt3NrSok,
                        pcr.Pfelt3NavnSok,
                        pcr.Pfelt4NrSok,
                        pcr.Pfelt4NavnSok,
                        pcr.Pfelt5NrSok,
                        pcr.Pfelt5NavnSok,
                        pcr.SistEndretAv,
                        pcr.AllowedToGenerateProjects,
                        pcr.HideInactivePfields,
                        pcr.ProjectNameConstruction,
                        pcr.DefaultCategoryOnActivityAllocation,
                        pcr.AutomaticAllocExportOnSave,
                        null);

                    // Entries are added keyed by OppsettId, in the Navn order the query returns.
                    mck.Add(pc.OppsettId, pc);
                }
            }
            catch (DbException dbEx)
            {
                // Only DbException is translated. The driver message is appended directly after
                // the text with no separator.
                throw new CouldNotFetchDataException("Hent ProsjektOppsettListe feilet." + dbEx.Message);
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit(mck);
            return mck;
        }


        /// <summary>
        /// Lister alle kalendre som er påvirket av AML skiftoppsettet som blir sendt inn
        /// </summary>
        public GeneriskIdOgCargoListe<int, KalenderCargo> ListAMLSkiftKalendereForOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Returns the calendars linked to one AML shift setup, joined through the
            // kalenderamlskiftoppsett link table.
            Log.TraceEntry(oppsettId, transaction);
            Dictionary<int, KalenderCargo> calendars = new Dictionary<int, KalenderCargo>();

            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The join keeps only calendars that have a link row for this oppsettId. SELECT *
            // returns columns from both tables, and KalenderReader picks the calendar fields from
            // the combined row.
            string sql = "SELECT * FROM kalender,kalenderamlskiftoppsett WHERE kalenderamlskiftoppsett.oppsettId=" + DataHelper.GetParameterName("oppsettId") + " AND kalenderamlskiftoppsett.kalender_nr=kalender.kalender_nr ORDER BY kalender.kalender_navn";

            try
            {
                IDataParameter[] par = new IDataParameter[] {
				    DataHelper.GetParameter("oppsettId",oppsettId)
			    };

                if (transaction == null)
                    dr = dh.ExecuteReader(CommandType.Text, sql, par);
                else
                    dr = dh.ExecuteReader(transaction, CommandType.Text, sql, par);

                // If there are no link rows for the setup, the loop does not run and an empty list
                // is returned.
                while (dr.Read())
                {
                    KalenderReader kalender = new KalenderReader(dr);
                    KalenderCargo kal = new KalenderCargo(kalender.KalenderNr, kalender.KalenderNavn, kalender.KalMedHelligdager, kalender.KalAutogenerering, kalender.KalSyklus, kalender.KalSommerFomDag, kalender.KalSommerFomMnd, kalender.KalSommerTomDag, kalender.KalSommerTomMnd, kalender.HellProfilNr, kalender.KalStartDato, kalender.HellProfilSkiftNr, kalender.FerieFaktor, kalender.AmlSetupId);
                    // Dictionary.Add throws ArgumentException on a duplicate key. That happens if
                    // the same kalender_nr is linked to this setup twice, and such an exception is
                    // not caught by the DbException handler.
                    calendars.Add(kal.KalenderNr, kal);
                }
            }
            catch (DbException dbEx)
            {
                throw new CouldNotFetchDataException("Hent Kalendere feilet." + dbEx.Message);
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            // The dictionary is wrapped in a GeneriskIdOgCargoListe after the reader has been
            // closed. The constructor is given false as its second argument.
            GeneriskIdOgCargoListe<int, KalenderCargo> prosjektKalendre = new GeneriskIdOgCargoListe<int, KalenderCargo>(calendars, false);
            Log.TraceExit(prosjektKalendre);
            return prosjektKalendre;
        }

        /// <summary>
        /// Legger inn en ny tilknytning til et AML skiftoppsett til en gitt kalender
        /// </summary>
        public void LagreNyAMLKalenderForOppsett(int oppsettId, int kalenderNr, ITransactionHelper transaction)
        {
            // Adds one link row between an AML shift setup and a calendar.
            Log.TraceEntry(oppsettId, kalenderNr, transaction);

            // ExecuteScalar is used although the statement returns no result set, and its return
            // value is discarded.
            string sql = "INSERT INTO KalenderAmlSkiftOppsett(OppsettId,kalender_nr) VALUES(" + DataHelper.GetParameterName("oppsettId") + "," + DataHelper.GetParameterName("kalenderNr") + ")";

            try
            {
                IDataHelper dh = DataHelper.GetDataHelperObject();
                // Both ids go through IntMin2inull before they are sent, like the count fields of
                // the follow-up setup.
                IDataParameter[] par = new IDataParameter[] 
				{
					DataHelper.GetParameter("oppsettId",DataHelper.IntMin2inull(oppsettId)),
					DataHelper.GetParameter("kalenderNr",DataHelper.IntMin2inull(kalenderNr))
				};

                if (transaction == null)
                    dh.ExecuteScalar(CommandType.Text, sql, par);
                else
                    dh.ExecuteScalar(transaction, CommandType.Text, sql, par);
            }
            catch (DbException dbEx)
            {
                // A database error is reported as CouldNotSaveDataException. The message names the
                // setup but not the calendar.
                throw new CouldNotSaveDataException("Lagre KalenderAMLSkiftOppsett feilet: OppsettId=" + oppsettId + " Feilmelding:" + dbEx.Message);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Sletter alle tilknytningene mellom AML skiftoppsettet og kalenderene
        /// </summary>
        public void SlettAMLKalenderForOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Removes every link row for the setup, leaving the calendars themselves in place.
            Log.TraceEntry(oppsettId, transaction);

            // Matching zero rows is not an error. The delete simply affects nothing, and the
            // method returns normally.
            string sql = "DELETE FROM kalenderamlskiftoppsett WHERE oppsettId=" + DataHelper.GetParameterName("oppsettId");

            try
            {
                IDataHelper dh = DataHelper.GetDataHelperObject();
                IDataParameter[] par = new IDataParameter[] 
				{
					DataHelper.GetParameter("oppsettId",oppsettId)
				};

                // ExecuteNonQuery runs the delete on its own or inside the given transaction. In a
                // transaction, the removal can be rolled back together with the caller's other
                // changes.
                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, sql, par);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, par);
            }
            catch (DbException dbEx)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette Kalendereknytning: OppsettId=" + oppsettId + " Feilmelding:" + dbEx.Message);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Sletter en kalendrene knyttning til et AML skiftoppsett
        /// </summary>
        public void DeleteCalendarFromAMLKalenderOppsett(int calendarNr, ITransactionHelper transaction)
        {
            // Removes the calendar's link rows across all AML shift setups, not just one setup.
            Log.TraceEntry(calendarNr, transaction);

            // The filter is on kalender_nr only. After this call, the calendar no longer appears
            // in any setup's calendar list and counts as unused in
            // ListAMLSkiftKalendereSomIkkeErIBruk.
            string sql = "DELETE FROM kalenderamlskiftoppsett WHERE kalender_nr=" + DataHelper.GetParameterName("calendarNr");

            try
            {
                IDataHelper dh = DataHelper.GetDataHelperObject();
                IDataParameter[] par = new IDataParameter[] 
				{
					DataHelper.GetParameter("calendarNr",calendarNr)
				};

                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, sql, par);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, par);
            }
            catch (DbException dbEx)
            {
                // A database error is reported as CouldNotDeleteDataException with the calendar
                // number in the message.
                throw new CouldNotDeleteDataException("Klarte ikke slette Kalendereknytning: kalender_nr=" + calendarNr + " Feilmelding:" + dbEx.Message);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Lister alle kalendere for AML bruk som ikke knyttet til et skiftoppsett
        /// </summary>
        public GeneriskIdOgCargoListe<int, KalenderCargo> ListAMLSkiftKalendereSomIkkeErIBruk(ITransactionHelper transaction)
        {
            // Lists calendars that no AML shift setup links to.
            Log.TraceEntry(transaction);
            Dictionary<int, KalenderCargo> calendars = new Dictionary<int, KalenderCargo>();

            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The correlated NOT EXISTS keeps a calendar only when no kalenderamlskiftoppsett row
            // has its kalender_nr, whichever setup that row belongs to. For example, a calendar
            // linked to any setup is left out. The query takes no parameters, so the overloads
            // without a parameter array are used.
            string sql = "SELECT * FROM kalender WHERE NOT EXISTS (SELECT * FROM KalenderAmlSkiftOppsett WHERE kalender_nr=kalender.kalender_nr) ORDER BY kalender_navn";

            try
            {
                if (transaction == null)
                    dr = dh.ExecuteReader(CommandType.Text, sql);
                else
                    dr = dh.ExecuteReader(transaction, CommandType.Text, sql);

                // Rows are mapped exactly as in ListAMLSkiftKalendereForOppsett, and a duplicate
                // kalender_nr would make Dictionary.Add throw.
                while (dr.Read())
                {
                    KalenderReader kalender = new KalenderReader(dr);
                    KalenderCargo kal = new KalenderCargo(kalender.KalenderNr, kalender.KalenderNavn, kalender.KalMedHelligdager, kalender.KalAutogenerering, kalender.KalSyklus, kalender.KalSommerFomDag, kalender.KalSommerFomMnd, kalender.KalSommerTomDag, kalender.KalSommerTomMnd, kalender.HellProfilNr, kalender.KalStartDato, kalender.HellProfilSkiftNr, kalender.FerieFaktor, kalender.AmlSetupId);
                    calendars.Add(kal.KalenderNr, kal);
                }
            }
            catch (DbException dbEx)
            {
                throw new CouldNotFetchDataException("Hent Kalendere feilet." + dbEx.Message);
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            // Wrapped in the same GeneriskIdOgCargoListe form as the linked-calendar list, so
            // callers get the same result type from both lookups.
            GeneriskIdOgCargoListe<int, KalenderCargo> prosjektKalendre = new GeneriskIdOgCargoListe<int, KalenderCargo>(calendars, false);

            Log.TraceExit(prosjektKalendre);
            return prosjektKalendre;
        }
    }
}
