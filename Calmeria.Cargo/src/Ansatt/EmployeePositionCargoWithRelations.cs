/*
 * Bundles an employee position with its date-ranged relation lists (pfield filters, calendars,
 * shift plans, wage groups, fixed overtime codes, cost centres, jobs, extras and subgroups) so
 * they travel and are validated as one unit. Callers either wrap an existing position with lists
 * they already loaded, or start from empty lists through the other two constructors. The IsChanged
 * property hides the base one and reports a change if the position itself or any list changed. The
 * SelfValidation methods check each list's dates for duplicates, overlaps or reversed ranges, and
 * the factory methods deep-copy a position into a new, unsaved one.
 */
namespace Calmeria.Cargo.Ansatt
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.ShiftPlan;
    using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using Calmeria.Resources;
    using Microsoft.Practices.EnterpriseLibrary.Validation;
    using SupportLibrary.SupportLib;

    /// <summary>
    /// HasSelfValidation makes the Enterprise Library validator call every method marked
    /// SelfValidation below, each adding its findings to the shared ValidationResults.
    /// </summary>
    [Serializable]
    [HasSelfValidation]
    public class EmployeePositionCargoWithRelations : EmployeePositionCargo, IPositionDateCargo
    {
        /// <summary>
        /// Used as the key on both the parent result and each per-entry sub-result from the two
        /// cost centre validators, so all their errors land under one name.
        /// </summary>
        private const string AnsattKostnadsStedListKey = "AnsattKostnadsStedList";
        /// <summary>
        /// Same role as the key above, for the two job list validators.
        /// </summary>
        private const string AnsattJobbListKey = "AnsattJobbList";

        #region Private Variables
        /// <summary>
        /// Every list field is set by a constructor and is expected to be non-null afterwards,
        /// since IsChanged and the validators dereference them without checks. Only the shift plan
        /// list is replaced later, by SanitizeAsNewPosition.
        /// </summary>
        private RelationValueList<long, string, string> _employeePositionPfieldFilterList;

        /// <summary>
        /// Each triple holds a calendar id in Second and the date it takes effect in Third;
        /// CalendarOnDate and Validate_Ansatt_Kalender read only those two parts.
        /// </summary>
        private RelationValueList<long, int, DateTime> _ansattKalenderList;

        private GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> _ansattShiftPlanList;

        /// <summary>
        /// Same triple shape as the calendar list; Validate_Ansatt_Lonnsgruppe checks only Third
        /// for repeated dates.
        /// </summary>
        private RelationValueList<long, int, DateTime> _ansattLonnsgruppeList;

        private RelationCargoList<FastOvertidsKodeCargo> _ansattFastOvertidsKodeList;

        private RelationCargoList<AnsattKstedCargo> _ansattKostnadsStedList;

        private RelationCargoList<AnsattJobbCargo> _ansattJobbList;

        private RelationCargoList<AnsattTilleggCargo> _ansattTilleggList;

        private RelationValueList<long, int, int> _subGroupsList;
        #endregion

        #region Construktors og override methods
        /// <summary>
        /// Copies every scalar value from position into the base constructor and keeps the given
        /// lists by reference, so changes made through this object's list properties reach the
        /// caller's list instances.
        /// </summary>
        public EmployeePositionCargoWithRelations(
            EmployeePositionCargo position,
            RelationValueList<long, string, string> employeePositionPfieldFilterList,
            RelationValueList<long, int, DateTime> ansattKalenderList,
            GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> ansattShiftPlanList,
            RelationValueList<long, int, DateTime> ansattLonnsgruppeList,
            RelationCargoList<FastOvertidsKodeCargo> ansattFastOvertidsKodeList,
            RelationCargoList<AnsattKstedCargo> ansattKostnadsStedList,
            RelationCargoList<AnsattJobbCargo> ansattJobbList,
            RelationCargoList<AnsattTilleggCargo> ansattTilleggList,
            RelationValueList<long, int, int> subGroupsList)
            : base(
                position.PositionId, position.ExternalPositionId, position.CorrelationId, position.IsDeleted, position.CardNumber, position.AccessGroupId,
                position.CanEnterQuantityAndDefects,
                position.CanFinishJob, position.CompanyId, position.CostCenterId,
                position.CostCenterType, position.DefaultJobSelection, position.DepartmentId,
                position.EmployeeId, position.EndDate, position.LastChangeDate,
                position.LastChangedBy, position.ManagerEmployeeId, position.Pfield1Id,
                position.Pfield2Id, position.Pfield3Id, position.Pfield4Id, position.Pfield5Id,
                position.PositionCategoryId,
                position.ProjectSetupId, position.SalaryId, position.SalaryTableId,
                position.SetupId, position.StartDate,
                position.VariableExtrasDefaultType, position.WintidofficeAccess, position.WorkingPercentage,
                position.HourlyWage,
                position.Description, position.IsPrimaryPosition,
                position.JobChoiceMethod,
                position.WeekWorkHours, true)
        {
            _employeePositionPfieldFilterList = employeePositionPfieldFilterList;

            _ansattKalenderList = ansattKalenderList;

            _ansattShiftPlanList = ansattShiftPlanList;

            _ansattLonnsgruppeList = ansattLonnsgruppeList;

            _ansattFastOvertidsKodeList = ansattFastOvertidsKodeList;

            _ansattKostnadsStedList = ansattKostnadsStedList;

            _ansattJobbList = ansattJobbList;

            _ansattTilleggList = ansattTilleggList;

            _subGroupsList = subGroupsList;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not set IsNew or the base change
        /// flag here; it only makes sure every list exists.
        /// </summary>
        public EmployeePositionCargoWithRelations(int employeeId, DateTime startDate)
            : base(employeeId, startDate)
        {
            InitializeLists();
        }

        /// <summary>
        /// Marks the instance as new and sets the base change flag, so the combined IsChanged is
        /// true even before any list is touched.
        /// </summary>
        public EmployeePositionCargoWithRelations()
        {
            InitializeLists();

            IsNew = true;
            base.IsChanged = true;
        }

        /// <summary>
        /// Gives every relation list an empty instance, which is what lets IsChanged and the
        /// validators run on an instance built without loaded relations.
        /// </summary>
        private void InitializeLists()
        {
            _employeePositionPfieldFilterList = new RelationValueList<long, string, string>();

            _ansattKalenderList = new RelationValueList<long, int, DateTime>();

            _ansattShiftPlanList = new GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo>();

            _ansattLonnsgruppeList = new RelationValueList<long, int, DateTime>();

            _ansattFastOvertidsKodeList = new RelationCargoList<FastOvertidsKodeCargo>();

            _ansattKostnadsStedList = new RelationCargoList<AnsattKstedCargo>();

            _ansattJobbList = new RelationCargoList<AnsattJobbCargo>();

            _ansattTilleggList = new RelationCargoList<AnsattTilleggCargo>();

            _subGroupsList = new RelationValueList<long, int, int>();
        }

        /// <summary>
        /// Replaces the shift plan list with a fresh empty instance instead of clearing it, and
        /// blanks the description; all other lists and position values are kept.
        /// </summary>
        public void SanitizeAsNewPosition()
        {
            _ansattShiftPlanList = new GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo>();
            Description = "";
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base member: code holding this
        /// object through an EmployeePositionCargo reference reads only the base flag and misses
        /// list changes.
        /// </summary>
        public new bool IsChanged
        {
            get
            {
                return (
                    base.IsChanged || 
                    _employeePositionPfieldFilterList.IsChanged ||
                    _ansattKalenderList.IsChanged ||
                    _ansattShiftPlanList.IsChanged ||
                    _ansattLonnsgruppeList.IsChanged ||
                    _ansattFastOvertidsKodeList.IsChanged ||
                    _ansattKostnadsStedList.IsChanged ||
                    _ansattJobbList.IsChanged ||
                    _ansattTilleggList.IsChanged ||
                    _subGroupsList.IsChanged);
            }
        }
        #endregion

        #region Properties

        public RelationValueList<long, string, string> EmployeePositionPfieldFilterList => _employeePositionPfieldFilterList;

        public RelationValueList<long, int, DateTime> AnsattKalenderList => _ansattKalenderList;

        public GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> AnsattShiftPlanList => _ansattShiftPlanList;

        public RelationValueList<long, int, DateTime> AnsattLonnsgruppeList => _ansattLonnsgruppeList;

        public RelationCargoList<FastOvertidsKodeCargo> AnsattFastOvertidsKodeList => _ansattFastOvertidsKodeList;

        public RelationCargoList<AnsattKstedCargo> AnsattKostnadsStedList => _ansattKostnadsStedList;

        public RelationCargoList<AnsattJobbCargo> AnsattJobbList => _ansattJobbList;

        public RelationCargoList<AnsattTilleggCargo> AnsattTilleggList => _ansattTilleggList;

        /// <summary>
        /// Tidsstyringsgrupper
        /// </summary>
        public RelationValueList<long, int, int> SubGroupsList => _subGroupsList;

        #endregion

        /// <summary>
        /// Returns the calendar in effect on date: the entry with the latest start date on or
        /// before it. Example: entries (5, 1 Jan) and (7, 1 Mar) give 5 for 15 Feb, 7 for 1 Mar,
        /// and null for 31 Dec of the year before. The comparison includes the time of day.
        /// </summary>
        public int? CalendarOnDate(DateTime date)
        {
            int? calendarId = null;

            // OrderByDescending is stable, so if two entries share the winning date the one
            // earlier in the list is chosen; Validate_Ansatt_Kalender reports such duplicates.
            var triple = AnsattKalenderList.Where(x => x.Third <= date).OrderByDescending(x => x.Third).FirstOrDefault();
            // FirstOrDefault yields the default triple when no entry starts on or before date, and
            // that case leaves calendarId null.
            if (triple != default(Triple<long, int, DateTime>))
            {
                calendarId = triple.Second;
            }

            return calendarId;
        }

        /// <summary>
        /// Reports one result for the whole calendar list when two or more entries share the exact
        /// same start DateTime; entries that differ only in time of day are not counted as
        /// duplicates.
        /// </summary>
        [SelfValidation]
        public void Validate_Ansatt_Kalender(ValidationResults results)
        {
            bool duplicates = false;

            // Only whether a date was already seen matters here; the stored counts are not read
            // after the loop.
            Dictionary<DateTime, int> countPerDate = new Dictionary<DateTime, int>();
            foreach (var date in _ansattKalenderList.Select(triple => triple.Third))
            {
                if (countPerDate.ContainsKey(date))
                {
                    countPerDate[date] += 1;
                    duplicates = true;
                }
                else
                {
                    countPerDate.Add(date, 1);
                }
            }

            if (duplicates)
            {
                // A single result points at the list itself rather than at the repeated entries,
                // under the "EmployeeCalendar" key.
                ValidationResult validationResult = new ValidationResult(
                    WinTid.Validation_DuplicateDateNotAllowedInList,
                    _ansattKalenderList, "EmployeeCalendar", null, null);
                results.AddResult(validationResult);
            }
        }


        /// <summary>
        /// Same exact-DateTime duplicate check as the calendar validator, applied to the Third
        /// value of the wage group triples and reported under "EmployeeWageGroup".
        /// </summary>
        [SelfValidation]
        public void Validate_Ansatt_Lonnsgruppe(ValidationResults results)
        {
            bool duplicates = false;

            Dictionary<DateTime, int> countPerDate = new Dictionary<DateTime, int>();
            foreach (var date in _ansattLonnsgruppeList.Select(triple => triple.Third))
            {
                if (countPerDate.ContainsKey(date))
                {
                    countPerDate[date] += 1;
                    duplicates = true;
                }
                else
                {
                    countPerDate.Add(date, 1);
                }
            }

            if (duplicates)
            {
                ValidationResult validationResult = new ValidationResult(
                    WinTid.Validation_DuplicateDateNotAllowedInList,
                    _ansattLonnsgruppeList, "EmployeeWageGroup", null, null);
                results.AddResult(validationResult);
            }
        }

        /// <summary>
        /// Flags the fixed overtime list when two codes have the same OvertidsKodeFraDato, reported
        /// as one result under "EmployeeFixedOvertime".
        /// </summary>
        [SelfValidation]
        public void Validate_Ansatt_Overtidskode(ValidationResults results)
        {
            bool duplicates = false;

            Dictionary<DateTime, int> countPerDate = new Dictionary<DateTime, int>();
            foreach (var date in _ansattFastOvertidsKodeList.Select(kode => kode.OvertidsKodeFraDato))
            {
                if (countPerDate.ContainsKey(date))
                {
                    countPerDate[date] += 1;
                    duplicates = true;
                }
                else
                {
                    countPerDate.Add(date, 1);
                }
            }

            if (duplicates)
            {
                ValidationResult validationResult = new ValidationResult(
                    WinTid.Validation_DuplicateDateNotAllowedInList,
                    _ansattFastOvertidsKodeList, "EmployeeFixedOvertime", null, null);
                results.AddResult(validationResult);
            }
        }

        #region Ansatt kostnadsted
        /// <summary>
        /// Compares every pair of cost centre entries of the same KstedType and collects both
        /// entries of each pair whose date ranges meet, counting whole dates only. Example: 1–10
        /// Jan and 10–20 Jan overlap because they share 10 Jan; 1–10 Jan and 11–20 Jan do not.
        /// </summary>
        [SelfValidation]
        public void ValidateAnsattKostnadstedListNoOverlappingDates(ValidationResults results)
        {
            var overlappingFromAndToDatesFound = new List<AnsattKstedCargo>();

            // The outer loop runs over a copy while the inner loop reads the live list, so the two
            // loops do not share one enumeration of the same collection.
            var ansattKostnadsstedListCopy = AnsattKostnadsStedList.Copy();

            foreach (var ansattkstedCargo in ansattKostnadsstedListCopy)
            {
                // To dates is always set and the value of null is swapped to DateTime.Maxdate.
                var toDate = ansattkstedCargo.GetKstedTilDato();

                foreach (var anotherAnsattkstedCargo in _ansattKostnadsStedList)
                {
                    // To dates is always set and the value of null is swapped to DateTime.Maxdate.
                    var anotherToDate = anotherAnsattkstedCargo.GetKstedTilDato();

                    // Skip the current one. We don't need to check against itself.
                    if (ansattkstedCargo.Equals(anotherAnsattkstedCargo)) continue;
                    
                    // No overlap. Move to the next date.
                    if (anotherToDate.Date < ansattkstedCargo.KstedFraDato.Date) continue;
                    // Together with the check above, this skips ranges that lie wholly before or
                    // wholly after the current one; whatever passes shares at least one date.
                    if (anotherAnsattkstedCargo.KstedFraDato.Date > toDate.Date) continue;                    

                    // If the types do not match there is no overlap. We move on to the next date.
                    if (ansattkstedCargo.KstedType != anotherAnsattkstedCargo.KstedType) continue;

                    // Each pair is met twice, once from each side, so these Contains checks keep
                    // every entry in the result only once.
                    if (overlappingFromAndToDatesFound.Contains(ansattkstedCargo) == false)
                    {
                        overlappingFromAndToDatesFound.Add(ansattkstedCargo);
                    }

                    if (overlappingFromAndToDatesFound.Contains(anotherAnsattkstedCargo) == false)
                    {
                        overlappingFromAndToDatesFound.Add(anotherAnsattkstedCargo);
                    }
                }
            }

            if (overlappingFromAndToDatesFound.Count > 0)
            {
                // One sub-result per overlapping entry lets a caller mark the exact rows, while
                // the parent result refers to the whole list.
                var subResults = overlappingFromAndToDatesFound.Select(
                    cargo => new ValidationResult(WinTid.Validation_OverlappingDatesNotAllowed, cargo,
                        AnsattKostnadsStedListKey, null, null)).ToList();

                var validationResult = new ValidationResult(
                    WinTid.Validation_OverlappingDatesNotAllowed,
                    AnsattKostnadsStedList, AnsattKostnadsStedListKey, null, null, subResults);
                results.AddResult(validationResult);
            }
        }

        /// <summary>
        /// Collects cost centre entries whose from-date is after their to-date, comparing full
        /// DateTime values rather than only the date part used by the overlap check.
        /// </summary>
        [SelfValidation]
        public void ValidateAnsattKostnadstedListFromDateEqualOrSmallerThanToDate(ValidationResults results)
        {
            var fromDatesGreaterThanToDate = new List<AnsattKstedCargo>();

            foreach (var ansattkstedCargo in AnsattKostnadsStedList)
            {
                if (ansattkstedCargo.KstedFraDato <= ansattkstedCargo.KstedTilDato) continue;
                // A to-date equal to PublicConstants.DATETIME_MINVALUE_FOR_WINTID() is accepted
                // even though it is earlier than the from-date; this is the same value
                // CreateNewBorderingPositionWithData gives EndDate.
                if (ansattkstedCargo.KstedTilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()) continue;

                fromDatesGreaterThanToDate.Add(ansattkstedCargo);
            }

            if (fromDatesGreaterThanToDate.Count > 0)
            {
                var subResults = new List<ValidationResult>();

                foreach (var ansattKstedCargo in fromDatesGreaterThanToDate)
                {
                    subResults.Add(new ValidationResult(WinTid.Validation_FromDateCannotBeGreaterThanToDate,
                        ansattKstedCargo, AnsattKostnadsStedListKey, null, null));
                }

                var validationResult = new ValidationResult(WinTid.Validation_FromDateCannotBeGreaterThanToDate,
                    AnsattKostnadsStedList,
                    AnsattKostnadsStedListKey, null, null, subResults);
                results.AddResult(validationResult);
            }
        }
        #endregion

        #region Ansatt Jobb
        /// <summary>
        /// Same pairwise overlap check as for cost centres, but without comparing any type, so any
        /// two job entries whose date ranges share a date are both reported.
        /// </summary>
        [SelfValidation]
        public void ValidateAnsattJobbListNoOverlappingDates(ValidationResults results)
        {
            var overlappingFromAndToDatesFound = new List<AnsattJobbCargo>();

            var ansattJobblistCopy = _ansattJobbList.Copy();

            foreach (var ansattjobbCargo in ansattJobblistCopy)
            {
                // To dates is always set and the value of null is swapped to DateTime.Maxdate.
                var toDate = ansattjobbCargo.GetJobbTilDato();

                foreach (var anotherAnsattjobbCargo in _ansattJobbList)
                {
                    // To dates is always set and the value of null is swapped to DateTime.Maxdate.
                    var anotherToDate = anotherAnsattjobbCargo.GetJobbTilDato();

                    // Skip the current one. We don't need to check against itself.
                    if (ansattjobbCargo.Equals(anotherAnsattjobbCargo)) continue;
                    
                    // No overlap. Move to the next date.
                    if (anotherToDate.Date < ansattjobbCargo.JobbFraDato.Date) continue;
                    // Ranges that touch on one date count as overlapping, the same rule as in the
                    // cost centre check.
                    if (anotherAnsattjobbCargo.JobbFraDato.Date > toDate.Date) continue;

                    if (overlappingFromAndToDatesFound.Contains(ansattjobbCargo) == false)
                    {
                        overlappingFromAndToDatesFound.Add(ansattjobbCargo);
                    }

                    if (overlappingFromAndToDatesFound.Contains(anotherAnsattjobbCargo) == false)
                    {
                        overlappingFromAndToDatesFound.Add(anotherAnsattjobbCargo);
                    }
                }
            }

            // Returns early when nothing overlaps, so no empty parent result is added.
            if (overlappingFromAndToDatesFound.Count <= 0) return;

            var subResults = overlappingFromAndToDatesFound.Select(
                cargo => new ValidationResult(WinTid.Validation_OverlappingDatesNotAllowed, cargo,
                    AnsattJobbListKey, null, null)).ToList();

            var validationResult = new ValidationResult(
                WinTid.Validation_OverlappingDatesNotAllowed,
                AnsattJobbList, AnsattJobbListKey, null, null, subResults);
            results.AddResult(validationResult);
        }

        /// <summary>
        /// Same reversed-range rule as for cost centres: a from-date later than the to-date is an
        /// error unless the to-date is the WinTid minimum value.
        /// </summary>
        [SelfValidation]
        public void ValidateAnsattJobbListFromDateEqualOrSmallerThanToDate(ValidationResults results)
        {
            var fromDatesGreaterThanToDate = new List<AnsattJobbCargo>();

            foreach (var ansattJobbCargo in AnsattJobbList)
            {
                if (ansattJobbCargo.JobbFraDato <= ansattJobbCargo.JobbTilDato) continue;
                if (ansattJobbCargo.JobbTilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()) continue;

                fromDatesGreaterThanToDate.Add(ansattJobbCargo);
            }

            if (fromDatesGreaterThanToDate.Count <= 0) return;

            var subResults = new List<ValidationResult>();

            // The loop variable is named after cost centres but holds job entries; each becomes
            // its own sub-result under the job list key.
            foreach (var ansattKstedCargo in fromDatesGreaterThanToDate)
            {
                subResults.Add(new ValidationResult(WinTid.Validation_FromDateCannotBeGreaterThanToDate,
                    ansattKstedCargo, AnsattJobbListKey, null, null));
            }

            var validationResult = new ValidationResult(WinTid.Validation_FromDateCannotBeGreaterThanToDate,
                AnsattJobbList,
                AnsattJobbListKey, null, null, subResults);
            results.AddResult(validationResult);
        }
        #endregion

        /// <summary>
        /// Builds an unsaved position from original with a new start date and primary flag. The
        /// optional identifiers override the copied ones, and externalPositionId defaults to null.
        /// </summary>
        public static EmployeePositionCargoWithRelations CreateNewPosition(
            EmployeePositionCargoWithRelations original,
            DateTime newStartDate,
            bool isPrimaryPosition,
            string correlationId = "__default",
            string externalPositionId = null)
        {
            // A new primary position may not start on the same date as the primary position it
            // copies; any other mix of flags and dates is allowed.
            if (isPrimaryPosition && original.IsPrimaryPosition && newStartDate == original.StartDate)
            {
                var e = new ValidationException(WinTid.Validation_NewPositionStartDate_MustBeDifferentFrom_OriginalPositionStartDate);
                // Gives callers the resource key as well as the message text, so they can identify
                // the error without parsing the message.
                e.ResourceName = nameof(WinTid.Validation_NewPositionStartDate_MustBeDifferentFrom_OriginalPositionStartDate);
                throw e;
            }

            // The copy already has PositionId -1, IsNew set, and empty extras and shift plan
            // lists; the lines below only override the caller-supplied values.
            EmployeePositionCargoWithRelations newPosition = original.CreateNewPositionFromExisting();

            newPosition.StartDate = newStartDate;
            newPosition.IsPrimaryPosition = isPrimaryPosition;
            newPosition.CorrelationId = correlationId;
            newPosition.ExternalPositionId = externalPositionId;

            // A primary copy keeps the original card number; a secondary one gets long.MinValue.
            if (isPrimaryPosition == false)
            {
                // Non primary position must have negative card number as the we are inserting a secondary position.
                newPosition.CardNumber = long.MinValue;
            }

            return newPosition;
        }

        /// <summary>
        /// Copies this position, including its start date, and sets EndDate to
        /// PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), the to-date value the date-range
        /// validators accept.
        /// </summary>
        public EmployeePositionCargoWithRelations CreateNewBorderingPositionWithData()
        {
            EmployeePositionCargoWithRelations newPosition = CreateNewPositionFromExisting();
            newPosition.EndDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            return newPosition;
        }

        /// <summary>
        /// Shared by both factory methods: deep-copies this instance with all its lists, then
        /// removes what must not carry over to a new position. The source instance is left
        /// unchanged.
        /// </summary>
        private EmployeePositionCargoWithRelations CreateNewPositionFromExisting()
        {
            EmployeePositionCargoWithRelations newPosition = this.DeepCopy();

            newPosition.ExternalPositionId = null;
            // Together with IsNew, a PositionId of -1 marks the copy as not yet stored, and
            // clearing ExternalPositionId stops it from taking over the source's external
            // identity.
            newPosition.PositionId = -1;
            newPosition.IsNew = true;

            // Extras and shift plans are emptied on the copy, while calendars, wage groups,
            // overtime codes, cost centres, jobs, filters and subgroups are kept as copied.
            newPosition.AnsattTilleggList.Clear();
            newPosition.AnsattShiftPlanList.Clear(true);

            return newPosition;
        }
    }
}
