using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using log4net;

namespace Calculator
{
    public partial class Calculator
    {
       #region HandleOutToInSequence

private void HandleOutToInSequence(BerStemplingerRad firstRegistration, BerStemplingerRad lastRegistration, 
    BerStemplingerRad firstRegistrationAfterAbsence, List<BerStemplingerRad> ourArtificialRegistrations,
    List<BerStemplingerRad> registrationsToRemove, List<(BerStemplingerRad reg, DateTime newTime)> registrationsToAdjust)
{
    // Both times are captured before any adjustment is queued, so the new times are based on the
    // original work period even if the same registrations are later moved.
    DateTime originalFirstRegTime = firstRegistration.StemplingsData.RegistrationDateAndTime;
    DateTime originalLastRegTime = lastRegistration.StemplingsData.RegistrationDateAndTime;
    // A null first registration after the absence counts as "not an Out", so B2 is then kept and
    // moved instead of removed.
    bool isFirstRegAfterAbsenceAnOut = firstRegistrationAfterAbsence != null && IsOutRegistration(firstRegistrationAfterAbsence);

    foreach (BerStemplingerRad reg in ourArtificialRegistrations)
    {
        if (reg.StemplingsData.RegistrationType == "B1") // Start absence
        {
            // Markers are placed one second apart after the first work registration (B1 at +1s, B5
            // at +2s), so sorting by time keeps the In-then-Out order. For example, a first
            // registration at 10:00:00 gives B1 at 10:00:01 and B5 at 10:00:02.
            registrationsToAdjust.Add((reg, originalFirstRegTime.AddSeconds(1)));
        }
        else if (reg.StemplingsData.RegistrationType == "B5") // Out to start absence
        {
            registrationsToAdjust.Add((reg, originalFirstRegTime.AddSeconds(2)));
        }
        else if (reg.StemplingsData.RegistrationType == "B4") // End absence
        {
            // B4 takes the exact time of the last work registration and B2 one second later, so
            // the absence resumes immediately after the work period ends.
            registrationsToAdjust.Add((reg, originalLastRegTime));
        }
        else if (reg.StemplingsData.RegistrationType == "B2") // In to end absence
        {
            // An Out right after the absence means the employee is already leaving, so an
            // artificial In (B2) at the end would open a work period that has no matching
            // registration.
            if (isFirstRegAfterAbsenceAnOut)
            {
                // Person is Out after absence (lunch), so no need for B2
                registrationsToRemove.Add(reg);
            }
            else
            {
                // Person goes In at end of absence (no lunch), adjust B2 time
                registrationsToAdjust.Add((reg, originalLastRegTime.AddSeconds(1)));
            }
        }
    }

    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Out→In sequence detected. Splitting absence around work period.");
}

        #endregion

        #region HandleInToOutOrInOnlySequence

        private void HandleInToOutOrInOnlySequence(List<BerStemplingerRad> ourArtificialRegistrations, 
            List<BerStemplingerRad> registrationsToRemove)
        {
            foreach (var reg in ourArtificialRegistrations)
            {
                if (reg.StemplingsData.RegistrationType == "B4" || reg.StemplingsData.RegistrationType == "B2")
                {
                    registrationsToRemove.Add(reg);
                }
            }

            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. In→Out sequence or In-only detected. Removing B4/B2 since person returned early from absence.");
        }

        #endregion

        #region HandleOutOnlySequence

        private void HandleOutOnlySequence(List<BerStemplingerRad> ourArtificialRegistrations, 
            List<BerStemplingerRad> registrationsToRemove)
        {
            foreach (var reg in ourArtificialRegistrations)
            {
                if (reg.StemplingsData.RegistrationType == "B1" || reg.StemplingsData.RegistrationType == "B5")
                {
                    registrationsToRemove.Add(reg);
                }
            }

            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Out-only detected. Removing B1/B5 since person left early.");
        }

        #endregion

        #region HandleFallbackSequenceLogic

