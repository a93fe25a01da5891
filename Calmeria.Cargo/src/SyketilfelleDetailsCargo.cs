/*
 * Flat carrier for a sick-leave case as listed with its employee: numbers, external id, name,
 * department, start and end dates and a deadline date, with no logic.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class SyketilfelleDetailsCargo
	{
		#region Private members
		#endregion

		#region Properties
		public int SyketilfelleId { get; set; }
		public int AnsattNr { get; set; }
		public long ExternalEmployeeId { get; set; }
		public string AnsattNavn { get; set; }
		public int AvdelingNr { get; set; }
		public DateTime StartDato { get; set; }
		public DateTime SluttDato { get; set; }
		public DateTime FristDato { get; set; }

		#endregion

		#region Constructors
		#endregion
		#region Methods
		#endregion
	}
}
