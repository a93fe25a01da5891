/*
 * Bundles a sick-leave case with its checkpoints, deadlines and history notes for transfer as one
 * object. The lists are not created here and stay null until assigned.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Cargo
{
	[Serializable]
	public class SyketilfelleIncidentCargo
	{
		#region Private members
		#endregion
		#region Properties
		public List<SickLeaveCheckPointsCargo> SykefravaerSjekkpunkter { get; set; }
		public List<SyketilfelleFristCargo> SyketilfelleFrister { get; set; }
		public List<AnsattLoggCargo> HistoryNotes { get; set; }
		public SyketilfelleCargo Incident { get; set; }
		#endregion
		#region Constructors
		#endregion
		#region Methods
		#endregion
	}
}
