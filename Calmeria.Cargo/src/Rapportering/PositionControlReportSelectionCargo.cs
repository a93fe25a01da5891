/*
 * Selection parameters for the position control report. Construction stamps the inherited report
 * type as PositionControlReport, and ReportFormat carries the chosen display format.
 */
using validation = Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using System.Linq.Expressions;
using System.ServiceModel;

namespace Calmeria.Cargo.Rapportering
{
    public class PositionControlReportSelectionCargo : RapportCargoBase
    {
        #region Public Constructors
        public PositionControlReportSelectionCargo()
        {
            _rapportType = RapportTypeEnum.PositionControlReport;
        }

        #endregion

        #region Public Properties

        public RapportVisningEnum ReportFormat { get; set; }

        #endregion
    }
}
