using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    // ReSharper disable once InconsistentNaming
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// This method gets absence rows for the given position on the provided date.
        /// </summary>
        public List<OverviewAbsence> ListAbsencesOnCurrentOrPastDateForPosition(long positionId, DateTime date)
        {
            // Each public entry point opens its own transaction and completes it only after the
            // internal overload returns; an exception leaves it uncompleted.
            using (var conn = new TransactionHelper())
            {
                var response = ListAbsencesOnCurrentOrPastDateForPosition(positionId, date, conn);

                conn.Complete();
                return response;
            }
        }

        /// <summary>
        /// This method gets absence rows for the given position on the provided date.
        /// </summary>
        internal List<OverviewAbsence> ListAbsencesOnCurrentOrPastDateForPosition(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Holds user-added absences keyed first by position and then by absence id.
            IDictionary<long, Dictionary<long, ScheduleShiftBrickAbsenceDTL>> amlAbsencesAddedByUser;
            var absenceRows = new AbsenceRowSQL().ListForPositionOnDate(positionId, date, date, transaction);

            var ansvarRows = new AnsvarSQL().Lista(positionId, date, date, transaction);

            var absencesAddedByUser = new ScheduleShiftDesignAbsenceSQL().ListForPositionOnDate(positionId, date, date, transaction);

            //Get data based on missing time allocation
            var dailyPayInfo = new AmlCalculationService().GetAmountInfoForPeriodWithBuffer(new AmlAmountCalcArgs
            {
                positionIds = new[]
                {
                    positionId
                },
                period = date.Date.By(date.Date),
                code = null,
                specialFunctionType = (int)SpecialFunctionTypesEnum.DailyAccumulated
            }, 14);

            //Get data based on missing overtime allocation
            var overtimePayInfo = new AmlCalculationService().GetAmountInfoForPeriodWithBuffer(new AmlAmountCalcArgs
            {
                positionIds = new[]
                {
                    positionId
                },
                period = date.Date.By(date.Date),
                code = null,
                specialFunctionType = (int)SpecialFunctionTypesEnum.OvertimeCalculation
            }, 14);

            // The per-position lookup runs only when the date query found user-added absences;
            // otherwise an empty dictionary keyed by positionId keeps the later ContainsKey check
            // uniform.
            if (absencesAddedByUser.Count > 0)
            {
                amlAbsencesAddedByUser = new ScheduleShiftDesignAbsenceSQL().ListForPositions(new List<long>
                {
                    positionId
                },
                    date.Date,
                    transaction);
            }
            else
            {
                amlAbsencesAddedByUser = new Dictionary<long, Dictionary<long, ScheduleShiftBrickAbsenceDTL>>()
                { { positionId, new Dictionary<long, ScheduleShiftBrickAbsenceDTL>()} };
            }

            var listOfResults = new List<OverviewAbsence>();
            if (absenceRows.Count > 0)
            {
                // Grouping by personal information keeps only the first row per person, and that
                // first row's Status (1 or 2) decides whether the whole group is included at all.
                listOfResults.AddRange(from a in absenceRows
                    group a by a.IDPersonalInformation
                    into groupedByIdPi
                    where groupedByIdPi.First().Status == 1 || groupedByIdPi.First().Status == 2
                    select new OverviewAbsence
                    {
                        AbsenceText = groupedByIdPi.First().Arsaker,
                        AbsenceRowId = groupedByIdPi.First().IDNarvaro,
                        AbsenceType = groupedByIdPi.First().Statustyp == -1 ? 2 : 1,
                        Status = groupedByIdPi.First().Status,
                        IsAddedByUser = false,
                    });
            }

            if (ansvarRows.Count > 0)
            {
                var codePaidTime = new List<string> { "INJOB.CURRENT_SICK_LEAVE_AFTER_15", ScheduleShiftDesignAbsenceSQL.ScSaLoonSubLvl1 };

                listOfResults.AddRange(from a in ansvarRows
                                       where !codePaidTime.Contains(a.Orsak) && (a.Status == 1 || a.Status == 2)
                                       // Sorting out duplicates (only possible non-paid time currently)
                                       group a by a.IdPersonalInformation
                                       into groupedByIdPi
                                       // Sorting out duplicates - SICKNESSALLOWANCE has two rows for the same date, but only one is relevant for lø13
                                       group groupedByIdPi.First() by groupedByIdPi.First().Datum
                                       into groupedByDate
                                       select new OverviewAbsence
                                       {
                                           AbsenceText = groupedByDate.First().Orsak,
                                           AbsenceRowId = groupedByDate.First().IdAnsvar,
                                           AbsenceType = groupedByDate.First().Pro > 0 || groupedByDate.First().Lault == -1 || groupedByDate.First().Status == 2 ? 2 : 1,
                                           Status = groupedByDate.First().Status,
                                           IsAddedByUser = false,
                                       });
            }

            if (amlAbsencesAddedByUser.Count > 0 && amlAbsencesAddedByUser.ContainsKey(positionId))
            {

                listOfResults.AddRange(from frv in amlAbsencesAddedByUser[positionId]
                                       select new OverviewAbsence
                                       {
                                           AbsenceText = frv.Value.Beskrivning,
                                           AbsenceRowId = frv.Value.IdAbsence,
                                           AbsenceType = frv.Value.Registreringstyp == -1 ? 2 : 1,
                                           Status = frv.Value.Attesterad ? 2 : 1,
                                           IsAddedByUser = true,
                                           PaymentInformation = frv.Value.PaymentInformation,
                                           MinutesInOvertid = frv.Value.Overtidminuter,
                                           ClaimMinutes = frv.Value.BegartMinuter
                                       });
            }

            // dailyPayInfo is indexed by positionId without a key check, so the pay-info lookup
            // must return an entry for every requested position or this throws.
            if (absenceRows.Count > 0
                && dailyPayInfo[positionId] != null 
                && dailyPayInfo[positionId].Any(x => absenceRows.Any(y => y.IDNarvaro == x.IDNarvaro)))
            {
                //Add absencerow missing daily allowance on the last day
                var restRowsDuringDayForMissingDaily = dailyPayInfo[positionId].Where(x => x.Datum == date.Date.AddDays(-1) && x.Restminuter > 0);
                foreach (var restrow in restRowsDuringDayForMissingDaily)
                {
                    // Results are matched by row id, so user-added absences whose IdAbsence equals
                    // an IDNarvaro value would also be flagged.
                    var absenceRow = listOfResults.FirstOrDefault(x => x.AbsenceRowId == restrow.IDNarvaro);
                    if (absenceRow != null)
                    {
                        absenceRow.MissingDailyAllowance = true;
                    }
                }
            }

            //Add overtimerad I en absence
            if (absenceRows.Count > 0
                && overtimePayInfo[positionId] != null
                && overtimePayInfo[positionId]
                    .Any(x => absenceRows.Any(y =>
                        y.IDNarvaro == x.IDNarvaro && x.Sammandragstyp == AbsenceSummaryOvertid)))
            {
                // The same filter as the condition above is evaluated again here, so
                // overtimePayInfo is scanned twice.
                var overtimeRows = overtimePayInfo[positionId].Where(x =>
                    absenceRows.Any(y => y.IDNarvaro == x.IDNarvaro) && x.Sammandragstyp == AbsenceSummaryOvertid);

                foreach (var overtimeRow in overtimeRows)
                {
                    var absenceRow = listOfResults.FirstOrDefault(x => x.AbsenceRowId == overtimeRow.IDNarvaro);
                    if (absenceRow != null)
                    {
                        absenceRow.HasAssignedOvertime = true;
                    }
                }
            }

            // Results from all three sources are merged and then sorted by absence text only, so
            // the order among equal texts follows insertion order.
            return listOfResults.OrderBy(x => x.AbsenceText).ToList();
        }

        private Dictionary<long, RegistreringsListe> ListAbsenceRegistrationsOnDate(long positionId, DateTime date, ITransactionHelper t)
        {
            var scheduleService = new PlanningService();
            var registrationsList =
                scheduleService.FetchPlanneringsListeDetail(positionId, date.Date, date.Date, false, t);

            // Returns null when nothing was planned for the position, so callers must check for
            // null before indexing.
            if (registrationsList == null || !registrationsList.ContainsKey(positionId))
            {
                // Den kan uteblivet, ska ju inte rakna nedan kod
                return null;
            }

            return registrationsList;
        }

        private Dictionary<long, List<DailyResultCargoMini>> ListAbsenceResultsOnDate(long positionId, DateTime date, ITransactionHelper t)
        {
            var resultsList = DagligResultatSQL.ListaResultatRåa(new[]
            {
                positionId
            }, date.Date, date.Date, t);

            return resultsList;
        }

        /// <summary>
        /// Returns null when no worker row exists for the position on the date or no scheme starts
        /// on that exact date.
        /// </summary>
        private int? GetSchemeOnDayFromCacheOrFetch(long positionId, DateTime date, ITransactionHelper t)
        {
            int? schemeId = null;
            var worker = WorkerAuxillarySQL.ListaForPersonalInformations(new List<long>
                {
                    positionId
                }, date.Date, date.Date, t)
                .SingleOrDefault();

            if (worker != null)
            {
                var workersScheme = new WorkersSchemeScheduleService()
                    .FetchSchemesForWorker(worker.AgreementMembershipId, date.Date, t);

                // Only a scheme entry whose key falls on the same calendar date is used; earlier
                // entries are not carried forward.
                if (workersScheme.Any(x => x.Key.Date == date.Date))
                {
                    schemeId = workersScheme.First(x => x.Key.Date == date.Date).Value;
                }
            }

            return schemeId;
        }

        /// <summary>
        /// This method gets sick leaves (ansvar) rows for the given position on the provided date.
        /// </summary>
        public List<AnsattAvvikCargo> ListSickLeavesOnDateForPosition(long positionId, DateTime date)
        {
            using (var conn = new TransactionHelper())
            {
                var response = ListSickLeavesOnDateForPosition(positionId, date, conn);

                conn.Complete();
                return response;
            }
        }

        /// <summary>
        /// This method gets sick leaves (ansvar) rows for the given position on the provided date.
        /// </summary>
        internal List<AnsattAvvikCargo> ListSickLeavesOnDateForPosition(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Unlike the absence lookup, these sick leave rows are returned unfiltered, including
            // duplicates and every status.
            return new AnsvarSQL().Lista(new List<long> { positionId },
                                         date,
                                         date,
                                         transaction);
        }

        /// <summary>
        /// Gets the AML for an options object. The context must be that of an arbete schema (WorkSchedule).
        /// </summary>
        /// <returns>The start of the time span is that of the first time span to be calculated, whilst the end of the time is stretched with a day.</returns>
        public AmlSumsWithRowsToCalculate GetAmlResultsForOptions(AmlViolationsOptions options)
        {
            using (var conn = new TransactionHelper())
            {
                var response = GetAmlResultsForOptions(options, conn);

                conn.Complete();
                return response;
            }
        }

        /// <summary>
        /// Gets the AML for an options object. The context must be that of an arbete schema (WorkSchedule).
        /// </summary>
        /// <returns>The start of the time span is that of the first time span to be calculated, whilst the end of the time is stretched with a day.</returns>
        internal AmlSumsWithRowsToCalculate GetAmlResultsForOptions(AmlViolationsOptions options, ITransactionHelper transaction)
        {
            var rowsToCalculate = new List<WorkScheduleRowForAml>
                        {
                            new WorkScheduleRowForAml
                            {
                                RowId = options.PositionId
                            }
                        };


            //add all days in range to every row. Is later filled with data
            AttachRowDayDataFromSchemes(rowsToCalculate, options, transaction);

            //Step 2: We need to capture our AML calculation in a date-range.
            //We'll capture since start of given day, until end of given day.
            var dateInterval = GetDateIntervalWithBuffer(options);

            var memberPosConstraintFilter = new List<MemberPositionConstraintFilterArgs>
            {
                new MemberPositionConstraintFilterArgs
                {
                    From = dateInterval.Start,
                    To = dateInterval.End.ChangeTime(23, 59, 59),
                    MemberPositionId = rowsToCalculate.Select(x => x.RowId).ToList(),
                    Relationships =
                    {
                        MemberPositionConstraintFilterRelationship.MemberPositionConstraintFilterRelationshipAnd(new List<MemberPositionConstraintPredicate>
                    {
                        MemberPositionConstraintPredicate.MemberPositionConstraintPredicateEqual(
                            MemberPositionConstraintPropertyType.PositionType, 0)
                    })
                    }
                }
            };

            // Only allocation constraint groups 03 to 07 and position type 0 are calculated, and
            // scheme row attestations are not fetched.
            var amlSumsAndErrorsResult = new AmlCalculationService().PerformCalculationOnConstraintResult(
                                                    new AmlCalculationService().GetAmlListForArguments(RawResultFunctionType.Run,
                                                        memberPositionConstraints: memberPosConstraintFilter,
                                                        allocationConstraints: new List<int>
                                                        {
                                                            (int) AllocationTypesEnum.ConstraintGroup03,
                                                            (int) AllocationTypesEnum.ConstraintGroup04,
                                                            (int) AllocationTypesEnum.ConstraintGroup05,
                                                            (int) AllocationTypesEnum.ConstraintGroup06,
                                                            (int) AllocationTypesEnum.ConstraintGroup07
                                                        },
                                                        dontFetchSchemeRowAttest: true));

            // Calculation results are merged back into the rows, which replace the list built from
            // schemes.
            rowsToCalculate = CombineAMLCalculationResultsIntoRows(amlSumsAndErrorsResult, rowsToCalculate, options, transaction);

            return new AmlSumsWithRowsToCalculate
            {
                AmlResult = amlSumsAndErrorsResult,
                Rows = rowsToCalculate
            };
        }

        /// <summary>
        /// Method that sets the values of the combined structure based on selected dates on the given schemes and attaching the resulting schemes to each row. These performs the basis of the AML calculations.
        /// </summary>
        private void AttachRowDayDataFromSchemes(List<WorkScheduleRowForAml> rowsToCalculate, AmlViolationsOptions options, ITransactionHelper t)
        {
            // With no explicit full days and IncludeDaysFromSchedule set, every date from DateFrom
            // to DateTo is used; otherwise only FullDays.
            var days = options.FullDays.Count == 0 && options.IncludeDaysFromSchedule
                ? GetDatesForToday(options.DateFrom, options.DateTo).ToList()
                : options.FullDays;

            for (var i = 0; i < rowsToCalculate.Count; i++)
            {
                for (var j = 0; j < days.Count; j++)
                {
                    // A scheme is looked up per day only when the row has no Scheman of its own;
                    // otherwise SchemeId stays null and the row's schemes feed DetermineStopDay.
                    var schemeId = rowsToCalculate[i].Scheman == null //using schemes from row if not null, if row planner or leader they are null-> better use them
                        ? GetSchemeOnDayFromCacheOrFetch(rowsToCalculate[i].RowId, days[j], t)
                        : null;

                    var rowForAml = new WorkScheduleDayForAml
                    {
                        Date = days[j].Date,
                        Stop = DetermineStopDay(options, days[j], schemeId, rowsToCalculate[i].Scheman),
                        SchemeId = schemeId,
                        Enhetstid = 0,
                        IncludeThisDay = options.IncludeDaysFromSchedule || options.IncludeDaysNotTakenFromSchedule || options.FullDays.Contains(days[j]) || options.FrvDaysId.Contains(days[j])
                    };

                    rowsToCalculate[i].Workdays.Add(rowForAml);
                }
            }
        }

        private static DateTimeInterval GetDateIntervalWithBuffer(AmlViolationsOptions options)
        {
            // Both buffers stay zero unless the sums type is LO13_GODKJENNINGSGRUNNLAG, so the
            // other types use the bare period.
            var futureBuffer = 0;
            var pastBuffer = 0;
            if(options.AmlSumsType == (int)CalculationPeriodSumsType.LO13_GODKJENNINGSGRUNNLAG)
            {
                if (options.AmlSumsIntervalType == (int)CalculationPeriodSumsIntervalType.Year)
                {
                    // For a yearly interval the buffers depend on the StoreAarsplan setting: 14
                    // days on both sides when set, otherwise 13 days back and 5 days forward.
                    futureBuffer = ConfigurationSupport.StoreAarsplan
                        ? 14
                        : 5;
                    pastBuffer = ConfigurationSupport.StoreAarsplan
                        ? 14
                        : 13;

                }
                else if (options.AmlSumsIntervalType == (int)CalculationPeriodSumsIntervalType.HalfYear)
                {
                    //Must be four in order for the rule "after three save on the fourth" to apply correctly after 1 january
                    futureBuffer = 4;
                    //Must be +1 in order for the rule "after three save on the fourth" to apply correctly after 30 june / 31 december
                    pastBuffer = 8;
                }
            }

            // Yearly intervals start from the period start with the false flag and end at the year
            // turn; all other interval types use the true flag and the period end.
            var dateInterval = new DateTimeInterval(
                    options.AmlSumsIntervalType == (int)CalculationPeriodSumsIntervalType.Year
                        ? MetodSQL.GetCurrentPeriodStartDate(false, options.DateFrom).AddDays(-1 * pastBuffer) //if year, add buffer so that we exclude wrong days
                        : MetodSQL.GetCurrentPeriodStartDate(true, options.DateFrom).AddDays(-1 * pastBuffer),
                    options.AmlSumsIntervalType == (int)CalculationPeriodSumsIntervalType.Year
                        ? MetodSQL.GetTurnOfAarsPerioden(MetodSQL.GetCurrentPeriodStartDate(false, options.DateFrom)).AddDays(futureBuffer)
                        : MetodSQL.GetAvslutPeriodSlut(options.DateFrom).AddDays(futureBuffer)
                );

            return dateInterval;
        }
    }
}