        private void HandleFallbackSequenceLogic(List<BerStemplingerRad> registrationsInsideAbsencePeriod, 
            List<BerStemplingerRad> ourArtificialRegistrations, List<BerStemplingerRad> registrationsToRemove)
        {
            // Last() throws on an empty list, so the caller must pass at least one registration
            // inside the absence period.
            BerStemplingerRad lastRegistration = registrationsInsideAbsencePeriod.Last();
            bool isLastRegInRegistration = IsInRegistration(lastRegistration);
            bool isLastRegOutRegistration = IsOutRegistration(lastRegistration);
            // Start markers are removed only when the period contains Out registrations and no In
            // at all, which means the employee left and never came back.
            bool hasAnyInRegistration = registrationsInsideAbsencePeriod.Any(r => IsInRegistration(r));

            foreach (BerStemplingerRad reg in ourArtificialRegistrations)
            {
                if (reg.StemplingsData.RegistrationType == "B4" || reg.StemplingsData.RegistrationType == "B2")
                {
                    // If last registration is an In, remove end absence markers (working overtime after early return)
                    if (isLastRegInRegistration)
                    {
                        registrationsToRemove.Add(reg);
                    }
                }
                else if (reg.StemplingsData.RegistrationType == "B1" || reg.StemplingsData.RegistrationType == "B5")
                {
                    // If last registration is an Out and no In exists, remove start absence markers
                    if (isLastRegOutRegistration && !hasAnyInRegistration)
                    {
                        registrationsToRemove.Add(reg);
                    }
                }
            }
        }

        #endregion

        #region IsInRegistration and IsOutRegistration helpers

        /// <summary>
        /// B1 and B4 count as In and B2 and B5 as Out. Every check that uses these helpers depends
        /// on this mapping.
        /// </summary>
        private bool IsInRegistration(BerStemplingerRad registration)
        {
            return registration.StemplingsData.RegistrationType == "B1" || 
                   registration.StemplingsData.RegistrationType == "B4";
        }

        private bool IsOutRegistration(BerStemplingerRad registration)
        {
            return registration.StemplingsData.RegistrationType == "B2" || 
                   registration.StemplingsData.RegistrationType == "B5";
        }

        #endregion
        #region EndPlannedAbsenceIfAllRegistrationsAreNotOutsideTheAbsenceZone

