/*
 * Checks report generation end to end for the AML report and one calculation of the absence
 * percent report. AmlReportXml builds one week of results and year-calendar days for a single
 * employee, with weekdays at 10 hours. It turns them into report XML that both render tests share.
 * The HTML test loads the generated file and applies its linked XSLT stylesheet, then looks for
 * the employee's table rows. The Excel test opens the generated workbook with ClosedXML. The
 * absence test builds the report without its constructor and sets its private fields by hand. Then
 * it calls the per-employee results method by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Resources;
using Calmeria.Service;
using Calmeria.Service.Rapportering;
using ClosedXML.Excel;
using SupportLibrary.SupportLib;
using Xunit;

namespace Backend.Tests.Service.Reports
{
    public class RapportGeneratorTests
    {
        private const int EmployeeId = 4711;
        /// <summary>
        /// 9 March 2026 falls on a Monday, which matches WeekStarts in the setup, so the seven days
        /// make one full week.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2026, 3, 9);

        private static XmlDocumentSerializable AmlReportXml()
        {
            var employees = new EmployeeAssignmentCargoDictionaryList();
            employees.Add(new EmployeeAssignmentCargo
            {
                EmployeeId = EmployeeId, PositionId = 47110, PositionStartDate = new DateTime(2020, 1, 1), PositionEndDate = new DateTime(2030, 12, 31)
            });
            var cargo = new AmlRapportCargo(RapportTypeEnum.AmlRapport)
            {
                DateTimeInterval = new DateTimeInterval(Monday, Monday.AddDays(6)),
                VisDetaljer = true,
                EmployeeList = employees
            };
            // SetupId 3 is also the key of the setup dictionary passed to GenerateAmlReportXml,
            // and every result row refers to it.
            var setup = new AMLSetupCargo { SetupId = 3, WeekStarts = DayOfWeek.Monday, YearStartDate = new DateTime(2026, 1, 1), Overtime26Weeks = 200 };

            var results = new List<AmlReportResultsCargo>();
            var calendars = new Dictionary<DateTime, YearCalendarCargo>();
            for (var day = 0; day < 7; day++)
            {
                var date = Monday.AddDays(day);
                // Monday to Friday get 10 hours and the weekend gets 0. The next argument, hours -
                // 9, is therefore 1 on weekdays and -9 on the weekend.
                var hours = day < 5 ? 10d : 0d;
                results.Add(new AmlReportResultsCargo(EmployeeId, 47110, 1234, date, "Kari", "Nordmann", 10, "10", "Verksted",
                    false, hours - 9, 5, 5, 5, 5, 5, false, false, false, false,
                    hours, 50, 40, 40, day == 0, false, false, false, false,
                    false, 0, false, 0, setup.SetupId, null, null, DateTime.MinValue, null, false));
                // Each of the seven dates gets its own calendar entry, keyed by date, with week
                // 202611 and day numbers 1 to 7.
                calendars[date] = new YearCalendarCargo(date, 2026, 3, 202611, day + 1, date.Day, 0, date.DayOfWeek.ToString());
            }

            return new AmlRapport(cargo).GenerateAmlReportXml(results, new Dictionary<int, AMLSetupCargo> { { setup.SetupId, setup } }, calendars);
        }

        [Fact]
        public void AmlReportRendersToHtmlWithTheEmployeesRows()
        {
            // Generates the report as HTML for the employee; the returned value is a file name
            // that GetLocalReportFilePath turns into a full path.
            var file = RapportGenerator.GenerateRapport(AmlReportXml(), RapportVisningEnum.Html, RapportTypeEnum.AmlRapport, EmployeeId, null, false);

            var xml = new XmlDocument();
            xml.Load(RapportGenerator.GetLocalReportFilePath(EmployeeId, null, file));
            // The stylesheet path is the href, in single quotes, of the document's xml-stylesheet
            // processing instruction, and that file must exist.
            var stylesheet = Regex.Match(xml.SelectSingleNode("/processing-instruction('xml-stylesheet')").Value, "href='([^']+)'").Groups[1].Value;
            Assert.True(File.Exists(stylesheet), stylesheet);

            var transform = new XslCompiledTransform();
            transform.Load(stylesheet);
            var html = new StringWriter();
            transform.Transform(xml, null, html);

            // The match is non-greedy with Singleline, so each <tr> element is captured on its own
            // even when it spans several lines.
            var rows = Regex.Matches(html.ToString(), "<tr>.*?</tr>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Value).ToList();
            var employeeRows = rows.Where(r => r.Contains("Nordmann, Kari")).ToList();
            Assert.NotEmpty(employeeRows);
            Assert.Contains(employeeRows, r => r.Contains("Verksted") && r.Contains("1234"));
            // More than seven rows must appear, so the output holds more than one row per day of
            // the week. The HTML is shown when the check fails.
            Assert.True(rows.Count > 7, html.ToString());
        }

        [Fact]
        public void AmlReportRendersToAWorkbookClosedXmlReads()
        {
            var file = RapportGenerator.GenerateRapport(AmlReportXml(), RapportVisningEnum.Excel, RapportTypeEnum.AmlRapport, EmployeeId, null, false);
            Assert.EndsWith(".xlsx", file);

            using (var workbook = new XLWorkbook(RapportGenerator.GetLocalReportFilePath(EmployeeId, null, file)))
            {
                // Every used cell of the first worksheet is read as a string, so the name and
                // department can be found wherever they land.
                var cells = workbook.Worksheets.First().CellsUsed().Select(c => c.GetString()).ToList();
                Assert.Contains("Nordmann, Kari", cells);
                Assert.Contains("Verksted", cells);
            }
        }

        [Fact]
        public void AbsencePercentReportCountsANearlyFullTimePositionOnlyAsFullTime()
        {
            // The report type is looked up by name in the assembly that holds RapportBase, so the
            // test does not need a compile-time reference to it.
            var type = typeof(RapportBase).Assembly.GetType("Calmeria.Service.Rapportering.AbsencePercentReport");
            // GetUninitializedObject skips every constructor, so each field the method reads must
            // be set below.
            var report = (RapportBase)FormatterServices.GetUninitializedObject(type);
            var period = new DateTimeInterval(Monday, Monday);
            report.DateTimeInterval = period;
            void Set(string field, object value) => type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(report, value);
            Set("_soFarThisYear", period);
            Set("_setupCargo", new AbsencePercentReportSetupCargo
            {
                CategoriesList1 = new SetupCategorySelectionCargoList(), CategoriesList2 = new SetupCategorySelectionCargoList(), CategoriesList3 = new SetupCategorySelectionCargoList(),
                NotIncludedList = new SetupCategorySelectionCargoList(), WorkHoursList = new SetupCategorySelectionCargoList()
            });
            Set("_resultList", new Dictionary<long, List<DagligResultatTabellCargo>>());
            // One work-hour entry for position 47110 on the Monday; the expected 7.5 hours comes
            // from this entry.
            Set("_workHoursInReport", new Dictionary<long, List<EmployeeWorkHourCargo>> { { 47110, new List<EmployeeWorkHourCargo> { new EmployeeWorkHourCargo(1, 47110, Monday.AddHours(7.5), Monday) } } });
            // The work percent of 99.99999 is just under 100, and the test expects it to count
            // only as full time.
            var employees = new List<AbsencePercentReportEmployeesCargo> { new AbsencePercentReportEmployeesCargo("Ola", "Nordmann", EmployeeId, 47110, 10, "10", "Verksted", 1, 99.99999, GenderEnum.Male, DateTime.MaxValue, 1234) };

            var rows = (List<AbsencePercentReportResultsCargo>)type.GetMethod("GetResultsForListOfEmployeesDepartmentWorkPercentGender", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(report, new object[] { employees, new AvdelingCargo() });

            // The male total row must carry the 7.5 hours.
            Assert.Equal(7.5, rows.Single(r => r.GroupName == WinTid.TotalMen).SumWorkHours);
        }
    }
}
