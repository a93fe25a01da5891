/*
 * Deletes, restores and saves time data and deviation calendars for employee positions, and reads
 * AnsattLonnsgruppe relations. Each public entry point forwards null as the transaction to an
 * internal overload. That overload gets a transaction object from DataHelper and, only when none
 * was passed in, aborts it on failure and finalizes it in a finally block, so a caller that
 * supplies its own transaction decides when it ends. The period deletes run many service and
 * data-access deletes in a fixed order over one transaction, either for one position or for all
 * positions. The deviation-calendar methods pair the current calendar with its history: a single
 * date can be restored from history, and history can be listed, saved and sent to a sync stream,
 * or cleared together with the calendar.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess;
using Calmeria.Service.AML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Calmeria.Service.Beregning;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Sikkerhet;
using Calmeria.Service.ShiftPlan;
using Calmeria.Service.Varsling;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
namespace Calmeria.Service.Ansatt
{
    public partial class AnsattService : AbstractService
    {
        /// <summary>
        /// Being static, this cannot use the instance _ansattSqlDb field, so it builds its own
        /// AnsattSqlDB for the one query. The result is whatever that query returns for ansattNr;
        /// this method adds only tracing and transaction handling around it.
        /// </summary>
        internal static RelationValueList<long, int, DateTime> ListAnsattLonnsgruppe(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            // When the caller passed null, this method owns the object returned here and must end
            // it itself, which is what the catch and finally blocks do.
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            RelationValueList<long, int, DateTime> result;
            try
            {
                result = new AnsattSqlDB().ListAnsattLonnsgruppe(ansattNr, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av AnsattLonnsgruppe", e);
                // Only a self-owned transaction is aborted. A caller's transaction is left for the
                // caller to decide on, and the exception is rethrown either way with its original
                // stack trace.
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                // Runs after success and after an abort alike, so a self-owned transaction is
                // finalized once per call.
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Deletes data in timeInterval for a List of ansatte.
        /// </summary>
        public void SlettPeriodeTidsdataForAnsatte(GeneriskIdOgVerdiListe<long, string> ansattListe, DateTime fraDato, DateTime tilDato)
        {
            // Passing null makes the internal overload create and finish its own transaction, so
            // the deletes for all listed employees commit or abort as one batch.
            SlettPeriodeTidsdataForAnsatte(ansattListe, fraDato, tilDato, null);
        }

        /// <summary>
        /// Deletes data in timeInterval for a List of ansatte.
        /// Optional transaction
        /// </summary>
        internal void SlettPeriodeTidsdataForAnsatte(GeneriskIdOgVerdiListe<long, string> ansattListe, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattListe, fraDato, tilDato, transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Only the keys are used, as position ids; the string values are ignored. Every
                // call shares trans, so a failure for one entry stops the loop and, when this
                // method owns the transaction, aborts the deletes already done for earlier entries
                // as well. An empty list deletes nothing and still finalizes the transaction.
                foreach (KeyValuePair<long, string> kv in ansattListe)
                {
                    // deleteEmployeeData is false, so sick-leave incidents and vacation transfers
                    // keyed by employee id are kept.
                    SlettPeriodeTidsdataForAnsatt(kv.Key, fraDato, tilDato, false, trans);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }
        public void SlettPeriodeTidsdataForAlleAnsatte(DateTime fraDato, DateTime tilDato)
        {
            // Forwards null so the internal overload runs the all-positions delete in a
            // transaction of its own.
            SlettPeriodeTidsdataForAlleAnsatte(fraDato, tilDato, null);
        }

        /// <summary>
        /// Sletter alle ansatt tidsdata etter [sluttetDato].
        /// </summary>
        public void SlettTidsdataForAnsatt(long ansattNr, DateTime sluttetDato)
        {
            SlettTidsdataForAnsatt(ansattNr, sluttetDato, null);
        }

        /// <summary>
        /// Sletter alle ansatt tidsdata etter [sluttetDato].
        /// Optional transaction
        /// </summary>
        internal void SlettTidsdataForAnsatt(long ansattNr, DateTime sluttetDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, sluttetDato, transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Hvis ansatt har sluttetdato satt i fortiden, slettes all tidsdata etter sluttetdato
                if (sluttetDato.Date < DateTime.Now.Date)
                {
                    // Example: with sluttetDato on the 10th and today the 15th, fraDato is the
                    // 11th at midnight and tilDato is now, so the ending date itself keeps its
                    // data. A sluttetDato of today or later skips the delete, and only the
                    // finalize step runs.
                    DateTime fraDato = sluttetDato.Date.AddDays(1);
                    // tilDato carries the current time of day, not just today's date.
                    DateTime tilDato = DateTime.Now;

                    SlettPeriodeTidsdataForAnsatt(ansattNr, fraDato, tilDato, false, trans);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public void SlettAlleAnsattAvvik(long ansattNr)
        {
            // Forwards null so the internal overload owns its transaction.
            SlettAlleAnsattAvvik(ansattNr, null);
        }

        /// <summary>
        /// Sletter alle avvik for ansatt.
        /// Optional transaction
        /// </summary>
        internal void SlettAlleAnsattAvvik(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // This call takes no date interval and is scoped only by ansattNr. It does not go
                // through the deviation-calendar or history deletes that the interval methods
                // below use.
                _ansattSqlDb.DeletePositionTimeDataDeviations(ansattNr, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
        public void SlettAllePlanlagtFravaer(long ansattNr)
        {
            // Forwards null, so the three deletes in the internal overload run in a self-owned
            // transaction.
            SlettAllePlanlagtFravaer(ansattNr, null);
        }

        /// <summary>
        /// Sletter alt planlagt fravaer for ansatt.
        /// </summary>
        [Log]
        internal void SlettAllePlanlagtFravaer(long ansattNr, ITransactionHelper transaction)
        {
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The three deletes cover every date for the employee, with no interval. They
                // share one transaction, so the planned absence data is removed as a whole or not
                // at all when this method owns it. The inbox notices and the approval status
                // changes are found through planlagt_fravaer, so the plans go last.
                _ansattSqlDb.SlettAbsenceAnnonceringer(ansattNr, trans); // plan
                FravaersPlanSqlDB.DeletePlannedAbsenceApprovalHistoryForPosition(ansattNr, trans); // plan
                _ansattSqlDb.SlettAnsattTidsdataPlanlagtFravaer(ansattNr, trans); // plan
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Sletter alle arbeidstid data på posisjonen i angitt intervall.
        /// </summary>
        public void DeletePeriodTimeDataOnPosition(long positionid, DateTime point, bool deleteFromStart, ITransactionHelper transaction)
        {
            // Example: if deleteFromStart is true and point is the 1st, the interval runs from the
            // minimum constant to the 1st. If it is false, the interval runs from the 1st to the
            // maximum constant.
            DateTime fromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            DateTime toDate = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

            if (deleteFromStart)
                toDate = point;
            else
                fromDate = point;

            // The transaction is passed straight through, so a null here makes
            // SlettPeriodeTidsdataForAnsatt own it. deleteEmployeeData is false, which keeps the
            // employee-keyed data.
            SlettPeriodeTidsdataForAnsatt(positionid, fromDate, toDate, false, transaction);
        }

        /// <summary>
        /// Sletter alle data om i perioden [FraDato, TilDato] for ansatt med angitt PositionId.
        /// Egen metode siden denne slettingen trengs når ansatte fjernes i forbindelse med digitalvalg.
        /// </summary>
        public void SlettPeriodeTidsdataForAnsatt(long positionId, DateTime fromDate, DateTime toDate)
        {
            // deleteEmployeeData false keeps sick leave and vacation transfer data. The null
            // transaction makes the inner method commit or abort all of its steps together.
            SlettPeriodeTidsdataForAnsatt(positionId, fromDate, toDate, false, null);
        }

        /// <summary>
        /// Sletter alle data om i perioden [FraDato, TilDato] for ansatt med angitt PositionId.
        /// Optional transaction
        /// </summary>
        internal void SlettPeriodeTidsdataForAnsatt(long positionId, DateTime fromDate, DateTime toDate, bool deleteEmployeeData, ITransactionHelper transaction)
        {
            // Clears each kind of per-position time data in the interval, from stamps and results
            // through absences, deviations, audit log entries, used two-factor codes and handled
            // warnings. It does so in one sequence over one transaction.
            Log.TraceEntry(positionId, fromDate, toDate, deleteEmployeeData, transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The services are created fresh on every call, and each receives the same trans.
                // The deletes across services therefore succeed or fail as one set when this
                // method owns the transaction.
                RegistreringService registreringService = new RegistreringService();
                BeregningService beregningService = new BeregningService();
                FravaerService fravaerService = new FravaerService();
                TilleggService tilleggService = new TilleggService();
                AnsattTilordningService ansattTilordningService = new AnsattTilordningService();
                AuditLogService auditLogService = new AuditLogService();
                TwoFactorAuthService twoFactorAuthService = new TwoFactorAuthService();
                EmployeeService employeeService = new EmployeeService();
                SickLeaveService sickLeaveService = new SickLeaveService();
                VarslingService warningService = new VarslingService();
                VacationTransferRequestService vacationTransferRequestService = new VacationTransferRequestService();

                // Both bounds are converted once here, so every delete below receives the same
                // converted values.
                fromDate = DataHelper.DateTime2dbDateTimeFormat(fromDate);
                toDate = DataHelper.DateTime2dbDateTimeFormat(toDate);

                // Read before any delete runs, so that EmployeeId is at hand for the
                // employee-keyed deletes at the end. It is fetched even when deleteEmployeeData is
                // false.
                EmployeeCargo employeeCargo = employeeService.GetEmployeeByPositionId(positionId, trans);

                // Stamp-pair results are deleted before the stamp pairs. AnsattDato rows are
                // deleted only after the jobs, corrections, absences and notes for the same dates.
                // Moving a step changes which rows still exist when each later delete runs.
                beregningService.SlettAnsattTidsDataStempParResultater(positionId, fromDate, toDate, trans);
                beregningService.SlettAnsattTidsDataStempPar(positionId, fromDate, toDate, trans);

                registreringService.DeleteTimeDataEksportStemplinger(positionId, fromDate, toDate, trans);

                registreringService.SlettAnsattTidsDataDagligResultat(positionId, fromDate, toDate, trans);

                tilleggService.SlettAnsattTidsDataDelerUttak(positionId, fromDate, toDate, trans);

                registreringService.DeleteTimeDataRegistrationJobsForPosition(positionId, fromDate, toDate, trans, false, 0);

                registreringService.SlettAnsattTidsDataStemplinger(positionId, fromDate, toDate, trans);

                registreringService.SlettAnsattTidsDataAnsattDatoJobb(positionId, fromDate, toDate, trans);

                registreringService.SlettAnsattTidsDataResultatKorreksjon(positionId, fromDate, toDate, trans);

                registreringService.SlettAnsattTidsDataStemplingKorreksjon(positionId, fromDate, toDate, trans);

                fravaerService.SlettAnsattTidsDataPlanlagtFravaer(positionId, fromDate, toDate, trans);

                fravaerService.SlettAnsattTidsDataFravaer(positionId, fromDate, toDate, trans);

                ansattTilordningService.SlettAnsattTidsDataAnsattDatoMerknad(positionId, fromDate, toDate, trans);

                registreringService.SlettAnsattTidsDataAnsattDato(positionId, fromDate, toDate, trans);

                // Access stamps and deviations are removed through this class's own data-access
                // object rather than through a service.
                _ansattSqlDb.SlettAnsattTidsDataAdgangStemplingerByPosition(positionId, fromDate, toDate, trans);

                _ansattSqlDb.SlettAnsattTidsDataAnsattAvvik(positionId, fromDate, toDate, trans);
                // Clears the deviation calendar and its history for the same converted interval on
                // the same trans.
                DeleteEmployeeDeviationAndHistoricCalendarsInInterval(positionId, fromDate, toDate, trans);

                // The all-positions delete calls this same method with null where positionId is
                // passed here.
                twoFactorAuthService.DeleteTwoFactorUsedCodesInIntervalForPositionOrEverybody(fromDate, toDate, positionId, trans);

                auditLogService.DeleteAllLogEntriesForPositionInDateIntervalOrAll(positionId, fromDate, toDate, trans);

                employeeService.DeleteEmployeePositionNotActiveCalendarsByDates(positionId, fromDate, toDate, trans);

                // The interval is wrapped in a DateTimeInterval built from the converted bounds.
                warningService.DeleteHandledWarningsInDateRange(positionId, new DateTimeInterval(fromDate, toDate), trans);
                // Sick-leave incidents and vacation transfers are keyed by EmployeeId rather than
                // positionId, so they are deleted only when the caller asks for employee data too.
                // Every call in this file passes false.
                if (deleteEmployeeData)
                {
                    sickLeaveService.DeleteSickLeaveIncidentsBetweenDates(employeeCargo.EmployeeId, fromDate, toDate, trans);
                    vacationTransferRequestService.DeleteVacationTransferForEmployeeBetweenDates(employeeCargo.EmployeeId, fromDate, toDate, trans);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public void ReplaceEmployeeDeviationCalendarFromHistoricOrDeleteIfNotFound(long positionId, DateTime date)
        {
            // Forwards null, so the calendar delete and the restore below commit or abort together
            // in a self-owned transaction.
            ReplaceEmployeeDeviationCalendarFromHistoricOrDeleteIfNotFound(positionId, date, null);
        }

        /// <summary>
        /// Replaces employeee deviation calendar with historic data for positionid on the given date
        /// If no historic data is found the calendar is deleted
        /// </summary>
        [Log]
        internal void ReplaceEmployeeDeviationCalendarFromHistoricOrDeleteIfNotFound(long positionId, DateTime date, ITransactionHelper transaction)
        {
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                VarslingService warningService = new VarslingService();
                TilgjengeligPlanleggbartFravarService tilgjengeligPlanlagtFravarService = new TilgjengeligPlanleggbartFravarService();

                // The historic row for the date is read before the current calendar row is
                // removed. When no historic row exists, this is null and the method ends up only
                // deleting.
                AnsattAvvikKalenderCargo historicDeviationCalendarCargo = GetHistoricDeviationCargoOnDateForPosition(positionId, date, trans);

                // From and to are both date, so only that day's calendar is cleared. Its history
                // rows are kept.
                DeleteEmployeeDeviationCalendarDataInInterval(positionId, date, date, trans);

                EmployeeService employeeService = new EmployeeService();
                if (historicDeviationCalendarCargo != null)
                {
                    Log.TraceEvent("Found a historic deviation calendar to restore.");

                    // The restored cargo is written back into history through
                    // SaveHistoricDeviationCargos, which also sends it to the sync stream when
                    // that is enabled.
                    SaveHistoricDeviationCargoOnDateForPosition(historicDeviationCalendarCargo, trans);

                    //Save mschema, startTime and stopTime and regenerate planlagte fravær calendar
                    employeeService.UpdateReplaceAnsattDeviationCalendar(positionId, date, historicDeviationCalendarCargo.MSkjemaNr, historicDeviationCalendarCargo.PSkjemaNr, historicDeviationCalendarCargo.ComingFrom, trans);
                    // Regeneration of available planned absence is ordered after the calendar
                    // update, on the same transaction.
                    tilgjengeligPlanlagtFravarService.RegenererTilgjengeligePlanlagtFravaer(positionId, date, trans);
                }

                // Runs whether or not history was found, so warnings for the date are marked as
                // changed after a plain delete as well. No transaction is passed to this call.
                warningService.UpdateAllWarningsHasChanged(positionId, date);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Calculates what's supposed to be the shiftplan daynumber based on reference date (StartDate and WeekNr)
        /// </summary>
        private static int CalculateShiftPlanDayNumber(ShiftPlanCargo shiftPlan, EmployeeShiftPlanCargo assignment, DateTime date)
        {
            // DayOfWeek numbers Sunday as 0, so Sunday is moved to 7. This gives Monday 1 through
            // Sunday 7.
            int startDayOfTheWeek = assignment.StartDate.DayOfWeek == 0 ? 7 : (int)(assignment.StartDate.DayOfWeek);
            // referenceDayNumber is the cycle day that StartDate falls on. For example, a
            // Wednesday start in WeekNr 2 gives 3 + 7 = 10.
            int referenceDayNumber = startDayOfTheWeek + ((assignment.WeekNr - 1) * 7);
            // Both sides use .Date, so the difference is a whole number of days and the cast drops
            // no fraction.
            int diffInDays = (int)(date.Date - assignment.StartDate.Date).TotalDays;

            // Continuing the example, a date 20 days after StartDate gives 20 + 10 = 30.
            int dayNumber = diffInDays + referenceDayNumber;

            int daysInCycle;
            // The cycle length is the number of ShiftPlanRows. A null plan, null rows or an empty
            // row list gives 0, and the method then returns 0.
            if ((daysInCycle = shiftPlan?.ShiftPlanRows?.Count ?? 0) > 0)
            {
                // Wraps the day number into 1..daysInCycle: with 14 rows, 30 becomes 16 and then
                // 2. A date before StartDate gives a negative difference, and this loop never
                // raises values at or below zero, so such values are returned unchanged.
                while (dayNumber > daysInCycle)
                {
                    dayNumber -= daysInCycle;
                }
            }
            else
            {
                return 0;
            }

            return dayNumber;
        }

        public void DeleteEmployeeDeviationAndHistoricCalendarsInInterval(long positionId, DateTime fromDate, DateTime toDate)
        {
            // Forwards null, so the calendar delete and the history delete run in one self-owned
            // transaction.
            DeleteEmployeeDeviationAndHistoricCalendarsInInterval(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Deletes employee deviation calendar and historic for an interval
        /// </summary>
        internal void DeleteEmployeeDeviationAndHistoricCalendarsInInterval(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Clears the current calendar first, with the same false and Corrections arguments
                // as DeleteEmployeeDeviationCalendarDataInInterval. Both deletes share trans, so
                // they commit or abort together.
                _ansattSqlDb.DeletePositionTimeDataDeviationCalendar(positionId, fromDate, toDate, trans, false, ComingFromTypeEnum.Corrections);
                // This history delete takes the dates first and positionId last, unlike the
                // calendar delete above.
                _ansattSqlDb.DeleteEmployeeTimeDataFromEmployeeDeviationCalendarHistory(fromDate, toDate, trans, positionId);

                // TraceExit sits inside try, so it is logged only on success.
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }

        public void DeleteEmployeeDeviationCalendarDataInInterval(long positionId, DateTime fromDate, DateTime toDate)
        {
            // Forwards null so the single calendar delete runs in a self-owned transaction.
            DeleteEmployeeDeviationCalendarDataInInterval(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Deletes employee deviation calendar for an interval
        /// </summary>
        internal void DeleteEmployeeDeviationCalendarDataInInterval(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // History rows stay in place.
                // DeleteEmployeeDeviationAndHistoricCalendarsInInterval is the method that clears
                // both.
                _ansattSqlDb.DeletePositionTimeDataDeviationCalendar(positionId, fromDate, toDate, trans, false, ComingFromTypeEnum.Corrections);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }

        public AnsattAvvikKalenderCargo GetHistoricDeviationCargoOnDateForPosition(long positionId, DateTime date)
        {
            return GetHistoricDeviationCargoOnDateForPosition(positionId, date, null);
        }

        internal AnsattAvvikKalenderCargo GetHistoricDeviationCargoOnDateForPosition(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Uses a one-day interval from date to date. FirstOrDefault gives null when nothing is
            // found and the first row in the returned order when there are several.
            return ListHistoricDeviationCalendarForPositionInInterval(positionId, date, date, transaction).FirstOrDefault();
        }

        public List<AnsattAvvikKalenderCargo> ListHistoricDeviationCalendarForPositionInInterval(long positionId, DateTime fromDate, DateTime toDate)
        {
            return ListHistoricDeviationCalendarForPositionInInterval(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Lists historic ansatt avvik kalender for a position in the given interval
        /// </summary>
        internal List<AnsattAvvikKalenderCargo> ListHistoricDeviationCalendarForPositionInInterval(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The list is returned exactly as the data layer built it, with no filtering or
                // sorting here.
                List<AnsattAvvikKalenderCargo> result = _ansattSqlDb.ListHistoricDeviationCalendarForPositionInInterval(positionId, fromDate, toDate, trans);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }

        public void DeleteAllDeviationDataForPosition(long positionId)
        {
            DeleteAllDeviationDataForPosition(positionId, null);
        }

        /// <summary>
        /// Deletes employee deviation calendar and historic deviation calendar data
        /// </summary>
        internal void DeleteAllDeviationDataForPosition(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            // Spans from the WINTID1900 minimum constant to the maximum constant, so the interval
            // delete covers every date those bounds allow. DeletePeriodTimeDataOnPosition uses the
            // other minimum constant.
            DateTime fromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900();
            DateTime toDate = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

            // There is no try block here: the transaction, or null, goes straight through, and the
            // called method takes ownership when it is null.
            DeleteEmployeeDeviationAndHistoricCalendarsInInterval(positionId, fromDate, toDate, transaction);
        }

        public void SaveHistoricDeviationCargoOnDateForPosition(long positionId, DateTime date, int mschema, int pschema, ComingFromTypeEnum comingFrom)
        {
            SaveHistoricDeviationCargoOnDateForPosition(positionId, date, mschema, pschema, comingFrom, null);
        }

        internal void SaveHistoricDeviationCargoOnDateForPosition(long positionId, DateTime date, int mschema, int pschema, ComingFromTypeEnum comingFrom, ITransactionHelper transaction)
        {
            // Builds one cargo from the raw values and hands it to the single-cargo overload.
            AnsattAvvikKalenderCargo deviationCargo = new AnsattAvvikKalenderCargo(positionId, date, mschema, pschema, comingFrom);
            SaveHistoricDeviationCargoOnDateForPosition(deviationCargo, transaction);
        }

        internal void SaveHistoricDeviationCargoOnDateForPosition(AnsattAvvikKalenderCargo deviationCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(deviationCargo, transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Wraps the single cargo in a one-element list, so single saves and batch saves
                // share one path, including the sync-stream send.
                SaveHistoricDeviationCargos(new List<AnsattAvvikKalenderCargo>() { deviationCargo }, trans);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }

        public void SaveHistoricDeviationCargos(List<AnsattAvvikKalenderCargo> deviationCargos)
        {
            // Forwards null so the save and any sync-stream sends run in a self-owned transaction.
            SaveHistoricDeviationCargos(deviationCargos, null);
        }

        /// <summary>
        /// Saves historic ansatt avvik in the cargo collection
        /// </summary>
        [Log]
        internal void SaveHistoricDeviationCargos(List<AnsattAvvikKalenderCargo> deviationCargos, ITransactionHelper transaction)
        {
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Count is read first, so deviationCargos must not be null. An empty list returns
                // before any database work. The finally block still finalizes a self-owned
                // transaction, but the closing TraceExit is skipped.
                if (deviationCargos.Count == 0)
                {
                    return;
                }

                // All cargos are saved in one call before any sync-stream message is sent.
                _ansattSqlDb.SaveEmployeeDeviationCalendarHistory(deviationCargos, trans);

                #region send to syncstream
                // Messages go out only when IsSyncStreamCasingEnabledAndWebUserCalling returns
                // true for the ANSATT source. Each cargo then becomes one INSERT message, sent on
                // trans after the save.
                if (PublicConstants.IsSyncStreamCasingEnabledAndWebUserCalling(PublicConstants.SyncStreamCasingSourceEnum.ANSATT))
                {
                    foreach (var cargo in deviationCargos)
                    {
                        PublicConstants.SendToSyncStreamMessageBus(cargo, PublicConstants.SyncstreamActionType.INSERT, trans);
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter alle data om i perioden [FraDato, TilDato] for ansatte.
        /// Optional transaction
        /// </summary>
        internal void SlettPeriodeTidsdataForAlleAnsatte(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // Follows the per-position sequence without a position filter. It also clears AML
            // violation handling data, and it always deletes sick-leave incidents and vacation
            // transfers rather than leaving them to a flag.
            Log.TraceEntry(fromDate, toDate, transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                RegistreringService registreringService = new RegistreringService();
                BeregningService beregningService = new BeregningService();
                FravaerService fravaerService = new FravaerService();
                TilleggService tilleggService = new TilleggService();
                AnsattTilordningService ansattTilordningService = new AnsattTilordningService();
                AuditLogService auditLogService = new AuditLogService();
                TwoFactorAuthService twoFactorAuthService = new TwoFactorAuthService();
                AmlViolationsHandlingService amlViolationsHandlingService = new AmlViolationsHandlingService();
                SickLeaveService sickLeaveService = new SickLeaveService();
                VarslingService warningService = new VarslingService();
                VacationTransferRequestService vacationTransferRequestService = new VacationTransferRequestService();

                // Both bounds are converted once, so every step below receives the same values.
                fromDate = DataHelper.DateTime2dbDateTimeFormat(fromDate);
                toDate = DataHelper.DateTime2dbDateTimeFormat(toDate);

                // Each step is preceded by a Debug line, so the last one logged before TraceCatch
                // names the step that failed.
                Log.Debug("Runs SlettAnsattTidsDataStempParResultater");
                beregningService.SlettAnsattTidsDataStempParResultater(fromDate, toDate, trans);
                Log.Debug("Runs SlettAnsattTidsDataStempPar");
                beregningService.SlettAnsattTidsDataStempPar(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataDagligResultat");
                registreringService.SlettAnsattTidsDataDagligResultat(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataDelerUttak");
                tilleggService.SlettAnsattTidsDataDelerUttak(fromDate, toDate, trans);

                Log.Debug("Runs DeleteTimeDataRegistrationJobs");
                registreringService.DeleteTimeDataRegistrationJobs(fromDate, toDate, trans, false, 0);

                Log.Debug("Runs SlettAnsattTidsDataStemplinger");
                registreringService.SlettAnsattTidsDataStemplinger(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataAnsattDatoJobb");
                registreringService.SlettAnsattTidsDataAnsattDatoJobb(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataResultatKorreksjon");
                registreringService.SlettAnsattTidsDataResultatKorreksjon(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataStemplingKorreksjon");
                registreringService.SlettAnsattTidsDataStemplingKorreksjon(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataPlanlagtFravaer");
                fravaerService.SlettAnsattTidsDataPlanlagtFravaer(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataFravaer");
                fravaerService.SlettAnsattTidsDataFravaer(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataAnsattDatoMerknad");
                ansattTilordningService.SlettAnsattTidsDataAnsattDatoMerknad(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataAnsattDato");
                registreringService.SlettAnsattTidsDataAnsattDato(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataAdgangStemplinger");
                // Access stamps, deviations, the deviation calendar and its history are deleted
                // through members of this class rather than through services.
                SlettAnsattTidsDataAdgangStemplinger(fromDate, toDate, trans);

                Log.Debug("Runs SlettAnsattTidsDataAnsattAvvik");
                SlettAnsattTidsDataAnsattAvvik(fromDate, toDate, trans);

                Log.Debug("Running DeleteEmployeeTimeDAtaFromEmployeeDeviationCalendarHistory");
                SlettAnsattTidsDataAnsattAvvikKalender(fromDate, toDate, trans);

                Log.Debug("Deleting DeleteEmployeeTimeDAtaFromEmployeeDeviationCalendarHistory");
                DeleteEmployeeTimeDataFromEmployeeDeviationCalendarHistory(fromDate, toDate, trans);

                Log.Debug("Deleting AmlViolationsHandling");
                amlViolationsHandlingService.DeleteTimeDataForAmlViolationsHandling(fromDate, toDate, trans);

                Log.Debug("Deleting time data in interval for audit logs");
                auditLogService.DeleteLogEntriesInDateRange(fromDate, toDate, trans);

                Log.Debug("Deleting time data in interval for vacation transfer requests");
                vacationTransferRequestService.DeleteVacationTransferBetweenDates(fromDate, toDate, trans);

                Log.Debug("Deleting time data in interval for old used two factor codes");
                // null is passed where the per-position delete passes positionId.
                twoFactorAuthService.DeleteTwoFactorUsedCodesInIntervalForPositionOrEverybody(fromDate, toDate, null, trans);

                Log.Debug("Deleting time data for sick leave incident and sick leave incident deadlines");
                sickLeaveService.DeleteSickLeaveIncidentsBetweenDates(fromDate, toDate, trans);

                Log.Debug("Deleting handled warnings and ansattlogg");
                // The DateTimeInterval is built from the converted bounds, as in the per-position
                // path.
                warningService.DeleteHandledWarningsInDateRange(new DateTimeInterval(fromDate, toDate), trans);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }

        public void DeleteEmployeeTimeDataFromEmployeeDeviationCalendarHistory(DateTime fromDate, DateTime toDate)
        {
            // Forwards null so the overload on this class runs the history delete in a transaction
            // of its own.
            DeleteEmployeeTimeDataFromEmployeeDeviationCalendarHistory(fromDate, toDate, null);
        }
    }
}
