/*
 * Int-keyed collection of ResultatCargo entries that adds nothing to its base.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class ResultatDagListe : AbstractStatusChangingIdAndCargoDictionary<int, ResultatCargo>
    {

	}
}
