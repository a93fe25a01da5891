/*
 * Holds a profile number and name together with a RelationCargoList of KalHellidagsprofilCargo
 * entries, with change tracking on all three properties. IsNew is derived: it is true only while
 * the number is -1, the field's starting value.
 */
using System;
using Calmeria.Cargo.Felles;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Resources;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable()]
    public class HellidagsprofilCargo : Calmeria.Cargo.Felles.IPersistable
    {
        //private fields
        private int _hell_profil_nr = -1;
        private string _hell_profil_navn = string.Empty;
        private Calmeria.Cargo.Felles.RelationCargoList<KalHellidagsprofilCargo> _kalHellidags;
        private bool _isChanged;


        public HellidagsprofilCargo()
        {
            // Only this constructor creates the list; after the full constructor,
            // KalHellidagsListe stays null until it is assigned.
            _kalHellidags = new RelationCargoList<KalHellidagsprofilCargo>();
        }

        public HellidagsprofilCargo(int hell_profil_nr, string hell_profil_navn)
        {
            // Passing -1 as hell_profil_nr still yields IsNew true.
            _hell_profil_nr = hell_profil_nr;
            _hell_profil_navn = hell_profil_navn;
            _isChanged = false;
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

        [StringLengthValidator(1, 80, MessageTemplateResourceType=typeof(WinTid), MessageTemplateResourceName="Validation_FieldMustBeBetween")]
        public string HellProfilNavn {
            get { return _hell_profil_navn; }
            set {
                if (_hell_profil_navn != value) {
                    _isChanged = true;
                }
                _hell_profil_navn = value;
            }
        }

        public RelationCargoList<KalHellidagsprofilCargo> KalHellidagsListe {
            get { return _kalHellidags; }
            set {
                // Replacing the list with a different object raises IsChanged. Adding or removing
                // entries within the list does not touch this flag, since IsChanged reads only
                // _isChanged.
                if (_kalHellidags != value) {
                    _isChanged = true;
                }
                _kalHellidags = value;
            }
        }
        #region IPersistable Members

        public bool IsChanged {
            get {
                if (_isChanged) {
                    return true;
                }
                else {
                    return false;
                }
            }
            set {
                _isChanged = value;
            }
        }

        public bool IsNew {
            get {
                if (_hell_profil_nr == -1) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }
        #endregion

    }
}
