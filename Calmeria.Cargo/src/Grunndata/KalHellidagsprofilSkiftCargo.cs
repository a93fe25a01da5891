/*
 * Holds one holiday profile shift row that maps a holiday type from one schema number to another,
 * with the same compare-then-flag setters as the other cargos. Unlike them it keeps no new flag:
 * IsNew is derived from FraSkjemaNr, so changing that property can flip the object between new and
 * existing.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;


namespace Calmeria.Cargo.Grunndata {
    [Serializable]
    public class KalHellidagsprofilSkiftCargo : IPersistable {
        /// <summary>
        /// All four numbers start at Int32.MinValue, so an object from the parameterless
        /// constructor reports IsNew false until FraSkjemaNr is set to -1.
        /// </summary>
        private int _hell_profil_skift_nr = Int32.MinValue;
        private int _hell_typer_type = Int32.MinValue;
        private int _fra_skjema_nr = Int32.MinValue;
        private int _til_skjema_nr = Int32.MinValue;
        bool _isChanged = false;


        public KalHellidagsprofilSkiftCargo() {}

        /// <summary>
        /// Sets all four numbers and clears the changed flag. Whether the row counts as new depends
        /// only on the fra_skjema_nr passed in.
        /// </summary>
        public KalHellidagsprofilSkiftCargo(int hell_profil_skift_nr, int hell_typer_type, int fra_skjema_nr, int til_skjema_nr) {
            _hell_profil_skift_nr = hell_profil_skift_nr;
            _hell_typer_type = hell_typer_type;
            _fra_skjema_nr = fra_skjema_nr;
            _til_skjema_nr = til_skjema_nr;
            _isChanged = false;
        }

        public int HellProfilSkiftNr {
            get { return _hell_profil_skift_nr; }
            set {
                // Only a different value marks the row changed. No setter ever clears the flag;
                // only the IsChanged setter can.
                if (_hell_profil_skift_nr != value) {
                    _isChanged = true;
                }
                _hell_profil_skift_nr = value;
            }
        }

        public int HellTyperType {
            get { return _hell_typer_type; }
            set {
                if (_hell_typer_type != value) {
                    _isChanged = true;
                }
                _hell_typer_type = value;
            }
        }

        public int FraSkjemaNr {
            get { return _fra_skjema_nr; }
            set {
                if (_fra_skjema_nr != value) {
                    _isChanged = true;
                }
                _fra_skjema_nr = value;
            }
        }

        public int TilSkjemaNr {
            get { return _til_skjema_nr; }
            set {
                if (_til_skjema_nr != value) {
                    _isChanged = true;
                }
                _til_skjema_nr = value;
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
            set { _isChanged = value; }
        }




        /// <summary>
        /// True only when FraSkjemaNr equals -1. For example, FraSkjemaNr 3 gives false and -1
        /// gives true, with no separate field involved.
        /// </summary>
        public bool IsNew {
            get { return _fra_skjema_nr == -1; }
        }
    }
}
