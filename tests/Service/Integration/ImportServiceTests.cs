/*
 * Checks job import conversion, the failure paths of the import services, and private XML parsing
 * steps of ImportService. The job test runs a row of strings through ConvertTextToTyped and
 * ConvertToCargo and reads the typed job values. Service calls run inside OwnTransaction.Run.
 * There every database access throws, so the tests assert that the error reaches the caller and
 * that the transaction was aborted or finalized as expected. Parse writes the given XML into a
 * temporary file under an Import root and sets the private department list. It then calls a named
 * private parser by reflection and returns that parser's result.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Integration.Import.ImportCargo.Job;
using Calmeria.Service.Integration;
using Calmeria.Service.Integration.Import;
using Calmeria.Service.Integration.Import.Job;
using NSubstitute;
using Xunit;

namespace Backend.Tests.Service.Integration
{
    public class ImportServiceTests
    {
        [Fact]
        public void AJobRowCarriesItsFinishedAndProducedNumbersOntoTheJob()
        {
            // Every lookup in the support data is null, so the row conversion needs none of them.
            var import = new JobImport(null, null, new JobImportSupportData(null, null, null, null, null, null));
            IDictionary<string, object> row = new ExpandoObject();
            row["JobId"] = "12";
            row["JobName"] = "Skruv";
            row["Finished"] = "4.5";
            row["JobProducedNumber"] = "3";

            // The text row is first converted to typed values, then wrapped in an ImportEntry and
            // turned into a job cargo. "4.5" becomes 4.5 in Ferdig and "3" becomes 3 in
            // ProdAntall.
            var job = import.ConvertToCargo(new ImportEntry { Data = import.ConvertTextToTyped((ExpandoObject)row) }).Job;

            Assert.Equal(4.5, job.Ferdig);
            Assert.Equal(3, job.ProdAntall);
        }

        [Fact]
        public void AProjectResultWhoseJobCheckFailsEndsItsOwnTransaction()
        {
            // Any exception type is accepted. The point is that the failed job check for yesterday
            // both aborts and finalizes the transaction the call opened itself.
            var transaction = OwnTransaction.Run(() => Assert.ThrowsAny<Exception>(() => new ImportService().ImportProjectResult(7, DateTime.Today.AddDays(-1), 12, 3, 1.5m)));

            transaction.Received().Abort();
            transaction.Received().FinalizeTransaction();
        }

        [Fact]
        public void AFailedRecurrenceSaveReachesTheCaller()
        {
            // An empty relation list for import type 4 is enough to reach the failing save.
            var transaction = OwnTransaction.Run(() => Assert.ThrowsAny<Exception>(() => new ImportTypeConfigurationService().SaveImportTypeRecurrenceConfiguration(new RelationList<int, int>(), 4)));

            transaction.Received().Abort();
        }

        [Fact]
        public void AFailedSaveOfTheLastRunReachesTheCaller()
        {
            var transaction = OwnTransaction.Run(() => Assert.ThrowsAny<Exception>(() => new ImportTypeConfigurationService().SaveLastRun(DateTime.Now, 4)));

            transaction.Received().Abort();
        }

        [Fact]
        public void AFailedReadOfTheImportRecurrencePatternReachesTheCaller()
        {
            var transaction = OwnTransaction.Run(() => Assert.ThrowsAny<Exception>(() => new ImportTypeConfigurationService().GetRecurrencePattern(4)));

            transaction.Received().Abort();
        }

        [Fact]
        public void AFailedReadOfAnImportTypeConfigurationReachesTheCaller()
        {
            var transaction = OwnTransaction.Run(() => Assert.ThrowsAny<Exception>(() => new ImportTypeConfigurationService().GetImportTypeConfiguration(4)));

            transaction.Received().Abort();
        }

        [Fact]
        public void AFailedListingOfTheImportTypeConfigurationsReachesTheCaller()
        {
            var transaction = OwnTransaction.Run(() => Assert.ThrowsAny<Exception>(() => new ImportTypeConfigurationService().ListImportTypeConfiguration()));

            transaction.Received().Abort();
        }

        [Fact]
        public void APriorDayBalanceThatCannotBeReadIsReportedNotTakenAsZero()
        {
            var read = typeof(ImportService).GetMethod("GetPriorDayBalance", BindingFlags.NonPublic | BindingFlags.Instance);

            // Reflection wraps the method's exception in a TargetInvocationException, so a throw
            // shows the unreadable balance was not taken as zero.
            OwnTransaction.Run(() => Assert.Throws<TargetInvocationException>(() => read.Invoke(new ImportService(), new object[] { 1, 7L, DateTime.Today.AddDays(-1), 3 })));
        }

        [Fact]
        public void AnOrganizationUnitWithoutAUnitIdIsNotSaved()
        {
            // The first unit has a UnitId, and the second has none. The parser returns false, and
            // since no FinalizeTransaction follows, nothing was saved.
            var transaction = OwnTransaction.Run(() => Assert.False(Parse("ParseOrganizationUnitXml", "<Header><Type>Organizational Unit Import</Type><DepartmentIdType>N</DepartmentIdType></Header>"
                + "<OrganizationUnit><UnitId>5</UnitId><UnitType>X</UnitType></OrganizationUnit><OrganizationUnit><UnitType>D</UnitType></OrganizationUnit>")));

            transaction.DidNotReceive().FinalizeTransaction();
        }

        [Fact]
        public void ALowerCaseDepartmentIdTypeStillReadsTheUnitId()
        {
            // The department goes on to its save, which has no database here.
            var transaction = OwnTransaction.Run(() => Assert.False(Parse("ParseOrganizationUnitXml", "<Header><Type>Organizational Unit Import</Type><DepartmentIdType>n</DepartmentIdType></Header>"
                + "<OrganizationUnit><UnitType>D</UnitType><UnitId>5</UnitId></OrganizationUnit>")));

            // The lower-case "n" still leads the parser to read UnitId 5, so the department
            // reaches its save. That save hits the throwing Connection and aborts.
            transaction.Received().Abort();
        }

        [Fact]
        public void ABalanceRecordWithoutAnEmployeeIdDateOrCategoryIsRejected()
        {
            // The extra "wtweb" argument is appended after the file. The record has only a
            // Balance, so it lacks the employee id, the date and the category.
            var transaction = OwnTransaction.Run(() => Assert.False(Parse("ParseBalanceXml", "<Header><Type>Balance Import</Type></Header><ResultCorrection><Balance>5</Balance></ResultCorrection>", "wtweb")));

            transaction.DidNotReceive().FinalizeTransaction();
        }

        [Fact]
        public void ARejectedBalanceRecordDoesNotLookTheEmployeeUp()
        {
            // An empty EmployeeId rejects the record, and with no FinalizeTransaction the employee
            // lookup never ran.
            var transaction = OwnTransaction.Run(() => Assert.False(Parse("ParseBalanceXml", "<Header><Type>Balance Import</Type></Header><ResultCorrection><EmployeeId></EmployeeId></ResultCorrection>", "wtweb")));

            transaction.DidNotReceive().FinalizeTransaction();
        }

        [Fact]
        public void APfieldThatCannotBeSavedIsReportedAsNotSaved()
        {
            var save = typeof(ImportService).GetMethod("SavePfield", BindingFlags.NonPublic | BindingFlags.Instance);

            // Invoke returns a boxed bool, so the value is compared with false through
            // Assert.Equal.
            OwnTransaction.Run(() => Assert.Equal(false, save.Invoke(new ImportService(), new object[] { new PfeltCargo { Type = PfeltTypeEnum.pfelt1, Nr = "7", Navn = "Lager" } })));
        }

        private static bool Parse(string method, string content, params object[] more)
        {
            var import = new ImportService();
            // The private _departmentList field is set to an empty list before parsing, since
            // ImportService is built here without the state a normal run would load.
            typeof(ImportService).GetField("_departmentList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(import, new IdOgStrengListe());
            var file = new FileInfo(Path.GetTempFileName());
            // The content is wrapped in an Import root, so callers may pass several top-level
            // elements, such as a Header followed by records.
            File.WriteAllText(file.FullName, "<Import>" + content + "</Import>");
            try
            {
                // The file goes first and the extra arguments follow, in the order the private
                // parser's signature expects.
                return (bool)typeof(ImportService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(import, new object[] { file }.Concat(more).ToArray());
            }
            finally
            {
                // The finally block deletes the temporary file even when the invoked parser
                // throws.
                file.Delete();
            }
        }
    }
}
