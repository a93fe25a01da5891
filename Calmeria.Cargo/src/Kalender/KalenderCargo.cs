/*
 * Carries the settings of one calendar entry in serializable form, with its own change tracking
 * and a display mapping. Every property setter compares the incoming value with the stored one and
 * sets IsChanged only when they differ. The two constructors decide IsNew: true when the instance
 * is built empty, false when it is built from a full set of values. Through IDisplayItem, the
 * number becomes Value and the name becomes DisplayText, so a list of these can be shown by name
 * while a selection returns the number.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Kalender
{
    [Serializable]
    public class KalenderCargo : IPersistable, IDisplayItem
    {
        #region private attributter
        /// <summary>
        /// Becomes true on the first setter call that changes a value and stays true until a caller
        /// resets it through IsChanged.
        /// </summary>
        private bool _isChanged;
        private bool _isNew;

		// Verdier i kalenderen
		private int _kalenderNr = int.MinValue;
		/// <summary>
		/// The name starts empty rather than null. The ints start at int.MinValue, _ferie_faktor at
		/// decimal.MinValue and the start date at PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
		/// and a default-constructed instance keeps these values until they are set.
		/// </summary>
		private string _kalenderNavn = string.Empty;
		private int _kal_med_helligdager = int.MinValue;
		private int _kal_autogenerering = int.MinValue;
        private int _numberOfWeeksInCycle = int.MinValue;
		private int _kal_sommer_fom_dag = int.MinValue;
		private int _kal_sommer_fom_mnd = int.MinValue;
		private int _kal_sommer_tom_dag = int.MinValue;
		private int _kal_sommer_tom_mnd = int.MinValue;
		private int _hell_profil_nr = int.MinValue;
		private DateTime _kal_start_dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(); 
		private int _hell_profil_skift_nr = int.MinValue;
		private decimal _ferie_faktor = decimal.MinValue;
		/// <summary>
		/// Nullable with no sentinel, so it starts as null.
		/// </summary>
		private int? _amlSetupId;

		#endregion

		#region constructor
		/// <summary>
		/// Gives a new, unchanged instance with every field at its initial value.
		/// </summary>
		public KalenderCargo()
        {
            _isChanged = false;
            _isNew = true;
        }

        /// <summary>
        /// Copies every argument without checks and marks the instance as neither new nor changed.
        /// The nrOfweeksInCycle argument is stored in _numberOfWeeksInCycle and read back through
        /// NrOfWeeksInCycle.
        /// </summary>
        public KalenderCargo(int kalenderNr, string kalenderNavn, int kal_med_helligdager, int kal_autogenerering,
                             int nrOfweeksInCycle,
            int kal_sommer_fom_dag, int kal_sommer_fom_mnd, int kal_sommer_tom_dag, int kal_sommer_tom_mnd,
            int hell_profil_nr, DateTime kal_start_dato, int hell_profil_skift_nr, decimal ferie_faktor, int? amlSetupId)
        {
            _isChanged = false;
            _isNew = false;

            _kalenderNr = kalenderNr;
            _kalenderNavn = kalenderNavn; 
            _kal_med_helligdager = kal_med_helligdager;
            _kal_autogenerering = kal_autogenerering;
            _numberOfWeeksInCycle = nrOfweeksInCycle;
            _kal_sommer_fom_dag = kal_sommer_fom_dag;
            _kal_sommer_fom_mnd = kal_sommer_fom_mnd;
            _kal_sommer_tom_dag = kal_sommer_tom_dag;
            _kal_sommer_tom_mnd = kal_sommer_tom_mnd;
            _hell_profil_nr = hell_profil_nr;
            _kal_start_dato = kal_start_dato; 
            _hell_profil_skift_nr = hell_profil_skift_nr;
            _ferie_faktor = ferie_faktor;
            _amlSetupId = amlSetupId;
        }
        #endregion

		#region Public Properties
		public int KalenderNr
        {
            get { return _kalenderNr; }
            set
            {
                if (_kalenderNr != value)
                    _isChanged = true;
                _kalenderNr = value;
            }
        }

        public string KalenderNavn
        {
            get { return _kalenderNavn; }
            set
            {
                // String != compares contents, so assigning an equal string from another source
                // does not flag a change, while replacing null with an empty string does.
                if (_kalenderNavn != value)
                    _isChanged = true;
                _kalenderNavn = value;
            }
        }

        public int KalMedHelligdager
        {
            get { return _kal_med_helligdager; }
            set
            {
                if (_kal_med_helligdager != value)
                    _isChanged = true;
                _kal_med_helligdager = value;
            }
        }

        public int KalAutogenerering
        {
            get { return _kal_autogenerering; }
            set
            {
                if (_kal_autogenerering != value)
                    _isChanged = true;
                _kal_autogenerering = value;
            }
        }

		/// <summary>
		/// Number of weeks in kalendersykel
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
		public int NrOfWeeksInCycle
		{
			get { return _numberOfWeeksInCycle; }
			set
			{
				if (_numberOfWeeksInCycle != value)
					_isChanged = true;
				_numberOfWeeksInCycle = value;
			}
		}

		/// <summary>
		/// The four KalSommer properties are separate ints stored as given. Nothing here checks day
		/// or month ranges or whether they form a real date, so day 31 with month 2 is stored as
		/// is.
		/// </summary>
		public int KalSommerFomDag
        {
            get { return _kal_sommer_fom_dag; }
            set
            {
                if (_kal_sommer_fom_dag != value)
                    _isChanged = true;
                _kal_sommer_fom_dag = value;
            }
        }

		public int KalSommerFomMnd
		{
			get { return _kal_sommer_fom_mnd; }
			set
			{
				if (_kal_sommer_fom_mnd != value)
					_isChanged = true;
				_kal_sommer_fom_mnd = value;
			}
		}

		public int KalSommerTomDag
        {
            get { return _kal_sommer_tom_dag; }
            set
            {
                if (_kal_sommer_tom_dag != value)
                    _isChanged = true;
                _kal_sommer_tom_dag = value;
            }
        }

		public int KalSommerTomMnd
		{
			get { return _kal_sommer_tom_mnd; }
			set
			{
				if (_kal_sommer_tom_mnd != value)
					_isChanged = true;
				_kal_sommer_tom_mnd = value;
			}
		}

		public int HellProfilNr
        {
            get { return _hell_profil_nr; }
            set
            {
                if (_hell_profil_nr != value)
                    _isChanged = true;
                _hell_profil_nr = value;
            }
        }

        public DateTime KalStartDato
        {
            get { return _kal_start_dato; }
            set
            {
                if (_kal_start_dato != value)
                    _isChanged = true;
                _kal_start_dato = value;
            }
        }
        
		public int HellProfilSkiftNr
        {
            get { return _hell_profil_skift_nr; }
            set
            {
                if (_hell_profil_skift_nr != value)
                    _isChanged = true;
                _hell_profil_skift_nr = value;
            }
        }

		public decimal FerieFaktor
        {
            get { return _ferie_faktor; }
            set
            {
                // Decimal comparison is by value, so replacing 1.0m with 1.00m leaves IsChanged
                // untouched even though the stored scale changes.
                if (_ferie_faktor != value)
                    _isChanged = true;
                _ferie_faktor = value;
            }
        }

		public int? AmlSetupId
		{
			get
			{
				return _amlSetupId;
			}
			set
			{
				// This uses lifted int? comparison: changing null to 5 or 5 to null counts as a
				// change, while null to null does not.
				if (_amlSetupId != value)
					_isChanged = true;
				_amlSetupId = value;
			}
		}

		#endregion

		#region IPersistable Members

		public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; } // Kreves for å oppnå best fungerende IPersistable etc
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; } // Påkrevd, denne skal settes til False UMIDDELBART etter lagring av ev ny rad i meldsbiz
        }
        #endregion

        #region IDisplayItem Members

        /// <summary>
        /// Value and DisplayText read the fields directly, so they follow KalenderNr and
        /// KalenderNavn and never touch IsChanged.
        /// </summary>
        public int Value
        {
            get { return _kalenderNr; }
        }
   
        public string DisplayText
        {
            get { return _kalenderNavn; /* retur kalendernavn, og ikke nr ved bruk med combobox som DataSource  */}
        }
        #endregion
    }
}
