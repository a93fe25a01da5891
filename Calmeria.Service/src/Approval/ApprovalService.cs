/*
 * Moves work days of employee positions between approval statuses at Employee, Manager and
 * TransferSystem level, and writes the changed rows back. Most entry points narrow to
 * SetApprovalInIntervalForPositionsInList. It sanitizes options, validates the approver and loads
 * all needed rows into one ApprovalHelperMap. It then builds save items per position, turns them
 * into validated per-day changes on the loaded cargos, and persists them grouped with audit
 * entries. One PositionApprovalResults dictionary travels through every step and collects changed,
 * unchanged and failed days instead of aborting. Each instance fixes its current time at
 * construction, and other public members wrap single ApprovalSqlDB calls in a locally owned
 * transaction when none is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Extensions;
using Calmeria.Cargo;
using Calmeria.Cargo.Approval;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Godkjenning;
using Calmeria.Cargo.Integration;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using Calmeria.Service.Beregning;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Utlaan;
using Calmeria.Service.Varsling;
using DateTimeHelper = SupportLibrary.Helpers.DateTimeHelper;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Service.Approval {
    public class ApprovalService : AbstractService {    

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ApprovalService));
        /// <summary>
        /// Used as the ErrorCode of the ValidationException thrown by
        /// ValidatePositionsNotApprovedOnDates. It is public and static so callers can compare a
        /// caught error code against it.
        /// </summary>
        public static readonly string ErrorDayApproved = "The day is approved - cant make changes";

        private readonly ApprovalSqlDB _approvalSqlDB;        
        private readonly GrunndataService _baseDataService;        
        private readonly RegistreringService _registrationService;
        private readonly OppsettService _setupService;
        private readonly PeriodService _periodService;
        private readonly KostnadsstedService _costCenterService;

        /// <summary>
        /// Job number that marks mustering rows. In this class a job number of 0 is mustering,
        /// negative job numbers are cost centres (see GetCostCenterNumberFromJobNr) and positive
        /// ones are projects, as the filters in GetMusteringApprovalOnDayResults,
        /// IsPositionWorkingOnCostCentersWeOwnOnDate and GetProjectApprovalOnDayResults show.
        /// </summary>
        private const long MusteringJobNr = 0L;
        
        /// <summary>
        /// Created inline rather than passed to a constructor, so every instance gets its own.
        /// GenerateApprovalHelperMap is the only place it is used, to list the positions assigned
        /// to a manager.
        /// </summary>
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();        
        
        /// <summary>
        /// Read once when the instance is created. The default CurrentDate, the yesterday bound for
        /// planned absences, the approval and transfer stamps, and the future check in
        /// GetListOfEmployeesWithUnapprovedDays all use this one value. Every call on one instance
        /// therefore sees the same moment.
        /// </summary>
        private readonly DateTime _currentTime = TimeProvider.CurrentTime.Now();

        /// <summary>
        /// Null unless the export constructor ran. When set,
        /// SetApprovalInIntervalForPositionsInList uses it instead of building a new map, so later
        /// calls on that instance work on the rows, user and settings loaded at construction.
        /// </summary>
        private readonly ApprovalHelperMap _approvalHelperMap;

        /// <summary>
        /// One current approval row of a position: either the date row (JobNumber null) or one job
        /// row on that date (JobNumber set). The handlers read ApprovalStatus to choose the new
        /// status and copy JobNumber into the save item.
        /// </summary>
        private class DateApprovalItem {
            
            private DateApprovalItem(DateTime date, ApprovalStatusEnum approvalStatus, long? jobNumber) {
                Date = date;
                ApprovalStatus = approvalStatus;
                JobNumber = jobNumber;
            }

            public static DateApprovalItem ForJob(DateTime date, ApprovalStatusEnum approvalStatus, long? jobNumber = null) {
                return new DateApprovalItem(date, approvalStatus, jobNumber);
            }

            public static DateApprovalItem ForDate(DateTime date, ApprovalStatusEnum approvalStatus) {
                return new DateApprovalItem(date, approvalStatus, null);
            }

            public DateTime Date { get; set; }
            public ApprovalStatusEnum ApprovalStatus { get; set; }
            public long? JobNumber { get; set; }
        }

        /// <summary>
        /// Holds, for one position and date, the cargos whose approval fields were changed in
        /// memory and must be written, plus the audit entry. The list properties start empty; some
        /// handlers replace them by assignment and others append. DayHasChanges decides whether
        /// CreateDayApprovalResult keeps the result; without changes it is dropped and nothing is
        /// written for that day.
        /// </summary>
        private class DayApprovalResult {            
            
            public List<DagligResultatTabellCargo> DailyResultsToUpdate { get; set; }
            public List<AnsattDatoJobbCargo> PositionDateJobCargosToUpdate { get; set; }
            public AnsattDatoCargo AnsattDatoEntryToUpdate { get; set; }            
            public AuditLogCargo AuditLogCargo { get; set; }
            public bool DayHasChanges { get; set; }
            public void DayChanged() {
                DayHasChanges = true;
            }

            public DayApprovalResult() {
                PositionDateJobCargosToUpdate = new List<AnsattDatoJobbCargo>();
                DailyResultsToUpdate = new List<DagligResultatTabellCargo>();
            }
        }
        
        /// <summary>
        /// Takes every data collaborator from outside. The AssignmentsService field and the
        /// services created inside methods are not passed in.
        /// </summary>
        public ApprovalService(ApprovalSqlDB approvalSqlDb, GrunndataService baseDataService, RegistreringService registrationService, OppsettService setupService, PeriodService periodService, KostnadsstedService costCenterService) {
            Log.TraceEntry();

            _approvalSqlDB = approvalSqlDb;            
            _baseDataService = baseDataService;            
            _registrationService = registrationService;
            _setupService = setupService;            
            _periodService = periodService;
            _costCenterService = costCenterService;

            Log.TraceExit();            
        }

        /// <summary>
        /// Builds fresh collaborators for each instance.
        /// </summary>
        public ApprovalService()
            : this(new ApprovalSqlDB(), new GrunndataService(), new RegistreringService(), new OppsettService(), new PeriodService(), new KostnadsstedService()) {
        }

        /// <summary>
        /// Used for export marking. The helper map for the TransferSystem level is built at once
        /// for these positions, dates and user, and any validation or load failure is thrown from
        /// the constructor. Later calls on this instance reuse that map, whatever positions or
        /// dates they pass.
        /// </summary>
        public ApprovalService(List<long> positionIds, string userId, DateTimeInterval dates, ExportSetupApprovalLevel approvalLevel, ITransactionHelper transaction)
            : this() {
            _approvalHelperMap = GetApprovalHelperMapForExportMarkTransferred(positionIds, dates, userId, approvalLevel, transaction);
        }

        /// <summary>
        /// Rates a whole period by the lowest level that every day reaches. Each status raises the
        /// counter of its level and of all lower ones, so a counter equal to the array length means
        /// all days are at least at that level. For example, [Manager, EmployeeAndTransferred]
        /// gives transfer 1, manager 2 and employee 2 out of 2, so the result is Manager.
        /// [Employee, NotApproved] gives employee 1 out of 2, so the result is NotApproved.
        /// </summary>
        public ApprovalLevelEnum FindApprovalLevelForPeriod(ApprovalStatusEnum[] approvalStatuses) {
            var numberOfUnapproved = 0;
            var numberOfManagerApproved = 0;
            var numberOfTransferApproved = 0;
            var res = ApprovalLevelEnum.NotApproved;

            foreach (var status in approvalStatuses) {
                switch (status) {
                    // The Employee status counts only as the lowest level, Employee. A plain
                    // NotApproved status matches no case, so a period containing it yields NotApproved.
                    case ApprovalStatusEnum.Employee:
                        numberOfUnapproved++;
                        break;
                    case ApprovalStatusEnum.EmployeeAndManager:
                    case ApprovalStatusEnum.Manager:
                        numberOfManagerApproved++;
                        numberOfUnapproved++;
                        break;
                    case ApprovalStatusEnum.EmployeeAndManagerTransferred:
                    case ApprovalStatusEnum.ManagerAndTransferred:
                    case ApprovalStatusEnum.Transferred:
                    case ApprovalStatusEnum.EmployeeAndTransferred:
                        numberOfTransferApproved++;
                        numberOfManagerApproved++;
                        numberOfUnapproved++;
                        break;
                }
            }

            // An empty array yields NotApproved. So does a mix in which some status is not counted at any
            // level.
            if (approvalStatuses.Length > 0) {
                if (numberOfTransferApproved == approvalStatuses.Length) {
                    res = ApprovalLevelEnum.TransferSystem;
                }
                else if (numberOfManagerApproved == approvalStatuses.Length) {
                    res = ApprovalLevelEnum.Manager;
                }
                else if (numberOfUnapproved == approvalStatuses.Length) {
                    res = ApprovalLevelEnum.Employee;
                }
                else {
                    res = ApprovalLevelEnum.NotApproved;
                }
            }

            return res;
        }

        public void ValidatePositionNotApprovedOnDate(long positionId, DateTime date) {
            ValidatePositionNotApprovedOnDate(positionId, date, null);
        }

        /// <summary>
        /// Wraps one position and date into the list form so that the batch check runs its single
        /// query.
        /// </summary>
        internal void ValidatePositionNotApprovedOnDate(long positionId, DateTime date, ITransactionHelper transaction) {
            ValidatePositionsNotApprovedOnDates(new List<KeyValuePair<long, List<DateTime>>> {
                new KeyValuePair<long, List<DateTime>>(positionId, new List<DateTime> { date })
            }, transaction);
        }

        public void ValidatePositionsNotApprovedOnDates(List<KeyValuePair<long, List<DateTime>>> positionDates) {
            ValidatePositionsNotApprovedOnDates(positionDates, null);
        }

        /// <summary>
        /// A null or empty list returns without touching the database. Otherwise one query checks
        /// all position and date pairs, inside the caller's transaction or the one
        /// TransactionWrapper provides when it is null. Any approved data makes the whole call
        /// throw one fixed message that does not name the matching pair.
        /// </summary>
        internal void ValidatePositionsNotApprovedOnDates(List<KeyValuePair<long, List<DateTime>>> positionDates, ITransactionHelper transaction) {
            if (positionDates.IsNullOrEmpty()) {
                return;
            }

            DataHelper.TransactionWrapper(
                transaction, t => {
                    if (_approvalSqlDB.DoPositionsOnDatesHaveApprovedData(positionDates, t)) {
                        throw new ValidationException("Cant make changes on approved days")
                        {
                            ResourceName = "CantEditApprovedDays",
                            ErrorCode = ErrorDayApproved
                        };
                    }
                }
            );
        }
        

        /// <summary>
        /// Discards the per-position results, so a caller of this overload cannot see which days
        /// failed.
        /// </summary>
        public void SetApprovalTransferredForPosition(long positionId, DateTime fromDate, DateTime toDate, ExportSetupApprovalLevel exportApprovalLevel, string userId) {
            SetApprovalTransferredForPosition(positionId, fromDate, toDate, exportApprovalLevel, userId, null);
        }

        internal Dictionary<long, PositionApprovalResults> SetApprovalTransferredForPosition(long position, DateTime fromDate, DateTime toDate, ExportSetupApprovalLevel exportApprovalLevel, string approversUserId, ITransactionHelper transaction) {
            return SetApprovalTransferredForPositionsInList(new List<long> { position }, fromDate, toDate, exportApprovalLevel, approversUserId, transaction);
        }

        public Dictionary<long, PositionApprovalResults> SetApprovalTransferredForPositionsInList(List<long> positionIds, DateTime fromDate, DateTime toDate, ExportSetupApprovalLevel exportApprovalLevel, string approversUserId) {
            return SetApprovalTransferredForPositionsInList(positionIds, fromDate, toDate, exportApprovalLevel, approversUserId, null);
        }

        /// <summary>
        /// Transfer marking always approves, at TransferSystem level. The options carry the export
        /// level as a filter and skip unchanged days. Because they are not null,
        /// GetSanitizedApprovalOptions keeps them and only fills CurrentDate.
        /// </summary>
        internal Dictionary<long, PositionApprovalResults> SetApprovalTransferredForPositionsInList(List<long> positionIds, DateTime fromDate, DateTime toDate, ExportSetupApprovalLevel exportApprovalLevel, string approversUserId, ITransactionHelper transaction) {
            Log.TraceEntry(new object[]{positionIds, fromDate, toDate, exportApprovalLevel, approversUserId, transaction});
            
            var options = GetApprovalOptionsForExportMarkTransferred(exportApprovalLevel);
            var res = SetApprovalInIntervalForPositionsInList(positionIds, new DateTimeInterval(fromDate, toDate), true, ApprovalLevelEnum.TransferSystem, approversUserId, options, transaction);

            return res;
        }

        /// <summary>
        /// Shared by SetApprovalTransferredForPositionsInList and
        /// GetApprovalHelperMapForExportMarkTransferred. The map built up front and the later
        /// transfer run therefore validate with the same settings.
        /// </summary>
        private static ApprovalOptions GetApprovalOptionsForExportMarkTransferred(ExportSetupApprovalLevel exportApprovalLevel) {
            var options = new ApprovalOptions
            {
                WhichApprovalsToUse = exportApprovalLevel,
                SkipResultsWhereApprovalDoesntChange = true
            };
            return options;
        }

        /// <summary>
        /// Filters transfers by export level. In every branch the four transferred statuses return
        /// false, so a day already transferred is never picked; with ApprovedByManager, for
        /// example, a Manager day passes and an Employee day does not.
        /// HandleSettingTransferredApproval skips a rejected day without recording a result. When
        /// no cost centre is in use, AddFailingResultsForMissingDataEntries then reports that day.
        /// An unlisted export level throws inside the handler's try block, so each day fails on its
        /// own.
        /// </summary>
        private bool CanUseCurrentApprovalStatusForTransfer(ExportSetupApprovalLevel whichLevelsToApprove, ApprovalStatusEnum currentApprovalStatus) {
            switch (whichLevelsToApprove) {
                case ExportSetupApprovalLevel.AllResults:
                    switch (currentApprovalStatus) {
                        case ApprovalStatusEnum.NotApproved:
                        case ApprovalStatusEnum.Employee:
                        case ApprovalStatusEnum.EmployeeAndManager:
                        case ApprovalStatusEnum.Manager:
                            return true;
                        default:
                            return false;
                    }
                case ExportSetupApprovalLevel.ApprovedByEmployee:
                    switch (currentApprovalStatus) {
                        case ApprovalStatusEnum.Employee:
                        case ApprovalStatusEnum.EmployeeAndManager:
                        case ApprovalStatusEnum.Manager:
                            return true;
                        default:
                            return false;
                    }
                case ExportSetupApprovalLevel.ApprovedByManager:
                    switch (currentApprovalStatus) {
                        case ApprovalStatusEnum.EmployeeAndManager:
                        case ApprovalStatusEnum.Manager:
                            return true;
                        default:
                            return false;
                    }
                default:
                    throw new NotImplementedException("Transfer level approval not implemented");
            }
        }

        /// <summary>
        /// Manager and TransferSystem approvals need a user record with privileges. Employee
        /// approvals are checked against the employee's own positions instead.
        /// </summary>
        private bool IdentityLevelRequiresManagerInformation(ApprovalLevelEnum identityLevel) {
            return identityLevel == ApprovalLevelEnum.Manager || identityLevel == ApprovalLevelEnum.TransferSystem;
        }

        /// <summary>
        /// Checks run in this order, and the first failure throws: non-empty positions, start not
        /// after end, no future dates, a user id, then the identity lookup. The dates checked are
        /// the caller's, before GetSanitizedDateIntervalForApproval clamps them. Returns null for
        /// Employee level, and HandleSettingPositionUnapproved skips its per-day access check when
        /// the user is null.
        /// </summary>
        private BrukerCargo ValidateApprovalRequestAndReturnUserCargoForManager(List<long> positionIds, DateTimeInterval dates, ApprovalLevelEnum approversIdentityLevel,
            string approversUserId, ApprovalOptions options, ITransactionHelper t) {

            if (positionIds.IsNullOrEmpty()) {
                throw new ValidationException("Cant set approval for an empty positions list");
            }

            if (dates.Start > dates.End) {
                throw new ValidationException("Cant set approvals when the from date is after to date");
            }

            ValidateNotApprovingFutureDates(dates, options);

            if (String.IsNullOrWhiteSpace(approversUserId)) {
                throw new ValidationException(WinTid.ApprovalAuthorNotSet);
            }

            BrukerCargo userCargo = null;

            if (IdentityLevelRequiresManagerInformation(approversIdentityLevel)) {
                userCargo = ValidateUserIdForManagerAndReturnUserCargo(approversUserId, options.SkipExternalUserValidation, t);
            } else {
                ValidateUserIdForEmployeeAndItsAccessToPositions(positionIds, approversUserId, t);
            }

            return userCargo;
        }

        /// <summary>
        /// With clamping on, an End after CurrentDate becomes CurrentDate. For example, 1st to 10th
        /// with CurrentDate on the 5th becomes 1st to 5th. With clamping off, the interval comes
        /// back as given.
        /// </summary>
        private DateTimeInterval GetSanitizedDateIntervalForApproval(DateTimeInterval interval, ApprovalOptions options) {
            if (options.ApproveOnlyUntilAndIncludingCurrentDate) {
                if (interval.End > options.CurrentDate.Value) {
                    interval.End = options.CurrentDate.Value;
                }
            }

            return interval;
        }

        /// <summary>
        /// A start after CurrentDate always fails. With clamping on, the end may lie in the future
        /// because it is cut back afterwards. With clamping off, any interval that contains
        /// tomorrow fails. Example with CurrentDate on the 5th: 3rd to 5th passes either way, while
        /// 3rd to 6th or 3rd to 9th pass only with clamping on.
        /// </summary>
        private void ValidateNotApprovingFutureDates(DateTimeInterval dates, ApprovalOptions options) {
            if (dates.Start > options.CurrentDate.Value) {
                throw new ValidationException(WinTid.ApprovingFutureDatesForbidden);
            }

            if (options.ApproveOnlyUntilAndIncludingCurrentDate) {
                return;
            }

            var tomorrow = options.CurrentDate.Value.AddDays(1);
            if (dates.DateExistsInsideIntervalInclusive(tomorrow)) {
                throw new ValidationException(WinTid.ApprovingFutureDatesForbidden);
            }
        }

        /// <summary>
        /// Looks the user up with BrukerService, and only InvalidUserIdException is handled. For
        /// the user ids "external_project" and "system_import" with external validation skipped, it
        /// returns a BrukerCargo built here with every approval override privilege set. Any other
        /// unknown user gets ApprovalAuthorNotSet, and other exceptions pass through unchanged.
        /// </summary>
        private BrukerCargo ValidateUserIdForManagerAndReturnUserCargo(string userId, bool skipExternalUserValidation, ITransactionHelper t) {
            BrukerCargo userCargo;

            try {
                var service = new BrukerService();
                userCargo = service.HentBruker(userId, t);
            }
            catch (InvalidUserIdException) {
                if (SkipManagingUserAccessChecks(userId, skipExternalUserValidation)) {
                    return new BrukerCargo {
                        BrukerId = userId,
                        OverrideActivityAllocationRequirementForApproval = true,
                        AvgodkjennOverfoerte = true,
                        GodkjennKsted = true,
                        GodkjennProskjet = true,
                    };
                }
                throw new ValidationException(WinTid.ApprovalAuthorNotSet);
            }

            return userCargo;
        }

        /// <summary>
        /// The approving username must resolve to an employee, otherwise ApprovalAuthorNotSet is
        /// thrown. That employee must hold every requested position, otherwise ValidationFailure is
        /// thrown. The list is never empty here, because empty lists are rejected before this call.
        /// </summary>
        private void ValidateUserIdForEmployeeAndItsAccessToPositions(List<long> positionIds, string userId, ITransactionHelper t) {
            var employeeService = new EmployeeService();

            var employeeId = employeeService.GetEmployeeExternalIdByUsername(userId, t);
            if (!employeeId.HasValue) {
                throw new ValidationException(WinTid.ApprovalAuthorNotSet);
            }

            var employee = employeeService.GetEmployeeByExternalId(employeeId.Value, t);

            if (!positionIds.TrueForAll(x => employee.HasPositionWithId(x))) {
                throw new ValidationException(WinTid.ValidationFailure);
            }
        }

        /// <summary>
        /// Null options get defaults that skip unchanged days and clamp to the current date.
        /// Options passed in are changed in place: an unset CurrentDate is filled with the
        /// instance's date, and the caller's object keeps that value afterwards.
        /// </summary>
        private ApprovalOptions GetSanitizedApprovalOptions(ApprovalOptions options) {
            if (options == null) {
                options = new ApprovalOptions {
                    SkipResultsWhereApprovalDoesntChange = true,
                    ApproveOnlyUntilAndIncludingCurrentDate = true
                };
            }

            options.CurrentDate = options.CurrentDate ?? _currentTime.Date;
            return options;
        }

        /// <summary>
        /// Widens the period so the daily results cover every planned absence that touches it.
        /// Example: a period from the 10th to the 20th with an absence from the 5th to the 12th
        /// gives the 5th to the 20th. With no absences the period is returned unchanged.
        /// </summary>
        private DateTimeInterval GetDateIntervalForDailyResults(List<FravaersPlanCargo> plannedAbsences, DateTimeInterval periodDates) {
            if (!plannedAbsences.Any()) {
                return periodDates;
            }

            var start = DateTimeHelper.MinOfDates(plannedAbsences.Min(x => x.FraDato), periodDates.Start);
            var end = DateTimeHelper.MaxOfDates(plannedAbsences.Max(x => x.TilDato), periodDates.End);

            return new DateTimeInterval(start, end);
        }

        /// <summary>
        /// Loads in bulk, in one transaction, the rows the later steps read: positions, setups,
        /// cost centres, loans, assignments, planned absences, date rows, job rows, daily results,
        /// calculation schemes, registrations and system settings. The handlers change approval
        /// fields on cargos they get from this map, and the persist step writes those cargos. The
        /// map is the working state of a single run.
        /// </summary>
        internal ApprovalHelperMap GenerateApprovalHelperMap(List<long> positionIds, BrukerCargo userCargo, DateTimeInterval approvalInterval,
            ApprovalLevelEnum approversIdentityLevel, string userId, bool skipExternalUserValidation, ITransactionHelper t) {
            // Passed as the cutoff date to GetAbsencePlansForPositionsInPeriod.
            var yesterday = _currentTime.Date.AddDays(-1);

            var userIsManager = IdentityLevelRequiresManagerInformation(approversIdentityLevel);

            // Keyed by position id. ToDictionary throws if the service returns the same id twice.
            var positionMap = new EmployeeService().ListPositionsByPositionIdsOrAll(positionIds, t).ToDictionary(x => x.PositionId, x => x);

            // int.MinValue means not set. A manager's own setup is added because
            // ValidateManagerDay and the manager setup checks look it up in ApplicationSetupMap.
            var applicationSetupIdsToList = positionMap.Values.Select(x => x.SetupId).Where(x => x != int.MinValue).Distinct().ToList();
            if (userIsManager && userCargo.ApplikasjonsOppsettId != int.MinValue && !applicationSetupIdsToList.Contains(userCargo.ApplikasjonsOppsettId)) {
                applicationSetupIdsToList.Add(userCargo.ApplikasjonsOppsettId);
            }

            // Only the keys, the cost centre numbers, are kept. Employees get an empty list, so
            // cost centre ownership never grants them access.
            var costCenterNrsTheUserOwns = userIsManager ? _costCenterService.ListKostnadssted(userId, t).Keys.ToList() : new List<long>();
            
            // Stays null for employee approvals, because only manager-level users have loans
            // loaded.
            Dictionary<long, List<DateTimeInterval>> positionLoanedInMap = null;
            if (userIsManager) {
                var service = new UtlaanService();
                positionLoanedInMap = service.ListPositionLoanedInDateMapForUser(userId, t);    
            }            
            
            var managerIsSkipped = SkipManagingUserAccessChecks(userId, skipExternalUserValidation);
            // Stays null for employees and for skipped system users. CanUserHandlePositionOnDate
            // returns early for skipped users before it reads this set. Users with access to all
            // positions get the requested ids as they are.
            HashSet<long> assignedPositions = null;
            if (userIsManager && !managerIsSkipped) {
                assignedPositions = userCargo.HasAccessToAllPositions ? positionIds.ToHashSet() : _assignmentsService.ListPositionIdsOfAssignedEmployees(userCargo.BrukerId, null, t, positionIds).ToHashSet();
            }
                        
            // Setups are queried only when at least one id is known. Otherwise an empty map is
            // used.
            var appSetupMap = applicationSetupIdsToList.Count > 0 ? _setupService.ListApplicationSetupsById(applicationSetupIdsToList, t) : new Dictionary<int, ApplikasjonOppsettCargo>();

            var projectSetupIds = positionMap.Values.Select(x => x.ProjectSetupId).Where(x => x != int.MinValue).Distinct().ToList();
            var prosjektOppsettMap = projectSetupIds.Count > 0 ? _setupService.ListProjectSetupsById(projectSetupIds, t) : new Dictionary<int, ProsjektOppsettCargo>();

            // Planned absences are loaded only for Manager level, the only level that later
            // approves them. Other levels get an empty list, and the daily result interval then
            // equals the approval interval.
            var dateRangeForPlannedAbsence = approversIdentityLevel == ApprovalLevelEnum.Manager ? new FravaersPlanService().GetAbsencePlansForPositionsInPeriod(positionIds, approvalInterval, yesterday, false, t) : new List<FravaersPlanCargo>();

            var dateIntervalForDailyResults = GetDateIntervalForDailyResults(dateRangeForPlannedAbsence, approvalInterval);
            // Daily results cover the widened interval, so planned absences that reach beyond the
            // approval interval can still be judged.
            var datoResultaterDateRowMap = new ResultatService().ListDayResultsForPositionsInInterval(positionIds, dateIntervalForDailyResults.Start, dateIntervalForDailyResults.End, null, t);

            // Date rows are read one day past each end of the widened interval.
            // ListPositionDateDataInAdjustedInterval keeps only dates inside the adjusted range,
            // so the extra days are never approved. They stay in PositionDateCargoMap, which
            // ForgottenInOutCalculator receives.
            var datoCargoMap = _registrationService.ListAnsattDatoCargosInDateIntervalForPositionsOrAll(positionIds, dateIntervalForDailyResults.Start.AddDays(-1), dateIntervalForDailyResults.End.AddDays(1), t);

            // Fetches only the schemes that loaded date rows refer to, keyed by SkjemaNr.
            var calculationSchemeIds = datoCargoMap.Values.SelectMany(x => x.Values.Select(y => y.MSkjema)).Where(x => x != int.MinValue).Distinct().ToList();
            var skjemaService = new BeregningskjemaService();
            var beregningsskjemaMap = calculationSchemeIds.Count > 0 ? skjemaService.ListCalculationSchemes(calculationSchemeIds, t).Values.ToDictionary(x => x.SkjemaNr, x => x) : new Dictionary<int, BeregningsskjemaCargo>();

            var jobDates = _registrationService.ListAnsattDatoJobbForPositionsInInterval(positionIds, approvalInterval, null, t);
            // Job rows cover only the approval interval. They are grouped per position and then
            // per date, so one lookup gives a day's jobs.
            var datoJobbCargoMap = jobDates.ToDictionary(x => x.Key, x => x.Value.GroupBy(y => y.Dato).ToDictionary(y => y.Key, y => y.ToList()));

            // Reads the three settings in one call. A key that is missing counts as disabled in
            // the checks below.
            var wtSystemSettings = _baseDataService.ListWtSystemValuesByKeysOrAll(new List<wtSystemNokkelEnum> { wtSystemNokkelEnum.use_project_approval, wtSystemNokkelEnum.bruke_ksted, wtSystemNokkelEnum.skoft_kode }, t);
            
            var absenteismCategoryCode = GetAbsenteismCategoryCodeFromMap(wtSystemSettings);            
            var useSpecialProjectApproval = wtSystemSettings.ContainsKey(wtSystemNokkelEnum.use_project_approval) && wtSystemSettings[wtSystemNokkelEnum.use_project_approval].Enabled;            
            var useCostCenters = wtSystemSettings.ContainsKey(wtSystemNokkelEnum.bruke_ksted) && wtSystemSettings[wtSystemNokkelEnum.bruke_ksted].Enabled;

            // Loads all cost centres, not only the user's. The map is handed to the audit log
            // helper together with the affected cost centres.
            var costCenterMap = _costCenterService.ListKostnadssted(t).ToDictionary(x => x.Key, x => x.Value);
            // Registrations for the approval interval are reshaped per position and date for the
            // in and out registration check.
            var stempelInnMap = _registrationService.ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(positionIds, approvalInterval.Start, approvalInterval.End, t, false, false);
            var datoStempelInn = _registrationService.GetPositionDateRegistrationMapFromPositionRegistrationListMap(stempelInnMap, false);

            var approvalIdentityOverrideInfo = ListApprovalIdentityOverrideInfo(approversIdentityLevel, userCargo, managerIsSkipped, positionMap);

            return new ApprovalHelperMap {
                SkipExternalUserValidation = managerIsSkipped,
                ApproversIdentityLevel = approversIdentityLevel,
                ApprovalIdentityOverrides = approvalIdentityOverrideInfo,
                UserId = userId,
                PositionLoanMap = positionLoanedInMap,
                AssignedPositions = assignedPositions,
                PositionDateCargoMap = datoCargoMap,
                PositionDateJobCargoMap = datoJobbCargoMap,
                PositionsMap = positionMap,
                UserCargo = userCargo,
                ApplicationSetupMap = appSetupMap,
                ProjectSetupMap = prosjektOppsettMap,
                CalculationSchemeMap = beregningsskjemaMap,
                PositionDateResultsMap = datoResultaterDateRowMap,                
                UseCostCenters = useCostCenters,
                AbsenteismCategoryCode = absenteismCategoryCode,
                UseSpecialProjectApproval = useSpecialProjectApproval,
                CostCenterMap = costCenterMap,
                RegistrationsMap = datoStempelInn,
                BrukerAssignedCostCenters = costCenterNrsTheUserOwns,
                PlannedAbsencesWithinPeriod = dateRangeForPlannedAbsence
            };
        }

        /// <summary>
        /// Adds 1000 to the configured code, the same offset that CanPlannedAbsenceBeApproved adds
        /// to FravaerskodeId before it compares with KategoriNr. Example: a setting of 7 gives
        /// 1007, and a missing setting gives null. A value that Convert.ToInt32 cannot convert
        /// makes building the map fail.
        /// </summary>
        private int? GetAbsenteismCategoryCodeFromMap(Dictionary<wtSystemNokkelEnum, WtSystemCargo> allWtCargos) {
            int? res = allWtCargos.ContainsKey(wtSystemNokkelEnum.skoft_kode) ? Convert.ToInt32(allWtCargos[wtSystemNokkelEnum.skoft_kode].Value) : null;

            if (res.HasValue) {
                res += 1000;
            }

            return res;
        }

        /// <summary>
        /// Finds the positions that a manager holds personally as an employee and maps each of them
        /// to Employee. The result is stored as ApprovalIdentityOverrides, which
        /// GetApprovalIdentityLevelForPosition is later asked per position. Users with
        /// FullAccessToSelf, or users not linked to an employee, get no entries.
        /// </summary>
        private Dictionary<long, ApprovalLevelEnum> ListApprovalIdentityOverrideInfo(ApprovalLevelEnum approvalIdentityLevel, BrukerCargo bruker, bool managerIsSkipped, Dictionary<long, EmployeePositionCargo> positionsMap) {
            var res = new Dictionary<long, ApprovalLevelEnum>();
            
            if (approvalIdentityLevel != ApprovalLevelEnum.Manager || managerIsSkipped) {
                //If this is not a manager approval or direct manager identity access checking is skipped, no checks are needed.
                return res;
            }

            bool userPermitsOverridingApprovalAccess = bruker.FullAccessToSelf;
            bool userIsNoEmployee = bruker.EmployeeId == int.MinValue;

            if (userIsNoEmployee || userPermitsOverridingApprovalAccess) {
                return res;
            }
            
            var managerPositions = positionsMap.Values.Where(x => x.EmployeeId == bruker.EmployeeId).ToList();
            if (managerPositions.Count == 0) {
                return res;
            }

            res = managerPositions.ToDictionary(x => x.PositionId, x => ApprovalLevelEnum.Employee);
            return res;
        }

        /// <summary>
        /// Negation works both ways, so the same method turns a cost centre into its job number and
        /// back. Example: cost centre 42 is job -42, and job -42 gives 42.
        /// </summary>
        public static long GetCostCenterNumberFromJobNr(long jobNr) {
            return -1 * jobNr;
        }

        /// <summary>
        /// Unapproval always yields NotApproved. Days that have already been transferred
        /// additionally require the AvgodkjennOverfoerte privilege, and a null user never has it.
        /// </summary>
        private ApprovalStatusEnum ValidateUserCanSetPositionOnDateUnapprovedAndReturnNewApprovalLevel(ApprovalStatusEnum oldApprovalLevel, BrukerCargo userCargo) {
            var mgrStatistTypes = new List<ApprovalStatusEnum> {
                ApprovalStatusEnum.Transferred,
                ApprovalStatusEnum.EmployeeAndManagerTransferred,
                ApprovalStatusEnum.EmployeeAndTransferred,
                ApprovalStatusEnum.ManagerAndTransferred
            };

            if (mgrStatistTypes.Contains(oldApprovalLevel)) {
                if (userCargo == null || !userCargo.AvgodkjennOverfoerte) {
                    throw new ValidationException(WinTid.UserNoPermissionToHandleTransferredResults);
                }
            }

            return ApprovalStatusEnum.NotApproved;
        }

        /// <summary>
        /// With a cost centre in use for the position, every job row of the adjusted interval is
        /// walked; otherwise the date rows are walked. Managers get an access check on each day;
        /// employees, whose user is null, do not. When skipping is on, a day with nothing approved
        /// is recorded as unchanged. Any exception on a day, the privilege check included, becomes
        /// a failed result for that day, and the loop goes on.
        /// </summary>
        private List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> HandleSettingPositionUnapproved(BrukerCargo userCargo, long positionId,
            Dictionary<long, PositionApprovalResults> positionApprovalsMap, List<DateApprovalItem> dateApprovalDataInAdjustedInterval, 
            List<DateApprovalItem> dateJobApprovalDataInAdjustedInterval, ApprovalOptions options, ApprovalHelperMap dataMap) {
            
            var res = new List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem>();
            var intervalToUse = options.UsingCostCenterForPosition(positionId) ? dateJobApprovalDataInAdjustedInterval : dateApprovalDataInAdjustedInterval;

            foreach (var dayDetails in intervalToUse) {
                try {
                    if (userCargo != null) {
                        ValidateManagerCanAccessPositionOnDate(positionId, dayDetails.Date, dataMap);
                    }

                    var currentApprovalStatus = dayDetails.ApprovalStatus;
                    // Looks at the date row, every job row and the daily results of that date,
                    // whichever list is being walked. A walk over job rows therefore still sees an
                    // approved date row.
                    if (options.SkipResultsWhereApprovalDoesntChange && PositionDoesNotHaveApprovedDataOnDate(positionId, dayDetails.Date, dateApprovalDataInAdjustedInterval, dateJobApprovalDataInAdjustedInterval, dataMap)) {
                        var currentDayApprovalstatus = GetDayApprovalStatusFromApprovalStatus(currentApprovalStatus);
                        var res_06 = PositionDayApprovalResult.ForUnchangedDay(dayDetails.Date, currentDayApprovalstatus, currentApprovalStatus);
                        positionApprovalsMap[positionId].Results.Add(res_06);
                        continue;
                    }

                    var newApprovalStatus = ValidateUserCanSetPositionOnDateUnapprovedAndReturnNewApprovalLevel(currentApprovalStatus, userCargo);
                    res.Add(new Calmeria.Cargo.Approval.ApprovalPositionSaveItem(positionId, dayDetails.Date, newApprovalStatus, dayDetails.JobNumber));
                } catch (Exception ex) {
                    var dayApprovalResult = PositionDayApprovalResult.ForException(dayDetails.Date, dayDetails.ApprovalStatus, ex);
                    positionApprovalsMap[positionId].Results.Add(dayApprovalResult);
                }
            }
            return res;
        }

        /// <summary>
        /// A date counts as "not approved" only when the date row, every job row and every daily
        /// result for it are NotApproved.
        /// </summary>
        private bool PositionDoesNotHaveApprovedDataOnDate(long positionId, DateTime date, List<DateApprovalItem> dateApprovalDataInAdjustedInterval, List<DateApprovalItem> dateJobApprovalDataInAdjustedInterval, ApprovalHelperMap dataMap) {
            if (dateApprovalDataInAdjustedInterval.Any(x => x.Date == date && x.ApprovalStatus != ApprovalStatusEnum.NotApproved)) {
                return false;
            }

            if (dateJobApprovalDataInAdjustedInterval.Any(x => x.Date == date && x.ApprovalStatus != ApprovalStatusEnum.NotApproved)) {
                return false;
            }

            var resultsOnDate = dataMap.ListDateResultsForPositionOnDate(positionId, date);
            if (resultsOnDate.Any(x => x.ApprovalLevel != ApprovalStatusEnum.NotApproved)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Collapses the detailed status to approved or not approved. An unlisted value throws
        /// NotImplementedException. The manager, transfer and unapprove handlers catch it as a
        /// failed day, but in the employee handler it reaches ListApprovalsToSave and fails the
        /// whole position.
        /// </summary>
        private DayApprovalStatus GetDayApprovalStatusFromApprovalStatus(ApprovalStatusEnum status) {
            switch (status) {
                case ApprovalStatusEnum.NotApproved:
                    return DayApprovalStatus.NotApproved;
                case ApprovalStatusEnum.Employee:
                case ApprovalStatusEnum.EmployeeAndManager:
                case ApprovalStatusEnum.ManagerAndTransferred:
                case ApprovalStatusEnum.Manager:
                case ApprovalStatusEnum.EmployeeAndManagerTransferred:
                case ApprovalStatusEnum.Transferred:
                case ApprovalStatusEnum.EmployeeAndTransferred:
                    return DayApprovalStatus.Approved;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Approval always aims at Employee. When skipping is on, days already at Employee are
        /// recorded as unchanged. All other days become save items, including days above Employee,
        /// which ValidateApprovingEmployeeLevel later rejects one by one. There is no access check
        /// per day, because ValidateUserIdForEmployeeAndItsAccessToPositions already tied every
        /// position to the approving employee. There is also no try block, so an exception fails
        /// the whole position.
        /// </summary>
        private List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> HandleSettingEmployeeApproval(BrukerCargo userCargo, long positionId, bool approve, Dictionary<long, PositionApprovalResults> positionApprovalsMap,
            List<DateApprovalItem> dateApprovalDataInAdjustedInterval, List<DateApprovalItem> dateJobApprovalDataInAdjustedInterval, ApprovalOptions options, ApprovalHelperMap dataMap) {

            if (!approve) {
                return HandleSettingPositionUnapproved(userCargo, positionId, positionApprovalsMap, dateApprovalDataInAdjustedInterval, dateJobApprovalDataInAdjustedInterval, options, dataMap);
            }

            var res = new List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem>();
            // Employee approval always targets Employee. Note that it iterates only the date
            // rows, even when a cost centre is set.
            var newApprovalStatus = ApprovalStatusEnum.Employee;            
            foreach (var dayDetails in dateApprovalDataInAdjustedInterval) {
                var dayCurrentStatus = dayDetails.ApprovalStatus;
                if (options.SkipResultsWhereApprovalDoesntChange && dayCurrentStatus == newApprovalStatus) {
                    var currentDayApprovalstatus = GetDayApprovalStatusFromApprovalStatus(dayCurrentStatus);
                    var res_12 = PositionDayApprovalResult.ForUnchangedDay(dayDetails.Date, currentDayApprovalstatus, dayCurrentStatus);
                    positionApprovalsMap[positionId].Results.Add(res_12);
                    continue;
                }

                var positionApproval = new Calmeria.Cargo.Approval.ApprovalPositionSaveItem(positionId, dayDetails.Date, newApprovalStatus, dayDetails.JobNumber);
                res.Add(positionApproval);
            }

            return res;
        }

        /// <summary>
        /// With a cost centre chosen for the position, only that cost centre's job rows are walked.
        /// Cost centre 42, for example, keeps the job rows with JobNumber -42 and no date rows.
        /// Otherwise the date rows are walked. Each day is access checked, gets its manager status
        /// from GetNewApprovalLevelForManager, and is recorded as unchanged or turned into a save
        /// item. A failing day is recorded, and the loop goes on.
        /// </summary>
        private List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> HandleSettingManagerApproval(long positionId, bool approve, BrukerCargo userCargo, 
            Dictionary<long, PositionApprovalResults> positionApprovalsMap, List<DateApprovalItem> dateApprovalDataInAdjustedInterval,
            List<DateApprovalItem> dateJobApprovalDataInAdjustedInterval, ApprovalOptions options, ApprovalHelperMap dataMap) {
            
            if (!approve) {
                return HandleSettingPositionUnapproved(userCargo, positionId, positionApprovalsMap, dateApprovalDataInAdjustedInterval, dateJobApprovalDataInAdjustedInterval, options, dataMap);
            }

            var res = new List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem>();
            var intervalToUse = dateApprovalDataInAdjustedInterval;
            if (options.UsingCostCenterForPosition(positionId)) {
                var costCenterNr = options.GetCostCenterIdForPosition(positionId).Value;
                var jobNrForCostCenter = GetCostCenterNumberFromJobNr(costCenterNr);
                intervalToUse = dateJobApprovalDataInAdjustedInterval.Where(x => x.JobNumber == jobNrForCostCenter).ToList();
            }

            foreach (var dayDetails in intervalToUse) {
                try {
                    ValidateManagerCanAccessPositionOnDate(positionId, dayDetails.Date, dataMap);
                    var dayCurrentStatus = dayDetails.ApprovalStatus;
                    var newApprovalStatus = GetNewApprovalLevelForManager(dayCurrentStatus);

                    if (options.SkipResultsWhereApprovalDoesntChange && newApprovalStatus == dayCurrentStatus) {
                        var currentDayApprovalstatus = GetDayApprovalStatusFromApprovalStatus(dayCurrentStatus);
                        var res_02 = PositionDayApprovalResult.ForUnchangedDay(dayDetails.Date, currentDayApprovalstatus, dayCurrentStatus);
                        positionApprovalsMap[positionId].Results.Add(res_02);
                        continue;
                    }

                    res.Add(new Calmeria.Cargo.Approval.ApprovalPositionSaveItem(positionId, dayDetails.Date, newApprovalStatus, dayDetails.JobNumber));
                } catch (Exception ex) {
                    var dayApprovalResult = PositionDayApprovalResult.ForException(dayDetails.Date, dayDetails.ApprovalStatus, ex);
                    positionApprovalsMap[positionId].Results.Add(dayApprovalResult);
                }
            }

            return res;
        }

        /// <summary>
        /// Turns a failed access test into the ValidationException that the handlers record for
        /// that day.
        /// </summary>
        private void ValidateManagerCanAccessPositionOnDate(long positionId, DateTime date, ApprovalHelperMap dataMap) {
            if (!CanUserHandlePositionOnDate(positionId, date, dataMap)) {
                throw new ValidationException(WinTid.UserDoesNotHaveAccessToEmployeeOnDate);
            }
        }

        /// <summary>
        /// Access holds as soon as one test passes. The tests are: skipped system users, positions
        /// assigned to the manager, positions loaned in on that date, and positions with cost
        /// centre rows on that date owned by the manager. Only the last two depend on the date.
        /// </summary>
        private bool CanUserHandlePositionOnDate(long positionId, DateTime date, ApprovalHelperMap dataMap) {
            if (dataMap.SkipExternalUserValidation) {
                return true;
            }

            //If the employee is assigned to the position, the user can approve it
            if (dataMap.AssignedPositions.Contains(positionId)) {
                return true;
            }

            //If the employee has a position to a different department while being loaned in on that date, the manager should also have access to them.
            if (dataMap.IsPositionLoanedInOnDate(positionId, date)) {
                return true;
            }

            //If the position has costcenter results where the cost center belongs to the manager, he is allowed to handle the results.
            if (IsPositionWorkingOnCostCentersWeOwnOnDate(positionId, date, dataMap)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both conditions must hold: the option asks to skip, and the user id is one of the two
        /// literal ids. Any other user is checked in full even when the option is set.
        /// </summary>
        private bool SkipManagingUserAccessChecks(string userId, bool skipExternalUserValidation) {
            return skipExternalUserValidation && (userId == "external_project" || userId == "system_import");
        }

        /// <summary>
        /// Collects the negative job numbers from both the day's results and its job rows, turns
        /// them into cost centre numbers and tests them against the manager's cost centres.
        /// Example: rows with jobs -42 and -7 give 42 and 7, so a manager who owns 7 gets access.
        /// </summary>
        private bool IsPositionWorkingOnCostCentersWeOwnOnDate(long positionId, DateTime date, ApprovalHelperMap dataMap) {
            var dateResults = dataMap.ListDateResultsForPositionOnDate(positionId, date).Where(x => x.JobbNr < 0).ToList();
            var jobsForDate = dataMap.ListPositionDateJobsForPositionOnDate(positionId, date).Where(x => x.JobbNr < 0).ToList();

            var costCenterNrsForPositionOnDate = dateResults.Select(x => x.JobbNr).Concat(jobsForDate.Select(x => x.JobbNr)).Distinct().Select(x => GetCostCenterNumberFromJobNr(x)).ToList();

            return costCenterNrsForPositionOnDate.Any(x => dataMap.BrukerAssignedCostCenters.Contains(x));
        }

        /// <summary>
        /// This maps a manager approval to the resulting status and never lowers a day. For
        /// example, NotApproved becomes Manager, Employee becomes EmployeeAndManager, and days
        /// that are already transferred map to the matching manager-plus-transfer status.
        /// </summary>
        private ApprovalStatusEnum GetNewApprovalLevelForManager(ApprovalStatusEnum currentApprovalLevel) {
            switch (currentApprovalLevel) {
                case ApprovalStatusEnum.NotApproved:
                    return ApprovalStatusEnum.Manager;
                case ApprovalStatusEnum.Employee:
                    return ApprovalStatusEnum.EmployeeAndManager;
                case ApprovalStatusEnum.EmployeeAndManager:
                    return ApprovalStatusEnum.EmployeeAndManager;
                case ApprovalStatusEnum.EmployeeAndManagerTransferred:
                    return ApprovalStatusEnum.EmployeeAndManagerTransferred;
                case ApprovalStatusEnum.Manager:
                    return ApprovalStatusEnum.Manager;
                case ApprovalStatusEnum.ManagerAndTransferred:
                    return ApprovalStatusEnum.ManagerAndTransferred;
                case ApprovalStatusEnum.Transferred:
                    return ApprovalStatusEnum.ManagerAndTransferred;
                case ApprovalStatusEnum.EmployeeAndTransferred:
                    return ApprovalStatusEnum.EmployeeAndManagerTransferred;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Unapproving at this level throws, and ListApprovalsToSave records the error against the
        /// whole position. Every date row is access checked and may be filtered by export level.
        /// The status is mapped twice. The first mapping does not throw and spots an unchanged day
        /// when skipping is on. The second does throw, so re-transferring a day with skipping off
        /// raises DayAlreadyTransferredCantRetransfer and is recorded as a failed day.
        /// </summary>
        private List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> HandleSettingTransferredApproval(long positionId, bool approve, ApprovalOptions options, List<DateApprovalItem> dateApprovalDataInAdjustedInterval, Dictionary<long, PositionApprovalResults> positionApprovalsMap, ApprovalHelperMap dataMap) {
            if (!approve) {
                throw new ValidationException("Transfers cant unapprove data");
            }

            var res = new List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem>();
            var shouldLimitApprovalUpdateType = options.WhichApprovalsToUse.HasValue;

            foreach (var dayDetails in dateApprovalDataInAdjustedInterval) {                
                try {
                    ValidateManagerCanAccessPositionOnDate(positionId, dayDetails.Date, dataMap);

                    var dayCurrentStatus = dayDetails.ApprovalStatus;
                    if (shouldLimitApprovalUpdateType) {
                        if (!CanUseCurrentApprovalStatusForTransfer(options.WhichApprovalsToUse.Value, dayCurrentStatus)) {
                            continue;
                        }
                    }

                    var newApprovalStatus = GetNewTransferApprovalLevelFromExistingApproval(dayCurrentStatus, false);

                    if (options.SkipResultsWhereApprovalDoesntChange && newApprovalStatus == dayCurrentStatus) {
                        var currentDayApprovalstatus = GetDayApprovalStatusFromApprovalStatus(dayCurrentStatus);
                        var res_09 = PositionDayApprovalResult.ForUnchangedDay(dayDetails.Date, currentDayApprovalstatus, dayCurrentStatus);
                        positionApprovalsMap[positionId].Results.Add(res_09);
                        continue;
                    }

                    newApprovalStatus = GetNewTransferApprovalLevelFromExistingApproval(dayCurrentStatus, true);
                    res.Add(new Calmeria.Cargo.Approval.ApprovalPositionSaveItem(positionId, dayDetails.Date, newApprovalStatus, dayDetails.JobNumber));
                }
                catch (Exception ex) {
                    var dayApprovalResult = PositionDayApprovalResult.ForException(dayDetails.Date, dayDetails.ApprovalStatus, ex);
                    positionApprovalsMap[positionId].Results.Add(dayApprovalResult);
                }
            }

            return res;
        }

        /// <summary>
        /// This maps a day's status to its transferred status. For example, Employee becomes
        /// EmployeeAndTransferred and EmployeeAndManager becomes
        /// EmployeeAndManagerTransferred. Re-transferring either returns the same status or throws,
        /// depending on throwExceptions.
        /// </summary>
        private ApprovalStatusEnum GetNewTransferApprovalLevelFromExistingApproval(ApprovalStatusEnum existingLevel, bool throwExceptions) {
            switch (existingLevel) {
                case ApprovalStatusEnum.NotApproved:
                    return ApprovalStatusEnum.Transferred;
                case ApprovalStatusEnum.Employee:
                    return ApprovalStatusEnum.EmployeeAndTransferred;
                case ApprovalStatusEnum.Manager:
                    return ApprovalStatusEnum.ManagerAndTransferred;
                case ApprovalStatusEnum.EmployeeAndManager:
                    return ApprovalStatusEnum.EmployeeAndManagerTransferred;
                case ApprovalStatusEnum.Transferred: 
                case ApprovalStatusEnum.EmployeeAndTransferred: 
                case ApprovalStatusEnum.EmployeeAndManagerTransferred: 
                case ApprovalStatusEnum.ManagerAndTransferred:
                    if (throwExceptions) {
                        throw new ValidationException(WinTid.DayAlreadyTransferredCantRetransfer);
                    }

                    return existingLevel;
                default:
                    throw new NotImplementedException("This approval level is not implemented");
            }
        }
        
        /// <summary>
        /// A position that is not loaded, or whose employment misses the interval, gets
        /// PositionDoesNotExistOnDate for the whole position and no items. Otherwise the period
        /// service narrows the dates with the position's start and end. The date and job rows
        /// inside those dates are then listed, and the identity level of the position picks the
        /// handler.
        /// </summary>
        private List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> ListHandledPositionApprovalsInDateInterval(long positionId, DateTimeInterval approvalInterval, bool approve,
           ApprovalHelperMap dataMap, ApprovalOptions options, Dictionary<long, PositionApprovalResults> positionApprovalsMap) {

            Log.TraceEntry(new object[]{positionId, approvalInterval, approve, dataMap, options, positionApprovalsMap});
            EmployeePositionCargo position;
            dataMap.PositionsMap.TryGetValue(positionId, out position);

            if (!PositionWorksInInterval(position, approvalInterval.Start, approvalInterval.End)) {
                var ex = new ValidationException(WinTid.PositionDoesNotExistOnDate);
                positionApprovalsMap[positionId].Exception = ex;
                return new List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem>();
            }

            DateTime adjustedFromDate;DateTime adjustedToDate;
            (adjustedFromDate, adjustedToDate) = _periodService.GetAdjustedPeriodDatesForPosition(approvalInterval.Start, approvalInterval.End, position.StartDate, position.EndDate);            

            var dateApprovalDataInAdjustedInterval = ListPositionDateDataInAdjustedInterval(positionId, adjustedFromDate, adjustedToDate, dataMap.PositionDateCargoMap);
            var dateJobApprovalDataInAdjustedInterval = ListPositionDateJobDataInAdjustedInterval(positionId, adjustedFromDate, adjustedToDate, dataMap.PositionDateJobCargoMap);
            
            // The level comes from dataMap for each position, so a position listed in
            // ApprovalIdentityOverrides can be handled at a different level than the one
            // requested.
            var approvalIdentityLevel = dataMap.GetApprovalIdentityLevelForPosition(positionId);
            var res = ListPositionApprovalSaveItems(positionId, adjustedFromDate, adjustedToDate, approve, approvalIdentityLevel, dataMap.UserCargo, options, positionApprovalsMap, dataMap, dateApprovalDataInAdjustedInterval, dateJobApprovalDataInAdjustedInterval);

            Log.TraceExit(res);
            return res;
        }

        /// <summary>
        /// Overlap is inclusive against StartDate and SanitizedEndDate, so a position that ends on
        /// the first day of the interval still counts.
        /// </summary>
        private bool PositionWorksInInterval(EmployeePositionCargo position, DateTime fromDate, DateTime toDate) {
            if (position == null) {
                return false;
            }

            var interval = new DateTimeInterval(fromDate, toDate);
            var positionInterval = new DateTimeInterval(position.StartDate, position.SanitizedEndDate);
            return interval.DateIntervalsHaveOverlapInclusive(positionInterval);
        }

        /// <summary>
        /// Dispatches on identity level; any other level throws. Missing-data failures are added
        /// only when the position has no cost centre in use.
        /// </summary>
        private List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> ListPositionApprovalSaveItems(long positionId, DateTime adjustedFromDate, DateTime adjustedToDate, bool approve, ApprovalLevelEnum approversIdentityLevel,
            BrukerCargo userCargo, ApprovalOptions options, Dictionary<long, PositionApprovalResults> positionApprovalsMap, ApprovalHelperMap dataMap, List<DateApprovalItem> dateApprovalDataInAdjustedInterval, List<DateApprovalItem> dateJobApprovalDataInAdjustedInterval) {

            List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> res;
            switch (approversIdentityLevel) {
                case ApprovalLevelEnum.Employee:
                    res = HandleSettingEmployeeApproval(userCargo, positionId, approve, positionApprovalsMap, dateApprovalDataInAdjustedInterval, dateJobApprovalDataInAdjustedInterval, options, dataMap);
                    break;
                case ApprovalLevelEnum.Manager:
                    res = HandleSettingManagerApproval(positionId, approve, userCargo, positionApprovalsMap, dateApprovalDataInAdjustedInterval, dateJobApprovalDataInAdjustedInterval, options, dataMap);
                    break;
                case ApprovalLevelEnum.TransferSystem:
                    res = HandleSettingTransferredApproval(positionId, approve, options, dateApprovalDataInAdjustedInterval, positionApprovalsMap, dataMap);
                    break;
                default:
                    throw new NotImplementedException("This type of approval level is not supported");
            }

            if (!options.UsingCostCenterForPosition(positionId)) {
                AddFailingResultsForMissingDataEntries(res, adjustedFromDate, adjustedToDate, positionId, positionApprovalsMap);
            }

            return res;
        }

        /// <summary>
        /// Every date in the adjusted range that has neither a save item nor a recorded result gets
        /// a DayNotCalculatedException result. Example: a range from the 1st to the 3rd with date
        /// rows only for the 1st and the 3rd gives a failing result for the 2nd. All results added
        /// in one call share one exception object.
        /// </summary>
        private void AddFailingResultsForMissingDataEntries(List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> positionsResults, DateTime adjustedFromDate, DateTime adjustedToDate, long positionId, Dictionary<long, PositionApprovalResults> positionApprovalsMap) {
            var approvalDetails = positionApprovalsMap[positionId];

            var allDatesInPeriod = new HashSet<DateTime>(DateTimeHelper.ParseDateTimesFromDateTimeInterval(new DateTimeInterval(adjustedFromDate, adjustedToDate)));
            var datesWithEntries = positionsResults.Select(x => x.Date).Concat(approvalDetails.Results.Select(x => x.Date)).Distinct().ToList();
            var datesThatHaveEntries = new HashSet<DateTime>(datesWithEntries);

            var datesWithoutEntries = allDatesInPeriod.Where(x => !datesThatHaveEntries.Contains(x)).ToList();
            if (datesWithoutEntries.Count == 0) {
                return;
            }

            var exceptionToUse = new SupportLibrary.Exceptions.DayNotCalculatedException(WinTid.CannotChangeApprovalMissingData);

            foreach (var date in datesWithoutEntries) {
                var dayApprovalResult = PositionDayApprovalResult.ForDayMissingData(date, exceptionToUse);
                approvalDetails.Results.Add(dayApprovalResult);
            }
        }

        /// <summary>
        /// A position without job rows gives an empty list. Each job row becomes one item with its
        /// own date, status and job number, and the range includes both ends.
        /// </summary>
        private List<DateApprovalItem> ListPositionDateJobDataInAdjustedInterval(long positionId, DateTime adjustedFromDate, DateTime adjustedToDate, Dictionary<long, Dictionary<DateTime, List<AnsattDatoJobbCargo>>> dateJobCargoMap) {
            Dictionary<DateTime, List<AnsattDatoJobbCargo>> datesForPositionOrEmpty;
            if (!dateJobCargoMap.TryGetValue(positionId, out datesForPositionOrEmpty)) {
                datesForPositionOrEmpty = new Dictionary<DateTime, List<AnsattDatoJobbCargo>>();
            }

            var res = datesForPositionOrEmpty.Where(x => x.Key >= adjustedFromDate && x.Key <= adjustedToDate).SelectMany(x => x.Value).Select(x => DateApprovalItem.ForJob(x.Dato, x.ApprovalStatus, x.JobbNr)).ToList();
            return res;
        }

        /// <summary>
        /// Works like the job version, but makes one item per date from the date rows, with no job
        /// number.
        /// </summary>
        private List<DateApprovalItem> ListPositionDateDataInAdjustedInterval(long positionId, DateTime adjustedFromDate, DateTime adjustedToDate, Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> dateCargoMap) {
            Dictionary<DateTime, AnsattDatoCargo> datesForPositionOrEmpty;
            if (!dateCargoMap.TryGetValue(positionId, out datesForPositionOrEmpty)) {
                datesForPositionOrEmpty = new Dictionary<DateTime, AnsattDatoCargo>();
            }

            var res = datesForPositionOrEmpty.Where(x => x.Key >= adjustedFromDate && x.Key <= adjustedToDate).Select(x => DateApprovalItem.ForDate(x.Key, x.Value.ApprovalStatus)).ToList();
            return res;
        }

        public PositionApprovalResults SetApprovalForPositionOnDateAndThrowExceptions(long position, DateTime date, bool approve, ApprovalLevelEnum approversIdentityLevel, string approversUserId,
            ApprovalOptions options) {
            return SetApprovalForPositionOnDateAndThrowExceptions(position, date, approve, approversIdentityLevel, approversUserId, options, null);
        }

        /// <summary>
        /// Runs the normal single-day path and turns its collected failures into a throw. A
        /// position-level exception comes first; otherwise the exception of the first failing day
        /// is thrown.
        /// </summary>
        internal PositionApprovalResults SetApprovalForPositionOnDateAndThrowExceptions(long position, DateTime date, bool approve, ApprovalLevelEnum approversIdentityLevel,
            string approversUserId, ApprovalOptions options, ITransactionHelper transaction) {
            
            var approvalDetails = SetApprovalForPositionOnDate(position, date, approve, approversIdentityLevel, approversUserId, options, transaction);
            
            if (approvalDetails.FailedCompletely) {
                throw approvalDetails.Exception;
            }
            
            if (approvalDetails.HasFailingResults) {
                throw approvalDetails.Results.First(x => x.Failed).Exception;
            }
            
            return approvalDetails;
        }

        public PositionApprovalResults SetApprovalForPositionOnDate(long position, DateTime date, bool approve, ApprovalLevelEnum approversIdentityLevel, string approversUserId,
            ApprovalOptions options) {
            return SetApprovalForPositionOnDate(position, date, approve, approversIdentityLevel, approversUserId, options, null);
        }

        /// <summary>
        /// Null options become options that report every day, changed or not. They are no longer
        /// null after that, so GetSanitizedApprovalOptions keeps them and only fills CurrentDate.
        /// The one date becomes a one-day interval, and the first entry of the result is returned.
        /// </summary>
        internal PositionApprovalResults SetApprovalForPositionOnDate(long position, DateTime date, bool approve, ApprovalLevelEnum approversIdentityLevel, string approversUserId,
            ApprovalOptions options, ITransactionHelper transaction) {

            if (options == null) {
                options = new ApprovalOptions {
                    SkipResultsWhereApprovalDoesntChange = false
                };
            }

            var res = SetApprovalInIntervalForPositionsInList(new List<long> { position }, new DateTimeInterval(date, date), approve, approversIdentityLevel, approversUserId, options, transaction);

            return res.Values.FirstOrDefault();
        }

        /// <summary>
        /// Unlike SetApprovalForPositionOnDate, this passes null options on unchanged. They then
        /// get the defaults of GetSanitizedApprovalOptions, which skip unchanged days and clamp to
        /// today.
        /// </summary>
        public PositionApprovalResults SetApprovalForPositionInInterval(long position, DateTimeInterval dates, bool approve, ApprovalLevelEnum approversIdentityLevel,
            string approversUserId, ApprovalOptions options) {
            var res = SetApprovalInIntervalForPositionsInList(new List<long> { position }, dates, approve, approversIdentityLevel, approversUserId, options, null);

            return res.Values.FirstOrDefault();
        }

        public Dictionary<long, PositionApprovalResults> SetApprovalInIntervalForPositionsInList(List<long> positionIds, DateTimeInterval dates, bool approve,
            ApprovalLevelEnum approversIdentityLevel, string approversUserId, ApprovalOptions options) {
            return SetApprovalInIntervalForPositionsInList(positionIds, dates, approve, approversIdentityLevel, approversUserId, options, null);
        }

        /// <summary>
        /// Main pipeline. Options are sanitized before validation, because the future-date check
        /// reads CurrentDate. Validation sees the caller's dates, while loading and handling use
        /// the clamped interval. Save items are collected per position, turned into changes per day
        /// and persisted; for manager approvals, planned absences are approved last. Failures of
        /// single days or positions stay in the returned dictionary, and any other exception is
        /// rethrown after the transaction is aborted if this method opened it.
        /// </summary>
        internal Dictionary<long, PositionApprovalResults> SetApprovalInIntervalForPositionsInList(List<long> positionIds, DateTimeInterval dates, bool approve, ApprovalLevelEnum approversIdentityLevel, string approversUserId,
            ApprovalOptions options, ITransactionHelper transaction) {

            Log.TraceEntry(new object[]{positionIds, dates, approve, approversIdentityLevel, approversUserId, transaction, options});
            // Opens a transaction when none is passed, and only then does this method abort or
            // finalize it.
            var t = DataHelper.GetTransactionObject(transaction);

            try {
                options = GetSanitizedApprovalOptions(options);
                                
                var userCargo = ValidateApprovalRequestAndReturnUserCargoForManager(positionIds, dates, approversIdentityLevel, approversUserId, options, t);                
                var intervalToUse = GetSanitizedDateIntervalForApproval(dates, options);

                // An instance built by the export constructor uses its stored map. The positions,
                // interval and level passed here are then not used for loading.
                var dataMap = _approvalHelperMap ?? GenerateApprovalHelperMap(positionIds, userCargo, intervalToUse, approversIdentityLevel, approversUserId, options.SkipExternalUserValidation, t);
            
                var positionApprovalResults = new Dictionary<long, PositionApprovalResults>();
                // positionApprovalResults is filled by ListApprovalsToSave and then by
                // GetPositionDayApprovalResult, which appends each day's outcome to the same
                // entries.
                var approvalsToSaveDictionary = ListApprovalsToSave(positionIds, intervalToUse, dataMap, options, approve, positionApprovalResults);
                var approvalsToPersist = ListApprovalsForPositionsInListReadyForPersisting(approvalsToSaveDictionary, approve, positionApprovalResults, options, dataMap);
                PersistCollectedApprovalResults(approvalsToPersist, t);

                var isManagerApproving = approversIdentityLevel == ApprovalLevelEnum.Manager;
                // Runs after the day changes are written, and only when a manager approves.
                if (isManagerApproving && approve) {
                    PersistApprovedPlannedAbsences(positionIds, approversUserId, intervalToUse, dataMap, t);
                }
                
                Log.TraceExit(positionApprovalResults);
                return positionApprovalResults;
            } catch (Exception e) {
                if (transaction == null) {
                    t.Abort();
                }
                Log.TraceCatch("Failure setting approvals in interval for positions in list", e);
                throw;
            } finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Approves, under the approving user, each planned absence that
        /// ListPlannedAbsencesReadyForPersisting accepts. Nothing is written when none qualify.
        /// </summary>
        private void PersistApprovedPlannedAbsences(List<long> positionIds, string approvingUserId, DateTimeInterval approvalInterval, ApprovalHelperMap dataMap, ITransactionHelper transaction) {            
            var plannedAbsencesToApprove = ListPlannedAbsencesReadyForPersisting(positionIds, approvalInterval, dataMap, transaction);
            if (plannedAbsencesToApprove.Any()) {
                _approvalSqlDB.UpdatePlannedAbsencesWithApprovalLevel(plannedAbsencesToApprove, approvingUserId, AbsenceApprovalStatus.Approved, transaction);
            }
        }

        /// <summary>
        /// For each planned absence the map loaded, gathers the daily results and date rows of its
        /// position (AnsattNr) that fall inside its from and to dates, both ends included. A
        /// position with no loaded rows gives empty lists.
        /// </summary>
        private List<FravaersPlanCargo> ListPlannedAbsencesReadyForPersisting(List<long> positions, DateTimeInterval approvalInterval, ApprovalHelperMap dataMap, ITransactionHelper transaction) {
            var res = new List<FravaersPlanCargo>();                        
            foreach (var plannedAbsence in dataMap.PlannedAbsencesWithinPeriod) {
                Dictionary<DateTime, List<DagligResultatTabellCargo>> positionDateResults;
                List<DagligResultatTabellCargo> resultsOnPlannedAbsenceDates;
                if (dataMap.PositionDateResultsMap.TryGetValue(plannedAbsence.AnsattNr, out positionDateResults)) {
                    resultsOnPlannedAbsenceDates = positionDateResults.Where(x => x.Key >= plannedAbsence.FraDato && x.Key <= plannedAbsence.TilDato).ToDictionary(x => x.Key, y => y.Value).SelectMany(y => y.Value).ToList();
                } else {
                    resultsOnPlannedAbsenceDates = new List<DagligResultatTabellCargo>();
                }

                List<AnsattDatoCargo> dayCargosOnPlannedAbsenceDates;
                Dictionary<DateTime, AnsattDatoCargo> positionDateCargos;
                if (dataMap.PositionDateCargoMap.TryGetValue(plannedAbsence.AnsattNr, out positionDateCargos)) {
                    dayCargosOnPlannedAbsenceDates = positionDateCargos.Where(x => x.Key >= plannedAbsence.FraDato && x.Key <= plannedAbsence.TilDato).ToDictionary(x => x.Key, y => y.Value).Values.ToList();
                } else {
                    dayCargosOnPlannedAbsenceDates = new List<AnsattDatoCargo>();
                }                

                var canBeApproved = CanPlannedAbsenceBeApproved(plannedAbsence, resultsOnPlannedAbsenceDates, dayCargosOnPlannedAbsenceDates);
                if (canBeApproved) {
                    res.Add(plannedAbsence);
                }
            }

            return res;
        }

        /// <summary>
        /// An absence with no rows on its dates is not approved. Otherwise each result in the
        /// absence's category, FravaerskodeId plus 1000, must be at Manager, EmployeeAndManager,
        /// ManagerAndTransferred or EmployeeAndManagerTransferred. The same holds for each date row
        /// on a date without such a result. Example: code 3 gives category 1003, and one 1003
        /// result at Employee, or at plain Transferred, blocks approval.
        /// </summary>
        private bool CanPlannedAbsenceBeApproved(FravaersPlanCargo plannedAbsence, List<DagligResultatTabellCargo> results, List<AnsattDatoCargo> ansattDatos) {
            if (!results.Any() && !ansattDatos.Any()) {
                return false;
            }

            var absenceCategory = plannedAbsence.FravaerskodeId + 1000;
            var resultsWithAbsenceResult = results.Where(x => x.KategoriNr == absenceCategory).ToList();

            if (resultsWithAbsenceResult.Exists(x => x.DagligResultatGodkjent != (int)ApprovalStatusEnum.Manager && x.DagligResultatGodkjent != (int)ApprovalStatusEnum.EmployeeAndManager
                && x.DagligResultatGodkjent != (int)ApprovalStatusEnum.ManagerAndTransferred && x.DagligResultatGodkjent != (int)ApprovalStatusEnum.EmployeeAndManagerTransferred))
            {
                return false;
            }

            var ansattDatosMissingCorrespondingDagligResultatEntry = ansattDatos.Where(x => !resultsWithAbsenceResult.Exists(y => y.Dato == x.Dato)).ToList();
            if (ansattDatosMissingCorrespondingDagligResultatEntry.Exists(x => x.Godkjent != (int)ApprovalStatusEnum.Manager && x.Godkjent != (int)ApprovalStatusEnum.EmployeeAndManager
                && x.Godkjent != (int)ApprovalStatusEnum.ManagerAndTransferred && x.Godkjent != (int)ApprovalStatusEnum.EmployeeAndManagerTransferred)) 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes in a fixed order: date rows, job rows, daily results, then audit entries sorted
        /// by time and then by subject. Each group is skipped when empty. The data monitor is told
        /// of an approval update on every call, even when nothing was written.
        /// </summary>
        private void PersistCollectedApprovalResults(Dictionary<long, List<DayApprovalResult>> approvalsToPersist, ITransactionHelper t) {           
            var allApprovalResults = approvalsToPersist.SelectMany(x => x.Value).ToList();

            var allAnsattResults = allApprovalResults.Where(x => x.AnsattDatoEntryToUpdate != null).Select(x => x.AnsattDatoEntryToUpdate).ToList();
            if (!allAnsattResults.IsNullOrEmpty()) {
                PersistCollectedAnsattDatos(allAnsattResults, t);
            }

            var allAnsattJobResults = allApprovalResults.Where(x => !x.PositionDateJobCargosToUpdate.IsNullOrEmpty()).SelectMany(x => x.PositionDateJobCargosToUpdate).ToList();
            if (!allAnsattJobResults.IsNullOrEmpty()) {
                PersistCollectedAnsattDatoJobs(allAnsattJobResults, t);
            }

            var allDailyResults = allApprovalResults.Where(x => x.DailyResultsToUpdate != null).SelectMany(x => x.DailyResultsToUpdate).ToList();
            if (!allDailyResults.IsNullOrEmpty()) {
                PersistCollectedDailyResults(allDailyResults, t);
            }

            var allAuditLogCargos = allApprovalResults.Where(x => x.AuditLogCargo != null).Select(x => x.AuditLogCargo).OrderBy(x => x.AuditDateTime).ThenBy(x => x.EventAppliesTo).ToList();
            if (!allAuditLogCargos.IsNullOrEmpty()) {
                PersistCollectedAuditLogCargos(allAuditLogCargos, t);
            }

            DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.Approval, t);
        }

        private void PersistCollectedAuditLogCargos(List<AuditLogCargo> allAuditLogCargos, ITransactionHelper t) {
            var service = new AuditLogService();
            service.SaveNewLogEntriesInList(allAuditLogCargos, t);
        }

        /// <summary>
        /// Rows that share position, job and new status are merged into one update over their
        /// distinct dates. Example: job -42 set to Manager on the 1st and the 2nd, plus job 0 set
        /// to Manager on the 1st, give two updates.
        /// </summary>
        private void PersistCollectedAnsattDatoJobs(List<AnsattDatoJobbCargo> allAnsattDatoJobs, ITransactionHelper t) {
            var distinctincToupdate = allAnsattDatoJobs.GroupBy(x => new { x.AnsattNr, x.JobbNr, x.ApprovalStatus }).ToList();
            foreach (var jobGroup in distinctincToupdate) {
                var dates = jobGroup.Select(x => x.Dato).Distinct().ToList();
                var key = jobGroup.Key;
                UpdateDateJobResultsWithApprovalLevelsForPositionOnDates(key.ApprovalStatus, key.JobbNr, key.AnsattNr, dates, t);
            }
        }

        /// <summary>
        /// The key also includes DagligResultatKommerFra, so results that differ only in that field
        /// get separate updates. The field is passed on as the comingFrom flag.
        /// </summary>
        private void PersistCollectedDailyResults(List<DagligResultatTabellCargo> allDailyResults, ITransactionHelper t) {
            var distinctResults = allDailyResults.GroupBy(x => new { x.ApprovalLevel, x.JobbNr, x.AnsattNr, x.DagligResultatKommerFra }).ToList();            
            foreach (var dateDailyResultGroup in distinctResults) {                
                var dates = dateDailyResultGroup.Select(x => x.Dato).Distinct().ToList();
                var key = dateDailyResultGroup.Key;
                UpdateDailyResultsWithApprovalLevelsForPositionOnDates(key.ApprovalLevel, key.JobbNr, key.DagligResultatKommerFra, key.AnsattNr, dates, t);
            }
        }

        /// <summary>
        /// The key includes the approver, the transferrer and both stamps, so only date rows
        /// stamped the same way share one update.
        /// </summary>
        private void PersistCollectedAnsattDatos(List<AnsattDatoCargo> allAnsattDatos, ITransactionHelper t) {
            var distinctResults = allAnsattDatos.GroupBy(x => new { x.AnsattNr, x.GodkjentAv, x.GodkjentDato, x.ApprovalStatus, x.OverfortAv, x.OverfortDato}).ToList();            
            foreach (var dateDailyResultGroup in distinctResults) {                
                var dates = dateDailyResultGroup.Select(x => x.Dato).Distinct().ToList();
                var key = dateDailyResultGroup.Key;
                UpdateDateResultsWithApprovalLevelsForPositionOnDates(key.ApprovalStatus, key.GodkjentDato, key.OverfortDato, key.GodkjentAv, key.OverfortAv, key.AnsattNr, dates, t);
            }
        }

        /// <summary>
        /// With SkipApprovingToday, items dated CurrentDate are dropped before validation and get
        /// no result at all. If nothing is left, an empty dictionary is returned.
        /// </summary>
        private Dictionary<long, List<DayApprovalResult>> ListApprovalsForPositionsInListReadyForPersisting(Dictionary<long, List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem>> approvalsToSaveDictionary, bool approve, Dictionary<long, PositionApprovalResults> positionsApprovalResults, ApprovalOptions options, ApprovalHelperMap dataMap) {
            var allApprovalItems = approvalsToSaveDictionary.SelectMany(x => x.Value).ToList();

            if (options.SkipApprovingToday) {
                allApprovalItems = allApprovalItems.Where(x => x.Date != options.CurrentDate).ToList();
            }

            if (allApprovalItems.Count == 0) {
                return new Dictionary<long, List<DayApprovalResult>>();
            }

            var res = ListApprovalResultsToPersist(allApprovalItems, approve, positionsApprovalResults, options, dataMap);

            return res;
        }

        /// <summary>
        /// Every item is validated and handled. A null result, meaning no change or a failure
        /// already recorded, is left out of what gets persisted. The outcome of each item goes into
        /// positionsApprovalResults in both cases.
        /// </summary>
        private Dictionary<long, List<DayApprovalResult>> ListApprovalResultsToPersist(List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> approvalsToSave, bool approve, Dictionary<long, PositionApprovalResults> positionsApprovalResults, ApprovalOptions options, ApprovalHelperMap dataMap) {
            var res = new Dictionary<long, List<DayApprovalResult>>();

            var groupedApprovalCargos = ListGroupedApprovalCargosByPosition(approvalsToSave, options, dataMap);
            foreach (var approvalsForPositionId in groupedApprovalCargos) {
                foreach (var approvalCargo in approvalsForPositionId) {
                    var resultForPositionDay = GetPositionDayApprovalResult(approvalCargo, approve, dataMap, positionsApprovalResults, options.DayCanBeUncalculated);
                    if (resultForPositionDay == null) {
                        continue;
                    }

                    if (!res.ContainsKey(approvalsForPositionId.Key)) {
                        res.Add(approvalsForPositionId.Key, new List<DayApprovalResult>());
                    }

                    res[approvalCargo.PositionId].Add(resultForPositionDay);
                }
            }
            
            return res;
        }

        /// <summary>
        /// Privileges are read from the user once. When dataMap.IsEmployee is set, all three are
        /// false and UserCargo is not read. Each item also takes the identity level of its position
        /// and whether the position is loaned in on that date.
        /// </summary>
        private List<IGrouping<long, ApprovalCargo>> ListGroupedApprovalCargosByPosition(List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem> approvalsToSave, ApprovalOptions options, ApprovalHelperMap dataMap) {
            bool approveCostCenters = !dataMap.IsEmployee && dataMap.UserCargo.GodkjennKsted;
            bool approveProjects = !dataMap.IsEmployee && dataMap.UserCargo.GodkjennProskjet;
            bool unapproveTransferredResults = !dataMap.IsEmployee && dataMap.UserCargo.AvgodkjennOverfoerte;
            return approvalsToSave.Select(x => {
                var costCenterNr = options.GetCostCenterIdForPosition(x.PositionId);
                var posLoanedIn = dataMap.IsPositionLoanedInOnDate(x.PositionId, x.Date);
                var approvalIdentityLevel = dataMap.GetApprovalIdentityLevelForPosition(x.PositionId);
                return new ApprovalCargo(x.PositionId, x.Date, x.ApprovalLevel, approvalIdentityLevel, approveCostCenters, approveProjects,
                    unapproveTransferredResults, dataMap.UserId, costCenterNr, posLoanedIn);
            }).GroupBy(x => x.PositionId).ToList();
        }

        /// <summary>
        /// Each day starts as Unhandled and unchanged. Loading the date row, validating and
        /// building the change all run in one try. Known exception types set a matching
        /// DayApprovalStatus, and any other exception is stored with the status left at Unhandled.
        /// A changed day is marked Approved or NotApproved as requested. The outcome is always
        /// appended to the position's results, and the change set, or null, is returned.
        /// </summary>
        private DayApprovalResult GetPositionDayApprovalResult(ApprovalCargo approvalCargo, bool approve, ApprovalHelperMap dataMap, Dictionary<long, PositionApprovalResults> positionsApprovalResults, bool dayCanBeUncalculated) {
            var approvalResult = PositionDayApprovalResult.ForDate(approvalCargo.Date, DayApprovalStatus.Unhandled, ApprovalStatusEnum.NotApproved);
            approvalResult.DayNotChanged = true;

            DayApprovalResult res = null;
            try {
                var dateCargo = dataMap.GetDateCargoForPositionOnDate(approvalCargo.PositionId, approvalCargo.Date);
                var originalApprovalLevel = dateCargo.ApprovalStatus;
                approvalResult.ApprovalStatus = dateCargo.ApprovalStatus;

                ValidateTheDayCanBeApproved(approvalCargo, approve, dateCargo, dataMap, dayCanBeUncalculated);
                
                res = CreateDayApprovalResult(originalApprovalLevel, dateCargo, approvalCargo, dataMap);
                if (res != null) {
                    approvalResult.DayNotChanged = false;
                    approvalResult.DayApprovalStatus = approve ? DayApprovalStatus.Approved : DayApprovalStatus.NotApproved;
                    approvalResult.ApprovalStatus = dateCargo.ApprovalStatus;
                }
            }
            catch (InvalidApprovalOrderException e) {
                approvalResult.Exception = e;
                approvalResult.DayApprovalStatus = DayApprovalStatus.InvalidApprovalOrder;
            }
            catch (DayNotCalculatedException e) {
                approvalResult.Exception = e;
                approvalResult.DayApprovalStatus = DayApprovalStatus.DayNotCalculated;
            }
            catch (DayNotProjectAllocatedException e) {
                approvalResult.Exception = e;
                approvalResult.DayApprovalStatus = DayApprovalStatus.DayNotProjectAllocated;
            }
            catch (MissingInOrOutRegistrationException e) {
                approvalResult.Exception = e;
                approvalResult.DayApprovalStatus = DayApprovalStatus.MissingInAndOutReg;
            }
            catch (PartiallyApprovedException e) {
                approvalResult.Exception = e;
                approvalResult.DayApprovalStatus = DayApprovalStatus.PartiallyApproved;
            }
            catch (MissingApprovalPrivilegesException e) {
                approvalResult.Exception = e;
                approvalResult.DayApprovalStatus = DayApprovalStatus.MissingApprovalPrivileges;
            }
            catch (Exception ex) {
                approvalResult.Exception = ex;
            }

            PositionApprovalResults positionResult;
            if (!positionsApprovalResults.TryGetValue(approvalCargo.PositionId, out positionResult)) {
                positionResult = new PositionApprovalResults {
                    PositionId = approvalCargo.PositionId,
                    Results = new List<PositionDayApprovalResult>()
                };
                positionsApprovalResults.Add(approvalCargo.PositionId, positionResult);
            }
            positionResult.Results.Add(approvalResult);

            return res;
        }

        /// <summary>
        /// Moves mustering rows (job 0) to the new status. The date row is stamped when its status
        /// differs or a mustering row changed, and the audit helper receives the changed row
        /// together with a deep copy taken before the change.
        /// </summary>
        private DayApprovalResult HandleDataChangesOnEmployeeApproval(ApprovalCargo cargo, AnsattDatoCargo dateCargo, ApprovalHelperMap dataMap, AuditLogDataList logData) {
            var selfApprovedResults = GetMusteringApprovalOnDayResults(cargo, dataMap, cargo.ApprovalStatus);
            
            if (dateCargo.ApprovalStatus != cargo.ApprovalStatus || selfApprovedResults.DayHasChanges) {
                var oldDateCargo = dateCargo.DeepCopy();
                dateCargo.Godkjent = (int)cargo.ApprovalStatus;
                dateCargo.GodkjentAv = cargo.ApproversUsername;
                dateCargo.GodkjentDato = _currentTime;

                selfApprovedResults.AnsattDatoEntryToUpdate = dateCargo;
                selfApprovedResults.DayChanged();

                ApprovalAuditLogHelper.AddLogEntryForApprovalDate(dateCargo, oldDateCargo, logData);
            }
            return selfApprovedResults;
        }

        /// <summary>
        /// Returns an empty result when the user lacks the project privilege. Otherwise project
        /// results (positive job numbers) and project job rows not yet at the new status are moved
        /// to it. With special project approval requested and enabled, results whose
        /// DagligResultatKommerFra is 1 are left alone. The cargo's ApprovalStatus is also set to
        /// the new status.
        /// </summary>
        private DayApprovalResult GetProjectApprovalOnDayResults(ApprovalCargo approvalCargo, ApprovalHelperMap dataMap, ApprovalStatusEnum newApprovalLevel, bool checkForSpecialProjectHandling) {
            var defaultResult = new DayApprovalResult();
            if (!approvalCargo.CanApproveProjects) {
                return defaultResult;
            }

            bool useSpecialProjectApprovals = false;
            if (checkForSpecialProjectHandling) {
                useSpecialProjectApprovals = dataMap.UseSpecialProjectApproval;
            }

            approvalCargo.ApprovalStatus = newApprovalLevel;            
            var dailyResultsToUpdate = dataMap.ListDateResultsForPositionOnDate(approvalCargo.PositionId, approvalCargo.Date).Where(x => x.JobbNr > 0 && x.ApprovalLevel != newApprovalLevel).ToList();
            if (useSpecialProjectApprovals) {
                dailyResultsToUpdate = dailyResultsToUpdate.Where(x => x.DagligResultatKommerFra != 1).ToList();
            }

            if (dailyResultsToUpdate.Count > 0) {                
                dailyResultsToUpdate.ForEach(x => x.DagligResultatGodkjent = (int)newApprovalLevel);
                defaultResult.DailyResultsToUpdate = dailyResultsToUpdate;
                defaultResult.DayChanged();
            }

            var jobResultsToUpdate = dataMap.ListPositionDateJobsForPositionOnDate(approvalCargo.PositionId, approvalCargo.Date).Where(x => x.JobbNr > 0 && x.ApprovalStatus != newApprovalLevel).ToList();
            if (jobResultsToUpdate.Count > 0) {
                jobResultsToUpdate.ForEach(x => x.Godkjent = (int)newApprovalLevel);
                defaultResult.PositionDateJobCargosToUpdate = jobResultsToUpdate;
                defaultResult.DayChanged();
            }


            return defaultResult;
        }

        /// <summary>
        /// Moves the day's mustering results and job rows to the new status, skipping rows already
        /// there. The result is marked changed only if something moved.
        /// </summary>
        private DayApprovalResult GetMusteringApprovalOnDayResults(ApprovalCargo cargo, ApprovalHelperMap dataMap, ApprovalStatusEnum newApprovalLevel) {
            var defaultResult = new DayApprovalResult();
            
            var dailyResultsToUpdate = dataMap.ListDateResultsForPositionOnDate(cargo.PositionId, cargo.Date).Where(x => x.JobbNr == MusteringJobNr && x.ApprovalLevel != newApprovalLevel).ToList();
            if (dailyResultsToUpdate.Count > 0) {
                dailyResultsToUpdate.ForEach(x => x.DagligResultatGodkjent = (int)newApprovalLevel);
                defaultResult.DailyResultsToUpdate = dailyResultsToUpdate;
                defaultResult.DayChanged();
            }

            var jobResultsToUpdate = dataMap.ListPositionDateJobsForPositionOnDate(cargo.PositionId, cargo.Date).Where(x => x.JobbNr == MusteringJobNr && x.ApprovalStatus != newApprovalLevel).ToList();
            if (jobResultsToUpdate.Count > 0) {
                jobResultsToUpdate.ForEach(x => x.Godkjent = (int)newApprovalLevel);
                defaultResult.PositionDateJobCargosToUpdate = jobResultsToUpdate;
                defaultResult.DayChanged();
            }

            return defaultResult;
        }

        /// <summary>
        /// For a chosen cost centre, the results with its job number are moved, but only the first
        /// job row with that number not yet at the new status. Example: cost centre 42 updates the
        /// results with job -42. The cost centre number goes into the audit list only when
        /// something changed.
        /// </summary>
        private void HandleCostCenterDataChangesOnApproval(ApprovalCargo cargo, ApprovalHelperMap dataMap, AuditLogDataList logData, ApprovalStatusEnum newApprovalStatus, DayApprovalResult dayResult) {
            cargo.ApprovalStatus = newApprovalStatus;            
            var dailyResults = dataMap.ListDateResultsForPositionOnDate(cargo.PositionId, cargo.Date);            
            var jobNrToUse = GetCostCenterNumberFromJobNr(cargo.CostCenterNr.Value);
            var dailyResultsToUpdate = dailyResults.Where(x => x.JobbNr == jobNrToUse && x.ApprovalLevel != newApprovalStatus).ToList();
            
            var somethingChanged = false;
            if (dailyResultsToUpdate.Count > 0) {                
                dailyResultsToUpdate.ForEach(x => x.DagligResultatGodkjent = (int)newApprovalStatus);
                dayResult.DailyResultsToUpdate = dailyResultsToUpdate;
                dayResult.DayChanged();
                somethingChanged = true;
            }

            var jobForCostCenter = dataMap.ListPositionDateJobsForPositionOnDate(cargo.PositionId, cargo.Date).FirstOrDefault(x => x.JobbNr == jobNrToUse && x.ApprovalStatus != newApprovalStatus);
            if (jobForCostCenter != null) {
                jobForCostCenter.Godkjent = (int)cargo.ApprovalStatus;                
                dayResult.PositionDateJobCargosToUpdate.Add(jobForCostCenter);
                dayResult.DayChanged();
                somethingChanged = true;
            }

            if (somethingChanged) {
                logData.AddToList(AuditLogDataKey.CostCentersAffected, new AuditLogCargoData(null, cargo.CostCenterNr.ToString(), "0"));
            }
        }

        /// <summary>
        /// Without a chosen cost centre, every cost centre the manager owns is handled. Their
        /// numbers become job numbers, and matching results and job rows not yet at the new status
        /// are moved. The audit list is built from all daily results in dayResult plus each job row
        /// moved here. It goes to the audit helper together with the full cost centre map.
        /// </summary>
        private void HandleMissingCostCenterDataChangesOnMgrApproval(ApprovalCargo cargo, ApprovalHelperMap dataMap, AuditLogDataList logData, ApprovalStatusEnum newApprovalStatus, DayApprovalResult dayResult) {
            cargo.ApprovalStatus = newApprovalStatus;
            var positionDayResults = dataMap.ListDateResultsForPositionOnDate(cargo.PositionId, cargo.Date);
            var costCenterNrsTheUserOwns = dataMap.BrukerAssignedCostCenters.Select(x => GetCostCenterNumberFromJobNr(x)).ToList();
            var costCenterResultsToUpdate = positionDayResults.Where(x => costCenterNrsTheUserOwns.Contains(x.JobbNr) && x.ApprovalLevel != newApprovalStatus).ToList();
            if (costCenterResultsToUpdate.Count > 0) {                
                costCenterResultsToUpdate.ForEach(x => x.DagligResultatGodkjent = (int)newApprovalStatus);
                dayResult.DailyResultsToUpdate.AddRange(costCenterResultsToUpdate);
                dayResult.DayChanged();
            }

            var costCentersAffected = dayResult.DailyResultsToUpdate.Select(x => GetCostCenterNumberFromJobNr(x.JobbNr)).ToList();

            var jobsForPositionDayThatMatchAssignedCostCenters = dataMap.ListPositionDateJobsForPositionOnDate(cargo.PositionId, cargo.Date).Where(x => costCenterNrsTheUserOwns.Contains(x.JobbNr) && x.ApprovalStatus != newApprovalStatus).ToList();
            if (jobsForPositionDayThatMatchAssignedCostCenters.Count > 0) {
                jobsForPositionDayThatMatchAssignedCostCenters.ForEach(x => {
                    x.Godkjent = (int)newApprovalStatus;
                    var costCenter = GetCostCenterNumberFromJobNr(x.JobbNr);
                    costCentersAffected.Add(costCenter);
                });
                dayResult.DayChanged();
                dayResult.PositionDateJobCargosToUpdate.AddRange(jobsForPositionDayThatMatchAssignedCostCenters);
            }

            if (costCentersAffected.Any()) {
                ApprovalAuditLogHelper.HandleAddingAffectedCostCentersToAuditLogs(costCentersAffected, logData, dataMap.CostCenterMap);
            }
        }

        /// <summary>
        /// The order matters. Missing privileges throw first, and cost centre rows move when cost
        /// centres are in use. A position not loaned in on the date also moves its mustering and
        /// project rows. DateCargoMustBeApproved then decides whether the date row itself changes;
        /// if it does not, the partial change set is returned. A loaned-in position gets only its
        /// mustering rows, and only when the date row is being updated.
        /// </summary>
        private DayApprovalResult HandleDataChangesOnManagerApproval(ApprovalCargo cargo, AnsattDatoCargo dateCargo, ApprovalHelperMap dataMap, AuditLogDataList logData) {
            var dayResult = new DayApprovalResult();
            var newApprovalStatus = cargo.ApprovalStatus;

            if (!cargo.CanApproveCostCentersAndMustering) {
                throw new MissingApprovalPrivilegesException(WinTid.ManagerMissingApprovalPrivileges);
            }

            if (dataMap.UseCostCenters) {
                if (cargo.CostCenterNr.HasValue) {
                    HandleCostCenterDataChangesOnApproval(cargo, dataMap, logData, newApprovalStatus, dayResult);
                } else {
                    HandleMissingCostCenterDataChangesOnMgrApproval(cargo, dataMap, logData, newApprovalStatus, dayResult);
                }
            }

            var projectResultsAddedAlready = false;
            var positionIsStillLoanedIn = cargo.PositionIsLoanedIn;
            if (!positionIsStillLoanedIn) {
                AddMusteringAndProjectApprovalResults(cargo, dataMap, newApprovalStatus, dayResult, true);
                projectResultsAddedAlready = true;
            }

            if (!DateCargoMustBeApproved(cargo, dataMap, newApprovalStatus)) {
                return dayResult;
            }

            if (positionIsStillLoanedIn && !projectResultsAddedAlready) {
                AddMusteringApprovalOnDayResults(cargo, dataMap, dayResult, newApprovalStatus);
            }

            if (dateCargo.ApprovalStatus != newApprovalStatus || dayResult.DayHasChanges) {
                var oldDateCargo = dateCargo.DeepCopy();
                dateCargo.Godkjent = (int)newApprovalStatus;
                dateCargo.GodkjentAv = cargo.ApproversUsername;
                dateCargo.GodkjentDato = DataHelper.DateTime2dbDateTimeFormat(_currentTime);

                // Returning to NotApproved also clears the transfer stamp.
                if (dateCargo.ApprovalStatus == ApprovalStatusEnum.NotApproved) {
                    dateCargo.OverfortDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                    dateCargo.OverfortAv = null;
                }

                dayResult.AnsattDatoEntryToUpdate = dateCargo;
                dayResult.DayChanged();

                ApprovalAuditLogHelper.AddLogEntryForApprovalDate(dateCargo, oldDateCargo, logData);
            }

            return dayResult;
        }

        /// <summary>
        /// With cost centres turned off, both counts stay at 0, so the date row is always updated.
        /// </summary>
        private bool DateCargoMustBeApproved(ApprovalCargo cargo, ApprovalHelperMap dataMap, ApprovalStatusEnum newApprovalStatus) {
            var manyCostCenterResults = 0;
            var manyApprovedCostCenterResults = 0;

            if (dataMap.UseCostCenters) {
                var costCenterResults = dataMap.ListDateResultsForPositionOnDate(cargo.PositionId, cargo.Date).Where(x => x.JobbNr < 0).ToList();
                manyCostCenterResults = costCenterResults.Count;
                // This comparison relies on the numeric order of ApprovalStatusEnum. "Approved"
                // here means any value above Employee.
                manyApprovedCostCenterResults = costCenterResults.Count(x => x.ApprovalLevel > ApprovalStatusEnum.Employee);
            }

            var anyCostCenters = manyCostCenterResults == 0;
            var approvalNotMgrLevel = newApprovalStatus <= ApprovalStatusEnum.Employee;
            var allCostCentersApproved = manyCostCenterResults == manyApprovedCostCenterResults;

            // The date row is updated if any of three things holds: there are no cost centre
            // results, the new status is at or below Employee, or every cost centre result is
            // already above Employee. For example, with 3 cost centre results of which 2 are
            // approved, a manager approval leaves the date row untouched.
            return anyCostCenters || approvalNotMgrLevel || allCostCentersApproved;
        }

        private void AddMusteringApprovalOnDayResults(ApprovalCargo cargo, ApprovalHelperMap dataMap, DayApprovalResult dayResult, ApprovalStatusEnum newApprovalStatus) {
            var selfApprovedResults = GetMusteringApprovalOnDayResults(cargo, dataMap, newApprovalStatus);
            AddDayApprovalResultToExistingResults(dayResult, selfApprovedResults);
        }

        /// <summary>
        /// Merges a partial change set into the day's result only when it changed something. Both
        /// lists it appends are non-null, because DayApprovalResult creates them and every
        /// reassignment uses a built list.
        /// </summary>
        private void AddDayApprovalResultToExistingResults(DayApprovalResult dayResult, DayApprovalResult resultsToAdd) {
            if (!resultsToAdd.DayHasChanges) {
                return;
            }

            dayResult.DailyResultsToUpdate.AddRange(resultsToAdd.DailyResultsToUpdate);
            dayResult.PositionDateJobCargosToUpdate.AddRange(resultsToAdd.PositionDateJobCargosToUpdate);
            dayResult.DayChanged();
        }

        /// <summary>
        /// Handles mustering first and projects second, and merges each one only if it changed
        /// rows.
        /// </summary>
        private void AddMusteringAndProjectApprovalResults(ApprovalCargo cargo, ApprovalHelperMap dataMap, ApprovalStatusEnum newApprovalStatus, DayApprovalResult dayResult, bool checkForSpecialProjectHandling) {
            AddMusteringApprovalOnDayResults(cargo, dataMap, dayResult, newApprovalStatus);
            var projectApprovalResults = GetProjectApprovalOnDayResults(cargo, dataMap, newApprovalStatus, checkForSpecialProjectHandling);
            AddDayApprovalResultToExistingResults(dayResult, projectApprovalResults);
        }

        /// <summary>
        /// Without the privilege for cost centres and mustering, only the date row changes. With
        /// it, cost centre rows move when enabled, followed by mustering and all project rows,
        /// since special project handling is not checked here. The date row gets OverfortAv and a
        /// transfer stamp, while GodkjentAv and GodkjentDato are kept.
        /// </summary>
        private DayApprovalResult HandleDataChangesOnTransferApproval(ApprovalCargo cargo, AnsattDatoCargo dateCargo, ApprovalHelperMap dataMap, AuditLogDataList logData) {
            var dayResult = new DayApprovalResult();
            var newApprovalStatus = cargo.ApprovalStatus;

            if (cargo.CanApproveCostCentersAndMustering) {
                if (dataMap.UseCostCenters) {
                    if (cargo.CostCenterNr.HasValue) {
                        HandleCostCenterDataChangesOnApproval(cargo, dataMap, logData, newApprovalStatus, dayResult);
                    }else {
                        HandleMissingCostCenterDataChangesOnMgrApproval(cargo, dataMap, logData, newApprovalStatus, dayResult);    
                    }                    
                }

                AddMusteringAndProjectApprovalResults(cargo, dataMap, newApprovalStatus, dayResult, false);
            }

            if (dateCargo.ApprovalStatus != newApprovalStatus || dayResult.DayHasChanges) {
                var oldDateCargo = dateCargo.DeepCopy();
                dateCargo.Godkjent = (int)newApprovalStatus;
                dateCargo.OverfortAv = cargo.ApproversUsername;
                dateCargo.OverfortDato = DataHelper.DateTime2dbDateTimeFormat(_currentTime);

                dayResult.AnsattDatoEntryToUpdate = dateCargo;
                dayResult.DayChanged();

                ApprovalAuditLogHelper.AddLogEntryForApprovalDate(dateCargo, oldDateCargo, logData);
            }

            return dayResult;
        }

        /// <summary>
        /// Collects audit details in logData while the level handler runs. When the handler changed
        /// nothing, this returns null, so the day is neither persisted nor audited; the caller
        /// still records its outcome.
        /// </summary>
        private DayApprovalResult CreateDayApprovalResult(ApprovalStatusEnum originalApprovalLevel, AnsattDatoCargo dateCargo, ApprovalCargo cargo, ApprovalHelperMap dataMap) {
            var logData = new AuditLogDataList();
            DayApprovalResult result;
            switch (cargo.ApprovalLevel) {
                case ApprovalLevelEnum.Employee:
                    result = HandleDataChangesOnEmployeeApproval(cargo, dateCargo, dataMap, logData);
                    break;
                case ApprovalLevelEnum.Manager:                    
                    result = HandleDataChangesOnManagerApproval(cargo, dateCargo, dataMap, logData);
                    break;
                case ApprovalLevelEnum.TransferSystem:
                    result = HandleDataChangesOnTransferApproval(cargo, dateCargo, dataMap, logData);                    
                    break;
                default:
                    throw new NotImplementedException("Approval level save handling not implemented");
            }

            if (!result.DayHasChanges) {
                return null;
            }

            result.AuditLogCargo = ApprovalAuditLogHelper.GetAuditLogCargoForApprovalDay(cargo, logData, originalApprovalLevel);
            return result;
        }

        /// <summary>
        /// A BerKode other than 1 means not calculated. Such days can be neither approved nor
        /// unapproved while still NotApproved, unless the options allow uncalculated days.
        /// </summary>
        private void ValidateUncalculatedDay(AnsattDatoCargo adc, bool canDayBeUncalculated) {
            var dayNotCalculated = adc.BerKode != 1;
            var dayUnapproved = adc.ApprovalStatus == ApprovalStatusEnum.NotApproved;
            if (!canDayBeUncalculated && dayNotCalculated && dayUnapproved) {
                throw new DayNotCalculatedException(WinTid.CantApproveDayBecauseNotCalculated);
            }
        }

        /// <summary>
        /// Checks registrations against the setup of the employee position itself. A setup id that
        /// is not in the map gives null, which ApplicationSetupRequiresRegistrationsForApproval
        /// treats as requiring registrations.
        /// </summary>
        private void ValidateEmployeeForgottenInOrOutRegistration(long positionId, DateTime date, ApprovalHelperMap dataMap) {
            var applId = dataMap.PositionsMap[positionId].SetupId;
            ApplikasjonOppsettCargo applicationSetup;
            dataMap.ApplicationSetupMap.TryGetValue(applId, out applicationSetup);
            ValidateForgottenInOrOutRegistrationForAppSetup(positionId, date, dataMap, applicationSetup);
        }

        private void ValidateForgottenInOrOutRegistrationForAppSetup(long positionId, DateTime date, ApprovalHelperMap dataMap, ApplikasjonOppsettCargo applicationSetup) {
            var applicationSetupRequiresRegistrationsForApproval = ApplicationSetupRequiresRegistrationsForApproval(applicationSetup);
            var helper = new ForgottenInOutCalculator();
            
            if (helper.PositionHasForgottenInOrOutRegistrationsOnDay(date, positionId, dataMap.AbsenteismCategoryCode, dataMap.RegistrationsMap, dataMap.PositionDateResultsMap, dataMap.CalculationSchemeMap, dataMap.PositionDateCargoMap, applicationSetupRequiresRegistrationsForApproval))  {
                throw new MissingInOrOutRegistrationException(WinTid.CantApproveDayMissingInOrOut);
            }
        }

        private bool ApplicationSetupRequiresRegistrationsForApproval(ApplikasjonOppsettCargo applicationSetup) {
            return applicationSetup == null || applicationSetup.MaaHaStemplingFoerGodkjenning;
        }

        /// <summary>
        /// A day needs project allocation only when the position has a project setup and that setup
        /// does not allow approval before allocation. In that case FordeltFerdig on the date row
        /// decides.
        /// </summary>
        private void ValidateEmployeeDayNotProjectAllocated(long positionId, bool dayIsProjectAllocated, ApprovalHelperMap dataMap) {
            var position = dataMap.PositionsMap[positionId];
            if (position.ProjectSetupId == int.MinValue) {
                return;
            }

            if (dataMap.ProjectSetupMap[position.ProjectSetupId].KanGodkjenneFoerFordelt) {
                return;
            }

            if (dayIsProjectAllocated) {
                return;
            }

            throw new DayNotProjectAllocatedException(WinTid.WinTidFM_Godkjenning_UgyldigGodkjenningPgaDagIkkeProsjektFordelt);
        }

        private void ValidateEmployeeDay(long positionId, DateTime date, bool dayIsProjectAllocated, ApprovalHelperMap dataMap) {
            ValidateEmployeeForgottenInOrOutRegistration(positionId, date, dataMap);
            ValidateEmployeeDayNotProjectAllocated(positionId, dayIsProjectAllocated, dataMap);
        }

        /// <summary>
        /// Unlike the employee path, the manager's own application setup decides whether
        /// registrations are required.
        /// </summary>
        private void ValidateManagerApprovalHasNoForgottenInOrOutRegistration(long positionId, DateTime date, ApprovalHelperMap dataMap) {
            var applId = dataMap.UserCargo.ApplikasjonsOppsettId;
            ApplikasjonOppsettCargo applicationSetup;
            dataMap.ApplicationSetupMap.TryGetValue(applId, out applicationSetup);
            ValidateForgottenInOrOutRegistrationForAppSetup(positionId, date, dataMap, applicationSetup);
        }

        /// <summary>
        /// A manager whose setup is not loaded cannot approve, except skipped system users, who
        /// pass every check here. The in and out check runs only when approving. The project
        /// allocation check always runs, unless the user has the override.
        /// </summary>
        private void ValidateManagerDay(ApprovalCargo cargo, bool isApproving, bool dayIsProjectAllocated, ApprovalHelperMap dataMap) {
            ApplikasjonOppsettCargo applicationSetup;
            if (!dataMap.ApplicationSetupMap.TryGetValue(dataMap.UserCargo.ApplikasjonsOppsettId, out applicationSetup)) {
                if (dataMap.SkipExternalUserValidation) {
                    return;
                }

                throw new ValidationException(WinTid.UserMissingApplicationSetupCantApprove);
            }

            if (isApproving) {
                ValidateManagerApprovalHasNoForgottenInOrOutRegistration(cargo.PositionId, cargo.Date, dataMap);
            }

            ValidateManagerDayNotProjectAllocated(cargo.PositionId, dayIsProjectAllocated, dataMap);
        }

        /// <summary>
        /// A missing setup does not block the manager; only a loaded setup with
        /// TilgangTilGodkjenning turned off does.
        /// </summary>
        private void ValidateManagerApprovalSetupPermitsApproval(ApprovalHelperMap dataMap) {
            var applId = dataMap.UserCargo.ApplikasjonsOppsettId;
            ApplikasjonOppsettCargo applicationSetup;
            if (dataMap.ApplicationSetupMap.TryGetValue(applId, out applicationSetup) && !applicationSetup.TilgangTilGodkjenning) {
                throw new MissingApprovalPrivilegesException(WinTid.ManagerSetupDoesNotAllowApproval);
            }
        }

        /// <summary>
        /// Applies the same rule as the manager check, using the setup of the employee position.
        /// </summary>
        private void ValidateEmployeeApprovalSetupPermitsApproval(long positionId, ApprovalHelperMap dataMap) {
            var applId = dataMap.PositionsMap[positionId].SetupId;
            ApplikasjonOppsettCargo applicationSetup;
            if (dataMap.ApplicationSetupMap.TryGetValue(applId, out applicationSetup) && !applicationSetup.TilgangTilGodkjenning) {
                throw new MissingApprovalPrivilegesException(WinTid.EmployeeSetupDoesNotAllowApproval);
            }
        }

        private void ValidateManagerDayNotProjectAllocated(long positionId, bool dayIsProjectAllocated, ApprovalHelperMap dataMap) {
            if (dataMap.UserCargo.OverrideActivityAllocationRequirementForApproval) {
                return;
            }

            ValidateEmployeeDayNotProjectAllocated(positionId, dayIsProjectAllocated, dataMap);
        }

        /// <summary>
        /// TransferSystem has no setup check.
        /// </summary>
        private void ValidateAccessToApprovalFromSetup(ApprovalLevelEnum approvalLevel, long positionId, ApprovalHelperMap dataMap) {
            if (approvalLevel == ApprovalLevelEnum.Employee) {
                ValidateEmployeeApprovalSetupPermitsApproval(positionId, dataMap);
            }
            else if (approvalLevel == ApprovalLevelEnum.Manager) {
                ValidateManagerApprovalSetupPermitsApproval(dataMap);
            }
        }

        /// <summary>
        /// Validation runs in this order: setup permission, calculation, day checks for the level,
        /// then whether the status move is allowed. The day checks run only while the date row is
        /// low: NotApproved for employees, NotApproved or Employee for managers. Example: a manager
        /// approving a day already at Manager skips the registration and allocation checks, but
        /// still goes through ValidateApprovalLevelValidity.
        /// </summary>
        private void ValidateTheDayCanBeApproved(ApprovalCargo cargo, bool isApproving, AnsattDatoCargo adc, ApprovalHelperMap dataMap, bool canDayBeUncalculated) {
            var positionId = cargo.PositionId;
            var date = cargo.Date;
            var dayIsProjectAllocated = adc.FordeltFerdig;

            ValidateAccessToApprovalFromSetup(cargo.ApprovalLevel, positionId, dataMap);
            ValidateUncalculatedDay(adc, canDayBeUncalculated);

            switch (cargo.ApprovalLevel) {
                case ApprovalLevelEnum.Employee:
                    if (adc.ApprovalStatus == ApprovalStatusEnum.NotApproved) {
                        ValidateEmployeeDay(positionId, date, dayIsProjectAllocated, dataMap);
                    }

                    break;
                case ApprovalLevelEnum.Manager:
                    if (adc.ApprovalStatus == ApprovalStatusEnum.NotApproved || adc.ApprovalStatus == ApprovalStatusEnum.Employee) {
                        ValidateManagerDay(cargo, isApproving, dayIsProjectAllocated, dataMap);
                    }

                    break;
            }

            ValidateApprovalLevelValidity(cargo, adc.ApprovalStatus, dataMap);
        }

        private void ValidateApprovingEmployeeLevel(long positionId, DateTime date, ApprovalHelperMap dataMap, ApprovalStatusEnum currentApprovalStatus, ApprovalStatusEnum newApprovalStatus) {
            // Employees cannot touch days above Employee, and cannot set a day above it. With
            // cost centres in use, a day whose cost centre results are already manager approved is
            // reported as partially approved.
            if (currentApprovalStatus > ApprovalStatusEnum.Employee || newApprovalStatus > ApprovalStatusEnum.Employee) {
                throw new InvalidApprovalOrderException(WinTid.WinTidFM_Godkjenning_DaysApprovedTransfered);
            }

            if (!dataMap.UseCostCenters) {
                return;
            }
            ValidateDayDoesNotHaveCostCenterResultsWithHigherApprovalLevel(positionId, date, dataMap, ApprovalStatusEnum.Employee);
        }

        /// <summary>
        /// Any cost centre result (negative job) above the given level makes the day partially
        /// approved. Example with Employee: a result for job -42 at Manager throws.
        /// </summary>
        private void ValidateDayDoesNotHaveCostCenterResultsWithHigherApprovalLevel(long positionId, DateTime date, ApprovalHelperMap dataMap, ApprovalStatusEnum approvalLevelToCheck) {
            var resultsOnDate = dataMap.ListDateResultsForPositionOnDate(positionId, date);
            if (resultsOnDate != null && resultsOnDate.Any(x => x.JobbNr < 0 && x.ApprovalLevel > approvalLevelToCheck))
            {
                throw new PartiallyApprovedException(WinTid.WinTidFM_Godkjenning_DelvisGodkjenning);
            }
        }

        /// <summary>
        /// A current transferred status needs the privilege passed in. A new transferred status
        /// always fails at manager level.
        /// </summary>
        private void ValidateManagerApprovingManagerLevel(bool canUnapproveProjectAllocatedResults, ApprovalStatusEnum currentApprovalStatus, ApprovalStatusEnum newApprovalStatus) {
            var hasTransferType = currentApprovalStatus == ApprovalStatusEnum.Transferred
                || currentApprovalStatus == ApprovalStatusEnum.ManagerAndTransferred
                || currentApprovalStatus == ApprovalStatusEnum.EmployeeAndManagerTransferred
                || currentApprovalStatus == ApprovalStatusEnum.EmployeeAndTransferred;

            if (hasTransferType && !canUnapproveProjectAllocatedResults) {
                throw new InvalidApprovalOrderException(WinTid.WinTidFM_Godkjenning_UgyldigGodkjenning);
            }

            var newLevelHasTransferType = newApprovalStatus == ApprovalStatusEnum.Transferred
                || newApprovalStatus == ApprovalStatusEnum.ManagerAndTransferred
                || newApprovalStatus == ApprovalStatusEnum.EmployeeAndManagerTransferred
                || newApprovalStatus == ApprovalStatusEnum.EmployeeAndTransferred;

            if (newLevelHasTransferType) {                
                throw new InvalidApprovalOrderException(WinTid.WinTidFM_Godkjenning_UgyldigGodkjenning);
            }
        }

        /// <summary>
        /// At transfer level, any higher status is allowed. Equal statuses always fail. Lowering a
        /// status needs the privilege, and even then only days that are already transferred may be
        /// lowered; statuses up to EmployeeAndManager and Manager cannot.
        /// </summary>
        private void ValidateManagerApprovingTransferLevel(bool canUnapproveProjectAllocatedResults, ApprovalStatusEnum currentApprovalStatus, ApprovalStatusEnum newApprovalStatus) {
            if (newApprovalStatus > currentApprovalStatus) {
                return;
            }

            if (newApprovalStatus < currentApprovalStatus) {
                if (!canUnapproveProjectAllocatedResults) {
                    throw new InvalidApprovalOrderException(WinTid.WinTidFM_Godkjenning_UgyldigGodkjenning);
                }

                if (currentApprovalStatus <= ApprovalStatusEnum.EmployeeAndManager || currentApprovalStatus == ApprovalStatusEnum.Manager) {
                    throw new InvalidApprovalOrderException(WinTid.WinTidFM_Godkjenning_UgyldigGodkjenning);
                }
            }
            else {
                throw new InvalidApprovalOrderException(WinTid.WinTidFM_Godkjenning_UgyldigGodkjenning);
            }
        }
        
        /// <summary>
        /// Dispatches on identity level. For both the manager and transfer checks, the privilege
        /// passed in is CanUnapproveProjectTransferredResults.
        /// </summary>
        private void ValidateApprovalLevelValidity(ApprovalCargo cargo, ApprovalStatusEnum currentApprovalStatus, ApprovalHelperMap dataMap) {
            var newApprovalStatus = cargo.ApprovalStatus;
            switch (cargo.ApprovalLevel) {
                case ApprovalLevelEnum.Employee:
                    ValidateApprovingEmployeeLevel(cargo.PositionId, cargo.Date, dataMap, currentApprovalStatus, newApprovalStatus);
                    break;
                case ApprovalLevelEnum.Manager:
                    ValidateManagerApprovingManagerLevel(cargo.CanUnapproveProjectTransferredResults, currentApprovalStatus, newApprovalStatus);
                    break;
                case ApprovalLevelEnum.TransferSystem:
                    ValidateManagerApprovingTransferLevel(cargo.CanUnapproveProjectTransferredResults, currentApprovalStatus, newApprovalStatus);
                    break;
                default:
                    throw new NotImplementedException("Approval level handling not implemented");
            }
        }

        /// <summary>
        /// Each position's result entry is created before its items are built, so a failure can be
        /// attached to it. A repeated id makes Add throw, and the catch stores that exception on
        /// the entry of the first occurrence. Positions that yield no items are left out of the
        /// returned dictionary.
        /// </summary>
        private Dictionary<long, List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem>> ListApprovalsToSave(List<long> positionIds, DateTimeInterval approvalInterval, ApprovalHelperMap dataMap, ApprovalOptions options, bool approve, Dictionary<long, PositionApprovalResults> positionApprovalResults) {
            var approvalsToSaveDictionary = new Dictionary<long, List<Calmeria.Cargo.Approval.ApprovalPositionSaveItem>>();
            foreach (var positionId in positionIds) {
                try {
                    positionApprovalResults.Add(positionId, new PositionApprovalResults {
                        PositionId = positionId,
                        CostCenterId = options.GetCostCenterIdForPosition(positionId)
                    });

                    var approvalsToSaveForPosition = ListHandledPositionApprovalsInDateInterval(positionId, approvalInterval, approve, dataMap, options, positionApprovalResults);
                    if (approvalsToSaveForPosition.Count > 0) {
                        approvalsToSaveDictionary.Add(positionId, approvalsToSaveForPosition);
                    }
                }
                catch (Exception ex) {
                    Log.TraceCatch($"Failure parsing approvals for positionId {positionId}", ex);
                    positionApprovalResults[positionId].Exception = ex;
                }
            }

            return approvalsToSaveDictionary;
        }

        public void ResetProductionTransferredFlagForPositionOnDate(long ansattNr, DateTime date) {
            ResetProductionTransferredFlagForPositionOnDate(ansattNr, date, null);
        }

        /// <summary>
        /// Thin transactional wrapper. The caller's transaction is used when given; otherwise one
        /// is opened here, aborted on failure and finalized in every case.
        /// </summary>
        internal void ResetProductionTransferredFlagForPositionOnDate(long ansattNr, DateTime date, ITransactionHelper transaction) {
            Log.TraceEntry(new object[]{ansattNr, date, transaction});
            var t = DataHelper.GetTransactionObject(transaction);
            try {
                _approvalSqlDB.ResetProductionTransferredFlagForPositionOnDate(ansattNr, date, t);
            }
            catch (Exception e) {
                Log.TraceCatch(e);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            }
            finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public List<UnapprovedDayCargo> GetListOfEmployeesWithUnapprovedDays(DateTime date, DateTime limitDate) {
            return GetListOfEmployeesWithUnapprovedDays(date, limitDate, null);
        }

        /// <summary>
        /// Returns an empty list without a query when date lies before limitDate, or when either
        /// date lies after the instance's current time, time of day included.
        /// </summary>
        internal List<UnapprovedDayCargo> GetListOfEmployeesWithUnapprovedDays(DateTime date, DateTime limitDate, ITransactionHelper transaction) {
            Log.TraceEntry(new object[]{date, limitDate, transaction});
            var t = DataHelper.GetTransactionObject(transaction);

            if (date < limitDate || date > _currentTime || limitDate > _currentTime) {
                return new List<UnapprovedDayCargo>();
            }

            List<UnapprovedDayCargo> res;
            try {
                res = _approvalSqlDB.GetListOfEmployeesWithUnapprovedDays(date, limitDate, t);
            }
            catch (Exception e) {
                Log.TraceCatch(e);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            }
            finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(res);
            return res;
        }

        /// <summary>
        /// Gives the statuses passed to the SQL update as the ones to manage for each export level.
        /// Unlike CanUseCurrentApprovalStatusForTransfer, this list includes transferred statuses.
        /// An unlisted level gives an empty list.
        /// </summary>
        private List<ApprovalStatusEnum> ListApprovalsToManageForSetupApprovalLevel(ExportSetupApprovalLevel setupApprovalLevel) {
            var res = new List<ApprovalStatusEnum>();
            switch (setupApprovalLevel)
            {
                case ExportSetupApprovalLevel.AllResults:
                    res.Add(ApprovalStatusEnum.NotApproved);
                    res.Add(ApprovalStatusEnum.Employee);
                    res.Add(ApprovalStatusEnum.EmployeeAndManager);
                    res.Add(ApprovalStatusEnum.EmployeeAndManagerTransferred);
                    res.Add(ApprovalStatusEnum.EmployeeAndTransferred);
                    res.Add(ApprovalStatusEnum.Manager);
                    res.Add(ApprovalStatusEnum.ManagerAndTransferred);
                    res.Add(ApprovalStatusEnum.Transferred);
                    break;
                case ExportSetupApprovalLevel.ApprovedByManager:
                    res.Add(ApprovalStatusEnum.EmployeeAndManager);
                    res.Add(ApprovalStatusEnum.EmployeeAndManagerTransferred);
                    res.Add(ApprovalStatusEnum.Manager);
                    res.Add(ApprovalStatusEnum.ManagerAndTransferred);
                    break;
                case ExportSetupApprovalLevel.ApprovedByEmployee:
                    res.Add(ApprovalStatusEnum.Employee);
                    res.Add(ApprovalStatusEnum.EmployeeAndManager);
                    res.Add(ApprovalStatusEnum.EmployeeAndManagerTransferred);
                    res.Add(ApprovalStatusEnum.EmployeeAndTransferred);
                    res.Add(ApprovalStatusEnum.Manager);
                    res.Add(ApprovalStatusEnum.ManagerAndTransferred);
                    break;
            }

            return res;
        }

        public void MarkDateResultAsTransferredForPositionsInInterval(ExportSetupApprovalLevel typeOfResults, TypeOfTransferToMark typeOfTransferToMark,
            List<long> positionIds, DateTime fromDate, DateTime toDate) {
            MarkDateResultAsTransferredForPositionsInInterval(typeOfResults, typeOfTransferToMark, positionIds, fromDate, toDate, null);
        }

        /// <summary>
        /// Marks the date rows of the given positions and range in one SQL call, limited to the
        /// statuses of the export level. It runs in the caller's transaction or in one owned here.
        /// </summary>
        internal void MarkDateResultAsTransferredForPositionsInInterval(ExportSetupApprovalLevel typeOfResults, TypeOfTransferToMark typeOfTransferToMark, List<long> positionIds, DateTime fromDate, DateTime toDate, ITransactionHelper transaction) {
            Log.TraceEntry(new object[]{typeOfResults, typeOfTransferToMark, positionIds, fromDate, toDate, transaction});
            var t = DataHelper.GetTransactionObject(transaction);
            try {
                var approvalsToManage = ListApprovalsToManageForSetupApprovalLevel(typeOfResults);
                _approvalSqlDB.UpdateDateResultsAsTransferredForTransferTypeInIntervalForPositions(positionIds, fromDate, toDate, approvalsToManage, typeOfTransferToMark, t);
                Log.TraceExit();
            }
            catch (Exception ex) {
                Log.TraceCatch("Failure marking date results transferred in interval", ex);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            }
            finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }
        }

        public List<ManagerApprovalAndTransferStatusCargo> ListDaysInRangeWithManagerApprovalOrThatHaveBeenTransferred(long positionId, DateTime fromDate, DateTime toDate) {
            return ListDaysInRangeWithManagerApprovalOrThatHaveBeenTransferred(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Reads the days in range straight from ApprovalSqlDB, using the same transaction
        /// ownership rule as the other wrappers.
        /// </summary>
        internal List<ManagerApprovalAndTransferStatusCargo> ListDaysInRangeWithManagerApprovalOrThatHaveBeenTransferred(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction) {
            Log.TraceEntry(new object[]{positionId, fromDate, toDate, transaction});
            var t = DataHelper.GetTransactionObject(transaction);

            List<ManagerApprovalAndTransferStatusCargo> res;
            try {
                res = _approvalSqlDB.ListDaysInRangeWithManagerApprovalOrThatHaveBeenTransferred(positionId, fromDate, toDate, t);
            } catch (Exception e) {
                Log.TraceCatch(e);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(res);
            return res;
        }
        
        public void UpdateDailyResultsWithApprovalLevelsForPositionOnDates(ApprovalStatusEnum approvalStatus, long jobNr, int comingFromFlag, long positionId, List<DateTime> dateList) {
            UpdateDailyResultsWithApprovalLevelsForPositionOnDates(approvalStatus, jobNr, comingFromFlag, positionId, dateList, null);
        }

        /// <summary>
        /// PersistCollectedDailyResults also calls this with the run's transaction. On that path no
        /// transaction is opened here, and a failure is left for the caller to abort.
        /// </summary>
        internal void UpdateDailyResultsWithApprovalLevelsForPositionOnDates(ApprovalStatusEnum approvalStatus, long jobNr, int comingFromFlag, long positionId, List<DateTime> dateList, ITransactionHelper transaction) {
            Log.TraceEntry(new object[]{approvalStatus, jobNr, comingFromFlag, positionId, dateList, transaction});
            var t = DataHelper.GetTransactionObject(transaction);
            try {
                _approvalSqlDB.UpdateDailyResultsWithApprovalLevelsForPositionOnDates(approvalStatus, jobNr, comingFromFlag, positionId, dateList, t);
                Log.TraceExit();
            } catch (Exception ex) {
                Log.TraceCatch(ex);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }
        }
        public void UpdateDateJobResultsWithApprovalLevelsForPositionOnDates(ApprovalStatusEnum approvalStatus, long jobNr, long positionId, List<DateTime> dateList) {
            UpdateDateJobResultsWithApprovalLevelsForPositionOnDates(approvalStatus, jobNr, positionId, dateList, null);
        }

        /// <summary>
        /// PersistCollectedAnsattDatoJobs reaches this with the run's transaction, so on that path
        /// it neither aborts nor finalizes.
        /// </summary>
        internal void UpdateDateJobResultsWithApprovalLevelsForPositionOnDates(ApprovalStatusEnum approvalStatus, long jobNr, long positionId, List<DateTime> dateList, ITransactionHelper transaction) {
            Log.TraceEntry(new object[]{approvalStatus, jobNr, positionId, dateList, transaction});
            var t = DataHelper.GetTransactionObject(transaction);
            try {
                _approvalSqlDB.UpdateDateJobResultsWithApprovalLevelsForPositionOnDates(approvalStatus, jobNr, positionId, dateList, t);
                Log.TraceExit();
            } catch (Exception ex) {
                Log.TraceCatch(ex);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }
        }

        public void UpdateDateResultsWithApprovalLevelsForPositionOnDates(ApprovalStatusEnum approvalStatus, DateTime approvalDate, DateTime transferDate, string approvedBy, string transferredBy, long positionId, List<DateTime> datesAffected) {
            UpdateDateResultsWithApprovalLevelsForPositionOnDates(approvalStatus, approvalDate, transferDate, approvedBy,
                transferredBy, positionId, datesAffected, null);
        }

        /// <summary>
        /// PersistCollectedAnsattDatos reaches this with the run's transaction, passing the
        /// approval and transfer stamps shared by one group of date rows.
        /// </summary>
        internal void UpdateDateResultsWithApprovalLevelsForPositionOnDates(
            ApprovalStatusEnum approvalStatus, DateTime approvalDate, DateTime transferDate, string approvedBy,
            string transferredBy, long positionId, List<DateTime> datesAffected, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{approvalStatus, approvalDate, transferDate, approvedBy, transferredBy, positionId, datesAffected, transaction});
            var t = DataHelper.GetTransactionObject(transaction);
            try {
                _approvalSqlDB.UpdateDateResultsWithApprovalLevelsForPositionOnDates(approvalStatus, approvalDate,
                    transferDate, approvedBy, transferredBy, positionId, datesAffected, t);
                Log.TraceExit();
            } catch (Exception ex) {
                Log.TraceCatch(ex);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Prepares the map for the export constructor with the steps the pipeline uses at
        /// TransferSystem level: transfer options, sanitizing, validation of user and dates,
        /// clamping, then loading. Any failure aborts a transaction opened here and is rethrown.
        /// </summary>
        internal ApprovalHelperMap GetApprovalHelperMapForExportMarkTransferred(List<long> positionIds, DateTimeInterval dates, string userId, ExportSetupApprovalLevel approvalLevel, ITransactionHelper transaction) {
            Log.TraceEntry(new object[]{positionIds, dates, userId, transaction});
            var t = DataHelper.GetTransactionObject(transaction);

            ApprovalHelperMap res;
            try {
                var options = GetApprovalOptionsForExportMarkTransferred(approvalLevel);
                options = GetSanitizedApprovalOptions(options);

                var userCargo = ValidateApprovalRequestAndReturnUserCargoForManager(positionIds, dates, ApprovalLevelEnum.TransferSystem, userId, options, t);
                var intervalToUse = GetSanitizedDateIntervalForApproval(dates, options);

                res = GenerateApprovalHelperMap(positionIds, userCargo, intervalToUse, ApprovalLevelEnum.TransferSystem, userId, options.SkipExternalUserValidation, t);
            }
            catch (Exception ex) {
                Log.TraceCatch(ex);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            }
            finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(res);
            return res;
        }
    }
}
