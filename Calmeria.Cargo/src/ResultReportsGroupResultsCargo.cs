/*
 * Serializable report row of auto-properties with no change tracking: employee and department
 * identity, a list of result values and two flags.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo
{
	[Serializable]
	public class ResultReportsGroupResultsCargo
	{
		public ResultReportsGroupResultsCargo()
		{
		}

		public long AnsattNr { get; set; }
		public string AnsattNavn { get; set; }
		public int AvdelingNr { get; set; }
		public string AvdelingNrAlfa { get; set; }
		public string AvdelingNavn { get; set; }
		/// <summary>
		/// Null until assigned, because the constructor does not create the list.
		/// </summary>
		public List<double> ResultColumn { get; set; }
		public bool CountTotalAvdeling { get; set; }
		public bool DepartmentHeader { get; set; }
		public long ExternalEmployeeId { get; set; }
	}
}
