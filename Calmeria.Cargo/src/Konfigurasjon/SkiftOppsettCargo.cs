using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public class SkiftOppsettCargo : AbstractGeneriskOppsettCargo
	{
		/// <summary>
		/// Maps the shift list to its table, id column and description column; the base class fills
		/// this readonly field.
		/// </summary>
		[KonfigurasjonsFeltDBRelasjon("Skift", "SkiftID", "Beskrivelse", true), KonfigurasjonsFelt("Skift")]
		private readonly GeneriskOppsettCargoVerdiListe _skiftListe;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="oppsettId"></param>
		/// <param name="navn"></param>
		/// <param name="brukerId"></param>
		/// <param name="kanBrukesAvAndre"></param>
		/// <param name="sistEndret"></param>
		/// <param name="verdier"></param>
		public SkiftOppsettCargo(int oppsettId, string navn, string brukerId, bool kanBrukesAvAndre, DateTime sistEndret, Dictionary<string, IGeneriskOppsettVerdi> verdier, string lastModifiedBy)
			: base(oppsettId, navn, brukerId, kanBrukesAvAndre, sistEndret, verdier, lastModifiedBy)
		{
		}

		/// <summary>
		/// Constructor til bruk i guiet for nye oppsett.
		/// </summary>
		/// <param name="brukerId"></param>
		/// <param name="navn"></param>
		public SkiftOppsettCargo(string brukerId, string navn)
			: base(brukerId, navn)
		{
			// A new shift setup gets empty descriptions; this relies on the base constructor
			// having created _skiftListe.
			_skiftListe.OppdaterBeskrivelser(new Dictionary<string, string>());
		}

		/// <summary>
		/// 
		/// </summary>
		public GeneriskOppsettCargoVerdiListe SkiftListe
		{
			get
			{
				return _skiftListe;
			}
		}
	}
}
