/*
 * Int-keyed collection of ResultatKategoriCargo entries that adds nothing to its base.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class ResultatKategoriListe : AbstractStatusChangingIdAndCargoDictionary<int, ResultatKategoriCargo>
    {
	}
}
