/*
 * Holds one holiday profile calendar row: a time, a profile number, a holiday type, two schema
 * numbers and a swap check value. Every setter compares the incoming value with the stored one and
 * raises the changed flag only on a real difference, so writing the same value leaves IsChanged
 * untouched. The flag can also be set or cleared directly. IsNew is fixed at construction: true
 * for the parameterless constructor, false for the full one.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;


namespace Calmeria.Cargo.Grunndata {
    [Serializable]
    public class KalHellidagsprofilCargo : IPersistable {
        /// <summary>
        /// The int fields start at Int32.MinValue and the time at the value returned by
        /// PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), until a setter or the full constructor
        /// assigns them.
        /// </summary>
        private DateTime _kal_hell_tid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _hell_profil_nr = Int32.MinValue;
        private int _hell_typer_type = Int32.MinValue;
        private int _skjema_nr = Int32.MinValue;
        private int _skjema_nr_prod = Int32.MinValue;
        private int _sjekk_bytte = Int32.MinValue;
        /// <summary>
        /// IsNew has no setter, so only the parameterless constructor makes this true.
        /// </summary>
        bool _isNew;
        bool _isChanged = false;


        public KalHellidagsprofilCargo() {
            _isNew = true;
        }

        /// <summary>
        /// Leaves _isNew at its default false and the changed flag false, so a row built from
        /// stored values reports neither new nor changed.
        /// </summary>
        public KalHellidagsprofilCargo(DateTime kal_hell_tid, int hell_profil_nr, int hell_typer_type, int skjema_nr, int skjema_nr_prod, int sjekk_bytte) {
            _kal_hell_tid = kal_hell_tid;
            _hell_profil_nr = hell_profil_nr;
            _hell_typer_type = hell_typer_type;
            _skjema_nr = skjema_nr;
            _skjema_nr_prod = skjema_nr_prod;
            _sjekk_bytte = sjekk_bytte;
            _isChanged = false;
        }

        public DateTime KalHellTid {
            get { return _kal_hell_tid; }
            set {
                // Example: setting KalHellTid to the time it already holds leaves _isChanged as it
                // was. Any other time sets it true, and it stays true even if the old value is
                // written back later.
                if (_kal_hell_tid != value) {
                    _isChanged = true;
                }
                _kal_hell_tid = value;
            }
        }

        public int HellProfilNr {
            get { return _hell_profil_nr; }
            set {
                if (_hell_profil_nr != value) {
                    _isChanged = true;
                }
                _hell_profil_nr = value;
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

        public int SkjemaNr {
            get { return _skjema_nr; }
            set {
                if (_skjema_nr != value) {
                    _isChanged = true;
                }
                _skjema_nr = value;
            }
        }

        public int SkjemaNrProd {
            get { return _skjema_nr_prod; }
            set {
                if (_skjema_nr_prod != value) {
                    _isChanged = true;
                }
                _skjema_nr_prod = value;
            }
        }

        public int SjekkBytte {
            get { return _sjekk_bytte; }
            set {
                if (_sjekk_bytte != value) {
                    _isChanged = true;
                }
                _sjekk_bytte = value;
            }
        }



        /// <summary>
        /// The getter just returns _isChanged. The setter lets callers clear the flag, or force it,
        /// without touching any field.
        /// </summary>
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




        public bool IsNew {
            get { return _isNew; }
        }
    }
}
