/*
 * Reads setup data from the setup SQL layer and returns it to callers: AML setups, application,
 * approval, follow-up, absence and result setups, absence, overtime and period code lists, and the
 * extras configuration for an employee. Most internal methods take an optional ITransactionHelper
 * and get a transaction object from DataHelper.GetTransactionObject. Only when the caller passed
 * null does the method abort that object on failure and finalize it in finally; otherwise it
 * leaves both steps to the caller. Public overloads pass null, so each runs its own transaction.
 * HentOppsettTillegg and ListResultatOppsett combine several reads and other services into one
 * result, while ListAvailableCalculationSchemeIds hands its transaction handling to
 * DataHelper.TransactionWrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;


namespace Calmeria.Service
{
    public partial class OppsettService : AbstractService
    {
        /// <summary>
        /// Runs in its own transaction and passes no id filter and no user id, leaving the meaning
        /// of the missing filters to _setupSqlDb.ListAmlSetups.
        /// </summary>
        public List<AMLSetupCargo> ListAllAmlSetups()
        {
            return ListAmlSetups(null, null, null);
        }

        /// <summary>
        /// Same unfiltered listing, but inside the caller's transaction, which this call then
        /// neither aborts nor finalizes.
        /// </summary>
        public List<AMLSetupCargo> ListAllAmlSetups(ITransactionHelper transaction)
        {
            return ListAmlSetups(null, null, transaction);
        }


        /// <summary>
        /// Passes the id list and user id straight to the SQL layer; the returned list is not
        /// changed here.
        /// </summary>
        internal List<AMLSetupCargo> ListAmlSetups(List<int> setupIds, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupIds, userId, transaction);
            // The transaction object is obtained before the try block, so the catch and finally
            // blocks can always reach it. The ownership rule used by every method below follows
            // from the null test: a null transaction means this method owns the object.
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                var amlSetups = _setupSqlDb.ListAmlSetups(setupIds, userId, transactionObject);

                Log.TraceExit(amlSetups);
                return amlSetups;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing aml setups", ex);

                // Abort only an owned transaction; a caller-supplied one may still be used by the
                // caller's later steps, so it is left for the caller to roll back.
                if (transaction == null)
                {
                    transactionObject.Abort();
                }

                // A bare throw rethrows the original exception with its stack trace, so callers
                // see the SQL layer's failure and not a wrapped one.
                throw;
            }
            finally
            {
                // Finally runs after both success and failure, so an owned transaction that failed
                // gets Abort in the catch block and then FinalizeTransaction here, in that order.
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Opens its own transaction by passing null to the internal overload.
        /// </summary>
        public AMLSetupCargo GetDefaultAmlSetup()
        {
            return GetDefaultAmlSetup(null);
        }

        /// <summary>
        /// Returns whatever default setup the SQL layer returns; no fallback is applied here.
        /// </summary>
        internal AMLSetupCargo GetDefaultAmlSetup(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                var amlSetup = _setupSqlDb.GetDefaultAmlSetup(transactionObject);

                Log.TraceExit(amlSetup);
                return amlSetup;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching default aml setup cargo", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Filters the application setups by user id and setup type in the SQL layer.
        /// </summary>
        internal ApplikasjonOppsettListe ListApplikasjonOppsett(string brukerId, ApplicationSetupType type,
                                                                ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            ApplikasjonOppsettListe oppsettListe;

            try
            {
                oppsettListe = _setupSqlDb.ListApplikasjonOppsett(brukerId, type, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved listing av applikasjonsoppsett", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            // Unlike ListAmlSetups, the exit trace comes after the finally block, so it is written
            // only after an owned transaction has been finalized.
            Log.TraceExit(oppsettListe);
            return oppsettListe;
        }

        /// <summary>
        /// Lists approval setups for the given user id, using the same ownership rule for the
        /// transaction.
        /// </summary>
        internal GodkjenningOppsettListe ListGodkjenningOppsett(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            GodkjenningOppsettListe godkjenningOppsettListe;


            try
            {
                godkjenningOppsettListe = _setupSqlDb.ListGodkjenningOppsett(brukerId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved listing av Godkjenningoppsett", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(godkjenningOppsettListe);
            return godkjenningOppsettListe;
        }

        /// <summary>
        /// Lists follow-up setups for the given user id; transaction handling is the same as in the
        /// methods above.
        /// </summary>
        internal OppfolgingOppsettListe ListOppfolgingOppsett(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            OppfolgingOppsettListe oppfolgingOppsettListe;

            try
            {
                oppfolgingOppsettListe = _setupSqlDb.ListOppfolgingOppsett(brukerId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved listing av OppfolgingOppsett", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(oppfolgingOppsettListe);
            return oppfolgingOppsettListe;
        }
        /// <summary>
        /// OBS! Denne metoden skal bare brukes hvis resultatstrukturene allerede er hentet for Ansatt 
        /// eller Arbeidsgiver. Da har du alle verdiene på denne allerede.
        /// </summary>

        public TilleggOppsettEnum GetVariableExtrasDefaultTypeSetting(EmployeePositionCargo position)
        {
            // Passes null, so the company lookup in the internal overload runs in a transaction of
            // its own.
            return GetVariableExtrasDefaultTypeSetting(position, null);
        }
        /// <summary>
        /// Resolves the extras type in two steps: the position's own value first, and the company's
        /// default only when the position defers to it.
        /// </summary>
        internal TilleggOppsettEnum GetVariableExtrasDefaultTypeSetting(EmployeePositionCargo position, ITransactionHelper transaction)
        {
            Log.TraceEntry(position, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            // The position stores the type as a number; the cast lets it be compared with the enum
            // members.
            var primaryType = (TilleggOppsettEnum)position.VariableExtrasDefaultType;

            try
            {
                // BrukDefault on the position means the company's setting applies. For example, a
                // position with BrukDefault in a company whose VariabeltDefault is Produksjon
                // resolves to Produksjon. The company value is not checked again, so a company
                // that also holds BrukDefault returns BrukDefault.
                if (primaryType == TilleggOppsettEnum.BrukDefault)
                {
                    int firmaNr = position.CompanyId;
                    // A new FirmaService is created for each lookup. It gets this method's
                    // transaction object, so the company read joins the same transaction and does
                    // not finalize it itself.
                    FirmaService firm = new FirmaService();
                    var firmaCargo = firm.HentFirma(firmaNr, transactionObject);
                    primaryType = (TilleggOppsettEnum)firmaCargo.VariabeltDefault;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed to get extras default type", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(primaryType);
            return primaryType;
        }

        /// <summary>
        /// Runs in its own transaction; see the internal overload for the lookup.
        /// </summary>
        public LongIdOgStrengListe GetExtrasCostCentersCodes(long positionId, DateTime date)
        {
            return GetExtrasCostCentersCodes(positionId, date, null);
        }

        /// <summary>
        /// Returns the cost centre codes for extras that the SQL layer finds for the given position
        /// id and date.
        /// </summary>
        internal LongIdOgStrengListe GetExtrasCostCentersCodes(long positionId, DateTime date,
                                                               ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            LongIdOgStrengListe kostList;

            try
            {
                kostList = _setupSqlDb.HentKstedTilleggListe(positionId, date, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed to get extras cost center codes", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(kostList);
            return kostList;
        }

        /// <summary>
        /// Builds the full extras setup for an employee on a date: it loads the position, resolves
        /// the extras type, sets three flags from that type, and fetches all three candidate lists
        /// into one cargo.
        /// </summary>
        internal OppsettTilleggCargo HentOppsettTillegg(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, dato, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            OppsettTilleggCargo oppsettTillegg;

            try
            {
                // Nested calls get transactionObject, which is not null, so they skip their own
                // abort and finalize steps and leave both to this method. The whole build
                // therefore commits or fails as one unit.
                EmployeePositionCargo employeePosition = EmployeeService.GetEmployeePositionCargo(ansattNr, transactionObject);
                // The position's setup id selects which variables list is read further down.
                int setupId = employeePosition.SetupId;
                // Delegates to GetVariableExtrasDefaultTypeSetting, so a position with BrukDefault
                // picks up the company default before the flags are chosen.
                int variableExtrasSetupType = (int)GetVariableExtrasDefaultTypeSetting(employeePosition, transactionObject);

                bool erVariabler;
                bool erJobber;
                bool erKostnadssted;

                // Each setup type switches on a fixed mix of the three flags:
                // KostnadsstedOgMonstring gives cost centre and variables, Produksjon gives jobs
                // only, JobbOgMonstring gives jobs and variables, Monstring gives variables only,
                // Kosnadssted gives cost centre only.
                if (variableExtrasSetupType == TilleggOppsettEnum.KostnadsstedOgMonstring.GetHashCode())
                {
                    erKostnadssted = true;
                    erVariabler = true;
                    erJobber = false;
                }
                else if (variableExtrasSetupType == TilleggOppsettEnum.Produksjon.GetHashCode())
                {
                    erKostnadssted = false;
                    erVariabler = false;
                    erJobber = true;
                }
                else if (variableExtrasSetupType == TilleggOppsettEnum.JobbOgMonstring.GetHashCode())
                {
                    erKostnadssted = false;
                    erVariabler = true;
                    erJobber = true;
                }
                else if (variableExtrasSetupType == TilleggOppsettEnum.Monstring.GetHashCode())
                {
                    erKostnadssted = false;
                    erVariabler = true;
                    erJobber = false;
                }
                else if (variableExtrasSetupType == TilleggOppsettEnum.Kosnadssted.GetHashCode())
                {
                    erKostnadssted = true;
                    erVariabler = false;
                    erJobber = false;
                }
                else
                {
                    // Any type not matched above, including BrukDefault when the company also
                    // holds it, switches off all three kinds of extras.
                    erKostnadssted = false;
                    erVariabler = false;
                    erJobber = false;
                }

                // All three lists are fetched whatever the flags say; the flags travel with them
                // in the cargo. Only the date part of dato is used, and ansattNr is passed in as
                // the position id.
                LongIdOgStrengListe kostnadsstedListe = GetExtrasCostCentersCodes(ansattNr, dato.Date, transactionObject);

                // The variables list depends only on the setup id, not on the date.
                StringIdOgStringListe variableListe = _setupSqlDb.HentVariableTilleggListe(setupId, transactionObject);

                // The job list takes the whole position cargo together with the date with its time
                // removed.
                LongIdOgStrengListe jobbListe = _setupSqlDb.HentJobbTilleggListe(employeePosition, dato.Date, transactionObject);

                // The list arguments come in the order cost centres, jobs, variables, but the
                // flags come in the order variables, cost centre, jobs, followed by the resolved
                // type as an int. Swapping them would mix up which extras are shown.
                oppsettTillegg = new OppsettTilleggCargo(kostnadsstedListe, jobbListe, variableListe, erVariabler,
                                                         erKostnadssted, erJobber, variableExtrasSetupType);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av tillegg oppsett", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(oppsettTillegg);
            return oppsettTillegg;
        }

        /// <summary>
        /// Runs in its own transaction; only this public overload can reach the private method.
        /// </summary>
        public LongIdOgStrengListe HentPfeltOppsettForrigeJobb(long ansattNr, DateTime dato)
        {
            return HentPfeltOppsettForrigeJobb(ansattNr, dato, null);
        }

        /// <summary>
        /// Returns the employee's active jobs, or, when there are none, the result of the last-job
        /// lookup for the given date.
        /// </summary>
        private LongIdOgStrengListe HentPfeltOppsettForrigeJobb(long ansattNr, DateTime dato,
                                                                ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, dato, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            LongIdOgStrengListe jobbListe;

            try
            {
                // A new JobbService gets this method's transaction object, so both job queries run
                // in the same transaction.
                JobbService jobService = new JobbService();
                jobbListe = jobService.HentJobbListeKunAktive(ansattNr, transactionObject);

                // The fallback runs only when the active list is empty, so an employee with at
                // least one active job never triggers the date-based lookup.
                if (jobbListe.Count == 0)
                    jobbListe = jobService.GetAnsattDatoSisteJobb(ansattNr, dato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed to retrieve job list", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(jobbListe);
            return jobbListe;
        }

        /// <summary>
        /// Returns the absence code list for a setup. The flag chooses one of two SQL queries, and
        /// the five nullable visibility filters are passed unchanged to whichever query runs.
        /// </summary>
        internal IdOgStrengListe HentFravaersKodeListe(int oppsettId, bool medFraIMorgenKoder,
                                                       ITransactionHelper transaction, int? visibleInRegistration, int? visibleInMaintenance,
                                                       int? visibleInAbsence, int? visibleInSickleave, int? visibleInAbsenceOverlaps)
        {
            Log.TraceEntry(oppsettId, medFraIMorgenKoder, transaction, visibleInRegistration, visibleInMaintenance,
                           visibleInAbsence, visibleInSickleave, visibleInAbsenceOverlaps);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            IdOgStrengListe fraIMorgenListe;

            try
            {
                // The variable holds the result of either branch, including the query without the
                // fraIMorgen codes when medFraIMorgenKoder is false.
                fraIMorgenListe = medFraIMorgenKoder
                                      ? _setupSqlDb.HentFravaersKodeListe(oppsettId, transactionObject, visibleInRegistration,
                                                                          visibleInMaintenance, visibleInAbsence,
                                                                          visibleInSickleave, visibleInAbsenceOverlaps)
                                      : _setupSqlDb.HentFravaersKodeListeUtenFraIMorgenKoder(oppsettId, transactionObject,
                                                                                             visibleInRegistration,
                                                                                             visibleInMaintenance, visibleInAbsence,
                                                                                             visibleInSickleave,
                                                                                             visibleInAbsenceOverlaps);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av fraværskodelisten", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(fraIMorgenListe);
            return fraIMorgenListe;
        }


        /// <summary>
        /// Returns the OT code list for a setup id as read by the SQL layer.
        /// </summary>
        internal IdOgStrengListe HentOTKodeListe(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            IdOgStrengListe otKodeList;

            try
            {
                otKodeList = _setupSqlDb.HentOTKodeListe(oppsettId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av otkodelisten", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(otKodeList);
            return otKodeList;
        }

        /// <summary>
        /// Returns the overtime code cargos for a setup; the catch message includes the setup id so
        /// a failure can be traced to it.
        /// </summary>
        internal List<OvertidsKodeCargo> ListOvertimeCodes(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupId, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            List<OvertidsKodeCargo> overtimeCodeList;

            try
            {
                overtimeCodeList = _setupSqlDb.ListOvertimeCodes(setupId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed to fetch overtime cargos for setup id: " + setupId, ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(overtimeCodeList);
            return overtimeCodeList;
        }

        /// <summary>
        /// Finds the wage group in force for the position on the date, then returns that group's
        /// period list. ansattNr is passed to the assignment service as the position number.
        /// </summary>
        internal IdOgStrengListe HentPeriodeListe(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, dato, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            IdOgStrengListe lonnsPeriodeListe;

            try
            {
                // A new service is created per call and given this method's transaction object, so
                // both reads run in the same transaction.
                AnsattTilordningService ansattTilordningService = new AnsattTilordningService();
                int wageGroupId = ansattTilordningService.GetWageGroupIdForPositionOnDate(ansattNr, dato, transactionObject);
                lonnsPeriodeListe = _setupSqlDb.HentPeriodeListe(wageGroupId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av periodelisten", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(lonnsPeriodeListe);
            return lonnsPeriodeListe;
        }

        /// <summary>
        /// Loads the result setup rows and fills each row's display mode from the category list. It
        /// can also copy totals settings from a second setup; int.MinValue, the default, means
        /// there is no second setup.
        /// </summary>
        internal ResultatOppsettListe ListResultatOppsett(int oppsettId, ITransactionHelper transaction, int oppsettIdToSetTotalsFrom = int.MinValue)
        {
            Log.TraceEntry(oppsettId, transaction, oppsettIdToSetTotalsFrom);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            ResultatOppsettListe oppsettListe;

            try
            {
                oppsettListe = _setupSqlDb.ListResultatOppsett(oppsettId, transactionObject);

                // Categories of every type are loaded once here, and each result row is then
                // looked up in this single list.
                KategoriListe kat = _commonDataService.ListKategorier(KategoriTypeEnum.Alle, transactionObject);
                // Each result row's display mode is looked up by its category number in the full
                // category list, so a row whose category is missing there makes the indexer fail
                // and the whole listing throws.
                foreach (KeyValuePair<int, ResultatOppsettCargo> entry in oppsettListe)
                {
                    ResultatOppsettCargo resultatOppsett = entry.Value;
                    resultatOppsett.VisningsModus = kat[resultatOppsett.KategoriNr].KategoriDager;
                }

                // Copying is skipped when no second setup is given or when it is the same setup,
                // since copying a setup onto itself would change nothing.
                if (oppsettIdToSetTotalsFrom != int.MinValue && oppsettIdToSetTotalsFrom != oppsettId)
                { 
                    // The rows of the second setup are read raw. Their display modes are not
                    // filled in, because only SumType and the secondary limit are used from them.
                    foreach (ResultatOppsettCargo secSetup in _setupSqlDb.ListResultatOppsett(oppsettIdToSetTotalsFrom, transactionObject).Values)
                    {
                        // A row qualifies only if its category also exists in the main setup, its
                        // SumType is Sum and its secondary limit is above zero. For example, a
                        // second-setup row for category 12 with Sum and limit 40 sets the main row
                        // for category 12 to Sum with limit 40. A row with limit 0 leaves the main
                        // row unchanged.
                        if (oppsettListe.Values.Any(x => x.KategoriNr == secSetup.KategoriNr) && secSetup.SumType == (int)SumTypeEnum.Sum &&
                            secSetup.LimitForTotalsOfClassSecondary > 0)
                        {
                            // First updates only the first main row with that category, so if
                            // several rows share a category, the others keep their own totals
                            // settings.
                            oppsettListe.Values.First(x => x.KategoriNr == secSetup.KategoriNr).SumType = secSetup.SumType;
                            oppsettListe.Values.First(x => x.KategoriNr == secSetup.KategoriNr).LimitForTotalsOfClassSecondary = secSetup.LimitForTotalsOfClassSecondary;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av  resultat oppsett listen", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(oppsettListe);
            return oppsettListe;
        }

        /// <summary>
        /// Runs in its own transaction and filters the absence setups by the given user id.
        /// </summary>
        public FravaerOppsettListe ListFravaerOppsett(string brukerId)
        {
            return ListFravaerOppsett(brukerId, null);
        }

        /// <summary>
        /// Passes null as the user id, leaving its meaning to the SQL layer.
        /// </summary>
        public FravaerOppsettListe ListFravaerOppsett()
        {
            return ListFravaerOppsett(null, null);
        }

        /// <summary>
        /// Returns the absence setup list from the SQL layer for the given user id.
        /// </summary>
        internal FravaerOppsettListe ListFravaerOppsett(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            FravaerOppsettListe fravaerOppsettListe;

            try
            {
                fravaerOppsettListe = _setupSqlDb.ListFravaerOppsett(brukerId, transactionObject);
            }
            catch (Exception ex)
            {
                // Here the owned transaction is aborted before the failure is traced, and the
                // trace carries no message text of its own.
                if (transaction == null)
                {
                    transactionObject.Abort();
                }

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(fravaerOppsettListe);
            return fravaerOppsettListe;
        }

        /// <summary>
        /// Passes null for both the user id and the transaction.
        /// </summary>
        public ResultatRapportOppsettListe ListResultatRapportOppsett()
        {
            return ListResultatRapportOppsett(null, null);
        }

        /// <summary>
        /// Runs in its own transaction and filters the result report setups by the given user id.
        /// </summary>
        public ResultatRapportOppsettListe ListResultatRapportOppsett(string brukerId)
        {
            return ListResultatRapportOppsett(brukerId, null);
        }

        /// <summary>
        /// Returns the result report setup list from the SQL layer, using the same transaction
        /// ownership rule as the other methods.
        /// </summary>
        internal ResultatRapportOppsettListe ListResultatRapportOppsett(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            ResultatRapportOppsettListe resultatOppsettListe;

            try
            {
                resultatOppsettListe = _setupSqlDb.ListResultatRapportOppsett(brukerId, transactionObject);
            }
            catch (Exception ex)
            {
                if (transaction == null)
                {
                    transactionObject.Abort();
                }

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(resultatOppsettListe);
            return resultatOppsettListe;
        }

        /// <summary>
        /// Passes the setup id and the category type number straight to the SQL layer and returns
        /// the selected absence categories unchanged.
        /// </summary>
        internal FravaerOppsettKategorierListe ListSelectedAbsenceCategories(int oppsettId, int kategoriType, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, kategoriType, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            FravaerOppsettKategorierListe fravaerOppsettKategorierList;

            try
            {
                fravaerOppsettKategorierList = _setupSqlDb.ListSelectedAbsenceCategories(oppsettId, kategoriType, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Fraværsoppsettkategorier listen", ex);

                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(fravaerOppsettKategorierList);
            return fravaerOppsettKategorierList;
        }

        /// <summary>
        /// Runs in its own transaction, even for setup types that cause no database read.
        /// </summary>
        public SetupCategorySelectionCargoList ListValgteResultatRapportKategorier(int oppsettId, int kolonneNr,
                                                                                   oppsettCargoTypeEnum setupType)
        {
            return ListValgteResultatRapportKategorier(oppsettId, kolonneNr, setupType, null);
        }

        /// <summary>
        /// Picks the category query by setup type; the column number is used by both queries.
        /// </summary>
        internal SetupCategorySelectionCargoList ListValgteResultatRapportKategorier(int oppsettId, int kolonneNr, oppsettCargoTypeEnum setupType,
                                                                      ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, kolonneNr, setupType, transaction);
            // The null start value is always replaced, because every branch of the switch assigns
            // the list.
            SetupCategorySelectionCargoList rapportOppsettKategoriListe = null;
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                switch (setupType)
                {
                    case oppsettCargoTypeEnum.ResultatRapport:
                        rapportOppsettKategoriListe = _setupSqlDb.ListSelectedResultReportCategories(oppsettId, kolonneNr, transactionObject);
                        break;

                    case oppsettCargoTypeEnum.AbsencePercentReport: // Absence percent report setup
                        rapportOppsettKategoriListe = _setupSqlDb.ListAbsencePercentRepCategories(oppsettId, kolonneNr, transactionObject);
                        break;
                    // Any other setup type returns an empty list without a query, although a
                    // transaction object is still obtained and, when owned, finalized.
                    default:
                        rapportOppsettKategoriListe = new SetupCategorySelectionCargoList();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av RapportOppsettKategorier", ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(rapportOppsettKategoriListe);
            return rapportOppsettKategoriListe;
        }

        /// <summary>
        /// Lists the registration types for a given setup.
        /// </summary>
        /// <param name="setupId">Setup id.</param>
        /// <param name="transaction">Transaction helper.</param>
        /// <returns>A list of registration type cargos.</returns>
        internal StringIdOgStringListe ListRegistrationTypesForSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupId, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The SQL layer returns only the registration codes; names are added from the
                // common registration map below.
                List<string> registrations = _setupSqlDb.ListRegistrationTypesForSetup(setupId, transactionObject);
                StringIdOgStringListe stringIdList = new StringIdOgStringListe();

                // The map is requested with null as its argument, not with this method's
                // transaction object.
                var existingTypes = _commonDataService.GetRegistrationsMap(null);

                // The codes keep the order the SQL layer returned. A code that is missing from the
                // map is added with an empty string as its name and does not cause an error.
                registrations.ForEach(x => stringIdList.Add(x, existingTypes.ContainsKey(x) ? existingTypes[x] : ""));

                // The exit trace is written inside the try block, before the finally block
                // finalizes an owned transaction.
                Log.TraceExit(stringIdList);
                return stringIdList;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
        }
        /// <summary>
        /// Passes null as the transaction to the internal overload.
        /// </summary>
        public List<int> ListAvailableCalculationSchemeIds(int setupId)
        {
            return ListAvailableCalculationSchemeIds(setupId, null);
        }
        internal List<int> ListAvailableCalculationSchemeIds(int setupId, ITransactionHelper transaction)
        {
            // Hands the caller's transaction and a lambda to DataHelper.TransactionWrapper; the
            // lambda passes the transaction it receives, t, on to the SQL layer.
            return DataHelper.TransactionWrapper(transaction,
                t => _setupSqlDb.ListAvailableCalculationSchemeIds(setupId, t));
        }
    }
}
