/*
 * Holds one overtime-code record as a serializable object with one property per stored value,
 * tracks whether it was edited, and declares per-property validation rules. The parameterless
 * constructor starts a new, unsaved code from the field defaults. The long constructor loads an
 * existing row and clears both flags. Every field-backed setter compares the incoming value with
 * the stored one and, on a difference, sets the shared _isChanged flag, which stays set until a
 * caller writes IsChanged. The validation attributes only declare rules: nothing here runs them,
 * so a caller must validate through Enterprise Library before relying on them.
 */
namespace Calmeria.Cargo.Grunndata
{
    using System;

    using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

    using Calmeria.Cargo.Felles;
    using Calmeria.Resources;
    using SupportLibrary.SupportLib;

    /// <summary>
    /// Cargo wrapper for the Overtidskode table.
    /// </summary>
    [Serializable()]
    public class OvertidsKodeCargo : IPersistable
    {
        /// <summary>
        /// int.MinValue (-2147483648) and -2 serve as unset markers for several fields; several
        /// fields that start at int.MinValue carry a validator with a lower bound of 0 or 1, so a
        /// blank code fails validation until they are filled.
        /// </summary>
        private int _overtidskode_nr = -2147483648;
        /// <summary>
        /// Starting empty means the 1-to-80 length rule on OvertidskodeNavn rejects a new code
        /// until a name is given.
        /// </summary>
        private string _overtidskode_navn = string.Empty;
        /// <summary>
        /// An empty help text is already valid, because the HelpText rule allows a length of 0.
        /// </summary>
        private string _ot_help_text = string.Empty;
        /// <summary>
        /// OtRegnMin and OtRegnMaks carry no validator, so this -2 marker is never rejected by
        /// attribute validation and no rule ties the minimum to the maximum.
        /// </summary>
        private int _ot_regn_min = -2;
        private int _ot_regn_maks = -2;
        private int _ot_over_til_kat = -2147483648;
        /// <summary>
        /// Int fields without an initializer start at the C# default of 0.
        /// </summary>
        private int _ot_multiplisere;
        private int _ot_nullstill;
        private int _ot_2_timer = -2147483648;
        private int _ot_vakt = -2147483648;
        private int _ot_kode_9;
        /// <summary>
        /// Field initializers run for both constructors, so this call happens on every
        /// construction; the loading constructor then overwrites the value with the row's own.
        /// </summary>
        private DateTime _ot_2_antall_timer = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _ot_min_grense;
        private int _ot_deltid;
        private int _ot_till_kat = -2147483648;
        /// <summary>
        /// This field has no initializer, so it starts at 0, and the FastKategori range of 0 upward
        /// already accepts it on a new code.
        /// </summary>
        private int _fast_kategori;
        private int _sone_kat;
        private int _kat_i_norm = -2147483648;
        /// <summary>
        /// The update flags start at 1, inside their 1-to-2 validated range, so a blank code passes
        /// those checks without edits.
        /// </summary>
        private int _oppdat_sum_ot = 1;
        private int _oppdat_sum_tid = 1;
        private int _oppdat_monst = 1;
        /// <summary>
        /// These start at 0, below their validated minimum of 1, so they must be set before a blank
        /// code passes.
        /// </summary>
        private int _oppdat_ksted;
        private int _oppdat_prod;
        private int _tilstedetid = -2147483648;
        /// <summary>
        /// Starts at int.MinValue, below FastKatTilstede's minimum of 1, so a new code fails that
        /// check until a category is set.
        /// </summary>
        private int _fast_kat_tilstede = -2147483648;
        /// <summary>
        /// Starts at 0; SoneKatTilstede has no validator, so 0 is never rejected.
        /// </summary>
        private int _sone_kat_tilstede;
        private int _stemp_krav = -2147483648;
        private int _min_krav_kategori = -2147483648;
        /// <summary>
        /// Like the other update flags, the two "reell" flags start at 1, inside their 1-to-2
        /// range.
        /// </summary>
        private int _oppdat_sum_ot_reell = 1;
        private int _oppdat_sum_tid_reell = 1;
        private int _type_kode = -2147483648;
        /// <summary>
        /// MinKrav has no date-range validator, unlike Ot2AntallTimer, so this default is never
        /// checked by attributes.
        /// </summary>
        private DateTime _min_krav = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _bruk_fleks_sone = -2147483648;
        private int _oppdat_tillegg;
        private int _overskytende = -2147483648;
        /// <summary>
        /// Starting at 0 makes ReasonTextIsMandatory read false on a new code.
        /// </summary>
        private int _reason_text_mandatory;
        /// <summary>
        /// Shared by every field-backed setter; only writing IsChanged ever clears it.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// Not readonly: unlike the other cargos, IsNew has a public setter here.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Used for a code not yet stored: the values come only from the field initializers above,
        /// and IsChanged starts false.
        /// </summary>
        public OvertidsKodeCargo()
        {
            _isNew = true;
        }

