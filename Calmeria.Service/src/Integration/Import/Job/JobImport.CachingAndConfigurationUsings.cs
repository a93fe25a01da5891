using System.Runtime.Caching;


using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Import.ImportCargo.Job;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Service.Jobb;
using Calmeria.Service.Konfigurasjon;

namespace Calmeria.Service.Integration.Import.Job
{
    public partial class JobImport: ImportBase<JobImportEntry>
    {
    }
}
