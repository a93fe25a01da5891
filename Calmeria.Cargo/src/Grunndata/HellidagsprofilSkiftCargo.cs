/*
 * Keeps a number and name with a RelationCargoList of KalHellidagsprofilSkiftCargo entries,
 * tracking edits to each of the three properties through one flag. A setter raises the flag only
 * when its new value differs. IsNew is computed from the number and is true only while it equals
 * -1.
 */
using System;
using Calmeria.Cargo.Felles;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Resources;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable()]
    public class HellidagsprofilSkiftCargo : Calmeria.Cargo.Felles.IPersistable
    {
        //private fields
        private int _hell_profil_skift_nr = -1;
        private string _hell_profil_skift_navn = string.Empty;
        private Calmeria.Cargo.Felles.RelationCargoList<KalHellidagsprofilSkiftCargo> _kalHellidagsSkift;
        private bool _isChanged;


        public HellidagsprofilSkiftCargo()
        {
            // Creates an empty list so a default-built instance can take entries at once. The full
            // constructor does not create one and leaves the list null.
            _kalHellidagsSkift = new RelationCargoList<KalHellidagsprofilSkiftCargo>();
        }

        public HellidagsprofilSkiftCargo(int hell_profil_skift_nr, string hell_profil_skift_navn)
        {
            _hell_profil_skift_nr = hell_profil_skift_nr;
            _hell_profil_skift_navn = hell_profil_skift_navn;
            _isChanged = false;
        }

        public int HellProfilSkiftNr
        {
            get { return _hell_profil_skift_nr; }
            set
            {
                if (_hell_profil_skift_nr != value)
                {
                    _isChanged = true;
                }
                _hell_profil_skift_nr = value;
            }
        }

        /// <summary>
        /// Requires 1 to 80 characters, so the empty starting name fails validation until a name is
        /// set.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string HellProfilSkiftNavn
        {
            get { return _hell_profil_skift_navn; }
            set
            {
                if (_hell_profil_skift_navn != value)
                {
                    _isChanged = true;
                }
                _hell_profil_skift_navn = value;
            }
        }

        public RelationCargoList<KalHellidagsprofilSkiftCargo> KalHellidagsListeSkift
        {
            get { return _kalHellidagsSkift; }
            set
            {
                // Only swapping in another list object marks the profile changed; edits inside the
                // list are not seen by IsChanged here.
                if (_kalHellidagsSkift != value)
                {
                    _isChanged = true;
                }
                _kalHellidagsSkift = value;
            }
        }
        #region IPersistable Members

        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                _isChanged = value;
            }
        }

        public bool IsNew
        {
            get
            {
                if (_hell_profil_skift_nr == -1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

    }
}
