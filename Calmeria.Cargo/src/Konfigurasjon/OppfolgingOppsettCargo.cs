/*
 * Holds a follow-up setup: name, owner, a sharing flag, switches such as FravaerVarsling,
 * GlemtUtOgInn, GlemtUt, KorreksjonVarsling and Godkjenning with their day counts, and a category
 * notice list. Most setters compare with the stored value and raise the change flag only when it
 * differs, so writing the same value leaves IsChanged untouched. SistEndret marks a change on
 * every write, while the category list setter never does. Clearing IsChanged also clears the
 * list's own flag, so the list must be assigned first.
 */
using System;
using Calmeria.Cargo.Varsling;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public class OppfolgingOppsettCargo : IOppsett
	{
		private string _navn;
		private string _brukerId;
		private bool _kanBrukesAvAndre;
		private bool _fravaerVarsling;
		private bool _glemtUtOgInn;
		private int _antallDagerUtInn;
		private bool _glemtUt;
		private int _antallDagerGlemtUt;
		private bool _korreksjonVarsling;
		private int _korreksjonVerdi;
		private int _antallDagerKorreksjon;
		private bool _godkjenning;
		private int _antallDagerGodkjenning;
		private KategoriVarslingDefinisjonListe _kategoriVarslingDefinisjonListe;
		private string _lastModifiedBy;

		/// <summary>
		/// -1 means not stored yet; IsNew tests for it, and the parameterless constructor keeps
		/// this default.
		/// </summary>
		private int _oppsettId = -1;
		/// <summary>
		/// Starts at the value from PublicConstants.DATETIME_MINVALUE_FOR_WINTID rather than
		/// DateTime.MinValue.
		/// </summary>
		private DateTime _sistEndret = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		/// <summary>
		/// Raised by property setters when a value changes and cleared through IsChanged.
		/// </summary>
		private bool _isChanged;

		/// <summary>
		/// 
		/// </summary>
		public OppfolgingOppsettCargo()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		public OppfolgingOppsettCargo(int oppsettId, string navn, string brukerId, bool kanBrukesAvAndre, bool fravaerVarsling, bool glemtUtOgInn, int antallDagerUtInn, bool glemtUt, int antallDagerGlemtUt, bool korreksjonVarsling, int korreksjonVerdi, int antallDagerKorreksjon,
			DateTime sistEndret, bool godkjenning, int antallDagerGodkjenning, string lastModifiedBy)
		{
			_oppsettId = oppsettId;
			_navn = navn;
			_brukerId = brukerId;
			_kanBrukesAvAndre = kanBrukesAvAndre;
			_fravaerVarsling = fravaerVarsling;
			_glemtUtOgInn = glemtUtOgInn;
			_antallDagerUtInn = antallDagerUtInn;
			_glemtUt = glemtUt;
			_antallDagerGlemtUt = antallDagerGlemtUt;
			_korreksjonVarsling = korreksjonVarsling;
			_korreksjonVerdi = korreksjonVerdi;
			_antallDagerKorreksjon = antallDagerKorreksjon;
			_sistEndret = sistEndret;
			_godkjenning = godkjenning;
			_antallDagerGodkjenning = antallDagerGodkjenning;
			_lastModifiedBy = lastModifiedBy;
			// Fields are written directly, so a setup built from stored values starts unchanged;
			// the category list is not set here and stays null until assigned.
			_isChanged = false;
		}

		/// <summary>
		/// 
		/// </summary>
		public int OppsettId
		{
			get
			{
				return _oppsettId;
			}
			set
			{
				// Changing the id marks the cargo as changed; setting it to -1 also makes IsNew
				// true.
				if (value != _oppsettId)
				{
					_oppsettId = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Returnerer sant dersom det er gjort endringer i cargoen.
		/// </summary>
		public bool IsChanged
		{
			get
			{
				return _isChanged;
			}
			set
			{
				// Only false is passed down to the category list, which is dereferenced here, so
				// the list must be assigned before false is written; setting true leaves the
				// list's flag alone.
				if (value == false)
				{
					_kategoriVarslingDefinisjonListe.IsChanged = false;
				}
				_isChanged = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string BrukerId
		{
			get
			{
				return _brukerId;
			}
			set
			{
				// Plain string inequality, so going from null to an empty string counts as a
				// change.
				if (value != _brukerId)
				{
					_brukerId = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string Navn
		{
			get
			{
				return _navn;
			}
			set
			{
				if (value != _navn)
				{
					_navn = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public DateTime SistEndret
		{
			get
			{
				return _sistEndret;
			}
			set
			{
				// No equality check: every write, even of the same date, sets the change flag.
				_sistEndret = value;
				_isChanged = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool KanBrukesAvAndre
		{
			get
			{
				return _kanBrukesAvAndre;
			}
			set
			{
				if (value != _kanBrukesAvAndre)
				{
					_kanBrukesAvAndre = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Returnerer sant dersom datacontainerobjektet ikke eksisterer i databasen ennå.
		/// OppsettId må være -1 for å være ny.
		/// </summary>
		public bool IsNew
		{
			get
			{
				if (_oppsettId == -1)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Angir om fraværsvarsling skal være aktivert
		/// </summary>
		public bool FravaerVarsling
		{
			get
			{
				return _fravaerVarsling;
			}
			set
			{
				if (value != _fravaerVarsling)
				{
					_fravaerVarsling = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool GlemtUtOgInn
		{
			get
			{
				return _glemtUtOgInn;
			}
			set
			{
				if (value != _glemtUtOgInn)
				{
					_glemtUtOgInn = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool GlemtUt
		{
			get
			{
				return _glemtUt;
			}
			set
			{
				if (value != _glemtUt)
				{
					_glemtUt = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Angir om det skal sendes varsling ved godkjennelse av korreksjon
		/// </summary>
		public bool KorreksjonVarsling
		{
			get
			{
				return _korreksjonVarsling;
			}
			set
			{
				if (value != _korreksjonVarsling)
				{
					_korreksjonVarsling = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool Godkjenning
		{
			get
			{
				return _godkjenning;
			}
			set
			{
				if (value != _godkjenning)
				{
					_godkjenning = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int AntallDagerUtInn
		{
			get
			{
				return _antallDagerUtInn;
			}
			// No range check; zero or negative day counts are stored as given.
			set
			{
				if (value != _antallDagerUtInn)
				{
					_antallDagerUtInn = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int AntallDagerGlemtUt
		{
			get
			{
				return _antallDagerGlemtUt;
			}
			set
			{
				if (value != _antallDagerGlemtUt)
				{
					_antallDagerGlemtUt = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int AntallDagerGodkjenning
		{
			get
			{
				return _antallDagerGodkjenning;
			}
			set
			{
				if (value != _antallDagerGodkjenning)
				{
					_antallDagerGodkjenning = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Tilsvarer antall timer tilbake i tid...
		/// </summary>
		public int KorreksjonVerdi
		{
			get
			{
				return _korreksjonVerdi;
			}
			set
			{
				if (value != _korreksjonVerdi)
				{
					_korreksjonVerdi = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int AntallDagerKorreksjon
		{
			get
			{
				return _antallDagerKorreksjon;
			}
			set
			{
				if (value != _antallDagerKorreksjon)
				{
					_antallDagerKorreksjon = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Listen med alle kategorivarslingsdefinisjonene i cargoen.
		/// </summary>
		public KategoriVarslingDefinisjonListe KategoriVarslingDefinisjonListe
		{
			get
			{
				return _kategoriVarslingDefinisjonListe;
			}
			set
			{
				// Replaces the list without touching the change flag, so swapping lists alone
				// leaves IsChanged false.
				_kategoriVarslingDefinisjonListe = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string LastModifiedBy
		{
			get
			{
				return _lastModifiedBy;
			}
			set
			{
				if (value != _lastModifiedBy)
				{
					_lastModifiedBy = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string OppsettType
		{
			get
			{
				// Always the name of oppsettCargoTypeEnum.Oppfolging, whatever the instance holds.
				return oppsettCargoTypeEnum.Oppfolging.ToString();
			}
		}
	}
}
