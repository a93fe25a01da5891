/*
 * Handles project allocation for employee positions: it finds weeks that still have unsubmitted
 * allocation days, sets days as allocated or not allocated and sends them for approval, works out
 * the hours an allocation is measured against, stores allocated hours and can export them, keeps
 * each employee's list of preselected projects with its default and display order, and copies
 * allocations and projects from one position to another. Most public methods are thin wrappers
 * that pass a null transaction to an internal overload. That overload opens its own transaction
 * when it gets none, aborts it on failure and finalizes it in finally. A transaction passed in by
 * the caller is left for the caller to end. Internal overloads pass the same transaction to each
 * other, so composite work such as saving external and activity allocations together commits or
 * rolls back as one unit. Dates are compared with CurrentDate to separate past results from future
 * schedule hours.
 */
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using Calmeria.Cargo;
using Calmeria.Cargo.Approval;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.ExternalProjectsIntegration;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Plugins;
using Calmeria.Cargo.Prosjekt;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Prosjekt;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Approval;
using Calmeria.Service.Assignments;
using Calmeria.Service.ExternalProjectsIntegration;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Integration.Export;
using Calmeria.Service.Jobb;
using Calmeria.Service.Plugins;
using Calmeria.Service.Resultat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Resources;
using Calmeria.Service;
namespace Calmeria.Service.Prosjekt;

[SupportLibrary.Logging.Log]
public class ProsjektService : AbstractService
{
    /// <summary>
    /// Category number that IsCategoryInHoursToAllocateBy accepts directly, and the member it looks
    /// for inside each sum category.
    /// </summary>
    private const int Normaltid = 1;
    /// <summary>
    /// Display order that EnsureCorrectDisplayOrder forces on the default project when projects are
    /// read. UpdateProject writes the same value as a literal 1 when a project becomes the default.
    /// </summary>
    private const int DisplayOrderForDefaultProject = 1;
    /// <summary>
    /// Sum category numbers recognised by IsCategoryInHoursToAllocateBy. CategorySumHours (98) is
    /// also the category LagreProsjektfordeling gives to results that have none, and the one
    /// GetAllocationStatistics measures against.
    /// </summary>
    private const int CategorySumHoursActual = 95;
    private const int CategorySumOvertimeActual = 96;
    private const int CategorySumHours = 98;
    private const int CategorySumOvertime = 99;

    /// <summary>
    /// Static, so one instance is shared by every ProsjektService. Here it only supplies the map
    /// from department id to department name.
    /// </summary>
    private static readonly EnhetService enhetService = new EnhetService();

    /// <summary>
    /// Holds only the date part of TimeProvider's current time. A day equal to CurrentDate
    /// therefore counts as neither earlier nor future in the comparisons below.
    /// </summary>
    private DateTime CurrentDate => TimeProvider.CurrentTime.Today();

    /// <summary>
    /// Public entry point with no outer transaction; the internal overload opens and ends its own.
    /// </summary>
    public List<UavleverteUkerCargo> ListUnassignedProjectAllocationsForPositionsInList(List<long> positionIds, DateTime fromDate, DateTime toDate, EmployeeAssignmentCargoDictionaryList assignedPositions) => this.ListUnassignedProjectAllocationsForPositionsInList(positionIds, fromDate, toDate, assignedPositions, transaction: null);

