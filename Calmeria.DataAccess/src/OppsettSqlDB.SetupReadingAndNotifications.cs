/*
 * Loads, lists, inserts, updates and deletes setup rows: an absence setup, a result-report setup
 * and an application setup by id, the notification rows of an application setup, and the menu
 * names linked to a setup. Each method gets a data helper and builds SQL text with named
 * parameters. It then calls the helper's transaction overload when a transaction is passed, or the
 * plain overload when it is null. Single-row reads throw CouldNotFindSetupException when no row
 * matches, and database errors are rewrapped in library exception types; SystemException here is
 * the SupportLibrary type, not the framework one.
 */
namespace Calmeria.DataAccess {

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Calmeria.Cargo;
    using Calmeria.Cargo.Konfigurasjon;
    using Calmeria.DataAccess.Konfigurasjon;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Logging;
    using SystemException = SupportLibrary.Exceptions.SystemException;

    /// <summary>
    /// Handles setup specific database operations
    /// </summary>
    public partial class OppsettSqlDB : AbstractDataAccess {

        /// <summary>
        /// Henter oppsettcargo med den angitte oppsettid-en
        /// </summary>
        /// <param name="oppsettId">Id til oppsettet som skal hentes.</param>
        /// <param name="transaction">Transaksjonsobjekt om man kj&oslash;rer denne metoden som del av en transaksjon. Hvis
        ///                         man ikke kj&oslash;rer denne metoden som del av en transaksjon kan et null-objekt angis.</param>
        /// <returns>Oppsettcargo med angitt oppsettid</returns>
        /// <exception cref="WinTidSystemException">Gitt oppsett er ikke gyldig</exception>    
        public FravaerOppsettCargo HentFravaerOppsett(int oppsettId, ITransactionHelper transaction) {
            Log.TraceEntry(oppsettId, transaction);

            // Declared outside the try so the finally block can close it; it stays null if
            // ExecuteReader throws, which is why every close is guarded by a null check.
            IDataReader sqlReader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            FravaerOppsettCargo fravaerOppsettCargo = null;

            // The id goes in as a bound parameter whose placeholder name comes from
            // GetParameterName, so the SQL text never holds the value itself; SELECT * hands the
            // whole row to FravaerOppsettReader.
            string sqlstr = "SELECT * FROM FravaerOppsett WHERE OppsettId=" + DataHelper.GetParameterName("oppsettId");

            try {
                // The inner try covers only running the query, so its catch blocks turn database
                // and other failures into SystemException; the not-found exception thrown further
                // down sits outside it and reaches the caller as CouldNotFindSetupException
                // instead of being rewrapped.
                try {
                    IDataParameter[] parameters = new IDataParameter[] {
                                        DataHelper.GetParameter("oppsettId", oppsettId)
                                };

                    // A null transaction runs the query on its own; otherwise the transaction
                    // overload is used so the read runs inside the caller's transaction.
                    if (transaction == null) {
                        sqlReader = dataHelper.ExecuteReader(CommandType.Text, sqlstr, parameters);
                    }
                    else
                        sqlReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstr, parameters);
                }
                catch (System.Data.Common.DbException dbException) {
                    // Database errors get their message appended to the text as well as being kept
                    // as the inner exception; the DbException catch has to come before the general
                    // Exception catch, which takes everything else.
                    throw new SystemException(
                        "Feil oppsto under henting av oppsettdata med ID=" + oppsettId.ToString() + "Feilmelding:" + dbException.Message, dbException);
                }
                catch (Exception exception) {
                    throw new SystemException(
                        "Feil oppsto under henting av oppsettdata med ID=" + oppsettId.ToString(), exception);
                }

                // Only the first row is read, so any further matching rows are ignored; no row at
                // all means the id does not exist and is reported as CouldNotFindSetupException.
                if (!sqlReader.Read()) {
                    CouldNotFindSetupException couldNotFindSetupException =
                        new CouldNotFindSetupException(
                            "Angitt oppsett finnes ikke i databasen. Henting feilet. oppsettId = " +
                            oppsettId.ToString());
                    // The reader is closed before throwing; the finally block below closes it
                    // again on the same path.
                    if (sqlReader != null)
                        sqlReader.Close();
                    throw couldNotFindSetupException;
                }

                // The wrapper is built after Read has moved onto the row, and its properties
                // supply the constructor arguments below.
                FravaerOppsettReader fravaerOppsettReader = new FravaerOppsettReader(sqlReader);
                // The cargo gets the oppsettId argument as its id rather than a column value; the
                // Overskrift/Varighet pairs and Aldersgruppe Fra/Til pairs are passed in order 1
                // to 4, so each argument's position must match the constructor's parameter order.
                fravaerOppsettCargo = new FravaerOppsettCargo(oppsettId, fravaerOppsettReader.Navn,
                                                              fravaerOppsettReader.BrukerId,
                                                              fravaerOppsettReader.KanBrukesAvAndre,
                                                              fravaerOppsettReader.SistEndret,
                                                              fravaerOppsettReader.RapportNavn,
                                                              fravaerOppsettReader.Overskrift1,
                                                              fravaerOppsettReader.Varighet1,
                                                              fravaerOppsettReader.Overskrift2,
                                                              fravaerOppsettReader.Varighet2,
                                                              fravaerOppsettReader.Overskrift3,
                                                              fravaerOppsettReader.Varighet3,
                                                              fravaerOppsettReader.Overskrift4,
                                                              fravaerOppsettReader.Varighet4,
                                                              fravaerOppsettReader.Aldersgruppe1Fra,
                                                              fravaerOppsettReader.Aldersgruppe1Til,
                                                              fravaerOppsettReader.Aldersgruppe2Fra,
                                                              fravaerOppsettReader.Aldersgruppe2Til,
                                                              fravaerOppsettReader.Aldersgruppe3Fra,
                                                              fravaerOppsettReader.Aldersgruppe3Til,
                                                              fravaerOppsettReader.Aldersgruppe4Fra,
                                                              fravaerOppsettReader.Aldersgruppe4Til,
                                                              fravaerOppsettReader.DagsverkAntallTimer, fravaerOppsettReader.SistEndretAv);

            }
            finally {
                // Runs on success and on every exception, including the not-found path, so the
                // reader is closed whichever way the method leaves.
                if (sqlReader != null)
                    sqlReader.Close();
            }

