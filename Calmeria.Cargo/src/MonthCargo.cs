using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Cargo-klasse for Month (del av grunndata ved registrering av grunndata).
	/// </summary>
	[Serializable]
	public class MonthCargo : IPersistable
	{
		#region Private var

		private bool _isChanged;
		private bool _isNew;
		/// <summary>
		/// int.MinValue marks a month number not yet set.
		/// </summary>
		private int _mnd_nr = int.MinValue;
		private string _mnd_navn = string.Empty;
		private string _mnd_navn_3 = string.Empty;

		#endregion //Private var

		#region Construstors

		public MonthCargo()
		{
			_isNew = true;
		}

		/// <summary>
		/// Loaded rows start as neither new nor changed; the names are stored as given, so null is
		/// possible.
		/// </summary>
		public MonthCargo(int mndNr, string mndNavn, string mndNavn3)
		{
			_mnd_nr = mndNr;
			_mnd_navn = mndNavn;
			_mnd_navn_3 = mndNavn3;

			_isChanged = false;
			_isNew = false;
		}

		#endregion //Construstors

		#region Properties

		/// <summary>Id for månederne</summary>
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

		/// <summary>Navn på måned</summary>
		public string MndNavn
		{
			get { return _mnd_navn; }
			set
			{
				if (_mnd_navn != value)
				{
					_isChanged = true;
				}
				_mnd_navn = value;
			}
		}

		/// <summary>Forkortet navn på måned</summary>
		public string MndNavn3
		{
			get { return _mnd_navn_3; }
			set
			{
				if (_mnd_navn_3 != value)
				{
					_isChanged = true;
				}
				_mnd_navn_3 = value;
			}
		}

		#endregion //Properties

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
			// Returns the stored flag unchanged.
			get { return _isChanged ? true : false; }
			set { _isChanged = value; }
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
