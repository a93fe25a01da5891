/*
 * Holds a schedule row keyed by a long Id, either tied to a position or unassigned, with its days
 * plus template and summary data. The copy helpers make rows with no days, or with the same day
 * objects in a new list. SetNewId pushes a new id down to every day, and Validate checks the row
 * and then each day. FromTemplateRowAndDaysWithDates builds a row from a template row and dated
 * days, and merges it into an existing row when one is given.
 */
using Calmeria.Resources;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;
using SupportLibrary.Exceptions;
using Calmeria.Cargo.Shared;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    [System.Serializable]
    public class WorkScheduleRow : BaseCargo<long>
    {
        public long? PositionId { get; set; }

        public List<WorkScheduleDay> Days { get; set; } = new List<WorkScheduleDay>();

        public WorkScheduleRowType Type { get; set; }

        /// <summary>
        /// A row with no PositionId counts as unassigned, and Validate lets such a row have no
        /// days.
        /// </summary>
        public bool IsUnassigned => !PositionId.HasValue;

        public int? LocationId { get; set; }
        
        public WorkSchedulePosition Position { get; set; }

        public RowTemplateData TemplateData { get; set; }

        public RowSummaryData SummaryData { get; set; }

        public string GanttRowId { get; set; }

        public WorkScheduleRow ()
        {
            // PositionId is still null while the constructor runs, so Type always starts as
            // Unassigned. An object initializer that sets PositionId later leaves Type unchanged,
            // which is why FromTemplateRowAndDaysWithDates sets Type itself.
            Type = PositionId.HasValue ? WorkScheduleRowType.Employee : WorkScheduleRowType.Unassigned;
        }

        public WorkScheduleRow GetCopyWithoutDays()
        {
            // Position, TemplateData and SummaryData are shared by reference with the source row.
            return new WorkScheduleRow
            {
                Days = new List<WorkScheduleDay>(),
                GanttRowId = GanttRowId,
                Id = Id,
                Position = Position,
                PositionId = PositionId,
                TemplateData = TemplateData,
                LocationId = LocationId,
                SummaryData = SummaryData,
                Type = Type
            };
        }

        public WorkScheduleRow GetShallowCopy()
        {
            var copy = GetCopyWithoutDays();

            // The list is new but the WorkScheduleDay objects are the same ones, so changing a day
            // through the copy also changes the source.
            copy.Days = new List<WorkScheduleDay>(Days);

            return copy;
        }

        public void SetNewId(long newId)
        {
            Id = newId;

            // Keeps each day's RowId equal to the row's Id.
            Days.ForEach(x => x.RowId = newId);
        }

        public void Validate()
        {
            // Only assigned rows must have days; an unassigned row with zero days passes, and any
            // days it has are still validated.
            if(!IsUnassigned)
            {
                if(Days.Count == 0)
                {
                    throw new ValidationException("Cant save a row that has no days associated with them");
                }
            }

            Days.ForEach(day => day.Validate());
        }

        public static WorkScheduleRow FromTemplateRowAndDaysWithDates (
            WorkScheduleRow templateRow,
            List<WorkScheduleDay> daysWithDates, WorkScheduleRow existingOverviewRow)
        {
            // Only each day's date and each shift's ShiftTypeId are carried over, and ids and
            // other data stay at their defaults. Type and PositionId come from templateRow.
            var row = new WorkScheduleRow {
                Type = templateRow.Type,
                PositionId = templateRow.PositionId,
                Days = daysWithDates.Select(day => new WorkScheduleDay {
                    OverviewData = new DayOverviewData {
                        Date = day.OverviewData.Date
                    },
                    Shifts = day.Shifts.Select(shift => new WorkScheduleShift {
                        ShiftTypeId = shift.ShiftTypeId
                    })
                    .ToList()
                })
                .ToList()
            };

            WorkScheduleRow ret;
            if(existingOverviewRow != null)
            {
                ret = existingOverviewRow;

                // Stamping the existing row's id onto the new days means any day appended to the
                // existing row already carries its RowId.
                row.SetNewId(ret.Id);

                foreach(var newDay in row.Days)
                {
                    // Days are matched by date with ==, and a new day with no match is appended
                    // unchanged.
                    var existingDay = ret.Days.Find(x => x.OverviewData.Date == newDay.OverviewData.Date);
                    if(existingDay == null)
                    {
                        existingDay = newDay;
                        ret.Days.Add(existingDay);
                        continue;
                    }

                    // Existing shifts beyond the template's count stay untouched. For example,
                    // with 3 existing shifts and 1 template shift, only the first gets a new
                    // ShiftTypeId. With types 7 and 8 existing and 9, 10, 11 from the template,
                    // the result is 9, 10, 11, and the first two shift objects are kept.
                    for(var i = 0; i < newDay.Shifts.Count; i++)
                    {
                        var shift = newDay.Shifts[i];
                        // Each template shift overwrites the existing shift at the same position on
                        // the day; template shifts beyond the existing ones are added.
                        var existingShift = existingDay.Shifts.ElementAtOrDefault(i);
                        if(existingShift == null)
                        {
                            existingShift = shift;
                            existingDay.Shifts.Add(existingShift);
                            continue;
                        }

                        existingShift.ShiftTypeId = shift.ShiftTypeId;
                    }
                }
            }
            else
            {
                // Without an existing row, the freshly built row is returned with its Id left at
                // the default.
                ret = row;
            }

            return ret;
        }

        public void ValidateCanBeDeleted ()
        {
            try
            {
                // Any exception from any shift's check is replaced by a single ValidationException
                // carrying a resource name.
                Days.ForEach(day => day.Shifts.ForEach(shift => shift.ValidatedShiftCanBeChanged()));
            }
            catch
            {
                throw new ValidationException("Row with published shifts can't be deleted") {ResourceName = WinTid.RowWithPublishedShiftsCantBeDeleted};
            }
        }
    }
}
