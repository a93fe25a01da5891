/*
 * Selection cargo for the grouped result report; it adds a setup id to the base fields and fixes
 * the report type.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class ResultReportGroupedCargo : RapportCargoBase
	{
		private int _oppsettId;

		public ResultReportGroupedCargo()
			: base()
		{
			this._rapportType = RapportTypeEnum.ResultReportGroups;
		}

		/// <summary>
		/// Defaults to zero; no setup id is checked here.
		/// </summary>
		public int OppsettId
		{
			get { return this._oppsettId; }
			set { this._oppsettId = value; }
		}
	}
}
