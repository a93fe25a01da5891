/*
 * Collects, for each position, the days whose shifts were added, updated or deleted and the days
 * whose schemes changed. The three shift entry points forward to one shared routine. That routine
 * finds the row holding each shift and skips unassigned rows. It then files a day change under the
 * row's position, in a per-position map created on first use. Scheme changes go into the updated
 * list as well. Callers can build one instance up through several calls before reading
 * PositionInfoMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.ShiftPlan;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class OverviewDeviationSchemeInfo
    {
        /// <summary>
        ///  Key is Position id
        /// </summary>
        public Dictionary<long, PositionOverviewDayChangeMap> PositionInfoMap { get; set; } =
            new Dictionary<long, PositionOverviewDayChangeMap>();

        /// <summary>
        /// Records each updated shift's new type and, where the original rows hold a shift with the
        /// same id, its former type.
        /// </summary>
        public void OnShiftsUpdated(IEnumerable<WorkScheduleRow> updatedRows, IEnumerable<WorkScheduleRow> originalRows, IEnumerable<WorkScheduleShift> updatedShifts)
        {
            OnShiftsAltered(updatedRows, originalRows, updatedShifts, DayUpdateType.Updated);
        }

        public void OnShiftsAdded(IEnumerable<WorkScheduleRow> updatedRows, IEnumerable<WorkScheduleRow> originalRows, IEnumerable<WorkScheduleShift> updatedShifts)
        {
            OnShiftsAltered(updatedRows, originalRows, updatedShifts, DayUpdateType.Added);
        }

        public void OnShiftsRemoved(IEnumerable<WorkScheduleRow> updatedRows, IEnumerable<WorkScheduleRow> originalRows, IEnumerable<WorkScheduleShift> updatedShifts)
        {
            OnShiftsAltered(updatedRows, originalRows, updatedShifts, DayUpdateType.Deleted);
        }

        /// <summary>
        /// Looks only at added and updated days that carry a shift type. Scheme changes leave
        /// ShiftTypeId null, and deleted days are never checked, so neither counts.
        /// </summary>
        public bool HasAnyShiftTypes()
        {
            return PositionInfoMap.Values.Any(mapEntry =>
                mapEntry.UpdatedDays.Concat(mapEntry.AddedDays).Any(day => day.ShiftTypeId.HasValue)
            );
        }

        /// <summary>
        /// Adds one scheme change per day of every row to that row's position. It throws on the
        /// first unassigned row, after earlier rows are already recorded. Each day must have a
        /// SchemeId, because SchemeId.Value throws when it is null. A missing production scheme
        /// falls back to SchemeId: SchemeId 4 with no production scheme gives mustering 4 and
        /// production 4.
        /// </summary>
        public void OnSchemesChanged(IEnumerable<WorkScheduleRow> rows)
        {
            foreach (var workScheduleRow in rows)
            {
                if (workScheduleRow.IsUnassigned)
                {
                    throw new InvalidOperationException("Cant change schemes on unassigned rows");
                }

                var positionMap = GetPositionMap(workScheduleRow);

                // scheme update should NOT NOT NOT! be in deleted or added
                var updatedDays = workScheduleRow.Days.Select(x => new OverviewDayChange(x.OverviewData.Date, x.OverviewData.SchemeId.Value,
                    x.OverviewData.ProductionSchemeId ?? x.OverviewData.SchemeId.Value));

                positionMap.UpdatedDays.AddRange(updatedDays);
            }
        }

        private enum DayUpdateType
        {
            Added,
            Updated,
            Deleted
        }

        private void OnShiftsAltered(IEnumerable<WorkScheduleRow> updatedRows, IEnumerable<WorkScheduleRow> originalRows, IEnumerable<WorkScheduleShift> updatedShifts,
            DayUpdateType updateType)
        {
            // Searching both updated and original rows finds a shift wherever it sits; Union drops
            // rows that appear in both.
            IEnumerable<WorkScheduleRow> allRows = updatedRows.Union(originalRows);
    
            // Only updates need the before state. The map goes from shift id to its original
            // shift, and ToDictionary throws if two original shifts share an id.
            var originalSchifts = updateType == DayUpdateType.Updated ? originalRows.SelectMany(r => r.Days.SelectMany(d => d.Shifts)).ToDictionary(s => s.Id, s => s) : null;

            foreach (var updatedShift in updatedShifts)
            {
                // First throws when no row holds the shift. The match uses == against the shifts
                // in each day.
                WorkScheduleRow row = allRows
                    .First(r => r.Days.Any(day => day.Shifts.Any(shift => shift == updatedShift)));

                // this is a row that will be created later on
                // its not stored in the database, we dont need to keep track of it until
                // they save the rows
                if (row.IsUnassigned)
                {
                    continue;
                }

                // The day within the row that holds the shift, whose date becomes the change date.
                var workScheduleDay = row.Days.Find(x => x.Shifts.Any(shift => shift == updatedShift));

                PositionOverviewDayChangeMap positionMap = GetPositionMap(row);

                switch (updateType)
                {
                    case DayUpdateType.Added:
                        positionMap.AddedDays.Add(new OverviewDayChange(workScheduleDay.OverviewData.Date, updatedShift.ShiftTypeId));
                        break;

                    case DayUpdateType.Updated:
                        OverviewDayChange dayChange =
                            new OverviewDayChange(workScheduleDay.OverviewData.Date, updatedShift.ShiftTypeId);

                        // A shift whose id is not among the originals keeps a null
                        // BeforeShiftTypeId.
                        if (originalSchifts != null && originalSchifts.TryGetValue(updatedShift.Id, out WorkScheduleShift originalShift))
                        {
                            dayChange.BeforeShiftTypeId = originalShift.ShiftTypeId;
                        }

                        positionMap.UpdatedDays.Add(dayChange);
                        break;

                    case DayUpdateType.Deleted:
                        positionMap.DeletedDays.Add(new OverviewDayChange(workScheduleDay.OverviewData.Date, updatedShift.ShiftTypeId));
                        break;
                }
            }
        }

        /// <summary>
        /// Creates and stores an empty map the first time a position is seen, so later calls for
        /// that position add to the same lists. PositionId.Value throws for a row without a
        /// position, which the callers avoid by rejecting or skipping unassigned rows first.
        /// </summary>
        private PositionOverviewDayChangeMap GetPositionMap(WorkScheduleRow row)
        {
            PositionOverviewDayChangeMap positionMap;

            if (!PositionInfoMap.TryGetValue(row.PositionId.Value, out positionMap))
            {
                positionMap = new PositionOverviewDayChangeMap();
                PositionInfoMap[row.PositionId.Value] = positionMap;
            }

            return positionMap;
        }
    }
}
