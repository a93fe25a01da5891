/*
 * Holds one supplement registration for an employee and tracks edits to it. Each property setter
 * raises the changed flag only when the new value differs from the stored one, and no setter
 * lowers it again. The full constructor copies every value and leaves the flag false. IsNew is
 * derived solely from the employee number keeping its initial -1.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
	[Serializable]
	public class TilleggCargo
	{
		/// <summary>
		/// The -1 sentinel drives IsNew, so a parameterless-constructed object counts as new until
		/// AnsattNr is set.
		/// </summary>
		private long _ansattNr = -1;
		private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private long _jobbNr;
		private string _delNr = "";
		private DateTime _registrertdato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		/// <summary>
		/// Starts at double.MinValue rather than 0, which tells an unset quantity apart from a real
		/// zero.
		/// </summary>
		private double _antall = double.MinValue;
		/// <summary>
		/// Merk and TasMed default to 1, while Belastes and Monstring default to 0.
		/// </summary>
		private int _merk = 1;
		private string _brukerId = "";
		private int _tasMed = 1;
		private int _belastes;
		private int _monstring;
		private DateTime _fradato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _tildato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private string _generelt = "";
		private bool _isChanged;
		/// <summary>
		/// Nullable, so "no country code" is stored as null rather than as a number.
		/// </summary>
		private int? _countryCodeId;

		public TilleggCargo()
		{}

		public TilleggCargo(long ansattNr, DateTime dato, long jobbNr, string delNr, DateTime registertDato, double antall, int merk, string brukerId, int tasMed, int belastes, int monstring, DateTime fraDato, DateTime tilDato, string generelt, int? countryCodeId)
		{
			_ansattNr = ansattNr;
			_dato = dato;
			_jobbNr = jobbNr;
			_delNr = delNr;
			_registrertdato = registertDato;
			_antall = antall;
			_merk = merk;
			_brukerId = brukerId;
			_tasMed = tasMed;
			_belastes = belastes;
			_monstring = monstring;
			_fradato = fraDato;
			_tildato = tilDato;
			_generelt = generelt;
			_countryCodeId = countryCodeId;
			// Left false so that an object built from stored values reads as unedited.
			_isChanged = false;
		}

		public long AnsattNr
		{
			get
			{
				return _ansattNr;
			}
			set
			{
				if(_ansattNr != value)
				{
					_isChanged = true;
				}
				_ansattNr = value;
			}
		}

		public DateTime Dato
		{
			get
			{
				return _dato;
			}
			set
			{
				if(_dato != value)
				{
					_isChanged = true;
				}
				_dato = value;
			}
		}

		public long JobbNr
		{
			get
			{
				return _jobbNr;
			}
			set
			{
				if(_jobbNr != value)
				{
					_isChanged = true;
				}
				_jobbNr = value;
			}
		}

		public string BrukerId
		{
			get
			{
				return _brukerId;
			}
			set
			{
				if(_brukerId != value)
				{
					_isChanged = true;
				}
				_brukerId = value;
			}
		}

		public string DelNr
		{
			get
			{
				return _delNr;
			}
			set
			{
				if(_delNr != value)
				{
					_isChanged = true;
				}
				_delNr = value;
			}
		}

		public DateTime RegistrertDato
		{
			get
			{
				return _registrertdato;
			}
			set
			{
				if(_registrertdato != value)
				{
					_isChanged = true;
				}
				_registrertdato = value;
			}
		}

		public double Antall
		{
			get
			{
				return _antall;
			}
			set
			{
				// Exact double comparison: 1.0 versus 1.0000001 counts as a change, and assigning
				// NaN over NaN also raises the flag because NaN != NaN is true.
				if(_antall != value)
				{
					_isChanged = true;
				}
				_antall = value;
			}
		}

		public int Merk
		{
			get
			{
				return _merk;
			}
			set
			{
				if(_merk != value)
				{
					_isChanged = true;
				}
				_merk = value;
			}
		}

		public int TasMed
		{
			get
			{
				return _tasMed;
			}
			set
			{
				if(_tasMed != value)
				{
					_isChanged = true;
				}
				_tasMed = value;
			}
		}

		public int Belastes
		{
			get
			{
				return _belastes;
			}
			set
			{
				if(_belastes != value)
				{
					_isChanged = true;
				}
				_belastes = value;
			}
		}

		public int Monstring
		{
			get
			{
				return _monstring;
			}
			set
			{
				if(_monstring != value)
				{
					_isChanged = true;
				}
				_monstring = value;
			}
		}

		public DateTime FraDato
		{
			get
			{
				return _fradato;
			}
			set
			{
				if(_fradato != value)
				{
					_isChanged = true;
				}
				_fradato = value;
			}
		}

		public DateTime TilDato
		{
			get
			{
				return _tildato;
			}
			set
			{
				if(_tildato != value)
				{
					_isChanged = true;
				}
				_tildato = value;
			}
		}

		public string Generelt
		{
			get
			{
				return _generelt;
			}
			set
			{
				if(_generelt != value)
				{
					_isChanged = true;
				}
				_generelt = value;
			}
		}

		public bool IsChanged
		{
			get
			{
				return _isChanged ? true : false;
			}
			// This is the only way to lower the flag, for example after the record has been saved.
			set
			{
				_isChanged = value;
			}
		}

		public int? CountryCodeId
		{
			get
			{
				return _countryCodeId;
			}
			set
			{
				// Lifted nullable comparison: null versus 5 counts as a change, while null versus
				// null does not.
				if (_countryCodeId != value)
				{
					_isChanged = true;
				}
				_countryCodeId = value;
			}
		}

		public bool IsNew
		{
			get
			{
				// Depends only on the employee number. Both the parameterless constructor and
				// setting AnsattNr back to -1 make the object count as new, whatever the other
				// fields hold.
				if(_ansattNr == -1)
					return true;
				return false;
			}
		}
	}
}
