using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Cargo-klasse for MoveableHoliday (flyttbare helligdager) del av grunndata.
	/// </summary>
	[Serializable]
	public class MoveableHolidayCargo : IPersistable
	{
		#region Private var

		private bool _isChanged;
		/// <summary>
		/// Minus one is a valid offset under the range rule, so it cannot mark a missing value; use
		/// IsNew instead.
		/// </summary>
		private int _hell_bev_forskivning = -1;
		private string _hell_bev_navn = string.Empty;
		private int _hell_typer_type = int.MinValue;
		private string _hell_bev_blokk_navn = string.Empty;
		private bool _isNew = true;

		#endregion

		#region Constructor(s)

		public MoveableHolidayCargo()
		{
			_isNew = true;
		}

		public MoveableHolidayCargo(int hellBevForskivning, string hellBevNavn, int hellTyperType, string hellBevBlokkNavn)
		{
			_hell_bev_forskivning = hellBevForskivning;
			_hell_bev_navn = hellBevNavn;
			_hell_typer_type = hellTyperType;
			_hell_bev_blokk_navn = hellBevBlokkNavn;

			_isChanged = false;
			_isNew = false;
		}

		#endregion //Constructor(s)

		#region Properties

		/// <summary>Antall dager forskjøvet fra basisdato (påskedag)</summary>
		[RangeValidator(-356, RangeBoundaryType.Inclusive, 365, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public int HellBevForskivning
		{
			get { return _hell_bev_forskivning; }
			set
			{
				if (_hell_bev_forskivning != value)
				{
					_isChanged = true;
				}
				_hell_bev_forskivning = value;
			}
		}

		/// <summary>Navn på flyttbare helligdager</summary>
		[StringLengthValidator(1, 80, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string HellBevNavn
		{
			get { return _hell_bev_navn; }
			set
			{
				if (_hell_bev_navn != value)
				{
					_isChanged = true;
				}
				_hell_bev_navn = value;
			}
		}

		/// <summary>Id for helligtypen (Kan være Arbeitsdag, Hellig eller Søndag)</summary>
		public int HellTyperType
		{
			get { return _hell_typer_type; }
			set
			{
				if (_hell_typer_type != value)
				{
					_isChanged = true;
				}
				_hell_typer_type = value;
			}
		}

		/// <summary>Blokknavn for grupperingsvisning av flyttbare helligdager</summary>
		public string HellBevBlokkNavn
		{
			get { return _hell_bev_blokk_navn; }
			set
			{
				if (_hell_bev_blokk_navn != value)
				{
					_isChanged = true;
				}
				_hell_bev_blokk_navn = value;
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
