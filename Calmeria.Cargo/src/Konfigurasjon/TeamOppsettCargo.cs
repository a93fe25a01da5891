using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public class TeamOppsettCargo : AbstractGeneriskOppsettCargo
	{
		/// <summary>
		/// Maps the team list to its table, number column and name column; the base class fills
		/// this readonly field.
		/// </summary>
		[KonfigurasjonsFeltDBRelasjon("Pfelt1", "pfelt1_nr", "pfelt1_navn", false), KonfigurasjonsFelt("Team")]
		private readonly GeneriskOppsettCargoVerdiListe _teamListe;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="oppsettId"></param>
		/// <param name="navn"></param>
		/// <param name="brukerId"></param>
		/// <param name="kanBrukesAvAndre"></param>
		/// <param name="sistEndret"></param>
		/// <param name="verdier"></param>
		public TeamOppsettCargo(int oppsettId, string navn, string brukerId, bool kanBrukesAvAndre, DateTime sistEndret, Dictionary<string, IGeneriskOppsettVerdi> verdier, string lastModifiedBy)
			: base(oppsettId, navn, brukerId, kanBrukesAvAndre, sistEndret, verdier, lastModifiedBy)
		{
		}

		/// <summary>
		/// Constructor til bruk i guiet for nye oppsett.
		/// </summary>
		/// <param name="brukerId"></param>
		/// <param name="navn"></param>
		public TeamOppsettCargo(string brukerId, string navn)
			: base(brukerId, navn)
		{
			// A new team setup gets empty descriptions; this relies on the base constructor having
			// created _teamListe.
			_teamListe.OppdaterBeskrivelser(new Dictionary<string, string>());
		}

		/// <summary>
		/// 
		/// </summary>
		public GeneriskOppsettCargoVerdiListe TeamListe
		{
			get
			{
				return _teamListe;
			}
		}
	}
}
