/*
 * Prepares an imported employee position before it is saved: wage group and calendar entries that
 * arrive without a date (DateTime.MinValue) are moved onto the position start date, a newly
 * imported main cost center is fitted into the existing cost center timeline, and entries on an
 * existing position's old start date follow that date when it moves earlier.
 * FixDatesOnEmployeeCalendarWageGroupAndFixedOverTime is the entry point and runs these steps in a
 * fixed order, editing the position's lists in place. Conflicts are settled by an
 * EmployeeImportCalendarListSetting from the support data: Default throws a ValidationException,
 * Ignore drops the incoming entry, and Overwrite replaces the existing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Exceptions;

using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Service.Ansatt;
using EmployeeImportSupportData = Calmeria.Cargo.Integration.Import.ImportCargo.EmployeeImportSupportData;

namespace Calmeria.Service.Integration.Import.Employee
{
    [LogAttribute]
    public abstract partial class EmployeeImportHelper
    {
        /// <summary>
        /// Entry point for one position; a null position is a no-op. The start-date shift runs
        /// after the undated-entry steps, so an entry just moved onto the new start date keeps an
        /// entry on the old start date from being moved there.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void FixDatesOnEmployeeCalendarWageGroupAndFixedOverTime(EmployeeCargo originalEmployee, EmployeePositionCargoWithRelations position, EmployeeImportSupportData supportData)
        {
            if (position is null) return;

            // Decided before any list is edited: the position must already be saved and belong to
            // the original employee for the start-date comparison below to make sense.
            var isExistingPosition = !position.IsNew && originalEmployee.AllPositionIds.Any(x => x == position.PositionId);

            UpdateWageIdFromDatesThatShouldBeSetToPositionStartDate(position, supportData);
            UpdateEmployeeCalendarFromDatesThatShouldBeSetToPositionStartDate(position, supportData);
            UpdateFixedOvertimeFromDatesThatShouldBeSetToPositionStartDate(position);
            UpdateEmployeeCostCenterList(position, supportData);

            if (isExistingPosition)
            {
                // First assumes the id is present, which the isExistingPosition check above
                // guarantees.
                var originalPositionStartDate = originalEmployee.AllPositions.First(x => x.PositionId == position.PositionId).StartDate;
                // Only an earlier start triggers the shift; a later or unchanged start date leaves
                // the entries where they are.
                if (position.StartDate < originalPositionStartDate)
                {
                    UpdateDatesOnCalendarWageGroupAndFixedOverTimeBasedOnPositionStartdateMoving(position, originalPositionStartDate);
                }
            }
        }

        /// <summary>
        /// Fits at most one new main cost center (type 0) into the existing main ones.
        /// SingleOrDefault throws if the import carries more than one new main cost center.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateEmployeeCostCenterList(EmployeePositionCargoWithRelations position, EmployeeImportSupportData supportData)
        {
            var mainCostCenters = position.AnsattKostnadsStedList.Where(x => x.KstedType == 0).ToList();
            var newCostCenter = mainCostCenters.SingleOrDefault(x => x.IsNew);
            if (newCostCenter is null) return;

            // A new cost center without a start date starts with the position, so the overlap
            // tests below compare real dates.
            UpdateCostCenterStartDateIfNotIncludedInImport(position, newCostCenter);

            // A new position always overwrites; only existing positions consult the configured
            // cost center setting.
            var action = position.IsNew
                ? EmployeeImportCalendarListSetting.Overwrite
                : supportData.EmployeeImportCostCenterSetting;

            // Entries that start before the new one and still run on its start date; these are cut
            // short rather than removed.
            var earlierToEnd = mainCostCenters
                .Where(x => x.KstedFraDato < newCostCenter.KstedFraDato && x.GetKstedTilDato() >= newCostCenter.KstedFraDato && !x.Equals(newCostCenter))
                .ToList();

            // Entries starting on or after the new one's start are replaced entirely by it.
            var toRemove = mainCostCenters
                .Where(x => x.KstedFraDato >= newCostCenter.KstedFraDato && !x.Equals(newCostCenter))
                .ToList();

            // No overlap means the new cost center is simply kept as imported.
            if (earlierToEnd.Count == 0 && toRemove.Count == 0) return;

            ThrowIfOverlapsAndDefaultSetting(action, earlierToEnd, newCostCenter, toRemove);

            // Ignore keeps the existing timeline and drops the incoming cost center, even when the
            // overlapping entries have the same number.
            if (action == EmployeeImportCalendarListSetting.Ignore)
            {
                position.AnsattKostnadsStedList.Remove(newCostCenter);
                return;
            }

            // Reached for Overwrite, and for Default when every overlapping entry has the same
            // number. Later entries are removed even when the helper dropped the new cost center.
            HandleOverwriteOfEarlierCostCenters(position, earlierToEnd, newCostCenter);
            toRemove.ForEach(x => position.AnsattKostnadsStedList.Remove(x));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateCostCenterStartDateIfNotIncludedInImport(EmployeePositionCargoWithRelations position, AnsattKstedCargo newCostCenter)
        {
            if (newCostCenter.KstedFraDato == DateTime.MinValue)
            {
                newCostCenter.KstedFraDato = position.StartDate;
            }
        }

        /// <summary>
        /// Single requires exactly one overlapping earlier entry; two or more throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void HandleOverwriteOfEarlierCostCenters(EmployeePositionCargoWithRelations position, List<AnsattKstedCargo> earlierToEnd, AnsattKstedCargo newCostCenter)
        {
            if (earlierToEnd.Count > 0)
            {
                // If the earlier entry already has the same number, it absorbs the new one: its
                // end date is set to the WINTID minimum constant and the duplicate new entry is
                // removed.
                if (earlierToEnd.Exists(x => x.KstedNr == newCostCenter.KstedNr))
                {
                    earlierToEnd.Single().KstedTilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                    position.AnsattKostnadsStedList.Remove(newCostCenter);
                    return;
                }

                // Otherwise the earlier entry now ends the day before the new one starts, so the
                // two ranges touch without overlapping.
                earlierToEnd.Single().KstedTilDato = newCostCenter.KstedFraDato.AddDays(-1);
            }
        }

        /// <summary>
        /// Under Default, overlaps are allowed only with entries that have the new cost center's
        /// number. Any other number throws, and the message lists every conflicting entry with its
        /// date range.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ThrowIfOverlapsAndDefaultSetting(EmployeeImportCalendarListSetting action, List<AnsattKstedCargo> earlierToEnd, AnsattKstedCargo newCostCenter, List<AnsattKstedCargo> toRemove)
        {
            if (action == EmployeeImportCalendarListSetting.Default)
            {
                if (earlierToEnd.Exists(x => x.KstedNr != newCostCenter.KstedNr) ||
                    toRemove.Exists(x => x.KstedNr != newCostCenter.KstedNr))
                {
                    throw new ValidationException($"Importing new cost center {newCostCenter.KstedNr} starting on {newCostCenter.KstedFraDato} conflicts with " +
                        "some existing cost centers with different ids. Since wt_system.emp_import_costcenter_setting is not set or set to Default, this fails. Existing Cost Centers: " +
                        string.Join(Environment.NewLine, toRemove.Union(earlierToEnd).Select(x => $"{x.KstedNr}: {x.KstedFraDato} - {x.KstedTilDato}")));
                }
            }
        }

        /// <summary>
        /// Moves the entry in each list that sat on the old start date to the new start date, but
        /// only when nothing is already on the new date. Single throws if more than one entry sits
        /// on the old date.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateDatesOnCalendarWageGroupAndFixedOverTimeBasedOnPositionStartdateMoving(EmployeePositionCargoWithRelations position, DateTime originalPositionStartDate)
        {
            if (position.AnsattKalenderList.Any(x => x.Third == originalPositionStartDate) &&
                position.AnsattKalenderList.All(x => x.Third != position.StartDate))
            {
                var calendar = position.AnsattKalenderList.Single(x => x.Third == originalPositionStartDate);
                position.AnsattKalenderList.Remove(calendar);
                // A new triple replaces the old one, keeping its first two values and taking the
                // new start date.
                position.AnsattKalenderList.Add(new Triple<long, int, DateTime>(calendar.First, calendar.Second, position.StartDate));
            }

            if (position.AnsattLonnsgruppeList.Any(x => x.Third == originalPositionStartDate) &&
                position.AnsattLonnsgruppeList.All(x => x.Third != position.StartDate))
            {
                var wageGroup = position.AnsattLonnsgruppeList.Single(x => x.Third == originalPositionStartDate);
                position.AnsattLonnsgruppeList.Remove(wageGroup);
                position.AnsattLonnsgruppeList.Add(new Triple<long, int, DateTime>(wageGroup.First, wageGroup.Second, position.StartDate));
            }

            if (position.AnsattFastOvertidsKodeList.Any(x => x.OvertidsKodeFraDato == originalPositionStartDate) &&
                position.AnsattFastOvertidsKodeList.All(x => x.OvertidsKodeFraDato != position.StartDate))
            {
                var fixedOvertime = position.AnsattFastOvertidsKodeList.Single(x => x.OvertidsKodeFraDato == originalPositionStartDate);
                position.AnsattFastOvertidsKodeList.Remove(fixedOvertime);
                // Unlike the triples, the fixed overtime entry is changed in place and re-added at
                // the end of the list.
                fixedOvertime.OvertidsKodeFraDato = position.StartDate;
                position.AnsattFastOvertidsKodeList.Add(fixedOvertime);
            }
        }

        #region New triggers to handle non-main positions having their start-date moved en-masse 
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateWageIdFromDatesThatShouldBeSetToPositionStartDate(EmployeePositionCargoWithRelations position, EmployeeImportSupportData supportData)
        {
            // For a new position, undated entries take precedence: all entries already on the
            // start date are dropped first. The conflict switch below is then never reached for
            // new positions.
            if (position.IsNew && position.AnsattLonnsgruppeList.Any(x => x.Third == position.StartDate))
            {
                var dateThatShouldBeCorrectedToPositionStartDateHasContents =
                    position.AnsattLonnsgruppeList.Any(x => x.Third == DateTime.MinValue);

                if (dateThatShouldBeCorrectedToPositionStartDateHasContents)
                {
                    // Entries without date replace those already on the start date of a new position
                    var toRemove = position.AnsattLonnsgruppeList.Where(x => x.Third == position.StartDate).ToList();
                    foreach (var tripledate in toRemove)
                    {
                        position.AnsattLonnsgruppeList.Remove(tripledate);
                    }
                }
            }


            // Entries dated DateTime.MinValue mean the import gave no date; each is taken out of
            // the list and at most one is put back on the start date.
            var AnsattLonnsgruppeWithDatesThatWillBubelToPositionStartdateAfterThisMethodExecutes =
                position.AnsattLonnsgruppeList.Where(x => x.Third == DateTime.MinValue).ToList();

            // Int32.MinValue means no undated entry has been placed yet; after that it holds the
            // placed wage group number.
            int? wageGroupNr = Int32.MinValue;
            foreach (var x in AnsattLonnsgruppeWithDatesThatWillBubelToPositionStartdateAfterThisMethodExecutes)
            {
                position.AnsattLonnsgruppeList.Remove(x);

                Triple<long, int, DateTime> updated = new Triple<long, int, DateTime>(x.First, x.Second, position.StartDate);

                // Only the first placeable undated entry goes through conflict handling; later
                // ones are checked against it.
                if (wageGroupNr == Int32.MinValue)
                {
                    if (position.AnsattLonnsgruppeList.Any(y => y.Third == updated.Third && y.Second != updated.Second))
                    {
                        switch (supportData.EmployeeImportWagegroupSetting)
                        {
                            case EmployeeImportCalendarListSetting.Default:
                                throw new ValidationException($"Attempting to update an employee wage group entry without date, " +
                                $"to the position start date on {position.StartDate}, but there is already a different wage group entry on that date");
                            // Under Ignore the undated entry is not put back, and the sentinel
                            // stays unset, so the next undated entry is handled as if it were
                            // first.
                            case EmployeeImportCalendarListSetting.Ignore:
                                updated = default;
                                continue;
                            // Single throws if more than one different entry already sits on the
                            // start date.
                            case EmployeeImportCalendarListSetting.Overwrite:
                                // Remove old and force overwrite, should be safe since already having an entry at that specific date is a problem.
                                var toRemove = position.AnsattLonnsgruppeList.Single(emp => emp.Third == updated.Third && emp.Second != updated.Second);
                                position.AnsattLonnsgruppeList.Remove(toRemove);
                                break;

                        }
                    }

                    // Prevent duplicates (imports might contain the same)
                    if (!position.AnsattLonnsgruppeList.Any(y => y.Second == updated.Second && y.Third == updated.Third))
                        position.AnsattLonnsgruppeList.Add(updated);

                    // Example: undated entries with numbers 5, 5 leave one entry 5 on the start
                    // date; numbers 5, 7 throw on the 7.
                    wageGroupNr = updated.Second;
                }
                else
                {
                    // A later undated entry with the same number is simply dropped, since it was
                    // already removed from the list.
                    if (updated != default(Triple<long, int, DateTime>) && updated.Second != wageGroupNr)
                    {
                        throw new ValidationException($"Multiple AnsattLonnsgruppe entries with different wage group IDs would end up on the position start date");
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same steps as the wage group method to calendar entries, using the calendar
        /// setting. The placed value compared here is the calendar id in the triple's second slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateEmployeeCalendarFromDatesThatShouldBeSetToPositionStartDate(EmployeePositionCargoWithRelations position, EmployeeImportSupportData supportData)
        {
            if (position.IsNew && position.AnsattKalenderList.Any(x => x.Third == position.StartDate))
            {
                var dateThatShouldBeCorrectedToPositionStartDateHasContents =
                    position.AnsattKalenderList.Any(x => x.Third == DateTime.MinValue);

                if (dateThatShouldBeCorrectedToPositionStartDateHasContents)
                {
                    // Entries without date replace those already on the start date of a new position
                    var toRemove = position.AnsattKalenderList.Where(x => x.Third == position.StartDate).ToList();
                    foreach (var tripledate in toRemove)
                    {
                        position.AnsattKalenderList.Remove(tripledate);
                    }
                }
            }

            var ansattKalenderWithDatesThatWillBubelToPositionStartdateAfterThisMethodExecutes =
                position.AnsattKalenderList.Where(x => x.Third == DateTime.MinValue).ToList();

            // Int32.MinValue means no undated calendar entry has been placed yet; despite the
            // name, it then holds the calendar id.
            int? wageGroupNr = Int32.MinValue;

            foreach (var original in ansattKalenderWithDatesThatWillBubelToPositionStartdateAfterThisMethodExecutes)
            {
                position.AnsattKalenderList.Remove(original);

                Triple<long, int, DateTime> updated = new Triple<long, int, DateTime>(original.First, original.Second, position.StartDate);

                if (wageGroupNr == Int32.MinValue)
                {
                    if (position.AnsattKalenderList.Any(y => y.Third == updated.Third && y.Second != updated.Second))
                    {
                        switch (supportData.EmployeeImportCalendarSetting)
                        {
                            case EmployeeImportCalendarListSetting.Default:
                                throw new ValidationException($"Attempting to update an Employee Calendar entry without date, " +
                                $"to the position start date on {position.StartDate}, but there is already a different calendar on that date");
                            // Ignore drops this undated calendar entry and leaves the sentinel
                            // unset for the next one.
                            case EmployeeImportCalendarListSetting.Ignore:
                                updated = default;
                                continue;
                            case EmployeeImportCalendarListSetting.Overwrite:
                                // Remove old and force overwrite, should be safe since already having an entry at that specific date is a problem.
                                var toRemove = position.AnsattKalenderList.Single(emp => emp.Third == updated.Third && emp.Second != updated.Second);
                                position.AnsattKalenderList.Remove(toRemove);
                                break;
                        }
                    }

                    // Prevent duplicates (imports might contain the same)
                    if (!position.AnsattKalenderList.Any(y => y.Second == updated.Second && y.Third == updated.Third))
                        position.AnsattKalenderList.Add(updated);

                    wageGroupNr = updated.Second;
                }
                else
                {
                    // Any later undated calendar entry with a different calendar id throws; one
                    // with the same id is dropped.
                    if (updated != default(Triple<long, int, DateTime>) && updated.Second != wageGroupNr)
                    {
                        throw new ValidationException($"Multiple AnsattKalender entries with different Calendar IDs would end up on the position start date.");
                    }
                }
            }
        }
        #endregion
    }
}
