/*
 * Checks export services on failure paths and some of their private validation and formatting
 * steps. Tests that reach the database run inside OwnTransaction.Run. That helper installs a
 * substitute transaction whose Connection throws, so each data access fails. The tests then assert
 * the exception the service raises and whether it called Abort or FinalizeTransaction on that
 * transaction. The private validators are called by reflection with an argument array, and the
 * test counts the ValidationModel entries they add to the list in that array. Other tests check a
 * fixed-width field value and the closing line of the Swedish schema text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Resources;
using Calmeria.Service.Integration.Export;
using NSubstitute;
using SupportLibrary.Exceptions;
using Xunit;

namespace Backend.Tests.Service.Integration
{
    public class ExportServiceTests
    {
        [Fact]
        public void AFailedSaveOfTheExportRecurrencePatternIsReportedNotSwallowed()
        {
            // A pattern with id 7 that holds one pair, 7 to 3, so the save has a row to write.
            var pattern = new RelationList<int, int>(7);
            pattern.Add(7, 3);

            // Connection throws NotSupportedException, and the service is expected to surface a
            // CouldNotFetchDataException instead of returning quietly.
            var transaction = OwnTransaction.Run(() => Assert.Throws<CouldNotFetchDataException>(() => new ExportTypeConfigurationService().SaveExportTypeRecurrenceConfiguration(pattern, 7)));

            // Received() without a count passes if Abort was called at least once.
            transaction.Received().Abort();
        }

        [Fact]
        public void AFailedSaveOfTheLastRunIsReportedNotSwallowed()
        {
            var transaction = OwnTransaction.Run(() => Assert.Throws<CouldNotFetchDataException>(() => new ExportTypeConfigurationService().SaveLastRun(DateTime.Now, 7)));

            transaction.Received().Abort();
        }

        [Fact]
        public void AFailedReadOfTheExportRecurrencePatternIsReportedNotReturnedAsNull()
        {
            var transaction = OwnTransaction.Run(() => Assert.Throws<CouldNotFetchDataException>(() => new ExportTypeConfigurationService().GetRecurrencePattern(7)));

            transaction.Received().Abort();
        }

        [Fact]
        public void AFailedReadOfTheExportTypeIsReportedNotReturnedAsEmpty()
        {
            var transaction = OwnTransaction.Run(() => Assert.Throws<CouldNotFetchDataException>(() => new ExportTypeConfigurationService().GetExportType(7)));

            transaction.Received().Abort();
        }

        [Fact]
        public void AnInvalidFailedTransactionsFilterStillEndsTheTransactionTheListingOpened()
        {
            // Searching failed transactions by ErrorCode with "x" makes the listing return null
            // instead of a list.
            var filter = new ApiExportDataFilter { SearchBy = nameof(ApiExportDataOverviewCargo.ErrorCode), SearchFilter = "x" };

            var transaction = OwnTransaction.Run(() => Assert.Null(new ExportToApiService().ListAllFailedTransactionsForManager("leder", filter)));

            // Received(1) requires FinalizeTransaction exactly once, so the transaction the
            // listing opened is also closed on this early exit.
            transaction.Received(1).FinalizeTransaction();
        }

        [Fact]
        public void ANegativeHourValueAsLongAsTheFieldKeepsTheFixedWidth()
        {
            // The value "-750" is formatted into a width of 3 with format "F:0"; the result must
            // still be 3 characters long and keep its minus sign.
            var value = new ExportService().ApplyFieldFormat("-750", 3, 0, "0", null, "F:0");

            Assert.Equal(3, value.Length);
            Assert.StartsWith("-", value);
        }

        [Fact]
        public void ADelimitedFreeTextFieldWithNoFormatIsReportedNotThrown()
        {
            // A separated layout with one field, 106, that has no field format.
            var setup = new ExportSetupCargo { Format = (int)ExportSetupFormatEnum.Separated, SetupFormat = new RelationCargoList<ExportSetupFormatCargo>() };
            setup.SetupFormat.Add(new ExportSetupFormatCargo { FieldID = 106, FieldFormat = null });
            var fields = new IdOgStrengListe();
            fields.Add(106, WinTid.Wintid_Export_FreeText);
            // The list in args[3] is passed by reference, so after Invoke it holds whatever
            // ValidateRows reported.
            var args = new object[] { setup, fields, new GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo>(), new List<ValidationModel>() };

            typeof(ExportSetupService).GetMethod("ValidateRows", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new ExportSetupService(), args);

            Assert.Single((List<ValidationModel>)args[3]);
        }

        [Fact]
        public void AnApiSetupWithHttpCredentialsButNoUrlIsReported()
        {
            var setup = new ExportSetupCargo { Format = (int)ExportSetupFormatEnum.Json, ExportTransferOption = 1 };
            // HTTP authentication with a user and password but an empty Url.
            setup.ApiConfiguration = new ApiConfigurationCargo { Url = "", AuthType = ApiAuthType.Http, UserId = "user", Password = "secret" };
            var args = new object[] { setup, new List<ValidationModel>() };

            typeof(ExportSetupService).GetMethod("ValidateApiConfigurationIfUsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new ExportSetupService(), args);

            Assert.Single((List<ValidationModel>)args[1]);
        }

        [Fact]
        public void TwoEntriesOfOneEmployeeNumberCloseTheirBlockAfterTheLastEntrysShifts()
        {
            var schema = new HogiaPersonSchemaCargo();
            schema.Add(new HogiaAnstalldCargo { AnstallningsNummer = "12" });
            // Both entries carry employee number 12, and only the second has a shift.
            schema.Add(new HogiaAnstalldCargo { AnstallningsNummer = "12", ArbetsPassListe = { new HogiaArbetspassCargo() } });

            var text = typeof(SweedishSchemaExportService).GetMethod("CreateHogiaPersonSchema", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new SweedishSchemaExportService(), new object[] { schema });

            // The text ends with "PSlut" and a newline, so the employee block is closed once,
            // after the second entry's shift.
            Assert.EndsWith("PSlut" + Environment.NewLine, text.ToString());
        }

        [Fact]
        public void AFailedEmployeeLookupForTheSwedishSchemaEndsTheTransactionItOpened()
        {
            // Even when the employee lookup fails, FinalizeTransaction must be called exactly
            // once.
            var transaction = OwnTransaction.Run(() => Assert.Throws<CouldNotFetchDataException>(() => new SweedishSchemaExportService(new ManualExportCargo()).GetHogiaPersonSchemaCargo()));

            transaction.Received(1).FinalizeTransaction();
        }
    }
}
