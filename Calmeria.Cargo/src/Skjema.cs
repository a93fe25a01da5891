using System;

using Calmeria.Cargo.Felles;


namespace Calmeria.Cargo
{
	#region Kalenderdata_cargo
	/// <summary>
	/// CargoClass for Kalenderdata og tilhørende skjematabeller.
	/// </summary>
	[Serializable]
    public class KalenderDataCargo
	{

		/// <summary>
		/// Indicates modified by user.
		/// </summary>
		private bool _isChanged;
		/// <summary>
		/// True if this is a new object.
		/// </summary>
		private bool _isNew;

        /// <summary>
        /// int.MinValue marks a number not yet set.
        /// </summary>
        private int _kalenderNr = int.MinValue;
		private int _mskjemaNr = int.MinValue;
		private int _pskjemaNr = int.MinValue;
		/// <summary>
		/// Starts at the library's minimum date so unset dates match what storage expects.
		/// </summary>
		private DateTime _dato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _kalenderDataTid = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		/// <summary>
		/// Default ctori.
		/// Brukes ved oppretting av nye objekter i C#.
		/// </summary>
		public KalenderDataCargo()
		{
		}



		/// <param name="kalenderNr">Kalendarens nr.</param>
		/// <param name="dato">Datoen for denne kalenderdataraden.</param>
		/// <param name="kalenderDataTid">Tidspunkt for denne kalenderdataraden.</param>
		/// <param name="mSkjemaNr">Mskjemaets nr.</param>
		/// <param name="pSkjemaNr">Pskjemaets nr.</param>
        public KalenderDataCargo(int kalenderNr, DateTime dato, DateTime kalenderDataTid, int mSkjemaNr, int pSkjemaNr)
		{
			// Assigns fields directly so a loaded row starts unchanged. IsNew is not set by either
			// constructor, so it stays false unless the caller sets it.
			this._kalenderNr	= kalenderNr;
			this._dato			= dato;
			this._kalenderDataTid = kalenderDataTid;
			this._mskjemaNr		= mSkjemaNr;
			this._pskjemaNr		= pSkjemaNr;
			this._isChanged		= false;

		}


        public int KalenderNr
		{
			get {return _kalenderNr;}
			set 
			{ 
				// The flag is raised only on a real difference and is never cleared here; use the
				// IsChanged setter to reset it.
				if(_kalenderNr != value) _isChanged = true;
				_kalenderNr = value;
			}
		}

        public int MSkjemaNr
		{
			get {return _mskjemaNr;}
			set 
			{ 
				if(_mskjemaNr != value) 
					_isChanged = true;
				_mskjemaNr = value;
			}
		}

        public int PSkjemaNr
		{
			get {return _pskjemaNr;}
			set 
			{ 
				if(_pskjemaNr != value) 
					_isChanged = true;
				_pskjemaNr = value;
			}
		}

		public DateTime Dato
		{
			get {return _dato;}
			set 
			{ 
				if(_dato != value) _isChanged = true;
				_dato = value;
			}
		}

		public DateTime KalenderDataTid
		{
			get {return _kalenderDataTid;}
			set 
			{ 
				if(_kalenderDataTid != value)
					_isChanged = true;
				_kalenderDataTid = value;
			}
		}

		/// <summary>
		/// Angir om objektet er endret.
		/// </summary>
		public bool IsChanged
		{
			get
			{
				if(this._isChanged)return true;
				return false;

			}
			set{_isChanged = value;}
		}

		/// <summary>
		/// Plain flag with no default true, unlike the year and job cargo classes; callers creating
		/// new rows must set it themselves.
		/// </summary>
		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value; }
    }
    }
    #endregion

    /// <summary>
    /// Used to create or update assignment for a calendar.
    /// </summary>
    [Serializable]
    public class CalendarAssignmentCargo
    {
        /// <summary>
        /// Gets or sets the calendar nr.
        /// </summary>
        /// <value>The calendar nr.</value>
        public int CalendarNr { get; set; }
        /// <summary>
        /// Gets or sets the position id.
        /// </summary>
        /// <value>The position id.</value>
        public long PositionId { get; set; }
        /// <summary>
        /// Gets or sets the from date.
        /// </summary>
        /// <value>From date.</value>
        public DateTime FromDate { get; set; }
    }
}
