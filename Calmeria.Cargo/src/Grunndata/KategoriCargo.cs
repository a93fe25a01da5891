/*
 * Holds one category: a number, a type, a day count, long and short names, a calculation rule
 * string, and three switches for showing, calculating and automatic approval. Setters raise
 * IsChanged only when the new value differs, and both IsChanged and IsNew are writable so callers
 * can reset them. The name carries an Enterprise Library length validator, and IsDeleteable
 * depends on the category number alone.
 */
using System;
using Calmeria.Cargo.Felles;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

namespace Calmeria.Cargo.Grunndata {
    [Serializable()]
    public class KategoriCargo {
        /// <summary>
        /// The three numbers start at Int32.MinValue until set. The strings start null and the
        /// switches false.
        /// </summary>
        private int _kategoriNr = Int32.MinValue;
        private int _kategoriType = Int32.MinValue;
        private int _kategoriDager = Int32.MinValue;
        private string _kategoriNavn;
        private string _kategoriKortNavn;
        private string _kategoriBerRegel;
        private bool _kategoriVis;
        private bool _kategoriBeregn;
        private bool _kategoriAutGodkjen;
        private bool _isChanged;
        private bool _isNew;

        /// <summary>
        /// Only this constructor marks the object as new. The full constructor leaves _isNew false.
        /// </summary>
        public KategoriCargo() { _isNew = true; }

        /// <summary>
        /// The parameter order differs from the order of the assignments below, so any added
        /// argument has to be matched to its field by name, not by position.
        /// </summary>
        public KategoriCargo(int kategoriNr, string kategoriNavn, int kategoriType, bool kategoriVis, int kategoriDager, bool kategoriBeregn, string kategoriKortNavn, bool kategoriAutGodkjen, string kategoriBerRegel) {
            _kategoriNr = kategoriNr;
            _kategoriAutGodkjen = kategoriAutGodkjen;
            _kategoriBeregn = kategoriBeregn;
            _kategoriBerRegel = kategoriBerRegel;
            _kategoriDager = kategoriDager;
            _kategoriKortNavn = kategoriKortNavn;
            _kategoriNavn = kategoriNavn;
            _kategoriType = kategoriType;
            _kategoriVis = kategoriVis;
            _isChanged = false;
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

        public int KategoriType {
            get { return _kategoriType; }
            set {
                if (_kategoriType != value) {
                    _isChanged = true;
                }
                _kategoriType = value;
            }
        }

        public int KategoriDager {
            get { return _kategoriDager; }
            set {
                if (_kategoriDager != value) {
                    _isChanged = true;
                }
                _kategoriDager = value;
            }
        }

        /// <summary>
        /// Checked only when an Enterprise Library validator is run over the object. A name shorter
        /// than 1 or longer than 80 characters fails, with the message taken from the
        /// Validation_FieldMustBeBetween resource in WinTid.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceType = typeof(Resources.WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string KategoriNavn {
            get { return _kategoriNavn; }
            set {
                // String != compares the text ordinally, so a change of case alone, such as
                // "Ferie" to "ferie", marks the category changed.
                if (_kategoriNavn != value) {
                    _isChanged = true;
                }
                _kategoriNavn = value;
            }
        }
        public string KategoriKortNavn {
            get { return _kategoriKortNavn; }
            set {
                if (_kategoriKortNavn != value) {
                    _isChanged = true;
                }
                _kategoriKortNavn = value;
            }
        }

        public string KategoriBerRegel {
            get { return _kategoriBerRegel; }
            set {
                if (_kategoriBerRegel != value) {
                    _isChanged = true;
                }
                _kategoriBerRegel = value;
            }
        }

        public bool KategoriVis {
            get { return _kategoriVis; }
            set {
                if (_kategoriVis != value) {
                    _isChanged = true;
                }
                _kategoriVis = value;
            }
        }
        public bool KategoriBeregn {
            get { return _kategoriBeregn; }
            set {
                if (_kategoriBeregn != value) {
                    _isChanged = true;
                }
                _kategoriBeregn = value;
            }
        }

        public bool KategoriAutGodkjen {
            get { return _kategoriAutGodkjen; }
            set {
                if (_kategoriAutGodkjen != value) {
                    _isChanged = true;
                }
                _kategoriAutGodkjen = value;
            }
        }

        public bool IsChanged {
            get {
                if (_isChanged) {
                    return true;
                } else {
                    return false;
                }
            }
            // Lets callers clear the flag without reverting any field, or force it on.
            set { _isChanged = value; }
        }

        public bool IsNew {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// Example: KategoriNr 99 gives false and 100 gives true. The default Int32.MinValue also
        /// gives false.
        /// </summary>
        public bool IsDeleteable {
            get { return _kategoriNr >= 100; }
        }
    }
}
