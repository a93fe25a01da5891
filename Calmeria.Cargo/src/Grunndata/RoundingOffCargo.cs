/*
 * Holds one rounding setup row: a number and name, four pairs of DateTime values, each a value
 * with a matching Grense value, and nine integer settings. It exposes the number and name as Value
 * and DisplayText for IDisplayItem and tracks edits through IsChanged, which each setter raises
 * only when the new value differs. Whether the row is new is not stored but derived from the
 * number being -1.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable()]
    public class RoundingOffCargo : IPersistable, IDisplayItem
    {
        #region private members

        /// <summary>
        /// The nine integer settings have no initializer and start at 0, unlike the number, which
        /// starts at -1.
        /// </summary>
        private int _med_rest;
        private int _mertid_overtil;
        private int _ot1_overtil;
        private int _ot2_overtil;
        private int _ot3_overtil;
        private int _ot4_overtil;
        private int _mertid_separat;
        private int _avrunding_metode;
        private int _resultat_metode;
        private bool _isChanged;
        /// <summary>
        /// -1 is what IsNew tests for, so a parameterless instance counts as new until it gets a
        /// number.
        /// </summary>
        private int _ber_avr_nr                   = -1;
        private string _ber_avr_navn              = string.Empty;
        /// <summary>
        /// Every DateTime starts at the PublicConstants min-value date rather than
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _ber_avr_stemp           = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _ber_avr_stemp_grense    = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _ber_avr_generell        = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _ber_avr_generell_grense = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _ber_avr_overtid         = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _ber_avr_overtid_grense  = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _ber_avr_tillegg         = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _ber_avr_tillegg_grense  = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();


        #endregion

        #region constructors

    
        /// <summary>
        /// Constructor
        /// </summary>
        public RoundingOffCargo() { }


        /// <summary>
        /// Constructor
        /// </summary>
        public RoundingOffCargo(int ber_avr_nr, string ber_avr_navn, 
                                DateTime ber_avr_stemp, DateTime ber_avr_stemp_grense,
                                DateTime ber_avr_generell, DateTime ber_avr_generell_grense,
                                DateTime ber_avr_overtid, DateTime ber_avr_overtid_grense,
                                DateTime ber_avr_tillegg, DateTime ber_avr_tillegg_grense,
                                int med_rest, int mertid_overtil, int ot1_overtil, int ot2_overtil,
                                int ot3_overtil, int ot4_overtil, int mertid_separat, int avrunding_metode,
                                int resultat_metode) 
        {
            // Every field is taken from the arguments as given, with no normalizing of dates or
            // ranges.
            _ber_avr_nr               = ber_avr_nr;
            _ber_avr_navn             = ber_avr_navn;
            _ber_avr_stemp            = ber_avr_stemp;
            _ber_avr_stemp_grense     = ber_avr_stemp_grense;
            _ber_avr_generell         = ber_avr_generell;
            _ber_avr_generell_grense  = ber_avr_generell_grense;
            _ber_avr_overtid          = ber_avr_overtid;
            _ber_avr_overtid_grense   = ber_avr_overtid_grense;
            _ber_avr_tillegg          = ber_avr_tillegg;
            _ber_avr_tillegg_grense   = ber_avr_tillegg_grense;
            _med_rest                 = med_rest;
            _mertid_overtil           = mertid_overtil;
            _ot1_overtil              = ot1_overtil;
            _ot2_overtil              = ot2_overtil;
            _ot3_overtil              = ot3_overtil;
            _ot4_overtil              = ot4_overtil;
            _mertid_separat           = mertid_separat;
            _avrunding_metode         = avrunding_metode;
            _resultat_metode          = resultat_metode;
            // A row built from stored values starts unedited, and IsNew follows from the number
            // passed, so passing -1 gives a new row.
            _isChanged                = false;
        }


        #endregion


        #region public properties

        public int BerAvrNr
        {
            get { return _ber_avr_nr; }
            set
            {
                // Changing the number also changes identity: setting it to -1 makes IsNew true and
                // changes Value, while any other number makes the row existing.
                if (_ber_avr_nr != value)
                    _isChanged = true;

                _ber_avr_nr = value;
            }
        }

        /// <summary>
        /// Names must be 1 to 80 characters when validated, so the default empty name fails with
        /// the Validation_FieldMustBeBetween message from the resource class named in the
        /// attribute. The setter itself accepts any length; only a validation run applies the
        /// limit.
        /// </summary>
        [StringLengthValidator(1, 80, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween",
                      MessageTemplateResourceType = typeof(Resources.WinTid))]
        public string BerAvrNavn
        {
            get { return _ber_avr_navn; }
            set
            {
                if (_ber_avr_navn != value)
                    _isChanged = true;

                _ber_avr_navn = value;
            }
        }

        public DateTime BerAvrStemp
        {
            get { return _ber_avr_stemp; }
            set
            {
                // DateTime inequality compares ticks, so the same clock time on a different date,
                // or a one-second difference, marks the row changed.
                if (_ber_avr_stemp != value)
                    _isChanged = true;

                _ber_avr_stemp = value;
            }
        }

        public DateTime BerAvrStempGrense
        {
            get { return _ber_avr_stemp_grense; }
            set
            {
                // Each value has its own Grense property with the same change tracking; setting
                // one of the pair never touches the other.
                if (_ber_avr_stemp_grense != value)
                    _isChanged = true;

                _ber_avr_stemp_grense = value;
            }
        }

        public DateTime BerAvrGenerell
        {
            get { return _ber_avr_generell; }
            set
            {
                if (_ber_avr_generell != value)
                    _isChanged = true;

                _ber_avr_generell = value;
            }
        }

        public DateTime BerAvrGenerellGrense
        {
            get { return _ber_avr_generell_grense; }
            set
            {
                if (_ber_avr_generell_grense != value)
                    _isChanged = true;

                _ber_avr_generell_grense = value;
            }
        }

        public DateTime BerAvrOvertid
        {
            get { return _ber_avr_overtid; }
            set
            {
                // Assigning the current value again leaves IsChanged untouched, so writing every
                // field back with unchanged values keeps an unedited row unedited.
                if (_ber_avr_overtid != value)
                    _isChanged = true;

                _ber_avr_overtid = value;
            }
        }

        public DateTime BerAvrOvertidGrense
        {
            get { return _ber_avr_overtid_grense; }
            set
            {
                if (_ber_avr_overtid_grense != value)
                    _isChanged = true;

                _ber_avr_overtid_grense = value;
            }
        }

        public DateTime BerAvrTillegg
        {
            get { return _ber_avr_tillegg; }
            set
            {
                if (_ber_avr_tillegg != value)
                    _isChanged = true;

                _ber_avr_tillegg = value;
            }
        }

        public DateTime BerAvrTilleggGrense
        {
            get { return _ber_avr_tillegg_grense; }
            set
            {
                if (_ber_avr_tillegg_grense != value)
                    _isChanged = true;

                _ber_avr_tillegg_grense = value;
            }
        }

        public int MedRest
        {
            get { return _med_rest; }
            set
            {
                // MedRest and the other integer settings take any int; nothing here checks a
                // range, so meaning and valid values rest with the code that reads them.
                if (_med_rest != value)
                    _isChanged = true;

                _med_rest = value;
            }
        }

        public int MertidOvertil
        {
            get { return _mertid_overtil; }
            set
            {
                if (_mertid_overtil != value)
                    _isChanged = true;

                _mertid_overtil = value;
            }
        }

        public int Ot1Overtil
        {
            get { return _ot1_overtil; }
            set
            {
                if (_ot1_overtil != value)
                    _isChanged = true;

                _ot1_overtil = value;
            }
        }

        public int Ot2Overtil
        {
            get { return _ot2_overtil; }
            set
            {
                if (_ot2_overtil != value)
                    _isChanged = true;

                _ot2_overtil = value;
            }
        }

        public int Ot3Overtil
        {
            get { return _ot3_overtil; }
            set
            {
                if (_ot3_overtil != value)
                    _isChanged = true;

                _ot3_overtil = value;
            }
        }

        public int Ot4Overtil
        {
            get { return _ot4_overtil; }
            set
            {
                // Ot1 to Ot4 settings each track changes separately, but all report through the
                // single shared IsChanged flag.
                if (_ot4_overtil != value)
                    _isChanged = true;

                _ot4_overtil = value;
            }
        }

        public int MertidSeparat
        {
            get { return _mertid_separat; }
            set
            {
                if (_mertid_separat != value)
                    _isChanged = true;

                _mertid_separat = value;
            }
        }

        public int AvrundingMetode
        {
            get { return _avrunding_metode; }
            set
            {
                if (_avrunding_metode != value)
                    _isChanged = true;

                _avrunding_metode = value;
            }
        }

        public int ResultatMetode
        {
            get { return _resultat_metode; }
            set
            {
                if (_resultat_metode != value)
                    _isChanged = true;

                _resultat_metode = value;
            }
        }



        /// <summary>
        /// Set the value of _IsChanged
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                    return true;
                return false;
            }

            // Setting IsChanged to false clears edits recorded by every setter at once, since they
            // all share one flag; setting it true marks the row edited without changing a value.
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            // Computed on each read, so it follows BerAvrNr rather than how the object was
            // created.
            get { return (_ber_avr_nr == -1); }
        }

        public int Value
        {
            // Value and DisplayText are read-only views of BerAvrNr and BerAvrNavn; changing those
            // properties updates what the display item shows.
            get { return _ber_avr_nr; }
        }

        public string DisplayText
        {
            get { return _ber_avr_navn; }
        }
        

        #endregion
    }
}
