/*
 * Saves, deletes and reads project setup rows in the ProsjektOppsett table, and loads category
 * setup, category notification and absence-percent report setup lists. Each method gets its own
 * data helper and builds SQL from placeholder names produced by DataHelper.GetParameterName.
 * Values are bound separately through DataHelper.GetParameter. Every statement runs inside the
 * caller's transaction when one is passed, and standalone otherwise. LagreProsjektOppsett is the
 * save entry point and routes to the private insert or to the public update by the cargo's IsNew
 * flag, and most database failures are rethrown as the library's domain exceptions.
 */
using System;
using System.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Varsling;
using Calmeria.DataAccess.Konfigurasjon;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System.Data.Common;
using SystemException = SupportLibrary.Exceptions.SystemException;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// This class handles the database access towards the Datastructure.
	/// </summary>
	public partial class OppsettSqlDB : AbstractDataAccess
	{
        //***************************************
        //* Prosjektoppsett
        //***************************************

        public void OppdaterProsjektOppsett(Calmeria.Cargo.ProsjektOppsettCargo poc,
                                            ITransactionHelper transaction)
        {
            // Writes every editable column of one existing ProsjektOppsett row, found by
            // poc.OppsettId, and stamps sistEndret with the current local time. It throws
            // CouldNotSaveDataException both on a database error and when no row matched.
            Log.TraceEntry(poc, transaction);

            // A fresh helper per call; nothing is shared between methods except what the caller
            // passes in.
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Assigned only inside the try; the compiler accepts the later read because the catch
            // always throws.
            int rowsAffected;

            // Only placeholder names are concatenated into the text, never values. Each name here
            // must match a name given to DataHelper.GetParameter below, or the value is not bound
            // to that column. The verbatim line breaks only add whitespace to the statement. Some
            // columns are written under a different parameter name, e.g. SistEndretAv takes
            // LastModifiedBy and DefaultCatOnProjectAllocation takes
            // DefaultCategoryOnActivityAllocation.
            string sql = "UPDATE ProsjektOppsett set navn = " + DataHelper.GetParameterName("Navn")
                        + ", brukerID = " + DataHelper.GetParameterName("BrukerId")
                        + ", sistEndret = " + DataHelper.GetParameterName("Now")
                        + ", kanBrukesAvAndre = " + DataHelper.GetParameterName("KanBrukesAvAndre")
                        + ", maksTimerPrDag = " + DataHelper.GetParameterName("MaksTimerPrDag")
                        + ", friFordeling = " + DataHelper.GetParameterName("FriFordeling")
                        + ", haandtereMaanedSlutt = " + DataHelper.GetParameterName("HaandtereMaanedSlutt") + ","
                        + @"
                              SeleksjonsModus = " + DataHelper.GetParameterName("SeleksjonsModus")
                        + ", MandatoryPFieldCount = " + DataHelper.GetParameterName("MandatoryPFieldCount")
                        + ", KanAngiTimetype = " + DataHelper.GetParameterName("KanAngiTimeType")
                        + ", KanAngiFakturaTekst = " + DataHelper.GetParameterName("KanAngiFakturaTekst")
                        + ", KategoriNr = " + DataHelper.GetParameterName("KategoriNr")
                        + ", kangodkjennefoerfordelt=" + DataHelper.GetParameterName("KanGodkjenneFoerFordelt")
                        + ", ProjektNrSok = " + DataHelper.GetParameterName("ProjektNrSok") + ","
                        + @"
                              ProjektNavnSok = " + DataHelper.GetParameterName("ProjektNavnSok")
                        + ",Pfelt1NrSok = " + DataHelper.GetParameterName("Pfelt1NrSok")
                        + ",Pfelt1NavnSok = " + DataHelper.GetParameterName("Pfelt1NavnSok")
                        + ",Pfelt2NrSok = " + DataHelper.GetParameterName("Pfelt2NrSok")
                        + ",Pfelt2NavnSok  = " + DataHelper.GetParameterName("Pfelt2NavnSok")
                        + ",Pfelt3NrSok = " + DataHelper.GetParameterName("Pfelt3NrSok")
                        + ",Pfelt3NavnSok = " + DataHelper.GetParameterName("Pfelt3NavnSok")
                        + ",Pfelt4NrSok = " + DataHelper.GetParameterName("Pfelt4NrSok")
                        + ",Pfelt4NavnSok = " + DataHelper.GetParameterName("Pfelt4NavnSok")
                        + ",Pfelt5NrSok = " + DataHelper.GetParameterName("Pfelt5NrSok")
                        + ",Pfelt5NavnSok = " + DataHelper.GetParameterName("Pfelt5NavnSok") + ","
                        + @"
                              SistEndretAv = " + DataHelper.GetParameterName("LastModifiedBy")
                        + ",AllowedToGenerateProjects = " + DataHelper.GetParameterName("AllowedToGenerateProjects")
                        + ", hide_inactive_pfields = " + DataHelper.GetParameterName("HideInactivePfields")
                        + ", ProjectNameConstruction = " + DataHelper.GetParameterName("ProjectNameConstruction") + ","
                        + @"
                              DefaultCatOnProjectAllocation = " + DataHelper.GetParameterName("DefaultCategoryOnActivityAllocation")
                        + ", AutomaticAllocExportOnSave = " + DataHelper.GetParameterName("AutomaticAllocExportOnSave")
                        + @"
                              WHERE oppsettID = " + DataHelper.GetParameterName("OppsettId");
            // The try covers only building the parameters and executing, so the zero-row check
            // below is not caught by the DbException handler.
            try
            {
                // Strings pass through EmptyString2Null, flags through Bool2Int and numeric
                // settings through IntMin2inull before binding, the same conversions the insert
                // uses. This keeps both paths storing a value the same way. The update binds one
                // more parameter than the insert: OppsettId, used only by the WHERE clause.
                IDataParameter[] param = new IDataParameter[]{
                    DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(poc.Navn)),
                    DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(poc.BrukerId)),
                    DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
                    DataHelper.GetParameter("KanBrukesAvAndre",DataHelper.Bool2Int(poc.KanBrukesAvAndre)),
                    DataHelper.GetParameter("MaksTimerPrDag",DataHelper.IntMin2inull(poc.MaksTimerPrDag)),
                    DataHelper.GetParameter("FriFordeling",DataHelper.Bool2Int(poc.FriFordeling)),
                    DataHelper.GetParameter("HaandtereMaanedSlutt", DataHelper.Bool2Int(poc.HaandtereMaanedSlutt)),
                    DataHelper.GetParameter("SeleksjonsModus",DataHelper.IntMin2inull(poc.SeleksjonsModus)),
                    DataHelper.GetParameter("MandatoryPFieldCount",DataHelper.IntMin2inull(poc.MandatoryPFieldCount)),
                    DataHelper.GetParameter("KanAngiTimeType", DataHelper.Bool2Int(poc.KanAngiTimeType)),
                    DataHelper.GetParameter("KanAngiFakturaTekst", DataHelper.Bool2Int(poc.KanAngiFakturaTekst)),
                    DataHelper.GetParameter("KategoriNr",DataHelper.IntMin2inull(poc.KategoriNr)),
                    DataHelper.GetParameter("KanGodkjenneFoerFordelt", DataHelper.Bool2Int(poc.KanGodkjenneFoerFordelt)),
                    DataHelper.GetParameter("ProjektNrSok", DataHelper.Bool2Int(poc.ProjektNrSok)),
                    DataHelper.GetParameter("ProjektNavnSok", DataHelper.Bool2Int(poc.ProjektNavnSok)),
                    DataHelper.GetParameter("Pfelt1NrSok", DataHelper.Bool2Int(poc.Pfelt1NrSok)),
                    DataHelper.GetParameter("Pfelt1NavnSok", DataHelper.Bool2Int(poc.Pfelt1NavnSok)),
                    DataHelper.GetParameter("Pfelt2NrSok", DataHelper.Bool2Int(poc.Pfelt2NrSok)),
                    DataHelper.GetParameter("Pfelt2NavnSok", DataHelper.Bool2Int(poc.Pfelt2NavnSok)),
                    DataHelper.GetParameter("Pfelt3NrSok", DataHelper.Bool2Int(poc.Pfelt3NrSok)),
                    DataHelper.GetParameter("Pfelt3NavnSok",  DataHelper.Bool2Int(poc.Pfelt3NavnSok)),
                    DataHelper.GetParameter("Pfelt4NrSok", DataHelper.Bool2Int(poc.Pfelt4NrSok)),
                    DataHelper.GetParameter("Pfelt4NavnSok",  DataHelper.Bool2Int(poc.Pfelt4NavnSok)),
                    DataHelper.GetParameter("Pfelt5NrSok",  DataHelper.Bool2Int(poc.Pfelt5NrSok)),
                    DataHelper.GetParameter("Pfelt5NavnSok",  DataHelper.Bool2Int(poc.Pfelt5NavnSok)),
                    DataHelper.GetParameter("LastModifiedBy",DataHelper.EmptyString2Null(poc.LastModifiedBy)),
                    DataHelper.GetParameter("AllowedToGenerateProjects", DataHelper.Bool2Int(poc.AllowedToGenerateProjects)),
                    DataHelper.GetParameter("HideInactivePfields", DataHelper.Bool2Int(poc.HideInactivePfields)),
                    DataHelper.GetParameter("ProjectNameConstruction",DataHelper.EmptyString2Null(poc.ProjectNameConstruction)),
                    DataHelper.GetParameter("DefaultCategoryOnActivityAllocation", DataHelper.IntMin2inull(poc.DefaultCategoryOnActivityAllocation)),
                    DataHelper.GetParameter("AutomaticAllocExportOnSave", DataHelper.Bool2Int(poc.AutomaticAllocExportOnSave)),
                    DataHelper.GetParameter("OppsettId", poc.OppsettId)
                };
                // With no transaction the update commits on its own. With one, it commits or rolls
                // back together with the caller's other work.
                if (transaction == null)
                    rowsAffected = dh.ExecuteNonQuery(CommandType.Text, sql, param);
                else
                    rowsAffected = dh.ExecuteNonQuery(transaction, CommandType.Text, sql, param);

            }
            catch (DbException ex)
            {
                // The original DbException is kept as the inner exception; the message carries the
                // setup id and user id.
                throw new CouldNotSaveDataException("oppdatere prosjektoppsett feilet. id: " + poc.OppsettId.ToString() + "bruker id:" + poc.BrukerId, ex);
            }
            // A missing row is reported as a failure instead of being ignored. For example,
            // OppsettId 42 with no matching row gives rowsAffected 0 and this exception, with no
            // inner exception.
            if (rowsAffected == 0)
            {
                throw new CouldNotSaveDataException("oppdatere prosjektoppsett feilet. id: " + poc.OppsettId.ToString() + "bruker id:" + poc.BrukerId);
            }
            // Reached only when the update succeeded and touched at least one row.
            Log.TraceExit();
        }

        /// <summary>
        /// Saves a project setup and returns its id. For a new setup the id comes from the database
        /// identity; for an existing one it is poc.OppsettId unchanged. The new id is returned only
        /// and not written back into poc, so callers that keep using the cargo must store it
        /// themselves.
        /// </summary>
        public int LagreProsjektOppsett(Calmeria.Cargo.ProsjektOppsettCargo poc, ITransactionHelper transaction)
        {
            Log.TraceEntry(poc, transaction);
            int id;

            // IsNew alone decides between INSERT and UPDATE; an existing setup flagged as new
            // would be inserted as a second row.
            if (poc.IsNew)
                id = LagreNyttProsjektOppsett(poc, transaction);
            else
            {
                // Throws if the row is missing, so the id below is returned only for a setup that
                // really was updated.
                OppdaterProsjektOppsett(poc, transaction);
                // The update produces no value, so the cargo's own id is echoed back.
                id = poc.OppsettId;
            }
            Log.TraceExit();
            return id;
        }

        /// <summary>
        /// Inserts a new ProsjektOppsett row and returns the identity value the database assigned
        /// to it.
        /// </summary>
        private int LagreNyttProsjektOppsett(Calmeria.Cargo.ProsjektOppsettCargo poc, ITransactionHelper transaction)
        {
            Log.TraceEntry(poc, transaction);
            // Holds the raw scalar from the batch, which is converted to int on return.
            object idobj;

            // A fresh helper per call, as in the other methods.
            IDataHelper dh = DataHelper.GetDataHelperObject();


            // Unlike the UPDATE, columns and placeholders pair up by position: the nth column
            // receives the nth placeholder, so both lists must change together. SistEndret
            // receives Now. The trailing "Select @@identity" runs in the same batch, so the single
            // scalar result is the identity of the inserted row.
            string sql = "INSERT INTO ProsjektOppsett" +
                         " (Navn, BrukerId, SistEndret, KanBrukesAvAndre, MaksTimerPrDag, FriFordeling, " +
                         "HaandtereMaanedSlutt, SeleksjonsModus, MandatoryPFieldCount,KanAngiTimeType,KanAngiFakturaTekst,KategoriNr," +
                         "Kangodkjennefoerfordelt,ProjektNrSok,ProjektNavnSok,Pfelt1NrSok,Pfelt1NavnSok,Pfelt2NrSok,Pfelt2NavnSok,Pfelt3NrSok,Pfelt3NavnSok,Pfelt4NrSok,Pfelt4NavnSok,Pfelt5NrSok," +
                         "Pfelt5NavnSok,SistEndretAv,AllowedToGenerateProjects,hide_inactive_pfields,ProjectNameConstruction,DefaultCatOnProjectAllocation,AutomaticAllocExportOnSave) values" +
                         @"
                                (" + DataHelper.GetParameterName("Navn")+
                                "," + DataHelper.GetParameterName("BrukerId") +
                                "," + DataHelper.GetParameterName("Now") +
                                "," + DataHelper.GetParameterName("KanBrukesAvAndre") +
                                "," + DataHelper.GetParameterName("MaksTimerPrDag") +
                                "," + DataHelper.GetParameterName("FriFordeling") +
                                "," + DataHelper.GetParameterName("HaandtereMaanedSlutt") +
                                "," + DataHelper.GetParameterName("SeleksjonsModus") +
                                "," + DataHelper.GetParameterName("MandatoryPFieldCount") +
                                "," + DataHelper.GetParameterName("KanAngiTimeType") +
                    @",
                                " + DataHelper.GetParameterName("KanAngiFakturaTekst") +
                                "," + DataHelper.GetParameterName("KategoriNr") +

                                "," + DataHelper.GetParameterName("KanGodkjenneFoerFordelt") +
                                "," + DataHelper.GetParameterName("ProjektNrSok") +
                                "," + DataHelper.GetParameterName("ProjektNavnSok") +
                                "," + DataHelper.GetParameterName("Pfelt1NrSok") +
                                 "," + DataHelper.GetParameterName("Pfelt1NavnSok") +
                                 "," + DataHelper.GetParameterName("Pfelt2NrSok") +
                                "," + DataHelper.GetParameterName("Pfelt2NavnSok") +
                                 "," + DataHelper.GetParameterName("Pfelt3NrSok") +
                                 "," + DataHelper.GetParameterName("Pfelt3NavnSok") +
                    @",
                                " + DataHelper.GetParameterName("Pfelt4NrSok") +
                                 "," + DataHelper.GetParameterName("Pfelt4NavnSok") +
                                 "," + DataHelper.GetParameterName("Pfelt5NrSok") +
                                 "," + DataHelper.GetParameterName("Pfelt5NavnSok") +
                                 "," + DataHelper.GetParameterName("LastModifiedBy") +
                                  "," + DataHelper.GetParameterName("AllowedToGenerateProjects") +
                                  "," + DataHelper.GetParameterName("HideInactivePfields") +
                                  "," + DataHelper.GetParameterName("ProjectNameConstruction")+
                                  "," + DataHelper.GetParameterName("DefaultCategoryOnActivityAllocation") +
                                 "," + DataHelper.GetParameterName("AutomaticAllocExportOnSave") + ") Select @@identity";
            // Only DbException is converted; other exceptions from building parameters or
            // executing pass through unchanged.
            try
            {
                // Same names and conversions as the update's array, without OppsettId, because the
                // row has no id until the database assigns it. The trailing comma after the last
                // element is legal C#.
                IDataParameter[] param = new IDataParameter[]{
                    DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(poc.Navn)),
                    DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(poc.BrukerId)),
                    DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
                    DataHelper.GetParameter("KanBrukesAvAndre",DataHelper.Bool2Int(poc.KanBrukesAvAndre)),
                    DataHelper.GetParameter("MaksTimerPrDag",DataHelper.IntMin2inull(poc.MaksTimerPrDag)),
                    DataHelper.GetParameter("FriFordeling",DataHelper.Bool2Int(poc.FriFordeling)),
                    DataHelper.GetParameter("HaandtereMaanedSlutt", DataHelper.Bool2Int(poc.HaandtereMaanedSlutt)),
                    DataHelper.GetParameter("SeleksjonsModus",DataHelper.IntMin2inull(poc.SeleksjonsModus)),
                    DataHelper.GetParameter("MandatoryPFieldCount",DataHelper.IntMin2inull(poc.MandatoryPFieldCount)),
                    DataHelper.GetParameter("KanAngiTimeType", DataHelper.Bool2Int(poc.KanAngiTimeType)),
                    DataHelper.GetParameter("KanAngiFakturaTekst", DataHelper.Bool2Int(poc.KanAngiFakturaTekst)),
                    DataHelper.GetParameter("KategoriNr",DataHelper.IntMin2inull(poc.KategoriNr)),
                    DataHelper.GetParameter("KanGodkjenneFoerFordelt", DataHelper.Bool2Int(poc.KanGodkjenneFoerFordelt)),
                    DataHelper.GetParameter("ProjektNrSok", DataHelper.Bool2Int(poc.ProjektNrSok)),
                    DataHelper.GetParameter("ProjektNavnSok", DataHelper.Bool2Int(poc.ProjektNavnSok)),
                    DataHelper.GetParameter("Pfelt1NrSok", DataHelper.Bool2Int(poc.Pfelt1NrSok)),
                    DataHelper.GetParameter("Pfelt1NavnSok", DataHelper.Bool2Int(poc.Pfelt1NavnSok)),
                    DataHelper.GetParameter("Pfelt2NrSok", DataHelper.Bool2Int(poc.Pfelt2NrSok)),
                    DataHelper.GetParameter("Pfelt2NavnSok", DataHelper.Bool2Int(poc.Pfelt2NavnSok)),
                    DataHelper.GetParameter("Pfelt3NrSok", DataHelper.Bool2Int(poc.Pfelt3NrSok)),
                    DataHelper.GetParameter("Pfelt3NavnSok",  DataHelper.Bool2Int(poc.Pfelt3NavnSok)),
                    DataHelper.GetParameter("Pfelt4NrSok", DataHelper.Bool2Int(poc.Pfelt4NrSok)),
                    DataHelper.GetParameter("Pfelt4NavnSok",  DataHelper.Bool2Int(poc.Pfelt4NavnSok)),
                    DataHelper.GetParameter("Pfelt5NrSok",  DataHelper.Bool2Int(poc.Pfelt5NrSok)),
                    DataHelper.GetParameter("Pfelt5NavnSok",  DataHelper.Bool2Int(poc.Pfelt5NavnSok)),
                    DataHelper.GetParameter("LastModifiedBy",DataHelper.EmptyString2Null(poc.LastModifiedBy)),
                    DataHelper.GetParameter("AllowedToGenerateProjects", DataHelper.Bool2Int(poc.AllowedToGenerateProjects)),
                    DataHelper.GetParameter("HideInactivePfields", DataHelper.Bool2Int(poc.HideInactivePfields)),
                    DataHelper.GetParameter("ProjectNameConstruction",DataHelper.EmptyString2Null(poc.ProjectNameConstruction)),
                    DataHelper.GetParameter("DefaultCategoryOnActivityAllocation", DataHelper.IntMin2inull(poc.DefaultCategoryOnActivityAllocation)),
                    DataHelper.GetParameter("AutomaticAllocExportOnSave", DataHelper.Bool2Int(poc.AutomaticAllocExportOnSave)),

                };
                // ExecuteScalar returns the first column of the first row, which here is the value
                // selected by "Select @@identity".
                if (transaction == null)
                    idobj = dh.ExecuteScalar(CommandType.Text, sql, param);
                else
                    idobj = dh.ExecuteScalar(transaction, CommandType.Text, sql, param);

            }
            catch (DbException ex)
            {
                // Only ex.Message is copied into the text; the DbException itself is not attached
                // as an inner exception, unlike the update and delete paths.
                throw new CouldNotSaveDataException("Lagre ProsjektOppsett feilet: Oppsett navn = " + poc.Navn +
                                                    " Feilmelding:" + ex.Message);
            }
            Log.TraceExit();
            // @@identity comes back as a numeric value, so it is converted through its text form;
            // an identity of 57 becomes "57" and then 57.
            return int.Parse(idobj.ToString());
        }

        /// <summary>
        /// Deletes one ProsjektOppsett row by id. The affected-row count is not checked, so
        /// deleting an id that does not exist completes without error, unlike the update.
        /// </summary>
        public void SlettProsjektOppsett(int oppsettID, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettID, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The placeholder is named "oppsettID" and must match the parameter name bound below.
            string sql = "DELETE FROM ProsjektOppsett WHERE oppsettID = " + DataHelper.GetParameterName("oppsettID");
            try
            {
                IDataParameter[] param = new IDataParameter[] { DataHelper.GetParameter("oppsettID", oppsettID) };
                // Runs inside the caller's transaction when one is given, so the delete can be
                // rolled back with related changes.
                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, sql, param);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, param);
            }
            catch (DbException ex)
            {
                // Wraps the DbException as the inner exception and names the setup id in the
                // message.
                throw new CouldNotDeleteDataException("Slette prosjektoppsett feilet. OppsettID: " + oppsettID.ToString(), ex);
            }
            Log.TraceExit();
        }

        //***************************************
        //* Kategorioppsett
        //***************************************

        private GodkjenningOppsettCargo HentKategoriOppsett(GodkjenningOppsettCargo goc, ITransactionHelper transaction)
        {
            // Loads the category setup rows for goc.OppsettId in Sortering order, stores them on
            // goc and returns that same instance. A setup with no rows gets an empty list rather
            // than null.
            Log.TraceEntry(goc, transaction);
            KategoriOppsettListe resultatOppsettliste = new KategoriOppsettListe();
            KategoriOppsettCargo resultatOppsett;
            IDataReader rdr = null;

            IDataHelper dh = DataHelper.GetDataHelperObject();
            string sql = "select OppsettId, KategoriNr,Sortering from KategoriOppsett" +
                         " where OppsettId=" + DataHelper.GetParameterName("OppsettId") + " Order by Sortering";

            // The outer try/finally closes the reader even when reading rows throws; the inner try
            // covers only opening it.
            try
            {
                // Covers only parameter creation and ExecuteReader.
                try
                {
                    IDataParameter[] param = new IDataParameter[] { DataHelper.GetParameter("OppsettId", goc.OppsettId) };
                    if (transaction == null)
                        rdr = dh.ExecuteReader(CommandType.Text, sql, param);
                    else
                        rdr = dh.ExecuteReader(transaction, CommandType.Text, sql, param);

                }
                catch (DbException ex)
                {
                    // SystemException here is the SupportLibrary type, because of the alias among
                    // the usings, not System.SystemException.
                    throw new SystemException("Feil oppsto under henting av resultat oppsett liste", ex);
                }
                catch (Exception ex)
                {
                    // Any other failure while opening the reader is wrapped the same way, so
                    // callers see one exception type for every open failure.
                    throw new SystemException("Feil oppsto under henting av resultat oppsett liste", ex);
                }

                // The wrapper is built once over rdr, and its properties are read after each
                // rdr.Read() inside the loop.
                KategoriOppsettReader rsr = new KategoriOppsettReader(rdr);
                // Keys are a running position starting at 1, not a database value. Rows with
                // Sortering 10, 20 and 30 are stored under keys 1, 2 and 3.
                int i = 1;
                while (rdr.Read())
                {
                    // OppsettId comes from goc rather than the row; the WHERE clause makes them
                    // equal.
                    resultatOppsett = new KategoriOppsettCargo(goc.OppsettId, rsr.KategoriNr, rsr.Sortering);
                    resultatOppsettliste.Add(i, resultatOppsett);
                    i++;
                }
                // Replaces any list goc already held.
                goc.KategoriOppsettListe = resultatOppsettliste;
            }
            finally
            {
                // Closed here whether or not reading succeeded; rdr stays null if ExecuteReader
                // threw, hence the check.
                if (rdr != null) rdr.Close();
            }

            // Logs the filled cargo on the way out.
            Log.TraceExit(goc);

            return goc;
        }

        //***************************************
        //* Kategorivarsling
        //***************************************

        private OppfolgingOppsettCargo HentKategoriVarsling(OppfolgingOppsettCargo ooc, ITransactionHelper transaction)
        {
            // Loads the category notification definitions for ooc.OppsettId into a list keyed 1,
            // 2, 3 in read order, sets it on ooc and returns that same instance.
            Log.TraceEntry(ooc, transaction);
            KategoriVarslingDefinisjonListe kvl = new KategoriVarslingDefinisjonListe();
            IDataReader rdr = null;

            IDataHelper dh = DataHelper.GetDataHelperObject();
            // There is no ORDER BY, so the order of keys follows whatever order the database
            // returns.
            string sql = "select OppsettId, KategoriNr,Navn,SjekkVerdiType,VerdiStorreEnn,VerdiMindreEnn,send_email_notification" +
                         " from KategoriVarsling" +
                         " where OppsettId=" + DataHelper.GetParameterName("OppsettId");
            // Same shape as HentKategoriOppsett: the inner try guards opening the reader and the
            // outer finally closes it.
            try
            {
                try
                {
                    IDataParameter[] param = new IDataParameter[] { DataHelper.GetParameter("OppsettId", ooc.OppsettId) };
                    if (transaction == null)
                        rdr = dh.ExecuteReader(CommandType.Text, sql, param);
                    else
                        rdr = dh.ExecuteReader(transaction, CommandType.Text, sql, param);

                }
                catch (DbException ex)
                {
                    // Wrapped as the SupportLibrary SystemException through the alias, with the
                    // cause kept.
                    throw new SystemException("Feil oppsto under henting av kategorivarsling liste", ex);
                }
                catch (Exception ex)
                {
                    // Non-database failures while opening are wrapped the same way.
                    throw new SystemException("Feil oppsto under henting av kategorivarsling liste", ex);
                }

                // One wrapper over rdr, read after every rdr.Read() below.
                KategoriVarslingReader kvr = new KategoriVarslingReader(rdr);

                // Position counter used as the list key, starting at 1.
                int i = 1;
                while (rdr.Read())
                {
                    // Unlike the category setup loader, OppsettId here is taken from the row
                    // itself.
                    KategoriVarslingDefinisjonCargo tempKategoriVarslingDefinisjonCargo = new KategoriVarslingDefinisjonCargo(
                                    kvr.OppsettId,
                                    kvr.KategoriNr,
                                    kvr.Navn,
                                    kvr.SjekkVerdiType,
                                    kvr.VerdiStorreEnn,
                                    kvr.VerdiMindreEnn,
                        kvr.SendEmailNotification);
                    // Keys depend only on read position, so two rows for the same category still
                    // get separate entries.
                    kvl.Add(i, tempKategoriVarslingDefinisjonCargo);
                    i++;
                }
                // An empty result still assigns a new, empty list.
                ooc.KategoriVarslingDefinisjonListe = kvl;
            }
            finally
            {
                // The reader is closed even when building a cargo throws.
                if (rdr != null) rdr.Close();
            }

            // Logs the filled cargo on the way out.
            Log.TraceExit(ooc);

            return ooc;
        }

        /// <summary>
        /// Reads the KanAngiTimeType column of one setup as an int. The scalar passes through
        /// Null2IntMin, so a missing row or a NULL column yields that helper's null value instead
        /// of an exception. There is no try/catch, so database errors propagate unwrapped.
        /// </summary>
        public int GetKanAngiTimeType(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // Built before the SQL text; only the names "oppsettId" in both places must match.
            IDataParameter[] param = new IDataParameter[] { DataHelper.GetParameter("oppsettId", oppsettId) };
            string sql = "SELECT KanAngiTimeType FROM ProsjektOppsett WHERE OppsettId =" + DataHelper.GetParameterName("oppsettId");
            // The ternary selects the transactional or standalone overload, as the if/else does in
            // the other methods.
            int rc = DataHelper.Null2IntMin(transaction == null ? dh.ExecuteScalar(CommandType.Text, sql, param) :
                                                dh.ExecuteScalar(transaction, CommandType.Text, sql, param));
            // Logs the converted value, not the raw scalar.
            Log.TraceExit(rc);
            return rc;
        }

        /// <summary>
        /// Returns the absence-percent report setups that either belong to userId or are shared
        /// with everyone (CanBeUsedByOthers=1), ordered by Name and keyed by SetupId.
        /// </summary>
        public AbsencePercentReportSetupList ByUserId(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            var setups = new AbsencePercentReportSetupList();
            IDataReader rdr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The OR includes other users' shared setups, so the result is not limited to the
            // given user's own rows.
            string sql = "SELECT SetupId,Name,ReportName,HeaderColumn1,HeaderColumn2,HeaderColumn3,HeaderColumn4,UserId,CanBeUsedByOthers," +
                    "LatestChangedDate,LatestChangedBy FROM AbsencePercentReportSetup" +
                         " WHERE UserId=" + DataHelper.GetParameterName("userId0") + " OR CanBeUsedByOthers=1" +
                         " ORDER BY Name";
            // Unlike the category loaders, one try holds both opening and reading, and only
            // DbException is converted.
            try
            {
                // The user id is bound through GetUserIdParam, not the GetParameter call used
                // elsewhere in this file.
                var param = new IDataParameter[] {
                        DataHelper.GetUserIdParam("userId0", userId)
                      };
                if (transaction == null)
                    rdr = dh.ExecuteReader(CommandType.Text, sql, param);
                else
                    rdr = dh.ExecuteReader(transaction, CommandType.Text, sql, param);
                // Each Read advances to the next row in Name order; no rows leaves the list empty.
                while (rdr.Read())
                {
                    // A new reader wrapper is created for each row here, whereas the category
                    // loaders build one before the loop.
                    var r = new AbsencePercentReportSetupReader(rdr);
                    var cargo = new AbsencePercentReportSetupCargo(r.SetupId,
                        r.Name,
                        r.ReportName,
                        r.HeaderColumn1,
                        r.HeaderColumn2,
                        r.HeaderColumn3,
                        r.HeaderColumn4,
                        r.UserId,
                        r.CanBeUsedByOthers,
                        r.LatestChangedDate,
                        r.LatestChangedBy);
                    // Keyed by SetupId rather than a running position, so the key is the database
                    // id of the setup.
                    setups.Add(r.SetupId, cargo);
                }
            }
            catch (DbException ex)
            {
                // The user id goes into the message and the DbException is kept as the inner
                // exception.
                throw new CouldNotFetchDataException("ListAbsencePercentRerportSetupCargo failed: User Id= " + userId, ex);
            }
            finally
            {
                // The null-conditional call covers the case where ExecuteReader threw before rdr
                // was assigned.
                rdr?.Close();
            }
            // Logs the collected list before returning it.
            Log.TraceExit(setups);
            return setups;
        }
    }
}
