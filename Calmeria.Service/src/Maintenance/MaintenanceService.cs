/*
 * Turns a day's registrations edited on a maintenance page into saved changes, and builds the
 * display data that page needs. SaveDaysRegistrations loads the stored day list and applies the UI
 * list to it: it updates entries by sequence number and type, deletes entries, adds new ones and
 * fits overtime times. It then saves scheme changes, the registrations and the extras in one
 * transaction, and runs job-status export only afterwards, returning any export failure as a
 * message. Other methods describe registration types, turn URL parameters into a date, and list
 * extras with their job and cost-center names. Several public methods pass a null transaction to
 * an internal overload; the hand-written ones abort a local transaction on failure and finalize it
 * in finally, leaving a caller-supplied one for the caller to end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Korreksjon;
using Calmeria.Cargo.Maintenance;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.Maintenance;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Jobb;
using Calmeria.Service.ShiftService;
using Calmeria.Service.Beregning;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Integration.Export;

namespace Calmeria.Service.Maintenance
{
    /// <summary>
    /// Each instance creates its own set of collaborating services in readonly fields, so they are
    /// fixed for the life of the object; the static helpers here use none of them.
    /// </summary>
    public class MaintenanceService : AbstractService
    {
        /// <summary>
        /// Sequence number the UI list uses for registrations that are not yet stored.
        /// AddNewVisDagRegistrations creates entries only for UI items carrying it,
        /// DeleteRegistrations never matches it against stored entries, and CreateInnRegistrering
        /// receives it for two of its arguments.
        /// </summary>
        private const int NewRegistration = -1;

        /// <summary>
        /// Static so that the static helpers, such as GetNormalWorkHoursForScheme, can trace
        /// through the same logger as the instance methods.
        /// </summary>
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ResultatService));

		private readonly PeriodService _periodService = new PeriodService();
        private readonly JobbService _jobbService = new JobbService();
        private readonly ShiftService.ShiftService _shiftService = new ShiftService.ShiftService();
        private readonly AnsattTilordningService _ansattTilordningService = new AnsattTilordningService();
        private readonly GrunndataService _grunndataService = new GrunndataService();
        private readonly ExportService _exportService = new ExportService();
        private readonly FravaerskodeService _fravaerskodeService = new FravaerskodeService();
        private readonly KorreksjonService _korreksjonService = new KorreksjonService();
        private readonly TilleggService _tilleggService = new TilleggService();
        private readonly EmployeeService _employeeService = new EmployeeService();
        private readonly OppsettService _oppsettService = new OppsettService();
        private readonly ResultatService _resultatService = new ResultatService();
        private readonly SikkerhetService _sikkerhetService = new SikkerhetService();
        private readonly RegistreringService _registreringService = new RegistreringService();
        private readonly BrukerService _brukerService = new BrukerService();

		/// <summary>
        ///     Hent beskrivelsen av en registreringstype
        /// </summary>
        /// <param name="regCargo"></param>
        /// <param name="overtimeCodesMap"></param>
        /// <param name="absenceCodesMap"></param>
        /// <param name="costCenterCodesMap"></param>
        /// <returns></returns>
        public string GetRegistrationTypeDescription(RegistreringCargo regCargo,
            Dictionary<int, string> overtimeCodesMap = null,
            Dictionary<int, string> absenceCodesMap = null,
            Dictionary<long, string> costCenterCodesMap = null)
        {
            // A null transaction makes the internal overload create, abort and finalize its own
            // transaction for the single job lookup it may need.
            return GetRegistrationTypeDescription(regCargo, null, overtimeCodesMap, absenceCodesMap, costCenterCodesMap);
        }

        /// <summary>
        /// Maps a registration to display text by its type. For overtime, absence and cost-center
        /// types it looks the code up in the matching optional map and falls back to the code's
        /// number, so overtime code 12 missing from the map (or with no map at all) gives "12". The
        /// job types read the job name through the job service, which is why a transaction is
        /// needed. Any type not listed in the switch, such as plain in or out, returns the empty
        /// string.
        /// </summary>
        internal string GetRegistrationTypeDescription(RegistreringCargo regCargo, ITransactionHelper transaction,
            Dictionary<int, string> overtimeCodesMap = null,
            Dictionary<int, string> absenceCodesMap = null,
            Dictionary<long, string> costCenterCodesMap = null)
        {
            _log.TraceEntry(regCargo, transaction, overtimeCodesMap, absenceCodesMap, costCenterCodesMap);
            // The abort in catch and the finalize in finally both test the original transaction
            // argument for null, so only a transaction obtained here is ended by this method; a
            // caller's transaction stays open for the caller.
            var localtransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                var returnText = "";

                switch (regCargo.RegistrationType)
                {
                    case RegistrationTypes.OVERTIME:
                        // Comparing the null-conditional result with true turns a null map into
                        // false, so a missing map takes the same numeric fallback as a missing
                        // key.
                        returnText = overtimeCodesMap?.ContainsKey(regCargo.RegistrationOvertimeCode) == true
                            ? overtimeCodesMap[regCargo.RegistrationOvertimeCode]
                            : regCargo.RegistrationOvertimeCode.ToString();
                        break;
                    case RegistrationTypes.IN_ABSENCE:
                    case RegistrationTypes.OUT_ABSENCE:
                        returnText = absenceCodesMap?.ContainsKey(regCargo.RegistrationAbsenceCode) == true
                            ? absenceCodesMap[regCargo.RegistrationAbsenceCode]
                            : regCargo.RegistrationAbsenceCode.ToString();
                        break;
                    case RegistrationTypes.CHANGE_COST_CENTER:
                        returnText = costCenterCodesMap?.ContainsKey(regCargo.RegistrationCostCenterId) == true
                            ? costCenterCodesMap[regCargo.RegistrationCostCenterId]
                            : regCargo.RegistrationCostCenterId.ToString();
                        break;
                    // The text joins StempDelNr, the extra quantity and the job name with " - ",
                    // for example part "A1", quantity 2 and job "Lathe" give "A1 - 2 - Lathe".
                    case RegistrationTypes.EXTRA_IN_JOB_PRODUCTION:
                        var jobCA = _jobbService.HentJobb(regCargo.RegistrationJobId, localtransaction);
                        returnText = $"{regCargo.StempDelNr} - {regCargo.RegistrationExtraQuantity} - {jobCA.Navn}";
                        break;
                    case RegistrationTypes.EXTRA_IN_MUSTERING:
                        returnText = $"{regCargo.StempDelNr} - {regCargo.RegistrationExtraQuantity}";
                        break;
                    case RegistrationTypes.START_JOB:
                    case RegistrationTypes.END_JOB:
                    case RegistrationTypes.RESTART_JOB:
                    case RegistrationTypes.STOP_JOB:
                    case RegistrationTypes.CHANGE_JOB:
                    case RegistrationTypes.STOP_JOB_END:
                    case RegistrationTypes.CONTINUE_JOB:
                        // long.MinValue in the job id means no job is set on the registration, so
                        // a fixed resource text is shown and no job lookup is made.
                        if (regCargo.RegistrationJobId == long.MinValue)
                        {
                            returnText = WinTid.Mobil_Meny_ByttJobb;
                        }
                        else
                        {
                            var cargo = _jobbService.HentJobb(regCargo.RegistrationJobId, localtransaction);
                            returnText = cargo.Navn;
                        }
                        break;
                }

                _log.TraceEntry(returnText);
                return returnText;
            }
            catch (Exception e)
            {
                _log.TraceCatch("Failure fetching registration description", e);
                // Only a transaction created by this call is aborted; the exception is then
                // rethrown so the caller sees the original failure.
                if (transaction == null)
                {
					localtransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
					localtransaction.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Get the date given either by a period number or by a day, month and year.
        /// </summary>
        public DateTime? GetValidatedDateFromUrlParameters(int? dayOrPeriodNr, int? month, int? year)
        {
            return GetValidatedDateFromUrlParameters(dayOrPeriodNr, month, year, null);
        }

        /// <summary>
        /// Accepts exactly two shapes of input. A lone dayOrPeriodNr is taken as a period id and
        /// resolves to that period's start date. All three values are taken as day, month and year.
        /// Any other mix, such as day and month without a year or all three null, returns null
        /// without an error.
        /// </summary>
        internal DateTime? GetValidatedDateFromUrlParameters(int? dayOrPeriodNr, int? month, int? year, ITransactionHelper transaction)
        {
            _log.TraceEntry(dayOrPeriodNr, month, year, transaction);
            var localtransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                DateTime? fromDate = null;
                if (dayOrPeriodNr != null && month == null && year == null)
                {
                    // A period id that finds no period raises a ValidationException carrying the
                    // resource message instead of returning null.
                    var periode = _periodService.GetPeriodById(dayOrPeriodNr.Value, localtransaction) ??throw new ValidationException(WinTid.FailedToGetSpecifiedPeriodSelectingLastValidDate);
                    fromDate = periode.FraDato;
                }
                else if(dayOrPeriodNr != null && month != null && year != null)
                {
                    // For example day 15, month 3 and a year within range give that 15 March; an
                    // impossible date or one outside the range throws a ValidationException.
                    fromDate = ParseDateTimeFromYearMonthDayParams(dayOrPeriodNr.Value, month.Value, year.Value);
                }

                _log.TraceExit(fromDate);
                return fromDate;
            }
            catch (Exception e)
            {
                _log.TraceCatch(e);
                if (transaction == null)
                {
					localtransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
					localtransaction.FinalizeTransaction();
                }
            }
        }

        public (List<KorreksjonReturCargo> validationErrorList, string jobStatusExportResultMessage) 
            SaveDaysRegistrations(
            long positionId, string userId, ApplikasjonOppsettCargo authUserAppSetup,
            ChangeDayViewModel changeDayModel, string changeReason, bool skipAutomaticAdjustmentOfRegistrations)
        {
            return SaveDaysRegistrations(positionId, userId, authUserAppSetup, changeDayModel, changeReason, skipAutomaticAdjustmentOfRegistrations, null);
        }

        /// <summary>
        /// Runs in this order: build the modified day list, load the position, save scheme changes,
        /// find jobs needing status export, save the registrations, then save extras, all in one
        /// transaction. Job-status export runs after the transaction block, so a failing export
        /// cannot undo the saved day; its failure comes back as the second tuple item. Validation
        /// problems from the save are returned as the first item.
        /// </summary>
        internal (List<KorreksjonReturCargo> validationErrorList, string jobStatusExportResultMessage) 
            SaveDaysRegistrations(
            long positionId, string userId, ApplikasjonOppsettCargo authUserAppSetup, 
            ChangeDayViewModel changeDayModel, string changeReason, bool skipAutomaticAdjustmentOfRegistrations, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionId, userId, authUserAppSetup, changeDayModel, changeReason, skipAutomaticAdjustmentOfRegistrations, transaction);
            var localtransaction = DataHelper.GetTransactionObject(transaction);
            // Declared outside the try so the export step after the finally block can still read
            // them once the transaction has ended.
            EmployeePositionCargo position;
            List<long> jobsThatNeedStatusExport;
            List<KorreksjonReturCargo> daysSaveValidationErrorList;
            try
            {
                // Applies the UI list to the stored registrations of the day, after running the
                // absence check and moving overtime ahead of a following out registration.
                var daysRegistrations = GetModifiedDailyRegistrations(changeDayModel, positionId, userId,
                    skipAutomaticAdjustmentOfRegistrations, localtransaction);

                position = _employeeService.GetEmployeePositionCargo(positionId, localtransaction);

                // Scheme changes are saved before the registrations, within the same transaction;
                // the step does nothing when the user's setup does not allow editing calculation
                // schemes.
                SaveCalculationSchemeChanges(position, userId, authUserAppSetup, changeDayModel, localtransaction);
                //Jobs that needs to have job status reported must be found before we save the registrations (since they are not comparable pairs after the save)
                jobsThatNeedStatusExport = FindJobsThatNeedJobStatusExport(daysRegistrations, localtransaction);
                // Absence codes are validated first; the returned list holds the validation
                // results reported by the correction service's save.
                daysSaveValidationErrorList = SaveDaysRegistrations(daysRegistrations, changeReason, userId, localtransaction);

                // Extras are replaced last, in the same transaction as the registrations.
                SaveExtraRegistrations(changeDayModel, positionId, userId, authUserAppSetup, localtransaction);
            }
            catch (Exception e)
            {
                _log.TraceCatch(e);
                if (transaction == null)
                {
					localtransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
					localtransaction.FinalizeTransaction();
                }
            }

            // Runs outside the transaction and never throws for export failures, because the
            // called method turns any exception into the returned message.
            var jobExportResultMessage = DoJobStatusExportingIfNeededAndGetResultMessage(
                position.EmployeeId, userId, changeDayModel.Date, jobsThatNeedStatusExport);

            _log.TraceExit((daysSaveValidationErrorList, jobExportResultMessage));
            return (daysSaveValidationErrorList, jobExportResultMessage);
        }

		/// <summary>
        /// Returns null if exports not enabled or no jobs to export, a string describing error if error.
        /// </summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Export does not use a transaction")]
        private string DoJobStatusExportingIfNeededAndGetResultMessage(int employeeId, string userId, DateTime date, 
            List<long> jobsThatNeedStatusExport)
        {
            // Returns null both when there are no jobs to export and when the export succeeds, and
            // returns the failure resource text followed by ": " and the exception message when
            // any step throws. Since every exception is caught here, the save that ran before is
            // never undone by an export problem.
            _log.TraceEntry(userId, jobsThatNeedStatusExport);
            string returnMessage = null;
            try
            {
                //Skip this step if there is nothing to do.
                if (jobsThatNeedStatusExport.IsNullOrEmpty())
                {
                    _log.TraceExit(returnMessage);
                    return returnMessage;
                }
                
                BrukerCargo userInfo = null;
                try
                {
                    // An InvalidUserIdException leaves userInfo null and the export still goes
                    // ahead with the remaining user details.
                    userInfo = new BrukerService().HentBruker(userId);
                }
                catch(InvalidUserIdException) { }

                // The user information is built from the employee id and the user id; the
                // remaining constructor arguments are left null or zero.
                var currentUser = new BrukerInformasjon(employeeId, userId, null, userId, null, 0, userInfo, null);

                // The employee id is passed to the export as its string form.
                _exportService.DoJobStatusExporting(date, currentUser, employeeId.ToString(), jobsThatNeedStatusExport);

                _log.TraceExit(returnMessage);
                return returnMessage;
            }
            catch (Exception e)
            {
                _log.TraceCatch("Maintenance job status export failure", e);
                return WinTid.JobStatusExportFailure + ": " + e.Message;
            }
        }
        
        /// <summary>
        /// Applies the UI list to the stored day list in place. Existing entries are updated first,
        /// so overtime fitting sees the UI times. Deletion runs next and removes every stored entry
        /// whose sequence number the UI list lacks; running it after the additions would also test
        /// the newly added entries. New entries are added last.
        /// </summary>
        public void UpdateDaysRegistrationsUsingRegistrationsFromUI(
            DagsRegistreringCargo original, List<BaseRegistrationViewModel> registrationsFromUI, 
            long positionId, string userId, DateTime selectedDate, DateTime normalWorkHoursStart, 
            BeregningsskjemaCargo attendanceScheme, bool skipAutomaticAdjustmentOfRegistrations, ITransactionHelper t)
        {
            UpdateRegistrations(registrationsFromUI, original, selectedDate, normalWorkHoursStart, attendanceScheme, t);
            DeleteRegistrations(registrationsFromUI, original);
            AddNewVisDagRegistrations(registrationsFromUI, original, positionId, userId, selectedDate, attendanceScheme);
            if(skipAutomaticAdjustmentOfRegistrations)
            {
                return;
            }
            // With skipAutomaticAdjustmentOfRegistrations set, the list is left exactly as edited
            // and UpdateAllRegistrerings is not called.
            original.UpdateAllRegistrerings();
        }

        /// <summary>
        /// Places the zone's absence-zone start and end times of day on the given date and shifts
        /// each by its day offset, with an unset offset (int.MinValue) counting as zero. A null
        /// zone is replaced by a new default cargo. For example start 22:00 with offset 0 and end
        /// 06:00 with offset 1 give 22:00 on the date to 06:00 on the next day.
        /// </summary>
        public static DateTimeInterval GetNormalWorkHoursForScheme(DateTime date, BeregningSkjemaSonerCargo zoneCargo)
        {
            _log.TraceEntry(date, zoneCargo);

            zoneCargo = zoneCargo ?? new BeregningSkjemaSonerCargo();

            //Get days
            var zoneStartDays = zoneCargo.StartDag == int.MinValue ? 0 : zoneCargo.StartDag;
            var zoneEndDays = zoneCargo.SluttDag == int.MinValue ? 0 : zoneCargo.SluttDag;

            //Get dates
            var startDate = date.Date.Add(zoneCargo.FravaerSoneStart.TimeOfDay).AddDays(zoneStartDays);
            var endDate = date.Date.Add(zoneCargo.FravaerSoneSlutt.TimeOfDay).AddDays(zoneEndDays);
            var interval = new DateTimeInterval(startDate, endDate);

            _log.TraceExit(interval);
            return interval;
        }

        /// <summary>
        /// Decides which working day a registration belongs to. The selected date is returned
        /// unless the registration falls on another calendar day and a scheme is given. The day is
        /// taken to start at the selected date plus (or, for a negative extension, minus) the
        /// scheme's day-extension time. With a 04:00 extension and selected day D, a registration
        /// at 02:00 on D+1 stays on D, 23:00 on D−1 moves to D−1, and 05:00 on D+1 moves to D+1.
        /// </summary>
        public static DateTime GetDateRegistrationBelongsTo(DateTime selectedDate, DateTime registrationDate,
            BeregningsskjemaCargo attendanceSchemeCargo)
        {
            var date = selectedDate;
            // The registration's date part is compared with the whole selectedDate, so
            // selectedDate is expected to be a date at midnight; any time part would make every
            // registration count as another day.
            if (registrationDate.Date.CompareTo(selectedDate) != 0 && attendanceSchemeCargo != null)
            {
                //Get days
                var dayStart = attendanceSchemeCargo.IsNegativeDayExtension
                    ? selectedDate.Subtract(attendanceSchemeCargo.DognUtvidelse.TimeOfDay)
                    : selectedDate.Add(attendanceSchemeCargo.DognUtvidelse.TimeOfDay);

                if (registrationDate < dayStart)
                {
                    date = date.AddDays(-1);
                }

                if (dayStart.AddDays(1) < registrationDate)
                {
                    date = date.AddDays(1);
                }
            }

            return date;
        }

        /// <summary>
        /// Does nothing unless the user's setup allows editing calculation schemes; otherwise it
        /// hands the chosen attendance and production scheme numbers to SaveCalculationSchemes.
        /// </summary>
        private void SaveCalculationSchemeChanges(EmployeePositionCargo positionCargo, string userId, 
            ApplikasjonOppsettCargo authUserAppSetup, ChangeDayViewModel changeDayModel, ITransactionHelper t)
        {
            if (!authUserAppSetup.AllowEditCalculationScheme)
            {
                return;
            }

            // A scheme not chosen in the model becomes int.MinValue, the same value
            // SaveCalculationSchemes uses when the position has no current scheme, so that pair
            // compares equal and no change is saved.
            var newAttenSchemeNr = changeDayModel.Schemes.AttendanceSchemeNr.GetValueOrDefault(int.MinValue);
            var newProductionSchemeNr = changeDayModel.Schemes.ProductionSchemeNr.GetValueOrDefault(int.MinValue);

            SaveCalculationSchemes(positionCargo.PositionId, newAttenSchemeNr, newProductionSchemeNr, 
                changeDayModel.Date, userId, (JobbTypeEnum)(int)positionCargo.DefaultJobSelection, authUserAppSetup, t);
        }

        private List<long> FindJobsThatNeedJobStatusExport(
            DagsRegistreringCargo unsavedDaysRegistrations, ITransactionHelper transaction)
        {
            // Each early exit returns an empty list, which makes the caller skip the export step.
            var returnList = new List<long>();
            // Status export is only looked up when the day has new or altered change-job
            // registrations and the enable_maintenance_job_status system value is enabled; a
            // missing system value counts as disabled.
            if (_jobbService.DaysRegistrationsDoNotContainNewOrAlteredChangeJobs(unsavedDaysRegistrations))
            {
                return returnList;
            }

            var wtSystemValue = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.enable_maintenance_job_status, transaction);
            if (!(wtSystemValue?.Enabled ?? false))
            {
                return returnList;
            }

            return _jobbService.GetJobNrsWithChangedStatusFromRegistrations(unsavedDaysRegistrations, transaction);
        }

        /// <summary>
        /// Collects the distinct absence codes of UI entries whose exact runtime type is
        /// AbsenceRegistrationViewModel (the GetType comparison leaves out derived types) and runs
        /// the absence check for them on the model's date. With no such entries no check runs.
        /// </summary>
        private static void RunAbsenceCheck(ChangeDayViewModel viewModel, long positionId, ITransactionHelper t)
        {
            var absenceCheckService = new Service.AbsenceCheck.AbsenceCheckService();
            var absenceNrsInList = viewModel.VisDag
                .Where(x => x.GetType() == typeof(AbsenceRegistrationViewModel))
                .Select(x => ((AbsenceRegistrationViewModel)x).Nr)
                .Distinct()
                .ToList();
            if (absenceNrsInList.IsNullOrEmpty())
            {
                return; //No absence registered in maintenance
            }

            absenceCheckService.PerformAbsenceCheckForListedAbsenceCodes(positionId, absenceNrsInList,
                viewModel.Date, t);
        }

		/// <summary>
		/// Prepares the stored day list for saving. It first runs the absence check and then moves
		/// overtime ahead of a following out registration in the UI model. It then loads the stored
		/// list for the date and fetches the attendance scheme when one is chosen. Finally it
		/// applies the UI list to the stored list, which it returns after changing it in place.
		/// </summary>
		private DagsRegistreringCargo GetModifiedDailyRegistrations(ChangeDayViewModel changeDayModel, long positionId,
            string userId, bool skipAutomaticAdjustmentOfRegistrations, ITransactionHelper t)
        {
            RunAbsenceCheck(changeDayModel, positionId, t);

            // This changes the UI model's times before they are applied, so the adjusted overtime
            // times are the ones copied into updated and new registrations.
            UpdateOvertimeToEndBeforeOutRegistration(changeDayModel);

            //Two listen er identiske, nummerering osv. originalDagsListe skal oppdateres så modell blir helt riktig når validering kjøres
            var originalDagsListe = _korreksjonService.ListDagsRegistrering(positionId, changeDayModel.Date, true, t);

            // Without a chosen attendance scheme this stays null, and GetDateRegistrationBelongsTo
            // then keeps the selected date for every registration.
            var attendanceSchemeCargo = changeDayModel.Schemes?.AttendanceSchemeNr != null
                ? new BeregningskjemaService().HentBeregningsskjema((int) changeDayModel.Schemes.AttendanceSchemeNr, t)
                : null;

            UpdateDaysRegistrationsUsingRegistrationsFromUI(originalDagsListe, changeDayModel.VisDag, positionId, userId,
                changeDayModel.Date, changeDayModel.NormalWorkHoursStart, attendanceSchemeCargo, 
                skipAutomaticAdjustmentOfRegistrations, t);

            //Skal modifisere originalDagsListe
            return originalDagsListe;
        }

        /// <summary>
        /// Field values from the UI are copied first; the overtime fitting that follows compares
        /// against the UI in and out times and changes the stored entries.
        /// </summary>
        private void UpdateRegistrations(List<BaseRegistrationViewModel> registrations, DagsRegistreringCargo original, 
            DateTime selectedDate, DateTime normalWorkHoursStart, BeregningsskjemaCargo attendanceScheme, ITransactionHelper t)
        {
            UpdateRegistrationsFromChangeDayModel(registrations, original, selectedDate, attendanceScheme, t);
            UpdateOvertimes(registrations, original, normalWorkHoursStart);
        }

        /// <summary>
        /// Every UI entry carrying the new-registration sequence number is converted to a cargo and
        /// added to the stored list with Ny; other entries are handled by the update and delete
        /// passes.
        /// </summary>
        private static void AddNewVisDagRegistrations(List<BaseRegistrationViewModel> registrations,
            DagsRegistreringCargo original, long positionId, string userId, DateTime date, BeregningsskjemaCargo attendanceScheme)
        {
            foreach (var remReg in registrations)
            {
                if (remReg.SequenceNr == NewRegistration) // new registration
                {
                    var newReg = VisDagToRegistreringCargo(remReg, positionId, userId, date, attendanceScheme);
                    original.Ny(newReg);
                }
            }
        }

        /// <summary>
        /// Builds a new registration cargo from one UI entry. Its date comes from
        /// GetDateRegistrationBelongsTo, and the UI time of day is added to it, so with selected
        /// day D, a 04:00 day extension and a UI time of 05:10 on D+1 the registration gets 05:10
        /// on D+1. The unchanged UI date time is passed as origTime where the factory takes it.
        /// Extras start with quantity 0 and an empty part number, and any type without a case
        /// throws NotImplementedException.
        /// </summary>
        public static RegistreringCargo VisDagToRegistreringCargo(BaseRegistrationViewModel fromUi, long positionId,
            string userId, DateTime date, BeregningsskjemaCargo attendanceScheme)
        {
            var flag = fromUi.Flag;
            var registrationDate = GetDateRegistrationBelongsTo(date, fromUi.DateTime, attendanceScheme);
            var newDate = registrationDate.Add(fromUi.DateTime.TimeOfDay);
            var origTime = fromUi.DateTime;
            double extraQuantity = 0;
            var stampdel = "";
            // Every registration created here carries this same terminal value, which
            // BaseRegVmToJobRegistreringCargo also uses.
            const string terminalNr = "XM";

            IRegistrering newReg;
            switch (fromUi.Regtype)
            {
                case RegistrationTypes.IN:
                    newReg = RegistreringCargo.CreateInnRegistrering(positionId, newDate, origTime, terminalNr, userId, NewRegistration,
                        NewRegistration, true, flag);
                    break;
                case RegistrationTypes.OUT:
                    newReg = RegistreringCargo.CreateUtRegistrering(positionId, newDate, origTime, terminalNr, userId, true);
                    break;
                case RegistrationTypes.OVERTIME:
                    var overtimeModel = (OvertimeRegistrationViewModel)fromUi;
                    newReg = RegistreringCargo.CreateOvertidRegistrering(positionId, newDate, origTime, terminalNr, userId, overtimeModel.Nr, overtimeModel.Comment, true);
                    break;
                case RegistrationTypes.IN_ABSENCE:
                    var absenceInModel = (AbsenceRegistrationViewModel)fromUi;
                    // A null absence comment is stored as the empty string; overtime comments are
                    // passed on unchanged.
                    newReg = RegistreringCargo.CreateFravaerInnRegistrering(positionId, newDate, origTime, terminalNr, userId, absenceInModel.Nr, absenceInModel.Comment ?? "", true);
                    break;
                case RegistrationTypes.OUT_ABSENCE:
                    var absenceOutMode = (AbsenceRegistrationViewModel)fromUi;
                    newReg = RegistreringCargo.CreateFravaerUtRegistrering(positionId, newDate, origTime, terminalNr, userId, absenceOutMode.Nr, absenceOutMode.Comment ?? "", true, flag);
                    break;
                case RegistrationTypes.ABSENCE:
                    var absenceFullday = (AbsenceRegistrationViewModel)fromUi;
                    newReg = RegistreringCargo.CreateFravaerHeldagRegistrering(positionId, newDate, terminalNr, userId, absenceFullday.Nr, absenceFullday.Comment ?? "", true);
                    break;
                case RegistrationTypes.EXTRA_IN_MUSTERING:
                    newReg = RegistreringCargo.CreateTilleggMotMoenstringRegistrering(positionId, newDate, terminalNr, userId, extraQuantity, stampdel, true);
                    break;
                case RegistrationTypes.EXTRA_IN_JOB_PRODUCTION:
                    // The job number comes from the view model's Nr through Convert.ToInt64, so a
                    // value that cannot be converted throws and aborts the save.
                    var jobChangeJobIdCA = Convert.ToInt64(((JobRegistrationViewModel)fromUi).Nr);
                    newReg = RegistreringCargo.CreateTilleggMotJobbProduksjonRegistrering(positionId, newDate, terminalNr, userId, jobChangeJobIdCA, extraQuantity, stampdel, true);
                    break;
                case RegistrationTypes.END_JOB:
                case RegistrationTypes.START_JOB:
                case RegistrationTypes.RESTART_JOB:
                case RegistrationTypes.STOP_JOB:
                case RegistrationTypes.CHANGE_JOB:
                case RegistrationTypes.STOP_JOB_END:
                case RegistrationTypes.CONTINUE_JOB:
                    newReg = BaseRegVmToJobRegistreringCargo(fromUi, positionId, newDate, origTime, userId);
                    break;
                case RegistrationTypes.CHANGE_COST_CENTER:
                    var costCenterId = Convert.ToInt64(((CostCenterRegistrationViewModel)fromUi).Nr);
                    newReg = RegistreringCargo.CreateByttKostnadsstedRegistrering(positionId, newDate, terminalNr, userId, costCenterId, true);
                    break;
                default:
                    throw new NotImplementedException("Registration type not supported (yet?). Cannot create a new registration of type " + fromUi.Regtype);
            }
            // Marks the date as set on every created registration before the interface is cast
            // back to the concrete cargo type.
            newReg.IsDatoSet = true;
            return (RegistreringCargo) newReg;
        }

        /// <summary>
        /// Creates a job registration for one of the seven job types. It converts the job Nr to
        /// long, and quantity and wrecked count fall back to 0 when missing. Cancel, change and
        /// change-plus-end also receive the unchanged UI date time. Only change-job carries the UI
        /// job status. A type outside these seven cases returns null.
        /// </summary>
        private static IRegistrering BaseRegVmToJobRegistreringCargo(BaseRegistrationViewModel baseReg, long positionId,
            DateTime datoTid, DateTime registrationDateAndTime, string userId)
        {
            IRegistrering jobbRegistreringCargo = null;
            const string terminalnr = "XM";
            var jobReg = (JobRegistrationViewModel) baseReg;
            var jobbNr = Convert.ToInt64(jobReg.Nr);
            // A missing quantity or one within 0.001 of double.MinValue counts as 0, so 3.5 stays
            // 3.5 while null or double.MinValue become 0; wrecked follows the same rule.
            var quantity = (jobReg.Quantity.HasValue && !jobReg.Quantity.IsEqualToWithinTolerance(double.MinValue, 0.001)) ?
                jobReg.Quantity.Value : 0;
            var wrecked = (jobReg.Wrecked.HasValue && !jobReg.Wrecked.IsEqualToWithinTolerance(double.MinValue, 0.001)) ?
                jobReg.Wrecked.Value : 0;
            switch (baseReg.Regtype)
            {
                case RegistrationTypes.START_JOB: // Start job
                    jobbRegistreringCargo = RegistreringCargo.CreateStartJobbregistrering(positionId, datoTid, terminalnr, userId, jobbNr, true);
                    break;
                case RegistrationTypes.END_JOB: // End job
                    jobbRegistreringCargo = RegistreringCargo.CreateAvsluttJobbregistrering(positionId, datoTid, terminalnr, 
                        userId, jobbNr, quantity, wrecked, null, true, null);
                    break;

                case RegistrationTypes.RESTART_JOB: // Restart job
                    jobbRegistreringCargo = RegistreringCargo.CreateRestartJobbregistrering(positionId, datoTid, terminalnr, userId, jobbNr, true);
                    break;

                case RegistrationTypes.STOP_JOB: // Cancel job
                    jobbRegistreringCargo = RegistreringCargo.CreateAvbrytJobbregistrering(positionId, datoTid, registrationDateAndTime,
                        terminalnr, userId, jobbNr, quantity, wrecked, null, true);
                    break;

                case RegistrationTypes.CHANGE_JOB: // Change job
                    var jobStatus = jobReg.JobStatus;
                    jobbRegistreringCargo = RegistreringCargo.CreateByttJobbregistrering(positionId, datoTid, registrationDateAndTime,
                        terminalnr, userId, jobbNr, quantity, wrecked, jobStatus, true, null);
                    break;

                case RegistrationTypes.STOP_JOB_END: // Change + End job
                    jobbRegistreringCargo = RegistreringCargo.CreateByttAvsluttJobbregistrering(positionId, registrationDateAndTime, datoTid, terminalnr, userId, jobbNr, quantity, wrecked, null, true);
                    break;

                case RegistrationTypes.CONTINUE_JOB: // Continue job
                    jobbRegistreringCargo = RegistreringCargo.CreateFortsettJobbRegistrering(positionId, datoTid, terminalnr, userId, jobbNr, true);
                    break;
            }

            return jobbRegistreringCargo;
        }

        /// <summary>
        /// Removes every stored registration whose sequence number appears on no UI entry; the list
        /// is copied with ToList first because Slett changes the collection being searched.
        /// </summary>
        private static void DeleteRegistrations(List<BaseRegistrationViewModel> registrations, DagsRegistreringCargo original)
        {
            var removedRegistrations = original.Where(reg => !registrations.Any(uiReg => uiReg.SequenceNr == reg.Sekvensnummer)).ToList();

            foreach (var remReg in removedRegistrations)
            {
                original.Slett(remReg);
            }

            // Runs after deletion and before new registrations are added, so only stored overtime
            // can match the new one.
            UpdateOvertime_DeleteExistingOvertimeInOriginalIfMatchWithNewOvertime(registrations, original);
        }

        /// <summary>
        /// After we have deleted and added new registrations and overtime exists in original dagsliste
        /// </summary>
        private static void UpdateOvertime_DeleteExistingOvertimeInOriginalIfMatchWithNewOvertime(List<BaseRegistrationViewModel> registrations,
                                                                  DagsRegistreringCargo original)
        {
            // Keeps the last new overtime in the UI list, since each match overwrites the previous
            // one. It then deletes the first stored overtime whose time equals that UI time or
            // that time plus 59 seconds. For example a new overtime at 14:30:00 removes a stored
            // one at 14:30:00 or 14:30:59, so the new entry replaces it instead of sitting beside
            // it.
            BaseRegistrationViewModel regFromUi = null;
            foreach (var item in registrations.Where(item => item.SequenceNr == -1 && item.Regtype == Cargo.RegistrationTypes.OVERTIME))
            {
                regFromUi = item;
            }
            if (regFromUi is null)
            {
                return;
            }
            foreach (var originalReg in original)
            {
                if (originalReg.RegistrationType != regFromUi.Regtype)
                {
                    continue;
                }
                if (originalReg.RegistrationDateAndTime == regFromUi.DateTime.AddSeconds(59) || originalReg.RegistrationDateAndTime == regFromUi.DateTime)
                {
                    var originalRegistration = original[originalReg.Sekvensnummer];
                    original.Slett(originalRegistration);
                    // The loop stops right after the deletion, so the stored list is not
                    // enumerated further once it has changed.
                    break;
                }
            }
        }

        /// <summary>
        /// Normalizes the times for OT registrations to be strictly after InRegistration and before OutRegistration.
        /// </summary>
        /// <param name="registrations"></param>
        /// <param name="original"></param>
        /// <param name="normalStart">Is Date.MinValue (from AUTOINN/AUTOUTT) if valid shift today is being edited. Will be
        /// something else, including nothing at all, if valid shift next shift when editing?</param>
        private static void UpdateOvertimes(List<BaseRegistrationViewModel> registrations, DagsRegistreringCargo original,
                                            DateTime normalStart)
        {
            // Nothing is moved when the stored list has no overtime. When the UI has any in-type
            // entry, overtime is fitted after the earliest one; when it has any out-type entry,
            // overtime is fitted before the latest one.
            var ovKoder = original.Where(x => x.RegistrationType == RegistrationTypes.OVERTIME).ToList();
            if (!ovKoder.Any())
            {
                return;
            }
            if (registrations.Any(x => x.IsInTypeOfRegistration))
            {
                FitOvertimeToBeLaterThanMin(registrations, original, normalStart);
            }
            if (registrations.Any(x => x.IsOutTypeOfRegistration))
            {
                FitOvertimeToBeEarlierThanMax(registrations, original);
            }
        }

        /// <summary>
        /// Takes the latest out-type time from the UI and every overtime in
        /// RegistreringslisteOriginal at or after it. These are re-timed one second apart, ending
        /// one second before that out time, in the order they are enumerated. For example an out at
        /// 16:00:00 with two such overtimes gives 15:59:58 and 15:59:59. The changes are written to
        /// the entries of the current list with the same sequence numbers.
        /// </summary>
        private static void FitOvertimeToBeEarlierThanMax(List<BaseRegistrationViewModel> registrations, 
            DagsRegistreringCargo original)
        {
            // Key registrering to find its id
            var maxUtReg = registrations.Where(x => x.IsOutTypeOfRegistration).Select(x => x.DateTime).Max();

            var ovKoder = original.RegistreringslisteOriginal.Values.Where(x => x.RegistrationType == Cargo.RegistrationTypes.OVERTIME
                                                                                && x.RegistrationDateAndTime >= maxUtReg).ToList();

            for (int i = 0; i < ovKoder.Count; i++)
            {
                var uiOvKode = original[ovKoder[i].Sekvensnummer];
                var secWithoutMilli = -(ovKoder.Count - i);
                uiOvKode.Timestamp = maxUtReg.AddSeconds(secWithoutMilli).TimeOfDay;

                uiOvKode.RegistrationDateAndTime = maxUtReg.AddSeconds(secWithoutMilli);
                uiOvKode.IsDatoSet = true;
            }
        }

        private static void FitOvertimeToBeLaterThanMin(List<BaseRegistrationViewModel> registrations,
            DagsRegistreringCargo original, DateTime normalStart)
        {
            // Uses the earliest in-type UI time as the lower bound. It selects overtime at or
            // before that time and, when normalStart has a non-zero time of day, also overtime
            // earlier than normalStart plus 3 seconds. A normalStart at midnight, such as
            // DateTime.MinValue, turns the second rule off.
            var minInReg = registrations.Where(x => x.IsInTypeOfRegistration).Select(x => x.DateTime).Min();

            // Key registrering to find its id
            var ovKoder = original.RegistreringslisteOriginal.Values.Where(
                x => x.RegistrationType == Cargo.RegistrationTypes.OVERTIME
                     && ((normalStart.TimeOfDay.TotalSeconds > 0 && x.RegistrationDateAndTime < normalStart.AddSeconds(3)) || 
                         (x.RegistrationDateAndTime <= minInReg))).ToList();

            for (int i = 0; i < ovKoder.Count; i++)
            {
                var uiOvKode = original[ovKoder[i].Sekvensnummer];

                // for each ov koder, find how many too close to insertion time!
                int offset = 0;

                // Counts how many UI entries, other than this overtime, sit at minInReg,
                // minInReg+1s, minInReg+2s and so on. It walks the list in its own order and stops
                // at the first entry that breaks the run. With entries at 07:00:00 and 07:00:01,
                // followed by one at 07:30, the offset becomes 2.
                foreach (var reg in registrations.Where(x => x.SequenceNr != uiOvKode.Sekvensnummer && x.DateTime >= minInReg))
                {
                    if (reg.DateTime != minInReg.AddSeconds(offset))
                    {
                        break;
                    }
                    offset++;
                }

                // The i-th selected overtime lands after those occupied seconds, so in the example
                // above the first goes to 07:00:02 and the second to 07:00:03.
                var overtimeIndex = (i + offset);

                // Only overtime at or before the earliest in time is moved; overtime picked solely
                // by the normalStart rule keeps its time, though its date is still marked as set.
                if (uiOvKode.RegistrationDateAndTime <= minInReg)
                {
                    uiOvKode.Timestamp = minInReg.AddSeconds(overtimeIndex).TimeOfDay;

                    uiOvKode.RegistrationDateAndTime = minInReg.AddSeconds(overtimeIndex);
                }
                uiOvKode.IsDatoSet = true;
            }
        }

        /// <summary>
        /// Copies the UI values onto the stored registration with the same sequence number and
        /// type. UI entries with no such match, including new ones, are skipped here. Every match
        /// gets the UI time, a date from GetDateRegistrationBelongsTo and RegistrationTimeCountedAs
        /// built from the UI time. Type-specific fields follow in the switch. A type with no case
        /// throws NotImplementedException, which aborts the whole save through the caller's catch.
        /// </summary>
        private void UpdateRegistrationsFromChangeDayModel(List<BaseRegistrationViewModel> registrations,
                                                           DagsRegistreringCargo original, DateTime selectedDate, BeregningsskjemaCargo attendanceScheme, ITransactionHelper t)
        {
            foreach (var fromUi in registrations)
            {
                var update = original.FirstOrDefault(x => x.Sekvensnummer == fromUi.SequenceNr &&
                                                          x.RegistrationType == fromUi.Regtype);
                if (update is null)
                {
                    continue;
                }
                var theOriginalReg = update;

                var updatedReg = theOriginalReg;
                updatedReg.Timestamp = fromUi.DateTime.TimeOfDay;
                updatedReg.Dato = GetDateRegistrationBelongsTo(selectedDate, fromUi.DateTime, attendanceScheme);
				updatedReg.IsDatoSet = true;
				updatedReg.RegistrationDateAndTime = fromUi.DateTime;
                updatedReg.RegistrationTimeCountedAs = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().ReplaceTime(fromUi.DateTime);
                switch (fromUi.Regtype)
                {
                    // For these types the shared time and date fields set above are all that the
                    // UI changes.
                    case RegistrationTypes.IN:
                    case RegistrationTypes.OUT:
                    case RegistrationTypes.EXTRA_IN_MUSTERING:
                    case RegistrationTypes.EXTRA_IN_JOB_PRODUCTION:
                        break;
                                    
                    case RegistrationTypes.OVERTIME:
                        var obReg = (IOvertimeRegistration) updatedReg;
                        var overtimeFromUi = (OvertimeRegistrationViewModel) fromUi;
                        obReg.OvertimeCode = overtimeFromUi.Nr;
                        obReg.OvertimeReason = overtimeFromUi.Comment;
                        break;
                    
                    case RegistrationTypes.IN_ABSENCE:
                        // The cast goes through IAbsenceInRegistration before reaching
                        // IAbsenceRegistration, whose code and reason properties are set.
                        var absenceRegistration = (IAbsenceRegistration) (IAbsenceInRegistration) updatedReg;
                        var absenceInFromUi = (AbsenceRegistrationViewModel)fromUi;
                        absenceRegistration.AbsenceCode = absenceInFromUi.Nr;
                        absenceRegistration.AbsenceReason = absenceInFromUi.Comment;
                        break;
                    
                    case RegistrationTypes.OUT_ABSENCE:
                        var outAbsenceRegistration = (IAbsenceOutRegistration) updatedReg;
                        var absenceOutFromUi = (AbsenceRegistrationViewModel)fromUi;
                        outAbsenceRegistration.AbsenceCode = absenceOutFromUi.Nr;
                        outAbsenceRegistration.AbsenceReason = absenceOutFromUi.Comment;
                        break;
                    
                    case RegistrationTypes.ABSENCE:
                        var absenceFullDayReg = (IFulldayAbsenceRegistration) updatedReg;
                        var absenceFullDayFromUi = (AbsenceRegistrationViewModel)fromUi;
                        absenceFullDayReg.AbsenceCode = absenceFullDayFromUi.Nr;
                        absenceFullDayReg.AbsenceReason = absenceFullDayFromUi.Comment;
                        break;
                    
                    case RegistrationTypes.START_JOB: // Start job
                    case RegistrationTypes.RESTART_JOB: // Restart job
                    case RegistrationTypes.CONTINUE_JOB:
                        var otherJobReg = (IJobbRegistrering) updatedReg;
                        var otherJobModel = (JobRegistrationViewModel)fromUi;
                        otherJobReg.JobbNr = Convert.ToInt64(otherJobModel.Nr);
                        break;
                    
                    case RegistrationTypes.END_JOB: // End job
                    case RegistrationTypes.STOP_JOB: // Cancel job
                    case RegistrationTypes.CHANGE_JOB: // Change job
                    case RegistrationTypes.STOP_JOB_END: // Change end job
                        //Skip multiple jobs, can't currently edit those in page...
                        if (!update.HasMultipleJobsSupport)
                        {
                            var jobbReg = (IJobbregistreringWithAntallAndVrak) updatedReg;
                            var jobModel = (JobRegistrationViewModel)fromUi;

                            // Missing quantity or wrecked values from the UI are stored as 0.
                            jobbReg.Antall = jobModel.Quantity ?? default(double);
                            jobbReg.Vrak = jobModel.Wrecked ?? default(double);
                            jobbReg.JobbNr = Convert.ToInt64(jobModel.Nr);

                            // The job status stored for the job on the registration is compared
                            // with the UI status, with a missing UI status counting as 0.
                            // JobStatus and IsChanged are set only when the two differ, so an
                            // unchanged status leaves both as loaded.
                            var currentStatus = _jobbService.HentJobb(update.RegistrationJobId, t);
                            if (!currentStatus.Status.Equals(jobModel.JobStatus ?? default(int)))
                            {
                                jobbReg.JobStatus = jobModel.JobStatus;
                                jobbReg.IsChanged = true;
                            }
                        }
                        break;

                    case RegistrationTypes.CHANGE_COST_CENTER:
                        var ksReg = (IChangeCostCenterRegistration)updatedReg;
                        var ksFromUi = (CostCenterRegistrationViewModel)fromUi;
                        ksReg.CostCenterId = Convert.ToInt64(ksFromUi.Nr);
                        break;

                    default:
                        throw new NotImplementedException("This registration type is not (yet?) supported: " +
                                                          fromUi.Regtype);
                }
            }
        }

        /// <summary>
        /// Looks at each UI overtime that is directly followed in the list by an out registration.
        /// If the out time is earlier, or the overtime sits at any hh:59:59, the overtime is moved
        /// to one second before the out. For example overtime 16:10:00 followed by out 16:00:00
        /// becomes 15:59:59, and overtime 17:59:59 followed by out 17:30:00 becomes 17:29:59.
        /// </summary>
        private static void UpdateOvertimeToEndBeforeOutRegistration(ChangeDayViewModel registrationsFromUi)
        {
            // Update ov time to be before out registri
            for(var i = 0;i<registrationsFromUi.VisDag.Count;i++)
            {
                var reg = registrationsFromUi.VisDag[i];
                var nextReg = (i + 1 != registrationsFromUi.VisDag.Count) ? registrationsFromUi.VisDag[i + 1] : null;
                if (reg.Regtype == Cargo.RegistrationTypes.OVERTIME && nextReg != null && nextReg.Regtype == Cargo.RegistrationTypes.OUT)
                {
                    var is59s = reg.DateTime.Minute == 59 && reg.DateTime.Second == 59;
                    // The single | is a non-short-circuit OR on two booleans and gives the same
                    // result as ||.
                    if (nextReg.DateTime < reg.DateTime | is59s)
                    {
                        reg.DateTime = nextReg.DateTime.AddSeconds(-1);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the setup grants extras access by either flag. Extras are replaced
        /// rather than merged: when the page originally had extras, all extras for the position on
        /// the date are deleted first. An empty list therefore leaves the day with no extras, and
        /// otherwise every UI extra is expanded into its cargos (one may give several) and saved.
        /// </summary>
        private void SaveExtraRegistrations(ChangeDayViewModel changeDayModel, long positionId,
            string userId, ApplikasjonOppsettCargo setupCargo, ITransactionHelper t)
        {
            if (!(setupCargo.BrukerTillegg || setupCargo.AccessToMaintenanceExtras))
            {
                return;
            }

            if (changeDayModel.OriginallyHadExtraRegistrations)
            {
                _tilleggService.DeleteAllExtrasOnDateForEmployee(positionId, changeDayModel.Date,t);
            }

            if (changeDayModel.ExtraRegistrations.IsNullOrEmpty())
            {
                return;
            }

            var extras = changeDayModel.ExtraRegistrations
                .SelectMany(x => x.GetExtraCargosFromRegistration(positionId, userId)).ToList();
            _tilleggService.SaveExtrasInListForPositionOnDate(extras, positionId, changeDayModel.Date, t);
        }

        /// <summary>
        /// Tilrettevdagsregistrering
        /// </summary>
        /// <param name="daysRegistrations"></param>
        /// <param name="userId"></param>
        /// <param name="t"></param>
        private List<KorreksjonReturCargo> SaveDaysRegistrations(
            DagsRegistreringCargo daysRegistrations, string reasonText, string userId, ITransactionHelper t)
        {
            // Absence codes are checked before anything is stored, so a check that throws stops
            // the save inside the open transaction.
            ValidateAbsenceCodeUsageForMaintenancePage(daysRegistrations,t);
            var validationErrorList = _korreksjonService.LagreDagsRegistrering(daysRegistrations, reasonText, userId, false, true, t);
            return validationErrorList;
        }

        /// <summary>
        /// Validates every registration that has an absence code above 0 against the maintenance
        /// filter, using the current UI culture. The code list is loaded once for the distinct
        /// codes, while the check runs per registration. For example codes 5, 5 and 7 load codes
        /// {5, 7} once and run three checks.
        /// </summary>
        private void ValidateAbsenceCodeUsageForMaintenancePage(DagsRegistreringCargo daysRegistrations, ITransactionHelper t)
        {
            var regsWithAbsenceCode = daysRegistrations.Where(x => x.RegistrationAbsenceCode > 0).ToList();
            if (regsWithAbsenceCode.Count == 0)
            {
                return; // No check needed
            }

            var absenceCodeNrs = regsWithAbsenceCode.Select(x => x.RegistrationAbsenceCode).Distinct().ToList();
            var registeredAbsenceCodes = _fravaerskodeService.ListAbsenceCodesInListOrAll(absenceCodeNrs, t);
            foreach (var reg in regsWithAbsenceCode)
            {
                _korreksjonService.ValidateAbsenceCodeUsageInPage(reg.RegistrationAbsenceCode,
                    AbsenceCodeFilterEnum.Maintenance, Thread.CurrentThread.CurrentUICulture,
                    t, registeredAbsenceCodes.Values.ToList());
            }
        }

        /// <summary>
        /// Only these three job-selection values allow jobs; for any other value the production
        /// scheme change is skipped.
        /// </summary>
        public static bool JobSelectionAllowsUsingJobs(JobbTypeEnum positionJobSelection)
        {
            return positionJobSelection == JobbTypeEnum.FastJobb ||
                   positionJobSelection == JobbTypeEnum.PersonligJobb ||
                   positionJobSelection == JobbTypeEnum.ForslagTilJobb;
        }

        private void SaveAttendanceSchemeChange(int newSchemeNr, int oldSchemeNr, long positionId, DateTime date, string userId, ApplikasjonOppsettCargo authUserAppSetup, ITransactionHelper t)
        {
            // An unchanged scheme number, including int.MinValue on both sides when nothing was
            // chosen and none is current, saves nothing and skips every check.
            if (newSchemeNr == oldSchemeNr)
            {
                return;
            }

            //Do not allow saving in a date that is covered by applicable shift definitions 
            var overlappingShiftRegistrations = _shiftService.CheckIfPositionAssignedToShiftsOnDate(
                positionId, date, date, t, ShiftTypeEnum.PrimaryShift, true);
            // A scheme change is refused on any date where the position is assigned to a primary
            // shift, whose calendar deviation sets the day's scheme.
            if(overlappingShiftRegistrations != null)
            {
                throw new UnauthorizedAccessException(WinTid.WinTid_ShiftPlan_ShiftSchemaChangeInDfu);
            }

            // Only one of the two checks can apply, because each returns false outside its own
            // mode; failing it throws before any change is made.
            if (IsInManagerModeAndDoesNotHaveAccessToSchemeSeries(authUserAppSetup, userId, newSchemeNr, t)
                || IsInEmployeeModeAndSchemeIsNotInAvailableList(authUserAppSetup, newSchemeNr, t))
            {
                throw new ValidationException($"The user doesn't have access to the scheme: {newSchemeNr}!");
            }
            
            // The attendance change is saved with the Monstring scheme type; the production method
            // uses the same call with the Produksjon type.
            _ansattTilordningService.BytterSkjemaProdOgMonstring(positionId, newSchemeNr, date, SkjemaTypeEnum.Monstring, oldSchemeNr, userId, true, t);
        }

        private void SaveProductionSchemeChange(bool productionAllowedForPosition, int newSchemeNr, int oldSchemeNr, long positionId,
                DateTime date, string userId, ApplikasjonOppsettCargo authUserAppSetup, ITransactionHelper t)
        {
            // Production schemes are changed only for positions whose job selection allows jobs,
            // and only when the number differs. Unlike attendance, no primary-shift check is made.
            if (!productionAllowedForPosition || newSchemeNr == oldSchemeNr)
            {
                return;
            }

            if (IsInManagerModeAndDoesNotHaveAccessToSchemeSeries(authUserAppSetup, userId, newSchemeNr, t) 
                || IsInEmployeeModeAndSchemeIsNotInAvailableList(authUserAppSetup, newSchemeNr, t))
            {
                throw new ValidationException($"The user doesn't have access to the scheme: {newSchemeNr}!");
            }
            
            _ansattTilordningService.BytterSkjemaProdOgMonstring(positionId, newSchemeNr, date, SkjemaTypeEnum.Produksjon, oldSchemeNr, userId, true, t);
        }

        /// <summary>
        /// In manager mode, checks the scheme number against the number series linked to the user.
        /// A user with no series at all passes. Otherwise the scheme must lie within some series'
        /// FromNr to ToNr inclusive, since !(ToNr &lt; n) means ToNr ≥ n. With one series 100–199,
        /// scheme 150 passes and 250 is refused.
        /// </summary>
        private bool IsInManagerModeAndDoesNotHaveAccessToSchemeSeries(ApplikasjonOppsettCargo authUserAppSetup,
                            string userId, int newSchemeNr, ITransactionHelper t)
        {
            if (!authUserAppSetup.IsManagerSetup)
            {
                return false;
            }

            var schemaSeries = _brukerService.GetSchemaSeriesbySeriesId(userId, t);
            return schemaSeries.Any() && !schemaSeries.Any(series =>
                series.FromNr <= newSchemeNr && !(series.ToNr < newSchemeNr)
            );
        }

        /// <summary>
        /// In employee mode, loads the application setup with its relations by the setup id and
        /// refuses any scheme number missing from its available calculation-scheme ids.
        /// </summary>
        private bool IsInEmployeeModeAndSchemeIsNotInAvailableList(ApplikasjonOppsettCargo authUserAppSetup, int newSchemeNr, ITransactionHelper t)
        {
            if (authUserAppSetup.IsManagerSetup)
            {
                return false;
            }

            var appSetup = (ApplikasjonOppsettMedRelasjonerCargo)
                _oppsettService.HentOppsett(oppsettCargoTypeEnum.Application, authUserAppSetup.OppsettId, t);
            
            return !appSetup.AvailableCalculationSchemeIds.Contains(newSchemeNr);
        }

        public void SaveCalculationSchemes(long positionId, int attendanceScheme, int productionScheme, 
            DateTime date, string userId, JobbTypeEnum positionDefaultJob, ApplikasjonOppsettCargo authUserAppSetup)
        {
            SaveCalculationSchemes(positionId, attendanceScheme, productionScheme, date, userId, positionDefaultJob, authUserAppSetup, null);
        }

        /// <summary>
        /// Reads the position's current schemes on the date, with a missing scheme read as
        /// int.MinValue. It then saves the attendance change before the production change, both in
        /// one transaction. If the production step throws, a locally created transaction is aborted
        /// and the attendance change made before it goes with it.
        /// </summary>
        internal void SaveCalculationSchemes(long positionId, int attendanceScheme, int productionScheme,
            DateTime date, string userId, JobbTypeEnum positionDefaultJob, ApplikasjonOppsettCargo authUserAppSetup, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionId, attendanceScheme, productionScheme, date, userId, positionDefaultJob, transaction);

            var localtransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                var currentScheme = _ansattTilordningService.HentBeregningsSkjema(positionId, date, false, localtransaction);
                var currentMonthScheme = currentScheme?.MSkjemaCargo?.SkjemaNr ?? int.MinValue;
                var currentProdScheme = currentScheme?.PSkjemaCargo?.SkjemaNr ?? int.MinValue;
                var productionIsAllowed = JobSelectionAllowsUsingJobs(positionDefaultJob);

                SaveAttendanceSchemeChange(attendanceScheme, currentMonthScheme, positionId, date, userId, authUserAppSetup, localtransaction);
                SaveProductionSchemeChange(productionIsAllowed, productionScheme, currentProdScheme, positionId, date, userId, authUserAppSetup, localtransaction);

                _log.TraceExit();
            }
            catch (Exception e)
            {
                _log.TraceCatch(e);
                if (transaction == null)
                {
					localtransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
					localtransaction.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Accepts dates from 1 January ninety years before the current year through 31 December
        /// ninety years after it. For a current year Y, that is Y−90-01-01 to Y+90-12-31.
        /// </summary>
        private static DateTime ParseDateTimeFromYearMonthDayParams(int dayOrPeriodNr, int month, int year)
        {
            //Max 90 years back or forward from current time
            var now = DateTime.Today;
            var (future, past) = (now.Year + 90, now.Year - 90);
            var minDate = new DateTime(past, 1, 1);
            var maxDate = new DateTime(future, 12, 31);
            try
            {
                // An impossible date such as day 31 in February throws ArgumentOutOfRangeException
                // here, which is caught so both failures end in the same ValidationException.
                var selectedDate = new DateTime(year, month, dayOrPeriodNr);
                if (selectedDate >= minDate && selectedDate <= maxDate)
                {
                    return selectedDate;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                //Catch and throw below to include both types of failure
            }

            throw new ValidationException(WinTid.DateEnteredIsInvalidSelectingLastValidDate);
        }

        public List<ExtraRegistration> GetExtraRegistrations(long positionId, DateTime date)
        {
            return GetExtraRegistrations(positionId, date, null);
        }

        /// <summary>
        /// Builds the display rows for the extras of a position on a date inside
        /// DataHelper.TransactionWrapper. With no extras it returns an empty list before loading
        /// anything else. Day results are loaded only when some extra's part has TypeReisetid set,
        /// since only those rows show a result. The job and cost-center name lists are then loaded
        /// for the conversion.
        /// </summary>
        [Log]
        internal List<ExtraRegistration> GetExtraRegistrations(long positionId, DateTime date, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, localTransaction =>
            {
                var extraRegistrations = new List<ExtraRegistration>();

                List<TilleggCargo> extrasRegList = _tilleggService.ListTillegg(positionId, date, localTransaction).Values.ToList();
                if (extrasRegList.IsNullOrEmpty())
                {
                    return extraRegistrations;
                }

                // GetDelerList
                var extrasList = _grunndataService.ListDeler(localTransaction).Values;

                ResultatDagListe results = null;
                if (extrasRegList.Any(extraReg => extrasList.Any(extraCargo =>
                    extraCargo.TypeReisetid && extraCargo.DelNr == extraReg.DelNr)))
                {
                    results = _resultatService.GetDayResultListsIncludingZeroResults(positionId, date, localTransaction);
                }

                var position = _employeeService.GetEmployeePositionCargo(positionId, localTransaction);

                var jobsList = GetExtrasJobs(position, date, localTransaction);
                var costCentersList = GetExtrasCostCenterCodes(positionId, date, localTransaction);

                extraRegistrations = ExtraCargosToRegistrations(extrasRegList, extrasList, results, costCentersList, jobsList);

                return extraRegistrations;
            });
        }

        /// <summary>
        /// OrderByDescending on a boolean puts true before false, so entries with JobbNr 0 come
        /// first, then positive ones, then negative ones. LINQ ordering is stable, so each group
        /// keeps its input order. This lets the zero entries create rows that later job and
        /// cost-center entries can merge into.
        /// </summary>
        private static List<TilleggCargo> GetOrderedRegistrationsList(List<TilleggCargo> originalList)
        {
            // Order list so that the last will be the first
            return originalList.OrderByDescending(x => x.JobbNr == 0) // Muster
                .ThenByDescending(x => x.JobbNr > 0) // Jobs
                .ThenByDescending(x => x.JobbNr < 0) // Costcenters
                .ToList();
        }

        public List<AbsenceStateOnDay> GetAbsenceStateOnDay(List<long> positions, DateTimeInterval dates)
        {
            return GetAbsenceStateOnDay(positions, dates, null);
        }

        /// <summary>
        /// Passes the positions and date interval straight to the maintenance database query inside
        /// the transaction wrapper.
        /// </summary>
        [Log]
        internal List<AbsenceStateOnDay> GetAbsenceStateOnDay(List<long> positions, DateTimeInterval dates, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => MaintenanceSqlDb.GetAbsenceStateOnDay(positions, dates, t));
        }

        /// <summary>
        /// Walks the ordered extras and finds each one's part definition, skipping extras with no
        /// matching part. Names are looked up by the string form of the cost-center or job number.
        /// An extra matching an existing row is merged into it; otherwise a new row is added.
        /// </summary>
        private static List<ExtraRegistration> ExtraCargosToRegistrations(List<TilleggCargo> extrasRegList,
            ICollection<DelerCargo> extrasList,
            ResultatDagListe results,
            List<KeyValuePair<string, string>> costCentersList,
            List<KeyValuePair<string, string>> jobCodesList)
        {
            var extraRegistrations = new List<ExtraRegistration>();
            foreach (var extraReg in GetOrderedRegistrationsList(extrasRegList))
            {
                var extra = extrasList.FirstOrDefault(x => x.DelNr == extraReg.DelNr);
                if (extra is null)
                {
                    continue; // Should only be happening in testdata.
                }

                // Add job nr for SKA/jobb | costcenter nr for KS/ksb 
                var costCenterNr = ExtraRegistration.CostCenterNrFromCargo(extraReg);
                var costCenterName = costCenterNr is null
                    ? null
                    : costCentersList.FirstOrDefault(x => x.Key.Equals(costCenterNr)).Value;
                // A job name is looked up only for positive job numbers, by comparing the number's
                // string form with the list keys; no match leaves it null.
                var jobName = extraReg.JobbNr > 0 ? jobCodesList.FirstOrDefault(x => x.Key.Equals(extraReg.JobbNr.ToString())).Value : null;
                var existingExtra = GetExistingExtraFromExtraList(extraRegistrations, extraReg, extra);

                if (existingExtra != null)
                {
                    AddExtraToExistingExtra(extraReg, existingExtra, costCenterName, jobName);
                    continue; // No more to do on this extra
                }

                // Parts with TypeReisetid show the day result of the visible category matching the
                // part's assigned category; all others, or such a part with no matching result,
                // show Antall passed through DataHelper.Konverter100Til60deler.
                var dailyResult = extra.TypeReisetid ? results?.Values?.FirstOrDefault(x => x.KategoriVis && x.KategoriNr == extra.DelTildeltKategori) : null;
                string displayResult = dailyResult != null ? dailyResult.DagligResultatUt : DataHelper.Konverter100Til60deler(extraReg.Antall);
                var newExtra = ExtraRegistration.ExtraRegistrationFromCargo(extraReg, extra, displayResult,
                    costCenterName, jobName);
                extraRegistrations.Add(newExtra);
            }
            return extraRegistrations;
        }

        /// <summary>
        /// A row matches when it has the same part, category, date and from and to times, an amount
        /// within 0.001, and a job number different from the extra's. For example a row from a
        /// JobbNr 0 entry, whose null JobNrValue reads as 0, takes a later entry with JobbNr 5, but
        /// not a second entry with JobbNr 0.
        /// </summary>
        private static ExtraRegistration GetExistingExtraFromExtraList(List<ExtraRegistration> extraRegistrations, 
            TilleggCargo extraReg, DelerCargo extra)
        {
            return extraRegistrations.FirstOrDefault(e =>
            {
                var isSkaOrJobb = e.JobNrValue.GetValueOrDefault() == extraReg.JobbNr;
                var hasSameAntall = e.Amount.IsEqualToWithinTolerance(extraReg.Antall, 0.001);
                var matchingFromTime = extraReg.Dato == e.Date && extraReg.FraDato == e.FromTime &&
                                       extraReg.TilDato == e.ToTime;
                var sharedCategory = e.CategoryNr == extra.DelTildeltKategori;
                var isSameExtra = e.ExtraTypeId.Equals(extraReg.DelNr);

                return hasSameAntall && matchingFromTime && sharedCategory && isSameExtra && !isSkaOrJobb;
            });
        }

        /// <summary>
        /// Merges one extra into an existing row by its JobbNr sign. Zero ticks the muster flag, a
        /// positive number sets the job number and name, and a negative number sets the cost-center
        /// number and puts the cost-center name into JobName.
        /// </summary>
        private static void AddExtraToExistingExtra(TilleggCargo extraReg, ExtraRegistration existingExtra, 
            string costCenterName, string jobName)
        {
            if (extraReg.JobbNr == 0)
            {
                existingExtra.MusterChecked = true;
            }
            else if (extraReg.JobbNr > 0)
            {
                existingExtra.JobNr = extraReg.JobbNr > 0 ? extraReg.JobbNr.ToString(CultureInfo.InvariantCulture) : null;
                existingExtra.JobName = jobName;
            }
            else if (extraReg.JobbNr < 0)
            {
                existingExtra.CostCenterNr = ExtraRegistration.CostCenterNrFromCargo(extraReg);
                existingExtra.JobName = costCenterName;
            }
        }

        /// <summary>
        /// Get a list of jobs for extras.
        /// </summary>
        /// <param name="position">The employee position</param>
        /// <param name="date">Extras for a specific date</param>
        public List<KeyValuePair<string, string>> GetExtrasJobs(EmployeePositionCargo position, DateTime date)
        {
            return GetExtrasJobs(position, date, null);
        }

        /// <summary>
        /// Returns job number/name pairs keyed by the invariant-culture job number. The list stays
        /// empty when the license lacks production or the position is null. For the previous-job
        /// status it adds the position's previous job on the date. For the fixed-job status it adds
        /// the last job listed for the position's GetPfeltList values.
        /// </summary>
        [Log]
        internal List<KeyValuePair<string, string>> GetExtrasJobs(EmployeePositionCargo position, DateTime date, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var licens = _sikkerhetService.HentLisens(t);

                var jobsList = new List<KeyValuePair<string, string>>();

                if (licens.Produksjon && position != null)
                {
                    if (position.DefaultJobSelectionStatus == AnsattFastJobbStatusEnum.ForrigeJobb)
                    {
                        var miniJobs = _registreringService.GetPreviousJobForEmployees(new List<long> { position.PositionId }, date, t);
                        var miniJob = miniJobs.FirstOrDefault();
                        if (miniJob != null)
                        {
                            var job = _jobbService.HentJobb(miniJob.RegistrationJobNr, t);
                            jobsList.Add(new KeyValuePair<string, string>(job.Nr.ToString(CultureInfo.InvariantCulture), job.Navn));
                        }
                    }

                    if (position.DefaultJobSelectionStatus == AnsattFastJobbStatusEnum.FastJobb)
                    {
                        var fastJobb = position.GetPfeltList();
                        var job = _jobbService.ListJobberMedPfeltListe(fastJobb, true, t).LastOrDefault();
                        // An empty job list gives a default pair whose key is 0, so the key > 0
                        // test also keeps that case out.
                        if (job.Key > 0)
                        {
                            jobsList.Add(new KeyValuePair<string, string>(job.Key.ToString(CultureInfo.InvariantCulture), job.Value));
                        }
                    }
                }

                return jobsList;
            });
        }

        /// <summary>
        /// Get a list of cost centers for extras.
        /// </summary>
        /// <param name="positionId">id of the employee position</param>
        /// <param name="date">Extras for a specific date</param>
        public List<KeyValuePair<string, string>> GetExtrasCostCenterCodes(long positionId, DateTime date)
        {
            return GetExtrasCostCenterCodes(positionId, date, null);
        }

        [Log]
        internal List<KeyValuePair<string, string>> GetExtrasCostCenterCodes(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Converts the cost-center codes for the position and date into string pairs,
            // formatting both key and value with the invariant culture so numbers read the same
            // under any UI culture.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var costCenterList = _oppsettService.GetExtrasCostCentersCodes(positionId, date, t);
                return costCenterList.Select(x => new KeyValuePair<string, string>(
                        x.Key.ToString(CultureInfo.InvariantCulture), x.Value.ToString(CultureInfo.InvariantCulture))).ToList();
            });
        }
    }
}
