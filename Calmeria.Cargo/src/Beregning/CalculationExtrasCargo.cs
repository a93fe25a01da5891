/*
 * Holds one calculation supplement as a serializable record that can be persisted. It carries an
 * ID, a name, a category, three numeric parameters and five from/to time windows, each with a day
 * number. It also carries weekday and day-type flags, a replacement category and two keyed lists
 * of reduced entries. Every property setter records edits in IsChanged, and IsNew depends only on
 * the ID that the constructors fix. ParseFromExtraCargo builds an instance from a
 * CalculationExtraCargo by copying each value through the setters and then filling ReducedList
 * with numbered entries. Validator attributes declare the allowed name length and numeric ranges
 * for an external validation step.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using SupportLib = SupportLibrary.SupportLib;
using log4net.Repository.Hierarchy;
using System.ComponentModel.DataAnnotations;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using SupportLibrary.Extensions;
using Calmeria.Resources;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// Marked for runtime serialization, so every instance field goes into the serialized state.
    /// That includes the compiler-generated backing field of IsChanged and both lists, so a round
    /// trip keeps the change flag as it was.
    /// </summary>
    [Serializable]
    public class CalculationExtrasCargo : IPersistable
    {
        /// <summary>
        /// These three doubles have no initializer and start at 0.0. That value lies inside the 0
        /// to 24 range declared on their properties, so a fresh record passes those checks.
        /// </summary>
        private double _CalculationExtraParam1;
        private double _CalculationExtraParam2;
        private double _CalculationExtraParam5;

        /// <summary>
        /// The day-type and weekday fields have no initializer and start at 0. Their setters
        /// compare exactly and raise IsChanged on any difference.
        /// </summary>
        private int _CalculationExtraDayType;
        private int _CalculationExtraMonday;
        private int _CalculationExtraTuesday;
        private int _CalculationExtraWednesday;
        private int _CalculationExtraThursday;
        private int _CalculationExtraFriday;
        private int _CalculationExtraSaturday;
        private int _CalculationExtraSunday;
        /// <summary>
        /// The value -1 marks an unsaved record (see IsNew). Only the constructors can change it.
        /// </summary>
        private readonly int _CalculationExtrasID = -1;
        /// <summary>
        /// Both names start as empty strings rather than null. Their setters compare with string
        /// equality, so assigning equal text from a different string instance does not raise
        /// IsChanged.
        /// </summary>
        private string _CalculationExtraName = string.Empty;
        private string _calculationExtraNewName = string.Empty;
        /// <summary>
        /// int.MinValue means no category has been chosen. The same convention applies to
        /// ReplacedCategoryNr.
        /// </summary>
        private int _CategoryNr = int.MinValue;
        /// <summary>
        /// Unset times default to the shared minimum-date constant rather than DateTime.MinValue.
        /// </summary>
        private DateTime _CalculationExtraFromTime1 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _CalculationExtraToTime1 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _CalculationExtraFromTime2 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _CalculationExtraToTime2 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _CalculationExtraFromTime3 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _CalculationExtraToTime3 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _CalculationExtraFromTime4 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _CalculationExtraToTime4 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _CalculationExtraFromTime5 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _CalculationExtraToTime5 = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// Each of the five time windows starts with day number 1. Windows 1 to 5 pair
        /// FromTimeN/ToTimeN with DayNrN.
        /// </summary>
        private int _CalculationExtraDayNr1 = 1;
        private int _CalculationExtraDayNr2 = 1;
        private int _CalculationExtraDayNr3 = 1;
        private int _CalculationExtraDayNr4 = 1;
        private int _CalculationExtraDayNr5 = 1;
        /// <summary>
        /// Defaults to 1. The weekday and day-type flags default to 0.
        /// </summary>
        private int _CalculationExtraAll = 1;
        /// <summary>
        /// No validator is declared on ReplacedCategoryNr, so this int.MinValue default passes
        /// validation as it stands, unlike CategoryNr.
        /// </summary>
        private int _ReplacedCategoryNr = int.MinValue;
        /// <summary>
        /// Both lists are created up front, so the getters never return null unless a caller
        /// assigns null.
        /// </summary>
        private GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo> _reducedList = new GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo>();
        /// <summary>
        /// This list is keyed by long, while ReducedList is keyed by int. ParseFromExtraCargo never
        /// touches this list, so after parsing it stays the empty instance created here unless a
        /// caller fills or replaces it.
        /// </summary>
        private GeneriskIdOgCargoListe<long, ReducedExtraCargo> _reduserTilleggList = new GeneriskIdOgCargoListe<long, ReducedExtraCargo>();

        /// <summary>
        /// The ID keeps its -1 initializer, so an instance built here reports IsNew as true until
        /// it is rebuilt through another constructor.
        /// </summary>
        public CalculationExtrasCargo()
        {
            // Nothing has been edited yet, so the record starts out unchanged.
            this.IsChanged = false;
        }

        /// <summary>
        /// Any ID is accepted without checks. Passing -1 gives a record that still reports IsNew.
        /// All other fields keep their initializer defaults, including the two empty lists and day
        /// numbers of 1.
        /// </summary>
        public CalculationExtrasCargo(int calculationExtrasID)
        {
            _CalculationExtrasID = calculationExtrasID;
            this.IsChanged = false;
        }

        /// <summary>
        /// Takes every scalar value but neither list, so both lists keep their fresh empty
        /// instances. CalculationExtraNewName is not a parameter and stays empty. The name
        /// parameter is stored as given, so a null argument is stored as null.
        /// </summary>
        public CalculationExtrasCargo(
            int CalculationExtrasID,
            string CalculationExtraName,
            int CategoryNr,
            double CalculationExtraParam1,
            double CalculationExtraParam2,
            double CalculationExtraParam5,
            DateTime CalculationExtraFromTime1,
            DateTime CalculationExtraToTime1,
            DateTime CalculationExtraFromTime2,
            DateTime CalculationExtraToTime2,
            DateTime CalculationExtraFromTime3,
            DateTime CalculationExtraToTime3,
            DateTime CalculationExtraFromTime4,
            DateTime CalculationExtraToTime4,
            DateTime CalculationExtraFromTime5,
            DateTime CalculationExtraToTime5,
            int CalculationExtraDayNr1,
            int CalculationExtraDayNr2,
            int CalculationExtraDayNr3,
            int CalculationExtraDayNr4,
            int CalculationExtraDayNr5,
            int CalculationExtraAll,
            int CalculationExtraDayType,
            int CalculationExtraMonday,
            int CalculationExtraTuesday,
            int CalculationExtraWednesday,
            int CalculationExtraThursday,
            int CalculationExtraFriday,
            int CalculationExtraSaturday,
            int CalculationExtraSunday,
            int ReplacedCategoryNr          )
        {
            // Field initializers have already run before this body, so each assignment overwrites
            // a default. The readonly ID may be assigned here only because this is a constructor.
            _CalculationExtrasID = CalculationExtrasID;
            _CalculationExtraName = CalculationExtraName;
            _CategoryNr = CategoryNr;
            _CalculationExtraParam1 = CalculationExtraParam1;
            _CalculationExtraParam2 = CalculationExtraParam2;
            _CalculationExtraParam5 = CalculationExtraParam5;
            _CalculationExtraFromTime1 = CalculationExtraFromTime1;
            _CalculationExtraToTime1 = CalculationExtraToTime1;
            _CalculationExtraFromTime2 = CalculationExtraFromTime2;
            _CalculationExtraToTime2 = CalculationExtraToTime2;
            _CalculationExtraFromTime3 = CalculationExtraFromTime3;
            _CalculationExtraToTime3 = CalculationExtraToTime3;
            _CalculationExtraFromTime4 = CalculationExtraFromTime4;
            _CalculationExtraToTime4 = CalculationExtraToTime4;
            _CalculationExtraFromTime5 = CalculationExtraFromTime5;
            _CalculationExtraToTime5 = CalculationExtraToTime5;
            _CalculationExtraDayNr1 = CalculationExtraDayNr1;
            _CalculationExtraDayNr2 = CalculationExtraDayNr2;
            _CalculationExtraDayNr3 = CalculationExtraDayNr3;
            _CalculationExtraDayNr4 = CalculationExtraDayNr4;
            _CalculationExtraDayNr5 = CalculationExtraDayNr5;
            _CalculationExtraAll = CalculationExtraAll;
            _CalculationExtraDayType = CalculationExtraDayType;
            _CalculationExtraMonday = CalculationExtraMonday;
            _CalculationExtraTuesday = CalculationExtraTuesday;
            _CalculationExtraWednesday = CalculationExtraWednesday;
            _CalculationExtraThursday = CalculationExtraThursday;
            _CalculationExtraFriday = CalculationExtraFriday;
            _CalculationExtraSaturday = CalculationExtraSaturday;
            _CalculationExtraSunday = CalculationExtraSunday;
            _ReplacedCategoryNr = ReplacedCategoryNr;

            // Assigning through the fields bypasses the setters, so constructing never marks the
            // record as changed. The flag is still cleared explicitly here.
            this.IsChanged = false;
        }

        #region Properties
        /// <summary>
        /// There is no setter, so after construction nothing can change the ID or the IsNew result
        /// that depends on it.
        /// </summary>
        public int CalculationExtrasID
        {
            get { return _CalculationExtrasID; }
        }

        /// <summary>
        /// The name must be 1 to 80 characters long. The default empty string fails validation
        /// until a name is set.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]

        public string CalculationExtraName
        {
            get { return _CalculationExtraName; }
            set
            {
                // The value is always stored, but the change flag is raised only on a real
                // difference. This pattern repeats in every setter below.
                if (_CalculationExtraName != value)
                    this.IsChanged = true;
                _CalculationExtraName = value;
            }
        }
        /// <summary>
        /// This property has no validator, but edits to it still count as changes.
        /// </summary>
        public string CalculationExtraNewName {
            // The getter returns the stored string directly. It is empty by default and null only
            // if a caller assigned null.
            get{ return _calculationExtraNewName; }
            set {
                if(_calculationExtraNewName != value)
                    this.IsChanged = true;
                _calculationExtraNewName = value;
            }
        }

        /// <summary>
        /// Only values from 0 to int.MaxValue pass validation. The default int.MinValue fails until
        /// a category is chosen.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "SelectValidElement")]

        public int CategoryNr
        {
            get { return _CategoryNr; }
            set
            {
                if (_CategoryNr != value)
                    this.IsChanged = true;
                _CategoryNr = value;
            }
        }

        /// <summary>
        /// The accepted range is 0 to 24 inclusive; the same range applies to Param2 and Param5.
        /// </summary>
        [RangeValidator(0.0, RangeBoundaryType.Inclusive,
            24.0, RangeBoundaryType.Inclusive,
            MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
            MessageTemplateResourceType = typeof(WinTid))]
        public double CalculationExtraParam1
        {
            get { return _CalculationExtraParam1; }
            set
            {
                // Uses a tolerance comparison so that rounding noise in doubles does not mark the
                // record as changed. The value is stored either way.
                if (!_CalculationExtraParam1.IsEqualToWithinTolerance(value))
                    this.IsChanged = true;
                _CalculationExtraParam1 = value;
            }
        }

        /// <summary>
        /// Uses the same 0 to 24 inclusive range and the same tolerance-based change check as
        /// CalculationExtraParam1.
        /// </summary>
        [RangeValidator(0.0, RangeBoundaryType.Inclusive,
            24.0, RangeBoundaryType.Inclusive,
            MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
            MessageTemplateResourceType = typeof(WinTid))]
        public double CalculationExtraParam2
        {
            get { return _CalculationExtraParam2; }
            set
            {
                if (!_CalculationExtraParam2.IsEqualToWithinTolerance(value))
                    this.IsChanged = true;
                _CalculationExtraParam2 = value;
            }
        }

        /// <summary>
        /// Same range and change check as the other two parameters. For example, 24.0 passes
        /// validation and 24.5 fails it.
        /// </summary>
        [RangeValidator(0.0, RangeBoundaryType.Inclusive,
            24.0, RangeBoundaryType.Inclusive,
            MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
            MessageTemplateResourceType = typeof(WinTid))]
        public double CalculationExtraParam5
        {
            get { return _CalculationExtraParam5; }
            set
            {
                if (!_CalculationExtraParam5.IsEqualToWithinTolerance(value))
                    this.IsChanged = true;
                _CalculationExtraParam5 = value;
            }
        }
        /// <summary>
        /// DateTime inequality compares ticks only and ignores Kind. Assigning the same clock value
        /// with a different Kind therefore leaves IsChanged untouched but still replaces the stored
        /// Kind. No declared check ties a from-time to its matching to-time, so any pair is
        /// accepted.
        /// </summary>
        public DateTime CalculationExtraFromTime1
        {
            get { return _CalculationExtraFromTime1; }
            set
            {
                if (_CalculationExtraFromTime1 != value)
                    this.IsChanged = true;
                _CalculationExtraFromTime1 = value;
            }
        }

        public DateTime CalculationExtraToTime1
        {
            get { return _CalculationExtraToTime1; }
            set
            {
                if (_CalculationExtraToTime1 != value)
                    this.IsChanged = true;
                _CalculationExtraToTime1 = value;
            }
        }

        public DateTime CalculationExtraFromTime2
        {
            get { return _CalculationExtraFromTime2; }
            set
            {
                if (_CalculationExtraFromTime2 != value)
                    this.IsChanged = true;
                _CalculationExtraFromTime2 = value;
            }
        }

        public DateTime CalculationExtraToTime2
        {
            get { return _CalculationExtraToTime2; }
            set
            {
                if (_CalculationExtraToTime2 != value)
                    this.IsChanged = true;
                _CalculationExtraToTime2 = value;
            }
        }

        public DateTime CalculationExtraFromTime3
        {
            get { return _CalculationExtraFromTime3; }
            set
            {
                if (_CalculationExtraFromTime3 != value)
                    this.IsChanged = true;
                _CalculationExtraFromTime3 = value;
            }
        }

        public DateTime CalculationExtraToTime3
        {
            get { return _CalculationExtraToTime3; }
            set
            {
                if (_CalculationExtraToTime3 != value)
                    this.IsChanged = true;
                _CalculationExtraToTime3 = value;
            }
        }

        public DateTime CalculationExtraFromTime4
        {
            get { return _CalculationExtraFromTime4; }
            set
            {
                if (_CalculationExtraFromTime4 != value)
                    this.IsChanged = true;
                _CalculationExtraFromTime4 = value;
            }
        }

        public DateTime CalculationExtraToTime4
        {
            get { return _CalculationExtraToTime4; }
            set
            {
                if (_CalculationExtraToTime4 != value)
                    this.IsChanged = true;
                _CalculationExtraToTime4 = value;
            }
        }

        public DateTime CalculationExtraFromTime5
        {
            get { return _CalculationExtraFromTime5; }
            set
            {
                if (_CalculationExtraFromTime5 != value)
                    this.IsChanged = true;
                _CalculationExtraFromTime5 = value;
            }
        }

        public DateTime CalculationExtraToTime5
        {
            get { return _CalculationExtraToTime5; }
            set
            {
                if (_CalculationExtraToTime5 != value)
                    this.IsChanged = true;
                _CalculationExtraToTime5 = value;
            }
        }

        /// <summary>
        /// The day numbers carry no validator, so any int, including 0 or a negative value, is
        /// stored and raises IsChanged if it differs.
        /// </summary>
        public int CalculationExtraDayNr1
        {
            get { return _CalculationExtraDayNr1; }
            set
            {
                if (_CalculationExtraDayNr1 != value)
                    this.IsChanged = true;
                _CalculationExtraDayNr1 = value;
            }
        }

        public int CalculationExtraDayNr2
        {
            get { return _CalculationExtraDayNr2; }
            set
            {
                if (_CalculationExtraDayNr2 != value)
                    this.IsChanged = true;
                _CalculationExtraDayNr2 = value;
            }
        }

        public int CalculationExtraDayNr3
        {
            get { return _CalculationExtraDayNr3; }
            set
            {
                if (_CalculationExtraDayNr3 != value)
                    this.IsChanged = true;
                _CalculationExtraDayNr3 = value;
            }
        }

        public int CalculationExtraDayNr4
        {
            get { return _CalculationExtraDayNr4; }
            set
            {
                if (_CalculationExtraDayNr4 != value)
                    this.IsChanged = true;
                _CalculationExtraDayNr4 = value;
            }
        }

        public int CalculationExtraDayNr5
        {
            get { return _CalculationExtraDayNr5; }
            set
            {
                if (_CalculationExtraDayNr5 != value)
                    this.IsChanged = true;
                _CalculationExtraDayNr5 = value;
            }
        }

        /// <summary>
        /// CalculationExtraAll starts at 1 while the weekday flags start at 0. Nothing in this
        /// class keeps them consistent with each other, so callers decide how the values combine.
        /// </summary>
        public int CalculationExtraAll
        {
            get { return _CalculationExtraAll; }
            set
            {
                if (_CalculationExtraAll != value)
                    this.IsChanged = true;
                _CalculationExtraAll = value;
            }
        }

        /// <summary>
        /// Exact int comparison, as with the weekday setters that follow. Each flag is independent,
        /// and no attribute limits its range.
        /// </summary>
        public int CalculationExtraDayType
        {
            get { return _CalculationExtraDayType; }
            set
            {
                if (_CalculationExtraDayType != value)
                    this.IsChanged = true;
                _CalculationExtraDayType = value;
            }
        }

        public int CalculationExtraMonday
        {
            get { return _CalculationExtraMonday; }
            set
            {
                if (_CalculationExtraMonday != value)
                    this.IsChanged = true;
                _CalculationExtraMonday = value;
            }
        }

        public int CalculationExtraTuesday
        {
            get { return _CalculationExtraTuesday; }
            set
            {
                if (_CalculationExtraTuesday != value)
                    this.IsChanged = true;
                _CalculationExtraTuesday = value;
            }
        }

        public int CalculationExtraWednesday
        {
            get { return _CalculationExtraWednesday; }
            set
            {
                if (_CalculationExtraWednesday != value)
                    this.IsChanged = true;
                _CalculationExtraWednesday = value;
            }
        }

        public int CalculationExtraThursday
        {
            get { return _CalculationExtraThursday; }
            set
            {
                if (_CalculationExtraThursday != value)
                    this.IsChanged = true;
                _CalculationExtraThursday = value;
            }
        }

        public int CalculationExtraFriday
        {
            get { return _CalculationExtraFriday; }
            set
            {
                if (_CalculationExtraFriday != value)
                    this.IsChanged = true;
                _CalculationExtraFriday = value;
            }
        }

        public int CalculationExtraSaturday
        {
            get { return _CalculationExtraSaturday; }
            set
            {
                if (_CalculationExtraSaturday != value)
                    this.IsChanged = true;
                _CalculationExtraSaturday = value;
            }
        }

        public int CalculationExtraSunday
        {
            get { return _CalculationExtraSunday; }
            set
            {
                if (_CalculationExtraSunday != value)
                    this.IsChanged = true;
                _CalculationExtraSunday = value;
            }
        }

        /// <summary>
        /// Unlike CategoryNr, this property has no range validator. A value of int.MinValue or any
        /// negative number is accepted and stored.
        /// </summary>
        public int ReplacedCategoryNr
        {
            get { return _ReplacedCategoryNr; }
            set
            {
                if (_ReplacedCategoryNr != value)
                    this.IsChanged = true;
                _ReplacedCategoryNr = value;
            }
        }
        /// <summary>
        /// The getter hands out the live list instance, so callers can add or remove entries
        /// directly, and ParseFromExtraCargo does so.
        /// </summary>
        public GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo> ReducedList
        {
            get { return _reducedList; }
            set
            {
                // The comparison is by reference, so assigning a different list with the same
                // contents still marks the record as changed. Changes made inside the current list
                // do not set IsChanged.
                if (_reducedList != value)
                    this.IsChanged = true;
                _reducedList = value;
            }
        }

        /// <summary>
        /// The getter also returns the live instance. Mutating it in place leaves IsChanged as it
        /// was.
        /// </summary>
        public GeneriskIdOgCargoListe<long, ReducedExtraCargo> ReduserTilleggListe
        {
            get
            {
                return _reduserTilleggList;
            }
            set
            {
                // As with ReducedList, only replacing the list instance counts as a change.
                if (_reduserTilleggList != value)
                    IsChanged = true;
                _reduserTilleggList = value;
            }
        }

        #endregion

        #region static methods
        /// <summary>
        /// Builds this record from a single supplement record. The object initializer runs after
        /// the constructor has cleared IsChanged, so every property that differs from its default
        /// sets IsChanged to true. A parsed record will therefore usually report itself as changed.
        /// </summary>
        public static CalculationExtrasCargo ParseFromExtraCargo(CalculationExtraCargo retur,int calculationFormId)
        {
            // The ID constructor runs first and clears IsChanged. Then the initializer assigns
            // each property through its setter in the written order. A null retur throws a
            // NullReferenceException when its ID is read. Replacing ReducedList with a new
            // instance is one of the assignments that can raise IsChanged.
            var cargo= new CalculationExtrasCargo(retur.CalculationExtrasId)
            {
                CategoryNr =retur.KategoriNr,
                CalculationExtraName = retur.BerTillNavn,
                CalculationExtraAll = retur.BerTillAlle,
                CalculationExtraDayType = retur.BerTillDagtype,
                CalculationExtraMonday = retur.BerTillMandag,
                CalculationExtraTuesday = retur.BerTillTirsdag,
                CalculationExtraWednesday = retur.BerTillOnsdag,
                CalculationExtraThursday = retur.BerTillTorsdag,
                CalculationExtraFriday = retur.BerTillFredag,
                CalculationExtraSaturday = retur.BerTillLordag,
                CalculationExtraSunday = retur.BerTillSondag,
                CalculationExtraFromTime1 = retur.BerTillFraKlokke1,
                CalculationExtraFromTime2 = retur.BerTillFraKlokke2,
                CalculationExtraFromTime3 = retur.BerTillFraKlokke3,
                CalculationExtraFromTime4 = retur.BerTillFraKlokke4,
                CalculationExtraFromTime5 = retur.BerTillFraKlokke5,
                CalculationExtraToTime1 = retur.BerTillTilKlokke1,
                CalculationExtraToTime2 = retur.BerTillTilKlokke2,
                CalculationExtraToTime3 = retur.BerTillTilKlokke3,
                CalculationExtraToTime4 = retur.BerTillTilKlokke4,
                CalculationExtraToTime5 = retur.BerTillTilKlokke5,
                CalculationExtraDayNr1 = retur.BerTillDagnr1,
                CalculationExtraDayNr2 = retur.BerTillDagnr2,
                CalculationExtraDayNr3 = retur.BerTillDagnr3,
                CalculationExtraDayNr4 = retur.BerTillDagnr4,
                CalculationExtraDayNr5 = retur.BerTillDagnr5,
                CalculationExtraParam1 = retur.BerTillParam1,
                CalculationExtraParam2 = retur.BerTillParam2,
                CalculationExtraParam5 = retur.BerTillParam5,
                ReplacedCategoryNr = retur.ErstattKategoriNr,
                ReducedList = new GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo>() { AllowAllItems = true }
            };
            // Keys are assigned 1, 2, 3, … in source order. For example, three source entries get
            // keys 1 to 3. The lambda captures the counter, so it must be declared outside the
            // loop body.
            var i = 1;
            // A null ReducedExtraListe throws here. An empty one leaves ReducedList empty, but the
            // record has still had its list replaced in the initializer. Each wrapper is built
            // with the record's own ID rather than any ID inside the source entry.
            retur.ReducedExtraListe.ForEach(x =>
            {
                // Each entry is tied to this record's ID, which is -1 if the source ID was -1.
                cargo.ReducedList.Add(i, new CalculationExtraReducedCargo(x,cargo.CalculationExtrasID,1));
                // The counter is incremented after Add, so the first entry gets key 1. With two
                // source entries the keys are 1 and 2, and i ends at 3.
                i++;
            });
            // Nothing between the initializer and this return resets IsChanged, so the flag
            // reflects every setter that saw a difference from the defaults.
            return cargo;
        }
        #endregion

        #region IPersistable Members

        /// <summary>
        /// Setters raise this flag but nothing here clears it again, so the constructors reset it
        /// and callers must clear it after saving.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// A record counts as new only while its ID is still -1. The parameterless constructor
        /// keeps that default, and the ID is read-only after construction.
        /// </summary>
        public bool IsNew
        {
            // Only the exact value -1 counts as new. An ID of 0 or any positive value reports
            // false. So does another negative value such as -2, passed through the ID constructor.
            get { return _CalculationExtrasID == -1; }
        }

        #endregion
    }
}
