using Calmeria.Cargo.Integration.Export.ExportCargo.Job;
using Calmeria.Cargo.Integration.Import.ImportCargo.Job;
using Calmeria.Cargo.Job;
using Calmeria.Cargo.Job.Handeliser;
using Calmeria.Cargo.Support;
using Calmeria.DataAccess.Jobb;
using Calmeria.Enums.Job;
using Calmeria.Service.Arkivstruktur;
using Calmeria.Service.Integration.Import.Enums;
using Calmeria.Service.Jobb;

namespace Calmeria.Service.Integration.Import.Job
{
    public partial class JobImport : ImportBase<JobImportEntry>
    {
        /// <summary>
        /// Existing jobs that imported records are matched against, plus the shared reference data
        /// and name template, are set once and never replaced during this import.
        /// </summary>
        private readonly JobMap _existingData;
        private readonly JobImportSupportData _supportData;
        private readonly string _jobNameTemplate;
        private readonly JobbService _jobbService;
    }
}
