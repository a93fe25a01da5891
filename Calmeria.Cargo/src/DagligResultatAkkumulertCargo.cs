// DagligResultatAkkumulertCargo.cs
// Konvertert fra Delphi schemas/registrering/DagligResultatAkkumulertCargo.pas

using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo {
    /// <summary>
    /// Cargo-klasse for akkumulert resultat per dag.
    /// </summary>
    [Serializable]
    public class DagligResultatAkkumulertCargo {
        /// <summary>
        /// No constructor is declared, so objects come from the implicit parameterless one and are
        /// filled through the setters. Any assigned value that differs from a field's default
        /// therefore leaves IsChanged true. Callers reset it through the IsChanged setter.
        /// </summary>
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// Int32.MinValue counts as "at most 1" in IsPartiallyApproved, so an unset Godkjent does
        /// not block a partially approved result.
        /// </summary>
        private Int32 _godkjent = Int32.MinValue;
        private bool _korrigert;
        private bool _fordelt;
        private bool _overfort;
        private bool _partiallyApprovedCandidate;
        /// <summary>
        /// Inn and Ut have no initializer and start at DateTime.MinValue, not at the unset date
        /// used for Dato.
        /// </summary>
        private DateTime _inn;
        private DateTime _ut;
        /// <summary>
        /// The time strings start as null. The setters compare by value, so assigning null over
        /// null leaves IsChanged as it was.
        /// </summary>
        private String _fleks;
        private String _normaltid;
        private String _overtid;
        private String _ikkeot;
        private String _fravaer;
        private bool _tillegg;
        private String _skoft;
        private bool _calculated;
        private bool _isChanged;

        public DateTime Dato {
            get { return _dato; }
            set { if (value != _dato) { _dato = value; _isChanged = true; } }
        }

        public String Skoft {
            get { return _skoft; }
            set { if (value != _skoft) { _skoft = value; _isChanged = true; } }
        }

        public DateTime Inn {
            get { return _inn; }
            set { if (value != _inn) { _inn = value; _isChanged = true; } }
        }
        /// <summary>
        /// These auto-properties never touch IsChanged, unlike the other setters in the class.
        /// </summary>
        public bool HasInRegistration { get; set; }
        public bool HasOutRegistration { get; set; }

        public DateTime Ut {
            get { return _ut; }
            set { if (value != _ut) { _ut = value; _isChanged = true; } }
        }

        public String Fleks {
            get { return _fleks; }
            set { if (value != _fleks) { _fleks = value; _isChanged = true; } }
        }

        public String Normaltid {
            get { return _normaltid; }
            set { if (value != _normaltid) { _normaltid = value; _isChanged = true; } }
        }

        public String Overtid {
            get { return _overtid; }
            set { if (value != _overtid) { _overtid = value; _isChanged = true; } }
        }

        public String IkkeOT {
            get { return _ikkeot; }
            set { if (value != _ikkeot) { _ikkeot = value; _isChanged = true; } }
        }

        public String Fravaer {
            get { return _fravaer; }
            set { if (value != _fravaer) { _fravaer = value; _isChanged = true; } }
        }

        public bool Tillegg {
            get { return _tillegg; }
            set { if (value != _tillegg) { _tillegg = value; _isChanged = true; } }
        }

        public bool Overfort {
            get { return _overfort; }
            set { if (value != _overfort) { _overfort = value; _isChanged = true; } }
        }

        public bool Korrigert {
            get { return _korrigert; }
            set { if (value != _korrigert) { _korrigert = value; _isChanged = true; } }
        }

        public bool Fordelt {
            get { return _fordelt; }
            set { if (value != _fordelt) { _fordelt = value; _isChanged = true; } }
        }

        public Int32 Godkjent {
            get { return _godkjent; }
            set { if (value != _godkjent) { _godkjent = value; _isChanged = true; } }
        }

        public bool Calculated {
            get { return _calculated; }
            set { if (value != _calculated) { _calculated = value; _isChanged = true; } }
        }

        /// <summary>
        /// True only when the day is flagged as a candidate and Godkjent is 1 or less. A candidate
        /// with Godkjent 1 gives true, the same candidate with Godkjent 2 gives false, and a
        /// non-candidate is always false.
        /// </summary>
        public bool IsPartiallyApproved() {
            return PartiallyApprovedCandidate && (Godkjent <= 1);
        }
        public bool PartiallyApprovedCandidate {
            get { return _partiallyApprovedCandidate; }
            set { if (value != _partiallyApprovedCandidate) { _partiallyApprovedCandidate = value; _isChanged = true; } }
        }

        /// <summary>
        /// Returns the flag as stored. Each setter above raises it on a real change, except
        /// HasInRegistration and HasOutRegistration.
        /// </summary>
        public bool IsChanged {
            get { return _isChanged; }
            set { _isChanged = value; }
        }
    }
}
