/*
 * Contract for sending a batch of export records to an external API, controlled by an export
 * setup.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Integration.Export;

namespace Calmeria.Service.Integration.Export {
    public interface IExportToApiServiceRestHelper {
        void SendBatchOfRowsToExternalApi(ExportSetupCargo exportSetup, IEnumerable<IApiExportRecord> rowsToExport);
    }
}
