/*
 * Exercises the file parsers and the employee import helper. Each parser test writes a file into a
 * temporary folder that belongs to this test instance. It builds an XML or CSV parser and calls
 * Parse, which returns the record count. It then reads the header through dynamic access and reads
 * each record as a string-keyed dictionary. The helper tests build a stored position and support
 * data that carry a conflict setting. They run either one field setter, taken by name from
 * GetPositionPropertySetters, or the date-fixing pass. Then they inspect the position's calendar,
 * wage group and cost-centre lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Dynamic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Person;
using Calmeria.Service.Integration.Import;
using Calmeria.Service.Integration.Import.Employee;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;
using Xunit;

namespace Backend.Tests.Service.Integration
{
    public class EmployeeImportParserTests : IDisposable
    {
        /// <summary>
        /// The folder is named with a new GUID in "N" format, 32 hex digits with no hyphens, so
        /// separate instances never share a directory.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "svc-import-" + Guid.NewGuid().ToString("N"));

        public EmployeeImportParserTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so every file that Write placed in the folder goes with it.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Returns the full path so that tests can pass it straight to a parser; an existing file
        /// of the same name is overwritten.
        /// </summary>
        private string Write(string name, string content)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void XmlEmployeeFileGivesHeaderAndOneRecordPerEmployee()
        {
            // The first employee has two Position elements under Positions and the second has
            // none, so the test covers both a nested list and its absence.
            var file = Write("employees.xml",
                "<EmployeeImport><Header><Date>2026-03-01</Date></Header><Employees>" +
                "<Employee><EmployeeId>17</EmployeeId><FirstName>Kari</FirstName><LastName>Nordmann</LastName>" +
                "<Positions><Position><StartDate>2026-01-01</StartDate></Position><Position><StartDate>2026-02-01</StartDate></Position></Positions></Employee>" +
                "<Employee><EmployeeId>18</EmployeeId><FirstName>Ola</FirstName><LastName>Hansen</LastName></Employee>" +
                "</Employees></EmployeeImport>");

            // The second argument names the element whose children become records: the Employee
            // children of Employees here, and a file without that element is rejected further
            // down.
            using (IParser parser = new XmlFileParser(file, "Employees"))
            {
                Assert.Equal(2, parser.Parse());
                // The header is read as a dynamic object, and its Date comes back as the element's
                // text, not as a parsed date.
                Assert.Equal("2026-03-01", (string)((dynamic)parser.Header).Date);

                var kari = (IDictionary<string, object>)parser.Data[0];
                Assert.Equal("17", kari["EmployeeId"]);
                Assert.Equal("Nordmann", kari["LastName"]);
                // Repeated Position children come back as a List<object> of dictionaries in
                // document order, so the two start dates compare as an ordered sequence.
                var positions = (List<object>)kari["Positions"];
                Assert.Equal(new[] { "2026-01-01", "2026-02-01" },
                    positions.Select(p => (string)((IDictionary<string, object>)p)["StartDate"]));
                Assert.Equal("Ola", ((IDictionary<string, object>)parser.Data[1])["FirstName"]);
            }
        }

        [Fact]
        public void CsvEmployeeFileIsReadByHeaderNamesAndDatesTheHeaderToday()
        {
            // The file is separated by semicolons with "\n" line ends, and its first line supplies
            // the keys under which every later row is stored.
            var file = Write("employees.csv", "EmployeeId;FirstName;LastName;StartDate\n17;Kari;Nordmann;2026-01-01\n18;Ola;Hansen;2026-02-01\n");

            using (IParser parser = new CsvFileParser(file, null))
            {
                Assert.Equal(2, parser.Parse());
                // A CSV file has no header of its own, so the parser's header Date is today's date
                // in yyyy-MM-dd form.
                Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), (string)((dynamic)parser.Header).Date);
                var ola = (IDictionary<string, object>)parser.Data[1];
                Assert.Equal("18", ola["EmployeeId"]);
                Assert.Equal("Hansen", ola["LastName"]);
                // Field values stay strings; the start date is not converted to a DateTime.
                Assert.Equal("2026-02-01", ola["StartDate"]);
            }
        }

        [Fact]
        public void XmlFileWithoutTheDataRootIsRejected()
        {
            // The root is JobImport and there is no Employees element, so the parser finds no data
            // root.
            var file = Write("jobs.xml", "<JobImport><Jobs><Job><Nr>1</Nr></Job></Jobs></JobImport>");

            using (IParser parser = new XmlFileParser(file, "Employees"))
            {
                Assert.Throws<ValidationException>(() => parser.Parse());
                // Data is an empty collection after the failed Parse, not null, because
                // Assert.Empty needs a collection to check.
                Assert.Empty(parser.Data);
            }
        }

        [Fact]
        public void ConflictSettingOverwriteReplacesIgnoreKeepsAndDefaultRejectsAChangedCalendarOrWageGroup()
        {
            var date = new DateTime(2026, 1, 1);
            // An existing position holding calendar and wage group 1 on the date; the import brings 2.
            Func<string, EmployeeImportCalendarListSetting, EmployeePositionCargoWithRelations> import = (field, setting) =>
            {
                // IsNew = false makes the position a stored one, as in every helper test here, and
                // it starts with calendar 1 and wage group 1 from the same date.
                var position = new EmployeePositionCargoWithRelations(17, date) { IsNew = false };
                position.AnsattKalenderList.Add(position.AnsattKalenderList.ID, 1, date);
                position.AnsattLonnsgruppeList.Add(position.AnsattLonnsgruppeList.ID, 1, date);
                // Ids 1 and 2 are both known, so the import's id 2 passes lookup, and the same
                // list sits in two argument slots so that both fields can find it.
                var known = new GeneriskIdOgVerdiListe<int, string>();
                known.Add(1, "one");
                known.Add(2, "two");
                // All three setting arguments get the same value, so whichever one governs the
                // field under test carries the setting being checked.
                var supportData = new EmployeeImportSupportData(known, null, null, null, known, null, null, null, null, null, null, null, null, null, null, null,
                    false, false, false, false, false, false, null, setting, setting, setting, null);
                IDictionary<string, object> input = new ExpandoObject();
                // The keys are built from the prefix: "CalendarId" and "CalendarFromDate", or
                // "WageGroupId" and "WageGroupFromDate", with a from-date equal to the existing
                // entry's date.
                input[field + "Id"] = 2;
                input[field + "FromDate"] = date;
                // The setter is looked up by input key and called with the input, a new person,
                // the position and the support data, and it changes the position in place.
                EmployeeImportHelper.GetPositionPropertySetters(supportData, () => null, null)[field + "Id"](input, new PersonCargoNew(), position, supportData);
                return position;
            };

            // Overwrite leaves a single entry with value 2, so the conflicting row is replaced
            // rather than added beside it. Ignore leaves value 1, and Default throws.
            Assert.Equal(2, import("Calendar", EmployeeImportCalendarListSetting.Overwrite).AnsattKalenderList.Single().Second);
            Assert.Equal(1, import("Calendar", EmployeeImportCalendarListSetting.Ignore).AnsattKalenderList.Single().Second);
            Assert.Throws<ValidationException>(() => import("Calendar", EmployeeImportCalendarListSetting.Default));
            Assert.Equal(2, import("WageGroup", EmployeeImportCalendarListSetting.Overwrite).AnsattLonnsgruppeList.Single().Second);
            Assert.Equal(1, import("WageGroup", EmployeeImportCalendarListSetting.Ignore).AnsattLonnsgruppeList.Single().Second);
            Assert.Throws<ValidationException>(() => import("WageGroup", EmployeeImportCalendarListSetting.Default));
        }

        [Fact]
        public void UndatedCalendarMovedOntoTheStartDateFollowsTheConflictSetting()
        {
            var start = new DateTime(2026, 1, 1);
            Func<EmployeeImportCalendarListSetting, EmployeePositionCargoWithRelations> fix = setting =>
            {
                var position = new EmployeePositionCargoWithRelations(17, start) { IsNew = false };
                position.AnsattKalenderList.Add(position.AnsattKalenderList.ID, 1, start);
                // The second calendar has DateTime.MinValue as its date, so the fix pass moves it
                // onto the start date, where calendar 1 already sits.
                position.AnsattKalenderList.Add(position.AnsattKalenderList.ID, 2, DateTime.MinValue);
                var supportData = new EmployeeImportSupportData(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                    false, false, false, false, false, false, null, setting, setting, setting, null);
                EmployeeImportHelper.FixDatesOnEmployeeCalendarWageGroupAndFixedOverTime(new EmployeeCargo(), position, supportData);
                return position;
            };

            // After the move, Overwrite keeps only the moved calendar 2 and Ignore keeps only the
            // dated calendar 1.
            Assert.Equal(2, fix(EmployeeImportCalendarListSetting.Overwrite).AnsattKalenderList.Single().Second);
            Assert.Equal(1, fix(EmployeeImportCalendarListSetting.Ignore).AnsattKalenderList.Single().Second);
        }

        [Fact]
        public void ANewMainCostCenterLeavesASecondaryCostCenterAlone()
        {
            var open = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            Func<EmployeeImportCalendarListSetting, EmployeePositionCargoWithRelations> fix = setting =>
            {
                var position = new EmployeePositionCargoWithRelations(17, new DateTime(2026, 1, 1)) { IsNew = false };
                // The type-1 row, for cost centre 200, is open-ended from January. A type-0 row
                // for cost centre 100 then starts in March.
                position.AnsattKostnadsStedList.Add(new AnsattKstedCargo(17, 200, new DateTime(2026, 1, 1), open, 1));
                position.AnsattKostnadsStedList.Add(new AnsattKstedCargo { KstedNr = 100, KstedFraDato = new DateTime(2026, 3, 1), KstedTilDato = open, KstedType = 0 });
                var supportData = new EmployeeImportSupportData(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                    false, false, false, false, false, false, null, setting, setting, setting, null);
                EmployeeImportHelper.FixDatesOnEmployeeCalendarWageGroupAndFixedOverTime(new EmployeeCargo(), position, supportData);
                return position;
            };

            // Both Default and Overwrite must leave the type-1 row alone, so the two settings are
            // checked in one loop.
            foreach (var setting in new[] { EmployeeImportCalendarListSetting.Default, EmployeeImportCalendarListSetting.Overwrite })
            {
                var position = fix(setting);
                Assert.Equal(2, position.AnsattKostnadsStedList.Count);
                // The type-1 row still has the open end date, so it was not closed when the March
                // row began.
                Assert.Equal(open, position.AnsattKostnadsStedList.Single(x => x.KstedType == 1).KstedTilDato);
            }
        }

        [Fact]
        public void ACostCenterRowWhoseFirmIsUnknownIsSkipped()
        {
            // Only firm 1 is known, the position belongs to firm 1, and the input names firm 99.
            var companies = new GeneriskIdOgCargoListe<int, FirmaCargo>(new Dictionary<int, FirmaCargo> { { 1, new FirmaCargo { IsNew = false } } });
            var supportData = new EmployeeImportSupportData(null, companies, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                false, false, false, false, false, false, null, EmployeeImportCalendarListSetting.Default, EmployeeImportCalendarListSetting.Default, EmployeeImportCalendarListSetting.Default, null);
            var position = new EmployeePositionCargoWithRelations(17, new DateTime(2026, 1, 1)) { IsNew = false, CompanyId = 1 };
            IDictionary<string, object> input = new ExpandoObject();
            // The cost-centre level arrives as a list of strings, as the parser produces for
            // repeated elements.
            input["CostCenterLevel"] = new List<object> { "100" };
            input["FirmId"] = 99;

            EmployeeImportHelper.GetPositionPropertySetters(supportData, () => null, null)["CostCenterLevel"](input, new PersonCargoNew(), position, supportData);

            Assert.Empty(position.AnsattKostnadsStedList);
        }

        [Fact]
        public void TheDeletedFieldIsTakenByTheImportThatDeletesOnlyFlaggedPositions()
        {
            var position = new EmployeePositionCargoWithRelations(17, new DateTime(2026, 1, 1)) { IsNew = false };
            IDictionary<string, object> input = new ExpandoObject();
            input["Deleted"] = true;

            // This overload takes an import type, and for this type the setter map has a "Deleted"
            // entry that marks the position deleted. No support data is needed for it.
            EmployeeImportHelper.GetPositionPropertySetters(null, () => null, EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, null)["Deleted"](input, new PersonCargoNew(), position, null);

            Assert.True(position.IsDeleted);
            // The snapshot import type yields no "Deleted" setter at all, so a Deleted field in
            // its input has no entry to run.
            Assert.False(EmployeeImportHelper.GetPositionPropertySetters(null, () => null, EmployeePositionImportTypeEnum.SnapshotImport, null).ContainsKey("Deleted"));
        }
    }
}
