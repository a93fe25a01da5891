/*
 * Fills the rows of a department's work schedule overview with per-day absence, sickness and
 * status data, then reshapes each row's day work groups for display. AddOverviewDataToGroups works
 * out the inclusive date range and loads sickness logs for all positions into one dictionary. It
 * then sorts the first group's rows by position name and processes the rows in parallel, each row
 * loading its own sickness, absence, absence-result, absence-code and optional open-absence data.
 * PopulateRowWithOverviewData rebuilds every day through GetDayWithNonStaffingData, then
 * collapses, pads and aligns the day work group items, adds events and week gaps and sums the
 * registered hours. The shared sickness dictionary and the captured date of today are only read
 * inside the parallel loop, and rows are pruned only after every row is filled.
 */
namespace Calmeria.Service.Staffing.WorkSchedule;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Cargo.Staffing.WorkSchedule;
using Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo;
using Calmeria.Cargo.Resultat;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using OverviewAbsence = Cargo.Staffing.WorkSchedule.Overview.OverviewAbsence;


public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
{
    /// <summary>
    /// Called per day by PopulateRowWithOverviewData when FilterDaysWithoutShiftsAndWorkHours is
    /// set; a false result makes that day's slot hold an empty WorkScheduleDay and skips its status
    /// lookup.
    /// </summary>
    private static bool CanUseDayFromWorkHourFilter(
        WorkScheduleDay day,
        UsersOverviewCaches usersCaches,
        WorkScheduleFetchOptions options)
    {
        // Only days at work are allowed through the filter
        return day.WorkHourStatus is WorkScheduleWorkHourStatus.Work;
    }

    /// <summary>
    /// Only departmentGroups[0] is sorted, filled and optionally pruned, so the list must hold at
    /// least one group or the indexer throws. positionIdList only scopes the one bulk query for
    /// sickness logs; every other lookup is made per row.
    /// </summary>
    private void AddOverviewDataToGroups(
        List<WorkScheduleGroup> departmentGroups,
        List<long> positionIdList,
        WorkScheduleFetchOptions options,
        UsersOverviewCaches usersCaches,
        ITransactionHelper t,
        bool removeRowsWithoutAbsences)
    {
        // Captured once before the parallel loop, so every row is built against the same date even
        // if the work runs past midnight.
        var todaysDate = DateTime.Today;

        // Runs once per row on a worker thread. Every per-row query covers startDate through
        // startDate.AddDays(totalDays - 1), the last day included; with totalDays 7 starting on a
        // Monday that is Monday through Sunday.
        void DownloadDataExecutor(
            WorkScheduleRow row,
            int totalDays,
            Dictionary<string, OverviewAbsence> sickHashTable,
            DateTime startDate)
        {
            // Rows must carry a PositionId; Value throws when it is null.
            var positionId = row.PositionId.Value;

            // A new NonStaffingDataMaps is made for each row, so threads do not share these lists;
            // only SickHashTable is shared, and it is only read.
            var nonStaffingDataMaps = new NonStaffingDataMaps
            {
                SicknessCommunication = GetSicknessCommunicationFromCache(positionId),
                Sickness = _sicknessRepository.GetSickNessesByPositionId(positionId, startDate, startDate.AddDays(totalDays - 1)),
                Absence = _jobRepository.GetAbsenceByPositionId(positionId, startDate, startDate.AddDays(totalDays - 1)),
                SickHashTable = sickHashTable,
                AbsenceResults = _resultCalculationRepository.GetAbsenceResultByPositionId(positionId, startDate, startDate.AddDays(totalDays - 1)),
                AbsenceCodesList =  _absenceCodeRepository.GetAbsenceCodesByAbsenceCodeKeyList(_panisRepository.GetAbsenceCodeKeysFromAbsenceResultsByList(positionId, startDate, startDate.AddDays(totalDays - 1)))
            };

            // Open absences are optional because they are loaded for the whole database entity and
            // filtered in memory for each row.
            if (options.FetchOpenAbsence)
            {
                // Keeps absences of this position that overlap the range: each starts on or before
                // the last day and ends on or after the first. They are sorted by start so later
                // per-day filtering sees them in date order.
                nonStaffingDataMaps.OpenAbsence = _openAbsenceRepository.GetOpenAbsences(_tokenService.DatabaseEntity)
                    .Where(x => x.PositionId == positionId 
                        && x.DateInterval.Start <= startDate.AddDays(totalDays - 1) 
                        && x.DateInterval.End >= startDate)
                    .OrderBy(x => x.DateInterval.Start)
                    .ToList();
            }

            PopulateRowWithOverviewData(options, usersCaches, startDate, nonStaffingDataMaps, totalDays, row,
                todaysDate);
        }

        // The start and end come from the options and drive every later loop over days.
        var dateInterval = GetStartAndEndDateFromOptions(options);
        var startDate = dateInterval.Start;
        var endDate = dateInterval.End;
        // The day count includes both ends: start on the 1st and end on the 7th gives 6 days of
        // difference plus 1, so 7. The cast drops a partial day, so an end 6.5 days after the
        // start still gives 7.
        var totalDays = (int)(endDate - startDate).TotalDays + 1;

        // The logs for every position are loaded in one query before the parallel loop, so the
        // per-row work only reads the resulting dictionary.
        var sicknessLogsList = _sickLeaveRepository.GetLogsByPositionIdsAndDateInterval(positionIdList, dateInterval);
        // Keys join position id and date the same way as the lookup when days are built; duplicate
        // keys keep the first entry.
        var sicknessLogsHashTable = sicknessLogsList
            .GroupBy(x => x.positionId + "-" + x.date)
            .ToDictionary(g => g.Key, g => g.First());

        // Only the first group is processed; any further groups are left as they are.
        var department = departmentGroups[0];
        // Sorting happens before the parallel loop so the row order in the list is fixed by
        // position name however the rows are later filled. The cast needs every row to have a
        // PositionId in the position cache.
        department.Rows = department.Rows
            .OrderBy(r => usersCaches.PositionCargoCache.GetObject((long)r.PositionId!).Name)
            .ToList();

        // Rows run concurrently, at most _maxDegreeOfParallelism at a time. Each call mutates only
        // its own row, but the repositories and caches it uses are called from several threads at
        // once.
        Parallel.ForEach(department.Rows,
            new ParallelOptions { MaxDegreeOfParallelism = _maxDegreeOfParallelism },
            otherRow => DownloadDataExecutor(otherRow, totalDays, sicknessLogsHashTable, startDate));

        // Remove rows from department structure where every entry has no absence
        if (removeRowsWithoutAbsences)
        {
            // This must follow the loop, because the decision depends on the day statuses the loop
            // has just set.
            RemoveRowsWithoutAbsences(department);
        }
    }

    /// <summary>
    /// Rebuilds each day of one row from the non-staffing data, then reshapes the row's day work
    /// groups in several passes. The passes collapse runs of equal statuses into colspans,
    /// recompute overtime, pad to totalDays, copy colspans to priority items, fill NaN texts, align
    /// grouped items and trim overtime sets. It then adds registered events and week borders and
    /// sums the hours. Each pass relies on the days written by the first loop.
    /// </summary>
    private void PopulateRowWithOverviewData(WorkScheduleFetchOptions options,
        UsersOverviewCaches usersCaches,
        DateTime startDate,
        NonStaffingDataMaps nonStaffingDataMaps,
        int totalDays,
        WorkScheduleRow row,
        DateTime today)
    {
        // A row without days is left untouched, including its CalculatedHours.
        if (row.Days is null)
        {
            return;
        }

        // Maps each existing day to its date on the assumption that Days[i] belongs to startDate +
        // i. Dates past the end of Days are appended later in order, so index i still matches day
        // i: with 5 days and totalDays 7, indexes 5 and 6 are added by the replacement step.
        var originalDaysByDateIntervalStart = row.Days
            .Select((day, index) => new { Date = startDate.AddDays(index), Index = index })
            .ToDictionary(x => x.Date, x => x.Index);

        // Receives each original day that a rebuilt day replaces.
        var updatedDays = new List<WorkScheduleDay>();
        var positionId = (long)row.PositionId!;

        if (options.ShowSicknessStatisticsInOvertime)
        {
            PopulateWithSicknessStatistics(originalDaysByDateIntervalStart, positionId);
        }

        for (var i = 0; i < totalDays; i++)
        {
            var currentDate = startDate.AddDays(i);
            var filteredDays = false;

            // The rebuilt day is written into Days before it is read back at index i, so this call
            // must come first.
            ReplaceDayByDayWithNonStaffingData(row, currentDate, nonStaffingDataMaps, usersCaches, CanAccessPastDates(),
                originalDaysByDateIntervalStart, updatedDays, options, today);
            // The cast requires Days to be a List<WorkScheduleDay>; the replacement step converts
            // other sequences only when it appends.
            var day = ((List<WorkScheduleDay>) row.Days)[i];

            if (options.FetchVacation)
            {
                SetVacationStatuses(day, nonStaffingDataMaps);
            }

            // Special filter for days without shifts and work hours
            if (options.FilterDaysWithoutShiftsAndWorkHours)
            {
                // On a filtered day the slot is emptied, but the work groups below still receive
                // the rebuilt day held in day; only the status lookup is skipped.
                if (!CanUseDayFromWorkHourFilter(day, usersCaches, options))
                {
                    ((List<WorkScheduleDay>) row.Days)[i] = new WorkScheduleDay();
                    filteredDays = true;
                }
            }

            // Each day work group receives the day for column i, so the group items are in day
            // order before the grouping passes run.
            for (var wg = 0; wg < row.DayWorkGroups.Count; wg++)
            {
                row.DayWorkGroups[wg].SetDayWorkGroup(day, i);
            }

            if (filteredDays)
            {
                continue;
            }

            // Statuses whose link id has no entry in the cache are skipped. Each hit overwrites
            // DayStatus, so the last matching status in the list decides it.
            foreach (var status in day.Statuses)
            {
                if (usersCaches.WorkStatusCache.GetObject(status.WorkStatusPositionLinkId) is not {} workStatus)
                {
                    continue;
                }
                
                day.DayStatus = _workStatusRepository.GetWorkStatus(workStatus.WorkStatus.Id);
            }
        }

        // Grouping and the overtime update both run only when the range spans more than one day; a
        // single day keeps its items and overtime values as they are.
        if (totalDays > 1)
        {
            // MaxBy picks the group with the most items, counting a null Items list as 0.
            // maximumItems becomes that count, or 0 when there is no group or its Items is null.
            var dayWorkGroupWithMostRows = row.DayWorkGroups.MaxBy(r => r.Items is { } items ? items.Count : 0)!;
            var maximumItems = dayWorkGroupWithMostRows?.Items?.Count ?? 0;

            foreach (var dayWorkGroup in row.DayWorkGroups)
            {
                // Iterates a copy because the loop inserts new items into the same list.
                foreach (var item in dayWorkGroup.Items?.ToList() ?? [])
                {
                    // Only WorkScheduleGroupItem carries day statuses; any other item, or one with
                    // no days, is reset to colspan 1 and skipped.
                    var days = item is WorkScheduleGroupItem itemWithDays ? itemWithDays.Days : [];
                    if (days is null || days.Length == 0)
                    {
                        item.Colspan = 1;
                        continue;
                    }

                    if (days.All(day => day == WorkScheduleWorkHourStatus.WorkHoursNotSet))
                    {
                        item.Colspan = 1;
                    }

                    // Combine hours based on workday status groups
                    var count = 1;
                    // Runs of equal statuses collapse into one entry with a colspan; each run but
                    // the final one becomes an item of its own, put before the item, which keeps
                    // the final run. For days Work, Work, NoWork an item Work with colspan 2 and
                    // left maximum 0 comes before the item, which ends as NoWork with colspan 1
                    // and left maximum 2.
                    var initialValue = days.First();
                    var initialValueIndex = 0;

                    for (var dayIndex = 1; dayIndex < days.Length; dayIndex++)
                    {
                        var day = days[dayIndex];
                        if (day == initialValue)
                        {
                            count++;
                            continue;
                        }

                        // Each finished run is inserted immediately before the current item, so
                        // earlier runs end up to its left in order. With maximumItems 3 and a run
                        // of 2, RightColspanMaximum is 1 and LeftColspanMaximum is the run's
                        // starting index.
                        dayWorkGroup.Items!.Insert(dayWorkGroup.Items.IndexOf(item), new WorkScheduleGroupItem
                        {
                            Text = ((WorkScheduleGroupItem) item).Text,
                            DisplayPriority = ((WorkScheduleGroupItem) item).DisplayPriority,
                            Days = new WorkScheduleWorkHourStatus?[] { initialValue },
                            Colspan = count,
                            RightColspanMaximum = maximumItems - count,
                            LeftColspanMaximum = initialValueIndex,
                        });

                        initialValueIndex = dayIndex;
                        initialValue = day;
                        count = 1;
                    }

                    // The current item takes over the last run, replacing its full list of days
                    // with that single status.
                    item.Days = new WorkScheduleWorkHourStatus?[] { initialValue };
                    item.Colspan = count;
                    item.LeftColspanMaximum = initialValueIndex;
                    item.RightColspanMaximum = maximumItems - count;
                }

                // OvertimeType and TimeAndRegistrations are indexed by day and must hold at least
                // totalDays entries. Null entries mean no overtime on that day and are skipped.
                if (dayWorkGroup.OvertimeType != null)
                {
                    //Update existing overtimevars so it does not create new overtime since we want the saved one
                    for (var i = 0; i < totalDays; i++)
                    {
                        if (dayWorkGroup.OvertimeType[i] == null)
                        {
                            continue;
                        }

                        var workhourstatus = ((List<WorkScheduleDay>) row.Days)[i].WorkHourStatus;
                        switch (workhourstatus)
                        {
                            // On days without work hours or without work, registered time is
                            // zeroed and the overtime entry cleared, so nothing is kept for those
                            // days.
                            case WorkScheduleWorkHourStatus.WorkHoursNotSet:
                                dayWorkGroup.TimeAndRegistrations[i].Update(
                                    new TimeAndRegistrationData() {TotalTime = 0});
                                dayWorkGroup.OvertimeType[i] = null;
                                break;
                            case WorkScheduleWorkHourStatus.NoWork:
                                dayWorkGroup.TimeAndRegistrations[i].Update(
                                    new TimeAndRegistrationData() {TotalTime = 0});
                                dayWorkGroup.OvertimeType[i] = null;
                                break;
                            default:
                            {
                                // For working days the stored overtime entry is passed back in, so
                                // the saved overtime types are reused rather than created afresh.
                                dayWorkGroup.OvertimeType[i] =
                                    _workOvertimeDetailService.GetWorkScheduleOvertimeTypesFromDay(
                                            ((List<WorkScheduleDay>) row.Days)[i]
                                            , positionId
                                            // May contain null values for days not having overtime in the range
                                            // see usage in GetWorkScheduleOvertimeTypesFromDay
                                            , dayWorkGroup.OvertimeType![i]);
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Make sure day groups don't have too few entries, which can cause errors in the view
        foreach (var dayWorkGroup in row.DayWorkGroups)
        {
            if (dayWorkGroup.Items is not { } items)
            {
                continue;
            }

            // Pad item with zeros if we have less items than the specified number of days
            var workScheduleGroupItem = items.FirstOrDefault(item => item is WorkScheduleGroupItem);
            // The padding text comes from the first group item, or 0 when there is none. The cast
            // to long drops any fraction, so a text of 7.5 pads with 7.
            var itemText = workScheduleGroupItem is null ? 0 : (long) workScheduleGroupItem.Text;

            // Adds items until there is one per day: 5 items and 7 days adds 2 items with colspan
            // 1 and WorkHoursNotSet. Lists already at or above totalDays are left alone.
            for (var i = items.Count; i < totalDays; i++)
            {
                items.Add(new WorkScheduleGroupItem
                {
                    Colspan = 1,
                    Text = itemText,
                    Days = new WorkScheduleWorkHourStatus?[] { WorkScheduleWorkHourStatus.WorkHoursNotSet },
                });
            }

            // Update entries with default values in case the underlying data for them is missing
            var zeroItems = items.Where(item =>
                item is WorkScheduleGroupItem && ((WorkScheduleGroupItem) item).DisplayPriority is { });
            // Despite the names, zeroItems holds the group items that have a DisplayPriority and
            // nonZeroItems those without one.
            var nonZeroItems =
                items.Where(item => item is WorkScheduleGroupItem &&
                                    ((WorkScheduleGroupItem) item).DisplayPriority is null);

            // Every non-priority item in turn is copied onto each priority item, so the values of
            // the last non-priority item are the ones that stay. With no non-priority items the
            // priority items keep their own values.
            foreach (var priorityItem in zeroItems)
            {
                foreach (var item in nonZeroItems)
                {
                    var otherItem = item as WorkScheduleGroupItem;
                    priorityItem.Colspan = otherItem!.Colspan;
                    priorityItem.LeftColspanMaximum = otherItem.LeftColspanMaximum;
                    priorityItem.RightColspanMaximum = otherItem.RightColspanMaximum;
                    priorityItem.Days = otherItem.Days;
                }
            }

            // Always take a default value from the last item since statistics are calculated per week, using the last day of the week

            foreach (var item in items)
            {
                if (item is not WorkScheduleGroupItem group)
                {
                    continue;
                }

                // A NaN text is replaced by the text of the last item whose text is a number; if
                // every text is NaN they stay NaN.
                if (float.IsNaN(group.Text) &&
                    items.LastOrDefault(x =>
                            x is WorkScheduleGroupItem groupItem && float.IsNaN(groupItem.Text) == false)
                        is WorkScheduleGroupItem groupItemWithValidText)
                {
                    group.Text = groupItemWithValidText.Text;
                }
            }
        }

        // Correct grouped working days and non working days

        foreach (var dayWorkGroup in row.DayWorkGroups)
        {
            if (dayWorkGroup.Items is null)
            {
                continue;
            }
            
            
            // Collects the indexes of items found in runs of identical adjacent items; later steps
            // use it to blank items that are not connected and to trim overtime sets.
            var itemGroup = new List<int>();

            for (var i = 0; i < dayWorkGroup.Items.Count; i++)
            {
                var currentItem = dayWorkGroup.Items[i];
                if (currentItem is not WorkScheduleGroupItem {Days: not null } currentGroup)
                {
                    continue;
                }
                
                // Only items with at least two day statuses, none null or WorkHoursNotSet and all
                // equal, take part in this correction.
                if (currentGroup.Days.Any(x => x is null || x == WorkScheduleWorkHourStatus.WorkHoursNotSet) || currentGroup.Days.Length < 2)
                {
                    continue;
                }
                
                var firstElement = currentGroup.Days.First();
                // For now all elements must be exactly the same.
                // If not, do not try to correct them since this may lead to 
                // inconsistent shown data which is worse than displaying uncorrected
                // values
                if (currentGroup.Days.Any(x => x != firstElement))
                {
                    continue;
                }
                
                var multipleAffected = new List<int> { i };
                
                // The first item has no neighbour to its left, so it cannot start a run.
                if (i < 1)
                {
                    continue;
                }
                
                // Walks left from the current item while the neighbours have the same runtime type
                // and the same day statuses, stopping at the first item that differs or is null.
                for (var j = i - 1; j >= 0; j--)
                {
                    if (dayWorkGroup.Items[j] is not {} correlatingCurrentItem 
                        || correlatingCurrentItem.GetType() != currentItem.GetType()
                        || WorkScheduleWorkHourStatusHelper.IsSame(correlatingCurrentItem.Days, currentGroup.Days) is false)
                    {
                        break;
                    }
                    
                    multipleAffected.Add(j);
                }

                // Ignore all the elements which aren't multiple
                if (multipleAffected.Count < 2)
                {
                    // A run needs the current item and at least one left neighbour.
                    continue;
                }
                
                itemGroup.AddRange(multipleAffected);
                
                // When we have more than 1, give the affected elements the value of the current element.
                var leftMostValue = currentGroup.Text;
                
                // The text copied here is that of the current item, the rightmost of the run.
                // Index 0 is never overwritten: for a run at indexes 3, 2, 1 and 0, items 2 and 1
                // take item 3's text and item 0 keeps its own.
                foreach (var value in multipleAffected)
                {
                    if (value <= 0)
                    {
                        continue;
                    }
                    
                    if (dayWorkGroup.Items[value] is not WorkScheduleGroupItem itemToChange)
                    {
                        continue;
                    }

                    itemToChange.Text = leftMostValue;
                }
                
                itemGroup.AddRange(multipleAffected);
            }

            if (dayWorkGroup.ConnectedToItemWithGroups is { } conntectedItemsGroups
                && dayWorkGroup.Items is { } dayWorkGroupItems)
            {
                // Only when the connected list has more entries than itemGroup are the grouped
                // items that are not in it replaced with blank items of colspan 1 and text 0.
                if (conntectedItemsGroups.Count > itemGroup.Count)
                {
                    foreach (var itemGroupId in itemGroup.Where(itemGroupId => !conntectedItemsGroups.Contains(itemGroupId)))
                    {
                        dayWorkGroupItems[itemGroupId] = new WorkScheduleGroupItem { Colspan = 1, Text = 0 };
                    }
                }
            }

            if (dayWorkGroup.OvertimeType is null || dayWorkGroup.TimeAndRegistrations is null)
            {
                continue;
            }

            // Each non-null overtime entry is cast to ICollection<int> so ids can be removed from
            // it in place; an entry of another type makes the cast throw.
            foreach (var overtimeType in dayWorkGroup.OvertimeType.Where(x => x is not null).Cast<ICollection<int>>())
            {
                // The ToList copy is needed because removing from the collection while enumerating
                // it would throw. Ids of items not found in any run are removed.
                foreach (var itemGroupId in overtimeType.Where(itemGroupId => !itemGroup.Contains(itemGroupId)).ToList())
                {
                    //First disable overtimes for irrelevant items. This is not done anywhere else
                    overtimeType.Remove(itemGroupId);
                }
            }
        }

        // Add registered events data
        if (options.GetRegisteredEvents)
        {
            // Events are loaded from 14 days before the options' start date to 14 days after its
            // end date, so events that reach into the range from outside are still found.
            var rowEvents = _registreringAccess.Load(options.Database, (long) row.PositionId!, options.StartDate.AddDays(-14), options.EndDate.AddDays(14));
            // Two registration types are left out of every day's event list, as they are when
            // absences are built.
            var filteredEvents = rowEvents.Where(x => x.RegistreringTypeKey !=
                                                         (int) SystemModivationEnum.Afstemning_Foretaget &&
                                                       x.RegistreringTypeKey !=
                                                       (int) SystemModivationEnum.AfstemningSlut);
            // The same group event list is assigned to every day of the row.
            var workGroupEvents = _workScheduleGroupEventRepository.GetWorkScheduleGroupEvents(options.GroupEventsOptions with { GroupId = row.GroupId });

            foreach (var day in (List<WorkScheduleDay>) row.Days!)
            {
                if (day is null)
                {
                    continue;
                }
                
                // An event belongs to a day when its start or end falls within the window from the
                // day before to the day after: for a day on the 10th, an event ending on the 9th
                // counts.
                var registeredEvents =
                    filteredEvents.Where(x => DateInterval.Create(day.Date.AddDays(-1), day.Date.AddDays(1)).ContainsDate(x.DatoInterval!.Start) ||
                                              DateInterval.Create(day.Date.AddDays(-1), day.Date.AddDays(1)).ContainsDate(x.DatoInterval!.End));
                day.PositionRegistreringer = registeredEvents.ToList();
                day.Events = workGroupEvents;
            }
        }

        // Relies on weeks of seven days starting at index 0, so the last day of week n is at index
        // n * 7 + 6: 6 for the first week, 13 for the second. A missing or null day is skipped.
        if (options.ShowGap)
        {
            // Iterate all the weeks in the range and set a border (see code in razor view)
            // after the week to create a gap between two weeks.
            var weeks = row.GetAllWeeks();
            var weekIndex = 0;
            foreach (var week in weeks)
            {
                if (row.Days!.ElementAtOrDefault(weekIndex * 7 + 6) is { } lastDayOfWeek)
                {
                    lastDayOfWeek.BorderBottom = true;
                }

                weekIndex++;
            }
        }

        // Sums the registered work hours over all days of the row, filtered days included, and
        // stores the total as a float.
        row.CalculatedHours = (float) ((List<WorkScheduleDay>) row.Days!).Sum(x => x.RegistredWorkHours);
    }

    /// <summary>
    /// Keeps a row only if it has days and at least one of them is NightWork, NoWork,
    /// AbsenceWorkHours or SicknessWorkHours. A row whose days are all Work or WorkHoursNotSet is
    /// removed, as is a row with null or empty days.
    /// </summary>
    private static void RemoveRowsWithoutAbsences(WorkScheduleGroup group)
    {
        group.Rows = group.Rows
            .Where(row => row.Days?.Count > 0
                          && row.Days.Any(d =>
                              new[]
                              {
                                  WorkScheduleWorkHourStatus.NightWork, WorkScheduleWorkHourStatus.NoWork,
                                  WorkScheduleWorkHourStatus.AbsenceWorkHours,
                                  WorkScheduleWorkHourStatus.SicknessWorkHours
                              }
                                  .Contains(d.WorkHourStatus)))
            .ToList();
    }

    /// <summary>
    /// Returns true, so GetDayWithNonStaffingData never takes its early return before the absence
    /// lists are built.
    /// </summary>
    private static bool CanAccessPastDates()
    {
        return true;
    }

    /// <summary>
    /// Builds a new day from the non-staffing data instead of changing the existing one. It then
    /// either swaps it into the slot mapped for currentDate, keeping the old day in updatedDays, or
    /// appends it. Days is not null here because PopulateRowWithOverviewData returns first when it
    /// is.
    /// </summary>
    private void ReplaceDayByDayWithNonStaffingData(
        WorkScheduleRow row,
        DateTime currentDate,
        NonStaffingDataMaps nonStaffingDataMaps,
        UsersOverviewCaches usersCaches,
        bool canAccessWorkData,
        Dictionary<DateTime, int> dateIndexMap,
        List<WorkScheduleDay> updatedDays,
        WorkScheduleFetchOptions options,
        DateTime today)
    {
        var day = GetDayWithNonStaffingData(
            new WorkScheduleDay { Date = currentDate },
            (long)row.PositionId!,
            nonStaffingDataMaps,
            usersCaches,
            canAccessWorkData,
            options,
            today
        );

        // Set again after the call so the slot always holds currentDate, whatever the builder did
        // with the date.
        day.Date = currentDate;

        if (dateIndexMap.ContainsKey(currentDate))
        {
            updatedDays.Add(((List<WorkScheduleDay>)row.Days!)[dateIndexMap[currentDate]]);
            ((List<WorkScheduleDay>)row.Days!)[dateIndexMap[currentDate]] = day;
            return;
        }

        // A sequence that is not a List is copied into a new List so the append and the later
        // indexed casts work.
        if (row.Days is not (List<WorkScheduleDay> or null))
        {
            var listWithDays = new List<WorkScheduleDay>();
            listWithDays.AddRange(row.Days);
            row.Days = listWithDays;
        }

        ((List<WorkScheduleDay>)row.Days!).Add(day);
    }

    /// <summary>
    /// Works in a fixed order: it clears the four absence-type statuses, applies work-hour status
    /// and then the sickness status. Open absences come next, and only then, when work data may be
    /// read, the planned, registered and result-based absences, which are merged into
    /// AbsenceDataLazyLoaded.
    /// </summary>
    private WorkScheduleDay GetDayWithNonStaffingData(
        WorkScheduleDay day,
        long positionId,
        NonStaffingDataMaps nonStaffingDataMaps,
        UsersOverviewCaches usersCaches,
        bool canAccessWorkData,
        WorkScheduleFetchOptions options,
        DateTime today)
    {
        day.RemoveStatus(WorkStatus.SicknessWorkHours);
        day.RemoveStatus(WorkStatus.AbsenceWorkHours);
        day.RemoveStatus(WorkStatus.NightWork);
        day.RemoveStatus(WorkStatus.NoWork);

        if (day.WorkHourStatusId == WorkStatus.WorkHours)
        {
            day.WorkStatus = usersCaches.WorkingWorkStatusLinkIdCache;
            day.AddStatus(WorkStatus.WorkHours);
        }

        var date = day.Date;

        // The key must be built exactly as in AddOverviewDataToGroups, from the position id, a
        // dash and the date. A hit in the sickness logs takes precedence over the sickness records
        // checked below.
        if (nonStaffingDataMaps.SickHashTable == null ||
            !nonStaffingDataMaps.SickHashTable.TryGetValue(positionId + "-" + day.Date,
                out var sicknessDate))
        {
            var sick = nonStaffingDataMaps.Sickness?.Where(s => s.DateInterval.Contains(date));

            if (sick?.Any() ?? false)
            {
                // A sickness record with a registration that carries a work status gives the day
                // that record's status and SicknessWorkHours. If no record has one, the day gets
                // the due-to-illness status with NoWork.
                var applySickness = sick.FirstOrDefault(x =>
                    x.RegistreringCargoCollection?.Any(y => y.WorkStatus != null) ?? false);

                day.WorkStatus = applySickness is not null
                    ? _workStatusRepository.GetWorkStatus(applySickness.WorkStatusLinkId)
                    : usersCaches.DueToIllnessWorkStatusLinkIdCache;
                day.RemoveStatus();
                day.AddStatus(applySickness is not null
                    ? Calmeria.Cargo.WorkStatus.SicknessWorkHours
                    : Calmeria.Cargo.WorkStatus.NoWork);
            }
        }
        else
        {
            // A logged sickness marks the day as sickness, due to illness.
            day.WorkStatus = usersCaches.DueToIllnessWorkStatusLinkIdCache;
            day.RemoveStatus();
            day.AddStatus(Calmeria.Cargo.WorkStatus.SicknessWorkHours);
        }

        // Stays null when no open absences were loaded, and is otherwise the list of open absences
        // covering this day.
        day.OpenAbsence = nonStaffingDataMaps.OpenAbsence?
            .Where(x => x.DateInterval.ContainsDate(day.Date))
            .ToList();

        if (!canAccessWorkData) return day;

        var plannedAbsences = nonStaffingDataMaps.Absence?.Where(s => s.ItemDate == date).ToList();
        // Sick leaves are only built when sickness statistics are shown, leaving out the two
        // registered-sickness codes. When they are not shown the list is null, and
        // CalculateAbsencesToAddFromAbsenceResults then adds nothing.
        var sickLeaves = options is { ShowSicknessStatisticsInOvertime: true }
            ? nonStaffingDataMaps.Sickness?.Where(s =>
                    s.DateInterval.ContainsDate(date) && !new List<int>
                        { (int)SickLeaveCode.SicknessRegistred, (int)SickLeaveCode.SicknessStatisticsRegistration }.Contains(s.SickleaveCodeKey))
                .Select(r => new OverviewAbsence { ItemDate = r.DateInterval.Start, EndDate = r.DateInterval.End, ItemSource = "Sickness" })
                .ToList()
            : null;

        // Null when the day has no scheme or the scheme is not in the cache; the absence builders
        // then skip every step that needs normal hours.
        var normalWorkHours = GetNormalWorkHoursForSchemeFromCache(day.WorkScheme?.Id, date, usersCaches);
        
        AttachAbsenceInfoToDay(positionId, day, date, nonStaffingDataMaps, usersCaches, today);

        var absencesToAdd = GetAbsenceRegistrationInfoForDay(positionId, day, date, nonStaffingDataMaps, normalWorkHours, plannedAbsences);

        // Concat is deferred; both sources are read when the result is ordered and listed below.
        absencesToAdd = absencesToAdd.Concat(CalculateAbsencesToAddFromAbsenceResults(sickLeaves,
            nonStaffingDataMaps.AbsenceResults?.Where(x => x.WorkDate.Date == date.Date).ToList(),
            nonStaffingDataMaps.AbsenceCodesList));
        day.AbsenceDataLazyLoaded =
            absencesToAdd.OrderBy(x => x.ItemDate).ToList();

        // HasAbsence is true exactly when the ordered list has at least one entry.
        day.HasAbsence = day.AbsenceDataLazyLoaded.Any();

        return day;
    }

    /// <summary>
    /// Returns the scheme's first normal work interval within the date, or null when there is no
    /// scheme. SpecifyKind only relabels the kind as UTC and keeps the clock value, so the window
    /// starts at the date's value and ends one millisecond before the next day after
    /// AsSystemForward.
    /// </summary>
    private DateTimeInterval? GetNormalWorkHoursForSchemeFromCache(
        int? schemeId,
        DateTime date,
        UsersOverviewCaches usersCaches)
    {
        var workDate = date;
        var workHoursScheme = schemeId is not null
            ? usersCaches.WorkSchemeCache.GetObject(schemeId.Value) 
            : null;

        var normalWorkHours = workHoursScheme?.GetFirstWorkHourForWorkHourSchemeKey(
            DateTime.SpecifyKind(workDate, DateTimeKind.Utc),
            DateTime.SpecifyKind(workDate, DateTimeKind.Utc).AddDays(1).AsSystemForward().AddMilliseconds(-1));
        return normalWorkHours;
    }

    private void AttachAbsenceInfoToDay(
      long positionId,
      WorkScheduleDay day,
      DateTime date,
      NonStaffingDataMaps nonStaffingDataMaps,
      UsersOverviewCaches usersCaches,
      DateTime today)
    {
        // Nothing is attached when there are no planned absences. Otherwise only those dated on
        // this day are passed on.
        if (nonStaffingDataMaps.Absence is not null && nonStaffingDataMaps.Absence.Any())
        {
            var filteredAbsences = nonStaffingDataMaps.Absence?.Where(x => x.ItemDate?.Date == date.Date).ToList();
            LoadStaffingAbsenceHoursFromToDate(positionId, day, date, filteredAbsences, 0, today, usersCaches,
                nonStaffingDataMaps.SicknessCommunication);
        }
    }

    /// <summary>
    /// Builds a day's absence list from planned absences and the position's registrations. Entries
    /// are split around the current time for today, dropped when an open absence covers them and
    /// turned into sickness registrations on full-day absences. They also get a status from the
    /// day's statuses and are reshaped against sickness records covering the date. Results depend
    /// on DateTime.Now whenever the date is today.
    /// </summary>
    private IEnumerable<OverviewAbsence> GetAbsenceRegistrationInfoForDay(
        long positionId,
        WorkScheduleDay dayWithNonStaffingData,
        DateTime date,
        NonStaffingDataMaps nonStaffingDataMaps,
        DateTimeInterval? normalWorkHours,
        IEnumerable<OverviewAbsence>? plannedAbsences)
    {
        var orderedRegistrations = _registreringAccess.GetOrderedRegistrations(
            positionId,
            date);

        var validSickleaveStatuses = new[]
        {
            WorkStatus.AbsenceWorkHours,
            WorkStatus.SicknessWorkHours
        };
        
        // With the flag set, the status is the first of AbsenceWorkHours or SicknessWorkHours
        // found on the day; otherwise it is None, which lets the status pass below assign one.
        OverviewAbsence createOverviewAbsences(DateTime start, DateTime end, int? absenceCodeId, long? sicknessCommunicationId, string source, string registrationSource,
            bool withStatusFromRegistration = false)
        {
            return new OverviewAbsence
            {
                ItemDate = start,
                EndDate = end,
                ItemSource = source,
                AbsenceCodeId = absenceCodeId,
                SicknessCommunicationId = sicknessCommunicationId,
                RegistrationSource = registrationSource,
                Status = withStatusFromRegistration
                    ?  dayWithNonStaffingData.Statuses.Intersect(validSickleaveStatuses).FirstOrDefault()
                    : WorkStatus.None
            };
        }

        var absencesToRemove = new List<OverviewAbsence>();
        var absences = new List<OverviewAbsence>();

        // Starts from a copy of the planned absences, or an empty list, so adding registrations
        // does not change the caller's data.
        var mergedData = (plannedAbsences ?? Enumerable.Empty<OverviewAbsence>()).ToList();

        if (normalWorkHours is not null)
        {
            // Registrations are merged in only when the day is not already marked as sickness or
            // absence, which keeps one period from being listed twice. The two excluded types
            // match those left out of the events.
            mergedData.AddRange(orderedRegistrations
                .Where(x =>
                    x.RegistreringTypeKey != (int)SystemModivationEnum.Afstemning_Foretaget
                    && x.RegistreringTypeKey != (int)SystemModivationEnum.AfstemningSlut
                    && x.DatoInterval?.ContainsDate(date) == true
                    && !new[]
                    {
                        WorkScheduleWorkHourStatus.SicknessWorkHours,
                        WorkScheduleWorkHourStatus.AbsenceWorkHours
                    }.Contains(dayWithNonStaffingData.WorkHourStatus)
                    )
                .Select(x => new OverviewAbsence { ItemDate = x!.DatoInterval!.Start, EndDate = x!.DatoInterval!.End })
            );

            mergedData = MergeAbsencesFromToOneBigList(mergedData.OrderBy(x => x.ItemDate).ToList());

            // Only applies to today, when exactly one merged entry exists and it starts inside
            // normal hours.
            var target = mergedData
                .Where(o => o.ItemDate.Date == date.Date
                            && date.Date == DateTime.Today
                            && mergedData.Count == 1
                            && normalWorkHours.Value.Contains(o.ItemDate))
                .ToList();
            for (var i = 0; i < target.Count; i++)
            {
                // The first result replaces the entry in the target list, and any further results
                // are added to absences directly.
                var result = MergeAbsencesAtIndex(target[i], target[i], normalWorkHours.Value.Start, DateTime.Now);
                target[i] = result[0];
                absences.AddRange(result.Skip(1));
            }

            // When the day has AbsenceWorkHours and an entry for today was split, an absence from
            // the normal start time today up to the current moment is added.
            absences.AddRange(
                dayWithNonStaffingData.Statuses.Contains(WorkStatus.AbsenceWorkHours)
                && target.Any()
                    ? new[] { createOverviewAbsences(DateTime.Today.Date.Add(normalWorkHours.Value.Start.TimeOfDay),
                        DateTime.Now, null, null, "AbsenceRegistration", "Absence") }
                    : Array.Empty<OverviewAbsence>());
        }

        // Keeps the open-absence intervals that equal an interval of a merged absence, compared by
        // the interval type's own equality, and then groups adjoining intervals that share start,
        // end and span.
        var filteredAbsences = nonStaffingDataMaps.OpenAbsence?.Select(x => x.DateInterval).Intersect(mergedData.OrderBy(x => x.ItemDate).Select(x => DateInterval.CreateFromBoundaries(x.ItemDate, x.EndDate))).ToArray() ?? Array.Empty<DateTimeInterval>();
        var absenceIntervals = filteredAbsences.GroupAdjoining((a, b) => a.Start == b.Start && a.End == b.End && a.SegmentSpan == b.SegmentSpan);

        // Drops merged absences already covered by an open absence inside a shared interval, so
        // the same period is not shown twice. When there is no open absence data every merged
        // absence is kept.
        absences.AddRange(mergedData.Where(x => nonStaffingDataMaps.OpenAbsence?.Any(oa => absenceIntervals.Any(f => f.ContainsInterval(DateTimeInterval.CreateFromBoundaries(x.ItemDate, x.EndDate)) && f.ContainsInterval(oa.DateInterval))) != true));

        // Iterates a copy because the loop replaces the absences list while running.
        foreach (var absence in absences.ToList())
        {
            if (normalWorkHours is not null)
            {
                // Only absences inside normal hours on a full-day absence, which is never today,
                // can be turned into sickness registrations.
                if (normalWorkHours.Value.ContainsInterval(DateInterval.CreateFromBoundaries(absence.ItemDate,
                        absence.EndDate)) 
                    && IsFullDayAbsence(orderedRegistrations, date, normalWorkHours))
                {
                    //Check for active sickness registration (Means absence will converted to sickleave)
                    var sicknessRegistration = orderedRegistrations.FirstOrDefault(r =>
                        DateTimeInterval.CreateFromBoundaries(r.DatoInterval?.Start, r.DatoInterval?.End)
                            .ContainsDate(date) && r.RegistreringTypeKey ==
                        (int)SystemModivationEnum.Sygefravaer_Indberettet);

                    // Without a registered sickness code on the covering registration, any
                    // sickness registration with a code turns the absence into one that runs to
                    // the end of normal hours. With no such registration the absence is marked for
                    // removal.
                    if (string.IsNullOrEmpty(sicknessRegistration?.Tilmeldingskode))
                    {
                        var sickness = new[]
                        {
                            (int)SystemModivationEnum.Sygefravaer_Indberettet,
                            (int)SystemModivationEnum.Sygefravaer_Statistik_Indberettet
                        };

                        var absenceRegistration = orderedRegistrations.FirstOrDefault(r =>
                            sickness.Contains(r.RegistreringTypeKey!.Value));

                        if (absenceRegistration != null &&
                            !string.IsNullOrEmpty(absenceRegistration.Tilmeldingskode))
                        {
                            absences = absences.Where(o => o.ItemDate != absence.ItemDate).ToList();

                            var b = absence;
                            absences.Add(new OverviewAbsence
                            {
                                ItemDate = b.ItemDate,
                                EndDate = normalWorkHours.Value.End,
                                ItemSource = "SicknessRegistration"
                            });
                        }
                        else
                        {
                            absencesToRemove.Add(absence);
                        }

                        continue;
                    }

                    // When the covering sickness registration has a code, the absence is replaced
                    // by one ending at the normal end, with the code as its communication id, or 0
                    // when the code is not a number.
                    absences = absences.Where(o => o.ItemDate != absence.ItemDate).ToList();

                    var b1 = absence;
                    absences.Add(new OverviewAbsence
                    {
                        ItemDate = b1.ItemDate,
                        EndDate = normalWorkHours.Value.End,
                        ItemSource = "SicknessRegistration",
                        SicknessCommunicationId = long.TryParse(sicknessRegistration.Tilmeldingskode, out var id)
                            ? id
                            : 0
                    });
                }
            }

            // Only absences without a status get one here. NightWork and NoWork on the day win
            // over everything else.
            if (absence.Status != WorkStatus.None)
            {
                continue;
            }

            if (dayWithNonStaffingData.Statuses.Contains(WorkStatus.NightWork))
            {
                absence.Status = WorkStatus.NightWork;
            }
            else if (dayWithNonStaffingData.Statuses.Contains(WorkStatus.NoWork))
            {
                absence.Status = WorkStatus.NoWork;
            }
            else if (date.Date == DateTime.Today)
            {
                // Today an absence counts as absence during work hours if now is within normal
                // hours or the absence itself spans the current moment; otherwise it keeps status
                // None.
                if ((normalWorkHours?.Contains(DateTime.Now) ?? false) 
                    || (absence.ItemDate <= DateTime.Now && absence.EndDate >= DateTime.Now))
                {
                    absence.Status = WorkStatus.AbsenceWorkHours;
                }
            }
            else if (normalWorkHours?.Overlaps(
                         DateTimeInterval.CreateFromBoundaries(absence.ItemDate, absence.EndDate)) ?? false)
            {
                // On other days an absence that overlaps the normal hours counts as absence during
                // work hours.
                absence.Status = WorkStatus.AbsenceWorkHours;
            }
        }

        absences = absences.Except(absencesToRemove).ToList();

        var target2 = nonStaffingDataMaps.Sickness?.Where(x => x.DateInterval.Contains(date)).ToList();
        
        if (target2 is not null)
        {
            // The sickness records selected here have their intervals trimmed against the current
            // time and normal hours before they are added as absences.
            foreach (var current in target2.TakeMid(x => x.DateInterval.Duration.TotalHours == 24))
            {
                var firstItemDuration = normalWorkHours?.Duration;
                var totalAbsenceDuration = current.DateInterval?.Duration;
                
                if (normalWorkHours?.Contains(DateTime.Now) is true && DateTime.Now > current.DateInterval?.Start)
                {
                    // Now is inside normal hours and after the start, so the end is cut to the
                    // start's date plus the current time of day: a start at 00:00 and now 10:30
                    // gives an end of 10:30.
                    var end = ((DateTime)current.DateInterval?.Start!).Add(DateTime.Now.TimeOfDay);
                    current.DateInterval = DateTimeInterval.Create(current.DateInterval.Start, end);
                }
                else if (normalWorkHours?.Contains(DateTime.Now) is true && DateTime.Now < current.DateInterval?.End)
                {
                    // The start is moved later by the sickness duration minus the normal duration:
                    // a 24-hour record against 8 normal hours starts 16 hours later.
                    var start = ((DateTime)current.DateInterval?.Start!).AddHours(totalAbsenceDuration!.Value.TotalHours - firstItemDuration!.Value.TotalHours);
                    current.DateInterval = DateTimeInterval.Create(start, current.DateInterval.End);
                }
                else if (normalWorkHours?.Contains(DateTime.Now) is false && current.DateInterval?.End < DateTime.Now)
                {
                    var start = ((DateTime)current.DateInterval?.Start!).AddHours(totalAbsenceDuration!.Value.TotalHours - firstItemDuration!.Value.TotalHours);
                    current.DateInterval = DateTimeInterval.Create(start, current.DateInterval.End);
                }
                else if (normalWorkHours?.Contains(DateTime.Now) is false && current.DateInterval?.End > DateTime.Now && absences.Count == 1 && absences[0].ItemDate == date)
                {
                    // Outside normal hours, for a record still running when the day's single
                    // absence starts on the date, the end is set to the start plus the normal
                    // duration, 8 hours for an 8-hour scheme.
                    var end = ((DateTime)current.DateInterval?.Start!).Add(firstItemDuration!.Value);
                    current.DateInterval = DateTimeInterval.Create(current.DateInterval.Start, end);
                }
            }
            // Each sickness record covering the date becomes an absence with its code key and id,
            // so these also take part in the containment pass below.
            absences.AddRange(target2.Select(x => createOverviewAbsences(x.DateInterval.Start, x.DateInterval.End, x.SickleaveCodeKey, x.Id, nameof(Sickleave), "Sickness")));

            foreach (var current in absences)
            {
                // An absence lying wholly inside one or more sickness records is stretched or
                // shrunk from its start by the hours of the absences between its start and the
                // earliest end of those records, divided by their count.
                var sickness = target2.Where(x => x.DateInterval.ContainsInterval(DateInterval.CreateFromBoundaries(current.ItemDate, current.EndDate))).ToList();

                if (sickness.Any())
                {
                    var end = sickness.MinBy(x => x.DateInterval.End)!.DateInterval.End;
                    // Example: for an 08:00–16:00 sickness absence with a 09:00–11:00 absence
                    // inside it, the sum is 8 + 2 = 10 hours for one record, so the first absence
                    // ends at 18:00.
                    var timeSpan = absences.Where(x => x.ItemDate >= current.ItemDate && x.EndDate <= end).Sum(x => (x.EndDate - x.ItemDate).TotalHours) / sickness.Count;
                    current.EndDate = current.ItemDate.Add(TimeSpan.FromHours(timeSpan));
                    sickness = sickness.Where(x => !x.DateInterval.ContainsInterval(DateInterval.CreateFromBoundaries(current.ItemDate, current.EndDate)))
                        .TakeLast(sickness.Count - 1)
                        .ToList();
                    // The remaining records are placed one after another from the computed end,
                    // each keeping its duration. These are the same objects held in
                    // nonStaffingDataMaps.Sickness, so later days of the row see the moved
                    // intervals.
                    sickness = sickness.TakeLast(sickness.Count).Select(x =>
                    {
                        x.DateInterval = DateTimeInterval.Create(end, end.Add(x.DateInterval.Duration));
                        end = x.DateInterval.End;
                        return x;
                    }).ToList();
                }
            }
        }

        if (normalWorkHours is not null)
        {
            // An absence is kept when the open-absence list is empty, or when it starts on this
            // date and contains, or is contained by, some absence. Sickness entries are always
            // kept. A null open-absence list does not pass the first test, because the lifted
            // result of the negation is not true.
            absences = absences.Where(x => !nonStaffingDataMaps.OpenAbsence?.Any() == true 
                || absences.Any(a => x.ItemDate.Date == date && (DateTimeInterval.CreateFromBoundaries(x.ItemDate, x.EndDate).ContainsInterval(DateTimeInterval.Create(a.ItemDate, a.EndDate))
            || DateTimeInterval.CreateFromBoundaries(a.ItemDate, a.EndDate).ContainsInterval(DateTimeInterval.Create(x.ItemDate, x.EndDate))))
            || x.Status is WorkStatus.SicknessWorkHours
                               ).ToList();
        }

        return absences;
    }

    /// <summary>
    /// When planned absences are loaded, all of them are returned, whatever their date. Only when
    /// that list is null are the day's absence results turned into absences.
    /// </summary>
    private IEnumerable<OverviewAbsence> GetAbsenceResultInfoForDay(
        long positionId,
        IEnumerable<OverviewAbsence>? sickLeaves,
        DateTime date,
        NonStaffingDataMaps nonStaffingDataMaps)
    {
        var absenceResults = 
            nonStaffingDataMaps.AbsenceResults?
            .Where(x =>
                x.WorkDate.Date == date.Date)
            .ToList();

        if (nonStaffingDataMaps.Absence is not null)
        {
            return nonStaffingDataMaps.Absence!;
        }
        
        var codes = nonStaffingDataMaps.AbsenceCodesList;

        return CalculateAbsencesToAddFromAbsenceResults(sickLeaves, absenceResults, codes);
    }

    /// <summary>
    /// Returns an empty list when the results, the codes or the sick leaves are null. Otherwise
    /// each absence result becomes an absence spanning its day start to day end, with its calendar
    /// and schedule colours set from the absence code.
    /// </summary>
    private IEnumerable<OverviewAbsence> CalculateAbsencesToAddFromAbsenceResults(
        IEnumerable<OverviewAbsence>? sickLeaves,
        List<DailyResultCargoMini>? absenceResults,
        Dictionary<int, FravaerskodeCargo>? absenceCodesList)
    {
        if (absenceResults is null || absenceCodesList is null)
        {
            return [];
        }
        
        if (sickLeaves is null)
        {
            return [];
        }
        
        var absencesToAdd = new List<OverviewAbsence>();
        // A result dated within a sick leave is skipped as a duplicate unless its type is NoWork
        // or SicknessWorkHours, which are always added.
        foreach (var absenceResult in absenceResults)
        {
            // Since we might add absences from the sick list we need to check that we aren't adding duplicates 
            if (sickLeaves.Any(x => 
                    absenceResult.WorkDate >= x.ItemDate
                    && absenceResult.WorkDate <= x.EndDate
                )
                && absenceResult.AbsenceType is 
                    not ((int)WorkScheduleWorkHourStatus.NoWork)
                    and not ((int)WorkScheduleWorkHourStatus.SicknessWorkHours)
                )
            {
                continue;
            }

            // A result without a code looks up key 0. A code missing from the dictionary throws
            // KeyNotFoundException.
            var code = absenceCodesList[absenceResult.AbsenceCode!.GetValueOrDefault()];
            absenceResult.ColorCalendar = code.KalenderArreglmentsKode.ToString();
            absenceResult.ColorWorkSchedule = code.StaffingArrangementsCode.ToString();

            // The asserts only run in debug builds; in other builds a null day start or end throws
            // at the cast below.
            Debug.Assert(absenceResult.DayStart is not null, $"Attempted to add null day start to absence codes list. Value for day start {absenceResult.WorkDate}");
            Debug.Assert(absenceResult.DayEnd is not null, $"Attempted to add null day end to absence codes list. Value for day end {absenceResult.WorkDate}");
            
            absencesToAdd.Add(new OverviewAbsence
            {
                ItemDate = (DateTime)absenceResult.DayStart!,
                EndDate = (DateTime)absenceResult.DayEnd!,
                ItemSource = "AbsenceResults",
                AbsenceCodeId = absenceResult.AbsenceCode,
            });
        }

        return absencesToAdd;

    }

    /// <summary>
    /// Today is never a full-day absence. On other days the first registration of a
    /// registered-absence or sickness type is compared with the normal hours by segment length in
    /// minutes: an 8-hour registration against 08:00–16:00 gives 480 on both sides, so true. A
    /// registration found with no normal hours gives false.
    /// </summary>
    private static bool IsFullDayAbsence(IOrderedEnumerable<RegistreringCargo>? orderedRegistrations, DateTime date, DateTimeInterval? normalWorkHours)
    {
        if (date.Date == DateTime.Today)
        {
            return false;
        }

        var absenceDuration = orderedRegistrations?.FirstOrDefault(r =>
            Enumerable.Contains(new int?[]
                {
                    (int)SystemModivationEnum.Fravaer_Registreret,
                    (int)SystemModivationEnum.Sygefravaer_Indberettet,
                    (int)SystemModivationEnum.Sygefravaer_Statistik_Indberettet
                },
                    r.RegistreringTypeKey)
        )?.DatoInterval?.Segment;

        // The total length of the two spans is compared; with no
        // registration and no normal hours both sides are null and the result is true.
        return absenceDuration?.TotalMinutes == normalWorkHours?.Segment.TotalMinutes;
    }
}
