using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Represents the KORREKSJON table
    /// </summary>
    [Serializable]
    public class KorreksjonCargo {

        /// <summary>
        /// -1 marks a record that has not been stored yet. IsNew tests for exactly this value, so a
        /// stored record must never have a sequence number of -1. Setting Sekvensnummer back to -1
        /// makes the instance count as new again.
        /// </summary>
        private long _sekvensnummer = -1;
        private string _brukerId;
        /// <summary>
        /// This field has no explicit default, so it starts at 0 rather than a marker value. Code
        /// that reads it cannot tell "unset" from a real 0.
        /// </summary>
        private long _forrigeSekvensnummer;
        /// <summary>
        /// Int32.MinValue is the "not set" marker for this and the other int fields that start with
        /// it. Callers that compare against it must use the same constant.
        /// </summary>
        private int _korreksjonsType = Int32.MinValue;
        /// <summary>
        /// Int64.MinValue is the "not set" marker for the employee number until the constructor or
        /// the setter gives it a value.
        /// </summary>
        private long _ansattNr = Int64.MinValue;
        /// <summary>
        /// Every DateTime field starts at the shared minimum from PublicConstants, not at
        /// DateTime.MinValue. An "unset" check must compare against that same constant, or a fresh
        /// instance will look filled in.
        /// </summary>
        private DateTime _korreksjonsDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _gmTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _gmStempKode = Int32.MinValue;
        private string _gmStemplingType;
        /// <summary>
        /// The absence code fields start at 0, not at a marker value. A 0 here is therefore
        /// ambiguous between "no code" and "never assigned".
        /// </summary>
        private int _gmStempFravaerskode;
        /// <summary>
        /// The OT code fields start at -1, which differs from the Int32.MinValue used by the other
        /// code fields. Checks for "unset" must use -1 here.
        /// </summary>
        private int _gmStempOtKode = -1;
        /// <summary>
        /// The job number fields have no initializer, so they start at 0.
        /// </summary>
        private long _gmStempJobbNr;
        private string _gmStempPfelt1;
        private string _gmStempPfelt2;
        private string _gmStempPfelt3;
        private string _gmStempPfelt4;
        private string _gmStempPfelt5;
        /// <summary>
        /// Double.MinValue is the "not set" marker for the quantity fields. It is the most negative
        /// finite double, not zero, so a sum that includes an unset field yields a huge negative
        /// result.
        /// </summary>
        private double _gmStempAntall = Double.MinValue;
        private double _gmStempVrak = Double.MinValue;
        private int _gmStempSkiftNr = Int32.MinValue;
        private DateTime _gmStempReturDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _gmStempReturTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _gmVarTillegg;
        private double _gmVarTilleggAntall = Double.MinValue;
        private DateTime _nyTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _nyStempKode = Int32.MinValue;
        private string _nyStemplingType;
        private int _nyStempFravaerskode;
        private int _nyStempOtKode = -1;
        private long _nyStempJobbNr;
        private string _nyStempPfelt1;
        private string _nyStempPfelt2;
        private string _nyStempPfelt3;
        private string _nyStempPfelt4;
        private string _nyStempPfelt5;
        private double _nyStempAntall = Double.MinValue;
        private double _nyStempVrak = Double.MinValue;
        private int _nyStempSkiftNr = Int32.MinValue;
        private DateTime _nyStempReturDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _nyStempReturTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _nyVarTillegg;
        private double _nyVarTilleggAntall = Double.MinValue;
        private DateTime _korreksjonOpprettet = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _aarsak;
        /// <summary>
        /// Defaults to false. Only a property setter that receives a different value, or an
        /// explicit assignment to IsChanged, turns it on.
        /// </summary>
        private bool _isChanged;

        /// <summary>
        /// Construct for KorreksjonCargo
        /// </summary>
        public KorreksjonCargo() {
        }

        /// <summary>
        /// Construct for KorreksjonCargo
        /// </summary>
        /// <param name="sekvensnummer">Sekvensnummer</param>
        /// <param name="brukerId">brukerId</param>
        /// <param name="forrigeSekvensnummer">Forrige sekvensnummer</param>
        /// <param name="korreksjonsType">Korreksjons type</param>
        /// <param name="ansattNr">Ansattnr</param>
        /// <param name="korreksjonsDato">Korreksjons dato</param>
        /// <param name="gmTid">Gammel tid</param>
        /// <param name="gmStemplingType">Gammel stempling type</param>
        /// <param name="gmStempKode">Gammel stempel kode</param>
        /// <param name="gmStempFravaerskode">Gammel stempel fravarskode</param>
        /// <param name="gmStempOtKode">Gammel stempel OT kode</param>
        /// <param name="gmStempJobbNr">Gammel stempel jobb nr</param>
        /// <param name="gmStempPfelt1">Gammel stempel ProduksjonsfortseterInndata 1</param>
        /// <param name="gmStempPfelt2">Gammel stempel ProduksjonsfortseterInndata 2</param>
        /// <param name="gmStempPfelt3">Gammel stempel ProduksjonsfortseterInndata 3</param>
        /// <param name="gmStempPfelt4">Gammel stempel ProduksjonsfortseterInndata 4</param>
        /// <param name="gmStempPfelt5">Gammel stempel ProduksjonsfortseterInndata 5</param>
        /// <param name="gmStempAntall">Gammel stempel Antall</param>
        /// <param name="gmStempVrak">Gammel stempel Vrak</param>
        /// <param name="gmStempSkiftNr">Gammel stempel SkiftNr</param>
        /// <param name="gmStempReturDato">Gammel stempel Retur dato</param>
        /// <param name="gmStempReturTid">Gammel stempel Retur tid</param>
        /// <param name="gmVarTillegg">Gammel Var tillegg</param>
        /// <param name="gmVarTilleggAntall">Gammel Var tillegg antall</param>
        /// <param name="nyTid">Ny tid</param>
        /// <param name="nyStemplingType">Ny stempling type</param>
        /// <param name="nyStempKode">Ny stempel kode</param>
        /// <param name="nyStempFravaerskode">Ny stempel fravarskode</param>
        /// <param name="nyStempOtKode">Ny stempel ot kode</param>
        /// <param name="nyStempJobbNr">Ny stempel jobb nr</param>
        /// <param name="nyStempPfelt1">Ny stempel Produksjonsfortseter inndata 1</param>
        /// <param name="nyStempPfelt2">Ny stempel Produksjonsfortseter inndata 2</param>
        /// <param name="nyStempPfelt3">Ny stempel Produksjonsfortseter inndata 3</param>
        /// <param name="nyStempPfelt4">Ny stempel Produksjonsfortseter inndata 4</param>
        /// <param name="nyStempPfelt5">Ny stempel Produksjonsfortseter inndata 5</param>
        /// <param name="nyStempAntall">Ny stempel Antall</param>
        /// <param name="nyStempVrak">Ny stempel Vrak</param>
        /// <param name="nyStempSkiftNr">Ny stempel skiftnr</param>
        /// <param name="nyStempReturDato">Ny stempel Retur dato</param>
        /// <param name="nyStempReturTid">Ny stempel Retur tid</param>
        /// <param name="nyVarTillegg">Ny Var tillegg</param>
        /// <param name="nyVarTilleggAntall">Ny Var tillegg Antall</param>
        /// <param name="korreksjonOpprettet">Korreksjon opprettet</param>
        /// <param name="aarsak">Årsak</param>
        public KorreksjonCargo(long sekvensnummer, string brukerId, long forrigeSekvensnummer, int korreksjonsType, long ansattNr, DateTime korreksjonsDato, 
                               DateTime gmTid, string gmStemplingType, int gmStempKode, int gmStempFravaerskode, int gmStempOtKode, long gmStempJobbNr, string gmStempPfelt1, 
                               string gmStempPfelt2, string gmStempPfelt3, string gmStempPfelt4, string gmStempPfelt5, double gmStempAntall, double gmStempVrak, 
                               int gmStempSkiftNr, DateTime gmStempReturDato, DateTime gmStempReturTid, string gmVarTillegg, double gmVarTilleggAntall, 
                               DateTime nyTid, string nyStemplingType, int nyStempKode, int nyStempFravaerskode, int nyStempOtKode, long nyStempJobbNr, 
                               string nyStempPfelt1, string nyStempPfelt2, string nyStempPfelt3, string nyStempPfelt4, string nyStempPfelt5, double nyStempAntall, 
                               double nyStempVrak, int nyStempSkiftNr, DateTime nyStempReturDato, DateTime nyStempReturTid, string nyVarTillegg, 
                               double nyVarTilleggAntall, DateTime korreksjonOpprettet, string aarsak) {
            // The constructor writes the fields directly and bypasses the property setters.
            // Loading a full row therefore never marks the instance as changed.
            _sekvensnummer = sekvensnummer;
            _brukerId = brukerId;
            _forrigeSekvensnummer = forrigeSekvensnummer;
            _korreksjonsType = korreksjonsType;
            _ansattNr = ansattNr;
            _korreksjonsDato = korreksjonsDato;
            _gmTid = gmTid;
            _gmStemplingType = gmStemplingType;
            _gmStempKode = gmStempKode;
            _gmStempFravaerskode = gmStempFravaerskode;
            _gmStempOtKode = gmStempOtKode;
            _gmStempJobbNr = gmStempJobbNr;
            _gmStempPfelt1 = gmStempPfelt1;
            _gmStempPfelt2 = gmStempPfelt2;
            _gmStempPfelt3 = gmStempPfelt3;
            _gmStempPfelt4 = gmStempPfelt4;
            _gmStempPfelt5 = gmStempPfelt5;
            _gmStempAntall = gmStempAntall;
            _gmStempVrak = gmStempVrak;
            _gmStempSkiftNr = gmStempSkiftNr;
            _gmStempReturDato = gmStempReturDato;
            _gmStempReturTid = gmStempReturTid;
            _gmVarTillegg = gmVarTillegg;
            _gmVarTilleggAntall = gmVarTilleggAntall;
            // The new values are stored alongside the old ones in separate fields. Nothing here
            // checks that they differ, so a correction whose old and new values are identical is
            // accepted as is.
            _nyTid = nyTid;
            _nyStemplingType = nyStemplingType;
            _nyStempKode = nyStempKode;
            _nyStempFravaerskode = nyStempFravaerskode;
            _nyStempOtKode = nyStempOtKode;
            _nyStempJobbNr = nyStempJobbNr;
            _nyStempPfelt1 = nyStempPfelt1;
            _nyStempPfelt2 = nyStempPfelt2;
            _nyStempPfelt3 = nyStempPfelt3;
            _nyStempPfelt4 = nyStempPfelt4;
            _nyStempPfelt5 = nyStempPfelt5;
            _nyStempAntall = nyStempAntall;
            _nyStempVrak = nyStempVrak;
            _nyStempSkiftNr = nyStempSkiftNr;
            _nyStempReturDato = nyStempReturDato;
            _nyStempReturTid = nyStempReturTid;
            _nyVarTillegg = nyVarTillegg;
            _nyVarTilleggAntall = nyVarTilleggAntall;
            // The creation time is taken from the caller, not from the clock. A caller that passes
            // the WinTid minimum gets an instance with no creation time.
            _korreksjonOpprettet = korreksjonOpprettet;
            _aarsak = aarsak;
            // This explicitly resets the flag after all fields are assigned. A freshly loaded
            // record therefore starts unchanged even if a field default was overwritten.
            _isChanged = false;
        }

        /// <summary>
        /// Gets or sets the Sekvensnummer
        /// </summary>
        public long Sekvensnummer {
            get { return _sekvensnummer; }
            set {
                // The flag is raised only when the value actually differs. Assigning the same
                // sequence number again leaves IsChanged as it was.
                if (_sekvensnummer != value) {
                    _isChanged = true;
                }
                // The assignment happens whether or not the value differed. The flag is set before
                // the field is overwritten because the comparison needs the old value.
                _sekvensnummer = value;
            }
        }

        /// <summary>
        /// Gets or sets the Bruker id
        /// </summary>
        public string BrukerId {
            get { return _brukerId; }
            set {
                // String != in C# compares by value, not by reference. An equal string from
                // another source does not mark a change, but null versus "" does.
                if (_brukerId != value) {
                    _isChanged = true;
                }
                _brukerId = value;
            }
        }

        /// <summary>
        /// Gets or sets the ForrigeSekvensnummer
        /// </summary>
        public long ForrigeSekvensnummer {
            get { return _forrigeSekvensnummer; }
            set {
                // The previous sequence number links this correction to the one before it.
                // Changing it marks the record as changed like any other field.
                if (_forrigeSekvensnummer != value) {
                    _isChanged = true;
                }
                _forrigeSekvensnummer = value;
            }
        }

        /// <summary>
        /// Gets or sets the KorreksjonsType
        /// </summary>
        public int KorreksjonsType {
            get { return _korreksjonsType; }
            set {
                if (_korreksjonsType != value) {
                    _isChanged = true;
                }
                _korreksjonsType = value;
            }
        }

        /// <summary>
        /// Gets or sets the AnsattNr
        /// </summary>
        public long AnsattNr {
            get { return _ansattNr; }
            set {
                if (_ansattNr != value) {
                    _isChanged = true;
                }
                _ansattNr = value;
            }
        }

        /// <summary>
        /// Gets or sets the KorreksjonsDato
        /// </summary>
        public DateTime KorreksjonsDato {
            get { return _korreksjonsDato; }
            set {
                // DateTime equality compares ticks only and ignores Kind. The same instant
                // labelled Local instead of Unspecified is therefore not treated as a change.
                if (_korreksjonsDato != value) {
                    _isChanged = true;
                }
                _korreksjonsDato = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmTid
        /// </summary>
        public DateTime GmTid {
            get { return _gmTid; }
            set {
                if (_gmTid != value) {
                    _isChanged = true;
                }
                _gmTid = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStemplingType
        /// </summary>
        public string GmStemplingType {
            get { return _gmStemplingType; }
            set {
                // Once set by any setter, the flag stays true. Setting the value back to the
                // original does not clear it; only the IsChanged setter can do that.
                if (_gmStemplingType != value) {
                    _isChanged = true;
                }
                _gmStemplingType = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempKode
        /// </summary>
        public int GmStempKode {
            get { return _gmStempKode; }
            set {
                if (_gmStempKode != value) {
                    _isChanged = true;
                }
                _gmStempKode = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempFravaerskode
        /// </summary>
        public int GmStempFravaerskode {
            get { return _gmStempFravaerskode; }
            set {
                if (_gmStempFravaerskode != value) {
                    _isChanged = true;
                }
                _gmStempFravaerskode = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempOtKode
        /// </summary>
        public int GmStempOtKode {
            get { return _gmStempOtKode; }
            set {
                if (_gmStempOtKode != value) {
                    _isChanged = true;
                }
                _gmStempOtKode = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempJobbNr
        /// </summary>
        public long GmStempJobbNr {
            get { return _gmStempJobbNr; }
            set {
                if (_gmStempJobbNr != value) {
                    _isChanged = true;
                }
                _gmStempJobbNr = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempPfelt1
        /// </summary>
        public string GmStempPfelt1 {
            get { return _gmStempPfelt1; }
            set {
                if (_gmStempPfelt1 != value) {
                    _isChanged = true;
                }
                _gmStempPfelt1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempPfelt2
        /// </summary>
        public string GmStempPfelt2 {
            get { return _gmStempPfelt2; }
            set {
                if (_gmStempPfelt2 != value) {
                    _isChanged = true;
                }
                _gmStempPfelt2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempPfelt3
        /// </summary>
        public string GmStempPfelt3 {
            get { return _gmStempPfelt3; }
            set {
                if (_gmStempPfelt3 != value) {
                    _isChanged = true;
                }
                _gmStempPfelt3 = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempPfelt4
        /// </summary>
        public string GmStempPfelt4 {
            get { return _gmStempPfelt4; }
            set {
                if (_gmStempPfelt4 != value) {
                    _isChanged = true;
                }
                _gmStempPfelt4 = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempPfelt5
        /// </summary>
        public string GmStempPfelt5 {
            get { return _gmStempPfelt5; }
            set {
                if (_gmStempPfelt5 != value) {
                    _isChanged = true;
                }
                _gmStempPfelt5 = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempAntall
        /// </summary>
        public double GmStempAntall {
            get { return _gmStempAntall; }
            set {
                // With doubles, NaN != NaN is always true. Assigning NaN therefore marks the
                // record as changed every time, even when the field already holds NaN.
                if (_gmStempAntall != value) {
                    _isChanged = true;
                }
                _gmStempAntall = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempVrak
        /// </summary>
        public double GmStempVrak {
            get { return _gmStempVrak; }
            set {
                if (_gmStempVrak != value) {
                    _isChanged = true;
                }
                _gmStempVrak = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempSkiftNr
        /// </summary>
        public int GmStempSkiftNr {
            get { return _gmStempSkiftNr; }
            set {
                if (_gmStempSkiftNr != value) {
                    _isChanged = true;
                }
                _gmStempSkiftNr = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempReturDato
        /// </summary>
        public DateTime GmStempReturDato {
            get { return _gmStempReturDato; }
            set {
                if (_gmStempReturDato != value) {
                    _isChanged = true;
                }
                _gmStempReturDato = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmStempReturTid
        /// </summary>
        public DateTime GmStempReturTid {
            get { return _gmStempReturTid; }
            set {
                if (_gmStempReturTid != value) {
                    _isChanged = true;
                }
                _gmStempReturTid = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmVarTillegg
        /// </summary>
        public string GmVarTillegg {
            get { return _gmVarTillegg; }
            set {
                if (_gmVarTillegg != value) {
                    _isChanged = true;
                }
                _gmVarTillegg = value;
            }
        }

        /// <summary>
        /// Gets or sets the GmVarTilleggAntall
        /// </summary>
        public double GmVarTilleggAntall {
            get { return _gmVarTilleggAntall; }
            set {
                if (_gmVarTilleggAntall != value) {
                    _isChanged = true;
                }
                _gmVarTilleggAntall = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyTid
        /// </summary>
        public DateTime NyTid {
            // NyTid is the corrected punch time. It starts at the WinTid minimum, so an unset new
            // time is that constant, not null.
            get { return _nyTid; }
            set {
                if (_nyTid != value) {
                    _isChanged = true;
                }
                _nyTid = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStemplingType
        /// </summary>
        public string NyStemplingType {
            get { return _nyStemplingType; }
            set {
                if (_nyStemplingType != value) {
                    _isChanged = true;
                }
                _nyStemplingType = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempKode
        /// </summary>
        public int NyStempKode {
            get { return _nyStempKode; }
            set {
                if (_nyStempKode != value) {
                    _isChanged = true;
                }
                _nyStempKode = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempFravaerskode
        /// </summary>
        public int NyStempFravaerskode {
            get { return _nyStempFravaerskode; }
            set {
                if (_nyStempFravaerskode != value) {
                    _isChanged = true;
                }
                _nyStempFravaerskode = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempOtKode
        /// </summary>
        public int NyStempOtKode {
            get { return _nyStempOtKode; }
            set {
                if (_nyStempOtKode != value) {
                    _isChanged = true;
                }
                _nyStempOtKode = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempJobbNr
        /// </summary>
        public long NyStempJobbNr {
            get { return _nyStempJobbNr; }
            set {
                if (_nyStempJobbNr != value) {
                    _isChanged = true;
                }
                _nyStempJobbNr = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempPfelt1
        /// </summary>
        public string NyStempPfelt1 {
            get { return _nyStempPfelt1; }
            set {
                if (_nyStempPfelt1 != value) {
                    _isChanged = true;
                }
                _nyStempPfelt1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempPfelt2
        /// </summary>
        public string NyStempPfelt2 {
            get { return _nyStempPfelt2; }
            set {
                if (_nyStempPfelt2 != value) {
                    _isChanged = true;
                }
                _nyStempPfelt2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempPfelt3
        /// </summary>
        public string NyStempPfelt3 {
            get { return _nyStempPfelt3; }
            set {
                if (_nyStempPfelt3 != value) {
                    _isChanged = true;
                }
                _nyStempPfelt3 = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempPfelt4
        /// </summary>
        public string NyStempPfelt4 {
            get { return _nyStempPfelt4; }
            set {
                if (_nyStempPfelt4 != value) {
                    _isChanged = true;
                }
                _nyStempPfelt4 = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempPfelt5
        /// </summary>
        public string NyStempPfelt5 {
            get { return _nyStempPfelt5; }
            set {
                if (_nyStempPfelt5 != value) {
                    _isChanged = true;
                }
                _nyStempPfelt5 = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempAntall
        /// </summary>
        public double NyStempAntall {
            get { return _nyStempAntall; }
            set {
                if (_nyStempAntall != value) {
                    _isChanged = true;
                }
                _nyStempAntall = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempVrak
        /// </summary>
        public double NyStempVrak {
            get { return _nyStempVrak; }
            set {
                if (_nyStempVrak != value) {
                    _isChanged = true;
                }
                _nyStempVrak = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempSkiftNr
        /// </summary>
        public int NyStempSkiftNr {
            get { return _nyStempSkiftNr; }
            set {
                if (_nyStempSkiftNr != value) {
                    _isChanged = true;
                }
                _nyStempSkiftNr = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempReturDato
        /// </summary>
        public DateTime NyStempReturDato {
            get { return _nyStempReturDato; }
            set {
                if (_nyStempReturDato != value) {
                    _isChanged = true;
                }
                _nyStempReturDato = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyStempReturTid
        /// </summary>
        public DateTime NyStempReturTid {
            get { return _nyStempReturTid; }
            set {
                if (_nyStempReturTid != value) {
                    _isChanged = true;
                }
                _nyStempReturTid = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyVarTillegg
        /// </summary>
        public string NyVarTillegg {
            get { return _nyVarTillegg; }
            set {
                if (_nyVarTillegg != value) {
                    _isChanged = true;
                }
                _nyVarTillegg = value;
            }
        }

        /// <summary>
        /// Gets or sets the NyVarTilleggAntall
        /// </summary>
        public double NyVarTilleggAntall {
            get { return _nyVarTilleggAntall; }
            set {
                if (_nyVarTilleggAntall != value) {
                    _isChanged = true;
                }
                _nyVarTilleggAntall = value;
            }
        }

        /// <summary>
        /// Gets or sets the KorreksjonOpprettet
        /// </summary>
        public DateTime KorreksjonOpprettet {
            get { return _korreksjonOpprettet; }
            set {
                if (_korreksjonOpprettet != value) {
                    _isChanged = true;
                }
                _korreksjonOpprettet = value;
            }
        }

        /// <summary>
        /// Gets or sets the Aarsak
        /// </summary>
        public string Aarsak {
            get { return _aarsak; }
            set {
                // The reason text follows the same rule as the other string fields: a change from
                // null to an empty string counts as a change.
                if (_aarsak != value) {
                    _isChanged = true;
                }
                _aarsak = value;
            }
        }

        /// <summary>
        /// Determines if this instance has changed
        /// </summary>
        public bool IsChanged {
            // This returns the flag unchanged. It reports whether any setter saw a differing value
            // since construction or since the last explicit reset.
            get {
                if (_isChanged) {
                    return true;
                }
                return false;
            }
            // The public setter lets callers clear the flag after saving, or force a save. Setting
            // it to false does not restore any of the field values.
            set { _isChanged = value; }
        }

        /// <summary>
        /// Determines if this is a new cargo-instance
        /// </summary>
        public bool IsNew {
            get {
                // A record is new only while the sequence number still holds the -1 marker. A
                // default instance is new; one built with the full constructor is new only if -1
                // was passed in.
                if (_sekvensnummer == -1) {
                    return true;
                }
                return false;
            }
        }

    }
}
