using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Import.ImportCargo.OrganizationUnit;
using Calmeria.Service.Ansatt;
using System.Linq;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Integration.Import.OrganizationUnit
{
    public class OrganizationUnitImportHelper
    { 
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Imports should not be inside an existing transaction and this data is read before the actual transaction-based inserts happen.")]
        public static OrganizationUnitImportSupportData GetSupportData()
        {
            var organizationUnitLockingIsActiveData = new GrunndataService().HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa);
            // Locking is on only for the exact value "1"; a missing, empty or any other value
            // leaves it off.
            var organizationUnitLockingIsActive = !string.IsNullOrEmpty(organizationUnitLockingIsActiveData) && organizationUnitLockingIsActiveData == "1";

            // Employees without an external id are skipped, and when several employees share an
            // external id the first one is used, so one bad employee record does not stop the import.
            var externalIdToEmployeeIdMapping = new EmployeeService().ListEmployees()
                .Where(x => x.ExternalEmployeeId != long.MinValue)
                .GroupBy(x => x.ExternalEmployeeId)
                .ToDictionary(g => g.Key, g => g.First().EmployeeId);

            return new OrganizationUnitImportSupportData(organizationUnitLockingIsActive, externalIdToEmployeeIdMapping);
        }
    }
}
