/*
 * Int-keyed collection of LonnsgruppeSaldoCargo entries, with no members beyond its base.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class LonnsgruppeSaldoListe : AbstractStatusChangingIdAndCargoDictionary<int, LonnsgruppeSaldoCargo>
	{
	}
}
