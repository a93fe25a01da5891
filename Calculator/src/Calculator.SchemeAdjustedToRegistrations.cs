/*
 * Adjusts one day's calculation scheme to the employee's registrations and absences. The scheme
 * may be the mustering scheme or the production scheme. ue_behandle_stemp is the driver: it builds
 * fresh scheme lists and settles which absence code carries over from the previous day and from
 * planned absence. It can stop early on days without countable registrations. Otherwise it sorts
 * and filters the registrations, splits scheme rows at registration times, and stamps absence-code
 * settings onto the rows, with absenteeism applied last. The helpers share state through fields
 * such as _lastUsedAbsenceCode, _noRegistrationsAndNoAbsence, _statutoryLeave and
 * _registrationsWithOvertimeAndAbsenceInfo. IsAllDayAbsence reads that state, so it depends on
 * those fields having been set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Beregning;
using SupportLibrary.Logging;

namespace Calculator
{
    /// <summary>
    /// This class handles the calculation for one day.        
    /// </summary>
    public partial class Calculator
    {
        /// <summary>
        /// Determines whether the particular day is an all day absence
        /// </summary>
        /// <param name="absenceCode">out absenceCode, contains the absencecode for days of flexitime
        /// in the middenpart in a column-belt only on the crearing time. And absence for an employee scheme with no registrations that day.</param>
        /// <returns>a bool value indicating if the particular day is an all day absence or not - to be handled different.</returns>
        private bool IsAllDayAbsence(out int absenceCode)
        {
            // Every path that returns false leaves the code at 0. The vacation-period branch at
            // the end is an exception: it returns true while the code is still 0.
            absenceCode = 0;
            // _noRegistrationsAndNoAbsence is set by ue_behandle_stemp and its helpers, so this
            // test only means something after that processing has run for the day.
            if (_schemeHasFlexitimeZones && _noRegistrationsAndNoAbsence)
            {
                absenceCode = _absenteeismCodeForCoreTime;
                return true;
            }

            // Indexes 0 and 1 are read below, so fewer than two registrations always gives false.
            if (_registrationsWithOvertimeAndAbsenceInfo.Count >= 2)
            {
                //Handles all day absence with registration codes type B5 and marking
                if (_registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.RegistrationType == "B5")
                {
                    // The B5 test on the second registration comes before the B4 test on the
                    // first. If both match, the second registration's absence code is the one
                    // returned.
                    if (_registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceStart || _registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceEnd)
                    {
                        absenceCode = _registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.RegistrationAbsenceCode;
                        return true;
                    }
                }

                if (_registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.RegistrationType == "B4")
                {
                    if (_registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceStart || _registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceEnd)
                    {
                        absenceCode = _registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.RegistrationAbsenceCode;
                        return true;
                    }
                }

                //Handles all day absence from vacation absence periods - when going to the new period normaltid is put in the first mype row because of that
                if (_registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.RegistrationType == "B5")
                {
                    // The absence zone start is taken from the mustering scheme number for the
                    // calculation date. For example, with a zone start of 08:00:00, a second
                    // registration at exactly 08:00:01 qualifies. The day then counts as all-day
                    // absence only when there are exactly two registrations.
                    GetAbsenceZoneStartForSchema(_calculationSchemeContentMusteringScheme.Nr, BerDato, out var vacationNormalTime);
                    if (_registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.DateTime == vacationNormalTime.AddSeconds(1))
                        if (_registrationsWithOvertimeAndAbsenceInfo.Count == 2)
                            return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method adjusts the calculation scheme according to the registrations, and handles the production presense and absence.
        /// </summary>
        /// <param name="isProductionCalculation">Bool that indicates whether or not the current calculation is a production calculation.</param>
        /// <returns>a code that indicates the process to continue.</returns>
        private int ue_behandle_stemp(bool isProductionCalculation)
        {
            // The mustering list is only rebuilt on the mustering pass, so a production pass keeps
            // the mustering list left by the earlier pass. The production list is always rebuilt.
            if (!isProductionCalculation)
                _musteringSchemeCustomizedByRegistrations = new BerBeregningCargoList();
            _productionSchemeCustomizedByRegistrations = new BerBeregningCargoList();

            // When both schemes are the same and either online flag is off, the production list
            // becomes the same instance as the mustering list. Every change made through one is
            // then seen through the other.
            if (!_differentMusteringAndProductionSchemes)
            {
                if (!_onLine || !_mpsOnline)
                {
                    _productionSchemeCustomizedByRegistrations = _musteringSchemeCustomizedByRegistrations;
                }
            }

            // Runs only after both target lists have been assigned above.
            uof_FlyttBerskjemaStatisk(isProductionCalculation);

            BerBeregningCargoList workingScheme;
            // The chosen list is the one split and stamped at the end of this method.
            if (isProductionCalculation)
            {
                workingScheme = _productionSchemeCustomizedByRegistrations;
            }
            else
            {
                workingScheme = _musteringSchemeCustomizedByRegistrations;
            }

            // Starts from the number of the code carried from earlier days, or 0 when none is
            // carried.
            int absenceCodeId = 0;
            if (_lastUsedAbsenceCode != null)
                absenceCodeId = _lastUsedAbsenceCode.FravaerskodeNr;

            // On the mustering pass the absenteeism code becomes the last used code. The check
            // uses the previous code number, so it must run before absenceCodeId is overwritten.
            if (_absenteeismAbsenceCode != null && !isProductionCalculation)
            {
                _lastUsedAbsenceCode = _absenteeismAbsenceCode;
                if (PreviousDayEndedWithAbsenteeism(absenceCodeId))
                {
                    absenceCodeId = _absenteeismAbsenceCode.FravaerskodeNr;
                }
            }

            // On a production pass all of these keep their defaults. The absence zone handed to
            // the absenteeism step is then DateTime.MinValue at both ends, and no planned-absence
            // handling runs.
            var isPlannedAbsence = false;
            var endPlannedAbsence = false;
            var isFirstDateOfPlannedAbsence = false;
            var isLastDateOfPlannedAbsence = false;
            var absenceZoneStartTime = DateTime.MinValue;
            var absenceZoneEndTime = DateTime.MinValue;
            PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo = null;

            if (!isProductionCalculation)
            {
                // May change absenceCodeId and also reports the code the previous day ended with,
                // which is used in the test further down.
                AdjustLastUsedAbsenceCodeFromPreviousDay(ref absenceCodeId, out int absenceCodeFromPreviousDay);
                plannedAbsenceCalculationInfo = HandlePlannedAbsenceOnCalculationDate();
                plannedAbsenceCalculationInfo.LastUsedAbsenceCodeId = absenceCodeId;

                isPlannedAbsence = plannedAbsenceCalculationInfo.IsPlannedAbsence;
                endPlannedAbsence = plannedAbsenceCalculationInfo.EndPlannedAbsence;
                isLastDateOfPlannedAbsence = plannedAbsenceCalculationInfo.IsLastDateOfPlannedAbsence;
                // The first date is when the planned absence starts on the calculation date. It is
                // never true without planned absence.
                isFirstDateOfPlannedAbsence = isPlannedAbsence && plannedAbsenceCalculationInfo.PlannedAbsenceStartDateTime.Date == BerDato.Date;

                if (!isPlannedAbsence)
                {
                    // A null last used code maps to -1, so the test matches only a real code equal
                    // to the previous day's code. That carried code is dropped unless yesterday
                    // ended with an out-on-absence registration using that same code.
                    if (absenceCodeFromPreviousDay == (_lastUsedAbsenceCode?.FravaerskodeNr ?? -1))
                    {
                        if (GetAbsenceCodeIfYesterdayEndedWithOutOnAbsence() != absenceCodeFromPreviousDay)
                        {
                            _lastUsedAbsenceCode = null;
                        }
                    }
                }

                // Both ends come back as DateTime.MinValue when there is no zone, and IsDayOff
                // reads that as a day off.
                GetAbsenceZone(isProductionCalculation, out absenceZoneStartTime, out absenceZoneEndTime);
                plannedAbsenceCalculationInfo.AbsenceZoneStartTime = absenceZoneStartTime;
                plannedAbsenceCalculationInfo.AbsenceZoneEndTime = absenceZoneEndTime;

                // Part-day planned absence is handled before the no-registration check. The helper
                // below may call the same handler again when RegistrationsAddedForPlannedAbsence
                // is not set.
                if (plannedAbsenceCalculationInfo.IsPlannedAbsence && !plannedAbsenceCalculationInfo.IsAllDayAbsence)
                {
                    HandlePartDayPlannedAbsence(plannedAbsenceCalculationInfo, absenceZoneStartTime, absenceZoneEndTime, isFirstDateOfPlannedAbsence, isLastDateOfPlannedAbsence);
                }

                // A true result means the day was fully settled there, so 0 stops further
                // processing for this pass.
                if (HandleDayWithoutRegistrationsOrAllRegistrationsOutsideWorkhours(isProductionCalculation, ref absenceZoneStartTime, ref absenceZoneEndTime, ref isFirstDateOfPlannedAbsence, ref isLastDateOfPlannedAbsence, plannedAbsenceCalculationInfo))
                {
                    // If pos has registration who counts as zero or has no plan, but an absence this day, do this and get out.
                    return 0;
                }
            }

            if (!isProductionCalculation)
            {
                // On the mustering pass each route runs HandleManuallyRegisteredExtras once:
                // either here or inside the early-return branches of
                // HandleDayWithoutRegistrationsOrAllRegistrationsOutsideWorkhours.
                HandleManuallyRegisteredExtras();
            }

            // Orders the registrations by their RegistrationDateAndTime
            _registrationsWithOvertimeAndAbsenceInfo = _registrationsWithOvertimeAndAbsenceInfo.OrderBy(x => x.StemplingsData.RegistrationDateAndTime).ToList();

            // The field was sorted by RegistrationDateAndTime just before this, so the filtered
            // copy keeps time order. Later steps treat index 0 as the day's first registration and
            // the last index as its last. Only rows with TypeKode 0 and one of the listed types
            // are kept. IsAllDayAbsence and the absenteeism step still read the full, unfiltered
            // field.
            var registrationsWithOvertimeAndAbsenceInfo = _registrationsWithOvertimeAndAbsenceInfo
                .Where(x => x.OtKodeInfo.TypeKode == 0 &&
                            (x.StemplingsData.RegistrationType == "B1" ||
                             x.StemplingsData.RegistrationType == "B2" ||
                             x.StemplingsData.RegistrationType == "B3" ||
                             x.StemplingsData.RegistrationType == "B4" ||
                             x.StemplingsData.RegistrationType == "B5" ||
                             x.StemplingsData.RegistrationType == "FE" ||
                             x.StemplingsData.RegistrationType == "FG" ||
                             x.StemplingsData.RegistrationType == "FB" ||
                             x.StemplingsData.RegistrationType == "FD" ||
                             x.StemplingsData.RegistrationType == "KS")
                ).ToList();

            // No countable registration was found this day. No reactions need to be handled.
            if (registrationsWithOvertimeAndAbsenceInfo.Any() == false)
            {
                // Returning here skips the planned-absence end action below, even when
                // endPlannedAbsence is set.
                _noRegistrationsAndNoAbsence = true;
                return 0;
            }

            if (endPlannedAbsence)
            {
                // endPlannedAbsence can only be true on the mustering pass, where
                // plannedAbsenceCalculationInfo has been created, so it is not null here.
                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Planned absence cancelled due to registrations.");
                _results.Actions.Add(new SetEndDateOnPlannedAbsenceAction(plannedAbsenceCalculationInfo.PlannedAbsenceUniqueId, BerDato));
            }

            var breakCode = GetBreakCode(isProductionCalculation);

            // Must run before stamping. It may turn the last registration into a B2 with StempKode
            // 0, which changes how the later steps treat it.
            HandleLastRegistrationOnCalculationDate(isProductionCalculation, registrationsWithOvertimeAndAbsenceInfo, isPlannedAbsence, isFirstDateOfPlannedAbsence, isLastDateOfPlannedAbsence, breakCode);

            foreach (var registration in registrationsWithOvertimeAndAbsenceInfo)
            {
                var itemWasSplit = false;
                // A row boundary is placed at each registration's counted time. The stamping step
                // finds rows by an exact FraMinutter match, so a registration with no row starting
                // at its minute gets no settings.
                var rowIndex = workingScheme.SplitRowDueToRegistration(registration.StemplingsData.RegistrationTimeCountedAs, ref itemWasSplit);
                if (itemWasSplit)
                {
                    // The row was split, so the zone categories for that row index are rebuilt to
                    // cover both parts.
                    uof_byggOmBerSoneKategorier(rowIndex, isProductionCalculation);
                }
            }

            // Registration settings are stamped first. The absenteeism step then fills only rows
            // still left with StempKode 0, so swapping these two calls would change the result.
            AdjustSchemeCustomizedByRegistrationsDueToRegistrations(workingScheme, registrationsWithOvertimeAndAbsenceInfo, breakCode);
            AdjustSchemeCustomizedByRegistrationsDueToAbsenteeism(workingScheme, absenceZoneStartTime, absenceZoneEndTime);

            return 1;
        }

        /// <summary>
        /// Returns true only when the given code number equals FravaerskodeNrSkoft of the wage
        /// group in force on the day before the calculation date.
        /// </summary>
        private bool PreviousDayEndedWithAbsenteeism(int lastUsedAbsenceCodeId)
        {
            // FirstOrDefault gives null when the employee has no wage group row that starts on or
            // before the day before, and the result is then false. The latest row that starts
            // on or before yesterday is the one in force.
            var ansattLonnsgruppe = _positionData.Position.AnsattLonnsgruppeList
                                                    .Where(x => x.Third <= BerDato.AddDays(-1))
                                                    .OrderByDescending(x => x.Third)
                                                    .FirstOrDefault();
            if (ansattLonnsgruppe == null)
                return false;
            // Second holds the key used to look up the wage group in the global list; Third is the
            // date the row starts from.
            var startDateFromAnsattLonnsguppe = ansattLonnsgruppe.Second;

            // A key missing from LonnsgruppeListe makes TryGetValue fail, and the result is false.
            if (_globalData.LonnsgruppeListe.TryGetValue(startDateFromAnsattLonnsguppe, out var lonnsgruppeCargo) &&
                lastUsedAbsenceCodeId == lonnsgruppeCargo.FravaerskodeNrSkoft)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For each registration whose minute matches the start of a scheme row, writes that
        /// registration's absence-code settings onto the row. First, rows before a leading absence
        /// registration are stamped.
        /// </summary>
        private void AdjustSchemeCustomizedByRegistrationsDueToRegistrations(BerBeregningCargoList schemeCustomizedByRegistrations,
                                                                             List<BerStemplingerRad> listOfRegistrations,
                                                                             int breakCode)
        {
            // rowIndex below is a position in this copy, sorted by FraKlokke, and is passed to
            // SettStempDetaljer on the scheme.
            var allRowsFromCustomizedScheme = schemeCustomizedByRegistrations.GetAllRows().OrderBy(x => x.FraKlokke).ToList();

            // Runs before the loop, so a later per-registration write to the same row replaces
            // these leading-absence values.
            HandleIfDayStartsWithAbsence(listOfRegistrations, breakCode, allRowsFromCustomizedScheme);

            foreach (var registration in listOfRegistrations)
            {
                var registrationTimeInMinutesAfter00 = registration.AntallMinutterEtter00;
                // Matching is exact to the minute. A registration at 08:15 only matches a row
                // whose FraMinutter is 495.
                var rowIndex = allRowsFromCustomizedScheme.FindIndex(x => x.FraMinutter == registrationTimeInMinutesAfter00);
                if (rowIndex >= 0)
                {
                    // Initialize all properties with the values from registration.FravKodeInfo
                    var stempCode = registration.StemplingsData.StempKode;
                    var updatesNormalTime = registration.FravKodeInfo.OppdaterNormaltid;
                    var updatesExtras = registration.FravKodeInfo.OppdaterTillegg;
                    var updatesFlextime = registration.FravKodeInfo.OppdaterFleks;
                    var updatesOvertime = registration.FravKodeInfo.OppdaterOvertid;
                    var updatesProduction = registration.FravKodeInfo.OppdaterProd;
                    // int.MinValue in OppdaterProd is treated as 0. The same rule is applied in
                    // every place below that reads this value.
                    if (updatesProduction == int.MinValue)
                        updatesProduction = 0;
                    var absenceReductionCategory = registration.FravKodeInfo.TrekkKategoriNr;
                    // Only the time-of-day part counts. For example, 01:30 becomes 90 minutes.
                    var limitedAbsence = (int)registration.FravKodeInfo.BegrensetFravaer.TimeOfDay.TotalMinutes;
                    var useCompensastionExtra = registration.FravKodeInfo.ErstattTillegg;
                    var noBreaktimeReduction = registration.FravKodeInfo.UtenPause;
                    // IndexOf returns the first equal item; its position is used to look at the
                    // following registration.
                    var rowIndexRest = listOfRegistrations.IndexOf(registration);

                    // A registration is either B2 or B4, so at most one of the next two helpers
                    // changes these values. Both may replace registration.FravKodeInfo, and the
                    // argument passed to SettStempDetaljer is read after these calls.
                    HandleIfThisRegistrationIsOutAndNextIsInFromAbsence(
                        listOfRegistrations,
                        registration,
                        ref stempCode,
                        ref updatesNormalTime,
                        ref updatesExtras,
                        ref updatesFlextime,
                        ref updatesOvertime,
                        ref updatesProduction,
                        ref absenceReductionCategory,
                        ref limitedAbsence,
                        ref useCompensastionExtra,
                        ref noBreaktimeReduction,
                        rowIndexRest);

                    HandleInFromAbsenceCodeSetting(
                        registration,
                        ref stempCode,
                        ref updatesNormalTime,
                        ref updatesExtras,
                        ref updatesFlextime,
                        ref updatesOvertime,
                        ref updatesProduction,
                        ref absenceReductionCategory,
                        ref useCompensastionExtra);

                    schemeCustomizedByRegistrations.SettStempDetaljer(
                        rowIndex,
                        stempCode,
                        updatesNormalTime,
                        updatesFlextime,
                        registration.FravKodeInfo,
                        updatesOvertime,
                        absenceReductionCategory,
                        limitedAbsence,
                        noBreaktimeReduction,
                        useCompensastionExtra,
                        updatesExtras,
                        updatesProduction);
                }
            }
        }

        /// <summary>
        /// A B4 registration gets the settings of absence code number 1, which replaces its own
        /// code. The limited-absence and no-break-reduction values are not changed, so they keep
        /// the values from the registration's original code.
        /// </summary>
        private void HandleInFromAbsenceCodeSetting(BerStemplingerRad row,
                                                    ref int registrationCode,
                                                    ref int updatesNormalTime,
                                                    ref int updatesExtras,
                                                    ref int updatesFlextime,
                                                    ref int updatesOvertime,
                                                    ref int updatesProduction,
                                                    ref int absenceReductionCategory,
                                                    ref int useCompensastionExtra)
        {
            if (row.StemplingsData.RegistrationType == "B4")
            {
                // First throws InvalidOperationException when the global list has no code numbered
                // 1.
                var firstAbsenceCode = _globalData.FravaerskodeListe.Values.First(x => x.FravaerskodeNr == 1);
                registrationCode = 1;
                updatesNormalTime = firstAbsenceCode.OppdaterNormaltid;
                updatesFlextime = firstAbsenceCode.OppdaterFleks;
                updatesOvertime = firstAbsenceCode.OppdaterOvertid;
                updatesProduction = firstAbsenceCode.OppdaterProd;
                if (updatesProduction == int.MinValue)
                    updatesProduction = 0;
                updatesExtras = firstAbsenceCode.OppdaterTillegg;
                // This writes to the registration itself, so the replacement code remains on it
                // after this method returns.
                row.FravKodeInfo = firstAbsenceCode;
                // Reduction category and compensation extra are reset to 0 instead of being copied
                // from code 1.
                absenceReductionCategory = 0;
                useCompensastionExtra = 0;
            }
        }

        /// <summary>
        /// A B2 registration directly followed by a B3 or B4 takes every setting from the following
        /// registration's absence code. The period before that return is then counted under that
        /// code.
        /// </summary>
        private static void HandleIfThisRegistrationIsOutAndNextIsInFromAbsence(List<BerStemplingerRad> listOfRegistrations,
                                                                                BerStemplingerRad row,
                                                                                ref int registrationCode,
                                                                                ref int updatesNormalTime,
                                                                                ref int updatesExtras,
                                                                                ref int updatesFlextime,
                                                                                ref int updatesOvertime,
                                                                                ref int updatesProduction,
                                                                                ref int absenceReductionCategory,
                                                                                ref int limitedAbsence,
                                                                                ref int useCompensastionExtra,
                                                                                ref int noBreaktimeReduction,
                                                                                int rowIndex)
        {
            // The bound check makes sure a next registration exists, so the last registration in
            // the list never takes this branch.
            if (rowIndex < listOfRegistrations.Count - 1 &&
                row.StemplingsData.RegistrationType == "B2"  &&
                (listOfRegistrations[rowIndex + 1].StemplingsData.RegistrationType == "B4" ||
                 listOfRegistrations[rowIndex + 1].StemplingsData.RegistrationType == "B3"))
            {
                var fravaerskodeCargo = listOfRegistrations[rowIndex + 1].FravKodeInfo;
                updatesNormalTime = fravaerskodeCargo.OppdaterNormaltid;
                updatesFlextime = fravaerskodeCargo.OppdaterFleks;
                updatesOvertime = fravaerskodeCargo.OppdaterOvertid;
                updatesProduction = fravaerskodeCargo.OppdaterProd;
                if (updatesProduction == int.MinValue)
                    updatesProduction = 0;
                updatesExtras = fravaerskodeCargo.OppdaterTillegg;
                // Replacing the code object on the registration keeps SettStempDetaljer consistent
                // with the copied values.
                row.FravKodeInfo = fravaerskodeCargo;
                registrationCode = fravaerskodeCargo.FravaerskodeNr;
                absenceReductionCategory = fravaerskodeCargo.TrekkKategoriNr;
                limitedAbsence = (int)fravaerskodeCargo.BegrensetFravaer.TimeOfDay.TotalMinutes;
                useCompensastionExtra = fravaerskodeCargo.ErstattTillegg;
                noBreaktimeReduction = fravaerskodeCargo.UtenPause;
            }
        }

        /// <summary>
        /// When the day's first registration is B3 or B4 and its code is not the break code, rows
        /// that start before that registration are stamped with its code's settings.
        /// </summary>
        private static void HandleIfDayStartsWithAbsence(List<BerStemplingerRad> listOfRegistrations,
                                                         int breakCode,
                                                         List<BerBeregningCargo> allRowsFromCustomizedScheme)
        {
            // Returns without changes on an empty list.
            if (listOfRegistrations.Any())
            {
                if (listOfRegistrations[0].StemplingsData.RegistrationType == "B3" ||
                    listOfRegistrations[0].StemplingsData.RegistrationType == "B4")
                {
                    var fravaerskodeCargo = listOfRegistrations[0].FravKodeInfo;
                    if (fravaerskodeCargo.FravaerskodeNr != breakCode)
                    {
                        // KunIKtid below 0 is clamped to 0. With 0, every row qualifies; with 1,
                        // only rows with Kjernetid 1 qualify; any other value stamps no rows.
                        var crearingTime = fravaerskodeCargo.KunIKtid;
                        if (crearingTime < 0)
                            crearingTime = 0;
                        foreach (var row in allRowsFromCustomizedScheme)
                        {
                            if (crearingTime == 0 || (crearingTime == 1 && row.Kjernetid == 1))
                            {
                                // For example, with a first registration counted at 10:00, rows
                                // starting at 08:00 and 09:00 are stamped, while the row starting
                                // at 10:00 and every later row are left alone.
                                if (row.FraKlokke >= listOfRegistrations[0].StemplingsData.RegistrationTimeCountedAs)
                                    continue;

                                row.StempKode = fravaerskodeCargo.FravaerskodeNr;
                                row.OFleks = listOfRegistrations[0].FravKodeInfo.OppdaterFleks;
                                row.OFleksUtenGrense = listOfRegistrations[0].FravKodeInfo.OppdaterFleksUtenGrense;
                                row.ONorm = listOfRegistrations[0].FravKodeInfo.OppdaterNormaltid;
                                row.OTill = listOfRegistrations[0].FravKodeInfo.OppdaterTillegg;
                                row.OOt = listOfRegistrations[0].FravKodeInfo.OppdaterOvertid;
                                row.OProd = listOfRegistrations[0].FravKodeInfo.OppdaterProd;
                                if (row.OProd == int.MinValue)
                                    row.OProd = 0;
                                row.FravKategoriNr = listOfRegistrations[0].FravKodeInfo.KategoriNr;
                                row.FravTrekkKategoriNr = listOfRegistrations[0].FravKodeInfo.TrekkKategoriNr;
                                // The limit is stored as minutes of the time-of-day part, the same
                                // way as in the registration loop.
                                row.BegrensetFravaer = (int)listOfRegistrations[0].FravKodeInfo.BegrensetFravaer.TimeOfDay.TotalMinutes;
                                row.ErstattTillegg = listOfRegistrations[0].FravKodeInfo.ErstattTillegg;
                                row.FravUtenPause = listOfRegistrations[0].FravKodeInfo.UtenPause;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the absenteeism code to unstamped rows that end at or before the absence zone end.
        /// It may also recode some registrations so they carry that code.
        /// </summary>
        private void AdjustSchemeCustomizedByRegistrationsDueToAbsenteeism(BerBeregningCargoList schemeCustomizedByRegistrations,
                                                                           DateTime absenceZoneStartTime,
                                                                           DateTime absenceZoneEndTime)
        {
            // With no absenteeism code nothing changes, including the registrations.
            if (_absenteeismAbsenceCode != null)
            {
                foreach (var row in schemeCustomizedByRegistrations)
                {
                    // A row ending exactly at the zone end counts. For example, with a zone end of
                    // 16:00, a row 15:00–16:00 is included and a row 16:00–17:00 is not.
                    if (row.StempKode == 0 && row.TilKlokke <= absenceZoneEndTime)
                    {
                        row.StempKode = _absenteeismAbsenceCode.FravaerskodeNr;
                        row.OFleks = _absenteeismAbsenceCode.OppdaterFleks;
                        // Offline, the row gets the code's full settings, and registrations from
                        // the zone start onward that still have StempKode 0 are recoded. Online,
                        // only StempKode, OFleks and Skoft are set on the row.
                        if (!_onLine)
                        {
                            // This runs again for every matching row, but after the first pass
                            // those registrations are no longer 0, so later passes leave them as
                            // they are.
                            foreach (BerStemplingerRad registration in _registrationsWithOvertimeAndAbsenceInfo.Where(x => x.StemplingsData.RegistrationDateAndTime >= absenceZoneStartTime))
                                if (registration.StemplingsData.StempKode == 0)
                                    registration.StemplingsData.StempKode = _absenteeismAbsenceCode.FravaerskodeNr;

                            row.OFleksUtenGrense = _absenteeismAbsenceCode.OppdaterFleksUtenGrense;
                            row.ONorm = _absenteeismAbsenceCode.OppdaterNormaltid;
                            row.OTill = _absenteeismAbsenceCode.OppdaterTillegg;
                            row.ErstattTillegg = _absenteeismAbsenceCode.ErstattTillegg;
                            row.OOt = _absenteeismAbsenceCode.OppdaterOvertid;
                            row.OProd = _absenteeismAbsenceCode.OppdaterProd;
                            if (row.OProd == int.MinValue)
                                row.OProd = 0;
                            row.FravKategoriNr = _absenteeismAbsenceCode.KategoriNr;
                            row.FravTrekkKategoriNr = _absenteeismAbsenceCode.TrekkKategoriNr;
                            row.BegrensetFravaer = (int)_absenteeismAbsenceCode.BegrensetFravaer.TimeOfDay.TotalMinutes;
                            row.Skoft = 1;
                        }
                        else
                        {
                            row.Skoft = 1;
                        }
                    }
                }

                // Counts the full, unfiltered registration list, not the filtered copy used for
                // stamping.
                var numberOfRegistrations = _registrationsWithOvertimeAndAbsenceInfo.Count;
                if (numberOfRegistrations == 2)
                {
                    // With two registrations, the second is recoded when it has StempKode 2 and is
                    // counted exactly one second after the first, for example 08:00:00 and
                    // 08:00:01.
                    if (_registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.StempKode == 2
                        && _registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.RegistrationTimeCountedAs.Subtract(_registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.RegistrationTimeCountedAs).TotalSeconds == 1)
                    {
                        _registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.StempKode = _absenteeismAbsenceCode.FravaerskodeNr;
                    }
                    else if (_registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.RegistrationDateAndTime.Subtract(absenceZoneStartTime).TotalSeconds > 0)
                    {
                        // Otherwise the second registration is recoded only if its time is
                        // strictly after the zone start; a time equal to the zone start does not
                        // count.
                        _registrationsWithOvertimeAndAbsenceInfo[1].StemplingsData.StempKode = _absenteeismAbsenceCode.FravaerskodeNr;
                    }
                }

                if (numberOfRegistrations > 2)
                {
                    // Sick all day in 2 parts
                    if (_registrationsWithOvertimeAndAbsenceInfo[numberOfRegistrations - 1].StemplingsData.Flagg == 2)
                    {
                        // With more than two registrations, the last one is recoded only when it
                        // has Flagg 2 and lies strictly after the zone end.
                        if (_registrationsWithOvertimeAndAbsenceInfo[numberOfRegistrations - 1].StemplingsData.RegistrationDateAndTime.Subtract(absenceZoneEndTime).TotalSeconds > 0)
                        {
                            _registrationsWithOvertimeAndAbsenceInfo[numberOfRegistrations - 1].StemplingsData.StempKode = _absenteeismAbsenceCode.FravaerskodeNr;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offline and on the mustering pass only, uses the day's last filtered registration to
        /// decide which absence code carries to the next day.
        /// </summary>
        private void HandleLastRegistrationOnCalculationDate(bool isProductionCalculation,
                                                             List<BerStemplingerRad> parStemplinger,
                                                             bool isPlannedAbsence,
                                                             bool isFirstDateOfPlannedAbsence,
                                                             bool isLastDateOfPlannedAbsence,
                                                             int breakCode)
        {
            if (!_onLine && !isProductionCalculation && parStemplinger.Any())
            {
                // Index of the last registration; the Any check guarantees it is at least 0.
                var countRegistration = parStemplinger.Count - 1;
                if (parStemplinger[countRegistration].StemplingsData.RegistrationType == "B3" ||
                    parStemplinger[countRegistration].StemplingsData.RegistrationType == "B5")
                {
                    // A B3 or B5 last registration makes its code the carried code, under the
                    // general rule set just below.
                    var fravaerskodeCargo = parStemplinger[countRegistration].FravKodeInfo;
                    // The vacation code number is _vacationCategory minus 1000. On a vacation
                    // code, statutory leave is cleared for every country except "sverige".
                    if (fravaerskodeCargo.FravaerskodeNr == _vacationCategory - 1000 &&
                        _country != "sverige")
                    {
                        _statutoryLeave = false;
                    }

                    // This flag is never set to true here, so the condition depends only on
                    // FremtidigFravaerskode being 1 or on the code being the break code.
                    var isNewSchedule = false;

                    // the general rule
                    _lastUsedAbsenceCode = fravaerskodeCargo;
                    if (fravaerskodeCargo.FremtidigFravaerskode == 1 || isNewSchedule || fravaerskodeCargo.FravaerskodeNr == breakCode
                        )
                    {
                        // The last registration is rewritten as a plain B2 with StempKode 0. Its
                        // absence code number is taken from the entry at key 0 of the global list,
                        // and the carried code set above stays in place.
                        parStemplinger[countRegistration].StemplingsData.RegistrationType = "B2";
                        var fravaerskodeCargoTmp = _globalData.FravaerskodeListe[0];
                        parStemplinger[countRegistration].StemplingsData.StempKode = 0;
                        parStemplinger[countRegistration].StemplingsData.RegistrationAbsenceCode = fravaerskodeCargoTmp.FravaerskodeNr;
                    }
                }
                else
                {
                    // When the last registration is not B3 or B5, the carried code is cleared. It
                    // is kept on days without registrations and on the first date of a planned
                    // absence that does not end that same day.
                    bool isNewFirstPlannedDate = false;
                    if (isPlannedAbsence)
                    {
                        if (isFirstDateOfPlannedAbsence && !isLastDateOfPlannedAbsence)
                        {
                            isNewFirstPlannedDate = true;
                        }
                    }

                    if (!_dayIsWithoutRegistrations && !isNewFirstPlannedDate)
                        _lastUsedAbsenceCode = null;
                }
            }
        }

        /// <summary>
        /// Settles days with no registrations, or with all registrations outside the absence zone.
        /// It returns true when the day is finished and the caller must stop. In other cases it may
        /// create artificial registrations for several part-day planned absences.
        /// </summary>
        private bool HandleDayWithoutRegistrationsOrAllRegistrationsOutsideWorkhours(bool isProductionCalculation,
                                                                                     ref DateTime absenceZoneStartTime,
                                                                                     ref DateTime absenceZoneEndTime,
                                                                                     ref bool isFirstDateOfPlannedAbsence,
                                                                                     ref bool isLastDateOfPlannedAbsence,
                                                                                     PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo)
        {
            if (_dayIsWithoutRegistrations || plannedAbsenceCalculationInfo.AllRegistrationsAreOutsideOfAbsenceZone)
            {
                // Code numbers 2 and below are never reloaded here. This branch and the next one
                // exclude each other through _partlySick.
                if (plannedAbsenceCalculationInfo.LastUsedAbsenceCodeId > 2 && !plannedAbsenceCalculationInfo.IsPlannedAbsence && !_partlySick)
                {
                    _lastUsedAbsenceCode = _globalData.FravaerskodeListe[plannedAbsenceCalculationInfo.LastUsedAbsenceCodeId];
                }
                if (_partlySick && plannedAbsenceCalculationInfo.LastUsedAbsenceCodeId > 2 && !_isFullTimeSick)
                {
                    var fravaerskodeCargo = _globalData.FravaerskodeListe[plannedAbsenceCalculationInfo.LastUsedAbsenceCodeId];
                    if (fravaerskodeCargo.FremtidigFravaerskode == 1)
                    {
                        // For example, a future code with KategoriNr 1005 is replaced by the code
                        // with key 5.
                        var absenceId = fravaerskodeCargo.KategoriNr - 1000;
                        var newFravaerskodeCargo = _globalData.FravaerskodeListe[absenceId];
                        _lastUsedAbsenceCode = newFravaerskodeCargo;
                    }
                }

                // Everything below needs a known carried code with a number above 0. Otherwise the
                // else branch marks the day as having nothing to handle.
                if (_lastUsedAbsenceCode != null && _lastUsedAbsenceCode.FravaerskodeNr > 0)
                {
                    // The carried code is the vacation code (vacation category minus 1000). It is
                    // reloaded only when the employee is partly sick or statutory leave is set.
                    if (plannedAbsenceCalculationInfo.LastUsedAbsenceCodeId == _vacationCategory - 1000)
                    {
                        if (_partlySick || _statutoryLeave)
                        {
                            _lastUsedAbsenceCode = _globalData.FravaerskodeListe[plannedAbsenceCalculationInfo.LastUsedAbsenceCodeId];

                            if (_country != "sverige")
                            {
                                _statutoryLeave = false;
                            }
                        }
                    }
                    // These flags are passed by ref, so the caller's values also change.
                    if (plannedAbsenceCalculationInfo.IsPlannedAbsence)
                    {
                        if (plannedAbsenceCalculationInfo.PlannedAbsenceStartDateTime.Date == BerDato.Date)
                        {
                            isFirstDateOfPlannedAbsence = true;
                        }
                        if (plannedAbsenceCalculationInfo.PlannedAbsenceEndDateTime.Date == BerDato.Date)
                        {
                            isLastDateOfPlannedAbsence = true;
                        }
                    }

                    // A day off is a day where both zone ends are DateTime.MinValue.
                    if (IsDayOff(absenceZoneStartTime, absenceZoneEndTime))
                    {
                        if (_usesFixedValueForVacation && plannedAbsenceCalculationInfo.IsPlannedAbsence && plannedAbsenceCalculationInfo.PlannedAbsenceCodeId == _vacationCategory - 1000) // om det fraværet er ferie i grunddata
                        {
                            // Uses minutes of the time-of-day part of the form's hours; for
                            // example, 07:30 becomes 450.
                            var forcedHours = (int)_calculationSchemeContentMusteringScheme.CalculationForm.NumberOfHours.TimeOfDay.TotalMinutes;
                            var forcedDays = _calculationSchemeContentMusteringScheme.CalculationForm.NumberOfDays;
                            CreateDailyResultEntry(0, _vacationCategory, forcedDays, forcedHours, false, 0, 0, false, false, int.MinValue, _results); // create new hour type with the amount of hours the setting in "ferie" gives
                        }

                        // With AllRegistrationsAreOutsideOfAbsenceZone false, this branch is
                        // reached only because the day has no registrations. A day off with no
                        // registrations ends here.
                        if (!plannedAbsenceCalculationInfo.AllRegistrationsAreOutsideOfAbsenceZone)
                        {
                            // no registration for day and the day is not planned as an absence no reactions need to be handled
                            _noRegistrationsAndNoAbsence = true;

                            // The carried code ends with the last date of a planned absence, so it
                            // does not carry into the next day.
                            if (isLastDateOfPlannedAbsence)
                            {
                                _lastUsedAbsenceCode = null;
                            }
                            if (!isProductionCalculation)
                            {
                                HandleManuallyRegisteredExtras();
                            }

                            return true;
                        }
                    }

                    // On a working day with more than one planned absence, each part gets
                    // artificial registrations. A single planned absence is left to the handlers
                    // below.
                    if (!IsDayOff(absenceZoneStartTime, absenceZoneEndTime))
                    {
                        var allPlannedAbsencesOnDate = GetAllPlannedAbsencesOnDate(BerDato);
                        if (allPlannedAbsencesOnDate.Count > 1)
                        {
                            CreateArtificialRegistrationsForPartDayAbsences(allPlannedAbsencesOnDate, plannedAbsenceCalculationInfo);
                        }
                    }

                    // RegistrationsAddedForPlannedAbsence prevents a second handling when
                    // registrations were already added for this planned absence.
                    if (plannedAbsenceCalculationInfo.IsPlannedAbsence && !plannedAbsenceCalculationInfo.RegistrationsAddedForPlannedAbsence)
                    {
                        if (plannedAbsenceCalculationInfo.IsAllDayAbsence)
                        {
                            HandleAllDayPlannedAbsence(plannedAbsenceCalculationInfo, absenceZoneStartTime, absenceZoneEndTime, isFirstDateOfPlannedAbsence, isLastDateOfPlannedAbsence);
                        }
                        else
                        {
                            HandlePartDayPlannedAbsence(plannedAbsenceCalculationInfo, absenceZoneStartTime, absenceZoneEndTime, isFirstDateOfPlannedAbsence, isLastDateOfPlannedAbsence);
                        }
                    }
                    else if (!plannedAbsenceCalculationInfo.IsPlannedAbsence)
                    {
                        // With no planned absence, the carried code is applied as an all-day
                        // absence.
                        HandleAllDayPlannedAbsence(plannedAbsenceCalculationInfo, absenceZoneStartTime, absenceZoneEndTime, isFirstDateOfPlannedAbsence, isLastDateOfPlannedAbsence);
                    }
                }
                else
                {
                    // no registration for day and absence code not solved - hence not future zero code either - no reactions need to be handled
                    _noRegistrationsAndNoAbsence = true;

                    if (!isProductionCalculation)
                    {
                        HandleManuallyRegisteredExtras();
                    }

                    return true;
                }
            }
            else
            {
                // Registrations exist inside the zone, but several planned absences on a working
                // day still get artificial registrations.
                if (!IsDayOff(absenceZoneStartTime, absenceZoneEndTime))
                {
                    var allPlannedAbsencesOnDate = GetAllPlannedAbsencesOnDate(BerDato);
                    if (allPlannedAbsencesOnDate.Count > 1)
                    {
                        CreateArtificialRegistrationsForPartDayAbsences(allPlannedAbsencesOnDate, plannedAbsenceCalculationInfo);
                    }
                }
            }

            // False lets ue_behandle_stemp continue with the registrations.
            return false;
        }

        /// <summary>
        /// True only when both ends are DateTime.MinValue. A zone with just one end at MinValue is
        /// not a day off.
        /// </summary>
        private bool IsDayOff(DateTime absenceZoneStartTime, DateTime absenceZoneEndTime)
        {
            return absenceZoneStartTime == DateTime.MinValue && absenceZoneEndTime == DateTime.MinValue;
        }
    }
}
