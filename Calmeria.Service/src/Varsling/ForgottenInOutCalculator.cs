/*
 * Decides whether a position's day should be flagged for a forgotten in or out registration, using
 * per-position, per-date lookup maps that the caller builds in advance. The public method first
 * reads the day's results and registrations from those maps. It then runs two checks in order: a
 * day that needs registrations but has none, and a day whose registrations look unfinished.
 * Missing map entries count as "no data" and never as errors. The one exception is a scheme number
 * that is absent from the scheme map, which throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;


namespace Calmeria.Service.Varsling
{
    public class ForgottenInOutCalculator
    {
        /// <summary>
        /// Trace logger used to record entry arguments and any exception before it is rethrown.
        /// </summary>
        private readonly ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(ForgottenInOutCalculator));
        public bool PositionHasForgottenInOrOutRegistrationsOnDay(DateTime date, long positionId,
            int? absenteismCategoryCode, Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>> registrationsMap,
            Dictionary<long, Dictionary<DateTime, List<DagligResultatTabellCargo>>> dateResultsMap,
            Dictionary<int, BeregningsskjemaCargo> calculationSchemeMap,
            Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> dateDataMap, bool dayRequiresRegistrations)
        {
            Log.TraceEntry(date, positionId, absenteismCategoryCode, registrationsMap, dateResultsMap, calculationSchemeMap, dateDataMap, dayRequiresRegistrations);
            try
            {
                // Missing results become an empty list, because the result checks further down
                // call LINQ on this list and would fail on null.
                var dayResults = ListDateResultsForPositionOnDate(date, positionId, dateResultsMap) ?? new List<DagligResultatTabellCargo>();

                var registrationsOnDay = ListPositionsRegistrationsOnDateFromMap(date, positionId, registrationsMap);

                var hasRegistrationsOnDay = !registrationsOnDay.IsNullOrEmpty();

                // This check runs first, so a day with no registrations at all is judged here; the
                // out-registration check then returns false for an empty list.
                if (DayRequiresRegistrationsButHasNone(date, positionId, hasRegistrationsOnDay, calculationSchemeMap, dayResults, dateDataMap, absenteismCategoryCode, dayRequiresRegistrations))
                    return true;

                if (PositionHasForgottenOutRegistrationsOnDay(registrationsOnDay))
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // The exception is logged and rethrown unchanged, so an InvalidOperationException
                // from the scheme lookup still reaches the caller.
                throw;
            }
        }


        private bool PositionHasForgottenOutRegistrationsOnDay(List<RegistreringCargo> registrationsOnDay)
        {
            if (registrationsOnDay.IsNullOrEmpty())
                return false;

            // Any registration matching this version and flag pair flags the day at once, whatever
            // order the registrations are in.
            if (registrationsOnDay.Any(x => x.StempVersjon == 0 && x.Flagg == 2))
                return true;

            // OrderBy is a stable sort, so if several registrations share the latest time, the
            // last one in list order is used. The day is flagged when that registration is not an
            // out type.
            var latestRegistration = registrationsOnDay.OrderBy(x => x.RegistrationDateAndTime).Last();
            
            return !latestRegistration.IsOutTypeOfRegistration;
        }

        private List<RegistreringCargo> ListPositionsRegistrationsOnDateFromMap(DateTime date, long positionId, Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>> registrationsMap)
        {
            if (registrationsMap.IsNullOrEmpty())
                return new List<RegistreringCargo>();

            if (!registrationsMap.TryGetValue(positionId, out var positionData))
                return new List<RegistreringCargo>();

            if (!positionData.TryGetValue(date, out var dataList))
                return new List<RegistreringCargo>();
            
            // The map's own list is returned, not a copy.
            return dataList;
        }

        private bool DayRequiresRegistrationsButHasNone(DateTime date, long positionId, bool hasRegistrationsOnDay,
            Dictionary<int, BeregningsskjemaCargo> calculationSchemeMap, List<DagligResultatTabellCargo> dateResults,
            Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> dateDataMap,
            int? absenteismCode, bool dayRequiresRegistrations)
        {
            if (!dayRequiresRegistrations)
                return false;

            // A positive result in the given absence category with no registrations flags the day,
            // before the other result checks are looked at.
            if (DayHasAbsenteismData(absenteismCode, dateResults) && !hasRegistrationsOnDay)
                return true;

            // A qualifying result, as filtered in DayHasResultsThatDontRequireRegistrations, means
            // the day is not flagged even without registrations.
            if (DayHasResultsThatDontRequireRegistrations(dateResults))
                return false;

            // Example: no absence code, no results, a working scheme and no registrations lead to
            // true; the same day with any registration leads to false.
            return PositionHasWorkSchemeOnDay(positionId, date, dateDataMap, calculationSchemeMap) && !hasRegistrationsOnDay;
        }

        private AnsattDatoCargo GetDateCargoForPositionFromMap(long positionId, DateTime date, Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> dateDataMap)
        {
            if (!dateDataMap.TryGetValue(positionId, out var positionData))
                return null;

            if (!positionData.TryGetValue(date, out var dataList))
                return null;

            return dataList;
        }


        private BeregningsskjemaCargo GetSchemeCargoForPositionOnDate(long positionId, DateTime date, Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> dateDataMap, Dictionary<int, BeregningsskjemaCargo> calculationSchemeMap)
        {
            var dateCargo = GetDateCargoForPositionFromMap(positionId, date, dateDataMap);
            // An MSkjema of int.MinValue is treated the same as a missing date entry, meaning no
            // scheme.
            if (dateCargo == null || dateCargo.MSkjema == int.MinValue)
                return null;

            // A scheme number that is set but not in the map throws instead of returning null.
            // This means the caller must supply every scheme that the date data refers to.
            if (!calculationSchemeMap.TryGetValue(dateCargo.MSkjema, out var schemeCargo))
                throw new InvalidOperationException("Scheme map not properly provided, scheme not found");
            
            return schemeCargo;
        }

        private bool PositionHasWorkSchemeOnDay(long positionId, DateTime date, Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> dateDataMap, Dictionary<int, BeregningsskjemaCargo> calculationSchemeMap)
        {
            var schemeCargo = GetSchemeCargoForPositionOnDate(positionId, date, dateDataMap, calculationSchemeMap);
            if (schemeCargo == null)
                return false;

            return schemeCargo.IsWorkingSchema;
        }

        private bool DayHasResultsThatDontRequireRegistrations(List<DagligResultatTabellCargo> dateResults)
        {
            // Counts results with a positive value whose category is not 67 and is below 2000; one
            // match is enough.
            return dateResults.Where(x => x.DagligResultatResultat > 0 && x.KategoriNr != 67 && x.KategoriNr < 2000).ToList().Count > 0;
        }

        private bool DayHasAbsenteismData(int? absenteism, List<DagligResultatTabellCargo> dateResults)
        {
            if (!absenteism.HasValue)
                return false;

            // Returns false when no category is given; otherwise it compares each result's
            // category with the nullable code.
            return dateResults.Any(x => x.DagligResultatResultat > 0 && x.KategoriNr == absenteism);
        }


        private List<DagligResultatTabellCargo> ListDateResultsForPositionOnDate(DateTime date, long positionId,
            Dictionary<long, Dictionary<DateTime, List<DagligResultatTabellCargo>>> dateResultsMap)
        {
            List<DagligResultatTabellCargo> result = null;

            if (dateResultsMap == null)
                return result;

            if (!dateResultsMap.TryGetValue(positionId, out var positionData))
                return result;

            if (positionData == null)
                return result;

            // If the date is missing, TryGetValue leaves result as null, so the caller gets null,
            // not an empty list.
            positionData.TryGetValue(date, out result);

            return result;
        }
    }
}
