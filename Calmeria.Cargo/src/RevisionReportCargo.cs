using System;

namespace Calmeria.Cargo
{
	/// <summary>
	/// En Cargo-klasse representerer en datatransportklasse.
	/// I dette tilfellet inneholder klassen informasjon en enkelt revisjonsrapport.
	/// </summary>
	[Serializable]
	public class RevisionReportCargo : RapportCargoBase
	{
		#region Constructors and Finalizers

		/// <summary>
		/// Rapportens type er brukt av rapportmoteren for å avgjøre hvordan rapporten
		/// skal bygges opp.
		/// </summary>
		public RevisionReportCargo()
		{
			// The report engine reads _rapportType to decide how this report is built, so it must
			// be set in the constructor.
			_rapportType = RapportTypeEnum.RevisionReport;
		}

		#endregion

	}
}
