using System;
namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// I denne klassen finnes alle egenskapene til rapportvalgene for tildelte avdelinger.&nbsp;
    /// Befolkes på webklienten og sendes til database laget.
    /// </summary>
    [Serializable]
    public class AssignedDepartmentsReportSelectionCargo : RapportCargoBase
    {
        /// <summary>
        /// The only purpose of this class is to fix the report type in the base class when it is
        /// constructed.
        /// </summary>
        public AssignedDepartmentsReportSelectionCargo()
        {
            _rapportType = RapportTypeEnum.AssignedDepartmentsReport;
        }
    }
}
