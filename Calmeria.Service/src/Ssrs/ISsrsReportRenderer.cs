/*
 * Asynchronously renders a report at a server URL and path to PDF; managerId and the cancellation
 * token are optional.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Calmeria.Service.Ssrs {

    public interface ISsrsReportRenderer {
        Task<SsrsRenderedReport> RenderPdfAsync(string reportServerUrl, string reportPath, string managerId = null, CancellationToken cancellationToken = default);
    }
}
