/*
 * Loads every kind of non-staffing data for a set of positions over a date range in one pass, so
 * later lookups are dictionary reads rather than queries. The constructor runs each query through
 * the same transaction helper and stores the rows as maps keyed by position or employee id and
 * then by date. The fetch options decide which absence codes are used and whether work data is
 * loaded at all. The maps are filled only here and are read afterwards.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.ShiftService;
using Calmeria.Service.Utlaan;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        private partial class NonStaffingDataMaps
        {
            private readonly FravaersPlanService _absencePlanService = new FravaersPlanService();
            private readonly ShiftService.ShiftService _shiftService = new ShiftService.ShiftService();
            private readonly AvvikService _absenceService = new AvvikService();
            private readonly FravaerskodeService _absenceCodeService = new FravaerskodeService();
            private readonly UtlaanService _utlaanService = new UtlaanService();
            private readonly RegistreringService _registrationService = new RegistreringService();
            private readonly ResultatService _resultsService = new ResultatService();

            /// <summary>
            /// Outer key is the employee number (AnsattNr), inner key the date; one scheme is kept
            /// per employee and day.
            /// </summary>
            private readonly Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>> _empCalculationSchemes = new Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>>();
            /// <summary>
            /// Outer key is the position id, inner key the date; one result is kept per position
            /// and day.
            /// </summary>
            private readonly Dictionary<long, Dictionary<DateTime, ResultInfo>> _positionDateResultMap = new Dictionary<long, Dictionary<DateTime, ResultInfo>>();
            private readonly Dictionary<long, Dictionary<DateTime, List<FravaersPlanCargo>>> _empPlannedAbsences = new Dictionary<long, Dictionary<DateTime, List<FravaersPlanCargo>>>();
            private readonly Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>> _employeeAbsenceRegistrations = new Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>>();
            private readonly Dictionary<long, Dictionary<DateTime, List<DailyResultCargoMini>>> _employeeAbsenceResults = new Dictionary<long, Dictionary<DateTime, List<DailyResultCargoMini>>>();
            private readonly Dictionary<long, Dictionary<DateTime, List<AnsattAvvikCargo>>> _sickLeaves = new Dictionary<long, Dictionary<DateTime, List<AnsattAvvikCargo>>>();
            /// <summary>
            /// Not readonly, unlike the other maps, so it can be replaced after construction.
            /// </summary>
            private Dictionary<int, FravaerskodeCargo> _absenceCodeMap = new Dictionary<int, FravaerskodeCargo>();
            private readonly Dictionary<DateTime, PlannedHolidaysCargo> _publicHolidays = new Dictionary<DateTime, PlannedHolidaysCargo>();
            private readonly Dictionary<long, Dictionary<DateTime, ShiftReserve>> _reserveDates = new Dictionary<long, Dictionary<DateTime, ShiftReserve>>();

            public NonStaffingDataMaps(List<long> positionIdList, DateTime startDate, DateTime endDate, WorkScheduleFetchOptions options, ITransactionHelper t)
            {
                // With no positions the constructor returns before any query, so all maps stay
                // empty.
                if (positionIdList.Count == 0) return;
                _empPlannedAbsences = BuildPlannedAbsenceMap(positionIdList, startDate, endDate, options, t);
                AbsenceCodesList = _absenceCodeService.ListAbsenceCodesInListOrAll(options.Filters.AbsenceCodeIds, t);
                //To avoid extra calls to db later on, get all planned holidays initialized here
                _publicHolidays = GrunndataService.ListPlannedHolidaysCargo(startDate, endDate, t).ToDictionary(x => x.HellDato, x => x);

                // Sick leave and assumed absences are loaded whether or not work data is hidden.
                _sickLeaves = BuildSickLeaveMap(positionIdList, startDate, endDate, options, t);
                (_employeeAbsenceResults, _employeeAbsenceRegistrations) = BuildAssumedAbsencesAndRegistrations(positionIdList, options.Filters.AbsenceCodeIds, startDate, endDate, t);

                // When HideWorkData is set, the reserve and scheme maps stay empty, so their
                // lookups find nothing.
                if (!options.Filters.HideWorkData)
                {
                    // Within each position, reserves are grouped by date and only the first of
                    // each group is kept; with two reserves on one day, the second is dropped.
                    _reserveDates = _shiftService.ListShiftReserveDatesForPositionsInListOrAll(positionIdList, startDate, endDate, t).ToDictionary(x => x.Key, x => x.Value.GroupBy(y => y.Date).ToDictionary(y => y.Key, y => y.First()));
                    // Schemes are grouped by employee and then by date, keeping the first per day,
                    // so a duplicate date cannot make ToDictionary throw.
                    _empCalculationSchemes = _utlaanService.ListSchemesForPositions(positionIdList, startDate, endDate, t).GroupBy(x => x.AnsattNr).ToDictionary(x => x.Key, x => x.GroupBy(y => y.Dato).ToDictionary(y => y.Key, y => y.First()));
                }

                // Results are grouped by position, so each position id reaches the Add below once.
                foreach (var positionResults in _resultsService.ListResultsInfoInPeriod(positionIdList, startDate, endDate, false, t).GroupBy(x => x.PositionId))
                {
                    // Only the first result for each date is kept; later ones for the same day are
                    // ignored.
                    var resultsByDate = positionResults.GroupBy(x => x.Date).ToDictionary(x => x.Key, x => x.First());
                    _positionDateResultMap.Add(positionResults.Key, resultsByDate);
                }
            }
        }
    }
}