        /// <summary>
        /// Loads an existing row; the object reports neither new nor changed until a setter is
        /// called.
        /// </summary>
        public OvertidsKodeCargo(int overtidskodeNr, string overtidskodeNavn, string helpText, int otRegnMin,
                                 int otRegnMaks, int otOverTilKat, int otMultiplisere, int otNullstill,
                                 int ot2Timer, int otVakt, int otKode9, DateTime ot2AntallTimer,
                                 int otMinGrense, int otDeltid, int otTillKat, int fastKategori,
                                 int soneKat, int katINorm, int oppdatSumOt, int oppdatSumTid,
                                 int oppdatMonst, int oppdatKsted, int oppdatProd,
                                 int tilstedetid, int fastKatTilstede, int soneKatTilstede,
                                 int stempKrav, int minKravKategori, int oppdatSumOtReell,
                                 int oppdatSumTidReell, int typeKode, DateTime minKrav,
                                 int brukFleksSone, int oppdatTillegg, int overskytende, int reason_text_mandatory, bool exemptFromWeaRestViolation)
        {
            // The constructor writes the fields directly rather than through the setters, so none
            // of these assignments runs the setters' comparisons. Arguments are matched by
            // position, so callers must pass all 37 values in exactly this order.
            _overtidskode_nr = overtidskodeNr;
            _overtidskode_navn = overtidskodeNavn;
            _ot_help_text = helpText;
            _ot_regn_min = otRegnMin;
            _ot_regn_maks = otRegnMaks;
            _ot_over_til_kat = otOverTilKat;
            _ot_multiplisere = otMultiplisere;
            _ot_nullstill = otNullstill;
            _ot_2_timer = ot2Timer;
            _ot_vakt = otVakt;
            _ot_kode_9 = otKode9;
            _ot_2_antall_timer = ot2AntallTimer;
            _ot_min_grense = otMinGrense;
            _ot_deltid = otDeltid;
            _ot_till_kat = otTillKat;
            _fast_kategori = fastKategori;
            _sone_kat = soneKat;
            _kat_i_norm = katINorm;
            _oppdat_sum_ot = oppdatSumOt;
            _oppdat_sum_tid = oppdatSumTid;
            _oppdat_monst = oppdatMonst;
            _oppdat_ksted = oppdatKsted;
            _oppdat_prod = oppdatProd;
            _tilstedetid = tilstedetid;
            _fast_kat_tilstede = fastKatTilstede;
            _sone_kat_tilstede = soneKatTilstede;
            _stemp_krav = stempKrav;
            _min_krav_kategori = minKravKategori;
            _oppdat_sum_ot_reell = oppdatSumOtReell;
            _oppdat_sum_tid_reell = oppdatSumTidReell;
            _type_kode = typeKode;
            _min_krav = minKrav;
            _bruk_fleks_sone = brukFleksSone;
            _oppdat_tillegg = oppdatTillegg;
            _overskytende = overskytende;
            _reason_text_mandatory = reason_text_mandatory;
            // ExemptFromWeaRestViolation is an auto-property, so changing it never sets IsChanged.
            ExemptFromWeaRestViolation = exemptFromWeaRestViolation;
            // Clearing both flags after all assignments leaves a loaded row reporting neither new
            // nor changed.
            _isChanged = false;
            _isNew = false;
        }

        /// <summary>
        /// Om denne settes til true, er det tillatt å bryte ArbeidsMiljölovens regler.
        /// Brukes først og fremst til riggdager.
        /// </summary>
        public bool ExemptFromWeaRestViolation { get; set; }

