/*
 * Holds the helpers used while adjusting registrations: next-day schedule lookups, automatic in,
 * and filters that delete rows from the shared _registrationsWithOvertimeAndAbsenceInfo list. The
 * filters compare each row's Dato, RegistrationDate, RegistrationDateAndTime and
 * AntallMinutterEtter00 against BerDato and the extension minutes. The Remove methods only delete
 * rows and do not add or reorder any. ue_kunde_regneregel stands apart: it turns each category's
 * rule text into an expression, evaluates it with DataTable.Compute and stores nonzero minutes as
 * a daily result.
 */
namespace Calculator
{
    using Calmeria.Cargo;
    using Calmeria.Cargo.Grunndata;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using System;
    using System.Data;
    using System.Linq;
    using Calmeria.Cargo.Beregning;

    partial class Calculator
    {
        /// <summary>
        /// Succeeds only when tomorrow has a scheme number other than int.MinValue and that scheme
        /// gives an absence-zone start for tomorrow. Otherwise it returns false with
        /// DateTime.MinValue. Callers use that start as the beginning of tomorrow's work.
        /// </summary>
        private bool GetNextDayWorkhoursStart(out DateTime workHoursStartNextDay)
        {
            SkjemaNrCargo tillDato = GetSchemas(BerDato.AddDays(1), DateTime.MinValue);

            if (tillDato.MSkjemaNr != int.MinValue)  //Get schedule id
            {
                DateTime tmpNextDay;
                if (GetAbsenceZoneStartForSchema(tillDato.MSkjemaNr, BerDato.AddDays(1), out tmpNextDay))
                {
                    workHoursStartNextDay = tmpNextDay;
                    return true;
                }
            }

            workHoursStartNextDay = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// This function removed all registration that stamps use when they should end night, but that is not night work and also are inside day extension time.
        /// </summary>
        /// <param name="firstRegistrationNextDay"></param>
        /// <param name="dognUtvidet"></param>
        /// <param name="dognUtvidelseMin"></param>
        private void RemoveRegistrationsThatPairWithNextDay(RegistreringCargo firstRegistrationNextDay, DateTime dognUtvidet, int dognUtvidelseMin)           //tar bort T-slut B5, T-slut 20:55 H3, T-slut ES osv.
        {
            var registrationsInDayExtension = _registrationsWithOvertimeAndAbsenceInfo
                .FindAll(x => (x.StemplingsData.RegistrationDate == dognUtvidet) && (x.AntallMinutterEtter00 <= dognUtvidelseMin))
                .OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .ToList();

            // Rows are removed only when the first row cut by the window exists and is neither B1
            // nor B4. Removal runs from the latest extension row backwards and stops at the first
            // B2 or B5, which is kept. For example, rows B1 01:00, B2 02:00 and B3 03:00 lose only
            // the B3.
            if (registrationsInDayExtension.Any() && (!ReferenceEquals(null, firstRegistrationNextDay)) && (firstRegistrationNextDay.RegistrationType != "B1") && (firstRegistrationNextDay.RegistrationType != "B4"))
            {
                for (int regCount = registrationsInDayExtension.Count - 1; regCount >= 0; regCount--)
                {
                    if ((registrationsInDayExtension[regCount].StemplingsData.RegistrationType == "B2") || (registrationsInDayExtension[regCount].StemplingsData.RegistrationType == "B5"))
                    {
                        break;
                    }

                    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Registration removed because it pairs with next day registration. Reg type: {registrationsInDayExtension[regCount].StemplingsData.RegistrationType} Reg time: {registrationsInDayExtension[regCount].StemplingsData.RegistrationDateAndTime}");
                    _registrationsWithOvertimeAndAbsenceInfo.Remove(registrationsInDayExtension[regCount]);
                }
            }
        }

        /// <summary>
        /// Adds an automatic B1 on BerDato at FraTid of the last rounding entry with TypeTid 'I'.
        /// Nothing is added on an all-day planned absence, when partly sick, or without such an
        /// entry. Nothing is added either when registrations exist and
        /// _automaticInAlsoWhenRegistrations is off, when there are two or more, or when the single
        /// one is B1 or B4.
        /// </summary>
        private void uof_automatiskInn(System.Collections.Generic.List<BerStemplingerRad> registrations)
        {
            bool hp = IsAllDayPlannedAbsenceOnDate(BerDato);
            if (hp)
                return;

            if (_partlySick)
                return;

            CalculationRoundingCargo klSjalv = _calculationRoundingList.LastOrDefault(x => x.TypeTid == 'I');

            if (klSjalv == null)
                return;

            DateTime datKl = BerDato.ReplaceTime(klSjalv.FraTid);
            int registrationsCount;

            registrationsCount = registrations.Count;

            if (registrationsCount > 0 && !_automaticInAlsoWhenRegistrations)
                return;

            if (registrationsCount > 1)
                return;

            if (registrationsCount == 1)
            {
                if ((registrations[0].StemplingsData.RegistrationType == "B1") || (registrations[0].StemplingsData.RegistrationType == "B4"))
                    return;

                // A single B6 is given StempKode 1 and then passes the check below. A single B5
                // also passes, as does any row when the shared list's first row is B2.
                if (registrations[0].StemplingsData.RegistrationType == "B6")
                    registrations[0].StemplingsData.StempKode = 1;

                if ((registrations[0].StemplingsData.RegistrationType != "B6") &&
                    (registrations[0].StemplingsData.RegistrationType != "B5") &&
                    (_registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.RegistrationType != "B2"))
                    return;
            }
            BerStemplingerRad addedRegistration = AddRegistration(1, 10, "B1", datKl, BerDato, _lastUsedAbsenceCode, 0, true);
            _results.Stemplinger.Add(addedRegistration.StemplingsData);
            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Automatic Inn added. Time: {datKl}");
        }

        /// <summary>
        /// Removes rows in two passes. The first takes rows registered on nextDay with Dato after
        /// BerDato and more than dayExtension minutes after midnight. The second takes rows on
        /// nextDay with Dato on or after BerDato beyond 1440 plus dayExtension minutes. Both passes
        /// also take every row registered after nextDay. firstRemovedRegistration is the first row
        /// of the first non-empty pass, in list order. For example, with dayExtension 240, a row at
        /// 300 minutes with Dato after BerDato goes in the first pass.
        /// </summary>
        private void RemoveNextDaysRegistrationOutsideDayExtension(DateTime nextDay, int dayExtension, out RegistreringCargo firstRemovedRegistration)
        {
            firstRemovedRegistration = null;

            var regsNextDateBeyondMidn = _registrationsWithOvertimeAndAbsenceInfo.
                FindAll(x => ((x.StemplingsData.RegistrationDate == nextDay) && (x.StemplingsData.Dato > BerDato)
                && (x.AntallMinutterEtter00 > dayExtension)) || (x.StemplingsData.RegistrationDate > nextDay));

            if (regsNextDateBeyondMidn.Any())
            {
                firstRemovedRegistration = regsNextDateBeyondMidn[0].StemplingsData;
            }

            foreach (BerStemplingerRad regToRemove in regsNextDateBeyondMidn)
            {
                _registrationsWithOvertimeAndAbsenceInfo.Remove(regToRemove);
            }

            regsNextDateBeyondMidn = _registrationsWithOvertimeAndAbsenceInfo.
                FindAll(x => ((x.StemplingsData.RegistrationDate == nextDay) && (x.StemplingsData.Dato >= BerDato) && (x.AntallMinutterEtter00 > (1440 + dayExtension))) || (x.StemplingsData.RegistrationDate > nextDay));

            if (regsNextDateBeyondMidn.Any() && firstRemovedRegistration == null)
            {
                firstRemovedRegistration = regsNextDateBeyondMidn[0].StemplingsData;
            }

            foreach (BerStemplingerRad regToRemove in regsNextDateBeyondMidn)
            {
                _registrationsWithOvertimeAndAbsenceInfo.Remove(regToRemove);
            }
        }

        /// <summary>
        /// Removes rows earlier than BerDato minus the extension and records the first of them. It
        /// then removes every row strictly between that limit and BerDato midnight, but only when
        /// the first of those is not an in-type registration. For example, 360 minutes puts the
        /// limit at 18:00 of the previous day. A row exactly at the limit stays, because both
        /// comparisons are strict.
        /// </summary>
        private void RemovePreviousDaysRegistrationThatDoesNotBelongToThisNegativeDayScheme(int dayExtensionInMinutes, out RegistreringCargo firstRemovedRegistration)
        {
            firstRemovedRegistration = null;

            var registrationsBeyondNegativeExtension = _registrationsWithOvertimeAndAbsenceInfo.
                FindAll(x => x.StemplingsData.RegistrationDateAndTime < BerDato.AddMinutes(dayExtensionInMinutes * (-1)));

            if (registrationsBeyondNegativeExtension.Any())
            {
                firstRemovedRegistration = registrationsBeyondNegativeExtension[0].StemplingsData;
            }

            foreach (BerStemplingerRad regToRemove in registrationsBeyondNegativeExtension)
            {
                _registrationsWithOvertimeAndAbsenceInfo.Remove(regToRemove);
            }

            var registrationsBelongingToOtherDay = _registrationsWithOvertimeAndAbsenceInfo.
                FindAll(x => (x.StemplingsData.RegistrationDateAndTime > BerDato.AddMinutes(dayExtensionInMinutes * -1))
                && (x.StemplingsData.RegistrationDateAndTime < BerDato));

            if (registrationsBelongingToOtherDay.Any() && !registrationsBelongingToOtherDay[0].StemplingsData.IsInTypeOfRegistration)
            {
                foreach (BerStemplingerRad regToRemove in registrationsBelongingToOtherDay)
                {
                    _registrationsWithOvertimeAndAbsenceInfo.Remove(regToRemove);
                }
            }
        }

        /// <summary>
        /// Removes every row registered on or after the day after BerDato, whatever its Dato.
        /// </summary>
        private void RemoveAllNextDaysRegistrations()
        {
            var regsNextDateBeyondMidn = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.RegistrationDate >= BerDato.AddDays(1));
            foreach (BerStemplingerRad regToRemove in regsNextDateBeyondMidn)
            {
                _registrationsWithOvertimeAndAbsenceInfo.Remove(regToRemove);
            }
        }

