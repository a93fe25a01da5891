// AkkumulertUtLonnartCargo.cs
// Konvertert fra Delphi schemas/registrering/AkkumulertUtLonnartCargo.pas

using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo {
    /// <summary>
    /// Cargo-klasse for akkumulert utkategori per lønnsart.
    /// </summary>
    [Serializable]
    public class AkkumulertUtLonnartCargo : IPersistable {
        private Int32 _kategoriNr;
        private String _lonnart;
        /// <summary>
        /// Unlike the category cargo, Navn starts as an empty string rather than null.
        /// </summary>
        private String _navn = string.Empty;
        private String _resultatTimer = "00:00";
        private String _resultatDager = "0";
        private String _avtotal;
        private bool _isChanged;
        /// <summary>
        /// Starts true, and neither constructor changes it. An object built from given values
        /// therefore reports IsNew true until a caller writes false.
        /// </summary>
        private bool _isNew = true;

        public AkkumulertUtLonnartCargo() { }

        /// <summary>
        /// Sets only the category, the wage type and the two result strings. Navn keeps its empty
        /// default and Total stays null. Fields are written directly, so IsChanged starts false.
        /// </summary>
        public AkkumulertUtLonnartCargo(Int32 kategoriNr, String lonnart, String resultatTimer, String resultatDager) {
            this._kategoriNr = kategoriNr;
            this._resultatDager = resultatDager;
            this._resultatTimer = resultatTimer;
            this._lonnart = lonnart;
            this._isChanged = false;
        }

        public Int32 KategoriNr {
            get { return _kategoriNr; }
            // Each setter stores the new value and marks the object changed only when it differs.
            // Assigning 5 over 5 leaves IsChanged untouched.
            set { if (value != _kategoriNr) { _kategoriNr = value; _isChanged = true; } }
        }

        public String ResultatDager {
            get { return _resultatDager; }
            set { if (value != _resultatDager) { _resultatDager = value; _isChanged = true; } }
        }

        public String ResultatTimer {
            get { return _resultatTimer; }
            set { if (value != _resultatTimer) { _resultatTimer = value; _isChanged = true; } }
        }

        public String Navn {
            get { return _navn; }
            set { if (value != _navn) { _navn = value; _isChanged = true; } }
        }

        public String Total {
            get { return _avtotal; }
            set { if (value != _avtotal) { _avtotal = value; _isChanged = true; } }
        }

        public String Lonnart {
            get { return _lonnart; }
            set { if (value != _lonnart) { _lonnart = value; _isChanged = true; } }
        }

        /// <summary>
        /// IsChanged and IsNew are only stored here; the class itself never reads either flag.
        /// </summary>
        public bool IsChanged {
            get { return _isChanged ? true : false; }
            set { _isChanged = value; }
        }

        public bool IsNew {
            get { return _isNew ? true : false; }
            set { _isNew = value; }
        }
    }
}
