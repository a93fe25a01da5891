using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
	#region BrukerGruppeCargo

	/// <summary>
	/// Cargo klasse for å overføre brukergruppedata.
	/// </summary>
	[Serializable]
	public class BrukerGruppeCargo : IPersistable, ICloneable
	{
		#region Private var
		/// <summary>
		/// Minus one is used as the number of a group not yet saved.
		/// </summary>
		private int _brukergruppeNr;
		private string _navn;
		private int? _accessLevel;
		private bool _kanslettes;
		private bool _isChanged;
		private RelationList<int, int> _brukerGruppeFunksjonListe;
		#endregion
		#region Constructor and destructor
		/// <summary>
		/// Lager et nytt cargo objekt
		/// </summary>
		public BrukerGruppeCargo() : this(-1, string.Empty, null, true, new RelationList<int, int>())
		{
			// Set after chaining, since the full constructor never touches IsNew and would leave
			// it false.
			IsNew = true;
		}

		/// <summary>
		/// Lager et nytt cargo objekt
		/// </summary>
		/// <param name="brukergruppeNr">Bruker nr</param>
		/// <param name="navn">Navn</param>
		/// <param name="kanslettes">Kan slettes</param>
		/// <param name="brukerGruppeFunksjonListe">Funksjoner for denne brukergruppen</param>
		public BrukerGruppeCargo(int brukergruppeNr, string navn, int? accessLevel, bool kanslettes, RelationList<int, int> brukerGruppeFunksjonListe)
		{
			_brukergruppeNr = brukergruppeNr;
			_navn = navn;
			_accessLevel = accessLevel;
			_kanslettes = kanslettes;
			_brukerGruppeFunksjonListe = brukerGruppeFunksjonListe;
			
			_isChanged = false;
		}

		#endregion
		#region Properties
		/// <summary>
		/// Brukergruppenr
		/// </summary>
		public int BrukergruppeNr
		{
			get
			{
				return _brukergruppeNr;
			}
			set
			{
				if (_brukergruppeNr != value)
				{
					_isChanged = true;
				}
				_brukergruppeNr = value;
			}
		}

		/// <summary>
		/// Navn
		/// </summary>
		[StringLengthValidator(1, 50, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string Navn
		{
			get
			{
				return _navn;
			}
			set
			{
				if (_navn != value)
				{
					_isChanged = true;
				}
				_navn = value;
			}
		}

		/// <summary>
		/// Tilgangsnivå
		/// </summary>
		public int? AccessLevel
		{
			get
			{
				return _accessLevel;
			}
			set
			{
				// Nullable comparison, so a change between null and a value also marks the group
				// as changed.
				if (_accessLevel != value)
				{
					_isChanged = true;
				}
				_accessLevel = value;
			}
		}

		/// <summary>
		/// Kan slettes
		/// </summary>
		public bool Kanslettes
		{
			get
			{
				return _kanslettes;
			}
			set
			{
				if (_kanslettes != value)
				{
					_isChanged = true;
				}
				_kanslettes = value;
			}
		}

		/// <summary>
		/// Liste med funksjoner for denne brukergruppen
		/// </summary>
		public RelationList<int, int> BrukerGruppeFunksjonListe
		{
			get { return _brukerGruppeFunksjonListe; }
			// Replacing the list does not mark the group as changed; only the list's own IsChanged
			// feeds into the flag.
			set
			{
				_brukerGruppeFunksjonListe = value;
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
			// Reading the flag copies a changed function list into it, so the group stays changed
			// even after the list is later reset.
			get
			{
				if (_brukerGruppeFunksjonListe != null && _brukerGruppeFunksjonListe.IsChanged)
				{
					_isChanged = true;
				}
				return _isChanged;
			}
			set
			{
				_isChanged = value;
			}
		}

		/// <summary>
		/// Spesifiserer om dataene er nye
		/// </summary>
		public bool IsNew { get; set; }
		#endregion


		#region ICloneable Members

		/// <summary>
		/// Shallow copy; the clone shares the same function list with the original.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		#endregion
	}
	#endregion
}
