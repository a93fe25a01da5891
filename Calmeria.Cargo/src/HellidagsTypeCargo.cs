using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Cargo-klasse for HellidagsType (del av grunndata ved registrering av grunndata).
	/// </summary>
	[Serializable]
	public class HellidagsTypeCargo : IPersistable, IDisplayItem
	{
		#region Private var
		private bool _isChanged;
		/// <summary>
		/// Minus one makes IsNew true until a real type number is set.
		/// </summary>
		private int _hell_typer_nr = -1;
		private string _hell_typer_navn = string.Empty;

		#endregion //Private var

		#region Construstors

		public HellidagsTypeCargo()
		{
		}

		/// <summary>
		/// Konstruktér og returnér et helligdagstypetobjekt.
		/// </summary>
		/// <param name="hellTyperNr"></param>
		/// <param name="hellTyperNavn"></param>
		public HellidagsTypeCargo(int hellTyperNr, string hellTyperNavn)
		{
			_hell_typer_nr = hellTyperNr;
			_hell_typer_navn = hellTyperNavn;

			_isChanged = false;
		}


		#endregion //Construstors

		#region Properties

		/// <summary>	Gets or sets the hell typer nr. </summary>
		///
		/// <value>	The hell typer nr. </value>
		public int HellTyperNr
		{
			get
			{
				return _hell_typer_nr;
			}
			set
			{
				if (_hell_typer_nr != value)
				{
					_isChanged = true;
				}
				_hell_typer_nr = value;
			}
		}

		/// <summary>	Gets or sets the hell typer navn. </summary>
		///
		/// <value>	The hell typer navn. </value>
		[StringLengthValidator(1, 80, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string HellTyperNavn
		{
			get
			{
				return _hell_typer_navn;
			}
			set
			{
				if (_hell_typer_navn != value)
				{
					_isChanged = true;
				}
				_hell_typer_navn = value;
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
			// Derived from the number alone, so setting a number other than minus one makes the
			// type count as existing.
			get { return _hell_typer_nr == -1; }
		}

		#endregion IPersisitance Contract Properties

		#region IDisplayItem Members

		public int Value
		{
			get { return _hell_typer_nr; }
		}

		public string DisplayText
		{
			get { return _hell_typer_navn; }
		}

		#endregion
	}
}
