using System;
using validation = Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using System.Linq.Expressions;
using System.ServiceModel;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// CARGO for å holde rapportresultater for jobber
    /// </summary>
    [Serializable()]
    public class JobReportResultsCargo : JobResultsBaseCargo
    {

        #region private variables
        
        private string _ansattNavn;
        private double _korrigertResultat;
        private double _korrigertResultatMin;
        private double _dagligResultatResultat;
        /// <summary>
        /// Starts at int.MinValue rather than 0, so a row built with the parameterless constructor
        /// can be told apart from one whose minute total is really zero.
        /// </summary>
        private int _dagligResultatResultatMin=int.MinValue;
        private double _korrigertResultatDager;
        private double _dagligResultatDager;
        /// <summary>
        /// Also starts at int.MinValue as a "not set" marker; the parameterized constructor
        /// overwrites it with whatever the caller passes.
        /// </summary>
        private int _ansattDatoPskjema=int.MinValue;
        /// <summary>
        /// Same int.MinValue "not set" marker as the field above.
        /// </summary>
        private int _ansattDatoSisteOtKode=int.MinValue;
        private string _kategoriNavn;
        private int _kategoriDager;
        private string _pfelt1Nr;
        private string _pfelt2Nr;
        private string _pfelt3Nr;
        private string _pfelt4Nr;
        private string _pfelt5Nr;
        private string _jobbNavn;
        /// <summary>
        /// The IsNewGroup and IsSummary flags all start false; they are layout markers that the
        /// report renderer sets per row and are never derived from the result values in this class.
        /// </summary>
        private bool _isNewGroup1 = false;
        private bool _isNewGroup2 = false;
        private bool _isNewGroup3 = false;
        private bool _isNewGroup4 = false;
        private bool _isNewGroup5 = false;
        private bool _isNewGroup6 = false;
        private bool _isNewCategory = false;
        private bool _isSummary1 = false;
        private bool _isSummary2 = false;
        private bool _isSummary3 = false;
        private bool _isSummary4 = false;
        private bool _isSummary5 = false;
        private bool _isSummary6 = false;
        private bool _createDisplayRow = false;
        #endregion

        #region constructors

        /// <summary>
        /// Konstruktør av type JobReportResultsCargo
        /// </summary>
        public JobReportResultsCargo()
        {
            // Every instance of this class is tagged as a daily result, so code that looks at the
            // result type of the base class can tell these rows from clock-in/out pair rows.
            _resultatType = JobResultCargoEnum.DagligResultat;
        }

        /// <summary>
        /// Konstruktør av type JobReportResultsCargo
        /// </summary>
        /// <param name="ansattNr">Ansatt nr</param>
        /// <param name="externalEmployeeId">Ansattes eksterne id</param>
        /// <param name="ansattNavn">Ansattes navn</param>
        /// <param name="dato">Dato</param>
        /// <param name="kategoriNr">Kategori nr</param>
        /// <param name="jobbNr">Jobb nr</param>
        /// <param name="korrigertResultat">Korrigert resultat</param>
        /// <param name="korrigertResultatMin">Korrigert resultat minutter</param>
        /// <param name="dagligResultatResultatMin">Daglig resultat resultat minutter</param>
        /// <param name="dagligResultatResultat">Daglig resultat resultat</param>
        /// <param name="korrigertResultatDager">Korrigert resultat dager</param>
        /// <param name="dagligResultatDager">Daglig resultat dager</param>
        /// <param name="ansattDatoPskjema">Ansatt dato pskjema</param>
        /// <param name="ansattDatoSisteOtKode">Ansatt dato siste ot kode</param>
        /// <param name="kategoriNavn">Kategori navn</param>
        /// <param name="kategoriDager">Kategori dager</param>
        /// <param name="jobbNavn">Jobb navn</param>
        /// <param name="pfelt1Nr">Prosjekt felt nr 1</param>
        /// <param name="pfelt2Nr">Prosjekt felt nr 2</param>
        /// <param name="pfelt3Nr">Prosjekt felt nr 3</param>
        /// <param name="pfelt4Nr">Prosjekt felt nr 4</param>
        /// <param name="pfelt5Nr">Prosjekt felt nr 5</param>
        public JobReportResultsCargo(long ansattNr, long externalEmployeeId, string ansattNavn, DateTime dato, int kategoriNr, long jobbNr, double korrigertResultat,
            double korrigertResultatMin, Int32 dagligResultatResultatMin, double dagligResultatResultat, double korrigertResultatDager, double dagligResultatDager,
            Int32 ansattDatoPskjema, Int32 ansattDatoSisteOtKode, string kategoriNavn, int kategoriDager, string jobbNavn,
            string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, string pfelt4Nr, string pfelt5Nr)
        {
            // Fields declared on the base class (employee, date, category, job) are set here
            // directly rather than through properties.
            _ansattNr = ansattNr;
            _externalEmployeeId = externalEmployeeId;
            _ansattNavn = ansattNavn;
            _dato = dato;
            _kategoriNr = kategoriNr;
            _jobbNr = jobbNr;
            _korrigertResultat = korrigertResultat;
            _korrigertResultatMin = korrigertResultatMin;
            _dagligResultatResultatMin = dagligResultatResultatMin;
            _dagligResultatResultat = dagligResultatResultat;
            _korrigertResultatDager = korrigertResultatDager;
            _dagligResultatDager = dagligResultatDager;
            _ansattDatoPskjema = ansattDatoPskjema;
            _ansattDatoSisteOtKode = ansattDatoSisteOtKode;
            _kategoriNavn = kategoriNavn;
            _kategoriDager = kategoriDager;
            _jobbNavn = jobbNavn;
            _pfelt1Nr = pfelt1Nr;
            _pfelt2Nr = pfelt2Nr;
            _pfelt3Nr = pfelt3Nr;
            _pfelt4Nr = pfelt4Nr;
            _pfelt5Nr = pfelt5Nr;
            // Set again here because this constructor does not chain to the parameterless one.
            _resultatType = JobResultCargoEnum.DagligResultat;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Property for ansattes navn
        /// </summary>
        public string AnsattNavn
        {
            get { return _ansattNavn; }
            set { _ansattNavn = value; }
        }

        /// <summary>
        /// Property for prosjektfelt1 nr
        /// </summary>
        public string Pfelt1Nr
        {
            get { return _pfelt1Nr; }
            set { _pfelt1Nr = value; }
        }

        /// <summary>
        /// Property for Prosjektfelt2 nr
        /// </summary>
        public string Pfelt2Nr
        {
            get { return _pfelt2Nr; }
            set { _pfelt2Nr = value; }
        }

        /// <summary>
        /// Property for prosjektfelt3 nr
        /// </summary>
        public string Pfelt3Nr
        {
            get { return _pfelt3Nr; }
            set { _pfelt3Nr = value; }
        }

        /// <summary>
        /// Property for prosjektfelt4 nr
        /// </summary>
        public string Pfelt4Nr
        {
            get { return _pfelt4Nr; }
            set { _pfelt4Nr = value; }
        }

        /// <summary>
        /// Property for prosjektfelt5 nr
        /// </summary>
        public string Pfelt5Nr
        {
            get { return _pfelt5Nr; }
            set { _pfelt5Nr = value; }
        }

        /// <summary>
        /// Korrigert resultat
        /// </summary>
        public double KorrigertResultat
        {
            get { return _korrigertResultat; }
            set { _korrigertResultat = value; }
        }

        /// <summary>
        /// Korrigert resultat minutter
        /// </summary>
        public double KorrigertResultatMin
        {
            get { return _korrigertResultatMin; }
            set { _korrigertResultatMin = value; }
        }

        /// <summary>
        /// Daglig resultat resultat minutter
        /// </summary>
        public Int32 DagligResultatResultatMin
        {
            // Returns int.MinValue when no value has been assigned, so callers that sum minutes
            // must skip that marker.
            get { return _dagligResultatResultatMin; }
            set { _dagligResultatResultatMin = value; }
        }

        /// <summary>
        /// Daglig resultat resultat
        /// </summary>
        public double DagligResultatResultat
        {
            get { return _dagligResultatResultat; }
            set { _dagligResultatResultat = value; }
        }

        /// <summary>
        /// Korrigert resultat dager
        /// </summary>
        public double KorrigertResultatDager
        {
            get { return _korrigertResultatDager; }
            set { _korrigertResultatDager = value; }
        }

        /// <summary>
        /// Daglig resultat dager
        /// </summary>
        public double DagligResultatDager
        {
            get { return _dagligResultatDager; }
            set { _dagligResultatDager = value; }
        }

        /// <summary>
        /// Ansatt dato pskjema int
        /// </summary>
        public int AnsattDatoPskjema
        {
            // Returns int.MinValue when not set.
            get { return _ansattDatoPskjema; }
            set { _ansattDatoPskjema = value; }
        }

        /// <summary>
        /// Ansatt dato siste ot kode
        /// </summary>
        public int AnsattDatoSisteOtKode
        {
            // Returns int.MinValue when not set.
            get { return _ansattDatoSisteOtKode; }
            set { _ansattDatoSisteOtKode = value; }
        }

        /// <summary>
        /// Kategori navn
        /// </summary>
        public string KategoriNavn
        {
            get { return _kategoriNavn; }
            set { _kategoriNavn = value; }
        }

        /// <summary>
        /// Kategori dager
        /// </summary>
        public int KategoriDager
        {
            get { return _kategoriDager; }
            set { _kategoriDager = value; }
        }

        /// <summary>
        /// Jobb navn
        /// </summary>
        public string JobbNavn
        {
            get { return _jobbNavn; }
            set { _jobbNavn = value; }
        }

        /// <summary>
        /// Ny gruppe
        /// </summary>
        public bool IsNewGroup1
        {
            get
            {
                return _isNewGroup1;
            }
            // Only the renderer sets this flag; nothing in this class clears it when the grouping
            // values change.
            set
            {
                _isNewGroup1 = value;
            }
        }

        /// <summary>
        /// Ny gruppe
        /// </summary>
        public bool IsNewGroup2
        {
            get
            {
                return _isNewGroup2;
            }
            set
            {
                _isNewGroup2 = value;
            }
        }

        /// <summary>
        /// Ny gruppe
        /// </summary>
        public bool IsNewGroup3
        {
            get
            {
                return _isNewGroup3;
            }
            set
            {
                _isNewGroup3 = value;
            }
        }

        /// <summary>
        /// Ny gruppe
        /// </summary>
        public bool IsNewGroup4
        {
            get
            {
                return _isNewGroup4;
            }
            set
            {
                _isNewGroup4 = value;
            }
        }

        /// <summary>
        /// Ny gruppe
        /// </summary>
        public bool IsNewGroup5
        {
            get
            {
                return _isNewGroup5;
            }
            set
            {
                _isNewGroup5 = value;
            }
        }

        /// <summary>
        /// Ny gruppe
        /// </summary>
        public bool IsNewGroup6
        {
            get
            {
                return _isNewGroup6;
            }
            set
            {
                _isNewGroup6 = value;
            }
        }



        /// <summary>
        /// Ny kategori
        /// </summary>
        public bool IsNewCategory
        {
            get
            {
                return _isNewCategory;
            }
            set
            {
                _isNewCategory = value;
            }
        }

        /// <summary>
        /// Summering
        /// </summary>
        public bool IsSummary1
        {
            // Marks a subtotal row for grouping level 1; levels 1 to 6 match IsNewGroup1 to
            // IsNewGroup6.
            get
            {
                return _isSummary1;
            }
            set
            {
                _isSummary1 = value;
            }
        }

        /// <summary>
        /// Summering
        /// </summary>
        public bool IsSummary2
        {
            get
            {
                return _isSummary2;
            }
            set
            {
                _isSummary2 = value;
            }
        }

        /// <summary>
        /// Summering
        /// </summary>
        public bool IsSummary3
        {
            get
            {
                return _isSummary3;
            }
            set
            {
                _isSummary3 = value;
            }
        }
        /// <summary>
        /// Summering
        /// </summary>
        public bool IsSummary4
        {
            get
            {
                return _isSummary4;
            }
            set
            {
                _isSummary4 = value;
            }
        }
        /// <summary>
        /// Summering
        /// </summary>
        public bool IsSummary5
        {
            get
            {
                return _isSummary5;
            }
            set
            {
                _isSummary5 = value;
            }
        }
        /// <summary>
        /// Summering
        /// </summary>
        public bool IsSummary6
        {
            get
            {
                return _isSummary6;
            }
            set
            {
                _isSummary6 = value;
            }
        }

        /// <summary>
        /// Lag display row
        /// </summary>
        public bool CreateDisplayRow
        {
            get
            {
                return _createDisplayRow;
            }
            // Lets a row be flagged for display independently of the grouping and summary flags.
            set
            {
                _createDisplayRow = value;
            }
        }

        #endregion
    }
}
