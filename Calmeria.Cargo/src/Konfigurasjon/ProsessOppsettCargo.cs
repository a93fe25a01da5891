using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public class ProsessOppsettCargo : AbstractGeneriskOppsettCargo
	{
		/// <summary>
		/// The attributes map this field to a database table, id column and name column; the base
		/// class is expected to fill it, since no code shown assigns it.
		/// </summary>
		[KonfigurasjonsFeltDBRelasjon("pfelt2", "pfelt2_nr", "pfelt2_navn", false), KonfigurasjonsFelt("Prosess")]
		private readonly GeneriskOppsettCargoVerdiListe _prosessListe;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="oppsettId"></param>
		/// <param name="navn"></param>
		/// <param name="brukerId"></param>
		/// <param name="kanBrukesAvAndre"></param>
		/// <param name="sistEndret"></param>
		/// <param name="verdier"></param>
		public ProsessOppsettCargo(int oppsettId, string navn, string brukerId, bool kanBrukesAvAndre, DateTime sistEndret, Dictionary<string, IGeneriskOppsettVerdi> verdier, string lastModifiedBy)
			: base(oppsettId, navn, brukerId, kanBrukesAvAndre, sistEndret, verdier, lastModifiedBy)
		{
		}

		/// <summary>
		/// Constructor til bruk i guiet for nye oppsett.
		/// </summary>
		/// <param name="brukerId"></param>
		/// <param name="navn"></param>
		public ProsessOppsettCargo(string brukerId, string navn)
			: base(brukerId, navn)
		{
			// Starts descriptions from an empty dictionary for a new setup; _prosessListe must
			// already be set by the base constructor or this throws.
			_prosessListe.OppdaterBeskrivelser(new Dictionary<string, string>());
		}

		/// <summary>
		/// 
		/// </summary>
		public GeneriskOppsettCargoVerdiListe ProsessListe
		{
			get
			{
				return _prosessListe;
			}
		}
	}
}
