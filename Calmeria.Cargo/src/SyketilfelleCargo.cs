/*
 * Carries one sick-leave case: its id, the employee, and the start and end dates.
 */
using System;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Ansatt;

using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
	[Serializable]
	public class SyketilfelleCargo
	{
		#region Private members
		#endregion

		#region Properties
		public int SyketilfelleId { get; set; }
		public int EmployeeId { get; set; }
		public DateTime StartDato { get; set; }
		public DateTime SluttDato { get; set; }
		/// <summary>
		/// Recomputed on each read, so an open case needs SluttDato set to that minimum constant.
		/// </summary>
		public bool Avsluttet { get { return SluttDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID(); } }
		#endregion

		#region Constructors
		#endregion
		#region Methods
		#endregion
	}
}
