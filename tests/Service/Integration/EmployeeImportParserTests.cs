using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calmeria.Service.Integration.Import;
using SupportLibrary.Exceptions;
using Xunit;

namespace Backend.Tests.Service.Integration
{
    public class EmployeeImportParserTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "svc-import-" + Guid.NewGuid().ToString("N"));

        public EmployeeImportParserTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Write(string name, string content)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void XmlEmployeeFileGivesHeaderAndOneRecordPerEmployee()
        {
            var file = Write("employees.xml",
                "<EmployeeImport><Header><Date>2026-03-01</Date></Header><Employees>" +
                "<Employee><EmployeeId>17</EmployeeId><FirstName>Kari</FirstName><LastName>Nordmann</LastName>" +
                "<Positions><Position><StartDate>2026-01-01</StartDate></Position><Position><StartDate>2026-02-01</StartDate></Position></Positions></Employee>" +
                "<Employee><EmployeeId>18</EmployeeId><FirstName>Ola</FirstName><LastName>Hansen</LastName></Employee>" +
                "</Employees></EmployeeImport>");

            using (IParser parser = new XmlFileParser(file, "Employees"))
            {
                Assert.Equal(2, parser.Parse());
                Assert.Equal("2026-03-01", (string)((dynamic)parser.Header).Date);

                var kari = (IDictionary<string, object>)parser.Data[0];
                Assert.Equal("17", kari["EmployeeId"]);
                Assert.Equal("Nordmann", kari["LastName"]);
                var positions = (List<object>)kari["Positions"];
                Assert.Equal(new[] { "2026-01-01", "2026-02-01" },
                    positions.Select(p => (string)((IDictionary<string, object>)p)["StartDate"]));
                Assert.Equal("Ola", ((IDictionary<string, object>)parser.Data[1])["FirstName"]);
            }
        }

        [Fact]
        public void CsvEmployeeFileIsReadByHeaderNamesAndDatesTheHeaderToday()
        {
            var file = Write("employees.csv", "EmployeeId;FirstName;LastName;StartDate\n17;Kari;Nordmann;2026-01-01\n18;Ola;Hansen;2026-02-01\n");

            using (IParser parser = new CsvFileParser(file, null))
            {
                Assert.Equal(2, parser.Parse());
                Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), (string)((dynamic)parser.Header).Date);
                var ola = (IDictionary<string, object>)parser.Data[1];
                Assert.Equal("18", ola["EmployeeId"]);
                Assert.Equal("Hansen", ola["LastName"]);
                Assert.Equal("2026-02-01", ola["StartDate"]);
            }
        }

        [Fact]
        public void XmlFileWithoutTheDataRootIsRejected()
        {
            var file = Write("jobs.xml", "<JobImport><Jobs><Job><Nr>1</Nr></Job></Jobs></JobImport>");

            using (IParser parser = new XmlFileParser(file, "Employees"))
            {
                Assert.Throws<ValidationException>(() => parser.Parse());
                Assert.Empty(parser.Data);
            }
        }
    }
}
