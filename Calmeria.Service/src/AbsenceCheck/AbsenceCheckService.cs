using System;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.AbsenceCheck;
using System.Collections.Generic;
using SupportLibrary.Data;
using Calmeria.Cargo.Employee;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.Fravaer;
using System.Linq;
using Calmeria.Cargo.Registrering;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.AbsenceCheck
{
    public class AbsenceCheckService : AbstractService
    {
        private const int NumberOfDaysLeaveDurationForCheck = 14;
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsenceCheckService));
        private static readonly AbsenceCheckSqlDb _sqlDb = new AbsenceCheckSqlDb();
        private static readonly EmployeeService _employeeService = new EmployeeService();
        private static readonly FravaerService _absenceService = new FravaerService();
        private static readonly FravaersPlanService _absencePlanService = new FravaersPlanService();
        private static readonly FravaerskodeService _absenceCodeService = new FravaerskodeService();
        private static readonly BeregningskjemaService _calculationSchemeService = new BeregningskjemaService();
        private static readonly AnsattTilordningService _ansattTilordningService = new AnsattTilordningService();
        private static readonly FirmaService _firmaService = new FirmaService();
        private static readonly EmployeeHistoryService _employeeHistoryService = new EmployeeHistoryService();
        private static readonly ResultatService _resultatService = new ResultatService();
        private static readonly AvvikService _sickAbsenceService = new AvvikService();
        private static readonly GrunndataService _basicDataService = new GrunndataService();
        private static readonly RegistreringService _registrationService = new RegistreringService();
        private static readonly FravaersSjekkService _fravaerSjekkService = new FravaersSjekkService();

        /// <summary>
        /// Constructor that sets property for connections from base
        /// </summary>
        public AbsenceCheckService()
        {
        }

        /// <summary>
        /// Checks if the absencecode of the current absence is of a type that the absence check should run on.
        /// Also checks if the system settings for the absencecode allows the absence check to be run.
        /// </summary>
        /// <param name="absenceCodeId">The id of the absencecode to check for.</param>
        /// <param name="absenceSaveHelper">The helper object for the save process (Contains all variously fetched cargos and values needed during the save process).</param>
        /// <returns>A boolean value of whether or not the absencecode passed to the method should be validated against remaining absence, or not.</returns>
        public bool AbsenceCodeWillBeValidatedAgainstRemaining(int absenceCodeId, AbsenceSaveHelper absenceSaveHelper)
        {
            AbsenceCheckTypeEnum checkType = GetAbsenceCodeCheckType(absenceCodeId, absenceSaveHelper);

            return (checkType == AbsenceCheckTypeEnum.CheckVacation || checkType == AbsenceCheckTypeEnum.CheckVacationWithoutPay);
        }

        /// <summary>
        /// Find out if the absencecode belongs to a system group where the absence check should be run on the absencecode.
        /// </summary>
        /// <param name="absenceCode">The absencecode to check system groups and settings on.</param>
        /// <param name="absenceSaveHelper">The helper object for the save process (Contains all variously fetched cargos and values needed during the save process).</param>
        /// <returns>An enum value that tells us which absencecheck type to use for the current absencecode</returns>
        private AbsenceCheckTypeEnum GetAbsenceCodeCheckType(int absenceCode, AbsenceSaveHelper absenceSaveHelper)
        {
            // The first system setting whose value equals the code decides the group. This only
            // works if the code appears in at most one relevant setting.
            var cargo = absenceSaveHelper.WtSystemCargoList.Values.FirstOrDefault(v => v.Value == absenceCode.ToString());

            if (cargo != null)
            {
                // The vacation code counts as CheckVacation, and the vacation-without-pay code as
                // CheckVacationWithoutPay, but only when their validate switch is on. Otherwise, or
                // when the code is not mapped, the result is NoAbsenceCheck.
                if (cargo.Key == wtSystemNokkelEnum.ferie_kode.ToString())
                {
                    var cargoValueVirkSyktBarn = absenceSaveHelper.GetWtSystemCargoByKey(wtSystemNokkelEnum.validate_vacation);
                    if (cargoValueVirkSyktBarn != null && DataHelper.Int2bool(cargoValueVirkSyktBarn.Value))
                    {
                        return AbsenceCheckTypeEnum.CheckVacation;
                    }
                }
                else if (cargo.Key == wtSystemNokkelEnum.vacation_without_pay.ToString())
                {
                    var cargoValueVirkEgenmelding = absenceSaveHelper.GetWtSystemCargoByKey(wtSystemNokkelEnum.validate_vac_wo_pay);
                    if (cargoValueVirkEgenmelding != null && DataHelper.Int2bool(cargoValueVirkEgenmelding.Value))
                    {
                        return AbsenceCheckTypeEnum.CheckVacationWithoutPay;
                    }
                }
            }

            return AbsenceCheckTypeEnum.NoAbsenceCheck;
        }

        /// <summary>
        /// Runs the absence check for planned absence (vacation and vacation without pay).
        /// </summary>
        /// <param name="fpNewCargoList">New or modified fravaersplan lines.</param>
        /// <param name="fpOriginalCargoList">Fravaersplan lines already saved on the database.</param>
        /// <param name="absenceSaveHelper">The helper object for the save process.</param>
        /// <returns>The results of the absence check.</returns>
        public AbsenceCheckResultsCargo PerformAbsenceCheckPlannedAbsence(List<FravaersPlanCargo> fpNewCargoList, List<FravaersPlanCargo> fpOriginalCargoList, AbsenceSaveHelper absenceSaveHelper)
        {
            Log.TraceEntry(fpNewCargoList, fpOriginalCargoList, absenceSaveHelper);
            try
            {
                AbsenceCheckResultsCargo results;
                var checkType = GetAbsenceCodeCheckType(absenceSaveHelper.AbsenceCodeCargo.FravaerskodeNr, absenceSaveHelper);
                if (checkType == AbsenceCheckTypeEnum.NoAbsenceCheck)
                {
                    results = new AbsenceCheckResultsCargo();
                }
                else
                {
                    var positionCargo = absenceSaveHelper.EmployeeCargo.CurrentPositionInAnyChain;
                    var absenceCheck = GetAbsenceCheckContextPlanned(positionCargo, fpNewCargoList, fpOriginalCargoList, checkType, absenceSaveHelper);
                    // A null check object means the type has no planned check, and an empty result
                    // is returned.
                    results = absenceCheck != null ? absenceCheck.PerformAbsenceCheck() : new AbsenceCheckResultsCargo();
                }

                Log.TraceExit(results);
                return results;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        public AbsenceCheckResultsCargo PerformAbsenceCheck(long positionId, int absenceCode, DateTime absenceDate)
        {
            return PerformAbsenceCheck(positionId, absenceCode, absenceDate, null, null, null, null);
        }

        public void PerformAbsenceCheckForListedAbsenceCodes(long positionId, List<int> absenceCodes, DateTime absenceDate)
        {
            PerformAbsenceCheckForListedAbsenceCodes(positionId, absenceCodes, absenceDate, null);
        }

        internal void PerformAbsenceCheckForListedAbsenceCodes(long positionId, List<int> absenceCodes, DateTime absenceDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, absenceCodes, absenceDate, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A null or empty code list returns before any data is loaded.
                if (absenceCodes.IsNullOrEmpty())
                {
                    Log.TraceExit();
                    return;
                }

                // Employee, mappings and settings are loaded once and shared by all codes, on one
                // transaction.
                var employeeCargoMap = _employeeService.GetEmployeeCargosWithPositionsFromListOfPositionIds(new List<long> { positionId }, null, dbLink);
                var absenceCodeMappings = AbsenceCheckHelper.GetAbsenceCodeMappings(dbLink);
                var absenceCheckCargoList = AbsenceCheckHelper.GetAbsenceCheckSettingCargos(dbLink);

                foreach (int absenceCode in absenceCodes)
                {
                    PerformAbsenceCheck(positionId, absenceCode, absenceDate, dbLink, employeeCargoMap, absenceCodeMappings, absenceCheckCargoList);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // Only a transaction opened here is aborted or finalized. A transaction from the
                // caller is left to the caller.
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }
        }

        internal AbsenceCheckResultsCargo PerformAbsenceCheck(long positionId, int absenceCode, DateTime absenceDate, ITransactionHelper transaction,
            Dictionary<int, EmployeeCargo> employeeCargoMap = null, List<WtSystemCargo> absenceCodeMappings = null,
            Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckCargoList = null)
        {
            Log.TraceEntry(positionId, absenceCode, absenceDate, transaction, employeeCargoMap, absenceCodeMappings, absenceCheckCargoList);
            var results = new AbsenceCheckResultsCargo();
            var dbLink = DataHelper.GetTransactionObject(transaction);

            // With the NOR absence check turned off, nothing is checked and an empty result is
            // returned. No transaction is opened or finalized in that case.
            if (WebApplikasjonsInnstillinger.GetInstance().FravaersjekkNOR)
            {
                try
                {
                    // The minimum date stands for no date given, and today is used instead.
                    if (absenceDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        absenceDate = TimeProvider.CurrentTime.Today();
                    }

                    if (absenceCodeMappings == null)
                    {
                        absenceCodeMappings = AbsenceCheckHelper.GetAbsenceCodeMappings(dbLink);
                    }

                    if (absenceCheckCargoList == null)
                    {
                        absenceCheckCargoList = AbsenceCheckHelper.GetAbsenceCheckSettingCargos(dbLink);
                    }

                    // With no check settings stored, there is nothing to check, and an empty
                    // result is returned.
                    if (absenceCheckCargoList.Count == 0)
                    {
                        results = new AbsenceCheckResultsCargo();
                    }
                    else
                    {
                        var employeeCargo = employeeCargoMap == null
                            ? _employeeService.GetEmployeeByPositionId(positionId, dbLink, false)
                            : employeeCargoMap.First(x => x.Value.HasPositionWithId(positionId)).Value;

                        var selfDeclaredCodes = _fravaerSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared, dbLink);
                        var sickLeaveCodes = _fravaerSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.SickByDoctor, dbLink);
                        var checkType = FindAbsenceCheckType(absenceCode, absenceCodeMappings, absenceCheckCargoList, selfDeclaredCodes, sickLeaveCodes);

                        if (checkType != AbsenceCheckTypeEnum.NoAbsenceCheck)
                        {
                            var absenceCheck = GetAbsenceCheckContext(positionId, employeeCargo, absenceDate, absenceCheckCargoList, absenceCodeMappings, checkType, selfDeclaredCodes, dbLink);
                            if (absenceCheck != null)
                            {
                                results = absenceCheck.PerformAbsenceCheck();
                                // A Denied result is thrown as AbsenceCheckException. That rolls
                                // back a transaction opened here; a transaction passed in by the
                                // caller is left for the caller to handle.
                                if (results.AbsenceCheckReturn == AbsenceCheckReturnValue.Denied)
                                {
                                    throw new AbsenceCheckException(results);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceCatch(ex);
                    if (transaction == null)
                    {
                        dbLink.Abort();
                    }
                    throw;
                }
                finally
                {
                    if (transaction == null)
                    {
                        dbLink.FinalizeTransaction();
                    }
                }
            }

            Log.TraceExit(results);
            return results;
        }

        /// <summary>
        /// Gets the maximum number of self declared sick leaves and the balance used for the employee of the position.
        /// </summary>
        /// <param name="position">The position to find the employee for.</param>
        /// <param name="toDate">The date to count the balance until.</param>
        /// <returns>The maximum number of self declared sick leaves and the balance.</returns>
        public (int, int) GetSelfDeclaredSickBalance(EmployeePositionCargo position, DateTime toDate)
        {
            return GetSelfDeclaredSickBalance(position, toDate, null);
        }

        internal (int, int) GetSelfDeclaredSickBalance(EmployeePositionCargo position, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(position, toDate, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            (int, int) retVal;
            try
            {
                var employeeCargo = _employeeService.GetEmployee(position.EmployeeId, dbLink, false);
                // The returned mappings are not kept here.
                AbsenceCheckHelper.GetAbsenceCodeMappings(dbLink);
                var absenceCheckCargoList = AbsenceCheckHelper.GetAbsenceCheckSettingCargos(dbLink);

                var acCargo = GetSelfDeclaredCheckTypeAndLimits(employeeCargo, position.CompanyId, absenceCheckCargoList, out EgenmeldingsTypeEnum agreementTypeEnum, out DateTime checkFromDate, dbLink);
                var checkData = AbsenceCheckHelper.GetSelfDeclaredSickCheckInterval(acCargo, employeeCargo, toDate, checkFromDate);

                var allAbsenceCodesList = _absenceCodeService.ListAbsenceCode(dbLink);
                var selfDeclaredCodes = _fravaerSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared, dbLink);
                var calculationSchemesToTime = _resultatService.ListCalculationSchemesForPosition(employeeCargo.AllPositionIds, checkData, dbLink);
                var historicalSelfDeclaredSickAbsences = _absenceService.ListHistoricalSelfDeclaredAbsences(position.EmployeeId, dbLink);
                var absenceList = ListCalculatedAbsence(employeeCargo.AllPositionIds, checkData, selfDeclaredCodes, dbLink);
                var resultsInPeriod = _resultatService.ListDagligResultat(employeeCargo.AllPositionIds, checkData, dbLink);

                var selfDeclaredCheck = new CheckSelfDeclared(absenceList, checkData.Start, historicalSelfDeclaredSickAbsences, resultsInPeriod, allAbsenceCodesList, calculationSchemesToTime);
                var balance = selfDeclaredCheck.GetSelfDeclaredSickBalance(agreementTypeEnum, toDate);
                // Returns the maximum number of self-declared days and the balance used.
                retVal = (acCargo.MaxSelfDeclared, balance);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        public AbsenceSickChildRulesCargo GetAbsenceSickChildRules(int ruleType)
        {
            return GetAbsenceSickChildRules(ruleType, null);
        }

        internal AbsenceSickChildRulesCargo GetAbsenceSickChildRules(int ruleType, ITransactionHelper transaction)
        {
            var absenceSickChildRules = new AbsenceSickChildRulesCargo();
            // The rules are read inside the caller's transaction, or inside one that is opened for
            // this call.
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var sqlDb = new AbsenceCheckSqlDb();
                absenceSickChildRules = sqlDb.GetAbsenceSickChildRuleValues(ruleType, t);
            });
            return absenceSickChildRules;
        }

        /// <summary>
        /// Finds which absence check type the absencecode belongs to.
        /// </summary>
        /// <param name="absenceCode">The absencecode to find the check type for.</param>
        /// <param name="mappingList">The absence code mappings from the system settings.</param>
        /// <param name="cargoList">The absence check settings.</param>
        /// <param name="selfDeclaredCodes">The absencecodes which are self declared.</param>
        /// <param name="sickLeaveCodes">The absencecodes which are sick leave.</param>
        /// <returns>The absence check type to use for the absencecode.</returns>
        private AbsenceCheckTypeEnum FindAbsenceCheckType(int absenceCode, List<WtSystemCargo> mappingList, Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> cargoList, List<int> selfDeclaredCodes, List<int> sickLeaveCodes)
        {
            Log.TraceEntry(absenceCode, mappingList, cargoList);
            var checkType = AbsenceCheckTypeEnum.NoAbsenceCheck;
            // Codes of zero or below are always NoAbsenceCheck.
            if (absenceCode > 0)
            {
                try
                {
                    // The order sets the priority when a code appears in more than one group: sick
                    // child, then sick leave, then self-declared, then vacation, then unpaid
                    // vacation. Only the first match is used.
                    if (AbsenceCheckHelper.GetSickChildAbsenceCodes(mappingList).Contains(absenceCode))
                    {
                        checkType = AbsenceCheckTypeEnum.CheckSickChild;
                    }

                    if (checkType == AbsenceCheckTypeEnum.NoAbsenceCheck && AbsenceCheckHelper.GetAllSickLeaveCodes(mappingList, sickLeaveCodes).Contains(absenceCode))
                    {
                        checkType = AbsenceCheckTypeEnum.CheckDoctor;
                    }

                    if (checkType == AbsenceCheckTypeEnum.NoAbsenceCheck && selfDeclaredCodes.Contains(absenceCode))
                    {
                        checkType = AbsenceCheckTypeEnum.CheckSelfDeclared;
                    }

                    if (checkType == AbsenceCheckTypeEnum.NoAbsenceCheck && AbsenceCheckHelper.GetVacationCodes(mappingList).Contains(absenceCode))
                    {
                        checkType = AbsenceCheckTypeEnum.CheckVacation;
                    }

                    if (checkType == AbsenceCheckTypeEnum.NoAbsenceCheck && AbsenceCheckHelper.GetVacationWithoutPayCodes(mappingList).Contains(absenceCode))
                    {
                        checkType = AbsenceCheckTypeEnum.CheckVacationWithoutPay;
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceCatch(ex);
                    throw;
                }
            }

            Log.TraceExit(checkType);
            return checkType;
        }

        /// <summary>
        /// Helps us find which absencecheck (class) to use when running the remaining planned absence check(s) below.
        /// </summary>
        /// <param name="positionCargo">The position that planned new absence.</param>
        /// <param name="fpNewCargoList">New fravaersplan lines that should be added, with checks on later on.</param>
        /// <param name="fpOriginalCargoList">Information on fravaersplan lines saved on the database already.</param>
        /// <param name="checkType">The absence check type that helps us determine which check to use.</param>
        /// <param name="absenceSaveHelper">The helper object for the save process (Contains all variously fetched cargos and values needed during the save process).</param>
        /// <returns>AbsenceCheck - A type of absencecheck object.</returns>
        private AbsenceCheck GetAbsenceCheckContextPlanned(EmployeePositionCargo positionCargo, List<FravaersPlanCargo> fpNewCargoList, List<FravaersPlanCargo> fpOriginalCargoList, AbsenceCheckTypeEnum checkType, AbsenceSaveHelper absenceSaveHelper)
        {
            Log.TraceEntry(positionCargo, fpNewCargoList, fpOriginalCargoList, absenceSaveHelper);
            AbsenceCheck gac = null;
            try
            {
                if (checkType == AbsenceCheckTypeEnum.CheckVacation ||
                    checkType == AbsenceCheckTypeEnum.CheckVacationWithoutPay)
                {
                    WtSystemCargo wtc = absenceSaveHelper.GetWtSystemCargoByKey(wtSystemNokkelEnum.ferie_aar_start);
                    DateTimeInterval vacationYearDatePeriod = AbsenceCheckHelper.GetDateIntervalForVacationYear(absenceSaveHelper.FirstDateForRemainingVacationYear, wtc);

                    // The current FravaersplanCargo is already present in the absenceSaveHelper.AbsencePlansAcrossPositions, so filters on that list later in PlannedVacationForEmployee()
                    List<FravaersPlanCargo> fpeList =
                        absenceSaveHelper.AbsencePlansAcrossPositions.Where(
                            x =>
                            {
                                // Only plans with the same absence code that overlap the vacation
                                // year are kept, compared by date and inclusive at both ends.
                                if (x.FravaerskodeId == absenceSaveHelper.AbsenceCodeCargo.FravaerskodeNr)
                                {
                                    if (x.TilDato.Date >= vacationYearDatePeriod.Start && x.FraDato <= vacationYearDatePeriod.End)
                                    {
                                        return true;
                                    }
                                }
                                return false;
                            }).ToList();

                    double numberOfVacationDaysPlanned;
                    // Vacation is counted in days or hours according to the employee's setting.
                    var daysOrHours = absenceSaveHelper.EmployeeCargo.VacationCountedInDays ? VisningsModusEnum.Days : VisningsModusEnum.Hours;

                    numberOfVacationDaysPlanned = PlannedVacationForEmployee(fpeList, fpNewCargoList, fpOriginalCargoList, vacationYearDatePeriod, absenceSaveHelper, daysOrHours, checkType);

                    gac = new CheckHoliday(absenceSaveHelper.EmployeeCargo, numberOfVacationDaysPlanned, checkType);
                }
                Log.TraceExit(gac);
                return gac;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure finding out which absence check to use for an absence, if any", ex);
                throw;
            }
        }

        /// <summary>
        /// Helps us find which absencecheck (class) to use when running the absence check(s) below.
        /// </summary>
        /// <param name="positionId">Position number of the employee which cargos should be fetched for.</param>
        /// <param name="employeeCargo">Information about the employee which will be used to determine what other settings the check should use, e.g. checkResultType for updating the correct results for the employee</param>
        /// <param name="absenceDate">The date the current absence starts</param>
        /// <param name="acCargoList">The absencecheck settings cargos for comparing inc. against when determining if too many hours have been used for an absencecode, e.g. a sick leave</param>
        /// <param name="wtSystemCargoList">The absence code mappings from the system settings.</param>
        /// <param name="checkType">The absence check type that helps us determine which check to use (Normally if its a Egenmelding, Sykefravaer, Friskmelding sykt barn etc).</param>
        /// <param name="selfDeclaredSickCodes">The list of sickcodes which are self declared</param>
        /// <param name="transaction">A transaction object for the database communication</param>
        /// <returns>AbsenceCheck - A type of absencecheck object.</returns>
        protected AbsenceCheck GetAbsenceCheckContext(long positionId, EmployeeCargo employeeCargo, DateTime absenceDate,
            Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> acCargoList, List<WtSystemCargo> wtSystemCargoList, AbsenceCheckTypeEnum checkType, List<int> selfDeclaredSickCodes, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeCargo, absenceDate, acCargoList, wtSystemCargoList, checkType, selfDeclaredSickCodes, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            AbsenceCheck gac = null;
            // The Standard settings must exist, or this indexer throws. For the sick-child check,
            // the same shared object is modified later.
            var defaultAgreementTypeCargo = acCargoList[EgenmeldingsTypeEnum.Standard];

            try
            {
                // Vacation types are not handled here and give null; they are checked through
                // GetAbsenceCheckContextPlanned.
                switch (checkType)
                {
                    case AbsenceCheckTypeEnum.CheckDoctor:
                        gac = new CheckSickLeave(employeeCargo, absenceDate, defaultAgreementTypeCargo);
                        break;
                    case AbsenceCheckTypeEnum.CheckSelfDeclared:
                        gac = CreateSelfDeclaredAbsenceCheck(acCargoList, wtSystemCargoList, employeeCargo, absenceDate,
                            selfDeclaredSickCodes, dbLink);
                        break;
                    case AbsenceCheckTypeEnum.CheckSickChild:
                        gac = CreateSickChildAbsenceCheck(positionId, defaultAgreementTypeCargo, wtSystemCargoList, employeeCargo, absenceDate, dbLink);
                        break;
                }

                Log.TraceExit(gac);
                return gac;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Get some data for the checkLengthOfSickLeaveBetweenLeaves function
        /// </summary>
        private LatestLeaveData GetLatestLeaveData(List<long> positionsIdList, DateTime absenceDate, List<WtSystemCargo> wtSystemCargoList, AbsenceCheckCargo absenceCheckCargo, ITransactionHelper transaction)
        {
            var numberOfWorkDaysBetweenLeaveAndVacation = 0;
            BeregnetFravaerCargo latestPreviousVacation = null;

            var vacationCodes = AbsenceCheckHelper.GetVacationCodes(wtSystemCargoList);
            var latestLeave = GetLatestLeaveBySelfDeclaredSettings(positionsIdList, absenceDate, absenceCheckCargo, transaction);

            if (latestLeave != null)
            {
                // A latest leave of 14 days or fewer is treated as self-declared and ignored, so
                // empty data is returned. Only longer leaves go on to the vacation lookup.
                if (latestLeave.AntallDogn <= NumberOfDaysLeaveDurationForCheck) // If it was a selfdeclared leave, return empty "LatestLeaveData", because it should be ignored in the self declared check
                {
                    return new LatestLeaveData();
                }
                latestPreviousVacation = GetLatestVacation(positionsIdList, absenceDate, vacationCodes, transaction);
                if (latestPreviousVacation != null)
                {
                    // A vacation counts only when it ends after the leave ends. Otherwise it is
                    // discarded and the work-day gap stays 0.
                    if (latestPreviousVacation.FravaerTilDato > latestLeave.FravaerTilDato)
                    {
                        // Subtract the number of work days between the absence and the vacation, we need to count vacation as N/A as well, because there's overlap between these functions finding vacation and selfdeclared sick
                        numberOfWorkDaysBetweenLeaveAndVacation = AbsenceCheckHelper.WorkDays(positionsIdList, new DateTimeInterval(latestLeave.FravaerTilDato.AddDays(1), latestPreviousVacation.FravaerFraDato.AddDays(-1)), transaction).Count;
                    }
                    else
                    {
                        latestPreviousVacation = null;
                    }
                }
            }

            return new LatestLeaveData
            {
                LatestLeave = latestLeave,
                LatestPreviousVacation = latestPreviousVacation,
                NumberOfWorkDaysBetweenLeaveAndVacation = numberOfWorkDaysBetweenLeaveAndVacation
            };
        }

        /// <summary>
        /// Get some data for the checkSickLeave function.
        /// </summary>
        private SickLeaveData GetSickLeaveData(List<long> positionsIdList, DateTime absenceDate, List<WtSystemCargo> wtSystemCargoList, AbsenceCheckCargo absenceCheckCargo, ITransactionHelper transaction)
        {
            SickLeaveData sickleaveData = null;
            var absenceCodes = _fravaerSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.SickByDoctor, transaction);
            var sickLeaveCodes = AbsenceCheckHelper.GetAllSickLeaveCodes(wtSystemCargoList, absenceCodes);
            if (sickLeaveCodes.Any())
            {
                var fullTimeSickAbsenceList = _absencePlanService.ListFutureValidPlannedAbsenceAndSickLeaveAbsenceForEmployee(positionsIdList, sickLeaveCodes, new DateTimeInterval(absenceDate, absenceDate), transaction);
                var lastPreviousSickLeave = _absenceService.GetPreviousSickLeaveBeforeCurrentSickLeaveStartDate(positionsIdList, absenceDate, sickLeaveCodes, transaction);
                sickleaveData = new SickLeaveData
                {
                    FullTimeSickAbsenceList = fullTimeSickAbsenceList,
                    LastPreviousSickLeave = lastPreviousSickLeave
                };
            }
            return sickleaveData;
        }

        /// <summary>
        /// Get some data for the checkSelfDeclaredSickLeave function.
        /// </summary>
        private TreatmentDaysData GetTreatmentDaysData(List<long> positionsIdList, DateTime absenceDate, List<WtSystemCargo> wtSystemCargoList, ITransactionHelper transaction)
        {
            TreatmentDaysData treatmentDaysData = null;

            var calculationSchemeService = new BeregningskjemaService();
            var treatmentDaysCode = AbsenceCheckHelper.GetTreatmentDaysCode(wtSystemCargoList);
            var plannedTreatmentDays = _sickAbsenceService.ListAvvikByPositionAndAbsenceCode(positionsIdList, new List<int> { treatmentDaysCode }, transaction);
            var treatmentDays = plannedTreatmentDays.OrderBy(r => r.FraDato).ToList();

            if (treatmentDays.Count > 0)
            {
                // The nearest treatment day on or before the absence date, and the nearest one on
                // or after it. Either can be null, and a treatment on the absence date itself
                // fills both.
                var closest = new List<AnsattAvvikCargo>
                {
                    treatmentDays.LastOrDefault(d => d.FraDato <= absenceDate),
                    treatmentDays.FirstOrDefault(d => d.FraDato >= absenceDate)
                };

                int numberOfWorkDaysSincePreviousTreatmentDays = 0;
                double numberOfWorkhoursBeforeNextTreatment = 0;

                if (closest[0] != null)
                {
                    // Work days strictly between the previous treatment day and the absence date.
                    var PreviousTreatmentInterval = new DateTimeInterval(closest[0].FraDato.AddDays(1), absenceDate.AddDays(-1));
                    numberOfWorkDaysSincePreviousTreatmentDays = AbsenceCheckHelper.WorkDays(positionsIdList, PreviousTreatmentInterval, transaction).Count;
                }

                if (closest[1] != null)
                {
                    var NextTreatmentInterval = new DateTimeInterval(absenceDate.AddDays(1), closest[1].FraDato.AddDays(-1));
                    // This holds a count of work days, although the name says hours. It switches
                    // to planned hours only when that count is 0.
                    numberOfWorkhoursBeforeNextTreatment = AbsenceCheckHelper.WorkDays(positionsIdList, NextTreatmentInterval, transaction).Count;
                    // If there are no registrations between the dates, check for planned fixed schemas
                    if (numberOfWorkhoursBeforeNextTreatment == 0)
                    {
                        // Planned hours from fixed schemas over the same interval, used when no
                        // work days are found there.
                        numberOfWorkhoursBeforeNextTreatment = calculationSchemeService.GetFuturePlannedHoursTotal(positionsIdList, NextTreatmentInterval.Start, NextTreatmentInterval.End, transaction);
                    }
                }

                treatmentDaysData = new TreatmentDaysData
                {
                    PreviousAndNextTreatmentDay = closest,
                    NumberOfWorkDaysSincePreviousTreatmentDay = numberOfWorkDaysSincePreviousTreatmentDays,
                    NumberOfWorkhoursBeforeNextTreatmentDay = numberOfWorkhoursBeforeNextTreatment
                };
            }
            return treatmentDaysData;
        }

        /// <summary>
        /// Setup and initialize the Self declared sick leave check object
        /// </summary>
        private CheckSelfDeclared CreateSelfDeclaredAbsenceCheck(
            Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckCargoList,
            List<WtSystemCargo> wtSystemCargoList,
            EmployeeCargo employeeCargo, 
            DateTime absenceDate, List<int> absenceCodes, ITransactionHelper transaction)
        {
            Log.TraceEntry(absenceCheckCargoList, wtSystemCargoList, employeeCargo, absenceDate, absenceCodes, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            AbsenceCheckCargo acCargo;
            var currentPosition = employeeCargo.AllPositions.GetPositionAtDate(absenceDate);
            EgenmeldingsTypeEnum agreementTypeEnum;
            List<BeregnetFravaerCargo> absenceList;
            List<DagligResultatTabellCargo> resultsInPeriod = null;
            var absenceListOfPositionIds = employeeCargo.AllPositionIds;
            List<SelfDeclaredSickHistoryCargo> historicalSelfDeclaredSickAbsences;
            Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> calculationSchemesToTime;
            GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsenceCodesList;
            DateTimeInterval checkData;
            TreatmentDaysData treatmentDaysData = null;
            SickLeaveData sickLeaveData = null;
            LatestLeaveData latestLeaveData = null;
            List<RegistreringCargo> absenceDateMinus1RegistrationList = new List<RegistreringCargo>();

            try
            {
                acCargo = GetSelfDeclaredCheckTypeAndLimits(employeeCargo, currentPosition.CompanyId, absenceCheckCargoList, out agreementTypeEnum, out DateTime checkFromDate, dbLink);

                // Registrations from the day before the absence date, across all of the employee's
                // positions.
                var registrationListForPositions = _registrationService.ListRegistrationsOnDateForPositionsInList(absenceListOfPositionIds, absenceDate.AddDays(-1), false, dbLink);
                var absenseCodesSet = new HashSet<int>(); // Creates a better performing set => better performance for the Contains in the below query
                foreach (int i in absenceCodes)
                {
                    absenseCodesSet.Add(i);
                }
                // Only yesterday's registrations of type B5 whose absence code is one of the
                // self-declared codes are kept.
                absenceDateMinus1RegistrationList = registrationListForPositions.SelectMany(x => x.Value.Values).Where(y => y.RegistrationType == "B5" && absenseCodesSet.Contains(y.RegistrationAbsenceCode)).ToList();

                sickLeaveData = GetSickLeaveData(absenceListOfPositionIds, absenceDate, wtSystemCargoList, absenceCheckCargoList[EgenmeldingsTypeEnum.Standard], dbLink);

                historicalSelfDeclaredSickAbsences = _absenceService.ListHistoricalSelfDeclaredAbsences(employeeCargo.EmployeeId, dbLink);

                allAbsenceCodesList = _absenceCodeService.ListAbsenceCode(dbLink);
                checkData = AbsenceCheckHelper.GetSelfDeclaredSickCheckInterval(acCargo, employeeCargo, absenceDate, checkFromDate);

                // Get calculated times from resultstable for absences belonging to employee from the given date minus the number of days as maximum selfdeclared sick leaves
                calculationSchemesToTime = _resultatService.ListCalculationSchemesForPosition(employeeCargo.AllPositionIds, checkData, dbLink);

                latestLeaveData = GetLatestLeaveData(absenceListOfPositionIds, absenceDate, wtSystemCargoList, absenceCheckCargoList[EgenmeldingsTypeEnum.Standard], dbLink);

                // Get the planned absence and results for the employee from when a valid check period has been established
                absenceList = ListCalculatedAbsence(absenceListOfPositionIds, checkData, absenceCodes, dbLink);
                // A null result is replaced by an empty list, so the check always receives a list.
                resultsInPeriod = _resultatService.ListDagligResultatForskjelligFraNull(absenceListOfPositionIds, checkData, dbLink) ?? new List<DagligResultatTabellCargo>();
                treatmentDaysData = GetTreatmentDaysData(absenceListOfPositionIds, absenceDate, wtSystemCargoList, dbLink);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Klarte ikke hente data til egenmelding for fraværssjekk", ex);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }

            // The check object is built after the finally block, so a transaction opened here is
            // already finalized before it runs. All the data it needs has been loaded at this
            // point.
            var retVal = new CheckSelfDeclared(employeeCargo, absenceDate, checkData.Start, acCargo, agreementTypeEnum)
            {
                AbsenceList = absenceList,
                ResultsInPeriod = resultsInPeriod,
                HistoricalSelfDeclaredSickAbsences = historicalSelfDeclaredSickAbsences,
                WorkHourLengths = calculationSchemesToTime,
                AllAbsenceCodes = allAbsenceCodesList,
                TreatmentDaysData = treatmentDaysData,
                SickLeaveData = sickLeaveData,
                LatestLeaveData = latestLeaveData,
                AbsenceOutFromDayBefore = absenceDateMinus1RegistrationList
            };

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Setup and initialise the sick child object
        /// </summary>
        private CheckSickChild CreateSickChildAbsenceCheck(long positionId, AbsenceCheckCargo acCargo,
            IEnumerable<WtSystemCargo> wtSystemCargoList, EmployeeCargo employeeCargo, DateTime absenceDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(acCargo, wtSystemCargoList, employeeCargo, absenceDate, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            EmployeeHistoryCargo employeeHistoryCargo = null;
            
            // History is fetched only for an absence in an earlier calendar year, and only in the
            // Calculated mode, whose allowance is settled at the turn of the year.
            if (absenceDate.Year < TimeProvider.CurrentTime.Today().Year
                && employeeCargo.SickChildCountedInHours == SickChildCountedInHoursEnum.Calculated)
            {
                employeeHistoryCargo = _employeeHistoryService.GetEmployeeHistory(employeeCargo.EmployeeId, absenceDate.Year, dbLink);
            }
            
            var startBeginYear = AbsenceCheckHelper.GetStartDateBeginningOfYear(absenceDate, 0);
            BeregnetFravaerCargo latestLeave;

            // The check interval runs from the start of the absence's calendar year to the absence
            // date.
            var checkData = new DateTimeInterval(startBeginYear, absenceDate);
            List<DagligResultatTabellCargo> results;
            var employeePositions = employeeCargo.AllPositions.Select(d => d.PositionId).ToList();

            try
            {
                var position = employeeCargo.GetPositionByPositionId(positionId);
                var sickChildResult = _resultatService.GetSickChildResult(employeeCargo, position, dbLink);
                if (sickChildResult.Value == VisningsModusEnum.Hours)
                {
                    // The sick-child limit on the shared settings object is rewritten here, and
                    // only one of hours or days is kept, chosen by what the result is counted in.
                    // acCargo is the Standard entry of the settings list, so the change is visible
                    // to every later reader of that list.
                    acCargo.SickChildMaxDays = 0;
                    acCargo.SickChildMaxHours = sickChildResult.Key;
                    acCargo.SickChildCheckType = (int)SyktBarnTypeEnum.SyktBarnITimer;
                }
                else
                {
                    acCargo.SickChildMaxHours = 0;
                    // The limit is cut to a whole number of days.
                    acCargo.SickChildMaxDays = Convert.ToInt32(sickChildResult.Key);
                    acCargo.SickChildCheckType = (int)SyktBarnTypeEnum.SyktBarnIDager;
                }

                latestLeave = GetLatestLeaveBySickChildSettings(employeePositions, absenceDate, acCargo, dbLink);

                var warningCategories = AbsenceCheckHelper.GetWarningCategoriesSickChild(wtSystemCargoList);
                results = _resultatService.ListDailyResultsForTimeIntervalAndCategories(employeePositions, checkData, warningCategories, dbLink);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Klarte ikke hente data for sykt barn til fraværssjekk", ex);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }

            var retVal = new CheckSickChild(employeeCargo, absenceDate, acCargo, latestLeave, results, employeeHistoryCargo);
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Find the newest cargo of the sorted list which latest date, beginning_date or last date in FravaerTidspunkt or registration date, is before or equal the given date.
        /// </summary>
        /// <param name="positionsIdList">the positionIds to fetch for</param>
        /// <param name="absenceDate">the date for when the check must be done</param>
        /// <param name="acCargo">contains the number of weeks we need to get back from the given absenceDate</param>
        /// <returns>The latest leave having the longest duration, or null if none was found.</returns>
        public BeregnetFravaerCargo GetLatestLeaveBySickChildSettings(List<long> positionsIdList, DateTime absenceDate, AbsenceCheckCargo acCargo)
        {
            return GetLatestLeaveBySickChildSettings(positionsIdList, absenceDate, acCargo, null);
        }

        internal BeregnetFravaerCargo GetLatestLeaveBySickChildSettings(List<long> positionsIdList, DateTime absenceDate, AbsenceCheckCargo acCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, absenceDate, acCargo, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            BeregnetFravaerCargo beregnetFravaerCargo = null;
            try
            {
                if (acCargo.MinWeeksAfterLeaveSickChild > 0)
                {
                    var absenceCodes = _fravaerSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.AbsenceCheckLeave, dbLink);
                    beregnetFravaerCargo = GetLatestLeaveHavingLongestDuration(positionsIdList, absenceDate, absenceCodes, dbLink);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error when fetching latest date for leave, sick child", ex);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }
            Log.TraceExit(beregnetFravaerCargo);
            return beregnetFravaerCargo;
        }

        /// <summary>
        /// Finds the latest self declared leave for positions in stated interval
        /// </summary>
        /// <param name="positionsIdList">All positions of an employee</param>
        /// <param name="absenceDate">The date for when the check must be done</param>
        /// <param name="acCargo">AcCargo - Contains the rules for when claiming leave.</param>
        /// <returns>Returns the latest effective self declared leave fetched from HudFravaerlonns or null if none was found.</returns>
        public BeregnetFravaerCargo GetLatestLeaveBySelfDeclaredSettings(List<long> positionsIdList, DateTime absenceDate, AbsenceCheckCargo acCargo)
        {
            return GetLatestLeaveBySelfDeclaredSettings(positionsIdList, absenceDate, acCargo, null);
        }

        internal BeregnetFravaerCargo GetLatestLeaveBySelfDeclaredSettings(List<long> positionsIdList, DateTime absenceDate, AbsenceCheckCargo acCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, absenceDate, acCargo, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            BeregnetFravaerCargo beregnetFravaerCargo = null;
            try
            {
                if (acCargo.MinWeeksAfterLeaveBeforeSelfdeclared > 0)
                {
                    var absenceCodes = _fravaerSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.AbsenceCheckLeave, dbLink);
                    beregnetFravaerCargo = GetLatestLeaveHavingLongestDuration(positionsIdList, absenceDate, absenceCodes, dbLink);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error when fetching latest date for leave, self declared sick", ex);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }
            Log.TraceExit(beregnetFravaerCargo);
            return beregnetFravaerCargo;
        }

        private BeregnetFravaerCargo GetLatestLeaveHavingLongestDuration(List<long> positionsIdList, DateTime absenceDate, List<int> codes, ITransactionHelper transaction)
        {
            BeregnetFravaerCargo latestLeave = null;
            // Codes of zero or below are removed first. If none remain, the database is not
            // queried and the result is null.
            var absenceCodes = codes.Where(code => code > 0).ToList();
            if (absenceCodes.Count > 0)
            {
                List<BeregnetFravaerCargo> latestLeaveCargoList = _sqlDb.GetLatestCalculatedAbsenceByDateAndAbsenceCodes(positionsIdList, absenceDate, absenceCodes, transaction);
                if (latestLeaveCargoList.Any())
                {
                    // Among the latest leaves returned, the one with the most days (AntallDogn) is
                    // taken. On a tie, the first in list order wins.
                    latestLeave = latestLeaveCargoList.First(x => x.AntallDogn == latestLeaveCargoList.Max(y => y.AntallDogn));
                }
            }
            return latestLeave;
        }

        private BeregnetFravaerCargo GetLatestVacation(List<long> positionsIdList, DateTime absenceDate, List<int> codes, ITransactionHelper transaction)
        {
            BeregnetFravaerCargo latestVacation = null;
            if (codes.Any())
            {
                List<BeregnetFravaerCargo> latestVacationCargoList = _sqlDb.GetLatestCalculatedAbsenceByDateAndAbsenceCodes(positionsIdList, absenceDate, codes, transaction);
                if (latestVacationCargoList.Any())
                {
                    // The first row is taken as the latest vacation, which depends on the order
                    // the query returns.
                    latestVacation = latestVacationCargoList[0];
                }
            }
            return latestVacation;
        }

        /// <summary>
        /// Helps us find which self declared absence check to use and the agreement details belonging to that agreement
        /// </summary>
        /// <param name="employee">Employee to check self-declared information for.</param>
        /// <param name="companyNo">The company number for the company the position belongs to (to find the company specifics if no info is set for the employee).</param>
        /// <param name="absenceCheckCargoList">The agreements defining the rules for our three self declared check types: Company, company within group, and tariff agreement.</param>
        /// <param name="agreementTypeEnum">Enum value to help us find out which selfdeclared check we want to use (Tariff agreement, custom rule from the company within the group or default (company))?</param>
        /// <param name="checkFromDate">The date for when the current self declared agreement counts from.</param>
        /// <param name="transaction">The database transaction object.</param>
        /// <returns>AcCargo - A type of absencecheck object</returns>
        protected AbsenceCheckCargo GetSelfDeclaredCheckTypeAndLimits(EmployeeCargo employee, int companyNo, Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckCargoList, out EgenmeldingsTypeEnum agreementTypeEnum, out DateTime checkFromDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(employee, companyNo, absenceCheckCargoList, transaction);
            bool isFirmLevelAgreement = false;
            var dbLink = DataHelper.GetTransactionObject(transaction);
            checkFromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            agreementTypeEnum = EgenmeldingsTypeEnum.Standard;
            AbsenceCheckCargo acCargo = null;
            try
            {
                var companyCargo = _firmaService.HentFirma(companyNo, dbLink);


                // If the employee has no self-declared rule, the company's rule is used, and the
                // Standard rule if the company has none either. When the employee has a rule,
                // Standard maps to the Standard settings and any other rule maps to the IA settings.
                if (employee.SelfDeclaredRule == (int)EgenmeldingsTypeEnum.IkkeSpesifisert)            // No self-declared rule set on the employee, use the company information to determine egenregel
                {
                    isFirmLevelAgreement = true;
                }
                else                                                                             // We have a self-declared rule set on the employee, so use the employee information to determine egenregel
                {
                    agreementTypeEnum = (EgenmeldingsTypeEnum)employee.SelfDeclaredRule;
                    acCargo = agreementTypeEnum == EgenmeldingsTypeEnum.Standard ? absenceCheckCargoList[EgenmeldingsTypeEnum.Standard] : absenceCheckCargoList[EgenmeldingsTypeEnum.InkluderendeArbeidsliv];
                    checkFromDate = employee.SelfDeclaredRuleFromDate;
                    // If the employee has no start date for the rule, the company's rule start
                    // date is used.
                    if (checkFromDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        checkFromDate = companyCargo.EgenRegelFraDato;
                    }

                    // employee.MaxSelfDeclaredLeave == 0 => Employee has no maxSelfDeclaredLeave set, thus use the Field maxSelfDeclared from the Agreement set at the employee
                    if (employee.MaxSelfDeclaredLeave == 0)
                    {
                        acCargo.MaxSelfDeclared = agreementTypeEnum == EgenmeldingsTypeEnum.Standard
                            ? absenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MaxSelfDeclared
                            : absenceCheckCargoList[EgenmeldingsTypeEnum.InkluderendeArbeidsliv].MaxSelfDeclared;
                    }
                    // employee.MaxSelfDeclaredLeave > 0 => Employee has maxSelfDeclaredLeave > 0 set, thus use the self declared employee setting
                    else if (employee.MaxSelfDeclaredLeave > 0)
                    {
                        acCargo.MaxSelfDeclared = employee.MaxSelfDeclaredLeave;
                    }

                    // employee.SelfDeclaredPeriod == 0 => Employee has no SelfDeclaredPeriod set, thus use the Field maxSelfDeclared from the Agreement set at the employee
                    if (employee.SelfDeclaredPeriod == 0)
                    {
                        acCargo.MaxDuringEmployerPeriod = agreementTypeEnum == EgenmeldingsTypeEnum.Standard
                            ? absenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MaxDuringEmployerPeriod
                            : absenceCheckCargoList[EgenmeldingsTypeEnum.InkluderendeArbeidsliv].MaxDuringEmployerPeriod;
                    }
                    // employee.SelfDeclaredPeriod > 0 => Employee has SelfDeclaredPeriod > 0 set, thus use the self declared period setting
                    else if (employee.SelfDeclaredPeriod > 0)
                    {
                        acCargo.MaxDuringEmployerPeriod = employee.SelfDeclaredPeriod;
                    }
                }

                if (isFirmLevelAgreement)
                {
                    if (companyCargo.EgenRegel == (int)EgenmeldingsTypeEnum.IkkeSpesifisert)            // No self-declared rule set on the company, use tariff egenregel as default
                    {
                        // With neither an employee nor a company rule, the tariff settings apply,
                        // and checkFromDate stays at the minimum date.
                        acCargo = absenceCheckCargoList[EgenmeldingsTypeEnum.Standard];
                    }
                    else
                                                                                                    // Company has a self-declared rule set => use it
                    {
                        agreementTypeEnum = (EgenmeldingsTypeEnum)companyCargo.EgenRegel;
                        acCargo = agreementTypeEnum == EgenmeldingsTypeEnum.Standard ? absenceCheckCargoList[EgenmeldingsTypeEnum.Standard] : absenceCheckCargoList[EgenmeldingsTypeEnum.InkluderendeArbeidsliv];
                        checkFromDate = companyCargo.EgenRegelFraDato;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av fraværssjekk for egenmelding", ex);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }

            Log.TraceExit(acCargo);
            return acCargo;
        }

        /// <summary>
        /// Lists the calculated absence for the positions within the given dates, limited to the given absencecodes.
        /// </summary>
        /// <param name="positionsIdList"> The positions to fetch calculated absence for.</param>
        /// <param name="dates"> The date interval to fetch calculated absence within.</param>
        /// <param name="absenceCodes"> The absencecodes to include.</param>
        /// <param name="transaction"> The transaction object.</param>
        /// <returns>A list of calculated absences</returns>
        public List<BeregnetFravaerCargo> ListCalculatedAbsence(List<long> positionsIdList, DateTimeInterval dates, List<int> absenceCodes, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, dates, absenceCodes, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            List<BeregnetFravaerCargo> results;
            try
            {
                results = _sqlDb.ListCalculatedAbsence(positionsIdList, dates, absenceCodes, dbLink);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av beregnet fravær til fraværssjekk", ex);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }

            Log.TraceExit(results);
            return results;
        }



        /// <summary>
        /// Performs a check of the employee's planned vacations between two dates (fraDato-tilDato)
        /// to see if there are any absences planned on dates where the employee should actually 
        /// be working and not be absent. E.g. planned on weekends, or planned on any other working day 
        /// marked as NotWorking in the employee's vacationyear.
        /// </summary>
        /// <param name="absencePlanList">The plan of planned absence dates for the employee to iterate.</param>
        /// <param name="remainingVacationYear">The DateTimeInterval from the start and end date of the employee's remaining vacationyear.</param>
        /// <param name="absenceCodeCargo">The absence code ID to find out if the absence is part time or all-day absence</param>
        /// <param name="deviationCalendarMap">The employee's calendar for the above set duration (startDate to endDate - typically one year since the above parameter was set to one year).</param>
        /// <param name="calculationSchemas">All calculationschemes the employee has scheduled for the above duration.</param>
        /// <returns>Number of vacation days this list documents.</returns>
        public double PlannedVacationDaysForEmployee(List<FravaersPlanCargo> absencePlanList,
            List<FravaersPlanCargo> fpNewCargoList, List<FravaersPlanCargo> fpOriginalCargoList, DateTimeInterval remainingVacationYear,
            FravaerskodeCargo absenceCodeCargo, List<AnsattAvvikKalenderCargo> deviationCalendarMap, List<BeregningsskjemaCargo> calculationSchemas)
        {
            var plannedVacations = AddNewOrReplaceModifiedPlannedVacation(absencePlanList, fpOriginalCargoList, fpNewCargoList);
            return PlannedVacationDaysForEmployee(plannedVacations, remainingVacationYear, absenceCodeCargo,
                    deviationCalendarMap, calculationSchemas);
        }

        public double PlannedVacationForEmployee(List<FravaersPlanCargo> absencePlanList,
            List<FravaersPlanCargo> fpNewOrModifiedPlansList, List<FravaersPlanCargo> fpOriginalPlansList,
            DateTimeInterval vacationYear, AbsenceSaveHelper absenceSaveHelper,
            VisningsModusEnum daysOrHours, AbsenceCheckTypeEnum checkType)
        {
            // Only the part of the vacation year from today onward is counted here. Days before
            // today are counted by GetPastVacationDays.
            var remainingVacationYear = new DateTimeInterval(TimeProvider.CurrentTime.Today(), vacationYear.End);
            var plansInAbsenceSaveHelper = SanitizeAbsencesList(absencePlanList);
            var newOrModifiedPlans = SanitizeAbsencesList(fpNewOrModifiedPlansList);
            var originalPlans = SanitizeAbsencesList(fpOriginalPlansList);
            // Plans already held by the helper are replaced by their new or modified versions.
            // Stored plans that match a changed plan under UpdatedAbsenceComparer are dropped, and
            // the changed plans are then appended, so every plan is counted once.
            var plannedVacations = plansInAbsenceSaveHelper.Except(newOrModifiedPlans, new UpdatedAbsenceComparer()).ToList().Concat(newOrModifiedPlans).ToList();
            // New plans are those with no match among the stored plans. Plans that do match are
            // treated as modified and kept in the next list.
            var newVacations = newOrModifiedPlans.Except(originalPlans, new UpdatedAbsenceComparer()).ToList();
            var modifiedVacations = newOrModifiedPlans.Intersect(originalPlans, new UpdatedAbsenceComparer()).ToList();

            // If we decrease number of days we don't pass into the function PlannedVacationDaysForEmployee(), since mixup can be made in PlannedVacationDaysForEmployee(). This case could happen when we modify a new vacation (isNew = true)
            double numberOfVacationDaysPlanned = daysOrHours == VisningsModusEnum.Days ?
                        PlannedVacationDaysForEmployee(plannedVacations, remainingVacationYear, absenceSaveHelper.AbsenceCodeCargo, absenceSaveHelper.DeviationsMapAcrossPositions, absenceSaveHelper.CalculationSchemasMap) :
                        PlannedVacationHoursForEmployee(plannedVacations, remainingVacationYear, absenceSaveHelper.DeviationsMapAcrossPositions, absenceSaveHelper.CalculationSchemasMap);

            // The total is the adjusted balance from the part of the year that has passed plus the
            // planned amount from today to the end of the vacation year. It is given in days or
            // hours, according to daysOrHours.
            return GetPastVacationDays(newVacations, originalPlans,modifiedVacations, vacationYear, absenceSaveHelper, daysOrHours, checkType) + numberOfVacationDaysPlanned;
        }

        private double GetPastVacationDays(List<FravaersPlanCargo> newPlans, List<FravaersPlanCargo> originalPlans,
            List<FravaersPlanCargo> modifiedPlans, DateTimeInterval vacationYear, AbsenceSaveHelper absenceSaveHelper, VisningsModusEnum daysOrHours, AbsenceCheckTypeEnum checkType)
        {
            var today = TimeProvider.CurrentTime.Today();
            // Start from the stored balance on the employee: vacation taken for CheckVacation, or the
            // unpaid vacation balance for the other check type.
            double pastVacationDays = checkType == AbsenceCheckTypeEnum.CheckVacation
                ? absenceSaveHelper.EmployeeCargo.VacationTaken : absenceSaveHelper.EmployeeCargo.VacationWithoutPayBalance;

            // When the vacation year starts today, no part of it has passed, so the stored balance
            // is used without adjustment.
            if (vacationYear.Start == today)
            {
                return pastVacationDays;
            }

            // The part of the vacation year that has passed runs from its start to yesterday,
            // inclusive.
            DateTimeInterval vacationYearUntilNow = new DateTimeInterval(vacationYear.Start, today.AddDays(-1));

            double days = daysOrHours == VisningsModusEnum.Days ?
               PlannedVacationDaysForEmployee(newPlans, vacationYearUntilNow, absenceSaveHelper.AbsenceCodeCargo, absenceSaveHelper.DeviationsMapAcrossPositions, absenceSaveHelper.CalculationSchemasMap) :
                PlannedVacationHoursForEmployee(newPlans, vacationYearUntilNow, absenceSaveHelper.DeviationsMapAcrossPositions, absenceSaveHelper.CalculationSchemasMap);

            double originalDays = daysOrHours == VisningsModusEnum.Days ?
                PlannedVacationDaysForEmployee(originalPlans, vacationYearUntilNow, absenceSaveHelper.AbsenceCodeCargo, absenceSaveHelper.DeviationsMapAcrossPositions, absenceSaveHelper.CalculationSchemasMap) :
                 PlannedVacationHoursForEmployee(originalPlans, vacationYearUntilNow, absenceSaveHelper.DeviationsMapAcrossPositions, absenceSaveHelper.CalculationSchemasMap);

            double modifiedDays = daysOrHours == VisningsModusEnum.Days ?
             PlannedVacationDaysForEmployee(modifiedPlans, vacationYearUntilNow, absenceSaveHelper.AbsenceCodeCargo, absenceSaveHelper.DeviationsMapAcrossPositions, absenceSaveHelper.CalculationSchemasMap) :
                 PlannedVacationHoursForEmployee(modifiedPlans, vacationYearUntilNow, absenceSaveHelper.DeviationsMapAcrossPositions, absenceSaveHelper.CalculationSchemasMap);

            // Remove what the stored plans contribute to the passed part of the year, then add
            // what the new and modified plans contribute. Example: a balance of 10 with stored
            // plans counting 3 and modified plans counting 2 gives 10 - 3 + 2 = 9.
            pastVacationDays -= originalDays;
            pastVacationDays += (modifiedDays + days);
            return pastVacationDays;
        }

        private List<FravaersPlanCargo> SanitizeAbsencesList(List<FravaersPlanCargo> absenceList)
        {
            if (absenceList == null)
            {
                return new List<FravaersPlanCargo>();
            }

            // A null list becomes empty and null entries are removed, so the set operations below
            // never see null.
            return absenceList.Where(x => x != null).ToList();
        }

        private double GetPlannedVacationDays(List<FravaersPlanCargo> absencePlanList, DateTimeInterval absencePeriod,
            List<BeregningsskjemaCargo> calculationSchemas, List<AnsattAvvikKalenderCargo> deviationCalendarMap,
            FravaerskodeCargo absenceCodeCargo)
        {
            double retVal = 0;

            var iterator = absencePeriod.Start;
            while (iterator <= absencePeriod.End)
            {
                // Several plans can cover the same date. Each date is counted once, using the
                // largest value any single plan gives for that date, so overlapping plans are not
                // summed.
                var absenceOnDate = absencePlanList.Where(x => new DateTimeInterval(x.FraDato, x.TilDato).DateExistsInsideIntervalInclusive(iterator));
                double summedNumberOfDaysForDayConsideringAllAbsences = 0;
                double calculatedNumberOfDaysPerAbsence = 0;

                foreach (var absencePlan in absenceOnDate)
                {
                    // The calendar row must match both the date and the position of the plan. A
                    // plan with no calendar row for a date adds nothing for that date.
                    var scheduledWorkDayInformation = deviationCalendarMap.Find(x => x.Dato == iterator && x.AnsattNr == absencePlan.AnsattNr);

                    if (scheduledWorkDayInformation != null)
                    {
                        calculatedNumberOfDaysPerAbsence = CountNumberOfDaysOneCalculationScheme(scheduledWorkDayInformation, calculationSchemas, absencePlan, absenceCodeCargo);

                        // Keep the maximum instead of adding, so that two plans on one day (for
                        // example a half-day and a full-day plan) give 1 day and not 1.5.
                        if (calculatedNumberOfDaysPerAbsence > summedNumberOfDaysForDayConsideringAllAbsences)
                        {
                            summedNumberOfDaysForDayConsideringAllAbsences = calculatedNumberOfDaysPerAbsence;
                        }
                    }
                }

                retVal += summedNumberOfDaysForDayConsideringAllAbsences;

                iterator = iterator.AddDays(1);
            }

            return retVal;
        }

        /// <summary>
        /// Sums the amount of days a list of plans documents the employee is planned absent in the vacationyear, and filters out the intervals of that list which is overlapping the vacationyear
        /// The function AbsenceCheckHelper.ListAbsencePeriodsWithinLimits messes with the function PlannedVacationDaysForEmployee() when used in the function PlannedVacationForEmployee() [DateTimeInterval vacationYear parameter],
        /// thus we don't use that functionality from e.g. function PlannedVacationForEmployee().
        /// </summary>
        /// <param name="absencePlanList">The plan of planned vacations for the employee to iterate.</param>
        /// <param name="remainingVacationYear">The DateTimeInterval from the start and end date of the employee's remaining vacationyear.</param>
        /// <param name="deviationCalendarMap">The employee's calendar for the above set duration (startDate to endDate - typically one year since the above parameter was set to one year).</param>
        /// <param name="calculationSchemas">The calculation information for the most popular calculationscheme for the employee on the date the absenceCheckService is run.</param>
        /// <returns>Number of vacation days this list documents.</returns>
        public double PlannedVacationDaysForEmployee(List<FravaersPlanCargo> absencePlanList, DateTimeInterval remainingVacationYear,
            FravaerskodeCargo absenceCodeCargo, List<AnsattAvvikKalenderCargo> deviationCalendarMap, List<BeregningsskjemaCargo> calculationSchemas)
        {
            Log.TraceEntry(absencePlanList, remainingVacationYear, absenceCodeCargo, deviationCalendarMap, calculationSchemas);
            // Finds all periods which is within the employee's current "ferieaar" period.
            var absencePeriodsWithinRemainingVacationYear = AbsenceCheckHelper.ListAbsencePeriodsWithinLimits(absencePlanList.Select(x => new DateTimeInterval(x.FraDato, x.TilDato)).ToList(), remainingVacationYear);
            try
            {
                double numberOfVacationDays = 0;

                // Run through all absence periods which is within the employee's current "ferieaar" period.
                foreach (var absencePeriod in absencePeriodsWithinRemainingVacationYear)
                {
                    numberOfVacationDays += GetPlannedVacationDays(absencePlanList, absencePeriod, calculationSchemas, deviationCalendarMap, absenceCodeCargo);
                }

                Log.TraceExit(numberOfVacationDays);
                return numberOfVacationDays;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure counting the amount of planned holidays for the employee", ex);
                throw;
            }
        }

        /// <summary>
        /// Counts the amount of days the schema for the employee has available.
        /// </summary>
        /// <param name="schemeToCalculateBy">The schema to extract number of days from, if a calculated number for a day is wanted.</param>
        /// <param name="calculationSchemas">The calculationschemas for the above schema and the it's parent schema containing the amount of hours to use in the calculation.</param>
        /// <param name="absencePlan">The information about the plan for when the the employee was on vacation.</param>
        /// <returns>Double - The amount of days this absence documents.</returns>
        private double CountNumberOfDaysOneCalculationScheme(AnsattAvvikKalenderCargo schemeToCalculateBy, List<BeregningsskjemaCargo> calculationSchemas,
            FravaersPlanCargo absencePlan, FravaerskodeCargo absenceCodeCargo)
        {
            var retVal = 0.0;
            var calcSchema =
                calculationSchemas.Find(s => s.SkjemaNr == schemeToCalculateBy.MSkjemaNr);

            // A calendar schema number with no matching calculation schema counts 0 days.
            if (calcSchema != null)
            {
                // A full-day plan counts the schema's fixed vacation days when that setting is on.
                // Otherwise it counts 1 on a working schema and 0 on any other schema. A plan that
                // is not full-day is counted by its share of the schema length.
                if (absencePlan.IsAllDayAbsence)
                {
                    if (calcSchema.UseFixedValueForVacation)  // Check if the scheme use default hours on vacation
                    {
                        retVal += calcSchema.NumberOfDays;
                    }
                    else if (calcSchema.IsWorkingSchema)        /// Check i the calendar scheme is a workingSchema used in attends.
                    {
                        retVal++;
                    }
                }
                else     // Not All day absence. We need the length of the schema and figure out if half or full day absence
                {
                    retVal += CountNonFullDayVacationDays(absencePlan, calcSchema, absenceCodeCargo);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Performs a check of the employee's planned vacations between two dates (fraDato-tilDato)
        /// to see if there are any absences planned on dates where the employee should actually 
        /// be working and not be absent. E.g. planned on weekends, or planned on any other working day 
        /// marked as NotWorking in the employee's vacationyear.
        /// </summary>
        /// <param name="absencePlanList">The plan of planned absence dates for the employee to iterate.</param>
        /// <param name="remainingVacationYear">The DateTimeInterval from the start and end date of the employee's remaining vacationyear.</param>
        /// <param name="deviationCalendarMap">The employee's calendar for the above set duration (startDate to endDate - typically one year since the above parameter was set to one year).</param>
        /// <param name="calculationSchemas">The calculation information for the most popular calculationscheme for the employee on the date the absenceCheckService is run.</param>
        /// <returns>Double - The amount of hours this list documents.</returns>
        public double PlannedVacationHoursForEmployee(List<FravaersPlanCargo> absencePlanList, List<FravaersPlanCargo> fpNew, List<FravaersPlanCargo> fpOriginal, DateTimeInterval remainingVacationYear, List<AnsattAvvikKalenderCargo> deviationCalendarMap, List<BeregningsskjemaCargo> calculationSchemas)
        {
            var plannedVacations = AddNewOrReplaceModifiedPlannedVacation(absencePlanList, fpOriginal, fpNew);
            return PlannedVacationHoursForEmployee(plannedVacations, remainingVacationYear, deviationCalendarMap, calculationSchemas);
        }

        public double PlannedVacationHoursForEmployee(List<FravaersPlanCargo> absencePlanList, DateTimeInterval remainingVacationYear, List<AnsattAvvikKalenderCargo> deviationCalendarMap, List<BeregningsskjemaCargo> calculationSchemas)
        {
            Log.TraceEntry(absencePlanList, remainingVacationYear, deviationCalendarMap, calculationSchemas);
            try
            {
                double numberOfHours = 0;

                // Run through all absence dates
                foreach (var absence in absencePlanList)
                {
                    // Get the length of the period of absence given, limited within the given dates
                    var dateLimits = AbsenceFromAndToDateLimitedWithinCurrentVacationYear(absence, remainingVacationYear);

                    //need to split up the interval into dateIterator values
                    var iterator = dateLimits.Start;
                    while (iterator <= dateLimits.End)
                    {
                        var scheduledWorkDayInformation = deviationCalendarMap.Find(x => x.Dato == iterator && x.AnsattNr == absence.AnsattNr);
                        // scheduledWorkDayInformation is null when no calendar row matches the
                        // date and position. Such a date adds no hours.
                        var scheduledWorkShema = scheduledWorkDayInformation == null ? null : calculationSchemas.Find(x => x.SkjemaNr == scheduledWorkDayInformation.MSkjemaNr);

                        if (scheduledWorkShema != null)
                        {
                            numberOfHours += CountNumberOfHoursOneCalculationScheme(scheduledWorkShema);
                        }

                        iterator = iterator.AddDays(1);
                    }
                }

                Log.TraceExit(numberOfHours);
                return numberOfHours;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure counting the amount of planned holidays for the employee", ex);
                throw;
            }
        }

        /// <summary>
        /// Limit the given datetime dateinterval which is given in absence cargo, within the first and last day of the vacationyear
        /// </summary>
        /// <param name="absence">The absence cargo holding the absence's date interval.</param>
        /// <param name="remainingVacationYear">The datetime dateinterval to limit the absence dates within.</param>
        /// <returns>A limited datetime dateinterval.</returns>
        private DateTimeInterval AbsenceFromAndToDateLimitedWithinCurrentVacationYear(FravaersPlanCargo absence, DateTimeInterval remainingVacationYear)
        {
            var startDate = absence.FraDato < remainingVacationYear.Start ? remainingVacationYear.Start : absence.FraDato;
            var endDate = absence.TilDato > remainingVacationYear.End ? remainingVacationYear.End : absence.TilDato;
            return new DateTimeInterval(startDate, endDate);
        }

        /// <summary>
        /// From the calculationschema name find out how long the work day is in hours
        /// </summary>
        /// <param name="calculationSchema">the calculation schema</param>
        /// <returns>How long the work day is in hours</returns>
        private double CountNumberOfHoursOneCalculationScheme(BeregningsskjemaCargo calculationSchema)
        {
            var retVal = 0.0;

            // Check if the scheme use default hours on vacation and return those hours
            if (calculationSchema.UseFixedValueForVacation)
            {
                // Schemes that use a fixed value for vacation count their configured
                // NumberOfHours. Otherwise the working length of the schema is used.
                retVal = calculationSchema.NumberOfHours.ConvertTimePartFromDateToNumberOfHoursIn100s();
            }
            // Else extract the length of the schema from the calculationSchema cargo, if the cargo has content.
            else
            {
                // DateTime.MinValue.TimeOfDay defaults to 00:00 
                if (calculationSchema.SkjemaArbLengde.TimeOfDay > DateTime.MinValue.TimeOfDay)
                {
                    retVal = calculationSchema.SkjemaArbLengde.ConvertTimePartFromDateToNumberOfHoursIn100s();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Find out of the corresponding schema to the vacation (ansattavvik) is a working schema or not
        /// </summary>
        /// <param name="absencePlan">The plan of absence to find out if it's an all day vacation or not.</param>
        /// <param name="date">The specific day the vacation belongs to. Used for finding out how long the stated vacation was if it wasn't an all-day absence.</param>
        /// <param name="absenceCodeCargo">The absence code ID to find out if the absence is part time or all-day absence.</param>
        /// <param name="deviationCalendar">To find the schema for the specific employee, used in counting the sum of the length of the schema if the vacation wasn't an all-day absence.</param>
        /// <param name="calculationSchemas">Holds the schemas to use for the parent position, used in counting the sum of the length of the schema if the vacation wasn't an all-day absence. </param>
        /// <returns>The number of vacation days the absence counts on the day.</returns>
        public double CountNumberOfVacationDaysForWorkingDaysOnSingleDay(FravaersPlanCargo absencePlan, DateTime date, FravaerskodeCargo absenceCodeCargo, AnsattAvvikKalenderCargo deviationCalendar, List<BeregningsskjemaCargo> calculationSchemas)
        {

            Log.TraceEntry(absencePlan, date, absenceCodeCargo, deviationCalendar, calculationSchemas);
            double retVal = 0;

            try
            {
                var calcSchema =
                    calculationSchemas.Find(s => s.SkjemaNr == deviationCalendar.MSkjemaNr);

                // With no matching schema the result is 0, whatever kind of plan it is.
                if (calcSchema == null)
                {
                    return 0;
                }
                else if (!absencePlan.IsAllDayAbsence)      // Not All day absence. We need the length of the schema and figure out if half or full day absence
                {
                    retVal = CountNonFullDayVacationDays(absencePlan, calcSchema, absenceCodeCargo);
                }
                else if (calcSchema.UseFixedValueForVacation)  // Check if the scheme use default hours on vacation
                {
                    retVal = calcSchema.NumberOfDays;
                }
                else if (calcSchema.IsWorkingSchema)        /// Check i the calendar scheme is a workingSchema used in attends.
                {
                    retVal = 1;
                }
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                Log.TraceExit(retVal);
            }
        }

        internal double CountNonFullDayVacationDays(FravaersPlanCargo absencePlan, BeregningsskjemaCargo schema, FravaerskodeCargo absenceCodeCargo)
        {
            Log.TraceEntry(absencePlan, schema, absenceCodeCargo);
            try
            {
                double vacationDays = 0;

                var schemaArbLengde = schema.SkjemaArbLengde.ConvertTimePartFromDateToNumberOfHoursIn100s();
                var differenceInHours = (absencePlan.TilKl - absencePlan.FraKl);
                // Hours absent as a share of the schema's working length, in percent. Example:
                // 08:00 to 11:45 is 3.75 hours; on a 7.5 hour schema that is 3.75 * 100 / 7.5 =
                // 50. Only the hours and minutes of the difference are kept, so a span of a full
                // day or more is not counted as such.
                var percent = new DateTime(2000, 1, 1, differenceInHours.Hours, differenceInHours.Minutes, 0).ConvertTimePartFromDateToNumberOfHoursIn100s() * 100 / schemaArbLengde;

                // The thresholds come from the absence code: at or above the full-day percent
                // counts 1 day, at or above the half-day percent counts 0.5, anything lower counts
                // 0. The full-day test runs first, so a percent that meets both thresholds counts
                // as a whole day.
                if (percent >= absenceCodeCargo.FravaerskodeHelFravdag)
                {
                    vacationDays = 1;
                }
                else if (percent >= absenceCodeCargo.FravaerskodeHalvFravdag)
                {
                    vacationDays = 0.5;
                }
                else
                {
                    vacationDays = 0;
                }

                Log.TraceExit(vacationDays);
                return vacationDays;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        // Used in Feature test FravaersPlan; to overview that the total taken vacation is refreshed correctly after moving vacations from one employee to another.
        public double CountVacationForWorkingDaysInPeriod(List<FravaersPlanCargo> absencePlan, bool countVacationInDays)
        {
            return CountVacationForWorkingDaysInPeriod(absencePlan, countVacationInDays, null);
        }

        internal double CountVacationForWorkingDaysInPeriod(List<FravaersPlanCargo> absencePlan, bool countVacationInDays, ITransactionHelper transaction)
        {
            Log.TraceEntry(absencePlan, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            double retVal = 0;

            try
            {
                // An empty list gives 0 without opening any lookups.
                if (absencePlan.Any())
                {
                    var wtSystemCargoVacationYearStart = _basicDataService.GetWtSystemValue(wtSystemNokkelEnum.ferie_aar_start, dbLink);
                    // The vacation year is the one that contains today.
                    var remainingVacationYear = AbsenceCheckHelper.GetDateIntervalForVacationYear(TimeProvider.CurrentTime.Today(), wtSystemCargoVacationYearStart);

                    // The positions are taken from the plans, so the calendar covers every
                    // position that appears in the list.
                    var positionIds = absencePlan.Select(x => x.AnsattNr).ToList();
                    // The absence code of the first plan is used for the whole list.
                    var absenceCodeId = absencePlan.First().FravaerskodeId;
                    var vacationMarginSetting = _basicDataService.GetWtSystemValue(wtSystemNokkelEnum.ferie_aar_start, dbLink);

                    List<AnsattAvvikKalenderCargo> deviationCalendarMap = _ansattTilordningService.GetCalculationSchemesInDateInterval(positionIds, remainingVacationYear, dbLink);
                    // Both the main and the parent schema numbers are collected. int.MinValue
                    // marks an unset number and is left out.
                    var calculationSchemaIds = deviationCalendarMap.Select(x => x.MSkjemaNr).Concat(deviationCalendarMap.Select(x => x.PSkjemaNr)).Distinct().Where(x => x != int.MinValue).ToList();
                    List<BeregningsskjemaCargo> calculationSchemas = _calculationSchemeService.ListCalculationSchemes(calculationSchemaIds, dbLink).Values.ToList();

                    var absenceCodeCargo = _absenceCodeService.GetAbsenceCodeCargoById(absenceCodeId, dbLink);

                    if (countVacationInDays)
                    {
                        retVal = PlannedVacationDaysForEmployee(absencePlan, remainingVacationYear, absenceCodeCargo, deviationCalendarMap, calculationSchemas);
                    }
                    else
                    {
                        retVal = PlannedVacationHoursForEmployee(absencePlan, remainingVacationYear, deviationCalendarMap, calculationSchemas);
                    }
                }

                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }
        }

        public double CountNumberOfVacationHoursForWorkingDaysInPeriod(long positionId, DateTime fromDate, DateTime toDate)
        {
            return CountNumberOfVacationHoursForWorkingDaysInPeriod(positionId, fromDate, toDate, null);
        }

        internal double CountNumberOfVacationHoursForWorkingDaysInPeriod(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            var dbLink = DataHelper.GetTransactionObject(transaction);
            try
            {
                List<AnsattAvvikKalenderCargo> deviationCalendarMap = _ansattTilordningService.GetCalculationSchemesInDateInterval(new List<long> { positionId }, new DateTimeInterval(fromDate, toDate), dbLink);
                var calculationSchemaIds = deviationCalendarMap.Select(x => x.MSkjemaNr).Concat(deviationCalendarMap.Select(x => x.PSkjemaNr)).Distinct().Where(x => x != int.MinValue).ToList();
                List<BeregningsskjemaCargo> calculationSchemas = _calculationSchemeService.ListCalculationSchemes(calculationSchemaIds, dbLink).Values.ToList();
                double retVal = CountNumberOfVacationHoursForWorkingDaysInPeriodFromMaps(positionId, fromDate, toDate, deviationCalendarMap, calculationSchemas);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    dbLink.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    dbLink.FinalizeTransaction();
                }
            }
        }

        public double CountNumberOfVacationHoursForWorkingDaysInPeriodFromMaps(long positionId, DateTime fromDate, DateTime toDate, List<AnsattAvvikKalenderCargo> deviationCalendarMap, List<BeregningsskjemaCargo> calculationSchemas)
        {
            Log.TraceEntry(positionId, fromDate, toDate);
            try
            {
                double retVal = 0;
                // The comparison uses only the date part, so times of day on fromDate and toDate
                // do not narrow the range.
                foreach (var schema in deviationCalendarMap.Where(x => x.Dato.Date >= fromDate.Date && x.Dato.Date <= toDate.Date))
                {
                    var calcSchema = calculationSchemas.Find(s => s.SkjemaNr == schema.MSkjemaNr);
                    if (calcSchema == null)
                    {
                        continue;
                    }

                    // Check if the scheme use default hours on vacation and grab them from the holiday section of the calcSchema cargo
                    if (calcSchema.UseFixedValueForVacation)
                    {
                        retVal += calcSchema.NumberOfHours.ConvertTimePartFromDateToNumberOfHoursIn100s();
                    }
                    // Else grab the length of the schema from the holiday section of the calcSchema cargo, if it has content
                    else
                    {
                        // DateTime.MinValue.TimeOfDay defaults to 00:00
                        if (calcSchema.SkjemaArbLengde.TimeOfDay > DateTime.MinValue.TimeOfDay)
                        {
                            retVal += calcSchema.SkjemaArbLengde.ConvertTimePartFromDateToNumberOfHoursIn100s();
                        }
                    }
                }
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        private List<FravaersPlanCargo> AddNewOrReplaceModifiedPlannedVacation(List<FravaersPlanCargo> fpPreviouslyPlannedList,
            List<FravaersPlanCargo> fpModifiedCargoList, List<FravaersPlanCargo> fpNew)
        {
            // Stored plans that match a modified plan under UpdatedAbsenceComparer are removed,
            // then the new plans are appended. The second parameter is the list that gets removed,
            // and the third is the list that gets added.
            return fpPreviouslyPlannedList.Except(fpModifiedCargoList, new UpdatedAbsenceComparer()).Concat(fpNew).ToList();
        }
    }
}