        /// <summary>
        /// Codes from -10 through 999 are accepted; the int.MinValue default is outside this range.
        /// </summary>
        [RangeValidator(-10, RangeBoundaryType.Inclusive, 999, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public int OvertidskodeNr
        {
            // Every field-backed property below follows this same pattern, so the notes on this
            // one apply to all of them.
            get { return (_overtidskode_nr); }
            set
            {
                // The flag is set only on a real difference. For example, with a stored 5,
                // assigning 5 leaves IsChanged as it was and assigning 6 sets it. Assigning 5
                // again afterwards does not clear it, because the flag never remembers the loaded
                // value.
                if (_overtidskode_nr != value)
                {
                    _isChanged = true;
                }

                // The assignment runs even when the value is equal, which has no effect beyond
                // keeping the same value.
                _overtidskode_nr = value;
            }
        }

        /// <summary>
        /// Unlike HelpText, the name must have at least 1 character and at most 80.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public string OvertidskodeNavn
        {
            get { return (_overtidskode_navn); }
            set
            {
                // String != compares text, so assigning an equal string held in another instance
                // does not mark the code changed. Null and empty count as different, so switching
                // between them does.
                if (_overtidskode_navn != value)
                {
                    _isChanged = true;
                }

                _overtidskode_navn = value;
            }
        }

        /// <summary>
        /// Help text may be empty but not longer than 500 characters.
        /// </summary>
        [StringLengthValidator(0, 500, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public string HelpText
        {
            get { return (_ot_help_text); }
            set
            {
                if (_ot_help_text != value)
                {
                    _isChanged = true;
                }

                _ot_help_text = value;
            }
        }

        /// <summary>
        /// Setter follows the same compare-then-assign pattern as OvertidskodeNr.
        /// </summary>
        public int OtRegnMin
        {
            get { return (_ot_regn_min); }
            set
            {
                if (_ot_regn_min != value)
                {
                    _isChanged = true;
                }

                _ot_regn_min = value;
            }
        }

        public int OtRegnMaks
        {
            get { return (_ot_regn_maks); }
            set
            {
                if (_ot_regn_maks != value)
                {
                    _isChanged = true;
                }

                _ot_regn_maks = value;
            }
        }

        /// <summary>
        /// Starts at int.MinValue and has no validator, so an unset value passes attribute
        /// validation.
        /// </summary>
        public int OtOverTilKat
        {
            get { return (_ot_over_til_kat); }
            set
            {
                if (_ot_over_til_kat != value)
                {
                    _isChanged = true;
                }

                _ot_over_til_kat = value;
            }
        }

        public int OtMultiplisere
        {
            get { return (_ot_multiplisere); }
            set
            {
                if (_ot_multiplisere != value)
                {
                    _isChanged = true;
                }

                _ot_multiplisere = value;
            }
        }

        public int OtNullstill
        {
            get { return (_ot_nullstill); }
            set
            {
                if (_ot_nullstill != value)
                {
                    _isChanged = true;
                }

                _ot_nullstill = value;
            }
        }

        /// <summary>
        /// Ot2Timer starts at int.MinValue and has no validator.
        /// </summary>
        public int Ot2Timer
        {
            get { return (_ot_2_timer); }
            set
            {
                if (_ot_2_timer != value)
                {
                    _isChanged = true;
                }

                _ot_2_timer = value;
            }
        }

        /// <summary>
        /// OtVakt starts at int.MinValue and has no validator.
        /// </summary>
        public int OtVakt
        {
            get { return (_ot_vakt); }
            set
            {
                if (_ot_vakt != value)
                {
                    _isChanged = true;
                }

                _ot_vakt = value;
            }
        }

        public int OtKode9
        {
            get { return (_ot_kode_9); }
            set
            {
                if (_ot_kode_9 != value)
                {
                    _isChanged = true;
                }

                _ot_kode_9 = value;
            }
        }

        /// <summary>
        /// Though a DateTime, it is checked against a date window; the WinTid minimum default must
        /// fall inside it for an unedited code to pass.
        /// </summary>
        [DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public DateTime Ot2AntallTimer
        {
            get { return (_ot_2_antall_timer); }
            set
            {
                // DateTime != compares ticks only, so two values at the same instant but with
                // different Kind do not mark the code changed.
                if (_ot_2_antall_timer != value)
                {
                    _isChanged = true;
                }

                _ot_2_antall_timer = value;
            }
        }

        public int OtMinGrense
        {
            get { return (_ot_min_grense); }
            set
            {
                if (_ot_min_grense != value)
                {
                    _isChanged = true;
                }

                _ot_min_grense = value;
            }
        }

        public int OtDeltid
        {
            get { return (_ot_deltid); }
            set
            {
                if (_ot_deltid != value)
                {
                    _isChanged = true;
                }

                _ot_deltid = value;
            }
        }

        /// <summary>
        /// OtTillKat starts at int.MinValue and has no validator.
        /// </summary>
        public int OtTillKat
        {
            get { return (_ot_till_kat); }
            set
            {
                if (_ot_till_kat != value)
                {
                    _isChanged = true;
                }

                _ot_till_kat = value;
            }
        }

        /// <summary>
        /// Any non-negative category is accepted; the int.MinValue default is not.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, 2147483647, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int FastKategori
        {
            get { return (_fast_kategori); }
            set
            {
                if (_fast_kategori != value)
                {
                    _isChanged = true;
                }

                _fast_kategori = value;
            }
        }

        /// <summary>
        /// SoneKat starts at 0 and has no validator.
        /// </summary>
        public int SoneKat
        {
            get { return (_sone_kat); }
            set
            {
                if (_sone_kat != value)
                {
                    _isChanged = true;
                }

                _sone_kat = value;
            }
        }

        /// <summary>
        /// Same rule as FastKategori: the int.MinValue default fails until a category is chosen.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, 2147483647, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int KatINorm
        {
            get { return (_kat_i_norm); }
            set
            {
                if (_kat_i_norm != value)
                {
                    _isChanged = true;
                }

                _kat_i_norm = value;
            }
        }

        /// <summary>
        /// Allows only 1 or 2; the default of 1 passes without edits.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 2, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int OppdatSumOt
        {
            get { return (_oppdat_sum_ot); }
            set
            {
                if (_oppdat_sum_ot != value)
                {
                    _isChanged = true;
                }

                _oppdat_sum_ot = value;
            }
        }

        /// <summary>
        /// Same 1-to-2 rule and passing default as OppdatSumOt.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 2, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int OppdatSumTid
        {
            get { return (_oppdat_sum_tid); }
            set
            {
                if (_oppdat_sum_tid != value)
                {
                    _isChanged = true;
                }

                _oppdat_sum_tid = value;
            }
        }

        /// <summary>
        /// OppdatMonst also starts at 1 but carries no validator, so any integer is accepted.
        /// </summary>
        public int OppdatMonst
        {
            get { return (_oppdat_monst); }
            set
            {
                if (_oppdat_monst != value)
                {
                    _isChanged = true;
                }

                _oppdat_monst = value;
            }
        }

        /// <summary>
        /// Three choices, 1 to 3; the 0 default fails validation.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 3, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int OppdatKsted
        {
            get { return (_oppdat_ksted); }
            set
            {
                if (_oppdat_ksted != value)
                {
                    _isChanged = true;
                }

                _oppdat_ksted = value;
            }
        }

        /// <summary>
        /// Same 1-to-3 rule as OppdatKsted; its 0 default fails the same way.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 3, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int OppdatProd
        {
            get { return (_oppdat_prod); }
            set
            {
                if (_oppdat_prod != value)
                {
                    _isChanged = true;
                }

                _oppdat_prod = value;
            }
        }

        /// <summary>
        /// Tilstedetid starts at int.MinValue and has no validator.
        /// </summary>
        public int Tilstedetid
        {
            get { return (_tilstedetid); }
            set
            {
                if (_tilstedetid != value)
                {
                    _isChanged = true;
                }

                _tilstedetid = value;
            }
        }

        /// <summary>
        /// Minimum is 1 here, so 0 is not a valid category for this field.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 2147483647, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int FastKatTilstede
        {
            get { return (_fast_kat_tilstede); }
            set
            {
                if (_fast_kat_tilstede != value)
                {
                    _isChanged = true;
                }

                _fast_kat_tilstede = value;
            }
        }

        public int SoneKatTilstede
        {
            get { return (_sone_kat_tilstede); }
            set
            {
                if (_sone_kat_tilstede != value)
                {
                    _isChanged = true;
                }

                _sone_kat_tilstede = value;
            }
        }

        /// <summary>
        /// StempKrav starts at int.MinValue and has no validator.
        /// </summary>
        public int StempKrav
        {
            get { return (_stemp_krav); }
            set
            {
                if (_stemp_krav != value)
                {
                    _isChanged = true;
                }

                _stemp_krav = value;
            }
        }

        /// <summary>
        /// MinKravKategori starts at int.MinValue and, unlike FastKatTilstede, has no range check.
        /// </summary>
        public int MinKravKategori
        {
            get { return (_min_krav_kategori); }
            set
            {
                if (_min_krav_kategori != value)
                {
                    _isChanged = true;
                }

                _min_krav_kategori = value;
            }
        }

        /// <summary>
        /// Only 1 or 2 are accepted; the default of 1 passes.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 2, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int OppdatSumOtReell
        {
            get { return (_oppdat_sum_ot_reell); }
            set
            {
                if (_oppdat_sum_ot_reell != value)
                {
                    _isChanged = true;
                }

                _oppdat_sum_ot_reell = value;
            }
        }

        /// <summary>
        /// Same 1-to-2 rule as OppdatSumOtReell.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 2, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int OppdatSumTidReell
        {
            get { return (_oppdat_sum_tid_reell); }
            set
            {
                if (_oppdat_sum_tid_reell != value)
                {
                    _isChanged = true;
                }

                _oppdat_sum_tid_reell = value;
            }
        }

        /// <summary>
        /// TypeKode starts at int.MinValue and has no validator.
        /// </summary>
        public int TypeKode
        {
            get { return (_type_kode); }
            set
            {
                if (_type_kode != value)
                {
                    _isChanged = true;
                }

                _type_kode = value;
            }
        }

        /// <summary>
        /// Change detection here works as for Ot2AntallTimer, comparing DateTime values by ticks.
        /// </summary>
        public DateTime MinKrav
        {
            get { return (_min_krav); }
            set
            {
                if (_min_krav != value)
                {
                    _isChanged = true;
                }

                _min_krav = value;
            }
        }

        /// <summary>
        /// BrukFleksSone starts at int.MinValue and has no validator.
        /// </summary>
        public int BrukFleksSone
        {
            get { return (_bruk_fleks_sone); }
            set
            {
                if (_bruk_fleks_sone != value)
                {
                    _isChanged = true;
                }

                _bruk_fleks_sone = value;
            }
        }

        /// <summary>
        /// Defaults to 0, which is below the 1-to-2 range and fails until set.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 2, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int OppdatTillegg
        {
            get { return (_oppdat_tillegg); }
            set
            {
                if (_oppdat_tillegg != value)
                {
                    _isChanged = true;
                }

                _oppdat_tillegg = value;
            }
        }

        /// <summary>
        /// Only 0 or 1 are accepted; the int.MinValue default fails.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, 1, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int Overskytende
        {
            get { return (_overskytende); }
            set
            {
                if (_overskytende != value)
                {
                    _isChanged = true;
                }

                _overskytende = value;
            }
        }

        /// <summary>
        /// Derived from ReasonTextMandatory; only the value 1 counts as mandatory, any other number
        /// reads as false.
        /// </summary>
        public bool ReasonTextIsMandatory { get => ReasonTextMandatory == 1; }

        /// <summary>
        /// Feeds ReasonTextIsMandatory. For example, 1 reads as mandatory, while 0 or 2 read as not
        /// mandatory. Any change marks the code changed.
        /// </summary>
        public int ReasonTextMandatory
        {
            get { return (_reason_text_mandatory); }
            set
            {
                if (_reason_text_mandatory != value)
                {
                    _isChanged = true;
                }

                _reason_text_mandatory = value;
            }
        }

        /// <summary>
        /// Reports the shared flag that the setters raise.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // Returns exactly the stored flag value.
                if (_isChanged == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // A direct write, so a caller can clear the flag after saving or force it true without
            // touching any value.
            set { _isChanged = value; }
        }

        /// <summary>
        /// The setter lets the saving code mark a code stored after insert, or force it new again.
        /// </summary>
        public bool IsNew
        {
            // Set to true only by the parameterless constructor and to false by the loading
            // constructor; after that, only this setter changes it.
            get { return (_isNew); }
            set { _isNew = value; }
        }
    }
}
