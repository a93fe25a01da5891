using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Sikkerhet = Calmeria.Cargo.Sikkerhet;
using Enhet = Calmeria.Cargo.Enhet;
using Staffing = Calmeria.Cargo.Staffing;
using AML = Calmeria.Cargo.AML;

namespace Calmeria.Cargo.DashboardWidgets.WidgetData.AmlWeekOverview;

/// <summary>
/// Represents the AML week overview for a single employee. 
/// Contains information about work hours, overtime, and any AML violations for the current period.
/// </summary>
public class EmployeeAmlWeekOverviewResult : IWidgetData
{
    /// <summary>
    /// The four Value properties below read straight from their AmlOverviewHours objects, so
    /// assigning null to any of those objects makes these getters throw.
    /// </summary>
    public int EmployeeId { get; set; }
    public long PositionId { get; set; }
    public string? Name { get; set; }
    public string? Department { get; set; }
    public string? Firm { get; set; }
    public int FirmId { get; set; }
    public int DepartmentId { get; set; }
    public double WorkHoursWeeklyValue => WorkHoursWeekly.Value;
    public double OvertimeWeeklyValue => OvertimeWeekly.Value;
    public double Overtime4WeekValue => Overtime4Weeks.Value;
    public double OvertimeYTDValue => OvertimeYTD.Value;

    /// <summary>
    /// System.Text.Json leaves this out of the output. It is true when there is at least one
    /// violation or any of the four hour values is above zero.
    /// </summary>
    [JsonIgnore]
    public bool HasViolationOrWorkHours => ViolationInfo.Count > 0 ||
        WorkHoursWeeklyValue > 0 ||
        OvertimeWeeklyValue > 0 ||
        Overtime4WeekValue > 0 ||
        OvertimeYTDValue > 0;

    /// <summary>
    /// AML status for the employee, given by the stored SP on the processed date.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// These default to zero hours so the Value getters and HasViolationOrWorkHours still work
    /// before PopulateWorkHoursAndViolations runs.
    /// </summary>
    public AmlOverviewHours WorkHoursWeekly { get; set; } = new(0, 0, AmlOverviewType.WorkHoursWeekly);

    public AmlOverviewHours OvertimeWeekly { get; set; } = new(0, 0, AmlOverviewType.OvertimeWeekly);

    public AmlOverviewHours Overtime4Weeks { get; set; } = new(0, 0, AmlOverviewType.Overtime4Weeks);
    public AmlOverviewHours OvertimeYTD { get; set; } = new(0, 0, AmlOverviewType.OvertimeYTD);



    /// <summary>
    /// List of AML violations with dates and error messages
    /// </summary>
    public List<EmployeeWeeklyViolationDisplay> ViolationInfo { get; set; } = [];

    /// <summary>
    /// Creates an AML week overview result from employee position, departments, firms, and AML work schedule data.
    /// </summary>
    /// <param name="position">Employee position/assignment data</param>
    /// <param name="departments">Department lookup dictionary</param>
    /// <param name="firms">Firm lookup dictionary</param>
    /// <param name="amlResult">AML work schedule results with accumulated sums</param>
    /// <returns>EmployeeAmlWeekOverviewResult populated with AML data</returns>
    /// <param name="amlSetups">Lookup of aml setups</param>
    public static EmployeeAmlWeekOverviewResult FromWsoAmlResultAndAssignment(
        Sikkerhet.EmployeeAssignmentCargoMini position,
        Dictionary<int, Enhet.DepartmentNameNrCargo> departments,
        Dictionary<int, Enhet.FirmNameNrCargo> firms,
        Staffing.WorkSchedule.WorkScheduleRowForAml amlResult,
        Dictionary<int, AML.AMLSetupCargo> amlSetups
        )
    {
        // The null-conditional only covers a null dictionary. A department or firm id missing from
        // a non-null dictionary makes the indexer throw KeyNotFoundException.
        var result = new EmployeeAmlWeekOverviewResult
        {
            Department = departments?[position.Department]?.NameWithId,
            DepartmentId = position.Department,
            Firm = firms?[position.Firm]?.NameWithId,
            FirmId = position.Firm,
            EmployeeId = position.EmployeeId,
            Name = position.FullName,
            PositionId = position.PositionId,
        };

        // Days without AmlInfo add nothing, so neither today's sums nor the violation list ever
        // sees them.
        var sums = amlResult.Days
            .Where(x => x.AmlInfo is not null)
            .Select(x => x.AmlInfo!.Sums)
            .ToList();

        // The match below compares dates exactly. If no day carries today's CalculatedDate,
        // todaysAmlSums is null and all current hours fall back to zero.
        var today = SupportLibrary.Helpers.TimeProvider.CurrentTime.Today();

        //use the sum for today as the current
        AML.AmlAccumulatedSumsCargo? todaysAmlSums = sums.Find(x => x.CalculatedDate == today);

        // This overwrites the zero defaults of all four hour properties and replaces
        // ViolationInfo.
        PopulateWorkHoursAndViolations(result, amlSetups, todaysAmlSums, sums);

        return result;
    }

    /// <summary>
    /// Populates work hours and violation data from AML calculation results.
    /// Separates current vs future calculations and maps AML setup IDs to appropriate hour types.
    /// </summary>
    /// <param name="employeeResult">The result object to populate with hours and violations</param>
    /// <param name="amlSetups">Lookup of aml setups</param>
    /// <param name="todaysAmlSums">Lookup of today's aml sums</param>
    static void PopulateWorkHoursAndViolations(
        EmployeeAmlWeekOverviewResult employeeResult,
        Dictionary<int, AML.AMLSetupCargo> amlSetups,
        AML.AmlAccumulatedSumsCargo? todaysAmlSums,
        List<AML.AmlAccumulatedSumsCargo> allSums
        )
    {
        // If today has no sums, all four counters are zero under the default setup. First throws
        // InvalidOperationException when no setup is marked DefaultSetup, even if amlSetups is not
        // empty.
        todaysAmlSums ??= new AML.AmlAccumulatedSumsCargo()
        {
            WorkhoursCurrentWeek = 0,
            OvertimeCurrentWeekStipulated = 0,
            Overtime4Weeks = 0,
            Overtime52Weeks = 0,
            SetupId = amlSetups.Values.First(x => x.DefaultSetup).SetupId
        };
        employeeResult.WorkHoursWeekly = AmlOverviewHours.GetHoursForTypeFromSetups(todaysAmlSums, amlSetups, AmlOverviewType.WorkHoursWeekly);
        employeeResult.OvertimeWeekly = AmlOverviewHours.GetHoursForTypeFromSetups(todaysAmlSums, amlSetups, AmlOverviewType.OvertimeWeekly);
        employeeResult.Overtime4Weeks = AmlOverviewHours.GetHoursForTypeFromSetups(todaysAmlSums, amlSetups, AmlOverviewType.Overtime4Weeks);
        employeeResult.OvertimeYTD = AmlOverviewHours.GetHoursForTypeFromSetups(todaysAmlSums, amlSetups, AmlOverviewType.OvertimeYTD);

        // Only future sums that carry a violation are listed, and each message becomes its own
        // row. A date with three messages therefore shows up three times.
        employeeResult.ViolationInfo = allSums
            //filter out current period sums
            .Where(x => x.IsFutureSum && x.IsViolationAny)
            .SelectMany(v => v.ViolationMessages
                .Select(msg => new EmployeeWeeklyViolationDisplay
                {
                    Date = v.CalculatedDate,
                    Error = msg
                })
            ).ToList();
    }
}
