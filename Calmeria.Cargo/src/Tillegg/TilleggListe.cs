/*
 * Declares an int-keyed collection of TilleggCargo items that adds nothing to its base dictionary.
 */
using System;

namespace Calmeria.Cargo.Tillegg
{
    [Serializable]
	public class TilleggListe : Calmeria.Cargo.Felles.AbstractStatusChangingIdAndCargoDictionary<int, TilleggCargo>
    {
	}
}
