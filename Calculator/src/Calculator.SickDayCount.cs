/*
 * Works out, for each calculation date (BerDato), which absence applies to the position and keeps
 * a running sick-day number from one calculation date to the next. uof_HentSkoftHelligdag resets
 * the per-date flags and then sets them in a fixed order: fixed absence first, then sickness or
 * the wage group's Skoft code, then holiday. uof_hjelpeKategori decides whether the date is a sick
 * date. If it is, it starts the count (StartIntialCountOfSickLeave) or continues it
 * (ContinueCountOfSickLeave); if not, it records the date as a vacation or non-sick day. These
 * paths share _sickDayNumber, _lastDateOfSickLeave, _newSickLeaveIncident and the tracked vacation
 * span, and they rebuild the number from earlier calculated absences and vacations through
 * FindPreviousCalculatedAbsence and uof_nyttTilfelleSykFerieSyk. Result rows are written into
 * _temporaryResultsList, where an absence category number is its absence code plus 1000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;

namespace Calculator
{
    public partial class Calculator
    {

        #region Private methods

        /// <summary>
        /// Adds one result row for the absence category, capped at availableTime, and returns the
        /// minutes that did not fit. For example, a request of 480 with 300 available writes a
        /// 300-minute (5.0 hour) row and returns 180. A request of 240 with 300 available writes
        /// 240 and returns 0. The code is looked up at categoryId - 1000, so categoryId must be an
        /// absence category number.
        /// </summary>
        private int CreateFixedAbsenceResult(BerBeregningCargo rowFoundId, int categoryId,
            int resultInMinutes,
            int availableTime, bool isFlexResult, bool isOtZone)
        {
            // Zone and time type stay 0 when no matched row is given. tileggertidstypeno is never
            // changed from 0 here.
            int zoneno = 0;
            int bertidstypeno = 0;
            int tileggertidstypeno = 0;
            FravaerskodeCargo absenceCode = _globalData.FravaerskodeListe[categoryId - 1000];

            if (rowFoundId != null)
            {
                zoneno = rowFoundId.SoneNr;
                bertidstypeno = rowFoundId.BerTidsTypeNr;
            }


            // flexMinutes takes the requested minutes before the cap is applied, so in the capped
            // branch it holds the full request.
            int flexMinutes = 0;
            if (isFlexResult)
            {
                flexMinutes = resultInMinutes;
            }

            if (availableTime >= resultInMinutes)
            {
                _temporaryResultsList.Add(new IdsStempParTempRad(0, categoryId,
                    resultInMinutes / 60d, resultInMinutes, bertidstypeno, 0, 0, 0, zoneno, flexMinutes, 0, 0, 0, 0
                    , tileggertidstypeno, 0));

                // Only codes whose OppdaterNormaltid is above 0 also add the minutes to normal
                // time. A null code compares as false and skips this step.
                if (absenceCode?.OppdaterNormaltid > 0)
                {
                    uof_normaltidFastFravaer(resultInMinutes, zoneno, bertidstypeno, isOtZone);
                }

                resultInMinutes = 0;
            }
            else
            {
                _temporaryResultsList.Add(new IdsStempParTempRad(0, categoryId,
                    availableTime / 60d, availableTime, bertidstypeno, 0, 0, 0, zoneno, flexMinutes, 0, 0, 0, 0,
                    tileggertidstypeno, 0));


                if (absenceCode?.OppdaterNormaltid > 0)
                {
                    uof_normaltidFastFravaer(availableTime, zoneno, bertidstypeno, isOtZone);
                }

                // The leftover is returned so the caller can place it elsewhere.
                resultInMinutes -= availableTime;
            }

            return resultInMinutes;
        }

        /// <summary>
        /// Adds minutes to the normal-time row for the zone: category 1, or 11 when the sone flag
        /// is set. The match ignores bertidsTypeNr, so an existing row keeps its own time type.
        /// Hours are recomputed from the summed minutes. For example, an existing 120 plus 90 gives
        /// 210 minutes and 3.5 hours.
        /// </summary>
        private void uof_normaltidFastFravaer(int resMinutter, int soneNr, int bertidsTypeNr, bool sone)
        {
            int kategoriNr = 1;

            if (sone)
            {
                kategoriNr = 11;
            }

            // At most one normal-time row per job 0, category and zone is kept, because later
            // minutes merge into the first match.
            var linje = _temporaryResultsList.FirstOrDefault(x => x.JobbNr == 0 && x.KategoriNr == kategoriNr && x.SoneNr == soneNr);

            if (linje != null)
            {
                linje.ResultatMin += resMinutter;
                linje.Resultat = linje.ResultatMin / 60.0;
            }
            else
            {
                _temporaryResultsList.Add(new IdsStempParTempRad(0, kategoriNr,
                    resMinutter / 60.0,
                    resMinutter, bertidsTypeNr, 0, 0, 0, soneNr, 0, 0, 0, 0, 0, 0, 0));
            }
        }

        /// <summary>
        /// Writes the worked share of a partly sick day as a category 68 entry. With 40% sick leave
        /// and workhoursLength 450, the work share is 60% and the entry is 270 minutes (4.5 hours).
        /// The cast truncates, so 451 at 60% gives 270, not 270.6.
        /// </summary>
        private void GenerateFixedAttendanceTimeForPartlySick(long jobNr, double sickleavePercentage,
             int workhoursLength)
        {
            var workPercentage = 100 - sickleavePercentage;

            // At 100% sick leave or more, no attendance is left to record.
            if (workPercentage <= 0)
            {
                return;
            }

            var fixedTimeAllowed = true;
            if (IsAllDayPlannedAbsenceOnDate(BerDato))
            {
                var plannedAbsenceInfo = GetPlannedAbsenceDetailsOnDate(BerDato);

                // The planned-absence code id is used directly as the key, with no 1000 offset. An
                // all-day planned absence whose code does not update normal time suppresses the
                // entry.
                if (_globalData.FravaerskodeListe[plannedAbsenceInfo.PlannedAbsenceCodeId]
                        .OppdaterNormaltid == 0)
                {
                    fixedTimeAllowed = false;
                }
            }

            if (fixedTimeAllowed)
            {
                // A zero or negative day length produces no entry.
                if (workhoursLength > 0)
                {
                    var fixedAttendancetimeMinutes = (int)(workhoursLength * workPercentage / 100);

                    CreateDailyResultEntry(jobNr, 68, fixedAttendancetimeMinutes / 60d, fixedAttendancetimeMinutes, false,
                    0, 0, false, false, Int32.MinValue, _results);
                }
            }
        }

        /// <summary>
        /// Must run before the day's sick and absence handling, because it sets all the flags that
        /// handling reads. The five flags are cleared first so nothing carries over from the
        /// previous date. _partlySickAbsenceCode and _flexBasis are only assigned when the date is
        /// sick, so on other dates they keep their earlier values.
        /// </summary>
        private void uof_HentSkoftHelligdag()
        {
            _absenteeismAbsenceCode = null;
            _isTentativeSick = false;
            _useHourlyWageRuleForSickLeave = false;
            _isHoliday = false;
            _isFullTimeSick = false;

            // Gjøres først slik at fastFravaer vil bli registrert om forkjelig....
            SjekkOmFastFravaer();

            // Spesialhåndtering av syk...
            FravaerskodeCargo sykeKode;
            Boolean fleksFlagg;
            Double prosentVerdi;
            // A tentative sick code marks the day as tentative only: it is not partly sick and no
            // absenteeism code is set. Any other sick code also becomes the absenteeism code.
            if (uof_ErSyk(out sykeKode, out fleksFlagg, out prosentVerdi))
            {
                _partlySickAbsenceCode = sykeKode;
                if (_partlySickAbsenceCode.FravaerskodeNr == _tentativeSickCode)
                {
                    _isTentativeSick = true;
                    _partlySick = false;
                }
                else
                {
                    _absenteeismAbsenceCode = _partlySickAbsenceCode;
                    _partlySick = true;
                    // A percentage equal to 100 within the library's tolerance counts as full-time
                    // sick. The flex flag on the deviation turns into a flex basis of -1, and 0
                    // when the flag is not set.
                    if (SupportLibrary.Extensions.DoubleExtensions.IsEqualToWithinTolerance(prosentVerdi, 100))
                    {
                        _isFullTimeSick = true;
                    }

                    _flexBasis = fleksFlagg ? -1 : 0;
                }

                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Is sick. Sick code: {_partlySickAbsenceCode.FravaerskodeNr}. Fleks basis: {_flexBasis}");
            }
            else
            {
                _partlySick = false;
                // When the day is not sick, the absenteeism code comes from the wage group instead
                // and may be null.
                _absenteeismAbsenceCode = HentSkoftkodeFraLonnsgruppe();
            }
            SjekkOmHelligdag();
        }

        /// <summary>
        /// Looks for the first deviation of type "F" that covers BerDato. A TilDato equal to the
        /// WinTid minimum-date constant means the deviation has no end. The code is looked up by
        /// AvvikNr with no 1000 offset. When nothing matches, it returns false with a null code,
        /// false flag and 0 percent.
        /// </summary>
        private bool uof_ErSyk(out FravaerskodeCargo sykeKode, out Boolean fleksFlagg, out Double prosentVerdi)
        {
            var erSyk = false;
            sykeKode = null;
            fleksFlagg = false;
            prosentVerdi = 0;
            var ansattAvvik =
                _positionData.AnsattAvvikListe.Find(
                    x => x.AvvikType == "F" && x.FraDato <= BerDato && (x.TilDato >= BerDato || x.TilDato == SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID()));
            if (ansattAvvik != null)
            {
                erSyk = true;
                sykeKode = _globalData.FravaerskodeListe[ansattAvvik.AvvikNr];
                fleksFlagg = ansattAvvik.AvvikFlagg;
                prosentVerdi = ansattAvvik.AvvikVerdi;
            }

            return erSyk;
        }

        /// <summary>
        /// Collects every deviation of type "A" that covers BerDato, using the same open-end rule
        /// as the sick lookup. _statutoryLeave is true when at least one is found.
        /// </summary>
        private void SjekkOmFastFravaer()
        {
            _statutoryLeaveList = _positionData.AnsattAvvikListe.FindAll(
                x => x.FraDato <= BerDato && (x.TilDato >= BerDato || x.TilDato == SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID()) && x.AvvikType == "A");

            _statutoryLeave = _statutoryLeaveList.Any();

            Log.Debug($"Calculation PositionId: {PositionId} on date: {BerDato}. With fastFravaer - fixedAbsence: {_statutoryLeave}");
        }

        /// <summary>
        /// Returns null when the wage group's Skoft code number is 0 or Int32.MinValue. Otherwise
        /// it searches the code list's values by FravaerskodeNr rather than by key.
        /// </summary>
        private FravaerskodeCargo HentSkoftkodeFraLonnsgruppe()
        {
            var skoftkodeNr = _wageGroup.FravaerskodeNrSkoft;
            if (skoftkodeNr == 0 || skoftkodeNr == Int32.MinValue)
            {
                return null;
            }

            var skoft =
                _globalData.FravaerskodeListe.Values.FirstOrDefault(
                    x => x.FravaerskodeNr == skoftkodeNr).DeepCopy();

            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Skoft code {skoftkodeNr}");
            return skoft;
        }

        /// <summary>
        /// _holidayType is -1 when the date is missing from the year calendar. A HellType above 0
        /// marks a holiday. A missing date only logs, so _isHoliday keeps the false set by
        /// uof_HentSkoftHelligdag.
        /// </summary>
        private void SjekkOmHelligdag()
        {
            // Sjekker om dagen er en helligdag
            _holidayType = -1;
            var dag = _globalData.AarsKalender.Values.FirstOrDefault(x => x.Dato == BerDato);

            if (dag != null)
            {
                _holidayType = dag.HellType;
                if (_holidayType > 0)
                {
                    _isHoliday = true;

                    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Statutory holiday. Type: {_holidayType}");
                }
                else
                {
                    _isHoliday = false;
                }
            }
            else
            {
                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Date not found in YearCalendar!?");
            }
        }

        /// <summary>
        /// Sets the sick-day number on the first sick date of a count, which is when _sickDayNumber
        /// is 0 or below. If an earlier calculated sick absence exists and the employer period has
        /// passed since it ended, the number is rebuilt with any vacation in between. If that
        /// period has not passed, numbering continues from the earlier absence. With no earlier
        /// absence, it takes the number of an ongoing calculated absence or counts days from the
        /// absence start.
        /// </summary>
        private void StartIntialCountOfSickLeave()
        {
            int sickCodeNumber = -1;

            DateTime sickLeaveStartDate = DateTime.MinValue;
            DateTime sickLeaveEndDate = DateTime.MinValue;

            HashSet<int> sickAbsenceCodes = GetSelfDeclaredAndSickLeaveCodes();

            DateTime currentAbsenceStartDate = FindCurrentAbsenceStartDate(BerDato);

            if (FindPreviousCalculatedAbsence(BerDato, sickAbsenceCodes, ref sickLeaveStartDate,
                    ref sickLeaveEndDate, ref sickCodeNumber))
            {
                if (IsEmployerPeriodPassedSincePreviousSickLeave(sickLeaveEndDate, currentAbsenceStartDate))
                {
                    AdjustSickDayNumberIfAffectedByVacation(sickLeaveEndDate, sickCodeNumber, currentAbsenceStartDate);
                }
                else
                {
                    SetCorrectSickDayNumberBasedOnEarlierAbsenceInSameIncidentOnBeginningOfCalculation(sickLeaveEndDate,
                        sickCodeNumber);
                }
            }
            else
            {
                var hasCalculationStartedInSickLeave =
                    FindOngoingCalculatedAbsence(BerDato, sickAbsenceCodes, ref sickCodeNumber);
                _sickDayNumber = hasCalculationStartedInSickLeave ? sickCodeNumber : NumberOfDaysInAbsenceOnCalculationStartDate();
            }

            // Marks today as the last sick date and clears the new-incident flag, so the next sick
            // date is handled by ContinueCountOfSickLeave.
            _lastDateOfSickLeave = BerDato;
            _newSickLeaveIncident = false;
        }

        /// <summary>
        /// Counts the days from the start of the covering sick deviation up to BerDato. It skips
        /// free days only until the first work day; after that, every day counts. The start is
        /// BerDato minus the calendar count, which is the day before the absence, because the loop
        /// advances before it checks. If Saturday and Sunday are free, an absence from Thursday
        /// gives 5 on Monday, and an absence from Saturday gives 1 on Monday.
        /// </summary>
        private int NumberOfDaysInAbsenceOnCalculationStartDate()
        {
            int fraworkdaysSinceAbsenceStart = NumberOfSickDaysFromAbsenceStartToCalculationDate();
            var syketilfelleFraDato = BerDato.AddDays(-fraworkdaysSinceAbsenceStart);
            int workDays = 0;
            while (syketilfelleFraDato < BerDato)
            {
                syketilfelleFraDato = syketilfelleFraDato.AddDays(1);
                if (!uof_erFridag(syketilfelleFraDato) || workDays != 0)
                {
                    workDays++;
                }
            }

            return workDays;
        }

        /// <summary>
        /// Advances the count on a later sick date. A pending new incident restarts at 1. The next
        /// calendar day adds one unless it falls in the absence's leading free days. After a longer
        /// gap, a passed employer period starts a new incident with vacation taken into account;
        /// otherwise the days in the gap are counted.
        /// </summary>
        private void ContinueCountOfSickLeave(int sickCode)
        {
            int sickCodeNumber = -1;

            DateTime sickLeaveStartDate = DateTime.MinValue;
            DateTime sickLeaveEndDate = DateTime.MinValue;
            HashSet<int> vacationCodes = GetVacationCodesList();

            if (_newSickLeaveIncident)
            {
                _sickDayNumber = 1;
                return;
            }

            // The difference in whole days; 1 means the previous sick date was yesterday.
            var daysBetweenLastDateOfSickLeaveAndCalculationDate = (BerDato - _lastDateOfSickLeave).Days;

            if (daysBetweenLastDateOfSickLeaveAndCalculationDate == 1)
            {
                if (!ShouldSkipFirstDaysOfTheSickLeave())
                {
                    _sickDayNumber++;
                }
            }
            else if (IsEmployerPeriodPassedSincePreviousSickLeave(_lastDateOfSickLeave,
                         BerDato))
            {
                // The vacation codes, not sick codes, drive this lookup, and the ref locals
                // receive the vacation range found.
                HandleNewSickLeaveIncident(vacationCodes, ref sickCodeNumber, ref sickLeaveStartDate,
                    ref sickLeaveEndDate);
            }
            else
            {
                SetCorrectSickDayNumberAfterGapInTheAbsence(sickCode, daysBetweenLastDateOfSickLeaveAndCalculationDate);
            }

            // Always set to today, which also covers the free-day branch of
            // HandleNewSickLeaveIncident that leaves it unchanged.
            _lastDateOfSickLeave = BerDato;
        }

        /// <summary>
        /// True when BerDato falls in the run of free days at the start of the deviation covering
        /// it. For example, if an absence starts on Saturday and the weekend is free, Saturday and
        /// Sunday return true and Monday returns false. The lookup takes the first deviation of any
        /// type and has no open-end rule. An absence that directly follows an earlier one never
        /// skips.
        /// </summary>
        private bool ShouldSkipFirstDaysOfTheSickLeave()
        {
            var erfristilfelle = new List<DateTime>();
            var currentAbsence =
                _positionData.AnsattAvvikListe.Find(x => x.FraDato <= BerDato && x.TilDato >= BerDato);

            if (currentAbsence != null)
            {
                if (IsSickLeaveDirectlyFollowingPreviousSickLeave(currentAbsence))
                {
                    return false;
                }

                for (DateTime s = currentAbsence.FraDato; uof_erFridag(s) && s <= BerDato; s = s.AddDays(1))
                {
                    erfristilfelle.Add(s);
                }
            }

            return erfristilfelle.Contains(BerDato);
        }

        /// <summary>
        /// True when any deviation ends the day before this absence starts, or when the last
        /// calculated sick absence found in history ends that day.
        /// </summary>
        private bool IsSickLeaveDirectlyFollowingPreviousSickLeave(AnsattAvvikCargo currentSickAbsence)
        {
            DateTime sjekkDato = DateTime.MinValue;
            DateTime oldAbsenceEndDate = DateTime.MinValue;
            int syketi = -1;
            if (_positionData.AnsattAvvikListe.Find(x => x.TilDato == currentSickAbsence.FraDato.AddDays(-1)) != null)
            {
                return true;
            }

            var sickAbsenceCodes = GetSelfDeclaredAndSickLeaveCodes();
            FindPreviousCalculatedAbsence(BerDato, sickAbsenceCodes, ref sjekkDato, ref oldAbsenceEndDate, ref syketi);

            if (oldAbsenceEndDate > DateTime.MinValue)
            {
                return oldAbsenceEndDate == currentSickAbsence.FraDato.AddDays(-1);
            }

            return false;
        }

        /// <summary>
        /// A negative number means no count has started, so the state is taken from earlier
        /// calculated absences. Otherwise vacation dates are tracked: the first one fixes the start
        /// and each later one moves the end. HandleNewSickLeaveIncident uses that span.
        /// </summary>
        private void CalculateAbsenceThatIsNotASickDay()
        {
            if (_sickDayNumber < 0)
            {
                SetSickVariablesForFirstDayOfCalculation();
            }
            // kontinuerlig sjekk om last day of sick leave was a vacation
            else if (IsVacationOnCalculationDate())
            {
                if (_vacationStartDate == DateTime.MinValue)
                {
                    _vacationStartDate = BerDato;
                }

                _vacationEndDate = BerDato;
            }
        }

        /// <summary>
        /// Returns whether BerDato counts as a sick date, and passes out the code found. By
        /// operator precedence the test is (in a sick period and not on vacation) or self-declared
        /// sick. sickCode keeps 0 when only the self-declared test holds.
        /// </summary>
        private bool uof_hjelpeKategori(out int sickCode)
        {
            var usedForCalculation = false;
            var allSickCodes = GetSelfDeclaredAndSickLeaveCodes();
            sickCode = 0;

            if (IsCalculationDateInASickLeavePeriod(allSickCodes, BerDato, ref sickCode) && !IsVacationOnCalculationDate() || IsSelfDeclaredSickLeaveOnCalculationDate() ) 
            {
                usedForCalculation = true;
                // Any code other than the treatment-days code clears the treatment-only flag for
                // the rest of the count.
                if (sickCode != _treatmentDaysCode)
                {
                    _onlyTreatmentDays = false;
                }

                // 0 and -1 both start a fresh count. A positive number is continued.
                if (_sickDayNumber <= 0)
                {
                    StartIntialCountOfSickLeave();
                }
                else
                {
                    ContinueCountOfSickLeave(sickCode);
                }

                // The check against earlier sick days runs at most once per count, and only while
                // the flag is still set.
                if (_onlyTreatmentDays && !_treatmentDaysChecked)
                {
                    _onlyTreatmentDays = OnlyTreatmentDaysInSickleave();
                    _treatmentDaysChecked = true;
                }
            }
            else if (!_newSickLeaveIncident)
            {
                CalculateAbsenceThatIsNotASickDay();
            }

            return usedForCalculation;
        }

        /// <summary>
        /// Turns the vacation categories back into codes by subtracting 1000. A hash set is used,
        /// so equal categories collapse to one code.
        /// </summary>
        private HashSet<int> GetVacationCodesList()
        {
            int vacationCodeUsed = _vacationCategory - 1000;
            int vacationWOPayCodeUsed = _vacationWithoutPayCategory - 1000;
            var vacationCodes = new HashSet<int>()
            {
                vacationCodeUsed,
                vacationWOPayCodeUsed
            };
            return vacationCodes;
        }

        /// <summary>
        /// Runs on a non-sick date before any count has started. If an earlier sick absence lies
        /// within the employer period, its end date and number are carried over. The next sick date
        /// then continues from them and counts the gap. If no earlier sick absence exists, a new
        /// incident is flagged.
        /// </summary>
        private void SetSickVariablesForFirstDayOfCalculation()
        {
            DateTime syketilfelleFraDato = DateTime.MinValue;
            DateTime syketilfelleTilDato = DateTime.MinValue;
            int antDagerSyk = -1;
            if (FindPreviousCalculatedAbsence(BerDato, GetSelfDeclaredAndSickLeaveCodes(), ref syketilfelleFraDato,
                    ref syketilfelleTilDato, ref antDagerSyk))
            {
                if (IsEmployerPeriodPassedSincePreviousSickLeave(syketilfelleTilDato, BerDato))
                {
                    CheckNewSickLeaveAfterVacation(ref syketilfelleTilDato, ref antDagerSyk);
                }
                else
                {
                    _lastDateOfSickLeave = syketilfelleTilDato;
                    _sickDayNumber = antDagerSyk;
                }
            }
            else
            {
                _newSickLeaveIncident = true;
            }
        }

        /// <summary>
        /// Checks if a sick leave started soon after a vacation, or if the last sick leave/vacation is too far away to be included in the same incindent
        /// If the a sick leaeve happens quickly after a vacation period ended, it is assumed to be the same incindent and needs to be included in the total number of sick days
        /// </summary>
        private void CheckNewSickLeaveAfterVacation(ref DateTime sickToDate, ref int sickDayEndNumber)
        {
            var vacationCodesList = GetVacationCodesList();

            int sickCodeNumber = 0;
            DateTime vacationFromDate = DateTime.MinValue;
            DateTime vacationToDate = DateTime.MinValue;
            int lastDayInPrevAbsence = 0;

            if (FindPreviousCalculatedAbsence(BerDato, vacationCodesList, ref vacationFromDate, ref vacationToDate,
                    ref sickCodeNumber))
            {
                // This new incindent of vacation may now mean that the employer responsibility period is broken, if there is a multi day vacation, but the employer period are days not calendar days
                if (vacationToDate > sickToDate)
                {
                    /* if vacation days means that the employer responsibility period has been reached, and the sick day number is > 16 => we need to restart the sick leave to 1
                     * if the number of vacation days means that the employer responsibility period is passed somwhere in middle of the sick leave, then the sick day number is not changed */
                    uof_nyttTilfelleSykFerieSyk(sickToDate, vacationFromDate, vacationToDate, BerDato,
                        sickDayEndNumber, ref lastDayInPrevAbsence);

                    // The number comes from the vacation helper. The last sick date is set to the
                    // earlier absence's end, so the next gap is measured from there.
                    _sickDayNumber = lastDayInPrevAbsence;
                    _lastDateOfSickLeave = sickToDate;
                }
                else
                {
                    // A vacation that ended before the last sick date does not bridge the gap, so
                    // a new incident starts.
                    _newSickLeaveIncident = true;
                }
            }
            else
            {
                _newSickLeaveIncident = true;
            }
        }

        /// <summary>
        /// After a gap, a treatment-days code always adds exactly one. For other codes, each day
        /// strictly between the last sick date and today is walked until one pauses the count.
        /// Without a pause, all gap days plus today are added: last sick Friday and sick again
        /// Monday gives +3 when Saturday and Sunday do not pause. With a pause, only today is
        /// added, unless today is one of the absence's leading free days.
        /// </summary>
        private void SetCorrectSickDayNumberAfterGapInTheAbsence(int sickCode, int daysAfterPreviousSickLeave)
        {
            if (sickCode == _treatmentDaysCode)
            {
                _sickDayNumber++;
            }
            else
            {
                int countDays = 0;
                bool shouldTimeAfterPreviousSickLeaveCountPause = false;

                for (int i = 1; i < daysAfterPreviousSickLeave; i++)
                {
                    var checkDate = _lastDateOfSickLeave.AddDays(i);

                    shouldTimeAfterPreviousSickLeaveCountPause = ShouldCountBetween2SickLeavesBePaused(checkDate);

                    if (shouldTimeAfterPreviousSickLeaveCountPause)
                    {
                        break;
                    }

                    countDays++;
                }

                if (shouldTimeAfterPreviousSickLeaveCountPause)
                {
                    if (!ShouldSkipFirstDaysOfTheSickLeave())
                    {
                        _sickDayNumber++;
                    }
                }
                else
                {
                    _sickDayNumber += (countDays + 1);
                }
            }
        }

        /// <summary>
        /// Returns true, meaning pause, for any non-free day. A free day does not pause when it
        /// lies in a sick period, or when the results on the last sick date include a job-0 row in
        /// a self-declared sick category. That second check looks at the last sick date, not at
        /// sjekkDato.
        /// </summary>
        private bool ShouldCountBetween2SickLeavesBePaused(DateTime sjekkDato)
        {
            int sickCodeNumber = 0;
            if (uof_erFridag(sjekkDato))
            {
                var allSickCodes = GetSelfDeclaredAndSickLeaveCodes();

                bool currentDateInSickLeavePeriod =
                    IsCalculationDateInASickLeavePeriod(allSickCodes, sjekkDato, ref sickCodeNumber);

                if (currentDateInSickLeavePeriod)
                {
                    return false;
                }
                else if (_positionData.DagligResultatListe.TryGetValue(_lastDateOfSickLeave,
                             out var arbDatFravaer))
                {
                    var erBestemmelseDag = arbDatFravaer.Where(y => y.JobbNr == 0)
                        .Select(x => x.KategoriNr - 1000)
                        .Intersect(GetSelfdeclaredSickCodes()).Any();

                    if (erBestemmelseDag)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the number when a new sick period starts after the employer period has passed.
        /// The ref parameters receive the lookup's results. A vacation span tracked during this run
        /// takes precedence over one found in history, and the branch is entered when either
        /// exists.
        /// </summary>
        private void HandleNewSickLeaveIncident(HashSet<int> vacationCodes, ref int sickDayEndNumber,
            ref DateTime vacationFromDate, ref DateTime vacationToDate)
        {
            // is new sick leave incident adjusted for possible vacation 
            if (FindPreviousCalculatedAbsence(BerDato, vacationCodes, ref vacationFromDate, ref vacationToDate,
                    ref sickDayEndNumber) ||
                _vacationStartDate > DateTime.MinValue)
            {
                int lastDayInPrevAbsence = 0;

                if (_vacationStartDate > DateTime.MinValue)
                {
                    uof_nyttTilfelleSykFerieSyk(_lastDateOfSickLeave, _vacationStartDate, _vacationEndDate, BerDato,
                        _sickDayNumber, ref lastDayInPrevAbsence);

                    // On a work day, the count moves one past the carried number and the tracked
                    // vacation is cleared. On a free day, the carried number is kept without
                    // advancing.
                    if (!uof_erFridag(BerDato))
                    {
                        _sickDayNumber = lastDayInPrevAbsence + 1;
                        _lastDateOfSickLeave = BerDato;
                        _vacationStartDate = DateTime.MinValue;
                    }
                    else
                    {
                        _sickDayNumber = lastDayInPrevAbsence;
                    }
                }
                else if (vacationToDate > _lastDateOfSickLeave && _lastDateOfSickLeave > DateTime.MinValue)
                {
                    uof_nyttTilfelleSykFerieSyk(_lastDateOfSickLeave, vacationFromDate, vacationToDate, BerDato,
                        _sickDayNumber, ref lastDayInPrevAbsence);

                    _sickDayNumber = lastDayInPrevAbsence + 1;
                    _lastDateOfSickLeave = BerDato;
                }
                else
                {
                    _sickDayNumber = 1;
                    _lastDateOfSickLeave = BerDato;
                }
            }
            else
            {
                // no previous same absence type or vacation,  jf t134
                if (!uof_erFridag(BerDato))
                {
                    _sickDayNumber = 1;
                    _lastDateOfSickLeave = BerDato;
                }
                else
                {
                    _sickDayNumber = 0;
                }
            }
        }

        /// <summary>
        /// Counts calendar days, not work days, from the start of the covering sick deviation to
        /// BerDato inclusive. For example, an absence from the 3rd gives 3 on the 5th. Open-ended
        /// deviations are not matched here. With no deviation, a self-declared sick day gives 1 and
        /// anything else gives 0.
        /// </summary>
        private int NumberOfSickDaysFromAbsenceStartToCalculationDate()
        {
            var sickAbsenceCodes = GetSelfDeclaredAndSickLeaveCodes();
            int workDays = 0;

            var allCalendarDaysInSickLeave =
                _positionData.AnsattAvvikListe.Find(
                    x => x.FraDato <= BerDato && x.TilDato >= BerDato && sickAbsenceCodes.Contains(x.AvvikNr));

            if (allCalendarDaysInSickLeave == null)
            {
                if (IsSelfDeclaredSickLeaveOnCalculationDate())
                {
                    return 1;
                }
            }
            else
            {
                workDays = (BerDato - allCalendarDaysInSickLeave.FraDato).Days + 1;
            }

            return workDays;
        }

        /// <summary>
        /// Continues numbering from an earlier absence in the same incident. During the leading
        /// free days the earlier number is kept as it is. Otherwise the days from the first work
        /// day of the absence period covering BerDato are added. For example, an earlier 5, a
        /// period starting Saturday with Monday the first work day, and BerDato Wednesday gives 5 +
        /// 3 = 8. If the employer period has passed by the period's start, vacation is taken into
        /// account instead. With no period found, the count moves one past the earlier number.
        /// </summary>
        private void SetCorrectSickDayNumberBasedOnEarlierAbsenceInSameIncidentOnBeginningOfCalculation(DateTime sickToDate,
            int sickDayEndNumber)
        {
            if (ShouldSkipFirstDaysOfTheSickLeave())
            {
                _sickDayNumber = sickDayEndNumber;
                return;
            }

            var sykDag = _positionData.FravaerListe.Find(x => x.FravaerFraDato <= BerDato && x.FravaerTilDato >= BerDato);
            if (sykDag != null)
            {
                DateTime firstWorkDayInSickPeriod = GetFirstWorkDayInPeriod(new SupportLibrary.SupportLib.DateTimeInterval(sykDag.FravaerFraDato, sykDag.FravaerTilDato));

                var syktilfelleAntDager = (BerDato - firstWorkDayInSickPeriod).Days + 1;
                var syketilfelleFraDat = sykDag.FravaerFraDato;

                if (!IsEmployerPeriodPassedSincePreviousSickLeave(sickToDate, syketilfelleFraDat))
                {
                    _sickDayNumber = sickDayEndNumber + syktilfelleAntDager;
                }
                else
                {
                    NewSickLeaveAdjustedForVacation(sickToDate, syktilfelleAntDager, syketilfelleFraDat, sickDayEndNumber);
                }
            }
            else
            {
                _sickDayNumber = sickDayEndNumber + 1;
            }
        }

        /// <summary>
        /// Numbers a sick period that starts after the employer period has passed. Only a vacation
        /// that ended after the earlier sick end can link it to the earlier case.
        /// </summary>
        private void NewSickLeaveAdjustedForVacation(DateTime sickToDate, int thisIncidentNumberOfDays,
            DateTime thisIncidentFromDate, int sickDayEndNumber)
        {
            int sickDayNumber = 0;
            var vacationCodesList = GetVacationCodesList();
            DateTime vacationToDate = DateTime.MinValue;
            DateTime vacationFromDate = DateTime.MinValue;

            if (FindPreviousCalculatedAbsence(BerDato, vacationCodesList, ref vacationFromDate, ref vacationToDate,
                    ref sickDayNumber))
            {
                if (vacationToDate > sickToDate)
                {
                    int lastDayInPrevAbsence = 0;
                    /* if vacation days means that the employer responsibility period has been reached, and the sick day number is > 16 => we need to restart the sick leave to 1
                     * if the number of vacation days means that the employer responsibility period is passed somwhere in middle of the sick leave, then the sick day number is not changed */
                    uof_nyttTilfelleSykFerieSyk(sickToDate, vacationFromDate, vacationToDate,
                        thisIncidentFromDate, sickDayEndNumber, ref lastDayInPrevAbsence);

                    // A number carried over from the earlier case goes on with the days of this
                    // incident; a restarted count holds the days of this incident alone.
                    _sickDayNumber = (lastDayInPrevAbsence == sickDayEndNumber ? sickDayEndNumber : 0) + thisIncidentNumberOfDays;

                    return;
                }
                else
                {
                    // A vacation before the earlier sick end does not link the two, so this
                    // incident stands alone with at least 1 day.
                    _sickDayNumber = thisIncidentNumberOfDays > 0 ? thisIncidentNumberOfDays : 1;
                }
            }
            else
            {
                // With no vacation found, only this incident's days count, and the result may be
                // 0.
                _sickDayNumber = thisIncidentNumberOfDays;
            }
        }

        /// <summary>
        /// Returns the first non-free day in the interval, both ends included. When every day is
        /// free, it returns the end date.
        /// </summary>
        private DateTime GetFirstWorkDayInPeriod(SupportLibrary.SupportLib.DateTimeInterval dates)
        {
            for (DateTime i = dates.Start; i <= dates.End; i = i.AddDays(1))
            {
                if (!uof_erFridag(i))
                {
                    return i;
                }
            }

            return dates.End;
        }

        /// <summary>
        /// Used when the employer period has passed since the earlier sick absence. A vacation that
        /// ended after that absence lets uof_nyttTilfelleSykFerieSyk decide the carried number, and
        /// today is one past it. Otherwise the count is the calendar days of the current absence.
        /// </summary>
        private void AdjustSickDayNumberIfAffectedByVacation(DateTime previousSickToDate,
            int previouSickNumberOfDays, DateTime currentAbsenceStartDate)
        {
            int vacationCodeUsed = _vacationCategory - 1000;
            int vacationWOPayCodeUsed = _vacationWithoutPayCategory - 1000;
            var ferieKoder = new HashSet<int>()
            {
                vacationCodeUsed,
                vacationWOPayCodeUsed
            };
            DateTime feriTilDat = DateTime.MinValue;
            DateTime feriFraDat = DateTime.MinValue;

            bool vacationFound = false;
            int sickCodeNumber = 0;
            if (FindPreviousCalculatedAbsence(BerDato, ferieKoder, ref feriFraDat, ref feriTilDat, ref sickCodeNumber))
            {
                _sickDayNumber = 1;
                if (feriTilDat > previousSickToDate)
                {
                    //This new incindent of vacation may now mean that the employer responsibility period is broken, if 
                    // there is a multi day vacation, but the employer period are days not calendar days
                    int lastDayInPrevIncident = 0;
                    uof_nyttTilfelleSykFerieSyk(previousSickToDate, feriFraDat, feriTilDat, currentAbsenceStartDate,
                        previouSickNumberOfDays, ref lastDayInPrevIncident);

                    _sickDayNumber = lastDayInPrevIncident + 1;

                    vacationFound = true;
                }
            }

            if (!vacationFound)
            {
                _sickDayNumber = NumberOfSickDaysFromAbsenceStartToCalculationDate();
            }
        }

        /// <summary>
        /// Copies every result row whose category is a sick code plus 1000 into the given help
        /// category. Rows with a negative JobbNr are not used as sources. When cost centres are in
        /// use and the centre is above 0, a further copy is added whose JobbNr is the centre number
        /// negated. For example, centre 12 gives JobbNr -12.
        /// </summary>
        private void CreateEntiresForHelpCategoriesInStempParTemp(int category)
        {
            var allSickCodes = GetSelfDeclaredAndSickLeaveCodes();
            var costCenterToUseForFixedAbsenceExtras = GetCostCenterToUseForFixedAbsenceExtras();

            foreach (var tempResultRow in _temporaryResultsList.GetAllRowsOrderedByZone())
            {
                if (tempResultRow.JobbNr >= 0)
                {
                    bool useForNewCategoryEntry = false;

                    foreach (int sickCode in allSickCodes)
                    {
                        int categoryCode = sickCode + 1000;
                        if (tempResultRow.KategoriNr == categoryCode)
                        {
                            useForNewCategoryEntry = true;
                            break;
                        }
                    }

                    if (useForNewCategoryEntry)
                    {
                        var tempResultRowCopy = tempResultRow.Copy();
                        tempResultRowCopy.KategoriNr = category;
                        _temporaryResultsList.Add(tempResultRowCopy);

                        if (_usesCostCenter)
                        {
                            if (costCenterToUseForFixedAbsenceExtras > 0)
                            {
                                var costCenterCopy = tempResultRowCopy.Copy();
                                costCenterCopy.JobbNr = costCenterToUseForFixedAbsenceExtras.Value * -1;
                                _temporaryResultsList.Add(costCenterCopy);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches any deviation with one of the given codes that covers the date, whatever its
        /// type, using the open-end rule. The first match's code is written out. When there is no
        /// match, the ref value is left as the caller passed it.
        /// </summary>
        private bool IsCalculationDateInASickLeavePeriod(HashSet<int> allSickCodes, DateTime date, ref int sickCodeUsedOnCalculationDate)
        {
            var absencesOnDate = _positionData.AnsattAvvikListe.Where(
                x => x.FraDato <= date && (x.TilDato >= date || x.TilDato == SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID()) && allSickCodes.Contains(x.AvvikNr));

            if (absencesOnDate.Any())
            {
                sickCodeUsedOnCalculationDate = absencesOnDate.First().AvvikNr;
                return true;
            }

            return false;
        }

        /// <summary>
        /// On day 1 the answer is trivially true. For a higher number, it checks each earlier
        /// position from TilSykedag _sickDayNumber - 1 down to 0. For each, it takes the absence
        /// that ends latest among those that started before BerDato. For example, at day 3 it
        /// checks positions 2, 1 and 0. Any one of them with a code other than treatment days makes
        /// the result false.
        /// </summary>
        private bool OnlyTreatmentDaysInSickleave()
        {
            if (_sickDayNumber == 1)
            {
                return true;
            }

            for (int i = _sickDayNumber; i > 0; i--)
            {
                var sickLeavePreviousDay = _positionData.FravaerListe
                     .Where(x => x.FravaerFraDato < BerDato)
                     .OrderBy(x => x.FravaerTilDato)
                     .LastOrDefault(x => x.TilSykedag == (i - 1));

                if (sickLeavePreviousDay != null && sickLeavePreviousDay.FravaerskodeNr != _treatmentDaysCode)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

    }
}
