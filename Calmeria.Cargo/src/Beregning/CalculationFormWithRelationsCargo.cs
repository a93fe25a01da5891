/*
 * Wraps a BeregningsskjemaCargo together with its gant time entries and extras, and exposes
 * validated properties that read and write the form. It also derives from them the lists a
 * calculation needs. ZonesAndStatics caches the result of CreateZonesAndStaticsForCalculationForm,
 * which runs a fixed pipeline: gant entries become calculation times, and those times become
 * rounding entries and a chain of statics. The statics are then split by the second, third and
 * fourth rows and by the extras' time slots, and zones are finally built from the extras and the
 * numbered statics. Each split step is followed by a sort and by AdjustStaticFromToTimeAndZonesNr,
 * which relinks the chain and renumbers SoneNr.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Calmeria.Cargo.Felles;
using SupportLibrary.Exceptions;
using Calmeria.Resources;
using static SupportLibrary.Extensions.ObjectExtensions;
using static SupportLibrary.Extensions.ListExtensions;
using static SupportLibrary.SupportLib.PublicConstants;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using RangeBoundaryType = Microsoft.Practices.EnterpriseLibrary.Validation.Validators.RangeBoundaryType;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// SerializableAttribute makes every instance field part of binary serialization, including the
    /// cached result held in _zonesAndStaticsCargo and the used-by lists.
    /// </summary>
    [Serializable]
    public class CalculationFormWithRelationsCargo : IPersistable
    {
        /// <summary>
        /// Gant time entries of the form. ConvertGantTimeList2CalculationTimeList sorts this list
        /// in place by start time and day, so its order changes the first time zones are built.
        /// </summary>
        public RelationCargoList<CalculationGantTimeCargo> CalculationTimes { get; set; } = new RelationCargoList<CalculationGantTimeCargo>();
        /// <summary>
        /// Extras of the form. Building zones writes this form's SkjemaNr into each extra and calls
        /// ConvertDatetimeFieldsDateToValidWintidMinValueDate on each one, so the entries are
        /// changed, not only read.
        /// </summary>
        public RelationCargoList<CalculationExtraCargo> CalculationExtras { get; set; } = new RelationCargoList<CalculationExtraCargo>();

        /// <summary>
        /// Enum used to compare a Static cargo and a Time Cargo for overlap, used in Work Schedule Zones
        /// </summary>
        public enum ZoneComparisonEnum
        {
            StartsOnEndsOn, // both times are the same to a Static
            StartsOnEndsBefore, // Start time is the same, but End time is before Static Finish time
            StartsOnEndsAfter, // Start time is the same, but End time is after Static Finish time
            StartsAfterEndsOn, // Start time is after Static Start time, but End time is the same to Static Finish time
            StartsAfterEndsBefore, // Start time is after Static Start time, but End time is before Static Finish time
            StartsAfterEndsAfter, // Start time is after Static Start time, and End time also after Static Finish time
            Unkown, // could not compare Static cargo to time cargo
        }

        #region Private fields
        /// <summary>
        /// The wrapped form. The scalar properties read and write it directly; the two enum
        /// properties read their own fields but write both the field and the form.
        /// </summary>
        private readonly BeregningsskjemaCargo _calculationForm;
        /// <summary>
        /// Null means not known. Apart from the constructor argument, only the UsedBy setters
        /// change it, and they only ever set it to true.
        /// </summary>
        private bool? _isInUse;
        /// <summary>
        /// Local dirty flag raised by the two enum setters when the value differs. IsChanged
        /// combines it with the flags of the form and both relation lists.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// Cache filled by ZonesAndStatics. Property changes do not clear it, so callers pass
        /// update: true to rebuild after edits.
        /// </summary>
        private ZonesAndStaticsCargo _zonesAndStaticsCargo;
        /// <summary>
        /// Lists of the places that use this form. Their setters only mark the form as in use;
        /// nothing in the calculation pipeline reads them.
        /// </summary>
        private List<SchemeUsedByEmployeeCargo> _usedByEmployeesList = new List<SchemeUsedByEmployeeCargo>();
        private GeneriskIdOgVerdiListe<int, string> _usedByCalendersList = new GeneriskIdOgVerdiListe<int, string>();
        private GeneriskIdOgVerdiListe<int, string> _usedByHolidaysProfilesList = new GeneriskIdOgVerdiListe<int, string>();
        private GeneriskIdOgVerdiListe<int, string> _usedByHolidaysShiftProfilesList = new GeneriskIdOgVerdiListe<int, string>();
        private GeneriskIdOgVerdiListe<int, string> _usedByShiftPlansList = new GeneriskIdOgVerdiListe<int, string>();
        /// <summary>
        /// These two enums are kept in fields and also written to the form as ints. The getters
        /// read only the fields, which the constructor fills from a form passed into it.
        /// </summary>
        private AbsenceHandlingEnum _absenceHandling = AbsenceHandlingEnum.AbsenceLimitsByNormaltime;
        /// <summary>
        /// The parameterless constructor keeps this default without writing it to the form, so the
        /// form's BerFleksNr is only set from it once WorkingTimeType is assigned.
        /// </summary>
        private WorkingTimeTypeEnum _workingtimetype = WorkingTimeTypeEnum.FlexiTimeWorkingtimeLength;

        #endregion

        #region Constructors
        ///<summary>
        /// Returns a new BeregningsskjemaCargo.
        ///</summary>
        ///<param name="grunnCargo">CalculationFormCargo instance</param>
        ///<param name="isInUse">true if the CalculationForm is in usage, otherwise is null</param>
        public CalculationFormWithRelationsCargo(BeregningsskjemaCargo grunnCargo, bool? isInUse)
        {
            _calculationForm = grunnCargo;
            _isInUse = isInUse;
            // Casting the stored ints directly means an int with no matching enum member still
            // yields an enum value, and the getters then return it as is.
            _workingtimetype = (WorkingTimeTypeEnum)grunnCargo.BerFleksNr;
            _absenceHandling = (AbsenceHandlingEnum)grunnCargo.BerFrvNr;
        }

        ///<summary>
        /// Returns a new CalculationFormWithRelationsCargo.
        ///</summary>
        public CalculationFormWithRelationsCargo()
        {
            // Starts from an empty form flagged IsNew. The enum fields keep their declared
            // defaults, and the form's BerFleksNr and BerFrvNr keep whatever the new form holds
            // until the enum setters run.
            _calculationForm = new BeregningsskjemaCargo();
            IsNew = true;
        }
        #endregion
        #region Properties
        /// <summary>
        /// The validator rejects names shorter than 1 or longer than 80 characters, so an empty
        /// name fails.
        /// </summary>
        [StringLengthValidator(1, 80, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public string Name
        {
            get { return _calculationForm.SkjemaNavn; }
            set { _calculationForm.SkjemaNavn = value; }
        }

        /// <summary>
        /// The accepted range is 0 to 999999 inclusive. Clone writes int.MinValue here, which lies
        /// outside that range.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, 999999, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public int Nr
        {
            get { return _calculationForm.SkjemaNr; }
            set { _calculationForm.SkjemaNr = value; }
        }

        /// <summary>
        /// Accepts 0 to 3 inclusive. Fractional values such as 1.5 are within range because the
        /// property is a double.
        /// </summary>
        [RangeValidator(0d, RangeBoundaryType.Inclusive, 3d, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public double NumberOfDays
        {
            get { return _calculationForm.NumberOfDays; }
            set { _calculationForm.NumberOfDays = value; }
        }

        /// <summary>
        /// Writes the enum into BerFleksNr as an int on every set, but raises the dirty flag only
        /// when the value actually changes. Setting the same value twice therefore leaves IsChanged
        /// to depend on the other sources.
        /// </summary>
        public WorkingTimeTypeEnum WorkingTimeType
        {
            get { return _workingtimetype; }
            set
            {
                if (_workingtimetype != value)
                {
                    _isChanged = true;
                }
                _workingtimetype = value;
                _calculationForm.BerFleksNr = (int)_workingtimetype;
            }
        }

        /// <summary>
        /// Accepts only values between the two bounds; a default DateTime, which lies in year 1,
        /// fails the lower bound.
        /// </summary>
        [DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public DateTime WorkingTimeLength
        {
            get { return _calculationForm.SkjemaArbLengde; }
            set { _calculationForm.SkjemaArbLengde = value; }
        }

        public CalculationFormStrechsEnum StrechsOver
        {
            get { return (CalculationFormStrechsEnum)_calculationForm.DognUtvidelseMinus; }
            // The enum is stored in DognUtvidelseMinus. For an int-backed enum, GetHashCode
            // returns the underlying number, so the setter writes the same value that the getter's
            // cast reads back.
            set { _calculationForm.DognUtvidelseMinus = value.GetHashCode(); }
        }

        [DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public DateTime StrechsLength
        {
            get { return _calculationForm.DognUtvidelse; }
            set { _calculationForm.DognUtvidelse = value; }
        }

        public bool SwitchForm
        {
            get { return _calculationForm.SkalByttes; }
            set { _calculationForm.SkalByttes = value; }
        }

        [DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public DateTime HolidaysValue
        {
            get { return _calculationForm.HelligdagVerdi; }
            set { _calculationForm.HelligdagVerdi = value; }
        }

        /// <summary>
        /// Follows the same pattern as WorkingTimeType, writing to BerFrvNr. The getter never
        /// rereads the form, so a direct change to BerFrvNr is not seen through this property.
        /// </summary>
        public AbsenceHandlingEnum AbsenceHandling
        {
            get { return _absenceHandling; }
            set
            {
                if (_absenceHandling != value)
                {
                    _isChanged = true;
                }
                _absenceHandling = value;
                _calculationForm.BerFrvNr = (int)_absenceHandling;
            }
        }

        /// <summary>
        /// The three rule numbers each accept 0 up to Int32.MaxValue; a negative number fails with
        /// the SelectValidElement message.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, Int32.MaxValue, RangeBoundaryType.Inclusive, Ruleset = "", MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int MinMaxRule
        {
            get { return _calculationForm.MinMaksNr; }
            set { _calculationForm.MinMaksNr = value; }
        }

        [RangeValidator(0, RangeBoundaryType.Inclusive, Int32.MaxValue, RangeBoundaryType.Inclusive, Ruleset = "", MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int RoundingRule
        {
            get { return _calculationForm.BerAvrNr; }
            set { _calculationForm.BerAvrNr = value; }
        }

        [RangeValidator(0, RangeBoundaryType.Inclusive, Int32.MaxValue, RangeBoundaryType.Inclusive, Ruleset = "", MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int BreakRule
        {
            get { return _calculationForm.PauseNr; }
            set { _calculationForm.PauseNr = value; }
        }

        /// <summary>
        /// Becomes true through the UsedBy setters. For a form built with the parameterless
        /// constructor it stays null until one of those setters receives a non-empty list.
        /// </summary>
        public bool? IsInUse => _isInUse;

        /// <summary>
        /// Assigning a non-empty list marks the form as in use. An empty list leaves IsInUse
        /// unchanged rather than clearing it, and a null list throws when Count is read.
        /// </summary>
        public GeneriskIdOgVerdiListe<Int32, String> UsedByCalendarsList
        {
            get { return _usedByCalendersList; }
            set
            {
                _usedByCalendersList = value;
                if (_usedByCalendersList.Count > 0)
                {
                    _isInUse = true;
                }
            }
        }
        /// <summary>
        /// Follows the same rule as UsedByCalendarsList: a non-empty list sets IsInUse to true, and
        /// an empty one leaves it as it was.
        /// </summary>
        public List<SchemeUsedByEmployeeCargo> UsedByEmployeesCargoList
        {
            get { return _usedByEmployeesList; }
            set
            {
                _usedByEmployeesList = value;
                if (_usedByEmployeesList.Count > 0)
                {
                    _isInUse = true;
                }
            }
        }

        /// <summary>
        /// Follows the same in-use rule as the other UsedBy setters.
        /// </summary>
        public GeneriskIdOgVerdiListe<Int32, String> UsedByHolidaysprofileList
        {
            get { return _usedByHolidaysProfilesList; }
            set
            {
                _usedByHolidaysProfilesList = value;
                if (_usedByHolidaysProfilesList.Count > 0)
                {
                    _isInUse = true;
                }
            }
        }

        /// <summary>
        /// Follows the same in-use rule as the other UsedBy setters.
        /// </summary>
        public GeneriskIdOgVerdiListe<Int32, String> UsedByHolidaysShiftProfileList
        {
            get { return _usedByHolidaysShiftProfilesList; }
            set
            {
                _usedByHolidaysShiftProfilesList = value;
                if (_usedByHolidaysShiftProfilesList.Count > 0)
                {
                    _isInUse = true;
                }
            }
        }

        /// <summary>
        /// Follows the same in-use rule as the other UsedBy setters.
        /// </summary>
        public GeneriskIdOgVerdiListe<Int32, String> UsedByShiftPlansList
        {
            get { return _usedByShiftPlansList; }
            set
            {
                _usedByShiftPlansList = value;
                if (_usedByShiftPlansList.Count > 0)
                {
                    _isInUse = true;
                }
            }
        }

        public bool UseOvertimeRuleset
        {
            get { return _calculationForm.BrukOtOppsett; }
            set { _calculationForm.BrukOtOppsett = value; }
        }

        public BeregningsskjemaCargo CalculationForm => _calculationForm;

        #endregion

        /// <summary>
        /// Builds a fresh form flagged IsNew, copies every setting and both relation lists, then
        /// gives it a prefixed name and Nr int.MinValue. Assigning AbsenceHandling and
        /// WorkingTimeType on the new object raises its _isChanged flag whenever the copied value
        /// differs from the field default.
        /// </summary>
        public CalculationFormWithRelationsCargo Clone(string spraakKode)
        {
            var c = new CalculationFormWithRelationsCargo
            {
                AbsenceHandling = AbsenceHandling,
                BreakRule = BreakRule
            };

            // Extras and gant times are copied one by one through their own Copy and Clone
            // methods. Each copied extra gets its SkjemaNr from the clone's Nr.
            foreach (var calculationExtraCargo in CalculationExtras)
            {
                CalculationExtraCargo ekstra = calculationExtraCargo.Copy();
                ekstra.SkjemaNr = c.Nr;
                c.CalculationExtras.Add(ekstra);
            }
            foreach (var calculationGantTimeCargo in CalculationTimes)
            {
                var clone = calculationGantTimeCargo.Clone();
                c.CalculationTimes.Add(clone);
            }
            // The current thread's UI culture is switched to spraakKode before WinTid.CopyOf is
            // read, so the resource text comes in that language. The thread keeps this culture
            // after Clone returns, and an unknown culture name can make the CultureInfo
            // constructor throw.
            var cultureInfoNew = new CultureInfo(spraakKode);
            Thread.CurrentThread.CurrentUICulture = cultureInfoNew;
            c.HolidaysValue = HolidaysValue;
            c.MinMaxRule = MinMaxRule;
            c.Name = $"{WinTid.CopyOf} {Name}";
            // This value lies outside the 0 to 999999 range that Nr's RangeValidator accepts, so a
            // valid number must be set before validation passes.
            c.Nr = int.MinValue;
            c.NumberOfDays = NumberOfDays;
            c.RoundingRule = RoundingRule;
            c.StrechsLength = StrechsLength;
            c.StrechsOver = StrechsOver;
            c.SwitchForm = SwitchForm;
            c.UseOvertimeRuleset = UseOvertimeRuleset;
            c.WorkingTimeLength = WorkingTimeLength;
            c.WorkingTimeType = WorkingTimeType;
     
            return c;
        }

        /// <summary>
        /// True if any of four sources is dirty: the local flag, the form, or either relation list.
        /// The setter touches only the local flag, so setting it to false does not clear changes
        /// recorded in the form or the lists.
        /// </summary>
        public bool IsChanged
        {
            get {
                if (_isChanged || _calculationForm.IsChanged || CalculationTimes.IsChanged || CalculationExtras.IsChanged)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set { _isChanged = value; }
        }

        public bool IsNew { get; set; }

        /// <summary>
        /// Runs the derivation in a fixed order because each step reads the previous step's output.
        /// Times are built and sorted before rounding entries are read from them. Statics are built
        /// from the sorted times and renumbered, with the last one given SluttDag 99. They are then
        /// split by the extras, sorted and renumbered again before zones are matched against
        /// SoneNr. Along the way, each extra's SkjemaNr is forced to this form's SkjemaNr.
        /// </summary>
        public void CreateZonesAndStaticsForCalculationForm(out List<CalculationRoundingCargo> calculationRoundingList, out List<CalculationExtraCargo> calculationExtraList, out List<CalculationStaticCargo> calculationStaticList, out List<CalculationZoneCargo> calculationZoneList, out List<CalculationTimesCargo> calculationTimesList)
        {
            CalculationFormWithRelationsCargo ca = this;
            int calculationFormId = ca.CalculationForm.SkjemaNr;

            // Both bounds start at the base date from DATETIME_MINVALUE_FOR_WINTID. Stretching
            // over the last day moves the start back by StrechsLength; otherwise the end moves
            // forward. Only the hour and minute are used: StrechsLength 02:30 gives a start of
            // base minus 2h30m, or an end of base plus 2h30m.
            DateTime calculationStartTime = DATETIME_MINVALUE_FOR_WINTID();
            DateTime calculationEndTime = DATETIME_MINVALUE_FOR_WINTID();
            // Passed on as endDay, so FindEndGantCargo compares against calculationEndTime plus
            // two days.
            int secondRowEndDay = 2;

            if (ca.StrechsOver == CalculationFormStrechsEnum.OverLastDay)
            {
                calculationStartTime = calculationStartTime.AddHours(-ca.StrechsLength.Hour).AddMinutes(-ca.StrechsLength.Minute);
            }
            else
            {
                calculationEndTime = calculationEndTime.AddHours(ca.StrechsLength.Hour).AddMinutes(ca.StrechsLength.Minute);
            }

            calculationTimesList = ConvertGantTimeList2CalculationTimeList(ca.CalculationTimes, calculationFormId, calculationStartTime, calculationEndTime, secondRowEndDay);
            // The sort puts times in timestamp order with overtime after same-time entries.
            // ProcessFirstRow depends on this, because each static ends at the next qualifying
            // time in list order.
            calculationTimesList.Sort(CompareCalculationTimesByTimeDate);

            calculationRoundingList = CreateRoundingListFromCalculationTimes(calculationTimesList);

            ConvertOldExtraDateTimeToMinValueForWinTid(ca.CalculationExtras);
            calculationExtraList = new List<CalculationExtraCargo>();
            foreach (var extra in ca.CalculationExtras)
            {
                if (extra.SkjemaNr != calculationFormId)
                {
                    extra.SkjemaNr = calculationFormId;
                }

                calculationExtraList.Add(extra);
            }

            // Second-row entries are taken from the gant list rather than from the converted
            // times, because ProcessSecondRow reads both StartTimeAdjustedForDay and
            // EndTimeAdjustedForDay from each entry.
            List<CalculationGantTimeCargo> secondRowGantList = ca.CalculationTimes.Where((timeCargo) => timeCargo.GantRow == GantTimeTypeRow.SecondRow).ToList();

            // The builder receives the DeepCopy results rather than calculationTimesList itself.
            // ProcessFirstRow writes to the first first-row time entry of the list it receives.
            calculationStaticList = CreateStaticListFromCalculationTimes(calculationTimesList.DeepCopy(), secondRowGantList.DeepCopy(), ca.StrechsOver, ca.StrechsLength);

            calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);

            // Passing updateLastTime true sets the last static's SluttDag to 99.
            // SplitExistingStaticsByExtraCargoFromToTime then treats that static as running 99
            // days past its TilKlokke, and ZonesCalculationExtrasStrechsOver maps 99 back to day 1
            // or 2.
            AdjustStaticFromToTimeAndZonesNr(calculationStaticList, updateLastTime: true);

            // Extras can split statics, which changes their order and count; hence the sort and
            // renumbering below before any SoneNr is used for zones.
            calculationStaticList = ChangeStaticListByExtras(calculationStaticList, ca.CalculationExtras, ca.StrechsOver);

            calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);

            // The splits relinked the list with updateLastTime false. This call sets TilKlokke and
            // SluttDag 99 again on whichever static is now last.
            AdjustStaticFromToTimeAndZonesNr(calculationStaticList, updateLastTime: true);

            // Zones are matched against the final SoneNr values, so this step must run after the
            // last renumbering.
            calculationZoneList = CreateZonesFromCalculationExtrasAndStatics(calculationStaticList, ca.CalculationExtras);
        }

        /// <summary>
        /// Turns each gant entry into one or more calculation times. Types -1 and 0 are converted
        /// without pairing, and -1 is dropped. Paired start types get a second entry at the gant
        /// end with the matching end type. The row types 1, 11 to 14 and 20 may also get type-0
        /// filler entries where nothing else on the same row covers the end or the start. Closing
        /// and filler entries are appended before the entry that caused them, which is why the
        /// caller sorts the result.
        /// </summary>
        protected List<CalculationTimesCargo> ConvertGantTimeList2CalculationTimeList(RelationCargoList<CalculationGantTimeCargo> relationCargoList, int calculationFormId, DateTime calculationStartTime, DateTime calculationEndTime, int endDay)
        {
            List<CalculationTimesCargo> calculationTimesCargoes = new List<CalculationTimesCargo>();

            // A null list yields an empty list rather than an exception.
            if (relationCargoList == null)
            {
                return calculationTimesCargoes;
            }

            // A single type-0 entry short-circuits: only that entry is converted, with no fillers
            // and no pairing.
            if (relationCargoList.Count == 1 && relationCargoList[0].TimeType.BerTidsTyperNr == 0) // off scheme
            {
                CalculationGantTimeCargo calculationGantTimeCargo = relationCargoList[0];
                CalculationTimesCargo calculationTimesCargo = CreateCalculationTimesCargoForIngebBeregning(calculationFormId, calculationGantTimeCargo);

                return new List<CalculationTimesCargo> { calculationTimesCargo };
            }

            // Ensures that at most one start filler is added for the whole list, even when several
            // row-limited entries find no earlier entry on their row.
            bool startTimeWasAddedAutomatically = false;
            // Sorts the caller's list in place by StartTime shifted by StartDay days. GetHashCode
            // of the day enum stands in for its number here, as the (int) casts do further down.
            relationCargoList.Sort(delegate (CalculationGantTimeCargo gt, CalculationGantTimeCargo ct) { return gt.StartTime.AddDays(gt.StartDay.GetHashCode()).CompareTo(ct.StartTime.AddDays(ct.StartDay.GetHashCode())); });
            foreach (var calculationGantTimeCargo in relationCargoList)
            {
                // virtual zones (time type -1 and 0) are taken over as they are; -1 is skipped

                if (!GantZoneTypeNotVirtualZone(calculationGantTimeCargo.TimeType.BerTidsTyperNr))
                {
                    // Type 0 is kept as a plain entry, while -1 produces nothing at all.
                    if (calculationGantTimeCargo.TimeType.BerTidsTyperNr != -1)
                    {
                        CalculationTimesCargo calculationTimesCargo = CreateCalculationTimesCargoForIngebBeregning(calculationFormId, calculationGantTimeCargo);
                        calculationTimesCargoes.Add(calculationTimesCargo);
                    }
                }
                else
                {
                    var calculationTimesCargo = new CalculationTimesCargo();
                    CalculationTimesCargo additionalTimesCargo;

                    int categoryNr = 0;
                    // A Category of -999 becomes category 0, as it does in
                    // CreateCalculationTimesCargoForIngebBeregning.
                    if (calculationGantTimeCargo.Category != -999)
                    {
                        categoryNr = calculationGantTimeCargo.Category;
                    }

                    calculationTimesCargo.CategoryNr = categoryNr;
                    calculationTimesCargo.CalculationTimesName = calculationGantTimeCargo.Name;
                    calculationTimesCargo.TimeTypeNr = calculationGantTimeCargo.TimeType.BerTidsTyperNr;
                    
                    calculationTimesCargo.CalculationTimeFromTime = calculationGantTimeCargo.StartTime;
                    calculationTimesCargo.CalculationTimeDayNumber = (int)calculationGantTimeCargo.StartDay;
                    calculationTimesCargo.CalculationRoundingAfter = calculationGantTimeCargo.RoundingAfter;
                    // For break starts and limited flextime starts, the rounding-before slot
                    // carries BreakLength instead of RoundingBefore.
                    // CreateRoundingListFromCalculationTimes later copies it into AvrundetTid of
                    // the 'P' and 'F' entries.
                    calculationTimesCargo.CalculationRoundingBefore = calculationTimesCargo.TimeTypeNr == (int)CalculationTimesTypes.BreakStart || calculationTimesCargo.TimeTypeNr == (int)CalculationTimesTypes.LimitedFlextimeStart
                                                                          ? calculationGantTimeCargo.BreakLength
                                                                          : calculationGantTimeCargo.RoundingBefore;

                    calculationTimesCargo.SchemaNr = calculationFormId;

                    switch (calculationTimesCargo.TimeTypeNr)
                    {
                        // Start types that need a closing entry: 100, core start, break start and
                        // limited flextime start. The closing entry gets the gant's end time and
                        // day and the matching end type, with 100 closed by 101. It takes
                        // RoundingAfter but no RoundingBefore.
                        case 100:
                        case (int)CalculationTimesTypes.CoretimeStart:
                        case (int)CalculationTimesTypes.BreakStart:
                        case (int)CalculationTimesTypes.LimitedFlextimeStart:
                            additionalTimesCargo = new CalculationTimesCargo { CategoryNr = categoryNr, CalculationTimesName = calculationGantTimeCargo.Name };

                            switch (calculationTimesCargo.TimeTypeNr)
                            {
                                case (int)CalculationTimesTypes.CoretimeStart:
                                    additionalTimesCargo.TimeTypeNr = (int)CalculationTimesTypes.CoretimeEnd;
                                    break;
                                case (int)CalculationTimesTypes.BreakStart:
                                    additionalTimesCargo.TimeTypeNr = (int)CalculationTimesTypes.BreakEnd;
                                    break;
                                case (int)CalculationTimesTypes.LimitedFlextimeStart:
                                    additionalTimesCargo.TimeTypeNr = (int)CalculationTimesTypes.LimitedFlextimeEnd;
                                    break;
                                case 100:
                                    additionalTimesCargo.TimeTypeNr = 101;
                                    break;
                            }

                            additionalTimesCargo.CalculationTimeFromTime = calculationGantTimeCargo.EndTime;
                            additionalTimesCargo.CalculationTimeDayNumber = (int)calculationGantTimeCargo.EndDay;
                            additionalTimesCargo.CalculationRoundingAfter = calculationGantTimeCargo.RoundingAfter;
                            additionalTimesCargo.SchemaNr = calculationFormId;
                            calculationTimesCargoes.Add(additionalTimesCargo);
                            break;

                        // For these types the same row is searched for neighbours, using full
                        // timestamps built from the time plus the day.
                        case 1:
                        case 11:
                        case 12:
                        case 13:
                        case 14:
                        case 20:
                            GantTimeTypeRow r = calculationGantTimeCargo.GantRow;
                            // For example, an EndTime of 17:00 with an EndDay value of 1 gives
                            // 17:00 one day after the EndTime's own date.
                            DateTime endTime = calculationGantTimeCargo.EndTime.AddDays((int)calculationGantTimeCargo.EndDay);
                            DateTime startTime = calculationGantTimeCargo.StartTime.AddDays((int)calculationGantTimeCargo.StartDay);
                            CalculationGantTimeCargo endGantCargo = FindEndGantCargo(relationCargoList, calculationEndTime, endDay, r, endTime);
                            CalculationGantTimeCargo startGantCargo = FindStartGantCargo(relationCargoList, calculationStartTime, r, startTime);

                            // We are not on the last day yet but have no Gant for this line
                            if ((endGantCargo == null))
                            {
                                // The end filler has type 0, category 0 and no rounding. It begins
                                // at this entry's EndTime on its EndDay.
                                additionalTimesCargo = new CalculationTimesCargo
                                {
                                    CategoryNr = 0,
                                    TimeTypeNr = 0,
                                    CalculationTimeFromTime = calculationGantTimeCargo.EndTime,
                                    CalculationTimeDayNumber = (int)calculationGantTimeCargo.EndDay,
                                    SchemaNr = calculationFormId,
                                };
                                calculationTimesCargoes.Add(additionalTimesCargo);
                            }


                            //if the gant row one does not start earlier we need to create a new one where the other one starts!

                            if ((startGantCargo == null) && startTimeWasAddedAutomatically == false)
                            {
                                // The start filler sits at calculationStartTime. Its day number is
                                // the whole days from the start's date to the base, plus 1. With a
                                // base at midnight, a start equal to the base gives 1, and a start
                                // 2h30m before the base gives 2.
                                additionalTimesCargo = new CalculationTimesCargo
                                {
                                    CategoryNr = 0,
                                    TimeTypeNr = 0,
                                    CalculationTimeFromTime = calculationStartTime,
                                    CalculationTimeDayNumber = (int)(DATETIME_MINVALUE_FOR_WINTID() - calculationStartTime.Date).TotalDays + 1,
                                    SchemaNr = calculationFormId,
                                };
                                calculationTimesCargoes.Add(additionalTimesCargo);
                                startTimeWasAddedAutomatically = true; //wt-10204 fix
                            }
                            break;
                    }
                    // The entry itself is added after any closing or filler entries created for
                    // it.
                    calculationTimesCargoes.Add(calculationTimesCargo);
                }

            }
            return calculationTimesCargoes;
        }

        /// <summary>
        /// Returns the first non-icon entry on row r that starts at or after endTime, or ends at or
        /// after calculationEndTime plus endDay days. With endDay 2 and an end of base plus 2h30m,
        /// any entry ending at or after base plus 2 days 2h30m qualifies. Null means no entry meets
        /// either test.
        /// </summary>
        private static CalculationGantTimeCargo FindEndGantCargo(RelationCargoList<CalculationGantTimeCargo> relationCargoList, DateTime calculationEndTime, int endDay, GantTimeTypeRow r, DateTime endTime)
        {
            return relationCargoList.Find(delegate (CalculationGantTimeCargo gt) { return ((gt.GantRow == r && (gt.StartTime.AddDays(gt.StartDay.GetHashCode()) >= endTime || gt.EndTime.AddDays(gt.EndDay.GetHashCode()) >= calculationEndTime.AddDays(endDay))) && !gt.IsIcon); });
        }

        /// <summary>
        /// Returns the first non-icon entry on row r whose adjusted start is at or before
        /// calculationStartTime, or strictly before startTime. Null means nothing on that row
        /// begins earlier than this entry or at the calculation start.
        /// </summary>
        private static CalculationGantTimeCargo FindStartGantCargo(RelationCargoList<CalculationGantTimeCargo> relationCargoList
            , DateTime calculationStartTime, GantTimeTypeRow r, DateTime startTime)
        {
            return relationCargoList.Find(delegate (CalculationGantTimeCargo gt)
            {
                if (gt.GantRow != r) return false;
                return (gt.StartTimeAdjustedForDay <= calculationStartTime || gt.StartTimeAdjustedForDay < startTime) && !gt.IsIcon;
            });
        }

        /// <summary>
        /// A plain one-to-one conversion with no pairing and no RoundingBefore. It is used for
        /// type-0 entries and for the single off-scheme entry.
        /// </summary>
        private static CalculationTimesCargo CreateCalculationTimesCargoForIngebBeregning(int calculationFormId, CalculationGantTimeCargo calculationGantTimeCargo)
        {
            CalculationTimesCargo calculationTimesCargo;
            calculationTimesCargo = new CalculationTimesCargo
            {
                CategoryNr = calculationGantTimeCargo.Category == -999 ? 0 : calculationGantTimeCargo.Category,
                CalculationTimesName = calculationGantTimeCargo.Name,
                TimeTypeNr = calculationGantTimeCargo.TimeType.BerTidsTyperNr,
                CalculationTimeFromTime = calculationGantTimeCargo.StartTime,
                CalculationTimeDayNumber = (int)calculationGantTimeCargo.StartDay,
                CalculationRoundingAfter = calculationGantTimeCargo.RoundingAfter,
                SchemaNr = calculationFormId

            };
            return calculationTimesCargo;
        }

        /// <summary>
        /// Returns false only for -1 and 0; every other type number is treated as a non-virtual
        /// zone type.
        /// </summary>
        private static bool GantZoneTypeNotVirtualZone(int gantTimeType)
        {
            switch (gantTimeType)
            {
                case -1:
                case 0:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Compares Calculation Times by its FromTime Date and Time. If comparison has the
        /// same Date and Time, the Overtime time type is placed after the other time types.
        /// </summary>
        private static int CompareCalculationTimesByTimeDate(CalculationTimesCargo x, CalculationTimesCargo y)
        {
            // Day numbers are 1-based, so day 1 adds nothing and 08:00 on day 2 becomes 08:00 plus
            // one day. On equal timestamps an overtime entry sorts after any other type. Two
            // overtime entries compare equal, as do two non-overtime entries.
            var comparison = x.CalculationTimeFromTime.AddDays(x.CalculationTimeDayNumber - 1)
                .CompareTo(y.CalculationTimeFromTime.AddDays(y.CalculationTimeDayNumber - 1));

            if (comparison == 0)
            {
                if (x.TimeTypeNr == (int)CalculationTimesTypes.OvertimeAfterWorkingtimeEnd &&
                    y.TimeTypeNr != x.TimeTypeNr)
                {
                    comparison = 1; // Overtime must occur after everything
                }
                else if (y.TimeTypeNr == (int)CalculationTimesTypes.OvertimeAfterWorkingtimeEnd &&
                         x.TimeTypeNr != y.TimeTypeNr)
                {
                    comparison = -1; // Overtime must occur after everything
                }
            }

            return comparison;
        }

        /// <summary>
        /// Builds rounding entries tagged by TypeTid from the times. Day fields are stored 0-based
        /// by subtracting 1 from the 1-based day numbers. Single-point entries use their own time
        /// as both FraTid and TilTid. For core time, automatic in, automatic out, overtime and
        /// limited flextime only the first matching entry is used. Breaks, rounding windows and
        /// break deductions each produce one entry per match.
        /// </summary>
        protected List<CalculationRoundingCargo> CreateRoundingListFromCalculationTimes(List<CalculationTimesCargo> calculationTimeList)
        {
            List<CalculationRoundingCargo> calculationRoundingList = new List<CalculationRoundingCargo>();
            CalculationRoundingCargo roundingToAdd;

            CalculationTimesCargo coreStart = calculationTimeList.Find(FindCoreStart);
            CalculationTimesCargo coreEnd = calculationTimeList.Find(FindCoreEnd);

            // Core time needs both a start and an end; if either is absent, no 'K' entry is made.
            if (coreStart != null && coreEnd != null)
            {
                roundingToAdd = new CalculationRoundingCargo
                {
                    SkjemaNr = coreStart.SchemaNr,
                    FraTid = coreStart.CalculationTimeFromTime,
                    TilTid = coreEnd.CalculationTimeFromTime,
                    AvrundetTid = coreStart.CalculationRoundingBefore,
                    TypeTid = 'K',
                    BsaDagNr = coreStart.CalculationTimeDayNumber - 1,
                    FratidDagnr = coreStart.CalculationTimeDayNumber - 1,
                    TiltidDagnr = coreEnd.CalculationTimeDayNumber - 1
                };

                calculationRoundingList.Add(roundingToAdd);
            }

            List<CalculationTimesCargo> breaks = calculationTimeList.FindAll(FindBreak);
            if (breaks.Count > 0)
            {
                // Sorting
                breaks.Sort(CompareCalculationTimesByTimeDate);

                // Adding
                for (int i = 0; i < breaks.Count; i++)
                {
                    // Each BreakStart is paired with the element right after it in the sorted
                    // breaks list, which supplies TilTid and the end day. The BreakEnd elements
                    // themselves are passed over by the type check.
                    CalculationTimesCargo breakStartCargo = breaks[i];
                    if (breakStartCargo.TimeTypeNr == (int)CalculationTimesTypes.BreakStart)
                    {
                        CalculationTimesCargo breakEndCargo = breaks[i + 1];
                        roundingToAdd = new CalculationRoundingCargo
                        {
                            SkjemaNr = breakStartCargo.SchemaNr,
                            FraTid = breakStartCargo.CalculationTimeFromTime,
                            TilTid = breakEndCargo.CalculationTimeFromTime,
                            AvrundetTid = breakStartCargo.CalculationRoundingBefore,
                            TypeTid = 'P',
                            BsaDagNr = breakStartCargo.CalculationTimeDayNumber - 1,
                            FratidDagnr = breakStartCargo.CalculationTimeDayNumber - 1,
                            TiltidDagnr = breakEndCargo.CalculationTimeDayNumber - 1
                        };

                        calculationRoundingList.Add(roundingToAdd);
                    }
                }
            }

            CalculationTimesCargo automaticInCargo = calculationTimeList.Find(FindAutomaticIn);
            if (automaticInCargo != null)
            {
                roundingToAdd = new CalculationRoundingCargo
                {
                    SkjemaNr = automaticInCargo.SchemaNr,
                    FraTid = automaticInCargo.CalculationTimeFromTime,
                    TilTid = automaticInCargo.CalculationTimeFromTime,
                    AvrundetTid = automaticInCargo.CalculationRoundingBefore,
                    TypeTid = 'I',
                    BsaDagNr = automaticInCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = automaticInCargo.CalculationTimeDayNumber - 1,
                    TiltidDagnr = automaticInCargo.CalculationTimeDayNumber - 1
                };

                calculationRoundingList.Add(roundingToAdd);
            }

            CalculationTimesCargo automaticOutCargo = calculationTimeList.Find(FindAutomaticOut);
            if (automaticOutCargo != null)
            {
                roundingToAdd = new CalculationRoundingCargo
                {
                    SkjemaNr = automaticOutCargo.SchemaNr,
                    FraTid = automaticOutCargo.CalculationTimeFromTime,
                    TilTid = automaticOutCargo.CalculationTimeFromTime,
                    AvrundetTid = automaticOutCargo.CalculationRoundingBefore,
                    TypeTid = 'U',
                    BsaDagNr = automaticOutCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = automaticOutCargo.CalculationTimeDayNumber - 1,
                    TiltidDagnr = automaticOutCargo.CalculationTimeDayNumber - 1
                };

                calculationRoundingList.Add(roundingToAdd);
            }

            // Each rounding-window time yields an 'A' entry whose window runs from its time minus
            // RoundingBefore to its time plus RoundingAfter, with AvrundetTid holding the time
            // itself. Only the TimeOfDay parts of the two roundings are used.
            foreach (
                var calculationTimesCargo in
                calculationTimeList.FindAll(FindRoundingBeforeAfter))
            {
                (DateTime calculationRoundingFromDate, DateTime calculationRoundingToDate, int calculationRoundingFromDays, int calculationRoundingToDays) = GetRoundingDateAndDays(calculationTimesCargo.CalculationTimeDayNumber,
                    calculationTimesCargo.CalculationTimeFromTime,
                    calculationTimesCargo.CalculationRoundingBefore.TimeOfDay,
                    calculationTimesCargo.CalculationRoundingAfter.TimeOfDay);

                roundingToAdd = new CalculationRoundingCargo
                {
                    SkjemaNr = calculationTimesCargo.SchemaNr,
                    FraTid = calculationRoundingFromDate,
                    TilTid = calculationRoundingToDate,
                    AvrundetTid = calculationTimesCargo.CalculationTimeFromTime,
                    TypeTid = 'A',
                    BsaDagNr = calculationTimesCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = calculationRoundingFromDays,
                    TiltidDagnr = calculationRoundingToDays
                };

                calculationRoundingList.Add(roundingToAdd);
            }

            CalculationTimesCargo overtimeAfterEndCargo = calculationTimeList.Find(FindOvertimeAfterWorkingTimeEnd);
            if (overtimeAfterEndCargo != null)
            {
                roundingToAdd = new CalculationRoundingCargo
                {
                    SkjemaNr = overtimeAfterEndCargo.SchemaNr,
                    FraTid = overtimeAfterEndCargo.CalculationTimeFromTime,
                    TilTid = overtimeAfterEndCargo.CalculationTimeFromTime,
                    AvrundetTid = overtimeAfterEndCargo.CalculationRoundingBefore,
                    TypeTid = 'O',
                    BsaDagNr = overtimeAfterEndCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = overtimeAfterEndCargo.CalculationTimeDayNumber - 1,
                    TiltidDagnr = overtimeAfterEndCargo.CalculationTimeDayNumber - 1
                };

                calculationRoundingList.Add(roundingToAdd);
            }

            // An 'F' entry is made only when both a limited flextime start and a limited flextime
            // end exist.
            CalculationTimesCargo limitedAbsenceStart = calculationTimeList.Find(FindLimitedAbsenceStart);
            CalculationTimesCargo limitedAbsenceEnd = calculationTimeList.Find(FindLimitedAbsenceEnd);
            if (limitedAbsenceStart != null && limitedAbsenceEnd != null)
            {
                roundingToAdd = new CalculationRoundingCargo
                {
                    SkjemaNr = limitedAbsenceStart.SchemaNr,
                    FraTid = limitedAbsenceStart.CalculationTimeFromTime,
                    TilTid = limitedAbsenceEnd.CalculationTimeFromTime,
                    AvrundetTid = limitedAbsenceStart.CalculationRoundingBefore,
                    TypeTid = 'F',
                    BsaDagNr = limitedAbsenceStart.CalculationTimeDayNumber - 1,
                    FratidDagnr = limitedAbsenceStart.CalculationTimeDayNumber - 1,
                    TiltidDagnr = limitedAbsenceEnd.CalculationTimeDayNumber - 1
                };

                calculationRoundingList.Add(roundingToAdd);
            }

            // Every break deduction start produces its own 'T' entry, unlike the single-entry
            // types above.
            foreach (CalculationTimesCargo breakDeductionTimeCargo in calculationTimeList.FindAll(FindBreakDeductionStart))
            {
                roundingToAdd = new CalculationRoundingCargo
                {
                    SkjemaNr = breakDeductionTimeCargo.SchemaNr,
                    FraTid = breakDeductionTimeCargo.CalculationTimeFromTime,
                    TilTid = breakDeductionTimeCargo.CalculationTimeFromTime,
                    AvrundetTid = breakDeductionTimeCargo.CalculationRoundingBefore,
                    TypeTid = 'T',
                    BsaDagNr = breakDeductionTimeCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = breakDeductionTimeCargo.CalculationTimeDayNumber - 1,
                    TiltidDagnr = breakDeductionTimeCargo.CalculationTimeDayNumber - 1
                };

                calculationRoundingList.Add(roundingToAdd);
            }
            return calculationRoundingList;
        }

        /// <summary>
        /// Returns the window bounds and their 0-based days. The from-day moves back one when the
        /// from-time falls before the base, and the to-day moves forward one when the to-time
        /// reaches base plus one day. For example, day number 1, a time of base plus 00:10, before
        /// 00:15 and after 00:20 give from base minus 00:05 on day -1 and to base plus 00:30 on day
        /// 0.
        /// </summary>
        private static (DateTime, DateTime, int, int) GetRoundingDateAndDays(int CalculationTimesDayNumber, DateTime CalculationTimeStart, TimeSpan fromTime, TimeSpan toTime)
        {
            int calculationRoundingFromDays = CalculationTimesDayNumber - 1;
            int calculationRoundingToDays = CalculationTimesDayNumber - 1;

            DateTime calculationRoundingFromDate = CalculationTimeStart - fromTime;
            if (calculationRoundingFromDate < DATETIME_MINVALUE_FOR_WINTID())
            {
                calculationRoundingFromDays--;
            }

            DateTime calculationRoundingToDate = CalculationTimeStart + toTime;
            if (calculationRoundingToDate >= DATETIME_MINVALUE_FOR_WINTID().AddDays(1))
            {
                calculationRoundingToDays++;
            }

            return (calculationRoundingFromDate, calculationRoundingToDate, calculationRoundingFromDays, calculationRoundingToDays);
        }

        /// <summary>
        /// These are predicate helpers for Find and FindAll on the times list; each one matches a
        /// single time type number.
        /// </summary>
        private static bool FindCoreStart(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.CoretimeStart)
            {
                return true;
            }

            return false;
        }

        private static bool FindCoreEnd(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.CoretimeEnd)
            {
                return true;
            }

            return false;
        }

        private static bool FindBreak(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.BreakStart
                || cargo.TimeTypeNr == (int)CalculationTimesTypes.BreakEnd)
            {
                return true;
            }

            return false;
        }

        private static bool FindAutomaticIn(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.AutomaticInStemp)
            {
                return true;
            }

            return false;
        }

        private static bool FindAutomaticOut(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.AutomaticOutStemp)
            {
                return true;
            }

            return false;
        }

        private static bool FindRoundingBeforeAfter(CalculationTimesCargo cargo)
        {

            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.RoundingBeforeAfter)
            {
                return true;
            }

            return false;
        }

        private static bool FindOvertimeAfterWorkingTimeEnd(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.OvertimeAfterWorkingtimeEnd)
            {
                return true;
            }

            return false;
        }

        private static bool FindLimitedAbsenceStart(CalculationTimesCargo cargo)
        {

            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.LimitedFlextimeStart)
            {
                return true;
            }

            return false;
        }

        private static bool FindLimitedAbsenceEnd(CalculationTimesCargo cargo)
        {

            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.LimitedFlextimeEnd)
            {
                return true;
            }

            return false;
        }

        private static bool FindBreakDeductionStart(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == (int)CalculationTimesTypes.BreakDeductionStart)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls ConvertDatetimeFieldsDateToValidWintidMinValueDate on each extra in place, before
        /// the extras' times are compared with statics.
        /// </summary>
        private static void ConvertOldExtraDateTimeToMinValueForWinTid(RelationCargoList<CalculationExtraCargo> extraList)
        {
            foreach (CalculationExtraCargo extra in extraList)
            {
                extra.ConvertDatetimeFieldsDateToValidWintidMinValueDate();
            }
        }

        /// <summary>
        /// Builds the static chain from times grouped by RowType. First-row times create the chain,
        /// second-row gant entries set FravaerSone on parts of it, and third-row limited flextime
        /// times and fourth-row times split statics at their times. The chain is relinked after the
        /// first two rows so the later splits compare against linked ends, then sorted and relinked
        /// once more at the end.
        /// </summary>
        protected List<CalculationStaticCargo> CreateStaticListFromCalculationTimes(List<CalculationTimesCargo> newTimes, List<CalculationGantTimeCargo> secondRowGantList, CalculationFormStrechsEnum calculationFormStrechs, DateTime calculationStrechsValue)
        {
            List<CalculationStaticCargo> retur = new List<CalculationStaticCargo>();
            List<CalculationTimesCargo> firstRowList = newTimes.FindAll(SearchByFirstRow);
            List<CalculationTimesCargo> secondRowList = newTimes.FindAll(SearchBySecondRow);
            List<CalculationTimesCargo> thirdRowList = newTimes.FindAll(SearchByThirdRow);
            List<CalculationTimesCargo> fourthRowList = newTimes.FindAll(SearchByFourthRow);

            int absenceZone = 0;

            DateTime startTimeTypeNullZone = DATETIME_MINVALUE_FOR_WINTID();

            // When stretching over the last day, the null-zone limit moves to the next day plus
            // StrechsLength; for example, 02:30 gives base plus 1 day 2h30m.
            if (calculationFormStrechs == CalculationFormStrechsEnum.OverLastDay)
            {
                startTimeTypeNullZone = DATETIME_MINVALUE_FOR_WINTID().AddDays(1).AddHours(calculationStrechsValue.Hour).AddMinutes(calculationStrechsValue.Minute);
            }
            if (firstRowList.Count > 0)
            {
                // absenceZone is 0 here, so every first-row static starts with FravaerSone 0 until
                // the second row changes it.
                ProcessFirstRow(calculationFormStrechs, retur, absenceZone, firstRowList, startTimeTypeNullZone);
            }

            if (secondRowList.Count > 0)
            {
                ProcessSecondRow(secondRowGantList, retur);
            }

            AdjustStaticFromToTimeAndZonesNr(retur, updateLastTime: false);

            if (thirdRowList.Count > 0)
            {
                retur = ProcessThirdRow(retur, thirdRowList);
            }

            if (fourthRowList.Count > 0)
            {
                retur = ProcessFourthRow(retur, fourthRowList);
            }

            retur.Sort(CompareCalculationStaticsByTimeDate);

            AdjustStaticFromToTimeAndZonesNr(retur, updateLastTime: false);


            return retur;
        }

        /// <summary>
        /// Splits statics at each fourth-row time. For every static that strictly contains the
        /// time, a copy running from that time to the static's end is added; sorting and relinking
        /// then cut the original so it ends where the copy begins. For example, a static from 08:00
        /// to 16:00 on day 0 and a time of 12:00 on day number 1 become 08:00 to 12:00 and 12:00 to
        /// 16:00.
        /// </summary>
        private List<CalculationStaticCargo> ProcessFourthRow(List<CalculationStaticCargo> retur, List<CalculationTimesCargo> fourthRowList)
        {
            List<CalculationStaticCargo> newZones = new List<CalculationStaticCargo>();
            foreach (var cargo in fourthRowList)
            {
                foreach (var staticCargo in retur)
                {
                    // Both sides are compared as full timestamps: the time is shifted by its
                    // 1-based day minus 1, and the static by its 0-based StartDag and SluttDag. A
                    // time exactly on a static's start or end splits nothing.
                    if (cargo.CalculationTimeFromTime.AddDays(cargo.CalculationTimeDayNumber - 1) > staticCargo.FraKlokke.AddDays(staticCargo.StartDag))
                    {
                        if (cargo.CalculationTimeFromTime.AddDays(cargo.CalculationTimeDayNumber - 1) < staticCargo.TilKlokke.AddDays(staticCargo.SluttDag))
                        {
                            CalculationStaticCargo tempStatic = new CalculationStaticCargo
                            {
                                SkjemaNr = staticCargo.SkjemaNr,
                                FraKlokke = cargo.CalculationTimeFromTime,
                                BerTidsTypeNr = staticCargo.BerTidsTypeNr,
                                DagNummer = cargo.CalculationTimeDayNumber - 1,
                                KaregoriNr = staticCargo.KaregoriNr,
                                StartDag = cargo.CalculationTimeDayNumber - 1,
                                FravaerSone = staticCargo.FravaerSone,
                                TilKlokke = staticCargo.TilKlokke,
                                SluttDag = staticCargo.SluttDag,
                                FleksSoneLor = staticCargo.FleksSoneLor
                            };
                            newZones.Add(tempStatic);
                        }
                    }
                    // The original static is always kept; only the copy is new.
                    newZones.Add(staticCargo);
                }

                newZones.Sort(CompareCalculationStaticsByTimeDate);
                AdjustStaticFromToTimeAndZonesNr(newZones, updateLastTime: false);
                // retur is replaced after each time, so later fourth-row times see the pieces made
                // by earlier ones.
                retur = new List<CalculationStaticCargo>(newZones);
                newZones = new List<CalculationStaticCargo>();
            }
            return retur;
        }

        /// <summary>
        /// Performs the same splitting as ProcessFourthRow, but only for limited flextime start and
        /// end times; other third-row types are ignored. The piece from a start time gets
        /// FleksSoneLor 1, the piece from an end time gets 0, and the piece before keeps its value.
        /// For example, a start at 10:00 and an end at 14:00 inside 08:00 to 16:00 give 08:00 to
        /// 10:00, then 10:00 to 14:00 with 1, then 14:00 to 16:00 with 0.
        /// </summary>
        private List<CalculationStaticCargo> ProcessThirdRow(List<CalculationStaticCargo> retur, List<CalculationTimesCargo> thirdRowList)
        {
            List<CalculationStaticCargo> newZones = new List<CalculationStaticCargo>();
            foreach (var cargo in thirdRowList)
            {
                if (cargo.TimeTypeNr == (int)CalculationTimesTypes.LimitedFlextimeStart || cargo.TimeTypeNr == (int)CalculationTimesTypes.LimitedFlextimeEnd)
                {
                    foreach (var staticCargo in retur)
                    {
                        if (cargo.CalculationTimeFromTime.AddDays(cargo.CalculationTimeDayNumber - 1) > staticCargo.FraKlokke.AddDays(staticCargo.StartDag))
                        {
                            if (cargo.CalculationTimeFromTime.AddDays(cargo.CalculationTimeDayNumber - 1) < staticCargo.TilKlokke.AddDays(staticCargo.SluttDag))
                            {
                                CalculationStaticCargo tempStatic = new CalculationStaticCargo
                                {
                                    SkjemaNr = staticCargo.SkjemaNr,
                                    FraKlokke = cargo.CalculationTimeFromTime,
                                    BerTidsTypeNr = staticCargo.BerTidsTypeNr,
                                    DagNummer = cargo.CalculationTimeDayNumber - 1,
                                    KaregoriNr = staticCargo.KaregoriNr,
                                    StartDag = cargo.CalculationTimeDayNumber - 1,
                                    FravaerSone = staticCargo.FravaerSone,
                                    TilKlokke = staticCargo.TilKlokke,
                                    SluttDag = staticCargo.SluttDag,
                                    FleksSoneLor = (cargo.TimeTypeNr == (int)CalculationTimesTypes.LimitedFlextimeStart) ? 1 : 0
                                };
                                newZones.Add(tempStatic);
                            }
                        }
                        newZones.Add(staticCargo);
                    }
                    newZones.Sort(CompareCalculationStaticsByTimeDate);
                    AdjustStaticFromToTimeAndZonesNr(newZones, updateLastTime: false);

                    retur = new List<CalculationStaticCargo>(newZones);
                    newZones = new List<CalculationStaticCargo>();
                }
            }
            return retur;
        }

        /// <summary>
        /// Chains first-row times into statics: each time that generates statics runs until the
        /// next one that does. The last static runs to the base date, with SluttDag 0 when
        /// stretching over the last day and 1 otherwise. Overtime times take the previous static's
        /// time type, and icon types take its category.
        /// </summary>
        private void ProcessFirstRow(CalculationFormStrechsEnum calculationFormStrechs,
            List<CalculationStaticCargo> retur, int absenceZone, List<CalculationTimesCargo> firstRowList,
            DateTime startTimeTypeNullZone)
        {
            // The Where predicate runs lazily as the loop advances, so the overtime check in
            // CalculationTimeGeneratesStatics sees statics added for earlier times in this same
            // loop.
            foreach (var cargo in firstRowList.Where(cargo => CalculationTimeGeneratesStatics(cargo, retur)))
            {
                // The end is looked up with the same predicate, so a skipped type such as a core
                // start never becomes the end of a static.
                CalculationTimesCargo nextTimeCargo = GetNextValidTimeCargo(firstRowList, firstRowList.IndexOf(cargo), retur);

                CalculationStaticCargo tempStatic = new CalculationStaticCargo
                {
                    SkjemaNr = cargo.SchemaNr,
                    FraKlokke = cargo.CalculationTimeFromTime,
                    BerTidsTypeNr = cargo.TimeTypeNr == (int)CalculationTimesTypes.OvertimeAfterWorkingtimeEnd && retur.Count > 0 //Added the count check because Offscheme with overtime wasnt being set
                       ? retur[retur.Count - 1].BerTidsTypeNr
                       : cargo.TimeTypeNr,
                    DagNummer = cargo.CalculationTimeDayNumber - 1,
                    KaregoriNr = CalculationGantTimeCargo.IsTypeGantIcon(cargo.TimeTypeNr) && retur.Count > 0 //Added the count check because Offscheme with overtime wasnt being set
                        ? retur[retur.Count - 1].KaregoriNr
                        : cargo.CategoryNr,
                    StartDag = cargo.CalculationTimeDayNumber - 1
                };

                if (nextTimeCargo == null)
                {
                    tempStatic.FravaerSone = absenceZone;
                    tempStatic.TilKlokke = DATETIME_MINVALUE_FOR_WINTID();
                    tempStatic.SluttDag = calculationFormStrechs == CalculationFormStrechsEnum.OverLastDay ? 0 : 1;
                }
                else
                {
                    tempStatic.FravaerSone = absenceZone;
                    tempStatic.TilKlokke = nextTimeCargo.CalculationTimeFromTime;
                    tempStatic.SluttDag = nextTimeCargo.CalculationTimeDayNumber - 1;
                }

                retur.Add(tempStatic);
            }

            // The caller calls this method only with a non-empty list, so index 0 exists.
            CalculationTimesCargo firstCalculationTimeCargo = firstRowList[0];

            if (calculationFormStrechs == CalculationFormStrechsEnum.OverLastDay)
            {
                // When stretching over the last day, the first entry's start time is overwritten
                // with the base date in the list passed in.
                firstCalculationTimeCargo.CalculationTimeFromTime = DATETIME_MINVALUE_FOR_WINTID();
            }
            else
            {
                // Otherwise, if every first-row time lies after the null-zone limit (the base date
                // here), a type-0 static is added from the limit up to the first time. The chain
                // is then re-sorted and relinked. For example, a first time of 06:00 on day number
                // 1 with a midnight base gives a type-0 static from the base to 06:00.
                if (firstRowList.Exists(delegate (CalculationTimesCargo cargo) { return cargo.CalculationTimeFromTime.AddDays(cargo.CalculationTimeDayNumber - 1) <= startTimeTypeNullZone; }) == false)
                {
                    // Nothing exists after or in the limit called startTime, start Time Type null zone session
                    CalculationStaticCargo tempStatic = new CalculationStaticCargo
                    {
                        SkjemaNr = firstCalculationTimeCargo.SchemaNr,
                        FraKlokke = startTimeTypeNullZone,
                        BerTidsTypeNr = 0,
                        DagNummer = firstCalculationTimeCargo.CalculationTimeDayNumber - 1,
                        KaregoriNr = 0,
                        StartDag = firstCalculationTimeCargo.CalculationTimeDayNumber - 1,
                        SluttDag = firstCalculationTimeCargo.CalculationTimeDayNumber - 1,
                        TilKlokke = firstCalculationTimeCargo.CalculationTimeFromTime,
                        FravaerSone = absenceZone
                    };
                    retur.Add(tempStatic);

                    retur.Sort(CompareCalculationStaticsByTimeDate);

                    AdjustStaticFromToTimeAndZonesNr(retur, updateLastTime: false);
                }
            }
        }

        /// <summary>
        /// Orders statics by adjusted start, then by adjusted end, so a shorter static that shares
        /// a start with a longer one comes first. AdjustStaticFromToTimeAndZonesNr relies on this
        /// when it moves the longer one's start.
        /// </summary>
        private static int CompareCalculationStaticsByTimeDate(CalculationStaticCargo x, CalculationStaticCargo y)
        {
            int comparison = x.FraKlokkeJustertForDato.CompareTo(y.FraKlokkeJustertForDato);
            if (comparison == 0)
            {
                comparison = x.TilKlokkeJustertForDato.CompareTo(y.TilKlokkeJustertForDato);
            }

            return comparison;
        }

        /// <summary>
        /// Relinks a sorted chain so that each static ends where the next one begins; when the next
        /// shares this static's start, it is first pushed to start at this static's end. The last
        /// static ends at the base date, with SluttDag 99 when updateLastTime is set. SoneNr is
        /// renumbered from 1 to n in list order. For example, A 08:00–10:00, B 08:00–12:00 and C
        /// from 12:00 become A 08:00–10:00, B 10:00–12:00 and C from 12:00 to the base, as zones 1,
        /// 2 and 3.
        /// </summary>
        private static void AdjustStaticFromToTimeAndZonesNr(List<CalculationStaticCargo> retur, bool updateLastTime)
        {
            int nextZone = 1;
            foreach (CalculationStaticCargo staticTemp in retur)
            {
                if (retur.IndexOf(staticTemp) < retur.Count - 1)
                {
                    int position = retur.IndexOf(staticTemp) + 1;
                    if (retur[position].FraKlokke == staticTemp.FraKlokke && retur[position].StartDag == staticTemp.StartDag)
                    {
                        retur[position].FraKlokke = staticTemp.TilKlokke;
                        retur[position].StartDag = staticTemp.SluttDag;
                    }
                    staticTemp.TilKlokke = retur[position].FraKlokke;
                    staticTemp.SluttDag = retur[position].StartDag;
                }
                else
                {
                    staticTemp.TilKlokke = DATETIME_MINVALUE_FOR_WINTID();
                    if (updateLastTime)
                    {
                        staticTemp.SluttDag = 99;
                    }
                }

                staticTemp.SoneNr = nextZone;
                nextZone++;
            }
        }

        /// <summary>
        /// For each second-row gant entry, finds the static that contains its adjusted start and
        /// marks or splits it according to CompareOverlap. The covered part gets FravaerSone 1 and
        /// the rest 0. For example, a static from 08:00 to 16:00 with an entry from 10:00 to 12:00
        /// becomes 08:00 to 10:00 with 0, 10:00 to 12:00 with 1, and 12:00 to 16:00 with 0. The two
        /// EndsAfter cases leave the static unchanged. New pieces are inserted right after the
        /// static they come from.
        /// </summary>
        private void ProcessSecondRow(IEnumerable<CalculationGantTimeCargo> secondRowGantList, List<CalculationStaticCargo> staticCargoes)
        {
            foreach (var gantCargo in secondRowGantList)
            {
                CalculationGantTimeCargo cargo = gantCargo;

                // Containment is half-open: the entry's start must be at or after the static's
                // start and before its end.
                CalculationStaticCargo calculationStaticCargoToSplitZone
                    = staticCargoes.Find(c =>
                        cargo.StartTimeAdjustedForDay >= c.FraKlokkeJustertForDato
                        && cargo.StartTimeAdjustedForDay < c.TilKlokkeJustertForDato);

                // Static collection is empty or the static to be updated is the last one
                bool isLastStatic = staticCargoes.IsNullOrEmpty() || calculationStaticCargoToSplitZone == staticCargoes[staticCargoes.Count - 1];

                if (calculationStaticCargoToSplitZone == null)
                {
                    // If no static contains the start, the whole build stops with a
                    // WinTidApplicationException naming this form's Nr.
                    throw new WinTidApplicationException($"Could not find the absence zone start, unable to process the second row settings on Calculation Schema {Nr}.");
                }
                // isLastStatic lets CompareOverlap compare against the stretched day boundary
                // instead of the last static's own end.
                switch (CompareOverlap(gantCargo, calculationStaticCargoToSplitZone, isLastStatic))
                {
                    case ZoneComparisonEnum.StartsOnEndsOn:
                        calculationStaticCargoToSplitZone.FravaerSone = 1;
                        break;

                    case ZoneComparisonEnum.StartsOnEndsBefore:
                        // The old end is saved before the static is shrunk, because the remainder
                        // piece needs it as its end.
                        var newTilKlokkeJustertForDato = calculationStaticCargoToSplitZone.TilKlokkeJustertForDato;
                        calculationStaticCargoToSplitZone.TilKlokkeJustertForDato = gantCargo.EndTimeAdjustedForDay;
                        calculationStaticCargoToSplitZone.FravaerSone = 1;

                        CalculationStaticCargo staticToSplit = new CalculationStaticCargo
                        {
                            SkjemaNr = calculationStaticCargoToSplitZone.SkjemaNr,
                            FraKlokkeJustertForDato = calculationStaticCargoToSplitZone.TilKlokkeJustertForDato,
                            TilKlokkeJustertForDato = newTilKlokkeJustertForDato,
                            BerTidsTypeNr = calculationStaticCargoToSplitZone.BerTidsTypeNr,
                            KaregoriNr = calculationStaticCargoToSplitZone.KaregoriNr,
                            FravaerSone = 0,
                            FleksSoneLor = calculationStaticCargoToSplitZone.FleksSoneLor
                        };

                        staticCargoes.Insert(staticCargoes.IndexOf(calculationStaticCargoToSplitZone) + 1, staticToSplit);

                        break;

                    case ZoneComparisonEnum.StartsAfterEndsOn:
                        calculationStaticCargoToSplitZone.TilKlokkeJustertForDato = gantCargo.StartTimeAdjustedForDay;
                        calculationStaticCargoToSplitZone.FravaerSone = 0;
                        CalculationStaticCargo absentPartAtEnd = new CalculationStaticCargo
                        {
                            SkjemaNr = calculationStaticCargoToSplitZone.SkjemaNr,
                            FraKlokkeJustertForDato = calculationStaticCargoToSplitZone.TilKlokkeJustertForDato,
                            TilKlokkeJustertForDato = gantCargo.EndTimeAdjustedForDay,
                            BerTidsTypeNr = calculationStaticCargoToSplitZone.BerTidsTypeNr,
                            KaregoriNr = calculationStaticCargoToSplitZone.KaregoriNr,
                            FravaerSone = 1,
                            FleksSoneLor = calculationStaticCargoToSplitZone.FleksSoneLor
                        };
                        staticCargoes.Insert(staticCargoes.IndexOf(calculationStaticCargoToSplitZone) + 1, absentPartAtEnd);

                        break;

                    case ZoneComparisonEnum.StartsAfterEndsBefore:
                        // The original is split into three pieces. It shrinks to end at the
                        // entry's start; the middle copy spans the entry with FravaerSone 1; the
                        // last copy runs from the entry's end to the saved old end.
                        CalculationStaticCargo absentMiddlePart = calculationStaticCargoToSplitZone.Copy();
                        CalculationStaticCargo partAfterEntry = calculationStaticCargoToSplitZone.Copy();

                        newTilKlokkeJustertForDato = calculationStaticCargoToSplitZone.TilKlokkeJustertForDato;
                        calculationStaticCargoToSplitZone.TilKlokkeJustertForDato = gantCargo.StartTimeAdjustedForDay;
                        calculationStaticCargoToSplitZone.FravaerSone = 0;

                        absentMiddlePart.FraKlokkeJustertForDato = gantCargo.StartTimeAdjustedForDay;
                        absentMiddlePart.TilKlokkeJustertForDato = gantCargo.EndTimeAdjustedForDay;
                        absentMiddlePart.FravaerSone = 1;

                        partAfterEntry.FraKlokkeJustertForDato = gantCargo.EndTimeAdjustedForDay;
                        partAfterEntry.TilKlokkeJustertForDato = newTilKlokkeJustertForDato;
                        partAfterEntry.FravaerSone = 0;

                        staticCargoes.Insert(staticCargoes.IndexOf(calculationStaticCargoToSplitZone) + 1, absentMiddlePart);
                        // Inserting after absentMiddlePart, found by IndexOf, keeps the order
                        // original, middle, after.
                        staticCargoes.Insert(staticCargoes.IndexOf(absentMiddlePart) + 1, partAfterEntry);
                        break;
                }
            }
        }

        /// <summary>
        /// Compare if a CalculationTimesCargo can be found in a CalculationStaticCargo and checks for overlap
        /// </summary>
        /// <param name="timeCargo">The Calculation Time tested in the overlap</param>
        /// <param name="staticCargo">The Calculation Static tested in the overlap</param>
        /// <param name="isLastStatic">If the staticCargo is the last element to be tested.</param>
        /// <returns></returns>
        public ZoneComparisonEnum CompareOverlap(CalculationGantTimeCargo timeCargo, CalculationStaticCargo staticCargo, bool isLastStatic)
        {
            // The end bound is normally the static's adjusted end. For the last static, when
            // DognUtvidelseMinus is 0, it is the day after the base plus DognUtvidelse's hours and
            // minutes; for example, 02:30 gives base plus 1 day 2h30m.
            DateTime dateTimeValue = staticCargo.TilKlokkeJustertForDato;
            if (isLastStatic && CalculationForm.DognUtvidelseMinus == 0)
            {
                dateTimeValue = DATETIME_MINVALUE_FOR_WINTID().AddDays(1).AddHours(CalculationForm.DognUtvidelse.Hour).AddMinutes(CalculationForm.DognUtvidelse.Minute);
            }

            // Unkown is returned only when the time starts before the static. ProcessSecondRow
            // never passes such a pair, because it picks a static whose start is at or before the
            // entry's start.
            ZoneComparisonEnum tipo = ZoneComparisonEnum.Unkown;

            // An equal start selects the StartsOn group and a later start the StartsAfter group.
            // Within each group, comparing the end with the bound decides between On, Before and
            // After.
            if (timeCargo.StartTimeAdjustedForDay == staticCargo.FraKlokkeJustertForDato)
            {
                if (timeCargo.EndTimeAdjustedForDay == dateTimeValue)
                {
                    tipo = ZoneComparisonEnum.StartsOnEndsOn;
                }
                else if (timeCargo.EndTimeAdjustedForDay < dateTimeValue)
                {
                    tipo = ZoneComparisonEnum.StartsOnEndsBefore;
                }
                else
                {
                    tipo = ZoneComparisonEnum.StartsOnEndsAfter;
                }
            }
            else if (timeCargo.StartTimeAdjustedForDay > staticCargo.FraKlokkeJustertForDato)
            {
                if (timeCargo.EndTimeAdjustedForDay == dateTimeValue)
                {
                    tipo = ZoneComparisonEnum.StartsAfterEndsOn;
                }
                else if (timeCargo.EndTimeAdjustedForDay < dateTimeValue)
                {
                    tipo = ZoneComparisonEnum.StartsAfterEndsBefore;
                }
                else
                {
                    tipo = ZoneComparisonEnum.StartsAfterEndsAfter;
                }
            }
            return tipo;
        }

        /// <summary>
        /// These are row filters for CreateStaticListFromCalculationTimes; each one matches a
        /// single RowType value.
        /// </summary>
        private static bool SearchByFirstRow(CalculationTimesCargo c)
        {
            if (c.RowType == GantTimeTypeRow.FirstRow)
            {
                return true;
            }

            return false;
        }

        private static bool SearchBySecondRow(CalculationTimesCargo c)
        {
            if (c.RowType == GantTimeTypeRow.SecondRow)
            {
                return true;
            }

            return false;
        }

        private static bool SearchByThirdRow(CalculationTimesCargo c)
        {
            if (c.RowType == GantTimeTypeRow.ThirdRow)
            {
                return true;
            }

            return false;

        }

        private static bool SearchByFourthRow(CalculationTimesCargo c)
        {
            if (c.RowType == GantTimeTypeRow.FourthRow)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Core, automatic in and out, and rounding-window times only feed rounding entries, so
        /// they never start or end a static. An overtime time generates a static only when no
        /// static already starts at its adjusted time.
        /// </summary>
        private static bool CalculationTimeGeneratesStatics(CalculationTimesCargo ct, List<CalculationStaticCargo> l)
        {
            bool returnValue = true;

            switch (ct.TimeTypeNr)
            {
                case (int)CalculationTimesTypes.CoretimeStart:
                case (int)CalculationTimesTypes.CoretimeEnd:
                case (int)CalculationTimesTypes.AutomaticInStemp:
                case (int)CalculationTimesTypes.AutomaticOutStemp:
                case (int)CalculationTimesTypes.RoundingBeforeAfter:
                    returnValue = false;
                    break;

                case (int)CalculationTimesTypes.OvertimeAfterWorkingtimeEnd:
                    returnValue = !l.Exists(c => c.FraKlokkeJustertForDato == ct.CalculationTimeFromTimeAdjustedForDate);
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Scans forward from index plus 1 using the same rule. It returns null when no later time
        /// qualifies, and the caller then closes the static at the base date.
        /// </summary>
        private static CalculationTimesCargo GetNextValidTimeCargo(List<CalculationTimesCargo> timeList, int index, List<CalculationStaticCargo> l)
        {

            for (int i = index + 1; i < timeList.Count; i++)
            {
                if (CalculationTimeGeneratesStatics(timeList[i], l))
                {
                    return timeList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// For each extra, every one of its five time slots for which ExtraTimeNumberDefault
        /// returns false splits the statics at the slot's from and to times. A sort and relink
        /// follow each slot, so the next slot compares against a linked chain. Extras are applied
        /// in list order, and each one sees the pieces made by earlier ones.
        /// </summary>
        protected static List<CalculationStaticCargo> ChangeStaticListByExtras(List<CalculationStaticCargo> calculationStaticList, RelationCargoList<CalculationExtraCargo> calculationExtraList, CalculationFormStrechsEnum calculationFormStrechs)
        {
            foreach (CalculationExtraCargo extraCargo in calculationExtraList)
            {
                if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.FirstTime))
                {
                    calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke1, extraCargo.BerTillTilKlokke1, extraCargo.BerTillDagnr1, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FirstTime), calculationFormStrechs);
                    calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
                    AdjustStaticFromToTimeAndZonesNr(calculationStaticList, updateLastTime: false);
                }

                if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.SecondTime))
                {
                    calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke2, extraCargo.BerTillTilKlokke2, extraCargo.BerTillDagnr2, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.SecondTime), calculationFormStrechs);
                    calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
                    AdjustStaticFromToTimeAndZonesNr(calculationStaticList, updateLastTime: false);
                }

                if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.ThirdTime))
                {
                    calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke3, extraCargo.BerTillTilKlokke3, extraCargo.BerTillDagnr3, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.ThirdTime), calculationFormStrechs);
                    calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
                    AdjustStaticFromToTimeAndZonesNr(calculationStaticList, updateLastTime: false);
                }

                if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.FourthTime))
                {
                    calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke4, extraCargo.BerTillTilKlokke4, extraCargo.BerTillDagnr4, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FourthTime), calculationFormStrechs);
                    calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
                    AdjustStaticFromToTimeAndZonesNr(calculationStaticList, updateLastTime: false);
                }

                if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.FifthTime))
                {
                    calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke5, extraCargo.BerTillTilKlokke5, extraCargo.BerTillDagnr5, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FifthTime), calculationFormStrechs);
                    calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
                    AdjustStaticFromToTimeAndZonesNr(calculationStaticList, updateLastTime: false);
                }
            }

            return calculationStaticList;
        }

        /// <summary>
        /// Cuts every static that strictly contains fromTime or toTime. The extra's days are
        /// 1-based and the static days 0-based, so fromDay 1 means day 0. For example, a static
        /// from 06:00 to 18:00 on day 0 with an extra from 08:00 to 10:00 on day 1 gives
        /// 06:00–08:00, 08:00–10:00 and 10:00–18:00. The original object keeps its end and becomes
        /// the last piece. A static with SluttDag 99 counts as running 99 days past its TilKlokke.
        /// </summary>
        protected static List<CalculationStaticCargo> SplitExistingStaticsByExtraCargoFromToTime(List<CalculationStaticCargo> calculationStaticList, DateTime fromTime, DateTime toTime, int fromDay, int toDay, CalculationFormStrechsEnum calculationFormStrechs)
        {
            List<CalculationStaticCargo> retur = new List<CalculationStaticCargo>();
            foreach (CalculationStaticCargo staticCargo in calculationStaticList)
            {
                // The end day is read once, before the static is cut, so both checks use the
                // original end even after FraKlokke and StartDag have moved.
                int szd = staticCargo.SluttDag;

                if (fromTime.AddDays(fromDay - 1) > staticCargo.FraKlokke.AddDays(staticCargo.StartDag))
                {
                    if (fromTime.AddDays(fromDay - 1) < staticCargo.TilKlokke.AddDays(szd))
                    {
                        CalculationStaticCargo returnZone = staticCargo.Copy();
                        returnZone.TilKlokke = fromTime;
                        returnZone.SluttDag = fromDay - 1;

                        staticCargo.StartDag = fromDay - 1;
                        staticCargo.DagNummer = fromDay - 1;
                        staticCargo.SluttDag = szd;
                        staticCargo.FraKlokke = fromTime;

                        retur.Add(returnZone);
                    }
                }

                // This check uses the start as already moved by a fromTime cut, so toTime must lie
                // after that cut to split the static again.
                if (toTime.AddDays(toDay - 1) > staticCargo.FraKlokke.AddDays(staticCargo.StartDag))
                {
                    if (toTime.AddDays(toDay - 1) < staticCargo.TilKlokke.AddDays(szd))
                    {
                        CalculationStaticCargo returnZoneBeforeToTime = staticCargo.Copy();
                        returnZoneBeforeToTime.StartDag = staticCargo.StartDag;
                        staticCargo.FraKlokke = toTime;
                        staticCargo.StartDag = toDay - 1;
                        staticCargo.DagNummer = toDay - 1;

                        returnZoneBeforeToTime.TilKlokke = toTime;
                        returnZoneBeforeToTime.SluttDag = toDay - 1;
                        returnZoneBeforeToTime.DagNummer = returnZoneBeforeToTime.StartDag;

                        retur.Add(returnZoneBeforeToTime);
                    }
                }

                retur.Add(staticCargo);
            }

            return retur;
        }

        /// <summary>
        /// For each extra, collects the SoneNr of every static whose end falls within any of the
        /// extra's five slots. It then makes one zone per collected number, carrying the extra's
        /// category, type, day flags and replacement category. SkDagNr always comes from the first
        /// slot's day, and SkDagtype is -1 when BerTillAlle is 1.
        /// </summary>
        protected List<CalculationZoneCargo> CreateZonesFromCalculationExtrasAndStatics(List<CalculationStaticCargo> calculationStaticList, RelationCargoList<CalculationExtraCargo> relationCargoList)
        {
            List<CalculationZoneCargo> calculationZoneCargosList = new List<CalculationZoneCargo>();

            foreach (CalculationExtraCargo extraCargo in relationCargoList)
            {
                // A fresh list is made for each extra, so a zone number appears at most once among
                // one extra's slots.
                List<int> strechsOverList = new List<int>();
                ZonesCalculationExtrasStrechsOver(extraCargo.BerTillFraKlokke1, extraCargo.BerTillTilKlokke1, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FirstTime), calculationStaticList, strechsOverList);
                ZonesCalculationExtrasStrechsOver(extraCargo.BerTillFraKlokke2, extraCargo.BerTillTilKlokke2, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.SecondTime), calculationStaticList, strechsOverList);
                ZonesCalculationExtrasStrechsOver(extraCargo.BerTillFraKlokke3, extraCargo.BerTillTilKlokke3, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.ThirdTime), calculationStaticList, strechsOverList);
                ZonesCalculationExtrasStrechsOver(extraCargo.BerTillFraKlokke4, extraCargo.BerTillTilKlokke4, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FourthTime), calculationStaticList, strechsOverList);
                ZonesCalculationExtrasStrechsOver(extraCargo.BerTillFraKlokke5, extraCargo.BerTillTilKlokke5, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FifthTime), calculationStaticList, strechsOverList);

                foreach (var zoneNo in strechsOverList)
                {
                    CalculationZoneCargo c = new CalculationZoneCargo
                    {
                        SkjemaNr = extraCargo.SkjemaNr,
                        SkKategori = extraCargo.KategoriNr,
                        SkTillTypeNr = extraCargo.BerTillTyperNr,
                        SkDagNr = extraCargo.BerTillDagnr1 - 1,
                        SkDagtype = extraCargo.BerTillAlle == 1 ? -1 : extraCargo.BerTillDagtype,
                        SkMandag = extraCargo.BerTillMandag,
                        SkTirsdag = extraCargo.BerTillTirsdag,
                        SkOnsdag = extraCargo.BerTillOnsdag,
                        SkTorsdag = extraCargo.BerTillTorsdag,
                        SkFredag = extraCargo.BerTillFredag,
                        SkLordag = extraCargo.BerTillLordag,
                        SkSondag = extraCargo.BerTillSondag,
                        ErstattKategoriNr = extraCargo.ErstattKategoriNr,
                        SkTidssoneNr = zoneNo
                    };

                    // The duplicate check spans all extras. Two extras that match on the fields
                    // ZoneExistsAlready compares throw an InvalidOperationException carrying the
                    // extra's name, even if their types differ.
                    if (ZoneExistsAlready(calculationZoneCargosList, c))
                        throw new InvalidOperationException(string.Format(WinTid.ExtraWithDuplicateZones, extraCargo.BerTillNavn));

                    calculationZoneCargosList.Add(c);
                }
            }

            return calculationZoneCargosList;
        }

        /// <summary>
        /// Compares the form, category, zone, day number, day type and the seven weekday flags.
        /// SkTillTypeNr and ErstattKategoriNr are not part of the match.
        /// </summary>
        private static bool ZoneExistsAlready(List<CalculationZoneCargo> calculationZoneCargosList, CalculationZoneCargo zone)
        {
            return calculationZoneCargosList.Exists(x =>
                x.SkjemaNr == zone.SkjemaNr &&
                x.SkKategori == zone.SkKategori &&
                x.SkTidssoneNr == zone.SkTidssoneNr &&
                x.SkDagNr == zone.SkDagNr &&
                x.SkDagtype == zone.SkDagtype &&
                x.SkMandag == zone.SkMandag &&
                x.SkTirsdag == zone.SkTirsdag &&
                x.SkOnsdag == zone.SkOnsdag &&
                x.SkTorsdag == zone.SkTorsdag &&
                x.SkFredag == zone.SkFredag &&
                x.SkLordag == zone.SkLordag &&
                x.SkSondag == zone.SkSondag
                );
        }

        /// <summary>
        /// Adds a static's SoneNr when its end falls in the half-open window (start, end] of the
        /// slot, after day shifts. SluttDag 99 becomes 1 for a day-1 slot and 2 otherwise. For
        /// example, slot 18:00–22:00 on day 1 takes statics on day 0 ending after 18:00 and at or
        /// before 22:00. Slot 22:00–06:00 on day 2 crosses midnight, so its start shifts by day
        /// minus 2, giving a window from 22:00 on day 0 to 06:00 on day 1.
        /// </summary>
        private static void ZonesCalculationExtrasStrechsOver(DateTime startTime, DateTime endTime, int day, IEnumerable<CalculationStaticCargo> originalCalculationStaticList, ICollection<int> strechsOverList)
        {
            foreach (CalculationStaticCargo staticTemp in originalCalculationStaticList)
            {
                int szd = staticTemp.SluttDag;

                if (szd == 99)
                {
                    szd = day == 1 ? 1 : 2;
                }

                if (staticTemp.TilKlokke.AddDays(szd) <= endTime.AddDays(day - 1))
                {
                    if (staticTemp.TilKlokke.AddDays(szd) > startTime.AddDays(startTime > endTime ? day - 2 : day - 1))
                    {
                        // Contains keeps each zone number once, even when two slots of the same
                        // extra cover it.
                        if (!strechsOverList.Contains(staticTemp.SoneNr))
                        {
                            strechsOverList.Add(staticTemp.SoneNr);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the cached result, building it on first use or when update is true. Building
        /// reorders the form's gant list and changes its extras. If the build throws, the cache is
        /// not replaced and the previous result stays.
        /// </summary>
        public ZonesAndStaticsCargo ZonesAndStatics(bool update = false)
        {
            if (_zonesAndStaticsCargo == null || update)
            {
                List<CalculationRoundingCargo> roundingList;
                List<CalculationExtraCargo> extraList;
                List<CalculationStaticCargo> staticList;
                List<CalculationZoneCargo> zoneList;
                List<CalculationTimesCargo> calculationTimesList;
                CreateZonesAndStaticsForCalculationForm(out roundingList, out extraList, out staticList, out zoneList, out calculationTimesList);

                
                _zonesAndStaticsCargo = new ZonesAndStaticsCargo(zoneList, calculationTimesList, staticList, roundingList, extraList);
            }
            return _zonesAndStaticsCargo;
        }
    }

}
