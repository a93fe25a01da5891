/*
 * Holds one wage type entry that links a category number to a wage type code, a factor, five
 * criteria strings, an export result option and an overtime criterion. Setters flag a change only
 * on a real difference, and both flags are writable. Cloning makes a memberwise copy, and equality
 * looks at four of the fields. The audit methods return the property map and the names of six
 * properties listed for exclusion.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;


namespace Calmeria.Cargo.Grunndata {
    [Serializable()]
    public class LonnartCargo : IPersistable, ICloneable, IAuditable, IEquatable<LonnartCargo> {
        /// <summary>
        /// Defaults: category number Int32.MinValue, an empty wage type code, a zero factor, a
        /// single space in each criterion, export option 1 and overtime criterion -1.
        /// </summary>
        private int _kategoriNr = Int32.MinValue;
        private decimal _faktor;
        private string _lonnart = string.Empty;
        private string _kriterie = " ";
        private string _kriterie2 = " ";
        private string _kriterie3 = " ";
        private string _kriterie4 = " ";
        private string _kriterie5 = " ";
        private int _exportResultOption = 1;
        private int _otCriteria = -1;
        private bool _isChanged;
        private bool _isNew;

        /// <summary>
        /// Only this constructor marks the object new. The full constructor sets IsNew to false
        /// explicitly.
        /// </summary>
        public LonnartCargo() { _isNew = true; }

        /// <summary>
        /// Takes the caller's values as already-stored state, so both flags end false.
        /// </summary>
        public LonnartCargo(int kategoriNr, string lonnart, decimal faktor, string kriterie, string kriterie2, string kriterie3, string kriterie4, string kriterie5, int exportResultOption, int otCriteria) {
            _kategoriNr = kategoriNr;
            _lonnart = lonnart;
            _faktor = faktor;
            _kriterie = kriterie;
            _kriterie2 = kriterie2;
            _kriterie3 = kriterie3;
            _kriterie4 = kriterie4;
            _kriterie5 = kriterie5;
            _exportResultOption = exportResultOption;
            _otCriteria = otCriteria;
            _isChanged = false;
            _isNew = false;
        }

        public int KategoriNr {
            get { return _kategoriNr; }
            set {
                if (_kategoriNr != value) {
                    _isChanged = true;
                }
                _kategoriNr = value;
            }
        }

        public string Lonnart {
            get { return _lonnart; }
            set {
                if (_lonnart != value) {
                    _isChanged = true;
                }
                _lonnart = value;
            }
        }

        public decimal Faktor {
            get { return _faktor; }
            set {
                if (_faktor != value) {
                    _isChanged = true;
                }
                _faktor = value;
            }
        }

        public string Kriterie {
            get { return _kriterie; }
            set {
                if (_kriterie != value) {
                    _isChanged = true;
                }
                _kriterie = value;
            }
        }

        public string Kriterie2 {
            get { return _kriterie2; }
            set {
                if (_kriterie2 != value) {
                    _isChanged = true;
                }
                _kriterie2 = value;
            }
        }

        public string Kriterie3 {
            get { return _kriterie3; }
            set {
                if (_kriterie3 != value) {
                    _isChanged = true;
                }
                _kriterie3 = value;
            }
        }

        public string Kriterie4 {
            get { return _kriterie4; }
            set {
                if (_kriterie4 != value) {
                    _isChanged = true;
                }
                _kriterie4 = value;
            }
        }

        public string Kriterie5 {
            get { return _kriterie5; }
            set {
                if (_kriterie5 != value) {
                    _isChanged = true;
                }
                _kriterie5 = value;
            }
        }

        public int ExportResultOption {
            get { return _exportResultOption; }
            set {
                if (_exportResultOption != value) {
                    _isChanged = true;
                }
                _exportResultOption = value;
            }
        }
        
        public int OtCriteria {
            get { return _otCriteria; }
            set {
                if (_otCriteria != value) {
                    _isChanged = true;
                }
                _otCriteria = value;
            }
        }

        public bool IsChanged {
            get { return _isChanged; }
            set { _isChanged = value; }
        }

        public bool IsNew {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// MemberwiseClone copies every field, including _isChanged and _isNew, so the copy starts
        /// with the same flags as the source.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }

        /// <summary>
        /// Compares only Lonnart, KategoriNr, OtCriteria and ExportResultOption, so entries that
        /// differ only in Faktor or the criteria are equal. When other is null, KategoriNr is
        /// compared with a null int?, which yields false, so the whole result is false.
        /// </summary>
        public bool Equals(LonnartCargo other) {
            return (Lonnart == other?.Lonnart && KategoriNr == other?.KategoriNr && OtCriteria == other?.OtCriteria && ExportResultOption == other?.ExportResultOption);
        }
        /// <summary>
        /// GetProperties is an extension method applied to this object, and its result is returned
        /// as is.
        /// </summary>
        public Dictionary<AuditLogDataKey, object> GetAuditData() {
            return this.GetProperties();
        }

        /// <summary>
        /// The five criteria and Faktor are the properties named here. They are also exactly the
        /// ones that Equals ignores.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit() {
            return new[] { "Kriterie", "Kriterie2", "Kriterie3", "Kriterie4", "Kriterie5", "Faktor" };
        }
    }
}
