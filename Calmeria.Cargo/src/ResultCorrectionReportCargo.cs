/*
 * Selection cargo for the result-corrections report; it adds nothing to the base except fixing the
 * report type.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class ResultCorrectionReportCargo : RapportCargoBase
	{
		public ResultCorrectionReportCargo()
			: base()
		{
			_rapportType = RapportTypeEnum.ResultCorrectionsReport;
		}
	}
}
