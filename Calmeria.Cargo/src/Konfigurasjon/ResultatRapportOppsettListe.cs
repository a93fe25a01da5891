/*
 * Dictionary of result report setup cargos keyed by integer, without the status-changing base.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
	[Serializable]
	public class ResultatRapportOppsettListe : AbstractIdAndCargoDictionary<int, ResultatRapportOppsettCargo>
	{
	}
}
