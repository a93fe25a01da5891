using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
	/// <summary>
	/// En Cargo-klasse representerer en datatransportklasse.
	/// I dette tilfellet inneholder klassen informasjon om en resultatlinje i lønnsrapporten.
	/// </summary>
	[Serializable]
	public class SalaryReportResultsCargo : IPersistable
	{
		#region Constructors and Finalizers

		public SalaryReportResultsCargo()
		{
		}

		/// <summary>
		/// Builds a row from loaded data. _isChanged is cleared so the row does not count as
		/// edited, but IsNew stays true because _isNew keeps its initial value.
		/// </summary>
		public SalaryReportResultsCargo(long ansattNr, string ansattNavn, string ansattEtternavn,
		                                int avdelingNr, GeneriskIdOgCargoListe<int, AkkumulertUtLonnartCargo> liste)
		{
			_ansattNr = ansattNr;
			_ansattNavn = ansattNavn;
			_ansattEtterNavn = ansattEtternavn;
			_avdelingNr = avdelingNr;
			_liste = liste;
			_isChanged = false;
		}

		#endregion

		#region Keyfields

		/// <summary>
		/// The AnsattNr property gets and sets the AnsattNr property. 
		/// </summary>
		public long AnsattNr
		{
			get { return _ansattNr; }
			set
			{
				// The dirty flag is raised only when the value actually differs, so assigning the
				// same number again leaves IsChanged untouched.
				if (value != _ansattNr)
				{
					_ansattNr = value;
					_isChanged = true;
				}
			}
		}

		#endregion

		#region Field properties

		/// <summary>
		/// The ResultatList property gets and sets the ResultatList property. 
		/// </summary>
		public GeneriskIdOgCargoListe<int, AkkumulertUtLonnartCargo> ResultatList
		{
			get { return _liste; }
			set
			{
				// This compares references, not contents. Replacing the list with another instance
				// marks the row changed, but editing the current list in place does not.
				if (value != _liste)
				{
					_liste = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// The AnsattNavn property gets and sets the AnsattNavn property. 
		/// </summary>
		public string AnsattNavn
		{
			get { return _ansattNavn; }
			set
			{
				if (value != _ansattNavn)
				{
					_ansattNavn = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// The AnsattEtterNavn property gets and sets the AnsattEtterNavn property. 
		/// </summary>
		public string AnsattEtterNavn
		{
			get { return _ansattEtterNavn; }
			set
			{
				if (value != _ansattEtterNavn)
				{
					_ansattEtterNavn = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// The AvdelingNr property gets and sets the AvdelingNr property. 
		/// </summary>
		public int AvdelingNr
		{
			get { return _avdelingNr; }
			set
			{
				if (value != _avdelingNr)
				{
					_avdelingNr = value;
					_isChanged = true;
				}
			}
		}

		#endregion

		#region Variables

		/// <summary>
		/// -1 marks a row with no employee assigned yet. Unlike AnsattDatoCargo, IsNew here does
		/// not read this field.
		/// </summary>
		private long _ansattNr = -1;
		private string _ansattNavn;
		private string _ansattEtterNavn;
		private int _avdelingNr;
		private GeneriskIdOgCargoListe<int, AkkumulertUtLonnartCargo> _liste;

		#endregion

		#region IPersistable Members

		/// <summary>
		/// The IsChanged property indicates the Cargo state, relative to the underlying data in the database.
		/// </summary>
		public bool IsChanged
		{
			get { return _isChanged ? true : false; }
			set { _isChanged = value; }
		}

		/// <summary>
		/// The IsNew property indicates the Cargo state, relative to the underlying data in the database.
		/// </summary>
		public bool IsNew
		{
			get { return _isNew ? true : false; }
			set { _isNew = value; }
		}

		#endregion

		#region Protected Variables

		private bool _isChanged;
		/// <summary>
		/// A row starts as new, even when built with the full constructor; a caller must clear
		/// IsNew after loading from the database.
		/// </summary>
		private bool _isNew = true;

		#endregion
	}
}
