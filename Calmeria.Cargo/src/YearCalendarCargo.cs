using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Cargo-klasse for YearCalendar (del av grunndata ved registrering av grunndata).
	/// </summary>
	[Serializable]
	public class YearCalendarCargo : IPersistable
	{
		private bool _isChanged;
		/// <summary>
		/// The library's minimum date stands for a date not yet set, and int.MinValue for numbers
		/// not yet set.
		/// </summary>
		private DateTime _dato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private int _aar_nr = int.MinValue;
		private int _mnd_nr = int.MinValue;
		private int _uke_nr = int.MinValue;
		private int _ukedag_nr = int.MinValue;
		private int _dag_nr = int.MinValue;
		private int _hell_type = int.MinValue;
		private string _dato_navn = string.Empty;
		private bool _isNew = true;


		#region Construstors

		public YearCalendarCargo()
		{
			_isNew = true;
		}

		/// <summary>
		/// Loaded rows start as neither new nor changed; the numbers are stored as given, with no
		/// check that they match the date.
		/// </summary>
		public YearCalendarCargo(DateTime dato, int aarNr, int mndNr, int ukeNr, int ukedagNr, int dagNr, int hellType, string datoNavn)
		{
			_dato = dato;
			_aar_nr = aarNr;
			_mnd_nr = mndNr;
			_uke_nr = ukeNr;
			_ukedag_nr = ukedagNr;
			_dag_nr = dagNr;
			_hell_type = hellType;
			_dato_navn = datoNavn;

			_isChanged = false;
			_isNew = false;
		}

		#endregion //Construstors

		#region Properties

		/// <summary>Dato</summary>
		public DateTime Dato
		{
			get
			{
				return _dato;
			}
			set
			{
				if (_dato != value)
				{
					_isChanged = true;
				}
				_dato = value;
			}
		}

		/// <summary>Årsnr</summary>
		public int AarNr
		{
			get
			{
				return _aar_nr;
			}
			set
			{
				if (_aar_nr != value)
				{
					_isChanged = true;
				}
				_aar_nr = value;
			}
		}

		/// <summary>Månedsnr</summary>
		public int MndNr
		{
			get
			{
				return _mnd_nr;
			}
			set
			{
				if (_mnd_nr != value)
				{
					_isChanged = true;
				}
				_mnd_nr = value;
			}
		}

		/// <summary>Uken i året</summary>
		public int UkeNr
		{
			get
			{
				return _uke_nr;
			}
			set
			{
				if (_uke_nr != value)
				{
					_isChanged = true;
				}
				_uke_nr = value;
			}
		}

		/// <summary>Ukedagsnr  1 = mandag ...</summary>
		public int UkedagNr
		{
			get
			{
				return _ukedag_nr;
			}
			set
			{
				if (_ukedag_nr != value)
				{
					_isChanged = true;
				}
				_ukedag_nr = value;
			}
		}

		/// <summary>Dagsnr i året</summary>
		public int DagNr
		{
			get
			{
				return _dag_nr;
			}
			set
			{
				if (_dag_nr != value)
				{
					_isChanged = true;
				}
				_dag_nr = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellType
		{
			get
			{
				return _hell_type;
			}
			set
			{
				if (_hell_type != value)
				{
					_isChanged = true;
				}
				_hell_type = value;
			}
		}


		/// <summary>Navn på evt. helligdag eller null hvis ikke helligdag</summary>
		public string DatoNavn
		{
			get
			{
				return _dato_navn;
			}
			set
			{
				if (_dato_navn != value)
				{
					_isChanged = true;
				}
				_dato_navn = value;
			}
		}

		#endregion IPersisitance Contract Properties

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

		#endregion IPersisitance Contract Properties
	}
}
