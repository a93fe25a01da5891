using System;

namespace Calmeria.Cargo.Rapportering
{
	[Serializable]
	public class DepartmentsWithAssignedUsersReportSelectionCargo : RapportCargoBase
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="DepartmentsWithAssignedUsersReportSelectionCargo" /> class.
        /// </summary>
		public DepartmentsWithAssignedUsersReportSelectionCargo()
		{
			// The report type is fixed at construction so the selection is routed to this report.
			_rapportType = RapportTypeEnum.DepartmentsWithAssignedUsersReport;
		}
	}
}
