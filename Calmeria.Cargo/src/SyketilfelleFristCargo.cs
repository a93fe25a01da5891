/*
 * Holds one deadline for a checkpoint within a sick-leave case, and when and by whom it was
 * handled.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class SyketilfelleFristCargo
	{
		#region Private members
		#endregion

		#region Properties
		public int SyketilfelleFristerId { get; set; }
		public int SyketilfelleId { get; set; }
		public int Sjekkpunktid { get; set; }
		public DateTime FristDato { get; set; }
		public DateTime HandtertDato { get; set; }
		public string HandtertAv { get; set; }

		#endregion

		#region Constructors
		#endregion
		#region Methods
		public override string ToString()
		{
			// An unset HandtertDato is DateTime.MinValue and prints as not handled, a null
			// HandtertAv prints as empty, and dates use the current culture.
			return String.Format("Id:{0}, Syketilfelle:{1}, Sjekkpunkt:{2}, Frist:{3}, Håndtert dato:{4}, Håndtert av:{5}", SyketilfelleFristerId, SyketilfelleId, Sjekkpunktid, FristDato, HandtertDato == DateTime.MinValue ? "Ikke Håndtert" : HandtertDato.ToString(), HandtertAv ?? "");
		}
		#endregion
	}
}
