using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Cargo-klasse for Holidays (del av grunndata ved registrering av grunndata).
	/// </summary>
	[Serializable]
	public class HolidaysCargo : IPersistable
	{
		#region Private var

		private bool _isChanged;
		private bool _isNew;
		/// <summary>
		/// The library's minimum date stands for a date not yet set.
		/// </summary>
		private DateTime _hell_dato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		/// <summary>
		/// int.MinValue marks a holiday type not yet chosen.
		/// </summary>
		private int _hell_typer_type = int.MinValue;
		private string _hell_navn = string.Empty;

		#endregion //Private var

		#region Construstors

		public HolidaysCargo()
		{
			_isNew = true;
		}

		/// <summary>
		/// Loaded rows start as neither new nor changed.
		/// </summary>
		public HolidaysCargo(DateTime hellDato, int hellTyperType, string hellNavn)
		{
			_hell_dato = hellDato;
			_hell_typer_type = hellTyperType;
			_hell_navn = hellNavn;

			_isChanged = false;
			_isNew = false;
		}

		#endregion //Construstors

		#region Properties

		/// <summary>Id for helligdager</summary>
		public DateTime HellDato
		{
			get
			{
				return _hell_dato;
			}
			set
			{
				if (_hell_dato != value)
				{
					_isChanged = true;
				}
				_hell_dato = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellTyperType
		{
			get
			{
				return _hell_typer_type;
			}
			set
			{
				if (_hell_typer_type != value)
				{
					_isChanged = true;
				}
				_hell_typer_type = value;
			}
		}

		/// <summary>Navn på helligdager</summary>
		public string HellNavn
		{
			get
			{
				return _hell_navn;
			}
			set
			{
				if (_hell_navn != value)
				{
					_isChanged = true;
				}
				_hell_navn = value;
			}
		}

		#endregion

		#region IPersisitance Contract Properties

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

		#endregion IPersisitance Contract Properties
	}
}
