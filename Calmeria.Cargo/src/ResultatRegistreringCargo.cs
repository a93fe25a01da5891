// ResultatRegistreringCargo.cs
// Konvertert fra Delphi schemas/registrering/ResultatRegistreringCargo.pas

using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo {
    /// <summary>
    /// Cargo-klasse for resultat per ansatt per dag.
    /// </summary>
    [Serializable]
    public class ResultatRegistreringCargo {
        #region Privat deklarasjon
        /// <summary>
        /// -1 means no employee number has been set. IsNew is derived from this field alone.
        /// </summary>
        private Int64 _ansattNr = -1;
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private Int64 _jobbNr;
        private Int32 _kategoriNr;
        private double _inn;
        private double _resultat;
        private double _korreksjon;
        private double _ut;
        /// <summary>
        /// Int32.MinValue and double.MinValue mark the minute result, the corrected day result, the
        /// in/out days and KommerFra as unset. The other numeric fields start at 0.
        /// </summary>
        private Int32 _resultatMin = Int32.MinValue;
        private double _dager;
        private Int32 _godkjent;
        private Int32 _overfort;
        private double _korrigertResultat;
        private double _korrigertResultatMin;
        private double _korrigertResultatDager = double.MinValue;
        private double _innDager = double.MinValue;
        private double _utDager = double.MinValue;
        private Int32 _korreksjonTypeNr;
        private Int32 _kommerFra = Int32.MinValue;
        /// <summary>
        /// Dirty flag. Each setter raises it on a real change, and only the full constructor or a
        /// write to IsChanged lowers it.
        /// </summary>
        private bool _isChanged;
        #endregion

        #region Properties
        public Int64 AnsattNr {
            get { return _ansattNr; }
            set {
                // These setters compare first and then assign unconditionally. The flag is raised
                // only when the value differs, but the store happens either way, so the outcome
                // matches the compare-inside-if setters of the other cargo classes.
                if (_ansattNr != value) { _isChanged = true; }
                _ansattNr = value;
            }
        }

        public DateTime Dato {
            get { return _dato; }
            set { if (_dato != value) { _isChanged = true; } _dato = value; }
        }

        public Int64 JobbNr {
            get { return _jobbNr; }
            set { if (_jobbNr != value) { _isChanged = true; } _jobbNr = value; }
        }

        public Int32 KategoriNr {
            get { return _kategoriNr; }
            set { if (_kategoriNr != value) { _isChanged = true; } _kategoriNr = value; }
        }

        /// <summary>
        /// Double comparisons here are exact. Going from 7.5 to 7.5000001 marks the object changed,
        /// and reassigning NaN over NaN also marks it, because NaN != NaN.
        /// </summary>
        public double Inn {
            get { return _inn; }
            set { if (_inn != value) { _isChanged = true; } _inn = value; }
        }

        public double Resultat {
            get { return _resultat; }
            set { if (_resultat != value) { _isChanged = true; } _resultat = value; }
        }

        public double Korreksjon {
            get { return _korreksjon; }
            set { if (_korreksjon != value) { _isChanged = true; } _korreksjon = value; }
        }

        public double Ut {
            get { return _ut; }
            set { if (_ut != value) { _isChanged = true; } _ut = value; }
        }

        public Int32 ResultatMin {
            get { return _resultatMin; }
            set { if (_resultatMin != value) { _isChanged = true; } _resultatMin = value; }
        }

        public double Dager {
            get { return _dager; }
            set { if (_dager != value) { _isChanged = true; } _dager = value; }
        }

        public Int32 Godkjent {
            get { return _godkjent; }
            set { if (_godkjent != value) { _isChanged = true; } _godkjent = value; }
        }

        public Int32 Overfort {
            get { return _overfort; }
            set { if (_overfort != value) { _isChanged = true; } _overfort = value; }
        }

        public double KorrigertResultat {
            get { return _korrigertResultat; }
            set { if (_korrigertResultat != value) { _isChanged = true; } _korrigertResultat = value; }
        }

        public double KorrigertResultatMin {
            get { return _korrigertResultatMin; }
            set { if (_korrigertResultatMin != value) { _isChanged = true; } _korrigertResultatMin = value; }
        }

        public double KorrigertResultatDager {
            get { return _korrigertResultatDager; }
            set { if (_korrigertResultatDager != value) { _isChanged = true; } _korrigertResultatDager = value; }
        }

        public double InnDager {
            get { return _innDager; }
            set { if (_innDager != value) { _isChanged = true; } _innDager = value; }
        }

        public double UtDager {
            get { return _utDager; }
            set { if (_utDager != value) { _isChanged = true; } _utDager = value; }
        }

        public Int32 KorreksjonTypeNr {
            get { return _korreksjonTypeNr; }
            set { if (_korreksjonTypeNr != value) { _isChanged = true; } _korreksjonTypeNr = value; }
        }

        public Int32 KommerFra {
            get { return _kommerFra; }
            set { if (_kommerFra != value) { _isChanged = true; } _kommerFra = value; }
        }

        /// <summary>
        /// Writable so callers can reset or force the flag; the class never reads it.
        /// </summary>
        public bool IsChanged {
            get { return _isChanged ? true : false; }
            set { _isChanged = value; }
        }

        /// <summary>
        /// Computed, not stored: the object counts as new exactly while AnsattNr is -1. Setting
        /// AnsattNr to 1234 turns IsNew false, and setting it back to -1 turns it true again. The
        /// full constructor therefore yields IsNew true if it is given -1.
        /// </summary>
        public bool IsNew {
            get { return _ansattNr == -1 ? true : false; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Keeps every initializer, so IsNew is true and IsChanged false.
        /// </summary>
        public ResultatRegistreringCargo() { }

        /// <summary>
        /// Takes every field in declaration order and writes the backing fields directly. No setter
        /// runs, so IsChanged ends false whatever the values are.
        /// </summary>
        public ResultatRegistreringCargo(Int64 ansattNr, DateTime dato, Int64 jobbNr, Int32 kategoriNr, double inn, double resultat,
                                         double korreksjon, double ut, Int32 resultatMin, double dager, Int32 godkjent, Int32 overfort,
                                         double korrigertResultat, double korrigertResultatMin, double korrigertResultatDager, double innDager,
                                         double utDager, Int32 korreksjonTypeNr, Int32 kommerFra) {
            this._ansattNr = ansattNr;
            this._dato = dato;
            this._jobbNr = jobbNr;
            this._kategoriNr = kategoriNr;
            this._inn = inn;
            this._resultat = resultat;
            this._korreksjon = korreksjon;
            this._ut = ut;
            this._resultatMin = resultatMin;
            this._dager = dager;
            this._godkjent = godkjent;
            this._overfort = overfort;
            this._korrigertResultat = korrigertResultat;
            this._korrigertResultatMin = korrigertResultatMin;
            this._korrigertResultatDager = korrigertResultatDager;
            this._innDager = innDager;
            this._utDager = utDager;
            this._korreksjonTypeNr = korreksjonTypeNr;
            this._kommerFra = kommerFra;
            this._isChanged = false;
        }
        #endregion
    }
}
