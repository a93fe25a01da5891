/*
 * Holds one correction to a job result, with its value, type, reason text, user, creation time and
 * field numbers. Both constructors set ResultatType to Korreksjon. IsChanged records edits made
 * after construction, and it is cleared again only through its own setter.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
	[Serializable]
	public class JobbReportKorreksjonerCargo : JobResultsBaseCargo
	{
		private double _korreksjonsverdi;

		private bool _isChanged;
		private string _pfelt1Nr;
		private string _pfelt2Nr;
		private string _pfelt3Nr;
		private string _pfelt4Nr;
		private string _pfelt5Nr;
		private string _aarsakstekst = "";
        /// <summary>
        /// The parameterless constructor leaves the type number at 2.
        /// </summary>
        private int _korreksjonsType = 2;
		private string _brukerId = "";
		private DateTime _korreksjonOpprettet = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		/// <summary>
		/// Derivs no params constructor
		/// </summary>
		public JobbReportKorreksjonerCargo()
		{
			_resultatType = JobResultCargoEnum.Korreksjon;
		}

		/// <summary>
		/// Regular constructor
		/// </summary>
		public JobbReportKorreksjonerCargo(long ansattNr, DateTime dato, long jobbNr,
		                                   int kategoriNr, double korreksjonsverdi, string aarsakstekst, int korreksjonsType,
		                                   string brukerId, DateTime korreksjonOpprettet, string pfelt1Nr, string pfelt2Nr,
		                                   string pfelt3Nr, string pfelt4Nr, string pfelt5Nr)
		{
			_ansattNr = ansattNr;
			_dato = dato;
			_jobbNr = jobbNr;
			_kategoriNr = kategoriNr;
			_aarsakstekst = aarsakstekst;
			_korreksjonsverdi = korreksjonsverdi;
			_korreksjonsType = korreksjonsType;
			_brukerId = brukerId;
			_korreksjonOpprettet = korreksjonOpprettet;
			_pfelt1Nr = pfelt1Nr;
			_pfelt2Nr = pfelt2Nr;
			_pfelt3Nr = pfelt3Nr;
			_pfelt4Nr = pfelt4Nr;
			_pfelt5Nr = pfelt5Nr;
			// A newly built correction counts as unchanged.
			_isChanged = false;
			_resultatType = JobResultCargoEnum.Korreksjon;
		}

		public int KorreksjonsTypeNr
		{
			get { return _korreksjonsType; }
			set
			{
				// The flag is set only when the new value differs; assigning the same value leaves
				// both the field and the flag as they were.
				if(value != _korreksjonsType)
				{
					_korreksjonsType = value;
					_isChanged = true;
				}
			}
		}

		public double Korreksjonsverdi
		{
			get { return _korreksjonsverdi; }
			set
			{
				// The comparison is exact, so setting 1.0 over 1.0 does not mark the object
				// changed, but 1.0 over 1.0000001 does.
				if(value != _korreksjonsverdi)
				{
					_korreksjonsverdi = value;
					_isChanged = true;
				}
			}
		}

		public DateTime korreksjonOpprettet
		{
			get { return _korreksjonOpprettet; }
			set
			{
				if(value != _korreksjonOpprettet)
				{
					_korreksjonOpprettet = value;
					_isChanged = true;
				}
			}
		}

		public string BrukerId
		{
			get { return _brukerId; }
			set
			{
				// Unlike the setters above, this one always assigns the value and uses the
				// comparison only to decide the flag. C# compares string contents here, so an
				// equal text does not set the flag.
				if(_brukerId != value)
				{
					_isChanged = true;
				}
				_brukerId = value;
			}
		}

		public string Aarsaktekst
		{
			get { return _aarsakstekst; }
			set
			{
				if(_aarsakstekst != value)
				{
					_isChanged = true;
				}
				_aarsakstekst = value;
			}
		}

		/// <summary>
		/// None of the Pfelt setters touch IsChanged.
		/// </summary>
		public string Pfelt1Nr
		{
			get { return _pfelt1Nr; }
			set { _pfelt1Nr = value; }
		}

		public string Pfelt2Nr
		{
			get { return _pfelt2Nr; }
			set { _pfelt2Nr = value; }
		}

		public string Pfelt3Nr
		{
			get { return _pfelt3Nr; }
			set { _pfelt3Nr = value; }
		}

		public string Pfelt4Nr
		{
			get { return _pfelt4Nr; }
			set { _pfelt4Nr = value; }
		}

		public string Pfelt5Nr
		{
			get { return _pfelt5Nr; }
			set { _pfelt5Nr = value; }
		}

		public bool IsChanged
		{
			get { return _isChanged ? true : false; }
			set { _isChanged = value; }
		}
	}
}
