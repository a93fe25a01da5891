using System;
using System.Collections.Generic;
using Calmeria.Cargo.Grunndata;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Lookup data prepared once before shift plans are generated, so that generation does not need
    /// repeated queries.
    /// </summary>
    [Serializable()]
    public class ShiftPlanGenerationMap
    {
        /// <summary>
        /// Cached deviation calendars list
        /// </summary>
        private List<AnsattAvvikKalenderCargo> _deviationCalendarsList;

        /// <summary>
        /// Cached list of holidays 
        /// </summary>
        private List<HolidaysCargo> _holidaysMap;

        /// <summary>
        /// Map of LocalDates and ShiftIds for which no Requests exist.
        /// If a ShiftId exists on day X,
        /// and said date exists as a property in this map, then
        /// no request for the shift id should be generated on said day.
        /// </summary>
        public Dictionary<DateTime, HashSet<long>> ApprovedShiftsMap
        { get; set; }

        /// <summary>
        /// The WorkScheme Map
        /// </summary>
        public Dictionary<int, BeregningsskjemaCargo> WorkSchemeMap { get; set; }

        /// <summary>
        /// The HolidayProfiles Map
        /// </summary>
        public Dictionary<int, List<KalHellidagsprofilCargo>> HolidayProfilesMap { get; set; }

        /// <summary>
        /// The HolidayShiftProfiles Map
        /// </summary>
        public Dictionary<int, List<KalHellidagsprofilSkiftCargo>> HolidayShiftProfilesMap { get; set; }

        /// <summary>
        /// DeviationCalendars for all employees
        /// </summary>
        public List<AnsattAvvikKalenderCargo> DeviationCalendarsList
        {
            get { return _deviationCalendarsList; }
            set
            {
                _deviationCalendarsList = value;
                // Setting the list rebuilds the lookup map straight away; changing the list in
                // place afterwards leaves the map out of date.
                GenerateDeviationCalendarsMap();
            }
        }

        /// <summary>
        /// Holidays associated on positions
        /// </summary>
        public List<HolidaysCargo> HolidaysMap
        {
            get { return _holidaysMap; }
            set
            {
                _holidaysMap = value;
                // As with the deviation calendars, only assigning a new list refreshes
                // HolidaysDictionary.
                GenerateHolidaysDictionary();
            }
        }

        /// <summary>
        /// The date of the most recent calculation on all employees
        /// </summary>
        public DateTime MaxDateInCalendar { get; set; }

        /// <summary>
        /// Keyed by date. When several holidays fall on the same date, the last one in the list
        /// wins.
        /// </summary>
        public Dictionary<DateTime, HolidaysCargo> HolidaysDictionary { get; private set; }

        /// <summary>
        /// Map of ShiftPlanCargo objects.
        /// </summary>
        public Dictionary<int, ShiftPlanCargo> ShiftPlansMap { get; set; }

        /// <summary>
        /// Dictionary with key PositionId containing an AnsattAvvikKalenderCargo-object...
        /// </summary>
        public Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>>
            DeviationCalendarsMap { get; private set; }

        private void GenerateDeviationCalendarsMap()
        {
            // The map is built from scratch each time, so entries from an earlier list are
            // dropped.
            DeviationCalendarsMap = new Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>>();

            // Throws if the list is null.
            foreach (AnsattAvvikKalenderCargo cargo in DeviationCalendarsList)
            {
                if (!DeviationCalendarsMap.ContainsKey(cargo.AnsattNr))
                {
                    DeviationCalendarsMap.Add(cargo.AnsattNr, new Dictionary<DateTime, AnsattAvvikKalenderCargo>());
                }

                // Add throws when the same employee has two entries on one date, so duplicate
                // calendar rows must not reach this point.
                DeviationCalendarsMap[cargo.AnsattNr].Add(cargo.Dato, cargo);
            }
        }

        private void GenerateHolidaysDictionary()
        {
            HolidaysDictionary = new Dictionary<DateTime, HolidaysCargo>();

            foreach (HolidaysCargo cargo in HolidaysMap)
            {
                if (!HolidaysDictionary.ContainsKey(cargo.HellDato))
                {
                    HolidaysDictionary.Add(cargo.HellDato, cargo);
                }
                else
                {
                    // A duplicate date overwrites the earlier entry instead of throwing.
                    HolidaysDictionary[cargo.HellDato] = cargo;
                }
            }
        }
    }

}
