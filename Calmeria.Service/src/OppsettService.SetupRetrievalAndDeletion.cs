/*
 * Loads, deletes and saves setups (oppsett) of several kinds, plus a few related lookups.
 * HentOppsett and SlettOppsett choose the work by oppsettCargoTypeEnum and pass it to the
 * _setupSqlDb data layer or to helpers in this class. Deletion checks usage first, through
 * ErOppsettIBruk or ValidateAmlSetupIsNotInUse, and then removes rows keyed by the setup id before
 * the setup row itself. Methods that take an ITransactionHelper share one pattern: when the
 * argument is null they own the transaction they get from DataHelper, so they abort it on failure
 * and finalize it in finally. The public overloads pass null, so they run in a transaction of
 * their own.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.Exceptions;
using Calmeria.Cargo;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.ShiftPlan;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.AML;

namespace Calmeria.Service
{
    public partial class OppsettService : AbstractService
    {
        /// <summary>
        /// Henter et angitt oppsett
        /// </summary>
        internal object HentOppsett(oppsettCargoTypeEnum oppsettType, int oppsettId, ITransactionHelper transaction)
        {
            // Returns the setup as object, so the caller must cast it to the cargo type that
            // matches the enum value it passed. When a caller supplies a transaction, every read
            // runs inside it and this method neither aborts nor finalizes it.
            Log.TraceEntry(oppsettType, oppsettId, transaction);
            object returnValue;

            // Ownership is decided from the argument and not from t: only when transaction is null
            // do the catch and finally blocks below abort or finalize t. A transaction supplied by
            // a caller is left for that caller to finish.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                switch (oppsettType)
                {
                    case oppsettCargoTypeEnum.Application:
                        returnValue = GetApplicationSetupWithRelationsCargo(oppsettId, t);
                        break;
                    case oppsettCargoTypeEnum.Godkjenning:
                        returnValue = _setupSqlDb.HentGodkjenningOppsettData(oppsettId, t);
                        break;
                    case oppsettCargoTypeEnum.Oppfolging:
                        returnValue = _setupSqlDb.HentOppfolgingOppsettData(oppsettId, t);
                        break;
                    case oppsettCargoTypeEnum.Prosjekt:
                        // A missing project setup becomes CouldNotFindSetupException, which the
                        // catch below logs and rethrows like any other failure.
                        ProsjektOppsettCargo setupCargo = GetProjectSetupById(oppsettId, t);
                        if (setupCargo == null)
                        {
                            throw new CouldNotFindSetupException();
                        }
                        // Selected categories are loaded only when KanAngiTimeType is set.
                        // Otherwise SelectedCategories keeps whatever GetProjectSetupById
                        // returned.
                        if (setupCargo.KanAngiTimeType)
                        {
                            List<SelectedCategoryForSetup> selectedCategoryList = _setupSqlDb.GetListOfSelectedCategoriesFoSetup(oppsettId, t);
                            setupCargo.SelectedCategories = new SelectedCategoryAbstractList(selectedCategoryList);
                        }
                        returnValue = setupCargo;
                        break;
                    case oppsettCargoTypeEnum.AML:
                        returnValue = GetAmlSetupById(oppsettId, t);
                        break;
                    case oppsettCargoTypeEnum.Fravaer:
                        returnValue = _setupSqlDb.HentFravaerOppsettData(oppsettId, t);
                        break;
                    case oppsettCargoTypeEnum.ResultatRapport:
                        returnValue = _setupSqlDb.HentResultatRapportOppsettData(oppsettId, t);
                        break;
                    case oppsettCargoTypeEnum.ApplicationSettingsWithRelations:
                        returnValue = _setupSqlDb.HentApplikasjonOppsettData(oppsettId, t);
                        break;
                    case oppsettCargoTypeEnum.AbsencePercentReport:
                        returnValue = _setupSqlDb.GetAbsencePercentReportSetupData(oppsettId, t);
                        break;
                    default:
                        // Enum values without a case end here. The exception goes through the same
                        // catch, so an owned transaction is aborted before it propagates.
                        throw new NotImplementedException("Angitt type oppsett fantes ikke");
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av oppsett. OppsettType = " + oppsettType.ToString(), e);
                if (transaction == null)
                {
                    t.Abort();
                }
                // The bare throw rethrows the original exception with its stack trace, after
                // logging and any abort.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Sletter et angitt oppsett
        /// </summary>
        internal void SlettOppsett(oppsettCargoTypeEnum oppsettType, int oppsettId, ITransactionHelper transaction)
        {
            // Application, approval, follow-up and project setups get a usage check first and
            // throw CouldNotDeleteDataException while still referenced. AML setups are checked
            // inside DeleteAmlSetup. Absence, result-report and absence-percent setups are deleted
            // here without any usage check. Every step uses t, so a failure part way through
            // reaches the catch, which aborts t when this method owns it.
            Log.TraceEntry(oppsettType, oppsettId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                switch (oppsettType)
                {
                    case oppsettCargoTypeEnum.ApplicationSettingsWithRelations:
                        // For this type ErOppsettIBruk counts employees and then users that
                        // reference the id. Any nonzero count stops the delete before any row is
                        // touched.
                        if (ErOppsettIBruk(oppsettCargoTypeEnum.ApplicationSettingsWithRelations, oppsettId, t) == true)
                        {
                            throw new CouldNotDeleteDataException("Klarte ikke slette ApplikasjonOppsett fordi det er i bruk. OppsettId = " + oppsettId.ToString());
                        }

                        // The full setup is read before anything is deleted so the audit call at
                        // the end can record the removed state. It is passed as the old value,
                        // with null as the new one.
                        ApplikasjonOppsettMedRelasjonerCargo applicationSetupCargo = GetApplicationSetupWithRelationsCargo(oppsettId, t);

                        // Each table keyed by the setup id is cleared before
                        // SlettApplikasjonOppsett removes the setup row itself. New dependent
                        // deletions belong above that call.
                        _setupSqlDb.SlettFravaersKodeOppsett(oppsettId, t);
                        _setupSqlDb.SlettOTKodeOppsett(oppsettId, t);
                        _setupSqlDb.SlettStemplingTypeOppsett(oppsettId, t);
                        _setupSqlDb.SlettTilleggOppsett(oppsettId, t);
                        _setupSqlDb.SlettMenyOppsett(oppsettId, t);
                        _setupSqlDb.SlettResultatOppsett(oppsettId, t);
                        _setupSqlDb.DeleteAvailableCalculationSchemes(oppsettId, t);
                        _setupSqlDb.DeleteApplicationSetupNotificationsForSetup(oppsettId, t);
                        _setupSqlDb.SlettApplikasjonOppsett(oppsettId, t);
                        SaveApplicationSettingsWithRelationsAuditLogChanges(applicationSetupCargo, null, applicationSetupCargo.ApplikasjonOppsettCargoUtenRelasjoner.IsManagerSetup, transaction);
                        break;
                    case oppsettCargoTypeEnum.Application:
                        if (ErOppsettIBruk(oppsettCargoTypeEnum.Application, oppsettId, t) == true)
                        {
                            throw new CouldNotDeleteDataException("Klarte ikke slette ApplikasjonOppsett fordi det er i bruk. OppsettId = " + oppsettId.ToString());
                        }

                        // Runs the same steps as the ApplicationSettingsWithRelations case. A
                        // change made to one case leaves the two out of step unless it is made in
                        // both.
                        ApplikasjonOppsettMedRelasjonerCargo applicationSetupWithRelations = GetApplicationSetupWithRelationsCargo(oppsettId, t);

                        _setupSqlDb.SlettFravaersKodeOppsett(oppsettId, t);
                        _setupSqlDb.SlettOTKodeOppsett(oppsettId, t);
                        _setupSqlDb.SlettStemplingTypeOppsett(oppsettId, t);
                        _setupSqlDb.SlettTilleggOppsett(oppsettId, t);
                        _setupSqlDb.SlettMenyOppsett(oppsettId, t);
                        _setupSqlDb.SlettResultatOppsett(oppsettId, t);
                        _setupSqlDb.DeleteAvailableCalculationSchemes(oppsettId, t);
                        _setupSqlDb.DeleteApplicationSetupNotificationsForSetup(oppsettId, t);
                        _setupSqlDb.SlettApplikasjonOppsett(oppsettId, t);
                        SaveApplicationSettingsWithRelationsAuditLogChanges(applicationSetupWithRelations, null, applicationSetupWithRelations.ApplikasjonOppsettCargoUtenRelasjoner.IsManagerSetup, transaction);

                        break;
                    case oppsettCargoTypeEnum.Godkjenning:
                        if (ErOppsettIBruk(oppsettCargoTypeEnum.Godkjenning, oppsettId, t) == true)
                        {
                            throw new CouldNotDeleteDataException("Klarte ikke slette GodkjenningOppsett fordi det er i bruk. OppsettId = " + oppsettId.ToString());
                        }
                        // The category rows for the setup go before the setup row. The follow-up
                        // case below uses the same order with its notification rows.
                        _setupSqlDb.SlettKategoriOppsett(oppsettId, t);
                        _setupSqlDb.SlettGodkjenningOppsett(oppsettId, t);

                        break;
                    case oppsettCargoTypeEnum.Oppfolging:
                        if (ErOppsettIBruk(oppsettCargoTypeEnum.Oppfolging, oppsettId, t) == true)
                        {
                            throw new CouldNotDeleteDataException("Klarte ikke slette OppfølgingOppsett fordi det er i bruk. OppsettId = " + oppsettId.ToString());
                        }
                        _setupSqlDb.SlettKategoriVarsling(oppsettId, t);
                        _setupSqlDb.SlettOppfolgingOppsett(oppsettId, t);

                        break;
                    case oppsettCargoTypeEnum.Prosjekt:
                        if (ErOppsettIBruk(oppsettCargoTypeEnum.Prosjekt, oppsettId, t) == true)
                        {
                            throw new CouldNotDeleteDataException("Klarte ikke slette prosjektoppsett fordi det er i bruk. OppsettId = " + oppsettId.ToString());
                        }
                        _setupSqlDb.DeleteSelectedCategoriesForSetup(oppsettId, t);
                        _setupSqlDb.SlettProsjektOppsett(oppsettId, t);

                        break;
                    case oppsettCargoTypeEnum.AML:
                        // AML deletion goes through DeleteAmlSetup on the shared transaction, so
                        // its checks for shift plan, employee and calendar use run here.
                        // ErOppsettIBruk has no AML case.
                        DeleteAmlSetup(oppsettId, t);

                        break;
                    case oppsettCargoTypeEnum.Fravaer:
                        // Clears both selected-category groups that LagreFravaerOppsett writes, 1
                        // and 2, before the absence setup row is deleted.
                        _setupSqlDb.SlettValgteFravaerOppsettKategorier(oppsettId, 1, t);
                        _setupSqlDb.SlettValgteFravaerOppsettKategorier(oppsettId, 2, t);
                        _setupSqlDb.SlettFravaerOppsett(oppsettId, t);

                        break;
                    case oppsettCargoTypeEnum.ResultatRapport:
                        _setupSqlDb.DeleteAllResultReportSelectedCategories(oppsettId, t);
                        _setupSqlDb.DeleteAllResultReportHeaderAndCalculationMethod(oppsettId, t);
                        _setupSqlDb.SlettResultatRapportOppsett(oppsettId, t);

                        break;
                    case oppsettCargoTypeEnum.AbsencePercentReport:
                        // Category groups 1 through 5 are cleared with one call each.
                        // DeleteAbsenceReportSetup then removes the setup row.
                        _setupSqlDb.DeleteAbsencePercentReportSetupCategories(oppsettId, 1, t);
                        _setupSqlDb.DeleteAbsencePercentReportSetupCategories(oppsettId, 2, t);
                        _setupSqlDb.DeleteAbsencePercentReportSetupCategories(oppsettId, 3, t);
                        _setupSqlDb.DeleteAbsencePercentReportSetupCategories(oppsettId, 4, t);
                        _setupSqlDb.DeleteAbsencePercentReportSetupCategories(oppsettId, 5, t);
                        _setupSqlDb.DeleteAbsenceReportSetup(oppsettId, t);
                        break;
                    default:
                        throw new NotImplementedException("Angitt type oppsett fantes ikke");
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved sletting av oppsett. OppsettType = " + oppsettType.ToString(), e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public void DeleteAmlSetup(int setupId)
        {
            // Passes null, so validation and deletion run in a transaction that the internal
            // overload opens and closes.
            DeleteAmlSetup(setupId, null);
        }
        internal void DeleteAmlSetup(int setupId, ITransactionHelper transaction)
        {
            // Validation comes first. A setup still referenced by a shift plan, an employee or a
            // calendar raises CouldNotDeleteDataException before the data-layer delete is reached.
            // The catch then aborts an owned transaction.
            Log.TraceEntry(setupId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                ValidateAmlSetupIsNotInUse(setupId, t);
                _setupSqlDb.DeleteAmlSetup(setupId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting aml setup", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        private void ValidateAmlSetupIsNotInUse(int setupId, ITransactionHelper t)
        {
            // The checks run in the order shift plan, employees, calendars and stop at the first
            // hit. When several apply, the message names only the first one. Each message comes
            // from the WinTid resources.
            if (_shiftPlanService.GetShiftPlanByAmlSetup(setupId, t) != null)
            {
                throw new CouldNotDeleteDataException(Resources.WinTid.WinTid_Generell_CantDeleteInUseSetupByShiftPlan);
            }
            if(_setupSqlDb.IsAmlSetupInUseByEmployees(setupId, t))
            {
                throw new CouldNotDeleteDataException(Resources.WinTid.CantDeleteAmlSetupInUseByEmployees);
            }
            if (_setupSqlDb.IsAmlSetupInUseByCalendars(setupId, t))
            {
                throw new CouldNotDeleteDataException(Resources.WinTid.CantDeleteAmlSetupInUseInCalendars);
            }
        }

        #region Prosjektoppsett

        /// <summary> Lister ut prosjektoppsett for aktuell ansatt </summary>
        internal ProsjektOppsettListe ListProsjektOppsett(string ansattId, ITransactionHelper transaction)
        {
            // Returns the data layer's project setup list for the given employee id string,
            // unchanged, under the same transaction ownership rules as the other methods here.
            Log.TraceEntry(ansattId, transaction);
            ProsjektOppsettListe setups;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                setups = _setupSqlDb.ListProsjektOppsett(ansattId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved listing av prosjektoppsett", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(setups);
            return setups;
        }

        #endregion

        #region Selection of extra diets and extra varlables. 



        public StringIdOgStringListe GetVariableAdditionalList(int setupId)
        {
            // Passes null, so the work runs in a transaction owned by the internal overload.
            return GetVariableAdditionalList(setupId, null);
        }

        internal StringIdOgStringListe GetVariableAdditionalList(int setupId, ITransactionHelper transaction)
        {
            // A thin wrapper over HentVariableTilleggListe. Here the owned transaction is aborted
            // before the failure is logged, the reverse of HentOppsett. The same exception is
            // rethrown either way.
            Log.TraceEntry(setupId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            StringIdOgStringListe varialbesAdditionalList;
            try
            {
                varialbesAdditionalList = _setupSqlDb.HentVariableTilleggListe(setupId, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(varialbesAdditionalList);
            return varialbesAdditionalList;
        }

        public Dictionary<string, DelerCargo> MapVariableExtras(int setupId)
        {
            // Passes null, so the internal overload owns the transaction.
            return MapVariableExtras(setupId, null);
        }

        internal Dictionary<string, DelerCargo> MapVariableExtras(int setupId, ITransactionHelper transaction)
        {
            // Returns the data layer's DelerCargo dictionary, keyed by string, for the setup
            // without any further processing. Failures are handled the same way as in
            // GetVariableAdditionalList.
            Log.TraceEntry(setupId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            Dictionary<string, DelerCargo> variableExtrasList;
            try
            {
                variableExtrasList = _setupSqlDb.MapVariableExtras(setupId, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(variableExtrasList);
            return variableExtrasList;
        }

        #endregion

        #region Sjukt barn hours calculation part

        public IdOgStrengListe GetAbsenceCodesFilterBySickChildTotal(int employeeId, int setupId, bool morningCodes, int year, int? visibleInRegistration = null, int? visibleInMaintenance = null, int? visibleInAbsence = null, int? visibleInSickleave = null, int? visibleInAbsenceOverlaps = null, bool filterSickChild = true, bool alwaysFilter = false)
        {
            // Passes null in the transaction position, which sits right after year in the internal
            // overload. The optional visibility and filter arguments are passed through by
            // position.
            return GetAbsenceCodesFilterBySickChildTotal(employeeId, setupId, morningCodes, year, null, visibleInRegistration, visibleInMaintenance, visibleInAbsence, visibleInSickleave, visibleInAbsenceOverlaps, filterSickChild, alwaysFilter);
        }

        internal IdOgStrengListe GetAbsenceCodesFilterBySickChildTotal(int employeeId, int setupId, bool morningCodes, int year, ITransactionHelper transaction, int? visibleInRegistration = null, int? visibleInMaintenance = null, int? visibleInAbsence = null, int? visibleInSickleave = null, int? visibleInAbsenceOverlaps = null, bool filterSickChild = true, bool alwaysFilter = false)
        {
            // Loads the absence codes for the setup and may remove the two sick-child codes whose
            // ids are stored as the system values barn_syk_kode and bpass_syk_kode. alwaysFilter
            // forces the removal. Otherwise the employee's sick-child total decides, read from
            // employee history for past years and from the employee record in every other case.
            // year is used only to choose that source.
            Log.TraceEntry(employeeId, setupId, visibleInRegistration, visibleInMaintenance, visibleInAbsence, visibleInSickleave, visibleInAbsenceOverlaps, filterSickChild, alwaysFilter, transaction);

            IdOgStrengListe returnValue;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            // Created outside the try and used only for the history lookup of a past year.
            var empHisServ = new EmployeeHistoryService();
            try
            {
                // The five visibility arguments go unchanged to HentFravaersKodeListe. null leaves
                // that visibility filter unset there.
                returnValue = HentFravaersKodeListe(setupId, morningCodes, t, visibleInRegistration, visibleInMaintenance, visibleInAbsence, visibleInSickleave, visibleInAbsenceOverlaps);

                // With alwaysFilter true the whole employee lookup is skipped and both codes are
                // removed, whatever employeeId or filterSickChild hold.
                var filter = alwaysFilter;
                if (!alwaysFilter)
                {
                    // With filterSickChild false or employeeId equal to int.MinValue, the full
                    // list is returned at once. The finally block still finalizes an owned
                    // transaction, but TraceExit below is not reached.
                    if (! filterSickChild || employeeId == int.MinValue)
                    {
                        return returnValue;
                    }

                    EmployeeHistoryCargo empHistory = null;

                    // First check for sickChildCountedInHours on employeeHistory if selected year is less then current year. 
                    if (year < DateTime.Today.Year)
                    {
                        // For a past year the history row decides. A row with SickChildTotal 0
                        // gives filter true and the codes are removed. A row with 3 gives false
                        // and they stay.
                        empHistory = empHisServ.GetEmployeeHistory(employeeId, year, t);
                        filter = (empHistory != null) && empHistory.SickChildTotal <= 0;
                    }

                    // Second we check sickChildCountedInHours on employee because employeeHistory has no record.
                    if (empHistory == null)
                    {
                        // Reached whenever no history row was read: for the current or a later
                        // year, or for a past year with no history record. The employee's present
                        // values then decide, replacing the false set when the history read found
                        // nothing.
                        EmployeeCargo empcargo = EmployeeService.GetEmployee(employeeId, t, false);
                        // Codes are hidden only in the Calculated mode with a total of zero or
                        // less. In the other modes the codes stay visible.
                        filter = (empcargo.SickChildCountedInHours == SickChildCountedInHoursEnum.Calculated && empcargo.SickChildTotal <= 0);
                    }
                }

                if (filter)
                {
                    // Each code is read as a system value and parsed as an int. A null value skips
                    // that code. A value that is not a number makes Int32.Parse throw, which the
                    // catch logs and rethrows after aborting an owned transaction.
                    String sickChildAbsenceCode = _commonDataService.HentWTSystemVerdi(wtSystemNokkelEnum.barn_syk_kode, t);
                    String sickChildOverLappingAbsenceCode = _commonDataService.HentWTSystemVerdi(wtSystemNokkelEnum.bpass_syk_kode, t);
                    if (sickChildAbsenceCode != null)
                    {
                        returnValue.Remove(Int32.Parse(sickChildAbsenceCode));
                    }
                    if (sickChildOverLappingAbsenceCode != null)
                    {
                        returnValue.Remove(Int32.Parse(sickChildOverLappingAbsenceCode));
                    }
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        #endregion

        /// <summary>
        /// Henter oppsett for applikasjon
        /// </summary>
        public ApplikasjonOppsettCargo HentApplikasjonOppsettData(int oppsettId)
        {
            // Passes null, so the read runs in a transaction owned by the internal overload.
            return HentApplikasjonOppsettData(oppsettId, null);
        }

        internal ApplikasjonOppsettCargo HentApplikasjonOppsettData(int oppsettId, ITransactionHelper transaction)
        {
            // Returns the data layer's application setup without the relation lists. Unlike most
            // methods here, the exit trace records no return value.
            Log.TraceEntry(oppsettId, transaction);
            ApplikasjonOppsettCargo returnValue;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = _setupSqlDb.HentApplikasjonOppsettData(oppsettId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit();
            return returnValue;
        }

        /// <summary>
        /// Returnerer true hvis oppsettet er i bruk.
        /// Gitt OppsettType med angitt OppsettId antas å skulle være slettet og sjekket at de ikke fortsatt
        /// er i bruk i aktuell tabell.
        /// </summary>
        private bool ErOppsettIBruk(oppsettCargoTypeEnum oppsettType, int oppsettId, ITransactionHelper transaction)
        {
            // Uses the caller's transaction directly and opens none of its own, so it is called
            // from inside another method's transaction. Only application, approval, follow-up and
            // project types are handled. Any other type throws NotImplementedException, which is
            // why SlettOppsett calls it only for those four.
            Log.TraceEntry(oppsettType, oppsettId, transaction);

            bool returnValue = false;
            switch (oppsettType)
            {
                case oppsettCargoTypeEnum.Application:
                case oppsettCargoTypeEnum.ApplicationSettingsWithRelations:
                    // Employee references are counted first, and the user count runs only when no
                    // employee uses the setup. For example, 0 employees and 2 users gives true,
                    // while 1 employee returns true without counting users.
                    if (_setupSqlDb.FinnAntallAnsatteMedAngittApplikasjonOppsett(oppsettId, transaction) > 0)
                    {
                        returnValue = true;
                    }
                    if (!returnValue)
                    {
                        if (_setupSqlDb.FinnAntallBrukereMedAngittApplikasjonOppsett(oppsettId, transaction) > 0)
                        {
                            returnValue = true;
                        }
                    }
                    break;
                case oppsettCargoTypeEnum.Godkjenning:
                    if (_setupSqlDb.FinnAntallBrukereMedAngittGodkjenningOppsett(oppsettId, transaction) > 0)
                    {
                        returnValue = true;
                    }
                    break;
                case oppsettCargoTypeEnum.Oppfolging:
                    if (_setupSqlDb.FinnAntallBrukereMedAngittOppfolgingOppsett(oppsettId, transaction) > 0)
                    {
                        returnValue = true;
                    }
                    break;
                case oppsettCargoTypeEnum.Prosjekt:
                    if (_setupSqlDb.FinnAntallAnsatteMedAngittProsjektOppsett(oppsettId, transaction) > 0)
                    {
                        returnValue = true;
                    }
                    break;

                default:
                    throw new NotImplementedException("Angitt type oppsett fantes ikke");
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Lagrer angitt oppsett
        /// </summary>
        private ResultatRapportOppsettCargo LagreResultatRapportOppsett(ResultatRapportOppsettCargo rroCargo, ITransactionHelper transaction)
        {
            // Saves the report setup row and then rewrites its column selections. For an existing
            // setup, all header/calculation-method rows and selected categories are deleted and
            // the whole SelectedValuesList is inserted again. What is stored afterwards is the
            // cargo's list, not a merge with earlier rows.
            Log.TraceEntry(rroCargo, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The returned id is used as the setup id for every category row inserted below.
                int oppsettId = _setupSqlDb.LagreResultatRapportOppsett(rroCargo, t);
                // A new setup takes the returned id, so the header rows written below point at it
                // through svc.SetupId.
                if (rroCargo.IsNew)
                {
                    rroCargo.OppsettId = oppsettId;
                }
                else
                {
                    this._setupSqlDb.DeleteAllResultReportHeaderAndCalculationMethod(oppsettId, t);
                    this._setupSqlDb.DeleteAllResultReportSelectedCategories(oppsettId, t);
                }

                foreach (var svc in rroCargo.SelectedValuesList)
                {
                    // Each column gets the setup id before its header row is written. Its
                    // categories are then stored under its ColumnNo, one row per entry in
                    // SelectedCategories.
                    svc.SetupId = rroCargo.OppsettId;
                    this._setupSqlDb.AddResultReportHeaderAndCalculationMethod(svc, t);
                    foreach (var curSelection in svc.SelectedCategories)
                    {
                        _setupSqlDb.LagreResultatRapportOppsettValgteKategorier(oppsettId, svc.ColumnNo, curSelection.Value.CategoryId, t);
                    }

                }

                // IsChanged is cleared only after every insert has succeeded. A failure leaves the
                // cargo marked changed.
                rroCargo.IsChanged = false;
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av FråværOppsett", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(rroCargo);
            return rroCargo;
        }

        /// <summary>
        /// Lagrer angitt oppsett
        /// </summary>
        private FravaerOppsettCargo LagreFravaerOppsett(FravaerOppsettCargo foCargo, ITransactionHelper transaction)
        {
            // Saves an absence setup whose selected categories are stored in two groups:
            // KategoriOppsettListe under group 1 and IkkeTimeverkListe under group 2. For an
            // existing setup, a group is cleared when its list is marked changed or is empty, and
            // only lists marked changed are written back. Example: an unchanged list with three
            // entries keeps its three stored rows, while a changed one has its rows deleted and
            // its current entries inserted.
            Log.TraceEntry(foCargo, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                int oppsettId;
                if (foCargo.IsNew == false)
                {
                    oppsettId = foCargo.OppsettId;
                    // An empty list clears its group even when it is not marked changed, so a
                    // setup left with no categories has none stored. No insert follows for it.
                    if (foCargo.KategoriOppsettListe.IsChanged == true || foCargo.KategoriOppsettListe.Count == 0)
                    {
                        // Slett eksisterende valgte kategorier (hvis det finnes noen) for aktuelt oppsett
                        _setupSqlDb.SlettValgteFravaerOppsettKategorier(oppsettId, 1, t);
                    }
                    if (foCargo.IkkeTimeverkListe.IsChanged == true || foCargo.IkkeTimeverkListe.Count == 0)
                    {
                        // Slett eksisterende valgte kategorier (hvis det finnes noen) for aktuelt oppsett
                        _setupSqlDb.SlettValgteFravaerOppsettKategorier(oppsettId, 2, t);
                    }
                }

                // The setup row is saved after the clearing and before the re-insert. A new setup
                // takes the returned id, which the category rows then use.
                oppsettId = _setupSqlDb.LagreFravaerOppsett(foCargo, t);
                if (foCargo.IsNew)
                {
                    foCargo.OppsettId = oppsettId;
                }

                if (foCargo.KategoriOppsettListe != null && foCargo.KategoriOppsettListe.IsChanged == true)
                {
                    foreach (KeyValuePair<int, FravaerOppsettKategorierCargo> kv in foCargo.KategoriOppsettListe)
                    {
                        // Lagre ny versjon av valgte kategorier for aktuelt oppsett
                        FravaerOppsettKategorierCargo kc = kv.Value;
                        _setupSqlDb.LagreFravaerOppsettValgteKategorier(oppsettId, kc.KategoriNr, kc.KategoriType, t);
                    }
                }
                if (foCargo.IkkeTimeverkListe != null && foCargo.IkkeTimeverkListe.IsChanged == true)
                {
                    foreach (KeyValuePair<int, FravaerOppsettKategorierCargo> kv in foCargo.IkkeTimeverkListe)
                    {
                        // Lagre ny versjon av valgte kategorier for aktuelt oppsett
                        FravaerOppsettKategorierCargo kc = kv.Value;
                        _setupSqlDb.LagreFravaerOppsettValgteKategorier(oppsettId, kc.KategoriNr, kc.KategoriType, t);
                    }
                }
                // Cleared only after the setup row and both category lists have been saved.
                foCargo.IsChanged = false;
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av FråværOppsett", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(foCargo);
            return foCargo;
        }

        #region AML skift

        public int HentAmlSkiftOppsettForKalender(int kalenderNr)
        {
            // Passes null, so the lookup runs in a transaction owned by the internal overload.
            return HentAmlSkiftOppsettForKalender(kalenderNr, null);
        }

        internal int HentAmlSkiftOppsettForKalender(int kalenderNr, ITransactionHelper transaction)
        {
            // Returns the AML shift setup id for a calendar number. A DataNotFoundException from
            // the data layer becomes AmlSetupNotFoundException, with the calendar number in the
            // AMLConfigurationMissingForCalendar text and the original as inner exception.
            Log.TraceEntry(kalenderNr, transaction);

            int returnValue;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = _setupSqlDb.HentAmlSkiftOppsettForKalender(kalenderNr, t);
            }
            catch (DataNotFoundException e)
            {
                // This branch does not call Abort. The finally block still finalizes an owned
                // transaction, as it does on success.
                Log.TraceCatch("Oppsett for kalender" + kalenderNr.ToString() + " for AML skift finnes ikke", e);
                throw new AmlSetupNotFoundException(string.Format(Resources.WinTid.AMLConfigurationMissingForCalendar, kalenderNr), e);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av oppsett for kalender for AML skift", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        public GeneriskIdOgCargoListe<int, KalenderCargo> ListAMLSkiftKalendereForOppsett(int oppsettId)
        {
            // Passes null, so the private overload owns its transaction.
            return ListAMLSkiftKalendereForOppsett(oppsettId, null);
        }
        
        private GeneriskIdOgCargoListe<int, KalenderCargo> ListAMLSkiftKalendereForOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Returns the data layer's map of calendar number to KalenderCargo for the calendars
            // tied to the given AML setup.
            Log.TraceEntry(oppsettId, transaction);

            GeneriskIdOgCargoListe<int, KalenderCargo> returnValue;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = _setupSqlDb.ListAMLSkiftKalendereForOppsett(oppsettId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av kalendere for AMLOppsett", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        public GeneriskIdOgCargoListe<int, KalenderCargo> ListAmlSkiftKalendereSomIkkeErIBruk()
        {
            // Passes null, so the private overload owns its transaction.
            return ListAmlSkiftKalendereSomIkkeErIBruk(null);
        }
        
        private GeneriskIdOgCargoListe<int, KalenderCargo> ListAmlSkiftKalendereSomIkkeErIBruk(ITransactionHelper transaction)
        {
            // Returns, keyed by calendar number, the calendars that the data layer reports as not
            // in use for AML shift setups. No filtering is done here.
            Log.TraceEntry(transaction);

            GeneriskIdOgCargoListe<int, KalenderCargo> returnValue;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = _setupSqlDb.ListAMLSkiftKalendereSomIkkeErIBruk(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av kalendere for AMLOppsett", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        #endregion

        public AMLSetupCargo SaveAMLSetup(AMLSetupCargo setupCargo)
        {
            // Passes null for the transaction, so the save runs in a transaction opened by the
            // overload that takes one.
            return SaveAMLSetup(setupCargo, null);
        }
    }
}
