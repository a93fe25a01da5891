/*
 * Serializable container for two double totals and a LongIdOgDoubleListe, with auto-properties and
 * no logic.
 */
using System;
using System.Xml.Serialization;

namespace Calmeria.Cargo
{
	[Serializable]
	public class ProsjektfordelingstatistikkCargo
	{
		#region Props
		public double SumFordelingsGrunnlag { get; set; }
		public double SumFordelteTimer { get; set; }
		public LongIdOgDoubleListe AntallTimerPrJobb { get; set; }
		#endregion
	}
}
