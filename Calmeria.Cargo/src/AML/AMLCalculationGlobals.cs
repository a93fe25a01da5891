/*
 * Bundles the inputs an AML calculation run reads into one serializable object. These are the
 * setup lookup, calculation schemes and times, the oldest time-data date, per-key maps of first
 * uncalculated day, latest sums, setup assignments, future schemes, calendar and shift-plan
 * assignments, absence codes and notification settings. The constructor stores the passed
 * references as they are behind get-only properties, so callers share the same dictionaries and
 * later changes to them show here. Its only logic resolves a default setup, which must succeed or
 * construction fails.
 */
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Felles;
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.ShiftPlan;
using SupportLibrary.Exceptions;
using Calmeria.Resources;

namespace Calmeria.Cargo.AML
{
    [Serializable]
    public class AMLCalculationGlobals
    {
        /// <summary>
        /// Every argument is stored unchanged, including null, except setupDictionary. When no
        /// defaultAmlSetup is passed, setupDictionary must be non-null because the LINQ lookup
        /// enumerates it.
        /// </summary>
        public AMLCalculationGlobals(
            Dictionary<int, AMLSetupCargo> setupDictionary,
            GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> calculationSchemaList,
            Dictionary<int, List<CalculationTimesCargo>> calculationTimes,
            DateTime timeDataOldest,
            Dictionary<int, DateTime> amlNotCalculatedMap,
            Dictionary<int, AmlAccumulatedSumsCargo> latestAmlSumsMap,
            Dictionary<int, List<EmployeeAMLSetupCargo>> amlSetupAssignmentsMap,
            Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>> futureCalculationSchemesMap,
            int numberOfFutureDaysToCalculate,
            bool notificationsEnabled,
            int notificationWarningMinutes,
            GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsenceCodes,
            Dictionary<int, List<AnsattKalenderCargo>> calendarAssignments,
            Dictionary<int, List<EmployeeShiftPlanCargo>> shiftPlanAssignments,
            AMLSetupCargo defaultAmlSetup = null)
        {
            SetupDictionary = setupDictionary;
            CalculationSchemeList = calculationSchemaList;
            AmlFirstNotCalculatedDayMap = amlNotCalculatedMap;
            LatestAmlSumsMap = latestAmlSumsMap;
            AmlSetupAssignmentsMap = amlSetupAssignmentsMap;
            // An explicit default wins; otherwise the first entry whose Value.DefaultSetup is true
            // is taken. Example: null passed with {3: DefaultSetup false, 7: DefaultSetup true}
            // yields setup 7. With no match, FirstOrDefault returns a default KeyValuePair whose
            // Value is null, which the next check rejects. A null Value in the dictionary throws
            // inside the lambda. If several entries are flagged, the one picked depends on
            // dictionary enumeration order.
            DefaultAmlSetup = defaultAmlSetup ?? setupDictionary.FirstOrDefault(x => x.Value.DefaultSetup).Value;
            if (DefaultAmlSetup == null)
            {
                // Construction cannot finish without a default setup, so no instance ever has a
                // null DefaultAmlSetup.
                throw new WinTidApplicationException(WinTid.DefaultWEASetupRequiredForCalculation);
            }
            CalculationTimes = calculationTimes;
            TimeDataOldest = timeDataOldest;
            FutureCalculationSchemesMap = futureCalculationSchemesMap;
            NumberOfFutureDaysToCalculate = numberOfFutureDaysToCalculate;
            NotificationWarningMinutes = notificationWarningMinutes;
            NotificationsEnabled = notificationsEnabled;
            AllAbsenceCodes = allAbsenceCodes;
            CalendarAssignments = calendarAssignments;
            ShiftplanAssignments = shiftPlanAssignments;
        }

        public Dictionary<int, List<EmployeeAMLSetupCargo>> AmlSetupAssignmentsMap { get; }
        public Dictionary<int, AmlAccumulatedSumsCargo> LatestAmlSumsMap { get; }
        /// <summary>
        /// Filled from the amlNotCalculatedMap constructor argument.
        /// </summary>
        public Dictionary<int, DateTime> AmlFirstNotCalculatedDayMap { get; }
        public Dictionary<int, AMLSetupCargo> SetupDictionary { get; }
        public AMLSetupCargo DefaultAmlSetup { get; }
        public DateTime TimeDataOldest { get; }
        public Dictionary<int, List<CalculationTimesCargo>> CalculationTimes { get; }
        public GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> CalculationSchemeList { get; }
        public Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>> FutureCalculationSchemesMap { get; }
        public int NumberOfFutureDaysToCalculate { get; }
        public int NotificationWarningMinutes { get; }
        public bool NotificationsEnabled { get; }
        public GeneriskIdOgCargoListe<int, FravaerskodeCargo> AllAbsenceCodes { get; }
        public Dictionary<int, List<AnsattKalenderCargo>> CalendarAssignments { get; }
        public Dictionary<int, List<EmployeeShiftPlanCargo>> ShiftplanAssignments { get; }
    }
}
