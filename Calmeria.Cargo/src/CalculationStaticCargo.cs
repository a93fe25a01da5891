/*
 * Holds one static calculation row for a schema with change tracking: from and to clock times, day
 * offsets StartDag and SluttDag, and integer settings such as BerTidsTypeNr, SoneNr, FravaerSone,
 * KaregoriNr, DagNummer, FleksSoneLor and NormOverTil. The adjusted setters store a clock field as
 * a time of day on the base date returned by PublicConstants.DATETIME_MINVALUE_FOR_WINTID, and the
 * matching day offset says how many days to shift from it. FraKlokkeJustertForDato and
 * TilKlokkeJustertForDato combine clock and offset into one date-time and split such a value back,
 * and ToString prints the combined values. The plain setters raise IsChanged only on a real
 * change.
 */
using System;
using System.Text;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    [Serializable()]
    public class CalculationStaticCargo: IPersistable, ICloneable
	{
		#region Private declarations
        /// <summary>
        /// _fravaer_sone, _fleks_sone_lor and _normOverTil have no initializer and so start at 0,
        /// unlike the int.MinValue defaults below.
        /// </summary>
        private int _fravaer_sone;
        private int _fleks_sone_lor;
        private int _normOverTil;
        private int _skjema_nr = int.MinValue;
        private DateTime _fra_klokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _ber_tids_type_nr = int.MinValue;
        private DateTime _til_klokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _sone_nr = int.MinValue;
        /// <summary>
        /// int.MinValue in _start_dag or _slutt_dag means no offset: the adjusted getters treat it
        /// as 0 days.
        /// </summary>
        private int _start_dag = int.MinValue;
        private int _slutt_dag = int.MinValue;
        private int _karegori_nr = int.MinValue;
        private int _dag_nummer = int.MinValue;    
        #endregion

        #region Constructors/Destructors
        public CalculationStaticCargo()
		{
			// IsNew is get-only, so only a constructor can set it; both full constructors leave it
			// false.
			IsNew = true;
		}
        public CalculationStaticCargo(int skjema_nr,
            DateTime fra_klokke,
            int ber_tids_type_nr,
            DateTime til_klokke,
            int sone_nr,
            int fravaer_sone,
            int start_dag,
            int slutt_dag,
            int karegori_nr,
            int dag_nummer,
            int fleks_sone_lor)
		{
            _skjema_nr = skjema_nr;
            _fra_klokke = fra_klokke;
            _ber_tids_type_nr = ber_tids_type_nr;
            _til_klokke = til_klokke;
            _sone_nr = sone_nr;
            _fravaer_sone = fravaer_sone;
            _start_dag = start_dag;
            _slutt_dag = slutt_dag;
            _karegori_nr = karegori_nr;
            _dag_nummer = dag_nummer;    
            _fleks_sone_lor = fleks_sone_lor;
			IsChanged = false;
            // This overload has no NormOverTil argument and sets it to 0; the other overload takes
            // it explicitly.
            _normOverTil = 0; 
		}
        public CalculationStaticCargo(int skjema_nr,
            DateTime fra_klokke,
            int ber_tids_type_nr,
            DateTime til_klokke,
            int sone_nr,
            int fravaer_sone,
            int start_dag,
            int slutt_dag,
            int karegori_nr,
            int dag_nummer,
            int fleks_sone_lor,
            int normOverTil)
        {
            _skjema_nr = skjema_nr;
            _fra_klokke = fra_klokke;
            _ber_tids_type_nr = ber_tids_type_nr;
            _til_klokke = til_klokke;
            _sone_nr = sone_nr;
            _fravaer_sone = fravaer_sone;
            _start_dag = start_dag;
            _slutt_dag = slutt_dag;
            _karegori_nr = karegori_nr;
            _dag_nummer = dag_nummer;
            _fleks_sone_lor = fleks_sone_lor;
            IsChanged = false;
            _normOverTil = normOverTil;
        }

        #endregion

        #region SkjemaNr
        public int SkjemaNr
		{
			get
			{
				return _skjema_nr;
			}
			set
			{
                if (_skjema_nr != value)
					IsChanged = true;
                _skjema_nr = value;
			}
		}
		#endregion

        #region FraKlokke
        public DateTime FraKlokke
        {
            get
            {
                return _fra_klokke;
            }
            set
            {
                if (_fra_klokke != value)
                    IsChanged = true;
                _fra_klokke = value;
            }
        }
        #endregion

        #region FraKlokkeJustertForDato
        /// <summary>
        /// Hvis klokkeslettet er tidligere enn 00:00 (mitternatt), brukes den til å lage FraKlokke.
        /// Da trekkes det 24 timer dersom dagtypen på en da er 'igår'. (Klokkeslett 22:00, første dag).
        /// Akkurat motsatt vil den gjøre hvis tid settes slik at den blir seneere en 00:00 (mitternatt).
        /// Da vil 24 timer bli lagt til FraKlokke (når dagnr for FraKlokke = 'neste dag') hvis tiden var formet om etter
        /// samme dag. 
        /// </summary>
        public DateTime FraKlokkeJustertForDato
        {
            get
            {
                // int.MinValue is mapped to 0 before building the TimeSpan, because that many days
                // is out of range for TimeSpan. Example: _fra_klokke at base date 22:00 with
                // _start_dag -1 gives 22:00 on the day before the base date.
                TimeSpan dayOffset = new TimeSpan(_start_dag == int.MinValue ? 0 : _start_dag, 0,0,0 );
                DateTime fraKlokke = _fra_klokke;
                return fraKlokke.Add(dayOffset);
            }
            set
            {
                // Only the date part decides the offset: before the base date gives -1, after
                // gives 1 and the same date gives 0, however many days away the value is; StartDag
                // and DagNummer both take the offset. The fields are written directly, so
                // IsChanged is not raised.
                if (value.Date < PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ) 
                {
                    _start_dag = -1;
                    _dag_nummer = -1;
                }
                else if (value.Date > PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    _start_dag = 1;
                    _dag_nummer = 1;
                }
                else 
                {
                    _start_dag = 0;
                    _dag_nummer = 0;
                }
                // Keeps only hour and minute on the base date; seconds and the original date are
                // dropped. Example: a value one day after the base date at 06:30:15 stores base
                // date 06:30 with offset 1, and the getter then returns the base date plus one day
                // at 06:30.
                _fra_klokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(value.Hour).AddMinutes(value.Minute);
            }
        }
        #endregion

        #region TilKlokke
        public DateTime TilKlokke
        {
            get
            {
                return _til_klokke;
            }
            set
            {
                if (_til_klokke != value)
                    IsChanged = true;
                _til_klokke = value;
            }
        }
        #endregion

        #region TilKlokkeJustertForDato
        /// <summary>
        /// Hvis klokkeslettet er tidligere enn 00:00 (mitternatt), brukes den til å lage TilKlokke.
        /// Da trekkes det 24 timer dersom dagtypen på en da er 'igår'. (Klokkeslett 22:00, første dag).
        /// Akkurat motsatt vil den gjøre hvis tid settes slik at den blir seneere en 00:00 (mitternatt).
        /// Da vil 24 timer bli lagt til TilKlokke (når dagnr for TilKlokke = 'neste dag') hvis tiden var formet om etter
        /// samme dag. 
        /// </summary>
        public DateTime TilKlokkeJustertForDato
        {
            get
            {
                // Same int.MinValue guard as FraKlokkeJustertForDato, here using _slutt_dag.
                TimeSpan dayOffset = new TimeSpan(_slutt_dag == int.MinValue ? 0 : _slutt_dag, 0, 0, 0);
                DateTime tilKlokke = _til_klokke;
                return tilKlokke.Add(dayOffset);
            }
            set
            {
                // Unlike the from-side setter, only _slutt_dag is updated here; _dag_nummer is
                // left alone and IsChanged is not raised.
                if (value.Date < PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    _slutt_dag = -1;
                else if (value.Date > PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    _slutt_dag = 1;
                else
                    _slutt_dag = 0;

                // Stores hour and minute on the base date, so reading the property back gives the
                // same minute on the offset day, but only if the value lay within one day of the
                // base date.
                _til_klokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(value.Hour).AddMinutes(value.Minute);
            }
        }
        #endregion

		#region BerTidsTypeNr
		public int BerTidsTypeNr
		{
			get
			{
				return _ber_tids_type_nr;
			}
			set
			{
                if (_ber_tids_type_nr != value)
					IsChanged = true;
                _ber_tids_type_nr = value;
			}
		}
		#endregion        

		#region SoneNr
		public int SoneNr
		{
			get
			{
				return _sone_nr;
			}
			set
			{
                if (_sone_nr != value)
					IsChanged = true;
                _sone_nr = value;
			}
		}
		#endregion

		#region FravaerSone
		public int FravaerSone
		{
			get
			{
				return _fravaer_sone;
			}
			set
			{
                if (_fravaer_sone != value)
					IsChanged = true;
                _fravaer_sone = value;
			}
		}
		#endregion

        #region Startdag
        /// <summary>
        /// Changing StartDag or SluttDag shifts what the adjusted getters return by whole days
        /// without touching the stored clock time.
        /// </summary>
        public int StartDag
        {
            get
            {
                return _start_dag;
            }
            set
            {
                if (_start_dag != value)
                    IsChanged = true;
                _start_dag = value;
            }
        }
        #endregion

        #region Sluttdag
        public int SluttDag
        {
            get
            {
                return _slutt_dag;
            }
            set
            {
                if (_slutt_dag != value)
                    IsChanged = true;
                _slutt_dag = value;
            }
        }
        #endregion

        #region KaregoriNr
        public int KaregoriNr
        {
            get
            {
                return _karegori_nr;
            }
            set
            {
                if (_karegori_nr != value)
                    IsChanged = true;
                _karegori_nr = value;
            }
        }
        #endregion

        #region DagNummer
        public int DagNummer
        {
            get
            {
                return _dag_nummer;
            }
            set
            {
                if (_dag_nummer != value)
                    IsChanged = true;
                _dag_nummer = value;
            }
        }
        #endregion

        #region FleksSoneLor
        public int FleksSoneLor
        {
            get
            {
                return _fleks_sone_lor;
            }
            set 
            {
                if (_fleks_sone_lor != value)
                    IsChanged = true;
                _fleks_sone_lor = value; 
            }
        }
        #endregion

        #region IsChanged		
		public bool IsChanged {set; get;}
		#endregion
		#region IsNew
		/// <summary>
		/// Get-only; set to true only in the parameterless constructor.
		/// </summary>
		public bool IsNew { get; }
		#endregion

        #region NormOverTil
        public int NormOverTil
        {
            get
            {
                return _normOverTil;
            }
            set
            {
                if (_normOverTil != value)
                    IsChanged = true;
                _normOverTil = value;
            }
        }
        #endregion

		public override string ToString()
		{
            StringBuilder ret = new StringBuilder();
			ret.Append("Skjema: " + this.SkjemaNr.ToString() );
			// Reads the adjusted properties, so the printed from and to values include the day
			// offsets.
			ret.Append(", Fra: " + this.FraKlokkeJustertForDato.ToString() );
			ret.Append(", Til: " + this.TilKlokkeJustertForDato.ToString() );
			ret.Append(", Sone: " + this.SoneNr.ToString() );

            // FravaerSone, StartDag and SluttDag are printed only when non-zero; an unset
            // int.MinValue offset is non-zero and so does appear.
            if (this.FravaerSone != 0)
            {
                ret.Append(", Frav�rssone(" + this.FravaerSone.ToString() + ")");
            }
            if (this.StartDag != 0)
            {
                ret.Append(", Startdag(" + this.StartDag.ToString() + ")");
            }
            if (this.SluttDag != 0)
            {
                ret.Append(", Sluttdag(" + this.SluttDag.ToString() + ")");
            }
			return ret.ToString();
		}

        #region ICloneable Members

        public object Clone()
        {
            return Copy();
        }
        #endregion
        public CalculationStaticCargo Copy()
        {
            // Shallow copy; all fields are value types, so the clone shares nothing with the
            // original and keeps its IsChanged and IsNew values.
            return (CalculationStaticCargo)MemberwiseClone();
        }

    }
}
