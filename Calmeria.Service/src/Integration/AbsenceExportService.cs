/*
 * Builds the rows of an absence export for a date range. Absence records are read through the
 * database repository and split into sick and non-sick lists by wage type. Each non-sick record
 * gets a percentage, either from recorded deviations or from calculation schemas, and
 * ManipulateAbsenceExportData then shapes the lists into rows. When the export setup includes an
 * end date, adjacent non-sick day records are merged into periods by ClubbingNonSickAbsenceList,
 * and sick periods are clipped to the requested range and have their hours recomputed from planned
 * work hours. Both steps read the same list of dated work hours, and CalculateExpectedWorkHours
 * removes its zero-hour entries, so the non-sick merging has to run first. Rows come back sorted
 * by position and start date.
 */
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration;
using Calmeria.Service.Beregning;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Integration.Export;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Integration
{
    /// <summary>
    /// Contains all service methods for 'Integration'.
    /// 
    /// Service layer abstracts the application's business rules, allowing the application to 
    /// have loose coupling.
    /// 
    /// It acts as a mediator between the data access layer (which deals with the data) and the 
    /// frontend/presentation layer (in our case it's usually the ASHX handlers). 
    /// 
    /// The service layer is usually the place where application validations are done.
    /// 
    /// </summary>
    public class AbsenceExportService : AbstractService
    {      
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsenceExportService));
        /// <summary>
        /// Repository that all absence and work-hour data is read from; it is set once, in a
        /// constructor.
        /// </summary>
        private readonly AbsenceExportSqlDB _db;
        /// <summary>
        /// Used in this class only to write error messages when retrieval or calculation fails.
        /// </summary>
        private readonly ExportService _itts = new ExportService();

        /// <summary>
        /// Wage type used to fetch sick absence day by day when the setup names no wage type and
        /// does not export the end date field.
        /// </summary>
        public const int WageTypeSick = 760;
        /// <summary>
        /// Wage type used for non-sick absence whenever the setup does not name a wage type of its
        /// own.
        /// </summary>
        private  const int WageTypeNonSick = 750;

        #region Constructor - Default

        /// <summary>
        /// Creates its own repository; the overload below takes one from the caller instead.
        /// </summary>
        public AbsenceExportService()
        {
            Log.TraceEntry();

            // Hook in the Database repository layer
            _db = new AbsenceExportSqlDB();          
           
            Log.TraceExit();
        }
        #endregion

        public AbsenceExportService(AbsenceExportSqlDB dbRepository)
        {
            Log.TraceEntry();

            // Hook in the database repository layer
            _db = dbRepository;

            Log.TraceExit();
        }

        /// <summary>
        /// EF022:3.1 [section 8.2.10 Absence Export: Daily files with icon/results]
        /// </summary>
        /// <param name="esc">ExportSetupData</param>      
        /// <param name="mec">ManualExportCargo</param>
        /// <returns>Absence ExportDataCargo</returns>
        public List<AbsenceExportCargo> ListAbsenceExportList(ExportSetupCargo esc, ManualExportCargo mec)
        {
            // Passes -1 as the position id to every repository query and a null transaction, so
            // the internal overload obtains, finalizes and, on failure, aborts its own
            // transaction.
            return ListAbsenceExportList(-1, esc, mec, null);
        }

        /// <summary>
        /// A caller that passes a transaction owns it: this method aborts or finalizes only the
        /// transaction it obtains itself when transaction is null.
        /// </summary>
        internal List<AbsenceExportCargo> ListAbsenceExportList(long positionId, ExportSetupCargo esc, ManualExportCargo mec, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, esc, mec, transaction);

            var trans = DataHelper.GetTransactionObject(transaction);

            List<AbsenceExportCargo> finalResults;
            try
            {
                // Both flags come from the fields chosen in the export setup; they decide how sick
                // data is fetched and whether day records are merged into periods.
                var endDateExists = CheckIfEndDateExistsInAbsenceSetup(esc);
                var percentageExists = CheckIfPercentageExistsInAbsenceSetup(esc);
                var userId = AuditLogService.GetIdentity().BrukerId;

                // Fetch the sick and non sick absence codes based on wage types
                var sickAbsenceData = new List<AbsenceExportCargo>();
                List<AbsenceExportCargo> nonSickAbsenceData;
                // When the setup names a wage type, only that type is fetched, as non-sick data,
                // and the sick list stays empty, so no sick rows are exported.
                if (esc.WageType != null)
                {
                    nonSickAbsenceData = _db.ListAbsenceDataDayByDay(positionId, mec, esc, esc.WageType.Value, userId, trans);
                }
                else
                {
                    // Sick codes are read as whole periods when the end date field is exported;
                    // otherwise they are read day by day under wage type 760, like the non-sick
                    // data.
                    sickAbsenceData = endDateExists
                        ? _db.ListAbsenceDataForSickCodes(positionId, mec, esc, userId, trans)
                        : _db.ListAbsenceDataDayByDay(positionId, mec, esc, WageTypeSick, userId, trans);

                    nonSickAbsenceData = _db.ListAbsenceDataDayByDay(positionId, mec, esc, WageTypeNonSick, userId, trans);
                }

                // With actual percentages, each non-sick record's share of its schema's working
                // day is computed here, and ManipulateAbsenceExportData then skips the deviation
                // lookup.
                if (esc.UseActualPercentage && nonSickAbsenceData.Count > 0)
                {
                    var beregningskjemaService = new BeregningskjemaService();
                    var grunndataService = new GrunndataService();
                    // Schemas are fetched once for all records and then matched to each record by
                    // schema number.
                    var beregningskjemaCargoes = beregningskjemaService.GetBeregningsskjemaCargoesBySkjemaNr(nonSickAbsenceData.Select(x => x.MSchema), trans).ToList();
                    // System value of the vacation absence code, compared with each record's
                    // absence code below.
                    var fraveersKode = Convert.ToInt32(grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_kode, trans));

                    foreach (var nonSickData in nonSickAbsenceData)
                    {
                        var beregningskjemaCargo = beregningskjemaCargoes.Find(schema => schema.SkjemaNr == nonSickData.MSchema);

                        // Vacation records use the schema's fixed hours when the schema is set up
                        // for that; every other record uses the schema's working length.
                        var workLength = nonSickData.Fravaerskode == fraveersKode && beregningskjemaCargo.UseFixedValueForVacation ?
                            DataHelper.ConvertTimePartFromDateToNumberOfHoursIn100s(beregningskjemaCargo.NumberOfHours) :
                            DataHelper.ConvertTimePartFromDateToNumberOfHoursIn100s(beregningskjemaCargo.SkjemaArbLengde);

                        // A zero or negative working length would divide by zero or give a
                        // negative share, so such a record counts as 100 percent.
                        if (workLength <= 0)
                        {
                            nonSickData.Percentage = 100;
                        }
                        else
                        {
                            // Hours are rounded to two decimals before dividing, and the result is
                            // rounded again. For example, 3.75 hours over a working length of 7.5
                            // in the same unit gives 50, while 9 over 7.5 gives 120, which is
                            // capped at 100 below.
                            var percentage = Math.Round(Math.Round(Convert.ToDouble(nonSickData.ResultInHours), 2) / workLength * 100, 2);

                            nonSickData.Percentage = percentage >= 100 ? 100 : percentage;
                        }
                    }

                }

                // Return WorkHoursList for Clubbing the Sick missing dates
                var listDatesWithWorkhours = _db.ListAbsenceCalculationDataForSickCodes(positionId, mec, esc, userId, trans); // EF022:3.1 [New.1]

                // Manipulate Absence data
                finalResults = ManipulateAbsenceExportData(nonSickAbsenceData, sickAbsenceData, listDatesWithWorkhours, endDateExists, percentageExists, mec, trans, esc.UseActualPercentage);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                _itts.Logingformat("", "Error while retrieving the absence export data.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                // Only a transaction obtained here is aborted; a transaction supplied by the
                // caller is left for the caller to roll back, and the exception is rethrown either
                // way.
                if (transaction == null)
                    trans.Abort();
                throw;
            }
            finally
            {
                // Runs after success and after an abort alike; a transaction supplied by the
                // caller is never finalized here.
                if (transaction == null)
                    trans.FinalizeTransaction();
            }
            Log.TraceExit(finalResults);
            return finalResults;
        }

        /// <summary>
        /// EF022:3.1 [section 8.2.10 Absence Export: Daily files with icon/results]
        /// </summary>
        /// <param name="ansattNr">Position based absence data</param>
        /// <param name="esc">ExportSetupData</param>      
        /// <param name="mec">ManualExportCargo</param>
        /// <returns>Absence ExportDataCargo</returns>
        public List<AbsenceExportCargo> ListAbsenceExportList(long ansattNr, ExportSetupCargo esc, ManualExportCargo mec)
        {
            // Same as the parameterless public overload, except that the given number is passed to
            // every repository query as the position id.
            return ListAbsenceExportList(ansattNr, esc, mec, null);
        }

        private static bool CheckIfPercentageExistsInAbsenceSetup(ExportSetupCargo esc)
        {
            // True when the export setup lists the percentage field; only then are deviation
            // percentages looked up for non-sick records.
            return esc.Hasfield((int)AbsenceExportFieldEnum.Percentage);
        }

        /// <summary>
        /// This method is used to Clubbing the Non sick and Sick missing dates.
        /// </summary>
        /// <param name="nonSickAbsenceData"></param>
        /// <param name="sickAbsenceData"></param>
        /// <param name="listDatesWithWorkhours"></param>
        /// <param name="endDateExists"></param>
        /// <param name="percentageExists"></param>
        /// <param name="mec"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private List<AbsenceExportCargo> ManipulateAbsenceExportData(List<AbsenceExportCargo> nonSickAbsenceData, List<AbsenceExportCargo> sickAbsenceData, List<AbsenceCalculationCargo> listDatesWithWorkhours, bool endDateExists, bool percentageExists, ManualExportCargo mec, ITransactionHelper transaction, bool useActualPercentage = false)
        {
            Log.TraceEntry(nonSickAbsenceData, sickAbsenceData, listDatesWithWorkhours, endDateExists, percentageExists, mec, transaction);

            // Despite its name, this list collects both non-sick and sick rows and is the list
            // returned.
            var nonSickFinalResults = new List<AbsenceExportCargo>();
            try
            {
                // When actual percentages have already been set by the caller, the deviation
                // lookup is skipped so that those values are kept.
                if (!useActualPercentage)
                {
                    SetPercentageOnNonsickAbsenceData(nonSickAbsenceData, percentageExists, transaction);
                }

                // NON SICK -->             
                if (nonSickAbsenceData.Count > 0 && listDatesWithWorkhours.Count > 0)
                {
                    // Non-sick rows are kept only when both the non-sick list and the work-hour
                    // list have entries; otherwise the result starts empty. With the end date
                    // exported, day records are merged into periods; without it, each day stays a
                    // row of its own.
                    if (endDateExists)
                    {
                        nonSickFinalResults = ClubbingNonSickAbsenceList(nonSickAbsenceData, listDatesWithWorkhours);
                    }
                    else
                    {
                        // Reuses the input list itself, so the sick rows added below are appended
                        // to the caller's non-sick list.
                        nonSickFinalResults = nonSickAbsenceData;
                        foreach (var absence in nonSickFinalResults)
                        {
                            absence.SetResultInHoursBasedOnExportResultOption(false);
                        }
                    }
                }

                // SICK -->
                foreach (var r in sickAbsenceData)
                {
                    // With the end date exported, sick periods are clipped to the requested range
                    // and their figures recomputed; otherwise each sick row is kept as fetched.
                    if (endDateExists)
                    {
                        // SETUP FROM AND TO DATES                   
                        if (DateTime.Compare(mec.Fromdate, r.StartDate) > 0)
                        {
                            r.StartDate = mec.Fromdate;
                        }

                        if (DateTime.Compare(r.EndDate, mec.Todate) > 0)
                        {
                            r.EndDate = mec.Todate;
                        }

                        // CALENDAR DAYS                        
                        var diff = r.EndDate.Subtract(r.StartDate);
                        // Both end dates count. For example, a period clipped to the 3rd through
                        // the 7th gives 4 + 1 = 5 calendar days.
                        var noOfDays = diff.Days + 1;
                        r.CalendarDays = noOfDays;

                        // CalculateExpectedWorkHours updates r itself and also deletes the
                        // zero-hour entries from listDatesWithWorkhours, which is why the non-sick
                        // merging above must run before this loop.
                        var aec = CalculateExpectedWorkHours(listDatesWithWorkhours, r);
                        r.ResultInDays = aec.ResultInDays;
                        r.ResultInHours = aec.ResultInHours;
                        r.SetResultInHoursBasedOnExportResultOption(false);
                        nonSickFinalResults.Add(r);
                    }
                    else
                    {
                        r.SetResultInHoursBasedOnExportResultOption(false);
                        nonSickFinalResults.Add(r);
                    }
                }

                if (nonSickFinalResults.Count > 0)
                {
                    nonSickFinalResults.Sort(delegate(AbsenceExportCargo ac1, AbsenceExportCargo ac2)
                        {
                            // Orders rows by position id as text under the current culture, then
                            // by start date, so a position's sick and non-sick rows interleave by
                            // date; position "10" sorts before "9".
                            if (ac1.PositionIdString != ac2.PositionIdString)
                                return string.Compare(ac1.PositionIdString, ac2.PositionIdString, StringComparison.CurrentCulture);                            
                            return ac1.StartDate.CompareTo(ac2.StartDate);
                        });
                }
            } catch (Exception exception)
            {
                Log.TraceCatch(exception);
                _itts.Logingformat("", "Error while retrieving the absence export data .", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                throw;
            }
            Log.TraceExit(nonSickFinalResults);
            return nonSickFinalResults;
        }

        private static void SetPercentageOnNonsickAbsenceData(List<AbsenceExportCargo> nonSickAbsenceData, bool percentageExists, ITransactionHelper transaction)
        {
            // Does nothing unless there are records and the percentage field is exported. Records
            // for which no deviation matches keep the percentage they already had.
            if (nonSickAbsenceData.Count > 0 & percentageExists)
            {
                // The date window for the deviation query runs from the earliest to the latest
                // start date among the records.
                var minDate = nonSickAbsenceData.Min(x => x.StartDate);
                var maxDate = nonSickAbsenceData.Max(x => x.StartDate);

                var absReturn = new AvvikService().ListAvvikBetweenDates(minDate, maxDate, transaction);

                // Set the percentage here
                foreach (var aec in nonSickAbsenceData)
                {
                    // A deviation matches when its employee number as text equals the record's
                    // position id, its dates enclose the whole record and its number equals the
                    // record's absence code; the first match wins.
                    var av = absReturn.Values.FirstOrDefault(x =>
                        x.AnsattNr.ToString() == aec.PositionIdString &&
                        x.FraDato <= aec.StartDate && x.TilDato >= aec.EndDate &&
                        x.AvvikNr == aec.Fravaerskode);

                    if (av != null)
                    {
                        aec.Percentage = av.AvvikVerdi;
                    }
                }
            }
        }

        /// <summary>
        /// Used to Clubbing(Joining dates together with same value which has weekend dates as missing date) the details. 
        /// </summary>
        protected List<AbsenceExportCargo> ClubbingNonSickAbsenceList(List<AbsenceExportCargo> nonSickAbsenceData,
            List<AbsenceCalculationCargo> listDatesWithWorkhours)
        {
            // Running state of the period being built: total hours, days, calendar days, and first
            // and last date. foundEvent is true while a period is open.
            var finalResults = new List<AbsenceExportCargo>();
            var total = 0.0;
            var foundEvent = false;
            var firstDate = new DateTime();
            var lastDate = new DateTime();
            double accumulatedDays = 1;
            var accumulatedCalendarDays = 1;

            if (nonSickAbsenceData.Count > 0)
            {
                // Sorts the caller's list in place by position id, wage type and start date, so
                // that records which may merge sit next to each other.
                nonSickAbsenceData.Sort(delegate(AbsenceExportCargo ac1, AbsenceExportCargo ac2)
                    {
                        if (ac1.PositionIdString != ac2.PositionIdString)
                            return string.Compare(ac1.PositionIdString, ac2.PositionIdString, StringComparison.CurrentCulture);                        
                        if (ac1.Lonnart != ac2.Lonnart)
                            return string.Compare(ac1.Lonnart, ac2.Lonnart, StringComparison.CurrentCulture);
                       return ac1.StartDate != ac2.StartDate ? 
                            (ac1.StartDate < ac2.StartDate ? -1 : 1) : 
                            0;                       
                    });           
            }

            // Each pass either extends the open period with record i + 1 and continues, or emits
            // the period as a row built from record i, the period's last record.
            for (var i = 0; i < nonSickAbsenceData.Count; i++)
            {
                double workHoursOnWeekend = 0;
                nonSickAbsenceData[i].SetResultInHoursBasedOnExportResultOption(false);

                var resultInHours = nonSickAbsenceData[i].ResultInHours;
                // A record whose hours equal double.MinValue within tolerance is emitted on its
                // own, with that value and its own dates, and with the day counters as they stand.
                if (!resultInHours.IsEqualToWithinTolerance(double.MinValue))
                {
                    // Planned hours for the record's day are read from the time-of-day part of
                    // WorkDateAndHours, so 07:30 gives 7.5. With no entry for that day, the
                    // planned hours stay 0.
                    var workDateAndHours =
                        listDatesWithWorkhours.Find(p => p.Dato == nonSickAbsenceData[i].StartDate &&
                                                        p.EmployeeID == Int64.Parse(nonSickAbsenceData[i].PositionIdString));
                    if (workDateAndHours != null)
                    {
                        var dateTime = workDateAndHours.WorkDateAndHours;
                        var timeSpan = dateTime.TimeOfDay;
                        workHoursOnWeekend = Convert.ToDouble(timeSpan.TotalHours);
                    }

                    // Opens a new period at this record when none is open. A record that was just
                    // merged arrives here with foundEvent still true, so the totals keep
                    // accumulating.
                    if (!foundEvent)
                    {
                        // Resetting the local variables values for every Start Event                   
                        total = Convert.ToDouble(nonSickAbsenceData[i].ResultInHours);
                        accumulatedDays = nonSickAbsenceData[i].ResultInDays;
                        accumulatedCalendarDays = 1;
                        firstDate = nonSickAbsenceData[i].StartDate;
                        lastDate = nonSickAbsenceData[i].EndDate;
                        foundEvent = true; // StartEvent found
                    }

                    // Checking next Record if it is StartEvent or EndEvent
                    if ((i + 1) < nonSickAbsenceData.Count)
                    {
                        double nextEventWorkHoursOnWeekend = 0;
                        nonSickAbsenceData[i + 1].SetResultInHoursBasedOnExportResultOption(false);

                        var nextEventHours = listDatesWithWorkhours.Find(p => p.Dato == nonSickAbsenceData[i + 1].StartDate
                                                                        && p.EmployeeID == Int64.Parse(nonSickAbsenceData[i].PositionIdString));
                        if (nextEventHours != null)
                        {
                            var dateTime = nextEventHours.WorkDateAndHours;
                            var timeSpan = dateTime.TimeOfDay;
                            nextEventWorkHoursOnWeekend = Convert.ToDouble(timeSpan.TotalHours);
                        }

                        // First rule: records on adjacent days merge when each record's hours
                        // equal its planned hours, the positions match directly or through
                        // IsSamePositionChain, and the wage types are equal.
                        if (nonSickAbsenceData[i].StartDate == nonSickAbsenceData[i + 1].StartDate.AddDays(-1))
                        {
                            if (nonSickAbsenceData[i].ResultInHours.IsEqualToWithinTolerance(workHoursOnWeekend) &&
                                nonSickAbsenceData[i + 1].ResultInHours.IsEqualToWithinTolerance(nextEventWorkHoursOnWeekend)
                                    && (nonSickAbsenceData[i].PositionIdString == nonSickAbsenceData[i + 1].PositionIdString || IsSamePositionChain(nonSickAbsenceData, i))
                                        && nonSickAbsenceData[i].Lonnart.Equals(nonSickAbsenceData[i + 1].Lonnart))
                            {
                                // A merge adds the next record's hours and days, counts one more
                                // calendar day and moves the period end; continue leaves the
                                // period open for the next comparison.
                                total = total + Convert.ToDouble(nonSickAbsenceData[i + 1].ResultInHours);
                                accumulatedDays = accumulatedDays + nonSickAbsenceData[i + 1].ResultInDays;
                                accumulatedCalendarDays = accumulatedCalendarDays + 1;
                                lastDate = nonSickAbsenceData[i + 1].StartDate;
                                continue;
                            }
                        }

                        // Checking if the Records totalHours is 1 and
                        // Next records startDate is One day after the Startdate and its toalHours is 1.
                        if (nonSickAbsenceData[i].StartDate == nonSickAbsenceData[i + 1].StartDate.AddDays(-1))
                        {
                            // Second rule: records on adjacent days also merge when both hold
                            // exactly 1 hour, whatever their planned hours.
                            if (nonSickAbsenceData[i].ResultInHours.IsEqualToWithinTolerance(1) && nonSickAbsenceData[i + 1].ResultInHours.IsEqualToWithinTolerance(1)
                                && (nonSickAbsenceData[i].PositionIdString == nonSickAbsenceData[i + 1].PositionIdString || IsSamePositionChain(nonSickAbsenceData, i))
                                    && nonSickAbsenceData[i].Lonnart.Equals(nonSickAbsenceData[i + 1].Lonnart))
                            {
                                total = total + Convert.ToDouble(nonSickAbsenceData[i + 1].ResultInHours);
                                accumulatedDays = accumulatedDays + nonSickAbsenceData[i + 1].ResultInDays;
                                accumulatedCalendarDays = accumulatedCalendarDays + 1;
                                lastDate = nonSickAbsenceData[i + 1].StartDate;
                                continue;
                            }
                        }

                        // Below condition is used, when there is a Public Holiday in between 
                        // all the Next Record.
                        if (nonSickAbsenceData[i].StartDate != nonSickAbsenceData[i + 1].StartDate.AddDays(-1) &&
                            nonSickAbsenceData[i].ResultInHours.IsEqualToWithinTolerance(1.0) &&
                            nonSickAbsenceData[i + 1].ResultInHours.IsEqualToWithinTolerance(1.0) &&
                            (nonSickAbsenceData[i].PositionIdString == nonSickAbsenceData[i + 1].PositionIdString || IsSamePositionChain(nonSickAbsenceData, i))
                            && nonSickAbsenceData[i].Lonnart.Equals(nonSickAbsenceData[i + 1].Lonnart))
                        {
                            // Third rule: across a gap, records of 1 hour each merge only if
                            // FindHolidayWithinDateRange finds no planned hours on the days in
                            // between. dateDifference counts those days: from the 5th to the 8th
                            // it is 8 - 6 = 2, so the 6th and 7th are checked.
                            var dateDifference = nonSickAbsenceData[i + 1].StartDate.Subtract(nonSickAbsenceData[i].StartDate.AddDays(1));

                            // If Publicholiday flag is True for all between dates..... its same reccord
                            if (FindHolidayWithinDateRange(dateDifference.Days, listDatesWithWorkhours, nonSickAbsenceData[i]))
                            {
                                // Calendar days grow by the full distance between the two start
                                // dates, 3 in that example, so the skipped days are counted.
                                accumulatedCalendarDays = accumulatedCalendarDays + Convert.ToInt32(nonSickAbsenceData[i + 1].StartDate.Subtract(nonSickAbsenceData[i].StartDate).Days);
                                // Condition to display highlighted rows
                                total = total + Convert.ToDouble(nonSickAbsenceData[i + 1].ResultInHours);
                                accumulatedDays = accumulatedDays + nonSickAbsenceData[i + 1].ResultInDays;
                                lastDate = nonSickAbsenceData[i + 1].StartDate;
                                continue;
                            }

                            // ELSE print this absence and start a new
                            var newCargo = CreateCargoWithDatesAndResults(nonSickAbsenceData[i], total,
                                new DateTimeInterval(firstDate, lastDate),accumulatedDays,accumulatedCalendarDays);
                            // No merge across the gap: the period so far is emitted, and the next
                            // record opens a new one.
                            finalResults.Add(newCargo);                          
                            foundEvent = false;
                            continue;
                        }

                        // Below If condition is for Weekends when not 
                        // weekend work hours is marked then those records are separate.
                        if (nonSickAbsenceData[i].StartDate != nonSickAbsenceData[i + 1].StartDate.AddDays(-1) &&
                            nonSickAbsenceData[i].ResultInHours.IsEqualToWithinTolerance(workHoursOnWeekend) &&
                            nonSickAbsenceData[i + 1].ResultInHours.IsEqualToWithinTolerance(nextEventWorkHoursOnWeekend)
                            && (nonSickAbsenceData[i].PositionIdString == nonSickAbsenceData[i + 1].PositionIdString || IsSamePositionChain(nonSickAbsenceData, i))
                            && nonSickAbsenceData[i].Lonnart.Equals(nonSickAbsenceData[i + 1].Lonnart))
                        {
                            // Fourth rule: the same gap check, this time for records whose hours
                            // equal their planned hours.
                            var dateDifference = nonSickAbsenceData[i + 1].StartDate.Subtract(nonSickAbsenceData[i].StartDate.AddDays(1));

                            // If Publicholiday flag is True for all between dates..... its same reccord
                            if (FindHolidayWithinDateRange(dateDifference.Days, listDatesWithWorkhours, nonSickAbsenceData[i]))
                            {
                                accumulatedCalendarDays = accumulatedCalendarDays + Convert.ToInt32(nonSickAbsenceData[i + 1].StartDate.Subtract(nonSickAbsenceData[i].StartDate).Days);
                                // Condition to display highlighted rows
                                total = total + Convert.ToDouble(nonSickAbsenceData[i + 1].ResultInHours);
                                accumulatedDays = accumulatedDays + nonSickAbsenceData[i + 1].ResultInDays;
                                lastDate = nonSickAbsenceData[i + 1].StartDate;
                                continue;
                            }
                            // ELSE print this absence and start a new
                            var newCargo = CreateCargoWithDatesAndResults(nonSickAbsenceData[i], total,
                                new DateTimeInterval(firstDate, lastDate), accumulatedDays,accumulatedCalendarDays);
                            finalResults.Add(newCargo);
                           
                            foundEvent = false;
                            continue;
                        }


                        // No rule matched, so the open period ends at record i.
                        var cargoAdded = CreateCargoWithDatesAndResults(nonSickAbsenceData[i], total,
                                new DateTimeInterval(firstDate, lastDate), accumulatedDays, accumulatedCalendarDays);
                        finalResults.Add(cargoAdded);
                        foundEvent = false;
                    }
                    else
                    {
                        // Last record: the open period, or this record alone if it has just opened
                        // one, becomes the final row.
                        var newCargo = CreateCargoWithDatesAndResults(nonSickAbsenceData[i], total,
                                new DateTimeInterval(firstDate, lastDate), accumulatedDays, accumulatedCalendarDays);
                        finalResults.Add(newCargo);                       
                    }
                }
                else
                {
                    var newCargo = CreateCargoWithDatesAndResults(nonSickAbsenceData[i], double.MinValue,
                                                                  new DateTimeInterval(nonSickAbsenceData[i].StartDate, nonSickAbsenceData[i].EndDate), accumulatedDays, accumulatedCalendarDays);
                    finalResults.Add(newCargo);                  
                }
            }
            return finalResults;
        }

        /// <summary>
        /// True when the current and next records share an external employee id that is not
        /// long.MinValue and a non-empty correlation id, which lets records with different position
        /// ids merge. The caller must make sure index + 1 is in range.
        /// </summary>
        private static bool IsSamePositionChain(List<AbsenceExportCargo> nonSickAbsenceData, int currentRecordIndex)
        {
            return (nonSickAbsenceData[currentRecordIndex].ExternalEmployeeId != long.MinValue &&
                                       !string.IsNullOrEmpty(nonSickAbsenceData[currentRecordIndex].CorrelationId) &&
                                       nonSickAbsenceData[currentRecordIndex].ExternalEmployeeId == nonSickAbsenceData[currentRecordIndex + 1].ExternalEmployeeId &&
                                       nonSickAbsenceData[currentRecordIndex].CorrelationId == nonSickAbsenceData[currentRecordIndex + 1].CorrelationId);
        }

        private AbsenceExportCargo CreateCargoWithDatesAndResults(AbsenceExportCargo cargo, double resultsInHours,
            DateTimeInterval startAndEndDate, double resultInDays, int calendarDays)
        {
            // Every field not set below comes from the given record through CopyDagligResultCargo,
            // so a merged period carries the data of its last record.
            var cargoAdded = cargo.CopyDagligResultCargo;
            cargoAdded.ResultInHours = resultsInHours;
            cargoAdded.StartDate = startAndEndDate.Start;
            cargoAdded.EndDate = startAndEndDate.End;
            cargoAdded.ResultInDays = resultInDays;
            cargoAdded.CalendarDays = calendarDays;
            cargoAdded.Percentage = cargo.Percentage;
            return cargoAdded;
        }

        /// <summary>
        /// Checks the days from cargo.StartDate + 1 through cargo.StartDate + days. A day with
        /// nonzero planned hours returns false, a day missing from the list counts as free, and 0
        /// or fewer days returns true.
        /// </summary>
        public bool FindHolidayWithinDateRange(int days, List<AbsenceCalculationCargo> listDatesWithWorkhours, AbsenceExportCargo cargo)
        {
            for (var j = 0; j < days; j++)
            {
                var date = cargo.StartDate.AddDays(j + 1);
                var dateByEmployee = listDatesWithWorkhours.Find(p => p.Dato == date && p.EmployeeID == Int64.Parse(cargo.PositionIdString));
                if (dateByEmployee != null)
                {
                    if (!dateByEmployee.WorkDateAndHours.TimeOfDay.TotalHours.IsEqualToWithinTolerance(0.0))
                        return false;
                }
            }
            return true;
        }


        /// <summary>
        /// This method is used to Calculate Expected WorkHours.
        /// </summary>
        /// <param name="listDatesWithWorkhours"></param>
        /// <param name="aec"></param>
        /// <returns></returns>
        private AbsenceExportCargo CalculateExpectedWorkHours(List<AbsenceCalculationCargo> listDatesWithWorkhours,
            AbsenceExportCargo aec)
        {
            Log.TraceEntry(listDatesWithWorkhours, aec);

            double totalHour = 0;
            double totalDays = 0;
            // Same object as aec: the record passed in is updated and returned.
            var absenceExportCargo = aec;
            try
            {
                // Filtering our all the "NULLS" working date with 0 Hrs.
                listDatesWithWorkhours.RemoveAll(item => Math.Abs(item.WorkDateAndHours.TimeOfDay.TotalHours - 0.0) < 0.00001);

                foreach (var listDates in listDatesWithWorkhours)
                {
                    // Sums the planned hours of the record's position on each day from StartDate
                    // to EndDate inclusive; totalDays counts only days with nonzero planned hours.
                    if (listDates.EmployeeID == Convert.ToInt64(aec.PositionIdString))
                    {
                        if (DateTime.Compare(aec.StartDate, listDates.Dato) <= 0 &&
                            DateTime.Compare(listDates.Dato, aec.EndDate) <= 0)
                        {
                            totalHour = totalHour + ConvertToInt(listDates.WorkDateAndHours);
                            totalDays = totalDays + 1;
                        }
                    }
                }

                var percentage = Convert.ToDouble(aec.Percentage);
                // Hours are scaled by the record's percentage. For example, three days of 07:30 at
                // 50 percent give 22.5 * 50 / 100 = 11.25 hours and 3 days.
                totalHour = (totalHour * percentage) / 100;

                absenceExportCargo.ResultInHours = totalHour;
                absenceExportCargo.ResultInDays = totalDays;
            }catch (Exception exception)
            {
                Log.TraceCatch(exception);

                _itts.Logingformat("", "Error while calculating the result in days / hours .", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                throw;
            }
            Log.TraceExit(absenceExportCargo);
            return absenceExportCargo;
        }

        private double ConvertToInt(DateTime workHours)
        {
            // Uses only the hours and minutes of the time part, ignoring the date and the seconds;
            // 07:45 gives 7 + 45 / 60 = 7.75, a fractional value.
            return Convert.ToDouble(0 + workHours.Hour + Convert.ToDouble(workHours.Minute) / 60);
        }

        /// <summary>
        /// Find whether the "Slutt Dato" exists in the absence export setups 
        /// </summary>
        /// <param name="esc"></param>
        /// <returns></returns>
        private bool CheckIfEndDateExistsInAbsenceSetup(ExportSetupCargo esc)
        {
            // True when the setup lists the end date field; this switches sick data to whole
            // periods and non-sick data to merged periods.
            return esc.Hasfield((int)AbsenceExportFieldEnum.EndDate);
        }
    }
}
