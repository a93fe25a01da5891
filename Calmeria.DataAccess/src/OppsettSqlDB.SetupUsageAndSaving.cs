/*
 * Database access for setup records: deleting setup rows, counting the employees or users that
 * still refer to a setup, saving setups, and reading and maintaining the result-report column
 * settings. Every method takes an ITransactionHelper, and most branch on it: with null the
 * statement runs on its own, and otherwise it runs inside the caller's transaction, so a caller
 * can group several of these calls into one unit of work. The SQL text joins fixed table names
 * with placeholders from DataHelper.GetParameterName, and each value is bound as a separate
 * parameter. The Lagre methods send a cargo to an insert or an update helper depending on IsNew.
 * The composite Hent...Data methods first load a setup and then fill its child lists through
 * further queries in this class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess.Fravaer;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SystemException = SupportLibrary.Exceptions.SystemException;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// Databasemetoder for G-maskin.
	/// </summary>
	public partial class OppsettSqlDB : AbstractDataAccess
	{
        #region public methods       
        /// <summary>
        /// Sletter en angitt rad fra tabellen ApplikasjonOppsett....
        /// </summary>
        public void SlettApplikasjonOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Traces the arguments on entry. The matching TraceExit is reached only on success,
            // because both failure paths throw before it.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // The id is never spliced into the SQL. GetParameterName supplies the placeholder and
            // the value is bound separately below, so the same text serves any id.
            var sqlQuery = "DELETE FROM ApplikasjonOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";
            var nRowsDeleted = 0;
            try
            {
                var dataAccess = DataHelper.GetDataHelperObject();
                var sqlParameter = new[] { DataHelper.GetParameter("oppsettId", oppsettId) };
                // A null transaction runs the delete on its own through the overload without a
                // transaction. Otherwise the delete joins the caller's transaction, so it commits
                // or rolls back with the caller's other work. The returned row count is kept for
                // the check after the try block.
                nRowsDeleted = transaction == null ?
                    dataAccess.ExecuteNonQuery(CommandType.Text, sqlQuery, sqlParameter) :
                    dataAccess.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, sqlParameter);
            }
            catch (DbException dbEx)
            {
                // Only DbException is wrapped here, and any other exception from the data layer
                // propagates unchanged. The database message is copied into the text, and the
                // exception is built from that text alone, with no inner exception.
                throw new CouldNotDeleteDataException("Klarte ikke slette ApplikasjonOppsett: " +
                    "OppsettId=" + oppsettId.ToString() +
                    " Feilmelding:" + dbEx.Message);
            }
            // A delete that matched no row also counts as a failure. For example, oppsettId 7 with
            // no ApplikasjonOppsett row gives a count of 0, and this throws. The check sits
            // outside the try, so its exception is not rewrapped by the catch above.
            if (nRowsDeleted == 0)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette ApplikasjonOppsett: " +
                    "OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
            return;
        }


        /// <summary>
        /// Sletter en angitt rad fra tabellen GodkjenningOppsett.
        /// </summary>
        public void SlettGodkjenningOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // Follows the same pattern as the ApplikasjonOppsett delete, against
            // GodkjenningOppsett: the id is a parameter, the delete runs standalone or inside the
            // given transaction, and it fails when no row was deleted.
            var sqlQuery = "DELETE FROM GodkjenningOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";
            var nRowsDeleted = 0;
            try
            {
                var dataAccess = DataHelper.GetDataHelperObject();
                var sqlParameter = new[] { DataHelper.GetParameter("oppsettId", oppsettId) };
                nRowsDeleted = transaction == null ?
                    dataAccess.ExecuteNonQuery(CommandType.Text, sqlQuery, sqlParameter) :
                    dataAccess.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, sqlParameter);
            }
            catch (DbException dbEx)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette GodkjenningOppsett: " +
                    "OppsettId=" + oppsettId.ToString() +
                    " Feilmelding:" + dbEx.Message);
            }
            // Zero affected rows raises the same exception type as a database error, so a caller
            // can tell the two cases apart only by the message text, which includes the database
            // message only in the DbException case.
            if (nRowsDeleted == 0)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette GodkjenningOppsett: " +
                    "OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
            return;
        }


        /// <summary>
        /// Sletter en angitt rad fra tabellen OppfolgingOppsett.
        /// </summary>
        public void SlettOppfolgingOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // Deletes from OppfolgingOppsett by the same rules as the two methods above: one
            // parameterised key, the transaction branch, and an error on zero rows. The messages
            // thrown below spell the name OppfølgingOppsett, unlike the table name in this
            // statement.
            var sqlQuery = "DELETE FROM OppfolgingOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";
            var nRowsDeleted = 0;
            try
            {
                var dataAccess = DataHelper.GetDataHelperObject();
                var sqlParameter = new[] { DataHelper.GetParameter("oppsettId", oppsettId) };
                nRowsDeleted = transaction == null 
                    ? dataAccess.ExecuteNonQuery(CommandType.Text, sqlQuery, sqlParameter)
                    : dataAccess.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, sqlParameter);
            }
            catch (DbException dbEx)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette OppfølgingOppsett: " +
                    "OppsettId=" + oppsettId.ToString() +
                    " Feilmelding:" + dbEx.Message);
            }
            if (nRowsDeleted == 0)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette OppfølgingOppsett: " +
                    "OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
            return;
        }

        /// <summary>
        /// This method deletes all rows where oppsett_id = oppsettId from table available_calculation_schemes
        /// </summary>
        [Log]
        public void DeleteAvailableCalculationSchemes(int oppsettId, ITransactionHelper transaction)
        {
            // Unlike the Slett methods, this removes every matching row and treats zero matches as
            // success. There is no try/catch, so any failure propagates as DapperHelper throws it.
            // The column is oppsett_id while the placeholder name is oppsettId.
            var sqlQuery = "DELETE FROM available_calculation_schemes " +
                                    "WHERE oppsett_id = " + DataHelper.GetParameterName("oppsettId") + " ";

            // The id is wrapped in a ValueContainer<int> and handed to DapperHelper together with
            // the transaction. The transaction is passed on as given, null included, instead of
            // being branched on here. This method has no explicit TraceEntry or TraceExit calls
            // and carries the [Log] attribute instead.
            var parameter = new ValueContainer<int>(oppsettId);
            DapperHelper.Execute(sqlQuery, parameter, transaction);
        }

        /// <summary>
        /// Finner antall ansatte med angitt applikasjonOppsett.
        /// </summary>
        /// <returns>Int : med antall ansatte</returns>
        public int FinnAntallAnsatteMedAngittApplikasjonOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // Counts employees whose ansatt_oppsettID matches the given id and leaves out rows
            // whose ansatt_nr equals -999999, so those rows never add to the result.
            var sqlQuery = "SELECT count(*)" +
                            "FROM ansatt " +
                            "WHERE ansatt_oppsettID = " + DataHelper.GetParameterName("oppsettId") + " " +
                            "AND ansatt_nr <> -999999 ";
            object Antall;
            try
            {
                var dataAccess = DataHelper.GetDataHelperObject();
                var sqlParameter = new[] { DataHelper.GetParameter("oppsettId", oppsettId) };
                // ExecuteScalar returns the single count(*) value typed as object. The branch on
                // transaction works the same way as in the delete methods.
                Antall = transaction == null ? 
                    dataAccess.ExecuteScalar(CommandType.Text, sqlQuery, sqlParameter) :
                    dataAccess.ExecuteScalar(transaction, CommandType.Text, sqlQuery, sqlParameter);
            }
            catch (DbException dbEx)
            {
                // DbException is caught first, so its message is added to the text, and any other
                // exception falls through to the next clause. Both clauses wrap the error in the
                // SystemException from SupportLibrary (the using alias at the top), not
                // System.SystemException, and both keep the original as the inner exception.
                throw new SystemException("Feil oppsto under henting av antall ansatte " +
                    "med oppsett_ID=" + oppsettId.ToString() + 
                    "Feilmelding:" + dbEx.Message, dbEx);
            }
            catch (Exception e)
            {
                throw new SystemException("Feil oppsto under henting av antall ansatte " + 
                    "med ansatt_oppsettID=" + oppsettId.ToString(),e);
            }
            // The raw scalar is logged before conversion. The int returned comes from passing that
            // scalar through DataHelper.Null2IntMin.
            Log.TraceExit(Antall.ToString());
            return DataHelper.Null2IntMin(Antall);
        }


        /// <summary>
        /// Finner antall brukere med angitt applikasjonOppsett.
        /// </summary>
        /// <returns>Int : med antall brukere</returns>
        public int FinnAntallBrukereMedAngittApplikasjonOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // Counts bruker rows whose ApplikasjonsOppsettId matches. Unlike the employee count,
            // it has no filter on any other column, so every matching user row counts.
            var sqlQuery = "SELECT count(*)" +
                            "FROM bruker " +
                            "WHERE ApplikasjonsOppsettId= " + DataHelper.GetParameterName("oppsettId") + " ";
            object Antall;
            try
            {
                var dataAccess = DataHelper.GetDataHelperObject();
                var sqlParameter = new[] { DataHelper.GetParameter("oppsettId", oppsettId) };
                Antall = transaction == null ?
                    dataAccess.ExecuteScalar(CommandType.Text, sqlQuery, sqlParameter) :
                    dataAccess.ExecuteScalar(transaction, CommandType.Text, sqlQuery, sqlParameter);
            }
            catch (DbException dbEx)
            {
                throw new SystemException("Feil oppsto under henting av antall brukere " +
                    "med ApplikasjonOppsettId=" + oppsettId.ToString() +
                    "Feilmelding:" + dbEx.Message, dbEx);
            }
            catch (Exception e)
            {
                throw new SystemException("Feil oppsto under henting av antall brukere " +
                    "med ApplikasjonOppsettId=" + oppsettId.ToString(), e);
            }
            // The result goes through the same logging and Null2IntMin conversion as the employee
            // count above.
            Log.TraceExit(Antall.ToString());
            return DataHelper.Null2IntMin(Antall);
        }

        /// <summary>
        /// Finner antall brukere med angitt godkjenningOppsett.
        /// </summary>
        /// <returns>Int : med antall brukere</returns>
        public int FinnAntallBrukereMedAngittGodkjenningOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // Uses the same counting pattern on the GodkjenningsOppsettId column of bruker, with
            // the same error wrapping and conversion of the result.
            var sqlQuery = "SELECT count(*)" +
                            "FROM bruker " +
                            "WHERE GodkjenningsOppsettId= " + DataHelper.GetParameterName("oppsettId") + " ";
            object Antall;
            try
            {
                var dataAccess = DataHelper.GetDataHelperObject();
                var sqlParameter = new[]  { DataHelper.GetParameter("oppsettId", oppsettId) };
                Antall = transaction == null ? 
                    dataAccess.ExecuteScalar(CommandType.Text, sqlQuery, sqlParameter) :
                    dataAccess.ExecuteScalar(transaction, CommandType.Text, sqlQuery, sqlParameter);
            }
            catch (DbException dbEx)
            {
                throw new SystemException("Feil oppsto under henting av antall brukere " +
                    "med GodkjenningOppsettId=" + oppsettId.ToString() +
                    "Feilmelding:" + dbEx.Message, dbEx);
            }
            catch (Exception e)
            {
                throw new SystemException("Feil oppsto under henting av antall brukere " +
                    "med GodkjenningOppsettId=" + oppsettId.ToString(), e);
            }
            Log.TraceExit(Antall.ToString());
            return DataHelper.Null2IntMin(Antall);
        }

        /// <summary>
        /// Finner antall brukere med angitt oppfølgingsOppsett.
        /// </summary>
        /// <returns>Int : med antall brukere</returns>
        public int FinnAntallBrukereMedAngittOppfolgingOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // Uses the same counting pattern on OppfolgingsOppsettId of bruker.
            var sqlQuery = "SELECT count(*)" +
                            "FROM bruker " +
                            "WHERE OppfolgingsOppsettId= " + DataHelper.GetParameterName("oppsettId") + " ";
            object Antall;
            try
            {
                var dataAccess = DataHelper.GetDataHelperObject();
                var sqlParameter = new[]  { DataHelper.GetParameter("oppsettId", oppsettId) };
                Antall = transaction == null ? 
                    dataAccess.ExecuteScalar(CommandType.Text, sqlQuery, sqlParameter) :
                    dataAccess.ExecuteScalar(transaction, CommandType.Text, sqlQuery, sqlParameter);
            }
            catch (DbException dbEx)
            {
                throw new SystemException("Feil oppsto under henting av antall brukere " +
                    "med OppfolgingOppsettId=" + oppsettId.ToString() +
                    "Feilmelding:" + dbEx.Message, dbEx);
            }
            catch (Exception e)
            {
                throw new SystemException("Feil oppsto under henting av antall brukere " +
                    "med OppfolgingOppsettId=" + oppsettId.ToString(), e);
            }
            Log.TraceExit(Antall.ToString());
            return DataHelper.Null2IntMin(Antall);
        }
        

        /// <summary>
        /// Sjekker om et angitt Prosjekt_Oppsett brukes på noen ansatte.
        /// </summary>
        /// <returns>Int : med antall ansatte</returns>
        public int FinnAntallAnsatteMedAngittProsjektOppsett(int oppsettID, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettID, transaction });
            // Counts employees on prosjektoppsett_id with the same ansatt_nr exclusion as the
            // ApplikasjonOppsett employee count. The parameter is named oppsettID here, and that
            // exact name is used in both GetParameterName and GetParameter.
            var sqlQuery = "SELECT count(*) " +
                           "FROM ansatt " +
                           "WHERE prosjektoppsett_id = " + DataHelper.GetParameterName("oppsettID") + " " +
                           "AND ansatt.ansatt_nr <> -999999";
            object Antall;
            try
            {
                var dataAccess = DataHelper.GetDataHelperObject();
                var sqlParameter = new[] { DataHelper.GetParameter("oppsettID", oppsettID) };
                Antall = transaction == null ? 
                    dataAccess.ExecuteScalar(CommandType.Text, sqlQuery, sqlParameter) :
                    dataAccess.ExecuteScalar(transaction, CommandType.Text, sqlQuery, sqlParameter);
            }
            catch (DbException dbEx)
            {
                throw new SystemException("Feil oppsto under henting av antall brukere " +
                    "med ProsjektOppsettId=" + oppsettID.ToString() +
                    "Feilmelding:" + dbEx.Message, dbEx);
            }
            catch (Exception e)
            {
                throw new SystemException("Feil oppsto under henting av antall brukere " +
                    "med ProsjektOppsettId=" + oppsettID.ToString(), e);
            }
            Log.TraceExit(Antall.ToString());
            return DataHelper.Null2IntMin(Antall);
        }


        #region Fravaer og Resultat



        /// <summary>
        /// Lagrer innhold i FravaerOppsett
        /// </summary>
        /// <param name="foCargo"></param>
        public int LagreFravaerOppsett(FravaerOppsettCargo foCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { foCargo, transaction });
            var saveId = 0;
            // IsNew decides the path. A new cargo goes to the insert helper, and that helper's
            // return value is the id handed back. An existing cargo is updated and its own
            // OppsettId is returned. For example, a cargo with IsNew false and OppsettId 42 is
            // updated, and 42 is returned.
            if (foCargo.IsNew)
            {
                saveId = LagreNyttFravaerOppsett(foCargo, transaction);
            }
            else
            {
                OppdaterFravaerOppsett(foCargo, transaction);
                saveId = foCargo.OppsettId;
            }
            Log.TraceExit();
            return saveId;
        }


        public int LagreResultatRapportOppsett(ResultatRapportOppsettCargo rroCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { rroCargo, transaction });
            var oppsettId = 0;
            // Uses the same insert-or-update dispatch for result report setups. For a new record
            // the returned id comes from LagreNyttResultatRapportOppsett, not from the cargo, so
            // callers should take the id from the return value.
            if (rroCargo.IsNew)
            {
                oppsettId = LagreNyttResultatRapportOppsett(rroCargo, transaction);
            }
            else
            {
                OppdaterResultatRapportOppsett(rroCargo, transaction);
                oppsettId = rroCargo.OppsettId;
            }
            Log.TraceExit();
            return oppsettId;
        }


        #endregion

        #region Konfigurasjon


		/// <summary>
		/// Saves an application setup
		/// </summary>
        public int LagreApplikasjonOppsett(ApplikasjonOppsettCargo aoc, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { aoc, transaction });
            var saveId = 0;
            // New application setups go through SaveNewApplicationSetup and existing ones through
            // OppdaterApplikasjonOppsett. Both receive the transaction unchanged, so the save
            // joins any transaction the caller has open.
            if (aoc.IsNew)
            {
                saveId = SaveNewApplicationSetup(aoc, transaction);
            }
            else
            {
                OppdaterApplikasjonOppsett(aoc, transaction);
                saveId = aoc.OppsettId;
            }
            Log.TraceExit();
            return saveId;
        }

        /// <summary>
        /// Lagrer GodkjenningOppsett.
        /// </summary>
        /// <param name="goc">GodkjenningOppsettCargo : med information som skal settes inn i databasen</param>
        public int LagreGodkjenningOppsett(GodkjenningOppsettCargo goc, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { goc, transaction });
            var saveId = 0;
            // Uses the same dispatch for approval setups: insert through
            // LagreNyttGodkjenningOppsett for a new cargo, update and return goc.OppsettId
            // otherwise.
            if (goc.IsNew)
            {
                saveId = LagreNyttGodkjenningOppsett(goc,transaction);
            }
            else
            {
                OppdaterGodkjenningOppsett(goc, transaction);
                saveId = goc.OppsettId;
            }
            Log.TraceExit();
            return saveId;
        }

        /// <summary>
        /// Lagrer OppfolgingOppsett.
        /// </summary>
        /// <param name="ooc">OppfolgingOppsettCargo : med information som skal settes inn i databasen</param>
        public int LagreOppfolgingOppsett(OppfolgingOppsettCargo ooc, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ooc, transaction });
            var saveId = 0;
            // Uses the same dispatch for follow-up setups. The id returned is the new one from
            // LagreNyttOppfolgingOppsett, or ooc.OppsettId after an update.
            if (ooc.IsNew)
            {
                saveId = LagreNyttOppfolgingOppsett(ooc, transaction);
            }
            else
            {
                OppdaterOppfolgingOppsett(ooc, transaction);
                saveId = ooc.OppsettId;
            }
            Log.TraceExit();
            return saveId;
        }
        #endregion


        #region Administrasjon i Fraværsmaskinen UV



        /// <summary>
        /// Henter ut syk verige.
        /// </summary>
        /// <returns>SykSverigeCargo</returns>
        public SykSverigeCargo HentSykSverige(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction});
            SykSverigeCargo syksverige = null;
            IDataReader reader = null;
            IDataHelper dataAccess = DataHelper.GetDataHelperObject();
            // Reads the first row of syk_sverige. The query has no ORDER BY, so if the table holds
            // more than one row, the database decides which row TOP 1 returns.
            var sqlQuery = "SELECT TOP 1 * FROM syk_sverige";
            try
            {
                // The inner try wraps only the opening of the reader, so failures there become
                // CouldNotFetchDataException. The outer try exists for its finally, which closes
                // the reader on every exit, including the DataNotFoundException below.
                try
                {
                    reader = transaction == null ?
                        dataAccess.ExecuteReader(CommandType.Text, sqlQuery) :
                        dataAccess.ExecuteReader(transaction, CommandType.Text, sqlQuery);
                }
                catch (DbException dbEx)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av data i syk_sverige.",dbEx);
                }
                catch (Exception e)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av data i syk_sverige.", e);
                }
                // An empty table is an error, not a null result. The method throws
                // DataNotFoundException, so a normal return always carries a cargo object.
                if (!reader.Read())
                {
                    throw new DataNotFoundException("Feil oppsto under henting av data i syk_sverige.");
                }
                // The row is read through SykSverigeReader, and its nine values are passed by
                // position to the cargo constructor, so their order here must match that
                // constructor's parameter order.
                var sykSverigeReader = new SykSverigeReader(reader);
                syksverige = new SykSverigeCargo(
                    sykSverigeReader.AvtaleNr,
                    sykSverigeReader.AvtaleNavn,
                    sykSverigeReader.MaksKarens,
                    sykSverigeReader.NyttTilFelle,
                    sykSverigeReader.DelvisKode25,
                    sykSverigeReader.DelvisKode50,
                    sykSverigeReader.DelvisKode75,
                    sykSverigeReader.SyktBarnKode,
                    sykSverigeReader.KarensKode);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(syksverige);
            return syksverige;
        }
        #endregion

        /// <summary>
        /// Henter ut fraværsoppsettet med tilhørende kategorilister
        /// </summary>
        /// <returns>FravaerOppsett cargo object</returns>
        public FravaerOppsettCargo HentFravaerOppsettData(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // Loads the base setup first, then fills two lists from ListSelectedAbsenceCategories
            // with the same oppsettId: the call with 1 fills KategoriOppsettListe and the call
            // with 2 fills IkkeTimeverkListe. All three reads share the transaction passed in.
            var fravaerOppsettCargo = HentFravaerOppsett(oppsettId, transaction);
            var kategoriOppsettListe = ListSelectedAbsenceCategories(oppsettId, 1, transaction);
            fravaerOppsettCargo.KategoriOppsettListe = kategoriOppsettListe;
            var ikkeTimeverkListe = ListSelectedAbsenceCategories(oppsettId, 2, transaction);
            fravaerOppsettCargo.IkkeTimeverkListe = ikkeTimeverkListe;
            Log.TraceExit(fravaerOppsettCargo);
            return fravaerOppsettCargo;
        }

        #region Resultat Rapport
        /// <summary>
        /// Henter ut hele resultat rapport oppsettet med 
        /// alle tilhørende informasjon
        /// </summary>
        /// <returns>ResultatRapportOppsett cargo object</returns>
        public ResultatRapportOppsettCargo HentResultatRapportOppsettData(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            // Builds the full report setup in three steps: the setup itself, then its column rows
            // in column order, then one category query for each column.
            var resultatRapportOppsettCargo = HentResultatRapportOppsett(setupId, transaction);

            //Henter navn og id på alle selected kolonner fra ResultReportSetupSelected tabellen
            resultatRapportOppsettCargo.SelectedValuesList = ListResultReportHeaderAndCalculationMethod(setupId, transaction);

            //Henter ut valgte kategorier for hver kolonne
            foreach (ResultReportSetupSelectedValuesCargo colData in resultatRapportOppsettCargo.SelectedValuesList)
            {
                // Issues one query per column, keyed by setupId and ColumnNo. A setup with five
                // columns therefore makes five calls here, after the two loads above.
                colData.SelectedCategories = ListSelectedResultReportCategories(setupId, colData.ColumnNo, transaction);
            }
            Log.TraceExit(resultatRapportOppsettCargo);
            return resultatRapportOppsettCargo;
        }



        /// <summary>
        /// Method to get all ResultReport setupdata for the given SetupId
        /// The data is returned in a list and sorted by the columnno
        /// </summary>
        public List<ResultReportSetupSelectedValuesCargo> ListResultReportHeaderAndCalculationMethod(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            var reader = (IDataReader) null;
            var dataAccess = DataHelper.GetDataHelperObject();
            var selectedValues = new List<ResultReportSetupSelectedValuesCargo>();

            // ORDER BY columnNo gives the list its column order, and
            // HentResultatRapportOppsettData keeps that order when it fills in the categories.
            var sqlQuery = "SELECT setupId,columnNo,calculationMethod,header " +
                           "FROM ResultReportSetupSelected " +
                           "WHERE SetupId=" + DataHelper.GetParameterName("setupId") + " " +
                           "ORDER BY columnNo";
            try
            {
                var sqlParameters = new[] { DataHelper.GetParameter("setupId", setupId) };
                reader = transaction == null ?
                    dataAccess.ExecuteReader(CommandType.Text, sqlQuery, sqlParameters) :
                    dataAccess.ExecuteReader(transaction, CommandType.Text, sqlQuery, sqlParameters);
                // Each row becomes one cargo. A setup with no rows gives an empty list, not null.
                while (reader.Read())
                {
                    var rrssReader = new ResultReportSetupSelectedValuesCargoReader(reader);
                    var rrssValues = new ResultReportSetupSelectedValuesCargo(rrssReader.SetupId, rrssReader.ColumnNo, rrssReader.CalculationMethod, rrssReader.Header);
                    selectedValues.Add(rrssValues);
                }
            }
            catch (Exception e)
            {
                // Every exception, whether from the database or not, is wrapped as
                // CouldNotFetchDataException with the setup id and the inner exception. The
                // finally block below still closes the reader.
                throw new CouldNotFetchDataException(String.Format("Getting selected values for result report failed: Setup id= {0}  Error message: {1}", setupId, e.Message), e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(selectedValues);
            return selectedValues;
        }


        /// <summary>
        /// Method to insert new selected values in table ResultReportSetupSelected
        /// </summary>
        public List<ResultReportSetupSelectedValuesCargo> AddResultReportHeaderAndCalculationMethod(ResultReportSetupSelectedValuesCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            var dataAccess = DataHelper.GetDataHelperObject();
            var selectedValues = new List<ResultReportSetupSelectedValuesCargo>();

            // Inserts one column row. The four placeholders are SetupId, ColumnNo,
            // CalculationMethod and ColumnHeader, and the last one feeds the Header column.
            var sqlQuery = "INSERT INTO ResultReportSetupSelected(" +
                                                   "SetupId," +
                                                   "ColumnNo," +
                                                   "CalculationMethod,Header) " +
                           "Values(" + DataHelper.GetParameterName("SetupId") + "," +
                                       DataHelper.GetParameterName("ColumnNo") + "," +
                                       DataHelper.GetParameterName("CalculationMethod") + "," +
                                       DataHelper.GetParameterName("ColumnHeader") +
                                   ")";
            try
            {
                // The integer values go through DataHelper.IntMin2inull and the header through
                // DataHelper.EmptyString2Null before binding. The update and delete methods below
                // use the same conversions.
                var sqlParameters = new[] { DataHelper.GetParameter("SetupId",DataHelper.IntMin2inull(cargo.SetupId)),
                                            DataHelper.GetParameter("ColumnNo",DataHelper.IntMin2inull(cargo.ColumnNo)),
                                            DataHelper.GetParameter("CalculationMethod",DataHelper.IntMin2inull(cargo.CalculationMethod)),
                                            DataHelper.GetParameter("ColumnHeader",DataHelper.EmptyString2Null(cargo.ColumnHeader))
                                          };
                if (transaction == null)
                    dataAccess.ExecuteScalar(CommandType.Text, sqlQuery, sqlParameters);
                else
                    dataAccess.ExecuteScalar(transaction, CommandType.Text, sqlQuery, sqlParameters);
               
            }
            catch (Exception e)
            {
                // Any failure is reported as CouldNotFetchDataException carrying cargo.SetupId and
                // the inner exception, so callers catch one exception type for both the reads and
                // the writes in this region.
                throw new CouldNotFetchDataException(String.Format("Could not insert selected values for setup: {0} into table ResultReportSetupSelected. Error message: {1}", cargo.SetupId, e.Message), e);
            }
            Log.TraceExit(selectedValues);
            return selectedValues;
        }

        /// <summary>
        /// Method to update selected values in table ResultReportSetupSelected
        /// </summary>
        public List<ResultReportSetupSelectedValuesCargo> UpdateResultReportHeaderAndCalculationMethod(ResultReportSetupSelectedValuesCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            var dataAccess = DataHelper.GetDataHelperObject();
            var selectedValues = new List<ResultReportSetupSelectedValuesCargo>();

            // Updates only CalculationMethod and Header. SetupId and ColumnNo act as the key, so
            // moving a row to another column takes a delete and an insert instead.
            var sqlQuery = "UPDATE ResultReportSetupSelected " +
                           "SET CalculationMethod=" + DataHelper.GetParameterName("CalculationMethod") + "," +
                               "Header="+ DataHelper.GetParameterName("ColumnHeader") +" " +
                           "WHERE SetupId=" +DataHelper.GetParameterName("SetupId") + " " +
                           "AND ColumnNo=" + DataHelper.GetParameterName("ColumnNo");
            try
            {
                // The parameter array lists CalculationMethod, ColumnHeader, SetupId and ColumnNo,
                // in the order the placeholders appear in the SQL text above.
                var sqlParameters = new[] { DataHelper.GetParameter("CalculationMethod",DataHelper.IntMin2inull(cargo.CalculationMethod)),
                                            DataHelper.GetParameter("ColumnHeader",DataHelper.EmptyString2Null(cargo.ColumnHeader)),
                                            DataHelper.GetParameter("SetupId",DataHelper.IntMin2inull(cargo.SetupId)),
                                            DataHelper.GetParameter("ColumnNo",DataHelper.IntMin2inull(cargo.ColumnNo))
                                          };
                // The affected-row count is not checked, so updating a column that has no row
                // completes without error.
                if (transaction == null)
                    dataAccess.ExecuteNonQuery(CommandType.Text, sqlQuery, sqlParameters);
                else
                    dataAccess.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, sqlParameters);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException(String.Format("Could not update selected values for setup: {0} .to table ResultReportSetupSelected. Error message: {1}", cargo.SetupId, e.Message), e);
            }
            Log.TraceExit(selectedValues);
            return selectedValues;
        }

        /// <summary>
        /// Method to delete one setup for the given SetupId and columnNo
        /// </summary>
        public List<ResultReportSetupSelectedValuesCargo> DeleteResultReportHeaderAndCalculationMethod(int setupId, int columnNo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, columnNo, transaction });
            var dataAccess = DataHelper.GetDataHelperObject();
            var selectedValues = new List<ResultReportSetupSelectedValuesCargo>();

            // Removes the single column row identified by setupId and columnNo. As with the
            // update, zero matched rows is not an error.
            var sqlQuery = "DELETE FROM ResultReportSetupSelected " +
                           "WHERE SetupId=" + DataHelper.GetParameterName("setupId") + " " +
                           "AND ColumnNo=" + DataHelper.GetParameterName("columnNo");
            try
            {
                var sqlParameters = new[] { DataHelper.GetParameter("setupId", DataHelper.IntMin2inull(setupId)),
                                            DataHelper.GetParameter("columnNo", DataHelper.IntMin2inull(columnNo))
                                          };
                if (transaction == null)
                    dataAccess.ExecuteNonQuery(CommandType.Text, sqlQuery, sqlParameters);
                else
                    dataAccess.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, sqlParameters);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException(String.Format("Could not delete selected values for setup: {0} from table ResultReportSetupSelected. Error message: {1}", setupId, e.Message), e);
            }
            Log.TraceExit(selectedValues);
            return selectedValues;
        }

        /// <summary>
        /// Method to delete all setups for the given SetupId
        /// </summary>
        public List<ResultReportSetupSelectedValuesCargo> DeleteAllResultReportHeaderAndCalculationMethod(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            var dataAccess = DataHelper.GetDataHelperObject();
            var selectedValues = new List<ResultReportSetupSelectedValuesCargo>();

            // Removes every column row of the setup in one statement. A setup that has no rows is
            // not an error.
            var sqlQuery = "DELETE FROM ResultReportSetupSelected " +
                           "WHERE SetupId=" + DataHelper.GetParameterName("setupId");
            try
            {
                var sqlParameters = new[] { DataHelper.GetParameter("setupId", DataHelper.IntMin2inull(setupId)) };
                if (transaction == null)
                    dataAccess.ExecuteNonQuery(CommandType.Text, sqlQuery, sqlParameters);
                else
                    dataAccess.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, sqlParameters);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException(String.Format("Could not delete selected values for setup: {0} from table ResultReportSetupSelected. Error message: {1}", setupId, e.Message), e);
            }
            Log.TraceExit(selectedValues);
            return selectedValues;
        }

        /// <summary>
        /// Method to get selected values for the given SetupId. Returns values for one column only
        /// </summary>
        public ResultReportSetupSelectedValuesCargo GetResultReportHeaderAndCalculationMethod(int setupId, int columnNo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, columnNo, transaction });
            var reader = (IDataReader) null;
            var dataAccess = DataHelper.GetDataHelperObject();
            ResultReportSetupSelectedValuesCargo rrssValues = null;

            // Selects the same columns as the list method, narrowed to one column number, with no
            // ORDER BY.
            var sqlQuery = "SELECT setupId,columnNo,calculationMethod,header " +
                           "FROM ResultReportSetupSelected " +
                           "WHERE SetupId=" + DataHelper.GetParameterName("setupId") + " " +
                           "AND columnNo=" + DataHelper.GetParameterName("columnNo");
            try
            {
                // These values are bound as given, without IntMin2inull, unlike in the write
                // methods above.
                var sqlParameters = new[] { DataHelper.GetParameter("setupId", setupId),
                                            DataHelper.GetParameter("columnNo", columnNo)
                                          };
                reader = transaction == null ?
                    dataAccess.ExecuteReader(CommandType.Text, sqlQuery, sqlParameters) :
                    dataAccess.ExecuteReader(transaction, CommandType.Text, sqlQuery, sqlParameters);
                // Only the first row is read. When no row matches, rrssValues stays null and null
                // is returned, so callers must check for it.
                if (reader.Read())
                {
                    var rrssReader = new ResultReportSetupSelectedValuesCargoReader(reader);
                    rrssValues = new ResultReportSetupSelectedValuesCargo(rrssReader.SetupId, rrssReader.ColumnNo, rrssReader.CalculationMethod, rrssReader.Header);
                }
            }
            catch (Exception e)
            {
                // Any failure is wrapped in the same way as in the list method, and the finally
                // block closes the reader whether or not a row was found.
                throw new CouldNotFetchDataException(String.Format("Getting selected values for result report failed: Setup id= {0}  Error message: {1}", setupId, e.Message), e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(rrssValues);
            return rrssValues;
        }
	
		#endregion
		#endregion
    }
}
