/*
 * Holds one absence code definition: its number and name, a set of int switches, limits, day
 * fractions, visibility settings, colour and help text, and a record of which were edited. Each
 * tracked setter compares the new value with the stored one and sets IsChanged only on a
 * difference. The double fields use the IsEqualToWithinTolerance extension instead of an exact
 * comparison. The parameterless constructor marks the object as new. The full constructor fills
 * every field directly, records the starting code number in a read-only field, and leaves
 * IsChanged and IsNew false. Enterprise Library validator attributes on several properties give
 * the ranges a validation run checks.
 */
using System;
using Calmeria.Resources;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Summary description for FravaerskodeCargo.
    /// </summary>
    [Serializable]
    public class FravaerskodeCargo : Felles.IPersistable, Felles.IDisplayItem
    {
        /// <summary>
        /// Static read-only values that need no instance.
        /// </summary>
        public static string DefaultColor { get { return "#a7f1da"; } }
        public static string MulipleAbsencesColor { get { return "#ead3b4"; } }

        /// <summary>
        /// int.MinValue, double.MinValue and the PublicConstants date are the unset defaults for
        /// the parameterless constructor; some validators below reject them, for example
        /// int.MinValue for the code number falls outside 2 to 999.
        /// </summary>
        private int _fravaerskode_nr = int.MinValue;
        private string _fravaerskode_navn = string.Empty;
        private int _oppdater_fleks = int.MinValue;
        private int _oppdater_fleks_uten_grense = int.MinValue;
        private int _oppdater_normaltid = int.MinValue;
        private int _oppdater_tillegg = int.MinValue;
        private int _oppdater_overtid = int.MinValue;
        private DateTime _begrenset_fravaer = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _bilde = string.Empty;
        private int _tess_kode = int.MinValue;
        private int _kategori_nr = int.MinValue;
        private int _trekk_kategori_nr = int.MinValue;
        /// <summary>
        /// Has no initializer and starts at 0, unlike the int.MinValue fields around it.
        /// </summary>
        private int _fremtidig_fravaerskode;
        private int _oppdater_prod = int.MinValue;
        private double _fravaerskode_halv_fravdag = double.MinValue;
        private double _fravaerskode_hel_fravdag = double.MinValue;
        private int _fravaerskode_sent_inn = int.MinValue;
        private int _oppdater_sumtid = int.MinValue;
        private int _overstyr_hellig = int.MinValue;
        private int _begrens_til_dag = int.MinValue;
        private int _erstatt_tillegg = int.MinValue;
        private int _kun_i_ktid = int.MinValue;
        private int _uten_pause = int.MinValue;
        /// <summary>
        /// readonly fields can be assigned only in a constructor, so the values given to the full
        /// constructor last for the object's lifetime and no setter can change them.
        /// </summary>
        private readonly int _oldFravaerskodeNr = int.MinValue;
        private readonly bool _resting_time = false;
        private bool _reason_text_mandatory = false;
        /// <summary>
        /// Visibility and private-appointment fields start at 1 for an object made with the
        /// parameterless constructor.
        /// </summary>
        private int _visible_in_registration = 1;
        private int _visible_in_maintenance = 1;
        private int _visible_in_absence = 1;
        private int _visible_in_sickleave = 1;
        private int _visible_in_absence_overlaps = 1;
        private int _private_appointment = 1;
        /// <summary>
        /// No initializer, so AbsenceColor reads null until a constructor or setter assigns it.
        /// </summary>
        private string _absenceColor;
        // Save only full day absence registered for future absences.
        private bool _onlyAlldayAbsenceInPlannedAbsence;
        private bool _managedExternally;

        /// <summary>
        /// An object created from scratch keeps every field default and starts with IsChanged false
        /// and IsNew true.
        /// </summary>
        public FravaerskodeCargo()
        {
            this.IsNew = true;
        }

        /// <summary>
        /// Builds an object from existing values: the fields are assigned directly so no setter
        /// raises IsChanged, and fravaerskode_nr goes both to the current number and to
        /// _oldFravaerskodeNr.
        /// </summary>
        public FravaerskodeCargo(int fravaerskode_nr, string fravaerskode_navn, int oppdater_fleks, int oppdater_fleks_uten_grense, int oppdater_normaltid, int oppdater_tillegg, int oppdater_overtid, DateTime begrenset_fravaer, string bilde, int tess_kode, int kategori_nr, int trekk_kategori_nr, int fremtidig_fravaerskode, int oppdater_prod, double fravaerskode_halv_fravdag, double fravaerskode_hel_fravdag, int fravaerskode_sent_inn, int oppdater_sumtid, int overstyr_hellig, int begrens_til_dag, int erstatt_tillegg, int kun_i_ktid, int uten_pause, bool reason_text_mandatory, int visible_in_registration, int visible_in_maintenance, int visible_in_absence, int visible_in_sickleave ,int visible_in_absence_overlaps, string absenceColor, int privateAppointment, bool only_as_all_day_absence, bool managedExternally, bool restingTime, string helpText)
        {
            this._fravaerskode_navn = fravaerskode_navn;
            this._oppdater_fleks = oppdater_fleks;
            this._oppdater_fleks_uten_grense = oppdater_fleks_uten_grense;
            this._oppdater_normaltid = oppdater_normaltid;
            this._oppdater_tillegg = oppdater_tillegg;
            this._oppdater_overtid = oppdater_overtid;
            this._begrenset_fravaer = begrenset_fravaer;
            this._bilde = bilde;
            this._tess_kode = tess_kode;
            this._kategori_nr = kategori_nr;
            this._trekk_kategori_nr = trekk_kategori_nr;
            this._fremtidig_fravaerskode = fremtidig_fravaerskode;
            this._oppdater_prod = oppdater_prod;
            this._fravaerskode_halv_fravdag = fravaerskode_halv_fravdag;
            this._fravaerskode_hel_fravdag = fravaerskode_hel_fravdag;
            this._fravaerskode_sent_inn = fravaerskode_sent_inn;
            this._oppdater_sumtid = oppdater_sumtid;
            this._overstyr_hellig = overstyr_hellig;
            this._begrens_til_dag = begrens_til_dag;
            this._erstatt_tillegg = erstatt_tillegg;
            this._kun_i_ktid = kun_i_ktid;
            this._uten_pause = uten_pause;
            this._reason_text_mandatory = reason_text_mandatory;
            this._fravaerskode_nr = fravaerskode_nr;
            // Keeps the number as it was at construction, so OriginalFravaerskodeNr still returns
            // it after FravaerskodeNr is edited; loading code 12 and then setting 15 leaves
            // OriginalFravaerskodeNr at 12.
            this._oldFravaerskodeNr = fravaerskode_nr;
            this._visible_in_registration = visible_in_registration;
            this._visible_in_maintenance = visible_in_maintenance;
            this._visible_in_absence = visible_in_absence;
            this._visible_in_sickleave = visible_in_sickleave;
            this._visible_in_absence_overlaps = visible_in_absence_overlaps;
            this._absenceColor = absenceColor;
            this._private_appointment = privateAppointment;
            this._resting_time = restingTime;
            this._managedExternally = managedExternally;
            this._onlyAlldayAbsenceInPlannedAbsence = only_as_all_day_absence;

            // HelpText is an auto-property without change tracking, so assigning it here has no
            // effect on IsChanged.
            this.HelpText = helpText;

            // Set last; IsNew false tells this object apart from one made with the parameterless
            // constructor.
            this.IsChanged = false;
            this.IsNew = false;
        }


        /// <summary>
        /// Property mapped mot felt i databasen: FRAVAERSKODE_NR
        /// </summary>
        [RangeValidator(2, RangeBoundaryType.Inclusive, 999, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", Ruleset = "")]
        public int FravaerskodeNr
        {
            // A new number flags IsChanged but leaves _oldFravaerskodeNr alone; the attribute only
            // applies when validation runs, so the setter still stores 1 or 1000 even though both
            // fail the 2 to 999 range.
            set
            {
                if (_fravaerskode_nr != value)
                    this.IsChanged = true;

                _fravaerskode_nr = value;
            }
            get
            {
                return _fravaerskode_nr;

            }

        }

        /// <summary>
        /// Accepts 0 to 500 characters, so empty text passes; no change tracking.
        /// </summary>
        [StringLengthValidator(0, 500,  MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween", Ruleset = "")]
        public string HelpText { get; set; }

        /// <summary>
        /// Property mapped mot felt i databasen: FRAVAERSKODE_NAVN
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween", Ruleset = "")]
        public string FravaerskodeNavn
        {
            // The validator above requires 1 to 80 characters, so the empty-string default fails
            // validation until a name is set.
            set
            {
                if (_fravaerskode_navn != value)
                    IsChanged = true;

                _fravaerskode_navn = value;
            }
            get
            {
                return _fravaerskode_navn;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: OPPDATER_FLEKS
        /// </summary>
        public int OppdaterFleks
        {
            set
            {
                // Int switches like this one have no validator, so any int is stored, and an
                // object from the parameterless constructor reports int.MinValue.
                if (_oppdater_fleks != value)
                    IsChanged = true;

                _oppdater_fleks = value;
            }
            get
            {
                return _oppdater_fleks;

            }
        }

        public int OppdaterFleksUtenGrense
        {
            set
            {

                if (_oppdater_fleks_uten_grense != value)
                    IsChanged = true;

                _oppdater_fleks_uten_grense = value;

            }
            get
            {
                return _oppdater_fleks_uten_grense;

            }
        }
        

        /// <summary>
        /// Property mapped mot felt i databasen: OPPDATER_NORMALTID
        /// </summary>
        public int OppdaterNormaltid
        {
            set
            {
                if (_oppdater_normaltid != value)
                    IsChanged = true;

                _oppdater_normaltid = value;
            }
            get
            {
                return _oppdater_normaltid;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: OPPDATER_TILLEGG
        /// </summary>
        public int OppdaterTillegg
        {
            set
            {
                if (_oppdater_tillegg != value)
                    IsChanged = true;

                _oppdater_tillegg = value;
            }
            get
            {
                return _oppdater_tillegg;

            }
        }

        /// <summary>
        /// Backward support
        /// </summary>
        public bool UpdateExtra
        {
            // True only when OppdaterTillegg equals wtSystemSvar.Ja cast to int; any other value,
            // including the int.MinValue default, gives false. It is computed on each read.
            get { return OppdaterTillegg == (int)wtSystemSvar.Ja; }
        }
            

        /// <summary>
        /// Property mapped mot felt i databasen: OPPDATER_OVERTID
        /// </summary>
        public int OppdaterOvertid
        {
            set
            {
                if (_oppdater_overtid != value)
                    IsChanged = true;

                _oppdater_overtid = value;
            }
            get
            {
                return _oppdater_overtid;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: BEGRENSET_FRAVAER
        /// </summary>
        [DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public DateTime BegrensetFravaer
        {
            // The date is checked against the attribute's bounds only when validation runs; the
            // setter stores any date and flags only a difference.
            set
            {
                if (_begrenset_fravaer != value)
                    IsChanged = true;

                _begrenset_fravaer = value;
            }
            get
            {
                return _begrenset_fravaer;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: BILDE
        /// </summary>
        public string Bilde
        {
            set
            {
                if (_bilde != value)
                    IsChanged = true;

                _bilde = value;
            }
            get
            {
                return _bilde;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: TESS_KODE
        /// </summary>
        public int TessKode
        {
            set
            {
                if (_tess_kode != value)
                    IsChanged = true;

                _tess_kode = value;
            }
            get
            {
                return _tess_kode;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: KATEGORI_NR
        /// </summary>
        public int KategoriNr
        {
            set
            {
                if (_kategori_nr != value)
                    IsChanged = true;

                _kategori_nr = value;
            }
            get
            {
                return _kategori_nr;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: TREKK_KATEGORI_NR
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, Int32.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "SelectValidElement", Ruleset = "")]
        public int TrekkKategoriNr
        {
            // The validator above accepts 0 up to Int32.MaxValue, so the int.MinValue default
            // fails with the SelectValidElement message until a non-negative value is set.
            set
            {
                if (_trekk_kategori_nr != value)
                    IsChanged = true;

                _trekk_kategori_nr = value;
            }
            get
            {
                return _trekk_kategori_nr;

            }
        }

        public int FremtidigFravaerskode
        {
            set
            {
                if (_fremtidig_fravaerskode != value)
                    IsChanged = true;

                _fremtidig_fravaerskode = value;
            }
            get
            {
                return _fremtidig_fravaerskode;

            }
        }

        public int OppdaterProd
        {
            set
            {
                if (_oppdater_prod != value)
                    IsChanged = true;

                _oppdater_prod = value;
            }
            get
            {
                return _oppdater_prod;

            }
        }

        public bool UpdateProduction
        {
            // Same rule as UpdateExtra: true only when OppdaterProd equals (int)wtSystemSvar.Ja.
            get { return OppdaterProd == (int)wtSystemSvar.Ja; }
        }
            
        /// <summary>
        /// Property mapped mot felt i databasen: FRAVAERSKODE_HALVFRDAG
        /// </summary>
        [RangeValidator(0d, RangeBoundaryType.Inclusive, 100d, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween", Ruleset = "")]
        [RangeValidator(Double.MinValue, RangeBoundaryType.Inclusive, -9999999d, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        [ValidatorComposition(CompositionType.Or)]
        public double FravaerskodeHalvFravdag
        {
            // The two RangeValidators are joined with CompositionType.Or, so a value passes if it
            // lies in 0 to 100 or at or below -9999999. For example, 50 passes the first check,
            // the double.MinValue default passes the second, and -5 or 150 fail both.
            set
            {
                // Compared through IsEqualToWithinTolerance instead of !=, so whether a tiny
                // difference flags a change depends on that extension's tolerance.
                if (!_fravaerskode_halv_fravdag.IsEqualToWithinTolerance(value))
                    IsChanged = true;

                _fravaerskode_halv_fravdag = value;
            }
            get
            {
                return _fravaerskode_halv_fravdag;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: FRAVAERSKODE_HELDGFRDAG
        /// </summary>
        [RangeValidator(0d, RangeBoundaryType.Inclusive, 100d, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween", Ruleset = "")]
        [RangeValidator(Double.MinValue, RangeBoundaryType.Inclusive, -9999999d, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        [ValidatorComposition(CompositionType.Or)]
        public double FravaerskodeHelFravdag
        {
            // Same Or-composed ranges and tolerance comparison as FravaerskodeHalvFravdag.
            set
            {
                if (!_fravaerskode_hel_fravdag.IsEqualToWithinTolerance(value))
                    IsChanged = true;

                _fravaerskode_hel_fravdag = value;
            }
            get
            {
                return _fravaerskode_hel_fravdag;

            }
        }

        public int FravaerskodeSentInn
        {
            set
            {
                if (_fravaerskode_sent_inn != value)
                    IsChanged = true;

                _fravaerskode_sent_inn = value;
            }
            get
            {
                return _fravaerskode_sent_inn;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: OPPDATER_SUMTID
        /// </summary>
        public int OppdaterSumtid
        {
            set
            {
                if (_oppdater_sumtid != value)
                    IsChanged = true;

                _oppdater_sumtid = value;
            }
            get
            {
                return _oppdater_sumtid;

            }
        }


        public int OverstyrHellig
        {
            set
            {
                if (_overstyr_hellig != value)
                    IsChanged = true;

                _overstyr_hellig = value;
            }
            get
            {
                return _overstyr_hellig;

            }
        }

        /// <summary>
        /// Property mapped mot felt i databasen: BEGRENS_TIL_DAG
        /// </summary>
        public int BegrensTilDag
        {
            set
            {
                if (_begrens_til_dag != value)
                    IsChanged = true;

                _begrens_til_dag = value;
            }
            get
            {
                return _begrens_til_dag;

            }
        }


        /// <summary>
        /// Property mapped mot felt i databasen: ERSTATT_TILLEGG
        /// </summary>
        public int ErstattTillegg
        {
            set
            {
                if (_erstatt_tillegg != value)
                    IsChanged = true;

                _erstatt_tillegg = value;
            }
            get
            {
                return _erstatt_tillegg;

            }
        }


        /// <summary>
        /// Property mapped mot felt i databasen: KUN_I_KTID
        /// </summary>
        public int KunIKtid
        {
            set
            {
                if (_kun_i_ktid != value)
                    IsChanged = true;

                _kun_i_ktid = value;
            }
            get
            {
                return _kun_i_ktid;

            }
        }


        /// <summary>
        /// Property mapped mot felt i databasen: UTEN_PAUSE
        /// </summary>
        public int UtenPause
        {
            set
            {
                if (_uten_pause != value)
                    IsChanged = true;

                _uten_pause = value;
            }
            get
            {
                return _uten_pause;

            }
        }

        /// <summary>
        /// Exact bool comparison; the field starts false.
        /// </summary>
        public bool ReasonTextMandatory
        {
            set
            {
                if (_reason_text_mandatory != value)
                    IsChanged = true;

                _reason_text_mandatory = value;
            }
            get
            {
                return _reason_text_mandatory;

            }
        }

        /// <summary>
        /// Visibility values are plain ints with no range check here; any value is stored, and a
        /// difference flags IsChanged.
        /// </summary>
        public int VisibleInRegistration
        {
            set
            {
                if (_visible_in_registration != value)
                    IsChanged = true;

                _visible_in_registration = value;
            }
            get
            {
                return _visible_in_registration;

            }
        }

        public int VisibleInMaintenance
        {
            set
            {
                if (_visible_in_maintenance != value)
                    IsChanged = true;

                _visible_in_maintenance = value;
            }
            get
            {
                return _visible_in_maintenance;

            }
        }

        public int VisibleInAbsence
        {
            set
            {
                if (_visible_in_absence != value)
                    IsChanged = true;

                _visible_in_absence = value;
            }
            get
            {
                return _visible_in_absence;

            }
        }

        public int VisibleInSickLeave
        {
            set
            {
                if (_visible_in_sickleave != value)
                    IsChanged = true;

                _visible_in_sickleave = value;
            }
            get
            {
                return _visible_in_sickleave;

            }
        }

        public int VisibleInAbsenceOverlaps
        {
            set
            {
                if (_visible_in_absence_overlaps != value)
                    IsChanged = true;

                _visible_in_absence_overlaps = value;
            }
            get
            {
                return _visible_in_absence_overlaps;

            }
        }

        public int PrivateAppointment
        {
            set
            {
                if (_private_appointment != value)
                    IsChanged = true;

                _private_appointment = value;
            }
            get
            {
                return _private_appointment;

            }
        }

        /// <summary>
        /// Holder styr på om objektet serv_Endre har satt på denne
        /// </summary>
        public bool IsChanged { get; set; }
        /// <summary>
        /// Tracked like the others; replacing the null starting value with any colour string counts
        /// as a change.
        /// </summary>
        public string AbsenceColor
        {
            set
            {
                if (_absenceColor != value)
                    IsChanged = true;

                _absenceColor = value;
            }
            get
            {
                return _absenceColor;

            }
        }
        /// <summary>
        /// True after the parameterless constructor and false after the full one; callers may also
        /// set it directly.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Read-only view of the number captured by the full constructor; an object made with the
        /// parameterless one returns int.MinValue.
        /// </summary>
        public int OriginalFravaerskodeNr { get { return _oldFravaerskodeNr; } }
        /// <summary>
        /// Value and DisplayText give the current number and name read-only, straight from the
        /// fields.
        /// </summary>
        public int Value { get { return _fravaerskode_nr; } }
        public string DisplayText { get { return _fravaerskode_navn; } }

        /// <summary>
        /// Fixed at construction: there is no setter, and the parameterless constructor leaves it
        /// false.
        /// </summary>
        public bool RestingTime { get { return _resting_time; } }

        /// <summary>
        /// Tracked like the other bools; the full constructor takes it from
        /// only_as_all_day_absence.
        /// </summary>
        public bool OnlyAlldayAbsenceInPlannedAbsence
        {
            set
            {
                if (_onlyAlldayAbsenceInPlannedAbsence != value)
                    IsChanged = true;

                _onlyAlldayAbsenceInPlannedAbsence = value;
            }
            get
            {
                return _onlyAlldayAbsenceInPlannedAbsence;
            }
        }

        public bool ManagedExternally
        {
            set
            {
                if (_managedExternally != value)
                    IsChanged = true;

                _managedExternally = value;
            }
            get
            {
                return _managedExternally;
            }
        }
    }
}