        /// <summary>
        /// Removes rows whose Dato is the day before BerDato, whatever their RegistrationDate.
        /// </summary>
        private void RemoveRegistrationsThatBelongToYesterday()
        {
            var regThatBelongToYesterday = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.Dato == BerDato.AddDays(-1));
            foreach (BerStemplingerRad regToRemove in regThatBelongToYesterday)
            {
                _registrationsWithOvertimeAndAbsenceInfo.Remove(regToRemove);
            }
        }

        /// <summary>
        /// Looks up tomorrow's scheme in the global scheme list. When it is found with
        /// DognUtvidelseMinus equal to 1, returns true with its extension in minutes, so 02:00
        /// gives 120. An unknown scheme leaves rad null and returns false with 0.
        /// </summary>
        private bool uof_NesteDagErNegativ(out int nextDayStrechesBackMinutes)
        {
            nextDayStrechesBackMinutes = 0;

            SkjemaNrCargo skjemaSokPara = GetSchemas(BerDato.AddDays(1), DateTime.MinValue);  //kolla om Nästa dag har neg förlängning.
            int nextDayScheme = skjemaSokPara.MSkjemaNr;

            _globalData.BeregningsskjemaListe.TryGetValue(nextDayScheme, out CalculationFormWithRelationsCargo rad);
            if (rad != null)
                if (rad.CalculationForm.DognUtvidelseMinus == 1)
                {
                    /*negativ förlängning. Nasta dag. Prov om registr slutar för tidigt.*/
                    nextDayStrechesBackMinutes = (int)rad.CalculationForm.DognUtvidelse.TimeOfDay.TotalMinutes;
                    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Next day has negative day extension. nextDayStrechesBackMinutes: {nextDayStrechesBackMinutes}");
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Candidates are rows registered tomorrow but still dated BerDato, with a nonzero
        /// StempKode, later than tomorrow's midnight minus nextDayStrechesBackMinutes. The last
        /// candidate outside the absence zone marks the cut: it and every candidate not later than
        /// it are removed. If every candidate is inside the zone, nothing is removed.
        /// </summary>
        private void RemoveRegistrationsThatBelongToNextDay(int nextDayStrechesBackMinutes)
        {
            var registrationsBeyondMidnight = _registrationsWithOvertimeAndAbsenceInfo.FindAll(
                x => (x.StemplingsData.RegistrationDate == BerDato.AddDays(1)) 
                && (x.StemplingsData.Dato == BerDato) 
                && (x.StemplingsData.StempKode != 0) 
                && (x.StemplingsData.RegistrationDateAndTime > BerDato.AddDays(1).AddMinutes(-nextDayStrechesBackMinutes)));

            if (registrationsBeyondMidnight.Count() == 0)
            {
                return;
            }

            int lastRowIndex = registrationsBeyondMidnight.Count();

            if ((registrationsBeyondMidnight[lastRowIndex - 1].StemplingsData.StempKode == 0) && (registrationsBeyondMidnight[lastRowIndex - 1].StemplingsData.RegistrationDate == BerDato))
            {
                return;
            }

            BerStemplingerRad firstIn = registrationsBeyondMidnight.LastOrDefault(x => x.StemplingsData.StempKode != 0 && !(uof_erIFravaerSonen(x.StemplingsData.RegistrationDateAndTime)));

            if (firstIn != null)
            {
                foreach (BerStemplingerRad regRemove in registrationsBeyondMidnight.FindAll(x => x.StemplingsData.RegistrationDateAndTime <= firstIn.StemplingsData.RegistrationDateAndTime))
                {
                    _registrationsWithOvertimeAndAbsenceInfo.Remove(regRemove);
                    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Registration removed due to neg ext next day. Reg type: {regRemove.StemplingsData.RegistrationType} Reg time: {regRemove.StemplingsData.RegistrationDateAndTime}");
                }
            }
        }

        /// <summary>
        /// Handles each category whose rule is not the empty string. A rule that fails
        /// IsCalculationRuleValid is logged and skipped. A rule whose translation comes back empty
        /// is also skipped. Any exception while translating or evaluating is wrapped with the
        /// category and rule and rethrown, so the remaining categories are not processed.
        /// </summary>
        private void ue_kunde_regneregel()
        {
            foreach (var kategoriPair in _globalData.KategoriListe.Where(x => x.Value.KategoriBerRegel != (string.Empty)))
            {
                string calculationRule = kategoriPair.Value.KategoriBerRegel.Trim();

                if (IsCalculationRuleValid(calculationRule) == false)
                {
                    Log.Error($"Calculation rule not correctly written for category {kategoriPair.Key.ToString()} Rule: {calculationRule}");
                    continue;
                }

                try
                {
                    var ruleString = TransformRuleStringToLinq(calculationRule);
                    if (ruleString != string.Empty)
                    {
                        MakeRuleResult(ruleString, kategoriPair.Key);
                    }
                }
                catch (Exception ex)
                {
                    throw new WinTidApplicationException($"Error processing calculation rule for Category {kategoriPair.Key}: {kategoriPair.Value.KategoriBerRegel}.", ex);
                }
            }
        }

        private void MakeRuleResult(string resultString, int categoryNo)
        {
            // DataTable.Compute evaluates the string as a data column expression with no filter,
            // and Convert.ToInt32 rounds a fractional result. The minutes are stored together with
            // hours, so 90 minutes gives 1.5.
            int calculatedMinutes = System.Convert.ToInt32(new DataTable().Compute(resultString, null));

            if (calculatedMinutes != 0)          //Do not save results of 0 length for categories calculated by rule.
            { 
                CreateDailyResultEntry(0, categoryNo, (calculatedMinutes / 60.0), calculatedMinutes, false, 0, 0, false, false, int.MinValue, _results);
            }
        }

        /// <summary>
        /// A rule is accepted when it contains at least one of '[', '{' or 'DayNumber'. Nothing
        /// else about its syntax is checked, so other errors surface only during evaluation in
        /// ue_kunde_regneregel.
        /// </summary>
        private bool IsCalculationRuleValid(string rule)
        {
            if (!rule.Contains("[") && !rule.Contains("{") && !rule.Contains("DayNumber"))   //Validata rule, check tags
            {
                return false;
            }
            return true;
        }
    }
}
