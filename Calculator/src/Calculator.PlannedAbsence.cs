using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;

using log4net;

using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// Gets the planned absence being taken into account on the calculation date.
        /// </summary>
        private PlannedAbsenceCalculationInfo HandlePlannedAbsenceOnCalculationDate()
        {
            // Defaults returned when no planned absence covers BerDato: code id 0, both times at
            // the WinTid minimum value and every flag false. IsPlannedAbsence is left at its
            // default, so callers can test it to tell "no absence" apart from a found one.
            var plannedAbsenceCalculationInfo = new PlannedAbsenceCalculationInfo
            {
                // This is the default value if no planned absence in progress.
                PlannedAbsenceCodeId = 0,
                PlannedAbsenceStartDateTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                PlannedAbsenceEndDateTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                IsLastDateOfPlannedAbsence = false,
                AllRegistrationsAreOutsideOfAbsenceZone = false,
                EndPlannedAbsence = false,
                RegistrationsAddedForPlannedAbsence = false
            };

            var plannedAbsenceList = GetAllPlannedAbsencesOnDate(BerDato);

            // An empty list ends here, so none of the later side effects happen:
            // _isAllDayPlannedAbsence, _lastUsedAbsenceCode and _statutoryLeave keep their current
            // values.
            if (!plannedAbsenceList.Any())
            {
                return plannedAbsenceCalculationInfo;
            }

            // Takes last one i list
            var plannedAbsenceEntry = plannedAbsenceList.LastOrDefault();

            // With several planned absences on the same date, only the last one in list order is
            // used. Which one that is depends on the order GetAllPlannedAbsencesOnDate returns
            // them in.
            if (plannedAbsenceEntry != null)
            {
                plannedAbsenceCalculationInfo.IsPlannedAbsence = true;
                plannedAbsenceCalculationInfo.PlannedAbsenceUniqueId = plannedAbsenceEntry.UnikId;
                plannedAbsenceCalculationInfo.PlannedAbsenceCodeId = plannedAbsenceEntry.FravaerskodeId;

                // The start and end are built by putting the clock time onto each date. For
                // example, FraDato 2 days earlier with FraKl 08:00 gives 08:00 on that earlier
                // date, so a multi-day absence spans from the first day's start time to the last
                // day's end time.
                plannedAbsenceCalculationInfo.PlannedAbsenceStartDateTime = plannedAbsenceEntry.FraDato.ReplaceTime(plannedAbsenceEntry.FraKl);
                plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime = plannedAbsenceEntry.TilDato.ReplaceTime(plannedAbsenceEntry.TilKl);
                plannedAbsenceCalculationInfo.IsAllDayAbsence = plannedAbsenceEntry.IsAllDayAbsence;

                // This field is set as well as the info object, so other parts of the calculation
                // can see the all-day state without being passed the info.
                _isAllDayPlannedAbsence = plannedAbsenceEntry.IsAllDayAbsence;
                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Planned absence found. Absence code: {plannedAbsenceEntry.FravaerskodeId}");

                // This must run after PlannedAbsenceCodeId is set, because the vacation check
                // compares that id.
                TurnOffStatutoryLeaveIfPlannedAbsenceIsVacation(plannedAbsenceCalculationInfo);

                //If end date of absence is on calculation date, set plannedAbsenceCalculationInfo.IsLastDateOfPlannedAbsence true
                if (plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime.Date == BerDato)
                {
                    // The end time is compared by date only. Any absence ending on BerDato counts
                    // as its last date, whatever the clock time.
                    plannedAbsenceCalculationInfo.IsLastDateOfPlannedAbsence = true;

                    //Special case: If plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime.Date != absenceZoneEnd and absence end time from planned absence is before absence zone start time - reset plannedAbsenceCalculationInfo.IsLastDateOfPlannedAbsence
                    if (plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime.Date > BerDato && plannedAbsenceCalculationInfo.AbsenceZoneStartTime > plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime)
                    {
                        // The outer check has already required the end date to equal BerDato, so
                        // this "greater than" condition cannot be true here. Nothing before this
                        // point sets AbsenceZoneStartTime either.
                        plannedAbsenceCalculationInfo.IsLastDateOfPlannedAbsence = false;
                    }
                }

                // Get absence code
                _lastUsedAbsenceCode = _globalData.FravaerskodeListe.Values.FirstOrDefault(x => x.FravaerskodeNr == plannedAbsenceEntry.FravaerskodeId);

                // These start as false and may be set through the ref parameters of the call
                // below.
                var allRegistrationsAreOutsideOfAbsenceZone = false;
                var registrationsAddedForPlannedAbsence = false;
                // The return value and both ref values are copied into the info, so callers read
                // them all from one object.
                plannedAbsenceCalculationInfo.EndPlannedAbsence = EndPlannedAbsenceIfAllRegistrationsAreNotOutsideAbsenceZone(ref allRegistrationsAreOutsideOfAbsenceZone, ref registrationsAddedForPlannedAbsence);
                plannedAbsenceCalculationInfo.AllRegistrationsAreOutsideOfAbsenceZone = allRegistrationsAreOutsideOfAbsenceZone;
                plannedAbsenceCalculationInfo.RegistrationsAddedForPlannedAbsence = registrationsAddedForPlannedAbsence;
            }

            // Returned both when no entry was found and when the last entry was processed.
            return plannedAbsenceCalculationInfo;
        }

        /// <summary>
        /// Adds artificial registrations for an all-day absence. At the zone start it adds an in
        /// (B1) followed one second later by an absence (B5). At the zone end it adds an absence
        /// end (B4) followed one second later by an out (B2). A DateTime.MinValue zone time skips
        /// its half, and nothing is added when registrations were already added for this absence.
        /// </summary>
        private void HandleAllDayPlannedAbsence(PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo, DateTime absenceZoneStartTime, DateTime absenceZoneEndTime, bool isFirstDateOfPlannedAbsence, bool isLastDateOfPlannedAbsence)
        {
            // Make artificial registrations for policies to use when on absence
            if (absenceZoneStartTime != DateTime.MinValue && !plannedAbsenceCalculationInfo.RegistrationsAddedForPlannedAbsence)
            {
                //Insert in registration for start of absence day
                var berStemplingsRadIn = AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B1", absenceZoneStartTime, absenceZoneStartTime.Date, _lastUsedAbsenceCode, 0, true);

                //Insert absence registration continuing start of absence day
                var berStemplingsRadAbsence = AddRegistration(_lastUsedAbsenceCode.FravaerskodeNr, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B5", absenceZoneStartTime.AddSeconds(1), absenceZoneStartTime.Date, _lastUsedAbsenceCode, 0, true);

                // All days get the artificial registrations, but only the first day of the absence
                // shows the start pair in the result list. This keeps the calendar display from
                // repeating the start on every day of a multi-day absence.
                if (isFirstDateOfPlannedAbsence)
                {
                    //Content for results/calendar display from FillContentToShowAndCompLogA
                    _results.Stemplinger.Add(berStemplingsRadIn.StemplingsData);
                    _results.Stemplinger.Add(berStemplingsRadAbsence.StemplingsData);
                }
            }

            // The end pair is skipped when KunIKtid is greater than zero for the absence code, so
            // such codes only get the start pair.
            if (absenceZoneEndTime != DateTime.MinValue && !plannedAbsenceCalculationInfo.RegistrationsAddedForPlannedAbsence && _lastUsedAbsenceCode.KunIKtid <= 0)
            {
                // The existing-B4 check below makes this step idempotent. If a B4 already sits
                // exactly at the zone end, no second end and out pair is inserted.
                var lastRegistrationOfDayStartTime = absenceZoneEndTime;
                var absenceZoneRegistrationsAlreadyExists = _registrationsWithOvertimeAndAbsenceInfo.FirstOrDefault(x =>
                    x.StemplingsData.RegistrationDateAndTime == lastRegistrationOfDayStartTime && x.StemplingsData.RegistrationType == "B4");

                // The match needs the exact time and type B4. A B4 that is off by even one second
                // does not count, so a new pair would be added.
                if (absenceZoneRegistrationsAlreadyExists == null)
                {
                    //End of absence
                    var berStemplingsRadAbsence = AddRegistration(_lastUsedAbsenceCode.FravaerskodeNr, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B4", absenceZoneEndTime, absenceZoneEndTime.Date, _lastUsedAbsenceCode, 0, true);

                    //Insert out registration for end of absence = for finishing the work day
                    var berStemplingsRadOut = AddRegistration(0, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B2", absenceZoneEndTime.AddSeconds(1), absenceZoneEndTime.Date, _lastUsedAbsenceCode, 0, true);

                    // As at the start, only the last day of the absence shows the end pair in the
                    // result list.
                    if (isLastDateOfPlannedAbsence)
                    {
                        //Content for results/calendar display from FillContentToShowAndCompLogA
                        _results.Stemplinger.Add(berStemplingsRadAbsence.StemplingsData);
                        _results.Stemplinger.Add(berStemplingsRadOut.StemplingsData);
                    }
                }
            }
        }

        /// <summary>
        /// Creates B1, B5, B4 and B2 registrations for an absence that starts and ends on BerDato,
        /// then adjusts them against the employee's own registrations. Absences that span dates,
        /// and times still at the WinTid minimum value, are left alone here.
        /// </summary>
        private void HandlePartDayPlannedAbsence(PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo, DateTime absenceZoneStartTime, DateTime absenceZoneEndTime, bool isFirstDateOfPlannedAbsence, bool isLastDateOfPlannedAbsence)
        {
            // Make artificial registrations for part-day absence periods
            if (plannedAbsenceCalculationInfo.RegistrationsAddedForPlannedAbsence)
            {
                // The flag is set below once registrations are created. Without this guard, a
                // second call for the same info would add a duplicate set.
                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Artificial registrations already created for multiple absences. Skipping HandlePartDayPlannedAbsence.");
                return;
            }

            // Get the planned absence start and end times for this specific absence
            var partDayStartTime = plannedAbsenceCalculationInfo.PlannedAbsenceStartDateTime;
            var partDayEndTime = plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime;
            
            // The WinTid minimum value is the "no absence" default from
            // HandlePlannedAbsenceOnCalculationDate, so such info never produces registrations.
            if (partDayStartTime != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && partDayEndTime != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                // Both ends must fall on BerDato. A part-day absence that crosses midnight gets no
                // artificial registrations.
                if (partDayStartTime.Date == BerDato.Date && partDayEndTime.Date == BerDato.Date)
                {
                    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Creating part-day absence registrations from {partDayStartTime:HH:mm} to {partDayEndTime:HH:mm}");
                    //Insert in registration at start of part-day planned absence
                    var berStemplingsRadIn = AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B1", partDayStartTime, partDayStartTime.Date, _lastUsedAbsenceCode, 0, true);
                        
                    //Insert absence registration starting at part day planned absence start time
                    var berStemplingsRadAbsence = AddRegistration(_lastUsedAbsenceCode.FravaerskodeNr, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B5", partDayStartTime.AddSeconds(1), partDayStartTime.Date, _lastUsedAbsenceCode, 0, true);
                        
                    //End absence and insert out registration at end of part-day planned absence for finishing the work day
                    var berStemplingsRadAbsenceEnd = AddRegistration(_lastUsedAbsenceCode.FravaerskodeNr, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B4", partDayEndTime, partDayEndTime.Date, _lastUsedAbsenceCode, 0, true);
                    // Each pair is spaced one second apart, which gives a strict order at equal
                    // minutes. For example, 10:00:00 B1 comes before 10:00:01 B5, and 12:00:00 B4
                    // comes before 12:00:01 B2.
                    var berStemplingsRadOut = AddRegistration(0, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B2", partDayEndTime.AddSeconds(1), partDayEndTime.Date, _lastUsedAbsenceCode, 0, true);
                        
                    // Mark that we have added registrations for this planned absence
                    plannedAbsenceCalculationInfo.RegistrationsAddedForPlannedAbsence = true;
                        
                    // Handle cases where unplanned registrations already exist within the absence period
                    AdjustPartDayAbsenceRegistrationsBasedOnExistingRegistrations(plannedAbsenceCalculationInfo);
                }
            }
        }

        /// <summary>
        /// The ids stored in the vacation category fields are offset by 1000 from absence code ids,
        /// so 1000 is subtracted before comparing. This only ever sets _statutoryLeave to false; it
        /// never turns it back on.
        /// </summary>
        private void TurnOffStatutoryLeaveIfPlannedAbsenceIsVacation(PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo)
        {
            // Turn off statutory leave if planned absence is vacation
            if (plannedAbsenceCalculationInfo.PlannedAbsenceCodeId == _vacationCategory - 1000 || plannedAbsenceCalculationInfo.PlannedAbsenceCodeId == _vacationWithoutPayCategory - 1000)
            {
                _statutoryLeave = false;
            }
        }

        /// <summary>
        /// Adjusts existing artificial absence registrations based on actual registrations within a part-day absence period.
        /// </summary>
        /// <param name="plannedAbsenceCalculationInfo">The planned absence information context for the current calculation</param>
        /// <remarks>
        /// Logic Flow:
        /// 1. GET REGISTRATION CONTEXT: Retrieves all work registrations for the current date and builds a context object containing:
        ///    - Registrations inside the absence period (between start and end times)
        ///    - First registration after the absence period ends
        ///    - Last registration before the absence period starts
        /// 
        /// 2. ANALYZE EXISTING REGISTRATIONS: If any registrations exist in the context:
        ///    - Retrieves our artificial registrations (created by this calculator) within the absence period
        ///    - Categorizes artificial registrations into removal vs. adjustment lists
        /// 
        /// 3. HANDLE REGISTRATIONS INSIDE ABSENCE PERIOD:
        ///    Routes to specialized handlers based on registration sequence patterns:
        ///    
        ///    A) OUT→IN patterns inside the absence period
        ///    
        ///    B) IN→OUT patterns, or a single IN, inside the absence period
        ///    
        ///    C) A single OUT inside the absence period
        ///    
        ///    FALLBACK SCENARIOS:
        ///    These handle registrations inside absence period that don't fit the above patterns.
        /// 
        /// 4. HANDLE REGISTRATIONS AFTER ABSENCE PERIOD:
        ///    When work registrations exist after the absence end time:
        ///    - Remove artificial out registrations if first registration is absence
        ///    - Create new artificial IN registration after absence ends if first registration is work
        /// 
        /// 5. HANDLE REGISTRATIONS BEFORE ABSENCE PERIOD:
        ///    When work registrations exist before the absence start time:
        ///    - Remove artificial in registrations that would be redundant since we have actual registrations before absence period
        /// 
        /// 6. APPLY ADJUSTMENTS:
        ///    - Adjusts timing of existing artificial registrations
        ///    - Removes redundant artificial registrations
        ///    - Adds new artificial registrations
        /// </remarks>
        private void AdjustPartDayAbsenceRegistrationsBasedOnExistingRegistrations(PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo)
        {
            // Get all existing registrations for this date
            var context = GetRegistrationContext(plannedAbsenceCalculationInfo);
            
            // When the employee has no own registrations on BerDato, the four artificial
            // registrations stay exactly as created.
            if (!context.HasRegistrations)
            {
                return;
            }

            var partDayStartTime = plannedAbsenceCalculationInfo.PlannedAbsenceStartDateTime;
            var partDayEndTime = plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime;

            // A non-empty context could still have nothing inside, before or after only if no time
            // lies inside the window. Times equal to the start time are excluded from all three
            // groups.
            if (context.RegistrationsInsideAbsencePeriod.Any() || 
                context.FirstRegistrationAfterAbsence != null || 
                context.LastRegistrationBeforeAbsence != null)
            {
                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Found {context.RegistrationsInsideAbsencePeriod.Count} registrations inside, " +
                          $"{(context.FirstRegistrationAfterAbsence != null ? 1 : 0)} after, {(context.LastRegistrationBeforeAbsence != null ? 1 : 0)} " +
                          $"before planned absence period. Adjusting artificial registrations.");

                // Get our artificial registrations for this day  
                var ourArtificialRegistrations = GetOurArtificialRegistrations(partDayStartTime, partDayEndTime);

                // Changes are collected first and applied together at the end. This lets the
                // before and after handlers see what the inside handler already chose to remove or
                // adjust, and it avoids changing the collection while it is being read.
                var registrationsToRemove = new List<BerStemplingerRad>();
                var registrationsToAdd = new List<BerStemplingerRad>();
                var registrationsToAdjust = new List<(BerStemplingerRad Registration, DateTime NewTime)>();

                // Handle employee registrations inside the absence period
                if (context.RegistrationsInsideAbsencePeriod.Any())
                {
                    HandleRegistrationSequencePatterns(context.RegistrationsInsideAbsencePeriod, ourArtificialRegistrations, context.FirstRegistrationAfterAbsence,
                        registrationsToRemove, registrationsToAdjust);
                }

                // Handle employee registration after the absence period = they have registered work after absence
                if (context.FirstRegistrationAfterAbsence != null)
                {
                    // The after handler runs before the before handler. This order matters because
                    // the before handler skips B1 registrations already queued for adjustment.
                    HandleRegistrationsAfterAbsencePeriod(context.FirstRegistrationAfterAbsence, partDayEndTime, ourArtificialRegistrations, registrationsToRemove, registrationsToAdd);
                }

                // Handle employee registration before the absence period = they have registered work before absence, otherwise they woul not have gotten absence
                if (context.LastRegistrationBeforeAbsence != null)
                {
                    HandleRegistrationsBeforeAbsencePeriod(context.LastRegistrationBeforeAbsence, ourArtificialRegistrations, registrationsToRemove, registrationsToAdjust);
                }

                // Apply the adjustments
                ApplyRegistrationAdjustments(registrationsToAdjust, registrationsToRemove, registrationsToAdd);
            }
        }

        /// <summary>
        /// Adjusts existing artificial absence registrations for a specific absence period
        /// </summary>
        private void AdjustPartDayAbsenceRegistrationsForSpecificAbsence(PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo, int extraSeconds)
        {
            // Works like AdjustPartDayAbsenceRegistrationsBasedOnExistingRegistrations, but the
            // absence times are shifted by extraSeconds when looking for artificial registrations
            // and placing the new in. This lets several absences on the same day keep their
            // artificial registrations apart.
            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Processing specific absence: {plannedAbsenceCalculationInfo.PlannedAbsenceStartDateTime:HH:mm}-{plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime:HH:mm}");
            
            // Get all existing registrations for this date
            var context = GetRegistrationContextForSpecificAbsence(plannedAbsenceCalculationInfo);
            
            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Found {context.RegistrationsInsideAbsencePeriod.Count} registrations inside this specific absence period");
            
            if (!context.HasRegistrations)
            {
                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. No registrations found for this specific absence period");
                return;
            }

            // Add extra seconds to the planned absence times for better registration positioning
            var partDayStartTime = plannedAbsenceCalculationInfo.PlannedAbsenceStartDateTime.AddSeconds(extraSeconds);
            // The context above is built from the unshifted times, while the artificial lookup and
            // the after handler use the shifted ones. For example, with extraSeconds = 2 and an
            // end at 12:00:00, the new in is placed at 12:00:03 unless an own registration comes
            // first.
            var partDayEndTime = plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime.AddSeconds(extraSeconds);

            if (context.RegistrationsInsideAbsencePeriod.Any() || 
                context.FirstRegistrationAfterAbsence != null || 
                context.LastRegistrationBeforeAbsence != null)
            {
                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Found {context.RegistrationsInsideAbsencePeriod.Count} registrations inside, " +
                          $"{(context.FirstRegistrationAfterAbsence != null ? 1 : 0)} after, {(context.LastRegistrationBeforeAbsence != null ? 1 : 0)} " +
                          $"before planned absence period. Adjusting artificial registrations.");

                // Get our artificial registrations for this specific absence period
                var ourArtificialRegistrations = GetOurArtificialRegistrationsForSpecificAbsence(partDayStartTime, partDayEndTime);

                var registrationsToRemove = new List<BerStemplingerRad>();
                var registrationsToAdd = new List<BerStemplingerRad>();
                var registrationsToAdjust = new List<(BerStemplingerRad Registration, DateTime NewTime)>();

                // Handle employee registrations inside this specific absence period
                if (context.RegistrationsInsideAbsencePeriod.Any())
                {
                    HandleRegistrationSequencePatterns(context.RegistrationsInsideAbsencePeriod, ourArtificialRegistrations, 
                        context.FirstRegistrationAfterAbsence, registrationsToRemove, registrationsToAdjust);
                }

                // Handle employee registration after this absence period
                if (context.FirstRegistrationAfterAbsence != null)
                {
                    HandleRegistrationsAfterAbsencePeriod(context.FirstRegistrationAfterAbsence, partDayEndTime, ourArtificialRegistrations, registrationsToRemove, registrationsToAdd);
                }

                // Handle employee registration before this absence period
                if (context.LastRegistrationBeforeAbsence != null)
                {
                    HandleRegistrationsBeforeAbsencePeriod(context.LastRegistrationBeforeAbsence, ourArtificialRegistrations, registrationsToRemove, registrationsToAdjust);
                }

                // Apply the adjustments
                ApplyRegistrationAdjustments(registrationsToAdjust, registrationsToRemove, registrationsToAdd);
            }
        }



        /// <summary>
        /// Gets registration context for a specific absence period
        /// </summary>
        private RegistrationContext GetRegistrationContextForSpecificAbsence(PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo)
        {
            // A Flagg below 5 marks the employee's own registrations; artificial ones are created
            // with flag 5 or 6. Only registrations dated BerDato count.
            var existingRegistrations = _registrationsWithOvertimeAndAbsenceInfo
                .Where(x => x.StemplingsData.Flagg < 5 && x.StemplingsData.Dato == BerDato)
                .OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .ToList();

            if (!existingRegistrations.Any())
            {
                return new RegistrationContext
                {
                    ExistingRegistrations = existingRegistrations,
                    HasRegistrations = false,
                    RegistrationsInsideAbsencePeriod = new List<BerStemplingerRad>(),
                    FirstRegistrationAfterAbsence = null,
                    LastRegistrationBeforeAbsence = null
                };
            }

            // Get planned absence start and end times for this specific absence
            var partDayStartTime = plannedAbsenceCalculationInfo.PlannedAbsenceStartDateTime;
            var partDayEndTime = plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime;

            // Get registrations inside the absence period
            var registrationsInside = existingRegistrations
                .Where(x => x.StemplingsData.RegistrationDateAndTime > partDayStartTime &&
                            x.StemplingsData.RegistrationDateAndTime <= partDayEndTime)
                .OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .ToList();

            // Get first registration after absence end
            var firstRegistrationAfterAbsence = existingRegistrations
                .Where(x => x.StemplingsData.RegistrationDateAndTime > partDayEndTime)
                .OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .FirstOrDefault();

            // Get last registration before part-day start
            var lastRegistrationBeforeAbsence = existingRegistrations
                .Where(x => x.StemplingsData.RegistrationDateAndTime < partDayStartTime)
                .OrderByDescending(x => x.StemplingsData.RegistrationDateAndTime)
                .FirstOrDefault();

            return new RegistrationContext
            {
                ExistingRegistrations = existingRegistrations,
                HasRegistrations = true,
                RegistrationsInsideAbsencePeriod = registrationsInside,
                FirstRegistrationAfterAbsence = firstRegistrationAfterAbsence,
                LastRegistrationBeforeAbsence = lastRegistrationBeforeAbsence,
            };
        }

        /// <summary>
        /// Gets our artificial registrations within a specific absence period
        /// </summary>
        private List<BerStemplingerRad> GetOurArtificialRegistrationsForSpecificAbsence(DateTime partDayStartTime, DateTime partDayEndTime)
        {
            // The window is widened by 2 seconds on each side so it catches the +1 second partner
            // registrations. For example, with an absence from 10:00 to 12:00, it picks up the
            // 10:00:01 B5 and the 12:00:01 B2.
            return _registrationsWithOvertimeAndAbsenceInfo
                .Where(x => x.StemplingsData.Flagg >= 5 && 
                            x.StemplingsData.Dato == BerDato &&
                            x.StemplingsData.RegistrationDateAndTime >= partDayStartTime.AddSeconds(-2) &&
                            x.StemplingsData.RegistrationDateAndTime <= partDayEndTime.AddSeconds(2))
                .OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .ToList();
        }

        /// <summary>
        /// Applies the registration adjustments (adjust times, remove, add)
        /// </summary>
        private void ApplyRegistrationAdjustments(List<(BerStemplingerRad Registration, DateTime NewTime)> registrationsToAdjust,
            List<BerStemplingerRad> registrationsToRemove, List<BerStemplingerRad> registrationsToAdd)
        {
            // Adjust times of existing registrations
            foreach (var (registration, newTime) in registrationsToAdjust)
            {
                // All three time fields are set together so that later steps see the same time
                // whichever field they read.
                registration.StemplingsData.RegistrationDateAndTime = newTime;
                registration.StemplingsData.Time = newTime;
                registration.StemplingsData.RegistrationTimeCountedAs = newTime;
            }

            // Remove registrations we don't need
            foreach (var registration in registrationsToRemove)
            {
                // Removal happens after adjustment, so a registration queued in both lists is
                // first moved and then removed. Remove drops only the first matching element; the
                // handlers avoid adding the same item twice.
                _registrationsWithOvertimeAndAbsenceInfo.Remove(registration);
            }

            // Add registrations that complete the pattern
            foreach (var registration in registrationsToAdd)
            {
                // Registrations are added at the end of the list, not in time order. Code that
                // relies on order has to sort, as the queries here do.
                _registrationsWithOvertimeAndAbsenceInfo.Add(registration);
            }
            
            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Adjusted {registrationsToAdjust.Count} and removed {registrationsToRemove.Count} artificial registrations.");
        }

        /// <summary>
        /// Gets all the registration context needed for adjustment logic
        /// </summary>
        private RegistrationContext GetRegistrationContext(PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo)
        {
            // Same selection as GetRegistrationContextForSpecificAbsence. When there are no
            // registrations, the lists stay null, so callers must check HasRegistrations before
            // reading them.
            var existingRegistrations = _registrationsWithOvertimeAndAbsenceInfo
                .Where(x => x.StemplingsData.Flagg < 5 && x.StemplingsData.Dato == BerDato)
                .OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .ToList();

            if (!existingRegistrations.Any())
            {
                return new RegistrationContext
                {
                    ExistingRegistrations = existingRegistrations,
                    HasRegistrations = false
                };
            }

            var partDayStartTime = plannedAbsenceCalculationInfo.PlannedAbsenceStartDateTime;
            var partDayEndTime = plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime;

            // Get registrations inside the absence period
            var registrationsInside = existingRegistrations
                .Where(x => x.StemplingsData.RegistrationDateAndTime > partDayStartTime &&
                            x.StemplingsData.RegistrationDateAndTime <= partDayEndTime)
                .OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .ToList();

            // Get first registration after absence end
            var firstRegistrationAfterAbsence = existingRegistrations
                .Where(x => x.StemplingsData.RegistrationDateAndTime > partDayEndTime)
                .OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .FirstOrDefault();

            // Get last registration before part-day start
            var lastRegistrationBeforeAbsence = existingRegistrations
                .Where(x => x.StemplingsData.RegistrationDateAndTime < partDayStartTime)
                .OrderByDescending(x => x.StemplingsData.RegistrationDateAndTime)
                .FirstOrDefault();

            return new RegistrationContext
            {
                ExistingRegistrations = existingRegistrations,
                HasRegistrations = true,
                RegistrationsInsideAbsencePeriod = registrationsInside,
                FirstRegistrationAfterAbsence = firstRegistrationAfterAbsence,
                LastRegistrationBeforeAbsence = lastRegistrationBeforeAbsence,
            };
        }

        /// <summary>
        /// Gets our artificial registrations within the absence period
        /// </summary>
        private List<BerStemplingerRad> GetOurArtificialRegistrations(DateTime partDayStartTime, DateTime partDayEndTime)
        {
            return _registrationsWithOvertimeAndAbsenceInfo
                .Where(x => x.StemplingsData.Flagg >= 5 && 
                            x.StemplingsData.Dato == BerDato &&
                            x.StemplingsData.RegistrationDateAndTime >= partDayStartTime.AddSeconds(-2) &&
                            x.StemplingsData.RegistrationDateAndTime <= partDayEndTime.AddSeconds(2))
                .OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .ToList();
        }

        /// <summary>
        /// Handles logic when registrations exist after the absence period
        /// </summary>
        private void HandleRegistrationsAfterAbsencePeriod(
            BerStemplingerRad firstRegistrationAfterAbsence,
            DateTime partDayEndTime,
            List<BerStemplingerRad> ourArtificialRegistrations,
            List<BerStemplingerRad> registrationsToRemove,
            List<BerStemplingerRad> registrationsToAdd)
        {
            // These type groups apply to the employee's registration after the absence: B2 and B5
            // count as absence, B1 and B4 count as out, and any other type counts as work.
            var isRegistrationAbsence = firstRegistrationAfterAbsence.StemplingsData.RegistrationType == "B2" || firstRegistrationAfterAbsence.StemplingsData.RegistrationType == "B5";
            var isRegistrationOut = firstRegistrationAfterAbsence.StemplingsData.RegistrationType == "B1" || firstRegistrationAfterAbsence.StemplingsData.RegistrationType == "B4";
            var isRegistrationWork = !isRegistrationAbsence && !isRegistrationOut;
            
            // Only artificial B2 outs are queued for removal, and none is queued twice.
            if (isRegistrationAbsence)
            {
                // If the person is also getting flex or statutory leave on this day outside absence zone,
                // it would break the contiguity registration rules and cause errors
                // In those cases, let the other registrations handle the absence determination
                foreach (var artificialReg in ourArtificialRegistrations)
                {
                    if (artificialReg.StemplingsData.RegistrationType == "B2" && !registrationsToRemove.Contains(artificialReg))
                    {
                        registrationsToRemove.Add(artificialReg);
                    }
                }
            }
            else if (isRegistrationWork)
            {
                //When first registration is not absence or out, we need to make a artificial registration
                var partDayEndTimeUpdated = partDayEndTime.AddSeconds(1);
                
                // The new in must come strictly before the employee's first registration after the
                // absence. For example, with an end at 12:00:00 and work at 12:00:01, the in is
                // moved to 12:00:00.
                if (partDayEndTimeUpdated >= firstRegistrationAfterAbsence.StemplingsData.RegistrationDateAndTime)
                {
                    //If planned absence end time is after first registration time, we need to adjust the new artificial registration time to be before the first registration time
                    partDayEndTimeUpdated = firstRegistrationAfterAbsence.StemplingsData.RegistrationDateAndTime.AddSeconds(-1);
                }
                
                // The new in uses absence code entry 1, not the planned absence code. It is
                // created with the last argument false, unlike the other artificial registrations.
                var newIn = AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B1", partDayEndTimeUpdated, partDayEndTimeUpdated.Date, _globalData.FravaerskodeListe[1], 0, false);
                registrationsToAdd.Add(newIn);

                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Added artificial In registration at {partDayEndTimeUpdated:HH:mm:ss} before {firstRegistrationAfterAbsence.StemplingsData.RegistrationType} registration at {firstRegistrationAfterAbsence.StemplingsData.RegistrationDateAndTime:HH:mm:ss}");
            }
        }

        /// <summary>
        /// Handles logic when registrations exist before the absence period
        /// </summary>
        private void HandleRegistrationsBeforeAbsencePeriod(
            BerStemplingerRad lastRegistrationBeforeAbsence,
            List<BerStemplingerRad> ourArtificialRegistrations,
            List<BerStemplingerRad> registrationsToRemove,
            List<(BerStemplingerRad Registration, DateTime NewTime)> registrationsToAdjust)
        {
            // An own B1 or B4 before the absence makes the artificial B1 redundant. A B1 already
            // queued for adjustment is kept, so a time move decided by the inside handler takes
            // priority over removal.
            if (lastRegistrationBeforeAbsence.StemplingsData.RegistrationType == "B1" || lastRegistrationBeforeAbsence.StemplingsData.RegistrationType == "B4")
            {
                // If the last registration before the absence period is in or work/out and found during calculation,
                // it would break the contiguity registration rules and cause errors when calculation is completed
                // In those cases, do not add the artificial registrations
                foreach (var artificialReg in ourArtificialRegistrations)
                {
                    if (artificialReg.StemplingsData.RegistrationType == "B1" && !registrationsToRemove.Contains(artificialReg) && !registrationsToAdjust.Any(x => x.Registration == artificialReg))
                    {
                        registrationsToRemove.Add(artificialReg);
                    }
                }
            }
        }

        /// <summary>
        /// Handles logic when employees have registrations with specific patterns exists within the absence period
        /// </summary>
        private void HandleRegistrationSequencePatterns(List<BerStemplingerRad> registrationsInsideAbsencePeriod, 
            List<BerStemplingerRad> ourArtificialRegistrations, BerStemplingerRad firstRegistrationAfterAbsence,
            List<BerStemplingerRad> registrationsToRemove, List<(BerStemplingerRad Registration, DateTime NewTime)> registrationsToAdjust)
        {
            // The caller only passes a non-empty list, so First and Last are safe. Only the first
            // and last registrations decide the pattern; anything between them is not examined
            // here.
            var first = registrationsInsideAbsencePeriod.First();
            var last = registrationsInsideAbsencePeriod.Last();
            
            var isFirstIn = IsInRegistration(first);
            var isFirstOut = IsOutRegistration(first);
            var isLastIn = IsInRegistration(last);
            var isLastOut = IsOutRegistration(last);

            // Patterns are checked in this order. When a single registration is both in and out by
            // these tests, it is treated as out→in first.
            var outToInSequence = isFirstOut && isLastIn;
            var inToOutSequence = isFirstIn && isLastOut;
            var inOnly = registrationsInsideAbsencePeriod.Count == 1 && isFirstIn;
            var outOnly = registrationsInsideAbsencePeriod.Count == 1 && isFirstOut;

            if (outToInSequence)
            { 
                HandleOutToInSequence(first, last, firstRegistrationAfterAbsence, ourArtificialRegistrations, registrationsToRemove, registrationsToAdjust);
            }
            else if (inToOutSequence || inOnly)
            {
                HandleInToOutOrInOnlySequence(ourArtificialRegistrations, registrationsToRemove);
            }
            else if (outOnly)
            {
                HandleOutOnlySequence(ourArtificialRegistrations, registrationsToRemove);
            }
            else
            {
                HandleFallbackSequenceLogic(registrationsInsideAbsencePeriod, ourArtificialRegistrations, registrationsToRemove);
            }
        }
    }
}
