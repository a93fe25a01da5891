/*
 * Reads and writes setup data: period lists per pay group, result setups, registration types, the
 * default AML setup, application and project setups, and the employee status tables. Most read
 * methods follow one pattern. They build SQL text with placeholder names from
 * DataHelper.GetParameterName and bind values with DataHelper.GetParameter. They run the SQL
 * through the helper from DataHelper.GetDataHelperObject, using the overload that takes the
 * ITransactionHelper when one is given and the plain one otherwise. They then copy the rows into
 * the returned collection and close the reader in a finally block.
 * ListAvailableCalculationSchemeIds goes through DapperHelper instead, and the id-list queries use
 * string.Format to put a clause from SQLHelper.ExpandInClause into the SQL. Error handling varies
 * by method: some wrap failures in their own exception types, some log with Log.TraceCatch and
 * rethrow, and some let exceptions pass unchanged.
 */
namespace Calmeria.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using Dapper;
    using Calmeria.Cargo;
    using Calmeria.Cargo.AML;
    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.Konfigurasjon;
    using Calmeria.DataAccess.Felles;
    using Calmeria.DataAccess.Shared;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using SupportLibrary.Logging;
    using DataHelper = SupportLibrary.Data.DataHelper;
    using SystemException = SupportLibrary.Exceptions.SystemException;

    /// <summary>The setup sql d b.</summary>
    public partial class OppsettSqlDB : AbstractDataAccess
    {
        /// <summary>
        ///     Hent alle lønnsperiodene som er knyttet til en gitt lønnsgruppe.<para />
        ///     Hvis en lønnsgruppe hadde liste med (1;A, 2;B, 3:A, 4:B), vil returnert IdOgStrengListe inneholde
        ///     (1;A, 2;B, 3:A, 4:B)
        /// </summary>
        /// <param name="lonnsgruppe">Id for lønnsgruppen</param>
        /// <param name="transaction">
        ///     The transaction
        /// </param>
        /// <returns>IdOgStrengListe med perioder som er tilknyttet lønnsgruppen'</returns>
        public IdOgStrengListe HentPeriodeListe(int lonnsgruppe, ITransactionHelper transaction)
        {
            Log.TraceEntry(lonnsgruppe, transaction);

            // Filled in row order below; the method throws instead of returning this list empty.
            var periodeListe = new IdOgStrengListe();

            IDataParameter[] parameters;
            IDataReader dr = null;
            var oDataHelper = DataHelper.GetDataHelperObject();

            // The subquery looks up the period type of the given pay group, and the outer query
            // lists every period of that type, so pay groups sharing a period type get the same
            // list. If no lonnsgruppe row matches, the subquery yields NULL, the comparison is
            // never true, and no period rows come back.
            var getPeriodeListe = @"SELECT periode_nr,periode_navn FROM periode WHERE periode_type_nr = "
                                  + "(SELECT periode_type_nr FROM lonnsgruppe WHERE lonnsgruppe_nr="
                                  + DataHelper.GetParameterName("lonnsgruppe") + ")";

            try
            {
                // This inner try covers only opening the reader: database and other errors there
                // are both wrapped in SystemException with the pay group id in the message, while
                // errors raised while reading rows below propagate unwrapped.
                try
                {
                    parameters = new IDataParameter[]
                                 {DataHelper.GetParameter("lonnsgruppe", lonnsgruppe)};

                    // A null transaction runs the query on its own; otherwise the overload taking
                    // the transaction is used so the read runs inside it.
                    if (transaction == null)
                    {
                        dr = oDataHelper.ExecuteReader(CommandType.Text, getPeriodeListe, parameters);
                    }
                    else
                    {
                        dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, getPeriodeListe, parameters);
                    }
                }
                catch (DbException exception)
                {
                    throw new SystemException(
                        "Feil oppsto under henting av periodeliste fra lonnsgruppe ID="
                        + lonnsgruppe, exception);
                }
                catch (Exception ex)
                {
                    throw new SystemException("Feil oppsto under henting av periodeliste fra lonnsgruppe ID="
                                              + lonnsgruppe, ex);
                }

                // The reader wrapper is built once before the loop, and its properties are read
                // after each dr.Read() call.
                var dbReader = new PeriodeListeReader(dr);
                while (dr.Read())
                {
                    periodeListe.Add(dbReader.PeriodeID, dbReader.PeriodeNavn);
                }

                //den skal ikke være tom
                if (periodeListe.Count == 0)
                {
                    // An empty result counts as an error: the exception names the pay group id,
                    // and the reader is closed before the throw; the finally block below also runs
                    // on this path.
                    var ex = new CouldNotFindPeriodListException(
                        "Angitt lonnsgruppe har ingen periode tilknytte i databasen. Henting feilet. ID = "
                        + lonnsgruppe);
                    if (dr != null)
                    {
                        dr.Close();
                    }

                    throw ex;
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(periodeListe);
            return periodeListe;
        }

        /// <summary>
        ///     Hent alle resultat oppsett knyttet til et angitt konfigurasjon
        /// </summary>
        /// <param name="oppsettId">id'en til konfigurasjonen for resultatoversiktparametere</param>
        /// <param name="transaction">
        ///     The transaction.
        /// </param>
        /// <returns>ResultatOppsettListe med data for en gitt konfigurasjon</returns>
        public ResultatOppsettListe ListResultatOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, transaction);
            var oppsettListe = new ResultatOppsettListe();

            IDataReader dr = null;
            var oDataHelper = DataHelper.GetDataHelperObject();
            // The comma join with the KategoriNr = kategori_nr condition acts as an inner join, so
            // a result setup whose category has no kategori row is left out. There is no ORDER BY,
            // so rows arrive in whatever order the database returns.
            var sql = @"
                            SELECT ResultatOppsett.KategoriNr, ResultatOppsett.TotalsOfClassSecondaryLimit,
                                ResultatOppsett.OppsettId, kategori.kategori_navn, AkkumulertType, SumType, VisningsModus,
                                TotalFraDato, TotalRegnesFraDato
                            FROM ResultatOppsett , kategori
                            WHERE ResultatOppsett.OppsettId = " + DataHelper.GetParameterName("oppsettId")
                      + @" AND ResultatOppsett.KategoriNr = kategori.kategori_nr ";

            try
            {
                // As in HentPeriodeListe, only opening the reader is wrapped in SystemException;
                // errors while mapping rows propagate as thrown.
                try
                {
                    var parameters = new IDataParameter[]
                                     {DataHelper.GetParameter("oppsettId", oppsettId)};
                    if (transaction == null)
                    {
                        dr = oDataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                    }
                    else
                    {
                        dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                    }
                }
                catch (DbException exception)
                {
                    throw new SystemException("Feil oppsto under henting av resultat oppsett liste", exception);
                }
                catch (Exception exception)
                {
                    throw new SystemException("Feil oppsto under henting av resultat oppsett liste", exception);
                }

                var dbReader = new ResultatOppsettReader(dr);

                // Keys are a 1-based running counter, not a column value: with three rows the keys
                // are 1, 2 and 3 in read order, so no key can repeat.
                int i = 1;
                while (dr.Read())
                {
                    // One cargo per row; the argument order must follow the ResultatOppsettCargo
                    // constructor, not the SELECT column order.
                    var cargo = new ResultatOppsettCargo(
                        dbReader.KategoriNr, dbReader.KategoriNavn, dbReader.AkkumulertType,
                        dbReader.SumType, dbReader.VisningsModus, dbReader.OppsettId,
                        dbReader.TotalFraDato, dbReader.TotalRegnesFraDato, dbReader.TotalsOfClassSecondaryLimit);

                    oppsettListe.Add(i, cargo);
                    i++;
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(oppsettListe);
            return oppsettListe;
        }

        /// <summary>
        /// List available AML calculation schemes for the AML setup
        /// </summary>
        [Log]
        public List<int> ListAvailableCalculationSchemeIds(int setupId, ITransactionHelper transaction)
        {
            // The placeholder comes from GetParameterName("setupId"), and Dapper binds it from the
            // property of the same name on the anonymous object below, so the two names must stay
            // in step.
            var sql = @"SELECT available_calculation_scheme_id FROM available_calculation_schemes WHERE oppsett_id =
                " + DataHelper.GetParameterName("setupId");

            var parameters = new { setupId };

            // Each row's single column is mapped to an int; with no rows the result is an empty
            // list.
            return DapperHelper.Query<int>(sql, parameters, transaction).AsList();
        }

        /// <summary>
        ///     Liste over stemplingstyper som kan benyttes til registrering
        /// </summary>
        /// <param name="setupId">ID til oppsettet det skal listes for</param>
        /// <param name="transaction">The database transaction</param>
        /// <returns>Liste over stemplingstyper</returns>
        public List<string> ListRegistrationTypesForSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupId, transaction);

            // Returns only types that exist in stemplingstype and are linked to the setup in
            // StemplingTypeOppsett, sorted by stempling_type; a type linked to the setup but
            // absent from stemplingstype is dropped.
            var sql =
                @"SELECT stempling_type FROM stemplingstype WHERE stempling_type IN
            (SELECT StemplingType FROM StemplingTypeOppsett WHERE OppsettId = " + DataHelper.GetParameterName("setupId")
                + ") ORDER BY stempling_type";

            IDataParameter[] parameters;
            IDataReader dr = null;
            var oDataHelper = DataHelper.GetDataHelperObject();
            // There is no catch here: any failure propagates as thrown, and the finally block
            // still closes the reader.
            try
            {
                parameters = new IDataParameter[]
                             {DataHelper.GetParameter("setupId", setupId)};
                if (transaction == null)
                {
                    dr = oDataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                var liste = new List<string>();

                while (dr.Read())
                {
                    // The first column is read by position and turned into text; a database null
                    // comes back as DBNull, whose ToString gives an empty string.
                    string type = dr[0].ToString();
                    liste.Add(type);
                }

                // Tracing and returning inside the try means the finally block closes the reader
                // after the list is complete.
                Log.TraceExit(liste);
                return liste;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        ///     Hent cargo instance for standardoppsettet
        /// </summary>
        public AMLSetupCargo GetDefaultAmlSetup(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataReader dr = null;
            var oDataHelper = DataHelper.GetDataHelperObject();
            // Selects every column of every row flagged as default; the filter by itself does not
            // limit the result to one row.
            var sql = @"SELECT * FROM aml_setup WHERE default_setup = 1";
            try
            {
                if (transaction == null)
                {
                    dr = oDataHelper.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                }
                
                // Stays null when no row is flagged default, and null is then returned.
                AMLSetupCargo oReturn = null;
                // Each row replaces the previous result, so if several rows are flagged default,
                // the last one read is returned.
                while (dr.Read())
                {
                    // A new wrapper per row feeds the AMLSetupCargo constructor positionally, so
                    // the argument order must match that constructor's parameter order.
                    var dbReader = new AMLSetupReader(dr);
                    oReturn = new AMLSetupCargo(dbReader.SetupId, dbReader.Name, dbReader.UserId, dbReader.AmlType, dbReader.Description,
                        dbReader.LastChanged, dbReader.LastChangedBy, dbReader.PubliclyAvailable, dbReader.PauseHours, dbReader.DefaultSetup, dbReader.WeekStartDay, dbReader.YearStartDate, dbReader.RestBetweenDays, dbReader.RestBetweenWeeks,
                        dbReader.HoursBeforeOvertimeDaily, dbReader.HoursBeforeOvertime8WeekAverage, dbReader.HoursBeforeOvertime1WeekMax, dbReader.MaxHoursDaily, dbReader.MaxHours8WeekAverage, dbReader.MaxHours1Week, dbReader.OvertimeWeekly,
                        dbReader.Overtime4WeekWindow, dbReader.Overtime26Weeks, dbReader.Overtime52Weeks, dbReader.MaxHoursWeeklyTariff, dbReader.AmlShiftType);
                }
                Log.TraceExit(oReturn);
                return oReturn;
            }
            catch (Exception e)
            {
                // The failure is logged, and throw; rethrows the original exception with its stack
                // trace.
                Log.TraceCatch("Failure fetching default aml setup cargo", e);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Returner en liste med alle applikasjonsoppsett
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListApplicationSetup(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var oDataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            // Rows go into a plain Dictionary first and are wrapped in GeneriskIdOgVerdiListe
            // after the reader is done; Dictionary.Add throws ArgumentException if an id repeats.
            var setupListe = new Dictionary<int, string>();

            // The aliases rename OppsettId to Id and keep Navn, giving the two columns the reader
            // wrapper is built over.
            var sql = "select OppsettId Id, Navn from applikasjonOppsett";

            // No catch: errors propagate unchanged after the finally block closes the reader.
            try
            {
                if (transaction == null)
                {
                    dr = oDataHelper.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                }

                var dbReader = new IdOgNavnReader(dr);
                while (dr.Read())
                {
                    setupListe.Add(dbReader.Id, dbReader.Navn);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            // Built after the finally block, so the reader is already closed when the result is
            // wrapped and traced.
            var returnObject = new GeneriskIdOgVerdiListe<int, string>(setupListe);
            Log.TraceExit(returnObject);
            return returnObject;
        }

        /// <summary>
        /// Returner en liste med alle prosjektoppsett
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListProjectSetup(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var oDataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            // Same pattern as ListApplicationSetup but over ProsjektOppsett; a repeated id makes
            // Dictionary.Add throw.
            var setupListe = new Dictionary<int, string>();

            const string sql = "select OppsettId Id, Navn from ProsjektOppsett";

            try
            {
                if (transaction == null)
                {
                    dr = oDataHelper.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                }

                var dbReader = new IdOgNavnReader(dr);
                while (dr.Read())
                {
                    setupListe.Add(dbReader.Id, dbReader.Navn);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            var returnObject = new GeneriskIdOgVerdiListe<int, string>(setupListe);
            Log.TraceExit(returnObject);
            return returnObject;
        }

        /// <summary>
        ///     Hent alle applikasjonsoppsett som tilhører brukerId eller kan brukes av alle
        /// </summary>
        /// <param name="brukerId">Brukeren for å sjekke om brukeren har tilgang til konfigurasjon</param>
        /// <param name="type">Filter type</param>
        /// <param name="transaction">The database transaction</param>
        /// <returns>Et ApplikasjonOppsettListe objekt med alle applikasjonsoppsett brukeren har tilgang til</returns>
        public ApplikasjonOppsettListe ListApplikasjonOppsett(string brukerId, ApplicationSetupType type, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);

            var oReturn = new ApplikasjonOppsettListe();
            IDataReader dr = null;
            var oDataHelper = DataHelper.GetDataHelperObject();

            // WHERE 1 = 1 matches every row and lets each optional filter below be appended with
            // AND, without checking whether a condition already exists.
            var sql = "SELECT * FROM ApplikasjonOppsett WHERE 1 = 1";
            bool noBrukerId = true;

            // With a user id, the query returns setups owned by that user or marked usable by
            // others; a null or empty id adds no filter, so every setup is listed.
            if (!string.IsNullOrEmpty(brukerId))
            {
                sql += " AND (BrukerId = " + DataHelper.GetParameterName("brukerId") + " OR KanBrukesAvAndre = 1)";
                noBrukerId = false;
            }

            // Employee keeps only non-manager setups and Manager only manager setups; any other
            // type value adds no filter.
            if (type == ApplicationSetupType.Employee)
            {
                sql += " AND IsManagerSetup = 0";
            }
            else if (type == ApplicationSetupType.Manager)
            {
                sql += " AND IsManagerSetup = 1";
            }

            sql += " ORDER BY Navn";

            try
            {
                // The parameter array is always built but passed only when the user filter was
                // added, since otherwise the SQL has no placeholder for it.
                var parameters = new IDataParameter[]
                                 {DataHelper.GetParameter("brukerId", brukerId)};
                if (transaction == null)
                {
                    if (noBrukerId)
                    {
                        dr = oDataHelper.ExecuteReader(CommandType.Text, sql);
                    }
                    else
                    {
                        dr = oDataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                    }
                }
                else
                {
                    if (noBrukerId)
                    {
                        dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                    }
                    else
                    {
                        dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                    }
                }

                // Rows arrive ordered by Navn. A new wrapper per row feeds the cargo constructor
                // positionally, so the argument order must match that constructor's parameter
                // order.
                while (dr.Read())
                {
                    var dbReader = new ApplikasjonOppsettReader(dr);
                    var cargo = new ApplikasjonOppsettCargo(
                        dbReader.OppsettId, dbReader.Startside, dbReader.TilgangTilGodkjenning,
                        dbReader.TilgangTilKorrigering, dbReader.GangtidLeggesBarePaaInn, dbReader.GangtidInn,
                        dbReader.GangtidUt, dbReader.StartUpTimeTerminal,
                        dbReader.SessionTimeOut, dbReader.NrOfDaysForHistoricalEditing, dbReader.BrukerTillegg,
                        dbReader.AccessToMaintenanceExtras, dbReader.Spraakkode, dbReader.Navn, dbReader.BrukerId,
                        dbReader.SistEndret, dbReader.KanBrukesAvAndre, dbReader.SistEndretAv, dbReader.MaaHaStemplingFoerGodkjenning,
                        dbReader.MinWinTidForVisuallyImpaired, dbReader.ShowJobResultsInMinWinTid,
                        dbReader.ShowKstedResultsInMinWinTid, dbReader.IncludeManagerFunctionality,
                        dbReader.AllowInternetAccess, dbReader.AllowEditCalculationScheme,
                        dbReader.MandatoryCorrectionComment, dbReader.IsManagerSetup,
                        dbReader.OverviewCategory1, dbReader.OverviewCategory2, dbReader.OverviewCategory3,
                        dbReader.OverviewCategory4, dbReader.SendAbsencesToOutlook, dbReader.SendAbsencesToOutlookAfterManagerApproval,
                        dbReader.EmailNotificationOnSaveAbsence, dbReader.IsStaffing, dbReader.EmployeeStatusAccess, dbReader.AllEmployeeAccessInStatus,
                        dbReader.CanEnterSelfDefinedInfo, dbReader.EnableAMLStatusDisplay,
                        dbReader.TwoFactorAuthRequired, dbReader.OnlyRegistrationFromInternet, dbReader.CanEditChildren, dbReader.DefaultDashboardSetup);

                    oReturn.Add(dbReader.OppsettId, cargo);
                }
            }
            catch (DbException db)
            {
                // Only database errors are translated: the new exception carries the user id and
                // the database message as text, with no inner exception, and other exceptions pass
                // through unchanged.
                throw new CouldNotFetchDataException("Hent ApplikasjonsOppsettListe feilet: BrukerId= " + brukerId
                                                     + " Feilmelding:" + db.Message);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            Log.TraceExit(oReturn);
            return oReturn;
        }

        /// <summary>
        /// List project setups by a list of project setup ID's
        /// </summary>
        /// <param name="setupIdList">List of setup ID's that applies to the returned dictionary</param>
        /// <param name="transaction">The transaction</param>
        public Dictionary<int, ProsjektOppsettCargo> ListProjectSetupsById(List<int> setupIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupIdList, transaction);

            IDataReader dr = null;
            var oDataHelper = DataHelper.GetDataHelperObject();

            // string.Format fills the {0} slot with the expanded IN condition, so the final text
            // is the column list followed by WHERE (OppsettId IN (...)).
            const string sql = @"
        SELECT OppsettId, Navn, BrukerId, SistEndret, KanBrukesAvAndre, MaksTimerPrDag,
            FriFordeling, HaandtereMaanedSlutt, SeleksjonsModus, MandatoryPfieldCount, KanGodkjenneFoerFordelt, SistEndretAv,
            ProjektNrSok, ProjektNavnSok, Pfelt1NrSok, Pfelt1NavnSok, Pfelt2NrSok, Pfelt2NavnSok, Pfelt3NrSok, Pfelt3NavnSok,
            Pfelt4NrSok, Pfelt4NavnSok, Pfelt5NrSok, Pfelt5NavnSok, KategoriNr, KanAngiFakturaTekst, KanAngiTimeType, AllowedToGenerateProjects,
            hide_inactive_pfields, ProjectNameConstruction, DefaultCatOnProjectAllocation, AutomaticAllocExportOnSave
         FROM ProsjektOppsett WHERE ({0})";

            try
            {
                // ExpandInClause turns the pattern and the id list into the condition text; no
                // parameter array goes to ExecuteReader, so the SQL runs with that text as it
                // stands.
                var parameterizedInClause = SQLHelper.ExpandInClause("OppsettId IN ({0})", setupIdList);
                var sqlFormatted = string.Format(sql, parameterizedInClause);
                if (transaction == null)
                {
                    dr = oDataHelper.ExecuteReader(CommandType.Text, sqlFormatted);
                }
                else
                {
                    dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sqlFormatted);
                }

                var setupDictionary = new Dictionary<int, ProsjektOppsettCargo>();
                while (dr.Read())
                {
                    // A wrapper per row feeds ProsjektOppsettCargo positionally. Its argument
                    // order differs from the SELECT column order, for example KategoriNr comes
                    // before the search fields, so edits must follow the constructor. The final
                    // argument is always null.
                    var dbReader = new ProsjektOppsettReader(dr);
                    var cargo =
                    new ProsjektOppsettCargo(
                        dbReader.OppsettID, dbReader.Navn, dbReader.BrukerID, dbReader.SistEndret,
                        dbReader.KanBrukesAvAndre, dbReader.MaksTimerPrDag, dbReader.FriFordeling,
                        dbReader.HaandtereMaanedSlutt, dbReader.SeleksjonsModus, dbReader.MandatoryPFieldCount,
                        dbReader.KanAngiTimetype, dbReader.KanAngiFakturaTekst, dbReader.KanGodkjenneFoerFordelt, dbReader.KategoriNr,
                        dbReader.ProjektNrSok, dbReader.ProjektNavnSok, dbReader.Pfelt1NrSok, dbReader.Pfelt1NavnSok, dbReader.Pfelt2NrSok,
                        dbReader.Pfelt2NavnSok, dbReader.Pfelt3NrSok, dbReader.Pfelt3NavnSok, dbReader.Pfelt4NrSok, dbReader.Pfelt4NavnSok,
                        dbReader.Pfelt5NrSok, dbReader.Pfelt5NavnSok, dbReader.SistEndretAv, dbReader.AllowedToGenerateProjects,
                        dbReader.HideInactivePfields, dbReader.ProjectNameConstruction, dbReader.DefaultCategoryOnActivityAllocation,
                        dbReader.AutomaticAllocExportOnSave, null);
                    // Keyed by the cargo's OppsettId: an id that came back twice would make
                    // Dictionary.Add throw, and requested ids with no row are simply absent from
                    // the result.
                    setupDictionary.Add(cargo.OppsettId, cargo);
                }

                Log.TraceExit(setupDictionary);
                return setupDictionary;
            }
            catch (Exception e)
            {
                // Logged and rethrown unchanged with throw;.
                Log.TraceCatch("Failure fetching application setups by id", e);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// List application setups by ID with the provided list
        /// </summary>
        public Dictionary<int, ApplikasjonOppsettCargo> ListApplicationSetupsById(List<int> setupIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupIdList, transaction);
            
            IDataReader dr = null;
            var oDataHelper = DataHelper.GetDataHelperObject();

            // SELECT * matches the query in ListApplikasjonOppsett, so both methods give
            // ApplikasjonOppsettReader the same column set.
            const string sql = "SELECT * FROM ApplikasjonOppsett WHERE ({0})";

            try
            {
                // Same expansion as in ListProjectSetupsById, with the condition placed inside the
                // parentheses of WHERE ({0}).
                var parameterizedInClause = SQLHelper.ExpandInClause("OppsettId IN({0})", setupIdList);
                var sqlFormatted = string.Format(sql, parameterizedInClause);
                if (transaction == null)
                {
                    dr = oDataHelper.ExecuteReader(CommandType.Text, sqlFormatted);
                }
                else
                {
                    dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sqlFormatted);
                }

                var setupDictionary = new Dictionary<int, ApplikasjonOppsettCargo>();
                while (dr.Read())
                {
                    var dbReader = new ApplikasjonOppsettReader(dr);
                    // The argument order here matches ListApplikasjonOppsett.
                    // Keep the two calls in mind together when the constructor changes.
                    var cargo = new ApplikasjonOppsettCargo(
                        dbReader.OppsettId, dbReader.Startside, dbReader.TilgangTilGodkjenning,
                        dbReader.TilgangTilKorrigering, dbReader.GangtidLeggesBarePaaInn, dbReader.GangtidInn,
                        dbReader.GangtidUt, dbReader.StartUpTimeTerminal,
                        dbReader.SessionTimeOut, dbReader.NrOfDaysForHistoricalEditing,
                        dbReader.BrukerTillegg, dbReader.AccessToMaintenanceExtras, dbReader.Spraakkode,
                        dbReader.Navn, dbReader.BrukerId, dbReader.SistEndret, dbReader.KanBrukesAvAndre,
                        dbReader.SistEndretAv, dbReader.MaaHaStemplingFoerGodkjenning,
                        dbReader.MinWinTidForVisuallyImpaired, dbReader.ShowJobResultsInMinWinTid,
                        dbReader.ShowKstedResultsInMinWinTid, dbReader.IncludeManagerFunctionality,
                        dbReader.AllowInternetAccess, dbReader.AllowEditCalculationScheme,
                        dbReader.MandatoryCorrectionComment, dbReader.IsManagerSetup,
                        dbReader.OverviewCategory1, dbReader.OverviewCategory2, dbReader.OverviewCategory3,
                        dbReader.OverviewCategory4, dbReader.SendAbsencesToOutlook, dbReader.SendAbsencesToOutlookAfterManagerApproval,
                        dbReader.EmailNotificationOnSaveAbsence, dbReader.IsStaffing, dbReader.EmployeeStatusAccess, dbReader.AllEmployeeAccessInStatus,
                        dbReader.CanEnterSelfDefinedInfo, dbReader.EnableAMLStatusDisplay, dbReader.TwoFactorAuthRequired, dbReader.OnlyRegistrationFromInternet,
                        dbReader.CanEditChildren, dbReader.DefaultDashboardSetup);
                    // Requested ids with no matching row are missing from the dictionary, so
                    // callers get at most one entry per input id, not exactly one.
                    setupDictionary.Add(dbReader.OppsettId, cargo);
                }

                Log.TraceExit(setupDictionary);
                return setupDictionary;
            }
            catch (Exception e)
            {
                // Logged and rethrown with the original stack trace.
                Log.TraceCatch("Failure fetching application setups by id", e);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Delete a list of employee status assignments from a given employee
        /// </summary>
        /// <remarks>Passes in parameterized queries</remarks>
        public void DeleteEmployeeStatusAssignmentsInList(int employeeId, List<int> statusIds,
                                                                  ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, statusIds, transaction);

            // The {0} slot takes the optional status condition chosen below and appends it after
            // the employee filter.
            var sql = "DELETE FROM employee_statuses WHERE employee_id = " + DataHelper.GetParameterName("employeeId") + " {0}";
            try
            {
                // With a null statusIds no status condition is added, so the delete removes every
                // status assignment of the employee; an empty list removes none.
                var statusQueryPart = statusIds == null ? "" : "AND 1=0";
                // A non-empty list replaces that default with AND (status_id IN (...)), so ids 3
                // and 5 delete only those two assignments of this employee.
                if (!statusIds.IsNullOrEmpty())
                {
                    var statusParameterizedInClause = SQLHelper.ExpandInClause("status_id IN ({0})", statusIds);
                    statusQueryPart = "AND (" + statusParameterizedInClause + ")";
                }
                var sqlFormatted = string.Format(sql, statusQueryPart);

                var dataHelper = DataHelper.GetDataHelperObject();
                // The employee id passes through DataHelper.IntMin2inull before binding, as both
                // ids do in SaveNewEmployeeStatusAssignment.
                var parameters = new IDataParameter[] {
                    DataHelper.GetParameter(
                        "employeeId", DataHelper.IntMin2inull(employeeId))
                };

                // The ExecuteNonQuery result is not used, so the caller is not told how many rows
                // were deleted.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlFormatted, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlFormatted, parameters);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                // Logged and rethrown with the original stack trace.
                Log.TraceCatch("Failure deleting employee status assignments", e);
                throw;
            }
        }

        /// <summary>
        /// Save new employee status assignments
        /// </summary>
        /// <remarks>Passes in parameterized queries</remarks>
        public void SaveNewEmployeeStatusAssignment(EmployeeStatusItem cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // Inserts exactly one employee/status pair. The method does no existence check first,
            // so whether a repeated pair is accepted depends on the table.
            var sql = "INSERT INTO employee_statuses (employee_id, status_id) VALUES (" +
                               DataHelper.GetParameterName("EmployeeId") + ", " +
                               DataHelper.GetParameterName("StatusId") + ")";

            try
            {
                // Both ids pass through DataHelper.IntMin2inull, matching how
                // DeleteEmployeeStatusAssignmentsInList binds employeeId.
                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("EmployeeId", 
                            DataHelper.IntMin2inull(cargo.EmployeeId)),
                        DataHelper.GetParameter("StatusId", 
                            DataHelper.IntMin2inull(cargo.StatusId))
                    };

                var oDataHelper = DataHelper.GetDataHelperObject();

                if (transaction == null)
                {
                    oDataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    oDataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure saving new employee status assignment", e);
                throw;
            }
        }

        /// <summary>
        /// Save new employee status setup
        /// </summary>
        /// <remarks>Passes in parameterized queries</remarks>
        public int SaveNewEmployeeStatusSetup(EmployeeStatusSetup cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // A two-statement batch: the INSERT adds the row, and the SELECT assigns
            // SCOPE_IDENTITY(), the identity value SQL Server generated in this scope, to the Seq
            // parameter, so the new id comes back through that parameter rather than as a result
            // set.
            var sql = "INSERT INTO employee_status_setup (status_name) VALUES (" +
                               DataHelper.GetParameterName("StatusName") + ") " +
                               "SELECT " + DataHelper.GetParameterName("Seq") + " = SCOPE_IDENTITY()";

            try
            {
                // Seq must stay the last entry in this array because the id is read back by last
                // index after execution. It is declared InputOutput, BigInt and size 8 so the
                // batch can write the identity into it.
                var oparameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("StatusName", 
                            DataHelper.Null2EmptyString(cargo.StatusName)),
                        DataHelper.GetParameter("Seq", SupportLibrary.Data.GeneralDbType.BigInt, 8, 
                            ParameterDirection.InputOutput, false, 0, 0, "status_setup_Seq.currval", 
                            DataRowVersion.Current, -1)
                    };

                
                var oDataHelper = DataHelper.GetDataHelperObject();
                var sqlToExecute = sql;
                if (transaction == null)
                {
                    // The scalar return value is not used; the id is taken from the parameter
                    // after the call.
                    oDataHelper.ExecuteScalar(CommandType.Text, sqlToExecute, oparameters);
                }
                else
                {
                    oDataHelper.ExecuteScalar(transaction, CommandType.Text, sqlToExecute, oparameters);
                }

                // Reads the last parameter, Seq, and converts it to int.
                var newEmployeeStatusSetupId = Convert.ToInt32(oparameters[oparameters.Count() - 1].Value);
                // Convert.ToInt32 throws OverflowException if the BigInt identity is above the int
                // range; an identity of 42 makes the method return 42.
                Log.TraceExit(newEmployeeStatusSetupId);
                return newEmployeeStatusSetupId;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure saving new employee status entry", e);
                throw;
            }
        }

        /// <summary>
        /// Update employee status setup
        /// </summary>
        public int UpdateEmployeeStatusSetup(EmployeeStatusSetup cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // Renames the setup row whose status_id matches; with no match nothing changes and the
            // UPDATE raises no error.
            var sql = "UPDATE employee_status_setup SET status_name = " +
                               DataHelper.GetParameterName("StatusName") +
                               " WHERE status_id = " + DataHelper.GetParameterName("StatusId");
            try
            {
                // StatusId is the last entry, and the return value below is read from that slot,
                // so reordering this array changes what the method returns.
                var oparameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("StatusName", 
                            DataHelper.Null2EmptyString(cargo.StatusName)),
                        DataHelper.GetParameter("StatusId", 
                            DataHelper.IntMin2inull(cargo.StatusId))
                    };


                var oDataHelper = DataHelper.GetDataHelperObject();
                if (transaction == null)
                {
                    // ExecuteScalar runs the UPDATE and its result is discarded.
                    oDataHelper.ExecuteScalar(CommandType.Text, sql, oparameters);
                }
                else
                {
                    oDataHelper.ExecuteScalar(transaction, CommandType.Text, sql, oparameters);
                }

                // The returned number is the StatusId value bound as input from cargo.StatusId,
                // not a count of updated rows and not a newly generated id.
                var newEmployeeStatusSetupId = (int)oparameters[oparameters.Count() - 1].Value;
                Log.TraceExit(newEmployeeStatusSetupId);
                return newEmployeeStatusSetupId;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure updating employee status setup", e);
                throw;
            }
        }

        /// <summary>
        /// Delete employee status setup
        /// </summary>
        public void DeleteEmployeeStatusSetupById(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupId, transaction);

            IDataReader dr = null;
            var oDataHelper = DataHelper.GetDataHelperObject();

            // Deletes only the employee_status_setup row; this statement does not touch
            // employee_statuses rows that reference the status.
            var sql = "DELETE FROM employee_status_setup WHERE status_id = " +
                                DataHelper.GetParameterName("setupId");
            try
            {
                var oparameters = new IDataParameter[]
                    {DataHelper.GetParameter("setupId", 
                        DataHelper.IntMin2inull(setupId))};

                // The DELETE is sent through ExecuteReader, and the reader is kept only so the
                // finally block can close it.
                if (transaction == null)
                {
                    dr = oDataHelper.ExecuteReader(CommandType.Text, sql, oparameters);
                }
                else
                {
                    dr = oDataHelper.ExecuteReader(transaction, CommandType.Text, sql, oparameters);
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                // Logged and rethrown with the original stack trace; the finally block still
                // closes the reader.
                Log.TraceCatch("Failure deleting employee status setup by id", e);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }
    }
}
