/*
 * Inserts new setup rows into five tables: report column categories, absence setups, result report
 * setups, application setups and approval setups. Each method builds a parameterised INSERT, binds
 * values converted from a cargo object and runs the statement through an IDataHelper obtained from
 * DataHelper.GetDataHelperObject. Every method takes an optional ITransactionHelper; when it is
 * null the statement runs on its own, otherwise it runs inside the caller's transaction, so
 * several inserts can be committed or rolled back together. The four methods that create a setup
 * row return its new identity key, read either from an InputOutput parameter filled by
 * SCOPE_IDENTITY() or from the scalar result of SELECT @@identity. A DbException is rethrown as
 * CouldNotSaveDataException, while any other exception passes through unchanged.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary;
using Calmeria.Cargo;

namespace Calmeria.DataAccess
{
    public partial class OppsettSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Denne metoden lagrer valgte kategorier for kolonner i resultatrapport
        /// </summary>
        /// <param name="oppsettId">Oppsett-IDen</param>
        /// <param name="kolonneNr">Kolonnenummeret</param>
        /// <param name="kategoriNr">Kategorinummetet som er valgt for i den bestemte kolonnen. </param>
        /// <param name="transaction">The transaction object.</param>
        public void LagreResultatRapportOppsettValgteKategorier(int oppsettId, int kolonneNr, int kategoriNr, ITransactionHelper transaction)
        {
            // The arguments are logged on entry; the TraceExit call at the end is reached only
            // when the insert succeeded, because every failure leaves the method by throwing.
            Log.TraceEntry(new object[] { oppsettId, kolonneNr, kategoriNr, transaction });
            // Declared outside the try so the affected-row check below can read it; the compiler
            // treats it as assigned because the catch block always throws.
            int iAntallRader;
            // Placeholders come from DataHelper.GetParameterName, so the SQL uses the provider's
            // parameter syntax. Each name, for example "oppsettId", must be spelled the same here
            // and in the GetParameter calls below, so renaming one means renaming both.
            string strSQL =
                 "INSERT INTO ResultatRappOppsettKategorier (OppsettID,KolonneNr,KategoriNr) VALUES (" +
               DataHelper.GetParameterName("oppsettId") + "," +
               DataHelper.GetParameterName("kolonneNr") + "," +
               DataHelper.GetParameterName("kategoriNr") + ")";

            try
            {
                // The helper object is fetched per call and kept only in this local, so no state
                // is shared between calls.
                IDataHelper dhTemp = DataHelper.GetDataHelperObject();
                // All three ids go through IntMin2inull before binding, in the same order and
                // under the same names as the placeholders in the SQL text.
                IDataParameter[] pars =
                {
                    DataHelper.GetParameter("oppsettId", DataHelper.IntMin2inull(oppsettId)),
                    DataHelper.GetParameter("kolonneNr", DataHelper.IntMin2inull(kolonneNr)),
                    DataHelper.GetParameter("kategoriNr", DataHelper.IntMin2inull(kategoriNr))
                };
                // Without a transaction the helper's overload that takes none is used; with one,
                // the insert joins it and the caller decides whether it is committed.
                if (transaction == null)
                    iAntallRader = dhTemp.ExecuteNonQuery(CommandType.Text, strSQL, pars);
                else
                    iAntallRader = dhTemp.ExecuteNonQuery(transaction, CommandType.Text, strSQL, pars);
            }
            catch (DbException dbEx)
            {
                // Only the setup id and the provider's message text are kept; the DbException
                // itself is not attached as an inner exception.
                throw new CouldNotSaveDataException("Lagre ResultatRappOppsettKategorier feilet: " +
                                                     "oppsettId=" + oppsettId +
                                                     " Feilmelding:" + dbEx.Message);
            }

            // An INSERT ... VALUES of one row normally reports one affected row. Zero is treated
            // as a failed save and raised with the same exception type; this check sits after the
            // try, so the exception is not caught above.
            if (iAntallRader == 0)
                throw new CouldNotSaveDataException("Lagre ResultatRappOppsettKategorier feilet: " +
                                                    "OppsettId=" + oppsettId);
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one absence setup with four headline/duration pairs, four age-group ranges and
        /// the day-work hour count, and returns the identity key the database gave the new row by
        /// reading it back through the Seq parameter.
        /// </summary>
        private int LagreNyttFravaerOppsett(FravaerOppsettCargo foCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(foCargo, transaction);
            // Assigned from the Seq parameter after the statement has run.
            int returnInt;
            // Two statements are sent in one batch: the INSERT, then a SELECT that assigns
            // SCOPE_IDENTITY() to the Seq parameter, so the new key comes back through that
            // parameter rather than as a row. Columns pair with placeholders by position; for
            // example SistEndret takes the "Now" placeholder and SistEndretAv takes
            // "LastModifiedBy".
            string strSQL =
                "INSERT INTO FravaerOppsett " +
                "(Navn,BrukerId,SistEndret,KanBrukesAvAndre,RapportNavn,Overskrift1,Varighet1,Overskrift2,Varighet2,Overskrift3,Varighet3,Overskrift4,Varighet4," +
                 "Aldersgruppe1Fra,Aldersgruppe1Til,Aldersgruppe2Fra,Aldersgruppe2Til,Aldersgruppe3Fra,Aldersgruppe3Til,Aldersgruppe4Fra,Aldersgruppe4Til,DagsverkAntalltimer,SistEndretAv" +
                 ") VALUES (" +
                DataHelper.GetParameterName("Navn") + "," +
                DataHelper.GetParameterName("BrukerId") + "," +
                DataHelper.GetParameterName("Now") + "," +
                DataHelper.GetParameterName("KanBrukesAvAndre") + "," +
                DataHelper.GetParameterName("RapportNavn") + "," +
                DataHelper.GetParameterName("Overskrift1") + "," + DataHelper.GetParameterName("Varighet1") + "," +
                DataHelper.GetParameterName("Overskrift2") + "," + DataHelper.GetParameterName("Varighet2") + "," +
                DataHelper.GetParameterName("Overskrift3") + "," + DataHelper.GetParameterName("Varighet3") + "," +
                DataHelper.GetParameterName("Overskrift4") + "," + DataHelper.GetParameterName("Varighet4") + "," +

                DataHelper.GetParameterName("Aldersgruppe1Fra") + "," +
                DataHelper.GetParameterName("Aldersgruppe1Til") + "," +
                DataHelper.GetParameterName("Aldersgruppe2Fra") + "," +
                DataHelper.GetParameterName("Aldersgruppe2Til") + "," +
                DataHelper.GetParameterName("Aldersgruppe3Fra") + "," +
                DataHelper.GetParameterName("Aldersgruppe3Til") + "," +
                DataHelper.GetParameterName("Aldersgruppe4Fra") + "," +
                DataHelper.GetParameterName("Aldersgruppe4Til") + "," +

                DataHelper.GetParameterName("DagsverkAntallTimer") + "," +
                DataHelper.GetParameterName("LastModifiedBy") +
                ")" +
                " " +
                "SELECT " +
                DataHelper.GetParameterName("Seq") + " = SCOPE_IDENTITY()";
            // The try covers helper creation, binding, execution and the read of Seq, but the
            // catch takes only DbException.
            try
            {
                IDataHelper dhTemp = DataHelper.GetDataHelperObject();
                // Each value is converted by a DataHelper helper for its type: strings through
                // EmptyString2Null, ints through IntMin2inull, the flag through Bool2Int and the
                // hour count through DoubleMinToDBNull. The modification time comes from the
                // application's local DateTime.Now, not from a database clock. Seq is declared
                // InputOutput and placed last in the array.
                IDataParameter[] pars =
                {
                    DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(foCargo.Navn)),
                    DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(foCargo.BrukerId)),
                    DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
                    DataHelper.GetParameter("KanBrukesAvAndre", DataHelper.Bool2Int(foCargo.KanBrukesAvAndre)),
                    DataHelper.GetParameter("RapportNavn", DataHelper.EmptyString2Null(foCargo.RapportNavn)),
                    DataHelper.GetParameter("Overskrift1", DataHelper.EmptyString2Null(foCargo.Overskrift1)),  
                    DataHelper.GetParameter("Varighet1", DataHelper.IntMin2inull(foCargo.Varighet1)),  
                    DataHelper.GetParameter("Overskrift2", DataHelper.EmptyString2Null(foCargo.Overskrift2)),  
                    DataHelper.GetParameter("Varighet2", DataHelper.IntMin2inull(foCargo.Varighet2)), 
                    DataHelper.GetParameter("Overskrift3", DataHelper.EmptyString2Null(foCargo.Overskrift3)),  
                    DataHelper.GetParameter("Varighet3", DataHelper.IntMin2inull(foCargo.Varighet3)),
                    DataHelper.GetParameter("Overskrift4", DataHelper.EmptyString2Null(foCargo.Overskrift4)),  
                    DataHelper.GetParameter("Varighet4", DataHelper.IntMin2inull(foCargo.Varighet4)),

                    DataHelper.GetParameter("Aldersgruppe1Fra", DataHelper.IntMin2inull(foCargo.Aldersgruppe1Fra)),  
                    DataHelper.GetParameter("Aldersgruppe1Til", DataHelper.IntMin2inull(foCargo.Aldersgruppe1Til)),  
                    DataHelper.GetParameter("Aldersgruppe2Fra", DataHelper.IntMin2inull(foCargo.Aldersgruppe2Fra)),  
                    DataHelper.GetParameter("Aldersgruppe2Til", DataHelper.IntMin2inull(foCargo.Aldersgruppe2Til)),  
                    DataHelper.GetParameter("Aldersgruppe3Fra", DataHelper.IntMin2inull(foCargo.Aldersgruppe3Fra)),  
                    DataHelper.GetParameter("Aldersgruppe3Til", DataHelper.IntMin2inull(foCargo.Aldersgruppe3Til)),  
                    DataHelper.GetParameter("Aldersgruppe4Fra", DataHelper.IntMin2inull(foCargo.Aldersgruppe4Fra)),  
                    DataHelper.GetParameter("Aldersgruppe4Til", DataHelper.IntMin2inull(foCargo.Aldersgruppe4Til)),

                    DataHelper.GetParameter("DagsverkAntallTimer", DataHelper.DoubleMinToDBNull(foCargo.DagsverkAntallTimer)),
                    DataHelper.GetParameter("LastModifiedBy", DataHelper.EmptyString2Null(foCargo.LastModifiedBy)),
                    DataHelper.GetParameter("Seq", GeneralDbType.Int, 8, ParameterDirection.InputOutput, false, 0, 0, "FravaerOppsett_Seq.currval", DataRowVersion.Current, -1)
                };

                // The return value of ExecuteScalar is ignored here, because the key is read from
                // the parameter instead.
                if (transaction == null)
                    dhTemp.ExecuteScalar(CommandType.Text, strSQL, pars);
                else
                    dhTemp.ExecuteScalar(transaction, CommandType.Text, strSQL, pars);
                // The last array element is the Seq parameter only while it stays last in the
                // initializer; adding a parameter after it would make this line read the wrong
                // value. The cast unboxes to int, so a null, DBNull or differently typed value
                // throws an exception that is not a DbException and therefore escapes the catch
                // below.
                returnInt = (int)pars[pars.Count() - 1].Value;
            }
            catch (DbException dbEx)
            {
                // The message reports the cargo's own OppsettId, since no new key was obtained,
                // plus the provider's message; the DbException is not kept as an inner exception.
                throw new CouldNotSaveDataException("Lagre FraværOppsett feilet: OppsettId=" + foCargo.OppsettId +
                    "Feilmelding:" + dbEx.Message);
            }

            // The exit trace records the new key.
            Log.TraceExit(returnInt);
            return returnInt;
        }


        /// <summary>
        /// Denne metoden leggerinn et nytt oppsett i resultatRappOppsett og returnerer
        /// Seq nr/nøkkel til oppsettObjektet som er lagt inn.
        /// </summary>
        /// <param name="rroCargo">
        /// Objekt med informasjonen som skal lagres
        /// </param>
        /// <param name="transaction">The transaction object.</param>
        /// <returns>Seq nøkkel til oppsettet som er lagt inn</returns>
        /// <exception cref="CouldNotSaveDataException">
        /// Ved feil under lagring av oppsettet.
        /// </exception>
        private int LagreNyttResultatRapportOppsett(ResultatRapportOppsettCargo rroCargo, ITransactionHelper transaction)
        {
            // The entry trace is written first, so the arguments are logged even when the insert
            // later fails.
            Log.TraceEntry(new object[] { rroCargo, transaction });

            int returnInt;

            // This uses the same two-statement batch as the absence setup: an INSERT of six
            // columns, then Seq = SCOPE_IDENTITY(), so the key returns through the InputOutput
            // parameter.
            string strSQL =
                "INSERT INTO ResultatRapportOppsett " +
                "(Navn,RapportNavn,BrukerId,SistEndret,KanBrukesAvAndre,SistEndretAv" +
                 ") VALUES (" +
                DataHelper.GetParameterName("Navn") + "," +
                DataHelper.GetParameterName("RapportNavn") + "," +
                DataHelper.GetParameterName("BrukerId") + "," +
                DataHelper.GetParameterName("Now") + "," +
                DataHelper.GetParameterName("KanBrukesAvAndre") + "," +
                DataHelper.GetParameterName("LastModifiedBy") +
                ")" +
                " " +
                "SELECT " +
                DataHelper.GetParameterName("Seq") + "=SCOPE_IDENTITY()";
            
            try
            {
                IDataHelper dhTemp = DataHelper.GetDataHelperObject();

                // Seq is again declared last with direction InputOutput, so the value set by the
                // batch can be read after execution. The other values are converted as in the
                // other inserts, and SistEndret is taken from the local DateTime.Now.
                IDataParameter[] pars =
                {
                    DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(rroCargo.Navn)),
                    DataHelper.GetParameter("RapportNavn", DataHelper.EmptyString2Null(rroCargo.RapportNavn)),
                    DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(rroCargo.BrukerId)),
                    DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
                    DataHelper.GetParameter("KanBrukesAvAndre", DataHelper.Bool2Int(rroCargo.KanBrukesAvAndre)),
                    DataHelper.GetParameter("LastModifiedBy", DataHelper.EmptyString2Null(rroCargo.LastModifiedBy)),
                    DataHelper.GetParameter("Seq", GeneralDbType.Int, 8, ParameterDirection.InputOutput, false, 0, 0, "ResultatRapportOppsett_Seq.currval", DataRowVersion.Current, -1)
                };

                // With a transaction, the new row stays part of it, so the returned key refers to
                // a row the caller can still roll back.
                if (transaction == null)
                    dhTemp.ExecuteScalar(CommandType.Text, strSQL, pars);
                else
                    dhTemp.ExecuteScalar(transaction, CommandType.Text, strSQL, pars);
                // Length is used here instead of Count(), but the same rule holds: Seq must remain
                // the last element of pars.
                returnInt = (int)pars[pars.Length - 1].Value;
            }
            catch (DbException dbEx)
            {
                // This method passes the DbException as the inner exception, so its stack trace
                // and provider details reach the caller along with the cargo's OppsettId.
                throw new CouldNotSaveDataException(
                    string.Format("Insert new Result report setup failed: SetupId={0} Error message: {1}",
                        rroCargo.OppsettId, dbEx.Message), dbEx);
            }

            Log.TraceExit(returnInt);
            return returnInt;
        }

        /// <summary>
        /// Denne metoden legger inn applikasjonsoppsett og returnerer
        /// oppsettId på det nylagt oppsettet. 
        /// </summary>
        /// <param name="aoc">Applikasjonsoppsettobjekt</param>
        /// <param name="transaction">The transaction object.</param>
        /// <returns>Returnere OppsettID som er skapt for det nye applikasjonsoppsettet</returns>
        /// <exception cref="CouldNotSaveDataException">
        /// Ved feil under lagring av oppsettet.
        /// </exception>
        private int SaveNewApplicationSetup(ApplikasjonOppsettCargo aoc, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { aoc, transaction });
            object objInsert;

            // The long column list is written as a verbatim string, with the placeholders spliced
            // in between @"..." fragments. The 42 columns and 42 placeholders pair by position,
            // and several names differ; for example start_up_time_terminal takes
            // StartUpTimeTerminal and emp_status_access takes AccessToEmployeeStatuses. A new
            // column therefore needs its placeholder inserted at the same position. The trailing
            // SELECT @@identity returns the new key as the scalar result of the command.
            string strSQL = @"INSERT INTO ApplikasjonOppsett
                                (Startside, Spraakkode, TilgangTilGodkjenning, TilgangTilKorrigering, GangtidLeggesBarePaaInn,
                                GangtidInn, GangtidUt, start_up_time_terminal, SessionTimeOut, historical_editing_days, BrukerTillegg, AccessToMaintenanceExtras, Navn, BrukerId, SistEndret, KanBrukesAvAndre,
                                SistEndretAv, MaaHaStemplingFoerGodkjenning, MinWinTidForVisuallyImpaired, ShowJobResultsInMinWinTid,
                                ShowKstedResultsInMinWinTid, IncludeManagerFunctionality, allow_internet_access, allow_edit_calculation_scheme,
                                mandatory_correction_comment, IsManagerSetup, OverviewCategory1, OverviewCategory2, OverviewCategory3,
                                OverviewCategory4, SendAbsencesToOutlook, SendAbsencesToOutlookAfterManagerApproval, EmailNotificationOnSaveAbsence, IsStaffing, emp_status_access,
                                status_all_employees, can_enter_self_defined_info, enable_aml_status_display, two_factor_auth_req, only_registration_from_internet,
                                can_edit_children, default_dashboard_setup)
                            VALUES (" + DataHelper.GetParameterName("StartSide") + ", " + DataHelper.GetParameterName("Spraakkode") + ", " + DataHelper.GetParameterName("TilgangTilGodkjenning") + @",
                                " + DataHelper.GetParameterName("TilgangTilKorrigering") + ", " + DataHelper.GetParameterName("GangtidLeggesBarePaaInn") + ", " + DataHelper.GetParameterName("GangtidInn") + @",
                                " + DataHelper.GetParameterName("GangtidUt") + ", " + DataHelper.GetParameterName("StartUpTimeTerminal") + ", " + DataHelper.GetParameterName("SessionTimeOut") + @",
                                " + DataHelper.GetParameterName("NrOfDaysForHistoricalEditing") + ", " + DataHelper.GetParameterName("BrukerTillegg") + ", " + DataHelper.GetParameterName("AccessToMaintenanceExtras") + ", " + DataHelper.GetParameterName("Navn") + @",
                                " + DataHelper.GetParameterName("BrukerId") + ", " + DataHelper.GetParameterName("Now") + ", " + DataHelper.GetParameterName("KanBrukesAvAndre") + @",
                                " + DataHelper.GetParameterName("LastModifiedBy") + ", " + DataHelper.GetParameterName("MaaHaStemplingFoerGodkjenning") + @",
                                " + DataHelper.GetParameterName("MinWinTidForVisuallyImpaired") + ", " + DataHelper.GetParameterName("ShowJobResultsInMinWinTid") + @",
                                " + DataHelper.GetParameterName("ShowKstedResultsInMinWinTid") + ", " + DataHelper.GetParameterName("IncludeManagerFunctionality") + @",
                                " + DataHelper.GetParameterName("AllowInternetAccess") + ", " + DataHelper.GetParameterName("AllowEditCalculationScheme") + @",
                                " + DataHelper.GetParameterName("MandatoryCorrectionComment") + "," + DataHelper.GetParameterName("IsManagerSetup") + ", " + DataHelper.GetParameterName("OverviewCategory1") + @",
                                " + DataHelper.GetParameterName("OverviewCategory2") + ", " + DataHelper.GetParameterName("OverviewCategory3") + ", " + DataHelper.GetParameterName("OverviewCategory4") + @",
                                " + DataHelper.GetParameterName("SendAbsencesToOutlook") + ", " + DataHelper.GetParameterName("SendAbsencesToOutlookAfterManagerApproval") + @",
                                " + DataHelper.GetParameterName("EmailNotificationOnSaveAbsence") + ", " + DataHelper.GetParameterName("IsStaffingEmployee") + @",
                                " + DataHelper.GetParameterName("AccessToEmployeeStatuses") + ", " + DataHelper.GetParameterName("AccessToAllEmployeesInStatus") + @",
                                " + DataHelper.GetParameterName("CanEnterSelfDefinedInformation") + ", " + DataHelper.GetParameterName("EnableAMLStatusDisplay") + @",
                                " + DataHelper.GetParameterName("TwoFactorAuthRequired") + ", " + DataHelper.GetParameterName("AllowOnlyRegistrationFromInternet") + @",
                                " + DataHelper.GetParameterName("CanEditChildren") + ", " + DataHelper.GetParameterName("DefaultDashboardSetup") + @")
                            Select @@identity";

            // Assigned only after the scalar has been parsed, outside the try.
            int iReturn;
            try
            {
                IDataHelper dhTemp = DataHelper.GetDataHelperObject();

                // Boolean settings go through Bool2Int, numeric settings and the four overview
                // categories through IntMin2inull, strings through EmptyString2Null, and
                // DefaultDashboardSetup through NullableInt2Null. No key parameter is bound here,
                // because the key comes back as the scalar result.
                IDataParameter[] pars =
                {
                    DataHelper.GetParameter("StartSide", DataHelper.IntMin2inull(aoc.StartSide)),
                    DataHelper.GetParameter("Spraakkode", DataHelper.EmptyString2Null(aoc.Spraakkode)),
                    DataHelper.GetParameter("TilgangTilGodkjenning", DataHelper.Bool2Int(aoc.TilgangTilGodkjenning)),
                    DataHelper.GetParameter("TilgangTilKorrigering", DataHelper.Bool2Int(aoc.TilgangTilKorrigering)),
                    DataHelper.GetParameter("GangtidLeggesBarePaaInn", DataHelper.Bool2Int(aoc.GangtidLeggesBarePaaInn)),
                    DataHelper.GetParameter("GangtidInn", DataHelper.IntMin2inull(aoc.GangtidInn)),
                    DataHelper.GetParameter("GangtidUt", DataHelper.IntMin2inull(aoc.GangtidUt)),
                    DataHelper.GetParameter("StartUpTimeTerminal", DataHelper.IntMin2inull(aoc.StartUpTimeTerminal)),
                    DataHelper.GetParameter("SessionTimeOut", DataHelper.IntMin2inull(aoc.SessionTimeOut)),
                    DataHelper.GetParameter("NrOfDaysForHistoricalEditing", DataHelper.IntMin2inull(aoc.NrOfDaysForHistoricalEditing)),
                    DataHelper.GetParameter("BrukerTillegg", DataHelper.Bool2Int(aoc.BrukerTillegg)),
                    DataHelper.GetParameter("AccessToMaintenanceExtras", DataHelper.Bool2Int(aoc.AccessToMaintenanceExtras)),
                    DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(aoc.Navn)),
                    DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(aoc.BrukerId)),
                    DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
                    DataHelper.GetParameter("KanBrukesAvAndre", DataHelper.Bool2Int(aoc.KanBrukesAvAndre)),
                    DataHelper.GetParameter("LastModifiedBy", DataHelper.EmptyString2Null(aoc.LastModifiedBy)),
                    DataHelper.GetParameter("MaaHaStemplingFoerGodkjenning", DataHelper.Bool2Int(aoc.MaaHaStemplingFoerGodkjenning)),
                    DataHelper.GetParameter("MinWinTidForVisuallyImpaired", DataHelper.Bool2Int(aoc.MinWinTidForVisuallyImpaired)),
                    DataHelper.GetParameter("ShowJobResultsInMinWinTid", DataHelper.Bool2Int(aoc.ShowJobResultsInMinWinTid)),
                    DataHelper.GetParameter("ShowKstedResultsInMinWinTid", DataHelper.Bool2Int(aoc.ShowKstedResultsInMinWinTid)),
                    DataHelper.GetParameter("IncludeManagerFunctionality", DataHelper.Bool2Int(aoc.IncludeManagerFunctionality)),
                    DataHelper.GetParameter("AllowInternetAccess", DataHelper.Bool2Int(aoc.AllowInternetAccess)),
                    DataHelper.GetParameter("AllowEditCalculationScheme", DataHelper.Bool2Int(aoc.AllowEditCalculationScheme)),
                    DataHelper.GetParameter("MandatoryCorrectionComment", DataHelper.Bool2Int(aoc.MandatoryCorrectionComment)),
                    DataHelper.GetParameter("IsManagerSetup", DataHelper.Bool2Int(aoc.IsManagerSetup)),
                    DataHelper.GetParameter("OverviewCategory1", DataHelper.IntMin2inull(aoc.OverviewCategory1)),
                    DataHelper.GetParameter("OverviewCategory2", DataHelper.IntMin2inull(aoc.OverviewCategory2)),
                    DataHelper.GetParameter("OverviewCategory3", DataHelper.IntMin2inull(aoc.OverviewCategory3)),
                    DataHelper.GetParameter("OverviewCategory4", DataHelper.IntMin2inull(aoc.OverviewCategory4)),
                    DataHelper.GetParameter("SendAbsencesToOutlook", DataHelper.Bool2Int(aoc.SendAbsencesToOutlook)),
                    DataHelper.GetParameter("SendAbsencesToOutlookAfterManagerApproval", DataHelper.Bool2Int(aoc.SendAbsencesToOutlookAfterManagerApproval)),
                    DataHelper.GetParameter("EmailNotificationOnSaveAbsence", DataHelper.Bool2Int(aoc.EmailNotificationOnSaveAbsence)),
                    DataHelper.GetParameter("IsStaffingEmployee", DataHelper.Bool2Int(aoc.IsStaffingEmployee)),
                    DataHelper.GetParameter("AccessToEmployeeStatuses", DataHelper.Bool2Int(aoc.AccessToEmployeeStatuses)),
                    DataHelper.GetParameter("AccessToAllEmployeesInStatus", DataHelper.Bool2Int(aoc.AccessToAllEmployeesInStatus)),
                    DataHelper.GetParameter("CanEnterSelfDefinedInformation", DataHelper.Bool2Int(aoc.CanEnterSelfDefinedInformation)),
                    DataHelper.GetParameter("EnableAMLStatusDisplay", DataHelper.Bool2Int(aoc.EnableAMLStatusDisplay)),
                    DataHelper.GetParameter("TwoFactorAuthRequired", DataHelper.Bool2Int(aoc.TwoFactorAuthRequired)),
                    DataHelper.GetParameter("AllowOnlyRegistrationFromInternet", DataHelper.Bool2Int(aoc.AllowOnlyRegistrationFromInternet)),
                    DataHelper.GetParameter("CanEditChildren", DataHelper.Bool2Int(aoc.CanEditChildren)),
                    DataHelper.GetParameter("DefaultDashboardSetup", DataHelper.NullableInt2Null(aoc.DefaultDashboardSetup))
                };

                // ExecuteScalar returns the first column of the first row produced by the batch,
                // which here is the value of SELECT @@identity.
                objInsert = transaction == null
                    ? dhTemp.ExecuteScalar(CommandType.Text, strSQL, pars)
                    : dhTemp.ExecuteScalar(transaction, CommandType.Text, strSQL, pars);
            }
            catch (DbException dbEx)
            {
                // The DbException is wrapped without an inner exception; the message carries the
                // cargo's OppsettId and the provider's message text.
                throw new CouldNotSaveDataException("Lagre ApplikasjonOppsett feilet: OppsettId=" + aoc.OppsettId + "Feilmelding:" + dbEx.Message);
            }

            // Converting through the string form turns the boxed identity value into an int
            // whatever numeric type the provider returns, so a value that prints as "57" gives 57.
            // This runs after the try, so a FormatException from the parse, or a
            // NullReferenceException if the scalar is null, reaches the caller unwrapped.
            iReturn = Int32.Parse(objInsert.ToString());
            // The exit trace records the parsed key just before it is returned.
            Log.TraceExit(iReturn);
            return iReturn;
        }

        private int LagreNyttGodkjenningOppsett(GodkjenningOppsettCargo goc, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { goc, transaction });
            object oInsert;

            // Seven columns pair by position with seven placeholders; SistEndret takes the "Now"
            // placeholder and SistEndretAv takes "LastModifiedBy".
            string strSQL = "INSERT into GodkjenningOppsett (Navn,BrukerId,KostnadstedSomDefault,KanBrukesAvAndre,SistEndret,SistEndretAv,HideApprovePeriod) " +
                            "values (" + DataHelper.GetParameterName("Navn") + "," + DataHelper.GetParameterName("BrukerId") + "," +
                            DataHelper.GetParameterName("KostnadstedSomDefault") + "," + DataHelper.GetParameterName("KanBrukesAvAndre") + "," +
                            DataHelper.GetParameterName("Now") + "," + DataHelper.GetParameterName("LastModifiedBy") + "," + DataHelper.GetParameterName("HideApprovePeriod") +
                            ") Select @@identity";
            
            try
            {
                IDataHelper dhTemp = DataHelper.GetDataHelperObject();

                // The flags KostnadstedSomDefault, KanBrukesAvAndre and HideApprovePeriod are
                // stored through Bool2Int, the strings through EmptyString2Null, and the time
                // stamp is the local DateTime.Now.
                IDataParameter[] pars =
                {
                    DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(goc.Navn)),
                    DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(goc.BrukerId)),
                    DataHelper.GetParameter("KostnadstedSomDefault", DataHelper.Bool2Int(goc.KostnadstedSomDefault)),
                    DataHelper.GetParameter("KanBrukesAvAndre", DataHelper.Bool2Int(goc.KanBrukesAvAndre)),
                    DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
                    DataHelper.GetParameter("LastModifiedBy", DataHelper.EmptyString2Null(goc.LastModifiedBy)),
                    DataHelper.GetParameter("HideApprovePeriod", DataHelper.Bool2Int(goc.HideApprovePeriod))
                };

                // This chooses between the plain and the transactional overload exactly as the
                // other methods do; the scalar is kept in oInsert for parsing after the try.
                oInsert = transaction == null
                    ? dhTemp.ExecuteScalar(CommandType.Text, strSQL, pars)
                    : dhTemp.ExecuteScalar(transaction, CommandType.Text, strSQL, pars);
            }
            catch (DbException dbEx)
            {
                // The DbException is kept as the inner exception, and the cargo's OppsettId goes
                // into the message.
                throw new CouldNotSaveDataException(
                    string.Format("Lagre GodkjenningOppsett feilet: OppsettId={0} Feilmelding: {1}", goc.OppsettId,
                        dbEx.Message), dbEx);
            }

            // The exit trace is written without the key and before the parse, so it is logged even
            // when the parse on the next line throws.
            Log.TraceExit();
            // Int32.Parse on the string form of the scalar runs outside the try, so its exceptions
            // are not converted to CouldNotSaveDataException.
            return Int32.Parse(oInsert.ToString());
        }
    }
}
