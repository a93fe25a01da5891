/*
 * Serializable record of one employee's calendar entry for a date, holding two schema numbers and
 * a source. It tracks edits in IsChanged: the five-argument constructor fills the fields directly
 * and leaves the flag false. Each setter sets the flag to true only when the new value differs
 * from the stored one, and no setter clears it again.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{

	#region Help class
	[Serializable]
	public class AnsattAvvikKalenderCargo
	{
		private ComingFromTypeEnum _comingFrom;

		public AnsattAvvikKalenderCargo(){}

		/// <summary>When the entry was last changed; set when it is saved.</summary>
		public DateTime TidspunktAndret { get; set; }

		public AnsattAvvikKalenderCargo(long ansattNr, DateTime dato ,int mskjemaNr, int pskjemaNr, ComingFromTypeEnum comingFrom)
		{
			_ansattNr = ansattNr;
			_dato = dato;
			_mskjemaNr = mskjemaNr;
			_pskjemaNr = pskjemaNr;
			_comingFrom = comingFrom;
			IsChanged = false;
		}

		public long AnsattNr 
		{
			get {return _ansattNr;}
			set 
			{
				// Assigning the value already stored leaves IsChanged as it is, so repeated writes
				// of the same value do not count as a change.
				if(_ansattNr != value)
					IsChanged = true;

				_ansattNr = value;
			}
		}

		public int MSkjemaNr 
		{
			get {return _mskjemaNr;}
			set 
			{
				if(_mskjemaNr != value)
					IsChanged = true;

				_mskjemaNr = value;
			}
		}
		public int PSkjemaNr 
		{
			get {return _pskjemaNr;}
			set 
			{
				if(_pskjemaNr != value)
					IsChanged = true;

				_pskjemaNr = value;
			}
		}
		public ComingFromTypeEnum ComingFrom
		{
			get { return _comingFrom; }
			set
			{
				if (_comingFrom != value)
					IsChanged = true;

				_comingFrom = value;
			}
		}
		public DateTime Dato
		{
			get { return _dato; }
			set
			{
				if (_dato != value)
					IsChanged = true;

				_dato = value;
			}
		}

		// to determine if modified
		public bool IsChanged {get;set;}

		public bool IsNew {get;set;}

		/// <summary>
		/// These defaults mark an entry that has not been filled: -1 for the employee number,
		/// int.MinValue for both schema numbers and the shared minimum-date constant for the date.
		/// </summary>
		private long _ansattNr = -1;
		private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		private int _mskjemaNr = int.MinValue;
		private int _pskjemaNr = int.MinValue;
	}
    #endregion 
}
