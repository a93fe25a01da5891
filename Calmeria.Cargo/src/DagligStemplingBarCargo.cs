// DagligStemplingBarCargo.cs
// Konvertert fra Delphi schemas/registrering/DagligStemplingBarCargo.pas

using System;

namespace Calmeria.Cargo {
    /// <summary>
    /// Cargo-klasse for dags-stempler i oversikt på ansatt.
    /// </summary>
    [Serializable]
    public class DagligStemplingBarCargo {
        private String _stemplingtype;
        /// <summary>
        /// Stays -1 until a caller assigns a sequence number; neither constructor sets it.
        /// </summary>
        private long _sekvensnummer = -1;
        private DateTime _start;
        private DateTime _slutt;
        private String _tag;
        private String _stempkode;
        private bool _isChanged;
        private bool _laas;
        private Int32 _style;
        /// <summary>
        /// System.Drawing.Color is a struct, so the parameterless constructor leaves this as
        /// Color.Empty.
        /// </summary>
        private System.Drawing.Color _barFarge;

        public DagligStemplingBarCargo() { }

        /// <summary>
        /// Stores the bar's fields directly, so IsChanged starts false. The parameterless
        /// constructor skips the last three assignments, leaving OriginalRegistrationType null,
        /// WorkSchemaId null and BarType at the enum's default value.
        /// </summary>
        public DagligStemplingBarCargo(String stemplingType, DateTime start, DateTime slutt, String stempkode, bool laas, Int32 style,
                                       System.Drawing.Color barFarge, String tag, string originalRegType = null, int? workSchemaId = null) {
            this._stemplingtype = stemplingType;
            this._start = start;
            this._slutt = slutt;
            this._stempkode = stempkode;
            this._laas = laas;
            this._style = style;
            this._barFarge = barFarge;
            this._tag = tag;
            this._isChanged = false;
            // Falls back to the registration type when no original type is given. Passing null or
            // "" both keep stemplingType.
            OriginalRegistrationType = string.IsNullOrEmpty(originalRegType) ? stemplingType : originalRegType;
            WorkSchemaId = workSchemaId;
            BarType = OverviewBarTypeEnum.Standard;
        }

        public bool Extended { get; set; }

        public String StemplingsType {
            get { return _stemplingtype; }
            set { _stemplingtype = value; }
        }

        public long Sekvensnummer {
            get { return _sekvensnummer; }
            set { _sekvensnummer = value; }
        }

        public DateTime Start {
            get { return _start; }
            // Start is the only property here that marks the object changed, and only when the new
            // time differs. Changing Slutt, Laas or any other property leaves IsChanged as it was.
            set { if (_start != value) { _isChanged = true; _start = value; } }
        }

        public DateTime Slutt {
            get { return _slutt; }
            set { _slutt = value; }
        }

        public String Tag {
            get { return _tag; }
            set { _tag = value; }
        }

        public String StempletKode {
            get { return _stempkode; }
            set { _stempkode = value; }
        }

        public bool Laas {
            get { return _laas; }
            set { _laas = value; }
        }

        public Int32 Style {
            get { return _style; }
            set { _style = value; }
        }

        public System.Drawing.Color BarFarge {
            get { return _barFarge; }
            set { _barFarge = value; }
        }

        public bool IsChanged {
            get { return _isChanged ? true : false; }
            set { _isChanged = value; }
        }

        public bool Assigned { get; set; } // brukes av SchemaOld

        public String ShiftId { get; set; }

        public OverviewBarTypeEnum BarType { get; set; }

        public String Tooltip { get; set; }

        public string OriginalRegistrationType { get; set; }

        /// <summary>
        /// Null unless a work schema id was passed to the constructor or assigned later.
        /// </summary>
        public int? WorkSchemaId { get; set; }

        public bool UserHasNoAccess { get; set; }
    }
}
