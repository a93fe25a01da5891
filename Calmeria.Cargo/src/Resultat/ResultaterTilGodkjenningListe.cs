/*
 * Long-keyed collection of ResultaterTilGodkjenningCargo entries that adds nothing to its base.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class ResultaterTilGodkjenningListe : AbstractStatusChangingIdAndCargoDictionary<long, ResultaterTilGodkjenningCargo>
    {
	}
}
