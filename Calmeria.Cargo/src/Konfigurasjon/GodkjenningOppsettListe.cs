using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// Holder liste med godkjenning oppsett cargo.
	/// </summary>
    [Serializable]
    public class GodkjenningOppsettListe : AbstractIdAndCargoDictionary<int, GodkjenningOppsettCargo>
    {
    }
}
