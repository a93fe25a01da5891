/*
 * Selection settings for the sick-child rule overview report. The constructor fixes the report
 * type; the employee list, the departments and the format stay unset until the caller assigns
 * them.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.Cargo.Rapportering
{
    [Serializable]
    public class EmployeeSickChildRuleOverviewReportSelectionCargo : RapportCargoBase
    {
        public EmployeeAssignmentCargoDictionaryList EmployeeList { get; set; }
        public List<int> SelectedDepartments { get; set; }
        public RapportVisningEnum ReportFormat { get; set; } 

		public EmployeeSickChildRuleOverviewReportSelectionCargo()
		{
			_rapportType = RapportTypeEnum.EmployeeSickChildRuleOverviewReport;
		}
    }
}
