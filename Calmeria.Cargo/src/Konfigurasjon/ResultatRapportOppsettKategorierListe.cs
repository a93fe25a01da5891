/*
 * Dictionary of result report setup category cargos keyed by integer, built on the status-changing
 * base.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
	[Serializable]
	public class ResultatRapportOppsettKategorierListe : AbstractStatusChangingIdAndCargoDictionary<int, ResultatRapportOppsettKategorierCargo>
	{
	}
}
