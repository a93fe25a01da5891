using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// Holder liste med applikasjonsoppsett cargo.
	/// </summary>
    [Serializable]
	public class ApplikasjonOppsettListe : AbstractIdAndCargoDictionary<int, ApplikasjonOppsettCargo>
	{
    }
}
