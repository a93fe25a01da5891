using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
	/// <summary>
	/// En Cargo-klasse representerer en datatransportklasse.
	/// I dette tilfellet inneholder klassen informasjon om en jobb for en ansatt på en dato.
	/// </summary>
	[Serializable]
	public class AnsattDatoJobbCargo
	{
		#region Constructors and Finalizers

		public AnsattDatoJobbCargo()
		{
		}

		/// <summary>
		/// The full constructor sets IsNew to false and clears IsChanged, so the object counts as a
		/// stored, unedited row.
		/// </summary>
		public AnsattDatoJobbCargo(long ansattNr, DateTime dato, long jobbNr, int avsluttet, int godkjent, int jobbKommerFra)
		{
			_ansattNr = ansattNr;
			_dato = dato;
			_jobbNr = jobbNr;
			_avsluttet = avsluttet;
			_godkjent = godkjent;
			_jobbKommerFra = jobbKommerFra;
			_isNew = false;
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
				if (_ansattNr != value)
				{
					_isChanged = true;
				}
				_ansattNr = value;
			}
		}

		/// <summary>
		/// The dato property gets and sets the dato property. 
		/// </summary>
		public DateTime Dato
		{
			get { return _dato; }
			set
			{
				if (_dato != value)
				{
					_isChanged = true;
				}
				_dato = value;
			}
		}

		#endregion

		#region Field properties

		/// <summary>
		/// The JobbNr property gets and sets the JobbNr property. 
		/// </summary>
		public long JobbNr
		{
			get { return _jobbNr; }
			set
			{
				if (_jobbNr != value)
				{
					_isChanged = true;
				}
				_jobbNr = value;
			}
		}

		/// <summary>
		/// The Avsluttet property gets and sets the Avsluttet property. 
		/// </summary>
		public int Avsluttet
		{
			get { return _avsluttet; }
			set
			{
				if (_avsluttet != value)
				{
					_isChanged = true;
				}
				_avsluttet = value;
			}
		}

		/// <summary>
		/// The Godkjent property gets and sets the Godkjent property. 
		/// </summary>
		public int Godkjent
		{
			get { return _godkjent; }
			set
			{
				if (_godkjent != value)
				{
					_isChanged = true;
				}
				_godkjent = value;
			}
		}

		/// <summary>
		/// The raw Godkjent integer is cast without validation.
		/// </summary>
		public ApprovalStatusEnum ApprovalStatus
		{
			get { return (ApprovalStatusEnum) Godkjent; }
		}

		/// <summary>
		/// The JobbKommerFra property gets and sets the JobbKommerFra property. 
		/// </summary>
		public int JobbKommerFra
		{
			get { return _jobbKommerFra; }
			set
			{
				if (_jobbKommerFra != value)
				{
					_isChanged = true;
				}
				_jobbKommerFra = value;
			}
		}

		#endregion

		#region IPersistable Members

		/// <summary>
		/// The IsChanged property indicates the Cargo state, relative to the underlying data in the database.
		/// </summary>
		public bool IsChanged
		{
			get
			{
				if (_isChanged)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			set { _isChanged = value; }
		}

		/// <summary>
		/// The IsNew property indicates the Cargo state, relative to the underlying data in the database.
		/// </summary>
		public bool IsNew
		{
			// Unlike AnsattDatoCargo, newness here is a stored flag. The default constructor
			// leaves it false, so a caller creating a new row must set it.
			get { return _isNew ? true : false; }
			set { _isNew = value; }
		}

		#endregion

		#region Private vars

		private long _ansattNr = -1;
		private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private long _jobbNr;
		private int _avsluttet;
		private int _godkjent;
		/// <summary>
		/// MinValue marks an unknown origin, which keeps it distinct from a real source code of 0.
		/// </summary>
		private int _jobbKommerFra = Int32.MinValue;
		private bool _isChanged;
		private bool _isNew;

		#endregion
	}
}
