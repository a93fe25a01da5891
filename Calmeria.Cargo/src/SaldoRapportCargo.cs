using System;
using Calmeria.Cargo.Grunndata;

namespace Calmeria.Cargo
{
	/// <summary>
	/// En Cargo-klasse representerer en datatransportklasse.
	/// I dette tilfellet inneholder klassen informasjon en enkelt saldorapport.
	/// </summary>
	[Serializable]
	public class SaldoRapportCargo : RapportCargoBase
	{
		#region Constructors and Finalizers

		/// <summary>
		/// Rapportens type er brukt av rapportmoteren for å avgjøre hvordan rapporten
		/// skal bygges opp.
		/// </summary>
		public SaldoRapportCargo()
		{
			// The category list is created up front so KategoriListe is never null on a fresh
			// instance. The setter does accept null.
			_kategoriListe = new KategoriListe();
			_rapportType = RapportTypeEnum.SaldoRapport;
		}

		#endregion

		#region Field properties

		/// <summary>
		/// The KategoriListe property gets and sets the KategoriListe property. 
		/// </summary>
		public KategoriListe KategoriListe
		{
			// Unlike the persistable cargos, this setter does no change tracking.
			get { return _kategoriListe; }
			set { _kategoriListe = value; }
		}

		#endregion

		#region Private varaibler

		private KategoriListe _kategoriListe;

		#endregion
	}
}
