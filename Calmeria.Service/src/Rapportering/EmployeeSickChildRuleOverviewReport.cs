/*
 * Builds a per-employee overview of how sick-child leave is counted and how much is allowed,
 * returned as one XML report document. FetchReport loads departments, firms, the standard absence
 * check and all non-deleted children once. For each selected employee it resolves the effective
 * rule in the order employee, then firm, then standard, and fills a row cargo; ApplyEntitlement
 * then sets allowed days or hours on that row. The rows are sorted as the selection asks and
 * rendered by BuildXml, which adds the calculated-mode columns only when at least one row uses the
 * calculated rule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering;
using Calmeria.Service;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// The selection arrives through ReportCargo, which FetchReport casts to
    /// EmployeeSickChildRuleOverviewReportSelectionCargo, so any other cargo type makes that cast
    /// throw InvalidCastException.
    /// </summary>
    [Serializable]
    public class EmployeeSickChildRuleOverviewReport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EmployeeSickChildRuleOverviewReport));
        /// <summary>
        /// The services are created in the constructor and used only inside FetchReport, always
        /// with the caller's transaction.
        /// </summary>
        private readonly Ansatt.EmployeeService _employeeService;
        private readonly Ansatt.EmployeeChildrenService _employeeChildrenService;
        private readonly FirmaService _firmaService;
        private readonly EnhetService _enhetService;
        private readonly FravaersSjekkService _absenceCheckService;

        public EmployeeSickChildRuleOverviewReport()
        {
            _rapportType = RapportTypeEnum.EmployeeSickChildRuleOverviewReport;
            _employeeService = new Ansatt.EmployeeService();
            _employeeChildrenService = new Ansatt.EmployeeChildrenService();
            _firmaService = new FirmaService();
            _enhetService = new EnhetService();
            _absenceCheckService = new FravaersSjekkService();
        }

        /// <summary>
        /// Entry point for the report framework; all work happens in FetchReport.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            return FetchReport(transaction);
        }

        private List<XmlDocumentSerializable> FetchReport(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var rapportCargo = (EmployeeSickChildRuleOverviewReportSelectionCargo)ReportCargo;
            // Child ages are differences of whole years against this value, not exact birthdays.
            var currentYear = TimeProvider.CurrentTime.Today().Year;
            // Keyed by department number so each row can turn its number into a name; two
            // departments with the same number would make ToDictionary throw.
            var departments = _enhetService.ListDepartment(transaction).ToDictionary(x => x.AvdelingNr, x => x);
            var firms = _firmaService.ListFirm(transaction);
            // Fallback source both for the rule type in ResolveRule and for maximum days or hours
            // in ApplyEntitlement.
            var standardAbsenceCheck = _absenceCheckService.HentFravaersSjekk(FravaerKonstanter.CONST_STANDARD_EGENMELDING, transaction);

            // Distinct keeps the later ToDictionary from meeting duplicate keys, and a null
            // EmployeeList gives an empty list instead of an exception.
            var selectedEmployeeIds = (rapportCargo.EmployeeList?.Values
                .Select(x => x.EmployeeId)
                .Distinct()
                .ToList()) ?? new List<int>();

            // One GetEmployee call per distinct id, keyed by the EmployeeId of the returned
            // record.
            var employees = selectedEmployeeIds
                .Select(id => _employeeService.GetEmployee(id, transaction, false)).ToDictionary(x => x.EmployeeId, x => x);

            // All children are fetched in one call, deleted ones dropped, and grouped per employee
            // so the loop needs no further queries.
            var childrenByEmployeeId = _employeeChildrenService.ListEmployeeChildrens(null, transaction)
                .Where(x => !x.IsDeleted)
                .GroupBy(x => x.EmployeeId)
                .ToDictionary(g => g.Key, g => g.ToList());

            var rows = new List<EmployeeSickChildRuleOverviewReportRowCargo>();

            // The loop walks the original selection, not the distinct ids, so an employee listed
            // twice produces two rows.
            if (rapportCargo.EmployeeList != null)
            foreach (var selected in rapportCargo.EmployeeList.Values)
            {
                // Skips any selected entry whose id has no loaded employee record.
                if (!employees.TryGetValue(selected.EmployeeId, out var employee))
                    continue;

                // A company missing from the firm list leaves firm null; ResolveRule then falls
                // back to the standard absence check.
                var firm = firms.ContainsKey(selected.Company) ? firms[selected.Company] : null;
                var resolvedRule = ResolveRule(employee.SickChildCountedInHours, firm, standardAbsenceCheck);
                // A calculated rule blanks the fixed days/hours flags and fills the calculated
                // fields instead.
                var calculatedRule = resolvedRule == SickChildCountedInHoursEnum.Calculated;
                var (eligibleChildrenCount, eligibleChronicallyIllChildrenCount) =
                    GetEligibleChildrenCounts(childrenByEmployeeId, employee.EmployeeId, currentYear);

                // UseRuleInFirm is true only when the employee's own setting is Unspecified and a
                // firm was found, false when it is Unspecified and no firm exists, and null
                // otherwise. CalculatedMode follows AdvancedWorkHours: 7.5 gives Hours and puts
                // the adjustment in AdjustmentHours, while null or 0 gives Days and
                // AdjustmentDays. An unknown department number is shown as the number itself.
                var row = new EmployeeSickChildRuleOverviewReportRowCargo
                {
                    ExternalEmployeeId = selected.ExternalEmployeeId,
                    EmployeeName = selected.LastNameFirstName,
                    Department = departments.TryGetValue(selected.Department, out var department) ? department.Navn : selected.Department.ToString(CultureInfo.InvariantCulture),
                    SickChildRuleType = SickChildRuleTypeText(resolvedRule),
                    UseRuleInFirm = calculatedRule
                        ? null
                        : (employee.SickChildCountedInHours == SickChildCountedInHoursEnum.Unspecified ? firm != null : null),
                    CountedInDays = calculatedRule ? null : resolvedRule == SickChildCountedInHoursEnum.CountedIndays,
                    CountedInHours = calculatedRule ? null : resolvedRule == SickChildCountedInHoursEnum.CountedInHours,
                    CalculatedBasedOnNumberOfChildren = calculatedRule ? true : null,
                    CalculatedMode = calculatedRule ? (employee.AdvancedWorkHours.GetValueOrDefault() > 0 ? WinTid.Hours : WinTid.Days) : null,
                    AverageHoursPerWorkDay = calculatedRule ? employee.AdvancedWorkHours : null,
                    AdvancedWorkHours = calculatedRule ? employee.AdvancedWorkHours : null,
                    AdjustmentDays = calculatedRule && (employee.AdvancedWorkHours.GetValueOrDefault() <= 0) ? employee.SickChildAdjustment : null,
                    AdjustmentHours = calculatedRule && (employee.AdvancedWorkHours.GetValueOrDefault() > 0) ? employee.SickChildAdjustment : null,
                    EligibleChildrenCount = eligibleChildrenCount,
                    EligibleChronicallyIllChildrenCount = eligibleChronicallyIllChildrenCount,
                    SoleProviderForChildren = employee.SoleCustody
                };

                // Must run after the row is built because it reads row.UseRuleInFirm to decide
                // whether firm or standard maximums apply.
                ApplyEntitlement(employee, resolvedRule, row, firm, standardAbsenceCheck);
                rows.Add(row);
            }

            rows = SortRows(rows, rapportCargo.Sortering);
            // Uses the same case-insensitive text test that BuildXml applies per row, so the
            // optional columns appear exactly when some row will show calculated values.
            var includeCalculatedColumns = rows.Any(r => string.Equals(r.SickChildRuleType, WinTid.Calculated, StringComparison.OrdinalIgnoreCase));

            // An instance interval with both ends at MinValue counts as unset, and the selection's
            // own interval is used instead.
            var period = DateTimeInterval;
            if (period.Start == DateTime.MinValue && period.End == DateTime.MinValue)
            {
                period = rapportCargo.DateTimeInterval;
            }

            var xml = BuildXml(rows, rapportCargo.Spraakkode, period, includeCalculatedColumns);

            Log.TraceExit(xml);
            // The report always consists of exactly one document.
            return new List<XmlDocumentSerializable> { xml };
        }

        /// <summary>
        /// Department sorting orders by the displayed department text and then by name; any sort
        /// value other than the two handled cases sorts by name. OrderBy is stable, so rows with
        /// equal keys keep their selection order.
        /// </summary>
        private static List<EmployeeSickChildRuleOverviewReportRowCargo> SortRows(List<EmployeeSickChildRuleOverviewReportRowCargo> rows, SorteringTypeEnum sort)
        {
            switch (sort)
            {
                case SorteringTypeEnum.Avdeling:
                    return rows.OrderBy(x => x.Department).ThenBy(x => x.EmployeeName).ToList();
                case SorteringTypeEnum.ExternalEmployeeId:
                    return rows.OrderBy(x => x.ExternalEmployeeId).ToList();
                default:
                    return rows.OrderBy(x => x.EmployeeName).ToList();
            }
        }

        /// <summary>
        /// For fixed rules the employee's own positive maximum wins. Otherwise, when the firm rule
        /// is in use, the firm's maximum applies if the firm type matches the unit, else the
        /// standard one. Example: employee days 0, firm type 1 with 10 days gives AllowedDays 10.
        /// </summary>
        private static void ApplyEntitlement(EmployeeCargo employee, SickChildCountedInHoursEnum resolvedRule, EmployeeSickChildRuleOverviewReportRowCargo row, FirmaCargo firm, AbsenceCheckCargo standardAbsenceCheck)
        {
            // A null UseRuleInFirm counts as false; firm is only dereferenced when this is true,
            // which the row builder sets only for a non-null firm.
            var useRuleInFirm = row.UseRuleInFirm.GetValueOrDefault();

            if (resolvedRule == SickChildCountedInHoursEnum.CountedIndays)
            {
                if (useRuleInFirm)
                {
                    if (firm.SyktBarnType == 1)
                        row.AllowedDays = NormalizeNullMarker(employee.SickChildMaxDays > 0 ? employee.SickChildMaxDays : firm.SyktBarnMaksDager);
                    else
                        row.AllowedDays = NormalizeNullMarker(employee.SickChildMaxDays > 0 ? employee.SickChildMaxDays : standardAbsenceCheck.SickChildMaxDays);
                }
                else
                {
                    // Without the firm rule only the employee's own value is shown, with the
                    // int.MinValue marker turned into 0.
                    row.AllowedDays = NormalizeNullMarker(employee.SickChildMaxDays);
                }

                // Only one of the two allowed columns is ever filled; the other is cleared.
                row.AllowedHours = null;
                return;
            }

            if (resolvedRule == SickChildCountedInHoursEnum.CountedInHours)
            {
                if (useRuleInFirm)
                {
                    if (firm.SyktBarnType == 2)
                        row.AllowedHours = NormalizeNullMarker(employee.SickChildMaxHours > 0 ? employee.SickChildMaxHours : firm.SyktBarnMaksTimer);
                    else
                        row.AllowedHours = NormalizeNullMarker(employee.SickChildMaxHours > 0 ? employee.SickChildMaxHours : standardAbsenceCheck.SickChildMaxHours);
                }
                else
                {
                    row.AllowedHours = NormalizeNullMarker(employee.SickChildMaxHours);
                }

                row.AllowedDays = null;
                return;
            }

            // Any other resolved rule, Calculated included, shows SickChildTotal in hours when
            // AdvancedWorkHours is positive, otherwise in days.
            var allowed = NormalizeNullMarker(employee.SickChildTotal);
            if (employee.AdvancedWorkHours.GetValueOrDefault() > 0)
            {
                row.AllowedHours = allowed;
                row.AllowedDays = null;
            }
            else
            {
                row.AllowedDays = allowed;
                row.AllowedHours = null;
            }
        }

        /// <summary>
        /// int.MinValue is treated as a "no value" marker and shown as 0; every other value,
        /// negatives included, passes through unchanged.
        /// </summary>
        private static double NormalizeNullMarker(int value)
        {
            return value == int.MinValue ? 0 : value;
        }

        private static double NormalizeNullMarker(double value)
        {
            // The double version treats anything within 0.000001 of double.MinValue as the marker.
            return Math.Abs(value - double.MinValue) < 0.000001 ? 0 : value;
        }

        private static (int eligibleChildrenCount, int eligibleChronicallyIllChildrenCount) GetEligibleChildrenCounts(
            Dictionary<int, List<EmployeeChildrenCargo>> childrenByEmployeeId,
            int employeeId,
            int year)
        {
            // An employee with no children entry, or a null list, gets (0, 0).
            if (!childrenByEmployeeId.TryGetValue(employeeId, out var children) || children == null)
                return (0, 0);

            // Future birth years are excluded so they never count as age zero or below.
            var eligibleChildren = children
                .Where(x => !x.IsDeleted)
                .Where(x => x.ChildBirthYear <= year)
                .ToList();

            // Children without chronic illness count up to and including age 12, so birth year 12
            // less than the report year still counts and 13 less does not.
            var eligibleChildrenCount = eligibleChildren.Count(x =>
            {
                var age = year - x.ChildBirthYear;
                return !x.ChildChronicIllness && age <= 12;
            });

            // Chronically ill children count up to and including age 18; the illness flag places
            // each child in at most one of the two totals.
            var eligibleChronicallyIllChildrenCount = eligibleChildren.Count(x =>
            {
                var age = year - x.ChildBirthYear;
                return x.ChildChronicIllness && age <= 18;
            });

            return (eligibleChildrenCount, eligibleChronicallyIllChildrenCount);
        }

        /// <summary>
        /// The employee's own setting wins unless it is Unspecified. A firm type of 0 means the firm
        /// sets no rule, so the standard absence check decides. Both casts rely on the firm and
        /// standard type numbers matching SickChildCountedInHoursEnum values.
        /// </summary>
        private static SickChildCountedInHoursEnum ResolveRule(SickChildCountedInHoursEnum employeeRule, FirmaCargo firm, AbsenceCheckCargo standardAbsenceCheck)
        {
            if (employeeRule != SickChildCountedInHoursEnum.Unspecified)
                return employeeRule;

            // A null firm, like a firm type of 0, falls through to the standard absence check.
            if (firm != null && firm.SyktBarnType != 0)
                return (SickChildCountedInHoursEnum)firm.SyktBarnType;

            return (SickChildCountedInHoursEnum)standardAbsenceCheck.SickChildCheckType;
        }

        /// <summary>
        /// Calculated must map to exactly WinTid.Calculated, because FetchReport and BuildXml
        /// detect calculated rows by comparing this text. Unknown values fall back to the enum
        /// name.
        /// </summary>
        private static string SickChildRuleTypeText(SickChildCountedInHoursEnum rule)
        {
            switch (rule)
            {
                case SickChildCountedInHoursEnum.Unspecified:
                    return "Use firm rule";
                case SickChildCountedInHoursEnum.CountedIndays:
                    return WinTid.Days;
                case SickChildCountedInHoursEnum.CountedInHours:
                    return WinTid.Hours;
                case SickChildCountedInHoursEnum.Calculated:
                    return WinTid.Calculated;
                default:
                    return rule.ToString();
            }
        }

        /// <summary>
        /// Produces a Rapport root with header, periode, generert and Tabell; Tabell holds a header
        /// Row followed by one Row per employee, each cell being a Columns element wrapping a verdi
        /// element. Header and data rows have the same cell count: 14 with the calculated columns,
        /// 10 without.
        /// </summary>
        private static XmlDocumentSerializable BuildXml(
            List<EmployeeSickChildRuleOverviewReportRowCargo> rows,
            string language,
            SupportLibrary.SupportLib.DateTimeInterval period,
            bool includeCalculatedColumns)
        {
            var doc = new XmlDocumentSerializable();
            doc.LoadXml("<Rapport />");
            var root = doc.DocumentElement;
            if (root == null)
                return doc;

            var header = doc.CreateElement("header");
            header.InnerText = WinTid.SickChildSetupPerEmployee;
            root.AppendChild(header);

            var periodElement = doc.CreateElement("periode");
            // The period reads as the label followed by start and end short dates joined by a
            // hyphen.
            periodElement.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(period.Start) + "-" + DataHelper.ConvertToShortDateString(period.End);
            root.AppendChild(periodElement);

            var generated = doc.CreateElement("generert");
            generated.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(TimeProvider.CurrentTime.Today());
            root.AppendChild(generated);

            var table = doc.CreateElement("Tabell");
            root.AppendChild(table);

            var columns = new List<string>
            {
                WinTid.WinTid_Generell_EmployeeNumber,
                WinTid.Name,
                WinTid.Department,
                WinTid.InstillingerBrukRegelAngittPaaFirma,
                WinTid.SickChildRuleType
            };

            if (includeCalculatedColumns)
            {
                columns.AddRange(new[] { WinTid.CalculatedMode, WinTid.AverageHoursPerWorkDay, WinTid.AdjustmentDays, WinTid.AdjustmentHours });
            }

            columns.AddRange(new[] { WinTid.EligibleChildrenCount, WinTid.EligibleChronicallyIllChildrenCount, WinTid.SoleCustody, WinTid.AllowedDays, WinTid.AllowedHours });

            var headerRow = doc.CreateElement("Row");
            table.AppendChild(headerRow);
            foreach (var value in columns)
            {
                var col = doc.CreateElement("Columns");
                var valueElement = doc.CreateElement("verdi");
                valueElement.InnerText = value;
                col.AppendChild(valueElement);
                headerRow.AppendChild(col);
            }

            foreach (var row in rows)
            {
                var xmlRow = doc.CreateElement("Row");
                table.AppendChild(xmlRow);

                // The local function captures this iteration's xmlRow, so each cell lands in the
                // current row; a null value becomes an empty cell.
                void AddCell(string value)
                {
                    var col = doc.CreateElement("Columns");
                    var valueElement = doc.CreateElement("verdi");
                    valueElement.InnerText = value ?? string.Empty;
                    col.AppendChild(valueElement);
                    xmlRow.AppendChild(col);
                }

                var calculatedRule = string.Equals(row.SickChildRuleType, WinTid.Calculated, StringComparison.OrdinalIgnoreCase);

                AddCell(row.ExternalEmployeeId.ToString(CultureInfo.InvariantCulture));
                AddCell(row.EmployeeName);
                AddCell(row.Department);
                // A null UseRuleInFirm, as on employees with their own rule or a calculated rule,
                // shows as No.
                AddCell(row.UseRuleInFirm.GetValueOrDefault() ? WinTid.Yes : WinTid.No);
                AddCell(row.SickChildRuleType);
                // When the columns exist, every row writes these four cells; non-calculated rows
                // have null values here and so get empty cells.
                if (includeCalculatedColumns)
                {
                    AddCell(row.CalculatedMode ?? string.Empty);
                    AddCell(row.AverageHoursPerWorkDay.HasValue ? row.AverageHoursPerWorkDay.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
                    AddCell(row.AdjustmentDays.HasValue ? row.AdjustmentDays.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
                    AddCell(row.AdjustmentHours.HasValue ? row.AdjustmentHours.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
                }
                // Child counts and sole custody are only shown for calculated rows, with zero
                // counts left blank; other rows write three empty cells to keep columns aligned.
                if (calculatedRule)
                {
                    AddCell(row.EligibleChildrenCount > 0 ? row.EligibleChildrenCount.ToString(CultureInfo.InvariantCulture) : string.Empty);
                    AddCell(row.EligibleChronicallyIllChildrenCount > 0 ? row.EligibleChronicallyIllChildrenCount.ToString(CultureInfo.InvariantCulture) : string.Empty);
                    AddCell(row.SoleProviderForChildren ? WinTid.Yes : WinTid.No);
                }
                else
                {
                    AddCell(string.Empty);
                    AddCell(string.Empty);
                    AddCell(string.Empty);
                }
                // Allowed values use invariant culture, so decimals always use a point whatever
                // the report language.
                AddCell(row.AllowedDays.HasValue ? row.AllowedDays.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
                AddCell(row.AllowedHours.HasValue ? row.AllowedHours.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            }

            return doc;
        }
    }
}
