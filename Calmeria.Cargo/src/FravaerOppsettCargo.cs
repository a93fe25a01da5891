/*
 * Holds one named setup as a serializable data object implementing IOppsett: owner and sharing
 * flag, a report name, four heading/duration pairs, four from/to age ranges, an hours-per-workday
 * figure and two FravaerOppsettKategorierListe collections. Scalar property setters raise one
 * shared dirty flag, _isChanged, when the new value differs; SistEndret raises it on any
 * assignment. Setting IsChanged to false also clears the flag on both lists, so both lists must be
 * assigned before that call. An id of -1 marks a setup with no id yet, which IsNew reports.
 */
using System;
using Calmeria.Cargo.Konfigurasjon;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
	/// <summary>
	/// The attribute lets field-based serializers copy the private fields, including both category
	/// lists and the dirty flag.
	/// </summary>
	[Serializable()]
	public class FravaerOppsettCargo:IOppsett
	{
		/// <summary>
		/// Leaves every field at its initializer or default: id -1 so IsNew is true,
		/// DagsverkAntallTimer 7.5, SistEndret from PublicConstants, and both category lists null
		/// until assigned through their properties.
		/// </summary>
		public FravaerOppsettCargo()
		{

		}
		
		/// <summary>
		/// Fills every scalar field directly, bypassing the property setters, so no change is
		/// flagged; the category lists are not set here and stay null until assigned. Passing -1 as
		/// oppsettId gives an object that IsNew reports as new.
		/// </summary>
		public FravaerOppsettCargo(int oppsettId, 
		                            string navn,
		                            string brukerId,
		                            bool kanBrukesAvAndre,
		                            DateTime sistEndret,
		                            string rapportNavn,
		                            string overskrift1,
		                            int varighet1,
		                            string overskrift2,
		                            int varighet2,
		                            string overskrift3,
		                            int varighet3,
		                            string overskrift4,
		                            int varighet4,
		                            int aldersgruppe1Fra,
		                            int aldersgruppe1Til,
		                            int aldersgruppe2Fra,
		                            int aldersgruppe2Til,
		                            int aldersgruppe3Fra,
		                            int aldersgruppe3Til,
		                            int aldersgruppe4Fra,
		                            int aldersgruppe4Til,
		                            double dagsverkAntallTimer,
		                            string lastModifiedBy)
		{
			_oppsettId = oppsettId;
			_navn = navn;
			_brukerId = brukerId;
			_kanBrukesAvAndre = kanBrukesAvAndre;
			_sistEndret = sistEndret;
			_rapportNavn = rapportNavn;
			_overskrift1 = overskrift1;
			_varighet1 = varighet1;
			_overskrift2 = overskrift2;
			_varighet2 = varighet2;
			_overskrift3 = overskrift3;
			_varighet3 = varighet3;
			_overskrift4 = overskrift4;
			_varighet4 = varighet4;
			_aldersgruppe1Fra = aldersgruppe1Fra;
			_aldersgruppe2Fra = aldersgruppe2Fra;
			_aldersgruppe3Fra = aldersgruppe3Fra;
			_aldersgruppe4Fra = aldersgruppe4Fra;
			_aldersgruppe1Til = aldersgruppe1Til;
			_aldersgruppe2Til = aldersgruppe2Til;
			_aldersgruppe3Til = aldersgruppe3Til;
			_aldersgruppe4Til = aldersgruppe4Til;
			_dagsverkAntallTimer = dagsverkAntallTimer;
			_lastModifiedBy = lastModifiedBy;
			// Kept as the last step so an object built from stored values starts unchanged; if the
			// assignments above were routed through the property setters, this line would still
			// reset the flag they raise.
			_isChanged = false;
		}

		#region PRIVATE MEMBERS

		private string _navn;
		private string _brukerId;
		private bool _kanBrukesAvAndre;

		private string _rapportNavn;

		private string _overskrift1;
		private int _varighet1;

		private string _overskrift2;
		private int _varighet2;
		
		private string _overskrift3;
		private int _varighet3;
		
		private string _overskrift4;
		private int _varighet4;
		

		private int _aldersgruppe1Fra;
		private int _aldersgruppe1Til;

		private int _aldersgruppe2Fra;
		private int _aldersgruppe2Til;
		
		private int _aldersgruppe3Fra;
		private int _aldersgruppe3Til;

		private int _aldersgruppe4Fra;
		private int _aldersgruppe4Til;
		
		/// <summary>
		/// Setting this object's IsChanged to false also clears the list's own flag, but assigning
		/// a new list through its property does not mark this object changed.
		/// </summary>
		private FravaerOppsettKategorierListe _kategorierListe;
		private FravaerOppsettKategorierListe _ikkeTimeverkListe;
		private string _lastModifiedBy;
		
		#endregion

		#region PUBLIC PROPERTIES
        /// <summary>
        /// -1 is the sentinel for a setup not yet given an id; IsNew checks it, and the
        /// parameterless constructor keeps it.
        /// </summary>
        private int _oppsettId = -1;
        public int OppsettId
        {
            get { return _oppsettId; }
            set
            {
                // Equality guard used by every scalar setter except SistEndret: setting OppsettId
                // to 5 on an object whose id is already 5 leaves _isChanged as it was.
                if (value!=_oppsettId)
                {
                    _oppsettId = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Setting true only sets this field, while setting false also cascades to both category
        /// lists.
        /// </summary>
        private bool _isChanged;
        public bool IsChanged {
        	get{return _isChanged;}
        	set{
        		
        		if (value==false)
        		{
        			// Throws NullReferenceException if either list is still null, as after the
        			// parameterless constructor, so assign KategoriOppsettListe and
        			// IkkeTimeverkListe before clearing the flag.
        			_kategorierListe.IsChanged = false;
        			_ikkeTimeverkListe.IsChanged = false;
        		}
        		
        		_isChanged = value;}
        }

        /// <summary>
        /// True only while the id equals the -1 sentinel; any other value, including 0, counts as
        /// an existing setup.
        /// </summary>
        public bool IsNew
        {
            get
            {
                if (_oppsettId==-1)
                    return true;
                return false;
            }
        }

        public string BrukerId
        {
            get { return _brukerId; }
            set
            {
                if (value!=_brukerId)
                {
                    _brukerId = value;
                    _isChanged = true;
                }
            }
        }

        public string Navn
        {
            get { return _navn; }
            set
            {
                // String != compares contents, so assigning an equal string built elsewhere does
                // not flag a change, and null replacing null leaves the flag alone.
                if (value!=_navn)
                {
                    _navn = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Starts at the value PublicConstants.DATETIME_MINVALUE_FOR_WINTID returns rather than
        /// DateTime.MinValue; the full constructor overwrites it.
        /// </summary>
        private DateTime _sistEndret = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime SistEndret
        {
            get { return _sistEndret; }
            set
            {
                // With no equality check here, assigning the same timestamp again still marks the
                // object changed.
                _sistEndret = value;
                _isChanged = true;
            }
        }

        public bool KanBrukesAvAndre
        {
            get { return _kanBrukesAvAndre; }
            set
            {
                if (value!=_kanBrukesAvAndre)
                {
                    _kanBrukesAvAndre = value;
                    _isChanged = true;
                }
            }
        }

        public string RapportNavn
        {
            get { return _rapportNavn; }
            set
            {
                if (value!=_rapportNavn)
                {
                    _rapportNavn = value;
                    _isChanged = true;
                }
            }
        }

        public string Overskrift1
        {
            get { return _overskrift1; }
            set
            {
                if (value!=_overskrift1)
                {
                    _overskrift1 = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Varighet1 to Varighet4 pair with Overskrift1 to Overskrift4 by number; the setters do
        /// not validate durations, so zero or negative values are stored as given.
        /// </summary>
        public int Varighet1
        {
            get { return _varighet1; }
            set
            {
                if (value!=_varighet1)
                {
                    _varighet1 = value;
                    _isChanged = true;
                }
            }
        }

        public string Overskrift2
        {
            get { return _overskrift2; }
            set
            {
                if (value!=_overskrift2)
                {
                    _overskrift2 = value;
                    _isChanged = true;
                }
            }
        }

        public int Varighet2
        {
            get { return _varighet2; }
            set
            {
                if (value!=_varighet2)
                {
                    _varighet2 = value;
                    _isChanged = true;
                }
            }
        }


        public string Overskrift3
        {
            get { return _overskrift3; }
            set
            {
                if (value!=_overskrift3)
                {
                    _overskrift3 = value;
                    _isChanged = true;
                }
            }
        }

        public int Varighet3
        {
            get { return _varighet3; }
            set
            {
                if (value!=_varighet3)
                {
                    _varighet3 = value;
                    _isChanged = true;
                }
            }
        }


        public string Overskrift4
        {
            get { return _overskrift4; }
            set
            {
                if (value!=_overskrift4)
                {
                    _overskrift4 = value;
                    _isChanged = true;
                }
            }
        }

        public int Varighet4
        {
            get { return _varighet4; }
            set
            {
                if (value!=_varighet4)
                {
                    _varighet4 = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Each age group is a Fra/Til pair held in two fields; the setters do not check that Fra
        /// is at most Til or that groups do not overlap, so Fra 40 with Til 30 is stored and flags
        /// a change.
        /// </summary>
        public int Aldersgruppe1Fra
        {
            get { return _aldersgruppe1Fra; }
            set
            {
                if (value!=_aldersgruppe1Fra)
                {
                    _aldersgruppe1Fra = value;
                    _isChanged = true;
                }
            }
        }

        public int Aldersgruppe2Fra
        {
            get { return _aldersgruppe2Fra; }
            set
            {
                if (value!=_aldersgruppe2Fra)
                {
                    _aldersgruppe2Fra = value;
                    _isChanged = true;
                }
            }
        }


        public int Aldersgruppe3Fra
        {
            get { return _aldersgruppe3Fra; }
            set
            {
                if (value!=_aldersgruppe3Fra)
                {
                    _aldersgruppe3Fra = value;
                    _isChanged = true;
                    
                }
            }
        }

        public int Aldersgruppe4Fra
        {
            get { return _aldersgruppe4Fra; }
            set
            {
                if (value!=_aldersgruppe4Fra)
                {
                    _aldersgruppe4Fra = value;
                    _isChanged = true;
                }
            }
        }

        public int Aldersgruppe1Til
        {
            get { return _aldersgruppe1Til; }
            set
            {
                if (value!=_aldersgruppe1Til)
                {
                    _aldersgruppe1Til = value;
                    _isChanged = true;
                }
            }
        }

        public int Aldersgruppe2Til
        {
            get { return _aldersgruppe2Til; }
            set
            {
                if (value!=_aldersgruppe2Til)
                {
                    _aldersgruppe2Til = value;
                    _isChanged = true;
                }
            }
        }

        public int Aldersgruppe3Til
        {
            get { return _aldersgruppe3Til; }
            set
            {
                if (value!=_aldersgruppe3Til)
                {
                    _aldersgruppe3Til = value;
                    _isChanged = true;
                }
            }
        }

        public int Aldersgruppe4Til
        {
            get { return _aldersgruppe4Til; }
            set
            {
                if (value!=_aldersgruppe4Til)
                {
                    _aldersgruppe4Til = value;
                    _isChanged = true;
                }
            }
        }


        /// <summary>
        /// The 7.5-hour default applies only to the parameterless constructor; the full constructor
        /// replaces it with its argument.
        /// </summary>
        private double _dagsverkAntallTimer = 7.5;
        public double DagsverkAntallTimer
        {
            get { return _dagsverkAntallTimer; }
            set
            {
                // Doubles compare exactly here, so 7.5 and a computed 7.4999999 count as different
                // and flag a change.
                if (value!=_dagsverkAntallTimer)
                {
                    _dagsverkAntallTimer = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Assigning a list does not set _isChanged; the list carries its own IsChanged flag, which
        /// this object only clears.
        /// </summary>
        public FravaerOppsettKategorierListe KategoriOppsettListe
        {
            get { return _kategorierListe; }
            set { _kategorierListe = value; }
        }

        /// <summary>
        /// Same contract as KategoriOppsettListe: replacing the list is not flagged, and it must be
        /// non-null before IsChanged is set to false.
        /// </summary>
        public FravaerOppsettKategorierListe IkkeTimeverkListe
        {
            get { return _ikkeTimeverkListe; }
            set { _ikkeTimeverkListe = value; }
        }
        

        /// <summary>
        /// Like the other scalar setters, this flags a change only when the value differs; the
        /// constructor sets the field without flagging.
        /// </summary>
        public string LastModifiedBy
        {
            get { return _lastModifiedBy; }
            set
            {
                if (value!=_lastModifiedBy)
                {
                    _lastModifiedBy = value;
                    _isChanged = true;
                }
            }
        }
        #endregion
        
		/// <summary>
		/// Computed on each read from the enum member's name, so it yields the text Fravaer and has
		/// no backing field to serialize.
		/// </summary>
		public string OppsettType {
			get{return oppsettCargoTypeEnum.Fravaer.ToString();}
		}
	}
}
