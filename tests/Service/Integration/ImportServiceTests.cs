using System;
using System.Collections.Generic;
using System.Dynamic;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Integration.Import.ImportCargo.Job;
using Calmeria.Service.Integration.Import;
using Calmeria.Service.Integration.Import.Job;
using Xunit;

namespace Backend.Tests.Service.Integration
{
    public class ImportServiceTests
    {
        [Fact]
        public void AJobRowCarriesItsFinishedAndProducedNumbersOntoTheJob()
        {
            var import = new JobImport(null, null, new JobImportSupportData(null, null, null, null, null, null));
            IDictionary<string, object> row = new ExpandoObject();
            row["JobId"] = "12";
            row["JobName"] = "Skruv";
            row["Finished"] = "4.5";
            row["JobProducedNumber"] = "3";

            var job = import.ConvertToCargo(new ImportEntry { Data = import.ConvertTextToTyped((ExpandoObject)row) }).Job;

            Assert.Equal(4.5, job.Ferdig);
            Assert.Equal(3, job.ProdAntall);
        }
    }
}
