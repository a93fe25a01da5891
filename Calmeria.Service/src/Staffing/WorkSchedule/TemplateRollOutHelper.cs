/*
 * Gathers everything a template roll-out needs for one date range, all at construction: the
 * caller's position assignments, the positions the template may be rolled onto, the existing work
 * schedule rows, the holiday type of each calendar date and the location's holiday setup. The
 * constructor checks the date range and start week first. It must set StartDate and EndDate and
 * load Assignments before GetUsablePositionIds runs, because that filter reads all three. After
 * construction, TryGetDefaultForDate and TryGetMappedShiftTypeId only read the stored maps: each
 * resolves a date to a holiday type through TryGetHolidayTypeForDate, then searches the holiday
 * setup for a matching entry.
 */
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.HolidaySetup;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using Calmeria.Service.Assignments;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using SupportLibrary.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public class TemplateRollOutHelper
    {
        public readonly int NumberOfWeeks;

        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        protected readonly WorkScheduleOverviewService _workScheduleOverviewService = new WorkScheduleOverviewService(
            WorkScheduleOverviewDetailService.OverviewServiceChangeListener, null);
        
        private readonly HolidaySetupService _holidaySetupService = new HolidaySetupService();
        private readonly KalenderService _kalenderService = new KalenderService();

        public TemplateRollOutHelper(TemplateRollOutOptions rollOutOptions, WorkScheduleTemplateWithRows templateWithRelations, ITransactionHelper t)
        {
            var userId = AuditLogService.GetIdentity().BrukerId;

            StartDate = rollOutOptions.StartDate;
            EndDate = rollOutOptions.EndDate;

            // Equal start and end dates are allowed; only an end date strictly before the start
            // date is rejected.
            if (EndDate < StartDate)
            {
                throw new InvalidOperationException();
            }

            // Start weeks below one are clamped to one, so 0 or -3 both become week 1; with a
            // four-week template, a start week of 5 then fails the check below.
            StartWeek = rollOutOptions.StartWeek < 1 ? 1 : rollOutOptions.StartWeek;
            NumberOfWeeks = templateWithRelations.NumberOfWeeks;

            if (StartWeek > NumberOfWeeks)
            {
                throw new ValidationException("Start week can't be more than the number of weeks the template itself has!");
            }

            // Must be loaded before GetUsablePositionIds is called, because that method filters
            // these assignments.
            Assignments = _assignmentsService
                .ListAndCacheAllUserAssignedPositionsAsMiniCargos(userId, emptyCache: false, t);

            PositionIdsUsable = GetUsablePositionIds(rollOutOptions, templateWithRelations);

            Overviews = _workScheduleOverviewService
                .ListWorkScheduleOverviews(new WorkScheduleFilters()
                {
                    StartDate = StartDate,
                    EndDate = EndDate
                }, t);

            var yearCalendarInterval = new DateTimeInterval(rollOutOptions.StartDate, rollOutOptions.EndDate, false);

            var yearCalendarCargos = _kalenderService
                .ListYearCalendarBetweenDates(yearCalendarInterval, t);

            // Only dates with a holiday type above zero are kept, so every other date is treated
            // as an ordinary day. ToDictionary throws if two kept entries share a date, and later
            // lookups match the DateTime exactly, time part included.
            HolidayTypeByDate = yearCalendarCargos
                .Where(c => c.HellType > 0)
                .ToDictionary(x => x.Dato, x => x.HellType);

            HolidaySetup = _holidaySetupService
                .GetSetup(templateWithRelations.LocationId, null, transaction: t);
        }

        public HolidaySetup HolidaySetup { get; private set; }

        public IReadOnlyDictionary<DateTime, int> HolidayTypeByDate { get; private set; }

        /// <summary>
        /// Returns false when there is no holiday setup, the date is not a holiday, the setup has
        /// no defaults, or no default has the date's holiday type; otherwise hands back the first
        /// default for that type.
        /// </summary>
        public bool TryGetDefaultForDate(DateTime date, out HolidaySetupDefault holidayDefault)
        {
            holidayDefault = null;

            if (!TryGetHolidayTypeForDate(date, out var holidayType))
            {
                return false;
            }

            if (HolidaySetup.Defaults.IsNullOrEmpty())
            {
                return false;
            }

            var found = HolidaySetup.Defaults.Find(d => d.HolidayTypeId == holidayType);

            if (found == null)
            {
                return false;
            }

            holidayDefault = found;

            return true;
        }

        /// <summary>
        /// The first override matching both the date's holiday type and the original shift type
        /// wins. For example, an override from 3 to 7 for that holiday type yields 7 and true,
        /// while any other shift type yields 0 and false.
        /// </summary>
        public bool TryGetMappedShiftTypeId(DateTime date, int originalShiftTypeId, out int mappedShiftTypeId)
        {
            mappedShiftTypeId = 0;

            if (!TryGetHolidayTypeForDate(date, out var holidayType))
            {
                return false;
            }

            if (HolidaySetup.Overrides.IsNullOrEmpty())
            {
                return false;
            }

            var found = HolidaySetup.Overrides.Find(m => m.HolidayTypeId == holidayType && m.FromShiftTypeId == originalShiftTypeId);

            if (found == null)
            {
                return false;
            }

            mappedShiftTypeId = found.ToShiftTypeId;

            return true;
        }

        /// <summary>
        /// A null HolidaySetup makes every date count as a non-holiday, which lets both public
        /// lookups dereference HolidaySetup after this call without their own null check.
        /// </summary>
        private bool TryGetHolidayTypeForDate(DateTime date, out int holidayType)
        {
            holidayType = 0;

            if (HolidaySetup == null)
            {
                return false;
            }

            if (!HolidayTypeByDate.TryGetValue(date, out holidayType))
            {
                return false;
            }

            return true;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int StartWeek { get; set; }

        public List<WorkScheduleRow> Overviews { get; set; }

        //has to be positions inside of the overview and those selected by the user and active in that time period
        public HashSet<long> PositionIdsUsable { get; private set;  }

        public Dictionary<long, EmployeeAssignmentCargoMini> Assignments { get; set; }

        /// <summary>
        /// Keeps an assigned position only if four conditions hold: a non-unassigned template row
        /// uses it, it is in the user's selection (a null or empty selection selects all), its
        /// assignment is not read-only, and it is active between StartDate and EndDate. Example:
        /// template positions {10, 20}, selection {20, 30} and an active, writable assignment for
        /// 20 give {20}.
        /// </summary>
        private HashSet<long> GetUsablePositionIds(
            TemplateRollOutOptions rollOutOptions,
            WorkScheduleTemplateWithRows templateWithRelations)
        {
            var mapOfTemplatePositions = templateWithRelations.Rows
                .Where(x => !x.IsUnassigned)
                .Select(x => x.PositionId)
                .ToHashSet();

            return this.Assignments.Values
                .Where(x =>
                {
                    if (!mapOfTemplatePositions.Contains(x.PositionId))
                    {
                        return false;
                    }

                    if (!rollOutOptions.SelectedPositionIds.IsNullOrEmpty() 
                        && !rollOutOptions.SelectedPositionIds.Contains(x.PositionId))
                    {
                        return false;
                    }

                    if (x.ReadOnly)
                    {
                        return false;
                    }

                    if (!x.IsActiveWithinInterval(StartDate, EndDate))
                    {
                        return false;
                    }

                    return true;
                })
                .Select(x => x.PositionId)
                .ToHashSet();
        }
    }
}
