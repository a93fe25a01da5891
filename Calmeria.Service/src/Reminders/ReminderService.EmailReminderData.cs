using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Cargo.Reminders;
using Calmeria.Cargo.Services;
using Calmeria.Service.Grunndata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Reminders
{
    public partial class ReminderService : AbstractService
    {
        /// <summary>
        /// Loads everything the e-mail run shares once: wage group assignments, wage groups, period
        /// data, all deadline setups, all positions and approval statuses. Per-manager calls then
        /// read from this holder and do not query again.
        /// </summary>
        private EmailingGlobalDataHolder CreateGlobalDataMappingForEmails(DateTime today, DeadlineType deadlineType, 
            ITransactionHelper t)
        {
            //hold på resultater her slik at vi ikke henter data mer enn vi enn gjør. Noen calls kan bli store hvis vi henter mye data. Periods
            //og Deadlines er globale
            var wageGroupAssignmentMap = _ansattService.ListAllPositionsWageGroups(t);
            Dictionary<int, LonnsgruppeCargo> wageGroupMap = GrunndataService.ListLonnsgruppeCargoListe(t).Values.
                ToDictionary(x => x.LonnsgruppeNr,x => x);
            Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> periodDataMap = _sqlDb.ListPeriodDataForMatchingDeadlineSetupsUsingPeriods(deadlineType,t);
            //vi henter alle, ikke bare med perioder slik at
            //vi får med forfall som brukes med "lag påminnelse slik at forfallet er på bestemt tidspunkt" og sånt
            var deadlineSetups = _oppsettService.ListDeadlineSetupsWithDataById(null, t);

            Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>> positionsMap
               = _employeeService.ListPositionsWithEmploymentDatesInList(null, t);


            // Approval statuses for every position are fetched once for the whole span the run can
            // touch, so later lookups stay in memory.
            DateTimeInterval entirePeriodForAllCalculatedDays = GetEntirePeriodForCalculatedDays(today);
            Dictionary<long, Dictionary<DateTime, ApprovalStatusEnum>> allCalculatedDaysMap = GetAllCalculatedDays(null, entirePeriodForAllCalculatedDays,t);



            var dataHolder = new EmailingGlobalDataHolder()
            {
                BrukerAssignmentMapping = new Dictionary<string, List<long>>(),
                DeadlineSetups = deadlineSetups,
                PeriodDataMap = periodDataMap,
                PositionsMap = positionsMap,
                WageGroupAssignmentMap = wageGroupAssignmentMap,
                WageGroupMap = wageGroupMap,
                AllCalculatedDaysMap = allCalculatedDaysMap
            };
            return dataHolder;
        }

        private Dictionary<long, Dictionary<DateTime, ApprovalStatusEnum>> GetAllCalculatedDays(List<long> positions, DateTimeInterval dates, ITransactionHelper t)
        {
            var positionMap = _registreringService.ListAnsattDatoCargosInDateIntervalForPositionsOrAll(positions, dates.Start, dates.End,t);
            // Only the approval status for each position and date is kept. The rest of each day's
            // data is dropped.
            return positionMap.ToDictionary(x =>x.Key, x =>x.Value.ToDictionary(y =>y.Key, y => y.Value.ApprovalStatus));
        }

        private void ExtendDataHolderMappingForBrukerList(EmailingGlobalDataHolder dataHolder,
            List<BrukerEmailInfoCargo> suitableBrukers, ITransactionHelper t)
        {
            //denne streng tatt har ingen batching. noen må kanskje opprette eget varsler per avdeling hvis for mange brukere har tilgang til en avdeling. kun det
            //ved store kunder
            var mapping = _assignmentsService.ListPositionIdsAssignedByDepartmentsForBrukerIds(suitableBrukers.Select(x => x.BrukerId).ToList(),t);
            // The mapping is replaced, not merged. Only users from the latest call are kept.
            dataHolder.BrukerAssignmentMapping = mapping;
        }

        private List<PositionWageGroupInfo> ListPositionWageGroupsForLastDateInterval(Dictionary<long, List<KeyValuePair<int, DateTime>>> wageGroupAssignmentMap, long positionId,
            DateTime today, Dictionary<int, LonnsgruppeCargo> wageGroupMap)
        {
            //samlet liste av lønnsgrupper og hvor mange dager siden de var aktive. filtrert til 30 dager tilbake siden alt som skjer før det er irrelevant.
            //vi sorterer også. 
            var activeLasDates = wageGroupAssignmentMap.ContainsKey(positionId) ? wageGroupAssignmentMap[positionId]:
                new List<KeyValuePair<int, DateTime>>();
            var wageGroupsToFilterDatesFor = activeLasDates.Select(x =>
            {
                // TimeSpan.Days drops partial days. Today minus a date 2.9 days back gives 2.
                var diff = (today - x.Value).Days;
                return (x.Key, x.Value, diff);
            }).OrderBy(x => x.ToTuple().Item3).ToList();
            List<PositionWageGroupInfo> positionWageGroupsFiltered = new List<PositionWageGroupInfo>();
            int? daysDiff = null;
            //vi begrenser til 30 dager så les comments over
            foreach (var w in wageGroupsToFilterDatesFor)
            {
                var (wageGroupId, dateActive, diff) = w;
                // A negative diff means the group only becomes active after today, so it is
                // skipped.
                if (diff < 0)
                {
                    continue;
                }

                // Diffs are sorted ascending and this checks the previous group's diff, so the
                // first group older than 30 days is still kept. Example: diffs 5, 40, 60 keep 5
                // and 40 and stop at 60, so the group that was active when the window opened is
                // included.
                if (daysDiff.HasValue && daysDiff.Value > NumberOfDaysToLookInPastForWageGroupChanges)
                {
                    break;
                }

                // Every entry has the same positionId, so this list holds at most one
                // PositionWageGroupInfo that collects all of its groups.
                var exists = positionWageGroupsFiltered.Find(x => x.PositionId == positionId);
                if(exists == null)
                {
                    exists = new PositionWageGroupInfo() { PositionId = positionId, WageGroups = new List<WageGroupInfo>() };
                    positionWageGroupsFiltered.Add(exists);
                }
                var gInfo = new WageGroupInfo() { ActiveFrom = dateActive, WageGroupId = wageGroupId,
                    DeadlineSetupIds = wageGroupMap[wageGroupId].DeadlineSetups };
                exists.WageGroups.Add(gInfo);
                daysDiff = diff;
            }

            return positionWageGroupsFiltered;
        }

        private List<long> ListPositionIdsToFetchWageGroupsFor(List<long> positionIds, DateTime today, ITransactionHelper t, EmailingGlobalDataHolder globals, 
            out Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>> positionsMap)
        {
            // The out parameter must be set before the early return, so callers always get a map,
            // possibly empty.
            positionsMap = new Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>>();
            //Finn position ids hos alle ansatte i avdelinger som er tilgjengelig for denne brukeren
            if (positionIds.IsNullOrEmpty())
            {
                return new List<long>();
            }

            Dictionary<long,Dictionary<long, PositionsCorrelationIdAndEmploymentDates>> ansattIdAndPositions = new Dictionary<long, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>>();
            
            positionsMap = GetPositionsMapFromGlobals(positionIds, globals,t);
            foreach (var p in positionsMap)
            {
                foreach(var v in p.Value)
                {
                    // Each position id points to its whole employee group so correlated siblings
                    // can be found. Add throws if the same position id shows up under two keys.
                    ansattIdAndPositions.Add(v.Key, p.Value);
                }
            }
            HashSet<long> positionIdsToFetch = new HashSet<long>();
            foreach (var p in positionIds)
            {
                // Every requested id must have been found in positionsMap. A missing one stops the
                // whole run instead of being skipped quietly.
                if (!ansattIdAndPositions.TryGetValue(p, out var relevantPositions))
                {
                    throw new InvalidOperationException($"Had to use positionid {p} to create reminders but no such position was found!");
                }
                var usedPosition = relevantPositions[p];
                List<KeyValuePair<long, PositionsCorrelationIdAndEmploymentDates>> goForwardUntil30DaysFromToday;
                if (!string.IsNullOrEmpty(usedPosition.CorrelationId))
                {
                    //hent alle lønnsgrupper fra korrelerte stillinger og se etter increases og decreases på dem også
                    goForwardUntil30DaysFromToday = relevantPositions
                        .Where(x => x.Value.CorrelationId == usedPosition.CorrelationId).ToList();
                }
                else
                {
                    //positionene har ingen korrelasjon til hverandre, legg bare til denne stillingen
                    goForwardUntil30DaysFromToday = new List<KeyValuePair<long, PositionsCorrelationIdAndEmploymentDates>>();
                    goForwardUntil30DaysFromToday.Add(new KeyValuePair<long, PositionsCorrelationIdAndEmploymentDates>(p, usedPosition));
                }

                var endDate = today;
                var startingDate = today.AddDays(-NumberOfDaysToLookInPastForWageGroupChanges);
                // Both ends are inclusive, so the walk covers 31 days, today-30 through today.
                while (startingDate <= endDate)
                {
                    // Find returns the first candidate whose employment interval holds the day.
                    // Overlapping correlated positions therefore give only that first one for the
                    // day.
                    var positionMatch = goForwardUntil30DaysFromToday.Find(x => x.Value.Interval.DateExistsInsideIntervalInclusive(startingDate));
                    //iden ble ikke funnet (ugyldig posisjon uten ansettelsesdatoer) så vi henter ikke påminnelser for denne posisjonen
                    if(!positionMatch.Equals(default(KeyValuePair<long, PositionsCorrelationIdAndEmploymentDates>)) && !positionIdsToFetch.Contains(positionMatch.Key))
                    {
                        positionIdsToFetch.Add(positionMatch.Key);
                    }
                    startingDate = startingDate.AddDays(1);
                }
            }
          
            return positionIdsToFetch.ToList();
        }

        private Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>> GetPositionsMapFromGlobals(List<long> positionIds, 
            EmailingGlobalDataHolder globals, ITransactionHelper t)
        {
            if (globals != null)
            {
                var map = globals.PositionsMap;
                var positionIdsMap = new HashSet<long>(positionIds.Distinct());
                // A whole employee group is kept when any of its positions was requested, so
                // correlated positions that were not asked for come along too.
                return map.Where(x => x.Value.Any(y => positionIdsMap.Contains(y.Key))).ToDictionary(x => x.Key, x => x.Value);
            }
          // Without globals, the lookup goes only to the listed positions and not to all
          // positions.
          return _employeeService.ListPositionsWithEmploymentDatesInList(positionIds, t);
        }

        private List<DeadlineReminderData> ListDeadlineEmailRemindersForManager(string managerId, EmailingGlobalDataHolder globals, ITransactionHelper t)
        {
            List<DeadlineReminderData> reminders = new List<DeadlineReminderData>();
            var positionIds = ListDepartmentAssignedPositionsForManagerFromGlobals(managerId, globals,t);
            // No assigned positions means nothing to compute. The empty list is returned straight
            // away.
            if (positionIds.Count == 0)
            {
                Log.TraceExit(reminders);
                return reminders;
            }
            reminders = ListFilteredDeadlineRemindersToSend(
                positionIds, DeadlineType.ManagerApproval, t,true,false, globals);
            return reminders;
        }

        private List<long> ListDepartmentAssignedPositionsForManagerFromGlobals(string managerId, EmailingGlobalDataHolder globals, ITransactionHelper t)
        {
            if(globals != null)
            {
                // A manager with no entry in the mapping gets no positions and so no reminders.
                // There is no fallback to a database lookup here.
                if(globals.BrukerAssignmentMapping.TryGetValue(managerId, out var myDep))
                {
                    return myDep;
                }
                return new List<long>();
            }
            return _assignmentsService.ListPositionIdsAssignedByDepartmentsForBruker(managerId,t);
        }

        private List<DeadlineReminderData> ListFilteredDeadlineRemindersToSend(List<long> positionIds, DeadlineType deadlineType,
            ITransactionHelper t, bool sendEmail, bool sendNotif, EmailingGlobalDataHolder globals)
        {
            var today = Now.Date;
            List<DeadlineReminderData> activeReminders = new List<DeadlineReminderData>();            
            var deadlineAssignmentsPerPositionId = CalculateFilteredPositionsFromAssignedWageGroupsAndDeadlines(positionIds,
                today, globals, t);
            // No position matched any deadline setup, so no setups need to be loaded.
            if (deadlineAssignmentsPerPositionId.PositionDeadlineSetupsMap.Count == 0)
            {
                Log.TraceExit(activeReminders);
                return activeReminders;
            }
            var allDeadlineSetupIds = deadlineAssignmentsPerPositionId
                .PositionDeadlineSetupsMap.SelectMany(x => x.Value).Distinct().ToList();


            //GJENNOMGÅR DEADLINES OG FINN UT AV HVORDAN DE SKULLE SENDES TIL HVEM
            //Hent forfallsoppsettene slik at vi har alle forfallene som må hentes.
            Dictionary<int, DeadlineSetupCargo> deadlineSetups = GetDeadlineSetupsFromGlobals(allDeadlineSetupIds, globals, t);
            activeReminders = ListDeadlineRemindersPerSetup(deadlineType, deadlineSetups.Values.ToList(), sendEmail, sendNotif, 
                deadlineAssignmentsPerPositionId, globals,t);
        
            return activeReminders;
        }

        private Dictionary<int, DeadlineSetupCargo> GetDeadlineSetupsFromGlobals(List<int> setupIds, EmailingGlobalDataHolder globals, ITransactionHelper t)
        {
            if (globals != null)
            {
                var map = globals.DeadlineSetups;
                var setupIdsMap = new HashSet<int>(setupIds);
                // Only setups referenced by these positions are passed on, even though globals
                // hold all of them.
                return map.Where(x =>setupIdsMap.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);
            }
            return _oppsettService.ListDeadlineSetupsWithDataById(setupIds, t);
        }

        private DateTimeInterval CalculateMatchingIntervalForPeriodFromToday(DateTime today, PeriodTypeEnum periodType, List<DateTimeInterval> periodData)
        {
            //HVORDAN FUNGERER NESTE MÅNEDSPERIODE OG FORRIGE MÅNEDSPERIODE? 
            //Periodevalget tar alltid med henholdsvis forrige og neste måned, men fylt ut med dager
            //dersom den månedsperioden starter over selve den iterende periodedatoen
            //Eksempel: Neste måneds lønnsperiode begynner 25. dennne måneden -> legg til dager frem til den da
            //eksempel2: Forrige lønnsperiode begynner før 10 forrige mnd , legg til dager frem til første i forrige periode
            //Hvis det er over 30 dager (kan ikke være for potensielt lange perioder som 26 dager forbi(-30) men må være "30 frem")
            //legger vi til 30 uten å gå utenfor verdien (fremtidige forfall)
            DateTimeInterval currentPeriodInterval = CalculatePeriodInterval(periodType,PeriodSettingEnum.Current,today,periodData);
            DateTimeInterval nextPeriodInterval = CalculatePeriodInterval(periodType,PeriodSettingEnum.Current, today, periodData);
            DateTimeInterval prevPeriodInterval = CalculatePeriodInterval(periodType, PeriodSettingEnum.Previous, nextPeriodInterval.Start, periodData);
            var interval30DaysReal = today.AddDays(MaxNrOfDaysBetweenReminderAndDeadline);
            // The end is the later of the current period's end and today+30, so the window always
            // reaches at least 30 days ahead.
            var endOfNextPeriod = currentPeriodInterval.End > interval30DaysReal ? currentPeriodInterval.End : interval30DaysReal;
            DateTimeInterval intervalIncludingContinousDays = new DateTimeInterval(prevPeriodInterval.Start, endOfNextPeriod,false);
            // A start after the end means the period data gave intervals that do not fit together.
            // This throws instead of returning an empty window.
            if(intervalIncludingContinousDays.Start > intervalIncludingContinousDays.End)
            {
                throw new InvalidOperationException("Calculating previous current period intervals is messed up");
            }
            return intervalIncludingContinousDays;
        }

        ///<summary>
        ///henter intervall som datoen passer inn i hvis mulig. Hvis ikke velges intervallet som
        ///er nærmest.
        ///</summary>
        private DateTimeInterval GetDateIntervalFromPeriodSettings(DateTime dateInRelationTo, bool previous,
            List<DateTimeInterval> periodData)
        {
            if (periodData.IsNullOrEmpty())
            {
                throw new InvalidOperationException("No period data supplied for a period type");
            }
            //sorter på start
            periodData = periodData.OrderBy(x => x.Start).ToList();
            DateTimeInterval matching;
            if (periodData.Exists(x => x.DateExistsInsideIntervalInclusive(dateInRelationTo)))
            {
                matching = periodData.First(x => x.DateExistsInsideIntervalInclusive(dateInRelationTo));
            }
            else
            {
                // No period contains the date, so the nearest one by midpoint distance is picked.
                // OrderBy is stable, so on a tie the earlier-starting period wins.
                matching = periodData.OrderBy(x =>
                {
                    //bruk mid interval til å regne ut dette
                    var interval = DateTimeHelper.DateTimeInBetween(x.Start,x.End);
                    return Math.Abs((dateInRelationTo - interval).Days);
                }).First();
            }
            if (previous)
            {
                //prøv å hent forrige hvis relevant (ikke første)
                var i = periodData.IndexOf(matching);
                // The first period has nothing before it, so "previous" keeps the matched period
                // itself.
                if (i != 0)
                {
                    matching = periodData[i - 1];
                }
            }
            return new DateTimeInterval(matching.Start, matching.End,false);
        }

        private HashSet<DateTime> ListDatesRepeatingNotifAppearsOn(DateTime dateOfDeadline, DeadlineSetupNotifItem notif)
        {
            // StartsAfterDays.Value throws when it is null, so repeating notifications need it
            // set.
            var startingDateForNotif = dateOfDeadline.AddDays(notif.StartsAfterDays.Value);

            var notifDatesHash = new HashSet<DateTime>();
            // The loop is inclusive over 101 days from the first notification day.
            for (var i = startingDateForNotif;i <= startingDateForNotif.AddDays(MaxNrOfDaysRemindersCanExist); i = i.AddDays(1))
            {
                var diffFromStart = (i - startingDateForNotif).Days;
                // Example: with NrOfDays 7, offsets 0, 7, …, 98 match, which gives 15 dates.
                // NrOfDays 0 throws DivideByZeroException.
                if(diffFromStart % notif.NrOfDays == 0)
                {
                    notifDatesHash.Add(i);
                }
            }

            return notifDatesHash;
        }
    }
}
