/*
 * Part of the Calculator class that classifies a position's day for an Agp tracker, resolves which
 * mustering and production scheme numbers apply on a date, loads integer and string system
 * settings into fields, and runs an on-demand current-status calculation. CalculateCurrentStatus
 * adds a trailing out registration when the position is present, picks the date via
 * FindDateToCalculate (which calls GetSchemas on neighbouring days), runs CalculateDay and reads
 * category 95 and the first in registration back. AttendanceOvertime walks attendance
 * registrations and writes results through helper methods. All of it reads shared _positionData
 * and _globalData, and flags set by SetParamsFromWtSystem steer AttendanceOvertime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// Makes exactly one Agp call for the date, in priority order: rows of categories
        /// 1022–1024, then 1021, then 1030 (all only on job 0), then a positive scheme working-time
        /// length, then a deviation covering the date, else a non-working day. Example: one 1022
        /// row with 0 hours plus a 1030 row with 7 hours still yields SickDay(0, 0), because the
        /// first branch tests the row count, not the sums.
        /// </summary>
        public void CalculateCategory_70_71 (DateTime date, Agp agp)
        {
            // Both lookups must succeed before the indexers below are used; otherwise the fallback
            // at the end treats the day as a working day.
            if (_globalData.BeregningsskjemaListe.ContainsKey(_musteringSchemeNumber) &&
                _positionData.DagligResultatListe.ContainsKey(date))
            {
                var sickday = _positionData.DagligResultatListe[date].Where(x => (x.KategoriNr == 1022 ||
                                                                                  x.KategoriNr == 1023 ||
                                                                                  x.KategoriNr == 1024)
                                                                                 && x.JobbNr == 0)
                    .ToArray();

                // Hours and minutes are summed separately and passed on as a pair; they are not
                // combined into one total here.
                var noOfSickHours = sickday.Sum(x => x.DagligResultatResultat);
                var noOfSickMinutes = sickday.Sum(x => x.DagligResultatResultatMin);

                var selfdeclaredsickday = _positionData.DagligResultatListe[date].Where(x => x.KategoriNr == 1021
                                                                                             && x.JobbNr == 0).ToArray();

                var noOfSelfDeclaredSickHours = selfdeclaredsickday.Sum(x => x.DagligResultatResultat);
                var noOfSelfDeclaredSickMinutes = selfdeclaredsickday.Sum(x => x.DagligResultatResultatMin);



                // This branch fires on the presence of any matching row, even when every sum is
                // zero, whereas the 1021 and 1030 branches need a positive sum.
                if (sickday.Length > 0)
                {
                    agp.SickDay(noOfSickHours, noOfSickMinutes);
                }
                else if (noOfSelfDeclaredSickHours > 0 || noOfSelfDeclaredSickMinutes > 0)
                {
                    agp.SelfReportedSickDay(noOfSelfDeclaredSickHours, noOfSelfDeclaredSickMinutes);
                }
                else
                {
                    var vacationday = _positionData.DagligResultatListe[date].Where(x => x.KategoriNr == 1030
                                                                                         && x.JobbNr == 0)
                        .ToArray();

                    var noOfVacationHours = vacationday.Sum(x => x.DagligResultatResultat);
                    var noOfVacationMinutes = vacationday.Sum(x => x.DagligResultatResultatMin);

                    if (noOfVacationHours > 0 || noOfVacationMinutes > 0)
                    {
                        agp.VacationDay();
                    }
                    else if (_globalData.BeregningsskjemaListe[_musteringSchemeNumber].WorkingTimeLength.TimeOfDay.TotalMinutes > 0)
                    {
                        // Reached only when no result rows apply; a scheme working length whose
                        // time of day is above 00:00 counts as a working day, and this is tested
                        // before deviations, so a covering sick deviation on such a day is not
                        // reported.
                        agp.WorkingDay();
                    }
                    else if (IsSickLeave(date))
                    {
                        // Deviation 21 lies inside the 21–24 range tested by IsSickLeave, so it is
                        // split off here as the self-reported case; 22–24 fall through to SickDay.
                        if (IsSelfDeclaredSickLeave(date))
                        {
                            agp.SelfReportedSickDay();
                        }
                        else
                        {
                            agp.SickDay();
                        }
                    }
                    else
                    {
                        agp.NonWorkingDay();
                    }
                }
            }
            else
            {
                // Covers both a scheme number absent from BeregningsskjemaListe and a date with no
                // daily results.
                Log.Warn(string.Format(
                    "Position {0} is missing schema or has no results on {1}. Treating like a working day",
                    PositionId, date));
                agp.WorkingDay();
            }
        }

        /// <summary>
        /// True when any deviation numbered 21 through 24 spans the date, with both bounds
        /// inclusive; the comparison uses the full DateTime values, including their time parts.
        /// </summary>
        private bool IsSickLeave(DateTime date)
        {
            return _positionData.AnsattAvvikListe.Exists(x => x.FraDato <= date
                                                              && x.TilDato >= date
                                                              && x.AvvikNr >= 21
                                                              && x.AvvikNr <= 24);
        }

        /// <summary>
        /// Same inclusive date test as IsSickLeave, narrowed to deviation 21.
        /// </summary>
        private bool IsSelfDeclaredSickLeave(DateTime date)
        {
            return _positionData.AnsattAvvikListe.Exists(x => x.FraDato <= date
                                                              && x.TilDato >= date
                                                              && x.AvvikNr == 21);
        }

        /// <summary>
        /// Writes the scheme's working length as a category-67 result on job 0, in minutes
        /// (truncated to int) and in fractional hours: a length of 07:30 gives 450 and 7.5. The
        /// scheme number goes to the indexer without a presence check, so the caller must pass one
        /// that exists in BeregningsskjemaListe.
        /// </summary>
        private void LeggTilSkjematidKat67(int mskjemaNr, CalculationResults results)
        {
            var workTimeInMinutes = (int)_globalData.BeregningsskjemaListe[mskjemaNr].CalculationForm.SkjemaArbLengde.TimeOfDay.TotalMinutes;
            var workTimeInHours = _globalData.BeregningsskjemaListe[mskjemaNr].CalculationForm.SkjemaArbLengde.TimeOfDay.TotalHours;
            CreateDailyResultEntry(0, CalculatorConstants.Category67_SchemeTime, workTimeInHours, workTimeInMinutes, false, 0.0, 0, false, false, int.MinValue, results);
        }

        /// <summary>
        /// Ensures results carry an AnsattDatoCargo for the date: the stored one when the lookup
        /// finds it, otherwise a new one built from the position and the current mustering and
        /// production scheme numbers. The new object is added only to results, not to
        /// _positionData.AnsattDatoListe, so a later call for the same date builds another.
        /// </summary>
        private void AddAnsattDatoCargoIfMissing(DateTime date, CalculationResults results)
        {
            AnsattDatoCargo ansattDatoCargo;
            // The lookup key is date as passed, whereas a newly built entry stores date.Date as
            // its Dato.
            if (!_positionData.AnsattDatoListe.TryGetValue(date, out ansattDatoCargo))
            {
                Log.Debug(string.Format("Ansatt_dato missing for PositionId: {0} on date: {1}",
                    PositionId, BerDato));
                ansattDatoCargo = new AnsattDatoCargo
                {
                    AnsattNr = PositionId,
                    Dato = date.Date,
                    MSkjema = _musteringSchemeNumber,
                    PSkjema = _productionSchemeNumber
                };
                results.AnsattDatoListe.Add(ansattDatoCargo);
            }
            else
            {
                Log.Debug(string.Format("Ansatt_dato found for PositionId: {0} on date: {1}.",
                    PositionId, BerDato));
                results.AnsattDatoListe.Add(ansattDatoCargo);
            }
        }

        /// <summary>
        /// Resolves the mustering and production scheme numbers for a date in layers: the
        /// AnsattDato entry first, then the work-calendar entry in effect at firstInRegistration's
        /// time of day replaces it, while the per-day deviation calendar wins over both for each
        /// number it sets. int.MinValue in the result means no layer supplied that number.
        /// </summary>
        private SkjemaNrCargo GetSchemas(DateTime when, DateTime firstInRegistration)
        {
            SkjemaNrCargo schemaNr = new SkjemaNrCargo
            {
                MSkjemaNr = int.MinValue,
                PSkjemaNr = int.MinValue
            };

            AnsattDatoCargo ansattDato;
            if (_positionData.AnsattDatoListe.TryGetValue(when.Date, out ansattDato))
            {
                schemaNr.MSkjemaNr = ansattDato.MSkjema;
                schemaNr.PSkjemaNr = ansattDato.PSkjema;
            }

            bool foundMSchemaOnDavByLog = false;
            bool foundPSchemaOnDavByLog = false;
            //Logging på dagen har forrang før dagssjema og ansatt dato.
            AnsattAvvikKalenderCargo ansattAvvikKalender;
            // int.MinValue in the deviation calendar means that scheme type is not set for the
            // day, so the earlier value is kept and the matching flag stays false.
            if (_positionData.AnsattAvvikKalenderListe.TryGetValue(when.Date, out ansattAvvikKalender))
            {
                if (ansattAvvikKalender.MSkjemaNr != int.MinValue)
                {
                    schemaNr.MSkjemaNr = ansattAvvikKalender.MSkjemaNr;
                    foundMSchemaOnDavByLog = true;
                }

                if (ansattAvvikKalender.PSkjemaNr != int.MinValue)
                {
                    schemaNr.PSkjemaNr = ansattAvvikKalender.PSkjemaNr;
                    foundPSchemaOnDavByLog = true;
                }
            }
            // Hvis sjema funnet i dag=> return
            if (foundMSchemaOnDavByLog && foundPSchemaOnDavByLog)
            {
                // Both numbers came from the deviation calendar, so the work calendar is not
                // consulted.
                return schemaNr;
            }

            AnsattKalenderCargo calendarAtDateTime = _positionData.GetCalenderAtDateTime(when);

            if (calendarAtDateTime != null)
            {
                KalenderDataCargo kalenderData = null;
                if (_globalData.KalenderData.ContainsKey(calendarAtDateTime.KalenderNr) &&
                        _globalData.KalenderData[calendarAtDateTime.KalenderNr].ContainsKey(when.Date))
                {
                    // Takes the latest calendar entry whose time of day is at or before the first
                    // in registration's time of day. Example: entries at 00:00 and 14:00 with a
                    // first in at 15:30 give the 14:00 entry; a first in at 10:00 gives 00:00; a
                    // first in at 08:00 with only a 14:00 entry gives none, leaving the earlier
                    // numbers.
                    kalenderData =
                    _globalData.KalenderData[calendarAtDateTime.KalenderNr][when.Date].OrderByDescending(x =>
                            x.KalenderDataTid)
                        .FirstOrDefault(x => x.KalenderDataTid.TimeOfDay <= firstInRegistration.TimeOfDay);
                }

                if (kalenderData != null)
                {
                    // Calendar values replace AnsattDato values here, but never a number the
                    // deviation calendar already set.
                    if (!foundMSchemaOnDavByLog)
                    {
                        schemaNr.MSkjemaNr = kalenderData.MSkjemaNr;
                    }
                    if (!foundPSchemaOnDavByLog)
                    {
                        schemaNr.PSkjemaNr = kalenderData.PSkjemaNr;
                    }
                }
            }

            return schemaNr;
        }

        /// <summary>
        /// Reads the system settings into fields. A setting that is missing or invalid comes back
        /// as -1 and leaves the field's default untouched, so only positive values override it
        /// (mps_sum_timer is the exception).
        /// </summary>
        private void SetParamsFromWtSystem()
        {
            var setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.ferie_kode);
            if (setting > 0)
            {
                // Category settings are stored as codes and shifted into the 1000 range: a
                // ferie_kode of 30 becomes category 1030. The same offset applies to
                // vacation_without_pay, barn_syk_kode and bpass_syk_kode below.
                _vacationCategory = setting + 1000;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.vacation_without_pay);
            if (setting > 0)
            {
                _vacationWithoutPayCategory = setting + 1000;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.frav_ktid);
            if (setting > 0)
            {
                _absenteeismCodeForCoreTime = setting;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.midlertidig_fleks);
            if (setting > 0)
            {
                _usesTemporaryFlex = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.avr_foer_multipl);
            if (setting > 0)
            {
                _doRoundingOffBeforeMultiplying = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.aut_inn_frav);
            if (setting > 0)
            {
                _absenceContinuesEvenIfAutomaticInInScheme = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.aut_inn_ved_stemp);
            if (setting > 0)
            {
                _automaticInAlsoWhenRegistrations = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.oppmote_sammenheng);
            if (setting > 0)
            {
                // This setting inverts the flag: a positive value turns separate handling off,
                // letting AttendanceOvertime merge an attendance with the previous one through
                // IsTheSameAttendance.
                _eachAttendanceTreatedSeparatly = false;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.avventende_syk_kode);
            if (setting > 0)
            {
                _tentativeSickCode = setting;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.TreatmentDaysCode);
            if (setting > 0)
            {
                _treatmentDaysCode = setting;
            }
            var settingStr = GetWtSystemSettingValueString(wtSystemNokkelEnum.land);
            if (!string.IsNullOrEmpty(settingStr))
            {
                // An empty string from the reader means the setting is missing, so _country keeps
                // its default.
                _country = settingStr;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.finnish_weekly_calc);
            if (setting > 0)
            {
                _finnishWeeklyCalculation = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.finnish_resting_time);
            if (setting > 0)
            {
                _finnishRestingTime = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.SE_HJELPEKAT_FOR_SICK_LEAVE_I_ARBEIDSGIVERPERIODEN);
            if (setting > 0)
            {
                _usesHelpCategoryForInsideEmployerPeriod = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.SE_HJELPEKAT_FOR_SICK_LEAVE_UTENFOR_ARBEIDSGIVERPERIODEN);
            if (setting > 0)
            {
                _usesHelpCategoryForOutsideEmployerPeriod = true;
            }
            if (_usesHelpCategoryForInsideEmployerPeriod || _usesHelpCategoryForOutsideEmployerPeriod)
            {
                // Derived after both help-category flags are read; it is only ever set to true
                // here, never cleared.
                _usesSickleaveHelpCategories = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.mps);
            if (setting > 0)
            {
                _mps = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.mps_online);
            if (setting > 0)
            {
                _mpsOnline = true;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.mps_ber_ant_dager);
            if (setting > 0)
            {
                _mpsBerAntallDager = setting;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.mps_sum_timer);
            // Only an explicit 0 turns this off; a missing or unparsable value returns -1 and
            // leaves the field unchanged, and so does any positive value.
            if (setting == 0)
            {
                _mpsSumTid = false;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.barn_syk_kode);
            if (setting > 0)
            {
                _sickChildCategory = setting + 1000;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.bpass_syk_kode);
            if (setting > 0)
            {
                _sickCaretakerCategory = setting + 1000;
            }
            setting = GetWtSystemSettingValueInt(wtSystemNokkelEnum.no_rounding_category_4);
            if (setting > 0)
            {
                _noRoundingOffCategory4 = true;
            }
        }

        /// <summary>
        /// Returns the parsed integer of the first WtSystemListe value whose Key equals the enum
        /// member's name, or -1 when none matches, the value is null or empty, or it is not an
        /// integer; only the last case logs a warning. A stored negative number is returned as is,
        /// so callers that test &gt; 0 treat it like a missing setting.
        /// </summary>
        private int GetWtSystemSettingValueInt(wtSystemNokkelEnum key)
        {
            int returnvalue = -1;
            // Linear scan over all values on every call; the match is an exact, case-sensitive
            // comparison with the enum member's name from key.ToString().
            var setting = _globalData.WtSystemListe.Values.FirstOrDefault(h => h.Key == key.ToString());
            if (!string.IsNullOrEmpty(setting?.Value))
            {
                int value;
                if (int.TryParse(setting.Value, out value))
                {
                    returnvalue = value;
                }
                else
                    Log.Warn(
                        $"Invalid integer value '{setting.Value}' for system setting '{key}'. Using default value -1.");
            }
            return returnvalue;
        }

        /// <summary>
        /// Same lookup as GetWtSystemSettingValueInt, returning the raw value, or an empty string
        /// when the setting is absent, null or empty.
        /// </summary>
        private string GetWtSystemSettingValueString(wtSystemNokkelEnum key)
        {
            string returnvalue = string.Empty;
            var setting = _globalData.WtSystemListe.Values.FirstOrDefault(h => h.Key == key.ToString());
            if (!string.IsNullOrEmpty(setting?.Value))
            {
                returnvalue = setting.Value;
            }
            return returnvalue;
        }

        /// <summary>
        /// Drops seconds and any smaller fraction while keeping the date: 08:15:42.7 becomes
        /// 08:15:00.
        /// </summary>
        private static DateTime RemoveSecondsFromDateTime(DateTime originalDateTime)
        {
            return originalDateTime.Date + new TimeSpan(originalDateTime.Hour, originalDateTime.Minute, 0);
        }

        /// <summary>
        /// Utfører en beregning direkte med ønsket tidspunkt.
        /// </summary>          
        public ResultsOnCurrentDateFromCalculation CalculateCurrentStatus(DateTime currentTime)
        {
            // Set for the length of this calculation and cleared just before the result is built.
            _isAMLOnlineCalculation = true;
            DateTime lastInTime = DateTime.MinValue;
            int sumOvertimeToday = 0;
            // Must run before CalculateDay so that category 3 is part of sum category 95, whose
            // row is read back below.
            AddNotOvertimeCategoryToSumCategoryIfNotPresent();
            // Presence is judged from the newest registration before the extra out registration is
            // appended, so that registration cannot affect it.
            bool present = CheckIfPresent();

            DateTime dateToCalculate = FindDateToCalculate(currentTime);

            // When present, an out registration of type XX at currentTime is appended to the list
            // for currentTime's date, creating the list if needed, so the open attendance ends at
            // the moment of the call. It is keyed by currentTime.Date even when dateToCalculate is
            // a neighbouring day, and it stays in _positionData after the call.
            if (present)
            {
                // Legg til dummy til slutt
                if (!_positionData.Registreringer.ContainsKey(currentTime.Date))
                {
                    _positionData.Registreringer.Add(currentTime.Date, new List<RegistreringCargo>());                    
                }
                
                _positionData.Registreringer[currentTime.Date].Add((RegistreringCargo)RegistreringCargo.CreateUtRegistrering(PositionId, currentTime, "XX", null, true));
            }

            CalculationResults calculationResults = CalculateDay(dateToCalculate);

            // A missing scheme ends the whole status call with an exception instead of returning
            // partial figures.
            if (calculationResults.AbortedDueToMissingScheme)
            {
                throw new SchemaNotFoundException(string.Format(
                    "Position {0} could not be calculated due to missing schema on {1}",
                    _positionData.Position.PositionId, dateToCalculate));
            }

            // Only the minute field of the category-95 row on job 0 is reported; when no such row
            // exists the value stays 0.
            var countersForTheDay =
                calculationResults.DagligResultat.Find(x => x.JobbNr == 0 && x.KategoriNr == 95);
            if (countersForTheDay != null)
            {
                sumOvertimeToday = countersForTheDay.DagligResultatResultatMin;
            }

            // The first in-type registration in list order, skipping ones flagged as a planned
            // absence start; its time is returned as lastInTime, which stays DateTime.MinValue
            // when there is none.
            var firstInRegistration =
                _registrationsWithOvertimeAndAbsenceInfo.Find(x =>
                    x.StemplingsData.IsInTypeOfRegistration && x.StemplingsData.Flagg != CalculatorConstants.RegistrationFlagPlannedAbsenceStart);
            if (firstInRegistration != null)
            {
                lastInTime =
                    firstInRegistration.StemplingsData
                        .RegistrationDateAndTime;
            }

            _isAMLOnlineCalculation = false;
            return new ResultsOnCurrentDateFromCalculation(lastInTime, dateToCalculate, sumOvertimeToday, present,
                _positionData.Position.PositionId);
        }

        /// <summary>
        /// Adds a category-3 entry to sum category 95 only when key 95 exists and has no category 3
        /// yet; without key 95 nothing is added, and repeated calls add at most one entry.
        /// </summary>
        private void AddNotOvertimeCategoryToSumCategoryIfNotPresent()
        {
            // FirstOrDefault on the key/value pairs yields a default pair with Key 0 when 95 is
            // absent, so comparing the key with 95 doubles as an existence test.
            if (_globalData.SumKategoriList.FirstOrDefault(x => x.Key == 95).Key == 95)
            {
                if (_globalData.SumKategoriList[95].Find(x => x.KategoriNr == 3) != null)
                {
                    return;
                }
            }
            else
            {
                return;
            }
            SumKategoriCargo sumKategoriCargo = new SumKategoriCargo(95, 3, 0, 0);
            _globalData.SumKategoriList[95].Add(sumKategoriCargo);
        }

        /// <summary>
        /// Present unless the newest registration across all dates is of type B2 or B5, or there
        /// are none at all. With equal timestamps the first one in enumeration order wins, since
        /// OrderByDescending keeps the original order of ties.
        /// </summary>
        private bool CheckIfPresent()
        {
            bool present = true;

            // Finn nyeste registreringen
            var baseRegistrationCargo = _positionData.Registreringer
                .SelectMany(x => x.Value)
                .OrderByDescending(y => y.RegistrationDateAndTime).FirstOrDefault();

            if (baseRegistrationCargo != null)
            {
                if (baseRegistrationCargo.RegistrationType == "B2" || baseRegistrationCargo.RegistrationType == "B5")
                {
                    present = false;
                }
            }
            else
            {
                // Hvis personen ikke har registreringer, er vedkommende ikke tilstede
                present = false;
            }

            return present;
        }

        /// <summary>
        /// Chooses which calendar day the current moment belongs to when a scheme stretches across
        /// midnight. Yesterday is checked first and wins; tomorrow is checked only when yesterday
        /// did not match; otherwise today's date is returned.
        /// </summary>
        private DateTime FindDateToCalculate(DateTime currentTime)
        {
            DateTime dateToCalculate = currentTime.Date;

            // Stregdager på gårsdagen.
            var mskjemaNr = GetSchemas(currentTime.Date.AddDays(-1), currentTime.Date.AddDays(-1).AddSeconds(1)).MSkjemaNr;
            bool foundOnYesterday = false;
            if (mskjemaNr != int.MinValue)
            {
                _globalData.BeregningsskjemaListe.TryGetValue(mskjemaNr, out var yesterdayForm);
                if (yesterdayForm?.StrechsOver == CalculationFormStrechsEnum.OverNextDay)
                {
                    var strechsOver = yesterdayForm.StrechsLength;                    
                    // Example: yesterday's scheme stretches 06:00 into the next day; at 05:30 (330
                    // < 360 minutes) the calculation uses yesterday, at 06:00 or later it does
                    // not.
                    if (currentTime.TimeOfDay.TotalMinutes < strechsOver.TimeOfDay.TotalMinutes)
                    {
                        dateToCalculate = currentTime.Date.AddDays(-1);
                        foundOnYesterday = true;                        
                    }
                }
            }
            // Hvis gårsdagen bekrefter funnet tid, sendes den med tilbake
            if(foundOnYesterday)
                return dateToCalculate;

            // Stregdager på dagen
            mskjemaNr = GetSchemas(currentTime.Date.AddDays(1), currentTime.Date.AddDays(1).AddSeconds(1)).MSkjemaNr;

            // No scheme number for tomorrow, or one missing from BeregningsskjemaListe just below,
            // leaves today's date.
            if (mskjemaNr == int.MinValue)
            {
                //Skring i mappedata, feil i sjema, eller annet....
                return dateToCalculate;
            }

            _globalData.BeregningsskjemaListe.TryGetValue(mskjemaNr, out var schemaForDay);
            if (schemaForDay == null) return dateToCalculate;

            if (schemaForDay.StrechsOver != CalculationFormStrechsEnum.OverLastDay) return dateToCalculate;

            var strechEnd = schemaForDay.StrechsLength;
            // Example: tomorrow's scheme reaches back 02:00 into today, so the threshold is 1440 −
            // 120 = 1320 minutes; at 22:30 (1350) the calculation moves to tomorrow, at exactly
            // 22:00 it stays on today.
            if (currentTime.TimeOfDay.TotalMinutes > (1440 - strechEnd.TimeOfDay.TotalMinutes))
            {
                dateToCalculate = currentTime.Date.AddDays(+1);
            }

            return dateToCalculate;
        }

        /// <summary>
        /// Turns each attendance registration (type B6 whose overtime code type is Oppmote) into
        /// results: it finds start and end, drops ones outside the day, optionally merges with the
        /// previous attendance, fixes a duration from the code's minimum or the rounded time, then
        /// writes fixed-category or zone results followed by the presence, sum and extras results.
        /// The last* locals remember the previously written attendance for the merge test.
        /// </summary>
        private void AttendanceOvertime()
        {
            DateTime lastAttendanceStart = DateTime.MinValue;
            int lastAttendanceTimeAfterReductions = 0;
            long lastCostCenterIdAfterReductions = 0;
            long lastJobNumberAfterReductions = 0;

            // DognUtvidelse's time of day in minutes is the cut-off for attendances starting after
            // BerDato's date: with 04:00 (240), one starting the next day at 05:00 (300) is
            // skipped.
            int attendanceMinutesToLockTimeTypeTo =
                (int)_calculationSchemeContentMusteringScheme.CalculationForm.DognUtvidelse.TimeOfDay.TotalMinutes;

            var attendanceResults = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x =>
                x.StemplingsData.RegistrationType == "B6" &&
                x.OtKodeInfo.TypeKode == (int) OvertidskodeTypeEnum.Oppmote);

            if (!attendanceResults.Any()) return;
            foreach (var registrationWithOvertimeAndAbsenceInfo in attendanceResults)
            {
                var overtimeCode = registrationWithOvertimeAndAbsenceInfo.OtKodeInfo;
                // Set before the skip checks, so it holds the code of the last matching attendance
                // even when that one is skipped.
                _lastUsedOvertimeCode = overtimeCode;

                if (!GetAttendanceStartAndEnd(registrationWithOvertimeAndAbsenceInfo,
                    out var attendanceStart,
                    out var attendanceEnd,
                    out var costCenterId))
                {
                    continue;
                }

                // Hvis tilstedetiden kommer dagen etter berdato omdagen ikke består av registreringer,
                // eller hvis tilstedetiden kommer etter dognutvidelse blir resultatet ikke lagret og vi fortsetter til neste.
                if (attendanceStart.Date > BerDato.Date && (_dayIsWithoutRegistrations ||
                      attendanceStart.TimeOfDay.TotalMinutes > attendanceMinutesToLockTimeTypeTo)
                   )
                {
                    continue;
                }

                int attendanceMinutes = GetAttendanceTime(attendanceStart, attendanceEnd);
                bool isTheSameAttendanceAsPrevious = false;
                // Merging is considered only when separate treatment is off and an earlier
                // attendance has been written in this loop; a merged attendance is skipped
                // entirely.
                if (!_eachAttendanceTreatedSeparatly &&
                    lastAttendanceStart != DateTime.MinValue)
                {
                    isTheSameAttendanceAsPrevious = IsTheSameAttendance(attendanceStart, attendanceEnd,
                        lastAttendanceStart, lastAttendanceTimeAfterReductions, attendanceMinutes, overtimeCode,
                        lastJobNumberAfterReductions, lastCostCenterIdAfterReductions);
                }

                if (isTheSameAttendanceAsPrevious ||
                    !HandleDemandForRegistrations(overtimeCode, attendanceMinutes))
                {
                    continue;
                }                

                bool updateMustering = overtimeCode.OppdatMonst == 1;
                bool updateCostCenter = false;

                if (overtimeCode.OppdatKsted > 0)
                {
                    // A negative costCenterId already counts as an update without a lookup;
                    // otherwise AttendanceCostCenterFound decides and overwrites costCenterId
                    // through its out parameter.
                    updateCostCenter = costCenterId < 0 ||
                                       AttendanceCostCenterFound(overtimeCode, out costCenterId);
                }

                bool updateProduction = false;
                long jobNumber = 0;

                if (overtimeCode.OppdatProd > 0)
                {
                    updateProduction = JobForAttendanceOvertimeFound(overtimeCode, attendanceStart,
                        out jobNumber);                        
                }
                

                // Duration rules with a minimum of 120: an attendance of 90 minutes gives 120; one
                // of 200 gives the rounded time, or 120 again when Tilstedetid is 1. With a
                // minimum of 0 and Tilstedetid not 1, the rounded time is used.
                int attendanceCodeMinimumMinutes = (int)overtimeCode.Ot2AntallTimer.TimeOfDay.TotalMinutes;
                int duration = 0;

                if (attendanceCodeMinimumMinutes > attendanceMinutes)
                {
                    duration = attendanceCodeMinimumMinutes;
                }
                else
                {
                    duration = uof_avrundOppmoteRes(11, attendanceMinutes, updateCostCenter, costCenterId, updateProduction,
                        jobNumber, false);

                    if (overtimeCode.Tilstedetid == 1)
                    {
                        duration = attendanceCodeMinimumMinutes;
                    }
                }

                // Fixed-category or zone results are written only when the code has a positive
                // minimum; the presence, sum and extras calls below run for every attendance that
                // got this far.
                if (attendanceCodeMinimumMinutes > 0)
                {
                    int fixedCategory = overtimeCode.FastKategori;

                    if (fixedCategory > 0)
                    {
                        HandleFixedCategoryAttendance(overtimeCode, attendanceStart, costCenterId, attendanceMinutes,
                            updateMustering, updateCostCenter, updateProduction, jobNumber, 
                            attendanceCodeMinimumMinutes, duration, fixedCategory);                            
                    }                    
                    else
                        switch (overtimeCode.SoneKat)
                        {
                            // A zone option matching neither case writes no zone results for this
                            // attendance.
                            case (int) EnumOvertimekode.LOpsoner: // Følger sonene på dagen
                                CreateResultsWhenFollowZonesOptionIsUsed(overtimeCode, attendanceStart, duration,
                                    updateCostCenter, costCenterId, updateProduction, jobNumber);
                                break;
                            case (int) EnumOvertimekode.STartsone: // Starter sone
                                CreateResultsWhenStartZoneOptionIsUsed(overtimeCode, attendanceStart, duration,
                                    updateCostCenter, costCenterId, updateProduction, jobNumber);
                                break;
                        }
                }

                HandleAttendancePresenceTime(overtimeCode, attendanceMinutes, attendanceStart,
                    updateMustering, updateCostCenter, costCenterId, updateProduction, jobNumber);
                HandleAttendanceSumOvertime(attendanceMinutes, duration, updateMustering, updateCostCenter, costCenterId,
                    updateProduction,
                    jobNumber, overtimeCode);
                HandleAttendanceSumTime(attendanceMinutes, duration, updateMustering, updateCostCenter, costCenterId,
                    updateProduction,
                    jobNumber, overtimeCode);
                HandleAttendanceSumOvertimeReal(attendanceMinutes, duration, updateMustering, updateCostCenter,
                    costCenterId,
                    updateProduction,
                    jobNumber, overtimeCode);
                HandleAttendanceSumTimeReal(attendanceMinutes, duration, updateMustering, updateCostCenter, costCenterId,
                    updateProduction,
                    jobNumber, overtimeCode);
                HandleAttendanceExtras(overtimeCode, attendanceStart, costCenterId, attendanceMinutes,
                    updateMustering, updateCostCenter, updateProduction, jobNumber, duration);

                // Updated only for attendances that were written, so a skipped or merged one never
                // becomes the reference for the next merge test.
                lastAttendanceStart = attendanceStart;
                lastJobNumberAfterReductions = jobNumber;
                lastCostCenterIdAfterReductions = costCenterId;
                lastAttendanceTimeAfterReductions = duration;
            }

            // Det er bare F-koder av typen B5 som skal lagres for å sende til PLP.		 		
            if (_registrationsWithOvertimeAndAbsenceInfo.Last().StemplingsData.RegistrationType == "B5")
            {
                // Checks the last entry of the full list, not only the attendance subset; the list
                // is non-empty here because the early return above leaves the method when no
                // attendance matched.
                _lastUsedAbsenceCode = _registrationsWithOvertimeAndAbsenceInfo.Last().FravKodeInfo;
            }							
        }

        /// <summary>
        /// Writes the attendance into the code's fixed category. When Overskytende is unset or 0
        /// the whole duration goes there. Otherwise an attendance no longer than the minimum stores
        /// duration, and a longer one stores exactly the minimum while CreateResultForExcessTime
        /// handles the rest: minimum 120 and attendance 180 give 120 in the fixed category and pass
        /// 120 and 180 on for the excess.
        /// </summary>
        private void HandleFixedCategoryAttendance(OvertidsKodeCargo overtimeCode, DateTime attendanceStart, long costCenterId, int attendanceMinutes, bool updateMustering, 
            bool updateCostCenter, bool updateProduction, long jobNumber, int attendanceCodeMinimumMinutes, 
            int duration, int fixedCategory)
        {
            var limitOverTimkodeHours = overtimeCode.Overskytende;
            // Lagre minimsikategori samt evt. overskytende tid på overtimekode
            if (limitOverTimkodeHours == Int32.MinValue)
                limitOverTimkodeHours = 0;
            if (limitOverTimkodeHours == 0)
            {
                CreateAttendanceResult(fixedCategory, duration, updateMustering, updateCostCenter, costCenterId, updateProduction,
                    jobNumber);
            }
            else
            {
                //Hvis faste timer pr oppmøte er mindre enn oppmøtekoden ->kun faste timer pr oppmøte.
                if (attendanceCodeMinimumMinutes >= attendanceMinutes)
                {
                    CreateAttendanceResult(fixedCategory, duration, updateMustering, updateCostCenter, costCenterId, updateProduction,
                        jobNumber);
                }
                else
                {
                    //Hvis faste timer pr oppmøte er mindre enn lagret tid, ->skal faste timer lagres og evt overskytende tid finnes.
                    CreateAttendanceResult(fixedCategory, attendanceCodeMinimumMinutes, updateMustering, updateCostCenter, costCenterId,
                        updateProduction,
                        jobNumber);
                    CreateResultForExcessTime(overtimeCode, attendanceStart, attendanceCodeMinimumMinutes,
                        attendanceMinutes, updateCostCenter, costCenterId, updateProduction, jobNumber);
                }
            }            
        }

    }
}
