/*
 * Computes travel-time extras, fixed statutory-leave results and overtime after the end of work
 * hours for the current position and calculation date, writing into the daily result list, the
 * temporary result rows and the calculation-scheme zones. Travel time is split around the day's
 * absence zone: the parts before and after it count only where the in/out registrations leave them
 * uncovered, and travel inside the zone can instead add compensating B1/B2 registrations or a
 * normal-time result. Statutory leave turns each leave percentage of the working-time length into
 * minutes and places them group by group across the scheme zones, each step taking only what the
 * previous one left. HandleStatutoryLeave also runs the hourly wage rule, temporary flex and the
 * automatic-in reduction of normal time, while HandleOvertimeAfterWorkHoursEndCodes retypes the
 * scheme zones that lie after the overtime rounding start.
 */
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// Adds an hours result and a minutes total to the daily result row for this job and
        /// category, creating the row if none exists; the category's day type decides which fields
        /// of the row receive the values.
        /// </summary>
        private void CreateExtraResult(double result, int category, long jobId, int totalResult)
        {
            DagligResultatTabellCargo dailyResultRow = this._results.DagligResultat.Find((DagligResultatTabellCargo x) => x.JobbNr == jobId && x.KategoriNr == category);
            // Falls back to day type 2 when the category is not in the global category list, so an
            // unknown category is booked to the day fields and not to the hour fields.
            int categoryDayType = 2;
            KeyValuePair<int, KategoriCargo> categoryEntry = this._globalData.KategoriListe.FirstOrDefault(x => x.Key == category);
            if (categoryEntry.Value != null)
            {
                categoryDayType = categoryEntry.Value.KategoriDager;
            }
            // Job and category together identify the row; at most one row per pair is expected,
            // since Find returns only the first match.
            if (dailyResultRow == null)
            {
                this.CreateNewExtraResult(result, category, jobId, totalResult, categoryDayType);
            }
            else
            {
                Calculator.UpdateExistingExtraResult(result, totalResult, dailyResultRow, categoryDayType);
            }
        }

        /// <summary>
        /// Adds to a row that already exists; rows whose approval level is other than NotApproved
        /// are left as they are and the amounts are dropped.
        /// </summary>
        private static void UpdateExistingExtraResult(double result, int totalResult, DagligResultatTabellCargo dailyResultRow, int categoryDayType)
        {
            // Only rows not yet approved are incremented. Rows at other approval levels stay
            // unchanged.
            if (dailyResultRow.ApprovalLevel == ApprovalStatusEnum.NotApproved)
            {
                // Day type 0 accumulates hours in the result fields and minutes in the minute
                // fields; e.g. result 1.5 and totalResult 90 add 1.5 to both hour fields and 90 to
                // both minute fields.
                if (categoryDayType == 0)
                {
                    dailyResultRow.DagligResultatResultat += result;
                    dailyResultRow.KorrigertResultat += result;
                    dailyResultRow.DagligResultatResultatMin += totalResult;
                    dailyResultRow.AvrundIkkeMultiplisert += totalResult;
                    return;
                }
                // Any other day type adds the result to the day fields only, and totalResult is
                // not used on this path.
                dailyResultRow.DagligResultatDager += result;
                dailyResultRow.KorrigertResultatDager += result;
            }
        }


        /// <summary>
        /// Builds a new row marked IsNew; the result goes into different constructor slots
        /// depending on whether the category counts days (non-zero day type) or hours (day type 0).
        /// </summary>
        private void CreateNewExtraResult(double result, int category, long jobId, int totalResult, int categoryDayType)
        {
            DagligResultatTabellCargo dagligResultatTabellCargo;
            if (categoryDayType != 0)
            {
                dagligResultatTabellCargo = new DagligResultatTabellCargo(this.PositionId, this.BerDato, jobId, category, 0.0, 0.0, 0.0, 0.0, 0, result, 0, 0, 0.0, 0.0, result, 0.0, 0.0) { IsNew = true };
            }
            else
            {
                dagligResultatTabellCargo = new DagligResultatTabellCargo(this.PositionId, this.BerDato, jobId, category, 0.0, result, 0.0, 0.0, totalResult, 0.0, 0, 0, result, totalResult, 0.0, 0.0, 0.0) { IsNew = true };
            }
            // The day type and the unmultiplied rounded minutes are set after construction for
            // both kinds of row, so a day-type row also carries totalResult in
            // AvrundIkkeMultiplisert.
            dagligResultatTabellCargo.KategoriDager = categoryDayType;
            dagligResultatTabellCargo.AvrundIkkeMultiplisert = totalResult;
            this._results.DagligResultat.Add(dagligResultatTabellCargo);
        }


        /// <summary>
        /// Returns travel time in hours that counts as extra. With an absence zone only the parts
        /// before and after it count; e.g. zone 08:00–16:00, travel 06:00–18:00 and no
        /// registrations or absence gives 2.0 + 2.0 = 4.0 hours.
        /// </summary>
        private double CalculateTravelTimeExtra(DateTime travelStartTime, DateTime travelEndTime, long jobId, bool isTheCategoryToAlsoUpdate)
        {
            DateTime absenceZoneStart;
            DateTime absenceZoneEnd;
            this.GetAbsenceZone(false, out absenceZoneStart, out absenceZoneEnd);
            double result;
            // GetAbsenceZone reports a day without an absence zone by leaving the zone end at
            // DateTime.MinValue.
            if (absenceZoneEnd != DateTime.MinValue)
            {
                double resultBeforeAbsenceZone = this.CalculateResultBeforeAbsenceZone(travelStartTime, travelEndTime, absenceZoneStart);
                double resultAfterAbsenceZone = this.CalculateResultAfterAbsenceZone(travelStartTime, travelEndTime, absenceZoneEnd);
                result = resultBeforeAbsenceZone + resultAfterAbsenceZone;
                // The overlap of travel and zone is turned into normal-hour compensation only when
                // this call is not the one for the category that is also updated, so the
                // compensation is not added a second time.
                if (!isTheCategoryToAlsoUpdate)
                {
                    this.CompensateNormalHoursForTravelTimeInAbsenceZone(jobId, travelStartTime, travelEndTime, absenceZoneStart, absenceZoneEnd);
                }
            }
            else
            {
                // Without a zone the whole travel span counts, less the time covered by
                // registrations.
                result = this.TravelTimeResultOnDayWithoutAbsenceZone(travelStartTime, travelEndTime);
            }
            return result;
        }


        /// <summary>
        /// Converts the uncovered minutes of the whole travel span to hours, e.g. 75 minutes gives
        /// 1.25.
        /// </summary>
        private double TravelTimeResultOnDayWithoutAbsenceZone(DateTime travelStartTime, DateTime travelEndTime)
        {
            int uncoveredMinutes = this.FindTimeNotCoveredByRegsitrationsForInterval(travelStartTime, travelEndTime);
            return uncoveredMinutes / 60.0;
        }


        /// <summary>
        /// Hours of travel lying before the zone start, taken from travel start to whichever comes
        /// first of travel end and zone start; e.g. travel 06:30–09:00 with the zone starting at
        /// 08:00 uses 06:30–08:00, which is 1.5 hours when nothing covers it.
        /// </summary>
        private double CalculateResultBeforeAbsenceZone(DateTime travelStartTime, DateTime travelEndTime, DateTime absenceZoneStart)
        {
            if (travelStartTime >= absenceZoneStart)
            {
                return 0.0;
            }
            int minutes;
            // On a day with no registrations and no absence the plain span is used, skipping the
            // registration scan.
            if (this._noRegistrationsAndNoAbsence)
            {
                // The int cast truncates part minutes, so 89.9 minutes count as 89.
                minutes = ((travelEndTime >= absenceZoneStart) ? ((int)absenceZoneStart.Subtract(travelStartTime).TotalMinutes) : ((int)travelEndTime.Subtract(travelStartTime).TotalMinutes));
            }
            else
            {
                DateTime intervalEnd = (travelEndTime < absenceZoneStart) ? travelEndTime : absenceZoneStart;
                minutes = this.FindTimeNotCoveredByRegsitrationsForInterval(travelStartTime, intervalEnd);
            }
            return minutes / 60.0;
        }


        /// <summary>
        /// Returns the minutes of the interval not covered by registrations. Time from the interval
        /// start up to a B1/B4 registration counts as uncovered, and so does time from any other
        /// B2/B3/B5 registration up to the next B1/B4 or the interval end; e.g. 06:00–09:00 with B1
        /// 07:00, B2 07:30, B1 08:00 gives 60 + 30 = 90.
        /// </summary>
        private int FindTimeNotCoveredByRegsitrationsForInterval(DateTime intervalStart, DateTime intervalEnd)
        {
            int uncoveredMinutes = 0;
            List<BerStemplingerRad> allRegistrationsThatAffectTraveltimeResults = this.GetAllRegistrationsThatAffectTraveltimeResults();
            int intervalMinutes = (int)intervalEnd.Subtract(intervalStart).TotalMinutes;
            // With no relevant registrations the whole interval is uncovered.
            if (allRegistrationsThatAffectTraveltimeResults.Count == 0)
            {
                return intervalMinutes;
            }
            // The list is sorted by time, so a last registration at or before the start means none
            // falls inside the interval.
            if (allRegistrationsThatAffectTraveltimeResults[allRegistrationsThatAffectTraveltimeResults.Count - 1].StemplingsData.RegistrationDateAndTime <= intervalStart)
            {
                return intervalMinutes;
            }
            bool uncoveredStretchOpen = false;
            bool intervalEndReached = false;
            for (int i = 0; i < allRegistrationsThatAffectTraveltimeResults.Count; i++)
            {
                BerStemplingerRad berStemplingerRad = allRegistrationsThatAffectTraveltimeResults[i];
                DateTime registrationDateAndTime = berStemplingerRad.StemplingsData.RegistrationDateAndTime;
                // Registrations before the interval start are skipped; the uncovered count starts
                // at the interval start whatever state they left.
                if (registrationDateAndTime >= intervalStart)
                {
                    // B1 and B4 end an uncovered stretch that began at intervalStart.
                    if (Calculator.IsInOrInFromAbsenceRegistration(berStemplingerRad))
                    {
                        if (registrationDateAndTime <= intervalEnd)
                        {
                            uncoveredMinutes += (int)registrationDateAndTime.Subtract(intervalStart).TotalMinutes;
                            // When the next registration lies at or after the interval end,
                            // nothing later can change the total, so it is returned at once.
                            if (i < allRegistrationsThatAffectTraveltimeResults.Count - 1 && allRegistrationsThatAffectTraveltimeResults[i + 1].StemplingsData.RegistrationDateAndTime >= intervalEnd)
                            {
                                return uncoveredMinutes;
                            }
                            // A B1/B4 exactly on the interval end marks the end as reached so a
                            // later B1/B4 past the end does not add the span again.
                            if (registrationDateAndTime == intervalEnd)
                            {
                                intervalEndReached = true;
                            }
                        }
                        else if (!intervalEndReached)
                        {
                            // The first B1/B4 after the interval end closes the stretch at the
                            // interval end, counting from the current intervalStart.
                            uncoveredMinutes += (int)intervalEnd.Subtract(intervalStart).TotalMinutes;
                            intervalEndReached = true;
                        }
                        // Every B1/B4 at or after the interval start closes the stretch, so a
                        // trailing span is only added after a later B2/B3/B5.
                        uncoveredStretchOpen = false;
                    }
                    else if (registrationDateAndTime <= intervalEnd)
                    {
                        // A B2/B3/B5 inside the interval starts a new uncovered stretch; its
                        // seconds part is dropped so the stretch begins on the whole minute.
                        intervalStart = registrationDateAndTime.AddSeconds(-registrationDateAndTime.Second);
                        uncoveredStretchOpen = true;
                    }
                }
            }
            // A stretch still open after the last registration runs to the interval end.
            if (uncoveredStretchOpen)
            {
                uncoveredMinutes += (int)intervalEnd.Subtract(intervalStart).TotalMinutes;
            }
            return uncoveredMinutes;
        }


        /// <summary>
        /// Picks the registrations of types B1 to B5 whose overtime code has TypeKode 0, ordered by
        /// time; every scan in this file relies on that order.
        /// </summary>
        private List<BerStemplingerRad> GetAllRegistrationsThatAffectTraveltimeResults()
        {
            return (from x in this._registrationsWithOvertimeAndAbsenceInfo
                    where ((x.StemplingsData.RegistrationType == "B1" || x.StemplingsData.RegistrationType == "B2" || x.StemplingsData.RegistrationType == "B3" || x.StemplingsData.RegistrationType == "B4") || x.StemplingsData.RegistrationType == "B5") && x.OtKodeInfo.TypeKode == 0
                    orderby x.StemplingsData.RegistrationDateAndTime
                    select x).ToList<BerStemplingerRad>();
        }


        /// <summary>
        /// True for B1 and B4, the types that close an uncovered stretch in the scans here.
        /// </summary>
        private static bool IsInOrInFromAbsenceRegistration(BerStemplingerRad registration)
        {
            return registration.StemplingsData.RegistrationType == "B1" || registration.StemplingsData.RegistrationType == "B4";
        }


        /// <summary>
        /// Mirror of CalculateResultBeforeAbsenceZone: hours of travel after the zone end, from the
        /// later of zone end and travel start to travel end; travel ending at or before the zone
        /// end gives 0.
        /// </summary>
        private double CalculateResultAfterAbsenceZone(DateTime travelStartTime, DateTime travelEndTime, DateTime absenceZoneEnd)
        {
            if (travelEndTime <= absenceZoneEnd)
            {
                return 0.0;
            }
            int minutes;
            if (this._noRegistrationsAndNoAbsence)
            {
                minutes = ((travelStartTime <= absenceZoneEnd) ? ((int)travelEndTime.Subtract(absenceZoneEnd).TotalMinutes) : ((int)travelEndTime.Subtract(travelStartTime).TotalMinutes));
            }
            else
            {
                DateTime intervalStart = (travelStartTime > absenceZoneEnd) ? travelStartTime : absenceZoneEnd;
                minutes = this.FindTimeNotCoveredByRegsitrationsForInterval(intervalStart, travelEndTime);
            }
            return minutes / 60.0;
        }


        /// <summary>
        /// Turns the part of the travel lying inside the absence zone into normal hours: either a
        /// direct normal-time result when there are no registrations, or generated B1/B2
        /// registration pairs over the stretches the real registrations leave uncovered.
        /// </summary>
        private void CompensateNormalHoursForTravelTimeInAbsenceZone(long jobId, DateTime travelStartTime, DateTime travelEndTime, DateTime absenceZoneStart, DateTime absenceZoneEnd)
        {
            List<BerStemplingerRad> allRegistrationsThatAffectTraveltimeResults = this.GetAllRegistrationsThatAffectTraveltimeResults();
            // Travel entirely outside the zone needs no compensation.
            if (travelStartTime >= absenceZoneEnd || travelEndTime <= absenceZoneStart)
            {
                return;
            }
            // A zone already fully covered by registrations needs no compensation either.
            if (Calculator.AbsenceZoneIsCoveredByRegistrations(allRegistrationsThatAffectTraveltimeResults, absenceZoneStart, absenceZoneEnd))
            {
                return;
            }
            // The compensation span is the overlap of travel and zone, e.g. travel 14:00–18:00
            // with zone 08:00–16:00 gives 14:00–16:00.
            DateTime compensationStartTime = (travelStartTime > absenceZoneStart) ? travelStartTime : absenceZoneStart;
            DateTime compensationEndTime = (travelEndTime < absenceZoneEnd) ? travelEndTime : absenceZoneEnd;
            if (allRegistrationsThatAffectTraveltimeResults.Count == 0)
            {
                this.CompensateNormalHoursWhenNoRegistrations(compensationStartTime, compensationEndTime, jobId);
                return;
            }
            bool lastRegistrationIsOnStartTime;
            // When every registration lies at or before the compensation start, one B1/B2 pair
            // covers the whole span.
            if (Calculator.AllRegistrationsAreBeforeStart(allRegistrationsThatAffectTraveltimeResults, compensationStartTime, out lastRegistrationIsOnStartTime))
            {
                if (lastRegistrationIsOnStartTime)
                {
                    // One second is added so the generated B1 does not share its timestamp with
                    // the last real registration.
                    compensationStartTime = compensationStartTime.AddSeconds(1.0);
                }
                this.AddRegistration(1, CalculatorConstants.RegistrationFlagNoFlag, "B1", compensationStartTime, absenceZoneStart, this._globalData.FravaerskodeListe[1], 0, false);
                this.AddRegistration(0, CalculatorConstants.RegistrationFlagNoFlag, "B2", compensationEndTime, absenceZoneStart, this._lastUsedAbsenceCode, 1, false);
                return;
            }
            // Otherwise pairs are added for gaps before each B1 inside the span, and the final
            // pair is added only if a stretch is still open at the end.
            if (!this.AddCompensatingRegistrations(absenceZoneStart, allRegistrationsThatAffectTraveltimeResults, ref compensationStartTime, compensationEndTime))
            {
                return;
            }
            this.AddRegistration(1, CalculatorConstants.RegistrationFlagNoFlag, "B1", compensationStartTime, absenceZoneStart, this._globalData.FravaerskodeListe[1], 0, false);
            this.AddRegistration(0, CalculatorConstants.RegistrationFlagNoFlag, "B2", compensationEndTime, absenceZoneStart, this._lastUsedAbsenceCode, 1, false);
        }


        /// <summary>
        /// Walks the sorted registrations over the compensation span and returns true when a
        /// stretch is still open at its end. For each B1 in (start, end] a B1/B2 pair from the
        /// current start to that B1 is added; each B2/B3/B5 in [start, end] moves the start one
        /// second past it. E.g. span 10:00–12:00, B1 11:00 then B2 11:30 adds a pair 10:00–11:00,
        /// returns true and leaves the start at 11:30:01.
        /// </summary>
        private bool AddCompensatingRegistrations(DateTime absenceZoneStart, List<BerStemplingerRad> registrations, ref DateTime compensationStartTime, DateTime compensationEndTime)
        {
            var trailingStretchOpen = true;
            foreach (var berStemplingerRad in registrations)
            {
                var registrationDateAndTime = berStemplingerRad.StemplingsData.RegistrationDateAndTime;
                if (IsInOrInFromAbsenceRegistration(berStemplingerRad))
                {
                    if (registrationDateAndTime > compensationStartTime &&
                        registrationDateAndTime <= compensationEndTime)
                    {
                        if (berStemplingerRad.StemplingsData.RegistrationType == "B1")
                        {
                            AddRegistration(1, CalculatorConstants.RegistrationFlagNoFlag, "B1", compensationStartTime, absenceZoneStart,
                                _globalData.FravaerskodeListe[1], 0, false);
                            AddRegistration(0, CalculatorConstants.RegistrationFlagNoFlag, "B2", registrationDateAndTime, absenceZoneStart,
                                _lastUsedAbsenceCode, 1, false);
                        }

                        // B1 and B4 inside the span close the stretch; B4 closes it without adding
                        // a pair.
                        trailingStretchOpen = false;
                    }
                }
                else if (registrationDateAndTime >= compensationStartTime &&
                    registrationDateAndTime <= compensationEndTime)
                {
                    // The start is passed back through ref so the caller's final pair begins just
                    // after the last registration of another type.
                    compensationStartTime = registrationDateAndTime.AddSeconds(1.0);
                    trailingStretchOpen = true;
                }
            }


            // Starts as true, so a span containing no registrations is covered entirely by the
            // caller's pair.
            return trailingStretchOpen;
        }


        /// <summary>
        /// Books the compensation span, less the break length, as a category 1 result in hours.
        /// </summary>
        private void CompensateNormalHoursWhenNoRegistrations(DateTime compensationStartTime, DateTime compensationEndTime, long jobId)
        {
            int breakLenght = GetBreakLenght();
            // E.g. 10:00–12:00 with a 30-minute break gives 90 minutes, booked as 1.5 hours; a
            // break as long as the span or longer books nothing.
            int minutes = (int)compensationEndTime.Subtract(compensationStartTime).TotalMinutes - breakLenght;
            if (minutes > 0)
            {
                this.CreateDailyResultEntry(jobId, 1, minutes / 60.0, minutes, false, 0.0, 0, false, false, int.MinValue, this._results);
            }
        }


        /// <summary>
        /// Uses only the last registration of the sorted list; returns false for an empty list and
        /// reports separately when the last one lies exactly on the start.
        /// </summary>
        private static bool AllRegistrationsAreBeforeStart(List<BerStemplingerRad> registrations, DateTime startTime, out bool lastRegistrationIsOnStartTime)
        {
            lastRegistrationIsOnStartTime = false;
            if (registrations.Count == 0)
            {
                return false;
            }
            DateTime registrationDateAndTime = registrations[registrations.Count - 1].StemplingsData.RegistrationDateAndTime;
            if (registrationDateAndTime == startTime)
            {
                lastRegistrationIsOnStartTime = true;
                return true;
            }
            return registrationDateAndTime < startTime;
        }


        /// <summary>
        /// True when the registrations span the zone with no in after an out inside it. The first
        /// must lie at or before the zone start unless it is a B4, and the last at or after the
        /// zone end unless it is a B5. E.g. zone 08:00–16:00, B1 07:50, B2 12:00, B1 12:30, B2
        /// 16:05 returns false at 12:30.
        /// </summary>
        private static bool AbsenceZoneIsCoveredByRegistrations(List<BerStemplingerRad> registrations, DateTime absenzeZoneStart, DateTime absenceZoneEnd)
        {
            if (registrations.Count == 0)
            {
                return false;
            }
            DateTime firstRegistrationTime = registrations[0].StemplingsData.RegistrationDateAndTime;
            string firstRegistrationType = registrations[0].StemplingsData.RegistrationType;
            if (firstRegistrationTime > absenzeZoneStart && firstRegistrationType != "B4")
            {
                return false;
            }
            DateTime lastRegistrationTime = registrations[registrations.Count - 1].StemplingsData.RegistrationDateAndTime;
            string lastRegistrationType = registrations[registrations.Count - 1].StemplingsData.RegistrationType;
            if (lastRegistrationTime < absenceZoneEnd && lastRegistrationType != "B5")
            {
                return false;
            }
            // Seeds the out time with the first registration's time, so a B1 at that same time
            // later in the list does not count as a gap.
            DateTime lastOutTime = firstRegistrationTime;
            for (int i = 1; i < registrations.Count; i++)
            {
                DateTime registrationTime = registrations[i].StemplingsData.RegistrationDateAndTime;
                // Types other than B1/B4 at or after the zone end mean nothing left in the zone
                // can break coverage; earlier ones update the last out time.
                if (!Calculator.IsInOrInFromAbsenceRegistration(registrations[i]))
                {
                    if (registrationTime >= absenceZoneEnd)
                    {
                        return true;
                    }
                    lastOutTime = registrationTime;
                }
                else if (!(registrations[i].StemplingsData.RegistrationType == "B4") && registrationTime > lastOutTime)
                {
                    // A B1 later than the last out time marks a gap inside the zone; B4 never
                    // does.
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Retypes the calculation-scheme zones after the overtime rounding start when the last
        /// overtime code used has OtKode9 set to 1, using the production or mustering lists as
        /// chosen by prodberegning.
        /// </summary>
        private void HandleOvertimeAfterWorkHoursEndCodes(bool prodberegning)
        {
            if (this._lastUsedOvertimeCode == null)
            {
                return;
            }
            if (this._lastUsedOvertimeCode.OtKode9 != 1)
            {
                return;
            }
            Log.Debug(string.Format("PositionId: {0} on date: {1}. Overtime code of type After Work Hours End found", this.PositionId, this.BerDato));
            int berFrvNr = this._calculationSchemeContentMusteringScheme.CalculationForm.BerFrvNr;
            AbsenceCalculationCargo absenceCalculationCargo = this._globalData.BerFravaerListe[berFrvNr];
            List<CalculationRoundingCargo> roundingRows;
            List<CalculationStaticCargo> staticRows;
            BerBeregningCargoList berBeregningCargoList;
            // With OvertidForEtter set and AbsenceRestrictions below 1, it goes on only if the
            // first B6 registration after the zone end in list order has an overtime code with
            // OtKode9 equal to 1.
            if (this._wageGroup.OvertidForEtter == 1 && absenceCalculationCargo.AbsenceRestrictions < 1)
            {
                DateTime absenceZoneStart;
                DateTime absenceZoneEnd;
                this.GetAbsenceZone(prodberegning, out absenceZoneStart, out absenceZoneEnd);
                var overtimeRegistrationFound = false;
                var berStemplingerRad = this._registrationsWithOvertimeAndAbsenceInfo.Find(delegate(BerStemplingerRad x)
                {
                    return x.StemplingsData.RegistrationDateAndTime > absenceZoneEnd &&
                           x.StemplingsData.RegistrationType == "B6";
                });
                if (berStemplingerRad != null && berStemplingerRad.OtKodeInfo.OtKode9 == 1)
                {
                    overtimeRegistrationFound = true;
                }
                if (!overtimeRegistrationFound)
                {
                    return;
                }
            }

            // The rounding rows, static rows and zone list must all come from the same scheme,
            // production or mustering.
            if (prodberegning)
            {
                roundingRows = this._calculationRoundingListProd;
                staticRows = this._calculationStaticListProd;
                berBeregningCargoList = this._productionSchemeCustomizedByRegistrations;
            }
            else
            {
                roundingRows = this._calculationRoundingList;
                staticRows = this._calculationStaticList;
                berBeregningCargoList = this._musteringSchemeCustomizedByRegistrations;
            }
            var startTime = DateTime.MinValue;
            // The first rounding row with TypeTid 'O' gives the start time; without it nothing is
            // changed.
            var calculationRoundingCargo = (from x in roundingRows
                                            where x.TypeTid == 'O'
                                            select x).FirstOrDefault<CalculationRoundingCargo>();
            if (calculationRoundingCargo != null)
            {
                startTime = calculationRoundingCargo.FraTid;
            }
            else
            {
                return;
            }

            var endTime = DateTime.MinValue;
            var timeTypeTwoRowsBefore = 0;
            var previousRowStart = DateTime.MinValue;
            var previousRowEnd = DateTime.MinValue;
            var matchedTimeType = 0;
            var followingOvertimeTimeType = 0;
            // Looks for the static row starting at that time; the last row is never taken as the
            // match, and only the first match is used because of the break at the end.
            for (var i = 0; i < staticRows.Count - 1; i++)
            {
                if (staticRows[i].FraKlokke != startTime) continue;
                endTime = staticRows[i].TilKlokke;
                matchedTimeType = staticRows[i].BerTidsTypeNr;
                // The first two rows have no row two places before them, so that type stays 0.
                if (i < 2)
                {
                    timeTypeTwoRowsBefore = 0;
                }
                else
                {
                    timeTypeTwoRowsBefore = staticRows[i - 2].BerTidsTypeNr;
                }

                if (i >= 1)
                {
                    previousRowStart = staticRows[i - 1].FraKlokke;
                    previousRowEnd = staticRows[i - 1].TilKlokke;
                }

                // The range end becomes the start of the first later row with time type 11 to 15,
                // which is also the type used for retyping.
                for (var j = i + 1; j < staticRows.Count; j++)
                {
                    if (staticRows[j].BerTidsTypeNr <= 10 || staticRows[j].BerTidsTypeNr > 15) continue;
                    followingOvertimeTimeType = staticRows[j].BerTidsTypeNr;
                    endTime = staticRows[j].FraKlokke;
                    break;
                }

                break;
            }

            var newTimeType = int.MinValue;
            var rangeStart = DateTime.MinValue;
            var rangeEnd = DateTime.MinValue;
            var useRuleZoneNormOverTil = false;
            // Only a matched row of type 1 or 20 followed by such a row gives a range; types 13 to
            // 15 are kept, while 11 and 12 both become 11.
            if (matchedTimeType == 1 || matchedTimeType == 20)
            {
                if (followingOvertimeTimeType > 10 && followingOvertimeTimeType <= 15)
                {
                    rangeStart = startTime;
                    rangeEnd = endTime;
                    // A non-empty rule-zone list makes each zone take its own NormOverTil value
                    // instead of the computed type.
                    if (this._otRuleZoneList?.Count > 0)
                    {
                        useRuleZoneNormOverTil = true;
                    }

                    if (followingOvertimeTimeType > 12)
                    {
                        newTimeType = followingOvertimeTimeType;
                    }
                    else
                    {
                        newTimeType = 11;
                    }

                    if (followingOvertimeTimeType == 0)
                    {
                        return;
                    }
                }
            }

            if (timeTypeTwoRowsBefore == 1 && timeTypeTwoRowsBefore > 10 && timeTypeTwoRowsBefore <= 15)
            {
                if (previousRowStart == DateTime.MinValue || previousRowEnd == DateTime.MinValue)
                {
                    return;
                }

                rangeStart = previousRowStart;
                rangeEnd = previousRowEnd;
                newTimeType = 1;
            }

            // No range was found, so the zones stay as they are.
            if (newTimeType == int.MinValue)
            {
                return;
            }

            // The range is compared in minutes after midnight; e.g. 16:00–18:00 becomes 960–1080.
            var fraMinutter = (int)rangeStart.TimeOfDay.TotalMinutes;
            var tilMinutter = (int)rangeEnd.TimeOfDay.TotalMinutes;
            // An end at midnight is read as 1440 so a range ending at 24:00 still contains the
            // evening zones.
            if (tilMinutter == 0)
            {
                tilMinutter = 1440;
            }

            // Only zones lying wholly inside the range are retyped; a zone overlapping its edge is
            // left untouched.
            var zonesInRange = from x in berBeregningCargoList
                             where x.FraMinutter >= fraMinutter && x.TilMinutter <= tilMinutter
                             select x;
            if (!zonesInRange.Any<BerBeregningCargo>())
            {
                return;
            }

            foreach (var berBeregningCargo in zonesInRange)
            {
                // Both the time type and the category of each zone get the same value.
                if (useRuleZoneNormOverTil)
                {
                    berBeregningCargo.BerTidsTypeNr = berBeregningCargo.NormOverTil;
                    berBeregningCargo.KategoriNr = berBeregningCargo.NormOverTil;
                }
                else
                {
                    berBeregningCargo.BerTidsTypeNr = newTimeType;
                    berBeregningCargo.KategoriNr = newTimeType;
                }
            }
        }


        /// <summary>
        /// Spreads each statutory leave of the day over the mustering-scheme zones. Each leave
        /// percentage of the working-time length becomes minutes under category AvvikNr + 1000,
        /// which are placed in this order: core time, absence zone outside core time, absence zone
        /// with registration code, break zones, normal-time zones and finally overtime zones.
        /// </summary>
        private void HandleStatutoryLeave()
        {
            if (!this._statutoryLeave)
            {
                return;
            }
            // A day off with no working time produces no leave results.
            if (this.HandleDayOff())
            {
                return;
            }
           
            // The working-time length is stored as a time of day; e.g. 07:30 gives 450 minutes.
            var workingTimeLength = (int)this._calculationSchemeContentMusteringScheme.WorkingTimeLength.TimeOfDay.TotalMinutes;
            HandleHourlyWageRule(workingTimeLength);
            int totalLeaveMinutes = 0;
            double totalLeavePercentage = 0.0;
            var count = this._statutoryLeaveList.Count;
            for (var i = 0; i < count; i++)
            {
                var avvikNr = this._statutoryLeaveList[i].AvvikNr;
                HandleTemporaryFlex(workingTimeLength, avvikNr);
                // The minutes are truncated; e.g. 450 minutes at 40 % gives 180, at 33.3 % gives
                // 149.
                int resultForAbsenceCode = (int)(workingTimeLength * this._statutoryLeaveList[i].AvvikVerdi / 100.0);
                totalLeaveMinutes += resultForAbsenceCode;
                totalLeavePercentage += this._statutoryLeaveList[i].AvvikVerdi;
                var categoryId = this._statutoryLeaveList[i].AvvikNr + 1000;
                // The cost-center results get the full leave minutes before the zone placement
                // reduces the amount.
                CreateCostCenterResults(resultForAbsenceCode, categoryId);
                List<BerBeregningCargo> listOfZones = (from x in this._musteringSchemeCustomizedByRegistrations
                    where x.Kjernetid == 1
                    select x).ToList<BerBeregningCargo>();
                // Core time is tried first; its available time is summed over all core zones,
                // while the result is tied to the first core zone without a registration code.
                var availableCoreTime = this.FindAvailableTime(listOfZones);
                if (availableCoreTime > 0)
                {
                    BerBeregningCargo berBeregningCargo =
                        (from x in this._musteringSchemeCustomizedByRegistrations
                            where x.Kjernetid == 1 && x.StempKode == 0
                            select x).FirstOrDefault<BerBeregningCargo>();
                    resultForAbsenceCode = this.CreateFixedAbsenceResult(berBeregningCargo, categoryId,
                        resultForAbsenceCode, availableCoreTime, true, false);
                }

                // Each step returns the minutes still to place, and a step given 0 or less does
                // nothing.
                resultForAbsenceCode =
                    this.CreateResultInAbsenceZoneAndNotCoreTime(resultForAbsenceCode, categoryId);
                resultForAbsenceCode = this.CreateResultInAbsenceZoneOnZonesAvailableDueToLimitedByAbsence(
                    resultForAbsenceCode, categoryId);
                resultForAbsenceCode = this.CreateResultInBreakZone(resultForAbsenceCode, categoryId);
                resultForAbsenceCode = this.CreateResultInZoneWithNormaltime(resultForAbsenceCode, categoryId);
                // Whatever the overtime zones cannot take is not carried any further.
                this.CreateResultInOvertimeZone(resultForAbsenceCode, categoryId);
            }

            // Runs after the loop, so leaves totalling 100 % or more reset a flex basis set by
            // HandleTemporaryFlex back to -1.
            if (totalLeavePercentage >= 100.0)
            {
                this._flexBasis = -1;
            }
            // Uses the untruncated sum of each leave's minutes, not what the zones took.
            HandleStatutoryLeaveForAutomaticInInScheme(totalLeaveMinutes);
        }


        /// <summary>
        /// For a sick-leave code under temporary flex, sets flex category 65 and, if no flex basis
        /// is set yet (-1), uses the working-time length as the basis.
        /// </summary>
        void HandleTemporaryFlex(int workingTimeLength, int absenceCode)
        {
            if (this._usesTemporaryFlex && IsSickleaveCode(absenceCode))
            {
                _flexCategory = 65;
                if (this._flexBasis == -1)
                {
                    this._flexBasis = workingTimeLength;
                }
            }
        }


        /// <summary>
        /// Last placement step: zones outside the absence zone with a time type other than 1 or 20,
        /// with no filter on registration code, flagged as an overtime zone.
        /// </summary>
        private void CreateResultInOvertimeZone(int result, int categoryId)
        {
            if (result > 0)
            {
                // These zones are passed with the otZone flag set, unlike every earlier step.
                List<BerBeregningCargo> overtimeZones = (from x in this._musteringSchemeCustomizedByRegistrations
                                                where x.FravaerSone == 0 && x.BerTidsTypeNr != 1 && x.BerTidsTypeNr != 20
                                                select x).ToList<BerBeregningCargo>();
                this.CreateZoneResult(overtimeZones, categoryId, result, true);
            }
        }


        /// <summary>
        /// Break zones whose break was not registered and that carry no registration code.
        /// </summary>
        private int CreateResultInBreakZone(int result, int categoryId)
        {
            if (result > 0)
            {
                List<BerBeregningCargo> listOfSelectedZones = (from x in this._musteringSchemeCustomizedByRegistrations
                                                               where x.PauseSone == 1 && x.PauseStemplet == 0 && x.StempKode == 0
                                                               select x).ToList<BerBeregningCargo>();
                result = this.CreateZoneResult(listOfSelectedZones, categoryId, result, false);
            }
            return result;
        }


        /// <summary>
        /// Normal-time zones (type 1 or 20) outside the absence zone that carry no registration
        /// code.
        /// </summary>
        private int CreateResultInZoneWithNormaltime(int result, int categoryId)
        {
            if (result > 0)
            {
                List<BerBeregningCargo> listOfSelectedZones = (from x in this._musteringSchemeCustomizedByRegistrations
                                                               where x.FravaerSone == 0 && x.StempKode == 0 && (x.BerTidsTypeNr == 1 || x.BerTidsTypeNr == 20)
                                                               select x).ToList<BerBeregningCargo>();
                result = this.CreateZoneResult(listOfSelectedZones, categoryId, result, false);
            }
            return result;
        }


        /// <summary>
        /// Absence-zone zones outside core and break time that do carry a registration code.
        /// </summary>
        private int CreateResultInAbsenceZoneOnZonesAvailableDueToLimitedByAbsence(int result, int categoryId)
        {
            if (result > 0)
            {
                List<BerBeregningCargo> listOfSelectedZones = (from x in this._musteringSchemeCustomizedByRegistrations
                                                               where x.FravaerSone == 1 && x.Kjernetid == 0 && x.PauseSone == 0 && x.StempKode > 0
                                                               select x).ToList<BerBeregningCargo>();
                result = this.CreateZoneResult(listOfSelectedZones, categoryId, result, false);
            }
            return result;
        }


        /// <summary>
        /// Absence-zone zones outside core and break time without a registration code.
        /// </summary>
        private int CreateResultInAbsenceZoneAndNotCoreTime(int result, int categoryId)
        {
            if (result > 0)
            {
                List<BerBeregningCargo> listOfSelectedZones = (from x in this._musteringSchemeCustomizedByRegistrations
                                                               where x.FravaerSone == 1 && x.Kjernetid == 0 && x.PauseSone == 0 && x.StempKode == 0
                                                               select x).ToList<BerBeregningCargo>();
                result = this.CreateZoneResult(listOfSelectedZones, categoryId, result, false);
            }
            return result;
        }


        /// <summary>
        /// Places the minutes against the first selected zone using the free time of all of them,
        /// and returns what is still unplaced; when there is no free time the input comes back
        /// unchanged.
        /// </summary>
        private int CreateZoneResult(List<BerBeregningCargo> listOfSelectedZones, int categoryId, int result, bool otZone = false)
        {
            int availableTime = this.FindAvailableTime(listOfSelectedZones);
            if (availableTime > 0 && listOfSelectedZones.Any<BerBeregningCargo>())
            {
                result = this.CreateFixedAbsenceResult(listOfSelectedZones[0], categoryId, result, availableTime, true, otZone);
            }
            return result;
        }


        /// <summary>
        /// True when the day counts as a day off: no normal-time row and no fixed-absence row for
        /// job 0, and a working-time length of 0. In that case sick-leave codes under temporary
        /// flex still set flex category 65.
        /// </summary>
        private bool HandleDayOff()
        {
            IdsStempParTempRad idsStempParTempRad = this._temporaryResultsList.GetAllRowsOrderedByZone().Find((IdsStempParTempRad x) => (x.KategoriNr == 1 || x.KategoriNr == 20) && x.JobbNr == 0);
            if (idsStempParTempRad == null)
            {
                // Falls back to any job-0 row with a category strictly between 1000 and 2000, the
                // range used for fixed-absence results.
                idsStempParTempRad = (from x in this._temporaryResultsList.GetAllRowsOrderedByZone()
                                      where x.KategoriNr > 1000 && x.KategoriNr < 2000 && x.JobbNr == 0
                                      select x).ToList<IdsStempParTempRad>().Find((IdsStempParTempRad x) => x.KategoriNr > 1000 && x.KategoriNr < 2000);
            }
            int count = this._statutoryLeaveList.Count;
            int workingTimeLength = (int)this._calculationSchemeContentMusteringScheme.WorkingTimeLength.TimeOfDay.TotalMinutes;
            if (idsStempParTempRad == null && workingTimeLength == 0)
            {
                for (int i = 0; i < count; i++)
                {
                    int avvikNr = this._statutoryLeaveList[i].AvvikNr;
                    if (this._usesTemporaryFlex && IsSickleaveCode(avvikNr))
                    {
                        this._flexCategory = 65;
                    }
                }
                Log.Debug(string.Format("PositionId: {0} on date: {1}. No fixed abcense result on this day. Day off.", this.PositionId, this.BerDato));
                // Returning true makes HandleStatutoryLeave stop before creating any leave
                // results.
                return true;
            }
            return false;
        }


        /// <summary>
        /// When the scheme registers the arrival automatically and it was used, normal-time rows
        /// for job 0 are reduced by the leave minutes. E.g. rows of 240 and 240 minutes with 300
        /// leave minutes become 0 and 180, the second then holding 3.0 hours.
        /// </summary>
        private void HandleStatutoryLeaveForAutomaticInInScheme(int totRes)
        {
            if (!this._automaticInInScheme)
            {
                return;
            }
            bool automaticInUsed = false;
            // A day without registrations counts as automatic in; otherwise the first registration
            // must carry flag 10.
            if (this._dayIsWithoutRegistrations)
            {
                automaticInUsed = true;
            }
            else if (this._registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.Flagg == 10)
            {
                automaticInUsed = true;
            }
            if (!automaticInUsed)
            {
                return;
            }
            // Any B4 or B5 registration on the day leaves normal time unchanged.
            BerStemplingerRad berStemplingerRad = this._registrationsWithOvertimeAndAbsenceInfo.Find((BerStemplingerRad x) => x.StemplingsData.RegistrationType == "B5" || x.StemplingsData.RegistrationType == "B4");
            if (berStemplingerRad != null)
            {
                return;
            }
            using (List<IdsStempParTempRad>.Enumerator normalTimeRowEnumerator = (from x in this._temporaryResultsList
                                                                     where (x.KategoriNr == 1 || x.KategoriNr == 20) && x.JobbNr == 0
                                                                     select x).ToList<IdsStempParTempRad>().GetEnumerator())
            {
                while (normalTimeRowEnumerator.MoveNext())
                {
                    IdsStempParTempRad idsStempParTempRad = normalTimeRowEnumerator.Current;
                    int rowMinutes = idsStempParTempRad.ResultatMin;
                    // Rows no larger than the remaining minutes are zeroed and the remainder
                    // carries on to the next row.
                    if (rowMinutes <= totRes)
                    {
                        idsStempParTempRad.ResultatMin = 0;
                        idsStempParTempRad.Resultat = 0.0;
                        totRes -= rowMinutes;
                    }
                    else
                    {
                        // The first larger row is reduced and its hours recomputed from the new
                        // minutes, and the walk stops there.
                        idsStempParTempRad.ResultatMin = idsStempParTempRad.ResultatMin - totRes;
                        idsStempParTempRad.Resultat = idsStempParTempRad.ResultatMin / 60.0;
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// With cost centers of type 1, books the leave minutes on the job given by the negated
        /// cost-center id, and also as normal time (category 1) when the absence code has
        /// OppdaterNormaltid set.
        /// </summary>
        private void CreateCostCenterResults(int resultInMinutes, int categoryId)
        {
            if (this._usesCostCenter && this._positionData.Position.CostCenterType == 1)
            {
                long? costCenterIdForCostCenterType = this.GetCostCenterIdForCostCenterType(0);
                if (costCenterIdForCostCenterType != null)
                {
                    // The negated id is used as the job number for these cost-center results.
                    long jobId = costCenterIdForCostCenterType.Value * -1L;
                    this.CreateDailyResultEntry(jobId, categoryId, resultInMinutes / 60.0, resultInMinutes, false, 0.0, 0, false, false, int.MinValue, this._results);
                    var kategoriNr = categoryId - 1000;
                    // Removing the 1000 offset gives the absence code again; First throws when no
                    // absence code has that number.
                    if (this._globalData.FravaerskodeListe.Values.First((FravaerskodeCargo x) => x.FravaerskodeNr == kategoriNr).OppdaterNormaltid == 1)
                    {
                        this.CreateDailyResultEntry(jobId, 1, resultInMinutes / 60.0, resultInMinutes, false, 0.0, 0, false, false, int.MinValue, this._results);
                    }
                }
            }
        }


        /// <summary>
        /// When any leave uses the hourly wage rule and the sick leaves together lie strictly
        /// between 0 % and 100 %, generates fixed attendance time for job 0 and, with cost centers
        /// of type 1, for the negated cost-center job.
        /// </summary>
        private void HandleHourlyWageRule(int stdTimerDag)
        {
            // Only ever switches the flag on; a flag already on stays on here.
            this.CheckIfHourlyWageRuleIsUsed();
            if (!this._useHourlyWageRuleForSickLeave)
            {
                return;
            }
            var totalPercentageForFixedSickLeaves = GetTotalPercentageForFixedSickLeaves();
            if (totalPercentageForFixedSickLeaves < 100.0 && totalPercentageForFixedSickLeaves > 0.0)
            {
                GenerateFixedAttendanceTimeForPartlySick(0L, totalPercentageForFixedSickLeaves, stdTimerDag);
                if (this._usesCostCenter && this._positionData.Position.CostCenterType == 1)
                {
                    var costCenterIdForCostCenterType = this.GetCostCenterIdForCostCenterType(0);
                    if (costCenterIdForCostCenterType != null)
                    {
                        var jobId = costCenterIdForCostCenterType.Value * -1L;
                        GenerateFixedAttendanceTimeForPartlySick(jobId, totalPercentageForFixedSickLeaves, stdTimerDag);
                    }
                }
            }
        }


        /// <summary>
        /// Sums the percentages of the leaves whose code is a sick-leave code; e.g. 50 % and 20 %
        /// give 70.
        /// </summary>
        private double GetTotalPercentageForFixedSickLeaves()
        {
            double totalPercentage = 0.0;
            foreach (AnsattAvvikCargo ansattAvvikCargo in this._statutoryLeaveList)
            {
                int avvikNr = ansattAvvikCargo.AvvikNr;
                if (IsSickleaveCode(avvikNr))
                {
                    totalPercentage += ansattAvvikCargo.AvvikVerdi;
                }
            }
            return totalPercentage;
        }


        /// <summary>
        /// Turns on the hourly-wage-rule flag when at least one statutory leave has
        /// UseHourlyWageRule set.
        /// </summary>
        private void CheckIfHourlyWageRuleIsUsed()
        {
            var ansattAvvikCargo = this._statutoryLeaveList.Find((AnsattAvvikCargo x) => x.UseHourlyWageRule);
            if (ansattAvvikCargo != null)
            {
                this._useHourlyWageRuleForSickLeave = true;
            }
        }
    }
}