    /// <summary>
    /// Returns one UavleverteUkerCargo per position and per Monday-started week that contains at
    /// least one unsubmitted day in the interval, using employee details from assignedPositions.
    /// Only ids that also appear in assignedPositions are reported.
    /// </summary>
    internal List<UavleverteUkerCargo> ListUnassignedProjectAllocationsForPositionsInList(List<long> positionIds, DateTime fromDate, DateTime toDate, EmployeeAssignmentCargoDictionaryList assignedPositions, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            // Acts as a lookup set for the requested ids; its bool values are never read.
            Dictionary<long, bool> positionIdsDict = positionIds.ToDictionary<long, long, bool>((long x) => x, (long x) => false);
            List<UavleverteUkerCargo> employeeWeeks = new List<UavleverteUkerCargo>();
            List<EmployeeAssignmentCargo> assignedPositionsInList = (from x in assignedPositions.Values
                                                  where positionIdsDict.ContainsKey(x.PositionId)
                                                  select x).ToList<EmployeeAssignmentCargo>();
            // Rebuilt from the matching assignments, so its keys are now the requested ids that
            // have an assignment. Requested ids without one drop out at this point.
            positionIdsDict = assignedPositionsInList.ToDictionary<EmployeeAssignmentCargo, long, bool>((EmployeeAssignmentCargo x) => x.PositionId, (EmployeeAssignmentCargo x) => false);
            Dictionary<long, List<DateTime>> datesOnPositions = new Dictionary<long, List<DateTime>>();
            Dictionary<int, string> departments = new Dictionary<int, string>();
            // With no matching positions, both queries are skipped and the method returns an empty
            // list.
            if (positionIdsDict.Count > 0)
            {

                // Above 5000 ids, every unsubmitted day in the interval is loaded with no id
                // filter and then narrowed in memory. At 5000 or fewer, the ids are passed to the
                // query so the database filters them.
                if (positionIdsDict.Count > 5000)
                {
                    datesOnPositions = _registreringService.ListUnsubmittedAnsattDatosInInterval(fromDate, toDate, tr);
                    datesOnPositions = (from x in datesOnPositions
                                        where positionIdsDict.ContainsKey(x.Key)
                                        select x).ToDictionary((KeyValuePair<long, List<DateTime>> x) => x.Key, (KeyValuePair<long, List<DateTime>> x) => x.Value);
                }
                else
                {
                    datesOnPositions = _registreringService.ListUnsubmittedAnsattDatosInInterval(fromDate, toDate, tr,
                        positionIdsDict.Keys.ToList());
                }
                departments = enhetService.GetDepartmentIdNameMap(tr);
            }
            // Keyed by position and holding the week starts already reported, so a week with
            // several unsubmitted days produces only one entry.
            Dictionary<long, List<DateTime>> employeeMonths = new Dictionary<long, List<DateTime>>();
            foreach (EmployeeAssignmentCargo employee in assignedPositionsInList)
            {
                // A position with no unsubmitted days gets an empty list here and produces no
                // entries.
                List<DateTime> employeeDates = datesOnPositions.ContainsKey(employee.PositionId) ? datesOnPositions[employee.PositionId] : new List<DateTime>();
                if (employeeDates.Count > 0)
                {
                    employeeMonths.Add(employee.PositionId, new List<DateTime>());
                }
                foreach (DateTime date in employeeDates)
                {
                    // Dates on a Tuesday and a Thursday of one week plus the following Monday give
                    // two week starts, the Monday of the first week and that following Monday, so
                    // two entries are created.
                    DateTime weekStart = WeekStart(date);
                    if (!employeeMonths[employee.PositionId].Any((DateTime x) => x == weekStart))
                    {
                        // A department id missing from the map gives an empty department name
                        // rather than an error.
                        string departmentName = departments.ContainsKey(employee.Department) ? departments[employee.Department] : "";
                        UavleverteUkerCargo ucc = new UavleverteUkerCargo(employee.PositionId, departmentName, employee.FirstName, employee.LastName, employee.Email, weekStart, employee.ExternalEmployeeId);
                        employeeWeeks.Add(ucc);
                        employeeMonths[employee.PositionId].Add(weekStart);
                    }
                }
            }
            return employeeWeeks;
        }
        catch (Exception e)
        {
            // Only a transaction this method opened itself is aborted here; a caller's transaction
            // is rethrown untouched so the caller decides.
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Public entry point with no outer transaction.
    /// </summary>
    public List<UavleverteUkerCargo> ListUnsubmittedProjectAllocations(string mgrUsername, DateTime fromDate, DateTime toDate, List<int> departmentIds) => this.ListUnsubmittedProjectAllocations(mgrUsername, fromDate, toDate, departmentIds, transaction: null);

    /// <summary>
    /// Resolves which positions the manager may see and delegates to
    /// ListUnassignedProjectAllocationsForPositionsInList with the same transaction.
    /// </summary>
    internal List<UavleverteUkerCargo> ListUnsubmittedProjectAllocations(string mgrUsername, DateTime fromDate, DateTime toDate, List<int> departmentIds, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            // The full assignment dictionary is kept because the inner method needs it again to
            // supply names, emails and departments.
            EmployeeAssignmentCargoDictionaryList assignedPositions = _assignmentsService.ListUserAssignedPositions(mgrUsername, null, tr);
            // Keeps positions with a non-negative ProjectSetupId. Elsewhere in this service,
            // int.MinValue marks a position without a project setup, so such positions are left
            // out.
            List<EmployeeAssignmentCargo> worksheetPositions = (from x in assignedPositions.Values
                                                                where x.ProjectSetupId >= 0
                                                                select x).ToList<EmployeeAssignmentCargo>();
            // A null or empty list means all the manager's departments. Otherwise, requested
            // departments are cut down to those the manager has. A request for 3 and 7 from a
            // manager with positions in 3 and 5 keeps only 3. If nothing is left, no positions
            // remain and the result is empty.
            if (!departmentIds.IsNullOrEmpty<int>())
            {
                List<int> managerDepartmentIds = (from x in assignedPositions.Values
                                                  select x.Department).Distinct<int>().ToList<int>();
                departmentIds = (from x in departmentIds
                                 where managerDepartmentIds.Contains(x)
                                 select x).ToList<int>();
                worksheetPositions = (from x in worksheetPositions
                                      where departmentIds.Contains(x.Department)
                                      select x).ToList<EmployeeAssignmentCargo>();
            }
            List<long> positionIds = (from x in worksheetPositions
                                      select x.PositionId).ToList<long>();
            // The transaction is passed down, so the inner method neither aborts nor finalizes it.
            return this.ListUnassignedProjectAllocationsForPositionsInList(positionIds, fromDate, toDate, assignedPositions, tr);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Public entry point with no outer transaction; the optional flags default to false.
    /// </summary>
    public void SetAllocationStatusForPositionInInterval(long positionId, DateTime fromDate, DateTime toDate, bool allocated, string userName, ApprovalLevelEnum identityLevel, bool handleApproving, bool dayCanBeUncalculated = false, bool approveFutureDates = false) => this.SetAllocationStatusForPositionInInterval(positionId, fromDate, toDate, allocated, userName, identityLevel, handleApproving, dayCanBeUncalculated, approveFutureDates, transaction: null);

    /// <summary>
    /// Walks day by day from fromDate (or the position's start date) to toDate. It writes each
    /// day's allocated flag, collects the span of days that can be approved, approves or unapproves
    /// that span in one call, and then writes any remaining future days without approval.
    /// </summary>
    internal void SetAllocationStatusForPositionInInterval(long positionId, DateTime fromDate, DateTime toDate, bool allocated,
        string userName, ApprovalLevelEnum identityLevel, bool handleApproving, bool dayCanBeUncalculated,
        bool approveFutureDates, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        // These services are created per call rather than taken from the instance fields.
        var registrationService = new RegistreringService();
        var shiftService = new OppsettService();
        var approvalService = new Calmeria.Service.Approval.ApprovalService();
        var employeeService = new EmployeeService();
        var projectSqlDb = new ProsjektSqlDB();
        DateTime date = fromDate;
        // Starts as true, which switches off the DayNotCalculatedException check below. Only a
        // project setup with FriFordeling false switches that check on.
        bool useAlternativeCalculationMethod = true;
        try
        {
            EmployeePositionCargo employeePosition = employeeService.GetEmployeePositionCargo(positionId, tr);
            // int.MinValue means the position has no project setup, so the default above stays in
            // force.
            if (employeePosition.ProjectSetupId != int.MinValue)
            {
                ProsjektOppsettCargo result = (ProsjektOppsettCargo)shiftService.HentOppsett(oppsettCargoTypeEnum.Prosjekt, employeePosition.ProjectSetupId, tr);
                if (result != null)
                {
                    useAlternativeCalculationMethod = result.FriFordeling;
                }
            }
            // Only a start date strictly after fromDate and no later than toDate moves the first
            // day. An interval from day 1 to day 20 with a start on day 10 begins at day 10, so
            // days before employment are never written.
            bool startDateIsWithinInterval = fromDate < employeePosition.StartDate && toDate >= employeePosition.StartDate;

            if (startDateIsWithinInterval)
            {
                date = employeePosition.StartDate.Date;
            }
            // Any non-zero level counts as a manager action and is passed on as
            // isManagerApproving.
            bool itemIsApproved = identityLevel != 0;

            DateTime? datesToBeApprovedFirstDate = null;
            DateTime? datesToBeApprovedLastDate = null;
            // This first pass covers days up to today, or every day up to toDate when
            // approveFutureDates is set. Days after today that remain are handled by the second
            // loop.
            while ((date <= CurrentDate || approveFutureDates) && date <= toDate)
            {
                AnsattDatoCargo dayCargo = registrationService.HentAnsattDato(positionId, date, tr);
                bool dayIsEarlierThanCurrentDate = date < CurrentDate;
                // Allocating a past day under a setup without FriFordeling requires an existing
                // day row with BerKode 1, unless the caller allows uncalculated days. Today itself
                // is exempt because the test is strictly earlier than CurrentDate.
                if (dayIsEarlierThanCurrentDate && allocated && !useAlternativeCalculationMethod &&
                    !dayCanBeUncalculated && (dayCargo == null || dayCargo.BerKode != 1))
                {
                    if (transaction == null)
                    {
                        tr.Abort();
                    }
                    throw new DayNotCalculatedException("ansatt= " + positionId + " dato= " + date.ToLongDateString());
                }
                // A missing day row is created with the new status. An existing row only has its
                // allocation flag changed through ProsjektSqlDB.
                if (dayCargo == null)
                {
                    dayCargo = new AnsattDatoCargo
                    {
                        AnsattNr = positionId,
                        Dato = date,
                        FordeltFerdig = allocated
                    };
                    registrationService.LagreAnsattDato(dayCargo, tr);
                }
                else
                {
                    projectSqlDb.RedigerAnsattDato(positionId, date, allocated, tr);
                }
                // This check uses the row read before the update. The exception reaches the catch,
                // which aborts a transaction this method owns; with a caller's transaction, the
                // caller decides what happens to the write above.
                if (dayCargo.ProdOverfort)
                {
                    throw new WinTidApplicationException(Calmeria.Resources.WinTid.WinTid_Generell_CantChangeTransferredAllocation)
                    {
                        ResourceName = "WinTid_Generell_CantChangeTransferredAllocation"
                    };
                }
                // Future days are never approved here, even when approveFutureDates allows them to
                // be written.
                bool dateIsFuture = date > CurrentDate;
                if (handleApproving && !dateIsFuture && CanApproveDay(dayCargo, allocated, dayCanBeUncalculated))
                {
                    // Only the first and last approvable days are recorded. The interval passed on
                    // therefore runs from one to the other and also covers any days between them
                    // that failed CanApproveDay.
                    if (!datesToBeApprovedFirstDate.HasValue)
                    {
                        datesToBeApprovedFirstDate = date;
                    }
                    datesToBeApprovedLastDate = date;
                }
                date = date.AddDays(1.0);
            }
            // Both values are set together, so approval runs only if at least one day qualified.
            if (datesToBeApprovedFirstDate.HasValue && datesToBeApprovedLastDate.HasValue)
            {
                ApprovePositionForInterval(positionId,
                    allocated,
                    userName,
                    datesToBeApprovedFirstDate,
                    datesToBeApprovedLastDate, tr,
                    itemIsApproved,
                    approvalService, dayCanBeUncalculated);
            }
            // Days remain here only when the first loop stopped at today. Each remaining future
            // day is saved as a new row with the status, with no calculation check and no
            // approval. For an interval ending three days after today, those three days are
            // written here.
            while (date <= toDate)
            {
                AnsattDatoCargo dateCargo = new AnsattDatoCargo
                {
                    AnsattNr = positionId,
                    Dato = date,
                    FordeltFerdig = allocated
                };
                registrationService.LagreAnsattDato(dateCargo, tr);
                date = date.AddDays(1.0);
                continue;
            }
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// When allocating, a day qualifies if uncalculated days are allowed or its BerKode is 1, the
    /// same test the allocation loop applies before throwing DayNotCalculatedException. When
    /// de-allocating, a day qualifies only if its Godkjent value is non-zero, so there is an
    /// approval to remove.
    /// </summary>
    private static bool CanApproveDay(AnsattDatoCargo dateCargo, bool isAllocating, bool dayCanBeUncalculated)
    {
        if (isAllocating && (dayCanBeUncalculated || dateCargo.BerKode == 1) ||
            !isAllocating && dateCargo.Godkjent != 0)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Sends the interval to ApprovalService for this one position and turns a failure into an
    /// exception. The nullable dates are cast directly, so callers must pass both values.
    /// </summary>
    private static void ApprovePositionForInterval(long positionId, bool isAllocating, string userName, DateTime? fromDate,
        DateTime? toDate, ITransactionHelper t,
        bool isManagerApproving, Calmeria.Service.Approval.ApprovalService approvalService, bool dayCanBeUncalculated)
    {
        // The user name "external_project" switches off validation of an external user in the
        // approval options.
        bool skipValidation = userName == "external_project";
        ApprovalLevelEnum approvalLevel = isManagerApproving ? ApprovalLevelEnum.Manager : ApprovalLevelEnum.Employee;
        Cargo.Approval.ApprovalOptions options = new ApprovalOptions
        {
            DayCanBeUncalculated = dayCanBeUncalculated,
            SkipExternalUserValidation = skipValidation,
            SkipResultsWhereApprovalDoesntChange = true
        };
        // Allocating sets approval and de-allocating removes it at the chosen level.
        bool approved = isAllocating;
        // Called with one position, so the first entry of the returned map is that position's
        // result.
        PositionApprovalResults approvalResults = approvalService.SetApprovalInIntervalForPositionsInList(
            new List<long>
            {
                positionId
            }, new SupportLibrary.SupportLib.DateTimeInterval((DateTime)fromDate, (DateTime)toDate, false), approved, approvalLevel, userName, options, t).Values.FirstOrDefault();
        // A complete failure rethrows the exception stored on the result. Otherwise, the exception
        // of the first failed day is thrown, so a partial failure also stops the caller.
        if (approvalResults.FailedCompletely)
        {
            throw approvalResults.Exception!;
        }
        if (approvalResults.HasFailingResults)
        {
            throw approvalResults.Results!.First((Cargo.Approval.PositionDayApprovalResult x) => x.Failed).Exception!;
        }
    }

    /// <summary>
    /// Single-position form: wraps the id in a list, opens its own transaction and returns the only
    /// list produced, or null if none.
    /// </summary>
    public DatoOgDoubleListe ListHoursToAllocateBy(long positionId, SupportLibrary.SupportLib.DateTimeInterval dates, int categoryId) => (from x in this.ListHoursToAllocateBy(new List<long>
    {
        positionId
    }, dates, categoryId, transaction: null)
                                                                                                                          select x).FirstOrDefault<DatoOgDoubleListe>();

    /// <summary>
    /// Builds one date-to-hours list per position. An interval ending today or earlier uses stored
    /// results in the category. An interval starting after today uses schedule hours. An interval
    /// spanning today splits it: with today being day 10 and an interval from day 5 to day 15,
    /// results cover days 5 to 10 and schedule hours cover days 11 to 15.
    /// </summary>
    internal List<DatoOgDoubleListe> ListHoursToAllocateBy(List<long> positionsIdList, SupportLibrary.SupportLib.DateTimeInterval dates, int categoryId, ITransactionHelper transaction) => DataHelper.TransactionWrapper<List<DatoOgDoubleListe>>(transaction, delegate (ITransactionHelper t)
    {
        DatoOgDoubleListe hours;
        List<DatoOgDoubleListe> lists = new List<DatoOgDoubleListe>();
        foreach (long positionId in positionsIdList)
        {
            if (dates.End <= this.CurrentDate)
            {
                hours = this.ListResultsForAllocation(positionId, dates.Start, dates.End, categoryId, t);
            }
            else if (dates.Start > this.CurrentDate)
            {
                // A category that does not count normal time has no schedule basis, so every
                // future day gets 0.
                hours = (!this.IsCategoryInHoursToAllocateBy(categoryId, t) ? this.CreateListWithZero(dates) : this.ListSchemeHoursForAllocation(positionId, dates, t));
            }
            else
            {
                DatoOgDoubleListe originalHours = this.ListResultsForAllocation(positionId, dates.Start, this.CurrentDate, categoryId, t);
                // The future part starts the day after today, so today is counted only once, on
                // the results side.
                DatoOgDoubleListe scheduleHours = (!this.IsCategoryInHoursToAllocateBy(categoryId, t) ? this.CreateListWithZero(new SupportLibrary.SupportLib.DateTimeInterval(this.CurrentDate.AddDays(1.0), dates.End, false)) : this.ListSchemeHoursForAllocation(positionId, new SupportLibrary.SupportLib.DateTimeInterval(this.CurrentDate.AddDays(1.0), dates.End, false), t));
                // Results come first, followed by schedule days, so the combined list stays in
                // date order.
                hours = new DatoOgDoubleListe(originalHours.Concat<KeyValuePair<DateTime, double>>(scheduleHours).ToArray<KeyValuePair<DateTime, double>>());
            }
            lists.Add(hours);
        }
        return lists;
    });

    /// <summary>
    /// Tells whether schedule hours apply to a category. Normal time always qualifies. The four sum
    /// categories qualify only if their member list from GrunndataService contains normal time. Any
    /// other category returns false, so future days get zero hours.
    /// </summary>
    private bool IsCategoryInHoursToAllocateBy(int categoryId, ITransactionHelper transaction)
    {
        GrunndataService grunndataService = new GrunndataService();
        switch (categoryId)
        {
            case CategorySumHours:
                return grunndataService.ListSumKategorier(CategorySumHours, transaction).ContainsKey(Normaltid);
            case CategorySumOvertime:
                return grunndataService.ListSumKategorier(CategorySumOvertime, transaction).ContainsKey(Normaltid);
            case CategorySumOvertimeActual:
                return grunndataService.ListSumKategorier(CategorySumOvertimeActual, transaction).ContainsKey(Normaltid);
            case CategorySumHoursActual:
                return grunndataService.ListSumKategorier(CategorySumHoursActual, transaction).ContainsKey(Normaltid);
            case Normaltid:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Adds one zero entry per day from Start to End inclusive, so an interval of five days gives
    /// five entries. If Start is after End, the list is empty.
    /// </summary>
    public DatoOgDoubleListe CreateListWithZero(SupportLibrary.SupportLib.DateTimeInterval dates)
    {
        DateTime currDate = dates.Start;
        DatoOgDoubleListe schedules = new DatoOgDoubleListe();
        while (currDate <= dates.End)
        {
            schedules.Add(currDate, 0.0);
            currDate = currDate.AddDays(1.0);
            continue;
        }
        return schedules;
    }

    public ProjectInfoCargoList ListProjects(long ansattNr) => this.ListProjects(ansattNr, transaction: null);

    /// <summary>
    /// Loads the employee's preselected projects and sets the display order of the default project
    /// to 1 before returning them.
    /// </summary>
    internal ProjectInfoCargoList ListProjects(long ansattNr, ITransactionHelper transaction)
    {
        ProjectInfoCargoList projects;
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            projects = new ProsjektSqlDB().ListProjects(ansattNr, tr);
            foreach (ProjectInfoCargo project in projects.Values)
            {
                EnsureCorrectDisplayOrder(project);
            }
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
        return projects;
    }

    /// <summary>
    /// When plugins are enabled, the plugin validates the job before the project is added. Any
    /// exception it throws reaches the caller before a transaction is opened, so nothing is
    /// written.
    /// </summary>
    public void CreateProject(long ansattNr, long jobbNr) {
        if (PluginManager.PluginsEnabled())
        {
            try
            {
                var pluginService = PluginManager.ResolvePlugin<IProjectServicePlugin>();
                pluginService.ValidateBeforeAddingJobToProjectAllocation(ansattNr, jobbNr);
            }
            catch (Exception)
            {
                throw;
            }
        }

        // Creation without an outer transaction happens only after validation passes.
        this.CreateProject(ansattNr, jobbNr, transaction: null);
    }

    /// <summary>
    /// Internal overload with no plugin validation. CopyPreselectedProjectsToNewPosition uses it
    /// directly.
    /// </summary>
    internal void CreateProject(long ansattNr, long jobbNr, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            new ProsjektSqlDB().CreateProject(ansattNr, jobbNr, tr);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Public entry point with no outer transaction. Leaving out displayOrder keeps the other
    /// projects' orders unchanged.
    /// </summary>
    public void UpdateProject(long ansattNr, long jobbNr, bool defaultProject, int? displayOrder = null) => this.UpdateProject(ansattNr, jobbNr, defaultProject, displayOrder, transaction: null);

    /// <summary>
    /// Saves a project's default flag and display order. When an order is given, projects already
    /// at or after that slot are moved down first so the slot becomes free.
    /// </summary>
    internal void UpdateProject(long ansattNr, long jobbNr, bool defaultProject, int? displayOrder,
        ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {

        // Making a project the default clears every other default for the employee and puts this
        // project at order 1, overriding any order passed in.
        if (defaultProject)
        {
            ClearDefaultProjects(ansattNr, tr);
            displayOrder = 1;
        }
        else if (displayOrder.HasValue && displayOrder.Value <= 0)
        {
            // An order of zero or less means "no order" and skips the reordering below.
            displayOrder = null;
        }

        if (displayOrder.HasValue)
        {
            // The project being saved is excluded by its job number, so it never moves itself.
            ProjectInfoCargoList projects = ListProjects(ansattNr, tr);
            int currDisplayOrder = displayOrder.Value;

            // Projects are sorted so the shift runs up from the target slot. The list is fixed
            // before the loop, so the values in it are those read before any shift.
            foreach (var project in projects.Where(x => x.Value.DisplayOrder >= displayOrder && x.Key != jobbNr)
                         .OrderBy(x => x.Value.DisplayOrder).ToList())
            {
                // The shift stops at the first gap. With a target of 2 and other projects at 2, 3
                // and 5, the project at 2 moves to 3 and the one at 3 moves to 4. The loop then
                // stops at 5 because 5 is greater than 4.
                if (project.Value.DisplayOrder > currDisplayOrder)
                {
                    break;
                }
                if (project.Value.DisplayOrder <= currDisplayOrder)
                {
                    // Each moved project is saved through this same method and the same
                    // transaction, keeping its own default flag.
                    UpdateProject(ansattNr, project.Key, project.Value.IsDefault, ++currDisplayOrder, tr);
                }
            }
        }
            // The row is written after the others have moved, so the target slot is free when it
            // is taken.
            new ProsjektSqlDB().UpdateProject(ansattNr, jobbNr, defaultProject, displayOrder, tr);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    public bool ProjectExists(long ansattNr, long projectId) => ProjectExists(ansattNr, projectId, transaction: null);

    /// <summary>
    /// Reports whether the employee already has the job among their projects;
    /// CopyPreselectedProjectsToNewPosition uses it to avoid adding the same project twice.
    /// </summary>
    internal bool ProjectExists(long ansattNr, long projectId, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            return new ProsjektSqlDB().ProjectExists(ansattNr, projectId, tr);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    public void ClearDefaultProjects(long ansattNr) => this.ClearDefaultProjects(ansattNr, transaction: null);

    /// <summary>
    /// Called by UpdateProject before a new default is set, with UpdateProject's transaction, so
    /// the clearing and the new default commit together.
    /// </summary>
    internal void ClearDefaultProjects(long ansattNr, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            new ProsjektSqlDB().ClearDefaultProjects(ansattNr, tr);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    public ProjectInfoCargo GetProject(long ansattNr, long jobbNr) => GetProject(ansattNr, jobbNr, transaction: null);

    /// <summary>
    /// Same display-order rule as ListProjects: a default project is returned at order 1.
    /// </summary>
    internal ProjectInfoCargo GetProject(long ansattNr, long jobbNr, ITransactionHelper transaction)
    {
        ProjectInfoCargo project;
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            project = new ProsjektSqlDB().GetProject(ansattNr, jobbNr, tr);
            EnsureCorrectDisplayOrder(project);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
        return project;
    }

    public void DeleteProject(long ansattNr, long jobbNr) => this.DeleteProject(ansattNr, jobbNr, transaction: null);

    /// <summary>
    /// Removes one job from the employee's project list through ProsjektSqlDB.
    /// </summary>
    internal void DeleteProject(long ansattNr, long jobbNr, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            new ProsjektSqlDB().DeleteProject(ansattNr, jobbNr, tr);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Public entry point with no outer transaction. By default it exports the hours and keeps
    /// existing results for the dates being saved.
    /// </summary>
    public void SaveActivityAllocationsForPeriod(long positionId, DagligResultatTabellListe results, DateTime startDate, DateTime endDate,
        bool exportAllocatedHours = true, bool deleteOldResultsOnInsert = false,
        AnsattDatoListe employeeDatesList = null) => SaveActivityAllocationsForPeriod(positionId, results, startDate,
            endDate, transaction: null, exportAllocatedHours, deleteOldResultsOnInsert, employeeDatesList);

    /// <summary>
    /// Drops results that fall on days already approved or transferred, then stores the rest with
    /// LagreProsjektfordeling in the same transaction.
    /// </summary>
    internal void SaveActivityAllocationsForPeriod(long positionId, DagligResultatTabellListe results, DateTime startDate, DateTime endDate,
        ITransactionHelper transaction, bool exportAllocatedHours = true,
        bool deleteOldResultsOnInsert = false, AnsattDatoListe employeeDatesList = null)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            // Callers that have already loaded the day rows can pass them in and skip this query.
            if (employeeDatesList == null)
            {
                employeeDatesList = _registreringService.ListAnsattDato(positionId, startDate, endDate, tr);
            }
            DagligResultatTabellListe filteredResults = GetUnapprovedAndUntransferredResultsFromProjectAllocationList(results, employeeDatesList);
            LagreProsjektfordeling(positionId, filteredResults, exportAllocatedHours, deleteOldResultsOnInsert, tr);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Public entry point with no outer transaction.
    /// </summary>
    public void SetProjectWeekOkStatusForEmployee(long positionId, long jobNr, DateTime startDate, DateTime endDate, string managerId, bool isOk) => SetProjectWeekOkStatusForEmployee(positionId, jobNr, startDate, endDate, managerId, isOk, transaction: null);

    /// <summary>
    /// Marks or unmarks one job for the position across the date range. Marking stores the current
    /// time and the manager id. Unmarking stores a null time and an empty name.
    /// </summary>
    internal void SetProjectWeekOkStatusForEmployee(long positionId, long jobNr, DateTime startDate, DateTime endDate, string managerId, bool isOk, ITransactionHelper transaction)
    {
        DataHelper.TransactionWrapper(transaction, delegate (ITransactionHelper t)
        {
            DateTime? okDate = isOk ? TimeProvider.CurrentTime.Now() : null;

            string okBy = isOk ? managerId : "";
            _projectSqlDb.SetProjectWeekOkStatusForEmployee(positionId, jobNr, startDate, endDate, okDate, okBy, isOk, t);
        });
    }

    public void SaveProjectAllocationsForPeriodIncludeAX(long positionId, List<ProjectAllocationCargo> axResults,
        DagligResultatTabellListe results, DateTime startDate, DateTime endDate, bool exportAllocatedHours = true,
        AnsattDatoListe employeeDatesList = null) => SaveProjectAllocationsForPeriodIncludeAX(positionId, axResults,
            results, startDate,
            endDate, transaction: null, exportAllocatedHours, employeeDatesList);

    /// <summary>
    /// The external allocations are saved first, then the activity allocations, in one transaction.
    /// If the second step fails, an owned transaction is aborted and neither step is committed.
    /// </summary>
    internal void SaveProjectAllocationsForPeriodIncludeAX(long positionId, List<ProjectAllocationCargo> axResults,
        DagligResultatTabellListe results, DateTime startDate, DateTime endDate, ITransactionHelper transaction,
        bool exportAllocatedHours = true, AnsattDatoListe employeeDatesList = null)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            ExternalProjectsIntegrationService axService = new ExternalProjectsIntegrationService();
            axService.SaveProjectAllocationsForPeriod(axResults, positionId, startDate, endDate, tr);
            // The true argument deletes old results for each date before the new ones are written.
            SaveActivityAllocationsForPeriod(positionId, results, startDate, endDate, tr, exportAllocatedHours,
                true, employeeDatesList);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Sorts by key and keeps a result only if no day row for its date has Godkjent above 0 or
    /// ProdOverfort set. Dates without a day row are kept.
    /// </summary>
    private DagligResultatTabellListe GetUnapprovedAndUntransferredResultsFromProjectAllocationList(DagligResultatTabellListe allocations, AnsattDatoListe employeeDates) => allocations.OrderBy((KeyValuePair<int, DagligResultatTabellCargo> x) => x.Key).Select((KeyValuePair<int, DagligResultatTabellCargo> x) => x.Value).Where((DagligResultatTabellCargo x) => !employeeDates.Values.Any((AnsattDatoCargo y) => y.Dato == x.Dato && (y.Godkjent > 0 || y.ProdOverfort))).ToDagligResultatTabellListe();

    /// <summary>
    /// Validates the fields of every job that has hours, optionally clears old data for each date,
    /// finds which results must not be stored, exports, removes those results from the passed list
    /// and saves the rest. The passed resultater list is changed in place.
    /// </summary>
    public void LagreProsjektfordeling(long ansattNr, DagligResultatTabellListe resultater, bool exportAllocatedHours, bool deleteOldResultsOnInsert,
        ITransactionHelper transaction)
    {
        JobbResultatService service = new JobbResultatService();
        RegistreringService registreringService = new RegistreringService();
        ResultatKorreksjonsService resultService = new ResultatKorreksjonsService();
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        ArrayList deletedDates = new ArrayList();
        List<int> resultsToDeleteFromAllocation = new List<int>();
        try
        {
            // Runs before anything is deleted or saved, so an inactive field on a date with hours
            // stops the whole save.
            ValidatePfeltAktivtOnEveryProsjektDatoThatHasHoursAllocated(resultater, tr);

            foreach (KeyValuePair<int, DagligResultatTabellCargo> result in resultater)
            {
                var currentResult = result.Value;
                // A result without a category is stored under CategorySumHours (98), and this
                // change is made on the caller's object.
                if (currentResult.KategoriNr == int.MinValue)
                {
                    currentResult.KategoriNr = CategorySumHours;
                }
                // Old results and day-job rows are deleted once per date. Repeat dates in the list
                // are skipped by checking deletedDates.
                if (!deletedDates.Contains(currentResult.Dato) & deleteOldResultsOnInsert)
                {
                    deletedDates.Add(currentResult.Dato);
                    service.SlettResultater(ansattNr, currentResult.Dato, tr);
                    registreringService.SlettAnsattDatoJobbJobber(ansattNr, currentResult.Dato, tr);
                }
                // A missing stored result leaves the status at NotApproved, and
                // DataNotFoundException is swallowed for that case.
                ApprovalStatusEnum resultStatus = ApprovalStatusEnum.NotApproved;
                try
                {
                    DagligResultatTabellCargo storedResult = new ResultatKorreksjonsService().HentDagligResultat(currentResult.AnsattNr, currentResult.Dato, currentResult.JobbNr, currentResult.KategoriNr, tr);
                    if (storedResult != null)
                    {
                        resultStatus = storedResult.ApprovalLevel;
                    }
                }
                catch (DataNotFoundException)
                {
                }
                // Values within 0.00001 of zero count as zero, so a value of 0.000004 is dropped.
                // Results whose stored entry is already above NotApproved are dropped too, so
                // saving never overwrites an approved value.
                if (Math.Abs(currentResult.DagligResultatResultat - 0.0) < 0.00001 || resultStatus > ApprovalStatusEnum.NotApproved)
                {
                    resultsToDeleteFromAllocation.Add(result.Key);
                }
            }
            // The export receives the list before the dropped results are removed.
            // ExportAllocatedHours skips zero hours itself, but results already approved are still
            // included in the export.
            if (exportAllocatedHours)
            {
                ExportAllocatedHours(ansattNr, resultater, tr);
            }
            // Keys are removed only after the loop because removing from resultater while
            // iterating over it would fail.
            foreach (int key in resultsToDeleteFromAllocation)
            {
                resultater.Remove(key);
            }

            resultService.LagreDagligResultater(resultater, tr);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Groups the dates that carry positive hours by job number, so zero or negative hours never
    /// trigger the check, and passes them on for validation.
    /// </summary>
    private void ValidatePfeltAktivtOnEveryProsjektDatoThatHasHoursAllocated(DagligResultatTabellListe resultater, ITransactionHelper transaction)
    {
        Dictionary<long, List<DateTime>> prosjektDatoListe = new Dictionary<long, List<DateTime>>();
        foreach (DagligResultatTabellCargo result in (from x in resultater.Values
                                                      where x.DagligResultatResultat > 0.0
                                                      select x))
        {
            if (!prosjektDatoListe.ContainsKey(result.JobbNr))
            {
                prosjektDatoListe.Add(result.JobbNr, new List<DateTime>());
            }
            prosjektDatoListe[result.JobbNr].Add(result.Dato);
        }
        DoValidationOfAllPfelt(prosjektDatoListe, transaction);
    }

    /// <summary>
    /// Loads the jobs, collects every non-empty Pfelt1–Pfelt5 number they use tagged with its type,
    /// fetches those field records in one call and checks them against the dates.
    /// </summary>
    private static void DoValidationOfAllPfelt(Dictionary<long, List<DateTime>> prosjektDatoListe, ITransactionHelper transaction)
    {
        IEnumerable<long> projectIds = prosjektDatoListe.Select((KeyValuePair<long, List<DateTime>> x) => x.Key);
        Calmeria.Service.Jobb.JobbService jobService = new Calmeria.Service.Jobb.JobbService();
        List<JobbCargo> projects = jobService.ListJobsByJobNrs(projectIds, transaction);
        
        // One query per field slot. Each keeps the slot type so the same number in two slots stays
        // two separate fields.
        IEnumerable<PfeltCargo> pfelt1List = from y in projects.Where((JobbCargo x) => !string.IsNullOrEmpty(x.Pfelt1Nr))
                                       select new PfeltCargo
                                       {
                                           Type = PfeltTypeEnum.pfelt1,
                                           Nr = y.Pfelt1Nr
                                       };
        IEnumerable<PfeltCargo> pfelt2List = from y in projects.Where((JobbCargo x) => !string.IsNullOrEmpty(x.Pfelt2Nr))
                                        select new PfeltCargo
                                        {
                                            Type = PfeltTypeEnum.pfelt2,
                                            Nr = y.Pfelt2Nr
                                        };
        IEnumerable<PfeltCargo> pfelt3List = from y in projects.Where((JobbCargo x) => !string.IsNullOrEmpty(x.Pfelt3Nr))
                                        select new PfeltCargo
                                        {
                                            Type = PfeltTypeEnum.pfelt3,
                                            Nr = y.Pfelt3Nr
                                        };
        IEnumerable<PfeltCargo> pfelt4List = from y in projects.Where((JobbCargo x) => !string.IsNullOrEmpty(x.Pfelt4Nr))
                                        select new PfeltCargo
                                        {
                                            Type = PfeltTypeEnum.pfelt4,
                                            Nr = y.Pfelt4Nr
                                        };
        IEnumerable<PfeltCargo> pfelt5List = from y in projects.Where((JobbCargo x) => !string.IsNullOrEmpty(x.Pfelt5Nr))
                                        select new PfeltCargo
                                        {
                                            Type = PfeltTypeEnum.pfelt5,
                                            Nr = y.Pfelt5Nr
                                        };

        // The five queries are joined with Union before a single fetch.
        IEnumerable<PfeltCargo> pfeltListe = jobService.HentPfeltListe(pfelt1List.Union(pfelt2List).Union(pfelt3List).Union(pfelt4List).Union(pfelt5List), transaction);
        // Keyed by job number for the lookup in the next method.
        Dictionary<long, JobbCargo> jobbListe = projects.ToDictionary((JobbCargo x) => x.Nr, (JobbCargo x) => x);
        
        ThrowPfeltInactivatedOnProjectExceptionIfanyPfeltAreInactive(prosjektDatoListe, jobbListe, pfeltListe);
    }

    /// <summary>
    /// Checks every date of every job against the fields that job uses and collects each job and
    /// date where any of those fields is inactive. It throws one exception listing all of them, so
    /// the caller sees every problem at once instead of only the first.
    /// </summary>
    private static void ThrowPfeltInactivatedOnProjectExceptionIfanyPfeltAreInactive(Dictionary<long, List<DateTime>> prosjektDatoListe, Dictionary<long, JobbCargo> jobbListe, IEnumerable<PfeltCargo> pfeltListe)
    {
        Dictionary<long, List<DateTime>> inactiveDatesByJobNr = new Dictionary<long, List<DateTime>>();
        List<PfeltCargo> pfelts = pfeltListe.ToList();
        foreach (KeyValuePair<long, List<DateTime>> projectDates in prosjektDatoListe)
        {
            JobbCargo jobCargo = jobbListe[projectDates.Key];

            foreach (DateTime dato in projectDates.Value)
            {
                // HasPfelt picks the fields that belong to this job out of the shared list; a date
                // fails if any one of them is inactive on it.
                if (pfelts.Where((PfeltCargo x) => jobCargo.HasPfelt(x)).Any((PfeltCargo x) => !x.AktivtPaaDato(dato)))
                {
                    if (!inactiveDatesByJobNr.ContainsKey(jobCargo.Nr))
                    {
                        inactiveDatesByJobNr.Add(jobCargo.Nr, new List<DateTime>());
                    }
                    inactiveDatesByJobNr[jobCargo.Nr].Add(dato);
                }
            }
        }
        if (inactiveDatesByJobNr.Count > 0)
        {
            throw new PFeltInactivatedOnProjectException(inactiveDatesByJobNr.Select((KeyValuePair<long, List<DateTime>> x) => new ValueTuple<long, DateTime[]>(x.Key, x.Value.ToArray())).ToList());
        }
    }

    /// <summary>
    /// Writes export records for the saved hours only when the position has a project setup with
    /// AutomaticAllocExportOnSave. It writes one export batch per date that has a day row, with a
    /// day-status record and one record per non-zero result.
    /// </summary>
    private static void ExportAllocatedHours(long positionId, DagligResultatTabellListe results, ITransactionHelper t)
    {
        OppsettService oppsettService = new OppsettService();
        EmployeePositionCargo employeePosition = new EmployeeService().GetEmployeePositionCargo(positionId, t);
        // A position without a project setup (int.MinValue) has no automatic export to look up.
        if (employeePosition.ProjectSetupId == int.MinValue)
        {
            return;
        }
        ProsjektOppsettCargo projectSetup = (ProsjektOppsettCargo)oppsettService.HentOppsett(oppsettCargoTypeEnum.Prosjekt, employeePosition.ProjectSetupId, t);
        if (!projectSetup.AutomaticAllocExportOnSave)
        {
            return;
        }
        RegistreringService registreringService = new RegistreringService();
        Calmeria.Service.Jobb.JobbService jobbService = new Calmeria.Service.Jobb.JobbService();
        ExportInfoService exportInfoService = new ExportInfoService();
        ProjectAllocationExportService projectAllocationExportService = new ProjectAllocationExportService();
        ProjectAllocationDayExportService projectAllocationExportDayService = new ProjectAllocationDayExportService();
        // Every batch in this call shares the same save time; the GUID below is what tells them
        // apart.
        DateTime saveDateTime = DateTime.Now;
        try
        {
            foreach (IGrouping<DateTime, DagligResultatTabellCargo> dateGroup in from x in results.Values
                                                                            group x by x.Dato)
            {
                DateTime date = dateGroup.Key;
                AnsattDatoCargo ansattDatoCargo = registreringService.HentAnsattDato(positionId, date.Date, t);
                // A date without a day row has no status to export and is skipped entirely.
                if (ansattDatoCargo == null)
                {
                    continue;
                }
                Guid uniqueId = Guid.NewGuid();
                // A separate export info row, with its own new GUID, is created for each date, and
                // the day and hour records for that date point to its id.
                long expInfoId = exportInfoService.SaveExportInfo(0, saveDateTime, 0, uniqueId, t);
                ProjectAllocationDayExportCargo dayCargo = new ProjectAllocationDayExportCargo
                {
                    PositionId = positionId,
                    ExpInfoId = expInfoId,
                    DayStatus = ansattDatoCargo.Godkjent,
                    ProjectAllocationDate = date.Date
                };
                // The day status is taken from the day row's Godkjent value at export time.
                projectAllocationExportDayService.SaveProjectAllocationDayExportData(dayCargo, t);
                // Results with exactly 0.0 hours are not exported; each remaining result loads its
                // job for the name and the five field numbers.
                foreach (DagligResultatTabellCargo res in from x in dateGroup
                                                          where x.DagligResultatResultat != 0.0
                                                          select x)
                {
                    JobbCargo job = jobbService.HentJobb(res.JobbNr, t);
                    ProjectAllocationExportCargo allocation = new ProjectAllocationExportCargo
                    {
                        PositionId = positionId,
                        Date = res.Dato,
                        JobId = job.Nr,
                        JobName = job.Navn,
                        TimeCategory = res.KategoriNr,
                        Pfield1Id = job.Pfelt1Nr,
                        Pfield2Id = job.Pfelt2Nr,
                        Pfield3Id = job.Pfelt3Nr,
                        Pfield4Id = job.Pfelt4Nr,
                        Pfield5Id = job.Pfelt5Nr,
                        AllocatedHours = res.DagligResultatResultat,
                        ExpInfoId = expInfoId,
                        Description = res.FakturaTekst
                    };
                    projectAllocationExportService.SaveAllocatedHoursExportData(allocation, t);
                }
            }
        }
        catch (Exception e)
        {
            // Any failure is rethrown as a plain Exception whose message contains the original
            // exception's text.
            throw new Exception("Exception occurred while exportinf project allocation data: " + e);
        }
    }

    /// <summary>
    /// Public entry point with no outer transaction.
    /// </summary>
    public ProsjektfordelingstatistikkCargo GetAllocationStatistics(long ansattNr, SupportLibrary.SupportLib.DateTimeInterval dates) => GetAllocationStatistics(ansattNr, dates, transaction: null);

    /// <summary>
    /// Sums allocated hours per job and in total, together with the hours to allocate by under
    /// CategorySumHours. It covers every position of the employee that owns positionId and overlaps
    /// the interval, not only the given one.
    /// </summary>
    internal ProsjektfordelingstatistikkCargo GetAllocationStatistics(long positionId, SupportLibrary.SupportLib.DateTimeInterval dates, ITransactionHelper transaction)
    {
        DagligResultatTabellListe drtListe = new DagligResultatTabellListe();
        List<DatoOgDoubleListe> dodListe = new List<DatoOgDoubleListe>();
        Calmeria.Service.Ansatt.EmployeeService employeeService = new Calmeria.Service.Ansatt.EmployeeService();
        ProsjektfordelingstatistikkCargo def = DataHelper.TransactionWrapper<ProsjektfordelingstatistikkCargo>(transaction, delegate (ITransactionHelper t)
        {
            ProsjektfordelingstatistikkCargo cargo = new ProsjektfordelingstatistikkCargo();
            // Looks up the employee through the given position and lists all their positions
            // within the date range.
            List<long> positionIds = employeeService.GetEmployeeByPositionId(positionId, t).ListAllPositionsInDateRange(dates.Start, dates.End).Select((EmployeePositionCargo x) => x.PositionId).ToList();
            // With no position in range, an empty statistics object is returned.
            if (positionIds.Count > 0)
            {
                dodListe = ListHoursToAllocateBy(positionIds, dates, CategorySumHours, t);
                drtListe = _jobResultsService.ListProjectResults(positionIds, dates.Start, dates.End, true, t);
                cargo = SumAllocationStatisticsValues(drtListe, dodListe);
            }
            return cargo;
        });
        return def;
    }

    /// <summary>
    /// Removes the employee's whole project list in one ProsjektSqlDB call.
    /// </summary>
    internal void DeleteAllProjectsForEmployee(long ansattNr, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            new ProsjektSqlDB().DeleteAllProjectsForEmployee(ansattNr, tr);
        }
        catch (Exception e)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Copies the old position's project results, with their day rows and day-job rows, to the new
    /// position. copyFromStart copies from the earliest date up to point; otherwise it copies from
    /// point to the latest date. The old position's data is left in place.
    /// </summary>
    internal void CopyProjectAllocationsToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool copyFromStart, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        ResultatKorreksjonsService resultService = new ResultatKorreksjonsService();
        RegistreringService regService = new RegistreringService();
        DateTime fromDate = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        DateTime toDate = SupportLibrary.SupportLib.PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
        if (copyFromStart)
        {
            toDate = point;
        }
        else
        {
            fromDate = point;
        }
        try
        {
            // Results are listed with the same true flag that GetAllocationStatistics passes to
            // ListProjectResults.
            DagligResultatTabellListe dailyResultsToUpdate = _jobResultsService.ListProjectResults(new List<long>
            {
                oldPositionId
            }, fromDate, toDate, true, tr);
            // Nothing to copy; the early return still passes through finally, which finalizes an
            // owned transaction.
            if (dailyResultsToUpdate.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<int, DagligResultatTabellCargo> dailyResultEntry in dailyResultsToUpdate)
            {
                DagligResultatTabellCargo currentResult = dailyResultEntry.Value;
                // Day rows are read for each result's date, so a date with several results copies
                // its day rows once per result.
                AnsattDatoListe ansattDatoListe = regService.ListAnsattDato(oldPositionId, currentResult.Dato, currentResult.Dato, tr);
                foreach (KeyValuePair<int, AnsattDatoCargo> ansattDatoEntry in ansattDatoListe)
                {
                    AnsattDatoCargo ansattDatoCargo = ansattDatoEntry.Value;
                    ansattDatoCargo.AnsattNr = newPositionId;
                    regService.LagreAnsattDato(ansattDatoCargo, tr);
                }
                // Day-job rows are read for the result's job and date and saved as new rows under
                // the new position.
                AnsattDatoJobbListe ansattDatoJobbListe = regService.ListAnsattDatoJobb(oldPositionId, currentResult.JobbNr, currentResult.Dato, currentResult.Dato, tr);
                foreach (KeyValuePair<int, AnsattDatoJobbCargo> ansattDatoJobbEntry in ansattDatoJobbListe)
                {
                    AnsattDatoJobbCargo ansattDatoJobbCargo = ansattDatoJobbEntry.Value;
                    ansattDatoJobbCargo.AnsattNr = newPositionId;
                    ansattDatoJobbCargo.IsNew = true;
                    regService.LagreAnsattDatoJobb(ansattDatoJobbCargo, tr);
                }
                // IsNew makes SaveDailyResult store a new row for the new position rather than
                // change the old one.
                currentResult.IsNew = true;
                currentResult.AnsattNr = newPositionId;
                resultService.SaveDailyResult(currentResult, tr);
            }
        }
        catch (Exception)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Adds each of the old position's projects that the new position lacks. Only the job link is
    /// copied; the default flag and display order are not passed to CreateProject, and plugin
    /// validation is not run.
    /// </summary>
    internal void CopyPreselectedProjectsToNewPosition(long oldPositionId, long newPositionId, ITransactionHelper transaction)
    {
        ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
        try
        {
            foreach (ProjectInfoCargo project in ListProjects(oldPositionId, tr).Values)
            {
                if (!ProjectExists(newPositionId, project.JobId, tr))
                {
                    CreateProject(newPositionId, project.JobId, tr);
                }
            }
        }
        catch (Exception)
        {
            if (transaction == null)
            {
                tr.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                tr.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Gives each date in the interval the work length of the calculation scheme mapped to it. The
    /// time is formatted as a short time string and converted to a number with ':' as the
    /// separator. A date with no scheme uses default(DateTime), so it gets the value for 00:00.
    /// </summary>
    internal DatoOgDoubleListe ListSchemeHoursForAllocation(long ansattNr, SupportLibrary.SupportLib.DateTimeInterval dates, ITransactionHelper transaction)
    {
        AnsattTilordningService ats = new AnsattTilordningService();
        return DataHelper.TransactionWrapper<DatoOgDoubleListe>(transaction, delegate (ITransactionHelper t)
        {
            DatoOgDoubleListe datoOgDoubleListe = new DatoOgDoubleListe();
            foreach (KeyValuePair<DateTime, BeregningsskjemaCargo> schemeByDate in ats.MapCalculationSchemesToDates(ansattNr, dates, t))
            {
                datoOgDoubleListe.Add(schemeByDate.Key, DataHelper.KonverterTidString2Double100Deler(DataHelper.ConvertToShortTimeString(schemeByDate.Value?.SkjemaArbLengde ?? default(DateTime)), ":"));
            }
            return datoOgDoubleListe;
        });
    }

    /// <summary>
    /// Single-position query of stored results in one category over the interval.
    /// ListHoursToAllocateBy uses it for days up to today.
    /// </summary>
    internal DatoOgDoubleListe ListResultsForAllocation(long ansattNr, DateTime fraDato, DateTime tilDato, int kategoriNr, ITransactionHelper transaction) => DataHelper.TransactionWrapper<DatoOgDoubleListe>(transaction, (ITransactionHelper t) => new ProsjektSqlDB().ListResultsForAllocation(new List<long>
    {
        ansattNr
    }, new SupportLibrary.SupportLib.DateTimeInterval(fraDato, tilDato, false), kategoriNr, t));

    /// <summary>
    /// Steps back one day at a time until a Monday is reached, keeping any time of day. A Thursday
    /// goes back three days, and a Monday is returned unchanged.
    /// </summary>
    private DateTime WeekStart(DateTime dato)
    {
        DateTime start = dato;
        while (start.DayOfWeek != DayOfWeek.Monday)
        {
            start = start.AddDays(-1.0);
        }
        return start;
    }

    /// <summary>
    /// Only a default project is changed. Other projects keep the order stored in the database, so
    /// a stored order of 1 can appear twice.
    /// </summary>
    private void EnsureCorrectDisplayOrder(ProjectInfoCargo projectInfo)
    {
        if (projectInfo.IsDefault)
        {
            projectInfo.DisplayOrder = DisplayOrderForDefaultProject;
        }
    }

    /// <summary>
    /// Adds KorrigertResultat per job and in total, and separately adds every value in the schedule
    /// lists. Results of 3.0 and 2.0 for job 10 and 1.5 for job 20 give 5.0 and 1.5 per job and 6.5
    /// allocated in total.
    /// </summary>
    private ProsjektfordelingstatistikkCargo SumAllocationStatisticsValues(DagligResultatTabellListe dailyResults, List<DatoOgDoubleListe> hoursFromScheme)
    {
        LongIdOgDoubleListe jobbResultat = new LongIdOgDoubleListe();
        ArrayList jobbNrList = new ArrayList();
        ArrayList doubleList = new ArrayList();
        ProsjektfordelingstatistikkCargo prosjektstatistikkInfo = new ProsjektfordelingstatistikkCargo();
        double sumFordelteTimer = 0.0;
        foreach (KeyValuePair<int, DagligResultatTabellCargo> dailyResultEntry in dailyResults)
        {
            DagligResultatTabellCargo currentResult = dailyResultEntry.Value;
            // jobbNrList and doubleList run in parallel, so the job at index i owns the sum at
            // index i.
            if (!jobbNrList.Contains(currentResult.JobbNr))
            {
                jobbNrList.Add(currentResult.JobbNr);
                doubleList.Add(currentResult.KorrigertResultat);

            }
            else
            {
                doubleList[jobbNrList.IndexOf(currentResult.JobbNr)] = (double)doubleList[jobbNrList.IndexOf(currentResult.JobbNr)] + currentResult.KorrigertResultat;
            }
            sumFordelteTimer += currentResult.KorrigertResultat;
        }
        // The parallel lists are copied into the per-job map in first-seen order.
        for (int i = 0; i < jobbNrList.Count; i++)
        {
            jobbResultat.Add((long)jobbNrList[i], (double)doubleList[i]);
        }
        double sumHoursToAllocateBy = 0.0;
        // The basis is the sum over all positions' lists, including zero days and both past-result
        // and schedule parts.
        hoursFromScheme.ForEach(delegate (Cargo.DatoOgDoubleListe x)
        {
            sumHoursToAllocateBy += x.Sum((KeyValuePair<DateTime, double> data) => data.Value);
        });
        prosjektstatistikkInfo.SumFordelingsGrunnlag = sumHoursToAllocateBy;
        prosjektstatistikkInfo.SumFordelteTimer = sumFordelteTimer;
        prosjektstatistikkInfo.AntallTimerPrJobb = jobbResultat;
        return prosjektstatistikkInfo;
    }

    /// <summary>
    /// Instance fields created per service object and shared by its methods; the constructor-free
    /// setup means each ProsjektService builds its own helpers.
    /// </summary>
    private readonly RegistreringService _registreringService = new RegistreringService();
    private readonly AssignmentsService _assignmentsService = new AssignmentsService();
    private readonly JobbResultatService _jobResultsService = new JobbResultatService();
    private readonly ProsjektSqlDB _projectSqlDb = new ProsjektSqlDB();
}
