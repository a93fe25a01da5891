// StempParCargo.cs
// Konvertert fra Delphi schemas/registrering/StempParCargo.pas

using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo {
    /// <summary>
    /// Cargo-klasse for periodepost (stempling-par i delphi).
    /// </summary>
    [Serializable]
    public class StempParCargo : IPersistable {
        #region Privat deklarasjon
        /// <summary>
        /// Declared readonly, so only an initializer or a constructor can set it. The parameterless
        /// constructor sets it true and the full constructor false, and it never changes
        /// afterwards.
        /// </summary>
        private readonly bool _isNew = false;
        /// <summary>
        /// Raised by any setter on a real change. There is no public setter and nothing in the
        /// class clears it, so once raised it stays raised for the life of the instance.
        /// </summary>
        private Boolean _isChanged;
        private Int64 _ansattNr = -1;
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// Unset markers: MinValue for the numbers and the shared unset date for the times. Only
        /// AnsattNr uses -1 instead.
        /// </summary>
        private Int64 _jobbNr = Int64.MinValue;
        private DateTime _stempParInntid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private Int32 _stempParStartDag = Int32.MinValue;
        private Int32 _stempParInnVersjon = Int32.MinValue;
        private DateTime _stempParUttid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private Int32 _stempParUtVersjon = Int32.MinValue;
        private Int32 _stempParSluttDag = Int32.MinValue;
        private double _stempParAntall = double.MinValue;
        private double _stempParVrak = double.MinValue;
        #endregion

        #region Properties
        public Int64 AnsattNr {
            get { return _ansattNr; }
            set { if (_ansattNr != value) { _isChanged = true; } _ansattNr = value; }
        }

        public DateTime Dato {
            get { return _dato; }
            set { if (_dato != value) { _isChanged = true; } _dato = value; }
        }

        public Int64 JobbNr {
            get { return _jobbNr; }
            set { if (_jobbNr != value) { _isChanged = true; } _jobbNr = value; }
        }

        public DateTime StempParInntid {
            get { return _stempParInntid; }
            set { if (_stempParInntid != value) { _isChanged = true; } _stempParInntid = value; }
        }

        public Int32 StempParStartDag {
            get { return _stempParStartDag; }
            set { if (_stempParStartDag != value) { _isChanged = true; } _stempParStartDag = value; }
        }

        public Int32 StempParInnVersjon {
            get { return _stempParInnVersjon; }
            set { if (_stempParInnVersjon != value) { _isChanged = true; } _stempParInnVersjon = value; }
        }

        public DateTime StempParUttid {
            get { return _stempParUttid; }
            set { if (_stempParUttid != value) { _isChanged = true; } _stempParUttid = value; }
        }

        public Int32 StempParUtVersjon {
            get { return _stempParUtVersjon; }
            set { if (_stempParUtVersjon != value) { _isChanged = true; } _stempParUtVersjon = value; }
        }

        public Int32 StempParSluttDag {
            get { return _stempParSluttDag; }
            set { if (_stempParSluttDag != value) { _isChanged = true; } _stempParSluttDag = value; }
        }

        public Double StempParAntall {
            get { return _stempParAntall; }
            set { if (_stempParAntall != value) { _isChanged = true; } _stempParAntall = value; }
        }

        public Double StempParVrak {
            get { return _stempParVrak; }
            set { if (_stempParVrak != value) { _isChanged = true; } _stempParVrak = value; }
        }

        /// <summary>
        /// Read-only, fixed by whichever constructor built the object.
        /// </summary>
        public bool IsNew {
            get { return _isNew; }
        }

        /// <summary>
        /// Read-only. Callers can observe the flag but cannot reset it.
        /// </summary>
        public bool IsChanged {
            get { return _isChanged; }
        }

        // Stemplings-minutter, regnes ut som antall minutter siden midnatt.
        // Brukes til å sortere stemplingspar på korrekt måte vha. vanlig compare funksjon.
        public Int32 FraMinutter {
            // Counts minutes from Dato to the in-time, with the cast truncating toward zero. This
            // is only minutes since midnight if Dato has no time part. With Dato at midnight and
            // the in-time at 07:30 the same day, the result is 450. An in-time earlier than Dato
            // gives a negative number.
            get { return (Int32)(_stempParInntid.Subtract(_dato).TotalMinutes); }
        }

        public Int32 TilMinutter {
            // Same calculation for the out-time. A pair that ends after midnight goes past 1440:
            // an out-time of 01:00 on the next day gives 1500.
            get { return (Int32)(_stempParUttid.Subtract(_dato).TotalMinutes); }
        }

        /// <summary>
        /// The kind of pair the pairing gave it, e.g. "MN" for a mustering pair; null when not set.
        /// </summary>
        public string RecordType { get; set; }

        #endregion

        #region Konstruktører
        /// <summary>
        /// Marks the object as new. All other fields keep their unset initializers, IsChanged is
        /// false and RecordType is null.
        /// </summary>
        public StempParCargo() {
            _isNew = true;
        }

        /// <summary>
        /// Writes every field directly and sets IsNew false, so the object starts neither new nor
        /// changed. RecordType is not a parameter and stays null.
        /// </summary>
        public StempParCargo(Int64 ansattNr, DateTime dato, Int64 jobbNr, DateTime stempParInntid, Int32 stempParStartDag, Int32 stempParInnVersjon,
                             DateTime stempParUttid, Int32 stempParUtVersjon, Int32 stempParSluttDag, double stempParAntall, double stempParVrak) {
            this._ansattNr = ansattNr;
            this._dato = dato;
            this._jobbNr = jobbNr;
            this._stempParInntid = stempParInntid;
            this._stempParStartDag = stempParStartDag;
            this._stempParInnVersjon = stempParInnVersjon;
            this._stempParUttid = stempParUttid;
            this._stempParUtVersjon = stempParUtVersjon;
            this._stempParSluttDag = stempParSluttDag;
            this._stempParAntall = stempParAntall;
            this._stempParVrak = stempParVrak;
            this._isNew = false;
            this._isChanged = false;
        }

        #endregion

        #region Overrider (object implementasjoner)

        /// <summary>
        /// Shows the employee number, date, in-time and job number. The dates use DateTime's
        /// default formatting for the current culture, and the out-time, counts and RecordType are
        /// left out.
        /// </summary>
        public override string ToString() {
            return String.Format("{0}: {1}, {2}, jobbnr {3}", AnsattNr, Dato, StempParInntid, JobbNr);
        }

        #endregion
    }
}
