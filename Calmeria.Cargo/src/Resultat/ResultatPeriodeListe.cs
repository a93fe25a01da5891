/*
 * Int-keyed collection of DagligResultatAkkumulertCargo entries that adds nothing to its base.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class ResultatPeriodeListe : AbstractStatusChangingIdAndCargoDictionary<int, DagligResultatAkkumulertCargo>
    {
	}
}
