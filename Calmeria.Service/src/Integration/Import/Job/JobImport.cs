/*
 * Declares the read-only state shared by every part of this partial importer, which derives from
 * ImportBase typed on JobImportEntry.
 */
using Calmeria.Cargo.Integration.Import.ImportCargo.Job;
using Calmeria.DataAccess.Jobb;
using Calmeria.Service.Jobb;

namespace Calmeria.Service.Integration.Import.Job
{
    public partial class JobImport : ImportBase<JobImportEntry>
    {
        private readonly JobMap _existingData;
        private readonly JobImportSupportData _supportData;
        private readonly string _jobNameTemplate;
        private readonly JobbService _jobbService;
    }
}
