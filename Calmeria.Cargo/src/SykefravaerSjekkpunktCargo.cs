using System;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Cargo for SykefravaerSjekkpunkt
	/// </summary>
	[Serializable]
	public class SykefravaerSjekkpunktCargo
	{
		#region Constructor(s)
		#endregion
	}
}
