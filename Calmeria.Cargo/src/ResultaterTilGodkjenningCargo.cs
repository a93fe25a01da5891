using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Resultater for en ansatt som skal godkjennes.
    /// </summary>
    [Serializable]
    public class ResultaterTilGodkjenningCargo
    {
        #region Datamembers

        private Resultat.AkkumulertUtKategoriListe _liste;

        /// <summary>
        /// -1 and the other sentinels mark an unset employee; AnsattNr reads and writes this field.
        /// </summary>
        private long _positionId = -1;
        private string _navn;
        private string _etterNavn;
        private string _kstedNavn = "";
        private int _godkjent = int.MinValue;
        private long _kstedNr = long.MinValue;
        /// <summary>
        /// The minimum date comes from a shared helper instead of DateTime.MinValue, so "no date"
        /// comparisons must use the same helper.
        /// </summary>
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _employeeId = -1;
        private string _positionDescription = "";
        private bool _isChanged;

        #endregion

        /// <summary>
        /// Empty constructor needed by Properly.NET
        /// </summary>
        public ResultaterTilGodkjenningCargo()
        {
        }

        /// <summary>
        /// 1 Parameterized constructor
        /// </summary>
        /// <param name="navn"></param>
        /// <param name="etternavn"></param>
        /// <param name="godkjent"></param>
        /// <param name="kstedNavn"></param>
        /// <param name="liste"></param>
        /// <param name="ansattNr"></param>
        /// <param name="kstedNr"></param>
        /// <param name="dato"></param>
        /// <param name="employeeId"></param>
        /// <param name="positionDescription"></param>
        /// <param name="email"></param>
        public ResultaterTilGodkjenningCargo(string navn, string etternavn, int godkjent, string kstedNavn, Resultat.AkkumulertUtKategoriListe liste,
                                             long ansattNr, long kstedNr, DateTime dato, int employeeId, string positionDescription,string email)
        {
            this._navn = navn;
            this._etterNavn = etternavn;
            this._godkjent = godkjent;
            this._kstedNavn = kstedNavn;
            // The list is stored by reference, so later edits to that list are seen here without
            // raising IsChanged.
            this._liste = liste;
            this._positionId = ansattNr;
            this._kstedNr = kstedNr;
            this._dato = dato;
            this._employeeId = employeeId;
            this._positionDescription = positionDescription;
            this._isChanged = false;

            // Email is an auto-property with no change tracking; setting it never raises
            // IsChanged.
            Email = email;
        }

        #region Properties

        /// <summary>
        /// Ansattes ansattnummer
        /// </summary>
        public long AnsattNr
        {
            get => _positionId;
            set
            {
                if (value == _positionId)
                    return;
                _positionId = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Ansattes kostnadsted
        /// </summary>
        public long KostnadstedNr
        {
            get => _kstedNr;
            set
            {
                if (value == _kstedNr)
                    return;
                _kstedNr = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Liste av resultater til godkjenning
        /// </summary>
        public Resultat.AkkumulertUtKategoriListe Resultatliste
        {
            get => _liste;
            set
            {
                // Reference comparison: a different list instance with the same contents still
                // counts as a change.
                if (value == _liste)
                    return;
                _liste = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Ansattes fornavn
        /// </summary>
        public string Navn
        {
            get => _navn;
            set
            {
                if (value == _navn)
                    return;
                _navn = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Ansattes etternavn
        /// </summary>
        public string EtterNavn
        {
            get => _etterNavn;
            set
            {
                if (value == _etterNavn)
                    return;
                _etterNavn = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Kostnsadstedets navn
        /// </summary>
        public string KstedNavn
        {
            get => _kstedNavn;
            set
            {
                if (value == _kstedNavn)
                    return;
                _kstedNavn = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Atestert-status for resultatene
        /// </summary>
        public int Godkjent
        {
            get => _godkjent;
            set
            {
                if (value == _godkjent)
                    return;
                _godkjent = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Datoen for godkjenning
        /// </summary>
        public DateTime Dato
        {
            get => _dato;
            set
            {
                if (value == _dato)
                    return;
                _dato = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// The employee id of the employee being approved
        /// </summary>
        public int EmployeeId
        {
            get { return _employeeId; }
            set
            {
                if (value == _employeeId)
                {
                    return;
                }
                // Flag and field are set in reverse order compared with the other setters; the
                // outcome is the same.
                _isChanged = true;
                _employeeId = value;
            }
        }

        /// <summary>
        /// The project description for the position.
        /// </summary>
        public string PositionDescription
        {
            get { return _positionDescription; }
            set
            {
                if (value != _positionDescription)
                {
                    _isChanged = true;
                    _positionDescription = value;
                }
            }
        }

        /// <summary>
        /// Indikerer om resultatene til godkjenning er endret på server-siden.
        /// </summary>
        public bool IsChanged
        {
            get => _isChanged ? true : false;
            set => _isChanged = value;
        }

        /// <summary>
        /// The email of the employee that owns the document
        /// </summary>
        public string Email { get; set; }

        #endregion
    }
}
