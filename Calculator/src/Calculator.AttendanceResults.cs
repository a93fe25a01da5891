/*
 * Turns one attendance period, tied to an overtime code, into daily result entries in _results for
 * the current calculation date BerDato. The attendance start, end and cost center come from the
 * B1, B2/B5 and KS registrations in _registrationsWithOvertimeAndAbsenceInfo. The overtime code's
 * settings, together with position data and the last used job and cost center, decide which job
 * and cost center also get results. Presence time is booked to a fixed category or spread over the
 * time zones in _calculationStaticList, with rounding from the mustering scheme. Sum categories
 * and time-window extras from _calculationExtraList are added alongside. Each entry is keyed 0 for
 * mustering, a negative number for a cost center or a positive number for a job.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using log4net;
using System;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;
using SupportLibrary.SupportLib;
using Calculator;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// Adds extra-category results for one attendance. Each extras row that applies to
        /// BerDato's day type and weekday is matched against the attendance, and the minutes inside
        /// the row's time windows are booked to the row's KategoriNr.
        /// </summary>
        private void HandleAttendanceExtras(OvertidsKodeCargo overtimeCode, DateTime attendanceStart,
            long costCenterId, int attendanceMinutes, bool updateMustering, bool updateCostCenter,
            bool updateProduction, long jobNumber, int duration)
        {
            var oppdatTillegg = overtimeCode.OppdatTillegg;

            // A zero or negative OppdatTillegg means the overtime code gives no extras at all.
            if (oppdatTillegg <= 0)
            {
                return;
            }

            // A row applies when its day type is -1 or unset (int.MinValue) or equals
            // _holidayType, and its flag for BerDato's weekday is 1. Sunday is the final else of
            // the chain, so every day maps to exactly one flag.
            foreach (var extraRow in _calculationExtraList.Where(x =>
                         (x.BerTillDagtype == -1 || x.BerTillDagtype == int.MinValue ||
                          x.BerTillDagtype == _holidayType) && (BerDato.DayOfWeek == DayOfWeek.Monday
                                                                    ? x.BerTillMandag == 1
                                                                    : BerDato.DayOfWeek == DayOfWeek.Tuesday
                                                                        ? x.BerTillTirsdag == 1
                                                                        : BerDato.DayOfWeek == DayOfWeek.Wednesday
                                                                            ? x.BerTillOnsdag == 1
                                                                            : BerDato.DayOfWeek == DayOfWeek.Thursday
                                                                                ? x.BerTillTorsdag == 1
                                                                                : BerDato.DayOfWeek == DayOfWeek.Friday
                                                                                    ? x.BerTillFredag == 1
                                                                                    : BerDato.DayOfWeek ==
                                                                                      DayOfWeek.Saturday
                                                                                        ? x.BerTillLordag == 1
                                                                                        : x.BerTillSondag == 1)))
            {
                var extraTypeNumber = extraRow.KategoriNr;
                var resultInMinutes = 0;
                // Setting 1 measures the extras against the presence minutes and setting 2 against
                // the full duration. Any other positive value leaves resultInMinutes at 0, so
                // nothing is written for that row.
                switch (oppdatTillegg)
                {
                    case 1:
                        resultInMinutes = CreateAttendanceExtraResult(attendanceStart, attendanceMinutes, extraRow);
                        break;
                    case 2:
                        resultInMinutes = CreateAttendanceExtraResult(attendanceStart, duration, extraRow);
                        break;
                }

                // CreateAttendanceResult also drops non-positive minutes, but this check skips the
                // call when the attendance lies wholly outside every window.
                if (resultInMinutes > 0)
                {
                    CreateAttendanceResult(extraTypeNumber, resultInMinutes, updateMustering,
                        updateCostCenter, costCenterId, updateProduction, jobNumber);
                }
            }
        }

        /// <summary>
        /// Sums the minutes of the attendance that fall inside the row's up to five time windows.
        /// It stops early once the sum reaches the whole attendance length, since no further window
        /// can add more.
        /// </summary>
        private int CreateAttendanceExtraResult(DateTime attendanceStart, int attendanceMinutes,
            CalculationExtraCargo extraRow)
        {
            var attendanceMinutesInExtra = 0;
            // The end is derived from the minute count, so passing the duration instead of the
            // presence minutes moves the end time.
            var attendanceEnd = attendanceStart.AddMinutes(attendanceMinutes);
            // The loop runs once per window index and each pass handles only the block for its own
            // index, so the windows are visited in order 1 to 5.
            for (var i = 1;
                 i <= 5;
                 i++)
            {
                DateTime extraStartTimeForRow;
                DateTime extraEndTimeForRow;
                if (i == 1)
                {
                    extraStartTimeForRow = extraRow.BerTillFraKlokke1;
                    extraEndTimeForRow = extraRow.BerTillTilKlokke1;

                    // A window whose start equals its end is treated as unused and skipped.
                    if (extraEndTimeForRow != extraStartTimeForRow)
                    {
                        // The first window assigns rather than adds, which is the same as adding
                        // because the sum starts at 0.
                        attendanceMinutesInExtra = ExtraResultForOneTimespan(attendanceStart, attendanceEnd,
                            extraStartTimeForRow, extraEndTimeForRow);

                        // Example: a 120-minute attendance fully inside window 1 returns 120 here
                        // without looking at windows 2 to 5.
                        if (attendanceMinutesInExtra == attendanceMinutes)
                        {
                            return attendanceMinutesInExtra;
                        }
                    }
                }
                if (i == 2)
                {
                    extraStartTimeForRow = extraRow.BerTillFraKlokke2;
                    extraEndTimeForRow = extraRow.BerTillTilKlokke2;

                    if (extraEndTimeForRow != extraStartTimeForRow)
                    {
                        // Windows 2 to 5 add to the running sum. If windows overlap each other,
                        // the same attendance minutes count once per window.
                        attendanceMinutesInExtra += ExtraResultForOneTimespan(attendanceStart, attendanceEnd,
                            extraStartTimeForRow, extraEndTimeForRow);

                        if (attendanceMinutesInExtra == attendanceMinutes)
                        {
                            return attendanceMinutesInExtra;
                        }
                    }
                }
                if (i == 3)
                {
                    extraStartTimeForRow = extraRow.BerTillFraKlokke3;
                    extraEndTimeForRow = extraRow.BerTillTilKlokke3;

                    if (extraEndTimeForRow != extraStartTimeForRow)
                    {
                        attendanceMinutesInExtra += ExtraResultForOneTimespan(attendanceStart, attendanceEnd,
                            extraStartTimeForRow, extraEndTimeForRow);

                        if (attendanceMinutesInExtra == attendanceMinutes)
                        {
                            return attendanceMinutesInExtra;
                        }
                    }
                }
                if (i == 4)
                {
                    extraStartTimeForRow = extraRow.BerTillFraKlokke4;
                    extraEndTimeForRow = extraRow.BerTillTilKlokke4;

                    if (extraEndTimeForRow != extraStartTimeForRow)
                    {
                        attendanceMinutesInExtra += ExtraResultForOneTimespan(attendanceStart, attendanceEnd,
                            extraStartTimeForRow, extraEndTimeForRow);

                        if (attendanceMinutesInExtra == attendanceMinutes)
                        {
                            return attendanceMinutesInExtra;
                        }
                    }
                }
                if (i == 5)
                {
                    extraStartTimeForRow = extraRow.BerTillFraKlokke5;
                    extraEndTimeForRow = extraRow.BerTillTilKlokke5;

                    // No early return is needed for the last window because the loop ends after
                    // it.
                    if (extraEndTimeForRow != extraStartTimeForRow)
                    {
                        attendanceMinutesInExtra += ExtraResultForOneTimespan(attendanceStart, attendanceEnd,
                            extraStartTimeForRow, extraEndTimeForRow);
                    }
                }
            }

            return attendanceMinutesInExtra;
        }

        /// <summary>
        /// Returns the whole minutes where the attendance interval and one extras window overlap,
        /// or 0 when they don't. The comparison uses full DateTime values, so the dates of the
        /// window times take part as well.
        /// </summary>
        private static int ExtraResultForOneTimespan(DateTime attendanceStart, DateTime attendanceEnd,
            DateTime extraStartTimeForRow, DateTime extraEndTimeForRow)
        {
            var extraStartTime = extraStartTimeForRow;
            var extraEndTime = extraEndTimeForRow;
            var attendanceMinutesInExtra = 0;

            // Attendance starts inside or after the window. Example: attendance 10:00–12:00 and
            // window 09:00–11:00 take the else branch below and give 60.
            if (attendanceStart > extraStartTime)
            {
                // The window ended at or before the attendance start, so nothing overlaps.
                if (extraEndTime <= attendanceStart)
                {
                    return attendanceMinutesInExtra;
                }

                // Example: attendance 10:00–11:00 inside window 09:00–17:00 gives the full 60
                // attendance minutes.
                if (extraEndTime >= attendanceEnd)
                {
                    attendanceMinutesInExtra = (int)attendanceEnd.Subtract(attendanceStart).TotalMinutes;
                }
                else
                {
                    attendanceMinutesInExtra += (int)extraEndTime.Subtract(attendanceStart).TotalMinutes;
                }
            }
            else if (attendanceEnd > extraStartTime)
            {
                attendanceMinutesInExtra += attendanceEnd < extraEndTime
                    ? (int)attendanceEnd.Subtract(extraStartTime).TotalMinutes
                    : (int)extraEndTime.Subtract(extraStartTime).TotalMinutes;
            }

            return attendanceMinutesInExtra;
        }

        /// <summary>
        /// Books only the part of the attendance beyond the minimum minutes through the zone rules.
        /// Example: start 16:00, minimum 120 and duration 200 give 80 minutes starting at 18:00. A
        /// duration at or below the minimum gives zero or negative rest minutes.
        /// </summary>
        private void CreateResultForExcessTime(OvertidsKodeCargo overtimeCode,
            DateTime attendanceStart, int attendanceMinimumMinutes, int attendanceDuration,
            bool updateCostcenter, long costCenterId, bool updateProduction, long JobId)
        {
            var restDurationInMin = attendanceDuration - attendanceMinimumMinutes;
            var starttimeForRestDuration = attendanceStart.AddMinutes(attendanceMinimumMinutes);
            CreateResultsWhenFollowZonesOptionIsUsed(overtimeCode, starttimeForRestDuration,
                restDurationInMin, updateCostcenter, costCenterId, updateProduction, JobId);
        }

        /// <summary>
        /// Picks the job that attendance results are also booked to, based on OppdatProd. It
        /// returns false, with jobId 0, whenever no job applies or none can be found.
        /// </summary>
        private bool JobForAttendanceOvertimeFound(OvertidsKodeCargo overtimeCode, DateTime attendanceStart,
            out long jobId)
        {
            jobId = 0;

            switch (overtimeCode.OppdatProd)
            {
                case 0: //0 = Ikke oppdater prod
                    return false;
                case 1: //1 = Fra hovedjobb
                    // Under "from main job", DefaultJobSelection 2 and any value other than 0 give
                    // no job.
                    switch (_positionData.Position.DefaultJobSelection)
                    {
                        case 2:
                            return false;
                        case 0: //0 = Har posisjonen fast hovedjobb, hent jobb fra der
                            {
                                // The position's fixed job wins. Without one, the last used job is
                                // taken, with long.MinValue meaning no job has been used.
                                var jobLongNullableFromPosition = _positionData.FastJobb;

                                if (jobLongNullableFromPosition.HasValue)
                                {
                                    jobId = (long)jobLongNullableFromPosition;
                                    return true;
                                }

                                if (_lastUsedJob == long.MinValue)
                                {
                                    return false;
                                }

                                jobId = _lastUsedJob;
                                return true;
                            }
                        default: //1 = Har posisjonen "Bruk første til enhver tid" må en jobb velges på tidspunktet
                            return false;
                    }
                case 2: //2 = Fra ansattes gyldige hovedjobb
                    {
                        // Takes the first employee job valid on BerDato, where the special minimum
                        // date in JobbTilDato means the job has no end date.
                        var jobIdLongNullable = _positionData.Position.AnsattJobbList.FirstOrDefault(x =>
                                x.JobbFraDato <= BerDato && (x.JobbTilDato >= BerDato ||
                                                             x.JobbTilDato ==
                                                             PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))
                            ?.JobbNr;

                        if (!jobIdLongNullable.HasValue)
                        {
                            return false;
                        }

                        jobId = (long)jobIdLongNullable;
                        return true;
                    } //Hent ansattes gyldige hovedjobb

                case 3:
                    {
                        // Zero or negative ids count as no previous job.
                        var prevUsedJobId = FindPreviousUsedJobId(attendanceStart);

                        if (!prevUsedJobId.HasValue || prevUsedJobId.Value <= 0)
                        {
                            return false;
                        }

                        jobId = (long)prevUsedJobId;
                        return true;
                    } //Hent siste brukte jobb
                default:
                    return false;
            }
        }

        /// <summary>
        /// When the attendance starts at the first registration in the list, the job from the
        /// previous day is used, since nothing earlier exists on this day. Otherwise the last job
        /// used on this day is returned. With an empty list it returns null.
        /// </summary>
        private long? FindPreviousUsedJobId(DateTime startTid)
        {
            if (!_registrationsWithOvertimeAndAbsenceInfo.Any())
            {
                return null;
            }

            return _registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.RegistrationDateAndTime == startTid
                ? _lastUsedJobOnPreviousDay
                : _lastUsedJob;
        }

        /// <summary>
        /// Finds the cost center from the last "KS" registration in the list. If there is none, it
        /// falls back to the last used cost center, where 0 means none.
        /// </summary>
        private long? FindLastCostCenterRegistration()
        {
            var lastCostCenterRegistration =
                _registrationsWithOvertimeAndAbsenceInfo.FindLast(x => x.StemplingsData.RegistrationType == "KS");
            if (lastCostCenterRegistration != null)
            {
                // The id is returned as stored, and AttendanceCostCenterFound negates it
                // afterwards.
                return lastCostCenterRegistration.StemplingsData.RegistrationCostCenterId;
            }

            if (_lastUsedCostCenter != 0)
            {
                return _lastUsedCostCenter;
            }

            return null;
        }

        /// <summary>
        /// Picks the cost center that attendance results are also booked to, based on OppdatKsted.
        /// The result is negated at the end, so a found cost center comes out negative. Downstream
        /// code tells cost centers from jobs by that sign. OppdatKsted 0, or any value with no
        /// case, skips the switch and returns true with 0.
        /// </summary>
        private bool AttendanceCostCenterFound(OvertidsKodeCargo overtimeCode, out long costCenterId)
        {
            costCenterId = 0;

            switch (overtimeCode.OppdatKsted)
            {
                //0=Ikke oppdater kostnadsteder
                case 1: //1=Følg valgt regel for posisjonen
                    // Under "follow the position's rule", a CostCenterType other than 1 or 2
                    // returns false. For types 1 and 2 a missing cost center still returns true
                    // with 0.
                    switch (_positionData.Position.CostCenterType)
                    {
                        case 1: //1=Følg ansatte/poisjon
                            {
                                // KstedType 0 entries valid on BerDato are searched, with the
                                // special minimum date meaning no end date.
                                var costCenterRegistered = _positionData.Position.AnsattKostnadsStedList.Find(x =>
                                    x.KstedType == 0 && x.KstedFraDato <= BerDato &&
                                    (x.KstedTilDato >= BerDato ||
                                     x.KstedTilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))?.KstedNr;

                                if (costCenterRegistered.HasValue)
                                {
                                    costCenterId = (long)costCenterRegistered;
                                }
                                break;
                            } //Ansattes følg-ksted (= hovedjobb)
                        case 2: //2=Følg siste registrerte ksted
                            {
                                var lastCostCenterNullable = FindLastCostCenterRegistration();
                                if (lastCostCenterNullable.HasValue)
                                {
                                    costCenterId = (long)lastCostCenterNullable;
                                }
                                break;
                            } //Følg siste registrerte ksted
                        default:
                            return false;
                    }

                    break;
                case 2: //2=Følg ansattes hovedksted
                    {
                        // Same validity test as above but for KstedType 1 entries. Unlike the
                        // position rule, a miss here returns false.
                        var costCenterRegistered = _positionData.Position.AnsattKostnadsStedList.Find(x =>
                            x.KstedType == 1 && x.KstedFraDato <= BerDato &&
                            (x.KstedTilDato >= BerDato ||
                             x.KstedTilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))?.KstedNr;

                        if (costCenterRegistered.HasValue)
                        {
                            costCenterId = (long)costCenterRegistered;
                        }
                        else
                        {
                            return false;
                        }
                    } //Ansattes følg-ksted (= hovedjobb)
                    break;
                case 3: //3=Følg siste registrerte kostnadssted
                    {
                        var lastCostCenterNullable = FindLastCostCenterRegistration();
                        if (lastCostCenterNullable.HasValue && lastCostCenterNullable.Value != long.MinValue)
                        {
                            costCenterId = (long)lastCostCenterNullable;
                        }
                        else
                        {
                            return false;
                        }
                    } //Følg siste registrerte ksted
                    break;
            }

            // Example: cost center 42 becomes -42, and a 0 stays 0, which CreateAttendanceResult
            // then ignores because it isn't negative.
            costCenterId *= -1;

            return true;
        }

        /// <summary>
        /// Returns false, after booking the presence minutes to category 3, when the code demands
        /// registrations, the day has none and working time is positive. The caller is expected to
        /// stop further attendance handling in that case. Every other combination returns true
        /// without writing anything.
        /// </summary>
        private bool HandleDemandForRegistrations(OvertidsKodeCargo otKode, int tilstedeMin)
        {
            if (otKode.StempKrav != 1)
            {
                return true;
            }

            if (!_dayIsWithoutRegistrations || !(_workingTimeLength > 0))
            {
                return true;
            }

            // The minutes are converted to hours for the entry. Example: 90 minutes become 1.5.
            CreateDailyResultEntry(0L, 3, (double)tilstedeMin / 60, tilstedeMin, false, 0, 0, false, false, 0,
                _results);
            return false;
        }

        /// <summary>
        /// Decides whether a new attendance continues the previous one, which is the case when it
        /// starts before the previous one ended. If so, it books results using the previous
        /// attendance's job and cost center and returns true. If not, nothing is written and it
        /// returns false.
        /// </summary>
        private bool IsTheSameAttendance(DateTime oppmoteStart, DateTime OppmoteSlutt, DateTime forrigeStart,
            int forrigeVarighet, int tilstedeTid, OvertidsKodeCargo otKode,
            long forrigeJobbNr, long forrigeKsted)
        {
            var forrigeAvsluttet = forrigeStart.AddMinutes(forrigeVarighet);
            // Cost center and job booking are switched on by the sign convention: a negative
            // number is a cost center and a positive one is a job.
            var oppdatKstedForrige = forrigeKsted < 0;
            var oppdatProdForrige = forrigeJobbNr > 0;
            var isSame = false;
            var overlapp = 0;

            if (oppmoteStart < forrigeAvsluttet)
            {
                isSame = true;
                // Only the part running past the previous end is new. Example: previous start
                // 08:00 with 120 minutes ends at 10:00, and a new attendance 09:30–11:00 gives 60
                // extra minutes, booked through the zones from 10:00.
                if (OppmoteSlutt > forrigeAvsluttet)
                {
                    overlapp = (int)OppmoteSlutt.Subtract(forrigeAvsluttet).TotalMinutes;
                    CreateResultsWhenFollowZonesOptionIsUsed(otKode, forrigeAvsluttet, overlapp, oppdatKstedForrige, forrigeKsted, oppdatProdForrige, forrigeJobbNr);
                }

                //Summeringskategorier som skal summeres etter oppmøte
                HandleAttendanceSumOvertime(tilstedeTid, overlapp, true, oppdatKstedForrige, forrigeKsted, oppdatProdForrige, forrigeJobbNr, otKode);
                // Each sum category gets either the presence minutes or the extra minutes,
                // depending on its own setting in the overtime code.
                HandleAttendanceSumTime(tilstedeTid, overlapp, true, oppdatKstedForrige, forrigeKsted, oppdatProdForrige, forrigeJobbNr, otKode);

                HandleAttendanceSumOvertimeReal(tilstedeTid, overlapp, true, oppdatKstedForrige, forrigeKsted, oppdatProdForrige, forrigeJobbNr, otKode);
                HandleAttendanceSumTimeReal(tilstedeTid, overlapp, true, oppdatKstedForrige, forrigeKsted, oppdatProdForrige, forrigeJobbNr, otKode);

                // Presence time excludes the extra minutes already booked through the zones.
                // Example: 90 presence minutes minus 60 leave 30.
                var attendanceMinutes = tilstedeTid - overlapp;
                HandleAttendancePresenceTime(otKode, attendanceMinutes, oppmoteStart,
                    true, oppdatKstedForrige, forrigeKsted, oppdatProdForrige, forrigeJobbNr);
            }

            return isSame;
        }

        /// <summary>
        /// Books presence minutes only when the overtime code's Tilstedetid setting is 1. A fixed
        /// category gets all the minutes after rounding. Otherwise the zone setting decides between
        /// spreading them over all zones and using only the start zone, and any other zone setting
        /// writes nothing.
        /// </summary>
        private void HandleAttendancePresenceTime(OvertidsKodeCargo otKode, int tilstedeMin, DateTime oppmoteStart, bool oppdatMonst,
            bool oppdatKsted, long kstedNr, bool oppdatProd, long jobbNr)
        {
            if (otKode.Tilstedetid != 1)
            {
                return;
            }

            var fastKatTilstede = otKode.FastKatTilstede;

            if (fastKatTilstede > 0)
            {
                // The fixed-category path rounds with kunVanlig false, so rest-mode rounding can
                // split off a remainder here.
                var resultMin = uof_avrundOppmoteRes(fastKatTilstede, tilstedeMin, oppdatKsted, kstedNr, oppdatProd, jobbNr, false);
                CreateAttendanceResult(fastKatTilstede, resultMin, oppdatMonst, oppdatKsted, kstedNr, oppdatProd, jobbNr);
            }
            else
            {
                switch (otKode.SoneKatTilstede)
                {
                    case 0: //0 = Følg hele soneregelen
                        CreateResultsWhenFollowZonesOptionIsUsed(otKode, oppmoteStart,
                            tilstedeMin, oppdatKsted, kstedNr, oppdatProd, jobbNr);
                        break;
                    case 1: //1 = Følg bare start-sonen
                        CreateResultsWhenStartZoneOptionIsUsed(otKode, oppmoteStart,
                            tilstedeMin, oppdatKsted, kstedNr, oppdatProd, jobbNr);
                        break;
                }
            }
        }

        /// <summary>
        /// Sum overtime category: setting 1 books the presence minutes, setting 2 books the
        /// duration passed in, and anything else books nothing. The three methods below follow the
        /// same pattern for their own setting and category.
        /// </summary>
        private void HandleAttendanceSumOvertime(int tilstedeMin, int varighet, bool oppdatMonst,
            bool oppdatKsted, long kstedNr, bool oppdatProd, long jobbNr, OvertidsKodeCargo otKode)
        {
            var resultInMinForSumCategory = 0;
            switch (otKode.OppdatSumOt)
            {
                case 1:
                    resultInMinForSumCategory = tilstedeMin;
                    break;
                case 2:
                    resultInMinForSumCategory = varighet;
                    break;
            }

            if (resultInMinForSumCategory > 0)
            {
                CreateAttendanceResult(CalculatorConstants.Category99_SumOvertime, resultInMinForSumCategory,
                    oppdatMonst, oppdatKsted, kstedNr, oppdatProd, jobbNr);
            }
        }

        /// <summary>
        /// Same rule as the sum overtime method, driven by OppdatSumTid and booked to the sum-time
        /// category.
        /// </summary>
        private void HandleAttendanceSumTime(int tilstedeMin, int varighet, bool oppdatMonst,
            bool oppdatKsted, long kstedNr, bool oppdatProd, long jobbNr, OvertidsKodeCargo otKode)
        {
            var resultInMinForSumCategory = 0;
            switch (otKode.OppdatSumTid)
            {
                case 1:
                    resultInMinForSumCategory = tilstedeMin;
                    break;
                case 2:
                    resultInMinForSumCategory = varighet;
                    break;
            }

            if (resultInMinForSumCategory > 0)
            {
                CreateAttendanceResult(CalculatorConstants.Category98_SumTime, resultInMinForSumCategory,
                    oppdatMonst, oppdatKsted, kstedNr, oppdatProd, jobbNr);
            }
        }

        /// <summary>
        /// Same rule, driven by OppdatSumOtReell and booked to the real sum-overtime category.
        /// </summary>
        private void HandleAttendanceSumOvertimeReal(int tilstedeMin, int varighet,
            bool oppdatMonst, bool oppdatKsted, long kstedNr, bool oppdatProd,
            long jobbNr, OvertidsKodeCargo otKode)
        {
            var resultInMinForSumCategory = 0;
            switch (otKode.OppdatSumOtReell)
            {
                case 1:
                    resultInMinForSumCategory = tilstedeMin;
                    break;
                case 2:
                    resultInMinForSumCategory = varighet;
                    break;
            }

            if (resultInMinForSumCategory > 0)
            {
                CreateAttendanceResult(CalculatorConstants.Category96_SumOvertimeReal, resultInMinForSumCategory,
                    oppdatMonst, oppdatKsted, kstedNr, oppdatProd, jobbNr);
            }
        }

        /// <summary>
        /// Same rule, driven by OppdatSumTidReell and booked to the real sum-time category.
        /// </summary>
        private void HandleAttendanceSumTimeReal(int tilstedeMin, int varighet,
            bool oppdatMonst, bool oppdatKsted, long kstedNr, bool oppdatProd,
            long jobbNr, OvertidsKodeCargo otKode)
        {
            var resultInMinForSumCategory = 0;
            switch (otKode.OppdatSumTidReell)
            {
                case 1:
                    resultInMinForSumCategory = tilstedeMin;
                    break;
                case 2:
                    resultInMinForSumCategory = varighet;
                    break;
            }

            if (resultInMinForSumCategory > 0)
            {
                CreateAttendanceResult(CalculatorConstants.Category95_SumTimeReal, resultInMinForSumCategory,
                    oppdatMonst, oppdatKsted, kstedNr, oppdatProd, jobbNr);
            }
        }

        /// <summary>
        /// Writes up to three entries for one category: mustering under key 0, the cost center
        /// under its negative key and the job under its positive key. A non-positive category or
        /// minute count writes nothing.
        /// </summary>
        private void CreateAttendanceResult(int kategoriNr, int resMin, bool oppdatMonst, bool oppdatKsted,
            long kstedNr, bool oppdatProd, long jobbNr)
        {
            if (kategoriNr <= 0 || resMin <= 0)
            {
                return;
            }

            if (oppdatMonst)
            {
                CreateDailyResultEntry(0L, kategoriNr, (double)resMin / 60, resMin, false, 0, 0, false, false, 0,
                    _results);
            }

            // Only a negative number is taken as a cost center, so a 0 from a failed lookup is
            // ignored even when the flag is set.
            if (oppdatKsted && kstedNr < 0)
            {
                CreateDailyResultEntry(kstedNr, kategoriNr, (double)resMin / 60, resMin, false, 0, 0, false, false, 0,
                    _results);
            }

            if (oppdatProd && jobbNr > 0)
            {
                CreateDailyResultEntry(jobbNr, kategoriNr, (double)resMin / 60, resMin, false, 0, 0, false, false, 0,
                    _results);
            }
        }

        /// <summary>
        /// Books the whole duration to the category of the zone containing the attendance start
        /// (FraKlokke at or before, TilKlokke after). Nothing is written when no zone contains the
        /// start.
        /// </summary>
        private void CreateResultsWhenStartZoneOptionIsUsed(OvertidsKodeCargo otKode, DateTime oppmoteStart,
            int varighet, bool oppdatKsted, long kstedNr, bool oppdatProd, long jobbNr)
        {
            var starterSoneHarRad = _calculationStaticList.Find(x =>
                x.FraKlokke <= oppmoteStart && x.TilKlokke > oppmoteStart);
            if (starterSoneHarRad == null)
            {
                return;
            }

            // An unset OtOverTilKat (int.MinValue) is treated as 0. A 0 means overtime mode, and
            // any other value is a separate category that also receives the full duration.
            var originalKategori = otKode.OtOverTilKat;
            if (originalKategori == int.MinValue)
            {
                originalKategori = 0;
            }

            var isOvertime = originalKategori == 0;
            var katNr = starterSoneHarRad.KaregoriNr;

            // Zone categories 1 and 20 are remapped. Outside overtime mode they become 5. In
            // overtime mode they become the zone's NormOverTil when overtime zone rules exist, or
            // else the code's KatINorm.
            if (katNr == 1 || katNr == 20)
            {
                if (!isOvertime)
                {
                    katNr = 5;
                }
                else
                {
                    katNr = _otRuleZoneList?.Count > 0 ? starterSoneHarRad.NormOverTil : otKode.KatINorm;
                }
            }
            else if (!isOvertime)
            {
                // Outside overtime mode other zone categories are shifted down by 6. Example: zone
                // category 12 becomes 6.
                katNr -= 6;
            }

            // Mustering entries depend on the code's own OppdatMonst, while cost center and job
            // entries depend on the flags passed in.
            if (otKode.OppdatMonst == 1)
            {
                if (!isOvertime)
                {
                    //Hele varigheten som overtid, brukes for Stat og tot
                    CreateDailyResultEntry(0L, originalKategori, (double)varighet / 60, varighet, false, 0, 0, false, false, 0,
                        _results);
                }

                //Hele varigheten for overtimekategori (alderskategori)
                CreateDailyResultEntry(0L, katNr, (double)varighet / 60, varighet, false, 0, 0, false, false, 0, _results);
            }

            if (oppdatKsted)
            {
                if (!isOvertime)
                {
                    CreateDailyResultEntry(kstedNr, originalKategori, (double)varighet / 60, varighet, false, 0, 0, false, false, 0,
                        _results);
                }
                CreateDailyResultEntry(kstedNr, katNr, (double)varighet / 60, varighet, false, 0, 0, false, false, 0,
                    _results);
            }

            if (!oppdatProd)
            {
                return;
            }

            if (!isOvertime)
            {
                CreateDailyResultEntry(jobbNr, originalKategori, (double)varighet / 60, varighet, false, 0, 0, false, false,
                    0, _results);
            }

            CreateDailyResultEntry(jobbNr, katNr, (double)varighet / 60, varighet, false, 0, 0, false, false,
                0, _results);
        }

        /// <summary>
        /// Spreads the attendance over the zones ending after its start, in list order. Each zone
        /// takes the minutes from the running start to the zone end, capped at what remains. The
        /// running start then moves to that zone end, so any gap between zones is counted into the
        /// later zone. Minutes left when the zones run out get no zone result.
        /// </summary>
        private void CreateResultsWhenFollowZonesOptionIsUsed(OvertidsKodeCargo overtimeCode,
            DateTime attendanceStart, int attendanceDuration, bool updateCostCenter, long costCenterId,
            bool updateProduction, long jobId)
        {
            var relevantSoner =
                _calculationStaticList.Where(x => x.TilKlokke > attendanceStart).ToList();

            var attendanceMinutesUsed = 0;
            var startTimForOvertimeZone = attendanceStart;
            var originalKategori = overtimeCode.OtOverTilKat;
            if (originalKategori == int.MinValue)
            {
                originalKategori = 0;
            }
            var isOvertime = originalKategori == 0;

            // Outside overtime mode the whole duration is first booked once to the code's own
            // category, before the per-zone split.
            if (!isOvertime)
            {
                if (overtimeCode.OppdatMonst == 1)
                {
                    CreateDailyResultEntry(0L, originalKategori, (double)attendanceDuration / 60,
                        attendanceDuration, false, 0, 0, false, false, 0, _results);
                }

                if (updateCostCenter)
                {
                    CreateDailyResultEntry(costCenterId, originalKategori, (double)attendanceDuration / 60,
                        attendanceDuration, false, 0, 0, false, false, 0, _results);
                }

                if (updateProduction)
                {
                    CreateDailyResultEntry(jobId, originalKategori, (double)attendanceDuration / 60,
                        attendanceDuration, false, 0, 0, false, false, 0, _results);
                }
            }

            foreach (var soneRow in relevantSoner)
            {
                // A SluttDag of 99 gives the zone a full day of 1440 minutes, so the cap below
                // leaves it all the remaining minutes.
                var minutesInThisZone = soneRow.SluttDag == 99
                    ? 1440
                    : (int)(soneRow.TilKlokke - startTimForOvertimeZone).TotalMinutes;

                var katNr = soneRow.KaregoriNr;
                if (katNr == 1 || katNr == 20)
                {
                    if (!isOvertime)
                    {
                        katNr = 5;
                    }
                    else if (_otRuleZoneList?.Count > 0)
                    {
                        katNr = soneRow.NormOverTil;
                    }
                    else
                    {
                        katNr = overtimeCode.KatINorm;
                        if (katNr == int.MinValue)
                        {
                            // Without an overtime-rule zone list and with no KatINorm set,
                            // normal-time zones fall back to category 11.
                            katNr = 11; //Hvis ikke overtidskoden har oppgitt en kategori for normal overtid...
                        }
                    }
                } else if (!isOvertime)
                {
                    katNr -= 6;
                }

                // Example: start 15:00 and 180 minutes, with zones ending 16:00 and 22:00, give 60
                // minutes, then 360 capped to the remaining 120.
                var minutesToBeUsed = attendanceMinutesUsed + minutesInThisZone >= attendanceDuration
                    ? attendanceDuration - attendanceMinutesUsed
                    : minutesInThisZone;
                // Rounding is called with kunVanlig true, so rest-mode rounding leaves the minutes
                // unchanged here.
                var roundedMinutes = uof_avrundOppmoteRes(katNr, minutesToBeUsed, updateCostCenter, costCenterId,
                    updateProduction, jobId, true);

                if (overtimeCode.OppdatMonst == 1)
                {
                    CreateDailyResultEntry(0L, katNr, (double)roundedMinutes / 60, roundedMinutes, false, 0, 0, false, false,
                        0, _results);
                }

                if (updateCostCenter)
                {
                    CreateDailyResultEntry(costCenterId, katNr, (double)roundedMinutes / 60,
                        roundedMinutes, false, 0, 0, false, false, 0, _results);
                }

                if (updateProduction)
                {
                    CreateDailyResultEntry(jobId, katNr, (double)roundedMinutes / 60, roundedMinutes, false, 0, 0, false,
                        false, 0, _results);
                }

                // Progress counts the rounded minutes, so rounding up or down changes how much is
                // left for later zones.
                attendanceMinutesUsed += roundedMinutes;
                startTimForOvertimeZone = soneRow.TilKlokke;

                if (attendanceMinutesUsed >= attendanceDuration)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Rounds result minutes using the rounding scheme selected by the mustering scheme's
        /// RoundingRule. It returns the minutes unchanged for a non-positive category or minute
        /// count.
        /// </summary>
        private int uof_avrundOppmoteRes(int kategoriNr, int resMin, bool medKsted, long kstedNr, bool medProd,
            long jobbNr, bool kunVanlig)
        {
            var minAfterRounding = resMin;
            if (kategoriNr <= 0 || resMin <= 0)
            {
                return minAfterRounding;
            }

            var roundingDefinition = _calculationSchemeContentMusteringScheme.RoundingRule;
            var roundingItem = _globalData.BerAvrundingListe[roundingDefinition];
            var roundingRule = 0;
            var resultRestLimit = 0;
            // In rest mode the part beyond whole multiples of a limit is split off into category
            // Ot1Overtil. Callers passing kunVanlig true get the minutes unchanged.
            if (roundingItem.MedRest == 1)
            {
                if (kunVanlig)
                {
                    return minAfterRounding;
                }

                // Only the time of day of the stored value counts. Example: 00:30 gives a limit of
                // 30 minutes.
                resultRestLimit = (int)roundingItem.BerAvrOvertid.TimeOfDay.TotalMinutes;
                if (resultRestLimit <= 0)
                {
                    return minAfterRounding;
                }

                // Example: 100 minutes with a 30-minute limit give 3 whole limits and a rest of
                // 10.
                int wholeRestLimits = resMin / resultRestLimit;
                int resRest = resMin - wholeRestLimits * resultRestLimit;

                if (resRest <= 0)
                {
                    return minAfterRounding;
                }

                int OT1OVERTIL = roundingItem.Ot1Overtil;

                if (OT1OVERTIL <= 0)
                {
                    return minAfterRounding;
                }

                CreateDailyResultEntry(0L, OT1OVERTIL, (double)resRest / 60, resRest, false, 0, 0, false, false, 0,
                    _results);
                // Continuing the example, 10 minutes go to Ot1Overtil on mustering and 90 are
                // returned for the original category.
                minAfterRounding = resMin - resRest;
                // For Ot1Overtil 2 or 4 the rest is written to mustering only and never to the
                // cost center or job.
                if (OT1OVERTIL == 2 || OT1OVERTIL == 4) // 2: Lagre som alder 0 - 5 år
                {
                    return minAfterRounding;
                }

                // 4: Lagre som alder 20 - år
                if (medKsted)
                {
                    // The rest is also booked to the cost center and job when their flags are set,
                    // using the keys as passed in.
                    CreateDailyResultEntry(kstedNr, OT1OVERTIL, (double)resRest / 60, resRest, false, 0, 0, false, false,
                        0, _results);
                }

                if (medProd)
                {
                    CreateDailyResultEntry(jobbNr, OT1OVERTIL, (double)resRest / 60, resRest, false, 0, 0, false, false, 0,
                        _results);
                }
            }
            else
            {
                // Outside rest mode the rule and limit depend on the category range: 1 and 98 use
                // the general values, 4 to 20 the overtime values and 100 to 199 the extras
                // values. Any other category passes 0 and 0 to avrundRes.
                if (kategoriNr == 1 || kategoriNr == 98)
                {
                    roundingRule = (int)roundingItem.BerAvrGenerell.TimeOfDay.TotalMinutes;
                    resultRestLimit = (int)roundingItem.BerAvrGenerellGrense.TimeOfDay.TotalMinutes;
                }

                if (kategoriNr >= 4 && kategoriNr <= 20)
                {
                    roundingRule = (int)roundingItem.BerAvrOvertid.TimeOfDay.TotalMinutes;
                    resultRestLimit = (int)roundingItem.BerAvrOvertidGrense.TimeOfDay.TotalMinutes;
                }

                if (kategoriNr >= 100 && kategoriNr <= 199)
                {
                    roundingRule = (int)roundingItem.BerAvrTillegg.TimeOfDay.TotalMinutes;
                    resultRestLimit = (int)roundingItem.BerAvrTilleggGrense.TimeOfDay.TotalMinutes;
                }

                minAfterRounding = avrundRes(resMin, roundingRule, resultRestLimit);
            }

            return minAfterRounding;
        }

        /// <summary>
        /// Returns the whole minutes between the two times, truncated toward zero by the cast.
        /// Example: 08:00 to 09:45:30 gives 105.
        /// </summary>
        private static int GetAttendanceTime(DateTime startTime, DateTime endTime)
        {
            return (int)endTime.Subtract(startTime).TotalMinutes;
        }

        /// <summary>
        /// Finds the attendance around one overtime registration, and the cost center registered
        /// inside it. Start, end and cost center are taken from registrations with the same
        /// overtime code. It returns false, with kstedNr 0, when no start is found.
        /// </summary>
        private bool GetAttendanceStartAndEnd(BerStemplingerRad otRad, out DateTime oppmoteStart, out DateTime oppmoteSlutt,
            out long kstedNr)
        {
            // The start is the latest B1 before the overtime registration, or DateTime.MinValue
            // when there is none.
            oppmoteStart = _registrationsWithOvertimeAndAbsenceInfo.OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .LastOrDefault(x => x.StemplingsData.RegistrationType == "B1" &&
                                    x.StemplingsData.RegistrationDateAndTime <
                                    otRad.StemplingsData.RegistrationDateAndTime && x.StemplingsData.RegistrationOvertimeCode ==
                                    otRad.StemplingsData.RegistrationOvertimeCode)?.StemplingsData.RegistrationDateAndTime ??
                          DateTime.MinValue;
            // The seconds are dropped so the start lies on a whole minute. The end isn't truncated
            // this way.
            oppmoteStart = oppmoteStart.AddSeconds(-oppmoteStart.Second);

            // The end is the earliest B2 or B5 after the overtime registration. Without one it
            // falls back to the time of the list's last registration, so the list must not be
            // empty when this runs.
            oppmoteSlutt = _registrationsWithOvertimeAndAbsenceInfo.OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                .FirstOrDefault(x =>
                    (x.StemplingsData.RegistrationType == "B2" || x.StemplingsData.RegistrationType == "B5") &&
                    x.StemplingsData.RegistrationDateAndTime > otRad.StemplingsData.RegistrationDateAndTime &&
                    x.StemplingsData.RegistrationOvertimeCode == otRad.StemplingsData.RegistrationOvertimeCode)
                ?.StemplingsData.RegistrationDateAndTime ??
                           _registrationsWithOvertimeAndAbsenceInfo[_registrationsWithOvertimeAndAbsenceInfo.Count - 1]
                               .StemplingsData.RegistrationDateAndTime;

            kstedNr = 0;

            if (oppmoteStart == DateTime.MinValue)
            {
                return false;
            }

            var start = oppmoteStart;
            var slutt = oppmoteSlutt;

            // The last KS strictly inside the attendance gives the cost center, negated to follow
            // the negative cost center convention, or 0 when there is none.
            kstedNr = _registrationsWithOvertimeAndAbsenceInfo.LastOrDefault(x =>
                x.StemplingsData.RegistrationType == "KS" && x.StemplingsData.RegistrationDateAndTime > start &&
                x.StemplingsData.RegistrationDateAndTime < slutt)?.StemplingsData.RegistrationCostCenterId * -1 ?? 0;

            return true;
        }
    }
}
