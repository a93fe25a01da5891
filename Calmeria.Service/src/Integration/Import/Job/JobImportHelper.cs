/*
 * Gathers the lookup data that the job import needs into one JobImportSupportData: five pfelt
 * lists, each keyed by its number, and a map from external employee ids to internal employee ids.
 */
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Import.ImportCargo.Job;
using Calmeria.Cargo.Jobb;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Jobb;

namespace Calmeria.Service.Integration.Import.Job
{
    public class JobImportHelper
    {
        [GuidelineBreach( GuidelineBreachEnum.TransactionNotPassed, "Import that only reads data." )]
        public static JobImportSupportData GetSupportData()
        {
            var jobService = new JobbService();
            var employeeService = new EmployeeService();
            // ToDictionary throws if two entries in one list share a Nr, so the numbers within
            // each pfelt list must be unique.
            var pfeltKontraktstyper = jobService.ListPfelt( PfeltTypeEnum.pfelt1 ).ToDictionary( x => x.Value.Nr, x => x.Value );
            var pfeltKontraktlinjestyper = jobService.ListPfelt( PfeltTypeEnum.pfelt2 ).ToDictionary( x => x.Value.Nr, x => x.Value );
            var pfeltMomssatser = jobService.ListPfelt( PfeltTypeEnum.pfelt3 ).ToDictionary( x => x.Value.Nr, x => x.Value );
            var pfeltInnleiePrisTyper = jobService.ListPfelt( PfeltTypeEnum.pfelt4 ).ToDictionary( x => x.Value.Nr, x => x.Value );
            var pfeltUtleieKostnadstyper = jobService.ListPfelt( PfeltTypeEnum.pfelt5 ).ToDictionary( x => x.Value.Nr, x => x.Value );
            // Maps external employee numbers to internal ids; employees without an external id
            // are skipped, and when several share one the first is used.
            var employees = employeeService.ListEmployees()
                .Where( x => x.ExternalEmployeeId != long.MinValue )
                .GroupBy( x => x.ExternalEmployeeId )
                .ToDictionary( g => g.Key, g => g.First().EmployeeId );
            // The arguments must follow the constructor's parameter order, because all five pfelt
            // maps have the same type and a swapped pair would still compile.
            var support = new JobImportSupportData( pfeltKontraktstyper, pfeltKontraktlinjestyper, pfeltMomssatser, pfeltInnleiePrisTyper, pfeltUtleieKostnadstyper, employees );

            return support;
        }
    }
}
