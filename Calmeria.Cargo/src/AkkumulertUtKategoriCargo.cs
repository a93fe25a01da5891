// AkkumulertUtKategoriCargo.cs
// Konvertert fra Delphi schemas/registrering/AkkumulertUtKategoriCargo.pas

using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo {
    /// <summary>
    /// Cargo-klasse for akkumulert utkategori.
    /// </summary>
    [Serializable]
    public class AkkumulertUtKategoriCargo {
        private Int32 _kategoriNr;
        private String _navn;
        /// <summary>
        /// Starts as "00:00" and "0", so an object from the parameterless constructor has
        /// zero-valued result strings rather than null. The full constructor overwrites both with
        /// whatever it is given, including null.
        /// </summary>
        private String _resultatTimer = "00:00";
        private String _resultatDager = "0";
        private String _avtotal;
        /// <summary>
        /// Defaults to the value returned by PublicConstants.DATETIME_MINVALUE_FOR_WINTID, the same
        /// unset date the other cargo classes here use.
        /// </summary>
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// Dirty flag. Each setter raises it when the assigned value differs from the stored one.
        /// Only the full constructor or a direct write to IsChanged lowers it.
        /// </summary>
        private bool _isChanged;

        public AkkumulertUtKategoriCargo() { }

        /// <summary>
        /// Writes the backing fields directly instead of going through the setters, so the new
        /// object starts with IsChanged false. Total is not a parameter and stays null.
        /// </summary>
        public AkkumulertUtKategoriCargo(String navn, String resultatTimer, String resultatDager, Int32 kategoriNr, DateTime dato) {
            this._navn = navn;
            this._resultatDager = resultatDager;
            this._resultatTimer = resultatTimer;
            this._dato = dato;
            this._kategoriNr = kategoriNr;
            this._isChanged = false;
        }

        public String ResultatDager {
            get { return _resultatDager; }
            // For strings, != compares by value, so assigning an equal string (e.g. "0" over "0")
            // leaves IsChanged as it was.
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

        public Int32 KategoriNr {
            get { return _kategoriNr; }
            set { if (value != _kategoriNr) { _kategoriNr = value; _isChanged = true; } }
        }

        public DateTime Dato {
            get { return _dato; }
            set { if (value != _dato) { _dato = value; _isChanged = true; } }
        }

        public bool IsChanged {
            get { return _isChanged ? true : false; }
            // The flag is writable so callers can reset or force it. After construction, nothing
            // in the class clears it.
            set { _isChanged = value; }
        }
    }
}
