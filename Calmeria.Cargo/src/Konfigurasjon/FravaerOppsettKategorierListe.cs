using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// Holder liste med fravaer oppsettkategorier cargo.
	/// </summary>
    [Serializable]
    public class FravaerOppsettKategorierListe : AbstractStatusChangingIdAndCargoDictionary<int, FravaerOppsettKategorierCargo>
    {
    }
}