        /// <summary>
        /// THE METHOD SHOULD ALWAYS BE CALLED BEFORE GetAbsenceCodeBasedOnCurrentRegistrations IS CALLED.
        /// HAS AN INDIRECT INPACT ON GetLastUsedAbsenceCodeBasedOnRegistrations.
        /// </summary>
        private bool EndPlannedAbsenceIfAllRegistrationsAreNotOutsideAbsenceZone(
            ref bool allRegistrationsAreOutsideOfAbsenceZone, ref bool planStemplingerInnlagt)
        {
            // Only registrations with Flagg below 5 on the calculation date are considered; the
            // planned markers (Flagg 5 and 6) do not by themselves trigger the zone check.
            if (_registrationsWithOvertimeAndAbsenceInfo.Any() && _registrationsWithOvertimeAndAbsenceInfo.Any(x => x.StemplingsData.Flagg < 5 && x.StemplingsData.Dato == BerDato))
            {
                // The out parameter is set only when this branch runs; otherwise the caller's
                // value for it is left unchanged.
                allRegistrationsAreOutsideOfAbsenceZone = uof_alleStemplingerUtenforFravsone(out planStemplingerInnlagt);

                if (!allRegistrationsAreOutsideOfAbsenceZone)
                {
                    // Returns true only when some registration falls inside the absence zone; the
                    // ref flag reports the result whether the method returns true or false.
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region AdjustLastUsedAbsenceCodeFromPreviousDay

        /// <summary>
        /// 1) IF THE surrounding methods got the last used absence code from the previous day, lastUsedAbsenceCodeId is zeroed out.
        /// We also need to check if there is a partly sick leave defect with a future absence code set (if real sick leave is registered inside the defect).
        /// 2) IF THE surrounding methods got the last used absence code from the previous day, and we are using a planned absence code, lastUsedAbsenceCodeId is 
        /// zeroed out, to prevent the absence zones to be forced outside of the planned absence and extra registrations created.
        /// yesterdayPlannedAbsenceCodeId - This is used in ArtificialRegistrationCreator and the value is assigned to FraFravKode
        /// </summary>
        private void AdjustLastUsedAbsenceCodeFromPreviousDay(ref int lastUsedAbsenceCodeId, out int yesterdayPlannedAbsenceCodeId)
        {
            yesterdayPlannedAbsenceCodeId = 0;
            // A code of 0 or less means no code was carried over from yesterday, so nothing is
            // adjusted and the out value stays 0.
            if (lastUsedAbsenceCodeId > 0)
            {
                var plannedAbsenceEntryInfoYesterday = GetPlannedAbsenceDetailsOnDate(BerDato.AddDays(-1));

                // If yesterday had no planned absence, its PlannedAbsenceCodeId is left at the
                // default, so a positive carried-over code will not match it.
                if (lastUsedAbsenceCodeId == plannedAbsenceEntryInfoYesterday.PlannedAbsenceCodeId)
                {
                    lastUsedAbsenceCodeId = 0;
                    yesterdayPlannedAbsenceCodeId = plannedAbsenceEntryInfoYesterday.PlannedAbsenceCodeId;
                }

                var kode = 0;
                if (IsLastDayOfPartlySickLeave(BerDato.AddDays(-1), ref kode))
                {
                    //We are here if the last used absence code was part of a sick leave defect.
                    //Check if the defect has a future absence code (indicating that real sick leave has been registered at some point on the same day)
                    var lastAbsenceCodeInfo = _globalData.FravaerskodeListe[lastUsedAbsenceCodeId];

                    if (lastAbsenceCodeInfo.FremtidigFravaerskode == 1)
                    {
                        //Preserve the data about the last absence code, but add future absence code as well.
                        //Basically, this should make CheckAbsencePeriod and DetermineAbsenceLengths think the real sick leave started when the defect is set.
                        _lastUsedAbsenceCode = lastAbsenceCodeInfo;
                        // Returns early so the carried-over code id is not cleared; the defect's
                        // code stays in effect into today.
                        return;
                    }

                    lastUsedAbsenceCodeId = 0;
                    // _lastUsedAbsenceCode is cleared only when no absenteeism code is active, so
                    // an active absenteeism code keeps it.
                    if (_absenteeismAbsenceCode == null)
                    {
                        _lastUsedAbsenceCode = null;
                    }
                }
            }
        }

        #endregion

        #region CreateRegistrationsWithOvertimeAndAbsenceInfo

        private void CreateRegistrationsWithOvertimeAndAbsenceInfo()
        {
            _registrationsWithOvertimeAndAbsenceInfo = new List<BerStemplingerRad>();
            // Codes are keyed by number, so a later entry with the same number replaces an earlier
            // one. A registration whose code is not in the list makes the lookup below throw
            // KeyNotFoundException.
            Dictionary<int, FravaerskodeCargo> absenceDictionary = new Dictionary<int, FravaerskodeCargo>();
            foreach (FravaerskodeCargo absenceCode in _globalData.FravaerskodeListe)
            {
                absenceDictionary[absenceCode.FravaerskodeNr] = absenceCode;
            }

            Dictionary<int, OvertidsKodeCargo> overtimeDictionary = new Dictionary<int, OvertidsKodeCargo>();
            foreach (OvertidsKodeCargo overtimeCode in _globalData.OvertidskodeListe.Values)
            {
                // Negative type codes are changed to 0 in the shared global list, so this change
                // also affects every later use of that list.
                if (overtimeCode.TypeKode < 0)
                {
                    overtimeCode.TypeKode = 0; // Allocated default values
                }
                overtimeDictionary[overtimeCode.OvertidskodeNr] = overtimeCode;
            }

            if (!_dayIsWithoutRegistrations)
            {
                foreach (RegistreringCargo registration in _registrations)
                {
                    // These types are forced to absence code 1, so they never pick up a leftover
                    // absence code from the registration row.
                    if (registration.RegistrationType == "B1" ||
                        registration.RegistrationType == "FE" ||
                        registration.RegistrationType == "FD" ||
                        registration.RegistrationType == "FB" ||
                        registration.RegistrationType == "KS" ||
                        registration.RegistrationType == "B6")
                    {
                        registration.RegistrationAbsenceCode = 1; // If In-registration is written directly to Absence-table, these registrations are
                        // given (flag == 0), thus hit in registrations, use faulty absence-code otherwise.
                        // Did not use this before, created a lot of problems overall.
                    }

                    if (registration.RegistrationType == "B2")
                    {
                        // 0 == absence
                        if (registration.RegistrationAbsenceCode < 0)
                        {
                            registration.RegistrationAbsenceCode = 0;
                        }
                    }

                    // -999 is changed to -1, the overtime code that AddRegistration also uses to
                    // mean "no overtime", so the dictionary lookup below finds an entry.
                    if (registration.RegistrationOvertimeCode == -999)
                    {
                        registration.RegistrationOvertimeCode = -1;
                    }

                    registration.RegistrationTimeCountedAs = registration.RegistrationDateAndTime; // Set preset time
                    BerStemplingerRad bST = new BerStemplingerRad
                    {
                        StemplingsData = registration,
                        FravKodeInfo = absenceDictionary[registration.RegistrationAbsenceCode],
                        OtKodeInfo = overtimeDictionary[registration.RegistrationOvertimeCode]
                    };

                    _registrationsWithOvertimeAndAbsenceInfo.Add(bST);
                }

                // Later logic relies on chronological order, for example taking the first and last
                // registration in uof_alleStemplingerUtenforFravsone.
                _registrationsWithOvertimeAndAbsenceInfo = _registrationsWithOvertimeAndAbsenceInfo.OrderBy(x => x.StemplingsData.RegistrationDateAndTime).ToList();
            }
        }

        #endregion

        #region LagIdsBerStemplingerProd

        private void LagIdsBerStemplingerProd()
        {
            if (!_dayIsWithoutRegistrations)
            {
                // Planned start markers carry Flagg 5 (B1, B5) and planned end markers Flagg 6
                // (B4, B2), matching the flags given by AddRegistration for part-day absences.
                var plannedAbsenceMarkers = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => (x.StemplingsData.RegistrationType == "B1" && x.StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceStart) || 
                    (x.StemplingsData.RegistrationType == "B5" && x.StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceStart) || 
                    (x.StemplingsData.RegistrationType == "B4" && x.StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceEnd) || 
                    (x.StemplingsData.RegistrationType == "B2" && x.StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceEnd));

                // On an all-day planned absence the planned markers are kept, since removing them
                // would leave the day without any absence registrations.
                if (plannedAbsenceMarkers.Any() && !_isAllDayPlannedAbsence) // Hinder lag id on entire day if plannedabsence
                {
                    foreach (BerStemplingerRad bst in plannedAbsenceMarkers)
                    {
                        _registrationsWithOvertimeAndAbsenceInfo.Remove(bst);
                    }
                }

                // Lag id
                foreach (BerStemplingerRad bst in _registrationsWithOvertimeAndAbsenceInfo)
                {
                    // Resets the counted time on every remaining registration, so adjustments made
                    // earlier in the calculation are discarded here.
                    bst.StemplingsData.RegistrationTimeCountedAs = bst.StemplingsData.RegistrationDateAndTime;

                    // B4 is the registration that carries the absence code, so its code details
                    // are looked up again from the global list by its own absence code.
                    if (bst.StemplingsData.RegistrationType == "B4")
                    {
                        FravaerskodeCargo fk = _globalData.FravaerskodeListe[bst.StemplingsData.RegistrationAbsenceCode];
                        bst.FravKodeInfo = fk;
                    }
                }
            }
        }

        #endregion

        #region GetPlannedAbsenceDetailsOnDate

        private PlannedAbsenceEntryInfo GetPlannedAbsenceDetailsOnDate(DateTime date)
        {
            // If several planned absences cover the date, the last one in the collection's
            // enumeration order wins.
            var filteredPlannedAbsences = _positionData.PlanlagtFravaer.Values
                .Where(x => x.FraDato <= date && (x.TilDato >= date || x.TilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()));
            FravaersPlanCargo plannedAbsence = filteredPlannedAbsences.LastOrDefault();
            var plannedAbsenceEntryInfo = new PlannedAbsenceEntryInfo();

            if (plannedAbsence != null)
            {
                plannedAbsenceEntryInfo.PlannedAbsenceCodeId = plannedAbsence.FravaerskodeId;
                plannedAbsenceEntryInfo.PlannedAbsenceStartDateTime = plannedAbsence.FraDato.ReplaceTime(plannedAbsence.FraKl);
                plannedAbsenceEntryInfo.PlannedAbsenceEndDateTime = plannedAbsence.TilDato.ReplaceTime(plannedAbsence.TilKl);
                plannedAbsenceEntryInfo.UniqueId = plannedAbsence.UnikId;
                // The planned absence found here sets this field as a side effect, and
                // LagIdsBerStemplingerProd reads it later. When no plan is found, the field is
                // left unchanged.
                _isAllDayPlannedAbsence = plannedAbsence.IsAllDayAbsence;
            }
            else
            {
                plannedAbsenceEntryInfo.PlannedAbsenceStatus = -1;
                return plannedAbsenceEntryInfo; //Return object with status -1 (PlannedABsence does not occur)
            }

            // The comparison is strict and uses the date passed in. A midnight date equal to the
            // start time counts as "found but not occurring" (status 1).
            if (date > plannedAbsenceEntryInfo.PlannedAbsenceStartDateTime && date < plannedAbsenceEntryInfo.PlannedAbsenceEndDateTime)
            {
                plannedAbsenceEntryInfo.PlannedAbsenceStatus = 0;
                return plannedAbsenceEntryInfo;
            }

            plannedAbsenceEntryInfo.PlannedAbsenceStatus = 1; //PlannedAbsence was found, but is not occuring at the moment

            return plannedAbsenceEntryInfo;
        }

        private List<FravaersPlanCargo> GetAllPlannedAbsencesOnDate(DateTime date)
        {
            var filteredPlannedAbsences = _positionData.PlanlagtFravaer.Values
                .Where(x => x.FraDato <= date && (x.TilDato >= date || x.TilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))
                .ToList();
            return filteredPlannedAbsences;
        }


        #endregion

        #region CreateArtificialRegistrationsForPartDayAbsences

        private void CreateArtificialRegistrationsForPartDayAbsences(List<FravaersPlanCargo> plannedAbsences, PlannedAbsenceCalculationInfo plannedAbsenceCalculationInfo)
        {
            // Only days with more than one absence are handled here; with zero or one absence the
            // method does nothing and does not set RegistrationsAddedForPlannedAbsence.
            if (plannedAbsences.Count > 1)
            {
                //Multiple absences found on the same day. Cannot calculate based on individual absence-periods. Process all absences.
                Log.Debug(
                    $"PositionId: {PositionId} on date: {BerDato}. Multiple planned absences found. Number of absences: {plannedAbsences.Count}");

                // Time offset that separates the registrations when one absence ends at the exact time the next one starts
                int timeOffsetSeconds = 0;

                for (var i = 0; i < plannedAbsences.Count; i++)
                {
                    var plannedAbsence = plannedAbsences[i];
                    DateTime plannedAbsenceStartDateTime =
                        plannedAbsence.FraDato.ReplaceTime(plannedAbsence.FraKl);
                    DateTime plannedAbsenceEndDateTime = plannedAbsence.TilDato.ReplaceTime(plannedAbsence.TilKl);
                    var plannedAbsenceCodeId = plannedAbsence.FravaerskodeId;
                    FravaerskodeCargo fra = _globalData.FravaerskodeListe[plannedAbsenceCodeId];

                    Log.Debug(
                        $"PositionId: {PositionId} on date: {BerDato}. Creating artificial registrations for absence {i + 1}/{plannedAbsences.Count}: {plannedAbsenceStartDateTime:HH:mm}-{plannedAbsenceEndDateTime:HH:mm}, code {plannedAbsenceCodeId}");

                    // Generate an 'IN'-registration. FraFravKodeId = 1, thus, a dummy.
                    AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B1", plannedAbsenceStartDateTime.AddSeconds(timeOffsetSeconds), plannedAbsence.FraDato, fra, 0, true);

                    // Generate an 'OUT'-registration
                    AddRegistration(plannedAbsenceCodeId, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B5", plannedAbsenceStartDateTime.AddSeconds(timeOffsetSeconds + 1), plannedAbsence.FraDato, fra, 0, true);

                    // Only apply the offset if the second absence STARTS at the exact same time the first one ENDS
                    // If they start at different times, there's enough separation already and applying the offset would cause wrong AbsenceEnd times
                    if (i < plannedAbsences.Count - 1 && plannedAbsence.TilKl == plannedAbsences[i+1].FraKl)
                    {
                        timeOffsetSeconds = 1;
                    }

                    // Generate an 'IN'-registration
                    AddRegistration(plannedAbsenceCodeId, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B4", plannedAbsenceEndDateTime.AddSeconds(timeOffsetSeconds), plannedAbsence.FraDato, fra, 0, true);

                    // Generate an 'OUT'-registration. FraFravKodeId = 0, thus, a dummy.
                    AddRegistration(0, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B2", plannedAbsenceEndDateTime.AddSeconds(timeOffsetSeconds + 1), plannedAbsence.FraDato, fra, 0, true);

                    PlannedAbsenceCalculationInfo tempPlannedAbsence = new PlannedAbsenceCalculationInfo
                    {
                        PlannedAbsenceCodeId = plannedAbsenceCodeId,
                        PlannedAbsenceStartDateTime = plannedAbsenceStartDateTime,
                        PlannedAbsenceEndDateTime = plannedAbsenceEndDateTime,
                        IsAllDayAbsence = plannedAbsence.IsAllDayAbsence,
                    };

                    // This runs after the four markers for this absence have been added, so the
                    // adjustment sees them in the list.
                    AdjustPartDayAbsenceRegistrationsForSpecificAbsence(tempPlannedAbsence, timeOffsetSeconds);

                }

                plannedAbsenceCalculationInfo.RegistrationsAddedForPlannedAbsence = true;
            }
        }

        #endregion

        #region IsAllDayPlannedAbsenceOnDate

        private bool IsAllDayPlannedAbsenceOnDate(DateTime date)
        {
            // Only the first matching plan is checked here, while GetPlannedAbsenceDetailsOnDate
            // uses the last one. On days with several plans the two methods can disagree.
            var filteredPlannedAbsences = _positionData.PlanlagtFravaer.Values
                .FirstOrDefault(x => x.FraDato <= date && (x.TilDato >= date ||
                                                           x.TilDato ==
                                                           PublicConstants.DATETIME_MINVALUE_FOR_WINTID()));

            if (filteredPlannedAbsences != null && filteredPlannedAbsences.IsAllDayAbsence)
                return true;

            return false;
        }

        #endregion

        #region IsLastDayOfPartlySickLeave

        private bool IsLastDayOfPartlySickLeave(DateTime dato, ref int sykeKode)
        {
            // Only a deviation of type "F" that ends exactly on the given date counts; sykeKode is
            // changed only when one is found.
            var ansattAvvik = _positionData.AnsattAvvikListe.FirstOrDefault(x => x.TilDato == dato && x.AvvikType == "F");

            if (ansattAvvik != null)
            {
                sykeKode = ansattAvvik.AvvikNr;
                return true;
            }

            return false;
        }

        #endregion

        #region AddRegistration

        private BerStemplingerRad AddRegistration(int stempKode, int flagg, string stemplingtype,
            DateTime tid, DateTime dato, FravaerskodeCargo frav, int index, bool add)
        {
            BerStemplingerRad bst = new BerStemplingerRad();
            bst.StemplingsData.PositionId = _positionData.Position.PositionId;
            bst.StemplingsData.Flagg = flagg;
            bst.StemplingsData.StempKode = stempKode;
            bst.StemplingsData.RegistrationType = stemplingtype;
            bst.StemplingsData.Time = tid;
            bst.StemplingsData.RegistrationDateAndTime = tid;
            bst.StemplingsData.Dato = BerDato;
            bst.StemplingsData.RegistrationDate = dato.Date;
            bst.StemplingsData.RegistrationTimeCountedAs = tid;
            // Indexing throws if the overtime list has no entry with key -1.
            bst.OtKodeInfo = _globalData.OvertidskodeListe[-1]; // Force as 'no overtime' OT-code
            bst.StemplingsData.Terminal = "XX";

            if (stemplingtype == "B4" || stemplingtype == "B5")
            {
                bst.FravKodeInfo = frav;
                bst.StemplingsData.RegistrationAbsenceCode = stempKode;
            }

            if (stemplingtype == "B1")
            {
                bst.StemplingsData.RegistrationAbsenceCode = 1; // causes issue with c# object, thus use a method for deep copying
                // A copy is taken so that changes to this artificial registration's code info do
                // not alter the shared entry for code 1.
                bst.FravKodeInfo = _globalData.FravaerskodeListe[1].DeepCopy();
            }

            // When add is true the list is appended to and is no longer in time order until the
            // caller sorts it; index is used only when add is false.
            if (add)
            {
                _registrationsWithOvertimeAndAbsenceInfo.Add(bst);
            }
            else
            {
                _registrationsWithOvertimeAndAbsenceInfo.Insert(index, bst);
            }

            return bst;
        }

        #endregion

        #region uof_alleStemplingerUtenforFravsone

        private bool uof_alleStemplingerUtenforFravsone(out bool planStemplingerInnlagt)
        {
            bool allesUtenfor = true;
            planStemplingerInnlagt = false;

            // Check absenceZone
            DateTime fravStart;
            DateTime fravEnd;
            GetAbsenceZone(false, out fravStart, out fravEnd);

            if (_registrationsWithOvertimeAndAbsenceInfo.Any())
            {
                bool foersteInstemplingenErGjort = false;
                DateTime foersteStemplingTid = DateTime.MinValue;
                DateTime sistestemplingTid = DateTime.MinValue;

                foreach (var stemplinger in _registrationsWithOvertimeAndAbsenceInfo)
                {
                    // Planned markers are skipped so that only real registrations decide whether
                    // the day overlaps the absence zone.
                    if (stemplinger.StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceStart || stemplinger.StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceEnd)
                    {
                        planStemplingerInnlagt = true;
                        continue;
                    }

                    if (!foersteInstemplingenErGjort)
                    {
                        foersteStemplingTid = stemplinger.StemplingsData.RegistrationDateAndTime;
                        foersteInstemplingenErGjort = true;
                    }

                    sistestemplingTid = stemplinger.StemplingsData.RegistrationDateAndTime;
                }
                
                // If every registration is a planned marker, both times stay at DateTime.MinValue.
                // Both checks then fail, and the method returns true, meaning the day is treated
                // as outside the zone.
                if (foersteStemplingTid >= fravStart && foersteStemplingTid < fravEnd)
                {
                    return false; // At least one registration within the scope
                }

                // This catches a work period that starts before the zone and runs into it, even
                // when no registration lies inside the zone.
                if (foersteStemplingTid < fravStart && sistestemplingTid > fravStart)
                {
                    return false; // At least one registration within the scope
                }

                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. All registration on the date is outside work hours.");

                return true; // Block registrations if all registrations are outside scope
            }

            return allesUtenfor;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Checks if last registration on the previous day was an OUT,
        /// which is indicated with the last absencecode being 2 instead of 0.
        /// </summary>
        /// <returns></returns>
        private int GetAbsenceCodeIfYesterdayEndedWithOutOnAbsence()
        {
            if (_positionData.Registreringer.ContainsKey(BerDato.AddDays(-1)))
            {
                // This throws if the entry for yesterday exists but its list of registrations is
                // empty.
                return _positionData.Registreringer[BerDato.AddDays(-1)].Last().RegistrationAbsenceCode;
            }

            return 0;
        }

        /// <summary>
        /// Checks if the day has any part-day planned absences (not all-day absences)
        /// that occur after the given time. This is used to prevent CalculateEndDate from using PlannedAbsenceEnd
        /// as the granted time when the last registration is followed by another part-day planned absence.
        /// </summary>
        private bool HasPartDayPlannedAbsenceLaterInDay(DateTime afterTime)
        {
            // Check all planned absences on the current date (BerDato)
            var allPlannedAbsencesOnDate = GetAllPlannedAbsencesOnDate(BerDato);

            if (!allPlannedAbsencesOnDate.Any())
            {
                return false;
            }

            // Check if there's any part-day planned absence starting after the given time
            foreach (var plannedAbsence in allPlannedAbsencesOnDate)
            {
                if (!plannedAbsence.IsAllDayAbsence)
                {
                    var plannedAbsenceStart = plannedAbsence.FraDato.ReplaceTime(plannedAbsence.FraKl);

                    // If planned absence is on the same day and starts after our concern time
                    if (plannedAbsenceStart.Date == BerDato.Date && plannedAbsenceStart > afterTime)
                    {
                        Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Found part-day planned absence starting at {plannedAbsenceStart:HH:mm}, after last registration at {afterTime:HH:mm}");
                        return true; // Block next day calculation - there's a part-day planned absence later in the day
                    }
                }
            }

            return false; // No part-day planned absence found later in the day - next day calculation is fine
        }

        #endregion
    }
}
