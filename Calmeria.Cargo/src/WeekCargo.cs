using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Cargo-klasse for WEEK (del av grunndata ved registrering av grunndata).
	/// </summary>
	[Serializable]
	public class WeekCargo : IPersistable
	{
		#region Private var
		private bool _isChanged;
		private bool _isNew;
		/// <summary>
		/// int.MinValue marks a week number not yet set.
		/// </summary>
		private int _uke_nr = int.MinValue;
		private string _uke_navn = string.Empty;

		#endregion //Private var

		#region Construstors

		public WeekCargo()
		{
			_isNew = true;
		}

		/// <summary>
		/// Loaded rows start as neither new nor changed.
		/// </summary>
		public WeekCargo(int ukeNr, string ukeNavn)
		{
			_uke_nr = ukeNr;
			_uke_navn = ukeNavn;

			_isChanged = false;
			_isNew = false;
		}

		#endregion //Construstors

		#region Properties

		/// <summary>Id for ukene</summary>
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

		/// <summary>Navn til ukenr. Det er det samme som ukenr.</summary>
		public string UkeNavn
		{
			get
			{
				return _uke_navn;
			}
			set
			{
				if (_uke_navn != value)
				{
					_isChanged = true;
				}
				_uke_navn = value;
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
