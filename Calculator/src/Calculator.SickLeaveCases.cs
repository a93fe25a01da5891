using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Beregning;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// Two static trace loggers shared by every Calculator instance: PerfLog is obtained by a
        /// fixed category name, and Log is obtained by the Calculator type.
        /// </summary>
        private static readonly SupportLibrary.Logging.ITraceLog PerfLog = SupportLibrary.Logging.LogHelper.GetTraceLogger("CalculationPerformance");

        // Performance tracking fields
        private static readonly ConcurrentDictionary<string, Delegate> _lambdaCache = new ConcurrentDictionary<string, Delegate>();

        private static readonly SupportLibrary.Logging.ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(Calculator));

        /// <summary>
        /// True when at least one statutory leave entry has FastFravaer set and its code entry in
        /// FravaerskodeListe has UpdateExtra set; the code lookup runs only for entries whose
        /// FastFravaer is true, because &amp;&amp; short-circuits.
        /// </summary>
        private bool FixedAbsenceUsedThatUpdatesExtras()
        {
            return _statutoryLeaveList.Any(absence => absence.FastFravaer && _globalData.FravaerskodeListe[absence.AvvikNr].UpdateExtra);
        }

        /// <summary>
        /// Accepts only categories 1002 through 1999 and maps each to an absence number by
        /// subtracting 1000. For example, 1005 looks for a statutory leave entry with AvvikNr 5,
        /// while 1001 and 2000 return false without scanning. The FastFravaer flag is not checked
        /// here.
        /// </summary>
        private bool CategoryIsFixedAbsence(int category)
        {
            if (category <= 1001 || category > 1999)
            {
                return false;
            }
            return _statutoryLeaveList.Any(absence => absence.AvvikNr == category - 1000);
        }

        /// <summary>
        /// Same test as FixedAbsenceUsedThatUpdatesExtras, except that the code entry must have
        /// UpdateProduction set.
        /// </summary>
        private bool FixedAbsenceUpdatesProduction()
        {
            return _statutoryLeaveList.Any(absence => absence.FastFravaer && _globalData.FravaerskodeListe[absence.AvvikNr].UpdateProduction);
        }

        /// <summary>
        /// Matches the global sick leave codes and the tentative sick code only; unlike
        /// GetAllSickCodes, the treatment days code and the self-declared codes are not recognised
        /// here.
        /// </summary>
        private bool IsSickleaveCode(int absenceCode)
        {
            if (_globalData.SickLeaveCodes.Exists(x => x == absenceCode))
            {
                return true;
            }
            if (absenceCode == _tentativeSickCode)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when a temporary result row with JobbNr 0 is in either the vacation or the unpaid
        /// vacation category and has positive minutes; rows with zero minutes do not count.
        /// </summary>
        private bool IsVacationOnCalculationDate()
        {
            return _temporaryResultsList.FirstOrDefault(x =>
                x.JobbNr == 0L
                && (x.KategoriNr == _vacationCategory || x.KategoriNr == _vacationWithoutPayCategory)
                && x.ResultatMin > 0) != null;
        }

        /// <summary>
        /// Each self-declared code is offset by 1000 to find its result category, so code 12 is
        /// looked up as category 1012 in rows with JobbNr 0 and positive minutes. The first match
        /// ends the search.
        /// </summary>
        private bool IsSelfDeclaredSickLeaveOnCalculationDate()
        {
            List<int> selfDeclaredCodes = GetSelfdeclaredSickCodes();
            if (selfDeclaredCodes.Any())
            {
                foreach (int code in selfDeclaredCodes)
                {
                    if (_temporaryResultsList.FirstOrDefault(x => x.JobbNr == 0L && x.KategoriNr == code + 1000 && x.ResultatMin > 0) != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private List<int> GetSelfdeclaredSickCodes()
        {
            return _globalData.SelfDeclaredSickLeaveCodes.DeepCopy();
        }

        /// <summary>
        /// ToList builds a new list, so appending the tentative and treatment day codes leaves
        /// _globalData.SickLeaveCodes unchanged. Each extra code is added only when it is above
        /// zero. A code already in the global list is added a second time, which is why callers
        /// deduplicate.
        /// </summary>
        private List<int> GetAllSickCodes()
        {
            List<int> sickCodes = _globalData.SickLeaveCodes.ToList();
            if (_tentativeSickCode > 0)
            {
                sickCodes.Add(_tentativeSickCode);
            }
            if (_treatmentDaysCode > 0)
            {
                sickCodes.Add(_treatmentDaysCode);
            }
            return sickCodes;
        }

        /// <summary>
        /// Merges the self-declared codes with all sick codes into a HashSet, which removes
        /// duplicates and gives fast Contains checks for the absence finders below.
        /// </summary>
        private HashSet<int> GetSelfDeclaredAndSickLeaveCodes()
        {
            List<int> codes = new List<int>();
            codes.AddRange(GetSelfdeclaredSickCodes());
            codes.AddRange(GetAllSickCodes());
            return new HashSet<int>(codes);
        }

        /// <summary>
        /// Picks the calculated absence with a matching code whose end date is strictly before
        /// date, taking the latest end date. OrderByDescending is stable, so on equal end dates the
        /// earliest one in FravaerListe wins.
        /// </summary>
        private bool FindPreviousCalculatedAbsence(DateTime date, HashSet<int> absenceCodes, ref DateTime fromDate, ref DateTime toDate, ref int sickDayEndNumber)
        {
            bool found = false;
            // toDate is reset before the search, so on a miss it is DateTime.MinValue while
            // fromDate and sickDayEndNumber keep the caller's values.
            toDate = DateTime.MinValue;
            BeregnetFravaerCargo previousAbsence = _positionData.FravaerListe
                .Where(x => x.FravaerTilDato < date && absenceCodes.Contains(x.FravaerskodeNr))
                .OrderByDescending(x => x.FravaerTilDato)
                .FirstOrDefault();
            if (previousAbsence != null)
            {
                toDate = previousAbsence.FravaerTilDato;
                fromDate = previousAbsence.FravaerFraDato;
                sickDayEndNumber = previousAbsence.TilSykedag;
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Finds the matching calculated absence that spans date, preferring the latest end date.
        /// It then works back from the absence's last sick-day number to the number at date.
        /// </summary>
        private bool FindOngoingCalculatedAbsence(DateTime date, HashSet<int> absenceCodes, ref int sickDayEndNumber)
        {
            bool found = false;
            BeregnetFravaerCargo ongoingAbsence = _positionData.FravaerListe
                .Where(x => date.IsBetween(x.FravaerFraDato, x.FravaerTilDato) && absenceCodes.Contains(x.FravaerskodeNr))
                .OrderByDescending(x => x.FravaerTilDato)
                .FirstOrDefault();
            if (ongoingAbsence != null)
            {
                // For example, an absence ending three days after date with TilSykedag 20 gives 20
                // - 3 = 17. On a miss, sickDayEndNumber is left untouched.
                int daysUntilEnd = (ongoingAbsence.FravaerTilDato - date).Days;
                sickDayEndNumber = ongoingAbsence.TilSykedag - daysUntilEnd;
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Both lists are filtered with inclusive bounds on calculationDate. The registered absence
        /// is the first match (Find), and the calculated absence is the last match (LastOrDefault).
        /// </summary>
        private DateTime FindCurrentAbsenceStartDate(DateTime calculationDate)
        {
            HashSet<int> sickAbsenceCodes = GetSelfDeclaredAndSickLeaveCodes();
            AnsattAvvikCargo registeredAbsence = _positionData.AnsattAvvikListe.Find(x =>
                x.FraDato <= calculationDate && x.TilDato >= calculationDate && sickAbsenceCodes.Contains(x.AvvikNr));
            BeregnetFravaerCargo calculatedAbsence = _positionData.FravaerListe.LastOrDefault(x =>
                x.FravaerFraDato <= calculationDate && x.FravaerTilDato >= calculationDate && sickAbsenceCodes.Contains(x.FravaerskodeNr));

            // With no covering absence in either list, the calculation date itself is returned as
            // the start.
            DateTime startDate = calculationDate;
            if (registeredAbsence != null)
            {
                startDate = registeredAbsence.FraDato;
            }
            if (calculatedAbsence != null)
            {
                // When both sources cover the date, their two start dates are combined through
                // DateTimeHelper.MinOfDates.
                startDate = registeredAbsence == null
                    ? calculatedAbsence.FravaerFraDato
                    : DateTimeHelper.MinOfDates(registeredAbsence.FraDato, calculatedAbsence.FravaerFraDato, false);
            }
            return startDate;
        }

        private bool IsEmployerPeriodPassedSincePreviousSickLeave(DateTime absenceToDate, DateTime date)
        {
            int employerPeriod = GetEmployerPeriod();
            // Subtracting 1 counts only the days strictly between the two dates, and TimeSpan.Days
            // drops partial days. With a period of 16, a sick leave ending on day 1 and a date of
            // day 20 give 18 > 16, so the result is true. A date of day 18 gives exactly 16, which
            // is not greater, so the result is false.
            if ((date - absenceToDate).Days - 1 > employerPeriod)
            {
                return true;
            }
            return false;
        }

        private void uof_nyttTilfelleSykFerieSyk(DateTime previousSickEndDate, DateTime vacationStartDate, DateTime vacationEndDate, DateTime currentSickFromDate, int previousSickDayNumber, ref int updatedSickDayNumber)
        {
            // The vacation length counts both end days, so a vacation starting and ending on the
            // same day counts as 1.
            int vacationDays = (vacationEndDate - vacationStartDate).Days + 1;
            bool noWorkBetween = SickVacationSickNoWorkBetween(previousSickEndDate, vacationStartDate, vacationEndDate, currentSickFromDate);
            int employerPeriod = GetEmployerPeriod();
            if (noWorkBetween)
            {
                // If no working day falls outside the vacation, a vacation shorter than the
                // employer period keeps the previous sick-day count.
                if (vacationDays < employerPeriod)
                {
                    updatedSickDayNumber = previousSickDayNumber;
                    return;
                }
                // A longer vacation keeps the previous count only if that count had already
                // reached the employer period; otherwise the count restarts from the days between
                // currentSickFromDate and BerDato.
                updatedSickDayNumber = previousSickDayNumber >= employerPeriod
                    ? previousSickDayNumber
                    : (BerDato - currentSickFromDate).Days;
                return;
            }

            bool workedBeforeVacation = uof_sykJobbFerieSyk(previousSickEndDate, vacationStartDate);
            int freeDaysBeforeWork = 0;
            bool workedAfterVacation = uof_sykFerieJobbSyk(vacationEndDate, currentSickFromDate, ref freeDaysBeforeWork);
            // When work occurred around the vacation, the count restarts by default. The previous
            // count is kept only when there was no work before the vacation, there was work after
            // it, and the gap after the vacation is short.
            updatedSickDayNumber = (BerDato - currentSickFromDate).Days;
            if (!workedBeforeVacation && workedAfterVacation)
            {
                // The gap excludes the free days before the first worked day. For example, a
                // vacation ending on day 10, new sickness from day 15 and 2 free days give 15 - 10
                // - 1 - 2 = 2, which is below 16, so the previous count is kept.
                if ((currentSickFromDate - vacationEndDate).Days - 1 - freeDaysBeforeWork < employerPeriod)
                {
                    updatedSickDayNumber = previousSickDayNumber;
                }
            }
        }

        private int GetEmployerPeriod()
        {
            // The cached value is used only when it is positive, so a configured period of 0 is
            // looked up again on every call.
            if (_employerPeriod > 0)
            {
                return _employerPeriod;
            }
            Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceChecks = _globalData.FravaerssjekkListe;
            // An empty check dictionary falls back to 16. A non-empty dictionary without the
            // Standard key makes the Dictionary indexer throw KeyNotFoundException.
            _employerPeriod = absenceChecks.Count > 0 ? absenceChecks[EgenmeldingsTypeEnum.Standard].EmployerPeriod : 16;
            return _employerPeriod;
        }

        /// <summary>
        /// Walks the days after the vacation up to, but not including, nextSickStart, and stops at
        /// the first non-free day. The ref value counts only the free days seen before that day. If
        /// the range is empty, the method returns false and sets the ref value to 0.
        /// </summary>
        private bool uof_sykFerieJobbSyk(DateTime vacationEnd, DateTime nextSickStart, ref int antallFridagerForanJobbet)
        {
            bool worked = false;
            int freeDays = 0;
            for (DateTime day = vacationEnd.AddDays(1d); day < nextSickStart && !worked; day = day.AddDays(1d))
            {
                if (!uof_erFridag(day))
                {
                    worked = true;
                }
                else
                {
                    freeDays++;
                }
            }
            antallFridagerForanJobbet = freeDays;
            return worked;
        }

        /// <summary>
        /// Same walk as uof_sykFerieJobbSyk, covering the days between the previous sick leave and
        /// the vacation start; it does not count free days.
        /// </summary>
        private bool uof_sykJobbFerieSyk(DateTime previousSickEnd, DateTime vacationStart)
        {
            bool worked = false;
            for (DateTime day = previousSickEnd.AddDays(1d); day < vacationStart && !worked; day = day.AddDays(1d))
            {
                if (!uof_erFridag(day))
                {
                    worked = true;
                }
            }
            return worked;
        }

        /// <summary>
        /// Only the two gaps are inspected; the vacation days themselves are never checked. The
        /// method returns false at the first working day in either gap.
        /// </summary>
        private bool SickVacationSickNoWorkBetween(DateTime previousSickEnd, DateTime vacationStart, DateTime vacationEnd, DateTime nextSickStart)
        {
            for (DateTime day = previousSickEnd.AddDays(1d); day < vacationStart; day = day.AddDays(1d))
            {
                if (!uof_erFridag(day))
                {
                    return false;
                }
            }
            for (DateTime day = vacationEnd.AddDays(1d); day < nextSickStart; day = day.AddDays(1d))
            {
                if (!uof_erFridag(day))
                {
                    return false;
                }
            }
            return true;
        }

        private bool uof_erFridag(DateTime dato)
        {
            bool isFreeDay = true;
            // When daily results exist for the date, the day counts as worked only if a category
            // 67 row has positive minutes. A date with results but no such row counts as free.
            if (_positionData.DagligResultatListe.ContainsKey(dato))
            {
                DagligResultatTabellCargo workResult = _positionData.DagligResultatListe[dato].Find(x => x.KategoriNr == 67);
                if (workResult != null && workResult.DagligResultatResultatMin > 0)
                {
                    isFreeDay = false;
                }
            }
            else
            {
                DateTime firstIn;
                // Without daily results, the first clock-in time, or the time taken from an
                // absence registration, selects the schemas for the day. The day is free only if
                // the main schema's working time length is zero minutes.
                GetFirstInOrInFromAbsenceRegistration(dato, out firstIn);
                SkjemaNrCargo schemas = GetSchemas(dato, firstIn);
                if (_globalData.BeregningsskjemaListe.ContainsKey(schemas.MSkjemaNr))
                {
                    return _globalData.BeregningsskjemaListe[schemas.MSkjemaNr].WorkingTimeLength.TimeOfDay.TotalMinutes == 0d;
                }
            }
            // An unknown main schema number leaves the default, so such a day counts as free.
            return isFreeDay;
        }

        /// <summary>
        /// Uses the employee's stored date schema instead of results. Unlike uof_erFridag, a
        /// missing date or an unknown schema counts as a working day.
        /// </summary>
        private bool uof_erFridagHistorisk(DateTime dato)
        {
            bool isFreeDay = false;
            if (_positionData.AnsattDatoListe.ContainsKey(dato))
            {
                int schemaNumber = _positionData.AnsattDatoListe[dato].MSkjema;
                if (_globalData.BeregningsskjemaListe.ContainsKey(schemaNumber))
                {
                    if (_globalData.BeregningsskjemaListe[schemaNumber].WorkingTimeLength.TimeOfDay.TotalMinutes == 0d)
                    {
                        return true;
                    }
                }
            }
            return isFreeDay;
        }


        #region PlannedAbsence Related Code

        // Represents planned absence entry information in a strongly-typed manner
        private class PlannedAbsenceEntryInfo
        {
            public int PlannedAbsenceCodeId { get; set; }
            public DateTime PlannedAbsenceStartDateTime { get; set; }
            public DateTime PlannedAbsenceEndDateTime { get; set; }
            public Guid UniqueId { get; set; }
            public int PlannedAbsenceStatus { get; set; }
        }

        // Represents the context for registrations within or around an absence period.
        // Encapsulates the existing registrations, those inside the absence period,
        // and the nearest registrations before and after the absence, along with a flag indicating if any registration exists.
        private class RegistrationContext
        {
            public List<BerStemplingerRad> ExistingRegistrations { get; set; }          // All existing registrations for the calculation date.
            public bool HasRegistrations { get; set; }
            public List<BerStemplingerRad> RegistrationsInsideAbsencePeriod { get; set; } // Registrations that fall inside the absence period.
            public BerStemplingerRad FirstRegistrationAfterAbsence { get; set; }          // The closest registration after the absence period.
            public BerStemplingerRad LastRegistrationBeforeAbsence { get; set; }          // The closest registration before the absence period.
        }
        
        private class PlannedAbsenceCalculationInfo
        {
            public bool IsPlannedAbsence { get; set; }
            public int PlannedAbsenceCodeId { get; set; }
            public DateTime PlannedAbsenceStartDateTime { get; set; }
            public DateTime PlannedAbsenceEndDateTime { get; set; }
            public bool IsFirstDateOfPlannedAbsence { get; set; }
            public bool IsLastDateOfPlannedAbsence { get; set; }
            public DateTime AbsenceZoneStartTime { get; set; }
            public DateTime AbsenceZoneEndTime { get; set; }
            public bool AllRegistrationsAreOutsideOfAbsenceZone { get; set; }
            public bool EndPlannedAbsence { get; set; }
            public bool RegistrationsAddedForPlannedAbsence { get; set; }
            public Guid PlannedAbsenceUniqueId { get; set; } // Unique identifier for the planned absence
            public int LastUsedAbsenceCodeId { get; set; }
            public bool IsAllDayAbsence { get; set; } // Indicates if the planned absence is an all-day entry.
            
        }

        #endregion 
        
        /// <summary>
        /// The getter-only static initializer runs once per type, so every caller reads the same
        /// fixed value and none can reassign it.
        /// </summary>
        public static DateTime RevisionDate { get; } = new DateTime(2025, 11, 6);

    }
}
