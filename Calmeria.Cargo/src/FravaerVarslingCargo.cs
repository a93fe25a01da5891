/*
 * Holds one absence-notification record and tracks whether it has been edited. Each property
 * setter compares the incoming value with the stored one and raises the changed flag only when
 * they differ. No setter ever lowers the flag, so it stays raised until a caller resets it through
 * IsChanged. The full constructor fills the fields and leaves the flag false, so a record built
 * from loaded values starts out as unchanged.
 */
using System;

namespace Calmeria.Cargo.Varsling
{
	[Serializable]
	public class FravaerVarslingCargo
	{

		/// <summary>
		/// Starts at -1, so an object made with the parameterless constructor carries -1 until a
		/// number is assigned.
		/// </summary>
		private long _ansattNr = -1;
		private int _fravaerskode;
		private int _periode;
		/// <summary>
		/// Date fields start at the library's minimum date value rather than default(DateTime).
		/// </summary>
		private DateTime _fravaerFraDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private string _ansattNavn;
		private string _feilTekst;
		private DateTime _feiletDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private bool _behandlet;
		private bool _isChanged;

		public FravaerVarslingCargo()
		{ }

		public FravaerVarslingCargo(long ansattNr, int fravaerskode, DateTime fravaerFraDato, string ansattNavn, string feilTekst, DateTime feiletDato, bool behandlet)
		{
			_ansattNr = ansattNr;
			_fravaerskode = fravaerskode;
			_fravaerFraDato = fravaerFraDato;
			_ansattNavn = ansattNavn;
			_feilTekst = feilTekst;
			_feiletDato = feiletDato;
			_behandlet = behandlet;
			// Set explicitly so that a record built from stored values reads as unedited.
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
				// An equal value leaves the flag as it was, and setting a field back to its
				// earlier value does not clear it.
				if (_ansattNr != value)
				{
					_isChanged = true;
				}
				_ansattNr = value;
			}
		}

		public int Fravaerskode
		{
			get
			{
				return _fravaerskode;
			}
			set
			{
				if (_fravaerskode != value)
				{
					_isChanged = true;
				}
				_fravaerskode = value;
			}
		}

		public DateTime FravaerFraDato
		{
			get
			{
				return _fravaerFraDato;
			}
			set
			{
				if (_fravaerFraDato != value)
				{
					_isChanged = true;
				}
				_fravaerFraDato = value;
			}
		}

		public string AnsattNavn
		{
			get
			{
				return _ansattNavn;
			}
			set
			{
				// String != compares by value, so null versus "" counts as a change but two equal
				// strings do not.
				if (_ansattNavn != value)
				{
					_isChanged = true;
				}
				_ansattNavn = value;
			}
		}

		public string FeilTekst
		{
			get
			{
				return _feilTekst;
			}
			set
			{
				if (_feilTekst != value)
				{
					_isChanged = true;
				}
				_feilTekst = value;
			}
		}

		public DateTime FeiletDato
		{
			get
			{
				return _feiletDato;
			}
			set
			{
				if (_feiletDato != value)
				{
					_isChanged = true;
				}
				_feiletDato = value;
			}
		}

		public bool Behandlet
		{
			get
			{
				return _behandlet;
			}
			set
			{
				if (_behandlet != value)
				{
					_isChanged = true;
				}
				_behandlet = value;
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
	}
}
