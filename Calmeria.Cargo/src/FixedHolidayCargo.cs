using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Cargo-klasse for FixedHoliday (faste helligdager) del av grunndata ved registrering av grunndata.
	/// </summary>
	[Serializable]
	public class FixedHolidayCargo : IPersistable
	{
		#region Private var

		private bool _isChanged;
		/// <summary>
		/// Minus one marks month and day as not yet set on a new holiday.
		/// </summary>
		private int _hell_faste_mnd_nr = -1;
		private int _hell_faste_dag_nummer = -1;

		/// <summary>
		/// The New pair holds the edited month and day while the originals keep the stored key, so
		/// a move can be saved against the old row.
		/// </summary>
		private int _hell_faste_dag_nummer_new = -1;
		private int _hell_faste_mnd_nr_new = -1;
		private string _hell_faste_navn = string.Empty;
		/// <summary>
		/// int.MinValue marks a weekday holiday type that has not been chosen.
		/// </summary>
		private int _hell_typer_mandag = int.MinValue;
		private int _hell_typer_tirsdag = int.MinValue;
		private int _hell_typer_onsdag = int.MinValue;
		private int _hell_typer_torsdag = int.MinValue;
		private int _hell_typer_fredag = int.MinValue;
		private int _hell_typer_lordag = int.MinValue;
		private int _hell_typer_sondag = int.MinValue;
		private bool _isNew = true;

		#endregion

		#region Constructor(s)

		public FixedHolidayCargo()
		{
			_isNew = true;
		}

		/// <summary>
		/// Loaded holidays start with the New pair equal to the stored key, and as neither new nor
		/// changed.
		/// </summary>
		public FixedHolidayCargo(int hellFasteMndNr, int hellFasteDagNummer, string hellFasteNavn, int hellTyperMandag, int hellTyperTirsdag, int hellTyperOnsdag, int hellTyperTorsdag, int hellTyperFredag, int hellTyperLordag, int hellTyperSondag)
		{
			_hell_faste_mnd_nr = hellFasteMndNr;
			_hell_faste_dag_nummer = hellFasteDagNummer;

			_hell_faste_mnd_nr_new = hellFasteMndNr;
			// Reads the property, which at this point already holds hellFasteDagNummer.
			_hell_faste_dag_nummer_new = this.HellFasteDagNummer;

			_hell_faste_navn = hellFasteNavn;
			_hell_typer_mandag = hellTyperMandag;
			_hell_typer_tirsdag = hellTyperTirsdag;
			_hell_typer_onsdag = hellTyperOnsdag;
			_hell_typer_torsdag = hellTyperTorsdag;
			_hell_typer_fredag = hellTyperFredag;
			_hell_typer_lordag = hellTyperLordag;
			_hell_typer_sondag = hellTyperSondag;

			_isChanged = false;
			_isNew = false;
		}

		#endregion //Constructor(s)

		#region Properties

		/// <summary>Id for faste helligdager</summary>
		public int HellFasteMndNr
		{
			get { return _hell_faste_mnd_nr; }
			set
			{
				if (_hell_faste_mnd_nr != value)
				{
					// Goes through the IsChanged property rather than the field; both have the
					// same effect here.
					IsChanged = true;
				}
				_hell_faste_mnd_nr = value;
			}
		}

		/// <summary>Id for faste helligdager</summary>
		public int HellFasteDagNummer
		{
			get { return _hell_faste_dag_nummer; }
			set
			{
				if (_hell_faste_dag_nummer != value)
				{
					IsChanged = true;
				}
				_hell_faste_dag_nummer = value;
			}
		}

		/// <summary>Id for faste helligdager</summary>
		public int HellFasteMndNrNew
		{
			get { return _hell_faste_mnd_nr_new; }
			set
			{
				if (_hell_faste_mnd_nr_new != value)
				{
					IsChanged = true;
				}
				_hell_faste_mnd_nr_new = value;
			}
		}

		/// <summary>Id for faste helligdager</summary>
		public int HellFasteDagNummerNew
		{
			get { return _hell_faste_dag_nummer_new; }
			set
			{
				if (_hell_faste_dag_nummer_new != value)
				{
					IsChanged = true;
				}
				_hell_faste_dag_nummer_new = value;
			}
		}

		/// <summary>Navn på faste helligdager</summary>
		[StringLengthValidator(1, 80, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string HellFasteNavn
		{
			get { return _hell_faste_navn; }
			set
			{
				if (_hell_faste_navn != value)
				{
					IsChanged = true;
				}
				_hell_faste_navn = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellTyperMandag
		{
			get { return _hell_typer_mandag; }
			set
			{
				if (_hell_typer_mandag != value)
				{
					IsChanged = true;
				}
				_hell_typer_mandag = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellTyperTirsdag
		{
			get { return _hell_typer_tirsdag; }
			set
			{
				if (_hell_typer_tirsdag != value)
				{
					IsChanged = true;
				}
				_hell_typer_tirsdag = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellTyperOnsdag
		{
			get { return _hell_typer_onsdag; }
			set
			{
				if (_hell_typer_onsdag != value)
				{
					IsChanged = true;
				}
				_hell_typer_onsdag = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellTyperTorsdag
		{
			get { return _hell_typer_torsdag; }
			set
			{
				if (_hell_typer_torsdag != value)
				{
					IsChanged = true;
				}
				_hell_typer_torsdag = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellTyperFredag
		{
			get { return _hell_typer_fredag; }
			set
			{
				if (_hell_typer_fredag != value)
				{
					IsChanged = true;
				}
				_hell_typer_fredag = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellTyperLordag
		{
			get { return _hell_typer_lordag; }
			set
			{
				if (_hell_typer_lordag != value)
				{
					IsChanged = true;
				}
				_hell_typer_lordag = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellTyperSondag
		{
			get { return _hell_typer_sondag; }
			set
			{
				if (_hell_typer_sondag != value)
				{
					IsChanged = true;
				}
				_hell_typer_sondag = value;
			}
		}

		#endregion

		#region IPersisitance Contract Properties

		/// <summary>
		/// Setter som brukes for å indikere at dataene i dette cargo objektet er endret og derfor
		/// må lagres når server funksjonen IPersitable.Save kalles
		/// 
		/// Denne trenger ikke være public, men er det fordi læring av .Net viser at debuggeren ikke
		/// virker hvis f.eks en private eventhandler benytter denne metoden.
		/// </summary>
		public bool IsChanged
		{
			// Returns only the stored flag; there are no child objects to consult.
			get
			{
				if (_isChanged)
				{
					return true;
				}
				return false;
			}
			set
			{
				_isChanged = value;
			}
		}

		/// <summary>	Spesifiserer om dataene er nye. </summary>
		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value; }
		}

		#endregion
	}
}
