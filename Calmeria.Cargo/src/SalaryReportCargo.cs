using System;

namespace Calmeria.Cargo
{
	/// <summary>
	/// En Cargo-klasse representerer en datatransportklasse.
	/// I dette tilfellet inneholder klassen informasjon om en enkelt lønnsrapport.
	/// </summary>
	[Serializable]
	public class SalaryReportCargo : RapportCargoBase
	{
		#region Constructors and Finalizers

		/// <summary>
		/// Rapportens type er brukt av rapportmoteren for å avgjøre hvordan rapporten
		/// skal bygges opp.
		/// </summary>
		public SalaryReportCargo()
		{
			// The report engine reads _rapportType to decide how this report is built, so it must
			// be set in the constructor.
			_rapportType = RapportTypeEnum.SalaryReport;
		}


		#endregion
	}
}
