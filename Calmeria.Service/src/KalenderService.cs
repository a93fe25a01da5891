using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using SupportLibrary.Data;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Kalender;
using Calmeria.DataAccess.Kalender;
using Calmeria.Service.Beregning;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Grunndata;
using Calmeria.Service.ShiftPlan;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service
{
    public class KalenderService : AbstractService
    {
        public const int MaxLengthForCalendarName = 80;

        #region fields

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(KalenderService));

        private readonly KalenderSqlDB _sql = new KalenderSqlDB();

        #endregion

        public KalenderService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        public KalenderDataCargo HentKalenderData(int kalenderNr, DateTime dato)
        {
            return HentKalenderData(kalenderNr, dato, null);
        }

        /// <summary>
        /// Hent data på en gitt dato fra en kalender og retuner det som et kalendercargo objekt
        /// </summary>
        /// <param name="kalenderNr">kalendernummer</param>
        /// <param name="date">Dato det skal hentes kalender data ifra</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>CalendarData for the given calendar nr on the given date</returns>
        internal KalenderDataCargo HentKalenderData(int kalenderNr, DateTime date, ITransactionHelper transaction)
        {
            // Returns null when the calendar has no data on that date.
            var calendarData = GetCalendarDataForCalendarsInListOnDate(new List<int> { kalenderNr }, date, transaction);
            return calendarData.FirstOrDefault();
        }

        /// <summary>
        /// Henter kalenderdata for alle kalenderne i listen for en gitt dato
        /// </summary>
        /// <param name="calendarNumberList">list of calendar numbers to filter by. If list is empty/null no filtering is done.</param>
        /// <param name="date">The date to get data for</param>
        /// <returns>A list of calender data for the specified calendars (if any) on the given date.</returns>
        public List<KalenderDataCargo> GetCalendarDataForCalendarsInListOnDate(List<int> calendarNumberList, DateTime date)
        {
            return GetCalendarDataForCalendarsInListOnDate(calendarNumberList, date, null);
        }

        /// <summary>
        /// Henter kalenderdata for alle kalenderne i listen for en gitt dato
        /// </summary>
        /// <param name="calendarNumberList">Kalendernummeret i berørt periode</param>
        /// <param name="date">The date to get data for</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>A list of calender data for the specified calendars (if any) on the given date.</returns>
        internal List<KalenderDataCargo> GetCalendarDataForCalendarsInListOnDate(List<int> calendarNumberList, DateTime date,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(calendarNumberList, date, transaction);

            var result = new List<KalenderDataCargo>();
            // Uses the caller's transaction when one is given. Otherwise it opens its own, which
            // it alone aborts on failure and finalizes. This pattern repeats in every
            // transactional method here.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.GetCalendarDataForCalendarsInListOnDate(calendarNumberList, date, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching calendar data for list of calendar nrs on date", ex);

                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter alle kalendere
        /// </summary>
        /// <param name="brukerId">The brukers id</param>
        /// <returns>GeneriskIdOgVerdiListe med alle kalendere</returns>
        public GeneriskIdOgVerdiListe<int, string> ListKalender(string brukerId)
        {
            return ListKalender(brukerId, null);
        }

        /// <summary>
        /// Henter alle kalendere
        /// </summary>
        /// <param name="brukerId">The brukers id</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>GeneriskIdOgVerdiListe med alle kalendere</returns>
        internal static GeneriskIdOgVerdiListe<int, string> ListKalender(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var transaction1 = DataHelper.GetTransactionObject(transaction);

            var result = new GeneriskIdOgVerdiListe<int, string>();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListKalender(transaction1);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Kalender", ex);

                if (transaction == null)
                {
                    transaction1.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transaction1.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        public GeneriskIdOgCargoListe<int, KalenderCargo> ListCalenderCargos()
        {
            return ListCalenderCargos(null);
        }

        internal GeneriskIdOgCargoListe<int, KalenderCargo> ListCalenderCargos(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var transaction1 = DataHelper.GetTransactionObject(transaction);

            var result = new GeneriskIdOgCargoListe<int, KalenderCargo>();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListCalenderCargos(transaction1);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);

                if (transaction == null) transaction1.Abort();

                throw;
            }
            finally
            {
                if (transaction == null) transaction1.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        public GeneriskIdOgVerdiListe<int, string> ListCalender()
        {
            return ListCalender(null);
        }

        internal GeneriskIdOgVerdiListe<int, string> ListCalender(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var transaction1 = DataHelper.GetTransactionObject(transaction);

            var result = new GeneriskIdOgVerdiListe<int, string>();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListKalender(transaction1);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);

                if (transaction == null) transaction1.Abort();

                throw;
            }
            finally
            {
                if (transaction == null) transaction1.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lists all calenders linked to all calendar series, even if there are no posisions linked to calendar series
        /// </summary>
        /// <param name="calendarNrList">the calendar nrs</param>
        /// <returns>The list of all calenders linked to calendar series</returns>
        public List<int> ListAllCalendarsInUseForCalendarSeries(List<int> calendarNrList)
        {
            return ListAllCalendarsInUseForCalendarSeries(calendarNrList, null);
        }

        /// <summary>
        /// Lists all calenders linked to all calendar series, even if there are no posisions linked to calendar series
        /// </summary>
        /// <param name="calendarNrList"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal List<int> ListAllCalendarsInUseForCalendarSeries(List<int> calendarNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(calendarNrList, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            var result = new List<int>();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListAllCalendarsInUseForCalendarSeries(calendarNrList, t);
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lists all employees using the calendars given in the list
        /// </summary>
        /// <param name="calendarNrList">calendar id's</param>
        /// <returns>list of employee id's</returns>
        public List<long> ListAllEmployeesForCalendars(List<int> calendarNrList)
        {
            return ListAllEmployeesForCalendars(calendarNrList, null);
        }

        /// <summary>
        /// Lists all employees using the calendars given in the list
        /// </summary>
        /// <param name="calendarNrList">calendar id's</param>
        /// <param name="transaction"></param>
        /// <returns>list of employee id's</returns>
        internal List<long> ListAllEmployeesForCalendars(List<int> calendarNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(calendarNrList, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            var result = new List<long>();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListAllEmployeesForCalendars(calendarNrList, t);
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter inn kalenderen med kalendernr
        /// </summary>
        /// <param name="kalenderNr">the calendar number</param>
        /// <returns>Kalender cargo</returns>
        public KalenderCargo GetKalender(int kalenderNr)
        {
            return GetKalender(kalenderNr, null);
        }

        /// <summary>
        /// Henter inn kalenderen med kalendernr
        /// </summary>
        /// <param name="kalenderNr">the calendar number</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>Kalender cargo</returns>
        internal KalenderCargo GetKalender(int kalenderNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(kalenderNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            var result = new KalenderCargo();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.GetKalender(kalenderNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter alle kalender dager for en gitt kalender til og med den lengste 
        /// </summary>
        /// <param name="kalenderNr">the calendar number</param>
        /// <param name="summerCycle"> 0 = Main cycle</param>
        /// <returns>a list of KalSyklusCargo</returns>
        public List<KalSyklusCargo> GetKalenderCycle(int kalenderNr, int summerCycle)
        {
            return GetKalenderCycle(kalenderNr, summerCycle, null);
        }

        /// <summary>
        /// Henter alle kalender dager for en gitt kalender til og med den lengste 
        /// </summary>
        /// <param name="kalenderNr">the calendar number</param>
        /// <param name="summerCycle"> 0 = Main cycle</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>a list of KalSyklusCargo</returns>
        internal List<KalSyklusCargo> GetKalenderCycle(int kalenderNr, int summerCycle, ITransactionHelper transaction)
        {
            Log.TraceEntry(kalenderNr, summerCycle, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            var result = new List<KalSyklusCargo>();
            try
            {
                result = _sql.GetKalenderCycle(kalenderNr, summerCycle, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter alle kalender data for en gitt kalender innenfor en periode
        /// </summary>
        /// <param name="kalenderNr">kalendernummeret til kalenderen</param>
        /// <param name="year">the year</param>
        /// <param name="startDate">startdato</param>
        /// <param name="endDate">sluttdato</param>
        /// <returns>en liste med kalenderdata</returns>
        public List<KalenderDataCargo> ListKalenderData(int kalenderNr, int year, DateTime startDate, DateTime endDate)
        {
            return ListKalenderData(kalenderNr, year, startDate, endDate, null);
        }

        /// <summary>
        /// Henter alle kalender data for en gitt kalender innenfor en periode
        /// </summary>
        /// <param name="kalenderNr">kalendernummeret til kalenderen</param>
        /// <param name="year">the year</param>
        /// <param name="startDate">startdato</param>
        /// <param name="endDate">sluttdato</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>en liste med kalenderdata</returns>
        internal List<KalenderDataCargo> ListKalenderData(int kalenderNr, int year, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(kalenderNr, year, startDate, endDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            var result = new List<KalenderDataCargo>();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListKalenderData(kalenderNr, year, startDate, endDate, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter syklustimene for en gitt kalender
        /// </summary>
        /// <param name="calendarNr">kalendernummeret til kalenderen</param>
        public CycleWorkHours GetCalendarCycleHours(int calendarNr)
        {
            return GetCalendarCycleHours(calendarNr, null);
        }

        /// <summary>
        /// Henter syklustimene for en gitt kalender
        /// </summary>
        /// <param name="calendarNr">kalendernummeret til kalenderen</param>
        /// <param name="transaction">The transaction</param>
        internal CycleWorkHours GetCalendarCycleHours(int calendarNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(calendarNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var result = _sql.GetCalendarCycleHours(calendarNr, t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Saves cycle hours for calendar
        /// </summary>
        /// <param name="calendarNr">calendar id</param>
        /// <param name="cycleHours">the cycle hours</param>
        public void SaveCalendarCycleHours(int calendarNr, CycleWorkHours cycleHours)
        {
            SaveCalendarCycleHours(calendarNr, cycleHours, null);
        }

        /// <summary>
        /// Saves cycle hours for calendar
        /// </summary>
        /// <param name="calendarNr">calendar id</param>
        /// <param name="cycleHours">the cycle hours</param>
        /// <param name="transaction">The transaction</param>
        internal void SaveCalendarCycleHours(int calendarNr, CycleWorkHours cycleHours, ITransactionHelper transaction)
        {
            Log.TraceEntry(calendarNr, cycleHours, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Validates before deleting, so invalid hours leave the stored hours as they were.
                ValidateCycleWorkHours(calendarNr, cycleHours);

                _sql.DeleteCalendarCycleHours(calendarNr, t);

                if (cycleHours != null)
                {
                    _sql.SaveCalendarCycleHours(calendarNr, cycleHours, t);
                }

                Log.TraceExit(cycleHours);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public HashSet<long> ListPositionIdsUsingCalendar(int calendarNr)
        {
            return ListPositionIdsUsingCalendar(calendarNr, null);
        }

        [Log]
        internal HashSet<long> ListPositionIdsUsingCalendar(int calendarNr, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                return _sql.ListPositionIdsUsingCalendar(calendarNr, t);
            }
            );
        }

        /// <summary>
        /// Lists all kalenderData
        /// </summary>
        /// <param name="startDate">The start date</param>
        /// <param name="endDate">The end date</param>
        /// <param name="calendarIds">Optional calendar ids to filter by. If null, all calendars (and whatever fits into other prerequisets) are returned</param>
        /// <returns>Dictionary (Calender nr, Dictionary (date, CalendarDataCargoList))</returns>
        public Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> ListAllKalenderData(DateTime startDate, DateTime endDate, List<int> calendarIds = null)
        {
            return ListAllKalenderData(startDate, endDate, null, calendarIds);
        }

        /// <summary>
        /// Lists all kalenderData
        /// </summary>
        /// <param name="startDate">The start date</param>
        /// <param name="endDate">The end date</param>
        /// <param name="transaction">The transaction</param>
        /// <param name="calendarIds">Optional calendar ids to filter by. If null, all calendars (and whatever fits into other prerequisets) are returned</param>
        /// <returns>Dictionary (Calender nr, Dictionary (date, CalendarDataCargoList))</returns>
        internal Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> ListAllKalenderData(DateTime startDate,
            DateTime endDate, ITransactionHelper transaction, List<int> calendarIds = null)
        {
            Log.TraceEntry(transaction, startDate, endDate, calendarIds);
            var t = DataHelper.GetTransactionObject(transaction);

            var result = new Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>>();

            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListAllKalenderData(startDate, endDate, calendarIds, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lagrer kalenderen med tilhørende kalender sykler, kalender summer sykler og kalender data
        /// </summary>
        /// <param name="cargo">kalender som skal lagres</param>
        /// <param name="calenderCycle">kalender syklus som skal lagres</param>
        /// <param name="calenderSummerCycle">kalender summer syklus som skal lagres</param>
        /// <param name="calenderData">kalender data som skal lagres</param>
        /// <param name="year">the year</param>
        public void SaveCalendar(KalenderCargo cargo, List<KalSyklusCargo> calenderCycle,
            List<KalSyklusCargo> calenderSummerCycle, List<KalenderDataCargo> calenderData, int year, CycleWorkHours cycleHours)
        {
            SaveCalendar(cargo, calenderCycle, calenderSummerCycle, calenderData, year, cycleHours, null);
        }

        private void ValidateCalendarName(KalenderCargo cargo)
        {
            var name = cargo.KalenderNavn;
            // A name must be non-blank and at most 80 characters.
            if (string.IsNullOrWhiteSpace(name) || name.Length > MaxLengthForCalendarName)
            {
                throw new ValidationException(Resources.WinTid.Wintid_Calender_CalenderNameMandatoryField);
            }
        }

        /// <summary>
        /// -1 and int.MinValue mark a calendar without a stored id. A null cycleHours passes, and
        /// the save then just deletes the existing hours.
        /// </summary>
        private void ValidateCycleWorkHours(int calendarNr, CycleWorkHours cycleHours)
        {
            if (calendarNr == -1 || calendarNr == int.MinValue) throw new ValidationException("Can only save cycle work hours for a calendar id that exists");

            if (cycleHours == null) return; //Empty hours are valid. But if we have them we validate

            cycleHours.Validate();
        }

        /// <summary>
        /// Runs validation, the audit snapshot, the calendar row, the cycles, optional data, the
        /// cycle hours, the audit entry and the change notice, all in one transaction. The original
        /// version is read before any write, so the audit log compares against the stored state.
        /// Any failure aborts an owned transaction, so nothing is written.
        /// </summary>
        internal void SaveCalendar(KalenderCargo cargo, List<KalSyklusCargo> calenderCycle,
            List<KalSyklusCargo> calenderSummerCycle, List<KalenderDataCargo> calenderData, int year, CycleWorkHours cycleHours, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, calenderCycle, calenderSummerCycle, calenderData, year, cycleHours, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                ValidateCalendar(cargo, calenderCycle, calenderSummerCycle, t);

                // Must run before SaveKalender. Once the save has run, this read would see the new
                // values and the audit entry would show no changes.
                var originalVersion = GetCalendarDataRelatedToId(cargo.KalenderNr, year, t);

                var newVersion = CalendarCargoAuditable.FromCargo(cargo, calenderCycle, calenderSummerCycle,
                    calenderData, year, cycleHours);

                SaveKalender(cargo, t);

                var combinedOrderedCycle = ListOrderedCycleData(calenderCycle, calenderSummerCycle);

                SaveKalenderCycle(cargo.KalenderNr, combinedOrderedCycle, t);

                // Null or empty calendar data leaves the year's stored days untouched. Only a
                // non-empty list replaces them.
                if (calenderData?.Count > 0)
                {
                    SaveKalendarData(calenderData, cargo.KalenderNr, year, t);
                }

                // A null cycleHours deletes the stored hours rather than keeping them.
                SaveCalendarCycleHours(cargo.KalenderNr, cycleHours, t);

                SaveCalendarAuditLogChanges(originalVersion, newVersion, t);

                // Flags calendar and work-order data as changed, so dependent data can be
                // refreshed.
                DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.Calendar, t);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Builds the before-image for the audit log. Returns null when no calendar exists, and the
        /// audit then records an addition. Summer dates are built in the given year, so an invalid
        /// stored day/month pair such as 29 February in a non-leap year throws here.
        /// </summary>
        private CalendarCargoAuditable GetCalendarDataRelatedToId(int calendarId, int year, ITransactionHelper t)
        {
            var originalCalenderData = GetKalender(calendarId, t);
            // Cycle 0 is the main cycle and 1 is the summer cycle.
            var originalCalenderCycle = GetKalenderCycle(calendarId, 0, t);
            var originalCalenderSummerCycle = GetKalenderCycle(calendarId, 1, t);
            var cycleWorkHours = GetCalendarCycleHours(calendarId, t);

            if (originalCalenderData == null)
            {
                return null;
            }

            var original = new CalendarCargoAuditable()
            {
                CalendarId = originalCalenderData.KalenderNr,
                CalendarName = originalCalenderData.KalenderNavn,
                NrOfWeeksPerCycle = originalCalenderData.NrOfWeeksInCycle,
                Year = year,
                AutoGenerateNextYear = originalCalenderData.KalAutogenerering == 1,
                AmlSetupId = originalCalenderData.AmlSetupId,
                UsePublicHolidayInCalendar = originalCalenderData.KalMedHelligdager == 1,
                ProfileForDayAndFlexTime = originalCalenderData.KalMedHelligdager == 1
                    ? originalCalenderData.HellProfilNr
                    : null,
                ProfileForShiftAndPartTime = originalCalenderData.KalMedHelligdager == 1
                    ? originalCalenderData.HellProfilSkiftNr
                    : null,
                StartDateInCycle = originalCalenderData.KalStartDato,
                StartDateSummertime = originalCalenderData.KalSommerFomDag == int.MinValue || originalCalenderData.KalSommerFomMnd == int.MinValue
                    ? null
                    : new DateTime(year, originalCalenderData.KalSommerFomMnd, originalCalenderData.KalSommerFomDag),
                EndDateSummertime = originalCalenderData.KalSommerTomDag == int.MinValue || originalCalenderData.KalSommerTomMnd == int.MinValue
                    ? null
                    : new DateTime(year, originalCalenderData.KalSommerTomMnd, originalCalenderData.KalSommerTomDag),
                ForEmployeesWithPositionInPercent = cycleWorkHours?.PositionInPercent,
                FullTimeWorkHoursPerWeekForEmployees = cycleWorkHours?.FullTimeWeekHours,
                CycleHoursTolerance = cycleWorkHours?.Tolerance,
                HoursPerWeekAvgFromCycle = cycleWorkHours?.CalculatedAvgHoursFromCycle,
                CalendarCycle = originalCalenderCycle,
                CalendarSummerCycle = originalCalenderSummerCycle
            };

            return original;
        }

        /// <summary>
        /// A null original logs CalendarAdded and a null updated logs CalendarRemoved. The date and
        /// time keys are always included in cycle-list changes so each changed row can be
        /// identified. No entry is written when nothing differs.
        /// </summary>
        private void SaveCalendarAuditLogChanges(CalendarCargoAuditable originalCalendar, CalendarCargoAuditable updatedCalendar, ITransactionHelper t)
        {
            var mainCycleOptions = new AuditListChangeOptions(AuditLogDataKey.CycleDayUpdated,
                AuditLogDataKey.CycleDayCreated, AuditLogDataKey.CycleDayDeleted)
            {
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey>() { AuditLogDataKey.CycleDayNumber, AuditLogDataKey.Time }
            };

            var summerCycleOptions = new AuditListChangeOptions(AuditLogDataKey.SummerCycleDayUpdated,
                AuditLogDataKey.SummerCycleDayCreated, AuditLogDataKey.SummerCycleDayDeleted)
            {
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey>() { AuditLogDataKey.CycleDayNumber, AuditLogDataKey.Time }
            };

            var originalCycle = originalCalendar?.CalendarCycle
                                ?? new List<KalSyklusCargo>();

            var updatedCycle = updatedCalendar?.CalendarCycle
                               ?? new List<KalSyklusCargo>();

            var originalSummerCycle = originalCalendar?.CalendarSummerCycle
                                      ?? new List<KalSyklusCargo>();

            var updatedSummerCycle = updatedCalendar?.CalendarSummerCycle
                                     ?? new List<KalSyklusCargo>();

            var cycleAuditChanges = originalCycle.GetAuditChangesForList(updatedCycle, mainCycleOptions);
            var summerCycleAuditChanges = originalSummerCycle.GetAuditChangesForList(updatedSummerCycle, summerCycleOptions);

            var changeOptions = new AuditObjectChangeOptions(AuditEventType.CalendarChanged,
                AuditEventType.CalendarCreated, AuditEventType.CalendarDeleted)
            {
                DataMapsToAdd = new List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>>()
                    {cycleAuditChanges, summerCycleAuditChanges},
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey>() { AuditLogDataKey.CalendarId, AuditLogDataKey.CalendarName }
            };

            // Called as an extension on a possibly null originalCalendar, which DeleteCalender and
            // new calendars rely on.
            var changeResult = originalCalendar.GetAuditChanges(updatedCalendar, changeOptions);

            if (!changeResult.HasChanges) return;

            var auditLogService = new AuditLogService();
            var auditLog = AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(), changeResult);
            auditLogService.SaveNewLogEntry(auditLog, t);
        }

        /// <summary>
        /// Name and cycle checks run before any database access. A new calendar fails if its number
        /// is taken. Any calendar fails if another calendar already uses its name, checked against
        /// KalenderNr.
        /// </summary>
        private void ValidateCalendar(KalenderCargo cargo, List<KalSyklusCargo> calendarCycle, List<KalSyklusCargo> calendarSummerCycle, ITransactionHelper t)
        {
            ValidateCalendarName(cargo);
            ValidateCalendarCycle(calendarCycle);
            ValidateCalendarCycle(calendarSummerCycle);

            if (cargo.IsNew && _sql.CheckIfCalendarIDIsInUse(cargo.KalenderNr, t))
            {
                throw new ConstraintException(
                    "Error: Calender Nr=" + cargo.KalenderNr + "  already exist.");
            }

            if (_sql.CheckIfCalendarNameIsInUse(cargo.KalenderNr, cargo.KalenderNavn, t))
            {
                throw new ConstraintException(
                         "Error: Calender Name=" + cargo.KalenderNavn + "  already exist. CalenderId=" + cargo.KalenderNr + " not saved.");
            }
        }

        /// <summary>
        /// Validates the calendar cycle loaded from views
        /// </summary>
        /// <param name="cycle">calendar cycle</param>
        private void ValidateCalendarCycle(List<KalSyklusCargo> cycle)
        {
            //if client does  not send calendar cycle do not validate
            if (cycle.IsNullOrEmpty())
            {
                return;
            }

            // -999 and int.MinValue both mean no mustering scheme has been chosen for a row.
            if (cycle.Any(calendarRow => calendarRow.SkjemaNr == -999 || calendarRow.SkjemaNr == int.MinValue))
            {
                throw new ValidationException("Calendar missing mustering schemes");
            }

            // A cycle day may hold several times, but the same day and time may appear only once.
            var hasDuplicates =
                    cycle.GroupBy(
                        x => new { x.CycleDayNumber, x.KalSyklusTid }).Any(x => x.Count() > 1);

            var numToDayConvert = cycle.Select(x => x.CycleDayNumber)
                    .Any(dayNr => dayNr == int.MinValue || dayNr < 1);

            if (hasDuplicates || numToDayConvert)
            {
                throw new ValidationException("Calendar has incorrect days in it");
            }
        }

        /// <summary>
        /// Merges both cycles into one list for storage, ordered by day, then main before summer,
        /// then time of day. For example, day 1 main 07:00, day 1 summer 06:00 and day 2 main 07:00
        /// stay in that order.
        /// </summary>
        private List<KalSyklusCargo> ListOrderedCycleData(List<KalSyklusCargo> cycleList,
            List<KalSyklusCargo> summerCycleList)
        {
            return (cycleList ?? new List<KalSyklusCargo>())
                .Concat(summerCycleList ?? new List<KalSyklusCargo> { })
                .ToList()
                .OrderBy(x => x.CycleDayNumber)
                .ThenBy(x => x.KalSyklusSommertid != 0)
                .ThenBy(x => DataHelper.ConvertTimePartFromDateToNumberOfHoursIn100s(x.KalSyklusTid))
                .ToList();
        }

        /// <summary>
        /// Saves calendar to db
        /// </summary>
        /// <param name="cargo">cargo to save</param>
        public void SaveKalender(KalenderCargo cargo)
        {
            SaveKalender(cargo, null);
        }

        /// <summary>
        /// Saves calendar to db
        /// </summary>
        /// <param name="cargo">cargo to save</param>
        /// <param name="transaction">The transaction</param>
        internal void SaveKalender(KalenderCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                //Does not validate exsisting aml setup id. Either a calendar has not been linked or it has been linked, and WindMill (and later WinTid) should validate (through fetch)
                if (cargo.AmlSetupId != null && !new ShiftPlanService().IsWeaSelectionActivated(t))
                {
                    cargo.AmlSetupId = null;
                }

                var db = new KalenderSqlDB();
                if (cargo.IsNew) 
                { 
                    db.NewKalender(cargo, t); 
                }
                else
                {
                    db.UpdateKalender(cargo, t);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Save calendar cycle
        /// </summary>
        /// <param name="calendarId">id of the calendar</param>
        /// <param name="cycleData">list of cycle data</param>
        public void SaveCalendarCycles(int calendarId, List<KalSyklusCargo> cycleData)
        {
            SaveKalenderCycle(calendarId, cycleData, null);
        }

        /// <summary>
        /// Replaces all cycle rows for the calendar. Deleting first means an empty list clears the
        /// cycle. A null list throws after the delete, which rolls back only if the transaction is
        /// aborted.
        /// </summary>
        internal void SaveKalenderCycle(int calendarId, List<KalSyklusCargo> cycleData, ITransactionHelper transaction)
        {
            Log.TraceEntry(calendarId, cycleData, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                _sql.DeleteCalenderCycle(calendarId, t);
                if (cycleData.Count > 0)
                    _sql.SaveCalendarCyclesInList(cycleData, t);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void DeleteCalenderDataForYear(int kalenderNr, int year)
        {
            DeleteCalenderDataForYear(kalenderNr, year, null);
        }

        internal void DeleteCalenderDataForYear(int kalenderNr, int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(kalenderNr, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                kalenderSqlDB.DeleteCalenderDataForYear(kalenderNr, year, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error attempting to delete CalendarData for calendar " + kalenderNr, ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public void DeleteCalender(int kalenderNr)
        {
            DeleteCalender(kalenderNr, null);
        }

        /// <summary>
        /// Removes the AML setup link, then the cycle hours, cycles, data and calendar row,
        /// deleting the dependent rows before the calendar itself. Logs a removal with only the id
        /// and name. The calendar is read first because its name is no longer available after the
        /// delete.
        /// </summary>
        internal void DeleteCalender(int kalenderNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(kalenderNr, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A missing calendar makes calendarCargo null if the data layer returns null, and
                // reading its name for the audit entry would then throw.
                var calendarCargo = GetKalender(kalenderNr, t);

                var oppsettsService = new OppsettService();

                oppsettsService.DeleteCalendarFromAMLKalenderOppsett(kalenderNr, t);

                _sql.DeleteCalendarCycleHours(kalenderNr, t);
                _sql.DeleteCalenderCycle(kalenderNr, t);
                _sql.DeleteCalenderData(kalenderNr, t);
                _sql.DeleteCalender(kalenderNr, t);

                SaveCalendarAuditLogChanges(
                    new CalendarCargoAuditable() { CalendarId = kalenderNr, CalendarName = calendarCargo.KalenderNavn },
                    null, t);

                Log.TraceExit();
            }
            catch
            {
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void SaveKalendarData(List<KalenderDataCargo> cargoList, int kalenderNr, int year)
        {
            SaveKalendarData(cargoList, kalenderNr, year, null);
        }

        /// <summary>
        /// Lagre kalenderdata
        /// </summary>
        /// <param name="cargoList">kalenderdata som skal saves</param>
        /// <param name="kalenderNr">kalendernummeret</param>
        /// <param name="year">The year to save data for</param>
        /// <param name="transaction"> </param>
        internal void SaveKalendarData(List<KalenderDataCargo> cargoList, int kalenderNr, int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargoList, kalenderNr, year, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var sql = new KalenderSqlDB();

                // An empty list deletes nothing. The year's data is only replaced when new rows
                // are supplied.
                if (cargoList.Count > 0)
                {
                    sql.DeleteCalenderDataForYear(kalenderNr, year, t);

                    // Writes the rows in chunks of 400 per call. For example, 1,100 rows go in as
                    // 400, 400 and 300.
                    var batchSize = 400;
                    var calendarDataBatches = cargoList.Batch<KalenderDataCargo>(batchSize);

                    foreach (var allTransactions in calendarDataBatches)
                    {
                        sql.SaveNewCalendarData(allTransactions.ToList(), t);
                    }
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Genererer kalenderdataene for et gitt år basert på kalendersyklusene og kalender
        /// </summary>
        /// <param name="year">året kalenderdataene skal genereres for</param>
        /// <param name="calenderCargo">kalenderen som burkes til generering av kalenderdata</param>
        /// <param name="calenderCycle">kalendersyklusen som brukes til generering av kalenderdata</param>
        /// <param name="calenderSummerCycle">kalendersommersyklusen som brukes til genereering av kalenderdata</param>
        /// <param name="newCalenderStartDate">The out parameter rteturns the new start date of new calender generated by this methode</param>
        /// <returns>En liste med cargoer av kalenderdata</returns>
        public List<KalenderDataCargo> GenerateCalenderForGivenYear(int year, KalenderCargo calenderCargo,
            List<KalSyklusCargo> calenderCycle, List<KalSyklusCargo> calenderSummerCycle, ref DateTime newCalenderStartDate)
        {
            return GenerateCalenderForGivenYear(year, calenderCargo, calenderCycle, calenderSummerCycle, ref newCalenderStartDate, null);
        }

        /// <summary>
        /// Genererer kalenderdataene for et gitt år basert på kalendersyklusene og kalender
        /// </summary>
        /// <param name="year">året kalenderdataene skal genereres for</param>
        /// <param name="calenderCargo">kalenderen som burkes til generering av kalenderdata</param>
        /// <param name="calenderCycle">kalendersyklusen som brukes til generering av kalenderdata</param>
        /// <param name="calenderSummerCycle">kalendersommersyklusen som brukes til genereering av kalenderdata</param>
        /// <param name="newCalenderStartDate">The out parameter rteturns the new start date of new calender generated by this methode</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>En liste med cargoer av kalenderdata</returns>
        internal List<KalenderDataCargo> GenerateCalenderForGivenYear(int year, KalenderCargo calenderCargo,
            List<KalSyklusCargo> calenderCycle, List<KalSyklusCargo> calenderSummerCycle, ref DateTime newCalenderStartDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, calenderCargo, calenderCycle, calenderSummerCycle, newCalenderStartDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            var grunndataService = new GrunndataService();

            var result = new List<KalenderDataCargo>();
            try
            {
                // The year calendar must exist before generation, since GenerateCalendarData looks
                // up every date in it.
                if (!grunndataService.IsDateInAarskal(new DateTime(year, 1, 1), t))
                {
                    grunndataService.YearPlanning(year, t);
                }

                var startDateForCalender = ComputeCalendarStartDate(year, calenderCargo.KalStartDato,
                    calenderCargo.NrOfWeeksInCycle);
                // Passed back by ref so the caller can store the rolled-forward cycle start.
                newCalenderStartDate = startDateForCalender;
                var startCycleDay = ComputeCycleDayForYearBeginning(year, startDateForCalender, calenderCargo.NrOfWeeksInCycle);

                if (calenderCycle.Count > 0)
                {
                    // Sorting by cycle day, then scheme, is required by the early break in
                    // FormCalenderDataBasedOnCycle. This sorts the caller's lists in place.
                    calenderCycle.Sort(
                        delegate (KalSyklusCargo ac1, KalSyklusCargo ac2)
                        {
                            if (ac1.CycleDayNumber.Equals(ac2.CycleDayNumber))
                                return ac1.SkjemaNr.CompareTo(ac2.SkjemaNr);
                            return ac1.CycleDayNumber.CompareTo(ac2.CycleDayNumber);
                        });
                }

                if (calenderSummerCycle.Count > 0)
                {
                    calenderSummerCycle.Sort(
                        delegate (KalSyklusCargo ac1, KalSyklusCargo ac2)
                        {
                            if (ac1.CycleDayNumber.Equals(ac2.CycleDayNumber))
                                return ac1.SkjemaNr.CompareTo(ac2.SkjemaNr);
                            return ac1.CycleDayNumber.CompareTo(ac2.CycleDayNumber);
                        });
                }

                result = GenerateCalendarData(startCycleDay, year, calenderCargo, calenderCycle,
                    calenderSummerCycle, startDateForCalender, t);
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Genererer kalenderdataene for et gitt år basert på kalendersyklusene og kalender
        /// </summary>
        /// <param name="ci">Culture info of the user</param>
        /// <param name="year">året kalenderdataene skal genereres for</param>
        /// <param name="calenderCargo">kalenderen som burkes til generering av kalenderdata</param>
        /// <param name="calenderCycle">kalendersyklusen som brukes til generering av kalenderdata</param>
        /// <param name="calenderSummerCycle">kalendersommersyklusen som brukes til genereering av kalenderdata</param>
        /// <param name="newCalenderStartDate">The out parameter rteturns the new start date of new calender generated by this methode</param>
        /// <returns>En liste med cargoer av kalenderdata</returns>
        public List<KalenderDataCargo> GenerateCalenderForGivenYearByUser(CultureInfo ci, int year, KalenderCargo calenderCargo, List<KalSyklusCargo> calenderCycle,
            List<KalSyklusCargo> calenderSummerCycle, ref DateTime newCalenderStartDate)
        {
            // Sets the UI culture for the whole calling thread, not just this call, so later work
            // on the thread uses it too.
            Thread.CurrentThread.CurrentUICulture = ci;
            return GenerateCalenderForGivenYearByUser(year, calenderCargo, calenderCycle, calenderSummerCycle, ref newCalenderStartDate, null);
        }

        /// <summary>
        /// Genererer kalenderdataene for et gitt år basert på kalendersyklusene og kalender
        /// </summary>
        /// <param name="year">året kalenderdataene skal genereres for</param>
        /// <param name="calenderCargo">kalenderen som burkes til generering av kalenderdata</param>
        /// <param name="calenderCycle">kalendersyklusen som brukes til generering av kalenderdata</param>
        /// <param name="calenderSummerCycle">kalendersommersyklusen som brukes til genereering av kalenderdata</param>
        /// <param name="newCalenderStartDate">The out parameter rteturns the new start date of new calender generated by this methode</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>En liste med cargoer av kalenderdata</returns>
        internal List<KalenderDataCargo> GenerateCalenderForGivenYearByUser(int year, KalenderCargo calenderCargo, List<KalSyklusCargo> calenderCycle,
            List<KalSyklusCargo> calenderSummerCycle, ref DateTime newCalenderStartDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, calenderCargo, calenderCycle, calenderSummerCycle, newCalenderStartDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            var grunndataService = new GrunndataService();

            var result = new List<KalenderDataCargo>();
            try
            {
                // Unlike GenerateCalenderForGivenYear, this plans only the holidays for a missing
                // year.
                if (!grunndataService.IsDateInAarskal(new DateTime(year, 1, 1), t))
                {
                    grunndataService.PlanHolidayForYear(year, t);
                }
                var startDateForCalender = ComputeCalendarStartDate(year, calenderCargo.KalStartDato,
                    calenderCargo.NrOfWeeksInCycle);
                newCalenderStartDate = startDateForCalender;
                var startCycleDay = ComputeCycleDayForYearBeginning(year, startDateForCalender, calenderCargo.NrOfWeeksInCycle);


                if (calenderCycle.Count > 0)
                {
                    calenderCycle.Sort(
                        delegate (KalSyklusCargo ac1, KalSyklusCargo ac2)
                        {
                            if (ac1.CycleDayNumber.Equals(ac2.CycleDayNumber))
                                return ac1.SkjemaNr.CompareTo(ac2.SkjemaNr);
                            return ac1.CycleDayNumber.CompareTo(ac2.CycleDayNumber);
                        });
                }

                if (calenderSummerCycle.Count > 0)
                {
                    calenderSummerCycle.Sort(
                        delegate (KalSyklusCargo ac1, KalSyklusCargo ac2)
                        {
                            if (ac1.CycleDayNumber.Equals(ac2.CycleDayNumber))
                                return ac1.SkjemaNr.CompareTo(ac2.SkjemaNr);
                            return ac1.CycleDayNumber.CompareTo(ac2.CycleDayNumber);
                        });
                }

                result = GenerateCalendarData(startCycleDay, year, calenderCargo, calenderCycle,
                    calenderSummerCycle, startDateForCalender, t);

            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Hent kalender (fra - til) for en gitt periode.
        /// Skrevet for å brukes av medarbeiderServie
        /// </summary>
        /// <param name="dates">The period for which the years to be returned</param>
        /// <returns>list med YearCalendarCargo</returns>
        public List<YearCalendarCargo> ListYearCalendarBetweenDates(DateTimeInterval dates)
        {
            return ListYearCalendarBetweenDates(dates, null);
        }

        /// <summary>
        /// Hent kalender (fra - til) for en gitt periode.
        /// Skrevet for å brukes av medarbeiderServie
        /// </summary>
        /// <param name="dates">The period for which the years to be returned</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>list med YearCalendarCargo</returns>
        internal List<YearCalendarCargo> ListYearCalendarBetweenDates(DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(dates, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            var result = new List<YearCalendarCargo>();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListYearCalendarBetweenDates(dates, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error attempting to fetch calendars", ex);

                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lister kalenderseriene
        /// </summary>
        /// <returns></returns>
        public List<CalenderSeriesCargo> ListCalenderSeries()
        {
            return ListCalenderSeries(null);
        }

        /// <summary>
        /// Lister kalenderseriene
        /// </summary>
        /// <param name="transaction">The transaction</param>
        /// <returns></returns>
        internal List<CalenderSeriesCargo> ListCalenderSeries(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var transaction1 = DataHelper.GetTransactionObject(transaction);

            List<CalenderSeriesCargo> result;
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListCalenderSeries(transaction1);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("An error occurred while getting calender series data", ex);
                if (transaction == null) transaction1.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transaction1.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        public void SaveListOfCalenderSeries(List<CalenderSeriesCargo> cargoList)
        {
            SaveListOfCalenderSeries(cargoList, null);
        }

        /// <summary>
        /// Writes each returned id back to its cargo, so new series get their database id. All
        /// series are saved in one transaction, so one failure with an owned transaction saves
        /// none.
        /// </summary>
        internal void SaveListOfCalenderSeries(List<CalenderSeriesCargo> cargoList, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargoList, transaction);
            var transaction1 = DataHelper.GetTransactionObject(transaction);

            try
            {
                //Oppdater objektene med ID og deretter lagre
                foreach (var cargo in cargoList)
                {
                    cargo.CalenderSeriesID = this.SaveCalenderSeries(cargo, transaction1);
                }
            }
            catch (Exception ex)
            {
                if (transaction == null) transaction1.Abort();

                Log.TraceCatch("Error while saving list of Calender Series.", ex);
                throw;
            }
            finally
            {
                if (transaction == null) transaction1.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Lagrer inn/ oppdaterer en kalenderserie.
        /// Dersom serien ikke eksisterer vil den bli lagt inn
        /// Dersom den eksiterer vil informasjonen for serien bli oppdatert
        /// </summary>
        /// <param name="cargo">Kalenderserie cargo med all informasjon om serien</param>
        /// <returns>Hvilken ID serien fikk ved innlegging i database</returns>
        public Int64 SaveCalenderSeries(CalenderSeriesCargo cargo)
        {
            return SaveCalenderSeries(cargo, null);
        }

        /// <summary>
        /// Lagrer inn/ oppdaterer en kalenderserie.
        /// Dersom serien ikke eksisterer vil den bli lagt inn
        /// Dersom den eksiterer vil informasjonen for serien bli oppdatert
        /// </summary>
        /// <param name="cargo">Kalenderserie cargo med all informasjon om serien</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>Hvilken ID serien fikk ved innlegging i database</returns>
        internal Int64 SaveCalenderSeries(CalenderSeriesCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            Int64 retValue;
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                // Only new series get an id from the database. Updates return the id already in
                // the cargo.
                if (cargo.IsNew)
                {
                    retValue = kalenderSqlDB.NewCalenderSeries(cargo, t);
                }
                else
                {
                    kalenderSqlDB.UpdateCalenderSeries(cargo, t);
                    retValue = cargo.CalenderSeriesID;
                }
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch("Error while saving Calender Series.", ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        public Boolean CheckIfCalenderSeriesIsInUse(long calenderSeriesId)
        {
            return CheckIfCalenderSeriesIsInUse(calenderSeriesId, null);
        }

        internal bool CheckIfCalenderSeriesIsInUse(long calenderSeriesId, ITransactionHelper transaction)
        {
            Log.TraceEntry(calenderSeriesId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            Boolean retValue;
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                retValue = kalenderSqlDB.CheckIfCalenderSeriesIsInUse(calenderSeriesId, t);
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch("Error while checking for existence of Calender Series:", ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        public void DeleteCalenderSeries(long calenderSeriesId)
        {
            DeleteCalenderSeries(calenderSeriesId, null);
        }

        internal void DeleteCalenderSeries(long calenderSeriesId, ITransactionHelper transaction)
        {
            Log.TraceEntry(calenderSeriesId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var kalenderSqlDB = new KalenderSqlDB();
                kalenderSqlDB.DeleteCalenderSeries(calenderSeriesId, t);
            }
            catch (Exception ex)
            {
                if (transaction == null) t.Abort();

                Log.TraceCatch("Error while deleting calender series.", ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Henter alle kalendere
        /// </summary>
        /// <param name="brukerId">The brukers id</param>
        /// <returns>GeneriskIdOgVerdiListe med alle kalendere</returns>
        public GeneriskIdOgCargoListe<int, KalenderCargo> ListCalenderCargoSeriesByBruker(string brukerId)
        {
            return ListCalenderCargoSeriesByBruker(brukerId, null);
        }

        /// <summary>
        /// Henter alle kalendere
        /// </summary>
        /// <param name="brukerId">The brukers id</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>GeneriskIdOgVerdiListe med alle kalendere</returns>
        internal static GeneriskIdOgCargoListe<int, KalenderCargo> ListCalenderCargoSeriesByBruker(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);
            var transaction1 = DataHelper.GetTransactionObject(transaction);

            var result = new GeneriskIdOgCargoListe<int, KalenderCargo>();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();

                // Users with a calendar series defined see only their series' calendars. Users
                // without one see all calendars.
                result = kalenderSqlDB.CheckIfCalenderSeriesIsDefined(brukerId, transaction1)
                    ? kalenderSqlDB.ListCalenderCargoSeriesByBruker(brukerId, transaction1)
                    : kalenderSqlDB.ListCalenderCargos(transaction1);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Kalender", ex);
                if (transaction == null) transaction1.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transaction1.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }



        /// <summary>
        /// Henter alle kalendere
        /// </summary>
        /// <param name="brukerId">The brukers id</param>
        /// <returns>GeneriskIdOgVerdiListe med alle kalendere</returns>
        public GeneriskIdOgVerdiListe<int, string> ListKalenderSeriesByBruker(string brukerId)
        {
            return ListKalenderSeriesByBruker(brukerId, null);
        }

        /// <summary>
        /// Henter alle kalendere
        /// </summary>
        /// <param name="brukerId">The brukers id</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>GeneriskIdOgVerdiListe med alle kalendere</returns>
        internal static GeneriskIdOgVerdiListe<int, string> ListKalenderSeriesByBruker(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);
            var transaction1 = DataHelper.GetTransactionObject(transaction);

            var result = new GeneriskIdOgVerdiListe<int, string>();
            try
            {
                var kalenderSqlDB = new KalenderSqlDB();

                result = kalenderSqlDB.CheckIfCalenderSeriesIsDefined(brukerId, transaction1)
                    ? kalenderSqlDB.ListKalenderSeriesByBruker(brukerId, transaction1)
                    : kalenderSqlDB.ListKalender(transaction1);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Kalender", ex);
                if (transaction == null) transaction1.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transaction1.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// List calender data for given calenderId set
        /// </summary>
        /// <param name="calendarIdList">List of all Calendar Ids</param>
        /// <param name="startDate">The start date</param>
        /// <param name="endDate">The end date</param>
        /// <returns>Dictionary(Calender id, Dictionary(Date, List of Cargos)></returns>
        public Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> ListCalenderDataForCalendarsInDateRange(
            IEnumerable<int> calendarIdList, DateTime startDate, DateTime endDate)
        {
            return ListCalenderDataForCalendarsInDateRange(calendarIdList, startDate, endDate, null);
        }

        /// <summary>
        /// List calender data for given calenderId set
        /// </summary>
        /// <param name="calendarIdList">List of all Calendar Ids</param>
        /// <param name="startDate">The start date</param>
        /// <param name="endDate">The end date</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>Dictionary(Calender id, Dictionary(Date, List of Cargos)></returns>
        internal Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> ListCalenderDataForCalendarsInDateRange(
            IEnumerable<int> calendarIdList, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { calendarIdList, startDate, endDate, transaction });
            var result = new Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>>();
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // An empty id list returns an empty dictionary without querying. A null list
                // throws ArgumentNullException from Any.
                if (!calendarIdList.Any())
                {
                    Log.TraceExit("No calenders specified, no data to return.");
                    return result;
                }
                var kalenderSqlDB = new KalenderSqlDB();
                result = kalenderSqlDB.ListCalenderDataForCalendarsInDateRange(calendarIdList, startDate, endDate, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);

                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {

                if (transaction == null) t.FinalizeTransaction();

            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lister ut alle kalend årholdere for kalendere som tilhører stillinger hvor postId er i stillingen. Hvis postId listen er null eller tom vil den returnere kalendere for alle stillinger.
        /// </summary>
        /// <param name="positionIdList">Liste over de stillinger som søkes etter. </param>
        /// <returns>Kalenderholdere.</returns>
        public List<CalendarAssignmentCargo> ListCalendarAssignmentsForPositionsOrEveryone(List<long> positionIdList)
        {
            return ListCalendarAssignmentsForPositionsOrEveryone(positionIdList, null);
        }

        /// <summary>
        /// Lister ut alle kalend årholdere for kalendere som tilhører stillinger hvor postId er i stillingen. Hvis postId listen er null eller tom vil den returnere kalendere for alle stillinger.
        /// </summary>
        /// <param name="positionIdList">Liste over de stillinger som søkes etter. </param>
        /// <returns>Kalenderholdere.</returns>
        internal List<CalendarAssignmentCargo> ListCalendarAssignmentsForPositionsOrEveryone(List<long> positionIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdList, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Above 5,000 ids, loads every assignment and filters in memory rather than
                // passing the ids to the query. The result is the same, just fetched differently.
                if (positionIdList?.Count > 5000)
                {
                    var allAssignments = _sql.ListCalendarAssignmentsForPositionsOrEveryone(null, t);
                    var idMap = new HashSet<long>(positionIdList);

                    var selectedAssignments = allAssignments.Where(x => idMap.Contains(x.PositionId)).ToList();
                    //Filtering in memory above 5000 ids is far faster than querying them (115s -> 0.2s)
                    Log.TraceExit(selectedAssignments);
                    return selectedAssignments;
                }

                var rt = _sql.ListCalendarAssignmentsForPositionsOrEveryone(positionIdList, t);

                Log.TraceExit(rt);
                return rt;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Faiure listing calendar assignments", ex);

                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Lister ut kalendere som er i bruk på stillinger i en gitt liste.
        /// </summary>
        /// <param name="positionIdList">Stillingene som skal søkes på.</param>
        /// <returns>Lister med kalender nummer som brukes i en gitt liste.</returns>
        public List<int> ListCalendersInUseForPositions(List<long> positionIdList)
        {
            return ListCalendersInUseForPositions(positionIdList, null);
        }

        /// <summary>
        /// Lister ut kalendere som er i bruk på stillinger i en gitt liste.
        /// </summary>
        /// <param name="positionIdList">Stillingene som skal søkes på.</param>
        /// <param name="transaction">Transaksjonobjekt.</param>
        /// <returns>Lister med kalender nummer som brukes i en gitt liste.</returns>
        internal List<int> ListCalendersInUseForPositions(List<long> positionIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionIdList, transaction });
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var rt = new KalenderSqlDB().ListCalendersInUseForPositions(positionIdList, t);

                Log.TraceExit(rt);
                return rt;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);

                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Builds one KalenderDataCargo row per cycle entry for every day of the year.
        /// startCycleDay is the cycle position of 1 January and wraps back to 1 after
        /// NrOfWeeksInCycle*7. With a 2-week cycle, day 14 is followed by day 1.
        /// </summary>
        private List<KalenderDataCargo> GenerateCalendarData(int startCycleDay, int year, KalenderCargo calenderCargo,
            List<KalSyklusCargo> calenderCycle, List<KalSyklusCargo> calenderSummerCycle, DateTime newCalenderStartDate, ITransactionHelper t)
        {
            Log.TraceEntry(startCycleDay, year, calenderCargo, calenderCycle, calenderSummerCycle, newCalenderStartDate, t);

            var returnList = new List<KalenderDataCargo>();

            try
            {
                // Sets the loop length. A leap year gives 366 iterations, so 29 February gets a
                // row.
                var yearLength = DateTime.IsLeapYear(year) ? 366 : 365;
                var yearStartDate = new DateTime(year, 1, 1);
                // Adding one year to 1 January and subtracting a day gives 31 December of the same
                // year.
                var yearEndsDate = yearStartDate.AddYears(1).AddDays(-1); //Yearstart is 1.Jan, add one year result in 1.Jan, and subtract 1 day - result in 31.Dec.
                var publicHolidays = ListYearCalendarBetweenDates(new DateTimeInterval(yearStartDate, yearEndsDate), t);

                for (var i = 1; i <= yearLength; i++)
                {
                    var isPublicHoliday = false;
                    if (calenderCargo.KalMedHelligdager == 1)//Holiday to be used iniside of allocated calendar
                    {
                        // First() throws if the year calendar has no row for a date.
                        // ListYearCalendarBetweenDates must therefore return every day of the year
                        // whenever holidays are used, which is why the callers plan the year
                        // before generating.
                        var myHoliday = publicHolidays.First(x => x.Dato.Date == yearStartDate.Date);
                        // Only a HellType above zero counts as a public holiday. Zero or a
                        // negative value falls through to the normal or summer cycle below.
                        isPublicHoliday = myHoliday.HellType > 0;

                        if (isPublicHoliday)
                        {
                            returnList = FormCalendarDataForPublicHolidays(calenderCargo, yearStartDate,
                                startCycleDay, myHoliday, calenderCycle, calenderSummerCycle, returnList, t);
                        }
                    }
                    if (!isPublicHoliday)
                    {
                        returnList = FormCalenderDataUsingCalenderCycles(calenderCargo, null, yearStartDate,
                            startCycleDay,
                            calenderCycle, calenderSummerCycle, false, returnList, t);
                    }

                    //Next Loop -> next day and higher cycle day
                    yearStartDate = yearStartDate.AddDays(1); 
                    startCycleDay++;
                    // Wraps the cycle day. If NrOfWeeksInCycle is 0, every increment resets the
                    // day to 1, so each day looks up cycle day 1.
                    if (startCycleDay > calenderCargo.NrOfWeeksInCycle*7)
                    {
                        startCycleDay = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occured while generating calender Data", ex);
                throw;
            }
            finally
            {
                Log.TraceExit(returnList);
            }
            return returnList;
        }

        private List<KalenderDataCargo> FormCalenderDataUsingCalenderCycles(KalenderCargo calenderCargo,
            YearCalendarCargo yCargo, DateTime date, int cycleDay, List<KalSyklusCargo> calenderCycle, List<KalSyklusCargo> calenderSummerCycle,
            bool isPublicHoliday, List<KalenderDataCargo> retur, ITransactionHelper t)
        {
            Log.TraceEntry(calenderCargo, yCargo, date, cycleDay,calenderCycle, calenderSummerCycle, isPublicHoliday, retur, t);

            try
            {
                // The summer cycle is picked per date, so the switch happens on the first and last
                // summer days inclusive.
                var cycleToUse = CheckIfDayIsInSummerSpan(calenderCargo, date) ? calenderSummerCycle : calenderCycle;
                retur = FormCalenderDataBasedOnCycle(calenderCargo, date, yCargo, retur,
                        cycleToUse, cycleDay, isPublicHoliday, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occured while generating calender Data - using calender/summer cycle", ex);
                throw;
            }
            finally
            {
                Log.TraceExit(retur);
            }

            return retur;
        }

        /// <summary>
        /// Applies the calendar's holiday profile (HellProfilNr) to one holiday date. Every profile
        /// entry whose HellTyperType matches the date's HellType adds its own row, so one date can
        /// get several rows. If no entry applies, the date is built from the cycle instead, flagged
        /// as a holiday so the shift profile can still remap its schemes.
        /// </summary>
        private List<KalenderDataCargo> FormCalendarDataForPublicHolidays(KalenderCargo calenderCargo, DateTime date, int cycleDay,
            YearCalendarCargo yCargo, List<KalSyklusCargo> calenderCycle, List<KalSyklusCargo> calenderSummerCycle,
            List<KalenderDataCargo> retur, ITransactionHelper t)
        {
            Log.TraceEntry(calenderCargo, date, cycleDay, calenderCycle, calenderSummerCycle, retur, t);

            var beregningService = new BeregningskjemaService();

            var foundNoMatchingHolidayProfile = true;
            try
            {
                //Holidaysprofile assigned to calender??
                if (calenderCargo.HellProfilNr > 0)
                {
                    //List public holidays defined in profile
                    var holidaysInProfile = GrunndataService.ListKalHellidagsprofil(calenderCargo.HellProfilNr, t);

                    //Holidays assigned to date??
                    if (holidaysInProfile.Count > 0)
                    {
                        foreach (var prof in holidaysInProfile)
                        {
                            //Holiday's type (inside profile) same as selected Holiday (Date)? 
                            if (prof.HellTyperType == yCargo.HellType)
                            {
                                KalenderDataCargo kalenderDataCargo;
                                //Check if weighted time?
                                if (prof.SjekkBytte == 1)
                                {
                                    BeregningsskjemaCargo bs;
                                    if (CheckIfDayIsInSummerSpan(calenderCargo, date))
                                    {
                                        // Takes the first entry of the sorted cycle whose
                                        // CycleDayNumber equals cycleDay. When the day has no
                                        // entry, no scheme decides and the holiday is not applied.
                                        var kalSCargo = calenderSummerCycle.FirstOrDefault(x => x.CycleDayNumber == cycleDay);
                                        bs = kalSCargo == null ? null : beregningService.HentBeregningsskjema(kalSCargo.SkjemaNr, t);
                                    }
                                    else
                                    {
                                        var kalSCargo = calenderCycle.FirstOrDefault(x => x.CycleDayNumber == cycleDay);
                                        bs = kalSCargo == null ? null : beregningService.HentBeregningsskjema(kalSCargo.SkjemaNr, t);
                                    }

                                    //Weighted time is a requirement for the holiday to take effect
                                    if (bs != null && bs.SkalByttes)
                                    {
                                        //Create public holiday CalendarData
                                        kalenderDataCargo = new KalenderDataCargo
                                        {
                                            KalenderNr = calenderCargo.KalenderNr,
                                            Dato = date,
                                            KalenderDataTid = prof.KalHellTid,
                                            MSkjemaNr = prof.SkjemaNr,
                                            PSkjemaNr = prof.SkjemaNrProd
                                        };
                                        // When a shift holiday profile is set, the schemes of the
                                        // new holiday row are remapped through it.
                                        if (calenderCargo.HellProfilSkiftNr > 0)
                                        {
                                            kalenderDataCargo = UpdateSchemaForHellProfilSkiftNr(calenderCargo, kalenderDataCargo, yCargo, t);
                                        }
                                        retur.Add(kalenderDataCargo);
                                        foundNoMatchingHolidayProfile = false;
                                    }
                                }
                                else
                                {
                                    kalenderDataCargo = new KalenderDataCargo
                                    {
                                        KalenderNr = calenderCargo.KalenderNr,
                                        Dato = date,
                                        KalenderDataTid = prof.KalHellTid,
                                        MSkjemaNr = prof.SkjemaNr,
                                        PSkjemaNr = prof.SkjemaNrProd
                                    };
                                    if (calenderCargo.HellProfilSkiftNr > 0)
                                    {
                                        kalenderDataCargo = UpdateSchemaForHellProfilSkiftNr(calenderCargo, kalenderDataCargo, yCargo, t);
                                    }
                                    retur.Add(kalenderDataCargo);
                                    foundNoMatchingHolidayProfile = false;
                                }
                            }
                        }
                    }
                }

                //No profile or selected "Holiday" in profile? -> normal/summer cycle
                if (foundNoMatchingHolidayProfile)
                {
                    // Passes true so a holiday date without a matching profile entry still gets
                    // its schemes remapped by the shift profile.
                    retur = FormCalenderDataUsingCalenderCycles(calenderCargo, yCargo, date,
                    cycleDay,
                    calenderCycle, calenderSummerCycle, true, retur, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occured while generating calender Data - for public holidays", ex);
                throw;
            }
            finally
            {
                Log.TraceExit(retur);
            }

            return retur;
        }

        /// <summary>
        /// Remaps scheme numbers through the shift holiday profile. Any entry with the same
        /// HellType whose FraSkjemaNr equals the current M or P scheme replaces that scheme with
        /// its TilSkjemaNr. The entries are applied in list order, so a later entry can remap an
        /// already remapped value.
        /// </summary>
        private KalenderDataCargo UpdateSchemaForHellProfilSkiftNr(KalenderCargo cCargo, KalenderDataCargo kdc,
            YearCalendarCargo yCargo, ITransactionHelper t)
        {
            Log.TraceEntry(cCargo, kdc, yCargo, t);
            //replace the employe schema and project schema with the profile schema where cycle employee/project schema is equal profile from schema
            try
            {
                var holidaysSchemaInProfile = GrunndataService.ListKalHellidagsprofilSkift(cCargo.HellProfilSkiftNr, t);
                foreach (var prof in holidaysSchemaInProfile)
                {
                    if ((prof.HellTyperType == yCargo.HellType) && (prof.FraSkjemaNr == kdc.MSkjemaNr))
                    {
                        kdc.MSkjemaNr = prof.TilSkjemaNr;
                    }
                    if ((prof.HellTyperType == yCargo.HellType) && (prof.FraSkjemaNr == kdc.PSkjemaNr))
                    {
                        kdc.PSkjemaNr = prof.TilSkjemaNr;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occured while updating calender Data for HellProfileSkiftNr", ex);
                throw;
            }
            finally
            {
                Log.TraceExit(kdc);
            }
            return kdc;
        }

        /// <summary>
        /// Appends one row for each cycle entry whose CycleDayNumber equals cycleDay. The early
        /// break after the first non-matching entry relies on the list being sorted by
        /// CycleDayNumber, as the generate methods do before calling this. On an unsorted list,
        /// later matches would be missed.
        /// </summary>
        private List<KalenderDataCargo> FormCalenderDataBasedOnCycle(KalenderCargo calenderCargo, DateTime date, YearCalendarCargo yCargo, List<KalenderDataCargo> listToAppend,
            IEnumerable<KalSyklusCargo> calenderCycle, int cycleDay, bool isPublicHoliday, ITransactionHelper t)
        {
            Log.TraceEntry(calenderCargo, date, listToAppend, calenderCycle, cycleDay, isPublicHoliday, t);

            var foundDate = false;
            try
            {
                foreach (var calCargo in calenderCycle)
                {
                    if (cycleDay == calCargo.CycleDayNumber)
                    {
                        var kalenderDataCargo = new KalenderDataCargo
                        {
                            KalenderNr = calenderCargo.KalenderNr,
                            Dato = date,
                            KalenderDataTid = calCargo.KalSyklusTid,
                            MSkjemaNr = calCargo.SkjemaNr,
                            PSkjemaNr = calCargo.SkjemaNrProd
                        };
                        // Uses the non-short-circuit &. Both operands are plain bools, so the
                        // result is the same as with &&.
                        if ((calenderCargo.HellProfilSkiftNr > 0) & (isPublicHoliday))
                        {
                            kalenderDataCargo = UpdateSchemaForHellProfilSkiftNr(calenderCargo, kalenderDataCargo,
                                yCargo, t);
                        }
                        listToAppend.Add(kalenderDataCargo);
                        foundDate = true;
                    }
                    else if (foundDate)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occured while generating calender Data based on summer or normal cycle", ex);
                throw;
            }
            finally
            {
                Log.TraceExit(listToAppend);
            }
            return listToAppend;
        }

        /// <summary>
        /// Calculates the calendar start date
        /// </summary>
        /// <param name="year">The year</param>
        /// <param name="currentCalenderStartDate">The currentCalenderStartDate</param>
        /// <param name="nrOfWeeksInCycle">number of weeks in the calendar</param>
        /// <returns>Calendar startdate</returns>
        protected DateTime ComputeCalendarStartDate(int year, DateTime currentCalenderStartDate, int nrOfWeeksInCycle)
        {
            Log.TraceEntry(year, currentCalenderStartDate, nrOfWeeksInCycle);
            //If method is called with 0 weeks in cycle it will enter infinate loop below - escape
            if (nrOfWeeksInCycle == 0)
            {
                return currentCalenderStartDate;
            }

            var calenderStartDate = currentCalenderStartDate;
            var yearStartDate = new DateTime(year, 1, 1);
            try
            {
                if (year > currentCalenderStartDate.Year)
                {
                    while (calenderStartDate < yearStartDate)
                    {
                        calenderStartDate = calenderStartDate.AddDays(nrOfWeeksInCycle * 7);
                    }
                    
                    // DayOfYear is 1 only when the loop landed exactly on 1 January. Any later
                    // date lies past the year start, so the start is moved back one cycle, to a
                    // date before 1 January.
                    if (calenderStartDate.DayOfYear > 1)
                    {
                        calenderStartDate = calenderStartDate.AddDays((nrOfWeeksInCycle * 7) * -1);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occured while calculating the calendar start date", ex);
                throw;
            }
            finally
            {
                Log.TraceExit(calenderStartDate);
            }
            return calenderStartDate;
        }

        /// <summary>
        /// Calculates the current cycle day the calendar starts in current year
        /// </summary>
        /// <param name="year">The year</param>
        /// <param name="currentCalenderStartDate">The currentCalenderStartDate</param>
        /// <param name="nrOfWeeksInCycle">The nrOfWeeksInCycle</param>
        /// <returns>The current cycle day the calendar starts in current year</returns>
        protected int ComputeCycleDayForYearBeginning(int year, DateTime currentCalenderStartDate, int nrOfWeeksInCycle)
        {
            Log.TraceEntry(year, currentCalenderStartDate, nrOfWeeksInCycle); if (nrOfWeeksInCycle == 0)
            {
                return 1;
            }

            var startCylceDay = int.MinValue;
            var yearStartDate = new DateTime(year, 1, 1);
            try
            {
                // When the cycle start is in or after the target year, it is stepped back whole
                // cycles until it is on or before 1 January. For later years,
                // ComputeCalendarStartDate has already placed it there.
                if (year <= currentCalenderStartDate.Year)
                {
                    while (currentCalenderStartDate > yearStartDate)
                    {
                        currentCalenderStartDate = currentCalenderStartDate.AddDays((nrOfWeeksInCycle * 7) * -1);
                    }
                }
                //currentCalenderStartDate will never be less then year starDate afterwhile - because of while condition above - added + 1
                startCylceDay = (yearStartDate - currentCalenderStartDate).Days + 1;
            }
            catch (Exception ex)
            {

                Log.TraceCatch("Error occured while calculating the cycle day for year beginning ", ex);
                throw;
            }
            finally
            {
                Log.TraceExit(startCylceDay);
            }
            return startCylceDay;
        }

        /// <summary>
        /// Summer applies only when all four day and month parts are above zero. The bounds are
        /// inclusive and built in the date's own year. A span that wraps past New Year, where the
        /// end is before the start, never matches. An invalid day/month pair throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private bool CheckIfDayIsInSummerSpan(KalenderCargo calenderCargo, DateTime currentDate)
        {
            Log.TraceEntry(calenderCargo, currentDate);
            var is_summer = false;

            if (calenderCargo.KalSommerFomDag > 0 && calenderCargo.KalSommerFomMnd > 0 &&
                calenderCargo.KalSommerTomDag > 0 && calenderCargo.KalSommerTomMnd > 0)
            {
                var startOfSummerTime = new DateTime(currentDate.Year, calenderCargo.KalSommerFomMnd,
                    calenderCargo.KalSommerFomDag);
                var endOfSummerTime = new DateTime(currentDate.Year, calenderCargo.KalSommerTomMnd,
                    calenderCargo.KalSommerTomDag);

                if ((DateTime.Compare(currentDate.Date, startOfSummerTime.Date) >= 0) &&
                    (DateTime.Compare(endOfSummerTime.Date, currentDate.Date) >= 0))
                {
                    is_summer = true;
                }
            }
            Log.TraceExit(is_summer);
            return is_summer;
        }
    }
}
