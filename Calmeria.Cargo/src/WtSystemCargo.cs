using System;

using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
	#region WtSystemCargo

	/// <summary>
	/// cargo for wt_system.
	/// </summary>
	[Serializable]
	public class WtSystemCargo
	{
		#region Private var

		private string _systemKey;
		private string _systemValue;
		private string _systemFilter;
		private bool _isChanged;
		private bool _isNew;
		/// <summary>
		/// int.MinValue marks a sort order not given; only the four-argument constructor sets it.
		/// </summary>
		private int _systemSort = Int32.MinValue;

		#endregion Private var

		#region Construstors

		public WtSystemCargo()
		{
			_isNew = true;
		}

		/// <summary>
		/// Bruk denne konstruktøren for å lage et systemobjekt som representerer en bestemt systemnøkkel (enumeriert)
		/// og en streng som skal settes i systemnøkkelen - brukes på server til å registrere systemnøkler for tester
		/// etter at databasen er tømt (Alle data med WinTidAdmin)
		/// </summary>
		/// <param name="nokkel">Systemnøkkel som skal registreres</param>
		/// <param name="value">Verdi som skal settes i systemnøkkelen</param>
		public WtSystemCargo(wtSystemNokkelEnum nokkel, String value)
		{
			// Made as both new and changed so the setting is written even though no setter ran.
			_isNew = true;
			_isChanged = true;
			// The key is the enum member's name, so renaming a member changes the stored key.
			_systemKey = nokkel.ToString();
			_systemValue = value;
		}

		/// <summary>
		/// Bruk denne konstruktøren for å lage et systemobjekt som representerer en bestemt systemnøkkel (enumeriert)
		/// og en boolean som presenteres som int i systemverdien. Brukes på server til å registrere systemnøkler for tester
		/// etter at databasen er tømt (Alle data med WinTidAdmin)
		/// </summary>
		/// <param name="nokkel">Systemnøkkel som skal registreres</param>
		/// <param name="value">Verdi som skal settes i systemnøkkelen</param>
		public WtSystemCargo(wtSystemNokkelEnum nokkel, bool value)
		{
			_isNew = true;
			_isChanged = true;
			_systemKey = nokkel.ToString();
			// Stores true as "1" and false as "0", the form Enabled reads back.
			_systemValue = Convert.ToInt32(value).ToString();
		}

		/// <summary>
		/// Loaded rows start as neither new nor changed.
		/// </summary>
		public WtSystemCargo(string key, string value, string filter, int sort)
		{
			_systemKey = key;
			_systemValue = value;
			_systemFilter = filter;
			_systemSort = sort;

			_isChanged = false;
			_isNew = false;
		}

		#endregion Construstor

		#region Properties

		/// <summary>Systemnøkkel</summary>
		public string Key
		{
			get
			{
				return _systemKey;
			}

			set
			{
				// String comparison is by value, so equal text does not mark a change.
				if (_systemKey != value)
				{
					_isChanged = true;
				}
				_systemKey = value;
			}
		}

		/// <summary>Systemverdi</summary>
		public string Value
		{
			get
			{
				return _systemValue;
			}

			set
			{
				if (_systemValue != value)
				{
					_isChanged = true;
				}
				_systemValue = value;
			}
		}

		/// <summary>Systemfilter</summary>
		public string Filter
		{
			get
			{
				return _systemFilter;
			}

			set
			{
				if (_systemFilter != value)
				{
					_isChanged = true;
				}
				_systemFilter = value;
			}
		}

		/// <summary>Sorteringsnr</summary>
		public int Sort
		{
			get
			{
				return _systemSort;
			}
			set
			{
				if (_systemSort != value)
				{
					_isChanged = true;
				}
				_systemSort = value;
			}
		}

		#endregion Properties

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

		#region Helpers

		/// <summary>
		/// Sjekker om dette systemvariablen er aktivert.
		/// <para>Dette er en hjelpemetode for å sjekke systemvariabler av typen:
		/// 0 = ikke aktiv</para>
		/// <para>1 = aktiv</para>
		/// <para>Merk: For spesialtilfeller må tilsvarende metode som denne lages for denne klassen</para>
		/// </summary>
		public bool Enabled
		{
			get
			{
				// Null or empty counts as off.
				if (string.IsNullOrEmpty(_systemValue))
					return false;  // default 

				// Only exactly "1" is on; "true", " 1" or "2" read as off.
				return _systemValue == "1";
			}
		}

		#endregion
	}

	#endregion WtSystemCargo
}
