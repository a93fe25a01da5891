using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// Holder liste med fravaer oppsett cargo.
	/// </summary>
    [Serializable]
    public class FravaerOppsettListe : AbstractIdAndCargoDictionary<int, FravaerOppsettCargo>
    {
    }
}