            Log.TraceExit(fravaerOppsettCargo);
            return fravaerOppsettCargo;
        }

        /// <summary>
        /// Henter oppsettcargo med den angitte oppsettid-en
        /// </summary>
        /// <param name="oppsettId">Id til oppsettet som skal hentes.</param>
        /// <param name="transaction">Transaksjonsobjekt om man kj&oslash;rer denne metoden som del av en transaksjon. Hvis
        ///                         man ikke kj&oslash;rer denne metoden som del av en transaksjon kan et null-objekt angis.</param>
        /// <returns></returns>
        /// <exception cref="WinTidSystemException">Gitt oppsett er ikke gyldig</exception>    
        public ResultatRapportOppsettCargo HentResultatRapportOppsett(int oppsettId, ITransactionHelper transaction) {
            Log.TraceEntry(oppsettId, transaction);

            IDataReader sqlReader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            ResultatRapportOppsettCargo retVal = null;

            // Same pattern as HentFravaerOppsett: the id is bound as a parameter and SELECT *
            // gives ResultatRapportOppsettReader every column of the row.
            string sqlstr =
                "SELECT * FROM ResultatRapportOppsett WHERE OppsettId=" +
                DataHelper.GetParameterName("oppsettId");

            try {
                // Only query execution is inside this inner try; the extra braces just open a
                // block scope.
                try {
                    {
                        IDataParameter[] parameters = new IDataParameter[] {
                                                          DataHelper.GetParameter("oppsettId", oppsettId)
                                                      };

                        if (transaction == null) {
                            sqlReader = dataHelper.ExecuteReader(CommandType.Text, sqlstr, parameters);
                        }
                        else
                            sqlReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstr, parameters);
                    }
                }
                catch (System.Data.Common.DbException dbException) {
                    // Database errors have their message appended; any other failure is wrapped
                    // with the id alone.
                    throw new SystemException(
                        "Feil oppsto under henting av Resultatrapportoppsettdata med ID=" + oppsettId.ToString() + " Feilmelding:" +
                        dbException.Message, dbException);
                }
                catch (Exception exception) {
                    throw new SystemException(
                        "Feil oppsto under henting av Resultatrapportoppsettdata med ID=" + oppsettId.ToString(), exception);
                }

                // No matching row gives CouldNotFindSetupException, thrown outside the inner try
                // so it is not turned into SystemException.
                if (!sqlReader.Read()) {
                    CouldNotFindSetupException couldNotFindSetupException =
                        new CouldNotFindSetupException(
                            "Angitt oppsett finnes ikke i databasen. Henting feilet. oppsettId = " +
                            oppsettId.ToString());
                    if (sqlReader != null)
                        sqlReader.Close();
                    throw couldNotFindSetupException;
                }

                ResultatRapportOppsettReader resultatRapportOppsettReader =
                    new ResultatRapportOppsettReader(sqlReader);
                // Unlike HentFravaerOppsett, the id passed to the cargo comes from the row's
                // OppsettId column, which equals oppsettId because the WHERE clause filters on it.
                retVal =
                    new ResultatRapportOppsettCargo(resultatRapportOppsettReader.OppsettId,
                                                    resultatRapportOppsettReader.Navn,
                                                    resultatRapportOppsettReader.RapportNavn,
                                                    resultatRapportOppsettReader.BrukerId,
                                                    resultatRapportOppsettReader.KanBrukesAvAndre,
                                                    resultatRapportOppsettReader.SistEndret,
                                                    resultatRapportOppsettReader.SistEndretAv);



            }
            finally {
                // Closes the reader on every path, including after the early close on the
                // not-found path.
                if (sqlReader != null)
                    sqlReader.Close();
            }

            Log.TraceExit(retVal);
            return retVal;
        }


        /// <summary>
        /// Reads an ApplikasjonOppsett row from the database.
        /// </summary>
        /// <param name="setupId">Id of the setup to read.</param>
        /// <param name="transaction">Transaksjonsobjekt.</param>
        /// <returns></returns>
        /// <exception cref="SystemException">Fetch failed.</exception>
        private ApplikasjonOppsettCargo GetApplicationSetup(int setupId, ITransactionHelper transaction) {
            Log.TraceEntry(setupId, transaction);
            IDataReader sqlReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Left unassigned here; the use after the try compiles because every path that reaches
            // it either assigns it or throws.
            ApplikasjonOppsettCargo applicationSetupCargo;

            // An explicit column list is used instead of SELECT *, so a new setting needs a column
            // here, a property on ApplikasjonOppsettReader and an argument in the constructor call
            // below. That call's order differs from this list: Spraakkode is second here but comes
            // after AccessToMaintenanceExtras there, and GangtidLeggesBarePaaInn moves ahead of
            // GangtidInn.
            string sqlstr = @"
                            SELECT  Startside, Spraakkode, TilgangTilGodkjenning, TilgangTilKorrigering, GangtidInn,
                                    GangtidUt, start_up_time_terminal, SessionTimeOut, historical_editing_days,
                                    brukerTillegg, AccessToMaintenanceExtras, Navn, BrukerId, SistEndret, KanBrukesAvAndre,
                                    OppsettId, GangtidLeggesBarePaaInn, SistEndretAv, MaaHaStemplingFoerGodkjenning,
                                    MinWinTidForVisuallyImpaired, ShowJobResultsInMinWinTid, ShowKstedResultsInMinWinTid,
                                    IncludeManagerFunctionality, allow_internet_access, allow_edit_calculation_scheme,
                                    mandatory_correction_comment, IsManagerSetup, OverviewCategory1, OverviewCategory2,
                                    OverviewCategory3, OverviewCategory4, SendAbsencesToOutlook, SendAbsencesToOutlookAfterManagerApproval, EmailNotificationOnSaveAbsence,
                                    IsStaffing, emp_status_access, status_all_employees, can_enter_self_defined_info, enable_aml_status_display,
                                    two_factor_auth_req, only_registration_from_internet, can_edit_children, default_dashboard_setup
                            FROM ApplikasjonOppsett WHERE ApplikasjonOppsett.OppsettID = " + DataHelper.GetParameterName("setupId");

            try {
                // As in the other single-row reads, only execution is inside the inner try, so the
                // not-found exception below is not rewrapped.
                try {
                    IDataParameter[] parameters = {
                                                              DataHelper.GetParameter("setupId", setupId)
                                                          };

                    if (transaction == null) {
                        sqlReader = dataHelper.ExecuteReader(CommandType.Text, sqlstr, parameters);
                    }
                    else
                        sqlReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstr, parameters);

                }
                catch (System.Data.Common.DbException dbException) {
                    // The database message is appended to the text and the DbException kept as
                    // inner exception; other failures are wrapped with the id only.
                    throw new SystemException("Feil oppsto under henting av oppsettdata med ID=" + setupId.ToString() +
                                              " Feilmelding:" + dbException.Message, dbException);
                }
                catch (Exception exception) {
                    throw new SystemException(
                        "Feil oppsto under henting av oppsettdata med ID=" + setupId.ToString(),
                        exception);
                }

                // No row for the id means the setup does not exist; the reader is closed before
                // the exception is thrown.
                if (!sqlReader.Read()) {
                    CouldNotFindSetupException couldNotFindSetupException = new CouldNotFindSetupException(
                        "Angitt oppsett finnes ikke i databasen. Henting feilet. oppsettId = " + setupId.ToString());
                    if (sqlReader != null) sqlReader.Close();
                    throw couldNotFindSetupException;
                }

                var applicationSetupReader = new ApplikasjonOppsettReader(sqlReader);
                // The id comes from the setupId argument; the remaining arguments are positional,
                // so their order must follow the ApplikasjonOppsettCargo constructor exactly,
                // which is not the SELECT order above.
                applicationSetupCargo = new ApplikasjonOppsettCargo(
                    setupId,
                    applicationSetupReader.Startside,
                    applicationSetupReader.TilgangTilGodkjenning,
                    applicationSetupReader.TilgangTilKorrigering,
                    applicationSetupReader.GangtidLeggesBarePaaInn,
                    applicationSetupReader.GangtidInn,
                    applicationSetupReader.GangtidUt,
                    applicationSetupReader.StartUpTimeTerminal,
                    applicationSetupReader.SessionTimeOut,
                    applicationSetupReader.NrOfDaysForHistoricalEditing,
                    applicationSetupReader.BrukerTillegg,
                    applicationSetupReader.AccessToMaintenanceExtras,
                    applicationSetupReader.Spraakkode,
                    applicationSetupReader.Navn,
                    applicationSetupReader.BrukerId,
                    applicationSetupReader.SistEndret,
                    applicationSetupReader.KanBrukesAvAndre, 
                    applicationSetupReader.SistEndretAv,
                    applicationSetupReader.MaaHaStemplingFoerGodkjenning,
                    applicationSetupReader.MinWinTidForVisuallyImpaired,
                    applicationSetupReader.ShowJobResultsInMinWinTid,
                    applicationSetupReader.ShowKstedResultsInMinWinTid,
                    applicationSetupReader.IncludeManagerFunctionality,
                    applicationSetupReader.AllowInternetAccess,
                    applicationSetupReader.AllowEditCalculationScheme,
                    applicationSetupReader.MandatoryCorrectionComment,
                    applicationSetupReader.IsManagerSetup,
                    applicationSetupReader.OverviewCategory1,
                    applicationSetupReader.OverviewCategory2,
                    applicationSetupReader.OverviewCategory3,
                    applicationSetupReader.OverviewCategory4,
                    applicationSetupReader.SendAbsencesToOutlook,
                    applicationSetupReader.SendAbsencesToOutlookAfterManagerApproval,
                    applicationSetupReader.EmailNotificationOnSaveAbsence,
                    applicationSetupReader.IsStaffing,
                    applicationSetupReader.EmployeeStatusAccess,
                    applicationSetupReader.AllEmployeeAccessInStatus,
                    applicationSetupReader.CanEnterSelfDefinedInfo,
                    applicationSetupReader.EnableAMLStatusDisplay,
                    applicationSetupReader.TwoFactorAuthRequired,
                    applicationSetupReader.OnlyRegistrationFromInternet,
                    applicationSetupReader.CanEditChildren,
                    applicationSetupReader.DefaultDashboardSetup);
            }
            finally {
                // Closes the reader whether the cargo was built, the setup was missing or the
                // query failed.
                if (sqlReader != null) sqlReader.Close();
            }

            Log.TraceExit(applicationSetupCargo);
            return applicationSetupCargo;
        }
    
        /// <summary>
        /// Henter applikasjonOppsett-notifications.
        /// </summary>
        /// <param name="oppsettId">Id til applikasjonOppsettet som det henstes notifications til.</param>
        /// <param name="transaction">Transaksjonsobjekt om man kj&oslash;rer denne metoden som del av en transaksjon. Hvis
        ///                         man ikke kj&oslash;rer denne metoden som del av en transaksjon kan et null-objekt angis.</param>
        /// <returns>Liste med ApplikasjonOppsettNotifCargo'er</returns>
        public List<ApplikasjonOppsettNotifCargo> ListApplicationSetupNotifications(int oppsettId, ITransactionHelper transaction) {
            Log.TraceEntry(oppsettId, transaction);
            IDataReader sqlReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Created up front so a setup with no notification rows returns an empty list rather
            // than null.
            List<ApplikasjonOppsettNotifCargo> applikasjonOppsettNotifList = new List<ApplikasjonOppsettNotifCargo>();

            // Reads every notification row of the setup; with no ORDER BY, the list order is
            // whatever the database returns.
            string sqlStr = "Select id, setup_id, notification_type, enabled " +
                "From ApplikasjonOppsett_Notif Where setup_id = " + DataHelper.GetParameterName("oppsettId");

            try {
                try {
                    IDataParameter[] parameters = new IDataParameter[] {
                                                                    DataHelper.GetParameter("oppsettId", oppsettId)
                                                                };

                    sqlReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlStr, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlStr, parameters);
                }
                catch (System.Data.Common.DbException dbException) {
                    // Failures become CouldNotFetchDataException carrying a ResourceName key
                    // alongside the message; both catch blocks set the same key, and only the
                    // database branch appends the database message.
                    CouldNotFetchDataException exception =
                        new CouldNotFetchDataException("Getting ApplikasjonOppsett notifiaction settings failed for setup_id=" + oppsettId.ToString() + " Feilmelding:" +
                        dbException.Message, dbException);
                    exception.ResourceName = "WinTidFM_MinTid_Fravaer_KlarteIkkeHenteFravaer";
                    throw exception;
                }
                catch (Exception exception) {
                    CouldNotFetchDataException couldNotFetchDataException =
                        new CouldNotFetchDataException("FGetting ApplikasjonOppsett notifiaction settings failed for setup_id=" + oppsettId.ToString(), exception);
                    couldNotFetchDataException.ResourceName = "WinTidFM_MinTid_Fravaer_KlarteIkkeHenteFravaer";
                    throw couldNotFetchDataException;
                }

                // The wrapper is made once, before the first Read, and its properties are taken
                // after each Read moves sqlReader to the next row.
                ApplikasjonOppsettNotifReader notifReader = new ApplikasjonOppsettNotifReader(sqlReader);

                // Zero rows leave the loop at once, so an unknown setup id gives an empty list and
                // no exception. The loop sits outside the inner try, so an error while reading
                // rows reaches the caller unwrapped, though the finally block still closes the
                // reader.
                while (sqlReader.Read()) {
                    ApplikasjonOppsettNotifCargo notifCargo = new ApplikasjonOppsettNotifCargo(notifReader.Id, notifReader.SetupId, notifReader.NotificationType, notifReader.Enabled);
                    applikasjonOppsettNotifList.Add(notifCargo);
                }
            }
            finally {
                // Closes the reader after the loop or after any failure.
                if (sqlReader != null)
                    sqlReader.Close();
            }

            Log.TraceExit(applikasjonOppsettNotifList);
            return applikasjonOppsettNotifList;
        }
    
        /// <summary>
        /// Updates applicationsetup notification.
        /// </summary>
        /// <param name="cargo">ApplikasjonOppsettNotifCargo med de nye dataene.</param>
        /// <param name="transaction">Transaksjonsobjekt om man kj&oslash;rer denne metoden som del av en transaksjon. Hvis
        ///                         man ikke kj&oslash;rer denne metoden som del av en transaksjon kan et null-objekt angis.</param>
        public void UpdateApplicationSetupNotifications(ApplikasjonOppsettNotifCargo cargo, ITransactionHelper transaction) {
            Log.TraceEntry(cargo, transaction);
            // Assigned in both branches of the try; when the try throws, the catch rethrows, so
            // the count check below only runs with a value.
            int rowcount;
            // The row is matched by the notification's own Id, not by setup_id; the cargo's
            // SetupId is used only in the error messages.
            string sqlstring = "UPDATE ApplikasjonOppsett_Notif " +
                "SET notification_type=" + DataHelper.GetParameterName("NotificationType") +
                ",enabled=" + DataHelper.GetParameterName("Enabled") +
                " WHERE Id=" + DataHelper.GetParameterName("Id");
            try {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                // Each parameter name must match the name given to GetParameterName in the SQL
                // above; NotificationType and Enabled pass through DataHelper conversions before
                // binding, while Id is bound as is.
                IDataParameter[] parameters = {
                    DataHelper.GetParameter("NotificationType", DataHelper.ShortMin2inull(cargo.NotificationType)),
                    DataHelper.GetParameter("Enabled", DataHelper.Bool2Int(cargo.Enabled)),
                    DataHelper.GetParameter("Id", cargo.Id)
                    };
                if (transaction == null)
                    rowcount = dataHelper.ExecuteNonQuery(CommandType.Text, sqlstring, parameters);
                else
                    rowcount = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlstring, parameters);

            }
            catch (System.Data.Common.DbException dbException) {
                // Only DbException is converted here; any other exception from the helper reaches
                // the caller unchanged.
                CouldNotSaveDataException couldNotSaveProgramCargoException =
                    new CouldNotSaveDataException("Updating ApplikasjonOppsett_Notif failed: SetupId=" + cargo.SetupId.ToString() +
                                                  " Feilmelding:" + dbException.Message);
                couldNotSaveProgramCargoException.ResourceName = "CouldNotSaveProgramCargo";
                throw couldNotSaveProgramCargoException;
            }
            // Zero affected rows means no notification with cargo.Id exists; it is reported as a
            // save failure under the same ResourceName as a database error.
            if (rowcount == 0) {
                CouldNotSaveDataException couldNotSaveProgramCargoException =
                    new CouldNotSaveDataException("Updating ApplikasjonOppsett_Notif failed: SetupId=" + cargo.SetupId.ToString());
                couldNotSaveProgramCargoException.ResourceName = "CouldNotSaveProgramCargo";
                throw couldNotSaveProgramCargoException;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes application notifications for the setupId provided.
        /// </summary>
        /// <param name="setupId">Applikasjonsoppsettets id.</param>
        /// <param name="transaction">Transaksjonsobjekt om man kj&oslash;rer denne metoden som del av en transaksjon. Hvis
        ///                         man ikke kj&oslash;rer denne metoden som del av en transaksjon kan et null-objekt angis.</param>
        public void DeleteApplicationSetupNotificationsForSetup(int setupId, ITransactionHelper transaction) {
            Log.TraceEntry(setupId, transaction);
            // Removes all notifications of the setup in one statement.
            string sqlstring = "DELETE FROM ApplikasjonOppsett_Notif " +
                "WHERE setup_id=" + DataHelper.GetParameterName("setupId");
            try {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("setupId", setupId),
                    };
                // The affected-row count is not checked, so deleting for a setup that has no
                // notifications finishes without error.
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlstring, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlstring, parameters);

            }
            catch (System.Data.Common.DbException dbException) {
                // Only database errors are converted, and the ResourceName key here differs from
                // the one used by update and save.
                CouldNotSaveDataException couldNotSaveProgramCargoException =
                    new CouldNotSaveDataException("Deleting ApplikasjonOppsett_Notif failed: SetupId=" + setupId.ToString() +
                                                  " Feilmelding:" + dbException.Message);
                couldNotSaveProgramCargoException.ResourceName = "WinTidFM_MinTid_Fravaer_KlarteIkkeSlettePlanlagtFravaer";
                throw couldNotSaveProgramCargoException;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Lagrer applikasjonsoppsett notification.
        /// </summary>
        /// <param name="cargo">ApplikasjonOppsettNotifCargo med de nye dataene.</param>
        /// <param name="transaction">Transaksjonsobjekt om man kj&oslash;rer denne metoden som del av en transaksjon. Hvis
        ///                         man ikke kj&oslash;rer denne metoden som del av en transaksjon kan et null-objekt angis.</param>
        /// <returns>Id til den lagrede raden</returns>
        public int SaveApplicationSetupNotifications(ApplikasjonOppsettNotifCargo cargo,  ITransactionHelper transaction) {
            Log.TraceEntry(cargo, transaction);
            int seq;
            // The INSERT and a following SELECT run as one batch; SCOPE_IDENTITY() is the SQL
            // Server function returning the identity value the INSERT generated in this scope, and
            // the SELECT assigns it to the Seq parameter.
            var sqlstring = "INSERT INTO ApplikasjonOppsett_Notif(setup_id,notification_type,enabled) " +
                "Values(" +
                DataHelper.GetParameterName("SetupId") + "," +
                DataHelper.GetParameterName("NotificationType") + "," +
                DataHelper.GetParameterName("Enabled") +
                ") SELECT " + DataHelper.GetParameterName("Seq") + " = SCOPE_IDENTITY()";
            try {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                // The id column is not in the insert list, since the database produces it; Seq is
                // declared InputOutput with type BigInt, size 8 and initial value 0 so that the
                // batch can write the new key back into it.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("SetupId", DataHelper.IntMin2inull(cargo.SetupId)),
                        DataHelper.GetParameter("NotificationType", DataHelper.ShortMin2inull(cargo.NotificationType)),
                        DataHelper.GetParameter("Enabled", DataHelper.Bool2Int(cargo.Enabled)),
                        DataHelper.GetParameter("Seq", GeneralDbType.BigInt, 8, ParameterDirection.InputOutput, false, 0, 0, "ApplikasjonOppsett_Notif_Seq.currval", DataRowVersion.Current, -1)
                    };
                // ExecuteScalar's return value is not used; the key is taken from the Seq
                // parameter after the call.
                if (transaction == null)
                    dataHelper.ExecuteScalar(CommandType.Text, sqlstring, parameters);
                else
                    dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlstring, parameters);

                // The new key comes back through the last parameter, Seq, which the INSERT's
                // trailing SELECT fills from SCOPE_IDENTITY(); Seq must stay last in the array for
                // this index to find it. The parameter is declared Int64, so the value is
                // converted to int rather than unboxed, whatever numeric type it arrives as.
                seq = Convert.ToInt32(parameters[parameters.Count() - 1].Value);
            }
            catch (System.Data.Common.DbException dbException) {
                // Only DbException is converted; any other failure inside the try, including one
                // from converting Seq, propagates unchanged.
                CouldNotSaveDataException couldNotSaveProgramCargoException =
                    new CouldNotSaveDataException("Saving ApplikasjonOppsett_Notif failed: SetupId=" + cargo.SetupId.ToString() +
                                                  " Feilmelding:" + dbException.Message);
                couldNotSaveProgramCargoException.ResourceName = "CouldNotSaveProgramCargo";
                throw couldNotSaveProgramCargoException;
            }
            Log.TraceExit(seq);
            return seq;
        }
    
        /// <summary>
        /// Henter Id'ene for et oppsett.
        /// </summary>
        /// <param name="oppsettId">Oppsettets id.</param>
        /// <param name="transaction">Transaksjonsobjekt om man kj&oslash;rer denne metoden som del av en transaksjon. Hvis
        ///                         man ikke kj&oslash;rer denne metoden som del av en transaksjon kan et null-objekt angis.</param>
        /// <returns>Liste med ID'ene</returns>
        /// <exception cref="WinTidSystemException">Nullends returflagg fra Databasen</exception>           
        private IdOgStrengListe GetSetupMenus(int oppsettId, ITransactionHelper transaction) {
            Log.TraceEntry(oppsettId, transaction);
            IDataReader sqlReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Filled row by row; a setup with no linked menus returns this list empty rather than
            // raising an error.
            IdOgStrengListe cards = new IdOgStrengListe();

            // Joins ApplikasjonOppsett, MenyOppsett and MenyListe in the WHERE clause, giving one
            // row per menu linked to the setup, with the aliases Id and Navn matching the
            // IdOgNavnReader properties used below.
            string sqlstr = "Select MenyOppsett.MenyId Id, MenyListe.Navn Navn From ApplikasjonOppsett," +
                "MenyOppsett, MenyListe Where ApplikasjonOppsett.OppsettID = " +
                DataHelper.GetParameterName("oppsettId") + 
                " And ApplikasjonOppsett.OppsettID=MenyOppsett.OppsettID And MenyOppsett.MenyId=MenyListe.MenyId";
            // A single try covers both execution and the read loop, so unlike the single-row
            // reads, errors raised while reading rows are also wrapped in SystemException.
            try {
                {
                    IDataParameter[] parameters = new IDataParameter[] {
                                                                    DataHelper.GetParameter("oppsettId", oppsettId)
                                                                };

                    sqlReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstr, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstr, parameters);

                    // The wrapper is made once, and its Id and Navn are taken after each Read
                    // advances sqlReader.
                    IdOgNavnReader iDOgNavnReader = new IdOgNavnReader(sqlReader);

                    while (sqlReader.Read()) {
                        cards.Add(iDOgNavnReader.Id, iDOgNavnReader.Navn);
                    }
                }
            }
            catch (System.Data.Common.DbException dbException) {
                // The database message is not appended to the text here, unlike the other readers;
                // it stays available through the inner exception.
                throw new SystemException(
                    "Error occurred while retrieving setup data with ID =" + oppsettId.ToString(), dbException);
            }
            catch (Exception exception) {
                throw new SystemException(
                    "Error occurred while retrieving setup data with ID =" + oppsettId.ToString(),
                    exception);
            }
            finally {
                // Closes the reader after the loop or after any wrapped failure.
                if (sqlReader != null)
                    sqlReader.Close();
            }

            Log.TraceExit(cards);
            return cards;
        }

        
        /// <summary>
        /// Benyttes til oppdatering av ResultatrapportOppsett. 
        /// </summary>
        /// <param name="rroCargo">ResultatrapportOppsett som skal oppdateres</param>
        /// <param name="transaction">Transaksjonsobjekt om man kj&oslash;rer denne metoden som del av en transaksjon. Hvis
        ///                         man ikke kj&oslash;rer denne metoden som del av en transaksjon kan et null-objekt angis.</param>
        /// <exception cref="WinTidSystemException">Oppdatering av ResultatrapportOppsett er ikke gjort.</exception>     
        private void OppdaterResultatRapportOppsett(ResultatRapportOppsettCargo rroCargo, ITransactionHelper transaction) {
            Log.TraceEntry(rroCargo, transaction);
            int rowcount;

            // Overwrites every editable column of the row chosen by OppsettId; all parameter names
            // except OppsettId carry a 1 suffix, and each must match the name used in the
            // parameter array below.
            string sqlstring =
                "UPDATE ResultatRapportOppsett " +
                "SET Navn=" + DataHelper.GetParameterName("Navn1") +
                ",RapportNavn=" + DataHelper.GetParameterName("RapportNavn1") +
                ",BrukerId=" + DataHelper.GetParameterName("BrukerId1") +
                ",SistEndret=" + DataHelper.GetParameterName("Now1") +
                ",KanBrukesAvAndre=" + DataHelper.GetParameterName("KanBrukesAvAndre1") +
                ",SistEndretAv = " + DataHelper.GetParameterName("LastModifiedBy1") +
                " WHERE OppsettId=" + DataHelper.GetParameterName("OppsettId");

            try {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();

                // Text values pass through EmptyString2Null before binding. SistEndret is taken
                // from DateTime.Now on the machine running this code, not from the cargo, so each
                // update stamps the current local time.
                IDataParameter[] parameters = {
                                                          DataHelper.GetParameter("Navn1", DataHelper.EmptyString2Null(rroCargo.Navn)),
                                                          DataHelper.GetParameter("RapportNavn1", DataHelper.EmptyString2Null(rroCargo.RapportNavn)),
                                                          DataHelper.GetParameter("BrukerId1", DataHelper.EmptyString2Null(rroCargo.BrukerId)),
                                                          DataHelper.GetParameter("Now1", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
                                                          DataHelper.GetParameter("KanBrukesAvAndre1", DataHelper.Bool2Int(rroCargo.KanBrukesAvAndre)),
                                                          DataHelper.GetParameter("LastModifiedBy1", DataHelper.EmptyString2Null(rroCargo.LastModifiedBy)),
                                                          DataHelper.GetParameter("OppsettId", rroCargo.OppsettId)
                                                  };

                // A null transaction runs the update on its own; otherwise it runs inside the
                // caller's transaction.
                if (transaction == null) {
                    rowcount = dataHelper.ExecuteNonQuery(CommandType.Text, sqlstring, parameters);
                }
                else
                    rowcount = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlstring, parameters);
            }
            catch (System.Data.Common.DbException dbException) {
                // Only DbException is converted, and only its message is kept in the new
                // exception's text.
                throw new CouldNotSaveDataException(
                    "Lagre ResultatrapportOppsett feilet: OppsettId=" + rroCargo.OppsettId.ToString() + " Feilmelding:" + dbException.Message);
            }
            // Zero rows means no ResultatRapportOppsett row has that OppsettId, which is reported
            // as a save failure.
            if (rowcount == 0) {
                throw new CouldNotSaveDataException("Lagre ResultatrapportOppsett feilet: OppsettId=" + rroCargo.OppsettId.ToString());
            }
            Log.TraceExit();
        }
    }
}
